// Stands in for the GUI toolkit's image gadget (SolbeTec.GUI.Gadgets.Image): what it would show, kept.
namespace SolbeTec.GUI.Gadgets
{
    public class Image : GUIBase
    {
        public string ImagePath { get; set; }
        public bool HandleMouseEvents { get; set; }
        /// <summary>The image shown (a frame of it), kept.</summary>
        public Graphics.TextureRef Frame { get; private set; }

        public void SetFrame(Graphics.TextureRef _image, int _frame, object Src = null)
        {
            Frame = _image;
        }
    }
}
