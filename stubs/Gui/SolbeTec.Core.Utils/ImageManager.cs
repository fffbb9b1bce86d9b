// Stands in for the graphics layer's image cache (SolbeTec.Core.Utils.ImageManager): one ImageRef per file.
namespace SolbeTec.Core.Utils
{
    public static class ImageManager
    {
        private static readonly Dictionary<string, ImageRef> ms_images = new Dictionary<string, ImageRef>();

        /// <summary>The file's image, read on its first use (_async: the read may finish later; here it is done at once).</summary>
        public static ImageRef Load(string _path, bool _async)
        {
            var path = System.IO.Path.GetFullPath(_path);
            lock (ms_images)
            {
                if (ms_images.TryGetValue(path, out var image))
                    return image;
                ms_images[path] = image = new ImageRef(path);
                image.Load(false);
                return image;
            }
        }
    }
}
