// Stands in for the GUI toolkit's combo box (SolbeTec.GUI.Gadgets.ComboBox): its items (gadgets, in its
// SelectionListBox) and the selected one, shown by its display gadget (an editable combo shows a text box with the
// item's text, which the user can type a new one in: OnGadgetEdited). Picking an item in its list, as Select or the
// list's SelectListItem do, raises OnSelectionChange with the item and OnValueChanged with its text.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void ValueChanged(string _value);
    public delegate void GadgetEdited(GUIBase _gadget);

    public class ComboBox : GUIBase
    {
        public List<string> Items { get; } = new List<string>();
        public int SelectedIndex { get; set; } = -1;
        public string SelectedItem => SelectedIndex >= 0 && SelectedIndex < SelectionListBox.ItemCount
            ? SelectionListBox.Items[SelectedIndex].Tag as string ?? SelectionListBox.Items[SelectedIndex].DisplayText
            : SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null;

        public WeakEvent<ValueChanged> OnValueChanged { get; } = new WeakEvent<ValueChanged>();

        public override string DisplayText => SelectedItem ?? DisplayGadget?.DisplayText ?? SelectionListBox.SelectedItem?.DisplayText ?? (DefaultCaption != null ? Language.GetString(DefaultCaption) : null);

        /// <summary>The list the combo box drops down (its items are gadgets); Items are the string items.</summary>
        public ListBox SelectionListBox { get; } = new ListBox("selection_list");
        /// <summary>The gadget shown in the box: its text box, or the chosen item.</summary>
        public GUIBase DisplayGadget { get; private set; }
        public PopupWindow PopupWindow { get; } = new PopupWindow();
        public bool AutoHeight { get; set; }
        public string DropDownSelectorStyle { get; set; }
        public Image DropDownSelectorIcon { get; } = new Image();

        public WeakEvent<ComboBoxSelectionChange> OnSelectionChange { get; } = new WeakEvent<ComboBoxSelectionChange>();
        /// <summary>Raised when the user has typed a new text into an editable combo box.</summary>
        public WeakEvent<GadgetEdited> OnGadgetEdited { get; } = new WeakEvent<GadgetEdited>();

        /// <summary>Whether the user can type in the box (its display gadget is then a text box).</summary>
        public bool Editable { get; set; }

        /// <summary>The localisation key shown while nothing is picked.</summary>
        public string DefaultCaption { get; set; }

        /// <summary>The picked item's value: its tag (an enum item's name), else its text; null when none is picked. An
        /// editable box's value is the text typed in it.</summary>
        public string ValueToString()
        {
            if (Editable && DisplayGadget is TextBox text)
                return text.Text;
            var item = SelectionListBox.SelectedItem;
            return item == null ? SelectedItem : item.Tag as string ?? item.DisplayText;
        }

        /// <summary>Shows the item of that value (as ValueToString gives it), without raising an event.</summary>
        public void ValueFromString(string _value)
        {
            SelectedIndex = Items.IndexOf(_value);
            SelectionListBox.SelectSingleGadget(SelectionListBox.Items.FirstOrDefault(i => i.Tag as string == _value || i.DisplayText == _value));
        }

        /// <summary>Adds the enum's names as items, each with its tooltip (a localisation key).</summary>
        public void AddEnumListWithHelpWrapped(Type _enum, string[] _tooltips)
        {
            var names = Enum.GetNames(_enum);
            for (int i = 0; i < names.Length; i++)
                AddItem(new Label(names[i]) { Caption = names[i], Tag = names[i], ToolTip = _tooltips != null && i < _tooltips.Length ? _tooltips[i] : null });
        }

        public ComboBox()
        {
            SelectionListBox.OnGadgetSelected.DoEveryTime(ItemPicked);
        }

        public ComboBox(string _name) : base(_name)
        {
            SelectionListBox.OnGadgetSelected.DoEveryTime(ItemPicked);
        }

        /// <summary>An item of the list was picked: the box shows it and tells its listeners.</summary>
        private void ItemPicked(GUIBase _item, int _index)
        {
            SelectedIndex = _index;
            if (_item == null)
                return;
            if (Editable)
            {
                if (DisplayGadget is TextBox text)
                    text.Text = _item.DisplayText;
                else
                    DisplayGadget = new TextBox { Text = _item.DisplayText, Tag = _item.Tag };
            }
            else if (DisplayGadget == null || DisplayGadget.Parent != this)
                DisplayGadget = _item;
            OnSelectionChange.Throw(_item);
            OnValueChanged.Throw(_item.DisplayText);
        }

        /// <summary>The user types a text into the editable box (e.g. a new name for the item shown).</summary>
        public void Edit(string _text)
        {
            if (!Editable)
                throw new InvalidOperationException($"The combo box {LayoutID.Name} cannot be edited");
            if (DisplayGadget is TextBox text)
                text.Text = _text;
            else
                DisplayGadget = new TextBox { Text = _text, Tag = DisplayGadget?.Tag };
            OnGadgetEdited.Throw(this);
        }

        public int GetSelectedItemIndex() => SelectionListBox.SelectedItems.Count == 0 ? -1 : SelectionListBox.Items.IndexOf(SelectionListBox.SelectedItems[0]);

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

        public void RemoveAllItems(bool _destroy = true)
        {
            Items.Clear();
            SelectionListBox.RemoveAllListItems(_destroy);
            SelectedIndex = -1;
        }

        /// <summary>A text box put in the combo box (by its layout) is the box the user types in: its display gadget.</summary>
        public override void AddGadget(GUIBase _gadget)
        {
            base.AddGadget(_gadget);
            if (DisplayGadget == null && _gadget is TextBox)
                DisplayGadget = _gadget;
        }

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

        /// <summary>The user picks the item with the text (its list raises the selection).</summary>
        public void Select(string _item)
        {
            int index = SelectionListBox.Items.FindIndex(i => i.Tag as string == _item || i.DisplayText == _item);
            if (index >= 0 && index < SelectionListBox.ItemCount)
            {
                SelectionListBox.SelectListItem(index);
                return;
            }
            // A string item (Items) without a gadget in the list.
            SelectedIndex = Items.IndexOf(_item);
            OnValueChanged.Throw(SelectedItem);
            OnSelectionChange.Throw(SelectionListBox.SelectedItem);
        }
    }
}
