// Stand-in for UnityEngine.PlayerPrefs: typed key/values in a JSON file under Application.persistentDataPath,
// written on every change; read again when persistentDataPath changes.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, string> values;   // value = type tag (i, f, s) + ':' + text
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                var path = FilePath;
                if (values != null && loadedFrom == path) return values;
                loadedFrom = path;
                return values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
            }
        }

        static string Get(string key, char type)
        {
            lock (gate)
                return Values.TryGetValue(key, out var v) && v[0] == type ? v.Substring(2) : null;
        }

        static void Set(string key, char type, string text)
        {
            lock (gate)
            {
                Values[key] = type + ":" + text;
                // Every change is written to the file at once, whereas Unity keeps changes in
                // memory until Save is called or the application quits.
                Write();
            }
        }

        static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) => Get(key, 'i') is { } v ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, 'f') is { } v ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        public static void SetFloat(string key, float value) => Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static void SetString(string key, string value) => Set(key, 's', value);

        public static void DeleteKey(string key)
        {
            lock (gate)
                if (Values.Remove(key)) Write();
        }

        public static void Save() { lock (gate) Write(); }
    }
}
