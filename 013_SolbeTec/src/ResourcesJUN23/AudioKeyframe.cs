/*
 * Keyframe that references a sound asset plus a play mode, and both constructors set the mode to
 * Single. Upgrade also renames an older JSON key for the sound.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class AudioKeyframe : AssetKeyframe
{
	[DataMember]
	public eSoundMode Mode { get; set; }

	public AudioKeyframe()
	{
		Mode = eSoundMode.Single;
	}

	public AudioKeyframe(GMSound _sound)
		: base(_sound)
	{
		Mode = eSoundMode.Single;
	}

	public override IKeyframeData Clone()
	{
		return new AudioKeyframe(base.Id as GMSound) { Mode = Mode };
	}

	public override string Upgrade(string _object)
	{
		_object = base.Upgrade(_object);
		JObject jObject = JObject.Parse(_object);
		// The base upgrade has already run on the text. Only when loadedVersion is null and a
		// 'sound' key is still present is its value moved to 'id', so text that is already
		// upgraded passes through unchanged.
		if (null == loadedVersion && jObject.ContainsKey("sound"))
		{
			jObject["id"] = jObject["sound"];
			jObject.Property("sound").Remove();
		}
		return JsonConvert.SerializeObject(jObject, JSONSerialiseInfo.DefaultSettings);
	}
}
