/*
 * Reports a version string that failed to parse, quoting it along with the exception's message.
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class VersionParseError : Error
    {
        private const string ErrorTemplate = "Could not parse version '{0}' - {1}";
        public VersionParseError(string version, Exception exception) :
            base(string.Format(ErrorTemplate, version, exception.Message))
        {
        }
    }
}
