/*
 * Holds a parameter track whose values are RealKeyframe entries in a KeyframeStore. After the base
 * post-load pass, each keyframe gets the store's Keyframes as its Owner and then receives
 * PostDeserialise with this track. SetIChangeableOwners makes the track the Owner of the store.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMRealTrack : GMParameterTrack
    {
        #region GM Properties
        [DataMember] 
        public KeyframeStore<RealKeyframe> keyframes
        {
            get => GetValue(mKeyframes);
            set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); 
        }

        private KeyframeStore<RealKeyframe> mKeyframes = new();
        #endregion
        public GMRealTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var keyFrames = keyframes.GetKeyframes();
            if (keyFrames != null)
            {
                foreach (var keyframe in keyFrames)
                {
                    // Unlike the bool and colour tracks, each real keyframe gets its Owner set
                    // here, before its own PostDeserialise runs.
                    keyframe.Owner = keyframes.Keyframes;
                    keyframe.PostDeserialise(_project, this);
                }
            }
        }
        
        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null)
            {
                keyframes.Owner = this;
            }
        }
    }
}
