// Stands in for the graphics layer's fonts (SolbeTec.Graphics.FontTTF): a font is its face and size; nothing is
// rasterised.
namespace SolbeTec.Graphics
{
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
