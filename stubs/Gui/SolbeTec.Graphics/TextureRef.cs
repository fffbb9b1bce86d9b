// Stands in for the graphics layer's texture reference (SolbeTec.Graphics.TextureRef): the image file
// a gadget would show, kept, never loaded.
namespace SolbeTec.Graphics
{
    public class TextureRef : IDisposable
    {
        public string Path { get; }
        public int width => 0;
        public int height => 0;
        public bool IsLoaded => false;

        public TextureRef(string _path)
        {
            Path = _path;
        }

        /// <summary>The texture itself (none: it is never loaded).</summary>
        public Texture GetActualTexture() => null;

        public void Dispose()
        {
        }
    }
}
