// Stands in for the graphics layer's icon-font glyph (Graphics.IconTTF): the table of icon names a plugin
// registers for its glyph codes, kept, never drawn.
namespace Graphics
{
    public class IconTTF
    {
        /// <summary>Icon name to its glyph code in the icon font.</summary>
        public static Dictionary<string, uint> Indirection { get; } = new Dictionary<string, uint>();
    }
}
