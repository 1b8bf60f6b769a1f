// Stand-in for TextMesh Pro text (TMPro TMP_Text, TextMeshProUGUI, TMP_FontAsset): text kept and laid out in lines with a simple fixed-advance measure; nothing drawn.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum FontWeight
    {
        Thin = 100,
        ExtraLight = 200,
        Light = 300,
        Regular = 400,
        Medium = 500,
        SemiBold = 600,
        Bold = 700,
        Heavy = 800,
        Black = 900
    }

    public struct TMP_LineInfo
    {
        public int characterCount;
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float width;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_LineInfo[] lineInfo = Array.Empty<TMP_LineInfo>();
    }

    public class TMP_FontAsset : ScriptableObject
    {
        public Font sourceFontFile;

        /// <summary>
        /// Only the source font is stored here. TextMesh Pro's CreateFontAsset also builds an atlas
        /// texture and glyph tables.
        /// </summary>
        public static TMP_FontAsset CreateFontAsset(Font font)
        {
            var asset = CreateInstance<TMP_FontAsset>();
            asset.sourceFontFile = font;
            return asset;
        }
    }

    /// <summary>
    /// Text laid out headlessly: rich-text tags are dropped, each character advances half the font size, a line is
    /// 1.2 font sizes high, and words wrap at spaces (not at no-break spaces) to the rect's width.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        private const float AdvancePerSize = 0.5f;
        private const float LineHeightPerSize = 1.2f;

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected float m_fontSizeMin = 18f;
        [SerializeField] protected float m_fontSizeMax = 72f;

        private TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get => m_text;
            set
            {
                m_text = value ?? string.Empty;
                m_textInfo = null;
            }
        }

        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        /// <summary>With auto sizing on, the largest size from min to max at which the text fits its rect.</summary>
        public float fontSize
        {
            get => m_enableAutoSizing ? AutoSize() : m_fontSize;
            set
            {
                m_fontSize = value;
                m_textInfo = null;
            }
        }

        public bool enableAutoSizing
        {
            get => m_enableAutoSizing;
            set
            {
                if (m_enableAutoSizing && !value) m_fontSize = AutoSize();
                m_enableAutoSizing = value;
                m_textInfo = null;
            }
        }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>The layout of the last mesh update (made now if there was none since the text changed).</summary>
        public TMP_TextInfo textInfo => m_textInfo ??= Layout(StripTags(m_text), fontSize, RectWidth());

        /// <summary>
        /// Both arguments are ignored here, and layout is rebuilt every time. In TextMesh Pro, the
        /// arguments decide whether an inactive object is updated and whether the text is parsed
        /// again.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            m_textInfo = Layout(StripTags(m_text), fontSize, RectWidth());
        }

        public float minWidth => 0f;
        public float minHeight => 0f;
        public float preferredWidth => Measure(StripTags(m_text), fontSize, float.PositiveInfinity).x;
        public float preferredHeight => Measure(StripTags(m_text), fontSize, RectWidth()).y;
        public float flexibleWidth => -1f;
        public float flexibleHeight => -1f;

        /// <summary>
        /// These are empty here because the preferred sizes are measured again on each read.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }

        private float RectWidth()
        {
            var width = rectTransform != null ? rectTransform.rect.width : 0f;
            return width > 0f ? width : float.PositiveInfinity;
        }

        private float AutoSize()
        {
            var parsed = StripTags(m_text);
            var width = RectWidth();
            var height = rectTransform != null && rectTransform.rect.height > 0f ? rectTransform.rect.height : float.PositiveInfinity;
            for (var size = Mathf.Floor(m_fontSizeMax); size > m_fontSizeMin; size -= 1f)
            {
                var measured = Measure(parsed, size, width);
                if (measured.x <= width && measured.y <= height) return size;
            }
            return m_fontSizeMin;
        }

        private static Vector2 Measure(string parsed, float size, float width)
        {
            var info = Layout(parsed, size, width);
            var widest = 0f;
            for (var i = 0; i < info.lineCount; i++) widest = Mathf.Max(widest, info.lineInfo[i].width);
            return new Vector2(widest, info.lineCount * size * LineHeightPerSize);
        }

        /// <summary>
        /// Anything between '&lt;' and '&gt;' is dropped, so "a&lt;b&gt;c" and "a&lt;xyz&gt;c" both
        /// give "ac". TextMesh Pro removes only tags it recognises and shows the rest as text.
        /// </summary>
        private static string StripTags(string source)
        {
            if (source.IndexOf('<') < 0) return source;
            var sb = new StringBuilder(source.Length);
            for (var i = 0; i < source.Length; i++)
            {
                var close = source[i] == '<' ? source.IndexOf('>', i + 1) : -1;
                if (close > i + 1 && source.IndexOf('<', i + 1, close - i - 1) < 0)
                {
                    i = close;
                    continue;
                }
                sb.Append(source[i]);
            }
            return sb.ToString();
        }

        /// <summary>Greedy word wrap: a line ends at a newline, or at the last space before the width is exceeded.</summary>
        private static TMP_TextInfo Layout(string parsed, float size, float width)
        {
            var advance = size * AdvancePerSize;
            var lines = new List<TMP_LineInfo>();
            var lineStart = 0;
            var lastSpace = -1;

            void EndLine(int last) => lines.Add(new TMP_LineInfo
            {
                firstCharacterIndex = lineStart,
                lastCharacterIndex = last,
                characterCount = last - lineStart + 1,
                width = (last - lineStart + 1) * advance
            });

            for (var i = 0; i < parsed.Length; i++)
            {
                var c = parsed[i];
                if (c == '\n')
                {
                    EndLine(i);
                    lineStart = i + 1;
                    lastSpace = -1;
                    continue;
                }
                if (c == ' ') lastSpace = i;
                else if ((i - lineStart + 1) * advance > width && lastSpace >= lineStart)
                {
                    EndLine(lastSpace);
                    lineStart = lastSpace + 1;
                    lastSpace = -1;
                }
            }
            if (lineStart < parsed.Length) EndLine(parsed.Length - 1);
            return new TMP_TextInfo { characterCount = parsed.Length, lineCount = lines.Count, lineInfo = lines.ToArray() };
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
