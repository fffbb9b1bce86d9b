// Stands in for the GUI toolkit's desktop details (SolbeTec.GUI.DesktopDetails): what a desktop holds: its top
// stack panel (the toolbar's gadgets, e.g. the target select button) and its chrome (menu bar, toolbar, tabs).
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.GUI
{
    public class DesktopChrome
    {
        public StackPanel MasterToolbar { get; } = new StackPanel();
        public MenuBar MasterMenuBar { get; } = new MenuBar();
        public TabControl tabControl { get; set; }
    }

    public class DesktopDetails
    {
        public StackPanel stackPanel { get; } = new StackPanel();
        public DesktopChrome Chrome { get; } = new DesktopChrome();
        public MenuBar MasterMenuBar => Chrome.MasterMenuBar;
        /// <summary>The tool bar at the top of the desktop's window (its stack panel).</summary>
        public GUIBase MasterToolBar => stackPanel;

        public bool HasChrome() => Chrome != null;
    }
}
