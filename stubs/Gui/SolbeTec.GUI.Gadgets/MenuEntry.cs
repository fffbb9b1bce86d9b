// Stands in for the GUI toolkit's menu entry (SolbeTec.GUI.Gadgets.MenuEntry): a button of a menu.
namespace SolbeTec.GUI.Gadgets
{
    public class MenuEntry : Button
    {
        public LayoutID MenuEntryID { get => LayoutID; set => LayoutID = value; }

        /// <summary>An entry that is not active takes no click.</summary>
        public bool Active { get => !Deactivated; set => Deactivated = !value; }

        public MenuEntry()
        {
        }

        public MenuEntry(string _name) : base(_name)
        {
        }
    }
}
