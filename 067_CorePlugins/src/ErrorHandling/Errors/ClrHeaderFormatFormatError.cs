/*
 * Wraps the PE message once more, so for assembly X it reads "Assembly X has a bad format - bad
 * Portable Executable format. - bad CLR header."
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class ClrHeaderFormatFormatError : AssemblyPortableExecutableFormatError
    {
        private const string ErrorTemplate = "{0} - bad CLR header.";
        public ClrHeaderFormatFormatError(GmAssembly assembly) :
            base(assembly)
        {
            ErrorMessage = string.Format(ErrorTemplate, ErrorMessage);
        }
    }
}
