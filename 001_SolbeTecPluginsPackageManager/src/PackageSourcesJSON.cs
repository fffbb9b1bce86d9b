/*
 * Holds a serialisable list of package sources tagged with a format version; the parameterless
 * constructor starts at version 1.0.0 with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace SolbeTec.Plugins.PackageManager
{
    [DataContract]
    internal class PackageSourcesJSON
    {
        [DataMember] public Version SerialiseVersion { get; set; } = new Version("1.0.0");

        [DataMember] public List<PackageSource> Sources { get; set; } = new List<PackageSource>();

        public PackageSourcesJSON()
        {
        }

        public PackageSourcesJSON(List<PackageSource> _sourceList)
        {
            // Stores the caller's list itself, so the caller's later edits appear here, and a null
            // argument is kept as null.
            Sources = _sourceList;
        }
    }

}
