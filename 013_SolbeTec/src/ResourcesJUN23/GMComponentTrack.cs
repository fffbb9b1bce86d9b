/*
 * Declares the component track and the group track that derives from it, with no added behaviour.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMComponentTrack : GMBaseTrack
    {
        public GMComponentTrack() { }
    }

    [DataContract]
    public class GMGroupTrack : GMComponentTrack
    {
        public GMGroupTrack() { }
    }
}
