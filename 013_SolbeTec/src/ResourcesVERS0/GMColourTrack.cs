/*
 * Defines a parameter track keyed by colour keyframes. After loading, each stored keyframe
 * finishes its own load with this track as context, and the keyframe store is registered as owned
 * by the track.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMColourTrack : GMParameterTrack
    {
        private KeyframeStore<ColourKeyframe> mKeyframes = new KeyframeStore<ColourKeyframe>();
        [DataMember]
        public KeyframeStore<ColourKeyframe> keyframes { get => GetValue(mKeyframes); set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); }

        public GMColourTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // This local shadows the keyframes property; a null list from the store skips the
            // loop.
            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    keyframe.PostDeserialise(_project, this);
                }
            }
        }

        /// <summary>
        /// After the base owners are set, the keyframe store's Owner is pointed at this track.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }
}
