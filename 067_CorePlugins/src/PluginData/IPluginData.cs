using System.Text.Json;

namespace CorePlugins.PluginData;

/// <summary>
/// The parsed "plugin_data" of a plugin; each loader type has its own shape.
/// </summary>
public interface IPluginData
{
    JsonDocument ToJsonDocument();
}
