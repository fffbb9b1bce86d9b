/*
 * Carries no settings: writes an empty JSON object, and reading ignores the document and always
 * succeeds.
 */
using System.Text.Json;

namespace CorePlugins.PluginData;

public class SystemData : IPluginData
{
    public JsonDocument ToJsonDocument()
    {
        return JsonDocument.Parse("{}");
    }
    
    public static bool TryFromJsonDocument(JsonDocument jsonDocument, out IPluginData? pluginData)
    {
        pluginData = new SystemData();
        return true;
    }
}
