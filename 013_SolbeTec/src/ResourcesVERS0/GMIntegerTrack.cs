/*
 * Defines the parameter-track base and the real and string tracks built on it. Each keyed track
 * owns a KeyframeStore. After loading, it points every keyframe's Owner at the store's Keyframes
 * collection and then lets the keyframe finish its own load with this track as context.
 * SetIChangeableOwners makes the track the owner of that store.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMParameterTrack : GMBaseTrack
    {
        /// <summary>
        /// Every parameter track starts with the default name variable, and the subclasses below
        /// assign it again.
        /// </summary>
        public GMParameterTrack()
        {
            name = "variable";
        }
    }

    [DataContract]
    public class GMRealTrack : GMParameterTrack
    {
        private KeyframeStore<RealKeyframe> mKeyframes = new KeyframeStore<RealKeyframe>();
        [DataMember]
        public KeyframeStore<RealKeyframe> keyframes
        {
            get => GetValue(mKeyframes);
            set => SetValueAndAlwaysThrowChange(value, ref mKeyframes);
        }

        public GMRealTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // This local shadows the keyframes property, which is why the store is reached through
            // this.keyframes inside the loop.
            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    // Owner is assigned first, so it is already set when the keyframe's
                    // PostDeserialise runs.
                    keyframe.Owner = this.keyframes.Keyframes;
                    keyframe.PostDeserialise(_project, this);
                }
            }
        }

        /// <summary>
        /// After the base owners are set, the store's Owner becomes this track.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }

    [DataContract]
    public class GMStringTrack : GMParameterTrack
    {
        private KeyframeStore<StringKeyframe> mKeyframes = new KeyframeStore<StringKeyframe>();
        [DataMember]
        public KeyframeStore<StringKeyframe> keyframes { get => GetValue(mKeyframes); set => SetValueAndAlwaysThrowChange(value, ref mKeyframes); }

        public GMStringTrack()
        {
            name = "variable";
        }

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            IReadOnlyList<IKeyframe> keyframes = this.keyframes.GetKeyframes();

            if (keyframes != null)
            {
                foreach (var keyframe in keyframes)
                {
                    // As with the real track, the keyframe's Owner is set to the store's
                    // collection before it finishes loading.
                    keyframe.Owner = this.keyframes.Keyframes;
                    keyframe.PostDeserialise(_project, this);
                }
            }
        }

        protected override void SetIChangeableOwners()
        {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }
}
