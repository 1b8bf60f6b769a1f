// Stand-in for UnityEngine asset types (Sprite, Material, Shader, Font, TextAsset, Mesh): headless assets that
// keep the values set on them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1,
    }

    public enum SpritePackingMode
    {
        Tight = 0,
        Rectangle = 1,
    }

    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;

        internal Sprite()
            : this(new Texture2D(), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100f, Vector4.zero)
        {
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, Vector4 border)
        {
            m_Texture = texture;
            this.rect = rect;
            this.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            this.pixelsPerUnit = pixelsPerUnit;
            this.border = border;
            name = texture != null ? texture.name : "";
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero, false);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero, false);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero, false);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            // No texture, no sprite (a failed image load reaches here with null).
            if (texture == null) return null;
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
                throw new ArgumentException($"Could not create sprite ({rect.x}, {rect.y}, {rect.width}, {rect.height}) from a {texture.width}x{texture.height} texture.");
            if (pixelsPerUnit <= 0f) throw new ArgumentException("pixelsPerUnit must be greater than zero.");
            return new Sprite(texture, rect, pivot, pixelsPerUnit, border);
        }

        public Texture2D texture => m_Texture;
        public Rect rect { get; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;
        /// <summary>Pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; }
        public float pixelsPerUnit { get; }
        public Vector4 border { get; }
        public bool packed => false;
        public Texture2D associatedAlphaSplitTexture => null;

        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
                var center = new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();

        static Shader()
        {
            EngineLoop.Resetting += () =>
            {
                lock (Globals) Globals.Clear();
            };
        }

        internal Shader()
        {
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        public int maximumLOD { get; set; } = int.MaxValue;
        public bool isSupported => true;

        /// <summary>Every shader name resolves in the headless engine (no shader files to miss).</summary>
        public static Shader Find(string name) => string.IsNullOrEmpty(name) ? null : new Shader { name = name };

        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out var id))
                {
                    id = Ids.Count + 1;
                    Ids[name] = id;
                }
                return id;
            }
        }

        private static void SetGlobal(int id, object value)
        {
            lock (Globals) Globals[id] = value;
        }

        private static T GetGlobal<T>(int id)
        {
            lock (Globals) return Globals.TryGetValue(id, out var v) && v is T t ? t : default;
        }

        public static void SetGlobalFloat(int nameID, float value) => SetGlobal(nameID, value);
        public static void SetGlobalFloat(string name, float value) => SetGlobal(PropertyToID(name), value);
        public static void SetGlobalInt(int nameID, int value) => SetGlobal(nameID, (float)value);
        public static void SetGlobalInt(string name, int value) => SetGlobal(PropertyToID(name), (float)value);
        public static void SetGlobalVector(int nameID, Vector4 value) => SetGlobal(nameID, value);
        public static void SetGlobalVector(string name, Vector4 value) => SetGlobal(PropertyToID(name), value);
        public static void SetGlobalColor(int nameID, Color value) => SetGlobal(nameID, value);
        public static void SetGlobalColor(string name, Color value) => SetGlobal(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) => SetGlobal(nameID, value);
        public static void SetGlobalTexture(string name, Texture value) => SetGlobal(PropertyToID(name), value);
        public static void SetGlobalFloatArray(int nameID, float[] values) => SetGlobal(nameID, (float[])values.Clone());
        public static void SetGlobalFloatArray(string name, float[] values) => SetGlobalFloatArray(PropertyToID(name), values);
        public static void SetGlobalFloatArray(int nameID, List<float> values) => SetGlobal(nameID, values.ToArray());
        public static void SetGlobalFloatArray(string name, List<float> values) => SetGlobal(PropertyToID(name), values.ToArray());
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) => SetGlobal(nameID, (Vector4[])values.Clone());
        public static void SetGlobalVectorArray(string name, Vector4[] values) => SetGlobalVectorArray(PropertyToID(name), values);
        public static void SetGlobalVectorArray(int nameID, List<Vector4> values) => SetGlobal(nameID, values.ToArray());
        public static void SetGlobalVectorArray(string name, List<Vector4> values) => SetGlobal(PropertyToID(name), values.ToArray());

        public static float GetGlobalFloat(int nameID) => GetGlobal<float>(nameID);
        public static float GetGlobalFloat(string name) => GetGlobal<float>(PropertyToID(name));
        public static int GetGlobalInt(int nameID) => (int)GetGlobal<float>(nameID);
        public static int GetGlobalInt(string name) => (int)GetGlobal<float>(PropertyToID(name));
        public static Vector4 GetGlobalVector(int nameID) => GetGlobal<Vector4>(nameID);
        public static Color GetGlobalColor(int nameID) => GetGlobal<Color>(nameID);
        public static float[] GetGlobalFloatArray(int nameID) => GetGlobal<float[]>(nameID);
        public static Vector4[] GetGlobalVectorArray(int nameID) => GetGlobal<Vector4[]>(nameID);
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        internal Material()
            : this(Shader.Find("Sprites/Default"))
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            shader = source.shader;
            name = source.name;
            foreach (var pair in source.properties) properties[pair.Key] = pair.Value;
            foreach (var k in source.keywords) keywords.Add(k);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 3000;
        public string[] shaderKeywords
        {
            get
            {
                var result = new string[keywords.Count];
                keywords.CopyTo(result);
                return result;
            }
            set
            {
                keywords.Clear();
                if (value != null) foreach (var k in value) keywords.Add(k);
            }
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => GetTexture("_MainTex");
            set => SetTexture("_MainTex", value);
        }

        /// <summary>
        /// HasProperty is true only once a value has been set on this material, since the stub has
        /// no shader property list; in Unity it is true for any property the shader declares, set
        /// or not.
        /// </summary>
        public bool HasProperty(string name) => properties.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => properties.ContainsKey(nameID);

        public void SetFloat(string name, float value) => properties[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public void SetInt(string name, int value) => properties[Shader.PropertyToID(name)] = (float)value;
        public void SetInt(int nameID, int value) => properties[nameID] = (float)value;
        public void SetInteger(string name, int value) => SetInt(name, value);
        public void SetColor(string name, Color value) => properties[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public void SetVector(string name, Vector4 value) => properties[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => properties[nameID] = value;
        public void SetTexture(string name, Texture value) => properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;
        public void SetFloatArray(string name, float[] values) => properties[Shader.PropertyToID(name)] = values;
        public void SetVectorArray(string name, Vector4[] values) => properties[Shader.PropertyToID(name)] = values;

        private T Get<T>(int id) => properties.TryGetValue(id, out var v) && v is T t ? t : default;

        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get<float>(nameID);
        public int GetInt(string name) => (int)Get<float>(Shader.PropertyToID(name));
        public int GetInt(int nameID) => (int)Get<float>(nameID);
        public Color GetColor(string name) => properties.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : Color.white;
        public Color GetColor(int nameID) => properties.TryGetValue(nameID, out var v) && v is Color c ? c : Color.white;
        public Vector4 GetVector(string name) => Get<Vector4>(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => Get<Vector4>(nameID);
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (var pair in mat.properties) properties[pair.Key] = pair.Value;
        }
    }

    public sealed class Font : Object
    {
        internal Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
            // The engine treats the argument as a font file path when it names one.
            if (!string.IsNullOrEmpty(name) && File.Exists(name))
            {
                path = name;
                this.name = Path.GetFileNameWithoutExtension(name);
            }
        }

        internal string path { get; }
        public int fontSize { get; set; } = 16;
        public bool dynamic => true;
        public Material material { get; set; }
        public string[] fontNames { get; set; } = Array.Empty<string>();

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size };
        /// <summary>
        /// Always gives an empty array here, while Unity lists the fonts installed on the operating
        /// system.
        /// </summary>
        public static string[] GetOSInstalledFontNames() => Array.Empty<string>();
        /// <summary>
        /// Always true in this stub; Unity reports whether the font actually contains the
        /// character.
        /// </summary>
        public bool HasCharacter(char c) => true;
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;
        private string m_Text;

        public TextAsset()
            : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
            m_Bytes = Encoding.UTF8.GetBytes(m_Text);
        }

        /// <summary>Stand-in only: an asset made from a file's raw bytes (Resources.Load of any file).</summary>
        public TextAsset(byte[] bytes)
        {
            m_Bytes = bytes ?? Array.Empty<byte>();
        }

        public string text => m_Text ??= DecodeText(m_Bytes);
        public byte[] bytes => m_Bytes;
        public long dataSize => m_Bytes.Length;

        private static string DecodeText(byte[] data)
        {
            // Strip a UTF-8 byte-order mark, as the engine does.
            if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
                return Encoding.UTF8.GetString(data, 3, data.Length - 3);
            return Encoding.UTF8.GetString(data);
        }

        public override string ToString() => text;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = Array.Empty<Vector3>();

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = value ?? Array.Empty<Vector3>();
                RecalculateBounds();
            }
        }

        /// <summary>
        /// Triangle indices are stored without any check against the vertex count; Unity rejects
        /// indices that point past the vertices and reports an error.
        /// </summary>
        public int[] triangles { get; set; } = Array.Empty<int>();
        public Vector2[] uv { get; set; } = Array.Empty<Vector2>();
        public Color[] colors { get; set; } = Array.Empty<Color>();
        public Vector3[] normals { get; set; } = Array.Empty<Vector3>();
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get; set; }

        public void Clear()
        {
            m_Vertices = Array.Empty<Vector3>();
            triangles = Array.Empty<int>();
            uv = Array.Empty<Vector2>();
            colors = Array.Empty<Color>();
            normals = Array.Empty<Vector3>();
            bounds = default;
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        /// <summary>
        /// The submesh argument is ignored: every call replaces the single triangle list. Unity
        /// keeps separate index lists per submesh.
        /// </summary>
        public void SetTriangles(int[] inTriangles, int submesh) => triangles = inTriangles;
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();
        /// <summary>
        /// The channel argument is ignored and the list always lands in uv; Unity writes to the UV
        /// channel given by the number.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> inUvs) => uv = inUvs.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            for (var i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            bounds = b;
        }

        /// <summary>
        /// Does nothing in this stub, so normals keep whatever was assigned; Unity computes them
        /// from the triangles and vertex positions.
        /// </summary>
        public void RecalculateNormals()
        {
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled = 0,
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8,
    }

    public enum StencilOp
    {
        Keep = 0,
        Zero = 1,
        Replace = 2,
        IncrementSaturate = 3,
        DecrementSaturate = 4,
        Invert = 5,
        IncrementWrap = 6,
        DecrementWrap = 7,
    }

    public enum ColorWriteMask
    {
        Alpha = 1,
        Blue = 2,
        Green = 4,
        Red = 8,
        All = 15,
    }

    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public bool sortAtRoot { get; set; }
    }
}
