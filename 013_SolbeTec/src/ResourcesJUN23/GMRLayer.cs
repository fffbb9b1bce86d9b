/*
 * Models one layer of a room: a node in a tree of child layers that can mirror a same-named layer
 * of a parent room through `inheritedLayer`. When the matching inherit flag is set, getters read
 * the value from the inherited layer. Setters for grid and effect settings end that link instead.
 * `UpdateInheritance` finds the layer to mirror by name, `UpdateInheritedLayers` rebuilds the
 * child list to match the inherited layer's children, and a change subscription keeps names and
 * effect properties in step. Visibility and freezing are pushed down the tree, and the container
 * methods list, add, remove and look up child layers by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections;
using System.Runtime.Serialization.Json;
using System.Reflection;
using CoreResources;
using SolbeTec.Inspector23;


namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// Only `[DataMember]` members are serialised, so `inheritedLayer` and `OwnerRoom` are rebuilt
    /// after loading by `Finalise` and `UpdateInheritance`.
    /// </summary>
    [DataContract]
    public class GMRLayer : ResourceBase, IResourceContainer
    {
        private bool mVisible = true;
        [DataMember]
        [CanInherit]
        public bool visible
        {
            get
            {
                // The checks run in priority order: a hidden parent layer wins over inheritance,
                // and inheritance wins over this layer's own value. For example, a parent
                // returning false makes this return false even when `mVisible` is true.
                GMRLayer _parentLayer = parent as GMRLayer;
                // if our parent is not visible
                if (_parentLayer?.visible == false)
                {
                    return _parentLayer.visible;
                }
                // Check whether we inherit - need to handle parent being visible whilst child is not
                if (inheritVisibility && inheritedLayer != null)
                {
                    return inheritedLayer.visible;
                }
                return GetValue(mVisible, "visible");
            }
            set
            {
                // While a project loads, the stored value is restored as it is, without breaking
                // inheritance or touching child layers.
                if (ProjectInfo.IsLoading)
                {
                    SetValueAndThrowChange(value, ref mVisible, "visible");
                    return;
                }
                // Editing visibility on an active layer detaches it from the inherited layer's
                // visibility, so the new value is the one the getter reports.
                if (ResourceState.Active == State && inheritedLayer != null && inheritVisibility)
                {
                    // we are trying to change our visibility, but are still referring to the inherited layer, break visibility here
                    inheritVisibility = false;
                }

                // Need to check that this layer is not in a chain of visible inheritance
                if ((parent as GMRLayer)?.visible == false)
                {
                    return;
                }
                // Showing sets this layer before its children, and hiding sets it after them. Each
                // child's setter returns early when its parent reads as hidden, so hiding this
                // layer first would leave the children unchanged.
                if (value)
                {
                    SetValueAndThrowChange(value, ref mVisible, "visible");
                }

                foreach (GMRLayer iLayer in layers)
                {
                    iLayer.visible = value;
                }

                if (!value)
                {
                    SetValueAndThrowChange(value, ref mVisible, "visible");
                }
            }
        }

        private int mDepth;
        [DataMember]
        [CanInherit]
        [Inspectable("Layer_Depth", null, 62, Category = "Inspector_Category_Properties", CustomLayout = "Inspector_LayerDepth", AllowCoalesce=false, Order=500)]
        public int depth
        {
            get
            {
                // Depth has its own inherit flag, separate from `inheritLayerSettings`.
                if (inheritLayerDepth && inheritedLayer != null)
                {
                    return inheritedLayer.depth;
                }
                return GetValue(mDepth, "depth");
            }
            set
            {
                // Unlike the grid and effect setters, this does not break inheritance. While
                // `inheritLayerDepth` is set, the stored value stays hidden behind the inherited
                // one.
                SetValueAndThrowChange(value, ref mDepth, "depth");
            }
        }

        private bool mUserdefinedDepth;
        [DataMember]
        [CanInherit]
        public bool userdefinedDepth
        {
            get
            {
                return GetValue(mUserdefinedDepth, "userdefinedDepth");
            }
            set
            {
                SetValueAndThrowChange(value, ref mUserdefinedDepth, "userdefinedDepth");
            }
        }

        private bool mInheritLayerDepth;
        [DataMember]
        public bool inheritLayerDepth
        {
            get
            {
                return GetValue(mInheritLayerDepth, "inheritLayerDepth");
            }
            set
            {
                SetValueAndThrowChange(value, ref mInheritLayerDepth, "inheritLayerDepth");
            }
        }

        private bool mInheritLayerSettings;
        [DataMember]
        public bool inheritLayerSettings
        {
            get
            {
                return GetValue(mInheritLayerSettings, "inheritLayerSettings");
            }

            set
            {
                // After storing the flag, `UpdateInheritance` re-resolves the inherited layer and
                // passes the flag down to the child layers.
                SetValueAndThrowChange(value, ref mInheritLayerSettings, "inheritLayerSettings");
                UpdateInheritance();
            }
        }

        GMRLayer parentLayer
        {
            // This is null when the parent is a room rather than a layer.
            get { return parent as GMRLayer; }
        }
        private bool mInheritVisibility = true;
        [DataMember]
        public bool inheritVisibility
        {
            get
            {
                return GetValue(mInheritVisibility, "inheritVisibility");
            }

            set
            {
                SetValueAndThrowChange(value, ref mInheritVisibility, "inheritVisibility");
                // Every layer in the subtree raises a change for "visible", because their
                // effective visibility reads through this layer's `visible` getter.
                TraverseLayers((GMRLayer _layer) => { _layer.Throw_Change("visible", null, true); return true; });

            }

        }
        /// <summary>
        /// Visits the tree depth-first in pre-order, this layer before its children. The first
        /// false returned by `_func` stops the whole walk and is passed back up. A null `layers`
        /// list is skipped.
        /// </summary>
        internal bool TraverseLayers(Func<GMRLayer, bool> _func)
        {
            if (!_func(this))
            {
                return false;
            }
            if (layers != null)
            {
                foreach (var layer in layers)
                {
                    if (!layer.TraverseLayers(_func))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private bool mInheritSubLayers = true;
        [DataMember]
        public bool inheritSubLayers
        {
            get
            {
                return GetValue(mInheritSubLayers, "inheritSubLayers");
            }
            set
            {
                // The child list is rebuilt only when the setter reports a change and no project
                // is loading. `isInheritingSubLayers` also takes the room flag and the ancestor
                // flags into account.
                if (SetValueAndThrowChange(value, ref mInheritSubLayers, "inheritSubLayers") && !ProjectInfo.IsLoading)
                {
                    UpdateInheritedLayers(isInheritingSubLayers, true);
                }
            }
        }

        public bool isInheritingSubLayers
        {
            get
            {
                // This is true only when the owner room inherits layers, this layer's flag is set,
                // and every ancestor layer's flag is set as well. One ancestor with
                // `inheritSubLayers` false makes the whole branch below it false.
                if (!OwnerRoom.inheritLayers)
                {
                    return false;
                }
                if (!inheritSubLayers)
                {
                    return false;
                }
                return parentLayer == null ? true : parentLayer.isInheritingSubLayers;
            }
        }

        private int mGridX = 32;
        [DataMember]
        [CanInherit]
        public int gridX
        {
            get
            {
                if (inheritLayerSettings && inheritedLayer != null)
                {
                    return inheritedLayer.gridX;
                }
                return GetValue(mGridX, "gridX");
            }
            set
            {
                // Any write while a layer is linked clears `inheritLayerSettings` without copying
                // values, so the getter switches to the value written next. For example, writing
                // 16 to a layer mirroring 32 makes `gridX` read 16 from then on.
                if (inheritedLayer != null)
                {
                    BreakInheritance();
                }
                SetValueAndThrowChange(value, ref mGridX, "gridX");
            }
        }

        private int mGridY = 32;
        [DataMember]
        [CanInherit]
        public int gridY
        {
            get
            {
                if (inheritLayerSettings && inheritedLayer != null)
                {
                    return inheritedLayer.gridY;
                }
                return GetValue(mGridY, "gridY");
            }
            set
            {
                if (inheritedLayer != null)
                {
                    BreakInheritance();
                }
                SetValueAndThrowChange(value, ref mGridY, "gridY");
            }
        }

        private ResourceList<GMRLayer> mLayers = new ResourceList<GMRLayer>();
        [DataMember]
        public ResourceList<GMRLayer> layers
        {
            get
            {
                return GetValue(mLayers, "layers");
            }
            set
            {
                // The list is assigned directly rather than through `SetValueAndThrowChange`, and
                // each child is reparented to this layer.
                mLayers = value;
                if (mLayers != null)
                {
                    foreach (GMRLayer iLayer in mLayers)
                    {
                        iLayer.parent = this;
                    }
                }
                Throw_Change("layers");

                // On an active layer, assigning a child list that no longer matches the inherited
                // layer's children turns off sub-layer inheritance. `UpdateInheritedLayers` sets a
                // guard so its own assignment does not trigger this.
                if (ResourceState.Active == State && inheritSubLayers)
                {
                    // need to break inheritance of sublayers if we are active and not loading
                    if (ShouldBreakLayerInheritance())
                    {
                        inheritSubLayers = false;
                    }
                }
            }
        }

        private bool mHierarchyFrozen;
        [DataMember]
        public bool hierarchyFrozen
        {
            get { return GetValue(mHierarchyFrozen, "hierarchyFrozen"); }
            set
            {
                GMRLayer parentLayer = (parent as GMRLayer);
                // A child cannot be unfrozen while its parent is frozen. Freezing is always
                // accepted.
                if (!value && parentLayer?.hierarchyFrozen == true)
                {
                    // do not unfreeze if the parent is frozen !!
                    return;
                }
                if (SetValueAndThrowChange(value, ref mHierarchyFrozen, "hierarchyFrozen"))
                {
                    if (ResourceState.Active == State)
                    {
                        // The items among the resources `GetResources` returns, taken without
                        // recursion or sorting, receive the same frozen flag.
                        var itemResources = GetResources(ContainerSorting.None, false).Where(_id => _id is GMRItem);
                        foreach (ResourceBase iRes in itemResources)
                        {
                            (iRes as GMRItem).frozen = value;
                        }

                        // The field is already set before the recursion starts, so when
                        // unfreezing, each child's parent check sees this layer as unfrozen and
                        // the change continues down the tree.
                        foreach (GMRLayer iLayer in layers)
                        {
                            iLayer.hierarchyFrozen = value;
                        }
                    }
                }

            }
        }
        private bool mEffectEnabled = true;
        [DataMember]
        [CanInherit]
        [Inspectable("Inspector_Category_FiltersEffects", null, 232, Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectsCategory", CreateCategory = true, AllowCoalesce = false, Order = 510)]
        public bool effectEnabled
        {
            get
            {
                if (inheritLayerSettings && inheritedLayer != null)
                {
                    return inheritedLayer.effectEnabled;
                }
                return GetValue(mEffectEnabled, "effectEnabled");
            }
            set
            {
                if (inheritedLayer != null)
                {
                    BreakInheritance();
                }
                SetValueAndThrowChange(value, ref mEffectEnabled, "effectEnabled");
            }
        }

        private string mEffectType;
        [DataMember]
        [CanInherit]
        [Inspectable("RoomEffect_EffectType", null, 249, Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectType", AllowCoalesce = false, Order = 520)]
        public string effectType
        {
            get
            {
                if (inheritLayerSettings && inheritedLayer != null)
                {
                    return inheritedLayer.effectType;
                }
                return GetValue(mEffectType, "effectType");
            }
            set
            {
                if (inheritedLayer != null)
                {
                    BreakInheritance();
                }
                SetValueAndThrowChange(value, ref mEffectType, "effectType");
            }
        }

        private ResourceList<GMEffectProp> mProperties = new ResourceList<GMEffectProp>();
        [Inspectable("", null, 267, Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectProps", AllowCoalesce = false, Order = 530)]
        [DataMember]
        public ResourceList<GMEffectProp> properties
        {
            get
            {
                return GetValue(mProperties, "properties");
            }
            set
            {
                // A change is always raised here, even when the same list is assigned again.
                // `CopyEffectProperties` depends on this.
                SetValueAndAlwaysThrowChange(value, ref mProperties, "properties");
            }
        }

        private GMRLayer mInheritedLayer;
        public GMRLayer inheritedLayer
        {
            get
            {
                return mInheritedLayer;
            }
            // The change subscription moves from the old layer to the new one, so at most one
            // inherited layer is watched. Assigning the current layer again does nothing.
            set
            {
                if (value != mInheritedLayer)
                {
                    if (mInheritedLayer != null)
                    {
                        mInheritedLayer.StopWatchingForChange(InheritedLayer_OnChanged);
                    }

                    mInheritedLayer = value;
                    Throw_Change("inheritedLayer");

                    if (mInheritedLayer != null)
                    {
                        mInheritedLayer.StartWatchingForChange(InheritedLayer_OnChanged);
                    }
                }
            }
        }

        private GMRoom mOwnerRoom;
        public GMRoom OwnerRoom
        {
            get
            {
                return mOwnerRoom;
            }

            set
            {
                mOwnerRoom = value;
                Throw_Change("OwnerRoom");
            }
        }

        public virtual void UpdateInheritance()
        {
            // Runs only on active layers.
            if (ResourceState.Active != State)
            {
                return;
            }
            if (OwnerRoom?.parentRoom != null)
            {
                // The first lookup is by name among the top-level layers of the owner room's
                // parent room. The match from the parent layer's inherited children below replaces
                // it if one is found. With no match at all, the existing `inheritedLayer` is kept.
                GMRLayer newInheritedLayer = OwnerRoom.parentRoom.layers.Find(x => x.name == name);
                if (newInheritedLayer != null)
                {
                    inheritedLayer = newInheritedLayer;
                }
            }
            if (parent is GMRLayer)
            {
                GMRLayer parentLayer = (parent as GMRLayer).inheritedLayer;
                if (parentLayer != null)
                {
                    GMRLayer newInheritedLayer = parentLayer.layers.Find(x => x.name == name);
                    if (newInheritedLayer != null)
                    {
                        inheritedLayer = newInheritedLayer;
                    }
                }
            }
            if (inheritLayerSettings)
            {
                InheritAll(false);
            }

            if (inheritedLayer != null && inheritLayerSettings)
            {
                CopyEffectProperties();
            }

            if (inheritSubLayers)
            {
                foreach (GMRLayer iLayer in layers)
                {
                    // During loading, children recompute their inheritance directly. Otherwise the
                    // flag is assigned to each child, and their setter calls `UpdateInheritance`
                    // on them.
                    if (ProjectInfo.IsLoading)
                    {
                        iLayer.UpdateInheritance();
                    }
                    else
                    {
                        iLayer.inheritLayerSettings = inheritLayerSettings;
                    }
                }
            }
        }

        /// <summary>
        /// With `_break` true, every `[CanInherit]` property is copied from the inherited layer
        /// through the public setters, so the layer keeps its current appearance once the link is
        /// gone. Those setters call `BreakInheritance()` with `_break` false, and that only clears
        /// the flag, so the copying does not recurse.
        /// </summary>
        public virtual void BreakInheritance(bool _break = false)
        {
            if (ResourceState.Active != State)
            {
                return;
            }

            if (_break)
            {
                // copy current object's state to inheritedObject data
                if (inheritedLayer != null)
                {
                    // copy anything that can be inherited
                    PropertyInfo[] props = GetType().GetProperties();
                    foreach (PropertyInfo prop in props)
                    {
                        if (prop.IsDefined(typeof(CanInheritAttribute)))
                        {
                            prop.SetValue(this, prop.GetValue(inheritedLayer));
                        }
                    }
                }
            }

            if (inheritLayerSettings)
            {
                inheritLayerSettings = false;
            }
        }

        public virtual void InheritAll(bool _fromNewRoom = true)
        {
            // With `_fromNewRoom` true, all three inherit flags are turned on for every layer in
            // the subtree.
            if (_fromNewRoom)
            {
                inheritLayerSettings = true;
                inheritLayerDepth = true;
                inheritVisibility = true;
            }
            foreach (GMRLayer iLayer in layers)
            {
                iLayer.InheritAll(_fromNewRoom);
            }
        }

        internal virtual void RemoveInheritance()
        {
            // The values must be copied before the link is cleared, because copying only happens
            // while `inheritedLayer` is non-null.
            BreakInheritance(true);
            inheritedLayer = null;

            foreach (GMRLayer iLayer in layers)
            {
                iLayer.RemoveInheritance();
            }
        }


        /// <summary>
        /// This is set while `UpdateInheritedLayers` rebuilds the child list, so
        /// `ShouldBreakLayerInheritance` does not see a temporary mismatch.
        /// </summary>
        bool m_updatingInheritedLayers;
        /// <summary>
        /// Rebuilds the children to follow `inheritedLayer.layers`. A child with a matching name is
        /// kept and relinked, and a missing child is created as a duplicate. Local-only children
        /// come first in their original order, followed by the inherited ones in the inherited
        /// order. For example, local [A, X, B] and inherited [B, C] produce [A, X, B, C].
        /// </summary>
        internal void UpdateInheritedLayers(bool _inherit, bool _inheritLayerSettings)
        {
            if (inheritedLayer == null)
            {
                return;
            }
            m_updatingInheritedLayers = true;
            ResourceList<GMRLayer> newLayers = new ResourceList<GMRLayer>();
            // This is a copy, because matched layers are removed from it while the loop runs.
            ResourceList<GMRLayer> myLayers = new ResourceList<GMRLayer>(layers.ToList());
            if (inheritSubLayers && _inherit)
            {
                ResourceList<GMRLayer> inheritedLayers = new ResourceList<GMRLayer>(inheritedLayer.layers.ToList());

                foreach (GMRLayer iLayer in inheritedLayers)
                {
                    GMRLayer layer = myLayers.Find(x => x.name == iLayer.name);
                    if (layer != null)
                    {
                        // include existing layer, layer not created
                        layer.inheritedLayer = _inherit ? iLayer : null;
                        if (_inheritLayerSettings)
                        {
                            layer.inheritLayerSettings = _inherit;
                        }
                        // Matched layers are removed here, so what remains in `myLayers` are the
                        // local-only layers handled below.
                        myLayers.Remove(layer);
                        layer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
                    }
                    else
                    {
                        // include new layer, newly created
                        layer = iLayer.Duplicate(true) as GMRLayer;
                        layer.name = iLayer.name;
                        layer.parent = this;
                        layer.inheritedLayer = iLayer;
                        layer.OwnerRoom = OwnerRoom;
                        layer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
                        // Outside loading, the new layer is finished and switched to inheriting
                        // immediately. During loading this happens later through
                        // `PostDeserialise`.
                        if (!ProjectInfo.IsLoading)
                        {
                            layer.PostDeserialise(project);
                            layer.inheritLayerSettings = _inherit;
                        }
                    }
                    newLayers.Add(layer);
                }
            }
            // Walking backwards while inserting at index 0 keeps the leftover layers in their
            // original order. They stop inheriting settings because they have no counterpart.
            for (int iIter = myLayers.Count - 1; iIter >= 0; iIter--)
            {
                GMRLayer iLayer = myLayers[iIter];
                iLayer.inheritLayerSettings = false;
                newLayers.Insert(0, iLayer);
            }
            // The `layers` setter reparents the children and raises a change, and the guard flag
            // keeps this assignment from turning off `inheritSubLayers`.
            layers = newLayers;
            m_updatingInheritedLayers = false;
        }

        internal bool ShouldBreakLayerInheritance()
        {
            // This returns false during a rebuild, without inherited children, or without an owner
            // room. Otherwise `GMRoom.InheritanceLayersDiffer` compares the two lists.
            if (m_updatingInheritedLayers)
            {
                return false;
            }
            ResourceList<GMRLayer> inheritedLayers = inheritedLayer?.layers;
            if (inheritedLayers == null)
            {
                return false;
            }
            if (OwnerRoom == null)
            {
                return false;
            }
            return GMRoom.InheritanceLayersDiffer(inheritedLayers, layers);
        }

        private void InheritedLayer_OnChanged(object _sender, string _propertyName)
        {
            // Events are handled only while settings are inherited and the inherited layer is
            // active. Property names not listed below need no action, because the getters already
            // read through.
            if (inheritLayerSettings && inheritedLayer != null && inheritedLayer.IsActive)
            {
                if (_sender as GMRLayer == inheritedLayer)
                {
                    // This local variable shadows the property of the same name, but it refers to
                    // the same object, as the check above shows.
                    GMRLayer inheritedLayer = _sender as GMRLayer;
                    switch (_propertyName)
                    {
                        case "name":
                            {
                                // name of the inherited layer has changed
                                if (!string.IsNullOrEmpty(inheritedLayer.name))
                                {
                                    // A rename of the inherited layer is followed unless the new
                                    // name is empty. Keeping the names equal keeps the name
                                    // lookups working.
                                    name = inheritedLayer.name;
                                }
                            }
                            break;
                        case "effectType":
                        case "properties":
                            if (_propertyName == "properties")
                            {
                                CopyEffectProperties();
                            }
                            else
                            {
                                // `effectType` already reads through the inherited layer, so only
                                // a change notification is needed.
                                Throw_Change(_propertyName);
                            }
                            break;
                    }
                }
                else if (_sender as GMEffectProp != null && _propertyName == "value")
                {
                    // When an individual effect property's value changes, it is copied into the
                    // local property with the same name. If no local property has that name,
                    // nothing happens.
                    GMEffectProp prop = _sender as GMEffectProp;
                    GMEffectProp myProp = mProperties.Find(_prop => _prop.name == prop.name);
                    myProp?.CopyValue(prop);
                }

            }
        }

        private void CopyEffectProperties()
        {
            // This is skipped while the project is saving.
            if (project != null && !project.isSaving && inheritedLayer != null)
            {
                // Each property is rebuilt through the `GMEffectProp` copy constructor, so this
                // layer gets its own objects rather than the inherited ones.
                IEnumerable<GMEffectProp> props = inheritedLayer.properties.Select(_prop => new GMEffectProp(_prop));
                mProperties = new ResourceList<GMEffectProp>(props);

                foreach (GMEffectProp iProp in properties)
                {
                    // The ownership is set in two levels, each property owned by the list and the
                    // list owned by the layer, the same as in `SetIChangeableOwners`.
                    iProp.Owner = mProperties;
                }
                mProperties.Owner = this;
                // Assigning through the setter always raises "properties", even though the field
                // already holds this list.
                properties = mProperties;


                if (mEffectType != inheritedLayer.effectType)
                {
                    // The field is written directly, because the `effectType` setter would break
                    // inheritance.
                    mEffectType = inheritedLayer.effectType;
                    Throw_Change("effectType");
                }
            }
        }



        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // Each child gets its parent and owner room before its own `PostDeserialise` runs, so
            // its `Finalise` can resolve the owner room.
            foreach (GMRLayer iLayer in layers)
            {
                iLayer.parent = this;
                iLayer.OwnerRoom = OwnerRoom;
                iLayer.PostDeserialise(_project);
            }
            RemoveBadReferences();
            Finalise();
        }

        /// <summary>
        /// Set the owners of any IChangeable properties that we own
        /// </summary>
        override protected void SetIChangeableOwners()
        {
            // Each owner link is set only when its collection is present.
            if (layers != null)
            {
                layers.Owner = this;
            }
            if (mProperties != null)
            {
                mProperties.Owner = this;
                foreach (GMEffectProp iProp in mProperties)
                {
                    iProp.Owner = mProperties;
                }
            }
        }

        public override void Finalise()
        {
            // A top-level layer takes its room directly, and a nested layer takes its parent
            // layer's room.
            if (parent is GMRoom)
            {
                OwnerRoom = (GMRoom)parent;
            }
            else if(parent is GMRLayer)
            {
                OwnerRoom = (parent as GMRLayer).OwnerRoom;
            }
            base.Finalise();
        }

        public override void Restore()
        {
            // Children are restored before this layer, and they are deleted before it in the same
            // way below.
            foreach (GMRLayer iLayer in layers)
            {
                iLayer.Restore();
            }
            base.Restore();
        }

        public override void Delete()
        {
            foreach (GMRLayer iLayer in layers)
            {
                iLayer.Delete();
            }
            base.Delete();
        }

        public override string GetPath(string _name = null)
        {
            // Layers always report an empty path.
            return string.Empty;
        }

        /// <summary>
        /// Does nothing at this level and is virtual.
        /// </summary>
        internal virtual void RemoveDeletedItem(GMRItem _item)
        {

        }

        #region IResourceContainer members
        /// <summary>
        /// The layer reports no children but does report sub-resources, namely its child layers.
        /// </summary>
        public virtual bool ContainsChildren()
        {
            return false;
        }

        public virtual bool ContainsSubResources()
        {
            return true;
        }

        /// <summary>
        /// Builds a pre-order list in which each child is followed by its own descendants when
        /// `_recursive` is set. Each nested call sorts its own part, and the combined list is
        /// sorted once more.
        /// </summary>
        public virtual IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> resources = new List<ResourceBase>();
            foreach (GMRLayer iLayer in layers)
            {
                resources.Add(iLayer);
                if (_recursive)
                {
                    resources.AddRange(iLayer.GetResources(_sort, _recursive));
                }
            }
            return _sort(resources);
        }

        public virtual bool AddResource(ResourceBase _res)
        {
            GMRLayer layer = _res as GMRLayer;
            if (layer != null)
            {
                // A layer already in the list is rejected, except during loading. Any other
                // resource type returns false.
                if (ProjectInfo.IsLoading || !layers.Contains(layer))
                {
                    layers.Add(layer);
                    return true;
                }
            }

            return false;

        }

        public virtual bool RemoveResource(ResourceBase _res)
        {
            GMRLayer layer = _res as GMRLayer;
            if (layer != null)
            {
                return layers.Remove(layer);
            }
            return false;
        }

        public virtual bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // Checks its own name first, then each child in turn, searching a child's subtree
            // before moving on to the next sibling, so the first match in depth-first order wins.
            if (_resourceName == name)
            {
                _res = this;
                return true;
            }
            foreach (GMRLayer iLayer in layers)
            {
                if (_resourceName == iLayer.name)
                {
                    _res = iLayer;
                    return true;
                }
                else if (_recursive && iLayer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                {
                    return true;
                }
            }
            _res = null;
            return false;
        }

        #endregion IResourceContainer members
    }

}
