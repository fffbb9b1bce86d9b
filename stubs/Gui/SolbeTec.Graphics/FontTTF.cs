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

        /// <summary>The font at the screen's scale (headless: itself).</summary>
        public FontTTF FontForCurrentDPI() => this;
    }
}
