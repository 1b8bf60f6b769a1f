// Stand-in for UnityEngine.Texture / Texture2D / RenderTexture / ImageConversion: headless textures that keep
// their size and a plain pixel buffer (no GPU); image bytes are read only for their width and height.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RGBAHalf = 17,
        RGBAFloat = 20,
        ETC2_RGBA8 = 47,
        ASTC_4x4 = 48,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        protected Texture()
        {
        }

        public virtual int width
        {
            get => m_Width;
            set => m_Width = value;
        }

        public virtual int height
        {
            get => m_Height;
            set => m_Height = value;
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public int mipmapCount { get; protected set; } = 1;
        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f);
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        internal Texture2D()
            : this(100, 100)
        {
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
            : this(width, height, textureFormat, mipChain)
        {
        }

        public TextureFormat format { get; private set; }
        public bool isReadable { get; private set; } = true;

        /// <summary>
        /// Each access builds a new 4 by 4 texture here, while Unity returns one shared built-in
        /// texture.
        /// </summary>
        public static Texture2D whiteTexture => Filled(new Color32(255, 255, 255, 255));
        public static Texture2D blackTexture => Filled(new Color32(0, 0, 0, 255));

        private static Texture2D Filled(Color32 color)
        {
            var t = new Texture2D(4, 4);
            t.SetPixels32(Fill(color, 16));
            return t;
        }

        private static Color32[] Fill(Color32 color, int count)
        {
            var result = new Color32[count];
            Array.Fill(result, color);
            return result;
        }

        private Color32[] Pixels => pixels ??= new Color32[m_Width * m_Height];

        public bool Reinitialize(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            pixels = null;
            return true;
        }

        public bool Reinitialize(int width, int height, TextureFormat textureFormat, bool hasMipMap)
        {
            format = textureFormat;
            return Reinitialize(width, height);
        }

        public bool Resize(int width, int height) => Reinitialize(width, height);

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            // Out-of-range coordinates are always clamped here; Unity clamps or repeats them
            // according to wrapMode.
            x = Math.Clamp(x, 0, m_Width - 1);
            y = Math.Clamp(y, 0, m_Height - 1);
            return Pixels[y * m_Width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = color;
        }

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();

        /// <summary>
        /// The mip level is ignored and the full-size pixels come back; Unity returns the smaller
        /// pixels of that mip level.
        /// </summary>
        public Color32[] GetPixels32(int miplevel) => GetPixels32();

        public Color[] GetPixels()
        {
            var source = Pixels;
            var result = new Color[source.Length];
            for (var i = 0; i < source.Length; i++) result[i] = source[i];
            return result;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (var j = 0; j < blockHeight; j++)
            for (var i = 0; i < blockWidth; i++)
                result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }

        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            var target = Pixels;
            for (var j = 0; j < blockHeight; j++)
            for (var i = 0; i < blockWidth; i++)
            {
                int tx = x + i, ty = y + j;
                if (tx < 0 || ty < 0 || tx >= m_Width || ty >= m_Height) continue;
                target[ty * m_Width + tx] = colors[j * blockWidth + i];
            }
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            var converted = new Color32[colors.Length];
            for (var i = 0; i < colors.Length; i++) converted[i] = colors[i];
            SetPixels32(x, y, blockWidth, blockHeight, converted);
        }

        /// <summary>
        /// Empty here since there is no GPU copy; Unity uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) isReadable = false;
        }

        /// <summary>
        /// Empty in this stub, so format does not change; Unity compresses the texture and changes
        /// its format.
        /// </summary>
        public void Compress(bool highQuality)
        {
        }

        /// <summary>Reads the size from PNG or JPEG bytes; the pixels stay blank (no decoding in the headless engine).</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || !ImageHeader.TryReadSize(data, out var w, out var h)) return false;
            Reinitialize(w, h, TextureFormat.RGBA32, false);
            if (markNonReadable) isReadable = false;
            return true;
        }

        public byte[] EncodeToPNG() => PngWriter.Write(m_Width, m_Height, Pixels);

        /// <summary>
        /// Returns PNG bytes, not JPEG as Unity does, and the quality argument below is ignored.
        /// </summary>
        public byte[] EncodeToJPG() => EncodeToPNG();

        public byte[] EncodeToJPG(int quality) => EncodeToPNG();

        /// <summary>Places the textures into this one (shelf packing, largest first) and returns each one's UV rect, in input order.</summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
        {
            var sizes = new Vector2[textures.Length];
            for (var i = 0; i < textures.Length; i++)
                sizes[i] = textures[i] != null ? new Vector2(textures[i].width, textures[i].height) : Vector2.zero;
            var placed = new List<Rect>();
            var atlasSize = 1;
            while (atlasSize < maximumAtlasSize && !GenerateAtlas(sizes, padding, atlasSize, placed)) atlasSize <<= 1;
            atlasSize = Math.Min(atlasSize, maximumAtlasSize);
            var scale = 1f;
            while (!GenerateAtlas(Scaled(sizes, scale), padding, atlasSize, placed) && scale > 0.01f) scale *= 0.5f;
            Reinitialize(atlasSize, atlasSize);
            var result = new Rect[textures.Length];
            for (var i = 0; i < textures.Length; i++)
            {
                var r = i < placed.Count ? placed[i] : new Rect(0, 0, 0, 0);
                var source = textures[i];
                // When the sizes had to be scaled down to fit, the rects shrink but no pixels are
                // copied, so the atlas stays blank there; Unity scales the textures' pixels into
                // it.
                if (source != null && r.width > 0 && r.height > 0 && scale == 1f)
                    SetPixels32((int)r.x, (int)r.y, (int)r.width, (int)r.height, source.GetPixels32());
                result[i] = new Rect(r.x / atlasSize, r.y / atlasSize, r.width / atlasSize, r.height / atlasSize);
            }
            if (makeNoLongerReadable) isReadable = false;
            return result;
        }

        private static Vector2[] Scaled(Vector2[] sizes, float scale)
        {
            var result = new Vector2[sizes.Length];
            for (var i = 0; i < sizes.Length; i++) result[i] = new Vector2(Mathf.Floor(sizes[i].x * scale), Mathf.Floor(sizes[i].y * scale));
            return result;
        }

        /// <summary>Shelf packing of the sizes into a square of atlasSize; rects in input order, false when they do not fit.</summary>
        public static bool GenerateAtlas(Vector2[] sizes, int padding, int atlasSize, List<Rect> results)
        {
            results.Clear();
            var order = new int[sizes.Length];
            for (var i = 0; i < order.Length; i++) order[i] = i;
            Array.Sort(order, (a, b) => sizes[b].y.CompareTo(sizes[a].y));
            var rects = new Rect[sizes.Length];
            float x = 0f, y = 0f, shelfHeight = 0f;
            var fits = true;
            foreach (var i in order)
            {
                var w = sizes[i].x;
                var h = sizes[i].y;
                if (w > atlasSize || h > atlasSize)
                {
                    fits = false;
                    break;
                }
                if (x + w > atlasSize)
                {
                    x = 0f;
                    y += shelfHeight + padding;
                    shelfHeight = 0f;
                }
                if (y + h > atlasSize)
                {
                    fits = false;
                    break;
                }
                rects[i] = new Rect(x, y, w, h);
                x += w + padding;
                shelfHeight = Math.Max(shelfHeight, h);
            }
            if (!fits)
            {
                for (var i = 0; i < sizes.Length; i++) results.Add(new Rect(0, 0, 0, 0));
                return false;
            }
            results.AddRange(rects);
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture()
            : this(256, 256, 0)
        {
        }

        public RenderTexture(int width, int height, int depth)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth)
        {
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; } = RenderTextureFormat.Default;
        public bool IsCreated() => created;
        private bool created;

        public static RenderTexture active { get; set; }

        public bool Create()
        {
            created = true;
            return true;
        }

        public void Release() => created = false;

        public void DiscardContents()
        {
        }

        /// <summary>
        /// Each call makes a new texture here; Unity reuses pooled temporaries, and its
        /// ReleaseTemporary returns them to the pool rather than only releasing them.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.EncodeToJPG();
    }

    internal static class ImageHeader
    {
        public static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            // PNG: signature, then the IHDR chunk with big-endian width and height.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16, 4));
                height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20, 4));
                return width > 0 && height > 0;
            }
            // JPEG: walk the segments to a start-of-frame marker.
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }
                    var marker = data[i + 1];
                    if (marker == 0xFF)
                    {
                        i++;
                        continue;
                    }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                    {
                        i += 2;
                        continue;
                    }
                    var length = (data[i + 2] << 8) | data[i + 3];
                    var isFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (isFrame)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        return width > 0 && height > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }

    internal static class PngWriter
    {
        private static readonly uint[] CrcTable = MakeCrcTable();

        public static byte[] Write(int width, int height, Color32[] pixels)
        {
            using var output = new MemoryStream();
            output.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(0), width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8; // bit depth
            header[9] = 6; // RGBA
            WriteChunk(output, "IHDR", header);
            using (var raw = new MemoryStream())
            {
                using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                {
                    var row = new byte[1 + width * 4];
                    // PNG rows go top to bottom; texture rows are stored bottom to top.
                    for (var y = height - 1; y >= 0; y--)
                    {
                        row[0] = 0;
                        for (var x = 0; x < width; x++)
                        {
                            var c = pixels[y * width + x];
                            row[1 + x * 4] = c.r;
                            row[2 + x * 4] = c.g;
                            row[3 + x * 4] = c.b;
                            row[4 + x * 4] = c.a;
                        }
                        z.Write(row, 0, row.Length);
                    }
                }
                WriteChunk(output, "IDAT", raw.ToArray());
            }
            WriteChunk(output, "IEND", Array.Empty<byte>());
            return output.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var buffer = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(buffer, data.Length);
            s.Write(buffer);
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes);
            s.Write(data);
            var crc = 0xFFFFFFFFu;
            foreach (var b in typeBytes) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            foreach (var b in data) crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            BinaryPrimitives.WriteUInt32BigEndian(buffer, crc ^ 0xFFFFFFFFu);
            s.Write(buffer);
        }

        private static uint[] MakeCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[n] = c;
            }
            return table;
        }
    }
}
