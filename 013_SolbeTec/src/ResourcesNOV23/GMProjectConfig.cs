/*
 * Describes a serialisable tree of named project configurations, where each node's name defaults
 * to "Default" and holds a list of child configurations.
 */
using System.Diagnostics;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;
using SolbeTec.Json23;
using SolbeTec.ResourcesNOV23;
using SolbeTec.Utilities;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract, DebuggerDisplay("{DebugBrowserSummary,nq}")]
    public class GMProjectConfig
    {
	    #region Debugger
	    
	    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
	    internal string DebugBrowserSummary =>  $"{name}: " + children.DebugBrowserSummary;

	    #endregion
	    
        [DataMember] public string name = "Default";
        [DataMember] public ResourceList<GMProjectConfig> children = new ResourceList<GMProjectConfig>();
    }
}
