/*
 * Text track that keeps a store of AssetTextKeyframe values. After a load it runs the base step,
 * then lets each keyframe post-deserialise against this track, and then appends this track's
 * reference patch entries to its parent's list. SetIChangeableOwners makes the track the owner of
 * its keyframe store once the base owners are set.
 */
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class GMTextTrack : GMResourceTrack
    {
        public GMTextTrack()
        {
            name = "variable";
        }
        #region Serialised Properties

        [DataMember]
        public KeyframeStore<AssetTextKeyframe> keyframes
        {
            get
            {
                return GetValue(mKeyframes, "keyframes");
            }
            set
            {
                SetValueAndAlwaysThrowChange(value, ref mKeyframes, "keyframes");
            }
        }
        private KeyframeStore<AssetTextKeyframe> mKeyframes = new KeyframeStore<AssetTextKeyframe>();

        #endregion

        #region Methods

        override public void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            var list = keyframes.GetKeyframes();
            if (list != null)
            {
                foreach (IKeyframe key in list)
                {
                    key.PostDeserialise(_project, this);
                }
            }

            // Runs after the keyframe pass, so the parent receives this track's entries as they
            // stand at that point. It is skipped when there is no parent.
            parent?.m_refPatchList.AddRange(m_refPatchList);
        }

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
