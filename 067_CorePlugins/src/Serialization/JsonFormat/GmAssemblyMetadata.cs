/*
 * JSON shape of one assembly a plugin needs, with keys taken from the nested constants class.
 */
namespace CorePlugins.Serialization.JsonFormat;
using System.Text.Json.Serialization;

public record GmAssemblyMetadata
{
    private static class JsonPropertyNames
    {
        public const string Name = "assembly_name";
        public const string Version = "version";
        public const string Path = "path";
        public const string Checksum = "checksum";
    }

    [JsonPropertyName(JsonPropertyNames.Name)]
    public required string Name { get; init; }
        
    [JsonPropertyName(JsonPropertyNames.Version)]
    public required string Version { get; set; }
        
    [JsonPropertyName(JsonPropertyNames.Path)]
    public required string Path { get; init; }
        
    /// <summary>
    /// Only optional member; Version and Checksum can change after construction, while Name and
    /// Path are fixed once initialized.
    /// </summary>
    [JsonPropertyName(JsonPropertyNames.Checksum)]
    public string? Checksum { get; set; }
}
