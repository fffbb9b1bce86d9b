/*
 * Holds a named tree of project configurations, where each node's name defaults to "Default" and
 * its children are configurations of the same type. It gives the debugger a one-line summary: the
 * name followed by the children's summary.
 */
#pragma warning disable CS0660
#pragma warning disable CS0661

namespace SolbeTec.ResourcesJUN23
{

[System.Runtime.Serialization.DataContract]
[System.Diagnostics.DebuggerDisplay("{DebugBrowserSummary,nq}")]
public class GMProjectConfig
{
	[System.Runtime.Serialization.DataMember] public string				name = "Default";
	[System.Runtime.Serialization.DataMember] public ResourceList<GMProjectConfig>	children = new ResourceList<GMProjectConfig>();
	
    //______ Internals __________________________________________________________
    
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
    internal string DebugBrowserSummary => name + ": " + children.DebugBrowserSummary;
} // class GMProjectConfig

} // namespace
