// Stands in for the GUI toolkit's image gadget (SolbeTec.GUI.Gadgets.Image): the image it shows, by path.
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
    }
}
