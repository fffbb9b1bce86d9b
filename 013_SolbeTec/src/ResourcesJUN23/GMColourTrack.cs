/*
 * Holds a parameter track whose values are ColourKeyframe entries. After the base post-load pass,
 * every keyframe gets PostDeserialise with this track. SetIChangeableOwners makes this track the
 * Owner of the keyframe store.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMColourTrack : GMParameterTrack
    {
        #region GM Properties
        [DataMember] 
        public KeyframeStore<ColourKeyframe> keyframes
        {
            get => GetValue(mKeyframes);
            set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); 
        }

        private KeyframeStore<ColourKeyframe> mKeyframes = new();
        #endregion
        public GMColourTrack()
        {
            name = "variable";
        }
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // Runs only after base.PostDeserialise has linked and initialised child tracks and
            // events.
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
            if(keyframes != null)
            {
                keyframes.Owner = this;
            }
        }
    }
}
