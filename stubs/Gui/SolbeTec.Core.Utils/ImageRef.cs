// Stands in for the graphics layer's image (SolbeTec.Core.Utils.ImageRef): an image file's pixels, read from the
// PNG (Hjg.Pngcs) as 32-bit ARGB values (Raw, rows top to bottom). It is shared through ImageManager and counted by
// its users; while it is loaded its file is watched, and when the file changes on disk it is read again on the
// next frame and its users are told (OnLoadResult, as an update).
using Hjg.Pngcs;
using Hjg.Pngcs.Chunks;
using SolbeTec.GUI;
using SolbeTec.Graphics;

namespace SolbeTec.Core.Utils
{
    public delegate void ImageLoaded(ImageRef _image);

    public delegate void ImageLoadResult(ImageRef _image, bool _success, bool _manualUpdate, irect _dirtyRect);

    public class ImageRef
    {
        private FileSystemWatcher m_watcher;
        private int m_refCount;

        public string Path { get; }
        public int width { get; private set; }
        public int height { get; private set; }
        /// <summary>The pixels, 0xAARRGGBB, row by row.</summary>
        public uint[] Raw { get; private set; } = Array.Empty<uint>();
        public bool IsLoaded { get; private set; }

        /// <summary>Raised when the image has been read.</summary>
        public WeakEvent<ImageLoaded> OnLoad { get; } = new WeakEvent<ImageLoaded>();
        /// <summary>Raised after each read: whether it worked, and whether it was an update of an image already read.</summary>
        public WeakEvent<ImageLoadResult> OnLoadResult { get; } = new WeakEvent<ImageLoadResult>();

        public ImageRef(string _path)
        {
            Path = _path;
        }

        public void IncRefCount() => Interlocked.Increment(ref m_refCount);

        public void DecRefCount() => Interlocked.Decrement(ref m_refCount);

        public TextureRef GetTexture() => new TextureRef(Path);

        /// <summary>Reads the file and starts watching it; _update tells the users it is a newer version of the image.</summary>
        public void Load(bool _update)
        {
            bool success = Read();
            if (m_watcher == null && Directory.Exists(System.IO.Path.GetDirectoryName(Path)))
            {
                m_watcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(Path), System.IO.Path.GetFileName(Path));
                m_watcher.Changed += (_s, _e) => WindowManager.DoLaterOnMainThread(() => Load(true));
                m_watcher.Created += (_s, _e) => WindowManager.DoLaterOnMainThread(() => Load(true));
                m_watcher.EnableRaisingEvents = true;
            }
            if (success)
                OnLoad.Throw(this);
            OnLoadResult.Throw(this, success, _update, new irect(0, 0, width, height));
        }

        private bool Read()
        {
            try
            {
                using var stream = File.Open(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                var reader = new PngReader(stream);
                reader.SetUnpackedMode(true);
                var info = reader.ImgInfo;
                var chunks = reader.GetChunksList();
                var palette = (PngChunkPLTE)chunks.GetById1(PngChunkPLTE.ID);
                var transparency = (PngChunkTRNS)chunks.GetById1(PngChunkTRNS.ID);
                var pixels = new uint[info.Cols * info.Rows];
                var rgb = new int[info.Cols * 4];
                for (int row = 0; row < info.Rows; row++)
                {
                    var line = reader.ReadRowInt(row);
                    if (info.Indexed)
                        ImageLineHelper.Palette2rgb(line, palette, transparency, rgb);
                    for (int col = 0; col < info.Cols; col++)
                    {
                        pixels[row * info.Cols + col] = info.Indexed
                            ? (uint)(rgb[col * 4 + 3] << 24 | rgb[col * 4] << 16 | rgb[col * 4 + 1] << 8 | rgb[col * 4 + 2])
                            : (uint)ImageLineHelper.GetPixelToARGB8(line, col);
                    }
                }
                reader.End();
                (width, height, Raw) = (info.Cols, info.Rows, pixels);
                IsLoaded = true;
                return true;
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or PngjException)
            {
                return false;
            }
        }
    }
}
