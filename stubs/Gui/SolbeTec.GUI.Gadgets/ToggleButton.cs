// Stands in for the GUI toolkit's toggle button (SolbeTec.GUI.Gadgets.ToggleButton): a button that stays pressed;
// a click flips it and raises OnButtonStateChange with the new state.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ToggleButton : Button
    {
        public bool Pressed { get; set; }

        public WeakEvent<Action<bool>> OnButtonStateChange { get; } = new WeakEvent<Action<bool>>();

        public override void Click()
        {
            base.Click();
            Pressed = !Pressed;
            OnButtonStateChange.Throw(Pressed);
        }
    }
}
