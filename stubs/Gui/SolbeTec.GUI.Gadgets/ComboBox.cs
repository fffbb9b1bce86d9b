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

        public override string DisplayText => SelectedItem;

        /// <summary>Whether the list of items is dropped down.</summary>
        public virtual bool ListVisible { get; protected set; }

        protected virtual void ToggleListBoxVisibility() => ListVisible = !ListVisible;

        public void Select(string _item)
        {
            SelectedIndex = Items.IndexOf(_item);
            OnValueChanged.Throw(SelectedItem);
        }
    }
}
