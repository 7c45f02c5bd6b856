// Stand-in for UnityEngine.Resources and TextAsset: prefabs are the host's (Host.RegisterPrefab); text assets are
// read from <Application.dataPath>/Resources/<path>.<ext>.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes) { this.bytes = bytes; }
        public byte[] bytes { get; }

        public string text
        {
            get
            {
                using var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true);
                return reader.ReadToEnd();
            }
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Text is looked up only under these extensions and read from disk at each load, whereas
        /// Unity loads assets already built into the player.
        /// </summary>
        static readonly string[] extensions = { ".txt", ".json", ".bytes", ".lua.txt" };

        public static Object Load(string path) => (Object)Host.Prefab(path) ?? LoadText(path);

        public static T Load<T>(string path) where T : Object => Host.Prefab(path) as T ?? LoadText(path) as T;

        static TextAsset LoadText(string path)
        {
            var root = Path.Combine(Application.dataPath, "Resources", path);
            foreach (var ext in extensions)
                if (File.Exists(root + ext))
                    return new TextAsset(File.ReadAllBytes(root + ext)) { name = Path.GetFileName(path) };
            return null;
        }
    }
}
