// Stands in for the GUI toolkit's desktop tab (a tab of the IDE's main desktop): its panel holds
// the gadgets; closing it raises OnTabClosing.
using SolbeTec.Core.Utils;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.GUI
{
    public class DesktopTab : TabItem
    {
        public DesktopTab(string _localisedName)
        {
            LocalisationCaption = _localisedName;
            LayoutID = new LayoutID(_localisedName);
        }
    }
}
