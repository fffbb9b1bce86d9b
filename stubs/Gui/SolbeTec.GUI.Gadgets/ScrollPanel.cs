// Stands in for the GUI toolkit's scroll panel (SolbeTec.GUI.Gadgets.ScrollPanel): a container with its scroll
// positions.
namespace SolbeTec.GUI.Gadgets
{
    public class ScrollPanel : GUIBase
    {
        public float HorizontalScroll { get; private set; }
        public float VerticalScroll { get; private set; }

        public void Scroll(eGUIDirection _direction, float _position)
        {
            if (_direction == eGUIDirection.Vertical)
                VerticalScroll = _position;
            else
                HorizontalScroll = _position;
        }
    }
}
