/*
 * A curve keyframe holding a float value. Clone copies only an embedded curve, and Upgrade renames
 * the legacy "real" field.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
	[DataContract]
	public class RealKeyframe : AnimCurveKeyframe
	{
		[DataMember]
		public float RealValue { get; set; }

		public RealKeyframe()
			: base()
		{
		}
		
		public RealKeyframe(float _value)
			: base()
		{
			RealValue = _value;
		}

		private RealKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve)
			: base(_animCurve, _curve)
		{
		}

		public RealKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack)
			: base(_animCurve, _embedded, _realTrack)
		{
		}

		public override IKeyframeData Clone()
		{
			// Starts null, so a keyframe whose curve is referenced by id but not embedded gets no
			// duplicate; the clone receives just the AnimCurveId.
			GMAnimCurve stolenCurve = null;
			if (EmbeddedAnimCurve != null)
			{
				stolenCurve = this.EmbeddedAnimCurve.Duplicate(false) as GMAnimCurve;
			}
			return new RealKeyframe(this.AnimCurveId, stolenCurve)
			{
				RealValue = this.RealValue,
			};
		}

		#region Serialising

		public override string Upgrade(string _object)
		{
			_object = base.Upgrade(_object);

			JObject j = JObject.Parse(_object);

			// base.Upgrade runs first. Then, only when no loaded version is recorded, {"real":
			// 0.5} becomes {"RealValue": 0.5}, and any existing RealValue is overwritten.
			if (loadedVersion is null && j.ContainsKey("real"))
			{
				j["RealValue"] = j["real"];
				j.Property("real").Remove();
			}

			return JsonConvert.SerializeObject(j, JSONSerialiseInfo.DefaultSettings);
		}

        #endregion   // Serialising
	}
}
