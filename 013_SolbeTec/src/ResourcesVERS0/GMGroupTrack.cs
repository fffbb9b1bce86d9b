using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Adds no members; it is the base for the mask and subject tracks.
    /// </summary>
    [DataContract]
    public class GMGroupTrack : GMComponentTrack
    {
    }
}
