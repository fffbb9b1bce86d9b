// Stands in for the GUI toolkit's menu entry (SolbeTec.GUI.Gadgets.MenuEntry): a button of a menu; a click runs its
// command (ClickCommand, handed to the menu's owner when ThrowCommandToOwner) or raises OnClick.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class MenuEntry : Button
    {
        public LayoutID MenuEntryID { get => LayoutID; set => LayoutID = value; }

        /// <summary>An entry that is not active takes no click.</summary>
        public bool Active { get => !Deactivated; set => Deactivated = !value; }

        public MenuEntry()
        {
        }

        public MenuEntry(string _name) : base(_name)
        {
        }

        public string ClickCommand { get; set; }
        /// <summary>Runs a command by its name (set by the shell: its command table).</summary>
        public static Action<string> RunCommand { get; set; }
        public bool ThrowCommandToOwner { get; set; }
        public bool Checked { get; set; }
        /// <summary>The entry's tick box (a ticked entry is Checked).</summary>
        public MenuEntryCheckBox CheckBox => new MenuEntryCheckBox(this);

        public WeakEvent<EmptyCallback> OnClick { get; } = new WeakEvent<EmptyCallback>();

        public override void MouseDown(eMouseButtons _buttons = eMouseButtons.Left)
        {
            base.MouseDown(_buttons);
            OnClick.Throw();
        }
    }
}
