/*
 * Data-contract types for serialization: one holds a list of uint arrays, the other a generic
 * change set of int-keyed additions, int-to-Guid deletions, a Guid ordering and a checksum string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.MVC
{
    [DataContract]
    public class AutoTileData
    {
        [DataMember]
        public List<uint[]> AutoTileDataSets;
    }
    [DataContract]
    public class IListChanges<T>
    {
        [DataMember]
        public Dictionary<int, T> Additions { get; set; }

        [DataMember]
        public Dictionary<int, Guid> Deletions { get; set; }

        [DataMember]
        public List<Guid> Ordering { get; set; }

        [DataMember]
        public string Checksum { get; set; }

        /// <summary>
        /// Starts each collection and the checksum empty, so a newly built instance can be filled
        /// without null checks.
        /// </summary>
        public IListChanges()
        {
            Additions = new();
            Deletions = new();
            Ordering = new();
            Checksum = string.Empty;
        }

    }
}
