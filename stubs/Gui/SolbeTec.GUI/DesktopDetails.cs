// Stands in for the GUI toolkit's desktop details (SolbeTec.GUI.DesktopDetails): the headless IDE's one
// desktop has no chrome (no menu bar is drawn; the user runs a menu entry's command by its name).
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.GUI
{
    public class DesktopDetails
    {
        public MenuBar MasterMenuBar { get; } = new MenuBar();

        public bool HasChrome() => false;
    }
}
