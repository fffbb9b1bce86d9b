// Stands in for the GUI toolkit's check box (SolbeTec.GUI.Gadgets.CheckBox): Tick flips it as the
// user's click does and raises OnUpdated with the new state and OnValueChanged with it as text ("True"/"False").
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void CheckChanged(bool _checked);

    public class CheckBox : GUIBase
    {
        public bool Checked { get; set; }
        public string Label { get; set; }
        public string LocalisedLabel { get; set; }
        public string CheckBoxStyle { get; set; }
        /// <summary>Shown, not changeable by the user.</summary>
        public bool ReadOnly { get; set; }
        public eStackPanelResizeMode ResizeMode { get; set; }
        public bool m_canSelectWithKeyboard = true;
        /// <summary>The gadget that shows the label.</summary>
        public Label LabelGadget { get; } = new Label();

        /// <summary>Raised with the new state when the user ticks the box.</summary>
        public WeakEvent<CheckChanged> OnUpdated { get; } = new WeakEvent<CheckChanged>();
        public WeakEvent<InputValueChanged> OnValueChanged { get; } = new WeakEvent<InputValueChanged>();
        /// <summary>Shown ticked but greyed (as a tick the user did not give).</summary>
        public bool Inactive { get; set; }
        /// <summary>The style suffix of its half-ticked look.</summary>
        public string SemiTickStyleAppend { get; set; }

        public override string DisplayText => (Checked ? "[x] " : "[ ] ") + (LocalisedLabel != null ? Language.GetString(LocalisedLabel) : Label);

        public void SetChecked(bool _checked)
        {
            Checked = _checked;
        }

        public void Tick()
        {
            if (Deactivated)
                return;
            Checked = !Checked;
            OnUpdated.Throw(Checked);
            OnValueChanged.Throw(Checked.ToString());
        }
    }
}
