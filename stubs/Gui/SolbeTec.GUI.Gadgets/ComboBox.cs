// Stands in for the GUI toolkit's combo box (SolbeTec.GUI.Gadgets.ComboBox): its items are the gadgets of its
// selection list (SelectionListBox); Select picks the item shown with the text as the user does, raising
// OnSelectionChange with the item and OnValueChanged with its text. The list never drops down (headless).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void ValueChanged(string _value);
    public delegate void SelectionChange(GUIBase _item);

    public class ComboBox : GUIBase
    {
        public ListBox SelectionListBox { get; } = new ListBox();

        /// <summary>The list's drop-down window (never open: the list is not shown).</summary>
        public Window PopupWindow { get; } = new Window();
        public bool ListVisible => false;

        /// <summary>The items' texts.</summary>
        public IReadOnlyList<string> Items => SelectionListBox.Items.Select(i => i.DisplayText).ToList();
        public int SelectedIndex => GetSelectedItemIndex();
        public string SelectedItem => SelectionListBox.GadgetSelections.FirstOrDefault()?.DisplayText;

        public WeakEvent<ValueChanged> OnValueChanged { get; } = new WeakEvent<ValueChanged>();
        public WeakEvent<SelectionChange> OnSelectionChange { get; } = new WeakEvent<SelectionChange>();

        public ComboBox()
        {
            SelectionListBox.OnGadgetSelected.DoEveryTime((_item, _index) =>
            {
                // An empty list selects nothing: no change.
                if (_item == null)
                    return;
                OnSelectionChange.Throw(_item);
                OnValueChanged.Throw(_item?.DisplayText);
            });
        }

        public override string DisplayText => SelectedItem;

        public void AddItem(GUIBase _item) => SelectionListBox.AddListItem(_item);

        public void RemoveAllItems(bool _keepSelection = false) => SelectionListBox.RemoveAllItems();

        public int GetSelectedItemIndex() => SelectionListBox.Items.IndexOf(SelectionListBox.GadgetSelections.FirstOrDefault());

        public void Select(string _item)
        {
            var index = SelectionListBox.Items.FindIndex(i => i.DisplayText == _item);
            if (index < 0)
                throw new InvalidOperationException($"{LayoutID.Name} has no item {_item}");
            SelectionListBox.SelectListItem(index);
        }
    }
}
