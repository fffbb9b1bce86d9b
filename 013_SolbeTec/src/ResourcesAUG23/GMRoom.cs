/*
 * Models a room resource in an editor project: its flags, volume, views, nested layers, instance
 * creation order, linked sequence and three settings groups, plus a link to a parent room it can
 * inherit from. Most stored properties go through Changeable getters and setters that raise change
 * events. Setting parentRoom drives the inheritance logic: it relinks settings and views, moves a
 * listener onto the new parent's layers and rebuilds the layer list. Inherited layers form a tail
 * that mirrors the parent's layer order, with the room's own layers in front, and edits that break
 * that shape switch layer inheritance off. GMRoomPhysicsSettings shows the pattern for one
 * settings group: it reads the parent's values while inheriting and copies them into local fields
 * when inheritance is turned on or broken.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GmlParser23;
using GMSCLibrary23;
using GMTool23.Inspector_CustomControls;

using SolbeTec.Inspector23;
using SolbeTec.ResourcesAUG23.FastSerialisation;

using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesAUG23
{
	/// <summary>
	/// Layers are its sub-resources through IResourceContainer; views, settings groups and lists
	/// are tied to it through SetIChangeableOwners.
	/// </summary>
	[InspectableClass]
	[DataContract]
	public class GMRoom : ResourceBase, IResourceContainer
	{
		private bool mIsDnd = false;
		[DataMember] public bool isDnd
		{
			get { return Changeable.GetValue(mIsDnd); }
			set { Changeable.SetValueAndThrowChangeIn(value, ref mIsDnd, this, nameof(isDnd)); }
		}
		[DataMember] public float volume { get { return Changeable.GetValue(mVolume); } set { Changeable.SetValueAndThrowChangeIn(value, ref mVolume, this, nameof(volume)); } }
		private float mVolume = 1.0f;

		private GMRoom mParentRoom = null;
		[DataMember][JsonConverter(typeof(ResourceLinkConverter))][GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMRoom parentRoom
		{
			get { return Changeable.GetValue(mParentRoom); }
			set
			{
				GMRoom oldParent = mParentRoom;
				// Inheritance is torn down and rebuilt only for a real change of parent outside
				// loading or converting; during those the reference is just stored, leaving saved
				// inheritance state as it was.
				bool changeRoot = value != mParentRoom && !ProjectInfo.IsLoading && !ProjectInfo.Converting;
				if (changeRoot && mParentRoom != null)
				{
					if (State == ResourceState.Active || State == ResourceState.Destroyed)
						RemoveInheritance();
				}
				UpdateResourceReference<GMRoom>(value, ref mParentRoom, nameof(parentRoom));
				UpdateInheritance();
				// Moves the layers-change subscription from the old parent to the new one, so
				// ParentRoomLayersChanged follows whichever room is now the parent.
				SetReferencedResourceListener(oldParent, mParentRoom, ParentRoomLayersChanged, nameof(GMRoom.layers));
				if (changeRoot && State == ResourceState.Active)
				{
					// Forcing the flag off first makes the inheritLayers = true inside InheritFrom
					// a real change, so it always triggers a layer rebuild against the new parent.
					inheritLayers = false;
					if (mParentRoom != null)
						InheritFrom(mParentRoom);
				}
			}
		}
	
		/// <summary>
		/// Runs when the parent's layers change, either on the list itself (sender is the room) or
		/// on one of its layers. A room-level change re-syncs the whole list; a layer-level change
		/// finds this room's layer that mirrors the changed one and re-syncs only its sub-layers.
		/// </summary>
		private void ParentRoomLayersChanged(object _sender, string _property)
		{
			if (inheritLayers && IsActive)
			{
				if (_sender is GMRoom parentRoom)
				{
					if (ShouldBreakLayerInheritance())
						UpdateInheritedLayers(mInheritLayers, false);
				}
				else if (_sender is GMRLayer layerSender)
				{
					GMRLayer? childLayer = null;
					// The search stops at the first layer whose inheritedLayer is the same
					// instance as the sender; returning false ends TraverseLayers early.
					TraverseLayers((_layer) =>
					{
						if (ReferenceEquals(_layer.inheritedLayer, layerSender))
						{
							childLayer = _layer;
							return false;
						}
						return true;
					});
					if (childLayer != null && childLayer.isInheritingSubLayers)
					{
						if (childLayer.ShouldBreakLayerInheritance())
							childLayer.UpdateInheritedLayers(true, false);
					}
				}
			}
		}

		/// <summary>
		/// Visits top-level layers in order and lets each walk its own sub-layers; once any visit
		/// returns false the whole walk stops.
		/// </summary>
		internal void TraverseLayers(Func<GMRLayer, bool> _func)
		{
			if (mLayers != null)
			{
				foreach (GMRLayer layer in mLayers)
				{
					if (!layer.TraverseLayers(_func))
						return;
				}
			}
		}

		[DataMember] [Inspectable("", CustomLayout = "Inspector_RoomViewList", Category = "RoomProperties_Views", AllowCoalesce = false, Order = 250)]
		public ResourceList<GMRView> views { get { return Changeable.GetValue(mViews); } set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mViews, this, nameof(views)); } }
		private ResourceList<GMRView> mViews = new ResourceList<GMRView>();

		[DataMember]
		public ResourceList<GMRLayer> layers
		{
			get { return Changeable.GetValue(mLayers); }
			set
			{
				// Each layer's parent is set before the list is stored and the change event
				// raised.
				if (value != null)
				{
					foreach (GMRLayer layer in value)
					{
						layer.parent = this;
					}
				}
				Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mLayers, this, nameof(layers));
				// A replacement list that no longer matches the parent's layer layout turns layer
				// inheritance off, which through the inheritLayers setter unlinks matched layers
				// and drops parent layers this room lacks.
				if (ResourceState.Active == State && inheritLayers && ShouldBreakLayerInheritance())
					inheritLayers = false;
			}
		}
		private ResourceList<GMRLayer> mLayers = new ResourceList<GMRLayer>();

		[DataMember]
		public bool inheritLayers
		{
			get { return Changeable.GetValue(mInheritLayers); }
			set
			{
				bool oldValue = mInheritLayers;
				Changeable.SetValueAndThrowChangeIn(value, ref mInheritLayers, this, nameof(inheritLayers));
				// Only an actual flip outside loading rebuilds the list, passing true so each
				// matched layer's inheritLayerSettings follows the new flag.
				if (!ProjectInfo.IsLoading && mInheritLayers != oldValue)
					UpdateInheritedLayers(value, true);
			}
		}
		private bool mInheritLayers;
		/// <summary>
		/// True for the duration of UpdateInheritedLayers, so its own layers assignment is not seen
		/// as a divergence from the parent.
		/// </summary>
		private bool m_updatingInheritedLayers;

		[DataMember] public string creationCodeFile
		{
			get
			{
				// With inheritCode on, the parent's value is returned, which may itself come from
				// its parent, so the lookup walks up the chain; the local value is kept but not
				// returned.
				if (inheritCode && parentRoom != null)
					return parentRoom.creationCodeFile;
				else
					return Changeable.GetValue(mCreationCodeFile);
			}
			set
			{
				// The field holds the value as passed through FileIO.ResourceReferencePath, not
				// the raw string.
				Changeable.SetValueAndThrowChangeIn(FileIO.ResourceReferencePath(value), ref mCreationCodeFile, this, nameof(creationCodeFile));
			}
		}
		private string mCreationCodeFile = "";

		[DataMember] [Inspectable("", CustomLayout = "Inspector_RoomCCButton", Category = "RoomProperties_Settings", AllowCoalesce = false, Order = 150)]
		public bool inheritCode { get { return Changeable.GetValue(mInheritCode); } set { Changeable.SetValueAndThrowChangeIn(value, ref mInheritCode, this, nameof(inheritCode)); } }
		private bool mInheritCode = false;

		/// <summary>
		/// A one-element array holding the effective creation-code file, which may belong to an
		/// ancestor room.
		/// </summary>
		public IReadOnlyList<string> DocumentPaths => new string[] { creationCodeFile };
		public bool IsDocumentVisualized => isDnd;

		[DataMember]
		[UndoDisable]
		[CanInherit]
		[JsonConverter(typeof(ResourceLinkListConverter<GMRInstance>))]
		[GMSCSymbolicLink(typeof(List<ResourceSymbolicLink>))]
		public ResourceList<GMRInstance> instanceCreationOrder
		{
			get { return Changeable.GetValue(mInstanceCreationOrder); }
			set
			{
				Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mInstanceCreationOrder, this, nameof(instanceCreationOrder));
			}
		}
		private ResourceList<GMRInstance> mInstanceCreationOrder = new ResourceList<GMRInstance>();

		[DataMember]
		public bool inheritCreationOrder { get { return Changeable.GetValue(mInheritCreationOrder); } set { Changeable.SetValueAndThrowChangeIn(value, ref mInheritCreationOrder, this, nameof(inheritCreationOrder)); } }
		private bool mInheritCreationOrder = false;

		[DataMember] [InspectableIgnore] [CanInherit]
		[JsonConverter(typeof(ResourceLinkConverter))][GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMSequence sequenceId
		{
			set { UpdateResourceReference<GMSequence>(value, ref mSequence, nameof(sequenceId)); }
			get { return Changeable.GetValue(mSequence); }
		}
		private GMSequence mSequence = null;

		[DataMember] public GMRoomSettings roomSettings { get { return Changeable.GetValue(mRoomSettings); } set { Changeable.SetValueAndThrowChangeIn(value, ref mRoomSettings, this, nameof(roomSettings)); } }
		private GMRoomSettings mRoomSettings = new GMRoomSettings();

		[DataMember] public GMRoomViewSettings viewSettings { get { return Changeable.GetValue(mViewSettings); } set { Changeable.SetValueAndThrowChangeIn(value, ref mViewSettings, this, nameof(viewSettings)); } }
		private GMRoomViewSettings mViewSettings = new GMRoomViewSettings();

		[DataMember] public GMRoomPhysicsSettings physicsSettings { get { return Changeable.GetValue(mPhysicsSettings); } set { Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsSettings, this, nameof(physicsSettings)); } }
		private GMRoomPhysicsSettings mPhysicsSettings = new GMRoomPhysicsSettings();

		public bool ProcessingInheritFrom { get; private set; } = false;
		/// <summary>
		/// Switches every inheritable part on against the parent, with ProcessingInheritFrom
		/// reading true throughout. Outside loading, setting inheritLayers rebuilds the layer list
		/// before the loops below, so copied parent layers also get InheritAll.
		/// </summary>
		private void InheritFrom(GMRoom _parentRoom)
		{
			GMRoom parent = _parentRoom;
			if (parent == null)
				return;
			ProcessingInheritFrom = true;
			inheritCode = true;
			inheritCreationOrder = true;
			inheritLayers = true;
			UpdateInheritance();
			foreach (GMRLayer layer in layers)
				layer.InheritAll();
			foreach (GMRView view in views)
				view.inherit = true;
			roomSettings.inheritRoomSettings = true;
			viewSettings.inheritViewSettings = true;
			physicsSettings.inheritPhysicsSettings = true;
			ProcessingInheritFrom = false;
		}

		/// <summary>
		/// Rebuilds the layer list against the parent's. Parent layers are matched to own layers by
		/// name; matches are relinked (or unlinked when _inherit is false) and recursed into,
		/// unmatched parent layers are copied in only when inheriting. Unmatched own layers go in
		/// front in their original order. Example: parent [A,B], own [X,A,Y], inheriting gives
		/// [X,Y,A,B] with B a fresh copy; with _inherit false and own [A] the result is [A]
		/// unlinked.
		/// </summary>
		private void UpdateInheritedLayers(bool _inherit, bool _inheritLayerSettings)
		{
			GMRoom? parent = parentRoom;
			if (parent == null)
				return;
			// Start 'updating'
			m_updatingInheritedLayers = true;
			// Get all current layers
			ResourceList<GMRLayer> newLayers = new ResourceList<GMRLayer>();
			// Parent layers
			ResourceList<GMRLayer> parentLayers = new ResourceList<GMRLayer>(parent.layers.ToList());
			// Own layers
			ResourceList<GMRLayer> childLayers = new ResourceList<GMRLayer>(layers.ToList());
			// Apply inheritance to parent layers
			foreach (GMRLayer iLayer in parentLayers)
			{
				// Find layer
				GMRLayer? nLayer = childLayers.Find(x => x.name == iLayer.name);
				// Each match is removed from childLayers, so a second parent layer with a repeated
				// name pairs with the next own layer of that name, or is copied in.
				if (nLayer != null)
				{
					// Found the same layer, re-use
					nLayer.inheritedLayer = _inherit ? iLayer : null;
					if (_inheritLayerSettings)
					{
						// layer settings...
						nLayer.inheritLayerSettings = _inherit;
					}
					// Remove from child layers
					childLayers.Remove(nLayer);
					// Update sub layers
					if (nLayer.inheritSubLayers)
					{
						nLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
					}
				}
				else
				{
					// Parent layers are not copied in when inheritance is off
					if (!_inherit)
						continue;
					// Duplicate a layer from parent
					GMRLayer newLayer = (iLayer.Duplicate(true) as GMRLayer)!;
					// The copy keeps the parent layer's name so later rebuilds match it by name
					// again.
					newLayer.name = iLayer.name;
					// Move layer into room
					newLayer.parent = this;
					newLayer.inheritedLayer = iLayer;
					newLayer.OwnerRoom = this;
					// Inherit sub-layers
					newLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
					// Run post processing
					if (!ProjectInfo.IsLoading)
					{
						// Only if not loading a project
						newLayer.PostDeserialise(project);
						// Update inherit settings
						newLayer.inheritLayerSettings = _inherit;
					}
					// Add layer to new list
					nLayer = newLayer;
				}
				// Add layer to new layer list
				newLayers.Add(nLayer);
			}
			// Walking backwards and inserting at index 0 keeps the own layers' relative order
			// while placing them ahead of the inherited ones, the shape InheritanceLayersDiffer
			// expects.
			for (int i = childLayers.Count - 1; i >= 0; --i)
			{
				// Remove from child layers
				GMRLayer nLayer = childLayers[i];
				nLayer.inheritLayerSettings = false;
				// Add to new layer list
				newLayers.Insert(0, nLayer);
			}
			// Apply new layers
			layers = newLayers;
			// Done
			m_updatingInheritedLayers = false;
		}
		/// <returns>Returns true if the inheritance should be broken</returns>
		internal bool ShouldBreakLayerInheritance()
		{
			if (m_updatingInheritedLayers)
				return false;
			// Without a parent there is nothing to diverge from.
			GMRoom? parent = parentRoom;
			if (parent == null)
				return false;
			return InheritanceLayersDiffer(parent.layers, layers);
		}

		/// <summary>
		/// Expects own layers (inheritedLayer null) first, then exactly one inherited layer per
		/// parent layer, in parent order, each linked to that same parent instance. Example: parent
		/// [P0,P1], child [X, C0 linked to P0, C1 linked to P1] gives first inherited index 1, tail
		/// length 2 equals the parent count, links match, so false; child [C0, X, C1] fails the
		/// length check (3-0 is not 2) and returns true. Two empty lists give false.
		/// </summary>
		internal static bool InheritanceLayersDiffer(ResourceList<GMRLayer> _parentLayers, ResourceList<GMRLayer> _childLayers)
		{
			int childLayersCount = _childLayers.Count;
			int parentLayersCount = _parentLayers.Count;
			int firstInheritedLayerIndex = -1;
			for (int i = 0; i < childLayersCount; ++i)
			{
				GMRLayer childLayer = _childLayers[i];
				if (childLayer.inheritedLayer == null)
				{
					// An own layer after the inherited block breaks the shape.
					if (firstInheritedLayerIndex >= 0)
						return true;
					// else: Skip folder layer that's not inherited
				}
				else
				{
					if (firstInheritedLayerIndex < 0)
					{
						firstInheritedLayerIndex = i;
						// Checked once, at the first inherited layer: the inherited block must run
						// to the end with exactly the parent's count.
						if (parentLayersCount != childLayersCount - firstInheritedLayerIndex)
							return true;
					}
					int parentLayerIndex = i - firstInheritedLayerIndex;
					// Identity, not name, is compared, so a parent layer replaced by a new
					// instance of the same name counts as different.
					if (parentLayerIndex >= 0 && parentLayerIndex < _parentLayers.Count && !ReferenceEquals(_parentLayers[parentLayerIndex], childLayer.inheritedLayer))
						return true;
				}
			}
			if ((firstInheritedLayerIndex < 0) && (parentLayersCount > 0)) return true; //No inherited layers although the parent has layers
			return false;
		}

		public override string GetPath(string? _name = null)
		{
			// Uses the given name, else the room's name, else empty; GetDirectory builds
			// rooms/name the same way.
			return (_name ?? name ?? string.Empty) + ".yy";
		}
		public override string GetDirectory(string? _name = null)
		{
			return FileIO.PathCombine("rooms", _name ?? name ?? string.Empty);
		}

		public string GetCreationCodePath(string? _name = null)
		{
			// With inheritCode on, the path comes from the parent, recursively; the first room up
			// the chain that does not inherit supplies the fixed file name.
			if (inheritCode && parentRoom != null)
				return parentRoom?.GetCreationCodePath(_name)!;
			else
			{
				return "RoomCreationCode.gml";
			}
		}

		public string GetInstanceCreationCodePath(GMRInstance _inst, string? _roomName = null)
		{
			if (inheritCode && parentRoom != null)
				return parentRoom?.GetInstanceCreationCodePath(_inst, _roomName)!;
			return _inst.GetCodePath();
		}

		/// <summary>
		/// Lists the room file plus code files, each code path joined to this room's directory even
		/// when resolved through a parent. Creation code counts only if the effective
		/// creationCodeFile is non-blank; instances come from mInstanceCreationOrder and count only
		/// with creation code.
		/// </summary>
		public override List<string> GetAllFilePaths()
		{
			List<string> paths = new List<string>() { path };
			if (!string.IsNullOrWhiteSpace(creationCodeFile))
				paths.Add(FileIO.PathCombine(GetDirectory(), GetCreationCodePath()));
			foreach (GMRInstance instance in mInstanceCreationOrder)
			{
				if (instance.hasCreationCode)
					paths.Add(FileIO.PathCombine(GetDirectory(), GetInstanceCreationCodePath(instance)));
			}
			return paths;
		}

		/// <summary>
		/// Order matters: inherited layers are rebuilt first, then every layer, including copies
		/// that skipped PostDeserialise because ProjectInfo.IsLoading was set, gets its parent,
		/// owner and post-processing, and only then are settings and views linked and bad
		/// references removed.
		/// </summary>
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);
			if (inheritLayers)
				UpdateInheritedLayers(inheritLayers, false);
			foreach (GMRLayer layer in layers)
			{
				layer.parent = this;
				layer.OwnerRoom = this;
				layer.PostDeserialise(_project);
			}
			UpdateInheritance();
			RemoveBadReferences();
		}

		/// <summary>
		/// Every asset and instance in the copy is renamed to its name plus _N, N counting up from
		/// 1 until no project resource has that name; without a project it is name_1. Example: with
		/// inst_1 taken and inst_2 free, inst becomes inst_2. PostDuplicate then runs unless
		/// deferred.
		/// </summary>
		public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
		{
			ResourceBase newResource = base.Duplicate(true);
			GMRoom newRoom = (newResource as GMRoom)!;
			GMProject? project = this.project;
			var allInstances = newRoom.AllInstances();
			var allItems = newRoom.AllAssets().Concat<GMRItem>(allInstances);
			foreach (GMRItem item in allItems)
			{
				int idChk = 1;
				string name = item.name + "_";
				string nName = name + idChk;
				while (project?.FindResourceByName(nName) != null)
				{
					nName = name + idChk++;
				}
				item.name = nName;
			}
			if (!_deferPostDuplicate)
				newResource.PostDuplicate(this);
			return newResource;
		}

		/// <summary>
		/// Instances and assets are gathered from layers at any depth, keeping only instance or
		/// asset layers respectively.
		/// </summary>
		public IEnumerable<GMRInstance> AllInstances()
		{
			return AllLayers().Select(x => x as GMRInstanceLayer).Where(x => x != null).SelectMany(x => x!.instances);
		}
		public IEnumerable<GMRItem> AllAssets()
		{
			return AllLayers().Select(x => x as GMRAssetLayer).Where(x => x != null).SelectMany(x => x!.assets);
		}
		public List<GMRLayer> AllLayers()
		{
			return RetrieveAllSubLayers(layers);
		}
		/// <summary>
		/// Pre-order walk: each layer is listed before its sub-layers, flattening the whole tree.
		/// </summary>
		private static List<GMRLayer> RetrieveAllSubLayers(IReadOnlyList<GMRLayer> _layers)
		{
			List<GMRLayer> layers = new List<GMRLayer>();
			foreach (GMRLayer layer in _layers)
			{
				layers.Add(layer);
				layers.AddRange(RetrieveAllSubLayers(layer.layers));
			}
			return layers;
		}

		/// <summary>
		/// Each view is owned by the view list rather than the room, so its change and undo calls
		/// pass through the list first.
		/// </summary>
		protected override void SetIChangeableOwners()
		{
			if (roomSettings != null)
				roomSettings.Owner = this;
			if (viewSettings != null)
				viewSettings.Owner = this;
			if (physicsSettings != null)
				physicsSettings.Owner = this;
			if (layers != null)
				layers.Owner = this;
			if (views != null)
			{
				views.Owner = this;
				foreach (GMRView view in views)
					view.Owner = views;
			}
			if (instanceCreationOrder != null)
				instanceCreationOrder.Owner = this;
		}

		/// <summary>
		/// Views are paired by index, so the parent must have at least as many views as this room.
		/// Without a parent nothing is changed.
		/// </summary>
		private void UpdateInheritance()
		{
			if (parentRoom != null)
			{
				roomSettings.inheritedRoom = parentRoom;
				viewSettings.inheritedRoom = parentRoom;
				physicsSettings.inheritedRoom = parentRoom;
				for (int i = 0; i < views.Count; i++)
					views[i].inheritedSettings = parentRoom!.views[i];
			}
		}

		/// <summary>
		/// Each group and view breaks inheritance before its link is cleared, since breaking copies
		/// values from the parent (as GMRoomPhysicsSettings.BreakInheritance does); code and
		/// creation-order inheritance are then switched off.
		/// </summary>
		private void RemoveInheritance()
		{
			roomSettings.BreakInheritance();
			roomSettings.inheritedRoom = null;
			viewSettings.BreakInheritance();
			viewSettings.inheritedRoom = null;
			physicsSettings.BreakInheritance();
			physicsSettings.inheritedRoom = null;
			for (int i = 0; i < views.Count; i++)
			{
				views[i].BreakInheritance();
				views[i].inheritedSettings = null;
			}
			foreach (GMRLayer layer in layers)
				layer.RemoveInheritance();
			inheritCode = false;
			inheritCreationOrder = false;
		}

		public override void Delete()
		{
			base.Delete();
			foreach (GMRLayer layer in layers)
				layer.Delete();
		}

		/// <summary>
		/// Layers are reported as sub-resources, not children.
		/// </summary>
		public bool ContainsChildren()
		{
			return false;
		}
		public bool ContainsSubResources()
		{
			return true;
		}

		/// <summary>
		/// With _recursive each layer is followed by its own resources, fetched unsorted; _sort
		/// runs once on the flat list.
		/// </summary>
		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> resources = new List<ResourceBase>();
			foreach (GMRLayer layer in layers)
			{
				resources.Add(layer);
				if (_recursive)
					resources.AddRange(layer.GetResources(ContainerSorting.None, _recursive));
			}
			return _sort(resources);
		}

		/// <summary>
		/// Refuses the room itself and anything already parented here, and accepts only layers.
		/// While loading, the Contains check is skipped, so a layer already in the list is added
		/// again.
		/// </summary>
		public bool AddResource(ResourceBase _res)
		{
			if (ReferenceEquals(_res, this))
				return false;
			if (ReferenceEquals(_res.parent, this))
				return false;
			if (_res is GMRLayer _layer)
			{
				if (ProjectInfo.IsLoading || !layers.Contains(_layer))
				{
					layers.Add(_layer);
					return true;
				}
			}
			return false;
		}
		public bool RemoveResource(ResourceBase _res)
		{
			return _res is GMRLayer _layer && layers.Remove(_layer);
		}
		/// <summary>
		/// A non-blank path must equal this room's hosted file path. Lookup order: the room's name,
		/// then each top-level layer's name, and with _recursive each layer's subtree before the
		/// next layer.
		/// </summary>
		public bool GetResource(string _resourceName, string? _resourcePath, bool _recursive, out ResourceBase? _res)
		{
			if (!string.IsNullOrWhiteSpace(_resourcePath) && _resourcePath != GetHostedFilePath())
			{
				_res = null;
				return false;
			}
			if (_resourceName == name)
			{
				_res = this;
				return true;
			}
			foreach (GMRLayer layer in layers)
			{
				if (_resourceName == layer.name)
				{
					_res = layer;
					return true;
				}
				if (_recursive && layer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
					return true;
			}
			_res = null;
			return false;
		}
	}

	/// <summary>
	/// While inheritPhysicsSettings is on and a parent room is linked, every CanInherit getter
	/// returns the parent's effective value; otherwise the local field.
	/// </summary>
	[DataContract]
	public class GMRoomPhysicsSettings : IChangeable
	{
		private GMRoom? mInheritedRoom;
		public GMRoom? inheritedRoom
		{
			get { return Changeable.GetValue(mInheritedRoom); }
			// OnInheritedRoomChange is passed as the change callback; when it fires it marks the
			// owning room dirty.
			set { Changeable.SetResource(ref mInheritedRoom, value, OnInheritedRoomChange); Throw_Change(nameof(inheritedRoom)); }
		}
		private void OnInheritedRoomChange(object? _sender, string _property)
		{
			(Owner as GMRoom)?.SetDirty();
		}
		private GMRoomPhysicsSettings? inheritedSettings => inheritedRoom?.physicsSettings;

		private bool mInheritPhysicsSettings = false;
		/// <summary>
		/// Turning inheritance on first runs UpdateInheritance while the flag is still false,
		/// copying the parent's values into the local fields, and only then stores true.
		/// </summary>
		[DataMember] public bool inheritPhysicsSettings { get { return Changeable.GetValue(mInheritPhysicsSettings); } set { if (value) UpdateInheritance(); Changeable.SetValueAndThrowChangeIn(value, ref mInheritPhysicsSettings, this, nameof(inheritPhysicsSettings)); } }
		
		private bool mPhysicsWorld = false;
		/// <summary>
		/// A set while a parent is linked first breaks inheritance, copying all parent values
		/// locally, then applies this value. Example: inheriting gravity (0,10), setting
		/// PhysicsWorldGravityX to 5 leaves X 5, Y 10 and inheritance off.
		/// </summary>
		[DataMember] [CanInherit] public bool PhysicsWorld { get { return (inheritPhysicsSettings && inheritedSettings != null) ? inheritedSettings.PhysicsWorld : Changeable.GetValue(mPhysicsWorld); } set { if (inheritedSettings != null) BreakInheritance(); Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorld, this); } }
		private float mPhysicsWorldGravityX = 0.0f;
		[DataMember] [CanInherit] public float PhysicsWorldGravityX { get { return (inheritPhysicsSettings && inheritedSettings != null) ? inheritedSettings.PhysicsWorldGravityX : Changeable.GetValue(mPhysicsWorldGravityX); } set { if (inheritedSettings != null) BreakInheritance(); Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldGravityX, this); } }
		private float mPhysicsWorldGravityY = 10.0f;
		[DataMember] [CanInherit] public float PhysicsWorldGravityY { get { return (inheritPhysicsSettings && inheritedSettings != null) ? inheritedSettings.PhysicsWorldGravityY : Changeable.GetValue(mPhysicsWorldGravityY); } set { if (inheritedSettings != null) BreakInheritance(); Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldGravityY, this); } }
		private float mPhysicsWorldPixToMetres = 0.1f;
		[DataMember] [CanInherit] public float PhysicsWorldPixToMetres { get { return (inheritPhysicsSettings && inheritedSettings != null) ? inheritedSettings.PhysicsWorldPixToMetres : Changeable.GetValue(mPhysicsWorldPixToMetres); } set { if (inheritedSettings != null) BreakInheritance(); Changeable.SetValueAndThrowChangeIn(value, ref mPhysicsWorldPixToMetres, this); } }

		/// <summary>
		/// The flag is cleared before copying, so the CanInherit setters that UpdateInheritance
		/// calls find it off and do not start a nested copy. Nothing is copied if inheritance was
		/// already off.
		/// </summary>
		internal void BreakInheritance()
		{
			bool break_inheritance = inheritPhysicsSettings;
			inheritPhysicsSettings = false;
			if (break_inheritance)
				UpdateInheritance();
		}
		/// <summary>
		/// Copies each public property marked CanInherit from the parent's settings through its
		/// setter; a change on inheritPhysicsSettings is raised even with no parent to copy from.
		/// </summary>
		private void UpdateInheritance()
		{
			if (inheritedSettings != null)
			{
				foreach (System.Reflection.PropertyInfo property in GetType().GetProperties())
				{
					if (property.IsDefined(typeof(CanInheritAttribute)))
						property.SetValue(this, property.GetValue(inheritedSettings));
				}
			}
			Throw_Change(nameof(inheritPhysicsSettings));
		}

		#region IChangeable implementation

		[UndoDisable]
		[InspectableIgnore]
		[IgnoreDataMember]
		public IChangeable? Owner { get; set; }
		bool IChangeable.EventsSuppressed { get; set; }

		/// <summary>
		/// Callbacks keyed by property name, filled by the watch methods and fired by Throw_Change.
		/// </summary>
		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		/// <summary>
		/// Undo and redo hooks forward to the owner; Undo and Redo return this object itself.
		/// </summary>
		void IChangeable.PreUndo()
		{
			Owner?.PreUndo();
		}
		object IChangeable.Undo()
		{
			return this;
		}
		void IChangeable.PostUndo()
		{
			Owner?.PostUndo();
		}
		void IChangeable.PreRedo()
		{
			Owner?.PreRedo();
		}
		object IChangeable.Redo()
		{
			return this;
		}
		void IChangeable.PostRedo()
		{
			Owner?.PostRedo();
		}

		void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
		{
			// Null commands are dropped; others go up the owner chain.
			if (_cmd == null)
				return;
			Owner?.StoreUndoCommand(_cmd);
		}

		/// <summary>
		/// Notifies this object's watchers first, then forwards the same property and object to the
		/// owner, so a room sees changes made inside its settings with the settings object as
		/// sender.
		/// </summary>
		public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string? _property = null, object? _object = null, bool _setDirty = true)
		{
			if (_object == null)
				_object = this;
			Changeable.ThrowChangeIn(watchedProperties, _property, _object);
			Owner?.Throw_Change(_property, _object, _setDirty);
		}

		void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
		}

		void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
		}
		#endregion
	}
}
