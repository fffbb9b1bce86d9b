/*
 * Data model for a registry configuration JSON document, with a last-updated time, a version,
 * named registries with URL and search path, and a list of source entries. JsonPropertyName maps
 * each property to its camelCase key. Keys missing from the JSON keep the initializer defaults
 * shown, and properties without an initializer are left null or false.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace SolbeTec.Plugins.PackageManager;

public class RegistryConfig
{
    [JsonPropertyName( "lastUpdated" )]
    public DateTime LastUpdated { get; set; }

    [JsonPropertyName( "version" )]
    public string Version { get; set; } = "1.0.0";

    [JsonPropertyName( "registries" )]
    public Dictionary<string, RegistryInfo> Registries { get; set; } = new Dictionary<string, RegistryInfo>();

    [JsonPropertyName( "sources" )]
    public List<SourceConfig> Sources { get; set; } = new List<SourceConfig>();
}

public class RegistryInfo
{
    [JsonPropertyName( "url" )]
    public string Url { get; set; } = string.Empty;

    [JsonPropertyName( "searchPath" )]
    public string SearchPath { get; set; } = string.Empty;
}

/// <summary>
/// Scopes, ScopeTypes, TargetKeys, ScopeTemplate and RequiresFeature have no initializer, so they
/// are null when their keys are absent, while the other strings default to empty or "Release".
/// </summary>
public class SourceConfig
{
    [JsonPropertyName( "scopes" )]
    public List<string> Scopes { get; set; }

    [JsonPropertyName( "scopeTemplate" )]
    public string ScopeTemplate { get; set; }

    [JsonPropertyName( "scopeTypes" )]
    public List<string> ScopeTypes { get; set; }

    [JsonPropertyName( "targetKeys" )]
    public List<string> TargetKeys { get; set; }

    [JsonPropertyName( "platformSpecific" )]
    public bool PlatformSpecific { get; set; }

    [JsonPropertyName( "requiresInternalDeveloper" )]
    public bool RequiresInternalDeveloper { get; set; }

    [JsonPropertyName( "requiresFeature" )]
    public string RequiresFeature { get; set; }

    [JsonPropertyName( "requiresLicense" )]
    public bool RequiresLicense { get; set; }

    [JsonPropertyName( "name" )]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName( "registryKey" )]
    public string RegistryKey { get; set; } = string.Empty;

    /// <summary>
    /// "Release" is the exact stage that PackageSource.ValidReleaseStage accepts for users who are
    /// not internal developers.
    /// </summary>
    [JsonPropertyName( "releaseStage" )]
    public string ReleaseStage { get; set; } = "Release";

    [JsonPropertyName( "installSubdirectory" )]
    public string InstallSubdirectory { get; set; } = string.Empty;
}
