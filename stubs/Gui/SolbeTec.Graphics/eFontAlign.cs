// Stands in for the GUI toolkit's text alignment (SolbeTec.Graphics.eFontAlign).
namespace SolbeTec.Graphics
{
    public enum eFontAlign
    {
        Left,
        Middle,
        Top,
        Right,
        Bottom,
    }
}
