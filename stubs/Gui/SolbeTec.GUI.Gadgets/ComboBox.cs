// Stands in for the GUI toolkit's combo box (SolbeTec.GUI.Gadgets.ComboBox): its items and the
// selected one; Select picks an item as the user does and raises OnValueChanged with its text. Items added as
// gadgets (AddItem) go to its drop-down list (SelectionListBox), which raises OnSelectionChange.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void ValueChanged(string _value);

    public class ComboBox : GUIBase
    {
        public List<string> Items { get; } = new List<string>();
        public int SelectedIndex { get; set; } = -1;
        public string SelectedItem => SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;

        public WeakEvent<ValueChanged> OnValueChanged { get; } = new WeakEvent<ValueChanged>();

        /// <summary>The drop-down list of the items added as gadgets.</summary>
        public ListBox SelectionListBox { get; } = new ListBox();
        public WeakEvent<SelectionChange> OnSelectionChange => SelectionListBox.OnSelectionChange;

        public override string DisplayText => SelectedItem ?? SelectionListBox.DisplayText;

        public void AddItem(GUIBase _item) => SelectionListBox.AddListItem(_item);

        public int GetSelectedItemIndex() => SelectionListBox.SelectedIndex;

        public void Select(string _item)
        {
            if (!Items.Contains(_item) && SelectionListBox.Select(_item))
                return;
            SelectedIndex = Items.IndexOf(_item);
            OnValueChanged.Throw(SelectedItem);
        }
    }
}
