/*
 * Models an editor room that owns layers, views, an instance creation order and three settings
 * objects, and can inherit most of these from a parent room. Assigning parentRoom strips the old
 * inheritance and points the settings objects and views at the new parent. It moves the "layers"
 * change callback to that parent and, for an active room, switches every inherit flag on through
 * InheritFrom. UpdateInheritedLayers rebuilds the layer list by matching child layers to parent
 * layers by name. ShouldBreakLayerInheritance and InheritanceLayersDiffer check whether the
 * inherited block still mirrors the parent. The room also serves as a container for its layers and
 * lists creation-code documents for itself and for instances that have code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GMSCLibrary23;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using SolbeTec.GMS23;
using SolbeTec.GMS23.Jobs;
using SolbeTec.GUI23;
using SolbeTec.ResourcesNOV23.FastSerialisation;

namespace SolbeTec.ResourcesNOV23
{
	[InspectableClass]
	[System.Runtime.Serialization.DataContract]
	public class GMRoom : ResourceBase, IResourceContainer, IProvideText
	{
		private bool mIsDnd;

		[System.Runtime.Serialization.DataMember]
		public bool isDnd
		{
			get
			{
				return Changeable.GetValue(this.mIsDnd);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref this.mIsDnd, this, "isDnd", true);
			}
		}
		/// <summary>
		/// The default volume for all _gms_sounds in this room.
		/// </summary>
		private float mVolume = 1f;
		/// <summary>
		/// The default volume for all _gms_sounds in this room.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public float volume
		{
			get
			{
				return Changeable.GetValue(this.mVolume);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref this.mVolume, this, "volume", true);
			}
		}
		
		/// <summary>
		/// The parent of the room, if any
		/// </summary>
		private GMRoom mParentRoom = null;
		/// <summary>
		/// The parent of the room, if any
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[JsonConverter( typeof(ResourceLinkConverter) )]
		[GMSCSymbolicLink( typeof(ResourceSymbolicLink) )]
		public GMRoom parentRoom
		{
			get
			{
				return Changeable.GetValue(this.mParentRoom);
			}
			set
			{
				var oldParent = mParentRoom;
				// False while the project is loading or converting, so a deserialised parentRoom
				// never strips or re-applies inheritance; only live edits do.
				bool parentChanged = value != mParentRoom && !ProjectInfo.IsLoading && !ProjectInfo.Converting;
				// Old inheritance is removed only when a previous parent existed and the room is
				// active or destroyed.
				if ( parentChanged && mParentRoom != null )
				{
					if ( State == ResourceState.Active || State == ResourceState.Destroyed )
					{
						RemoveInheritance();
					}
				}
				
				// The reference is swapped before UpdateInheritance because that method reads
				// parentRoom; with a null parent it does nothing.
				this.UpdateResourceReference(value, ref mParentRoom, "parentRoom");
				
				UpdateInheritance();
				
				// Moves the "layers" change callback from the old parent to the current one, so
				// ParentRoomLayersChanged only hears about the room now inherited from.
				SetReferencedResourceListener(oldParent, mParentRoom, ParentRoomLayersChanged, "layers");

				if ( parentChanged && State == ResourceState.Active )
				{
					// Forcing false first makes InheritFrom's assignment of true a real change, so
					// the inheritLayers setter rebuilds the layers against the new parent.
					inheritLayers = false;
					if ( mParentRoom != null )
					{
						InheritFrom(mParentRoom);
					}
				}
			}
		}

		/// <summary>
		/// Reacts to parent change notifications while layer inheritance is on. If the parent room
		/// itself reports a change and the child no longer mirrors it, the whole inherited layer
		/// set is rebuilt. If a parent layer reports, the child layer linked to it is found and its
		/// sublayers are rebuilt when it inherits them and they no longer match.
		/// </summary>
		private void ParentRoomLayersChanged(object _sender, string _property)
		{
			if ( inheritLayers && IsActive )
			{
				if ( _sender is GMRoom room )
				{
					if ( ShouldBreakLayerInheritance() )
					{
						UpdateInheritedLayers(mInheritLayers, false);
					}
				}
				else if ( _sender is GMRLayer layerSender )
				{
					GMRLayer? childLayer = null;
					// Returning false ends the traversal at the first layer linked to the sender.
					TraverseLayers(_layer =>
					{
						if ( _layer.inheritedLayer == layerSender )
						{
							childLayer = _layer;
							return false;
						}
						
						return true;
					});

					if ( childLayer != null && childLayer.isInheritingSubLayers && childLayer.ShouldBreakLayerInheritance() )
					{
						childLayer.UpdateInheritedLayers(true, false);
					}
				}
			}
		}

		/// <summary>
		/// Visits each top-level layer through that layer's own TraverseLayers and stops the whole
		/// walk as soon as one returns false.
		/// </summary>
		internal void TraverseLayers( Func<GMRLayer, bool> _func )
		{
			if ( mLayers != null )
			{
				foreach( var layer in mLayers )
				{
					if ( !layer.TraverseLayers(_func) )
					{
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// List of views to show at this room. Size of this list should match the setting set in GM.
		/// </summary>
		private ResourceList<GMRView> mViews = new();
		/// <summary>
		/// List of views to show at this room. Size of this list should match the setting set in GM.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[Inspectable("", null, 127, CustomLayout = "Inspector_RoomViewList", Category = "RoomProperties_Views", AllowCoalesce = false, Order = 250)]
		public ResourceList<GMRView> views
		{
			get
			{
				return Changeable.GetValue(this.mViews);
			}
			set
			{
				Changeable.SetValueAndAlwaysThrowChangeIn(value, ref this.mViews, this, "views", true);
			}
		}

		/// <summary>
		/// A list of Layers in this room. In the newer format, assets are also stored in layers.
		/// </summary>
		private ResourceList<GMRLayer> mLayers = new();
		/// <summary>
		/// A list of Layers in this room. In the newer format, assets are also stored in layers.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public ResourceList<GMRLayer> layers {
			get
			{
				return Changeable.GetValue(this.mLayers);
			}
			set
			{
				if (value != null)
				{
					// Each incoming layer is parented to this room before the assignment raises
					// its change notification.
					foreach (GMRLayer layer in value)
					{
						layer.parent = this;
					}
				}
				Changeable.SetValueAndAlwaysThrowChangeIn(value, ref this.mLayers, this, "layers", true);

				// A direct assignment that leaves the layers out of step with the parent turns
				// inheritance off. During UpdateInheritedLayers the guard flag makes the check
				// return false, so the rebuild's own assignment keeps inheritance on.
				if ( ResourceState.Active == State && inheritLayers && ShouldBreakLayerInheritance() )
				{
					inheritLayers = false;
				}
			}

		}
		
		/// <summary>
		/// The room's creation code file.
		/// </summary>
		private string mCreationCodeFile = "";

		private bool mInheritLayers = false;
		
		[System.Runtime.Serialization.DataMember]
		public bool inheritLayers
		{
			get
			{
				return Changeable.GetValue( mInheritLayers );
			}
			set
			{
				var oldInheritLayers = mInheritLayers;
				Changeable.SetValueAndThrowChangeIn(value, ref this.mInheritLayers, this, "inheritLayers", true);
				
				// Only a real change outside loading triggers a rebuild; loaded rooms rebuild in
				// PostDeserialise. Passing true also sets inheritLayerSettings on matched layers.
				if ( !ProjectInfo.IsLoading && mInheritLayers != oldInheritLayers )
				{
					UpdateInheritedLayers(value, true);
				}
			}

		}

		/// <summary>
		/// The room's creation code file.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string creationCodeFile
		{
			get
			{
				// While inheriting code, the getter walks up the parent chain and ignores the
				// local field. A value set meanwhile is stored but only shows once inheritCode is
				// off.
				if ( !inheritCode || parentRoom == null )
				{
					return Changeable.GetValue(this.mCreationCodeFile);
				}
				else
				{
					return parentRoom.creationCodeFile;
				}
			}
			set
			{
				// The value is normalised by FileIO.ResourceReferencePath before being stored.
				Changeable.SetValueAndThrowChangeIn(FileIO.ResourceReferencePath(value), ref this.mCreationCodeFile, this, "creationCodeFile", true);
			}
		}

		/// <summary>
		/// Determines if this room inherits creation code from parent.
		/// </summary>
		private bool mInheritCode;
		
		/// <summary>
		/// Determines if this room inherits creation code from parent.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[Inspectable("", null, 174, CustomLayout = "Inspector_RoomCCButton", Category = "RoomProperties_Settings", AllowCoalesce = false, Order = 150)]
		public bool inheritCode
		{
			get
			{
				return Changeable.GetValue(this.mInheritCode);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref this.mInheritCode, this, "inheritCode", true);
			}
		}

		IReadOnlyList<DocumentLink> IProvideText.DocumentLinks
		{
			get
			{
				// The capacity is only a size hint; the room document comes first, then one link
				// per instance that has creation code.
				var	documents = new List<DocumentLink>(1 + instanceCreationOrder.Count);

				documents.Add(new DocumentLink(this,
				                               creationCodeFile,
				                               "DocumentWindow2_Title_RoomCreationCode",
				                               isDnd: isDnd,
				                               typeIconXaml: "[\"asset_type_icon_font\", \"AT_icon_room\"]"));

				foreach( GMRInstance inst in AllInstances() )
				{
					if (inst.hasCreationCode)
					{
						// Resolves through the parent chain when inheritCode is on.
						string instPath = GetInstanceCreationCodePath(inst);
						documents.Add(new DocumentLink(inst,
						                               instPath,
						                               "DocumentWindow2_Title_RoomInstanceCreationCode",
						                               inst.ObjectResource?.name + " : " + inst.name,
						                               inst.isDnd,
						                               typeIconXaml: "[\"asset_type_icon_font\", \"AT_icon_objects\"]"));
					}
				}

				return documents;
			}
		}

		string IProvideText.CreateNewDocumentCommand => "gmroom_create_new_document";
		string IProvideText.DeleteDocumentCommand => "gmroom_delete_document";
		string IProvideText.DocumentContextMenuCommand => null;
		string IProvideText.DocumentLinksSourceProperty => nameof(instanceCreationOrder);

		/// <summary>
		/// A list of all the instance IDs (references to instances in the instances array) in the order they were created on the room base.
		/// </summary>
		private ResourceList<GMRInstance> mInstanceCreationOrder = new();
		
		/// <summary>
		/// A list of all the instance IDs (references to instances in the instances array) in the order they were created on the room base.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		[UndoDisable]
		[CanInherit]
		[JsonConverter( typeof(ResourceLinkListConverter<GMRInstance>) )]
		[GMSCSymbolicLink( typeof(List<ResourceSymbolicLink>) )]
		public ResourceList<GMRInstance> instanceCreationOrder
		{
			get
			{
				return Changeable.GetValue(this.mInstanceCreationOrder);
			}
			set
			{
				Changeable.SetValueAndAlwaysThrowChangeIn(value, ref this.mInstanceCreationOrder, this, "instanceCreationOrder", true);
			}
		}

		private bool mInheritCreationOrder;
		
		[System.Runtime.Serialization.DataMember]
		public bool inheritCreationOrder
		{
			get
			{
				return Changeable.GetValue(this.mInheritCreationOrder);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref this.mInheritCreationOrder, this, "inheritCreationOrder", true);
			}
		}

		private GMSequence mSequence = null;

		[System.Runtime.Serialization.DataMember]
		[InspectableIgnore]
		[CanInherit]
		[JsonConverter( typeof(ResourceLinkConverter) )]
		[GMSCSymbolicLink( typeof(ResourceSymbolicLink) )]
		public GMSequence sequenceId
		{
			get
			{
				return Changeable.GetValue(this.mSequence);
			}
			set
			{
				this.UpdateResourceReference(value, ref mSequence, "sequenceId");
			}
		}

		/// <summary>
		/// Additional settings for this room
		/// </summary>
		private GMRoomSettings mRoomSettings = new GMRoomSettings();
		/// <summary>
		/// Additional settings for this room
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public GMRoomSettings roomSettings
		{
			get
			{
				return Changeable.GetValue(this.mRoomSettings);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref this.mRoomSettings, this, "roomSettings", true);
			}
		}

		/// <summary>
		/// Additional settings specifying how the view in and around this room will be shown.
		/// </summary>
		private GMRoomViewSettings mViewSettings = new GMRoomViewSettings();
		/// <summary>
		/// Additional settings specifying how the view in and around this room will be shown.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public GMRoomViewSettings viewSettings
		{
			get
			{
				return Changeable.GetValue(this.mViewSettings);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref this.mViewSettings, this, "viewSettings", true);
			}
		}

		/// <summary>
		/// Additional settings to allow control of GMPhysicsWorld for physics based objects in the game.
		/// </summary>
		private GMRoomPhysicsSettings mPhysicsSettings = new GMRoomPhysicsSettings();
		/// <summary>
		/// Additional settings to allow control of GMPhysicsWorld for physics based objects in the game.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public GMRoomPhysicsSettings physicsSettings
		{
			get
			{
				return Changeable.GetValue(this.mPhysicsSettings);
			}
			set
			{
				Changeable.SetValueAndThrowChangeIn(value, ref this.mPhysicsSettings, this, "physicsSettings", true);
			}
		}
		
		/// <summary>
		/// True only while InheritFrom runs, so other code can tell flag changes made by it from
		/// user edits.
		/// </summary>
		public bool ProcessingInheritFrom {get; private set;}
		
		/// <summary>
		/// Turns on every inherit flag for the room, its layers, views and settings. inheritLayers
		/// is set before the layer loop, so that loop also covers layers just duplicated from the
		/// parent.
		/// </summary>
		private void InheritFrom( GMRoom _parentRoom )
		{
			GMRoom	parent = _parentRoom;
			
			if (parent == null)
			{
				return;
			}
			
			ProcessingInheritFrom = true;

			inheritCode = true;
			inheritCreationOrder = true;
			inheritLayers = true;
			
			UpdateInheritance();
			
			foreach ( GMRLayer layer in layers )
			{
				layer.InheritAll(true);
			}
			
			foreach ( GMRView view in views )
			{
				view.inherit = true;
			}
			
			roomSettings.inheritRoomSettings = true;
			viewSettings.inheritViewSettings = true;
			physicsSettings.inheritPhysicsSettings = true;
			
			ProcessingInheritFrom = false;
		}

		private bool m_updatingInheritedLayers = false;

		/// <summary>
		/// Rebuilds the layer list against the parent. Example: parent [A,B], child [X,A]. A
		/// matches by name and links to the parent's A. B has no match, so with _inherit true a
		/// copy of the parent's B is added. X is left over and goes to the front, giving [X,A,B].
		/// With _inherit false, matched layers lose their link and unmatched parent layers are
		/// skipped.
		/// </summary>
		private void UpdateInheritedLayers( bool _inherit, bool _inheritLayerSettings )
		{
			GMRoom parentRoom = this.parentRoom;
			if ( parentRoom == null )
			{
				return;
			}

			// Stops ShouldBreakLayerInheritance from cancelling inheritance when the layers setter
			// fires at the end.
			m_updatingInheritedLayers = true;

			ResourceList<GMRLayer> newLayers = new ResourceList<GMRLayer>();
			ResourceList<GMRLayer> invertedLayers = new ResourceList<GMRLayer>(parentRoom.layers.ToList());
			ResourceList<GMRLayer> remainingLayers = new ResourceList<GMRLayer>(layers.ToList());

			foreach ( GMRLayer iLayer in invertedLayers )
			{
				// Matching is by name only; with duplicate child names Find takes the first, and
				// the others stay in remainingLayers.
				GMRLayer existingLayer = remainingLayers.Find(x => x.name == iLayer.name);
				if ( existingLayer != null )
				{
					existingLayer.inheritedLayer = _inherit ? iLayer : null;
					
					if ( _inheritLayerSettings )
					{
						existingLayer.inheritLayerSettings = _inherit;
					}

					remainingLayers.Remove(existingLayer);
					if ( existingLayer.inheritSubLayers )
					{
						existingLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
					}
				}
				else if ( !_inherit )
				{
					continue;
				}
				else
				{
					// PostDuplicate is deferred. PostDeserialise runs here only outside loading,
					// because GMRoom.PostDeserialise visits every layer after the rebuild during a
					// load.
					existingLayer =
						iLayer.Duplicate(_deferPostDuplicate: true) as GMRLayer;

					existingLayer.name = iLayer.name;
					existingLayer.parent = this;
					existingLayer.inheritedLayer = iLayer;
					existingLayer.OwnerRoom = this;

					existingLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);

					if ( !ProjectInfo.IsLoading )
					{
						existingLayer.PostDeserialise(project);
						existingLayer.inheritLayerSettings = _inherit;
					}
				}
				
				newLayers.Add(existingLayer);
			}
			
			// Walking backwards while inserting at index 0 keeps the child-only layers in their
			// original relative order, ahead of the inherited block.
			for ( int i = remainingLayers.Count - 1; i >= 0; i-- )
			{
				GMRLayer remainingLayer = remainingLayers[i];
				remainingLayer.inheritLayerSettings = false;
				newLayers.Insert(0, remainingLayer);
			}
			
			layers = newLayers;
			m_updatingInheritedLayers = false;
		}

		internal bool ShouldBreakLayerInheritance()
		{
			if ( m_updatingInheritedLayers )
			{
				return false;
			}

			GMRoom parentRoom = this.parentRoom;
			if( parentRoom == null )
			{
				return false;
			}
			
			return InheritanceLayersDiffer(parentRoom.layers, layers);
		}

		/// <summary>
		/// Expects the child to hold zero or more non-inherited layers, then a contiguous tail that
		/// links to the parent's layers in order. Example: parent [P0,P1] and child [C, →P0, →P1]
		/// give offset 1, tail length 2, matching links: false. Child [→P0, C, →P1] gives offset 0,
		/// and 2 ≠ 3: true. Empty parent and no inherited layers: false.
		/// </summary>
		internal static bool InheritanceLayersDiffer( ResourceList<GMRLayer> _parentLayers, ResourceList<GMRLayer> _childLayers )
		{
			int childLayerCount = _childLayers.Count;
			int parentLayerCount = _parentLayers.Count;

			int offset = -1;
			for ( int i = 0; i < childLayerCount; i++ )
			{
				GMRLayer childLayer = _childLayers[i];
				if ( childLayer.inheritedLayer == null )
				{
					if ( offset >= 0 )
					{
						return true;
					}
				}
				else
				{
					if ( offset < 0 )
					{
						offset = i;
						// The inherited tail must be exactly as long as the parent's layer list.
						if ( parentLayerCount != childLayerCount - offset )
						{
							return true;
						}
					}

					int parentLayerIndex = i - offset;
					if ( parentLayerIndex >= 0 && parentLayerIndex < _parentLayers.Count && _parentLayers[parentLayerIndex] != childLayer.inheritedLayer )
					{
						return true;
					}
				}
			}

			if ( (offset < 0) && (parentLayerCount > 0) ) return true; //No inherited layers although the parent has layers

			return false;
		}

		public override string GetPath( string _name = null )
		{
			// A null name gives just ".yy".
			return ( _name ?? name ?? string.Empty ) + ".yy";
		}

		public override string GetDirectory( string _name = null )
		{
			return FileIO.PathCombine("rooms", _name ?? name ?? string.Empty);
		}

		/// <summary>
		/// Follows the parent chain while code is inherited; otherwise it is the fixed room
		/// creation-code file name.
		/// </summary>
		public string GetCreationCodePath( string _name = null )
		{
			if ( inheritCode && parentRoom != null )
			{
				return parentRoom?.GetCreationCodePath(_name);
			}
			else
			{
				return "RoomCreationCode.gml";
			}
		}

		public string GetInstanceCreationCodePath( GMRInstance _inst, string _roomName = null )
		{
			if ( inheritCode && parentRoom != null )
			{
				return parentRoom?.GetInstanceCreationCodePath( _inst, _roomName );
			}
			else
			{
				return _inst.GetCodePath();
			}
		}

		/// <summary>
		/// The resource file comes first. The room code path is added only if creationCodeFile is
		/// non-blank, and instance paths only for instances with code, all joined to this room's
		/// directory.
		/// </summary>
		public override List<string> GetAllFilePaths()
		{
			var	filepaths = new List<string>() { path };
			if (!string.IsNullOrWhiteSpace(creationCodeFile))
			{
				filepaths.Add(FileIO.PathCombine(GetDirectory(), GetCreationCodePath()));
			}
			foreach (var inst in mInstanceCreationOrder)
			{
				if (inst.hasCreationCode)
				{
					filepaths.Add(FileIO.PathCombine(GetDirectory(), GetInstanceCreationCodePath(inst)));
				}
			}
			return filepaths;
		}

		public override void PostDeserialise( GMProject _project )
		{
			base.PostDeserialise(_project);
			
			// The inherited-layer rebuild that the inheritLayers setter skips during loading is
			// done here, before the layer fix-up loop. That way duplicated parent layers also get
			// parent, OwnerRoom and PostDeserialise.
			if ( inheritLayers )
			{
				UpdateInheritedLayers(inheritLayers, false);
			}

			foreach( var layer in layers )
			{
				layer.parent = this;
				layer.OwnerRoom = this;
				layer.PostDeserialise(_project);
			}

			// Settings are tied to the parent only after layers are restored.
			UpdateInheritance();
			RemoveBadReferences();
		}

		public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
		{
			// Duplicate yourself
			ResourceBase dup = base.Duplicate(true);
			GMRoom room = dup as GMRoom;

			// Give instance new Creation ID
			GMProject project = this.project;
			var layerItems = room.AllAssets().Concat<GMRItem>(room.AllInstances());
			foreach( GMRItem item in layerItems )
			{
				// Make instance names unique
				int count = 1;
				// Each asset and instance gets a numeric suffix starting at 1, raised until
				// FindResourceByName finds nothing. For example, "inst" becomes "inst_1" if that
				// name is free. With no project, the first candidate is taken.
				string baseName = item.name + "_";
				string checkName = baseName + count.ToString();
				while ( project?.FindResourceByName(checkName) != null )
				{
					checkName = baseName + (count++).ToString();
				}

				// Assign new name
				item.name = checkName;
			}

			if ( !_deferPostDuplicate )
			{
				dup.PostDuplicate(this);
			}

			// Return result
			return dup;
		}

		public IEnumerable<GMRInstance> AllInstances()
		{
			// Covers instance layers at any depth, in the pre-order given by AllLayers.
			return AllLayers().Select(_layer => _layer as GMRInstanceLayer).Where(_layer => _layer != null).SelectMany(_layer => _layer.instances);
		}

		public IEnumerable<GMRItem> AllAssets()
		{
			return AllLayers().Select(_layer => _layer as GMRAssetLayer).Where(_layer => _layer != null).SelectMany(_layer => _layer.assets);
		}

		public List<GMRLayer> AllLayers()
		{
			return RetrieveAllSubLayers(layers);
		}

		/// <summary>
		/// Pre-order flattening: each layer comes before its own sublayers.
		/// </summary>
		private static List<GMRLayer> RetrieveAllSubLayers(IReadOnlyList<GMRLayer> _layers)
		{
			List<GMRLayer> result = new List<GMRLayer>();
			foreach (GMRLayer layer in _layers)
			{
				result.Add(layer);
				result.AddRange(RetrieveAllSubLayers(layer.layers));
			}
			return result;
		}

		/// <summary>
		/// Makes this room the Owner of the settings objects and lists, so their change and undo
		/// calls bubble up to it. Each view's Owner is the views list, not the room.
		/// </summary>
		protected override void SetIChangeableOwners()
		{
			if (roomSettings != null)
			{
				roomSettings.Owner = this;
			}
			if (viewSettings != null)
			{
				viewSettings.Owner = this;
			}
			if (physicsSettings != null)
			{
				physicsSettings.Owner = this;
			}
			if (layers != null)
			{
				layers.Owner = this;
			}
			if (views != null )
			{
				views.Owner = this;
				foreach (GMRView view in views)
				{
					view.Owner = views;
				}
			}
			if (instanceCreationOrder != null)
			{
				instanceCreationOrder.Owner = this;
			}
		}
		
		/// <summary>
		/// Views are paired with the parent's views by index, so the parent needs at least as many
		/// views as this room.
		/// </summary>
		private void UpdateInheritance()
		{
			if ( parentRoom != null )
			{
				roomSettings.inheritedRoom = parentRoom;
				viewSettings.inheritedRoom = parentRoom;
				physicsSettings.inheritedRoom = parentRoom;
				for ( int i = 0; i < views.Count; ++i )
				{
					views[i].inheritedSettings = parentRoom.views[i];
				}
			}
		}
		
		private void RemoveInheritance()
		{
			// BreakInheritance runs before inheritedRoom is cleared: for physics settings it
			// copies the parent's current values into local fields, which needs the parent still
			// linked.
			roomSettings.BreakInheritance();
			roomSettings.inheritedRoom = null;
			viewSettings.BreakInheritance();
			viewSettings.inheritedRoom = null;
			physicsSettings.BreakInheritance();
			physicsSettings.inheritedRoom = null;
			for ( int i = 0; i < views.Count; ++i )
			{
				views[i].BreakInheritance();
				views[i].inheritedSettings = null;
			}

			foreach ( var layer in layers )
			{
				layer.RemoveInheritance();
			}

			// inheritLayers is left alone here; the parentRoom setter clears it afterwards for
			// active rooms.
			inheritCode = false;
			inheritCreationOrder = false;
		}

		public override void Delete()
		{
			base.Delete();

			// Layers are deleted after the room's own base deletion.
			foreach( GMRLayer layer in layers )
			{
				layer.Delete();
			}
		}

		public bool ContainsChildren()
		{
			return false;
		}

		public bool ContainsSubResources()
		{
			return true;
		}

		/// <summary>
		/// Sublayers are gathered unsorted, and the combined list is sorted once by _sort.
		/// </summary>
		public IEnumerable<ResourceBase> GetResources( ContainerSortDelegate _sort, bool _recursive )
		{
			List<ResourceBase> resources = new List<ResourceBase>();
			foreach ( GMRLayer layer in layers )
			{
				resources.Add(layer);
				if ( _recursive )
				{
					resources.AddRange(layer.GetResources(ContainerSorting.None, _recursive));
				}
			}
			return _sort( resources );
		}

		public bool AddResource( ResourceBase _res )
		{
			// Rejects the room itself and anything already parented to it. During loading the
			// Contains check is skipped, so a layer can be added twice.
			if ( _res == this || _res.parent == this )
			{
				return false;
			}

			if ( _res is GMRLayer layer )
			{
				if ( ProjectInfo.IsLoading || !layers.Contains(layer) )
				{
					layers.Add(layer);
					return true;
				}
			}
			return false;
		}

		public bool RemoveResource( ResourceBase _res )
		{
			return _res is GMRLayer layer && layers.Remove(layer);
		}

		public bool GetResource( string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res )
		{
			// A non-blank path must equal this room's hosted file path, or nothing is found.
			if ( !string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath() )
			{
				_res = null;
				return false;
			}

			if ( _resourceName == name )
			{
				_res = this;
				return true;
			}

			// Each top-level layer is checked by name, then searched recursively, before moving to
			// the next layer.
			foreach ( GMRLayer layer in layers )
			{
				if ( _resourceName == layer.name )
				{
					_res = layer;
					return true;
				}
				else if ( _recursive && layer.GetResource(_resourceName, _resourcePath, _recursive, out _res) )
				{
					return true;
				}
			}

			_res = null;
			return false;
		}

	}
}
