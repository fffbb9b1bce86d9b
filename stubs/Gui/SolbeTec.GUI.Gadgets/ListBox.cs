// Stands in for the GUI toolkit's list box (SolbeTec.GUI.Gadgets.ListBox): its items (gadgets) and the
// selected ones; SelectListItem picks one as the user's click does, raising OnGadgetSelected.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void GadgetSelected(GUIBase _gadget, int _index);

    public class ListBox : GUIBase
    {
        public List<GUIBase> Items { get; } = new List<GUIBase>();
        public List<GUIBase> GadgetSelections { get; } = new List<GUIBase>();
        public int ItemCount => Items.Count;

        public WeakEvent<GadgetSelected> OnGadgetSelected { get; } = new WeakEvent<GadgetSelected>();

        /// <summary>Adds the item; the user's click on it selects it.</summary>
        public void AddListItem(GUIBase _item)
        {
            Items.Add(_item);
            AddGadget(_item);
            _item.OnMouseDown.DoEveryTime((_x, _y, _buttons) =>
            {
                if (Items.Contains(_item))
                    SelectListItem(Items.IndexOf(_item), true);
            });
        }

        public GUIBase GetListItem(int _index) => _index >= 0 && _index < Items.Count ? Items[_index] : null;

        public void RemoveAllListItems(bool _destroy)
        {
            foreach (var item in Items.ToList())
            {
                RemoveGadget(item);
                if (_destroy)
                    item.Destroy();
            }
            Items.Clear();
            GadgetSelections.Clear();
        }

        /// <summary>Selects the item (the only selection); _notify (the default) raises OnGadgetSelected.</summary>
        public virtual void SelectListItem(int _index, bool _notify = true)
        {
            var item = GetListItem(_index);
            GadgetSelections.Clear();
            if (item == null)
                return;
            GadgetSelections.Add(item);
            if (_notify)
                OnGadgetSelected.Throw(item, _index);
        }

        public void SelectFirstItem(bool _notify = true) => SelectListItem(0, _notify);

        public void SelectLastItem(bool _notify = true) => SelectListItem(Items.Count - 1, _notify);

        /// <summary>The text of the selected item.</summary>
        public string SelectedCaption() => GadgetSelections.FirstOrDefault()?.DisplayText;
    }
}
