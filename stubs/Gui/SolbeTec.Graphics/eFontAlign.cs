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
        fa_left = Left,
        fa_top = Top,
        fa_right = Right,
        fnAlignLeft = Left,
        fnAlignTop = Top,
    }
}
