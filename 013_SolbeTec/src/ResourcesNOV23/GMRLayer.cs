/*
 * Models one room layer in a tree of layers. It holds visibility, depth, grid, freeze and effect
 * settings, plus its child layers. A layer can be linked to a same-named layer in the parent room,
 * or in its parent layer's linked layer. While the matching inherit flag is set, the getters of
 * [CanInherit] properties return the linked layer's value. Setting grid or effect values unlinks
 * the settings again. The layer watches the linked layer's change events to mirror renames and
 * effect data. UpdateInheritedLayers rebuilds the child list so it matches the linked layer's
 * children. The container methods expose child layers to generic resource code.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Linq;
using SolbeTec.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;


namespace SolbeTec.ResourcesNOV23
{
    /// <summary>
    /// With [DataContract], only [DataMember] properties are serialised. inheritedLayer and
    /// OwnerRoom carry no [DataMember], so they are rebuilt at runtime: OwnerRoom in Finalise and
    /// inheritedLayer in UpdateInheritance or UpdateInheritedLayers.
    /// </summary>
    [DataContract]
    public class GMRLayer : ResourceBase, IResourceContainer
    {
        #region Fields

        // private members
        private bool mVisible = true;
        private int mDepth = 0;
        private bool mUserdefinedDepth = false;
        private bool mInheritLayerDepth = false;
        private bool mInheritLayerSettings = false;
        private bool mInheritVisibility = true;
        private bool mInheritSubLayers = true;
        private int mGridX = 32;
        private int mGridY = 32;
        private ResourceList<GMRLayer> mLayers = new ResourceList<GMRLayer>();
        private bool mHierarchyFrozen = false;
        private bool mEffectEnabled = true;
        private string mEffectType;
        private ResourceList<GMEffectProp> mProperties = new ResourceList<GMEffectProp>();
        /// <summary>
        /// Assign only through inheritedLayer, so the change subscription moves with the link.
        /// </summary>
        private GMRLayer mInheritedLayer;
        private GMRoom mOwnerRoom;
        /// <summary>
        /// True only while UpdateInheritedLayers rebuilds the list. It makes
        /// ShouldBreakLayerInheritance return false, so assigning the rebuilt list does not switch
        /// inheritSubLayers off.
        /// </summary>
        private bool m_updatingInheritedLayers;
        // public properties
        [DataMember]
        [CanInherit]
        public bool visible
        {
            // Precedence runs from a hidden parent layer, to the linked layer when inheriting
            // visibility, to the own value. For example, a parent that is hidden makes a child
            // with mVisible true read as false.
            get
            {
                GMRLayer parentLayer = parent as GMRLayer;
                if (null != parentLayer && parentLayer.visible == false)
                {
                    return parentLayer.visible;
                }
                if (inheritVisibility && null != inheritedLayer)
                {
                    return inheritedLayer.visible;
                }
                return GetValue<bool>(mVisible, nameof(visible));
            }
            set
            {
                // While loading, the raw value is stored with no cascading and no inheritance
                // changes.
                if (ProjectInfo.IsLoading)
                {
                    SetValueAndThrowChange<bool>(value, ref mVisible, nameof(visible));
                    return;
                }
                // An explicit change on an active, linked layer detaches it from the linked
                // layer's visibility.
                if (State == ResourceState.Active && null != inheritedLayer && inheritVisibility)
                {
                    inheritVisibility = false;
                }
                var parentLayer = parent as GMRLayer;
                // Under a hidden parent the assignment is ignored, so a child cannot be shown on
                // its own.
                if (parentLayer?.visible == false)
                {
                    return;
                }
                // Showing sets this layer before its children, and hiding sets it after them. Each
                // child's setter returns early once its parent reads hidden, so the reverse order
                // would leave children unchanged. Each child cascades the value to its own
                // children.
                if (value)
                {
                    SetValueAndThrowChange<bool>(value, ref mVisible, nameof(visible));
                }
                foreach (var layer in layers)
                {
                    layer.visible = value;
                }
                if (!value)
                {
                    SetValueAndThrowChange<bool>(value, ref mVisible, nameof(visible));
                }
            }
        }
        [DataMember]
        [CanInherit]
        [Inspectable("Layer_Depth", null, Category = "Inspector_Category_Properties", CustomLayout = "Inspector_LayerDepth", AllowCoalesce = false, Order = 500)]
        public int depth
        {
            get
            {
                // Falls back to the own value unless inheritLayerDepth is set and a linked layer
                // exists. The setter stores mDepth either way, and the getter keeps returning the
                // linked value while inheriting.
                if (!inheritLayerDepth || null == inheritedLayer)
                {
                    return GetValue<int>(mDepth, nameof(depth));
                }
                return inheritedLayer.depth;
            }
            set
            {
                SetValueAndThrowChange<int>(value, ref mDepth, nameof(depth));
            }
        }
        [DataMember]
        [CanInherit]
        public bool userdefinedDepth
        {
            get { return GetValue<bool>(mUserdefinedDepth, nameof(userdefinedDepth)); }
            set { SetValueAndThrowChange<bool>(value, ref mUserdefinedDepth, nameof(userdefinedDepth)); }
        }
        [DataMember]
        public bool inheritLayerDepth
        {
            get { return GetValue<bool>(mInheritLayerDepth, nameof(inheritLayerDepth)); }
            set { SetValueAndThrowChange<bool>(value, ref mInheritLayerDepth, nameof(inheritLayerDepth)); }
        }
        [DataMember]
        public bool inheritLayerSettings
        {
            get { return GetValue<bool>(mInheritLayerSettings, nameof(inheritLayerSettings)); }
            set
            {
                // UpdateInheritance runs after every assignment, even when the value is unchanged.
                // It re-resolves the link and pushes the flag down to child layers.
                SetValueAndThrowChange<bool>(value, ref mInheritLayerSettings, nameof(inheritLayerSettings));
                UpdateInheritance();
            }
        }
        /// <summary>
        /// Null when the parent is not a layer, for example a top-level layer in a room.
        /// </summary>
        private GMRLayer parentLayer => parent as GMRLayer;
        [DataMember]
        public bool inheritVisibility
        {
            get { return GetValue<bool>(mInheritVisibility, nameof(inheritVisibility)); }
            set
            {
                SetValueAndThrowChange<bool>(value, ref mInheritVisibility, nameof(inheritVisibility));
                // The visible getter depends on this flag, so a "visible" change is raised on this
                // layer and every descendant. The callback returns true, so the walk never stops
                // early.
                TraverseLayers((GMRLayer _layer) =>
                {
                    _layer.Throw_Change("visible");
                    return true;
                });
            }
        }
        /// <summary>
        /// A depth-first walk that visits a layer before its children. As soon as _func returns
        /// false, the walk stops and false propagates up to the caller.
        /// </summary>
        internal bool TraverseLayers(Func<GMRLayer, bool> _func)
        {
            if (!_func(this))
            {
                return false;
            }
            if (null != layers)
            {
                foreach (var child in layers)
                {
                    if (!child.TraverseLayers(_func))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        [DataMember]
        public bool inheritSubLayers
        {
            get { return GetValue<bool>(mInheritSubLayers, nameof(inheritSubLayers)); }
            set
            {
                // Rebuilds children only when SetValueAndThrowChange reports a change outside
                // loading. It passes the effective flag from isInheritingSubLayers and always
                // re-applies layer settings.
                if (SetValueAndThrowChange<bool>(value, ref mInheritSubLayers, nameof(inheritSubLayers))
                    && !ProjectInfo.IsLoading)
                {
                    UpdateInheritedLayers(isInheritingSubLayers, true);
                }
            }
        }
        /// <summary>
        /// True only when the owner room inherits layers, this flag is set, and every ancestor
        /// layer also inherits sub-layers. For example, room true, this true, parent false gives
        /// false.
        /// </summary>
        public bool isInheritingSubLayers
        {
            get
            {
                if (!OwnerRoom.inheritLayers)
                {
                    return false;
                }
                if (!inheritSubLayers)
                {
                    return false;
                }
                return (null == parentLayer) || parentLayer.isInheritingSubLayers;
            }
        }
        [DataMember]
        [CanInherit]
        public int gridX
        {
            get
            {
                if (!inheritLayerSettings || null == inheritedLayer)
                {
                    return GetValue<int>(mGridX, nameof(gridX));
                }
                return inheritedLayer.gridX;
            }
            set
            {
                // Setting a value while linked calls BreakInheritance(), which clears
                // inheritLayerSettings, so the stored value becomes the one the getter returns. If
                // the layer is not Active, BreakInheritance returns early and the getter keeps
                // returning the linked value.
                if (null != inheritedLayer)
                {
                    BreakInheritance();
                }
                SetValueAndThrowChange<int>(value, ref mGridX, nameof(gridX));
            }
        }
        [DataMember]
        [CanInherit]
        public int gridY
        {
            get
            {
                if (!inheritLayerSettings || null == inheritedLayer)
                {
                    return GetValue<int>(mGridY, nameof(gridY));
                }
                return inheritedLayer.gridY;
            }
            set
            {
                if (null != inheritedLayer)
                {
                    BreakInheritance();
                }
                SetValueAndThrowChange<int>(value, ref mGridY, nameof(gridY));
            }
        }
        [DataMember]
        public ResourceList<GMRLayer> layers
        {
            get { return GetValue<ResourceList<GMRLayer>>(mLayers, nameof(layers)); }
            set
            {
                // Assigned directly, not via SetValueAndThrowChange. Each child is re-parented
                // here, so callers need not set parent themselves.
                mLayers = value;
                if (null != mLayers)
                {
                    foreach (GMRLayer childLayer in mLayers)
                    {
                        childLayer.parent = this;
                    }
                }
                Throw_Change("layers");
                // If an active layer's new list no longer matches the linked layer's children,
                // inheritSubLayers is switched off. Its setter then rebuilds with _inherit false,
                // which keeps every layer in order and clears its inheritLayerSettings.
                if (ResourceState.Active == State && inheritSubLayers && ShouldBreakLayerInheritance())
                {
                    inheritSubLayers = false;
                }
            }
        }
        [DataMember]
        public bool hierarchyFrozen
        {
            get { return GetValue<bool>(mHierarchyFrozen, nameof(hierarchyFrozen)); }
            set
            {
                var parentLayer = parent as GMRLayer;
                // A layer cannot be unfrozen while its parent layer is frozen.
                if (false == value && parentLayer?.hierarchyFrozen == true)
                {
                    return;
                }
                // Only an actual change on an active layer cascades. The cascade sets frozen on
                // the GMRItems among the non-recursive GetResources result, then sets each child
                // layer, which cascades further.
                if (SetValueAndThrowChange<bool>(value, ref mHierarchyFrozen, nameof(hierarchyFrozen))
                    && ResourceState.Active == State)
                {
                    //change all GMRItems in this layer as frozen
                    foreach (ResourceBase child in
                        GetResources(ContainerSorting.None, false).Where(_id => _id is GMRItem))
                    {
                        (child as GMRItem).frozen = value;
                    }
                    foreach (var childLayer in layers)
                    {
                        childLayer.hierarchyFrozen = value;
                    }
                }
            }
        }
        [DataMember]
        [CanInherit]
        [Inspectable("Inspector_Category_FiltersEffects", null, Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectsCategory", CreateCategory = true, AllowCoalesce = false, Order = 510)]
        public bool effectEnabled
        {
            get
            {
                if (!inheritLayerSettings || null == inheritedLayer)
                {
                    return GetValue<bool>(mEffectEnabled, nameof(effectEnabled));
                }
                return inheritedLayer.effectEnabled;
            }
            set
            {
                // Same pattern as gridX: writing while linked stops inheriting layer settings
                // first.
                if (null != inheritedLayer)
                {
                    BreakInheritance();
                }
                SetValueAndThrowChange<bool>(value, ref mEffectEnabled, nameof(effectEnabled));
            }
        }
        [DataMember]
        [CanInherit]
        [Inspectable("RoomEffect_EffectType", null, Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectType", AllowCoalesce = false, Order = 520)]
        public string effectType
        {
            get
            {
                if (!inheritLayerSettings || null == inheritedLayer)
                {
                    return GetValue<string>(mEffectType, nameof(effectType));
                }
                return inheritedLayer.effectType;
            }
            set
            {
                if (null != inheritedLayer)
                {
                    BreakInheritance();
                }
                SetValueAndThrowChange<string>(value, ref mEffectType, nameof(effectType));
            }
        }

        [DataMember]
        [Inspectable("", null, Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectProps", AllowCoalesce = false, Order = 530)]
        public ResourceList<GMEffectProp> properties
        {
            get { return GetValue<ResourceList<GMEffectProp>>(mProperties, nameof(properties)); }
            set
            {
                // Always raises a change, even when the same list instance is assigned again.
                // CopyEffectProperties relies on this because it assigns mProperties to itself.
                SetValueAndAlwaysThrowChange<ResourceList<GMEffectProp>>(value, ref mProperties, nameof(properties));
            }
        }
        public GMRLayer inheritedLayer
        {
            get
            {
                return mInheritedLayer;
            }
            set
            {
                // The equality check prevents a second subscription to the same layer. The old
                // layer is unsubscribed before the change is raised, and the new one is subscribed
                // after.
                if (mInheritedLayer != value)
                {
                    if (null != mInheritedLayer)
                    {
                        mInheritedLayer.StopWatchingForChange(InheritedLayer_OnChanged);
                    }
                    mInheritedLayer = value;
                    Throw_Change("inheritedLayer");
                    if (null != mInheritedLayer)
                    {
                        mInheritedLayer.StartWatchingForChange(InheritedLayer_OnChanged);
                    }
                }
            }
        }
        /// <summary>
        /// Set in Finalise from the parent room or the parent layer; it raises a change on every
        /// assignment.
        /// </summary>
        public GMRoom OwnerRoom
        {
            get { return mOwnerRoom; }
            set
            {
                mOwnerRoom = value;
                Throw_Change("OwnerRoom");
            }
        }

        #endregion
        #region Layer Inheritance
        /// <summary>
        /// Does nothing unless the layer is Active. If no same-named layer is found, any existing
        /// link is kept.
        /// </summary>
        public virtual void UpdateInheritance()
        {
            if (ResourceState.Active != State)
            {
                return;
            }
            if (null != OwnerRoom?.parentRoom)
            {
                var inheritedLayerFromParentRoom = OwnerRoom.parentRoom.layers.Find((GMRLayer x) => x.name == name);
                if (inheritedLayerFromParentRoom != null)
                {
                    inheritedLayer = inheritedLayerFromParentRoom;
                }
            }
            // For a nested layer, a same-named child of the parent's linked layer overrides the
            // match found among the parent room's top-level layers.
            if (parent is GMRLayer)
            {
                GMRLayer parentLayer = parent as GMRLayer;
                if (null != parentLayer.inheritedLayer)
                {
                    var inheritedLayerFromParentLayer = parentLayer.inheritedLayer.layers.Find((GMRLayer x) => x.name == name);
                    if (inheritedLayerFromParentLayer != null)
                    {
                        inheritedLayer = inheritedLayerFromParentLayer;
                    }
                }
            }
            if (inheritLayerSettings)
            {
                InheritAll(false);
            }
            // Effect properties and effectType are copied rather than read through, so they need
            // an explicit refresh when the link or flag changes.
            if (null != inheritedLayer && inheritLayerSettings)
            {
                CopyEffectProperties();
            }
            if (inheritSubLayers)
            {
                foreach (var childLayer in layers)
                {
                    // Outside loading, assigning the flag copies this layer's setting to the child
                    // and, through the setter, runs the child's UpdateInheritance. During loading,
                    // the child is updated directly and keeps its own flag.
                    if (!ProjectInfo.IsLoading)
                    {
                        childLayer.inheritLayerSettings = inheritLayerSettings;
                    }
                    else
                    {
                        childLayer.UpdateInheritance();
                    }
                }
            }
        }
        /// <summary>
        /// With _break true, freezes the inherited look before unlinking. The loop reads each
        /// [CanInherit] property's effective value from the linked layer and writes it through this
        /// layer's setters. Those setters may call BreakInheritance() again with _break false,
        /// which only clears inheritLayerSettings, so the recursion ends there.
        /// </summary>
        public virtual void BreakInheritance(bool _break = false)
        {
            if (ResourceState.Active != State)
            {
                return;
            }
            if (_break && null != inheritedLayer)
            {
                foreach (System.Reflection.PropertyInfo pInfo in this.GetType().GetProperties())
                {
                    if (pInfo.IsDefined(typeof(CanInheritAttribute)))
                    {
                        pInfo.SetValue(this, pInfo.GetValue(inheritedLayer));
                    }
                }
            }
            if (inheritLayerSettings)
            {
                inheritLayerSettings = false;
            }
        }
        /// <summary>
        /// With true, turns on settings, depth and visibility inheritance for this layer and every
        /// descendant. Each inheritLayerSettings assignment also runs UpdateInheritance. With
        /// false, it only walks the tree and sets no flags.
        /// </summary>
        public virtual void InheritAll(bool _fromNewRoom = true)
        {
            if (true == _fromNewRoom)
            {
                inheritLayerSettings = true;
                inheritLayerDepth = true;
                inheritVisibility = true;
            }
            foreach (var child in layers)
            {
                child.InheritAll(_fromNewRoom);
            }
        }
        /// <summary>
        /// Copies the inherited values in, drops the link (unsubscribing through the inheritedLayer
        /// setter), then repeats for every descendant.
        /// </summary>
        internal virtual void RemoveInheritance()
        {
            BreakInheritance(true);
            inheritedLayer = null;
            foreach (var child in layers)
            {
                child.RemoveInheritance();
            }
        }
        /// <summary>
        /// Rebuilds the children to match the linked layer's children. Matching is by name: a match
        /// is reused and relinked, and a missing one is created as a copy. Unmatched own layers are
        /// kept in front in their original order, with settings inheritance cleared. For example,
        /// own [A, X] and inherited [B, A] give [X, B copy, A].
        /// </summary>
        internal void UpdateInheritedLayers(bool _inherit, bool _inheritLayerSettings)
        {
            if (null == inheritedLayer)
            {
                return;
            }
            m_updatingInheritedLayers = true;
            ResourceList<GMRLayer> newLayers = new ResourceList<GMRLayer>();
            ResourceList<GMRLayer> unusedLayers = new ResourceList<GMRLayer>(layers.ToList());

            // When not inheriting, this block is skipped, so every existing child ends up in
            // unusedLayers and is kept.
            if (inheritSubLayers & _inherit)
            {
                var inheritedPossiblyMissingLayers = new ResourceList<GMRLayer>(inheritedLayer.layers.ToList());

                foreach (GMRLayer iLayer in inheritedPossiblyMissingLayers)
                {
                    GMRLayer found = unusedLayers.Find((GMRLayer x) => x.name == iLayer.name);
                    if (found != null)
                    {
                        found.inheritedLayer = _inherit ? iLayer : null;
                        if (_inheritLayerSettings)
                        {
                            found.inheritLayerSettings = _inherit;
                        }
                        unusedLayers.Remove(found);
                        found.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
                    }
                    else
                    {
                        // The copy takes iLayer's name explicitly, so later name-based matching
                        // finds it again.
                        found = (GMRLayer)iLayer.Duplicate(true);
                        found.name = iLayer.name;
                        found.parent = this;
                        found.inheritedLayer = iLayer;
                        found.OwnerRoom = OwnerRoom;
                        found.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
                        // PostDeserialise wires the copy's own children and runs Finalise, which
                        // derives OwnerRoom from its new parent.
                        if (!ProjectInfo.IsLoading)
                        {
                            found.PostDeserialise(project);
                            found.inheritLayerSettings = _inherit;
                        }
                    }
                    newLayers.Add(found);
                }
            }
            // Walking backwards while inserting at index 0 keeps the unmatched layers in their
            // original relative order.
            for (int i = unusedLayers.Count - 1; i >= 0; i--)
            {
                GMRLayer layer = unusedLayers[i];
                layer.inheritLayerSettings = false;
                newLayers.Insert(0, layer);
            }
            // Goes through the layers setter, which re-parents and raises "layers". The flag set
            // above stops that setter from switching inheritSubLayers off.
            layers = newLayers;
            m_updatingInheritedLayers = false;
        }
        /// <summary>
        /// Returns false during a rebuild, when there is no linked layer or owner room. Otherwise
        /// GMRoom.InheritanceLayersDiffer compares the linked layer's children with this layer's
        /// children.
        /// </summary>
        internal bool ShouldBreakLayerInheritance()
        {
            if (m_updatingInheritedLayers)
            {
                return false;
            }    
            var childLayers = inheritedLayer?.layers;
            if (null == childLayers)
            {
                return false;
            }
            if (null == OwnerRoom)
            {
                return false;
            }
            return GMRoom.InheritanceLayersDiffer(childLayers, layers);
        }
        private void InheritedLayer_OnChanged(object _sender, string _propertyName)
        {
            // Reacts only while this layer inherits settings from a linked layer that is active.
            if (inheritLayerSettings && null != inheritedLayer && inheritedLayer.IsActive)
            {
                // For the linked layer itself: "properties" recopies the effect data, and
                // "effectType" is re-raised so listeners re-read the inherited value through the
                // getter. A rename is followed so later name-based matching still pairs the two,
                // and empty names are ignored.
                if (_sender == inheritedLayer)
                {
                    GMRLayer senderLayer = _sender as GMRLayer;
                    switch (_propertyName)
                    {
                        case "properties":
                            CopyEffectProperties();
                            break;
                        case "effectType":
                            Throw_Change(_propertyName);
                            break;
                        case "name":
                            if (!string.IsNullOrEmpty(senderLayer.name))
                            {
                                name = senderLayer.name;
                            }
                            break;
                    }
                }
                else if (_sender is GMEffectProp && _propertyName == "value")
                {
                    GMEffectProp prop = _sender as GMEffectProp;
                    // issue a minimal update if sender is a property in inheritedLayer
                    var to = mProperties.Find((GMEffectProp _prop) => _prop.name == prop.name);
                    if (null != to)
                    {
                        to.CopyValue(prop);
                    }
                }
            }
        }
        private void CopyEffectProperties()
        {
            // Skipped without a project or while the project is saving.
            if (null == project || project.isSaving)
            {
                return;
            }
            if (null == inheritedLayer)
            {
                return;
            }
            // Builds new GMEffectProp copies, so edits to this layer's list do not touch the
            // linked layer's objects. Owners are set from each property to the list and from the
            // list to the layer, as SetIChangeableOwners does.
            var shadowProps = inheritedLayer.properties.Select((_prop) => new GMEffectProp(_prop));
            mProperties = new ResourceList<GMEffectProp>(shadowProps);
            foreach (var prop in properties)
            {
                prop.Owner = mProperties;
            }
            mProperties.Owner = this;
            properties = mProperties;
            // mEffectType is written directly, bypassing the setter, which would break
            // inheritance. A change is raised only when the value really differs.
            if (mEffectType != inheritedLayer.effectType)
            {
                mEffectType = inheritedLayer.effectType;
                Throw_Change("effectType");
            }
        }
        #endregion

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            // Each child gets its parent and OwnerRoom before its own PostDeserialise. Finalise on
            // this layer runs only after all children are processed.
            foreach (var layer in layers)
            {
                layer.parent = this;
                layer.OwnerRoom = OwnerRoom;
                layer.PostDeserialise(_project);
            }
            RemoveBadReferences();
            Finalise();
        }

        /// <summary>
        /// Rebuilds the ownership chain from layer to lists to each effect property.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            if (null != layers)
            {
                layers.Owner = this;
            }
            if (null != mProperties)
            {
                mProperties.Owner = this;
                foreach (var prop in mProperties)
                {
                    prop.Owner = mProperties;
                }
            }
        }
        public override void Finalise()
        {
            // A room parent is used as the owner directly, and a layer parent passes on its own
            // OwnerRoom. Any other parent leaves OwnerRoom unchanged.
            if (parent is GMRoom)
            {
                OwnerRoom = (GMRoom)parent;
            }
            else if (parent is GMRLayer)
            {
                OwnerRoom = ((GMRLayer)parent).OwnerRoom;
            }
            base.Finalise();
        }
        public override void Restore()
        {
            // Children are restored before the layer itself, and Delete below follows the same
            // order.
            foreach (var child in layers)
            {
                child.Restore();
            }
            base.Restore();
        }
        public override void Delete()
        {
            foreach (var child in layers)
            {
                child.Delete();
            }
            base.Delete();
        }

        public override string GetPath(string _name = null)
        {
            // Returns an empty path whatever _name is.
            return string.Empty;
        }
        // layers don't do anything with their items
        internal virtual void RemoveDeletedItem(GMRItem _item)
        {
        }

        #region Container Methods
        /// <summary>
        /// Child layers are reported as sub-resources rather than as children.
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
        /// Each layer is followed by its own descendants when _recursive is set. _sort is applied
        /// to each nested level's list and again to the combined list.
        /// </summary>
        public virtual IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var resList = new List<ResourceBase>();
            foreach (var res in layers)
            {
                resList.Add(res);
                if (_recursive)
                {
                    resList.AddRange(res.GetResources(_sort, _recursive));
                }
            }
            return _sort(resList);
        }

        public virtual bool AddResource(ResourceBase _res)
        {
            GMRLayer layer = _res as GMRLayer;
            if (null != layer)
            {
                // The duplicate check is skipped while loading. The added layer's parent is not
                // changed here.
                if(ProjectInfo.IsLoading || false == layers.Contains(layer))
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
            // Returns false for a non-layer or a layer not in this list.
            return null != layer && layers.Remove(layer);
        }

        /// <summary>
        /// Matching is by ordinal name only and _resourcePath is not consulted. This layer is
        /// checked first, then each child by name. With _recursive, a child's subtree is searched
        /// before moving on to the next sibling.
        /// </summary>
        public virtual bool GetResource(string _resourceName, string _resourcePath, bool _recursive,
            out ResourceBase _res)
        {
            if (0 == string.CompareOrdinal(_resourceName, name))
            {
                _res = this;
                return true;
            }
            foreach (GMRLayer child in layers)
            {
                if (0 == string.CompareOrdinal(_resourceName, child.name))
                {
                    _res = child;
                    return true;
                }
                if (_recursive)
                {
                    if (child.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                    {
                        return true;
                    }
                }
            }
            _res = null;
            return false;
        }
        #endregion
    }
}
