// Stands in for the GUI toolkit's menu entry (SolbeTec.GUI.Gadgets.MenuEntry): a caption (text or
// localisation key) the user clicks; an entry that is not Active takes no click.
using SolbeTec.GUI.Layout;

namespace SolbeTec.GUI.Gadgets
{
    public class MenuEntry : Button
    {
        public LayoutID MenuEntryID { get => LayoutID; set => LayoutID = value; }

        public bool Active { get => !Deactivated; set => Deactivated = !value; }
    }
}
