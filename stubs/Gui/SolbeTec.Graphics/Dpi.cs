// Stands in for the renderer's DPI (SolbeTec.Graphics.Dpi): headless every desktop is at 96 DPI, one pixel per DPI pixel.
namespace SolbeTec.Graphics
{
    public readonly record struct Dpi(float Value)
    {
        public static Dpi Zero => new Dpi(0);
        public static Dpi Default => new Dpi(96);

        /// <summary>The dots per inch (Value, as the display code spells it).</summary>
        public float dpi => Value;

        public float ToPixelsFactor => Value <= 0 ? 1f : Value / 96f;

        public float ToPixels(float _dpiPixels) => _dpiPixels * ToPixelsFactor;
    }
}
