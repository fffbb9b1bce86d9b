// Stands in for the GUI toolkit's link label (SolbeTec.GUI.Gadgets.LinkLabel): a label the user clicks; the click
// runs OnClick.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class LinkLabel : Label
    {
        public Action OnClick;

        public LinkLabel()
        {
            HandleMouseEvents = true;
        }

        public override void MouseDown(eMouseButtons _buttons = eMouseButtons.Left)
        {
            base.MouseDown(_buttons);
            OnClick?.Invoke();
        }
    }
}
