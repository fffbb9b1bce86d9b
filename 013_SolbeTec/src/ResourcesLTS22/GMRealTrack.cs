/*
 * A parameter track whose keyframe store holds real-number keyframes. After loading, it sets each
 * keyframe's Owner to the store's Keyframes collection before calling that keyframe's
 * PostDeserialise with this track. The Bool and Colour tracks do not take this step.
 * SetIChangeableOwners makes this track the Owner of the store itself, after the base owners are
 * set.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMRealTrack : GMParameterTrack
    {
        //Serialised data
        #region Serialised Data

        KeyframeStore<RealKeyframe> mKeyframes = new KeyframeStore<RealKeyframe>();

        #endregion

        //Constructors
        #region Constructors
        public GMRealTrack()
        {
            name = "variable";
        }
        #endregion

        //Public Properties Accessors
        #region Public Properties

        [DataMember]
        public KeyframeStore<RealKeyframe>	keyframes
        {
            get { return GetValue(mKeyframes); }
            set { SetValueAndAlwaysThrowChange(value, ref mKeyframes); }
        }

        #endregion

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var kfs = keyframes.GetKeyframes();
            if (kfs != null)
            {
                foreach (var kf in kfs)
                {
                    // Assigned before PostDeserialise, so the keyframe already has its owning
                    // collection when its own processing runs.
                    kf.Owner = keyframes.Keyframes;
                    kf.PostDeserialise(_project, this);
                }
            }
        }

        #region Serialisation

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();

            if (keyframes != null)
            {
                keyframes.Owner = this;
            }
        }

        #endregion
    }
}
