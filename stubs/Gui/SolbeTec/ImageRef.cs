// Stands in for the renderer's image reference (SolbeTec.ImageRef; the class's own file is
// 013_SolbeTec/src/SequenceCanvas.cs): an image's pixels under a name, counted by its users.
namespace SolbeTec
{
    public partial class ImageRef
    {
        public string Name { get; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public uint[] Pixels { get; private set; }
        public int RefCount { get; private set; }

        public ImageRef(string _name)
        {
            Name = _name;
        }

        /// <summary>Takes the image's pixels (0xAARRGGBB, row by row).</summary>
        public void UpdateData(int _width, int _height, uint[] _pixels, object _a)
        {
            Width = _width;
            Height = _height;
            Pixels = _pixels;
        }

        public void IncRefCount() => RefCount++;

        public void DecRefCount() => RefCount--;
    }
}
