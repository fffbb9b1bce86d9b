/*
 * The shape of metadata.json, which CopyProjectFiles fills and serializes with Json.NET; the
 * lowercase property names become the JSON keys.
 */
using System.Runtime.Serialization;

namespace SolbeTec.Resources;

[DataContract]
class PackageMetaData
{
    public const string Filename = "metadata.json";

    [DataMember]
    public string? package_id { get; set; }
    [DataMember]
    public string? display_name { get; set; }
    [DataMember]
    public string? version { get; set; }
    [DataMember]
    public string? package_type { get; set; }
    [DataMember]
    public string? ide_version { get; set; }
}
