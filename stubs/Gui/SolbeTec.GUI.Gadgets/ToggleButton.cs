// Stands in for the GUI toolkit's toggle button (SolbeTec.GUI.Gadgets.ToggleButton): a button that stays pressed;
// a click flips it and raises OnButtonStateChange with the new state.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ToggleButton : Button
    {
        public bool Pressed { get; set; }

        /// <summary>The state the next ButtonClicked gives the button.</summary>
        public bool NewPressed { get; set; }

        /// <summary>Takes the state NewPressed holds and raises OnButtonStateChange (_notify: also OnButtonClick).</summary>
        public void ButtonClicked(bool _notify)
        {
            Pressed = NewPressed;
            if (_notify)
                OnButtonClick.Throw();
            OnButtonStateChange.Throw(Pressed);
        }

        public WeakEvent<Action<bool>> OnButtonStateChange { get; } = new WeakEvent<Action<bool>>();

        public override void Click()
        {
            base.Click();
            Pressed = !Pressed;
            OnButtonStateChange.Throw(Pressed);
        }
    }
}
