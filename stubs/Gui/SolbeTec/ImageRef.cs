// Stands in for the GUI toolkit's image reference (SolbeTec.ImageRef; the class's own file is
// 013_SolbeTec/src/SequenceCanvas.cs): an image file or a blank image of a size; nothing is decoded.
namespace SolbeTec
{
    public partial class ImageRef
    {
        public string Path { get; }
        public int width { get; }
        public int height { get; }

        public ImageRef(string _path)
        {
            Path = _path;
        }

        public ImageRef(int _width, int _height)
        {
            width = _width;
            height = _height;
        }
    }
}
