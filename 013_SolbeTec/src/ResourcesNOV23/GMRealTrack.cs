/*
 * Defines a parameter track whose keyframes are real-valued, serialised as a KeyframeStore under
 * keyframes. PostDeserialise runs the base load first. It then points each keyframe at the store's
 * Keyframes collection before that keyframe's own load step. SetIChangeableOwners makes this track
 * the Owner of the store.
 */
#region USING

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

#endregion

namespace SolbeTec.ResourcesNOV23 {
    [DataContract]
    public class GMRealTrack : GMParameterTrack {
        public GMRealTrack() {
            name = "variable";
        }

        #region Serialisable Properties

        [DataMember]
        public KeyframeStore<RealKeyframe> keyframes {
            get {
                return GetValue(mKeyframes);
            }
            set {
                SetValueAndAlwaysThrowChange(value, ref mKeyframes);
            }
        }

        #endregion

        #region ResourceBase Overrides
        #endregion

        #region Private Fields

        /// <summary>
        /// Starts as an empty store rather than null.
        /// </summary>
        private KeyframeStore<RealKeyframe> mKeyframes = new KeyframeStore<RealKeyframe>();

        #endregion

        public override void PostDeserialise(GMProject _project) {
            base.PostDeserialise(_project);

            IReadOnlyList<IKeyframe> kfs = keyframes.GetKeyframes();
            if (kfs != null) {
                foreach (var kf in kfs) {
                    // Unlike the bool and colour tracks, this track resets each keyframe's Owner
                    // to the collection that holds it before the keyframe loads.
                    kf.Owner = keyframes.Keyframes;
                    kf.PostDeserialise(_project, this);
                }
            }
        }

        protected override void SetIChangeableOwners() {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }
}
