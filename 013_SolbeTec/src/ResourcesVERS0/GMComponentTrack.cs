using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Adds no members; it exists as a distinct type in the track hierarchy.
    /// </summary>
    [DataContract]
    public class GMComponentTrack : GMBaseTrack
    {
    }
}
