using System.Collections.Generic;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>The input of a list option: a combo box of the option's list items (kept in step with them).</summary>
    public class ListVariableHelper : OptionInputHelper<ComboBox>
    {
        /// <summary>Offers the option's list items, the one it holds picked.</summary>
        protected override void Show()
        {
            m_input.RemoveAllItems();
            foreach (string item in m_option.listItems ?? new List<string>())
                m_input.AddItem(item);
            m_input.ValueFromString(Value);
        }

        protected override void Hook(bool _hook)
        {
            if (_hook)
            {
                m_input.OnValueChanged.DoEveryTime(Set);
                m_option.StartWatchingForChange(ItemsChanged, nameof(GMExtensionOption.listItems));
            }
            else
            {
                m_input.OnValueChanged.Remove(Set);
                m_option.StopWatchingForChange(ItemsChanged, nameof(GMExtensionOption.listItems));
            }
        }

        private void ItemsChanged(object _sender, string _property) => Show();
    }
}
