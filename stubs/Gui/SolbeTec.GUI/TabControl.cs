// Stands in for the GUI toolkit's tab control (SolbeTec.GUI.TabControl): the main desktop's tabs.
namespace SolbeTec.GUI
{
    public class TabControl : GUIBase
    {
        public static TabControl Desktop { get; } = new TabControl();

        public TabItem ActiveTab { get; private set; }

        public void ActivateTab(TabItem _tab)
        {
            ActiveTab = _tab;
            _tab.ActivateTab();
        }

        public void CloseTab(TabItem _tab)
        {
            if (ActiveTab == _tab)
                ActiveTab = null;
            _tab.Close();
        }
    }
}
