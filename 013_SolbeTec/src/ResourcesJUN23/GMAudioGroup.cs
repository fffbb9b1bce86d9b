/*
 * Defines the audio group resource, which lives in the audiogroups directory under its own name.
 * When loading older saved data, it upgrades the JSON to version 1.3.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class GMAudioGroup : GMBaseGroup
{
    public static string DefaultGroupName = "audiogroup_default";

    /// <summary>
    /// Returns the caller's name when one is passed, and the group's own name otherwise; for
    /// example, GetPath("music") gives "music".
    /// </summary>
    public override string GetPath(string _name = null)
    {
        return _name ?? name;
    }
    public override string GetDirectory(string _name = null)
    {
        return "audiogroups";
    }

    #region Upgrade

    /// <summary>
    /// Parses the saved JSON and adds the HTML5 flag to targets only when the loaded version is
    /// below 1.3. It then marks the data as version 1.3 with the current resourceVersion and
    /// serialises it again with the default settings.
    /// </summary>
    public override string Upgrade(string _object)
    {
        var _jobj = JObject.Parse(_object);

        //v1.3 On all audio groups, mHTML5Support needs to be set
        if (loadedVersion < "1.3")
        {
            var _target = (eTargetPlatforms)_jobj["targets"].Value<long>();
            _target = _target | eTargetPlatforms.HTML5;
            _jobj["targets"] = ((long)_target).ToString();
        }

        version = new SerialiseVersion(1, 3);
        _jobj["resourceVersion"] = resourceVersion;

        var _err = JsonConvert.SerializeObject(_jobj, JSONSerialiseInfo.DefaultSettings);
        return _err;
    }
    #endregion

    public GMAudioGroup()
    {
        version = new SerialiseVersion(1, 3);
    }
}
