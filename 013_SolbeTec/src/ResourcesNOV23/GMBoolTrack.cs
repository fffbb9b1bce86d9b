/*
 * Defines a parameter track whose keyframes are bool keyframes, held in a KeyframeStore that is
 * serialised as the keyframes member. After loading, PostDeserialise runs the base pass first and
 * then gives each stored keyframe the project and this track. SetIChangeableOwners sets the base
 * owners first and then makes this track the Owner of its keyframe store.
 */
#region USING

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

#endregion

namespace SolbeTec.ResourcesNOV23 {
    [DataContract]
    public class GMBoolTrack : GMParameterTrack {
        public GMBoolTrack() {
            name = "variable";
        }

        #region Serialisable Properties

        [DataMember]
        public KeyframeStore<BoolKeyframe> keyframes {
            get {
                return GetValue(mKeyframes);
            }
            set
                    {
                        // Uses the always-notifying setter, not the plain SetValueAndThrowChange
                        // used for simple values elsewhere.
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
        private KeyframeStore<BoolKeyframe> mKeyframes = new KeyframeStore<BoolKeyframe>();

        #endregion

        public override void PostDeserialise(GMProject _project) {
            base.PostDeserialise(_project);

            // If GetKeyframes returns null, there are no keyframes to fix up and the loop is
            // skipped.
            var ks = keyframes.GetKeyframes();
            if (ks != null) {
                foreach (var key in ks) {
                    key.PostDeserialise(_project, this);
                }
            }
        }

        protected override void SetIChangeableOwners() {
            base.SetIChangeableOwners();
            // The null check covers a store that was replaced with null through the setter.
            if (keyframes != null) keyframes.Owner = this;
        }
    }
}
