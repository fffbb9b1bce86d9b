using System.Linq;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using SolbeTec.Utils;

namespace SolbeTec.Plugins.ExtensionsEditor
{
    /// <summary>
    /// Helper for creating and managing GUIs for editing specific types of GMExtensionOption
    /// </summary>
    public interface IOptionInputHelper
    {
        /// <summary>
        /// Sets up the necessary data to connect the GUI to an extension option
        /// </summary>
        /// <param name="_interface">The current window interface</param>
        /// <param name="_root">The GUI element to bind data to</param>
        /// <param name="_option">The option to manage</param>
        void Setup(IWindowInterface _interface, GUIBase _root, GMExtensionOption _option, bool fromOptionWindow = true);

        /// <summary>
        /// Disconnects the GUI from the extension option and potentially disposes of anything unnecessary
        /// </summary>
        void Destroy();

        /// <summary>
        /// Sets the configuration to not rely on the default configuration
        /// </summary>
        void Override();

        /// <summary>
        /// Restores the configuration back to using the default configuration
        /// </summary>
        void Revoke();
    }
}
