/*
 * Declares a helper contract with Setup, taking a window interface, root gadget and option, and a
 * parameterless Update.
 */
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    public interface IExtrasHelper
    {
        void Setup(IWindowInterface _interface, GUIBase _root, GMExtensionOption _option);

        void Update();
    }
}
