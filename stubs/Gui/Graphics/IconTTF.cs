// Stands in for the graphics layer's font icon (Graphics.IconTTF): the icon font and glyph a gadget would show,
// kept, never drawn; Indirection maps a glyph's name to its code point in the font.
namespace Graphics
{
    public class IconTTF
    {
        public static Dictionary<string, uint> Indirection { get; } = new Dictionary<string, uint>();

        public string Font { get; }
        public string Glyph { get; }

        public IconTTF(string _font, string _glyph)
        {
            Font = _font;
            Glyph = _glyph;
        }
    }
}
