/*
 * Error for an assembly whose path cannot be resolved or whose file does not exist; it keeps the
 * assembly it refers to.
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class AssemblyNotFoundError : Error
    {
        private const string ErrorTemplate = "Could not find assembly {0}.";
        public GmAssembly Assembly { get; }
        public AssemblyNotFoundError(GmAssembly assembly) :
            base(string.Format(ErrorTemplate, assembly.Name))
        {
            this.Assembly = assembly;
        }
    }
}
