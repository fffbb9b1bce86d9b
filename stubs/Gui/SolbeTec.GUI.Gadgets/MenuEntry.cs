// Stands in for the GUI toolkit's menu entry (SolbeTec.GUI.Gadgets.MenuEntry): an item of a menu; a click runs its
// command (ClickCommand, handed to the menu's owner when ThrowCommandToOwner) or raises OnClick.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class MenuEntry : GUIBase
    {
        public string LocalisedLabel { get; set; }
        public string ClickCommand { get; set; }
        public bool ThrowCommandToOwner { get; set; }
        public bool Checked { get; set; }
        /// <summary>Whether the entry can be picked.</summary>
        public bool Active { get; set; } = true;

        public WeakEvent<EmptyCallback> OnClick { get; } = new WeakEvent<EmptyCallback>();

        public override string DisplayText => LocalisedLabel != null ? Language.GetString(LocalisedLabel) : null;

        public override void MouseDown(eMouseButtons _buttons = eMouseButtons.Left)
        {
            base.MouseDown(_buttons);
            OnClick.Throw();
        }
    }
}
