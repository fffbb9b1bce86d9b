// Stands in for the GUI toolkit's list box (SolbeTec.GUI.Gadgets.ListBox): its item gadgets and the selected ones.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public class ListBox : ScrollPanel
    {
        public List<GUIBase> Items { get; } = new List<GUIBase>();
        public List<GUIBase> SelectedItems { get; } = new List<GUIBase>();
        public string SearchString { get; set; }
        public Colour HighlightColour { get; set; }
        public ScrollBar[] ScrollBars { get; } = { new ScrollBar(eGUIDirection.Vertical), new ScrollBar(eGUIDirection.Horizontal) };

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
    }
}
