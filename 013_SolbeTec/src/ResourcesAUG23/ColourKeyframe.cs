/*
 * Keyframe that holds a colour as a uint and may also be driven by an animation curve handled in
 * AnimCurveKeyframe. After loading an object whose loadedVersion is null, every curve point's y is
 * multiplied by 255, each channel is post-processed again, and the curve is marked dirty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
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
            // Starts from AnimCurve so that a null curve stays null. Otherwise the clone gets the
            // result of Duplicate(false) rather than this keyframe's curve object.
            GMAnimCurve curve = AnimCurve;
            if (AnimCurve != null)
            {
                curve = AnimCurve.Duplicate(false) as GMAnimCurve;
            }

            return new ColourKeyframe(AnimCurveId, curve)
            {
                Colour = Colour
            };
        }

        public override string Upgrade(string _object)
        {
            // The base upgrade runs first. This type adds no field changes of its own.
            _object = base.Upgrade(_object);

            JObject jtemp = JObject.Parse(_object);

            // write out with the latest defaults
            return JsonConvert.SerializeObject(jtemp, JSONSerialiseInfo.DefaultSettings);
        }

        public override void PostDeserialise(GMProject _project, ResourceBase _parent)
        {
            base.PostDeserialise(_project, _parent);

            if (null == loadedVersion && AnimCurve != null)
            {
                // colour keyframes now have channel values in the range 0-255
                // so convert old ones
                foreach (GMAnimCurveChannel channel in AnimCurve.channels)
                {
                    foreach (CurvePoint p in channel.points)
                    {
                        // For example, a stored y of 0.5 becomes 127.5 and 1.0 becomes 255.
                        p.y *= 255.0f;
                    }

                    // Called after this channel's points are rescaled, so it sees the new values.
                    channel.PostDeserialise(_project);
                }

                AnimCurve.SetDirty();
            }
        }
    }
}
