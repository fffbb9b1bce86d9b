/*
 * Reads the file types a loader plugin handles from a "supported_types" string array in its plugin
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CorePlugins.PluginData;

public class LoaderData : IPluginData
{
    [JsonPropertyName("supported_types")]
    public IReadOnlyList<string> SupportedTypes { get; private init; } = new List<string>();
    
    public JsonDocument ToJsonDocument()
    {
        return JsonDocument.Parse("{}");
    }
    
    public static bool TryFromJsonDocument(JsonDocument jsonDocument, out IPluginData? pluginData)
    {
        pluginData = null;
        
        try
        {
            // GetProperty throws if the key is absent, and the catch logs that and returns false;
            // a present non-array value returns false without logging.
            var supportedTypesToken = jsonDocument.RootElement.GetProperty("supported_types");
            if (supportedTypesToken.ValueKind != JsonValueKind.Array)
            {
                return false;
            }
            
            // GetString throws for elements that are neither strings nor null, while null elements
            // pass and are dropped next, so ["png", null, "jpg"] yields two types.
            var supportedTypes = supportedTypesToken
                .EnumerateArray()
                .Select(static element => element.GetString())
                .OfType<string>() // Strip out nulls
                .ToList();

            pluginData = new LoaderData
            {
                SupportedTypes = supportedTypes
            };
        }
        catch (Exception ex)
        {
            Log.WriteLine(ILog.eLog.Default, "Failed to parse plugin loader data", ex);
            return false;
        }

        return true;
    }
}
