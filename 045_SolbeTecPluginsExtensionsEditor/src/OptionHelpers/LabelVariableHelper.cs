using System.Globalization;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// The input of a section heading (a label option): a text box with its text (no file declares it; written from ExtensionOptionInputHelper and its callers). The input (its type's
    /// layout, the gadget "input") edits the option's default in the options window, else its value for the active
    /// configuration.
    /// </summary>
    public class LabelVariableHelper : IOptionInputHelper
    {
        private TextBox m_input;
        private GMExtensionOption m_option;
        private bool m_default;

        public void Setup(IWindowInterface _interface, GUIBase _root, GMExtensionOption _option, bool fromOptionWindow = true)
        {
            Destroy();
            m_input = _root as TextBox ?? _root?.FindGadget<TextBox>("input");
            m_option = _option;
            m_default = fromOptionWindow;
            if (m_input == null || m_option == null)
                return;
            string value = m_default ? m_option.defaultValue : m_option.value;
            m_input.Text = value ?? string.Empty;
            m_input.OnTextUpdated.DoEveryTime(Changed);
        }

        private void Set(string _value)
        {
            if (m_default)
                m_option.defaultValue = _value;
            else
                m_option.value = _value;
        }

        private void Changed(string _text) => Set(_text);

        public void Destroy()
        {
            m_input?.OnTextUpdated.Remove(Changed);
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
