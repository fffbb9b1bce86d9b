/*
 * Narrows the format error: the base message is built first and then wrapped, giving "Assembly X
 * has a bad format - bad Portable Executable format."
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class AssemblyPortableExecutableFormatError : AssemblyFormatError
    {
        private const string ErrorTemplate = "{0} - bad Portable Executable format.";
        public AssemblyPortableExecutableFormatError(GmAssembly assembly) :
            base(assembly)
        {
            ErrorMessage = string.Format(ErrorTemplate, ErrorMessage);
        }
    }
}
