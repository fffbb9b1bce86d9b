// Stands in for the GUI toolkit's menu entry (SolbeTec.GUI.Gadgets.MenuEntry): a button of a menu.
namespace SolbeTec.GUI.Gadgets
{
    public class MenuEntry : Button
    {
        public MenuEntry()
        {
        }

        public MenuEntry(string _name) : base(_name)
        {
        }
    }
}
