using JetBrains.Annotations;
using System;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Xml.Linq;


namespace com.syrorel.util
{
    /// <summary>
    /// 纯C# 的拓展方法 无依赖
    /// </summary>
    public static class SerializationExtensions
    {
        /// <summary>
        /// 转XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">对象实例</param>
        /// <returns></returns>
        public static string SerializeToXML<T>(this T obj)
        {
            // Uses the runtime type, so an object passed as its base type still serializes with
            // its own data members; a null obj throws NullReferenceException here.
            var xmler = new DataContractSerializer(obj.GetType());
            using (System.IO.StringWriter textWriter = new System.IO.StringWriter())
            {
                using (var xmlWriter = new System.Xml.XmlTextWriter(textWriter))
                {
                    xmler.WriteObject(xmlWriter, obj);
                    return textWriter.ToString();
                }
            }
        }
        /// <summary>
        /// 没学会 underlying xml 的api  就非常非常非常的不方便 没办法 一步直接到位
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string SerializeToPrettyXML<T>(this T obj)
        {
            // XDocument.ToString writes indented output, at the cost of one extra
            // serialize-then-parse pass.
            return XDocument.Parse(obj.SerializeToXML()).ToString();
        }

		public static T DeserializeFromXML<T> (this string serialized)
		{
            // Built from typeof(T), unlike SerializeToXML, which uses the runtime type.
            var xmler = new DataContractSerializer(typeof(T));
			// DTD processing is prohibited, so input containing a DTD throws XmlException, and
			// with no resolver external resources are not fetched.
			using (var textReader = new System.IO.StringReader(serialized))
			using (var xmlReader = new System.Xml.XmlTextReader(textReader) { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null })
				return (T)xmler.ReadObject(xmlReader);
		}
       

        public static string SerializeToJson<T>(this T obj,[CanBeNull] JsonSerializerOptions jsonSerializerOptions=null/*json 配置*/)
        {
            // Serialize<T> works from the compile-time T, so members that exist only on a derived
            // runtime type are omitted unless T is object.
            return JsonSerializer.Serialize<T>(obj,( jsonSerializerOptions ?? JsonSerializerOptionsPrefab.StandarOptions));
        }
        public static T DeserializeFromJson<T>(this string json, [CanBeNull] JsonSerializerOptions jsonSerializerOptions=null)
        {
            // JSON input of null returns null for a reference-type T.
            return JsonSerializer.Deserialize<T>(json, jsonSerializerOptions ?? JsonSerializerOptionsPrefab.StandarOptions);
        }


        #region 彻底废弃  unity 的内置实现  并非unity私有 而是非常的流行
        public static string SerializeToJsonByUnityJsonUtility<T>(this T obj, bool isPrettyPrint = false)
        {
            return UnityEngine.JsonUtility.ToJson(obj, isPrettyPrint);
        }
        public static T DeserializeFromJsonByUnityJsonUtility<T>(this string json)
        {
            return UnityEngine.JsonUtility.FromJson<T>(json);
        }
        #endregion



        /// <summary>
        /// 转义 unicode ->utf16
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string JsonToCHJson(this string json)
        {
           
            var regex = new System.Text.RegularExpressions.Regex(@"(?i)\\[uU]([0-9a-f]{4})");
           return regex.Replace(json, m =>
           {
               var c = (char)System.Convert.ToInt32(m.Groups[1].Value, 16);
               // 引号、反斜杠和控制字符须保持转义, 否则 json 不再合法
               return c == '"' || c == '\\' || c < ' ' ? m.Value : c.ToString();
           });
        }

    }
}
