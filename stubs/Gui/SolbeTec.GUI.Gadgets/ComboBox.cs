// Stands in for the GUI toolkit's combo box (SolbeTec.GUI.Gadgets.ComboBox): its items and the
// selected one; Select picks an item as the user does and raises OnValueChanged with its text.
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

        public override string DisplayText => SelectedItem ?? DisplayGadget?.DisplayText;

        /// <summary>The list the combo box drops down (its items are gadgets); Items are the string items.</summary>
        public ListBox SelectionListBox { get; } = new ListBox("selection_list");
        /// <summary>The gadget shown in the box: its text box, or the chosen item.</summary>
        public GUIBase DisplayGadget { get; private set; }
        public PopupWindow PopupWindow { get; } = new PopupWindow();
        public bool AutoHeight { get; set; }
        public string DropDownSelectorStyle { get; set; }
        public Image DropDownSelectorIcon { get; } = new Image();

        public WeakEvent<ComboBoxSelectionChange> OnSelectionChange { get; } = new WeakEvent<ComboBoxSelectionChange>();

        public ComboBox()
        {
        }

        public ComboBox(string _name) : base(_name)
        {
        }

        public int GetSelectedItemIndex() => SelectionListBox.SelectedItems.Count == 0 ? -1 : SelectionListBox.Items.IndexOf(SelectionListBox.SelectedItems[0]);

        public void AddItem(GUIBase _item) => SelectionListBox.AddListItem(_item);

        public void RemoveAllItems(bool _destroy) => SelectionListBox.RemoveAllListItems(_destroy);

        public void SetDisplayGadget(GUIBase _gadget)
        {
            if (DisplayGadget != null)
                RemoveGadget(DisplayGadget);
            DisplayGadget = _gadget;
            AddGadget(_gadget);
        }

        /// <summary>Picks an item gadget as the user does: it becomes the display gadget's choice and OnSelectionChange is raised.</summary>
        public void SelectGadget(GUIBase _item)
        {
            SelectionListBox.SelectSingleGadget(_item);
            OnSelectionChange.Throw(_item);
        }

        /// <summary>Whether the list of items is dropped down.</summary>
        public virtual bool ListVisible { get; protected set; }

        protected virtual void ToggleListBoxVisibility() => ListVisible = !ListVisible;

        public void Select(string _item)
        {
            // An item added as a gadget is picked by the text it shows.
            var gadget = Items.Contains(_item) ? null : SelectionListBox.Items.FirstOrDefault(g => g.DisplayText == _item);
            if (gadget != null)
            {
                SelectGadget(gadget);
                return;
            }
            SelectedIndex = Items.IndexOf(_item);
            OnValueChanged.Throw(SelectedItem);
        }
    }
}
