/*
 * Data contract for package metadata, stored under the name "metadata.json". DataMember sets no
 * names, so members such as package_id and ide_version serialize as written.
 */
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.LocalPackage
{
    [DataContract]
    internal class PackageMetaData
    {
        public const string Filename = "metadata.json";

        [DataMember]
        public string package_id { get; set; }
        [DataMember]
        public string display_name { get; set; }
        [DataMember]
        public string version { get; set; }
        [DataMember]
        public string package_type { get; set; }
        [DataMember]
        public string ide_version { get; set; }
    }
}
