using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesLTS22
{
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

        public RealKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack) : base(_animCurve, _embedded, _realTrack)
        {
        }

        RealKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve) : base(_animCurve, _curve)
        {
        }

        /// <summary>
        /// Create a clone of a particular keyframe. Note - clones the embedded anim curve but not the nonembedded curve, 
        /// </summary>
        /// <returns>A deep clone</returns>
        public override IKeyframeData Clone()
        {
            // Only an embedded curve is duplicated; a curve held by reference through AnimCurveId
            // stays shared.
            GMAnimCurve ac = null;
            if (this.EmbeddedAnimCurve != null)
                ac = this.EmbeddedAnimCurve.Duplicate(false) as GMAnimCurve;

            RealKeyframe rkf = new RealKeyframe(this.AnimCurveId, ac) { RealValue = this.RealValue };
            return rkf;
        }

        #region Upgrade from previous JSON format

        public override string Upgrade(string _object)
        {
            // The base upgrade runs first so this step sees JSON already in the current base
            // format.
            _object = base.Upgrade(_object);

            //Using newtonsoft, attempt to load array into a bunch of JNodes
            JObject _jobjList = JObject.Parse(_object);

            //If real is found in the keyframe
            if (null == loadedVersion)
                if (_jobjList.ContainsKey("real"))
                {
                    //Move it to the RealValue node
                    _jobjList["RealValue"] = _jobjList["real"];
                    // The old key is removed so the saved JSON holds just one copy of the value.
                    _jobjList.Property("real").Remove();
                }

            return JsonConvert.SerializeObject(_jobjList, JSONSerialiseInfo.DefaultSettings);
        }
        #endregion
    }
}
