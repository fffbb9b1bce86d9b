// Stands in for the GUI toolkit's menu bar (SolbeTec.GUI.Gadgets.MenuBar): its entries (each a menu), found by name
// and replaced by plugins that bring their own menu.
namespace SolbeTec.GUI.Gadgets
{
    public class MenuBar : GUIBase
    {
        /// <summary>The entry named _name (made when _create and there is none).</summary>
        public MenuBarEntry RetrieveBarEntry(string _name, bool _create = false)
        {
            var entry = FindGadget<MenuBarEntry>(_name, false);
            if (entry == null && _create)
            {
                entry = new MenuBarEntry { LayoutID = new LayoutID(_name) };
                AddGadget(entry);
            }
            return entry;
        }

        /// <summary>The menu entry named _name anywhere in the bar's menus (null when none; _recurse: in sub-menus too).</summary>
        public MenuEntry RetrieveMenuEntry(string _name, bool _recurse = true) => FindGadget<MenuEntry>(_name, _recurse);

        public void AddEntry(MenuBarEntry _entry, int _index) => AddChildGadget(_entry, _index);

        /// <summary>Puts _new where _old was (at the end when _old is not in the bar).</summary>
        public void ReplaceEntry(MenuBarEntry _old, MenuBarEntry _new)
        {
            int index = _old == null ? -1 : Gadgets.IndexOf(_old);
            if (_old != null)
                RemoveGadget(_old);
            if (_old != null && _new.LayoutID.Name == string.Empty)
                _new.LayoutID = _old.LayoutID;
            AddGadget(_new);
            if (index >= 0)
            {
                Gadgets.Remove(_new);
                Gadgets.Insert(index, _new);
            }
        }
    }
}
