// Stands in for the renderer's font manager (Graphics.Text.HbFontManager): the faces by name (no rasterising).
namespace Graphics.Text
{
    public static class HbFontManager
    {
    }
}
