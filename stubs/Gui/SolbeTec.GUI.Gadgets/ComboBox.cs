// Stands in for the GUI toolkit's combo box (SolbeTec.GUI.Gadgets.ComboBox): its items are the gadgets of its
// selection list (SelectionListBox); selecting one there (or Select with the text it shows or its value, as the user does) raises
// OnSelectionChange with the item and OnValueChanged with its text. The list never drops down (headless). An editable
// combo shows a text box with the item's text, which the user can type a new one in (Edit: OnGadgetEdited).
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void ValueChanged(string _value);
    public delegate void GadgetEdited(GUIBase _gadget);

    public class ComboBox : GUIBase, IInputGadget
    {
        /// <summary>The items' texts.</summary>
        public IReadOnlyList<string> Items => SelectionListBox.Items.Select(i => i.DisplayText).ToList();
        public int SelectedIndex => GetSelectedItemIndex();
        public string SelectedItem => SelectionListBox.GadgetSelections.FirstOrDefault()?.DisplayText;

        public WeakEvent<ValueChanged> OnValueChanged { get; } = new WeakEvent<ValueChanged>();

        public override string DisplayText => SelectedItem ?? DisplayGadget?.DisplayText ?? BoundValue() ?? (DefaultCaption != null ? Language.GetString(DefaultCaption) : null);

        /// <summary>The list the combo box drops down (its items are gadgets).</summary>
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
            SelectionListBox.SelectSingleGadget(SelectionListBox.Items.FirstOrDefault(i => i.Tag as string == _value || i.DisplayText == _value));
        }

        public void AddEnumListWithHelp(Type _enum, string[] _tooltips) => AddEnumListWithHelpWrapped(_enum, _tooltips);

        /// <summary>Adds the enum's names as items, each with its tooltip (a localisation key).</summary>
        public void AddEnumListWithHelpWrapped(Type _enum, string[] _tooltips)
        {
            var names = Enum.GetNames(_enum);
            for (int i = 0; i < names.Length; i++)
                AddItem(new Label(names[i]) { Caption = names[i], Tag = names[i], ToolTip = _tooltips != null && i < _tooltips.Length ? _tooltips[i] : null });
        }

        public ComboBox()
        {
            SelectionListBox.OnGadgetSelected.DoEveryTime((_item, _index) =>
            {
                // An empty list selects nothing: no change.
                if (_item == null)
                    return;
                if (Editable)
                {
                    if (DisplayGadget is TextBox text)
                        text.Text = _item.DisplayText;
                    else
                        DisplayGadget = new TextBox { Text = _item.DisplayText, Tag = _item.Tag };
                }
                SetBoundProperty(_item.Tag as string ?? _item.DisplayText);
                OnSelectionChange.Throw(_item);
                OnValueChanged.Throw(_item.DisplayText);
            });
        }

        /// <summary>
        /// The property of the bound model object (BindModelObject on the box or a gadget holding it) that the item picked
        /// sets (its tag's text or its own; an enum property by the member's name).
        /// </summary>
        public string BindPropertyName { get; set; }

        private System.Reflection.PropertyInfo BoundProperty(out object _model) => BoundModelProperty(BindPropertyName, out _model);

        private string BoundValue() => BoundProperty(out var model)?.GetValue(model)?.ToString();

        private void SetBoundProperty(string _value)
        {
            var property = BoundProperty(out var model);
            if (property?.CanWrite == true)
                property.SetValue(model, property.PropertyType.IsEnum ? Enum.Parse(property.PropertyType, _value) : Convert.ChangeType(_value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
        }

        public ComboBox(string _name) : this()
        {
            LayoutID = new LayoutID(_name);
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

        public int GetSelectedItemIndex() => SelectionListBox.SelectedIndex;

        public void AddItem(string _item) => SelectionListBox.AddListItem(new Label { Caption = _item, Tag = _item });

        /// <summary>The items' texts; a layout gives the box its items so.</summary>
        public string[] ItemCaptions
        {
            get => Items.ToArray();
            set
            {
                foreach (string item in value)
                    AddItem(item);
            }
        }

        public void AddItem(GUIBase _item) => SelectionListBox.AddListItem(_item);

        public void RemoveItem(GUIBase _item) => SelectionListBox.RemoveListItem(_item);

        public void RemoveAllItems(bool _destroy = true) => SelectionListBox.RemoveAllListItems(_destroy);

        /// <summary>A text box put in the combo box (by its layout) is the box the user types in: its display gadget.</summary>
        public override void AddGadget(GUIBase _gadget)
        {
            base.AddGadget(_gadget);
            if (DisplayGadget == null && _gadget is TextBox)
                DisplayGadget = _gadget;
        }

        /// <summary>Its items are check boxes the user ticks (several at once) rather than picks.</summary>
        public bool IsFlagMode { get; set; }

        public void SetDisplayGadget(GUIBase _gadget)
        {
            if (DisplayGadget != null)
                RemoveGadget(DisplayGadget);
            DisplayGadget = _gadget;
            AddGadget(_gadget);
        }

        /// <summary>Picks an item gadget as the user does: it becomes the display gadget's choice and OnSelectionChange is raised.</summary>
        public void SelectGadget(GUIBase _item) => SelectionListBox.SelectListItem(SelectionListBox.Items.IndexOf(_item));

        /// <summary>Whether the list of items is dropped down.</summary>
        public virtual bool ListVisible { get; protected set; }

        protected virtual void ToggleListBoxVisibility() => ListVisible = !ListVisible;

        /// <summary>Picks the item showing the text (or of that value), as the user does; in flag mode a check box item is ticked or unticked.</summary>
        public void Select(string _item)
        {
            var index = SelectionListBox.Items.FindIndex(i => i.Tag as string == _item || i.DisplayText == _item);
            if (index < 0)
                throw new InvalidOperationException($"{LayoutID.Name} has no item {_item}");
            if (IsFlagMode && SelectionListBox.Items[index] is CheckBox flag)
                flag.Tick();
            else
                SelectionListBox.SelectListItem(index);
        }
    }
}
