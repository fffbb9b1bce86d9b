// Stands in for the GUI toolkit's record of a floating dock (SolbeTec.GUI.FloatingDockInfo): its id, by which a layout
// finds it again.
namespace SolbeTec.GUI
{
    public class FloatingDockInfo
    {
        public Guid id;
    }
}
