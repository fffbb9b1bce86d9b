// Stands in for the GUI toolkit's menu bar entry (SolbeTec.GUI.Gadgets.MenuBarEntry): a menu of the menu bar.
namespace SolbeTec.GUI.Gadgets
{
    public class MenuBarEntry : GUIBase
    {
        public string LocalisedLabel { get; set; }

        public override string DisplayText => LocalisedLabel;
    }
}
