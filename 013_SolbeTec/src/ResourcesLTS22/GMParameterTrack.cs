/*
 * Base for tracks that hold keyframed values; it sets their name to "variable". The base tracks
 * setter puts these tracks ahead of all other child tracks, sorted by name.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMParameterTrack : GMBaseTrack
    {
        //Serialised data
        #region Serialised Data
        #endregion

        //Constructors
        #region Constructors
        public GMParameterTrack()
        {
            name = "variable";
        }
        #endregion

        //Public Properties Accessors
        #region Public Properties

        #endregion
    }
}
