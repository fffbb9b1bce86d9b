using CorePlugins.Attributes;

namespace CorePlugins
{
    /// <summary>
    /// The entry point of a plugin assembly. Loaders create every exported IPlugin class, keep the
    /// one whose Name equals the plugin_name of the metadata and call Initialise for its functions.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }
        /// <summary>
        /// Feature flag that must be enabled for the plugin to be initialised; empty for none.
        /// </summary>
        string FeatureFlag { get; }
        void Initialise(out List<PluginFunction> pluginCommands);
        void Unload();
    }
}
