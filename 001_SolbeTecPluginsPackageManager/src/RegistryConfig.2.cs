/*
 * Maps the registry configuration JSON through JsonPropertyName, so the JSON keys are camelCase.
 * Registries are keyed by name, and each SourceConfig refers to one of them through RegistryKey.
 * The collections start out empty, so a file that leaves out "registries" or "sources" produces
 * empty collections rather than nulls.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager
{
    public class RegistryConfig
    {
        /// <summary>
        /// Read from ISO 8601 text, as in the sample below.
        /// </summary>
        [JsonPropertyName("lastUpdated")]
        public DateTime LastUpdated { get; set; }

        [JsonPropertyName("version")]
        public string Version { get; set; } = "1.0.0"; // Default version

        /// <summary>
        /// Uses the default case-sensitive key comparer; in the sample, RegistryKey "gm" selects
        /// the entry stored under "gm".
        /// </summary>
        [JsonPropertyName("registries")]
        public Dictionary<string, RegistryInfo> Registries { get; set; } = new();

        [JsonPropertyName("sources")]
        public List<SourceConfig> Sources { get; set; } = new();

        /* Example
         {
          "lastUpdated": "2023-10-22T14:00:00Z",
          "version": "1.0.0",
          "registries": {
            "gm": {
              "searchPath": "-/verdaccio/data/packages"
            }
          },
          "sources": [
            {
              "name": "GM Base Libraries",
              "registryKey": "gm",
              "scopes": ["@base", "@rs[releaseStage]"],
              "releaseStage": "Release",
              "installSubdirectory": "BASE_LIBS"
            }
          ]
        }
        */
    }

    /// <summary>
    /// Both values default to empty, so the sample's "gm" entry, which gives only searchPath,
    /// leaves Url empty.
    /// </summary>
    public class RegistryInfo
    {
        [JsonPropertyName("url")]
        public string Url { get; set; } = string.Empty;

        [JsonPropertyName("searchPath")]
        public string SearchPath { get; set; } = string.Empty;
    }

    public class SourceConfig
    {
        [JsonPropertyName("name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("registryKey")]
        public string RegistryKey { get; set; } = string.Empty;

        /// <summary>
        /// These optional lists and the template stay null when their keys are absent.
        /// </summary>
        [JsonPropertyName("scopes")]
        public List<string>? Scopes { get; set; }

        [JsonPropertyName("scopeTemplate")]
        public string? ScopeTemplate { get; set; }

        [JsonPropertyName("scopeTypes")]
        public List<string>? ScopeTypes { get; set; }

        [JsonPropertyName("targetKeys")]
        public List<string>? TargetKeys { get; set; }

        /// <summary>
        /// Both flags are false when their keys are absent.
        /// </summary>
        [JsonPropertyName("platformSpecific")]
        public bool PlatformSpecific { get; set; }

        [JsonPropertyName("releaseStage")]
        public string ReleaseStage { get; set; } = "Release"; // Defaults to "Release"

        [JsonPropertyName("requiresInternalDeveloper")]
        public bool RequiresInternalDeveloper { get; set; }

        [JsonPropertyName("requiresFeature")]
        public string? RequiresFeature { get; set; }

        /// <summary>
        /// Stays empty when absent, and PackageSource.FromJson rejects a source whose
        /// InstallSubdirectory is empty.
        /// </summary>
        [JsonPropertyName("installSubdirectory")]
        public string InstallSubdirectory { get; set; } = string.Empty;
    }
}
