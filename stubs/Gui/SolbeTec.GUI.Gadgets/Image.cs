// Stands in for the GUI toolkit's image gadget (SolbeTec.GUI.Gadgets.Image): what it would show (an image file or
// a font icon), kept. An image takes mouse presses unless told not to.
namespace SolbeTec.GUI.Gadgets
{
    [Flags]
    public enum eImageFlags
    {
        None = 0,
        RenderTiled = 1,
        KeepAspect = 2,
        AspectCropped = 4,
    }

    public class Image : GUIBase
    {
        public string ImagePath { get; set; }
        public string FontImagePath { get; set; }
        public global::Graphics.IconTTF FontIcon { get; set; }
        public eImageFlags ImageFlags { get; set; }

        public Image()
        {
            HandleMouseEvents = true;
        }
    }
}
