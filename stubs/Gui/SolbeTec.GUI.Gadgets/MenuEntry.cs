// Stands in for the GUI toolkit's menu entry (SolbeTec.GUI.Gadgets.MenuEntry): a button of a menu.
namespace SolbeTec.GUI.Gadgets
{
    public class MenuEntry : Button
    {
        /// <summary>The check box of a check box entry (null for others).</summary>
        public CheckBox CheckBox { get; set; }

        public MenuEntry()
        {
        }

        public MenuEntry(string _name) : base(_name)
        {
        }
    }
}
