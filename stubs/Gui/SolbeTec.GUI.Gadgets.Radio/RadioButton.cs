// Stands in for the GUI toolkit's radio button (SolbeTec.GUI.Gadgets.Radio.RadioButton): selecting one (the user's
// click, or Selected = true) unselects the radio buttons beside it and raises OnSelected.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets.Radio
{
    public class RadioButton : GUIBase
    {
        private bool m_selected;

        public string LocalisedLabel { get; set; }
        public Image Icon { get; } = new Image();

        public WeakEvent<EmptyCallback> OnSelected { get; } = new WeakEvent<EmptyCallback>();

        public RadioButton()
        {
            HandleMouseEvents = true;
            AddGadget(Icon);
            OnMouseDown.DoEveryTime((_x, _y, _buttons) =>
            {
                if (SysFlags.HasFlag(eSysFlags.Enabled))
                    Selected = true;
            });
        }

        public bool Selected
        {
            get => m_selected;
            set
            {
                m_selected = value;
                if (!value)
                    return;
                foreach (var other in Parent?.Gadgets.OfType<RadioButton>().Where(r => r != this) ?? Enumerable.Empty<RadioButton>())
                    other.m_selected = false;
                OnSelected.Throw();
            }
        }

        public override string DisplayText => (Selected ? "(o) " : "( ) ") + (LocalisedLabel != null ? Language.GetString(LocalisedLabel) : null);
    }
}
