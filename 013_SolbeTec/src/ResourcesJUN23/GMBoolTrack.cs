/*
 * Holds a parameter track whose values are BoolKeyframe entries in a KeyframeStore. After the base
 * track finishes post-load set-up, it passes itself to every keyframe's PostDeserialise. It also
 * makes itself the Owner of the store when the IChangeable owners are set.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMBoolTrack : GMParameterTrack
    {
        #region GM Properties
        [DataMember] 
        public KeyframeStore<BoolKeyframe> keyframes
        {
            get => GetValue(mKeyframes);
            set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); 
        }

        private KeyframeStore<BoolKeyframe> mKeyframes = new();
        #endregion
        public GMBoolTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // The base PostDeserialise has already linked and initialised the child tracks and
            // events before the keyframes are processed.
            var keyFrames = keyframes.GetKeyframes();
            if (keyFrames != null)
            {
                foreach (var keyframe in keyFrames)
                {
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
