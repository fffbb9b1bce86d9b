/*
 * Holds one element of the start screen's JSON array; its snake_case property names are the keys
 * CarouselManager copies into each CarouselSlide.
 */
using System.Runtime.Serialization;

namespace SolbeTec.Plugins.StartScreen
{
    /// <summary>
    /// Response from Start Screen server
    /// </summary>
    [DataContract]
    public class CarouselResponse
    {
        [DataMember]
        public string image_url { get; set; }
        [DataMember]
        public string link { get; set; }
        [DataMember]
        public string subscription_type { get; set; }
        [DataMember]
        public string title { get; set; }
    }
}
