/*
 * Describes a proxy file of an extension. Its only data is a target mask that is read and written
 * per build config, and its path is always empty.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23;

[DataContract]
public class GMProxyFile : ResourceBase
{
    private long mTargetMask;

    [DataMember]
    [InspectableIgnore]
    public long TargetMask
    {
        get => GetConfigValue(mTargetMask);
        set => SetConfigValueAndThrowChange(value, ref mTargetMask);
    }

    public override string GetPath(string? _name = null)
    {
        return string.Empty;
    }
}
