using System.Text.Json.Serialization;
using SolbeTec.Core.Utils;
using static SolbeTec.IDE;

namespace SolbeTec.Plugins.PackageManager;

/// <summary>
/// This type is used to deserialize and serialize config data for a package's definition.
/// It should be serializable/deserializable from a specified format, such as it's own JSON package schema,
/// or from whatever source of config data we need e.g. GitStore config format
/// </summary>
public class GmPackageConfig
{
    /// <summary>
    /// An installation target for the package
    /// </summary>
    [JsonPropertyName("destination")] 
    public string? Destination { get; init; }

    /// <summary>
    /// Icon data for the package
    /// </summary>
    [JsonPropertyName("icon")] 
    public IconData? Icon { get; init; }

    /// <summary>
    /// If the package is visible in the UI, or not
    /// </summary>
    [JsonPropertyName("visible")] 
    public bool? IsVisible { get; init; } = true;
    
    /// <summary>
    /// The Package's friendly "Name"
    /// </summary>
    [JsonPropertyName("displayName")] 
    public string? DisplayName { get; init; }

    [JsonPropertyName("shortDescription")] 
    public string? ShortDescription { get; init; }
    
    /// <summary>
    /// A unique identification for which platforms a package supports
    /// </summary>
    [JsonPropertyName("supportedArchitecture")] 
    public SupportedArchitecture SupportedArchitecture { get; init; } = SupportedArchitecture.Any;

    /// <summary>
    /// A key-value pair of each supported IDE target, to a semantic version range that can be checked against the IDE's version
    /// </summary>
    [JsonPropertyName("ide_versions")]
    public Dictionary<eBuildType, string>? IdeVersionRanges { get; init; }
    
    [JsonPropertyName("removeDependenciesOnUninstall")]
    public DependencyRemovalOption RemoveDependenciesOnUninstall { get; init; } = DependencyRemovalOption.Always;

    /// <summary>
    /// Definition/metadata for a CLI or executable tool that can be invoked and launched from the PackageManager
    /// </summary>
    [JsonPropertyName("tool")]
    public Tool? Tool { get; init; }

    /// <summary>
    /// Metadata that indicates if updates to the Package should be surfaced in the PackageManager
    /// </summary>
    [JsonPropertyName("notifyOfUpdates")]
    public bool NotifyOfUpdates { get; init; }

    /// <summary>
    /// Indicates that after a package has been updated the current IDE session should be restarted
    /// </summary>
    [JsonPropertyName("requiresRestart")]
    public bool RequiresRestart { get; init; }

    /// <summary>
    /// Maps a .NET runtime identifier such as "osx-arm64" onto one flag of SupportedArchitecture.
    /// An unknown identifier is logged and treated as unsupported.
    /// </summary>
    public bool SupportsRuntime(string runtime)
    {
        SupportedArchitecture? parsedRuntime = runtime switch
        {
            "win-x64" => SupportedArchitecture.WinX64,
            "win-arm64" => SupportedArchitecture.WinArm64,
            "osx-x64" => SupportedArchitecture.MacosX64,
            "linux-x64" => SupportedArchitecture.LinuxX64,
            "osx-arm64" => SupportedArchitecture.MacosArm64,
            "linux-arm64" => SupportedArchitecture.LinuxArm64,
            _ => null
        };

        if (parsedRuntime == null)
        {
            Log.WriteLine(eLog.Error, "Error checking package platform validity - runtime identifier " + runtime + " was not recognized as a valid supported architecture");
            return false;
        }

        // SupportedArchitecture is used as a bit set: the package supports the runtime only if
        // every bit of that runtime's flag is set, so Any must include all the flags.
        return (SupportedArchitecture & parsedRuntime) == parsedRuntime;
    }

    /// <summary>
    /// Destination, display fields, visibility and the IDE version map take part; tool,
    /// architecture, restart and notification settings do not affect equality.
    /// </summary>
    protected bool Equals(GmPackageConfig other)
    {
        return Destination == other.Destination && Icon == other.Icon && 
               DisplayName == other.DisplayName && ShortDescription == other.ShortDescription && IsVisible == other.IsVisible &&
               SameRanges(IdeVersionRanges, other.IdeVersionRanges);
    }

    private static bool SameRanges(Dictionary<eBuildType, string>? a, Dictionary<eBuildType, string>? b)
    {
        if (a == null || b == null) return a == b;
        if (a.Count != b.Count) return false;
        foreach (var pair in a)
        {
            if (!b.TryGetValue(pair.Key, out var value) || value != pair.Value) return false;
        }
        return true;
    }

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        
        return obj.GetType() == GetType() && Equals((GmPackageConfig)obj);
    }

    public override int GetHashCode()
    {
        // The hash covers the same fields as equality, so configs that compare equal also land in
        // the same hash bucket.
        return HashCode.Combine(Destination, Icon, DisplayName, ShortDescription, IsVisible, IdeVersionRanges?.Count);
    }
}
