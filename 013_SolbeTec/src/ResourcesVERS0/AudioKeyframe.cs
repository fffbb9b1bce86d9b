/*
 * A sound keyframe whose Mode starts as Single in both public constructors. Upgrade renames a
 * legacy field after the base upgrade has run.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolbeTec.Resources.FastSerialisation;
using SolbeTec.Resources.YYAL.Data;
using SolbeTec.MVC.Sequences;

namespace SolbeTec.Resources
{
	[DataContract]
	public class AudioKeyframe : AssetKeyframe
	{
		[DataMember]
		public eSoundMode Mode { get; set; }

		public AudioKeyframe()
			: base()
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
			// If Id is not a GMSound, the clone gets a null sound; Mode is copied either way.
			return new AudioKeyframe(this.Id as GMSound) { Mode = this.Mode };
		}

		public override string Upgrade(string _object)
		{
			_object = base.Upgrade(_object);

			JObject jObject = JObject.Parse(_object);

			// This applies only when no loaded version is recorded. For example, {"sound": S}
			// becomes {"id": S}, and any existing id is overwritten.
			if (loadedVersion is null && jObject.ContainsKey("sound"))
			{
				jObject["id"] = jObject["sound"];
				jObject.Property("sound").Remove();
			}

			return JsonConvert.SerializeObject(jObject,
				JSONSerialiseInfo.DefaultSettings);
		}
	}
}
