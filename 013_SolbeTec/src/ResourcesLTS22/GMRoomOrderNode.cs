/*
 * Stores the room order as a tree in which each node is either a leaf holding a room or a named
 * group holding children. The ShouldSerialize methods write out only the members that are set.
 * Parent links are not serialised, so PostDeserialise must run on the root after loading to
 * rebuild them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SolbeTec.ResourcesLTS22
{
	[System.Runtime.Serialization.DataContract]
	public class GMRoomOrderNode
	{
		[System.Runtime.Serialization.DataMember][JsonConverter(typeof(ResourceLinkConverter))] public GMRoom roomId { get; private set; }
		[System.Runtime.Serialization.DataMember] public string groupName { get { return mGroupName; } internal set { mGroupName = value; } }
		[System.Runtime.Serialization.DataMember] public ResourceList<GMRoomOrderNode> children { get; private set; }

		public GMRoomOrderNode parent { get; internal set; }

		/// <summary>
		/// A group with an empty child list still counts as a group, because only null children
		/// makes a leaf.
		/// </summary>
		public bool IsGroupNode { get { return children != null; } }
		public string name { get { return IsGroupNode ? mGroupName : roomId?.name; } }

		public bool ShouldSerializeroomId() => roomId != null;
		public bool ShouldSerializegroupName() => groupName != null;
		public bool ShouldSerializechildren() => children != null;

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
		
		internal void CollectRoomIds(List<GMRoom> _list)
		{
			if (roomId != null)
				_list.Add(roomId);

			if (children != null)
			{
				foreach (var child in children)
					child.CollectRoomIds(_list);
			}
		}

		/// <summary>
		/// Adds this node before its descendants, so the list is in depth-first pre-order with the
		/// starting node at index 0.
		/// </summary>
		public void CollectChildNodes(List<GMRoomOrderNode> _childNodes)
		{
			_childNodes.Add(this);

			if (children != null)
			{
				foreach (var child in children)
					child.CollectChildNodes(_childNodes);
			}
		}

		string mGroupName;

		/// <summary>
		/// Called with no argument on the root, which leaves the root's parent null.
		/// </summary>
		internal void PostDeserialise(GMRoomOrderNode _parent = null)
		{
			parent = _parent;

			if (children != null)
			{
				foreach (var child in children)
					child.PostDeserialise(this);
			}
		}
	}
}
