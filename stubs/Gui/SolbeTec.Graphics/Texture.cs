// Stands in for the graphics layer's texture (SolbeTec.Graphics.Texture): its filtering and the image it is made
// from (whose OnLoad would be raised when the image is read; headless it is read at once, see TextureRef.IsLoaded).
using SolbeTec.Core.Utils;

namespace SolbeTec.Graphics
{
    public delegate void ImageLoaded(bool _loaded);

    public class Texture
    {
        public global::Core.CoreOS.Graphics.RendererTextureFlags Filter { get; set; }
        public TextureImage ImageRef { get; } = new TextureImage();
    }

    public class TextureImage
    {
        public WeakEvent<ImageLoaded> OnLoad { get; } = new WeakEvent<ImageLoaded>();
    }
}
