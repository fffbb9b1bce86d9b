/*
 * Holds the bundle names that a startup plugin carries as its data, as parsed by the loader.
 */
using CorePlugins.PluginData;
using System.Text.Json;

namespace StartupPluginLoader;

public class StartupData(IReadOnlyList<string> pluginNames) : IPluginData
{
    public IReadOnlyList<string> PluginNames { get; } = pluginNames;

    public JsonDocument ToJsonDocument()
    {
        throw new NotImplementedException();
    }
}
