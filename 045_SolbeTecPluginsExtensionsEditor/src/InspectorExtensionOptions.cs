using System.Collections.Generic;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Inspector;
using SolbeTec.Resources;
using System.Linq;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// Inspector root gadget that shows the extension's options stack for a single selected
    /// extension.
    /// </summary>
    public class InspectorExtensionOptions : ExtensionConfigStack, IInspectorRootGadget
    {
        private GMExtension ExtensionResource
        {
            get
            {
                // don't do anything if this is not the root object or none is set
                if (InspectableInvocationTargets == null || InspectableInvocationTargets.Count > 1)
                {
                    return null;
                }

                // return first object
                return InspectableInvocationTargets.FirstOrDefault() as GMExtension;
            }
        }

        public bool IsExpanded { get; set; } = true;

        public InspectorExtensionOptions()
        {
            // The inspector binds into this gadget only when this flag is set.
            AllowInspectableBinding = true; // do not remove
            StackOrder = eStackOrder.eStackOrder_BackToFront;
            ResizeMode = eStackPanelResizeMode.ePanelResizeMode_Fill;
            Right = GUIMeasurement.ZeroDpiPixels;
            Left = GUIMeasurement.ZeroDpiPixels;
        }

        public override void BindInspectable(InspectableAttribute _inspectable, bool _recurse = true)
        {
            // bind the main inspectable object
            base.BindInspectable( _inspectable, _recurse );

            // bind handled by the inspector panels (items created by TabControl)
            IProvideIDE module = FindOwnerModule();
            // The stack is built only once a window manager and one extension are available.
            if (module.Package.WindowManager != null)
            {
                if (ExtensionResource != null)
                {
                    SetupStack( module.Package.WindowManager, ExtensionResource );
                }
            }
        }

        public override void SetInspectableTargets( IEnumerable<object> _objects, bool _recurse = true )
        {
            base.SetInspectableTargets( _objects, _recurse );

            // Update all reference to this extension to the new object
            ChangeExtension( ExtensionResource );
        }

        public bool IsNameGadget( GUIBase _gadget ) { return false; }

        #region Unused code

        public void SetLocalisedNameAndTooltip( string _name, string _tooltip, params string[] _args ) { }
        public void SetNameAndTooltip( string _name, string _tooltip ) { }
        #endregion
    }
}
