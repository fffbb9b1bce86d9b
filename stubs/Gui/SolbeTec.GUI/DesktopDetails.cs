// Stands in for the GUI toolkit's desktop window details (SolbeTec.GUI.DesktopDetails): its chrome and menu bar.
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.GUI
{
    public class DesktopChrome
    {
        public TabControl tabControl { get; set; }
    }

    public class DesktopDetails
    {
        public MenuBar MasterMenuBar { get; set; }
        public DesktopChrome Chrome { get; set; }
        /// <summary>The tool bar at the top of the desktop's window.</summary>
        public GUIBase MasterToolBar { get; set; }

        public bool HasChrome() => MasterMenuBar != null;
    }
}
