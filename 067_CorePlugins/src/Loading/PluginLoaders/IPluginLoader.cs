/*
 * Contract that a plugin loader implements to parse, validate, load and unload plugins of one type
 * name.
 */
using CorePlugins.PluginData;
using System.Text.Json;

namespace CorePlugins.Loading.PluginLoaders
{
    public interface IPluginLoader
    {
        string SupportedPluginType { get; }
        bool LoadPlugin(GmPlugin plugin);
        void UnloadPlugin(GmPlugin plugin);
        bool IsPluginDataValid(GmPlugin plugin, IPluginData pluginData);
        bool TryParsePluginData(JsonDocument json, out IPluginData? data);
        bool SupportsPluginType(GmPlugin plugin)
        {
            // Matching ignores case, so a plugin of type "Script" is accepted by a loader for
            // "script".
            return string.Equals(plugin.Type, SupportedPluginType, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
