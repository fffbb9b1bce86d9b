using System.Globalization;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// The input of a list option: a combo box of the option's list items (no file declares it; written from ExtensionOptionInputHelper and its callers). The input (its type's
    /// layout, the gadget "input") edits the option's default in the options window, else its value for the active
    /// configuration.
    /// </summary>
    public class ListVariableHelper : IOptionInputHelper
    {
        private ComboBox m_input;
        private GMExtensionOption m_option;
        private bool m_default;

        public void Setup(IWindowInterface _interface, GUIBase _root, GMExtensionOption _option, bool fromOptionWindow = true)
        {
            Destroy();
            m_input = _root as ComboBox ?? _root?.FindGadget<ComboBox>("input");
            m_option = _option;
            m_default = fromOptionWindow;
            if (m_input == null || m_option == null)
                return;
            ShowItems();
            m_input.OnValueChanged.DoEveryTime(Changed);
            m_option.StartWatchingForChange(ItemsChanged, nameof(GMExtensionOption.listItems));
        }

        /// <summary>Offers the option's list items, the one it holds picked.</summary>
        private void ShowItems()
        {
            m_input.RemoveAllItems();
            foreach (string item in m_option.listItems ?? new System.Collections.Generic.List<string>())
                m_input.AddItem(item);
            m_input.ValueFromString(m_default ? m_option.defaultValue : m_option.value);
        }

        private void ItemsChanged(object _sender, string _property) => ShowItems();

        private void Set(string _value)
        {
            if (m_default)
                m_option.defaultValue = _value;
            else
                m_option.value = _value;
        }

        private void Changed(string _item) => Set(_item);

        public void Destroy()
        {
            m_input?.OnValueChanged.Remove(Changed);
            m_option?.StopWatchingForChange(ItemsChanged, nameof(GMExtensionOption.listItems));
            m_input = null;
        }

        public void Override()
        {
            if (m_input != null)
                m_input.RequestDisabled = false;
        }

        public void Revoke()
        {
            if (m_input != null)
                m_input.RequestDisabled = true;
        }
    }
}
