/*
 * Keyframe that stores a UInt32 Colour on top of the anim-curve keyframe base. Clone gives the
 * copy its own duplicate of the curve, and loading data with no recorded version rescales every
 * curve point by 255.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class ColourKeyframe : AnimCurveKeyframe
    {
        [DataMember]
        public UInt32 Colour { get; set; }

        public ColourKeyframe()
        {
        }

        public ColourKeyframe(uint _value)
        {
            Colour = _value;
        }

        public ColourKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack) : base(_animCurve, _embedded, _realTrack)
        {
        }

        ColourKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve) : base(_animCurve, _curve)
        {
        }

        /// <summary>
        /// Create a clone of a particular keyframe. Note - clones the AnimCurve too
        /// </summary>
        /// <returns>A deep clone</returns>
        public override IKeyframeData Clone()
        {
            GMAnimCurve ac = this.AnimCurve;
            // ac starts as the current curve, so a null AnimCurve stays null; otherwise the clone
            // gets its own Duplicate(false) copy instead of sharing the curve.
            if (this.AnimCurve != null)
                ac = this.AnimCurve.Duplicate(false) as GMAnimCurve;
            ColourKeyframe ckf = new ColourKeyframe(this.AnimCurveId, ac) {Colour = this.Colour};
            return ckf;
        }

        #region Upgrade from previous JSON format

        public override string Upgrade(string _object)
        {
            // The base upgrade runs first; this class then only reparses and reserialises,
            // renaming no fields.
            _object = base.Upgrade(_object);

            //Using newtonsoft, attempt to load array into a bunch of JNodes
            JObject _jobjList = JObject.Parse(_object);
            return JsonConvert.SerializeObject(_jobjList, JSONSerialiseInfo.DefaultSettings);
        }

        #endregion

        #region Serialisation

        public override void PostDeserialise(GMProject _project, ResourceBase _parent)
        {
            // Base fix-ups run before the rescale below, so the curve is read after
            // base.PostDeserialise has finished with it.
            base.PostDeserialise(_project, _parent);

            //fixup 1 -> 255 for colour animations
            if ((null == loadedVersion) && (null != AnimCurve))
            {
                foreach (var channel in AnimCurve.channels)
                {
                    foreach (CurvePoint point in channel.points)
                    {
                        point.y *= 255.0f;
                    }
                    channel.PostDeserialise(_project);
                }
                AnimCurve.SetDirty();
            }
        }

        #endregion
    }
}
