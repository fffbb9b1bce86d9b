using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec.GUI;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The IDE's images (no file declares the class; written from its callers): one ImageRef a file, read (with
    /// TelvoTia) on a worker thread as soon as it is asked for; the main thread's next frame marks it loaded and
    /// raises its OnLoad.
    /// </summary>
    public static class ImageManager
    {
        private static readonly Dictionary<string, ImageRef> ms_images = new Dictionary<string, ImageRef>();
        private static int ms_loading;
        private static readonly Dictionary<ImageRef, List<Action<ImageRef, bool>>> ms_waiting = new Dictionary<ImageRef, List<Action<ImageRef, bool>>>();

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
                    return known;
                var image = new ImageRef(path, _mipmapped);
                ms_images[path] = image;
                ms_waiting[image] = new List<Action<ImageRef, bool>>();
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
                        image.Loaded(read?.Width ?? 0, read?.Height ?? 0, read != null && read.Width > 0 ? read.GetPixelsUint() : null);
                        List<Action<ImageRef, bool>> waiting;
                        lock (ms_images)
                            ms_waiting.Remove(image, out waiting);
                        waiting?.ForEach(callback => callback(image, image.LoadingProcessSuccessful));
                    });
                });
                return image;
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
