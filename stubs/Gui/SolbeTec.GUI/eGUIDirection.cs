// Stands in for the GUI toolkit's directions (SolbeTec.GUI.eGUIDirection).
namespace SolbeTec.GUI
{
    public enum eGUIDirection
    {
        None,
        Horizontal,
        Vertical,
        Up,
        Right,
        Below,
        Invalid,
    }
}
