// Stands in for the renderer's DPI helpers (SolbeTec.Graphics.Dpi): headless, one pixel per DPI pixel.
namespace SolbeTec.Graphics
{
    public struct Dpi
    {
    }
}
