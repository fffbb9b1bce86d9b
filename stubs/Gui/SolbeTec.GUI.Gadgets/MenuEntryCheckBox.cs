// Stands in for the GUI toolkit's tick of a menu entry (SolbeTec.GUI.Gadgets.MenuEntry.CheckBox): ticking it marks the
// entry Checked (and the check box a check box entry shows).
namespace SolbeTec.GUI.Gadgets
{
    public class MenuEntryCheckBox
    {
        private readonly MenuEntry m_entry;

        public MenuEntryCheckBox(MenuEntry _entry)
        {
            m_entry = _entry;
        }

        public bool Checked => m_entry.Gadgets.OfType<CheckBox>().FirstOrDefault()?.Checked ?? m_entry.Checked;

        public void SetChecked(bool _checked)
        {
            m_entry.Checked = _checked;
            foreach (var box in m_entry.Gadgets.OfType<CheckBox>())
                box.Checked = _checked;
        }
    }
}
