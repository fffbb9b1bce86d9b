// Stands in for the graphics layer's texture reference (SolbeTec.Graphics.TextureRef): the image a gadget would show,
// kept, never loaded (a blank texture of the image's size).
using SolbeTec.Core.Utils;

namespace SolbeTec.Graphics
{
    public class Texture
    {
        public int width { get; set; }
        public int height { get; set; }
        public ImageRef ImageRef { get; set; }
        /// <summary>Whether its image is read (a file's texture is never read headless).</summary>
        public bool IsLoaded => ImageRef?.IsLoaded ?? false;

        public void ClearRegion(irect _region, Colour _colour)
        {
        }
    }

    public class TextureRef : IDisposable
    {
        public string Path { get; }
        public Texture ActualTexture { get; }
        public int width => ActualTexture.width;
        public int height => ActualTexture.height;
        public bool IsLoaded => ActualTexture.IsLoaded;

        /// <summary>The texture itself.</summary>
        public Texture GetActualTexture() => ActualTexture;

        public WeakEvent<Action<TextureRef>> OnLoad { get; } = new WeakEvent<Action<TextureRef>>();

        public TextureRef(string _path)
        {
            Path = _path;
            ActualTexture = new Texture { ImageRef = new ImageRef(_path) };
        }

        public TextureRef(ImageRef _image)
        {
            Path = _image?.Path;
            ActualTexture = new Texture { width = _image?.width ?? 0, height = _image?.height ?? 0, ImageRef = _image };
        }

        public void Dispose()
        {
        }
    }

    [Flags]
    public enum RendererTextureFlags
    {
        None = 0,
    }

    /// <summary>Textures made from images (blank headless).</summary>
    public static class TextureManager
    {
        public static TextureRef Create(ImageRef _image) => new TextureRef(_image);

        public static TextureRef Load(string _path) => new TextureRef(_path);

        public static TextureRef CreateRenderTarget(ImageRef _image, RendererTextureFlags _flags) => new TextureRef(_image);
    }
}
