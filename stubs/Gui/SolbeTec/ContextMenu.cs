// Stands in for the GUI toolkit's context menu (SolbeTec.ContextMenu; the class's own file is
// 013_SolbeTec/src/SequenceCanvas.cs): its entries (MenuEntry, SubMenuEntry) and the gadgets it is attached to;
// Open shows it as the user's right click does.
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec
{
    public delegate void ActiveStateChanged(bool _active);

    public partial class ContextMenu : GUIBase
    {
        public int EntryCount => Gadgets.Count;

        public WeakEvent<ActiveStateChanged> OnActiveStateChange { get; } = new WeakEvent<ActiveStateChanged>();

        public void AttachToGadget(GUIBase _gadget) => _gadget.ContextMenu = this;

        /// <summary>The entry of that name.</summary>
        public MenuEntry RetrieveEntry(string _name) => FindGadget<MenuEntry>(_name, false);

        public MenuEntry AddEntry(string _label, Action _onClick)
        {
            var entry = new MenuEntry(_label) { Label = _label };
            entry.OnButtonClick.DoEveryTime(() => _onClick());
            AddGadget(entry);
            return entry;
        }

        public void RemoveAllEntries()
        {
            foreach (var entry in Gadgets.ToList())
                RemoveGadget(entry);
        }

        public void Open() => OnActiveStateChange.Throw(true);
    }
}
