namespace CorePlugins.ErrorHandling.Errors
{
    public class VersionParseError : Error
    {
        private const string ErrorTemplate = "Could not parse version '{0}' - {1}";
        public string Version { get; }
        public Exception Exception { get; }
        public VersionParseError(string version, Exception exception) :
            base(string.Format(ErrorTemplate, version, exception.Message))
        {
            this.Version = version;
            this.Exception = exception;
        }
    }
}
