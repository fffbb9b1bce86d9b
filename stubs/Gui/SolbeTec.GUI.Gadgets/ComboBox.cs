// Stands in for the GUI toolkit's combo box (SolbeTec.GUI.Gadgets.ComboBox): its items (gadgets, in its
// SelectionListBox), the one shown (DisplayGadget) and, when editable, the text typed in it. Select picks an
// item as the user does, raising OnSelectionChange with it and OnValueChanged with its text.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI.Gadgets
{
    public delegate void ValueChanged(string _value);
    public delegate void SelectionChanged(GUIBase _item);
    public delegate void GadgetEdited(GUIBase _gadget);

    public class ComboBox : GUIBase
    {
        public ListBox SelectionListBox { get; } = new ListBox();
        public List<string> Items => SelectionListBox.Items.Select(i => i.DisplayText).ToList();
        public int SelectedIndex => SelectionListBox.Items.IndexOf(DisplayGadget);
        public string SelectedItem => DisplayGadget?.DisplayText;
        /// <summary>The item shown; an editable combo shows a text box with the typed name.</summary>
        public GUIBase DisplayGadget { get; private set; }
        public bool Editable { get; set; }

        public WeakEvent<ValueChanged> OnValueChanged { get; } = new WeakEvent<ValueChanged>();
        public WeakEvent<SelectionChanged> OnSelectionChange { get; } = new WeakEvent<SelectionChanged>();
        /// <summary>Raised when the user has typed a new text into an editable combo.</summary>
        public WeakEvent<GadgetEdited> OnGadgetEdited { get; } = new WeakEvent<GadgetEdited>();

        public ComboBox()
        {
            SelectionListBox.OnGadgetSelected.DoEveryTime((_item, _index) =>
            {
                SetDisplayGadget(_item);
                OnSelectionChange.Throw(_item);
                OnValueChanged.Throw(_item.DisplayText);
            });
        }

        public override string DisplayText => DisplayGadget?.DisplayText;

        public void AddItem(GUIBase _item) => SelectionListBox.AddListItem(_item);

        /// <summary>Shows the item (without raising the selection events).</summary>
        public void SetDisplayGadget(GUIBase _item)
        {
            DisplayGadget = Editable && _item != null ? new TextBox { Text = _item.DisplayText, Tag = _item.Tag } : _item;
        }

        public string ValueToString() => DisplayGadget?.DisplayText ?? string.Empty;

        public void ValueFromString(string _value)
        {
            if (DisplayGadget is TextBox text)
                text.Text = _value;
            else
                DisplayGadget = new Label { Caption = _value };
        }

        /// <summary>The user picks the item with this text.</summary>
        public void Select(string _item)
        {
            var index = SelectionListBox.Items.FindIndex(i => i.DisplayText == _item);
            if (index < 0)
                throw new InvalidOperationException($"The combo box has no item {_item}");
            SelectionListBox.SelectListItem(index, true);
        }

        /// <summary>The user types a text into an editable combo (e.g. a new name for the item shown).</summary>
        public void Edit(string _text)
        {
            if (!Editable)
                throw new InvalidOperationException("The combo box cannot be edited");
            DisplayGadget = new TextBox { Text = _text, Tag = DisplayGadget?.Tag };
            OnGadgetEdited.Throw(this);
        }
    }
}
