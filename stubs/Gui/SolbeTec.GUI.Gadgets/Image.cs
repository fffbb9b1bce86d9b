// Stands in for the GUI toolkit's image gadget (SolbeTec.GUI.Gadgets.Image): what it would show, kept.
namespace SolbeTec.GUI.Gadgets
{
    public class Image : GUIBase
    {
        public string ImagePath { get; set; }
        /// <summary>An icon of the icon font (or skin) to show instead of an image file.</summary>
        public string FontImagePath { get; set; }
    }
}
