// Stands in for the GUI toolkit's combo box (SolbeTec.GUI.Gadgets.ComboBox): its items and the
// selected one; Select picks an item as the user does and raises OnValueChanged with its text.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void ValueChanged(string _value);

    /// <summary>The item picked in a drop-down list.</summary>
    public delegate void SelectionChange(GUIBase _selection);

    public class ComboBox : GUIBase
    {
        public List<string> Items { get; } = new List<string>();
        public int SelectedIndex { get; set; } = -1;
        public string SelectedItem => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;

        public WeakEvent<ValueChanged> OnValueChanged { get; } = new WeakEvent<ValueChanged>();
        /// <summary>Raised with the item picked in the drop-down list.</summary>
        public WeakEvent<SelectionChange> OnSelectionChange { get; } = new WeakEvent<SelectionChange>();

        public override string DisplayText => SelectedItem;

        /// <summary>The drop-down list of the items (each a label showing the item's text).</summary>
        public ListBox SelectionListBox { get; } = new ListBox();

        public void AddItem(string _item)
        {
            Items.Add(_item);
            SelectionListBox.AddListItem(new Label { Caption = _item, Tag = _item });
        }

        public void AddItem(GUIBase _item)
        {
            Items.Add(_item.DisplayText);
            SelectionListBox.AddListItem(_item);
        }

        public void RemoveAllItems(bool _a = true)
        {
            Items.Clear();
            SelectionListBox.RemoveAllListItems();
            SelectedIndex = -1;
        }

        /// <summary>Shows the item with the text (none when there is no such item), without raising OnValueChanged.</summary>
        public void ValueFromString(string _value)
        {
            SelectedIndex = Items.IndexOf(_value);
        }

        public void Select(string _item)
        {
            SelectedIndex = Items.IndexOf(_item);
            if (SelectedIndex >= 0 && SelectedIndex < SelectionListBox.ItemCount)
                SelectionListBox.SelectListItem(SelectedIndex);
            OnValueChanged.Throw(SelectedItem);
            OnSelectionChange.Throw(SelectionListBox.SelectedItem);
        }
    }
}
