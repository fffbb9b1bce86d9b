/*
 * Error for a plugin's language file that was not accepted; it keeps the plugin and the file name,
 * and the message inserts the file name and the plugin's string form.
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class InvalidLanguageFileError : Error
    {
        private const string ErrorTemplate = "The language file {0} for plugin {1} was invalid.";
        public GmPlugin Plugin { get; }
        public string LanguageFile { get; }
        public InvalidLanguageFileError(GmPlugin plugin, string languageFile) :
            base(string.Format(ErrorTemplate, languageFile, plugin))
        {
            this.Plugin = plugin;
            this.LanguageFile = languageFile;
        }
    }
}
