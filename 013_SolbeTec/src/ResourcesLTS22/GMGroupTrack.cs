/*
 * Component track with no added members; the clip-mask mask and subject types derive from it.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMGroupTrack : GMComponentTrack
    {
        //Constructors
        #region Constructors
        public GMGroupTrack()
        {
        }
        #endregion

        #region Serialiser

        #endregion
    }
}
