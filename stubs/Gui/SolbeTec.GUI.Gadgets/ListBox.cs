// Stands in for the GUI toolkit's list box (SolbeTec.GUI.Gadgets.ListBox): its item gadgets, in order, and
// the selected ones; a mouse press on an item (the user's click) selects it and raises OnGadgetSelected.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void GadgetSelected(GUIBase _gadget, int _index);

    public class ListBox : GUIBase
    {
        public List<GUIBase> Items { get; } = new List<GUIBase>();
        public List<GUIBase> GadgetSelections { get; } = new List<GUIBase>();

        public WeakEvent<GadgetSelected> OnGadgetSelected { get; } = new WeakEvent<GadgetSelected>();

        public override string DisplayText => GadgetSelections.FirstOrDefault()?.DisplayText;

        public void AddListItem(GUIBase _item, int _index = -1)
        {
            if (_index < 0 || _index > Items.Count)
                Items.Add(_item);
            else
                Items.Insert(_index, _item);
            AddGadget(_item);
            _item.OnMouseDown.DoEveryTime((_x, _y, _buttons) => SelectListItem(Items.IndexOf(_item)));
        }

        public void RemoveListItem(GUIBase _item)
        {
            Items.Remove(_item);
            GadgetSelections.Remove(_item);
            RemoveGadget(_item);
        }

        public void RemoveAllItems()
        {
            foreach (var item in Items.ToList())
                RemoveListItem(item);
        }

        /// <summary>Selects the item at the index (nothing when out of range) and raises OnGadgetSelected.</summary>
        public void SelectListItem(int _index)
        {
            GadgetSelections.Clear();
            var item = _index >= 0 && _index < Items.Count ? Items[_index] : null;
            if (item != null)
                GadgetSelections.Add(item);
            OnGadgetSelected.Throw(item, item == null ? -1 : _index);
        }

        public void SelectFirstItem() => SelectListItem(Items.Count > 0 ? 0 : -1);

        /// <summary>Selects the first item whose Tag is one of the tags.</summary>
        public void SelectByTag(IEnumerable<object> _tags)
        {
            var tags = _tags.ToList();
            SelectListItem(Items.FindIndex(i => tags.Contains(i.Tag)));
        }
    }
}
