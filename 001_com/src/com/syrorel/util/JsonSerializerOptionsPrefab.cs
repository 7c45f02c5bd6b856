/*
 * Builds and caches System.Text.Json option sets and a converter list for serializing Unity value
 * types. Each public property holds its result only through a WeakReference, so it is rebuilt on
 * the next read after the garbage collector reclaims it, and callers that need one stable instance
 * must keep their own reference. SingleLineUTF8Options and PretyUTF8Options copy in the converter
 * objects held by the cached Converters array. StandarOptions builds its own converter instances
 * instead. Libprotoc3_14_0_Options is cloned from StandarOptions when it is built.
 */
using com.syrorel.json;
using JetBrains.Annotations;

using System;
using System.Buffers;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

using UnityEngine;

namespace com.syrorel.util
{
    public static class JsonSerializerOptionsPrefab
    {
       /// <summary>
       /// Starts with no target, so the first read of SingleLineUTF8Options always misses and
       /// builds the options.
       /// </summary>
       static System.WeakReference<JsonSerializerOptions>
           _SingleLineUTF8Options = new System.WeakReference<JsonSerializerOptions>(null);
      [NotNull]
      public static JsonSerializerOptions SingleLineUTF8Options
        {
            get
            {
                JsonSerializerOptions serializerOptions;
                if (!_SingleLineUTF8Options.TryGetTarget(out serializerOptions))
                {
                    serializerOptions = new JsonSerializerOptions()
                    {
                        IncludeFields = true ,
                        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    };
                    foreach (var converter in Converters)//必须要重新写一边 因为 直接把相同的converter 加进去  会抛异常
                    {
                        // Adds the converter objects currently held in the Converters array, so
                        // these options share those instances with any other option set built from
                        // the same array.
                        serializerOptions.Converters.Add(converter);
                    }
                    // Only a weak reference is stored, so nothing keeps these options alive once
                    // callers drop them.
                    _SingleLineUTF8Options.SetTarget(serializerOptions);
                }
                return serializerOptions;
            }

        }
       static System.WeakReference<JsonSerializerOptions>
          _PretyUTF8Options = new System.WeakReference<JsonSerializerOptions>(null);
        [NotNull]
        public static JsonSerializerOptions PretyUTF8Options
        {
            get
            {
                JsonSerializerOptions serializerOptions;
                if (!_PretyUTF8Options.TryGetTarget(out serializerOptions))
                {
                    // Same settings as SingleLineUTF8Options plus WriteIndented, giving multi-line
                    // output.
                    serializerOptions = new JsonSerializerOptions()
                    {
                        WriteIndented = true ,
                        IncludeFields = true ,
                        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                    };
                    foreach (var converter in Converters)//必须要重新写一边 因为 直接把相同的converter 加进去  会抛异常
                    {
                        serializerOptions.Converters.Add(converter);
                    }
                    _PretyUTF8Options.SetTarget(serializerOptions);
                }
                return serializerOptions;
            }
        }

        static System.WeakReference<JsonSerializerOptions>
          _StandarOptions = new System.WeakReference<JsonSerializerOptions>(null);
        [NotNull]
        public static JsonSerializerOptions StandarOptions
        {
            get
            {
                JsonSerializerOptions serializerOptions;
                if (!_StandarOptions.TryGetTarget(out serializerOptions))
                {
                    // General defaults mean several differences from the two UTF8 option sets:
                    // fields are not included, property names match case-sensitively, and the
                    // default encoder escapes non-ASCII characters.
                    serializerOptions = new JsonSerializerOptions(JsonSerializerDefaults.General);
                    // Calls CreatStandardConverters directly rather than reading Converters, so
                    // these options get converter instances of their own.
                    foreach (var converter in CreatStandardConverters())//必须要重新写一边 因为 直接把相同的converter 加进去  会抛异常
                    {
                        serializerOptions.Converters.Add(converter);
                    }
                    _StandarOptions.SetTarget(serializerOptions);
                }
                return serializerOptions;
            }
        }
        #region Libprotoc3.14.0


        static System.WeakReference<JsonSerializerOptions>
        _Libprotoc3_14_0_Options = new System.WeakReference<JsonSerializerOptions>(null);
        public static JsonSerializerOptions Libprotoc3_14_0_Options
        {
            get
            {

                JsonSerializerOptions serializerOptions;
                if (!_Libprotoc3_14_0_Options.TryGetTarget(out serializerOptions))
                {
                    // The copy constructor copies StandarOptions' settings and converters, reading
                    // StandarOptions first and building it if it was collected; only
                    // case-insensitive name matching is added, so JSON keys "Name" and "name" bind
                    // to the same member.
                    serializerOptions = new JsonSerializerOptions(StandarOptions)
                    {
                        PropertyNameCaseInsensitive = true
                    };
                    _Libprotoc3_14_0_Options.SetTarget(serializerOptions);
                }
                return serializerOptions;
            }
        }

        #endregion

        #region Unity
        /// <summary>
        /// Returns a fresh array on every call: ten LayoutJsonConverter instances, then
        /// JsonStringEnumConverter so enums are written and read as names, then
        /// StringEnumerableConverter. Each LayoutJsonConverter gets one delegate that takes a
        /// layout's Primivate value and one that wraps a Unity value in a new layout.
        /// </summary>
        private static JsonConverter[] CreatStandardConverters()
        {
            return new JsonConverter[]
            {
                new LayoutJsonConverter<Color, LayoutColor>(layout => layout.Primivate, v => new LayoutColor() { Primivate = v }) ,
                new LayoutJsonConverter<Color32, LayoutColor32>(layout => layout.Primivate, v => new LayoutColor32() { Primivate = v }) ,
                new LayoutJsonConverter<Vector2, LayoutVector2>(layout => layout.Primivate, v => new LayoutVector2() { Primivate = v }) ,
                new LayoutJsonConverter<Vector3, LayoutVector3>(layout => layout.Primivate, v => new LayoutVector3() { Primivate = v }) ,
                new LayoutJsonConverter<Vector4, LayoutVector4>(layout => layout.Primivate, v => new LayoutVector4() { Primivate = v }) ,
                new LayoutJsonConverter<Vector2Int, LayoutVector2Int>(layout => layout.Primivate, v => new LayoutVector2Int() { Primivate = v }) ,
                new LayoutJsonConverter<Vector3Int, LayoutVector3Int>(layout => layout.Primivate, v => new LayoutVector3Int() { Primivate = v }) ,
                new LayoutJsonConverter<Rect, LayoutRect>(layout => layout.Primivate, v => new LayoutRect() { Primivate = v }) ,
                new LayoutJsonConverter<Quaternion, LayoutQuaternion>(layout => layout.Primivate, v => new LayoutQuaternion() { Primivate = v }) ,
                new LayoutJsonConverter<Bounds, LayoutBounds>(layout => layout.Primivate, v => new LayoutBounds() { Primivate = v }) ,

                new JsonStringEnumConverter() ,
                new StringEnumerableConverter() ,
            };
        }
        

       static System.WeakReference<JsonConverter[]>
       _UnityJsonConverters = new System.WeakReference<JsonConverter[]>(null);
        /// <summary>
        /// unity 就是 平台context
        /// </summary>
        [NotNull]
        public static JsonConverter[] Converters
        {
            get
            {

                JsonConverter[] converters;
                // After a collection the array is rebuilt with new converter objects, so option
                // sets built before and after it do not share converters.
                if (!_UnityJsonConverters.TryGetTarget(out converters))
                {
                    converters = CreatStandardConverters();
                    _UnityJsonConverters.SetTarget(converters);
                }
                return converters;
            }
        }

        #endregion
    }
}
