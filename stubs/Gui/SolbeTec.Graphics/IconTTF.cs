// Stands in for the graphics layer's font icon (SolbeTec.Graphics.IconTTF): the icon font and glyph a gadget
// would show, kept, never drawn.
namespace SolbeTec.Graphics
{
    public class IconTTF
    {
        public string Font { get; }
        public string Glyph { get; }

        public IconTTF(string _font, string _glyph)
        {
            Font = _font;
            Glyph = _glyph;
        }
    }
}
