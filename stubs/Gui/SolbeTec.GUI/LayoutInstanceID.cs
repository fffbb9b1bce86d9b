// Stands in for the GUI toolkit's layout instance id (SolbeTec.GUI.LayoutInstanceID).
namespace SolbeTec.GUI
{
    public class LayoutInstanceID
    {
    }
}
