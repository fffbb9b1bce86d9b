// Stands in for the GUI toolkit's toggle button (SolbeTec.GUI.Gadgets.ToggleButton): pressed or not; a click toggles it
// and raises OnButtonStateChange with the new state.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ToggleButton : Button
    {
        public bool Pressed { get; set; }

        public WeakEvent<Action<bool>> OnButtonStateChange { get; } = new WeakEvent<Action<bool>>();

        public ToggleButton()
        {
        }

        public ToggleButton(string _name) : base(_name)
        {
        }

        public override string DisplayText => (Pressed ? "[on] " : "[off] ") + base.DisplayText;

        public void ClickButton() => Click();

        public override void Click()
        {
            if (Deactivated)
                return;
            Pressed = !Pressed;
            OnButtonStateChange.Throw(Pressed);
            base.Click();
        }
    }
}
