/*
 * Error for a dependency of a plugin assembly that could not be located; it keeps the plugin
 * assembly and the referenced assembly name, and the message puts the referenced name first.
 */
using System.Reflection;

namespace CorePlugins.ErrorHandling.Errors
{
    public class ReferencedAssemblyNotFoundError : Error
    {
        private const string ErrorTemplate = "Could not find referenced assembly {0} for plugin assembly {1}.";
        public GmAssembly Assembly { get; }
        public AssemblyName ReferencedAssembly { get; }
        public ReferencedAssemblyNotFoundError(GmAssembly assembly, AssemblyName referencedAssembly) :
            base(string.Format(ErrorTemplate, referencedAssembly.Name, assembly.Name))
        {
            this.Assembly = assembly;
            this.ReferencedAssembly = referencedAssembly;
        }
    }
}
