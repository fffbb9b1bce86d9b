// Stands in for the GUI toolkit's check box (SolbeTec.GUI.Gadgets.CheckBox): Tick flips it as the
// user's click does and raises OnValueChanged with the new state.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void CheckChanged(bool _checked);

    public class CheckBox : GUIBase
    {
        public bool Checked { get; set; }
        public string Label { get; set; }
        public string LocalisedLabel { get; set; }

        public WeakEvent<CheckChanged> OnValueChanged { get; } = new WeakEvent<CheckChanged>();
        /// <summary>Raised with the new state when the user ticks or unticks it.</summary>
        public WeakEvent<CheckChanged> OnUpdated { get; } = new WeakEvent<CheckChanged>();
        public string CheckBoxStyle { get; set; }
        /// <summary>A read-only check box ignores the user's ticks.</summary>
        public bool ReadOnly { get; set; }

        public override string DisplayText => (Checked ? "[x] " : "[ ] ") + (LocalisedLabel != null ? Language.GetString(LocalisedLabel) : Label);

        public void SetChecked(bool _checked)
        {
            Checked = _checked;
        }

        public void Tick()
        {
            if (ReadOnly)
                return;
            Checked = !Checked;
            OnValueChanged.Throw(Checked);
            OnUpdated.Throw(Checked);
        }
    }
}
