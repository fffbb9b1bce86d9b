/*
 * Models one layer of a room: it can hold sub-layers and can take its values from a same-named
 * layer in the parent room. Inheritable getters return the source layer's value when the matching
 * inherit flag is on and inheritedLayer is set. Otherwise they return the stored field through
 * GetValue. UpdateInheritance finds that source layer by name, UpdateInheritedLayers rebuilds the
 * sub-layer list to match the source's, and InheritedLayer_OnChanged reacts to changes on the
 * source once inheritedLayer is assigned. The layer also acts as a resource container for its
 * sub-layers, and PostDeserialise passes the parent and owning room down the tree before
 * finalising.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
    [DataContract]
    public class GMRLayer : ResourceBase, IResourceContainer
    {
        /// <summary>
        /// Stored values, used when no inheritance applies; the grid defaults to 32 by 32.
        /// </summary>
        bool mVisible                 = true;
        bool mInheritVisibility       = true;
        bool mInheritSubLayers        = true;
        int mGridX                    = 32;
        int mGridY                    = 32;
        ResourceList<GMRLayer> mLayers = new ResourceList<GMRLayer>();

        bool mEffectEnabled                 = true;
        string mEffectType;
        ResourceList<GMEffectProp> mProperties = new ResourceList<GMEffectProp>();

        /// <summary>
        /// The same-named layer this one mirrors; always assign it through inheritedLayer so the
        /// change subscription follows it.
        /// </summary>
        GMRLayer mInheritedLayer;
        private int mDepth;
        private bool mUserdefinedDepth;
        private bool mInheritLayerDepth;
        private bool mInheritLayerSettings;
        private bool mHierarchyFrozen;
        private GMRoom mOwnerRoom;
        /// <summary>
        /// True only while UpdateInheritedLayers rebuilds the sub-layer list, so that rebuild is
        /// not seen as a user edit that should end sub-layer inheritance.
        /// </summary>
        bool m_updatingInheritedLayers;

        public GMRLayer() : base() { }

        #region inheritance / serialisation

        [DataMember]
        [CanInherit]
        public bool visible
        {
            // A hidden parent layer hides this layer whatever its own flag says; otherwise the
            // source layer's value wins while inheritVisibility is on.
            get
            {
                if(this.parent is GMRLayer parentLayer &&
                    parentLayer.visible == false)
                {
                    return parentLayer.visible;
                }

                if(inheritVisibility && inheritedLayer != null)
                    return inheritedLayer.visible;
                else
                    return this.GetValue(mVisible, "visible");
            }
            set
            {
                // While a project loads, only the stored value is written, with none of the
                // inheritance or child handling below.
                if(ProjectInfo.IsLoading == true)
                {
                    this.SetValueAndThrowChange(value, ref mVisible);
                    return;
                }

                // A user edit on an active layer that has a source stops it from inheriting
                // visibility, so the new value is what the getter returns.
                if (this.State == ResourceState.Active
                    && this.inheritedLayer != null && this.inheritVisibility == true)
                    this.inheritVisibility = false;

                // Under a hidden parent layer the edit is ignored entirely.
                if (this.parent is GMRLayer parentLayer && parentLayer.visible == false)
                    return;

                //Set this layer's visiblity from false to true, only once as part of an entire heirarchy
                if(value == true)
                    this.SetValueAndThrowChange(value, ref mVisible);

                // Children are set after showing and before hiding. With true, this layer is
                // already visible, so each child's parent check passes. With false, the children
                // are hidden while this layer still reads as visible, and only then is this layer
                // hidden.
                foreach(GMRLayer childLayer in layers)
                    childLayer.visible = value;

                //set visibility of the root parent in this heirarchy, false if any false children
                if(value == false)
                    this.SetValueAndThrowChange(value, ref mVisible);
            }
        }
        [DataMember]
        [CanInherit]
        [Inspectable("Layer_Depth", Category = "Inspector_Category_Properties",
            CustomLayout = "Inspector_LayerDepth", AllowCoalesce = false, Order = 500) ]
        public int depth
        {
            // Example: with inheritLayerDepth on and a source layer at depth 100, this returns 100
            // whatever mDepth holds.
            get
            {
                if(inheritLayerDepth && inheritedLayer != null)
                    return inheritedLayer.depth;
                else
                  return this.GetValue(mDepth, "depth");
            }
            set { this.SetValueAndThrowChange(value, ref mDepth); }
        }

        [DataMember]
        [CanInherit]
        public bool userdefinedDepth
        {
            get { return this.GetValue(mUserdefinedDepth, "userdefinedDepth"); }
            set { this.SetValueAndThrowChange(value, ref mUserdefinedDepth); }
        }
        [DataMember]
        public bool inheritLayerDepth
        {
            get { return this.GetValue(mInheritLayerDepth, "inheritLayerDepth"); }
            set { this.SetValueAndThrowChange(value, ref mInheritLayerDepth); }
        }
        [DataMember]
        public bool inheritLayerSettings
        {
            get { return this.GetValue(mInheritLayerSettings, "inheritLayerSettings"); }
            set
            {
                this.SetValueAndThrowChange(value, ref mInheritLayerSettings);
                // Finds the source again and passes the new flag down to the sub-layers.
                UpdateInheritance();

            }
        }

        /// <summary>
        /// Null when this layer sits directly under a room or any other non-layer parent.
        /// </summary>
        GMRLayer parentLayer
        {
            get{ return this.parent as GMRLayer; }
        }

        [DataMember]
        public bool inheritVisibility
        {
            get { return this.GetValue(mInheritVisibility, "inheritVisibility"); }
            set {
                this.SetValueAndThrowChange(value, ref mInheritVisibility);

                // Every layer in the subtree gets a forced visible change, since each getter's
                // result may depend on this flag; returning true lets the walk reach all layers.
                TraverseLayers(delegate (GMRLayer _layer) {
                    _layer.Throw_Change("visible", null, true);
                    return true;

                });
            }
        }

        /// <summary>
        /// Walks depth-first, handling this layer before its sub-layers. It returns false as soon
        /// as the callback returns false for any layer, and true otherwise.
        /// </summary>
        internal bool TraverseLayers(Func<GMRLayer, bool> _func)
        {
            if(_func(this) == false)
                return false;

            if(this.layers != null)
            {
                foreach (var layer in this.layers)
                    if (layer.TraverseLayers(_func) == false)
                        return false;
            }

            return true;
        }

        [DataMember]
        public bool inheritSubLayers
        {
          get { return this.GetValue(mInheritSubLayers, "inheritSubLayers"); }
          set
            {
                // Only a real change rebuilds the sub-layer list, and never during loading.
                if(this.SetValueAndThrowChange(value, ref mInheritSubLayers) == true)
                {
                    if (!ProjectInfo.IsLoading)
                    {
                        UpdateInheritedLayers(isInheritingSubLayers, true);
                    }
                }

            }
        }
        /// <summary>
        /// True only when the owning room inherits layers, this flag is on, and every ancestor
        /// layer also inherits sub-layers. OwnerRoom must be set before this is read.
        /// </summary>
        public bool isInheritingSubLayers
        {
            get
            {
                if (!OwnerRoom.inheritLayers)
                    return false;

                if (!inheritSubLayers)
                    return false;

                return this.parentLayer == null || parentLayer.isInheritingSubLayers;
            }
        }
        [DataMember]
        [CanInherit]
        public int gridX
        {
            get
            {
                if (inheritLayerSettings && inheritedLayer != null)
                    return inheritedLayer.gridX;
                else
                    return this.GetValue(mGridX, "gridX");
            }
            set
            {
                // A direct edit while a source exists first ends settings inheritance, so the
                // getter then returns the value written here.
                if (inheritedLayer != null)
                    BreakInheritance();

                this.SetValueAndThrowChange(value, ref mGridX);
            }
        }
        [DataMember]
        [CanInherit]
        public int gridY
        {
            get
            {
                if (inheritLayerSettings && inheritedLayer != null)
                    return inheritedLayer.gridY;
                else
                    return this.GetValue(mGridY, "gridY");
            }
            set
            {
                if (inheritedLayer != null)
                    BreakInheritance();

                this.SetValueAndThrowChange(value, ref mGridY);
            }
        }
        [DataMember]
        public ResourceList<GMRLayer> layers
        {
            get
            {
                return this.GetValue(mLayers, "layers");
            }
            set
            {
                // The given list is stored as it is, and each layer in it is re-parented to this
                // one.
                this.mLayers = value;

                if (this.mLayers != null)
                    foreach (GMRLayer layer in this.mLayers)
                        layer.parent = this;

                Throw_Change("layers");

                // A user edit on an active layer that makes its sub-layers differ from the
                // source's turns sub-layer inheritance off; that setter then calls
                // UpdateInheritedLayers.
                if (ResourceState.Active == this.State && inheritSubLayers == true && this.ShouldBreakLayerInheritance())
                    this.inheritSubLayers = false;
            }
        }

        [DataMember]
        public bool hierarchyFrozen
        {
            get { return this.GetValue(mHierarchyFrozen, "hierarchyFrozen"); }
            set
            {
                // Unfreezing is refused while the parent layer is frozen, so a frozen parent keeps
                // its whole subtree frozen.
                if (value == false && this.parent is GMRLayer parentLayer && parentLayer.hierarchyFrozen == true)
                    return;

                if (this.SetValueAndThrowChange(value, ref mHierarchyFrozen)
                    && ResourceState.Active == this.State)
                {
                    // On a real change for an active layer, the flag is passed to the GMRItem
                    // entries among the direct resources, then recursively to each sub-layer.
                    var items = GetResources(ContainerSorting.None, false)
                        .Where(delegate (ResourceBase _id)
                        {
                            return _id is GMRItem;
                        });

                    foreach (var item in items)
                        (item as GMRItem).frozen = value;

                    foreach (GMRLayer layer in this.layers)
                        layer.hierarchyFrozen = value;
                }
            }
        }
        [DataMember]
        [CanInherit]
        [Inspectable("Inspector_Category_FiltersEffects", Category = "Inspector_Category_FiltersEffects",
            CustomLayout = "Inspector_LayerEffectsCategory", CreateCategory = true, AllowCoalesce = false, Order = 510)]
        public bool effectEnabled
        {
            get
            {
                if (inheritLayerSettings && inheritedLayer != null)
                    return inheritedLayer.effectEnabled;
                else
                    return this.GetValue(mEffectEnabled, "effectEnabled");
            }
            set
            {
                // As with the grid setters, editing while a source exists ends settings
                // inheritance first.
                if (inheritedLayer != null)
                    BreakInheritance();

                this.SetValueAndThrowChange(value, ref mEffectEnabled);
            }
        }
        [DataMember]
        [CanInherit]
        [Inspectable("RoomEffect_EffectType", Category = "Inspector_Category_FiltersEffects",
            CustomLayout = "Inspector_LayerEffectType", AllowCoalesce = false, Order = 520)]
        public string effectType
        {
            get
            {
                if (inheritLayerSettings && inheritedLayer != null)
                    return inheritedLayer.effectType;
                else
                    return this.GetValue(mEffectType, "effectType");
            }
            set
            {
                // Editing the effect type by hand also detaches this layer from the source's
                // settings.
                if (inheritedLayer != null)
                    BreakInheritance();

                this.SetValueAndThrowChange(value, ref mEffectType);
            }
        }
        /// <summary>
        /// This getter has no inheritance branch; inherited values are copied in by
        /// CopyEffectProperties.
        /// </summary>
        [DataMember]
        [Inspectable("", Category = "Inspector_Category_FiltersEffects",
            CustomLayout = "Inspector_LayerEffectProps", AllowCoalesce = false, Order = 530)]
        public ResourceList<GMEffectProp> properties
        {
            get { return this.GetValue(mProperties, "properties"); }
            set { this.SetValueAndAlwaysThrowChange(value, ref mProperties); }
        }
        public GMRLayer inheritedLayer
        {
            get { return mInheritedLayer; }
            set
            {
                if (value != mInheritedLayer)
                {
                    // Unsubscribes from the old source before switching, so only the current
                    // source drives InheritedLayer_OnChanged. Assigning the same layer does
                    // nothing.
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
            get { return mOwnerRoom; }
            set { mOwnerRoom = value; Throw_Change("OwnerRoom"); }
        }

        /// <summary>
        /// Acts only on active layers. It first looks for a match by name in the parent room. A
        /// match among the parent layer's source sub-layers then overrides it. If neither search
        /// finds a match, the current inheritedLayer is kept.
        /// </summary>
        public virtual void UpdateInheritance()
        {
            if (ResourceState.Active != this.State)
                return;

            if (OwnerRoom?.parentRoom != null)
            {
                GMRLayer ancestorLayer = OwnerRoom.parentRoom.layers.Find(delegate (GMRLayer x) { return x.name == this.name; });
                if (ancestorLayer != null)
                {
                    this.inheritedLayer = ancestorLayer;
                }
            }

            if (this.parent is GMRLayer parentLayer && parentLayer.inheritedLayer is GMRLayer inheritedLayer)
            {
                GMRLayer ancestorLayer = inheritedLayer.layers.Find(delegate (GMRLayer x) { return x.name == this.name; });
                if (ancestorLayer != null)
                {
                    this.inheritedLayer = ancestorLayer;
                }
            }

            // Called with false, InheritAll sets no flags; it only walks the sub-layers.
            if (inheritLayerSettings)
                InheritAll(false);

            if (this.inheritedLayer != null && inheritLayerSettings)
                CopyEffectProperties();

            // Outside loading, the flag is assigned to each sub-layer, and its setter runs
            // UpdateInheritance on it. During loading, UpdateInheritance is called directly so the
            // sub-layer keeps its loaded flag.
            if (inheritSubLayers)
                foreach (GMRLayer subLayer in layers)
                {
                    if (!ProjectInfo.IsLoading)
                        subLayer.inheritLayerSettings = inheritLayerSettings;
                    else
                        subLayer.UpdateInheritance();
                }
        }

        /// <summary>
        /// With _break true, every CanInherit property is read from the source and written through
        /// this layer's own setters, so the layer keeps the values it was showing. Settings
        /// inheritance is then turned off, and that setter re-runs UpdateInheritance.
        /// </summary>
        public virtual void BreakInheritance(bool _break = false)
        {
            if (ResourceState.Active != this.State)
                return;

            if (_break == true && inheritedLayer != null)
            {
                foreach (PropertyInfo pInfo in this.GetType().GetProperties())
                    if (pInfo.IsDefined(typeof(CanInheritAttribute)))
                        pInfo.SetValue(this, pInfo.GetValue(inheritedLayer));
            }

            if (inheritLayerSettings)
                inheritLayerSettings = false;
        }

        /// <summary>
        /// With _fromNewRoom true, turns on settings, depth and visibility inheritance on this
        /// layer and every descendant layer; with false it only walks the tree.
        /// </summary>
        public virtual void InheritAll(bool _fromNewRoom = true)
        {
            if (_fromNewRoom)
            {
                this.inheritLayerSettings = true;
                this.inheritLayerDepth = true;
                this.inheritVisibility = true;
            }

            foreach(GMRLayer layer in this.layers)
                layer.InheritAll(_fromNewRoom);
        }

        /// <summary>
        /// Copies the source values in, then drops the source link, which also unsubscribes. The
        /// same happens recursively for the whole subtree.
        /// </summary>
        internal virtual void RemoveInheritance()
        {
            BreakInheritance(true);

            this.inheritedLayer = null;

            foreach (GMRLayer layer in layers)
                layer.RemoveInheritance();
        }

        /// <summary>
        /// Builds a new sub-layer list. When inheriting, it holds one entry per source sub-layer in
        /// source order, reusing a local layer of the same name or duplicating the source one.
        /// Local layers with no match are placed in front.
        /// </summary>
        internal void UpdateInheritedLayers(bool _inherit, bool _inheritLayerSettings)
        {
            // Does nothing for a layer with no source.
            if (inheritedLayer == null) return;

            m_updatingInheritedLayers = true;

            ResourceList<GMRLayer> result = new ResourceList<GMRLayer>();
            // A working copy; matched layers are removed from it, so only the local-only layers
            // remain.
            ResourceList<GMRLayer> thisLayers = new ResourceList<GMRLayer>(this.layers.ToList());
            if (inheritSubLayers && _inherit)
            {
                ResourceList<GMRLayer> inheritsLayers = new ResourceList<GMRLayer>(this.inheritedLayer.layers.ToList());
                foreach (GMRLayer iLayer in inheritsLayers)
                {
                    GMRLayer foundLayer = thisLayers.Find(delegate (GMRLayer x) { return x.name == iLayer.name; });
                    if (foundLayer != null)
                    {
                        // Links the reused layer to its source counterpart, then recurses so its
                        // own sub-layers are rebuilt too.
                        foundLayer.inheritedLayer = ((_inherit) ? iLayer : null);
                        if (_inheritLayerSettings)
                        {
                            foundLayer.inheritLayerSettings = _inherit;
                        }
                        thisLayers.Remove(foundLayer);
                        foundLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
                    }
                    else
                    {
                        // duplicate the layer since this is a new one.
                        foundLayer = iLayer.Duplicate(true) as GMRLayer;
                        // The copy gets its name, parent, source link and room before the
                        // recursion, so its own children resolve against iLayer.
                        foundLayer.name = iLayer.name;
                        foundLayer.parent = this;
                        foundLayer.inheritedLayer = iLayer;
                        foundLayer.OwnerRoom = this.OwnerRoom;
                        foundLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
                        // Outside loading, the copy is finished like a loaded resource and then
                        // given the inherit flag.
                        if (!ProjectInfo.IsLoading)
                        {
                            foundLayer.PostDeserialise(project);
                            foundLayer.inheritLayerSettings = _inherit;
                        }
                    }
                    result.Add(foundLayer);
                }
            }

            // Walking backwards with Insert(0) keeps the local-only layers in their original
            // order. Example: local [A, X, B] against source [B, A] gives [X, B, A].
            for (int i = thisLayers.Count - 1; i >= 0; i--)
            {
                GMRLayer missingLayer = thisLayers[i];
                // disconnect the layer.
                missingLayer.inheritLayerSettings = false;

                result.Insert(0, missingLayer);
            }

            // The setter re-parents every entry, and the guard flag stops
            // ShouldBreakLayerInheritance from ending inheritance because of this rebuild.
            this.layers = result;

            m_updatingInheritedLayers = false;
        }

        internal bool ShouldBreakLayerInheritance()
        {
            // Returns false during a rebuild, without a source list, or without an owning room;
            // otherwise the room's comparison of the source and local sub-layers decides.
            if (m_updatingInheritedLayers)
                return false;

            var parentLayers = inheritedLayer?.layers;

            if (parentLayers == null)
                return false;

            if (OwnerRoom == null)
                return false;

            if (GMRoom.InheritanceLayersDiffer(parentLayers, this.layers))
                return true;

            return false;
        }

        void InheritedLayer_OnChanged(object _sender, string _propertyName)
        {
            // Ignored unless settings inheritance is on and the source exists and is active.
            if (inheritLayerSettings == false || inheritedLayer == null || inheritedLayer.IsActive == false)
                return;

            // For changes on the source itself, properties are copied again, and an effectType
            // change is raised again here because this getter returns the source's value. A
            // non-empty name is copied so name matching keeps working. Other properties need no
            // work because the getters read the source directly.
            if(_sender == inheritedLayer)
            {
                GMRLayer changedLayer = _sender as GMRLayer;

                switch(_propertyName)
                {
                    case "properties":
                    {
                        CopyEffectProperties();
                        return;
                    }
                    case "effectType":
                    {
                        Throw_Change(_propertyName, null, true);
                        return;
                    }
                    case "name":
                    {
                        if (!String.IsNullOrEmpty(changedLayer.name))
                            this.name = changedLayer.name;

                        return;
                    }
                    default:
                    {
                        return;
                    }
                }
            }
            else if (_sender is GMEffectProp && _propertyName == "value")
            {
                // A value change on an effect property is copied onto the local property with the
                // same name, if there is one.
                GMEffectProp prop = _sender as GMEffectProp;
                GMEffectProp localprop = this.mProperties.Find(delegate (GMEffectProp _prop)
                {
                    return _prop.name == prop.name;
                });

                localprop?.CopyValue(prop);
            }
        }

        private void CopyEffectProperties()
        {
            // Skipped while saving, or when there is no project or no source. Otherwise the local
            // list is replaced with a copy of each source property.
            if (this.project != null && !this.project.isSaving && inheritedLayer != null)
            {
                var newList = from prop in inheritedLayer.properties
                              select new GMEffectProp(prop);
                mProperties = new ResourceList<GMEffectProp>(newList);
                foreach (GMEffectProp prop in this.properties)
                {
                    // Each copy is owned by the new list, and the list is owned by this layer.
                    prop.Owner = mProperties;
                }
                mProperties.Owner = this;
                // mProperties already holds the new list, so this passes the same reference
                // through the setter to raise the properties change.
                this.properties = mProperties;
                // The stored effect type is synced, and effectType is raised only when it actually
                // differs.
                if (this.mEffectType != inheritedLayer.effectType)
                {
                    this.mEffectType = inheritedLayer.effectType;
                    Throw_Change("effectType", null, true);
                }
            }
        }
        #endregion

        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);

            // Children get their parent and room before their own PostDeserialise, so their
            // Finalise sees the right context.
            foreach (GMRLayer layer in this.layers)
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
            // Sets the ownership chain: this layer owns both lists, and the property list owns
            // each property.
            if (layers != null)
                layers.Owner = this;

            if (this.mProperties != null)
            {
                this.mProperties.Owner = this;

                foreach (GMEffectProp prop in this.mProperties)
                    prop.Owner = this.mProperties;
            }
        }

        public override void Finalise()
        {
            // OwnerRoom comes straight from a room parent or from a parent layer; with any other
            // parent it keeps its current value.
            if(this.parent is GMRoom parentRoom)
                OwnerRoom = parentRoom;
            else if (this.parent is GMRLayer parentLayer)
                OwnerRoom = parentLayer.OwnerRoom;

            base.Finalise();
        }

        public override void Restore()
        {
            // Sub-layers are restored before this layer.
            foreach (GMRLayer layer in layers)
                layer.Restore();

            base.Restore();
        }
        public override void Delete()
        {
            // Sub-layers are deleted before this layer.
            foreach (GMRLayer layer in layers)
                layer.Delete();

            base.Delete();
        }
        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        internal virtual void RemoveDeletedItem(GMRItem _item)
        {

        }

        public virtual bool ContainsChildren()
        {
            return false;
        }

        public virtual bool ContainsSubResources()
        {
            return true;
        }

        public virtual IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            // Collects the direct sub-layers. When recursive, each one's descendants follow right
            // after it. _sort is applied to the list at each level.
            List<ResourceBase> resources = new List<ResourceBase>();

            foreach (GMRLayer layer in layers)
            {
                resources.Add(layer);
                if (_recursive)
                    resources.AddRange(layer.GetResources(_sort, _recursive));
            }

            return _sort(resources);
        }

        public virtual bool AddResource(ResourceBase _res)
        {
            if (_res is GMRLayer layer)
            {
                // Only layers are accepted. Duplicates are refused, except during loading, when
                // they are added without the check.
                if (ProjectInfo.IsLoading || !this.layers.Contains(layer))
                {
                    this.layers.Add(layer);
                    return true;
                }
            }

            return false;
        }
        public virtual bool RemoveResource(ResourceBase _res)
        {
            // False for a resource that is not a layer, or a layer not in the list.
            return (_res is GMRLayer layer) && this.layers.Remove(layer);
        }
        public virtual bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // The first match wins: this layer's name, then each direct sub-layer in order. When
            // recursive, the search goes down into a sub-layer before moving on to the next one.
            if (_resourceName == this.name)
            {
                _res = this;
                return true;
            }

            foreach (GMRLayer layer in this.layers)
            {
                if(_resourceName == layer.name)
                {
                    _res = layer;
                    return true;
                }

                if(_recursive)
                    if(layer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                        return true;
            }

            _res = null;
            return false;
        }
    }
}
