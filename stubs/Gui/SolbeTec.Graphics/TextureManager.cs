// Stands in for the graphics layer's texture cache (SolbeTec.Graphics.TextureManager): a reference to the file.
namespace SolbeTec.Graphics
{
    public static class TextureManager
    {
        public static TextureRef Load(string _path) => new TextureRef(_path);
    }
}
