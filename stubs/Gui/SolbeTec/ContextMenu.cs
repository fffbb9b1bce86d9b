// Stands in for the GUI toolkit's context menu (SolbeTec.ContextMenu; the class's own file is
// 013_SolbeTec/src/SequenceCanvas.cs): its entries (caption and action), sub-menus and separators. Shown, it is listed
// by the window manager with a button per entry: clicking one runs its action and closes the menu. It can be attached
// to gadgets (their right click opens it); OnActiveStateChange tells its showing and closing.
using Graphics;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec
{
    /// <summary>A separator line between the entries of a menu.</summary>
    public class HorizontalSeparator : GUIBase
    {
    }

    public partial class ContextMenu : Window
    {
        public GUIBase FocusParent { get; set; }
        public Func<ContextMenu> LazyMenu { get; set; }

        public ContextMenu()
        {
            LayoutID = new LayoutID("context_menu");
        }

        public WeakEvent<ActiveStateChangeEvent> OnActiveStateChange { get; } = new WeakEvent<ActiveStateChangeEvent>();

        /// <summary>The gadget's right click opens this menu.</summary>
        public void AttachToGadget(GUIBase _gadget) => _gadget.ContextMenu = this;

        /// <summary>The entry of that name (or caption).</summary>
        public MenuEntry RetrieveEntry(string _name) => Gadgets.OfType<MenuEntry>().FirstOrDefault(e => e.LayoutID.Name == _name || e.Label == _name || e.LocalisedLabel == _name);

        public void RemoveAllEntries()
        {
            foreach (var entry in Gadgets.ToList())
                RemoveGadget(entry);
        }

        public IReadOnlyList<GUIBase> Entries => Gadgets;
        public int EntryCount => Gadgets.Count;

        /// <summary>An entry: a button with the caption that runs the action.</summary>
        public MenuEntry AddEntry(string _caption, IconTTF _icon, string _hotkey, Action _action)
        {
            var entry = new MenuEntry(_caption) { Label = _caption };
            AddGadget(entry);
            entry.OnButtonClick.DoEveryTime(() => _action?.Invoke());
            return entry;
        }

        /// <summary>An entry (a sub-menu's opener aside), however made, closes the menu when clicked, before its action runs.</summary>
        public override void AddGadget(GUIBase _gadget)
        {
            base.AddGadget(_gadget);
            if (_gadget is MenuEntry entry and not SubMenuEntry)
                entry.OnButtonClick.DoEveryTime(Close);
        }

        public MenuEntry AddEntry(string _caption, Action _action) => AddEntry(_caption, null, null, _action);

        /// <summary>An entry whose icon is an image file (not drawn headless); with no action it runs its ClickCommand.</summary>
        public MenuEntry AddLocalisedEntry(string _key, string _icon, string _hotkey, ButtonClick _action) => _action == null ? AddLocalisedEntry(_key, _icon, _hotkey) : AddLocalisedEntry(_key, _action);

        /// <summary>An entry that runs its ClickCommand (set after) rather than an action.</summary>
        public MenuEntry AddLocalisedEntry(string _key, string _icon, string _hotkey)
        {
            MenuEntry entry = null;
            return entry = AddLocalisedEntry(_key, () => MenuEntry.RunCommand?.Invoke(entry.ClickCommand));
        }

        public MenuEntry AddLocalisedEntry(string _key, ButtonClick _action)
        {
            var entry = AddEntry(_key, null, null, () => _action?.Invoke());
            entry.Label = null;
            entry.LocalisedLabel = _key;
            return entry;
        }

        public MenuEntry AddCheckBoxEntry(string _caption, bool _checked, Action<bool> _onChange)
        {
            bool value = _checked;
            return AddEntry(_caption, null, null, () => { value = !value; _onChange?.Invoke(value); });
        }

        public ContextMenu AddSubMenu(string _caption)
        {
            var sub = new ContextMenu { Title = _caption };
            var entry = new Button(_caption) { Label = _caption };
            entry.OnButtonClick.DoEveryTime(() => sub.ActivateMenuAtGadgetPos(entry, false));
            AddGadget(entry);
            return sub;
        }

        public ContextMenu AddLocalisedSubMenu(string _key) => AddSubMenu(Language.GetString(_key));

        /// <summary>An entry (its caption a localisation key) that opens the menu given.</summary>
        public MenuEntry AddLocalisedSubMenuEntry(string _key, ContextMenu _subMenu)
        {
            var entry = new MenuEntry(_key) { LocalisedLabel = _key };
            entry.OnButtonClick.DoEveryTime(() => _subMenu.ActivateMenuAtGadgetPos(entry, false));
            AddGadget(entry);
            return entry;
        }

        /// <summary>An entry with a check box (its caption a localisation key): choosing it ticks or unticks the box.</summary>
        public MenuEntry AddLocalisedCheckBoxEntry(string _key, bool _checked, Action<bool> _onChange)
        {
            var check = new CheckBox { LocalisedLabel = _key, Checked = _checked };
            var entry = AddLocalisedEntry(_key, () =>
            {
                check.Checked = !check.Checked;
                _onChange?.Invoke(check.Checked);
            });
            entry.AddGadget(check);
            return entry;
        }

        public HorizontalSeparator AddSeparator()
        {
            var separator = new HorizontalSeparator();
            AddGadget(separator);
            return separator;
        }

        public void RemoveEntry(GUIBase _entry) => RemoveGadget(_entry);

        /// <summary>The gadget's right click opens this menu (the flag: headless, nothing more).</summary>
        public void AttachToGadget(GUIBase _gadget, bool _a) => AttachToGadget(_gadget);
        /// <summary>Removes the entries of that caption (or id).</summary>
        public void RemoveEntry(string _caption)
        {
            foreach (var entry in Gadgets.OfType<MenuEntry>().Where(e => e.LayoutID.Name == _caption || e.Label == _caption || e.LocalisedLabel == _caption).ToList())
                RemoveGadget(entry);
        }

        /// <summary>Destroyed (rather than kept for later) once closed.</summary>
        public bool DestroyOnClose { get; set; }

        /// <summary>Shows the menu (the window manager lists it until an entry is chosen or it is closed).</summary>
        public void ActivateMenuAtDesktopPos(int _x, int _y, GUIBase _focusParent = null, bool _a = false) => Show();

        public void ActivateMenuAtGadgetPos(GUIBase _gadget, bool _below = true) => Show();

        public void ActivateMenuAtMousePos(GUIBase _gadget, bool _a = false) => Show();

        private void Show()
        {
            Closing = false;
            WindowManager.Instance.AddWindow(this);
            OnActiveStateChange.Throw(true);
        }

        public override void Close()
        {
            bool shown = WindowManager.Instance.Windows.Contains(this);
            WindowManager.Instance.RemoveWindow(this);
            if (shown)
                OnActiveStateChange.Throw(false);
        }
    }
}
