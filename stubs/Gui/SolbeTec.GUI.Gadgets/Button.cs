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

        public WeakEvent<ButtonClick> OnButtonClick { get; } = new WeakEvent<ButtonClick>();

        public Button()
        {
        }

        public Button(string _name) : base(_name)
        {
        }

        public override string DisplayText => LocalisedLabel != null ? Language.GetString(LocalisedLabel) : Label;

        public virtual void Click()
        {
            if (Deactivated)
                return;
            MouseDown();
            OnButtonClick.Throw();
        }
    }
}
