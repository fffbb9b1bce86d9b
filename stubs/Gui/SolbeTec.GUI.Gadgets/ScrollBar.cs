// Stands in for the GUI toolkit's scroll bar (SolbeTec.GUI.Gadgets.ScrollBar).
namespace SolbeTec.GUI.Gadgets
{
    public class ScrollBar : GUIBase
    {
        public ScrollBar(eGUIDirection _direction, string _name = null) : base(_name)
        {
        }
    }
}
