/*
 * Error raised when an assembly file's SHA-256 hash does not match its expected checksum; it keeps
 * the assembly and names it in the message.
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class AssemblyInvalidChecksumError : Error
    {
        private const string ErrorTemplate = "Assembly {0} has an invalid checksum.";
        public GmAssembly Assembly { get; }
        public AssemblyInvalidChecksumError(GmAssembly assembly) :
            base(string.Format(ErrorTemplate, assembly.Name))
        {
            this.Assembly = assembly;
        }
    }
}
