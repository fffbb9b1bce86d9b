// Stands in for the IDE's window manager (SolbeTec.GUI.WindowManager). Headless: no plugin built
// so far opens a window, so it holds only whether the IDE has finished loading.
using SolbeTec.Core.Utils;

namespace SolbeTec.GUI
{
    public class WindowManager
    {
        /// <summary>
        /// Set by the start once the IDE has loaded (after ide_loaded), just before OnIDELoaded is raised.
        /// </summary>
        public static bool IDELoaded { get; set; }

        public static WeakEvent<EmptyCallback> OnIDELoaded { get; } = new WeakEvent<EmptyCallback>();
    }
}
