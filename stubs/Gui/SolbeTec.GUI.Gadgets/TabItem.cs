// Stands in for the GUI toolkit's tab (SolbeTec.GUI.Gadgets.TabItem): a tab of a tab control (the IDE's main desktop's
// tabs are DesktopTabs), its panel holding the gadgets, its context menu; closing it raises OnTabClosing.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class TabItem : Window
    {
        public GUIBase TabPanel { get; }
        public TabControl TabControlGadget { get; set; } = TabControl.Main;
        public bool AllowEditTitle { get; set; } = true;
        /// <summary>Left out of the saved project layout.</summary>
        public bool IgnoreLayoutSerialization { get; set; }
        public string LocalisedLabel { get => LocalisationCaption; set => LocalisationCaption = value; }
        public string[] LocalisationArguments { get; set; }
        public bool ReadOnlyIcon { get; private set; }
        public bool Active { get; private set; }
        /// <summary>When the tab was last shown (the newest first in a list of tabs).</summary>
        public DateTime ActiveTimestamp { get; private set; }
        /// <summary>What the tab shows as its title.</summary>
        public string Label
        {
            get => DisplayText;
            set
            {
                LocalisationCaption = null;
                Title = value;
            }
        }

        public WeakEvent<EmptyCallback> OnTabClosing { get; } = new WeakEvent<EmptyCallback>();

        public TabItem()
        {
            TabPanel = new GUIBase("tab_panel");
            AddGadget(TabPanel);
            ContextMenu = new ContextMenu();
        }

        public override string DisplayText => LocalisationCaption != null ? Language.GetString(LocalisationCaption, LocalisationArguments ?? Array.Empty<object>()) : Title;

        /// <summary>Puts a window (a gadget) in the tab's panel.</summary>
        public void AddWindow(GUIBase _window, bool _fill)
        {
            TabPanel.AddGadget(_window);
        }

        public void EnableReadOnlyIcon(bool _enable) => ReadOnlyIcon = _enable;

        public void CloseTab() => TabControlGadget.CloseTab(this);

        public void ActivateTab()
        {
            Active = true;
            ActiveTimestamp = DateTime.Now;
            TabControlGadget.Select(this);
        }

        public override void Close()
        {
            OnTabClosing.Throw();
            base.Close();
        }

        /// <summary>Whether the mouse holds the tab down (never headless).</summary>
        public bool Pressed { get; set; }
    }
}
