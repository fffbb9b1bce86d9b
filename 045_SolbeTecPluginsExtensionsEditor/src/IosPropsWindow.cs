/*
 * Adds the iOS delegate name field to the layout set up by the base class and binds the window to
 * the extension.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    class IosPropsWindow : IosBasePropsWindow
    {
        public IosPropsWindow(ExtensionEditorModule _module, GUIBase _gadget, ResourceBase _parentController)
            : base(_module, _gadget, _parentController)
        {
            TextBox m_delegateName = m_window.FindGadget<TextBox>("extEditorIosDelegateName");

            // Settings for extension options
            m_delegateName.BindPropertyName = "iosdelegatename";

            m_window.BindModelObject( m_parentController );
        }
    }
}
