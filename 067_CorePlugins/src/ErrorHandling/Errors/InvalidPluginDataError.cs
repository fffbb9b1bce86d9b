/*
 * Error for a plugin whose plugin data was rejected; it names the plugin in the message and keeps
 * it for callers.
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class InvalidPluginDataError : Error
    {
        private const string ErrorTemplate = "The plugin data for plugin {0} was invalid.";
        public GmPlugin Plugin { get; }
        public InvalidPluginDataError(GmPlugin plugin) :
            base(string.Format(ErrorTemplate, plugin.Name))
        {
            this.Plugin = plugin;
        }
    }
}
