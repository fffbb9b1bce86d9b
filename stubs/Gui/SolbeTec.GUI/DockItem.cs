// Stands in for the GUI toolkit's docked item (SolbeTec.GUI.DockItem): the window a dock shows in place of a window
// docked in it (its source window).
namespace SolbeTec.GUI
{
    public class DockItem : Window
    {
        public Window SourceWindow { get; set; }
    }
}
