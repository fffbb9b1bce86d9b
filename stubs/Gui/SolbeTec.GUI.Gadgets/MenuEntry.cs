// Stands in for the GUI toolkit's menu entry (SolbeTec.GUI.Gadgets.MenuEntry): a label; a click raises
// OnButtonClick unless it is deactivated.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class MenuEntry : Button
    {
        public bool Active
        {
            get => !Deactivated;
            set => Deactivated = !value;
        }

        public MenuEntry()
        {
        }

        public MenuEntry(string _name) : base(_name)
        {
        }

        public override void Click()
        {
            if (!Deactivated)
                base.Click();
        }
    }
}
