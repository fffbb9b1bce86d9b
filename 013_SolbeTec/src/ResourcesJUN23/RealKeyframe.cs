/*
 * Keyframe holding a float value, optionally backed by an animation curve from the base class.
 * Clone duplicates only an embedded curve, and Upgrade renames an older JSON key for the value.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class RealKeyframe : AnimCurveKeyframe
{
	[DataMember]
	public float RealValue { get; set; }

	public RealKeyframe()
	{
	}

	public RealKeyframe(float _value)
	{
		RealValue = _value;
	}

	public RealKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack)
		: base(_animCurve, _embedded, _realTrack)
	{
	}

	private RealKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve)
		: base(_animCurve, _curve)
	{
	}

	public override IKeyframeData Clone()
	{
		// Only an embedded curve is duplicated. Without one, the clone gets null as its curve and
		// keeps the same AnimCurveId.
		GMAnimCurve animCurve = null;
		if (base.EmbeddedAnimCurve != null)
		{
			animCurve = base.EmbeddedAnimCurve.Duplicate(false) as GMAnimCurve;
		}
		return new RealKeyframe(base.AnimCurveId, animCurve)
		{
			RealValue = RealValue
		};
	}

	public override string Upgrade(string _object)
	{
		_object = base.Upgrade(_object);
		JObject jObject = JObject.Parse(_object);
		// Applies only when loadedVersion is null and the 'real' key exists. Its value moves to
		// 'RealValue' and the old key is removed, so text that is already upgraded is left
		// unchanged.
		if (null == loadedVersion && jObject.ContainsKey("real"))
		{
			jObject["RealValue"] = jObject["real"];
			jObject.Property("real").Remove();
		}
		return JsonConvert.SerializeObject(jObject, JSONSerialiseInfo.DefaultSettings);
	}
}
