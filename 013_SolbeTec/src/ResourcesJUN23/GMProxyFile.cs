/*
 * Describes a proxy file inside an extension file, with a per-config target mask that defaults to
 * -1 and no path of its own.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class GMProxyFile : ResourceBase
{

    [DataMember][InspectableIgnore] public long TargetMask { get => GetConfigValue(mTargetMask, nameof(TargetMask)); set => SetConfigValueAndThrowChange(value, ref mTargetMask, false, nameof(TargetMask)); }

    long mTargetMask = -1;

    public override string GetPath(string _name = null)
    {
        return string.Empty;
    }
}
