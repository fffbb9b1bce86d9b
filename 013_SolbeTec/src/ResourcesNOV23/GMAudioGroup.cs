/*
 * Defines the audio group resource, whose path is its own name and whose directory is always the
 * fixed "audiogroups" folder. Upgrade parses the stored JSON text. For data loaded below version
 * 1.3 it ORs the iOS and tvOS target flags into "targets". It then stamps version 1.3 on both the
 * object and the JSON and re-serialises the JSON with the shared default settings.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesNOV23;

// ReSharper disable once InconsistentNaming
[DataContract]
public class GMAudioGroup : GMBaseGroup
{
    public static string DefaultGroupName = "audiogroup_default";

    public override string GetPath(string? _name = null)
    {
        // An explicit name argument wins over the resource's own name.
        return _name ?? name;
    }

    public override string GetDirectory(string? _name = null)
    {
        return $"audiogroups";
    }


    public override string Upgrade(string _object)
    {
        JObject o = JObject.Parse(_object);

        if (loadedVersion < "1.3")
        {
            // The mask is read as a long and cast to the flag enum so the new flags can be ORed in
            // without disturbing bits already set.
            eTargetPlatforms platforms = (eTargetPlatforms)o["targets"]!.Value<long>();
            platforms |= eTargetPlatforms.iOSiPhone | eTargetPlatforms.iOSSimulator | eTargetPlatforms.iOSiPhoneTVOS | eTargetPlatforms.iOSSimulatorTVOS | eTargetPlatforms.iOSiPhone64TVOS | eTargetPlatforms.iOSSimulator64TVOS;
            // The widened mask is written back as a decimal string rather than a JSON number.
            o["targets"] = ((long)platforms).ToString();
        }

        version = new SerialiseVersion(1, 3);
        o["resourceVersion"] = resourceVersion;

        return Newtonsoft.Json.JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
    }

    public GMAudioGroup()
    {
        version = new SerialiseVersion(1, 3);
    }
}
