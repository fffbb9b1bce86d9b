// Stands in for the GUI toolkit's list box (SolbeTec.GUI.Gadgets.ListBox): its items are gadgets (rows), in order, and
// the selected ones; selecting one (SelectListItem, Select, or a mouse press on the row as the user's click) raises
// OnGadgetSelected with the row and its index.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void GadgetSelected(GUIBase _item, int _index);

    public class ListBox : ScrollPanel, IInputGadget
    {
        /// <summary>The rows, in order (callers hold them as a list or as a read-only collection).</summary>
        public ItemCollection Items { get; } = new ItemCollection();

        public class ItemCollection : List<GUIBase>
        {
            public static implicit operator System.Collections.ObjectModel.ReadOnlyCollection<GUIBase>(ItemCollection _items) => _items?.AsReadOnly();
        }

        public List<GUIBase> GadgetSelections { get; } = new List<GUIBase>();
        public int ItemCount => Items.Count;
        public int SelectedIndex => GadgetSelections.Count > 0 ? Items.IndexOf(GadgetSelections[0]) : -1;
        public GUIBase SelectedItem => GadgetSelections.FirstOrDefault();
        public string SearchString { get; set; }
        public Colour HighlightColour { get; set; }
        public ScrollBar[] ScrollBars { get; } = { new ScrollBar(eGUIDirection.Vertical), new ScrollBar(eGUIDirection.Horizontal) };
        public bool LeftSelectOnly { get; set; }
        public GUIBase MouseOverGadget { get; set; }
        public string ToolTipCaption { get; set; }
        public float ToolTipShowDelay { get; set; }

        public WeakEvent<GadgetSelected> OnGadgetSelected { get; } = new WeakEvent<GadgetSelected>();
        public WeakEvent<GadgetSelected> OnGadgetDoubleClicked { get; } = new WeakEvent<GadgetSelected>();
        public WeakEvent<MouseEvent> OnMouseOverToolTip { get; } = new WeakEvent<MouseEvent>();

        public ListBox()
        {
        }

        public ListBox(string _name) : base(_name)
        {
        }

        public override string DisplayText => string.Join(", ", Items.Select(i => i.DisplayText));

        private readonly GUIBase m_itemPanel = new GUIBase("items");

        /// <summary>The list's children as the toolkit has them: the panel holding its items.</summary>
        public override List<GUIBase> ChildGadgets
        {
            get
            {
                m_itemPanel.Gadgets.Clear();
                m_itemPanel.Gadgets.AddRange(Items);
                return new List<GUIBase> { m_itemPanel };
            }
        }

        public void AddListItem(GUIBase _item, int _index = -1)
        {
            if (_index < 0 || _index > Items.Count)
                Items.Add(_item);
            else
                Items.Insert(_index, _item);
            AddGadget(_item);
            _item.OnMouseDown.DoEveryTime((_x, _y, _buttons) =>
            {
                if (Items.Contains(_item))
                    SelectListItem(Items.IndexOf(_item));
            });
        }

        public void RemoveListItem(GUIBase _item)
        {
            Items.Remove(_item);
            GadgetSelections.Remove(_item);
            RemoveGadget(_item);
        }

        /// <summary>A row taken out of the list box (or destroyed) is no longer one of its items.</summary>
        public override bool RemoveGadget(GUIBase _gadget)
        {
            Items.Remove(_gadget);
            GadgetSelections.Remove(_gadget);
            return base.RemoveGadget(_gadget);
        }

        public void RemoveAllListItems(bool _destroy = true)
        {
            foreach (var item in Items.ToList())
            {
                if (_destroy)
                    item.Destroy();
                else
                    RemoveGadget(item);
            }
            Items.Clear();
            GadgetSelections.Clear();
        }

        /// <summary>Drops the handlers a row gadget had from an earlier list (rows are reused).</summary>
        public static void ClearItemDelegates(GUIBase _item)
        {
        }

        /// <summary>The index of the item gadget, or -1.</summary>
        public int GetListItemIndex(GUIBase _item) => Items.IndexOf(_item);

        /// <summary>Selects the row at the index (none when out of range) and raises OnGadgetSelected (unless nothing was and is selected).</summary>
        public void SelectListItem(int _index, bool _scrollTo = false)
        {
            bool hadSelection = GadgetSelections.Count > 0;
            GadgetSelections.Clear();
            var item = _index >= 0 && _index < Items.Count ? Items[_index] : null;
            if (item != null)
                GadgetSelections.Add(item);
            if (item != null || hadSelection)
                OnGadgetSelected.Throw(item, item == null ? -1 : _index);
        }

        /// <summary>Several items can be selected at once.</summary>
        public bool MultiSelect { get; set; }

        /// <summary>Raised with the selected item's text when the user selects one.</summary>
        public WeakEvent<InputValueChanged> OnValueChanged { get; } = new WeakEvent<InputValueChanged>();

        /// <summary>The selected items' texts ("," between them).</summary>
        public string ValueToString() => string.Join(",", GadgetSelections.Select(i => i.DisplayText));

        /// <summary>Selects the items the text names ("," between them).</summary>
        public void ValueFromString(string _value) => SelectListItems((_value ?? string.Empty).Split(',').Select(v => v.Trim()).ToList());

        /// <summary>Selects the items whose text is one of the strings (raising OnValueChanged when told).</summary>
        public void SelectListItems(List<string> _texts, bool _raise)
        {
            SelectListItems(_texts);
            if (_raise)
                OnValueChanged.Throw(ValueToString());
        }

        /// <summary>Selects the items whose text is one of the strings.</summary>
        public void SelectListItems(List<string> _texts)
        {
            GadgetSelections.Clear();
            GadgetSelections.AddRange(Items.Where(i => _texts.Contains(i.DisplayText)));
        }

        public void SelectSingleGadget(GUIBase _item)
        {
            GadgetSelections.Clear();
            if (_item != null)
                GadgetSelections.Add(_item);
        }

        public void SelectFirstItem(bool _raise = true) => Select(0, _raise);

        /// <summary>Not drawn headless either way.</summary>
        public bool DisableHighlightRendering { get; set; }

        /// <summary>Grows to show every item (kept, nothing is laid out).</summary>
        public bool AutoSizeHeight { get; set; }

        /// <summary>Adds an item (a label with the member's name, its tag the name) for each member of the enum, in order.</summary>
        public void AddEnumList(Type _enum, object _a = null)
        {
            foreach (var name in Enum.GetNames(_enum))
                AddListItem(new Label(name) { Caption = name, Tag = name });
        }

        /// <summary>Adds an item (a label) for each text.</summary>
        public void AddList(IEnumerable<string> _texts, bool _a = true)
        {
            foreach (var text in _texts)
                AddListItem(new Label(text) { Caption = text, Tag = text });
        }

        /// <summary>Adds an item (a label: the text, or the text it is the language key of) for each text, with its help tag.</summary>
        public void AddListWithHelp(string[] _texts, bool _localised, string[] _helpTags)
        {
            for (int i = 0; i < _texts.Length; i++)
                AddListItem(_localised ? new Label { LocalisationCaption = _texts[i], Tag = _texts[i], ToolTip = _helpTags[i] } : new Label(_texts[i]) { Tag = _texts[i], ToolTip = _helpTags[i] });
        }

        /// <summary>Scrolls the item into view (nothing is laid out).</summary>
        public void ScrollToItem(GUIBase _item)
        {
        }

        /// <summary>Selects the item showing the text (or tagged with it); none when no item does.</summary>
        public void SelectSingleListItem(string _text) => SelectSingleGadget(Items.FirstOrDefault(i => i.Tag as string == _text || i.DisplayText == _text));

        /// <summary>The text the selected item shows (null when none is selected).</summary>
        public string SelectedCaption() => SelectedItem?.DisplayText;

        /// <summary>Selects the first item whose Tag is one of the tags.</summary>
        public void SelectByTag(IEnumerable<object> _tags)
        {
            var tags = _tags.ToList();
            SelectListItem(Items.FindIndex(i => tags.Contains(i.Tag)));
        }

        /// <summary>Selects the row at the index, as the user's click does (raising OnGadgetSelected unless told not to).</summary>
        public void Select(int _index, bool _raise = true)
        {
            if (_index < 0 || _index >= Items.Count)
                return;
            if (_raise)
                SelectListItem(_index);
            else
                SelectSingleGadget(Items[_index]);
        }

        public GUIBase GetListItem(int _index) => _index >= 0 && _index < Items.Count ? Items[_index] : null;

        public void SelectLastItem(bool _notify = true) => Select(Items.Count - 1, _notify);

        /// <summary>Puts the items in the given order.</summary>
        public void ReorderItems(List<GUIBase> _items)
        {
            Items.Clear();
            Items.AddRange(_items);
        }

        /// <summary>The items' texts, in order.</summary>
        public List<string> GetStringItems() => Items.Select(i => i.Tag as string ?? i.DisplayText).ToList();

        /// <summary>The user's pick of the item showing the text (or tagged with it).</summary>
        public void Select(string _text)
        {
            int index = Items.FindIndex(i => i.Tag as string == _text || i.DisplayText == _text || (i.DisplayText ?? "").EndsWith("] " + _text));
            if (index < 0)
                throw new InvalidOperationException($"The list {LayoutID.Name} has no item {_text}");
            Select(index);
        }

        /// <summary>Raised when the user drags a row to another place (its old index, its new one).</summary>
        public WeakEvent<Action<int, int>> OnGadgetMoved { get; } = new WeakEvent<Action<int, int>>();

        /// <summary>Moves the row to the index.</summary>
        public void MoveListItem(GUIBase _item, int _index)
        {
            if (_item == null || !Items.Remove(_item))
                return;
            Items.Insert(Math.Clamp(_index, 0, Items.Count), _item);
        }
    }
}
