/*
 * Describes one node of the room order tree. A node with a children list is a group and holds a
 * group name, and a node without one is a leaf holding a room. Only members that are not null are
 * serialised. Parent links are not serialised, so PostDeserialise must be called on the root to
 * rebuild them.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.Json23;
using SolbeTec.ResourcesNOV23.FastSerialisation;
using SolbeTec.Utilities;

namespace SolbeTec.ResourcesNOV23
{
    /// <summary>
    /// A node (leaf OR branch) for the room order container
    /// </summary>
    [DataContract, DebuggerDisplay("{DebugBrowserSummary,nq}")]
    public class GMRoomOrderNode
    {
        #region Debugger
		
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        internal string DebugBrowserSummary =>
	        DebugBrowser.Summary.Collection(this, (x) => x.name, (x) => x.children);
		
        #endregion

        private string mGroupName;

        [DataMember, JsonConverter(typeof(ResourceLinkConverter)), GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMRoom roomId { get; set; }

        [DataMember]
        public string groupName
        {
	        get { return mGroupName; }
	        set { mGroupName = value; }
        }

        [DataMember]
        public ResourceList<GMRoomOrderNode> children { get; set; }

        public GMRoomOrderNode parent { get; internal set; }

        /// <summary>
        /// Whether a node is a group depends only on children being non-null, so a group with an
        /// empty list still counts as a group.
        /// </summary>
        public bool IsGroupNode => children != null;

        /// <summary>
        /// For example, a group named "Levels" returns "Levels", and a leaf whose room is null
        /// returns null.
        /// </summary>
        public string name => IsGroupNode ? mGroupName : roomId?.name;

        /// <summary>
        /// Newtonsoft's ShouldSerialize&lt;member&gt; convention leaves these members out of the
        /// output when they are null.
        /// </summary>
        public bool ShouldSerializeroomId() => roomId != null;
        public bool ShouldSerializegroupName() => groupName != null;
        public bool ShouldSerializechildren() => children != null;

        public GMRoomOrderNode()
        {
        }

        public GMRoomOrderNode(string _groupName)
        {
	        mGroupName = _groupName;
	        children = new ResourceList<GMRoomOrderNode>();
        }

        public GMRoomOrderNode(GMRoom _room)
        {
	        roomId = _room;
        }

        internal void CollectRoomIds(List<GMRoom> _list)
        {
	        // The walk is depth-first, so a node's own room is added before any rooms from its
	        // children.
	        if (roomId != null) _list.Add(roomId);
	        if (children != null)
	        {
		        foreach (var child in children)
			        child.CollectRoomIds(_list);
	        }
        }

        public void CollectChildNodes(List<GMRoomOrderNode> _childNodes)
        {
	        // The walk is pre-order, so the list starts with this node and each parent comes
	        // before its descendants.
	        _childNodes.Add(this);
	        if (children != null)
	        {
		        foreach (var child in children)
			        child.CollectChildNodes(_childNodes);
	        }
        }

        internal void PostDeserialise(GMRoomOrderNode _parent = null)
        {
	        // The root receives the default null, and each child is given the node that iterates
	        // it.
	        parent = _parent;
	        if (children != null)
	        {
		        foreach (var child in children)
			        child.PostDeserialise(this);
	        }
        }
    }
}
