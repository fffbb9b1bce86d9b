/*
 * Defines a parameter track whose keyframes are colour keyframes, stored and serialised as a
 * KeyframeStore under keyframes. PostDeserialise runs the base load step and then passes the
 * project and this track to every keyframe. SetIChangeableOwners makes this track the Owner of the
 * store after the base owners are set.
 */
#region USING

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

#endregion

namespace SolbeTec.ResourcesNOV23 {
    [DataContract]
    public class GMColourTrack : GMParameterTrack {
        public GMColourTrack() {
            name = "variable";
        }

        #region Serialisable Properties

        [DataMember]
        public KeyframeStore<ColourKeyframe> keyframes {
            get {
                return GetValue(mKeyframes);
            }
            set {
                // Always raises a change, even when the same store is assigned again.
                SetValueAndAlwaysThrowChange(value, ref mKeyframes);
            }
        }

        #endregion

        #region ResourceBase Overrides
        #endregion

        #region Private Fields

        /// <summary>
        /// Starts as an empty store, so a track that is not loaded from a file still has a store.
        /// </summary>
        private KeyframeStore<ColourKeyframe> mKeyframes = new KeyframeStore<ColourKeyframe>();

        #endregion

        public override void PostDeserialise(GMProject _project) {
            base.PostDeserialise(_project);

            // A null keyframe list is treated as having nothing to load.
            var ks = keyframes.GetKeyframes();
            if (ks != null) {
                foreach (var key in ks) {
                    key.PostDeserialise(_project, this);
                }
            }
        }

        protected override void SetIChangeableOwners() {
            base.SetIChangeableOwners();
            if (keyframes != null) keyframes.Owner = this;
        }
    }
}
