/*
 * Builds the room order as a tree: a leaf node refers to one room, while a group node has a name
 * and a children list. roomId is written as a resource link through ResourceLinkConverter, and the
 * ShouldSerialize methods leave null members out of the JSON. parent is not a data member, so
 * after loading it stays null until PostDeserialise walks the tree from the root and sets it on
 * every node. CollectRoomIds and CollectChildNodes walk the same tree depth first, visiting each
 * node before its children.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using JsonConverterAttribute = Newtonsoft.Json.JsonConverterAttribute;

namespace SolbeTec.Resources
{
	[DataContract]
	[DebuggerDisplay("{DebugBrowserSummary,nq}")]
	public class GMRoomOrderNode
	{
		private string mGroupName;

		[DataMember]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCLibrary23.GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
		public GMRoom	roomId
		{
			get;
			set;
		}
		
		[DataMember]
		public string	groupName
		{
			get => mGroupName;
			set => mGroupName = value;
		}

		[DataMember]
		public ResourceList<GMRoomOrderNode>	children
		{
			get;
			set;
		}

		public GMRoomOrderNode					parent
		{
			get;
			internal set;
		}

		/// <summary>
		/// Group status depends only on a non-null children list; the parameterless constructor
		/// gives a leaf with no room.
		/// </summary>
		public bool IsGroupNode => children != null;
		
		/// <summary>
		/// A leaf with no room has a null name.
		/// </summary>
		public string name => !IsGroupNode ? roomId?.name : mGroupName;
		
		/// <summary>
		/// Newtonsoft calls these ShouldSerialize&lt;member&gt; methods by convention to decide
		/// whether to write each member.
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
			children = new();
		}

		public GMRoomOrderNode(GMRoom _room)
		{
			roomId = _room;
		}
		
		/// <summary>
		/// Appends rooms in pre-order, so a group listed before a leaf appears earlier in the
		/// result.
		/// </summary>
		internal void CollectRoomIds(List<GMRoom> _list)
		{
			if (roomId != null)
			{
				_list.Add(roomId);
			}

			if (children != null)
			{
				foreach (var c in children)
				{
					c.CollectRoomIds(_list);
				}
			}
		}

		/// <summary>
		/// Adds this node itself before its descendants, so calling it on the root lists every node
		/// with the root first.
		/// </summary>
		public void CollectChildNodes(List<GMRoomOrderNode> _childNodes)
		{
			_childNodes.Add(this);

			if (children != null)
			{
				foreach (var c in children)
				{
					c.CollectChildNodes(_childNodes);
				}
			}
		}

		/// <summary>
		/// Called on the root with no argument, which leaves the root's parent null.
		/// </summary>
		internal void PostDeserialise(GMRoomOrderNode _parent = null)
		{
			parent = _parent;

			if (children != null)
			{
				foreach (var c in children)
				{
					c.PostDeserialise(this);
				}
			}
		}
		
		[DebuggerBrowsable((DebuggerBrowsableState.RootHidden))]
		internal string DebugBrowserSummary => DebugBrowser.Summary.Collection(this, x => x.name, x => x.children);
	}
}
