// Stands in for the GUI toolkit's toggle button (SolbeTec.GUI.Gadgets.ToggleButton): pressed or not; a click toggles it
// and raises OnButtonStateChange with the new state.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ToggleButton : Button
    {
        /// <summary>The image the button shows (a file of the GUI skin).</summary>
        public string Icon { get; set; }

        /// <summary>The state the next ButtonClicked gives the button.</summary>
        public bool NewPressed { get; set; }

        public WeakEvent<Action<bool>> OnButtonStateChange { get; } = new WeakEvent<Action<bool>>();

        public ToggleButton()
        {
        }

        public ToggleButton(string _name) : base(_name)
        {
        }

        public override string DisplayText => (Pressed ? "[on] " : "[off] ") + base.DisplayText;

        /// <summary>Takes the state NewPressed holds and raises OnButtonStateChange (_notify: also OnButtonClick).</summary>
        public void ButtonClicked(bool _notify)
        {
            Pressed = NewPressed;
            if (_notify)
                OnButtonClick.Throw();
            OnButtonStateChange.Throw(Pressed);
        }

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
