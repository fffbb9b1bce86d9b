/*
 * An animation-curve keyframe that also carries an audio effect parameter. Clone duplicates the
 * curve and hands it, with the curve id, to the private constructor.
 */
using System.Runtime.Serialization;

using SolbeTec.Resources.FastSerialisation;
using SolbeTec.Resources.YYAL.Data;

namespace SolbeTec.Resources
{
	[DataContract]
	public class AudioEffectKeyframe : AnimCurveKeyframe
	{
		[DataMember]
		public AudioEffectParameter Parameter;

		public AudioEffectKeyframe()
			: base()
		{
			// On this path Parameter starts as a fresh object. The curve constructors leave it
			// unset, and the parameter constructor stores what it is given.
			Parameter = new AudioEffectParameter();
		}

		public AudioEffectKeyframe(AudioEffectParameter parameter)
			: base()
		{
			Parameter = parameter;
		}

		private AudioEffectKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve)
			: base(_animCurve, _curve)
		{
		}

		public AudioEffectKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack)
			: base(_animCurve, _embedded, _realTrack)
		{
		}

		public override IKeyframeData Clone()
		{
			// stolenCurve keeps the null from AnimCurve when there is no curve, so the clone gets
			// only the AnimCurveId.
			GMAnimCurve stolenCurve = AnimCurve;
			if (AnimCurve != null)
			{
				stolenCurve = this.AnimCurve.Duplicate(false) as GMAnimCurve;
			}
			return new AudioEffectKeyframe(this.AnimCurveId, stolenCurve)
			{
				Parameter = this.Parameter,
			};
		}
	}
}
