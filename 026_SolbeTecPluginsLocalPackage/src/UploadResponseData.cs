/*
 * Data contract for an upload response: status and message, account email and session, asset id,
 * version and url, and a signature with its public key. DataMember sets no names, so the keys
 * match the property names.
 */
using System.Runtime.Serialization;
using SolbeTec.User.Packaging;

namespace SolbeTec.Plugins.LocalPackage
{
    [DataContract]
    internal class UploadResponseData
    {
        [DataMember]
        public string status { get; set; }
        [DataMember]
        public string message { get; set; }
        [DataMember]
        public string email { get; set; }
        [DataMember]
        public string session { get; set; }
        [DataMember]
        public string asset_id { get; set; }
        [DataMember]
        public string version { get; set; }
        [DataMember]
        public string url { get; set; }
        [DataMember]
        public string signature { get; set; }
        [DataMember]
        public string public_key { get; set; }
    }
}
