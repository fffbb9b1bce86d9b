// Stands in for the graphics layer's fonts (SolbeTec.Graphics.FontTTF, FontManager, eFontStyleFlags, eRenderMode): a
// font is its face and size; nothing is rasterised.
namespace SolbeTec.Graphics
{
    [Flags]
    public enum eFontStyleFlags
    {
        Normal = 0,
        Regular = Normal,
        NORMAL = Normal,
        Bold = 1,
        BOLD = Bold,
        Italic = 2,
        ITALIC = Italic,
    }

    public enum eRenderMode
    {
        DEFAULT,
        Mono,
        Clear,
    }

    public static class FontManager
    {
        /// <summary>The font families the machine has (the renderer's, see Graphics.Text.HbFontManager).</summary>
        public static IEnumerable<string> GetFontFamilyNames() => global::Graphics.Text.HbFontManager.GetOrderedFontFamilies().Keys;

        private static readonly Dictionary<(string, float, eFontStyleFlags), FontTTF> ms_fonts = new();

        /// <summary>The font of the face, size and style (one instance each; the render mode draws nothing here).</summary>
        public static FontTTF GetFont(string _name, float _size, eFontStyleFlags _style, eRenderMode _renderMode, string _styleName = null, bool _scaled = false)
        {
            lock (ms_fonts)
            {
                var key = (_name, _size, _style);
                if (!ms_fonts.TryGetValue(key, out var font))
                    ms_fonts[key] = font = new FontTTF(_name, _size);
                return font;
            }
        }
    }

    public class FontTTF
    {
        public string Name { get; }
        public float Size { get; }

        public FontTTF(string _name, float _size)
        {
            Name = _name;
            Size = _size;
        }

        /// <summary>The height of a line of text (headless: the size).</summary>
        public float FontHeight => Size;

        /// <summary>The font at the screen's scale (headless: the same size).</summary>
        public FontTTFforDPI FontForCurrentDPI() => this as FontTTFforDPI ?? (m_forDpi ??= new FontTTFforDPI(Name, Size));
        private FontTTFforDPI m_forDpi;

        // Text measured headless: half the size a character wide, the size a line high.
        public float SpaceWidth => Size / 2;
        public float GetHeight() => FontHeight;
        public float GetWidth(string _text, int _start = 0) => (_text ?? string.Empty).Length > _start ? ((_text.Length - _start) * Size / 2) : 0f;

        public void MeasureString(string _text, out float _width, out float _height)
        {
            _width = GetWidth(_text, 0);
            _height = FontHeight;
        }

        public void MeasureStringLines(string _text, out float _width, out float _height)
        {
            var lines = (_text ?? string.Empty).Split('\n');
            _width = lines.Max(l => GetWidth(l, 0));
            _height = lines.Length * FontHeight;
        }
    }

    /// <summary>A font at the screen's scale (the same headless).</summary>
    public class FontTTFforDPI : FontTTF
    {
        public FontTTFforDPI(string _name, float _size) : base(_name, _size)
        {
        }

        /// <summary>Each character's width (headless: half the size).</summary>
        public IEnumerable<(char glyph, float glyphWidth)> GetGlyphWidths(string _text) => _text.Select(c => (c, SpaceWidth));
    }
}
