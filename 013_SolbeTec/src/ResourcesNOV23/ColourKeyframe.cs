/*
 * Animation-curve keyframe that holds a colour as a uint and can also carry an anim curve. Clone
 * copies the colour and gives the new keyframe a duplicate of the curve. When unversioned content
 * is loaded, the curve's point values are scaled by 255.
 */
namespace SolbeTec.ResourcesNOV23;

using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[DataContract]
public class ColourKeyframe: AnimCurveKeyframe
{
	public ColourKeyframe() {}

	public ColourKeyframe(uint _value)
	{
		Colour = _value;
	}

	public ColourKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack) : base(_animCurve, _embedded, _realTrack){}
	/// <summary>
	/// Used only by Clone, which passes AnimCurveId together with the duplicated curve.
	/// </summary>
	ColourKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve) : base(_animCurve, _curve){}

	//===================================================================================================
	// PROPERTIES
	//===================================================================================================

	[DataMember]
	public uint Colour { get; set; }

    //===================================================================================================
    // MISCELLANEOUS
    //===================================================================================================
    public override IKeyframeData Clone()
    {
        GMAnimCurve curve = AnimCurve;
        // With no curve, null is passed on. Otherwise the clone receives what
        // AnimCurve.Duplicate(false) returns rather than AnimCurve itself.
        if (AnimCurve != null)
        {
            curve = AnimCurve.Duplicate(false) as GMAnimCurve;
        }
        return new ColourKeyframe(AnimCurveId,curve)
        {
            Colour = Colour,
        };
    }

    //===================================================================================================
    // IJSONSERIALISE
    //===================================================================================================

    public override string Upgrade(string _object)
    {
        _object = base.Upgrade(_object);
        var ret = JObject.Parse(_object);
        return JsonConvert.SerializeObject(ret, JSONSerialiseInfo.DefaultSettings);
    }

    public override void PostDeserialise(GMProject _project, ResourceBase _parent)
    {
        base.PostDeserialise(_project, _parent);
        // Runs after the base work, and only when no version was loaded and a curve exists. Each
        // point's y is multiplied by 255, so 0.5 becomes 127.5 and 1 becomes 255. A second run
        // would scale the values again, so this must happen once per load.
        if ((null == loadedVersion) && (AnimCurve != null))
        {
            // This only happens for legacy content
            foreach (var channel in AnimCurve.channels)
            {
                foreach (CurvePoint point in channel.points)
                {
                    point.y *= 255;
                }
                // Each channel is processed again after its points change, and the whole curve is
                // then marked dirty.
                channel.PostDeserialise(_project);
            }
            AnimCurve.SetDirty();
        }
    }
}
