/*
 * Error for a plugin name that did not resolve to exactly one IPlugin attribute; it keeps the
 * plugin and the matches found, and the message depends on how many there were.
 */
namespace CorePlugins.ErrorHandling.Errors
{
    public class IPluginNameMatchError : Error
    {
        private const string NoPluginsTemplate = "No {0} attributes were found for the name {1}.";
        private const string ManyPluginsTemplate = "{0} {1} attributes were found for the name {2}. Only one is allowed.";
        public GmPlugin Plugin { get; }
        public IReadOnlyList<IPlugin> FoundPlugins { get; }
        public IPluginNameMatchError(GmPlugin plugin, IReadOnlyList<IPlugin> foundPlugins) :
            base(DetermineErrorMessage(plugin, foundPlugins))
        {
            this.Plugin = plugin;
            this.FoundPlugins = foundPlugins;
        }

        private static string DetermineErrorMessage(GmPlugin plugin, IReadOnlyList<IPlugin> foundPlugins)
        {
            // An empty list gives "No IPlugin attributes were found for the name N."; any other
            // count, say 3, gives "3 IPlugin attributes were found for the name N. Only one is
            // allowed."
            if (foundPlugins.Count == 0)
            {
                return string.Format(NoPluginsTemplate, nameof(IPlugin), plugin.Name);
            }
            else
            {
                return string.Format(ManyPluginsTemplate, foundPlugins.Count, nameof(IPlugin), plugin.Name);
            }
        }
    }
}
