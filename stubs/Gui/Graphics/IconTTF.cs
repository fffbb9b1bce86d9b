// Stands in for the GUI toolkit's icon reference (Graphics.IconTTF): an icon given as a file path or as
// ["font", "glyph"] (a glyph of an icon font); nothing is drawn.
using SolbeTec.Core.Utils;

namespace Graphics
{
    public class IconTTF
    {
        public string Name { get; }
        public string FontName { get; }
        public int Glyph { get; }
        public int FontSize { get; set; } = 12;

        /// <summary>Glyph names and their code points in the icon fonts.</summary>
        public static Dictionary<string, uint> Indirection { get; } = new Dictionary<string, uint>();

        /// <summary>The glyph of the name (its code point from Indirection) in the icon font.</summary>
        public IconTTF(string _fontName, string _glyphName)
            : this(_glyphName, _fontName, Indirection.TryGetValue(_glyphName ?? string.Empty, out uint code) ? (int)code : 0)
        {
        }

        private IconTTF(string _name, string _fontName, int _glyph)
        {
            Name = _name;
            FontName = _fontName;
            Glyph = _glyph;
        }

        /// <summary>The size the glyph is drawn at.</summary>
        public int VectorIconSizeDPI { get; set; }

        /// <summary>The icon path of a glyph of an icon font: ["font", "glyph"].</summary>
        public static string ToString(string _fontName, string _glyph) => $"[\"{_fontName}\", \"{_glyph}\"]";

        /// <summary>The font icon the path names, or null when it names an image file.</summary>
        public static IconTTF TryParse(string _name) => FromString(_name) is { FontName: not null } icon ? icon : null;

        /// <summary>Draws the glyph (nothing headless).</summary>
        public void Draw(float _x, float _y, bool _centre, Colour _colour)
        {
        }

        public static IconTTF FromString(string _name)
        {
            if (string.IsNullOrEmpty(_name))
                return null;
            var parts = _name.Trim().TrimStart('[').TrimEnd(']').Split(',').Select(p => p.Trim().Trim('"')).ToArray();
            return parts.Length == 2 ? new IconTTF(_name, parts[0], parts[1].Length > 0 ? parts[1][0] : ' ') : new IconTTF(_name, null, 0);
        }

        /// <summary>The glyph to draw (its character; no glyph image headless).</summary>
        public IconGlyph GetGlyph() => new IconGlyph(this);

        public override string ToString() => Name;
    }

    public class IconGlyph
    {
        /// <summary>Where the glyph sits on its font's texture page (blank headless).</summary>
        public sealed class Slot
        {
            public irect loc = new irect(0, 0, 0, 0);
            public TexturePage TexturePage { get; } = new TexturePage();
        }

        public sealed class TexturePage
        {
            public SolbeTec.Graphics.Texture GetActualTexture() => new SolbeTec.Graphics.Texture();
        }

        public Slot slot { get; } = new Slot();
        public IconTTF Icon { get; }
        public int width => Icon.FontSize;
        public int height => Icon.FontSize;

        public IconGlyph(IconTTF _icon)
        {
            Icon = _icon;
        }
    }
}

namespace Graphics
{
    /// <summary>Whether a font icon was parsed (callers test TryParse's result as a value that may be missing).</summary>
    public static class IconTTFExtensions
    {
        extension(IconTTF _icon)
        {
            public bool HasValue => _icon != null;
        }
    }
}
