/*
 * Shows the HTML5 options of an extension, bound to the extension object. It parses the code
 * injection text as XML on every edit, showing the parser message in a label or clearing it when
 * the text parses.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using System.Xml.Linq;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    class HTML5PropsWindow : BasePropsWindow
    {
        private Resources.GMExtension m_parentController;

        private MultiLineTextBox m_codeInjectionTextBox;
        private Label m_codeInjectionParseLabel;

        public HTML5PropsWindow(ExtensionEditorModule _module, GUIBase _gadget, Resources.ResourceBase _parentController)
            : base( _module )
        {
            m_parentController = _parentController as Resources.GMExtension;
            m_window = m_module.CreateLayout( _gadget, "ExtensionHTML5Properties" );
            m_codeInjectionTextBox = m_window.FindGadget<MultiLineTextBox>( "extEditorHTML5CodeInjection" );
            m_codeInjectionParseLabel = m_window.FindGadget<Label>( "extEditorHTML5CodeInjectionParseLabel" );
            m_codeInjectionTextBox.OnTextChanged.DoEveryTime( OnCodeInjectionTextChanged );

            string text = m_codeInjectionParseLabel.LocalisationCaption; // ReSharper says it is unused
            OnCodeInjectionTextChanged( m_codeInjectionTextBox.Text );

            m_window.BindModelObject( m_parentController );
        }

        /// <summary>
        /// Unbinds and rebinds the same object so the gadgets reload its values.
        /// </summary>
        internal override void Refresh()
        {
            m_window.BindModelObject( null );
            m_window.BindModelObject( m_parentController );
        }

        private void OnCodeInjectionTextChanged(string text)
        {
            try
            {
                // Cleared first so an old error disappears once the text parses.
                m_codeInjectionParseLabel.Caption = string.Empty;
                // Wrapping the text in a root element lets several top-level elements or plain
                // text parse; e.g. "<a/><b/>" parses while "<a>" throws.
                XDocument.Parse( "<root>" + text + "</root>" );
            }
            catch (System.Xml.XmlException exception)
            {
                m_codeInjectionParseLabel.Caption = exception.Message;
            }
        }
    }
}
