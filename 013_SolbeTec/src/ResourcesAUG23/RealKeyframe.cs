/*
 * Keyframe that holds a float value and may also be driven by an animation curve handled in
 * AnimCurveKeyframe. Its upgrade step renames an older "real" field to "RealValue".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace SolbeTec.ResourcesAUG23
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
            // Starts at null and duplicates only EmbeddedAnimCurve, so a curve that is not
            // embedded is not copied. AnimCurveId is passed on as is.
            GMAnimCurve curve = null;
            if (EmbeddedAnimCurve != null)
            {
                curve = EmbeddedAnimCurve.Duplicate(false) as GMAnimCurve;
            }

            return new RealKeyframe(AnimCurveId, curve)
            {
                RealValue = RealValue
            };
        }

        public override string Upgrade(string _object)
        {
            _object = base.Upgrade(_object);

            JObject jtemp = JObject.Parse(_object);

            // Only when loadedVersion is null, after the base upgrade: {"real":2.5} becomes
            // {"RealValue":2.5}, overwriting any RealValue already present.
            if(null == loadedVersion)
            {
                if(jtemp.ContainsKey("real"))
                {
                    jtemp["RealValue"] = jtemp["real"];
                    jtemp.Property("real").Remove();
                }
            }

            // write out with the latest defaults
            return JsonConvert.SerializeObject(jtemp, JSONSerialiseInfo.DefaultSettings);
        }
    }
}
