/*
 * An animation-curve keyframe holding a packed uint colour. Clone duplicates the curve.
 * PostDeserialise rescales the curve's points when no loaded version is recorded.
 */
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
	[DataContract]
	public class ColourKeyframe : AnimCurveKeyframe
	{
		[DataMember]
		public uint Colour { get; set; }

		public ColourKeyframe()
			: base()
		{
		}

		public ColourKeyframe(uint _value)
			: base()
		{
			Colour = _value;
		}

		private ColourKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve)
			: base(_animCurve, _curve)
		{
		}

		public ColourKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack)
			: base(_animCurve, _embedded, _realTrack)
		{
		}

		public override IKeyframeData Clone()
		{
			GMAnimCurve stolenCurve = AnimCurve;
			if (AnimCurve != null)
			{
				stolenCurve = this.AnimCurve.Duplicate(false) as GMAnimCurve;
			}
			return new ColourKeyframe(this.AnimCurveId, stolenCurve)
			{
				Colour = this.Colour,
			};
		}


		#region Serialising

		public override string Upgrade(string _object)
		{
			_object = base.Upgrade(_object);

			// Only re-parses and re-serialises the base result; no colour-specific fields are
			// renamed.
			JObject j = JObject.Parse(_object);
			
			return JsonConvert.SerializeObject(j, JSONSerialiseInfo.DefaultSettings);
		}

		public override void PostDeserialise(GMProject _project, ResourceBase _parent)
		{
			base.PostDeserialise(_project, _parent);

			// Base PostDeserialise runs first. Each point's y is then multiplied by 255, so 0.5
			// becomes 127.5. Next each channel is post-deserialised, and finally the curve is
			// marked dirty. A call with no curve, or with a recorded loaded version, leaves the
			// points as they are.
			if (loadedVersion is null && this.AnimCurve != null)
			{
				foreach (GMAnimCurveChannel channel in this.AnimCurve.channels)
				{
					foreach (CurvePoint point in channel.points)
					{
						point.y *= 255.0f;
					}

					channel.PostDeserialise(_project);
				}
				this.AnimCurve.SetDirty();
			}
		}

        #endregion   // Serialising
	}
}
