// Stands in for the GUI toolkit's image gadget (SolbeTec.GUI.Gadgets.Image): the image it shows, by path, or the
// image (a frame of it) set on it, kept.
using SolbeTec.GUI;

namespace SolbeTec.GUI.Gadgets
{
    public class Image : GUIBase
    {
        public string ImagePath { get; set; }
        public string FontImagePath { get; set; }
        public global::Graphics.IconTTF FontIcon { get; set; }
        public eImageFlags ImageFlags { get; set; }
        public GUIMeasurement VectorIconSize { get; set; }
        /// <summary>The image shown (a frame of it), kept.</summary>
        public ImageRef FrameImage { get; private set; }

        public void SetFrame(ImageRef _image, int _frame, object Src = null)
        {
            FrameImage = _image;
        }
    }
}
