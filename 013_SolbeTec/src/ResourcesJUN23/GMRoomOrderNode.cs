/*
 * Models a room-order tree in which each node is either a leaf holding one room or a named group,
 * and a non-null child list is what marks a group. The ShouldSerialize methods keep null members
 * out of the JSON. The parent link is not serialised, so PostDeserialise rebuilds it by walking
 * down from the root. Two depth-first helpers flatten the tree into a list of rooms or a list of
 * nodes.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using SolbeTec.ResourcesJUN23.FastSerialisation;

#pragma warning disable CS0660
#pragma warning disable CS0661

namespace SolbeTec.ResourcesJUN23
{
using ResourceNode = GMRoomOrderNode;

[DataContract]
[DebuggerDisplay("{DebugBrowserSummary,nq}")]
public class GMRoomOrderNode
{
	[DataMember] [JsonConverter(typeof(ResourceLinkConverter))] [GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
	public GMRoom				roomId {get; set;}
	string						mGroupName;
	[DataMember]
	public string				groupName { get => mGroupName; set => mGroupName = value; }
	[DataMember]
	public ResourceList<GMRoomOrderNode>	children {get; set;}
	public bool ShouldSerializeroomId() => roomId != null;
	public bool ShouldSerializegroupName() => groupName != null;
	public bool ShouldSerializechildren() => children != null;
	
	// NOT SERIALISED.
	public ResourceNode		parent	{get; internal set;}
	
	// NOT SERIALISED.
	public bool				IsGroupNode => children != null;
	// NOT SERIALISED.
	public string			name => IsGroupNode ? mGroupName : roomId?.name;

	// ________________________________________________________________________________ /structors
	public GMRoomOrderNode()
	{
	}
	
	/// <summary>
	/// Creating the child list here is what makes the node a group; the room constructor leaves it
	/// null, so those nodes count as leaves.
	/// </summary>
	public GMRoomOrderNode(string _groupName)
	{
		mGroupName = _groupName;
		children = new ResourceList<GMRoomOrderNode>();
	}
	
	public GMRoomOrderNode(GMRoom _room)
	{
		roomId = _room;
	}

	// ________________________________________________________________________________ helpers
	internal void		CollectRoomIds(List<GMRoom> _list)
	{
		// Pre-order walk: for group G holding room A and a group H that holds room B, the list
		// gains A and then B, while groups built by the name constructor add nothing.
		if (roomId != null)
			_list.Add(roomId);
		if (children != null)
			foreach (var child in children)
				child.CollectRoomIds(_list);
	}
	
	/// <summary>(Internal Use ONLY. Creates a one-shot list of nodes that could be discarded by GC once taken over by ResourceList.)</summary>
	public void CollectChildNodes(List<GMRoomOrderNode> _childNodes)
	{
		// Adds this node before its descendants, so the same tree yields G, A, H, B, with the
		// starting node included.
		_childNodes.Add(this);
		if (children != null)
			foreach (var child in children)
				child.CollectChildNodes(_childNodes);
	}
	
	internal void		PostDeserialise(ResourceNode _parent = null)
	{
		// Called on the root with no argument, which leaves the root's parent null; each child
		// then receives this node as its parent.
		parent = _parent;
		
		if (children != null)
			foreach (var child in children)
				child.PostDeserialise(this);
	}
	
    //______ Internals __________________________________________________________
    
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
    internal string		DebugBrowserSummary => DebugBrowser.Summary.Collection(this, x => x.name, x => x.children);
} // class
} // namespace
