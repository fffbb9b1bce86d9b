/*
 * Represents a room layer that holds nested child layers plus depth, grid, visibility, freeze and
 * filter/effect settings, and can inherit those settings from a same-named layer in a parent room.
 * UpdateInheritance finds that source layer by name and stores it in inheritedLayer, which also
 * subscribes InheritedLayer_OnChanged to the source's changes. While settings inheritance is on,
 * getters return the source's values, and local setters call BreakInheritance first.
 * UpdateInheritedLayers rebuilds the child list to follow the source's children. PostDeserialise
 * and Finalise re-establish each child's parent and OwnerRoom after loading, since neither is
 * serialised.
 */
namespace SolbeTec.ResourcesAUG23;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Inspector23;

/// <summary>
/// Only DataMember properties are saved, so inheritedLayer and OwnerRoom must be rebuilt after
/// loading by UpdateInheritance and Finalise.
/// </summary>
[DataContract]
public class GMRLayer : ResourceBase, IResourceContainer
{
	[DataMember]
	[CanInherit]
	public bool visible
	{
		// A hidden parent layer hides this one whatever its own flag; e.g. parent hidden and
		// mVisible true reads false. Otherwise visibility inheritance defers to the inherited
		// layer, and only then is the stored flag used.
		get
		{
			var p = parent as GMRLayer;
			if (p?.visible == false)
				return p.visible;
			
			if (inheritVisibility && inheritedLayer != null)
				return inheritedLayer.visible;
			
			return GetValue(mVisible);
		}
		set
		{
			// During loading the flag is stored as is, with no cascade to children and no change
			// to inheritance.
			if (ProjectInfo.IsLoading)
			{
				SetValueAndThrowChange(value, ref mVisible);
				return;
			}

			// An explicit change on an active layer ends visibility inheritance, so the new value
			// is not masked by the inherited layer's.
			if (State == ResourceState.Active && inheritedLayer != null && inheritVisibility)
				inheritVisibility = false;

			var p = parent as GMRLayer;
			// Under a hidden parent the call is ignored, so a child cannot be shown while its
			// parent is hidden.
			if (p?.visible == false)
				return;
			
			if (value)	// Done to immediate show in IDE
				SetValueAndThrowChange(value, ref mVisible);

			// Each child runs this same setter, whose hidden-parent check reads this layer. This
			// layer must therefore read visible during the loop, which is why showing stores the
			// flag before it and hiding stores it after.
			foreach (var layer in layers)
				layer.visible = value;

			if (!value) // Hides properly after setting children
				SetValueAndThrowChange(value, ref mVisible);
		}
	}

	[DataMember]
	[CanInherit]
	[Inspectable("Layer_Depth", Category = "Inspector_Category_Properties", CustomLayout = "Inspector_LayerDepth",
		Order = 500, AllowCoalesce = false)]
	public int depth
	{
		// Unlike gridX, the setter does not break inheritance, so a value set while depth is
		// inherited is stored but not returned until inheritLayerDepth is cleared.
		get => inheritLayerDepth && inheritedLayer != null ? inheritedLayer.depth : GetValue(mDepth);
		set => SetValueAndThrowChange(value, ref mDepth);
	}

	[DataMember]
	[CanInherit]
	public bool userdefinedDepth
	{
		get => GetValue(mUserdefinedDepth);
		set => SetValueAndThrowChange(value, ref mUserdefinedDepth);
	}

	[DataMember]
	public bool inheritLayerDepth
	{
		get => GetValue(mInheritLayerDepth);
		set => SetValueAndThrowChange(value, ref mInheritLayerDepth);
	}

	[DataMember]
	public bool inheritLayerSettings
	{
		get => GetValue(mInheritLayerSettings);
		set
		{
			// Rerunning UpdateInheritance relinks the source layer, recopies effect properties and
			// passes the flag down to child layers when sub-layers are inherited.
			SetValueAndThrowChange(value, ref mInheritLayerSettings);
			UpdateInheritance();
		}
	}

	/// <summary>
	/// Null when the parent is a room rather than another layer.
	/// </summary>
	private GMRLayer parentLayer => parent as GMRLayer;

	[DataMember]
	public bool inheritVisibility
	{
		get => GetValue(mInheritVisibility);
		set
		{
			SetValueAndThrowChange(value, ref mInheritVisibility);
			// The visible getters of this layer and of every descendant depend on this flag, so
			// each layer re-announces visible. The callback always returns true, so the whole
			// subtree is visited.
			TraverseLayers(_layer => { _layer.Throw_Change(nameof(visible), null, true); return true; });
		}
	}

	/// <summary>
	/// Traverse through layers
	/// </summary>
	/// <param name="_func">function that takes a GMRLayer as a parameter, and returns whether to continue traversing</param>
	/// <returns>false if traversal was stopped, otherwise true</returns>
	internal bool TraverseLayers(Func<GMRLayer, bool> _func)
	{
		// this will return if the caller returns false
		if (!_func(this))
			return false;

		// this will return if the the children return false
		if (layers != null)
			foreach (var layer in layers)
				if (!layer.TraverseLayers(_func))
					return false;

		// Pre-order, depth first: reaching here means the callback accepted this layer and every
		// descendant.
		return true;
	}

	[DataMember]
	public bool inheritSubLayers
	{
		get => GetValue(mInheritSubLayers);
		set
		{
			// Runs only when the stored value actually changed, and never while loading. Passing
			// isInheritingSubLayers means that switching off rebuilds the list with local layers
			// only, each with settings inheritance cleared.
			if (SetValueAndThrowChange(value, ref mInheritSubLayers) && !ProjectInfo.IsLoading)
				UpdateInheritedLayers(isInheritingSubLayers, true);
		}
	}

	public bool isInheritingSubLayers
	{
		get
		{
			// True only when the room inherits layers, this flag is set, and every ancestor layer
			// up to the room is also inheriting sub-layers.
			if (!OwnerRoom.inheritLayers)
				return false;
			if (!inheritSubLayers)
				return false;

			return parentLayer == null || (parentLayer.isInheritingSubLayers);
		}
	}

	[DataMember]
	[CanInherit]
	public int gridX
	{
		get => inheritLayerSettings && inheritedLayer != null ? inheritedLayer.gridX : GetValue(mGridX);
		set
		{
			// BreakInheritance with its default argument only clears inheritLayerSettings without
			// copying. The getter then returns this new value, and the other settings fall back to
			// their own stored values.
			if (inheritedLayer != null)
				BreakInheritance();
			SetValueAndThrowChange(value, ref mGridX);
		}
	}

	[DataMember]
	[CanInherit]
	public int gridY
	{
		get => inheritLayerSettings && inheritedLayer != null ? inheritedLayer.gridY : GetValue(mGridY);
		set
		{
			if (inheritedLayer != null)
				BreakInheritance();
			SetValueAndThrowChange(value, ref mGridY);
		}
	}

	[DataMember]
	public ResourceList<GMRLayer> layers
	{
		get => GetValue(mLayers);
		set
		{
			// Assigning the list reparents every layer in it to this layer.
			mLayers = value;
			if (mLayers != null)
				foreach (GMRLayer layer in mLayers)
					layer.parent = this;

			Throw_Change("layers");

			// This is needed internally during deserialisation, so if the user
			// had saved this down breaking inheritance, dont break inheritance again
			if (ResourceState.Active == State && inheritSubLayers)
				if (ShouldBreakLayerInheritance())
					inheritSubLayers = false;	// break inheritance
		}
	}

	[DataMember]
	public bool hierarchyFrozen
	{
		get => GetValue(mHierarchyFrozen);
		set
		{
			// Unfreezing is refused while the parent layer is frozen. Freezing always goes through
			// and, for an active layer, cascades to contained items and to every child layer.
			var parentFrozen = (parent as GMRLayer)?.hierarchyFrozen ?? false;
			if (!value && parentFrozen)
				return;

			if (!SetValueAndThrowChange(value, ref mHierarchyFrozen))
				return;
			// If local change, set frozen on all child items and child layers
			if (ResourceState.Active != State)
				return;

			foreach (var res in GetResources(ContainerSorting.None, false).Where(_id => _id is GMRItem))
				(res as GMRItem).frozen = value;
			foreach (var child in layers)
				child.hierarchyFrozen = value;
		}
	}

	//////////////////////////////////////////////////////////////
	#region Filters & Effects
	[DataMember]
	[CanInherit]
	[Inspectable("Inspector_Category_FiltersEffects",
		Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectsCategory",
		Order = 510, CreateCategory = true, AllowCoalesce = false)]
	public bool effectEnabled
	{
		get => inheritLayerSettings && inheritedLayer != null ? inheritedLayer.effectEnabled : GetValue(mEffectEnabled);
		set
		{
			if (inheritedLayer != null)
				BreakInheritance();
			SetValueAndThrowChange(value, ref mEffectEnabled);
		}
	}

	[DataMember]
	[CanInherit]
	[Inspectable("RoomEffect_EffectType", Category = "Inspector_Category_FiltersEffects",
		CustomLayout = "Inspector_LayerEffectType", AllowCoalesce = false, Order = 520)]
	public string effectType
	{
		get => inheritLayerSettings && inheritedLayer != null ? inheritedLayer.effectType : GetValue(mEffectType);
		set
		{
			if (inheritedLayer != null)
				BreakInheritance();
			SetValueAndThrowChange(value, ref mEffectType);
		}
	}

	[DataMember]
	[Inspectable(Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectProps",
		Order = 530, AllowCoalesce = false)]
	public ResourceList<GMEffectProp> properties
	{
		get => GetValue(mProperties);
		// Change is raised even for the same list reference, which CopyEffectProperties relies on
		// when it assigns mProperties back to itself.
		set => SetValueAndAlwaysThrowChange(value, ref mProperties);
	}
	#endregion

	//////////////////////////////////////////////////////////////
	#region Layer Inheritance
	public GMRLayer inheritedLayer
	{
		get => mInheritedLayer;
		set
		{
			// Moves the change subscription from the old source to the new one, so only the
			// current inherited layer notifies this layer.
			if (value != mInheritedLayer)
			{
				if (mInheritedLayer != null)
					mInheritedLayer.StopWatchingForChange(InheritedLayer_OnChanged);
				
				mInheritedLayer = value;
				Throw_Change("inheritedLayer");

				if (mInheritedLayer != null)
					mInheritedLayer.StartWatchingForChange(InheritedLayer_OnChanged);
			}
		}
	}

	public GMRoom OwnerRoom
	{
		get => mOwnerRoom;
		set
		{
			mOwnerRoom = value;
			Throw_Change("OwnerRoom");
		}
	}

	/// <summary>
	/// Relinking happens only for active layers. A top-level layer matches by name among the parent
	/// room's layers. A sub-layer then matches by name among its parent layer's source's children,
	/// overriding the first match: e.g. child "Trees" under "Tiles" links to "Trees" under the
	/// parent room's "Tiles". When nothing matches, the previous link is kept.
	/// </summary>
	public virtual void UpdateInheritance()
	{
		if (ResourceState.Active != State)
			return;

		if (OwnerRoom?.parentRoom != null)
		{
			var parentLayer = OwnerRoom.parentRoom.layers.Find(x => x.name == name);
			if (parentLayer != null)
				inheritedLayer = parentLayer;
		}

		// Scene inheritance
		if (parent is GMRLayer)
		{
			GMRLayer parentLayer = (parent as GMRLayer).inheritedLayer;
			if (parentLayer != null)
			{
				var inheritedSubLayer = parentLayer.layers.Find(x => x.name == name);
				if (inheritedSubLayer != null)
					inheritedLayer = inheritedSubLayer;
			}
		}

		if (inheritLayerSettings)
			InheritAll(false);
		if (inheritedLayer != null)
			if (inheritLayerSettings)
				CopyEffectProperties();

		// Update sub layers
		if (inheritSubLayers)
			foreach (GMRLayer layer in layers)
			{
				if (!ProjectInfo.IsLoading)
				{
					// SetValueAndThrowChange not allow since it breaks inheritance
					layer.inheritLayerSettings = inheritLayerSettings;
				}
				else
				{
					layer.UpdateInheritance();
				}
			}
	}

	/// <summary>
	/// With _break set, every CanInherit property first gets the value currently read from the
	/// inherited layer, copied by reflection while the link still exists. The layer therefore looks
	/// unchanged once settings inheritance is switched off.
	/// </summary>
	public virtual void BreakInheritance(bool _break = false)
	{
		if (ResourceState.Active != State) return;
		if (_break)
		{
			if (inheritedLayer != null)
				foreach (var p in GetType().GetProperties())
					if (p.IsDefined(typeof(CanInheritAttribute)))
						p.SetValue(this, p.GetValue(inheritedLayer));
		}
		if (inheritLayerSettings)
			inheritLayerSettings = false;
	}

	/// <summary>
	/// With _fromNewRoom true, settings, depth and visibility inheritance are switched on for the
	/// whole subtree. With false, the flags are left as they are and the call only recurses.
	/// </summary>
	public virtual void InheritAll(bool _fromNewRoom = true)
	{
		// If array was set fromOwnerRoom, we dont want to remove 'inheritedLayer'
		// but we do need to update the inheritance of our children
		if (_fromNewRoom)
		{
			inheritLayerSettings = true;
			inheritLayerDepth = true;
			inheritVisibility = true;
		}

		// Apply changes to children
		foreach (GMRLayer child in layers)
			child.InheritAll(_fromNewRoom);
	}

	/// <summary>
	/// Values are frozen in before the link is cleared, because BreakInheritance(true) reads them
	/// from inheritedLayer.
	/// </summary>
	internal virtual void RemoveInheritance()
	{
		BreakInheritance(true);
		inheritedLayer = null;
		foreach (GMRLayer child in layers)
			child.RemoveInheritance();
	}

	/// <summary>
	/// Example: source children [A, B] and ours [B, X]. A is missing, so it is duplicated and
	/// linked. B is relinked and moved. Leftover X is inserted at index 0, giving [X, A, B], with
	/// X's settings inheritance cleared. Without a source layer, nothing changes.
	/// </summary>
	internal void UpdateInheritedLayers(bool _inherit, bool _inheritLayerSettings)
	{
		if (inheritedLayer == null)
			return;

		m_updatingInheritedLayers = true;
		var newLayers = new ResourceList<GMRLayer>();
		var ourLayers = new ResourceList<GMRLayer>(layers.ToList());
        if (inheritSubLayers && _inherit)
		{
            var inheritedLayers = new ResourceList<GMRLayer>((inheritedLayer.layers.ToList()));
            foreach (GMRLayer iLayer in inheritedLayers)
			{
				var ourLayer = ourLayers.Find(x => x.name == iLayer.name);
				if (ourLayer != null)
				{
					// Set new inherited (or null) and remove - will be added to top of list
					ourLayer.inheritedLayer = _inherit ? iLayer : null;
					if (_inheritLayerSettings)
						ourLayer.inheritLayerSettings = _inherit;
					ourLayers.Remove(ourLayer);

                    ourLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
				}
				else
				{
                        // Inherited layer could not be found, lets add one

                        ourLayer = iLayer.Duplicate(true) as GMRLayer;
                        ourLayer.name = iLayer.name;
                        ourLayer.parent = this;
                        ourLayer.inheritedLayer = iLayer;
                        ourLayer.OwnerRoom = OwnerRoom;

					ourLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);

					if (!ProjectInfo.IsLoading)	// Exporting will re-export layer settings for us
					{
						// A new duplicate needs PostDeserialise to wire its children and run
						// Finalise before its flag is set.
						ourLayer.PostDeserialise(project);
						// If SetValueAndThrowChange is called, the inheritance will be broken
						ourLayer.inheritLayerSettings = _inherit;
					}
				}
				// Add this in same order as inherited one - add to top
				newLayers.Add(ourLayer);
			}
		}

		// Add any additional layers from our layers - process bottom to top of list
		for (int i = ourLayers.Count - 1; i >= 0; i--)
		{
			GMRLayer ourLayer = ourLayers[i];
			ourLayer.inheritLayerSettings = false;
			newLayers.Insert(0, ourLayer); // Add to top to preserve order
		}

		layers = newLayers;

		m_updatingInheritedLayers = false;
	}

	/// <summary>
	/// Returns false while a rebuild is running, without a source layer with children, or without
	/// an owner room. Otherwise GMRoom.InheritanceLayersDiffer compares the source's children with
	/// ours.
	/// </summary>
	internal bool ShouldBreakLayerInheritance()
	{
		if (m_updatingInheritedLayers)
			return false;

		var inheritedLayers = inheritedLayer?.layers;
		if (inheritedLayers == null)
			return false;
		if (OwnerRoom == null)
			return false;

		return GMRoom.InheritanceLayersDiffer(inheritedLayers, layers);
	}
	#endregion

	// "inheritedLayer" acquired from copy-pasted resources will always throw changed
	// which will invoke here to update the name and properties to new inherited layer
	private void InheritedLayer_OnChanged(object _sender, string _propertyName)
	{
		// Acts only while settings are inherited and the source is active. A change to the
		// source's properties recopies them. A change to effectType is re-raised so views re-read
		// the inherited getter. A non-empty name is followed. A changed GMEffectProp value is
		// copied into the local property of the same name, and is ignored when no name matches.
		if (inheritLayerSettings && inheritedLayer != null && inheritedLayer.IsActive)
		{
			var source = (_sender as GMRLayer);
			if (_sender == inheritedLayer)
			{
				switch (_propertyName)
				{
					case nameof(properties): CopyEffectProperties(); break;
					case nameof(effectType): Throw_Change(_propertyName); break;
					case nameof(name): if (!string.IsNullOrEmpty(source.name)) name = source.name; break;
				}
			}
			else if (_sender is GMEffectProp && _propertyName == nameof(GMEffectProp.value))
			{
				// Intended to be called from within this class as mProperties refers to local instance
				GMEffectProp currProp = _sender as GMEffectProp;
				mProperties.Find(_prop => _prop.name == currProp.name)?.CopyValue(currProp);
			}
		}
	}

	private void CopyEffectProperties()
	{
		// Skipped while saving or without a project or source. Builds a new list of GMEffectProp
		// objects made from the source's, sets their owner chain, and raises the property change.
		// effectType is synchronised and announced only when it differs.
		if (project != null && !project.isSaving && mInheritedLayer != null)
		{
			var props = mInheritedLayer.properties.Select(_prop => new GMEffectProp(_prop));
			mProperties = new ResourceList<GMEffectProp>(props);
			foreach (var prop in properties)
				prop.Owner = mProperties;
			mProperties.Owner = this;
			properties = mProperties;
			
			if (mEffectType != mInheritedLayer.effectType)
			{
				mEffectType = mInheritedLayer.effectType;
				Throw_Change(nameof(effectType));
			}
		}
	}

	/// <summary>
	/// Each child is given this layer as parent and this layer's room before its own
	/// PostDeserialise, so deeper levels see their ancestors during loading.
	/// </summary>
	public override void PostDeserialise(GMProject _project)
	{
		base.PostDeserialise(_project);

		foreach (GMRLayer layer in layers)
		{
			layer.parent = this;
			layer.OwnerRoom = OwnerRoom;
			layer.PostDeserialise(_project);
		}

		RemoveBadReferences();
		Finalise();
	}

	protected override void SetIChangeableOwners()
	{
		// Deserialising layers sets mLayers.Owner in PostDeserialise, but copying two instances
		// of the same layer, modifying one causes some view models referring to mLayers of
		// other instances to become invalid, which possibly causes modifying of other rooms
		// That's why it is triple-sure set here
		if (layers != null)
			layers.Owner = this;

		// Owner chain: the list is owned by this layer, and each property is owned by the list.
		if (mProperties != null)
		{
			mProperties.Owner = this;
			foreach (var prop in mProperties)
				prop.Owner = mProperties;
		}
	}

	public override void Finalise()
	{
		// With any other kind of parent, OwnerRoom keeps its current value.
		if (parent is GMRoom)
			OwnerRoom = (GMRoom)parent;
		else if (parent is GMRLayer)
			OwnerRoom = ((GMRLayer)parent).OwnerRoom;

		base.Finalise();
	}

	public override void Restore()
	{
		// Children are restored before this layer.
		foreach (GMRLayer child in layers)
			child.Restore();

		base.Restore();
	}

	public override void Delete()
	{
		// Children are deleted before this layer.
		foreach (GMRLayer child in layers)
			child.Delete();

		base.Delete();
	}

	/// <summary>
	/// Returns an empty path whatever name is given.
	/// </summary>
	public override string GetPath(string _name = null) => string.Empty;

	//////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////
	#region private methods
	internal virtual void RemoveDeletedItem(GMRItem _item) { }
	#endregion

	//////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////
	#region IResourceContainer implementation
	public virtual bool ContainsChildren() => false;
	public virtual bool ContainsSubResources() => true;

	/// <summary>
	/// Each child is followed by its own descendants when recursive. Every level sorts its own
	/// sublist, and the full list is sorted once more here.
	/// </summary>
	public virtual IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
	{
		var list = new List<ResourceBase>();
		foreach (var child in layers)
		{
			list.Add(child);
			if (_recursive)
				list.AddRange(child.GetResources(_sort, _recursive));
		}
			
		return _sort(list);
	}

	public virtual bool AddResource(ResourceBase _res)
	{
		// While loading, a layer already in the list is added again. Otherwise duplicates and
		// non-layers are rejected.
		if (_res is GMRLayer layer)
			if (ProjectInfo.IsLoading || !layers.Contains(layer))
			{
				layers.Add(layer);
				return true;
			}
		
		return false;
	}

	public virtual bool RemoveResource(ResourceBase _res)
	{
		if (_res is not GMRLayer layer)
			return false;
		
		return layers.Remove(layer);
	}

	/// <summary>
	/// Names are matched depth first. A child's subtree is searched before the next sibling, so a
	/// same-named grandchild under an earlier child wins over a later direct child.
	/// </summary>
	public virtual bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
	{
		// check if its us
		if (_resourceName == name)
		{
			_res = this;
			return true;
		}
		
		// search the children
		foreach (ResourceBase child in layers)
		{
			// check if its the child
			if (_resourceName == child.name)
			{
				_res = child;
				return true;
			}
			
			// go one level down
			if (_recursive)
				if (child.GetResource(_resourceName, _resourcePath, _recursive, out _res))
					return true;
		}
		_res = null;
		return false;
	}
	#endregion

	//////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////
	//////////////////////////////////////////////////////////////
	#region private members
	private bool mVisible = true;
	private int mDepth;
	private bool mUserdefinedDepth;
	private bool mInheritLayerDepth;
	private bool mInheritLayerSettings;
	private bool mInheritVisibility = true;
	private bool mInheritSubLayers = true;
	private bool mHierarchyFrozen;
	
	private int mGridX = 32;
	private int mGridY = 32;

	private ResourceList<GMRLayer> mLayers = new ResourceList<GMRLayer>();

	// Filters & Effects
	private bool mEffectEnabled = true;
	private string mEffectType;
	private ResourceList<GMEffectProp> mProperties = new ResourceList<GMEffectProp>();

	private GMRLayer mInheritedLayer;
	private GMRoom mOwnerRoom;
	
	/// <summary>
	/// True only while UpdateInheritedLayers is rebuilding the child list.
	/// </summary>
	private bool m_updatingInheritedLayers;
	#endregion
}
