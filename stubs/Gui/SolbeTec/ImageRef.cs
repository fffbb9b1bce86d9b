// Stands in for the GUI toolkit's image reference (SolbeTec.ImageRef; the class's own file is
// 013_SolbeTec/src/SequenceCanvas.cs): an image file or a blank image of a size, whose pixels a caller may hand in;
// nothing is decoded.
namespace SolbeTec
{
    public partial class ImageRef
    {
        public string Path { get; }
        public string Name => Path;
        public int width { get; private set; }
        public int height { get; private set; }
        /// <summary>The pixels, one 32-bit value each, in row order.</summary>
        public uint[] Raw { get; private set; }
        /// <summary>The holders of the image; it is released when the last lets go.</summary>
        public int RefCount { get; private set; }

        public ImageRef(string _path, bool _mipmapped = false, bool _filtered = false)
        {
            Path = _path;
        }

        public ImageRef(int _width, int _height)
        {
            width = _width;
            height = _height;
        }

        /// <summary>Replaces the image's size and pixels (_region: the part changed, null for all).</summary>
        public void UpdateData(uint _width, uint _height, uint[] _pixels, object _region)
        {
            width = (int)_width;
            height = (int)_height;
            Raw = _pixels;
        }

        public void IncRefCount() => RefCount++;

        public void DecRefCount()
        {
            if (--RefCount <= 0)
                Raw = null;
        }
    }
}
