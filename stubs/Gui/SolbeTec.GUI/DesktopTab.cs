// Stands in for the GUI toolkit's desktop tab (a tab of the IDE's main desktop): its panel holds
// the gadgets; closing it raises OnTabClosing.
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;

namespace SolbeTec.GUI
{
    public class DesktopTab : Window
    {
        public GUIBase TabPanel { get; }
        public bool Active { get; private set; }

        public WeakEvent<EmptyCallback> OnTabClosing { get; } = new WeakEvent<EmptyCallback>();

        public DesktopTab(string _localisedName)
        {
            LocalisationCaption = _localisedName;
            LayoutID = new LayoutID(_localisedName);
            TabPanel = new GUIBase("tab_panel");
            AddGadget(TabPanel);
        }

        public void ActivateTab()
        {
            Active = true;
        }

        public override void Close()
        {
            OnTabClosing.Throw();
            base.Close();
        }
    }
}
