// Stand-in for UnityEngine's rendering objects: they hold what is set on them (materials, meshes, shaders); a Texture2D
// keeps its pixels and writes them as PNG. Nothing is drawn.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }

    /// <summary>Shaders are the host's assets: Find gives the one shader of that name, made on first use.</summary>
    public sealed class Shader : Object
    {
        static readonly ConcurrentDictionary<string, int> ids = new ConcurrentDictionary<string, int>();
        static readonly ConcurrentDictionary<string, Shader> shaders = new ConcurrentDictionary<string, Shader>();
        static int lastId;

        public static int PropertyToID(string name) => ids.GetOrAdd(name, _ => Interlocked.Increment(ref lastId));
        /// <summary>
        /// Any name gives a shader, made on its first call, whereas Unity returns null when no
        /// shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => shaders.GetOrAdd(name, n => new Shader { name = n });
    }

    public class Material : Object
    {
        static readonly int MainTex = Shader.PropertyToID("_MainTex");
        readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<int, object>(source.properties);
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get => GetTexture(MainTex); set => SetTexture(MainTex, value); }

        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public void SetColor(string name, Color value) => properties[Shader.PropertyToID(name)] = value;
        public Color GetColor(string name) => properties.TryGetValue(Shader.PropertyToID(name), out var v) ? (Color)v : default;
        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;
        public Texture GetTexture(int nameID) => properties.TryGetValue(nameID, out var v) ? (Texture)v : null;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Keeps its pixels (row 0 at the bottom, as in Unity).</summary>
    public sealed class Texture2D : Texture
    {
        Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true)
        {
            // The format and mipChain arguments are ignored, and the pixels are always kept as
            // Color32.
            Reinitialize(width, height);
        }

        public bool Reinitialize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
            return true;
        }

        /// <summary>
        /// Coordinates are not clamped or wrapped as Unity does by wrap mode: an x past the width
        /// lands on another row, and an index outside the array throws.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        /// <summary>Nothing is drawn here: the pixels are already kept.</summary>
        public void Apply() { }

        /// <summary>The pixels as a PNG file (8-bit RGBA, top row first).</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 4];
                for (var y = height - 1; y >= 0; y--)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var c = pixels[y * width + x];
                        row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
                    }
                    z.Write(row);
                }
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, (uint)width);
            BigEndian(ihdr, 4, (uint)height);
            ihdr[8] = 8; ihdr[9] = 6;   // bit depth, colour type RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            BigEndian(buf, 0, (uint)data.Length);
            for (var i = 0; i < 4; i++) buf[4 + i] = (byte)type[i];
            data.CopyTo(buf, 8);
            BigEndian(buf, 8 + data.Length, Crc(buf, 4, 4 + data.Length));
            s.Write(buf);
        }

        static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static readonly uint[] crcTable = Enumerable.Range(0, 256).Select(n =>
        {
            var c = (uint)n;
            for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        static uint Crc(byte[] b, int start, int count)
        {
            var c = 0xFFFFFFFFu;
            for (var i = start; i < start + count; i++) c = crcTable[(c ^ b[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
    }

    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0], m_normals = new Vector3[0];
        Vector2[] m_uv = new Vector2[0];
        int[] m_triangles = new int[0];

        public Vector3[] vertices { get => (Vector3[])m_vertices.Clone(); set => m_vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_normals.Clone(); set => m_normals = (Vector3[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_uv.Clone(); set => m_uv = (Vector2[])value.Clone(); }
        public int[] triangles { get => (int[])m_triangles.Clone(); set => m_triangles = (int[])value.Clone(); }
        public Bounds bounds { get; set; }

        /// <summary>The box around the vertices.</summary>
        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { bounds = default; return; }
            Vector3 lo = m_vertices[0], hi = m_vertices[0];
            foreach (var v in m_vertices)
            {
                lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
                hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
            }
            bounds = new Bounds((lo + hi) / 2, hi - lo);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        Material m_material;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        /// <summary>This renderer's own material: a copy of the shared one made on first use, as in Unity.</summary>
        public Material material
        {
            // The copy keeps the shared material's name, whereas Unity appends " (Instance)". With
            // no shared material, a material with no shader is made.
            get => m_material ??= sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
            // Setting this leaves sharedMaterial unchanged, whereas in Unity the assigned material
            // becomes the renderer's shared material as well.
            set => m_material = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }
}
