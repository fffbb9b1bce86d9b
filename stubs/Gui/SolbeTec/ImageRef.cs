// Stands in for the GUI toolkit's image reference (SolbeTec.ImageRef; the class's own file is
// 013_SolbeTec/src/SequenceCanvas.cs): an image file or an image of a size, with the pixels its loader
// (013's ImageManager) or its maker hands it; nothing is drawn. When its file is read again (it changed on disk)
// its users are told (OnLoadResult, as an update).
using SolbeTec.Core.Utils;
using SolbeTec.Graphics;

namespace SolbeTec.Core.Utils
{
    public delegate void ImageLoadedHandler(ImageRef _image);

    /// <summary>A read of the image: whether it worked, whether it was an update of an image already read, the part changed.</summary>
    public delegate void ImageLoadResult(ImageRef _image, bool _success, bool _manualUpdate, irect _dirtyRect);
}

namespace SolbeTec
{
    public partial class ImageRef
    {
        public string Path { get; }
        public string Name => Path;
        /// <summary>The file the image is read from.</summary>
        public string filename { get; set; }
        public int width { get; private set; }
        public int height { get; private set; }
        /// <summary>The pixels, one 32-bit value each, in row order.</summary>
        public uint[] Raw { get; private set; }
        /// <summary>The holders of the image; it is released when the last lets go.</summary>
        public int RefCount { get; private set; }
        public bool IsLoaded { get; private set; }
        /// <summary>Whether the file was read.</summary>
        public bool LoadingProcessSuccessful { get; private set; }

        public WeakEvent<ImageLoadedHandler> OnLoad { get; } = new WeakEvent<ImageLoadedHandler>();
        /// <summary>Raised after each read of the file, also a failed one.</summary>
        public WeakEvent<ImageLoadResult> OnLoadResult { get; } = new WeakEvent<ImageLoadResult>();

        public ImageRef(string _path, bool _mipmapped = false, bool _filtered = false)
        {
            Path = _path;
            filename = _path;
        }

        public ImageRef(int _width, int _height)
        {
            width = _width;
            height = _height;
        }

        /// <summary>An image of the pixels given (canUnlock: its pixels may be changed later; they are kept either way).</summary>
        public ImageRef(int _width, int _height, uint[] _pixels, bool canUnlock = false) : this(_width, _height)
        {
            Raw = _pixels;
            IsLoaded = LoadingProcessSuccessful = _pixels != null;
        }

        /// <summary>Replaces the image's size and pixels (_region: the part changed, null for all).</summary>
        public void UpdateData(uint _width, uint _height, uint[] _pixels, object _region)
        {
            width = (int)_width;
            height = (int)_height;
            Raw = _pixels;
        }

        public void UpdateData(int _width, int _height, uint[] _pixels) => UpdateData((uint)_width, (uint)_height, _pixels, null);

        public void UpdateData(int _width, int _height, uint[] _pixels, object _region) => UpdateData((uint)_width, (uint)_height, _pixels, _region);

        /// <summary>The loader's result: the pixels read (none when the file could not be read); raises OnLoad on
        /// success, and OnLoadResult (_update: the file was read again, having changed).</summary>
        public void Loaded(int _width, int _height, uint[] _pixels, bool _update = false)
        {
            LoadingProcessSuccessful = _pixels != null && _width > 0;
            if (LoadingProcessSuccessful)
                UpdateData(_width, _height, _pixels);
            IsLoaded = LoadingProcessSuccessful;
            if (IsLoaded)
                OnLoad.Throw(this);
            OnLoadResult.Throw(this, LoadingProcessSuccessful, _update, new irect(0, 0, width, height));
        }

        /// <summary>A texture of the image (blank headless).</summary>
        public TextureRef GetTexture() => new TextureRef(this);

        public void IncRefCount() => RefCount++;

        public void DecRefCount()
        {
            if (--RefCount <= 0)
            {
                // Released: asked for again, it is read again.
                Raw = null;
                IsLoaded = false;
            }
        }
    }
}
