/*
 * Base for group resources. It keeps a per-config target platform mask that starts as all
 * platforms, requires unique names, and adds the group to the project's name lookup while the
 * project is loading.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class GMBaseGroup : ResourceBase
{
    [DataMember] public eTargetPlatforms targets { get => (eTargetPlatforms)GetConfigValue((long)mTargets, nameof(targets)); set => SetConfigValueAndThrowChange(value, ref mTargets, false, nameof(targets)); }

    eTargetPlatforms mTargets = eTargetPlatforms.AllPlatforms;

    public override bool NameMustBeUnique()
    {
        return true;
    }

    public override void PostDeserialise(GMProject _project)
    {
        base.PostDeserialise(_project);

        if (ProjectInfo.IsLoading)
            _project?.AddResourceNameLookup(this);
    }
}
