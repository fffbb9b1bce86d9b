/*
 * Data contract for an upload result, holding status and message, an email and session, the asset
 * id and version, a URL, and a signature with a public key, all as strings.
 */
using System.Runtime.Serialization;
namespace SolbeTec.ResourcesNOV23;
[DataContract]
class UploadResponseData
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
