// Stands in for the GUI toolkit's list box (SolbeTec.GUI.Gadgets.ListBox): its items (gadgets) and the selected one;
// Select picks an item as the user's click does and raises OnGadgetSelected with it and its index.
using System.Collections.ObjectModel;
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void GadgetSelected(GUIBase _gadget, int _index);

    public class ListBox : GUIBase
    {
        private readonly List<GUIBase> m_items = new List<GUIBase>();

        public ItemCollection Items => new ItemCollection(m_items);

        /// <summary>The items, read only.</summary>
        public class ItemCollection : ReadOnlyCollection<GUIBase>
        {
            public ItemCollection(IList<GUIBase> _items) : base(_items)
            {
            }

            public int FindIndex(Predicate<GUIBase> _match) => Items.ToList().FindIndex(_match);
        }
        public int ItemCount => m_items.Count;
        public int SelectedIndex { get; private set; } = -1;
        public GUIBase SelectedItem => SelectedIndex >= 0 && SelectedIndex < m_items.Count ? m_items[SelectedIndex] : null;

        public WeakEvent<GadgetSelected> OnGadgetSelected { get; } = new WeakEvent<GadgetSelected>();
        public WeakEvent<GadgetSelected> OnGadgetDoubleClicked { get; } = new WeakEvent<GadgetSelected>();

        /// <summary>The selected items (one at most: the stand-in selects one at a time).</summary>
        public List<GUIBase> GadgetSelections => SelectedItem == null ? new List<GUIBase>() : new List<GUIBase> { SelectedItem };

        public int GetListItemIndex(GUIBase _item) => m_items.IndexOf(_item);

        public void SelectFirstItem() => SelectListItem(m_items.Count > 0 ? 0 : -1);

        public void SelectLastItem() => SelectListItem(m_items.Count - 1);

        public void SelectLastItem(bool _notify) => SelectLastItem();

        public void AddListItem(GUIBase _item, int _index)
        {
            AddListItem(_item);
            if (_index >= 0 && _index < m_items.Count - 1)
            {
                m_items.Remove(_item);
                m_items.Insert(_index, _item);
            }
        }

        /// <summary>Selects the item showing the text.</summary>
        public void SelectSingleListItem(string _text) => SelectListItem(m_items.FindIndex(i => i.DisplayText == _text));

        public void RemoveListItem(GUIBase _item)
        {
            int index = m_items.IndexOf(_item);
            if (index < 0)
                return;
            m_items.RemoveAt(index);
            RemoveGadget(_item);
            if (SelectedIndex == index)
                SelectedIndex = -1;
            else if (SelectedIndex > index)
                SelectedIndex--;
        }

        /// <summary>Puts the items in the given order.</summary>
        public void ReorderItems(List<GUIBase> _items)
        {
            GUIBase selected = SelectedItem;
            m_items.Clear();
            m_items.AddRange(_items);
            SelectedIndex = selected == null ? -1 : m_items.IndexOf(selected);
        }

        public override string DisplayText => SelectedItem?.DisplayText;

        public void AddListItem(GUIBase _item)
        {
            m_items.Add(_item);
            AddGadget(_item);
        }

        public void RemoveAllListItems(bool _a = true)
        {
            foreach (var item in m_items)
                RemoveGadget(item);
            m_items.Clear();
            SelectedIndex = -1;
        }

        /// <summary>Selects the item (none for -1) and raises OnGadgetSelected.</summary>
        public void SelectListItem(int _index, bool _a = true)
        {
            SelectedIndex = _index >= 0 && _index < m_items.Count ? _index : -1;
            OnGadgetSelected.Throw(SelectedItem, SelectedIndex);
        }

        /// <summary>The items' texts, in order.</summary>
        public List<string> GetStringItems() => m_items.Select(i => i.Tag as string ?? i.DisplayText).ToList();

        /// <summary>The user's pick of the item showing the text (or tagged with it).</summary>
        public void Select(string _text)
        {
            int index = m_items.FindIndex(i => i.Tag as string == _text || i.DisplayText == _text || (i.DisplayText ?? "").EndsWith("] " + _text));
            if (index < 0)
                throw new InvalidOperationException($"The list {LayoutID.Name} has no item {_text}");
            SelectListItem(index);
        }
    }
}
