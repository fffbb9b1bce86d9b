/*
 * Base class for keyframed tracks; it sets their default name to "variable".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMParameterTrack : GMBaseTrack
    {
        public GMParameterTrack()
        {
            name = "variable";
        }
    }
}
