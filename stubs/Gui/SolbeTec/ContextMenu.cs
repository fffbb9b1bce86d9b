// Stands in for the GUI toolkit's context menu (SolbeTec.ContextMenu; the class's own file is
// 013_SolbeTec/src/SequenceCanvas.cs): a window of menu entries, opened where the mouse is; clicking an
// entry runs its action and closes the menu.
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;

namespace SolbeTec
{
    public partial class ContextMenu : Window
    {
        public bool DestroyOnClose { get; set; }

        public ContextMenu()
        {
            LayoutID = new LayoutID("ContextMenu");
        }

        public MenuEntry AddEntry(string _caption, Action _onClick) => Add(new MenuEntry { Label = _caption, LayoutID = new LayoutID(_caption) }, _onClick);

        public MenuEntry AddLocalisedEntry(string _localisedCaption, Action _onClick) =>
            Add(new MenuEntry { LocalisedLabel = _localisedCaption, LayoutID = new LayoutID(_localisedCaption) }, _onClick);

        private MenuEntry Add(MenuEntry _entry, Action _onClick)
        {
            _entry.OnButtonClick.DoEveryTime(() =>
            {
                if (DestroyOnClose)
                    Destroy();
                else
                    WindowManager.Instance.RemoveWindow(this);
                _onClick?.Invoke();
            });
            AddGadget(_entry);
            return _entry;
        }

        /// <summary>Removes the entry of that caption (or id).</summary>
        public void RemoveEntry(string _caption)
        {
            foreach (var entry in Gadgets.OfType<MenuEntry>().Where(e => e.LayoutID.Name == _caption || e.Label == _caption || e.LocalisedLabel == _caption).ToList())
                entry.Destroy();
        }

        public void ActivateMenuAtMousePos(GUIBase _from)
        {
            WindowManager.Instance.AddWindow(this);
            WindowManager.Instance.SetFocus(this);
        }
    }
}
