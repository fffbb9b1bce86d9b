/*
 * Reuses the shared iOS window logic for tvOS. It points the text fields at tvOS property names,
 * retitles the window and binds it to the extension. Its overrides direct the framework lists,
 * their property names and the source folder names to tvOS.
 */
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    class TvosPropsWindow : IosBasePropsWindow
    {
        public TvosPropsWindow(ExtensionEditorModule _module, GUIBase _gadget, ResourceBase _parentController)
            : base(_module, _gadget, _parentController)
        {
            TextBox m_compilerFlags = m_window.FindGadget<TextBox>("extEditorIosCompilerFlags");
            TextBox m_linkerFlags = m_window.FindGadget<TextBox>("extEditorIosLinkerFlags");
            TextBox m_className = m_window.FindGadget<TextBox>("extEditorIosClassName");
            TextBox m_delegateName = m_window.FindGadget<TextBox>("extEditorIosDelegateName");
            MultiLineTextBox m_codeInjection = m_window.FindGadget<MultiLineTextBox>("extEditorIosCodeInjection");

            // Settings for extension options
            m_compilerFlags.BindPropertyName = "tvosmaccompilerflags";
            m_linkerFlags.BindPropertyName = "tvosmaclinkerflags";
            m_className.BindPropertyName = "tvosclassname";
            m_delegateName.BindPropertyName = "tvosdelegatename";
            m_codeInjection.BindPropertyName = "tvoscodeinjection";

            // Replaces the window title with the tvOS localisation key.
            m_window.LocaliseTitle = "ExtensionEditor_TvosProperties";

            m_window.BindModelObject( m_parentController );
        }

        /// <summary>
        /// Maps the system framework list to the extension's tvOS list; its property name is given
        /// below.
        /// </summary>
        protected override ResourceList<GMExtensionFrameworkEntry> SystemFrameworkEntries
        {
            get { return m_parentController.tvosSystemFrameworkEntries; }
            set { m_parentController.tvosSystemFrameworkEntries = value; }
        }

        /// <summary>
        /// Built with nameof so the name stays tied to the tvOS system framework property.
        /// </summary>
        protected override string SystemFrameWorks_PropertyName
        {
            get { return nameof(GMExtension.tvosSystemFrameworkEntries); }
        }

        /// <summary>
        /// Maps the third-party framework list to the extension's tvOS list.
        /// </summary>
        protected override ResourceList<GMExtensionFrameworkEntry> ThirdPartyFrameworkEntries
        {
            get { return m_parentController.tvosThirdPartyFrameworkEntries; }
            set { m_parentController.tvosThirdPartyFrameworkEntries = value; }
        }

        protected override string ThirdPartyFrameWorks_PropertyName
        {
            get { return nameof( GMExtension.tvosThirdPartyFrameworkEntries ); }
        }

        /// <summary>
        /// tvOS folder names for extension sources, with a separate folder for sources from Mac.
        /// </summary>
        protected override string ExtSourceDir {
            get { return "tvOSSource"; }
        }

        protected override string ExtSourceFromMacDir {
            get { return "tvOSSourceFromMac"; }
        }
    }
}
