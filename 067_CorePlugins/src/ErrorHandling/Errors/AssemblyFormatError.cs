/*
 * Error for an assembly whose file is malformed; it names the assembly in the message and keeps it
 * for callers, and subclasses append more specific detail.
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class AssemblyFormatError : Error
    {
        private const string ErrorTemplate = "Assembly {0} has a bad format";
        public GmAssembly Assembly { get; }
        public AssemblyFormatError(GmAssembly assembly) :
            base(string.Format(ErrorTemplate, assembly.Name))
        {
            this.Assembly = assembly;
        }
    }
}
