// Stands in for the graphics layer's loaded texture (SolbeTec.Graphics.Texture); none is loaded, headless.
namespace SolbeTec.Graphics
{
    public class Texture
    {
        public SolbeTec.Core.Utils.ImageRef ImageRef { get; }
        public bool IsLoaded => false;
    }
}
