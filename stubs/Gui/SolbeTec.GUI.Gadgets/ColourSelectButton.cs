// Stands in for the GUI toolkit's colour button (SolbeTec.GUI.Gadgets.ColourSelectButton): the colour chosen;
// choosing one raises OnValueChanged.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ColourSelectButton : Button
    {
        public Colour SelectedColour { get; set; }

        public WeakEvent<Action<Colour>> OnValueChanged { get; } = new WeakEvent<Action<Colour>>();

        public void ChooseColour(Colour _colour)
        {
            SelectedColour = _colour;
            OnValueChanged.Throw(_colour);
        }
    }
}
