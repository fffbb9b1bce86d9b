// Stands in for the GUI toolkit's list box (SolbeTec.GUI.Gadgets.ListBox): its items are gadgets (rows); Select
// picks one as the user's click does and raises OnGadgetSelected with the row and its index.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void GadgetSelected(GUIBase _item, int _index);

    public class ListBox : GUIBase
    {
        public List<GUIBase> Items { get; } = new List<GUIBase>();
        public int ItemCount => Items.Count;
        public int SelectedIndex { get; private set; } = -1;
        public GUIBase SelectedItem => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;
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

        public void AddListItem(GUIBase _item)
        {
            Items.Add(_item);
            AddGadget(_item);
        }

        public void RemoveAllListItems(bool _destroy)
        {
            foreach (var item in Items)
            {
                RemoveGadget(item);
                if (_destroy)
                    item.Destroy();
            }
            Items.Clear();
            SelectedIndex = -1;
        }

        /// <summary>Drops the handlers a row gadget had from an earlier list (rows are reused).</summary>
        public static void ClearItemDelegates(GUIBase _item)
        {
        }

        public void SelectFirstItem(bool _raise) => Select(0, _raise);

        /// <summary>Selects the row at the index, as the user's click does.</summary>
        public void Select(int _index, bool _raise = true)
        {
            if (_index < 0 || _index >= Items.Count)
                return;
            SelectedIndex = _index;
            if (_raise)
                OnGadgetSelected.Throw(Items[_index], _index);
        }
    }
}
