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
        public WindowManager WindowManager { get; set; }
        /// <summary>
        /// The arguments of the command that created the module.
        /// </summary>
        public object[] Params { get; set; } = Array.Empty<object>();
    }
}
