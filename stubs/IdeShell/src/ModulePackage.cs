// Stands in for the IDE shell's module interface (CorePlugins.Attributes.IProvideIDE and
// ModulePackage): what the shell hands a module it creates.
namespace CorePlugins.Attributes
{
    public interface IProvideIDE
    {
        void Initialise(ModulePackage _ide);
    }

    public class ModulePackage
    {
    }
}
