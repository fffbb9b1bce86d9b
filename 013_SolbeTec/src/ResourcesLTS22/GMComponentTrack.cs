/*
 * Intermediate track type with no members of its own, from which group and clip-mask tracks
 * derive.
 */
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    [DataContract]
    public class GMComponentTrack : GMBaseTrack
    {
        //Constructors
        #region Constructors
        public GMComponentTrack()
        {

        }
        #endregion
    }
}
