/*
 * Reports an assembly holding no IPlugin, naming the interface through nameof and the assembly by
 * name.
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class NoIPluginFoundInAssemblyError : Error
    {
        private const string ErrorTemplate = "No {0} was found in assembly {1}.";
        public NoIPluginFoundInAssemblyError(GmAssembly assembly) :
            base(string.Format(ErrorTemplate, nameof(IPlugin), assembly.Name))
        {
        }
    }
}
