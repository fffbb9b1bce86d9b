/*
 * Editable canvas settings: backdrop and backdrop image visibility, image path and opacity,
 * backdrop size and float offsets, and integer x and y origin.
 */
namespace SolbeTec.Resources
{
    public interface ICanvasSettings
    {
        bool showBackdrop { get; set; }
        bool showBackdropImage { get; set; }
        string backdropImagePath { get; set; }
        float backdropImageOpacity { get; set; }
        int backdropWidth { get; set; }
        int backdropHeight { get; set; }
        float backdropXOffset { get; set; }
        float backdropYOffset { get; set; }
        int xorigin { get; set; }
        int yorigin { get; set; }
    }
}
