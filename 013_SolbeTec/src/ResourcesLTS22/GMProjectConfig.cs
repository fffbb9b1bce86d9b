/*
 * Serialisable tree of named configurations; each node has a name, "Default" unless set, and its
 * own child list.
 */
using System;

namespace SolbeTec.ResourcesLTS22
{
    [System.Runtime.Serialization.DataContract]
    public class GMProjectConfig
    {
        [System.Runtime.Serialization.DataMember]
        public String name = "Default";
        [System.Runtime.Serialization.DataMember]
        public ResourceList<GMProjectConfig> children = new ResourceList<GMProjectConfig>();
    }
}
