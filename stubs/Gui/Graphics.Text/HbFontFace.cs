// Stands in for the renderer's font face (Graphics.Text.HbFontFace). Font rasterising is not available (its library
// is not served): a face is a name and style, with plain monospace metrics.
namespace Graphics.Text
{
    public class HbFontFace
    {
    }
}
