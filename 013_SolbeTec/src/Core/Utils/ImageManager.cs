using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec.GUI;

namespace SolbeTec.Core.Utils
{
    public delegate void ImageLoadedHandler(ImageRef _image);

    /// <summary>
    /// The IDE's images (no file declares the class; written from its callers): one ImageRef a file, read (with
    /// TelvoTia) on a worker thread as soon as it is asked for; the main thread's next frame marks it loaded and
    /// raises its OnLoad.
    /// </summary>
    public static class ImageManager
    {
        private static readonly Dictionary<string, ImageRef> ms_images = new Dictionary<string, ImageRef>();
        private static int ms_loading;

        /// <summary>The images still being read.</summary>
        public static int LoadQueueCount => ms_loading;

        public static ImageRef Load(string _filename, bool _mipmapped = false)
        {
            string path = Path.GetFullPath(_filename);
            lock (ms_images)
            {
                if (ms_images.TryGetValue(path, out var known))
                    return known;
                var image = new ImageRef(path, _mipmapped);
                ms_images[path] = image;
                Interlocked.Increment(ref ms_loading);
                Task.Run(() =>
                {
                    TelvoTia read = null;
                    try
                    {
                        read = TelvoTia.FromFilename(path);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is Hjg.Pngcs.PngjException)
                    {
                    }
                    WindowManager.DoLaterOnMainThread(() =>
                    {
                        Interlocked.Decrement(ref ms_loading);
                        image.Loaded(read);
                    });
                });
                return image;
            }
        }

        /// <summary>The image of the old file is now the new file's.</summary>
        public static void Rename(string _oldFilename, string _newFilename)
        {
            lock (ms_images)
            {
                string from = Path.GetFullPath(_oldFilename), to = Path.GetFullPath(_newFilename);
                if (ms_images.Remove(from, out var image))
                {
                    image.filename = to;
                    ms_images[to] = image;
                }
            }
        }
    }
}

namespace SolbeTec
{
    using SolbeTec.Core.Utils;

    public partial class ImageRef
    {
        /// <summary>The file the image is read from.</summary>
        public string filename { get; internal set; }
        public bool IsLoaded { get; private set; }
        /// <summary>Whether the file was read.</summary>
        public bool LoadingProcessSuccessful { get; private set; }

        public WeakEvent<ImageLoadedHandler> OnLoad { get; } = new WeakEvent<ImageLoadedHandler>();

        public void UpdateData(int _width, int _height, uint[] _pixels) => UpdateData((uint)_width, (uint)_height, _pixels, null);

        internal void Loaded(TelvoTia _image)
        {
            LoadingProcessSuccessful = _image != null && _image.Width > 0;
            if (LoadingProcessSuccessful)
                UpdateData(_image.Width, _image.Height, _image.GetPixelsUint());
            IsLoaded = LoadingProcessSuccessful;
            if (IsLoaded)
                OnLoad.Throw(this);
        }
    }
}
