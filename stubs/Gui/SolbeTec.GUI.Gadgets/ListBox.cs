// Stands in for the GUI toolkit's list box (SolbeTec.GUI.Gadgets.ListBox): its items are gadgets (its
// children, so the host lists them and finds the gadgets inside them); Select picks one as the user's click
// does and raises OnSelectionChange with it.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void SelectionChange(GUIBase _item);

    public class ListBox : GUIBase
    {
        public List<GUIBase> Items => Gadgets;
        public int ItemCount => Gadgets.Count;
        public int SelectedIndex { get; private set; } = -1;
        public GUIBase SelectedItem => SelectedIndex >= 0 && SelectedIndex < Gadgets.Count ? Gadgets[SelectedIndex] : null;
        public bool DisableHighlightRendering { get; set; }

        public WeakEvent<SelectionChange> OnSelectionChange { get; } = new WeakEvent<SelectionChange>();

        public override string DisplayText => SelectedItem?.DisplayText;

        public void AddListItem(GUIBase _item) => AddGadget(_item);

        /// <summary>One label item per name of the enum, in order.</summary>
        public void AddEnumList(Type _enum)
        {
            foreach (var name in Enum.GetNames(_enum))
                AddListItem(new Label { Caption = name });
        }

        public void RemoveAllListItems(bool _destroy)
        {
            foreach (var item in Gadgets.ToList())
            {
                if (_destroy)
                    item.Destroy();
                else
                    RemoveGadget(item);
            }
            SelectedIndex = -1;
        }

        public int GetListItemIndex(GUIBase _item) => Gadgets.IndexOf(_item);

        public void SelectFirstItem(bool _raise) => Select(0, _raise);

        public void SelectLastItem(bool _raise) => Select(Gadgets.Count - 1, _raise);

        /// <summary>Selects the item at the index (-1 for none); raises OnSelectionChange when _raise.</summary>
        public void Select(int _index, bool _raise = true)
        {
            SelectedIndex = _index >= 0 && _index < Gadgets.Count ? _index : -1;
            if (_raise && SelectedItem != null)
                OnSelectionChange.Throw(SelectedItem);
        }

        /// <summary>The user picks the item showing the text.</summary>
        public bool Select(string _text)
        {
            int index = Gadgets.FindIndex(g => g.DisplayText == _text);
            if (index < 0)
                return false;
            Select(index);
            return true;
        }
    }
}
