/*
 * Data shapes for replies from the package service. UploadResponseData is a flat DataContract with
 * status, message, session, asset and signing fields. AssetVersionResponse mirrors a nested
 * document: data carries an id and a type, attributes with version details and timestamps, and
 * relationships pointing to the owning asset's data. ErrorResponse holds an array of errors, each
 * with a status, title, detail and code. Property names are lowercase so that they line up with
 * the JSON keys as written. Nothing in this file parses, sends or checks these objects.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace SolbeTec.Resources;

[DataContract]
internal class UploadResponseData
{
    [DataMember]
    public string? status { get; set; }

    [DataMember]
    public string? message { get; set; }

    [DataMember]
    public string? email { get; set; }

    [DataMember]
    public string? session { get; set; }

    [DataMember]
    public string? asset_id { get; set; }

    [DataMember]
    public string? version { get; set; }

    [DataMember]
    public string? url { get; set; }

    [DataMember]
    public string? signature { get; set; }

    [DataMember]
    public string? public_key { get; set; }
}

/// <summary>
/// The timestamps under attributes stay as plain strings and are not parsed into dates here.
/// </summary>
class AssetVersionResponse
{
    public Data data { get; set; }

    public class Data
    {
        public string? id { get; set; }
        public string? type { get; set; }
        public Attributes? attributes { get; set; }
        public Relationships? relationships { get; set; }

        public class Attributes
        {
            public string? version_number { get; set; }
            public string? changelist { get; set; }
            public string? created_at { get; set; }
            public string? updated_at { get; set; }
        }

        public class Relationships
        {
            public Asset? asset { get; set; }

            public class Asset
            {
                public AssetData? data { get; set; }

                public class AssetData
                {
                    public string? id { get; set; }
                    public string? type { get; set; }
                }
            }
        }
    }
}


/// <summary>
/// Every error carries its status as a string, not as a number.
/// </summary>
class ErrorResponse
{
    public Error[] errors { get; set; }

    public class Error
    {
        public string status { get; set; }
        public string title { get; set; }
        public string detail { get; set; }
        public string code { get; set; }
    }
}
