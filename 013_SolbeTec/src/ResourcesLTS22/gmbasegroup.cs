/*
 * Base for group resources. It holds a target-platform mask, read and written through the
 * config-value helpers and defaulting to AllPlatforms. Names must be unique. On deserialising into
 * the project that is currently loading, the group registers itself for name lookup.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


using SolbeTec.Core.Extensions;

namespace SolbeTec.ResourcesLTS22
{
  [System.Runtime.Serialization.DataContract]
  public class GMBaseGroup : ResourceBase
  {
    public GMBaseGroup() : base()
    {
    }

    [System.Runtime.Serialization.DataMember]
    public eTargetPlatforms targets
    {
      get { return (eTargetPlatforms)GetConfigValue((long)mTargets); }
      set { SetConfigValueAndThrowChange(value, ref mTargets, false); }
    }
    private eTargetPlatforms mTargets = eTargetPlatforms.AllPlatforms;

    public override bool NameMustBeUnique()
    {
      return true;
    }

    public override void PostDeserialise(GMProject _project)
    {
      base.PostDeserialise(_project);

      // Registration happens only when _project is the one ProjectInfo.Loading points at. If both
      // are null they compare equal, and the null-conditional call then does nothing.
      if (ProjectInfo.Loading == _project)
        _project?.AddResourceNameLookup(this);
    }
  }
}
