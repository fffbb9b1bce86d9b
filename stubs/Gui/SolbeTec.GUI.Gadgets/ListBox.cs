// Stands in for the GUI toolkit's list box (SolbeTec.GUI.Gadgets.ListBox): its items are gadgets (rows) and the
// selected ones; Select picks one as the user's click does and raises OnGadgetSelected with the row and its index.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void GadgetSelected(GUIBase _item, int _index);

    public class ListBox : ScrollPanel
    {
        public List<GUIBase> Items { get; } = new List<GUIBase>();
        public List<GUIBase> SelectedItems { get; } = new List<GUIBase>();
        public int ItemCount => Items.Count;
        public int SelectedIndex => SelectedItems.Count > 0 ? Items.IndexOf(SelectedItems[0]) : -1;
        public GUIBase SelectedItem => SelectedItems.FirstOrDefault();
        public string SearchString { get; set; }
        public Colour HighlightColour { get; set; }
        public ScrollBar[] ScrollBars { get; } = { new ScrollBar(eGUIDirection.Vertical), new ScrollBar(eGUIDirection.Horizontal) };
        public bool LeftSelectOnly { get; set; }
        public GUIBase MouseOverGadget { get; set; }
        public string ToolTipCaption { get; set; }
        public float ToolTipShowDelay { get; set; }

        public WeakEvent<GadgetSelected> OnGadgetSelected { get; } = new WeakEvent<GadgetSelected>();
        public WeakEvent<MouseEvent> OnMouseOverToolTip { get; } = new WeakEvent<MouseEvent>();

        public ListBox()
        {
        }

        public ListBox(string _name) : base(_name)
        {
        }

        public override string DisplayText => string.Join(", ", Items.Select(i => i.DisplayText));

        public void AddListItem(GUIBase _item, int _index = -1)
        {
            if (_index < 0 || _index > Items.Count)
                Items.Add(_item);
            else
                Items.Insert(_index, _item);
            AddGadget(_item);
        }

        public void RemoveAllListItems(bool _destroy)
        {
            foreach (var item in Items.ToList())
            {
                if (_destroy)
                    item.Destroy();
                else
                    RemoveGadget(item);
            }
            Items.Clear();
            SelectedItems.Clear();
        }

        /// <summary>Drops the handlers a row gadget had from an earlier list (rows are reused).</summary>
        public static void ClearItemDelegates(GUIBase _item)
        {
        }

        /// <summary>Adds an item (a label with the member's name) for each member of the enum, in order.</summary>
        public void AddEnumList(Type _enum)
        {
            foreach (var name in Enum.GetNames(_enum))
                AddListItem(new Label(name));
        }

        /// <summary>The index of the item gadget, or -1.</summary>
        public int GetListItemIndex(GUIBase _item) => Items.IndexOf(_item);

        public void SelectListItem(int _index, bool _scrollTo = false)
        {
            SelectedItems.Clear();
            if (_index >= 0 && _index < Items.Count)
                SelectedItems.Add(Items[_index]);
        }

        /// <summary>Selects the items whose text is one of the strings.</summary>
        public void SelectListItems(List<string> _texts)
        {
            SelectedItems.Clear();
            SelectedItems.AddRange(Items.Where(i => _texts.Contains(i.DisplayText)));
        }

        public void SelectSingleGadget(GUIBase _item)
        {
            SelectedItems.Clear();
            if (_item != null)
                SelectedItems.Add(_item);
        }

        public void SelectFirstItem(bool _raise) => Select(0, _raise);

        public void SelectLastItem(bool _raise) => Select(Items.Count - 1, _raise);

        /// <summary>Not drawn headless either way.</summary>
        public bool DisableHighlightRendering { get; set; }

        /// <summary>Selects the row at the index, as the user's click does.</summary>
        public void Select(int _index, bool _raise = true)
        {
            if (_index < 0 || _index >= Items.Count)
                return;
            SelectListItem(_index);
            if (_raise)
                OnGadgetSelected.Throw(Items[_index], _index);
        }
    }
}
