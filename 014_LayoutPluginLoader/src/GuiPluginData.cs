/*
 * Reads the "skins" array from a plugin's JSON into a list of skin file names and can write that
 * list back out. TryFromJsonDocument passes the work to DeserializeFiles. DeserializeFiles logs
 * and catches its own exceptions, so a malformed document produces an empty or partial list
 * instead of an exception.
 */
using System.Text.Json;
using SolbeTec.Core.Utils;

namespace LayoutPluginLoader;

public class GuiPluginData : CorePlugins.PluginData.IPluginData

    {
        public IReadOnlyList<string> Skins { get; private init;  } = new List<string>();

        public static bool TryFromJsonDocument(JsonDocument jsonDoc, out GuiPluginData? pluginData)
        {
            pluginData = null;

            IReadOnlyList<string> skinsDeserialized;
            try
            {
                //read Json from document
                skinsDeserialized = DeserializeFiles(jsonDoc, "skins");
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, "Error creating GuiPluginData from Json - " + e.Message);
                return false;
            }
            

            pluginData = new GuiPluginData()
            {
                Skins = skinsDeserialized
            };
            return true;
        }

        private static IReadOnlyList<string> DeserializeFiles(JsonDocument jsonDoc, string propertyName)
        {
            var files = new List<string>();
            
            try
            {
                var root = jsonDoc.RootElement;
                // The property name is matched without regard to case. If no property matches,
                // FirstOrDefault returns a default JsonProperty whose value kind is Undefined, not
                // Null, so EnumerateArray throws and the catch returns the empty list.
                var prop = root.EnumerateObject().FirstOrDefault(obj =>
                    string.Equals(propertyName, obj.Name, StringComparison.OrdinalIgnoreCase));
                
                if (prop.Value.ValueKind == JsonValueKind.Null)
                {
                    return files;
                }
                
                foreach (var element in prop.Value.EnumerateArray())
                {
                    var file = JsonSerializer.Deserialize<string>(element);
                    // Empty strings and JSON nulls are skipped. A non-string element makes
                    // Deserialize throw, which ends the loop and keeps only the files gathered
                    // before it.
                    if (!string.IsNullOrEmpty(file))
                    {
                        files.Add(file);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Error, "Error deserializing GuiPluginData from Json - " + e.Message);
            }
            return files;
        }

        /// <summary>
        /// The key is always written as lowercase "skins", and the case-insensitive lookup reads it
        /// back.
        /// </summary>
        public JsonDocument ToJsonDocument() =>
            JsonSerializer.SerializeToDocument(new Dictionary<string, IReadOnlyList<string>> { ["skins"] = Skins });
    }
