/*
 * Reads a plugin's JSON data into a list of library paths and resolves those paths against the
 * folder that holds the plugin's metadata file. TryFromJsonDocument calls DeserializeFiles for the
 * "libs" property. GMLVisualLibFiles pairs the parsed data with its plugin and turns each entry
 * into a full path whenever Libs is enumerated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using CorePlugins;
using CorePlugins.PluginData;

using SolbeTec.Core.Utils;
using Log = SolbeTec.Core.Utils.Log;

namespace GMLVisualLibPluginLoader
{
    public class GMLVisualLibData : IPluginData
    {
        /// <summary>
        /// Entries are kept as written in the JSON, so they are relative to the metadata folder
        /// unless already rooted. The default empty list keeps a value built without parsing
        /// enumerable.
        /// </summary>
        public IReadOnlyList<string> Libs { get; private init; } = new List<string>();

        public static bool TryFromJsonDocument(JsonDocument jsonDoc, out GMLVisualLibData pluginData)
        {
            pluginData = null;

            IReadOnlyList<string> libs;

            try
            {
                libs = DeserializeFiles(jsonDoc, "libs");
            }
            catch(Exception exception)
            {
                Log.WriteLine(eLog.Error, $"Error creating GMLVisualLibData from Json - {exception.Message}");
                return false;
            }

            pluginData = new GMLVisualLibData
            {
                Libs = libs
            };
            

            return true;
        }
        
        private static IReadOnlyList<string> DeserializeFiles(JsonDocument jsonDoc, string propertyName)
        {
            List<string> files = new();

            try
            {
                var root = jsonDoc.RootElement;
                // The property name is matched ignoring case, so "Libs" also works. With no match,
                // FirstOrDefault yields a default JsonProperty whose Value is Undefined, which the
                // next check turns into an empty list.
                var property = root.EnumerateObject().FirstOrDefault(p => string.Equals(propertyName, p.Name, StringComparison.OrdinalIgnoreCase));

                root = property.Value;
                if (root.ValueKind == JsonValueKind.Undefined)
                    return files;

                root = property.Value;
                // A non-array value, or an element that is neither a string nor null, throws here
                // or in Deserialize. The catch logs it and returns whatever entries were collected
                // before the failure.
                foreach (JsonElement file in root.EnumerateArray())
                {
                    string it = JsonSerializer.Deserialize<string>(file);
                    // JSON null deserializes to a null string; both null and empty entries are
                    // dropped.
                    if (!string.IsNullOrEmpty(it))
                        files.Add(it);
                }
            }
            catch (Exception exception)
            {
                Log.WriteLine(eLog.Error, $"Error deserializing GMLVisualLibData from Json - {exception.Message}");
            }

            return files;
        }

        /// <summary>
        /// Data of this type can only be read from JSON; writing it back throws.
        /// </summary>
        public JsonDocument ToJsonDocument() => throw new NotSupportedException();
    }

    public class GMLVisualLibFiles
    {
        public CorePlugins.GmPlugin Plugin { get; }
        private GMLVisualLibData Data { get; }

        /// <summary>
        /// The iterator recomputes the paths on every enumeration, so they always reflect the
        /// current Plugin.MetadataPath.
        /// </summary>
        public IEnumerable<string> Libs => FormatFiles(Data.Libs);

        public GMLVisualLibFiles(GmPlugin plugin, GMLVisualLibData data)
        {
            Plugin = plugin;
            Data = data;
        }

        private IEnumerable<string> FormatFiles(IEnumerable<string> files)
        {
            foreach (var file in files)
                yield return ToAbsolute(file);
        }

        /// <summary>
        /// With MetadataPath "plugins/a/plugin.json" and value "lib/x", the result is
        /// "plugins/a/lib/x". Path.Combine returns a rooted value unchanged.
        /// </summary>
        private string ToAbsolute(string value) => Path.Combine(Path.GetDirectoryName(Plugin.MetadataPath) ?? "", value);
    }
}
