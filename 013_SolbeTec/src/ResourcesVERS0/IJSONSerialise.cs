/*
 * Adds resource type and version strings to ISerialise; JsonProperty orders -10540 and -10539
 * write them ahead of properties with higher Order.
 */
using GMSCLibrary23;
using Newtonsoft.Json;

namespace SolbeTec.Resources
{
    public interface IJSONSerialise : ISerialise
    {
        [GMSCTypeTag]
        [JsonProperty(Order = -10540)]
        string resourceType { get; }

        [JsonProperty(Order = -10539)]
        string resourceVersion { get; }

        SerialiseVersion loadedVersion { get; set; }
    }
}
