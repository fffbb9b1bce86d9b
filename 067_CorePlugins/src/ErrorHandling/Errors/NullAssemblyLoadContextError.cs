/*
 * Reports that no load context exists for an assembly, and names that assembly in the message.
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class NullAssemblyLoadContextError : Error
    {
        private const string ErrorTemplate = "No load context to load assembly {0} into.";
        public NullAssemblyLoadContextError(GmAssembly assembly) :
            base(string.Format(ErrorTemplate, assembly.Name))
        {
        }
    }
}
