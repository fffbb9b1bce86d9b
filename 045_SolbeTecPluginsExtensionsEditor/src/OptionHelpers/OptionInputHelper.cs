using SolbeTec.GUI;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// What the option inputs (the *VariableHelper classes ExtensionOptionInputHelper makes, declared nowhere; written from
    /// it and its callers) share: the input of an option type's layout (the gadget itself or its "input") edits the option's
    /// default in the options window, else its value for the active configuration.
    /// </summary>
    public abstract class OptionInputHelper<TGadget> : IOptionInputHelper where TGadget : GUIBase
    {
        protected TGadget m_input;
        protected GMExtensionOption m_option;
        private bool m_default;

        protected string Value => m_default ? m_option.defaultValue : m_option.value;

        public void Setup(IWindowInterface _interface, GUIBase _root, GMExtensionOption _option, bool fromOptionWindow = true)
        {
            Destroy();
            m_input = _root as TGadget ?? _root?.FindGadget<TGadget>("input");
            m_option = _option;
            m_default = fromOptionWindow;
            if (m_input == null || m_option == null)
                return;
            Show();
            Hook(true);
        }

        /// <summary>Shows the option's value in the input.</summary>
        protected abstract void Show();

        /// <summary>Starts (or stops) hearing the user's edits of the input.</summary>
        protected abstract void Hook(bool _hook);

        protected void Set(string _value)
        {
            if (m_default)
                m_option.defaultValue = _value;
            else
                m_option.value = _value;
        }

        public void Destroy()
        {
            if (m_input != null && m_option != null)
                Hook(false);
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

    /// <summary>An option input that is a text box: the text typed is the option's, when it Accepts it.</summary>
    public abstract class TextVariableHelper : OptionInputHelper<GUI.Gadgets.TextBox>
    {
        protected override void Show() => m_input.Text = Value ?? string.Empty;

        protected override void Hook(bool _hook)
        {
            if (_hook)
                m_input.OnTextUpdated.DoEveryTime(Changed);
            else
                m_input.OnTextUpdated.Remove(Changed);
        }

        protected virtual bool Accepts(string _text) => true;

        private void Changed(string _text)
        {
            if (Accepts(_text))
                Set(_text);
        }
    }
}
