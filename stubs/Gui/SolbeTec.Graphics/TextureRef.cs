// Stands in for the graphics layer's texture reference (SolbeTec.Graphics.TextureRef): the image file
// a gadget would show, kept, never loaded.
namespace SolbeTec.Graphics
{
    public class TextureRef
    {
        public string Path { get; }

        public TextureRef(string _path)
        {
            Path = _path;
        }
    }
}
