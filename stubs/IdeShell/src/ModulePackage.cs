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
        public ModulePackage()
        {
        }

        /// <summary>A package for a module the shell makes itself (its window interface and arguments).</summary>
        public ModulePackage(SolbeTec.IWindowInterface _windowInterface, object[] _params)
        {
            WindowInterface = _windowInterface;
            Params = _params ?? Array.Empty<object>();
        }

        public SolbeTec.IWindowInterface WindowInterface { get; }

        /// <summary>The IDE's window manager (the one IDE.WindowManager is).</summary>
        public WindowManager WindowManager => WindowManager.Instance;

        /// <summary>Puts the module's window back where the restored layout had it docked (headless: it stays open).</summary>
        public void RestoreDockState(Window _window)
        {
        }

        /// <summary>The arguments of the command that created the module.</summary>
        public object[] Params { get; set; } = Array.Empty<object>();

        /// <summary>Puts the window back in the dock it was in (headless: no docking, it stays as it is).</summary>
        public void RestoreDockState(GUIBase _window)
        {
        }
    }
}
