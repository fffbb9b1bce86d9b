/*
 * Audio group resource. Its constructor sets the parent to the project currently loading and sets
 * serialise version 1.3. Its path is just its name inside the fixed "audiogroups" directory.
 * Upgrade rewrites older JSON before it is read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;


namespace SolbeTec.ResourcesLTS22
{
  [System.Runtime.Serialization.DataContract]
  public class GMAudioGroup : GMBaseGroup
  {
    public GMAudioGroup() : base()
    {
      parent = ProjectInfo.Loading;
      version = new SerialiseVersion(1, 3);
    }

    public static string DefaultGroupName = "audiogroup_default";

    public override string GetPath(string _name = null)
    {
      return _name ?? name;
    }

    public override string GetDirectory(string _name = null)
    {
      return "audiogroups";
    }

    public override string Upgrade(string _object)
    {
      JObject objJson = JObject.Parse(_object);
      // JSON saved before 1.3 keeps its existing target bits and has a fixed mask OR'd in. The
      // combined long is written back as a decimal string.
      if (loadedVersion < "1.3")
      {
        eTargetPlatforms oldTargets = (eTargetPlatforms)objJson["targets"].Value<long>();
        oldTargets |= (eTargetPlatforms)(-461502627246625007L);
        objJson["targets"] = ((long)oldTargets).ToString();
      }
      // Whichever branch ran, the JSON is re-stamped with the current version and resourceVersion
      // before it is serialised again.
      version = new SerialiseVersion(1, 3);
      objJson["resourceVersion"] = resourceVersion;
      return JsonConvert.SerializeObject(objJson, JSONSerialiseInfo.DefaultSettings);
    }
  }
}
