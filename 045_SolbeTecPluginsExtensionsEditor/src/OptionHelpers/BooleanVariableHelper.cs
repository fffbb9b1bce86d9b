using System.Globalization;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// The input of a true/false option: a check box (no file declares it; written from ExtensionOptionInputHelper and its callers). The input (its type's
    /// layout, the gadget "input") edits the option's default in the options window, else its value for the active
    /// configuration.
    /// </summary>
    public class BooleanVariableHelper : IOptionInputHelper
    {
        private CheckBox m_input;
        private GMExtensionOption m_option;
        private bool m_default;

        public void Setup(IWindowInterface _interface, GUIBase _root, GMExtensionOption _option, bool fromOptionWindow = true)
        {
            Destroy();
            m_input = _root as CheckBox ?? _root?.FindGadget<CheckBox>("input");
            m_option = _option;
            m_default = fromOptionWindow;
            if (m_input == null || m_option == null)
                return;
            string value = m_default ? m_option.defaultValue : m_option.value;
            m_input.Checked = bool.TryParse(value, out bool on) && on;
            m_input.OnUpdated.DoEveryTime(Changed);
        }

        private void Set(string _value)
        {
            if (m_default)
                m_option.defaultValue = _value;
            else
                m_option.value = _value;
        }

        private void Changed(bool _checked) => Set(_checked ? "True" : "False");

        public void Destroy()
        {
            m_input?.OnUpdated.Remove(Changed);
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
