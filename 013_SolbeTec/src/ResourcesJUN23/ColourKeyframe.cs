/*
 * Keyframe holding a colour value as a uint, optionally driven by an animation curve managed by
 * the base class. Clone duplicates that curve. Loading data with no recorded version rescales the
 * curve's point values.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class ColourKeyframe : AnimCurveKeyframe
{
	[DataMember]
	public uint Colour { get; set; }

	public ColourKeyframe()
	{
	}

	public ColourKeyframe(uint _value)
	{
		Colour = _value;
	}

	public ColourKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack)
		: base(_animCurve, _embedded, _realTrack)
	{
	}

	private ColourKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve)
		: base(_animCurve, _curve)
	{
	}

	public override IKeyframeData Clone()
	{
		// The curve is duplicated only when present, so a clone never holds the original's curve
		// object. With no curve, null is passed through.
		GMAnimCurve clonedCurve = base.AnimCurve;
		if (base.AnimCurve != null)
		{
			clonedCurve = base.AnimCurve.Duplicate(false) as GMAnimCurve;
		}
		return new ColourKeyframe(base.AnimCurveId, clonedCurve)
		{
			Colour = Colour
		};
	}

	public override string Upgrade(string _object)
	{
		// After the base upgrade, this step only round-trips through JObject and renames no keys.
		_object = base.Upgrade(_object);
		JObject o = JObject.Parse(_object);
		return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
	}

	public override void PostDeserialise(GMProject _project, ResourceBase _parent)
	{
		base.PostDeserialise(_project, _parent);
		// For data with no loaded version, each point's y is multiplied by 255 (for example 0.5
		// becomes 127.5). Each channel is then post-deserialised again and the curve is marked
		// dirty.
		if (null == loadedVersion && base.AnimCurve != null)
		{
			foreach (GMAnimCurveChannel channel in base.AnimCurve.channels)
			{
				foreach (CurvePoint point in channel.points)
				{
					point.y *= 255f;
				}
				channel.PostDeserialise(_project);
			}
			base.AnimCurve.SetDirty();
		}
	}
}
