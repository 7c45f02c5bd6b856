/*
 * Provides translated strings from line-based text assets under Resources/I18N, one file per area
 * code. A lazily created singleton holds one dictionary. Turning Enable on picks an area code from
 * the saved preference or the system language and fills the dictionary, falling back to en-US if
 * that load fails. The indexer, the static T and the string extension all look up a key and return
 * the key itself when disabled or not found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using UnityEngine;

namespace com.game.i18n
{
    public class I18N
    {
        private static I18N _Instance;
        /// <summary>
        /// The instance is created on first access; its constructor does nothing further because
        /// Enable starts false.
        /// </summary>
        public static I18N Instance => _Instance??=new I18N();

        public enum KeyPolicy
        {
            Throw,
            Replace,
            Ignore,
        }
        
        private bool _Enable;

        public bool Enable
        {
            get => _Enable;
            set
            {
                // Init runs on every set to true, even if already enabled, and rebuilds the
                // dictionary from scratch.
                _Enable = value;
                if (value)
                {
                    Init();
                }
            }
        }

        private ILog Log => LogManager.GetLogger("I18N");

        private Dictionary<string,string> Dic = new Dictionary<string, string>();
        

        // ReSharper disable MemberCanBePrivate.Global
        public string AreaCode { get; set; }
        public string this[string key] => Enable ? (Dic.TryGetValue(key, out string val) ? val : key) : key;
        // ReSharper restore MemberCanBePrivate.Global

        public I18N()
        {
            if(!Enable) return;
            Init();
        }
        private const string FALLBACKLARECODE = "en-US";
        public void Init()
        {
            string playerLc = GamePlayerPrefs.LanguageSetting;
            if (playerLc != null)
            {
                AreaCode = playerLc;
            }
            else
            {
                SystemLanguage systemLanguage = Application.systemLanguage;
                string str;
                switch (systemLanguage)
                {
                    // Plain Chinese maps to en-US, the same as unlisted languages.
                    case SystemLanguage.Chinese:
                        str = FALLBACKLARECODE;
                        break;
                    case SystemLanguage.ChineseSimplified:
                        str = "zh-CN";
                        break;
                    case SystemLanguage.ChineseTraditional:
                        str = "zh-HK";
                        break;
                    default:
                        str = FALLBACKLARECODE;
                        break;
                }

                AreaCode = str;
            }

            // Clearing first means the Throw policy of the first Load only sees keys from this one
            // file.
            Dic.Clear();
            try
            {
                Load(Dic);
            }
            catch (Exception e)
            {
                // A missing file or duplicate key can leave the dictionary partly filled. The
                // fallback uses Ignore, so those keys keep their values and only en-US keys not
                // yet present are added. If en-US also fails, the exception leaves Init.
                Log.Warn(e);
                // 降级        
                Load(Dic, FALLBACKLARECODE, KeyPolicy.Ignore);
            }
        }

        private const string ResourcesFloder = "Resources/I18N";
        
        public void Load(IDictionary<string, string> buff, string areaCode = null,  KeyPolicy replaceSameKey =  KeyPolicy.Throw)
        {

            // When disabled, Load does nothing, even with an explicit area code.
            if (!Enable)
            {
                return;
            }
            if ( areaCode == null )
            {
                areaCode = AreaCode;
            }
            string path = ResourcesFloder + "/" + areaCode;
            var asset = Resources.Load<TextAsset>(path);
            if ( asset == null){
                throw new FileLoadException("load " + areaCode + " file fail.");
            }
            using (var stream = new MemoryStream(asset.bytes))
            using (var streamReader = new StreamReader(stream))
            {
                int lineIndex = 0;
                while (!streamReader.EndOfStream){
                    var txt = streamReader.ReadLine();
                    lineIndex ++;
                    if (string.IsNullOrEmpty(txt))
                        continue;
                    // Each line is a key, one space, then the value, and the value keeps any
                    // further spaces. For example, "ok Yes please" gives key "ok" and value "Yes
                    // please". A line with no space is warned about and skipped.
                    var arr = txt.Split(' ', 2);
                    if (arr.Length < 2) {
                        Log.Warn(string.Format("too short value and ignore.at {0}.txt:{1}", path, lineIndex));
                        continue;
                    } 
                    if (buff.ContainsKey(arr[0]))
                    {
                        switch (replaceSameKey)
                        {
                            case KeyPolicy.Ignore:
                                continue;
                            case KeyPolicy.Throw:
                                throw new Exception(string.Format("same key found.at {0}.txt:{1}",path, lineIndex));
                            case KeyPolicy.Replace:
                                buff[arr[0]] = arr[1];
                                continue;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(replaceSameKey), replaceSameKey, null);
                        }
                    }
                    
                    buff.Add(arr[0], arr[1]);
                }
            }
        }

        public void Reload()
        {
            // Errors are logged, not thrown, so a failed reload keeps whatever entries were
            // already loaded.
            try
            {
                Load(Dic, replaceSameKey:KeyPolicy.Replace);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        public static string T(string primitive)
        {
            return Instance[primitive];
        }
    }

    public static class I18NExtensions
    {
        public static string T(this string primitive)
        {
            return I18N.Instance[primitive];
        }
    }
}
