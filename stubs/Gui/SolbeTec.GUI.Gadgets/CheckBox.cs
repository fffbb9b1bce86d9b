// Stands in for the GUI toolkit's check box (SolbeTec.GUI.Gadgets.CheckBox): Tick flips it as the
// user's click does and raises OnValueChanged with the new state ("True"/"False").
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class CheckBox : GUIBase
    {
        public bool Checked { get; set; }
        public string Label { get; set; }
        public string LocalisedLabel { get; set; }
        /// <summary>The gadget that shows the label.</summary>
        public Label LabelGadget { get; } = new Label();

        public WeakEvent<InputValueChanged> OnValueChanged { get; } = new WeakEvent<InputValueChanged>();

        public override string DisplayText => (Checked ? "[x] " : "[ ] ") + (LocalisedLabel != null ? Language.GetString(LocalisedLabel) : Label);

        public void SetChecked(bool _checked)
        {
            Checked = _checked;
        }

        /// <summary>How the check box sizes in its stack (kept).</summary>
        public eStackPanelResizeMode ResizeMode { get; set; }

        /// <summary>Raised with the new state when the user ticks the box.</summary>
        public WeakEvent<Action<bool>> OnUpdated { get; } = new WeakEvent<Action<bool>>();

        public void Tick()
        {
            Checked = !Checked;
            OnValueChanged.Throw(Checked.ToString());
            OnUpdated.Throw(Checked);
        }
    }
}
