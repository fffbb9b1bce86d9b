// Stands in for the IDE shell's module interface (CorePlugins.Attributes.IProvideIDE and
// ModulePackage): what the shell hands a module it creates.
using SolbeTec.GUI;

namespace CorePlugins.Attributes
{
    public interface IProvideIDE
    {
        void Initialise(ModulePackage _ide);
    }

    public class ModulePackage
    {
        /// <summary>The IDE's window manager (the one IDE.WindowManager is).</summary>
        public WindowManager WindowManager => WindowManager.Instance;

        /// <summary>The arguments of the command that created the module.</summary>
        public object[] Params { get; set; } = Array.Empty<object>();

        /// <summary>Docks the window back where the layout had it (headless: it stays open as it is).</summary>
        public void RestoreDockState(Window _window)
        {
        }
    }
}
