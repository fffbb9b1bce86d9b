// Stands in for the GUI toolkit's button (SolbeTec.GUI.Gadgets.Button): a label (text or localisation
// key); Click raises OnButtonClick as the user's click does.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void ButtonClick();

    public class Button : GUIBase
    {
        public string Label { get; set; }
        public string LocalisedLabel { get; set; }
        /// <summary>The button's picture (a path in the skin).</summary>
        public string Icon { get; set; }
        public global::Graphics.IconTTF FontIcon { get; set; }

        public WeakEvent<ButtonClick> OnButtonClick { get; } = new WeakEvent<ButtonClick>();
        /// <summary>Raised (with "True") when the button is clicked.</summary>
        public WeakEvent<InputValueChanged> OnValueChanged { get; } = new WeakEvent<InputValueChanged>();

        public Button()
        {
        }

        public Button(string _name) : base(_name)
        {
        }

        public Button(eButtonFlags _flags, string _name) : base(_name)
        {
            ButtonFlags = _flags;
        }

        public eButtonFlags ButtonFlags { get; set; }
        /// <summary>Whether the entry can be chosen (a menu entry).</summary>
        public bool Active { get => Enabled; set => Enabled = value; }
        /// <summary>Shown pressed in (a toggle button's state).</summary>
        public bool Pressed { get; set; }
        public Colour IconColour { get; set; }
        public Colour LabelColour { get; set; }

        public override string DisplayText => LocalisedLabel != null ? Language.GetString(LocalisedLabel) : Label;

        public virtual void Click()
        {
            if (Deactivated)
                return;
            MouseDown();
            OnButtonClick.Throw();
            OnValueChanged.Throw(true.ToString());
        }

        /// <summary>Clicks the button from the code (as if the user had): raises OnButtonClick.</summary>
        public void ClickButton() => OnButtonClick.Throw();
    }
}
