/*
 * Animation-curve keyframe that holds a float value and can also carry an embedded curve. Clone
 * duplicates only EmbeddedAnimCurve. Upgrade renames a legacy "real" JSON field to "RealValue"
 * after the base upgrade runs.
 */
namespace SolbeTec.ResourcesNOV23;

using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

[DataContract]
public class RealKeyframe: AnimCurveKeyframe
{
	public RealKeyframe()
	{
	}

	public RealKeyframe(float _value)
	{
		RealValue = _value;
	}

	public RealKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack) : base(_animCurve, _embedded, _realTrack){}
    /// <summary>
    /// Used only by Clone, which passes AnimCurveId and the duplicated curve.
    /// </summary>
    RealKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve) : base(_animCurve, _curve){}

	//===================================================================================================
	// PROPERTIES
	//===================================================================================================

	[DataMember]
	public float RealValue { get; set; }

    //===================================================================================================
    // MISCELLANEOUS
	//===================================================================================================

    public override IKeyframeData Clone()
    {
        // Starts from null and duplicates EmbeddedAnimCurve only when one exists, so with none the
        // clone gets AnimCurveId and a null curve.
        GMAnimCurve curve = null;
        if (EmbeddedAnimCurve != null)
        {
            curve = EmbeddedAnimCurve.Duplicate(false) as GMAnimCurve;
        }

        return new RealKeyframe(AnimCurveId,curve)
        {
            RealValue = RealValue,
        };
    }

    //===================================================================================================
    // IJSONSERIALISE
    //===================================================================================================
    public override string Upgrade(string _object)
    {
        _object = base.Upgrade(_object);
        var ret = JObject.Parse(_object);
        // Applies only to JSON with no loaded version that has a "real" field. For example
        // {"real": 2.5} becomes {"RealValue": 2.5}, and any RealValue already present is replaced.
        if ( (null == loadedVersion) && ret.ContainsKey("real") )
        {
            ret["RealValue"] = ret["real"];
            ret.Property("real").Remove();
        }
        return Newtonsoft.Json.JsonConvert.SerializeObject(ret, JSONSerialiseInfo.DefaultSettings);
    }
}
