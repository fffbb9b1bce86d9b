/*
 * JSON shape of one plugin dependency: a name and a version, both required and fixed after
 * construction.
 */
namespace CorePlugins.Serialization.JsonFormat;
using System.Text.Json.Serialization;

public record GmPluginDependencyMetadata
{
    private static class JsonPropertyNames
    {
        public const string Name = "dependency_name";
        public const string Version = "version";
    }
        
    [JsonPropertyName(JsonPropertyNames.Name)]
    public required string Name { get; init; }
        
    [JsonPropertyName(JsonPropertyNames.Version)]
    public required string Version { get; init; }
}
