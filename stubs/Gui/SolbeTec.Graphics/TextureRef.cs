// Stands in for the graphics layer's texture reference (SolbeTec.Graphics.TextureRef): the image file
// a gadget would show, kept; it counts as loaded when the file is there (nothing is decoded: its size is 0).
namespace SolbeTec.Graphics
{
    public class TextureRef : IDisposable
    {
        public string Path { get; }

        public TextureRef(string _path)
        {
            Path = _path;
        }

        public bool IsLoaded => File.Exists(Path);
        public int width => 0;
        public int height => 0;

        private readonly Texture m_texture = new Texture();

        /// <summary>The texture the renderer holds.</summary>
        public Texture GetActualTexture() => m_texture;

        public void Dispose()
        {
        }
    }
}
