/*
 * Builds the Mac properties panel from a layout, binds it to the parent extension model, and
 * checks the code-injection text as XML on every change. Any parse error message is shown in a
 * label next to the text box.
 */
using System.Xml;
using System.Xml.Linq;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    class MacPropsWindow : BasePropsWindow
    {
        GMExtension m_parentController;
        MultiLineTextBox m_codeInjectionTextBox;
        GUI.Gadgets.Label m_codeInjectionParseLabel;

        public MacPropsWindow(ExtensionEditorModule _module, GUIBase _gadget, ResourceBase _parentController)
            : base(_module)
        {
            // The cast gives null when the resource is not a GMExtension.
            m_parentController = _parentController as GMExtension;

            m_window = m_module.CreateLayout(_gadget, "ExtensionMacProperties");
            m_codeInjectionTextBox = m_window.FindGadget<MultiLineTextBox>("extEditorMacCodeInjection", true);
            m_codeInjectionParseLabel = m_window.FindGadget<GUI.Gadgets.Label>("extEditorMacCodeInjectionParseLabel", true);

            m_codeInjectionTextBox.OnTextChanged.DoEveryTime(OnCodeInjectionTextChanged);
            // Runs the check once so the label matches text already present before any edit.
            OnCodeInjectionTextChanged(m_codeInjectionTextBox.Text);

            m_window.BindModelObject(m_parentController);
        }

        internal override void Refresh()
        {
            m_window.BindModelObject(null);
            m_window.BindModelObject(m_parentController);
        }

        void OnCodeInjectionTextChanged(string text)
        {
            try
            {
                // Cleared first so that valid text removes an earlier error message.
                m_codeInjectionParseLabel.Caption = string.Empty;
                // The root wrapper lets several top-level elements or plain text parse as one
                // fragment. For example, "<a/><b/>" passes but "<a>" fails. The parsed result is
                // discarded, so only the exception matters.
                XDocument.Parse("<root>" + text + "</root>");
            }
            catch (XmlException _e)
            {
                m_codeInjectionParseLabel.Caption = _e.Message;
            }
        }
    }
}
