// Stands in for the GUI toolkit's list box (SolbeTec.GUI.Gadgets.ListBox): its items (gadgets) and the selected ones;
// Select picks an item as the user's click does and raises OnGadgetSelected with it and its index.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void GadgetSelected(GUIBase _gadget, int _index);

    public class ListBox : ScrollPanel
    {
        private readonly ItemCollection m_items = new ItemCollection();

        public ListBox()
        {
        }

        public ListBox(string _name) : base(_name)
        {
        }

        /// <summary>The items, in order.</summary>
        public ItemCollection Items => m_items;

        public class ItemCollection : List<GUIBase>
        {
        }

        public List<GUIBase> SelectedItems { get; } = new List<GUIBase>();
        public string SearchString { get; set; }
        public Colour HighlightColour { get; set; }

        public int ItemCount => m_items.Count;
        public int SelectedIndex => SelectedItems.Count == 0 ? -1 : m_items.IndexOf(SelectedItems[0]);
        public GUIBase SelectedItem => SelectedItems.Count == 0 ? null : SelectedItems[0];

        public WeakEvent<GadgetSelected> OnGadgetSelected { get; } = new WeakEvent<GadgetSelected>();
        public WeakEvent<GadgetSelected> OnGadgetDoubleClicked { get; } = new WeakEvent<GadgetSelected>();

        /// <summary>The selected items.</summary>
        public List<GUIBase> GadgetSelections => SelectedItems.ToList();

        public override string DisplayText => SelectedItem?.DisplayText;

        public int GetListItemIndex(GUIBase _item) => m_items.IndexOf(_item);

        public void SelectFirstItem() => SelectListItem(m_items.Count > 0 ? 0 : -1);

        public void SelectLastItem() => SelectListItem(m_items.Count - 1);

        public void SelectLastItem(bool _notify) => SelectLastItem();

        public void AddListItem(GUIBase _item) => AddListItem(_item, -1);

        public void AddListItem(GUIBase _item, int _index)
        {
            if (_index < 0 || _index > m_items.Count)
                m_items.Add(_item);
            else
                m_items.Insert(_index, _item);
            AddGadget(_item);
        }

        /// <summary>Selects the item showing the text.</summary>
        public void SelectSingleListItem(string _text) => SelectListItem(m_items.FindIndex(i => i.DisplayText == _text));

        public void RemoveListItem(GUIBase _item)
        {
            if (!m_items.Remove(_item))
                return;
            RemoveGadget(_item);
            SelectedItems.Remove(_item);
        }

        /// <summary>Puts the items in the given order.</summary>
        public void ReorderItems(List<GUIBase> _items)
        {
            m_items.Clear();
            m_items.AddRange(_items);
        }

        public void RemoveAllListItems(bool _destroy = true)
        {
            foreach (var item in m_items.ToList())
            {
                if (_destroy)
                    item.Destroy();
                else
                    RemoveGadget(item);
            }
            m_items.Clear();
            SelectedItems.Clear();
        }

        /// <summary>Selects the item (none for -1) and raises OnGadgetSelected.</summary>
        public void SelectListItem(int _index, bool _a = true)
        {
            SelectedItems.Clear();
            if (_index >= 0 && _index < m_items.Count)
                SelectedItems.Add(m_items[_index]);
            OnGadgetSelected.Throw(SelectedItem, SelectedIndex);
        }

        /// <summary>Selects the items whose text is one of the strings.</summary>
        public void SelectListItems(List<string> _texts)
        {
            SelectedItems.Clear();
            SelectedItems.AddRange(m_items.Where(i => _texts.Contains(i.DisplayText)));
        }

        public void SelectSingleGadget(GUIBase _item)
        {
            SelectedItems.Clear();
            if (_item != null)
                SelectedItems.Add(_item);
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
