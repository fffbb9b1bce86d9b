// Stands in for the GUI toolkit's workspace tab (SolbeTec.GUI.TabItem): a tab of the IDE's desktop whose
// workspace holds chains of editor windows.
namespace SolbeTec.GUI
{
    public class TabItem : GUIBase
    {
        public TabItem()
        {
        }

        public TabItem(string _name) : base(_name)
        {
        }
    }
}
