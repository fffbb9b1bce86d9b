// Stands in for the GUI toolkit's tab control (SolbeTec.GUI.Gadgets.TabControl): the selected tab; the IDE's main
// desktop has one (Main).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class TabControl : GUIBase
    {
        public static TabControl Main { get; } = new TabControl();

        public TabItem SelectedTab { get; private set; }
        public TabItem ActiveTab => SelectedTab;

        public WeakEvent<Action<TabControl, TabItem>> OnTabSelected { get; } = new WeakEvent<Action<TabControl, TabItem>>();

        /// <summary>The tabs the control shows (the IDE's main one: the desktop's tabs).</summary>
        public List<TabItem> TabItems => this == Main ? WindowManager.Instance.Windows.OfType<TabItem>().Where(t => t.TabControlGadget == this).ToList() : Gadgets.OfType<TabItem>().ToList();

        /// <summary>Shows the tab, as the user's click on it does.</summary>
        public void ActivateTab(TabItem _tab) => _tab?.ActivateTab();

        public string TabItemStyle { get; set; }
        public GUIBase TabContainer { get; } = new GUIBase("tab_container");
        public GUIBase FocusStroke { get; } = new GUIBase("focus_stroke");

        /// <summary>Adds a new tab, selected.</summary>
        public TabItem AddTab()
        {
            var tab = new TabItem { TabControlGadget = this };
            AddGadget(tab);
            Select(tab);
            return tab;
        }

        public void CloseAllTabs()
        {
            foreach (var tab in TabItems)
                CloseTab(tab);
        }

        public int TabCount => TabItems.Count;

        public TabItem GetTab(int _index) => TabItems[_index];

        /// <summary>Raised as a tab is closed (it still counts among the tabs).</summary>
        public WeakEvent<Action<TabControl, TabItem>> OnTabRemove { get; } = new WeakEvent<Action<TabControl, TabItem>>();

        public void CloseTab(TabItem _tab)
        {
            OnTabRemove.Throw(this, _tab);
            if (SelectedTab == _tab)
                SelectedTab = null;
            _tab.Close();
        }

        public void Select(TabItem _tab)
        {
            SelectedTab = _tab;
            OnTabSelected.Throw(this, _tab);
        }
    }
}
