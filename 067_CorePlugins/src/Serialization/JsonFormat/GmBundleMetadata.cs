/*
 * JSON shape of a bundle: name, version, author, optional description, feature flag and signature
 * fields, plus the plugins it contains. Members marked required must be supplied when the record
 * is built, and System.Text.Json rejects input that lacks them.
 */
using System.Text.Json.Serialization;

namespace CorePlugins.Serialization.JsonFormat;
using System.Collections.Generic;

public record GmBundleMetadata
{
    private static class JsonPropertyNames
    {
        public const string Name = "name";
        public const string Version = "bundle_version";
        public const string Description = "bundle_description";
        public const string Required = "required";
        public const string FeatureFlag = "feature_flag";
        public const string Plugins = "plugins";
        public const string Author = "author";
        public const string Signature = "signature";
        public const string Verify = "verify";
    }
    
    [JsonPropertyName(JsonPropertyNames.Name)]
    public required string Name { get; init; }
    
    [JsonPropertyName(JsonPropertyNames.Version)]
    public required string Version { get; set; }
    
    [JsonPropertyName(JsonPropertyNames.Description)]
    public string? Description { get; init; }
    
    /// <summary>
    /// Read from the "required" key and false when that key is absent.
    /// </summary>
    [JsonPropertyName(JsonPropertyNames.Required)]
    public bool IsRequired { get; init; }
    
    [JsonPropertyName(JsonPropertyNames.FeatureFlag)]
    public string? FeatureFlag { get; init; }
    
    /// <summary>
    /// The empty-list initializer is always replaced, since the creator has to set a required
    /// member.
    /// </summary>
    [JsonPropertyName(JsonPropertyNames.Plugins)]
    public required List<GmPluginMetadata> Plugins { get; init; } = new();
    
    [JsonPropertyName(JsonPropertyNames.Author)]
    public required string Author { get; set; }
    
    /// <summary>
    /// Version, Author, Signature and Verify have setters, so they can change after construction.
    /// </summary>
    [JsonPropertyName(JsonPropertyNames.Signature)]
    public string? Signature { get; set; }
    
    [JsonPropertyName(JsonPropertyNames.Verify)]
    public string? Verify { get; set; }
}
