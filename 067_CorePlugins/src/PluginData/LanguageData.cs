/*
 * Holds an ordered list of language-to-path pairs and converts it to and from a JSON object whose
 * "languages" array holds single-key objects. Reading also accepts objects with several keys and
 * flattens them into the list. It fails on malformed input or when no pairs result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace CorePlugins.PluginData;

public class LanguageData : IPluginData
{
    public List<KeyValuePair<string, string>> LanguagePathPairs { get; init; } = new();

    public JsonDocument ToJsonDocument()
    {
        // Builds the array text by hand, passing each key and value through
        // JsonSerializer.Serialize so quotes and escapes stay valid; ("en", "lang/en.json") gives
        // { "en": "lang/en.json" }.
        var languageField = "";
        LanguagePathPairs.ForEach((pair) =>
        {
            languageField += $"{{ {JsonSerializer.Serialize(pair.Key)}: {JsonSerializer.Serialize(pair.Value)} }},";
        });
        // Drops the trailing comma; with no pairs the output is {"languages": []}.
        languageField = languageField.TrimEnd(',');
        
        return JsonDocument.Parse("{\"languages\": [" + languageField + "]}");
    }
    
    public static bool TryFromJsonDocument(JsonDocument jsonDocument, out IPluginData? pluginData)
    {
        // Stays null whenever the method returns false.
        pluginData = null;

        var languages = new List<KeyValuePair<string,string>>();
        try
        {
            var languageKeys = jsonDocument.RootElement.EnumerateObject()
                .FirstOrDefault(obj => obj.Name == "languages");
            foreach (var language in languageKeys.Value.EnumerateArray())
            {
                // Each element must be an object with string values, or Deserialize throws and the
                // catch returns false; {"fr":"a","de":"b"} adds two pairs.
                var languageElements = JsonSerializer.Deserialize<Dictionary<string, string>>(language);
                if (languageElements is null) continue;
                foreach (var element in languageElements)
                {
                    languages.Add(element);
                }
            }
        }
        catch (Exception e)
        {
            Log.WriteLine(ILog.eLog.PluginDev, $"Error creating LanguageData from Json - {e.Message}");
            return false;
        }
        
        if (languages.Count == 0)
        {
            Log.WriteLine(ILog.eLog.PluginDev,
                $"Error creating LanguageData from Json - no language path pairs were provided");
            return false;
        }

        pluginData = new LanguageData()
        {
            LanguagePathPairs = languages,
        };
        return true;
    }
}
