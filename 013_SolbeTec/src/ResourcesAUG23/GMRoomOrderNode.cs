/*
 * Defines one node of a room ordering tree. A node is either a room leaf or a named group that
 * holds child nodes. The recursive methods walk the tree depth-first in pre-order. The parent link
 * is not a data member, so PostDeserialise must run on the root after loading to restore parent
 * links down the tree.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.ResourcesAUG23.DebugBrowser;
using SolbeTec.ResourcesAUG23.FastSerialisation;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    [DebuggerDisplay("{DebugBrowserSummary,nq}")]
    public class GMRoomOrderNode
    {
        [DataMember, JsonConverter(typeof(ResourceLinkConverter)), GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        public GMRoom roomId { get; set; }

        private string mGroupName;
        [DataMember]
        public string groupName { get => mGroupName; set => mGroupName = value; }

		[DataMember]
        public ResourceList<GMRoomOrderNode> children { get; set; }
        public GMRoomOrderNode parent { get; internal set; }   
        
        /// <summary>
        /// A node is a group whenever its child list exists, even when that list is empty.
        /// </summary>
        public bool IsGroupNode => children != null;
        /// <summary>
        /// A room node with no room gives a null name.
        /// </summary>
        public string name => IsGroupNode ? mGroupName : roomId?.name;



        // Conditional serialisation methods for serialiser. Allows us to avoid writing
        // null symbolic links for child nodes.
        public bool ShouldSerializeroomId() => roomId != null;
        public bool ShouldSerializegroupName() => groupName != null;
        public bool ShouldSerializechildren() => children != null;


        /// <summary>
        /// Children stay null here, so a node built this way counts as a room leaf unless children
        /// are set later.
        /// </summary>
        public GMRoomOrderNode() { }
        public GMRoomOrderNode(string _groupName)
        {
            mGroupName = _groupName;
            children = new ResourceList<GMRoomOrderNode>();
        }
        public GMRoomOrderNode(GMRoom _room)
        {
            roomId = _room;
        }
        
        /// <summary>
        /// Any node with a room is added, including a group node that also has one, and parents
        /// come before their descendants.
        /// </summary>
        internal void CollectRoomIds(List<GMRoom> _list)
        {
            if (roomId != null)
                _list.Add(roomId);
            if (children != null)
                foreach (GMRoomOrderNode child in children)
                    child.CollectRoomIds(_list);
        }

        public void CollectChildNodes(List<GMRoomOrderNode> _childNodes)
        {
            // The starting node itself is the first entry, so a lone leaf yields a list of one.
            _childNodes.Add(this);
            if (children != null)
                foreach (GMRoomOrderNode child in children)
                    child.CollectChildNodes(_childNodes);
        }

        internal void PostDeserialise(GMRoomOrderNode _parent = null)
        {
            // Callers pass nothing for the root, which leaves its parent null; each child gets the
            // node that holds it.
            parent = _parent;
            if (children != null)
                foreach (GMRoomOrderNode child in children)
                    child.PostDeserialise(this);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        internal string DebugBrowserSummary => Summary.Collection(this, x => x.name, x => x.children);
    }
}
