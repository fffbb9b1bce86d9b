// Stands in for the GUI toolkit's second label kind (SolbeTec.GUI.Gadgets.Label2): a label made with its caption.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class Label2 : Label
    {
        public Label2(string _caption) : base(_caption)
        {
        }

        public string FontName { get; set; }
        public Colour BgColour { get; set; }
    }
}
