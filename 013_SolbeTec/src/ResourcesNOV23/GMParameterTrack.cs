/*
 * Serves as the shared base of the bool, colour and real keyframe tracks, and GMBaseTrack.tracks
 * sorts it first. It only sets the default name to "variable".
 */
#region USING

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

#endregion

namespace SolbeTec.ResourcesNOV23 {
    [DataContract]
    public class GMParameterTrack : GMBaseTrack {
        public GMParameterTrack() {
            name = "variable";
        }

        #region Serialisable Properties
        
        #endregion

        #region ResourceBase Overrides
        #endregion

        #region Private Fields

        #endregion
    }
}
