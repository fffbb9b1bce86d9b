/*
 * Keyframe data that refers to a sound asset and saves a play mode, which both constructors set to
 * Single. Upgrade lets the base class rewrite the JSON first, then renames a legacy "sound" field
 * to "id".
 */
namespace SolbeTec.ResourcesNOV23;

using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

[DataContract]
public class AudioKeyframe: AssetKeyframe
{
	public AudioKeyframe()
	{
		Mode = eSoundMode.Single;
	}

	public AudioKeyframe(GMSound _sound): base(_sound)
	{
		Mode = eSoundMode.Single;
	}
	/// <summary>
	/// Saved with the keyframe. Clone builds a new keyframe from the sound and copies this
	/// mode to it.
	/// </summary>
	[DataMember]
	public eSoundMode Mode { get; set; }

    //===================================================================================================
    // MISCELLANEOUS
    //===================================================================================================
    public override IKeyframeData Clone()
    {
        return new AudioKeyframe(Id as GMSound) { Mode = Mode };
    }
    //===================================================================================================
    // IJSONSERIALISE
    //===================================================================================================

    public override string Upgrade(string _object)
    {
        _object = base.Upgrade(_object);
        var ret = JObject.Parse(_object);
        // Only JSON with no loaded version is renamed. For example {"sound": S} becomes {"id": S},
        // and an "id" already present is overwritten by the sound value.
        if ((null == loadedVersion) && ret.ContainsKey("sound"))
        {
            ret["id"] = ret["sound"];
            // The value is copied into "id" before "sound" is removed, so the removal cannot lose
            // it.
            ret.Property("sound").Remove();
        }
        return Newtonsoft.Json.JsonConvert.SerializeObject(ret, JSONSerialiseInfo.DefaultSettings);
    }

}
