// Stands in for the graphics layer's texture manager (SolbeTec.Graphics.TextureManager): a reference to the image
// file, never loaded headless.
namespace SolbeTec.Graphics
{
    public static class TextureManager
    {
        public static TextureRef Load(string _path, int _flags = 0) => new TextureRef(_path);
    }
}
