// Stands in for the graphics layer's display density (SolbeTec.Graphics.Dpi): 96 dots per inch headless.
namespace SolbeTec.Graphics
{
    public class Dpi
    {
        public float dpi => 96.0f;
    }
}
