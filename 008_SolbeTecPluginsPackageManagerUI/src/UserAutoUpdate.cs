/*
 * Holds one source-and-package pair for the automatic-update setting, serialised to JSON as
 * sourceId and package. It uses value equality, so equal pairs compare and hash alike.
 */
using System.Text.Json.Serialization;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.PackageManagerUI;

public class UserAutoUpdate
{
    [JsonPropertyName("sourceId")] 
    public string SourceId { get; }
    
    [JsonPropertyName("package")] 
    public string Package { get; }
    
    public UserAutoUpdate(PackageSource source, PackageName package)
    {
        SourceId = source.Id;
        Package = package.ScopedName;
    }

    /// <summary>
    /// Lets the JSON deserialiser fill the get-only properties through parameters named like the
    /// JSON fields.
    /// </summary>
    [JsonConstructor]
    private UserAutoUpdate(string sourceId, string package)
    {
        SourceId = sourceId;
        Package = package;
    }
    
    /// <summary>
    /// Two instances are equal when both the source id and the scoped package name match as ordinal
    /// strings.
    /// </summary>
    protected bool Equals(UserAutoUpdate other)
    {
        return SourceId == other.SourceId && Package == other.Package;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Requires the exact same runtime type, so a derived instance never equals a base one.
        if (obj.GetType() != GetType()) return false;

        return Equals((UserAutoUpdate)obj);
    }

    public override int GetHashCode()
    {
        return System.HashCode.Combine(SourceId, Package);
    }
}
