// Stand-in for Unity: assets (sprites, textures, fonts, text, materials, meshes), PlayerPrefs, Resources and WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class Texture : Object
    {
        [SerializeField] protected int m_Width, m_Height;
        public int width => m_Width;
        public int height => m_Height;
    }

    public class Texture2D : Texture
    {
        [SerializeField] byte[] m_Bytes = new byte[0];

        Texture2D() { }  // for Instantiate's copy
        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }

        /// <summary>Keeps the encoded image as given (not decoded; width and height stay as they are).</summary>
        public bool LoadImage(byte[] data) { m_Bytes = data ?? new byte[0]; return true; }

        /// <summary>Not Unity API: the bytes last given to LoadImage.</summary>
        public byte[] bytes => m_Bytes;
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class TextAsset : Object
    {
        [SerializeField] byte[] m_Bytes = new byte[0];

        public TextAsset() { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }

        public byte[] bytes => m_Bytes;
        public string text => Encoding.UTF8.GetString(m_Bytes);
    }

    /// <summary>Named properties: numbers (SetInt/SetFloat) and vectors (SetVector/SetColor) share one
    /// name space each, as in Unity. A property exists once a value was set for it.</summary>
    public class Material : Object
    {
        [SerializeField] Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        [SerializeField] Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();

        public Material() { }

        public bool HasProperty(string name) => name != null && (m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name));

        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var v) ? v : 0f;
        public void SetInt(string name, int value) { m_Floats[name] = value; }
        public int GetInt(string name) => (int)GetFloat(name);

        public void SetVector(string name, Vector4 value) { m_Vectors[name] = value; }
        public Vector4 GetVector(string name) => m_Vectors.TryGetValue(name, out var v) ? v : default;
        public void SetColor(string name, Color value) { m_Vectors[name] = new Vector4 { x = value.r, y = value.g, z = value.b, w = value.a }; }
        public Color GetColor(string name) { var v = GetVector(name); return new Color { r = v.x, g = v.y, b = v.z, a = v.w }; }
    }

    public class Mesh : Object
    {
        [SerializeField] List<int[]> m_SubMeshes = new List<int[]>();

        /// <summary>All submeshes' triangles concatenated; setting it leaves one submesh.</summary>
        public int[] triangles
        {
            get => m_SubMeshes.SelectMany(t => t).ToArray();
            set { m_SubMeshes.Clear(); m_SubMeshes.Add((int[])(value ?? new int[0]).Clone()); }
        }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            }
        }

        /// <summary>Sets one submesh's triangles (three vertex indices each); grows subMeshCount if needed.</summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0) throw new ArgumentOutOfRangeException(nameof(submesh));
            if (subMeshCount <= submesh) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = (int[])(triangles ?? new int[0]).Clone();
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) throw new IndexOutOfRangeException("Submesh index out of bounds: " + submesh);
            return (int[])m_SubMeshes[submesh].Clone();
        }
    }

    /// <summary>Strings kept in memory; Save writes them to PlayerPrefs.json in the working directory,
    /// which is read back on first use.</summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";
        static Dictionary<string, string> prefs;

        static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), FileName);

        static Dictionary<string, string> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                prefs = new Dictionary<string, string>();
                try
                {
                    if (File.Exists(FilePath))
                        prefs = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? prefs;
                }
                catch (Exception e) when (e is JsonException || e is IOException) { }
                return prefs;
            }
        }

        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static void SetString(string key, string value) { Prefs[key] = value; }
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteAll() { Prefs.Clear(); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }

        /// <summary>Drops the in-memory copy: the next use reads the file again.</summary>
        internal static void Reset() { prefs = null; }
    }

    /// <summary>Reads the files under Resources/ beside the program as TextAssets.</summary>
    public static class Resources
    {
        public static Object[] LoadAll(string path)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", path ?? "");
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => (Object)new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) })
                .ToArray();
        }

        // Nothing is cached here, so there is nothing to drop.
        public static void UnloadAsset(Object assetToUnload) { }
    }

    /// <summary>Fetches a URL in the background: http/https through HttpClient, file:// URLs and plain
    /// paths from disk. Yieldable until done.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly HttpClient client = new HttpClient();

        readonly Task task;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url) { task = Task.Run(() => Fetch(url)); }

        async Task Fetch(string url)
        {
            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    using var response = await client.GetAsync(uri);
                    m_Bytes = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                        m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                else if (uri == null || uri.IsFile)
                    m_Bytes = await File.ReadAllBytesAsync(uri != null ? uri.LocalPath : url);
                else
                    m_Error = "Unsupported protocol: " + uri.Scheme;
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
        }

        public override bool keepWaiting => !task.IsCompleted;
        public bool isDone => task.IsCompleted;

        /// <summary>Null on success (and while fetching), else the reason, e.g. "404 Not Found".</summary>
        public string error => task.IsCompleted ? m_Error : null;
        public byte[] bytes => task.IsCompleted ? m_Bytes : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);

        /// <summary>A new Texture2D holding the fetched bytes; null until done.</summary>
        public Texture2D texture
        {
            get
            {
                if (!task.IsCompleted) return null;
                var tex = new Texture2D(0, 0);
                tex.LoadImage(m_Bytes);
                return tex;
            }
        }

        public Texture2D textureNonReadable => texture;
    }
}
