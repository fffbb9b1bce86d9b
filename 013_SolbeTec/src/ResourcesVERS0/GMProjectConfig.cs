/*
 * A named configuration, "Default" unless set, whose children list nests further configurations
 * into a serialised tree.
 */
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
	[DataContract]
	[DebuggerDisplay("{DebugBrowserSummary,nq}")]
	public class GMProjectConfig
	{
		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		internal string DebugBrowserSummary => $"{name}: {children.DebugBrowserSummary}";
		
		[DataMember]
		public string							name		= "Default";
		[DataMember]
		public ResourceList<GMProjectConfig>	children	= new();
	}
}
