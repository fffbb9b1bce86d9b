// Stands in for the GUI toolkit's image gadget (SolbeTec.GUI.Gadgets.Image): what it would show, kept.
namespace SolbeTec.GUI.Gadgets
{
    public class Image : GUIBase
    {
        public string ImagePath { get; set; }
        /// <summary>An icon of the icon font (or skin) to show instead of an image file.</summary>
        public string FontImagePath { get; set; }
        /// <summary>The image shown from an image reference (and its frame), instead of a file.</summary>
        public ImageRef ImageRef { get; private set; }
        public int Frame { get; private set; }

        public void SetFrame(ImageRef _image, int _frame)
        {
            ImageRef = _image;
            Frame = _frame;
        }
    }
}
