/*
 * Builds the error message from the language file's full path and the plugin's string form.
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class LanguageFileNotFoundError : Error
    {
        private const string ErrorTemplate = "Could not find the language file {0} for plugin {1}.";
        public LanguageFileNotFoundError(GmPlugin plugin, FileInfo languageFile) :
            base(string.Format(ErrorTemplate, languageFile.FullName, plugin))
        {
        }
    }
}
