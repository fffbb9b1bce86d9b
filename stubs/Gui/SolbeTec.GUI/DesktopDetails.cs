// Stands in for the GUI toolkit's details of a desktop (SolbeTec.GUI.DesktopDetails): headless, a desktop has no
// master tool bar.
namespace SolbeTec.GUI
{
    public class DesktopDetails
    {
        public GUIBase MasterToolBar => null;
    }
}
