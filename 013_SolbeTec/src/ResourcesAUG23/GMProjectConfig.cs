/*
 * Defines a named configuration node whose children are further configurations, forming a tree. In
 * the debugger it shows as its name followed by its children's summary.
 */
using System.Diagnostics;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    [DebuggerDisplay("{DebugBrowserSummary,nq}")]
    public class GMProjectConfig
    {
        [DataMember]
        public string name = "Default";

        [DataMember]
        public ResourceList<GMProjectConfig> children = new ResourceList<GMProjectConfig>();
        
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        internal string DebugBrowserSummary => name + ": " + children.DebugBrowserSummary;
    }
}
