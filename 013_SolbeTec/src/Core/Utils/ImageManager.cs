using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec.GUI;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The IDE's images (no file declares the class; written from its callers): one ImageRef a file, read (with
    /// ImageFile) on a worker thread as soon as it is asked for; the main thread's next frame marks it loaded and
    /// raises its OnLoad. An image released by its last holder is read again when asked for again; each frame the
    /// files of the images read are looked at, and one changed on disk is read again (its OnLoadResult tells an update).
    /// </summary>
    public static class ImageManager
    {
        private static readonly Dictionary<string, ImageRef> ms_images = new Dictionary<string, ImageRef>();
        private static int ms_loading;
        private static readonly Dictionary<ImageRef, List<Action<ImageRef, bool>>> ms_waiting = new Dictionary<ImageRef, List<Action<ImageRef, bool>>>();
        private static readonly Dictionary<ImageRef, DateTime> ms_fileTimes = new Dictionary<ImageRef, DateTime>();

        static ImageManager()
        {
            WindowManager.OnPreProcess.DoEveryTime(_delta => CheckForChanges());
        }

        /// <summary>The images still being read.</summary>
        public static int LoadQueueCount => ms_loading;

        /// <summary>How many images are held, how many of them are the folder's, and how many are still being read.</summary>
        public static string GetDebugInfo(string _folder)
        {
            string folder = Path.GetFullPath(_folder) + Path.DirectorySeparatorChar;
            lock (ms_images)
                return $"Images: {ms_images.Count} ({ms_images.Keys.Count(k => k.StartsWith(folder))} from {_folder}), {ms_loading} loading";
        }

        public static ImageRef Load(string _filename, bool _mipmapped = false)
        {
            string path = Path.GetFullPath(_filename);
            lock (ms_images)
            {
                if (ms_images.TryGetValue(path, out var known))
                {
                    if (!known.IsLoaded && !ms_waiting.ContainsKey(known))
                        Read(known, path, false);
                    return known;
                }
                var image = new ImageRef(path, _mipmapped);
                ms_images[path] = image;
                Read(image, path, false);
                return image;
            }
        }

        /// <summary>Reads the image's file on a worker thread; the next frame hands the image its pixels (_update: a
        /// newer version of an image read before). Called with ms_images locked.</summary>
        private static void Read(ImageRef _image, string _path, bool _update)
        {
            ms_waiting[_image] = new List<Action<ImageRef, bool>>();
            Interlocked.Increment(ref ms_loading);
            Task.Run(() =>
            {
                ImageFile read = null;
                DateTime fileTime = File.Exists(_path) ? File.GetLastWriteTimeUtc(_path) : DateTime.MinValue;
                try
                {
                    read = ImageFile.FromFilename(_path);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is Hjg.Pngcs.PngjException)
                {
                }
                WindowManager.DoLaterOnMainThread(() =>
                {
                    Interlocked.Decrement(ref ms_loading);
                    lock (ms_images)
                        ms_fileTimes[_image] = fileTime;
                    _image.Loaded(read?.Width ?? 0, read?.Height ?? 0, read != null && read.Width > 0 ? read.GetPixelsUint() : null, _update);
                    List<Action<ImageRef, bool>> waiting;
                    lock (ms_images)
                        ms_waiting.Remove(_image, out waiting);
                    waiting?.ForEach(callback => callback(_image, _image.LoadingProcessSuccessful));
                });
            });
        }

        /// <summary>Reads again the images held whose files changed on disk since they were read.</summary>
        private static void CheckForChanges()
        {
            lock (ms_images)
            {
                foreach (var (path, image) in ms_images.ToList())
                {
                    if (ms_waiting.ContainsKey(image) || !ms_fileTimes.TryGetValue(image, out var known))
                        continue;
                    if (File.Exists(path) && File.GetLastWriteTimeUtc(path) != known)
                        Read(image, path, true);
                }
            }
        }

        /// <summary>Loads the image; _onLoaded runs on the main thread once it was read, with whether it was.</summary>
        public static ImageRef Load(string _filename, Action<ImageRef, bool> _onLoaded)
        {
            var image = Load(_filename);
            lock (ms_images)
            {
                if (ms_waiting.TryGetValue(image, out var waiting))
                {
                    waiting.Add(_onLoaded);
                    return image;
                }
            }
            _onLoaded?.Invoke(image, image.LoadingProcessSuccessful);
            return image;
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
