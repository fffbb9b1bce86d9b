// Stands in for the SharpFont package's style flags (SharpFont.StyleFlags; the font rasterising package is not
// served): the styles a font face is asked for by. Nothing is rasterised.
namespace SharpFont
{
    [Flags]
    public enum StyleFlags
    {
        None = 0,
        Italic = 1,
        Bold = 2,
    }
}
