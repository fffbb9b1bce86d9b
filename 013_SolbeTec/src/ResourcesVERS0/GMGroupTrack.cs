using System.Runtime.Serialization;

namespace SolbeTec.ResourcesVERS0
{
    /// <summary>
    /// Adds no members; it is the base for the mask and subject tracks.
    /// </summary>
    [DataContract]
    public class GMGroupTrack : GMComponentTrack
    {
    }
}
