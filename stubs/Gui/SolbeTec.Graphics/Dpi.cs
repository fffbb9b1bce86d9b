// Stands in for the renderer's DPI (SolbeTec.Graphics.Dpi): headless every desktop is at 96 DPI, one pixel per DPI pixel.
namespace SolbeTec.Graphics
{
    public readonly record struct Dpi(float Value)
    {
        public static Dpi Zero => new Dpi(0);
        public static Dpi Default => new Dpi(96);

        public float ToPixelsFactor => Value <= 0 ? 1f : Value / 96f;

        public float ToPixels(float _dpiPixels) => _dpiPixels * ToPixelsFactor;
    }
}
