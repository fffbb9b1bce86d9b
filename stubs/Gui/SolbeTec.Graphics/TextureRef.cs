// Stands in for the graphics layer's texture reference (SolbeTec.Graphics.TextureRef): the image a gadget would show,
// kept, never loaded (a blank texture of the image's size; a PNG file's size is read from its header).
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
        public RendererTextureFlags Filter { get; set; }

        public void ClearRegion(irect _region, Colour _colour)
        {
        }

        /// <summary>The texture's pixels, a row after another (blank headless).</summary>
        public uint[] GetPixelsToArray() => new uint[Math.Max(0, width * height)];
    }

    public class TextureRef : IDisposable
    {
        public string Path { get; }
        public Texture ActualTexture { get; }
        public int width => ActualTexture.width;
        public int height => ActualTexture.height;
        public WeakEvent<Action<TextureRef>> OnLoad { get; } = new WeakEvent<Action<TextureRef>>();

        /// <summary>Whether the image is there to show (headless nothing is decoded: a file counts once it exists).</summary>
        public bool IsLoaded => (Path != null && File.Exists(Path)) || (ActualTexture.ImageRef != null && (ActualTexture.ImageRef.IsLoaded || ActualTexture.ImageRef.Path == null));

        public Texture GetActualTexture() => ActualTexture;

        public TextureRef(string _path)
        {
            Path = _path;
            ActualTexture = new Texture { ImageRef = new ImageRef(_path) };
            // A PNG file's size is read from its header (width and height, big-endian, at bytes 16 and 20).
            var header = new byte[24];
            if (_path != null && File.Exists(_path) && _path.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                using (var file = File.OpenRead(_path))
                    if (file.Read(header, 0, 24) == 24)
                    {
                        ActualTexture.width = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(16));
                        ActualTexture.height = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(header.AsSpan(20));
                    }
        }

        public TextureRef(ImageRef _image)
        {
            Path = _image?.Path;
            ActualTexture = new Texture { width = _image?.width ?? 0, height = _image?.height ?? 0, ImageRef = _image };
        }

        public void Dispose()
        {
        }

        /// <summary>Another reference to the texture.</summary>
        public TextureRef(Texture _texture)
        {
            Path = _texture?.ImageRef?.Path;
            ActualTexture = _texture ?? new Texture();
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
        private static int ms_made;

        /// <summary>How many textures the GUI made (none is on a graphics card: nothing is drawn).</summary>
        public static string GetDebugInfo() => $"Textures: {ms_made} made, 0 loaded";

        private static TextureRef Made(TextureRef _texture)
        {
            Interlocked.Increment(ref ms_made);
            return _texture;
        }

        public static TextureRef Create(ImageRef _image) => Made(new TextureRef(_image));

        public static TextureRef Load(string _path) => Made(new TextureRef(_path));

        public static TextureRef Load(string _path, int _flags) => Made(new TextureRef(_path));

        /// <summary>A texture of the image kept out of the texture cache (the caller disposes it).</summary>
        public static TextureRef CreateUncached(ImageRef _image, RendererTextureFlags _flags) => Made(new TextureRef(_image));

        public static TextureRef CreateRenderTarget(ImageRef _image, RendererTextureFlags _flags) => Made(new TextureRef(_image));
    }
}
