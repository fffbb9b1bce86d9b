// Stands in for the graphics layer's font manager (SolbeTec.Graphics.FontManager): the font families the machine has
// (the renderer's, see Graphics.Text.HbFontManager).
namespace SolbeTec.Graphics
{
    public static class FontManager
    {
        public static IEnumerable<string> GetFontFamilyNames() => global::Graphics.Text.HbFontManager.GetOrderedFontFamilies().Keys;
    }
}
