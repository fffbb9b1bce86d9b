// Stands in for the GUI toolkit's colour button (SolbeTec.GUI.Gadgets.ColourSelectButton): the colour chosen (shown
// after its caption); choosing one raises OnValueChanged.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ColourSelectButton : Button
    {
        public Colour SelectedColour { get; set; }

        /// <summary>Raised with the colour (as text) the user chose.</summary>
        public new WeakEvent<InputValueChanged> OnValueChanged { get; } = new WeakEvent<InputValueChanged>();
        /// <summary>The colour picker opens in the button's window (else as a window of its own).</summary>
        public bool SpawnDialogInParent { get; set; }
        public WeakEvent<Action<ColourDialog>> OnColourDialogOpened { get; } = new WeakEvent<Action<ColourDialog>>();

        /// <summary>Its caption and the colour chosen.</summary>
        public override string DisplayText => $"{base.DisplayText} {SelectedColour}".Trim();

        public void ChooseColour(Colour _colour)
        {
            SelectedColour = _colour;
            OnValueChanged.Throw(_colour?.ToString());
        }
    }
}
