/*
 * Base class for group resources. It holds a target platform mask, read and written per config,
 * which starts as all platforms. It requires unique names, and after deserialising it registers
 * itself in the project's name lookup, but only while the project is loading.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23;

// ReSharper disable once InconsistentNaming
[DataContract]
public class GMBaseGroup : ResourceBase
{
    private eTargetPlatforms mTargets = eTargetPlatforms.AllPlatforms;

    [DataMember]
    public eTargetPlatforms targets
    {
        // The mask goes through the long-based config accessors and is cast back to the enum.
        get => (eTargetPlatforms)GetConfigValue((long)mTargets);
        set => SetConfigValueAndThrowChange(value, ref mTargets);
    }

    public override bool NameMustBeUnique()
    {
        return true;
    }

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);

        // The null-conditional call means a missing project skips registration instead of
        // throwing.
        if (ProjectInfo.IsLoading)
            _project?.AddResourceNameLookup(this);
    }
}
