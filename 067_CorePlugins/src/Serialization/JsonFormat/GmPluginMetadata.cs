/*
 * JSON shape of one plugin entry in a bundle: its name, version and type, an optional localised
 * name and description, a free-form plugin_data object, and the assemblies and plugins it depends
 * on.
 */
namespace CorePlugins.Serialization.JsonFormat;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Collections.Generic;

public record GmPluginMetadata
{
    private static class JsonPropertyNames
    {
        public const string Name = "plugin_name";
        public const string LocalisedName = "localised_name";
        public const string Version = "plugin_version";
        public const string Type = "type";
        public const string PluginData = "plugin_data";
        public const string Description = "description";
        public const string RequiredAssemblies = "required_assemblies";
        public const string Dependencies = "dependencies";
    }
        
    [JsonPropertyName(JsonPropertyNames.Name)]
    public required string Name { get; init; }
        
    [JsonPropertyName(JsonPropertyNames.LocalisedName)]
    public string? LocalisedName { get; init; }
        
    [JsonPropertyName(JsonPropertyNames.Version)]
    public required string Version { get; set; }
        
    [JsonPropertyName(JsonPropertyNames.Type)]
    public required string Type { get; init; }
        
    /// <summary>
    /// Kept as a raw JsonDocument with no fixed schema; the PluginData classes' TryFromJsonDocument
    /// methods take a JsonDocument of this kind and read their own keys from it.
    /// </summary>
    [JsonPropertyName(JsonPropertyNames.PluginData)]
    public JsonDocument? PluginData { get; init; }
        
    [JsonPropertyName(JsonPropertyNames.Description)]
    public string? Description { get; init; }
        
    /// <summary>
    /// When the key is missing from the JSON, the deserializer keeps these initialized empty lists
    /// instead of null.
    /// </summary>
    [JsonPropertyName(JsonPropertyNames.RequiredAssemblies)]
    public List<GmAssemblyMetadata> RequiredAssemblies { get; init; } = new();
        
    [JsonPropertyName(JsonPropertyNames.Dependencies)]
    public List<GmPluginDependencyMetadata> Dependencies { get; init; } = new();
}
