using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GMSCLibrary23;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;
using SolbeTec.ResourcesJUN23.FastSerialisation;

namespace SolbeTec.ResourcesJUN23
{
	/// <summary>
	/// A room holds layers, views, settings, creation code and instance creation order, and can
	/// inherit each of them from a parent room. Its only sub-resources are its layers.
	/// </summary>
	[InspectableClass]
	[DataContract]
	public class GMRoom : ResourceBase, IResourceContainer
	{
		#region Data

		private bool mIsDnd;

		[DataMember]
		public bool isDnd
		{
			get { return GetValue(mIsDnd); }
			set { SetValueAndThrowChangeIn(value, ref mIsDnd, this, nameof(isDnd)); }
		}

		private float mVolume = 1.0f;

		[DataMember]
		public float volume
		{
			get { return GetValue(mVolume); }
			set { SetValueAndThrowChangeIn(value, ref mVolume, this, nameof(volume)); }
		}

		private GMRoom mParentRoom;

		[DataMember]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMRoom parentRoom
		{
			get { return GetValue(mParentRoom); }
			set
			{
				// The old parent is kept so that the layer-change listener can be moved from it to
				// the new parent below.
				GMRoom oldParentRoom = mParentRoom;

				// Inheritance is only reset on a real change made outside project loading or
				// conversion; during loading the saved inherit flags are kept as they are.
				bool remove = value != mParentRoom && !ProjectInfo.IsLoading && !ProjectInfo.Converting;
				if (remove && mParentRoom != null)
				{
					// Only an Active or Destroyed room breaks inheritance from the old parent. Any
					// other state just takes the new reference.
					switch (State)
					{
						case ResourceState.Active:
						case ResourceState.Destroyed:
							RemoveInheritance();
							break;
					}
				}

				// update the parent room resource
				this.UpdateResourceReference(value, ref mParentRoom, nameof(parentRoom));
				// update inheritance - this has to be done prior to calling "LayersChanged"
				UpdateInheritance();
				// call into "ParentRoomLayerChanged" when the parent's layers change
				SetReferencedResourceListener(oldParentRoom, mParentRoom, ParentRoomLayersChanged, nameof(layers));

				// Layers are dropped first and InheritFrom then rebuilds them, so changing the
				// parent re-copies all layers and turns on every inherit flag.
				if (remove && State == ResourceState.Active)
				{
					// remove layer inheritance when the parent room changes
					inheritLayers = false;

					// recreate the inherited layers
					if (mParentRoom != null)
						InheritFrom(mParentRoom);

				}
			}
		}

		/// <summary>
		/// Gets both parent-room layer list changes and single layer changes. The sender's type
		/// decides which case is handled.
		/// </summary>
		private void ParentRoomLayersChanged(object _sender, string _property)
		{
			// when this is being destroyed, or we're not inheriting, no need to do any work here
			if (!inheritLayers || !IsActive)
				return;

			// check for a parent room change
			GMRoom parRoom = _sender as GMRoom;
			if (parRoom != null)
			{
				// Rebuilds the layers without touching per-layer settings flags, and only when
				// this room's layer order no longer matches the parent's.
				if (ShouldBreakLayerInheritance())
					// we don't share the same layers as parent room, so update our layers
					UpdateInheritedLayers(mInheritLayers, false);
				return;
			}

			// check for a child layer change to see if we need to break inheritance with its child layer(s)
			GMRLayer layerSender = _sender as GMRLayer;
			if (layerSender != null)
			{
				// Finds the first layer, at any depth, that inherits from the changed layer. Only
				// that one is checked for breaking its sub-layer inheritance.
				GMRLayer childLayer = null;
				TraverseLayers(_layer =>
				{
					if (_layer.inheritedLayer == layerSender)
					{
						childLayer = _layer;
						// parent layer found, stop traversing
						return false;
					}
					// keep traversing
					return true;
				});

				// break inheritance of child layer if necessary
				if (childLayer != null && childLayer.isInheritingSubLayers && childLayer.ShouldBreakLayerInheritance())
					childLayer.UpdateInheritedLayers(true, false);
			}
		}

		/// <summary>
		/// Depth-first walk over all layers. The walk stops at the first point where _func returns
		/// false.
		/// </summary>
		internal void TraverseLayers(Func<GMRLayer, bool> _func)
		{
			if (mLayers == null)
				return;
			foreach (var layer in mLayers)
			{
				if (!layer.TraverseLayers(_func))
					return;
			}
		}

		private ResourceList<GMRView> mViews = new ResourceList<GMRView>();

		[DataMember]
		[Inspectable("", null, 125, CustomLayout = "Inspector_RoomViewList", Category = "RoomProperties_Views", AllowCoalesce = false, Order = 250)]
		public ResourceList<GMRView> views
		{
			get { return GetValue(mViews); }
			set { SetValueAndAlwaysThrowChangeIn(value, ref mViews, this, nameof(views)); }
		}

		private ResourceList<GMRLayer> mLayers = new ResourceList<GMRLayer>();

		[DataMember]
		public ResourceList<GMRLayer> layers
		{
			get { return GetValue(mLayers); }
			set
			{
				// Ownership is set before the change is thrown, so listeners already see the
				// layers parented to this room.
				if (value != null)
				{
					// take ownership now (there's no other safe time to do so)
					foreach (var layer in value)
						layer.parent = this;
				}

				// always throw a change so that we can update the data references in constructor of `RoomData`
				SetValueAndAlwaysThrowChangeIn(value, ref mLayers, this, nameof(layers));

				// remove inheritance of layers when taking ownership of layer list (i.e. - instance layers)
				if (ResourceState.Active == State && inheritLayers && ShouldBreakLayerInheritance())
					inheritLayers = false;
			}
		}

		private bool mInheritLayers;

		[DataMember]
		public bool inheritLayers
		{
			get { return GetValue(mInheritLayers); }
			set
			{
				// The old value is compared after setting, so the layers are rebuilt only on a
				// real toggle. During loading they are never rebuilt here, since PostDeserialise
				// does that.
				bool old = mInheritLayers;
				SetValueAndThrowChangeIn(value, ref mInheritLayers, this, nameof(inheritLayers));
				if (ProjectInfo.IsLoading)
					return;
				if (mInheritLayers != old)
				{
					UpdateInheritedLayers(value, true);
				}
			}
		}


		private string mCreationCodeFile = "";

		/// <summary>Filepath to creation code associated with this room or null if none defined.</summary>
		/// <remarks>Returns inherited creation code, if `inheritCode` is true and `parentRoom` is not null.</remarks>
		[DataMember]
		public string creationCodeFile
		{
			get
			{
				// While inheriting code, this reads through to the parent, possibly up several
				// levels, and ignores the room's own stored path.
				if (inheritCode && parentRoom != null)
					return parentRoom.creationCodeFile;
				return GetValue(mCreationCodeFile);
			}
			// The stored value is normalised as a resource reference path, not kept as given.
			set { SetValueAndThrowChangeIn(FileIO.ResourceReferencePath(value), ref mCreationCodeFile, this, nameof(creationCodeFile)); }
		}

		private bool mInheritCode;

		[DataMember]
		[Inspectable("", null, 172, CustomLayout = "Inspector_RoomCCButton", Category = "RoomProperties_Settings", AllowCoalesce = false, Order = 150)]
		public bool inheritCode
		{
			get { return GetValue(mInheritCode); }
			set { SetValueAndThrowChangeIn(value, ref mInheritCode, this, nameof(inheritCode)); }
		}

		#region GMLVariablesOwner

		/// <summary>
		/// Always holds exactly one entry, which may be empty when no creation code is set.
		/// </summary>
		public IReadOnlyList<string> DocumentPaths => new[] { creationCodeFile };

		public bool IsDocumentVisualized => isDnd;

		#endregion // GMLVariablesOwner

		/// <summary>Ordered list of GMRInstance ID</summary>
		private ResourceList<GMRInstance> mInstanceCreationOrder = new ResourceList<GMRInstance>();

		[DataMember]
		[UndoDisable]
		[CanInherit]
		[JsonConverter(typeof(ResourceLinkListConverter<GMRInstance>))]
		[GMSCSymbolicLink(typeof(List<ResourceSymbolicLink>))]
		public ResourceList<GMRInstance> instanceCreationOrder
		{
			get { return GetValue(mInstanceCreationOrder); }
			set { SetValueAndAlwaysThrowChangeIn(value, ref mInstanceCreationOrder, this, nameof(instanceCreationOrder)); }
		}

		private bool mInheritCreationOrder;

		[DataMember]
		public bool inheritCreationOrder
		{
			get { return GetValue(mInheritCreationOrder); }
			set { SetValueAndThrowChangeIn(value, ref mInheritCreationOrder, this, nameof(inheritCreationOrder)); }
		}

		private GMSequence mSequence = null;

		/// <summary>The sequence this room is associated with.</summary>
		[DataMember]
		[InspectableIgnore]
		[CanInherit]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public GMSequence sequenceId
		{
			get { return GetValue(mSequence); }
			set { this.UpdateResourceReference(value, ref mSequence, nameof(sequenceId)); }
		}

		private GMRoomSettings mRoomSettings = new GMRoomSettings();

		[DataMember]
		public GMRoomSettings roomSettings
		{
			get { return GetValue(mRoomSettings); }
			set { SetValueAndThrowChangeIn(value, ref mRoomSettings, this, nameof(roomSettings)); }
		}

		private GMRoomViewSettings mViewSettings = new GMRoomViewSettings();

		[DataMember]
		public GMRoomViewSettings viewSettings
		{
			get { return GetValue(mViewSettings); }
			set { SetValueAndThrowChangeIn(value, ref mViewSettings, this, nameof(viewSettings)); }
		}

		private GMRoomPhysicsSettings mPhysicsSettings = new GMRoomPhysicsSettings();

		[DataMember]
		public GMRoomPhysicsSettings physicsSettings
		{
			get { return GetValue(mPhysicsSettings); }
			set { SetValueAndThrowChangeIn(value, ref mPhysicsSettings, this, nameof(physicsSettings)); }
		}

		public bool ProcessingInheritFrom { get; private set; } = false;

		/// <summary>
		/// Turns on every inherit flag for the room and its layers, views and settings.
		/// ProcessingInheritFrom stays true for the whole call.
		/// </summary>
		void InheritFrom(GMRoom _parentRoom)
		{
			GMRoom room = _parentRoom;
			if (room == null)
				return;

			// don't trigger requests for re-inserting from parent room
			ProcessingInheritFrom = true;

			inheritCode = true;
			inheritCreationOrder = true;
			// Setting this to true rebuilds the layers from the parent before the layer loop below
			// runs.
			inheritLayers = true;
			UpdateInheritance();

			// update any kids who should be inheriting from the parent
			foreach (var layer in this.layers)
				layer.InheritAll(true);
			foreach (var view in this.views)
				view.inherit = true;
			roomSettings.inheritRoomSettings = true;
			viewSettings.inheritViewSettings = true;
			physicsSettings.inheritPhysicsSettings = true;

			ProcessingInheritFrom = false;
		}

		/// <summary>
		/// Rebuilds this room's layer list: local-only layers come first in their original relative
		/// order, then the parent's layers in the parent's order. Layers are matched by name. When
		/// _inherit is false, all layers become local and their links are cleared.
		/// </summary>
		void UpdateInheritedLayers(bool _inherit, bool _inheritLayerSettings)
		{
			GMRoom parRoom = parentRoom;
			if (parRoom == null)
				return;

			// Stops ShouldBreakLayerInheritance from firing while the new list is being assigned.
			m_updatingInheritedLayers = true;
			ResourceList<GMRLayer> lLayers = new ResourceList<GMRLayer>();
			var iLayers = new ResourceList<GMRLayer>(parRoom.layers.ToList());
			var cLayers = new ResourceList<GMRLayer>(this.layers.ToList());
			foreach (var iLayer in iLayers)
			{
				// look to see if the child already has this layer
				var cLayer = cLayers.Find(x => x.name == iLayer.name);
				if (cLayer != null)
				{
					// update what parent this layer inherits from
					cLayer.inheritedLayer = _inherit ? iLayer : null;
					if (_inheritLayerSettings)
						cLayer.inheritLayerSettings = _inherit;
					// remove whether or not we're inheriting, since we just readded that name (and don't want double dups while inheriting)
					cLayers.Remove(cLayer);
					if (cLayer.inheritSubLayers)
						cLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
				}
				else if (!_inherit)
				{
					continue;
				}
				else
				{
					// failing that, we don't have this layer and must add it - this duplicate will be correct, since it will 
					//   fix up its own "inheritLayers" the once it's added to layers (which doesn't happen until this reference is made)
					cLayer = iLayer.Duplicate(true) as GMRLayer;
					cLayer.name = iLayer.name;
					cLayer.parent = this;
					cLayer.inheritedLayer = iLayer;
					cLayer.OwnerRoom = this;
					cLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);

					// During loading, PostDeserialise runs later over all layers, so it is not run
					// here.
					if (!ProjectInfo.IsLoading)
					{
						cLayer.PostDeserialise(project);
						cLayer.inheritLayerSettings = _inherit;
					}
				}
				lLayers.Add(cLayer);
			}
			// add back in any non-inherited layers that aren't already present, starting from list end, so they maintain their relative order
			for (int i = cLayers.Count - 1; i >= 0; --i)
			{
				GMRLayer cLayer = cLayers[i];
				cLayer.inheritLayerSettings = false;
				lLayers.Insert(0, cLayer);
			}
			// Goes through the layers setter, which takes ownership and throws the change.
			layers = lLayers;

			// This flag is not reset if an exception happens earlier in the method.
			m_updatingInheritedLayers = false;
		}

		internal bool ShouldBreakLayerInheritance()
		{
			// some drawing logic generates temporary rooms, which are then applied to the main room
			//    but in the process this ends up also setting the layers in the temp child rooms
			//    and some of those rooms don't have parent rooms set up since they are temporary
			// so, we check whether we are doing a rebuild of the layers, and are reading from the parent layers at that time
			//   we should not decide that this should trigger layer inheritance breaking
			if (m_updatingInheritedLayers)
				return false;

			GMRoom parRoom = parentRoom;
			if (parRoom == null)
				return false;

			// check to see if any layer differs from those of the parent room
			return InheritanceLayersDiffer(parRoom.layers, layers);
		}

		/// <summary>
		/// True unless the child is any local layers followed by exactly the parent's layers, in
		/// the same order. For example, child [L, P1, P2] against parent [P1, P2] gives false, and
		/// [P1, L, P2] gives true.
		/// </summary>
		internal static bool InheritanceLayersDiffer(ResourceList<GMRLayer> _parentLayers, ResourceList<GMRLayer> _childLayers)
		{
			int cLayerCount = _childLayers.Count;
			int parLayerCount = _parentLayers.Count;

			int inheritingLayersStart = -1;
			// check to see if any layer differs from those of the parent room
			for (int cLayerIndex = 0; cLayerIndex < cLayerCount; cLayerIndex++)
			{
				GMRLayer cLayer = _childLayers[cLayerIndex];
				if (cLayer.inheritedLayer == null)
				{
					// if this is a non-inheriting layer after at least one child layer, then it needs to be a full room rebuild, since all subsequent layers must be at same index
					if (inheritingLayersStart >= 0)
						return true;
				}
				else
				{
					// if this is an inheriting layer, check that there are not extra layers in this room prior to this layer
					if (inheritingLayersStart < 0)
					{
						inheritingLayersStart = cLayerIndex;
						// if this occurs, the number of child layers must be exactly the same as those in the parent layers
						if (parLayerCount != cLayerCount - inheritingLayersStart)
							return true;
					}
					// check that this matches the same-indexed parent layer
					int parLayerIndex = cLayerIndex - inheritingLayersStart;
					if (parLayerIndex >= 0 && parLayerIndex < _parentLayers.Count && _parentLayers[parLayerIndex] != cLayer.inheritedLayer)
						return true;
				}
			}
			if ((inheritingLayersStart < 0) && (parLayerCount > 0)) return true; //No inherited layers although the parent has layers
			return false;
		}

		#endregion

		#region Serialised Methods

		public override string GetPath(string _name = null)
		{
			return (_name ?? name ?? string.Empty) + ".yy";
		}

		public override string GetDirectory(string _name = null)
		{
			return FileIO.PathCombine("rooms", _name ?? name ?? string.Empty);
		}

		public string GetCreationCodePath(string _name = null)
		{
			// Follows the parent chain while code is inherited, so the path names the file of the
			// room that owns the code.
			if (inheritCode && parentRoom != null)
				return parentRoom?.GetCreationCodePath(_name);
			return "RoomCreationCode.gml";
		}

		public string GetInstanceCreationCodePath(GMRInstance _inst, string _roomName = null)
		{
			if (inheritCode && parentRoom != null)
				return parentRoom?.GetInstanceCreationCodePath(_inst, _roomName);
			return _inst.GetCodePath();
		}

		public override List<string> GetAllFilePaths()
		{
			// Creation code paths sit under this room's directory, even when the file name comes
			// from the parent.
			var result = new List<string>() { path };
			if (!string.IsNullOrWhiteSpace(creationCodeFile))
				result.Add(FileIO.PathCombine(GetDirectory(), GetCreationCodePath()));
			foreach (var inst in mInstanceCreationOrder)
			{
				if (inst.hasCreationCode)
					result.Add(FileIO.PathCombine(GetDirectory(), GetInstanceCreationCodePath(inst)));
			}
			return result;
		}

		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			// This runs before the per-layer setup below, so any newly duplicated layers get
			// parented and deserialised in that loop as well.
			if (inheritLayers)
				// call UpdateInheritedLayers to ensure we match our parent room's layer configuration
				UpdateInheritedLayers(inheritLayers, false);

			foreach (var layer in layers)
			{
				layer.parent = this;
				layer.OwnerRoom = this;
				layer.PostDeserialise(_project);
			}
			UpdateInheritance();

			RemoveBadReferences();
		}

		public override ResourceBase Duplicate(bool _deferPostDuplicate = false)
		{
			// PostDuplicate is always deferred here, so items are renamed before it runs.
			ResourceBase result = base.Duplicate(true);
			GMRoom room = result as GMRoom;
			var proj = project;
			var instances = room.AllInstances();
			var assets = room.AllAssets();
			foreach (var box in assets.Concat((IEnumerable<GMRItem>)instances))
			{
				// The first try is name_1. Note that counter++ then yields _1 again before _2; the
				// loop still ends once a name is free. Without a project, the first try is used.
				int counter = 1;
				string prefix = box.name + "_";
				string name = prefix + counter;
				while (proj?.FindResourceByName(name) != null)
					name = prefix + counter++;
				box.name = name;
			}
			if (!_deferPostDuplicate)
				result.PostDuplicate(this);
			return result;
		}

		/// <summary>
		/// Returns all instances contained in any layer in this room.
		/// </summary>
		/// <returns>All instances in this room</returns>
		public IEnumerable<GMRInstance> AllInstances()
		{
			return AllLayers()
				.Select(_layer => _layer as GMRInstanceLayer)
				.Where(_layer => _layer != null)
				.SelectMany(_layer => _layer.instances);
		}

		/// <summary>
		/// Returns all assets contained in any layer in this room.
		/// </summary>
		/// <returns>All assets in this room</returns>
		public IEnumerable<GMRItem> AllAssets()
		{
			return AllLayers()
				.Select(_layer => _layer as GMRAssetLayer)
				.Where(_layer => _layer != null)
				.SelectMany(_layer => _layer.assets);
		}

		/// <summary>
		/// Returns all layers contained in this room, including
		/// all sub-layers
		/// </summary>
		/// <returns>All layers in this room</returns>
		public List<GMRLayer> AllLayers()
		{
			return RetrieveAllSubLayers(this.layers);
		}

		/// <summary>
		/// Pre-order listing: each layer is followed by all of its sub-layers.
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
		/// Sets the owners of all the child IChangeable resources after loading the project.
		/// </summary>
		/// <remarks>
		/// This is equivalent to CopySavedReferences in GM:S 1.x
		/// </remarks>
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
				foreach (var view in views)
					view.Owner = views;
			}
			if (instanceCreationOrder != null)
				instanceCreationOrder.Owner = this;
		}

		void UpdateInheritance()
		{
			// With no parent, existing inheritance links are left as they are.
			if (parentRoom != null)
			{
				roomSettings.inheritedRoom = parentRoom;
				viewSettings.inheritedRoom = parentRoom;
				physicsSettings.inheritedRoom = parentRoom;

				// should not be possible to have parent with different number of views, but...
				for (int i = 0; i < views.Count; i++)
					views[i].inheritedSettings = parentRoom.views[i];
			}
		}

		/// <summary>
		/// Each block breaks inheritance first, which copies the inherited values in, and only then
		/// clears the link, so the effective values survive.
		/// </summary>
		void RemoveInheritance()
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
			foreach (var layer in layers)
				layer.RemoveInheritance();
			inheritCode = false;
			inheritCreationOrder = false;
		}

		#endregion

		#region IChildResource Implementation

		public override void Delete()
		{
			base.Delete();

			foreach (var layer in layers)
				layer.Delete();
		}

		#endregion

		#region Container_Evolution

		public bool ContainsChildren()
		{
			return false;
		}

		public bool ContainsSubResources()
		{
			return true;
		}

		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> list = new List<ResourceBase>();
			foreach (var layer in layers)
			{
				list.Add(layer);
				if (_recursive)
					list.AddRange(layer.GetResources(ContainerSorting.None, _recursive));
			}
			return _sort(list);
		}

		public bool AddResource(ResourceBase _res)
		{
			// Rejects this room itself and anything it already parents. Of the rest, only layers
			// are accepted.
			if (_res == this)
				return false;
			if (_res.parent == this)
				return false;

			if (_res is GMRLayer layer)
			{
				// don't force duplicate removal, too expensive.  We only really need this check when loading
				// rooms with potentially corrupt data, first being saved by this version of ProjectTool
				if (ProjectInfo.IsLoading || !layers.Contains(layer))
				{
					layers.Add(layer);
					return true;
				}
			}
			return false;
		}

		public bool RemoveResource(ResourceBase _res)
		{
			return _res is GMRLayer layer && layers.Remove(layer);
		}

		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			// Any non-blank path must be this room's hosted file. Otherwise nothing is searched.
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

			foreach (var layer in layers)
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

		private bool m_updatingInheritedLayers = false;

		#endregion Container_Evolution
	}
}
