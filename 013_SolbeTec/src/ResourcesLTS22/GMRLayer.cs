/*
 * GMRLayer is a room layer resource that holds sub-layers, depth, grid, visibility, freeze and
 * effect settings, and can take those settings from a same-named layer in a parent room. Getters
 * marked CanInherit return the linked inheritedLayer's value while the matching inherit flag is
 * on, and most setters turn that flag off so the new own value shows. Setting inheritedLayer
 * subscribes to the source's change events, which InheritedLayer_OnChanged forwards into effect
 * properties, effect type and name. UpdateInheritance finds the source layer by name and cascades
 * down, while UpdateInheritedLayers rebuilds the child list to mirror the source's children.
 * PostDeserialise passes parent and OwnerRoom down the tree before Finalise runs.
 */
#region Using Statements

using System;
using System.Linq;
using System.ComponentModel;
using SolbeTec.Core;
using System.Collections;
using SolbeTec;
using SolbeTec.Inspector23LTS22;
using System.Collections.Generic;
using System.Reflection;

using System.Runtime.Serialization;

#endregion

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// Only members marked DataMember are serialised, so the private fields are saved and restored
    /// through their public properties.
    /// </summary>
    [DataContract]
public class GMRLayer : ResourceBase, IResourceContainer
{
    // The separating of the layer properties from the _instance_ properties will play nicely with inheritance of upper level things.
    // if the layers are not inheriting layers, then the resources would simply use their own values rather than their inherited layer values.
    #region Members

    // Private members.

    private int mDepth;
    private bool mUserdefinedDepth;
    private bool mInheritLayerDepth = false;
    private bool mInheritLayerSettings = false;
    private bool mHierarchyFrozen = false;

    // Effects
    private string mEffectType;

    // Private variables

    private GMRLayer mInheritedLayer = null;
    /// <summary>
    /// Set by Finalise from the parent room or parent layer, and pushed down by PostDeserialise and
    /// UpdateInheritedLayers.
    /// </summary>
    private GMRoom mOwnerRoom = null;
    
    #endregion

    #region Public

    #region Change tracking

    public GMRLayer()
        : base()
    {
    }

    /// <summary>
    /// True only while UpdateInheritedLayers runs, so ShouldBreakLayerInheritance returns false and
    /// the final layers assignment cannot switch inheritSubLayers off.
    /// </summary>
    private bool m_updatingInheritedLayers = false;

    #endregion
    #region Visibility
    private bool mVisible = true;
    [DataMember, CanInherit]
        public bool visible
        {
            // The order of precedence is a hidden parent layer, then the inherited layer when
            // inheritVisibility is on, then the own value; a child whose mVisible is true still
            // reads false under a hidden parent.
            get
            {
                GMRLayer parentLayer = this.parent as GMRLayer;
                if (parentLayer?.visible == false ) return parentLayer.visible;          // Parent layer visibility overrides children visibility

                if (inheritVisibility && inheritedLayer != null)
                    return inheritedLayer.visible;

                return GetValue<bool>(mVisible);
            }
            set
            {
                // While active, any explicit assignment ends visibility inheritance so the value
                // written next is the one the getter returns.
                if (ResourceState.Active == State)
                {
                    if (inheritedLayer != null && inheritVisibility)        // Break visibility inheritance
                        inheritVisibility = false;
                }

                GMRLayer parentLayer = this.parent as GMRLayer;
                // Every assignment, showing or hiding, is dropped while the parent layer is
                // hidden.
                if (parentLayer?.visible == false) return;                 // Parent layer visibility overrides children visibility

                // The layer is shown before its children so their setters pass the hidden-parent
                // check above; hiding it first would make each child return early and stay
                // visible, which is why hiding is done last.
                if (value)
                    SetValueAndThrowChange(value, ref mVisible);          // Set the layer visibility to 'visible'...
                foreach (var layer in layers)                           // Set all children to the correct visibility.
                    layer.visible = value;
                if (!value)                                             // And then if it's hidden, do that last!
                    SetValueAndThrowChange(value, ref mVisible);
            }
        }

    #endregion Visibility
    #region Depth
    [DataMember, Inspectable("Layer_Depth", Category = "Inspector_Category_Properties", CustomLayout = "Inspector_LayerDepth", AllowCoalesce = false, Order = 500), CanInherit]
        public int depth
        {
            get {
                // Depth has its own inheritLayerDepth flag, separate from inheritLayerSettings,
                // and its setter does not break inheritance, so a written value stays hidden while
                // the flag is on.
                if (!inheritLayerDepth || inheritedLayer == null) return GetValue<int>(mDepth);
                return inheritedLayer.depth;
            }
            set { SetValueAndThrowChange(value, ref mDepth); }
        }

        [DataMember, CanInherit]
        public bool userdefinedDepth
        {
            get { return GetValue<bool>(mUserdefinedDepth); }
            set { SetValueAndThrowChange(value, ref mUserdefinedDepth); }
        }

        [DataMember]
        public bool inheritLayerDepth
        {
            get { return GetValue<bool>(mInheritLayerDepth); }
            set { SetValueAndThrowChange(value, ref mInheritLayerDepth); }
        }

    #endregion Depth

    #region Inheritance

    [DataMember]
    public bool inheritLayerSettings
    {
        get { return GetValue<bool>(mInheritLayerSettings); }
        // After the flag is stored, UpdateInheritance relinks the source layer, copies effect
        // properties when the flag is on, and pushes the flag to sub-layers when inheritSubLayers
        // is set.
        set { SetValueAndThrowChange(value, ref mInheritLayerSettings); UpdateInheritance(); /* Attempt to force top level update stuff when setting. */ }
    }

    /// <summary>
    /// Null for top-level layers, whose parent is a room rather than a layer.
    /// </summary>
    private GMRLayer parentLayer
    {
        get { return this.parent as GMRLayer; }
    }


    #region Visibility

    private bool mInheritVisibility = true;
    [DataMember]
        public bool inheritVisibility
        {
            get { return GetValue<bool>(mInheritVisibility); }
            // The visible getter of every layer in the subtree depends on this flag, so each one
            // re-raises a "visible" change.
            set { SetValueAndThrowChange(value, ref mInheritVisibility); TraverseLayers(_layer => { _layer.Throw_Change("visible", checkState: true); return true; }); }
        }

    // This does what might be expected but in a slightly round abut way :)
    internal bool TraverseLayers(Func<GMRLayer, bool> _func)
        {
            // Pre-order, depth-first walk that stops as soon as _func returns false and reports
            // false to every caller up the chain; a null layer list counts as a leaf.
            if (!_func(this)) return false;
            if (layers != null)
                foreach (var _layer in layers)
                {
                    if (!_layer.TraverseLayers(_func)) return false;
                }

            return true;
        }

    #endregion Visibility

    private bool mInheritSubLayers = true;
    [DataMember]
    public bool inheritSubLayers
    {
        get 
        { 
            return GetValue<bool>(mInheritSubLayers); 
        }
        set 
        { 
            // The child list is rebuilt only when SetValueAndThrowChange reports true and no
            // project is loading; isInheritingSubLayers also weighs the room and all ancestor
            // layers.
            if ( SetValueAndThrowChange(value, ref mInheritSubLayers) && ProjectInfo.Loading == null )
                UpdateInheritedLayers(isInheritingSubLayers, true);
        }
    }

    // This is awful. I just want a simple way of knowing if a layer is inheriting or not.
    public bool isInheritingSubLayers
    {
        get
        {
            // OwnerRoom must be set here. The result is true only when the room inherits layers,
            // this flag is on and every ancestor layer also inherits, so one ancestor with
            // inheritSubLayers off makes the whole branch false.
            if (OwnerRoom.inheritLayers == false) return false;
            if (inheritSubLayers == false) return false;
            return (parentLayer == null || parentLayer.isInheritingSubLayers);
        }
    }


    #endregion Inheritance

    #region Grid

    private int mGridX = 32;
    [DataMember, CanInherit]
        public int gridX
        {
            get 
            {
                // Grid values follow the source only under inheritLayerSettings, the same flag
                // used by the effect settings.
                if (!inheritLayerSettings || inheritedLayer == null)
                    return GetValue<int>(mGridX);
                
                return inheritedLayer.gridX;
            }
            set 
            {
                // BreakInheritance(false) clears inheritLayerSettings without copying values or
                // unlinking inheritedLayer, so the own value written next is returned. Because the
                // flag is shared, the effect settings also stop following the source.
                if (inheritedLayer != null)
                {
                    BreakInheritance(false);
                }
                SetValueAndThrowChange(value, ref mGridX); 
            }
        }

        private int mGridY = 32;
        [DataMember, CanInherit]
        public int gridY
        {
            get 
            {
                if (!inheritLayerSettings || inheritedLayer == null)
                    return GetValue<int>(mGridY);
                
                return inheritedLayer.gridY;
            }
            set 
            {
                if (inheritedLayer != null)
                {
                    BreakInheritance(false);
                }
                SetValueAndThrowChange(value, ref mGridY); 
            }
        }
    #endregion Grid


    #region Sub Layers
    
    private ResourceList<GMRLayer> mLayers = new ResourceList<GMRLayer>();
    [DataMember]
        public ResourceList<GMRLayer> layers
        {
            get { return GetValue<ResourceList<GMRLayer>>(mLayers); }
            set
            {
                // The field is assigned directly rather than through SetValueAndThrowChange, so
                // children are re-parented and the "layers" change is raised here.
                mLayers = value;

                if (mLayers != null)
                    foreach (var layer in mLayers)
                        layer.parent = this;

                Throw_Change("layers");
                // This checks that the layers we currently have are the same as our inherited layer. If they are, then we
                // enable inheirtance, otherwise we turn it off. Cool right?
                if (ResourceState.Active == State)
                    if (inheritSubLayers)
                    {
                        // When an active layer's new list no longer matches the source's children,
                        // turning inheritSubLayers off makes its setter rebuild the list without
                        // inheritance, which leaves the current children with inheritLayerSettings
                        // off.
                        if (ShouldBreakLayerInheritance())
                        {
                            inheritSubLayers = false;
                        }
                    }
            }
        }

    #endregion Sub Layers

    #region Freezing

    [DataMember]
    public bool hierarchyFrozen
    {
        get
        {
            return GetValue<bool>(mHierarchyFrozen);
        }
        set
        {
            GMRLayer parentLayer = this.parent as GMRLayer;
            // A layer cannot be unfrozen while its parent layer is frozen, but it can always be
            // frozen.
            if (!value && parentLayer?.hierarchyFrozen == true) return; // Cannot unfreeze if parent layer is still frozen
            if ( SetValueAndThrowChange(value, ref mHierarchyFrozen) )
            {
                if (ResourceState.Active == State)
                {
                    // This runs only when the value changed and the layer is active. The direct,
                    // non-recursive resources that are GMRItem are frozen here, and deeper levels
                    // are reached through each sub-layer's own setter.
                    List<ResourceBase> items = GetResources(ContainerSorting.None, false).Where(_id => _id is GMRItem).ToList();

                    foreach (var item in items)
                        (item as GMRItem).frozen = value;

                    foreach (var layer in layers)
                        layer.hierarchyFrozen = value;
                }
            }
        }
    }

    #endregion

    #region Effects
    #region Enabled
    [DataMember, CanInherit]
    [Inspectable("Inspector_Category_FiltersEffects", Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectsCategory", CreateCategory = true, AllowCoalesce = false, Order = 510)]
    public bool effectEnabled
    {
        get
        {
            // Same rule as the grid: under inheritLayerSettings the source's value is returned.
            if (!inheritLayerSettings || inheritedLayer == null) return GetValue<bool>(mEffectEnabled);
            return inheritedLayer.effectEnabled;
        }
        set
        {
            if (inheritedLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mEffectEnabled);
        }
    }
    private bool mEffectEnabled = true;
    #endregion
    #region Type
    [DataMember, CanInherit]
    [Inspectable("RoomEffect_EffectType", Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectType", AllowCoalesce = false, Order = 520)]
    public string effectType
    {
        get 
        {
            // The own mEffectType is also overwritten by CopyEffectProperties whenever it differs
            // from the source's.
            if (!inheritLayerSettings || inheritedLayer == null) return GetValue<string>(mEffectType);
            return inheritedLayer.effectType;
        }
        set
        {
            if (inheritedLayer != null)
            {
                BreakInheritance(false);
            }
            SetValueAndThrowChange(value, ref mEffectType);
        }
    }
    #endregion
    #region Props
    [DataMember]
    [Inspectable("", Category = "Inspector_Category_FiltersEffects", CustomLayout = "Inspector_LayerEffectProps", AllowCoalesce = false, Order = 530)]
    public ResourceList<GMEffectProp> properties
    {
        get { return GetValue<ResourceList<GMEffectProp>>(mProperties); }
        set
        {
            // The change is raised even for the same reference, and inheriting layers react to
            // "properties" by copying the effect properties again.
            SetValueAndAlwaysThrowChange(value, ref mProperties);
        }
    }
    private ResourceList<GMEffectProp> mProperties = new ResourceList<GMEffectProp>();
    #endregion
    #endregion

    #endregion Public

    #region Editor use only
    // These aren't set/get-able, there is another way for doing that.
    // These are set internally only.

    // Inheritance linkage.
    public GMRLayer inheritedLayer
    {
        get
        {
            return mInheritedLayer;
        }
        set
        {
            // Assigning the current value does nothing, so no handler is subscribed twice; the old
            // source is unsubscribed before the new one is watched.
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


    // This is to make adding items to a ResourceList (sub-class of List<>)
    // duplicatable.
    public GMRoom OwnerRoom
    {
        get { return mOwnerRoom; }
        // A change is raised on every assignment, even when the value is unchanged.
        set { mOwnerRoom = value; Throw_Change("OwnerRoom"); }
    }

    #region Inheritance methods

    /// <summary>
    /// This will update the inheritance (only inheritance) of this layer.
    /// This only happens when a layer is first created.
    /// </summary>
    public virtual void UpdateInheritance()
    {
        // Does nothing unless the layer is active.
        if (ResourceState.Active != State)
            return;
        // The first candidate is the first top-level layer in the parent room with the same name.
        if (OwnerRoom?.parentRoom != null)
        {
            // Top layer can inherit regardless.
            GMRLayer parent = OwnerRoom.parentRoom.layers.Find(x => x.name == this.name);
            if (parent != null)
            {
                inheritedLayer = parent;
            }
        }

        // Top layer can inherit regardless IF the parent room has a layer of same name
        if (parent is GMRLayer)
        {
            // For a nested layer, a same-named child of the parent layer's source replaces the
            // earlier match; layer "A" under "Bg" links to "A" inside the parent room's "Bg".
            GMRLayer p = (parent as GMRLayer).inheritedLayer;
            if (p != null)
            {
                GMRLayer parent = p.layers.Find(x => x.name == this.name);
                if (parent != null)
                {
                    inheritedLayer = parent;
                }
            }
        }

        // Note that this IS set, if the layer is top level and is inheriting from a layer in the parent room of the same name.
        if ( inheritLayerSettings )
        {
            // With false, InheritAll sets no flags and only walks the subtree.
            InheritAll(false);
        }
        if (inheritedLayer != null && inheritLayerSettings)
        {
            CopyEffectProperties();
        }

        if (inheritSubLayers)
        {
            foreach (var layer in layers)
            {
                // Outside loading, assigning the child's flag runs its setter and through it the
                // child's UpdateInheritance; during loading the child keeps its saved flag and
                // only relinks.
                if (ProjectInfo.Loading == null)
                {
                    layer.inheritLayerSettings = inheritLayerSettings;
                }
                else
                {
                    layer.UpdateInheritance();
                }
            }
        }
    }

    /// <summary>
    /// Does nothing unless active. With _break and a source, each public CanInherit property is
    /// copied from the source through its setter, so displayed values survive unlinking and setter
    /// side effects still run; inheritLayerSettings is then cleared.
    /// </summary>
    public virtual void BreakInheritance(bool _break = false)
    {
        if (ResourceState.Active != State)
            return;
        if (_break && inheritedLayer != null)
        {
            // Wipe inheritable vars:
            PropertyInfo[] info = GetType().GetProperties();

            foreach (PropertyInfo _info in info)
            {
                if (Attribute.IsDefined(_info, typeof(CanInheritAttribute)))
                {
                    _info.SetValue(this, _info.GetValue(inheritedLayer));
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
        // Only a new room sets the three flags; otherwise the call just recurses.
        if (_fromNewRoom == true)
        {
            inheritLayerSettings = true;
            inheritLayerDepth = true;
            inheritVisibility = true;
        }

        foreach (var layer in layers)
        {
            layer.InheritAll(_fromNewRoom);
        }
    }

    internal virtual void RemoveInheritance()
    {
        // The inherited values are frozen into own values before unlinking, then each child does
        // the same.
        this.BreakInheritance(true);
        this.inheritedLayer = null;

        foreach (var layer in this.layers)
        {
            layer.RemoveInheritance();
        }
    }

    // Ok, if we are replacing an inherited layer, then we need to replace the child layers with our own, buggah.
    // This is currently not possible to breakdown. Ever.
    internal void UpdateInheritedLayers(bool _inherit, bool _inheritLayerSettings)
    {
        // Without a source there is nothing to mirror, and the child list is left unchanged.
        if (inheritedLayer == null) return;
        m_updatingInheritedLayers = true;

        ResourceList<GMRLayer> inheritLayers		= new ResourceList<GMRLayer>();
        // This starts as a copy of the current children and shrinks as name matches are found, so
        // whatever remains exists only in this layer.
        ResourceList<GMRLayer> nonInheritedLayers   = new ResourceList<GMRLayer>(layers.ToList());

        if (inheritSubLayers && _inherit == true)
        {
            // start with all layers that aren't the same, delete
            // all those that are left at the end.
            ResourceList<GMRLayer> iLayers = new ResourceList<GMRLayer>(inheritedLayer.layers.ToList());
            foreach (var iLayer in iLayers)
            {
                // Children are matched by name, taking the first one found.
                GMRLayer correspondingLayer = nonInheritedLayers.Find(x => x.name == iLayer.name);
                
                if (correspondingLayer != null)
                {
                    // Reset which layer this layer is inheriting from.
                    correspondingLayer.inheritedLayer = _inherit ? iLayer : null;
                    if (_inheritLayerSettings) correspondingLayer.inheritLayerSettings = _inherit;

                    nonInheritedLayers.Remove(correspondingLayer);

                    correspondingLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);
                }
                else
                {
                    // Create a new layer from the copied one.
                    correspondingLayer = iLayer.Duplicate(true) as GMRLayer; // Copy eeverything from base layer
                    correspondingLayer.name = iLayer.name;  // Set the name
                    correspondingLayer.parent = this;      // And parent.
                    correspondingLayer.inheritedLayer = iLayer;
                    correspondingLayer.OwnerRoom = this.OwnerRoom;
                    correspondingLayer.UpdateInheritedLayers(_inherit, _inheritLayerSettings);  // Get its layers as well,

                    // Outside loading, the new layer gets PostDeserialise to wire owners and
                    // parents before its settings flag is set.
                    if (ProjectInfo.Loading == null)
                    {
                        correspondingLayer.PostDeserialise(project);
                        correspondingLayer.inheritLayerSettings = _inherit;
                    }
                }
                inheritLayers.Add(correspondingLayer);
            }
        }

        // Own-only layers go in front, keeping their order: leftovers [X, Y] insert Y then X at
        // index 0, giving [X, Y, inherited...], with inheritance of settings off.
        for (int n = nonInheritedLayers.Count - 1; n >= 0; --n)       // Add all layers that were in inherited layers, but weren't originally in there.
        {
            GMRLayer correspondingLayer = nonInheritedLayers[n];
            correspondingLayer.inheritLayerSettings = false;
            inheritLayers.Insert(0, correspondingLayer);
        }

        // This assigns through the setter while m_updatingInheritedLayers is still true, so the
        // break check is skipped.
        layers = inheritLayers;
        m_updatingInheritedLayers = false;
    }



    internal bool ShouldBreakLayerInheritance()
    {
        if (m_updatingInheritedLayers == true)
        {
            // Don't do this, ever, because we are rebuilding layers at this point.
            return false;
        }

        // This local hides the layers property; the result is false without a source child list or
        // an OwnerRoom, and otherwise GMRoom.InheritanceLayersDiffer decides.
        ResourceList<GMRLayer> layers = inheritedLayer?.layers;
        if (layers == null)
            return false;
        if (OwnerRoom == null)
            return false;
        return GMRoom.InheritanceLayersDiffer(layers, this.layers);
    }

    #endregion Inheritance methods

    #endregion Editor use only

    #region Internal things

    #region Private Functions

    // The layer we are inheriting from has changed,
    // therefore update ourselves.
    private void InheritedLayer_OnChanged(object _sender, string _propertyName)
    {
        // Changes are applied only while inheriting settings from an active source.
        if (inheritLayerSettings == true && inheritedLayer != null && inheritedLayer.IsActive == true)
        {
            if (_sender == inheritedLayer)
            {
                GMRLayer layer = _sender as GMRLayer;
                switch (_propertyName)
                {
                    // A new effect property list is copied from the source instead of sharing its
                    // objects.
                    case "properties":
                        CopyEffectProperties();
                        break;

                    case "effectType":  
						// Only a change notice is raised, because the getter already reads the
						// source's effectType.
						Throw_Change(_propertyName); break;

                    case "name":
                        // An empty or null source name is not copied.
                        if (!string.IsNullOrEmpty(layer.name))
                            name = layer.name;
                        break;
                }
            }
            else if (_sender is GMEffectProp && _propertyName == "value")
            {
                // A value change on a single effect property is copied into the own property with
                // the same name, and is ignored when no such property exists.
                GMEffectProp prop = _sender as GMEffectProp;
                mProperties.Find(_prop => _prop.name == prop.name)?.CopyValue(prop);
            }
        }
    }

    // Instantiates a new set of effect properties, which match the inherited layer's ones.
    // Used when layer settings are inherited.
    private void CopyEffectProperties()
    {
		// Skipped when there is no project or while saving, so the stored effect type survives the
		// save.
		if (project != null && !project.isSaving)	// During save we need to preserve this type name
		{
			if (inheritedLayer != null)
			{
				// Each source property is wrapped in a new GMEffectProp, and owners are set so
				// later changes report back to this layer; assigning through properties raises the
				// change, and effectType is synced only when it differs.
				var props = inheritedLayer.properties.Select(_prop => new GMEffectProp(_prop));
				mProperties = new ResourceList<GMEffectProp>(props);
				foreach (var p in properties)
					p.Owner = mProperties;
				mProperties.Owner = this;
				properties = mProperties;
				if (mEffectType != inheritedLayer.effectType)
				{
					mEffectType = inheritedLayer.effectType;
					Throw_Change("effectType");
				}
			}
		}
    }

    #endregion

    #region Loading

    public override void PostDeserialise(GMProject _project)
    {
        // Each child gets its parent and OwnerRoom before its own PostDeserialise, so the whole
        // subtree is wired before this layer's Finalise.
        base.PostDeserialise(_project);
        foreach (var layer in layers)
        {
            layer.parent = this;
            layer.OwnerRoom = this.OwnerRoom;
            layer.PostDeserialise(_project);
        }

        RemoveBadReferences();
        Finalise();
    }

    // Copy-pasted from resource list.
    protected override void SetIChangeableOwners()
    {
        // Set it up so that the functions are all informed of changes.
        if (layers != null) layers.Owner = this;
        if (mProperties != null) 
        { 
            mProperties.Owner = this; 
            foreach (var prop in mProperties) 
                prop.Owner = mProperties; 
        }
    }

    public override void Finalise()
    {
        // A top-level layer takes the room directly; a nested layer copies its parent layer's
        // OwnerRoom.
        if (this.parent is GMRoom)
            OwnerRoom = (GMRoom)this.parent;
        else if (this.parent is GMRLayer)
            OwnerRoom = ((GMRLayer)this.parent).OwnerRoom;

        base.Finalise();
    }

    #endregion Loading

    #region Usage

    /// <summary>
    /// Sub-layers are restored before this layer.
    /// </summary>
    public override void Restore()
    {
        // Restore Sub Layers
        foreach (GMRLayer layer in layers)
            layer.Restore();
        base.Restore();
    }

    /// <summary>
    /// Sub-layers are deleted before this layer.
    /// </summary>
    public override void Delete()
    {
        // Delete Sub Layers
        foreach (GMRLayer layer in layers)
            layer.Delete();
        base.Delete();
    }

    public override string GetPath(string _name = null)
    {
        // Returns an empty path for any name.
        return "";
    }

    internal virtual void RemoveDeletedItem(GMRItem _item)
    {
        return;
    }

    #endregion Usage

    #region IResourceContainer

    public virtual bool ContainsChildren() { return false; }

    public virtual bool ContainsSubResources() { return true; }

    /// <summary>
    /// The list is pre-order, each layer followed by its descendants when recursive, and the sort
    /// delegate is applied once to the full list at each level.
    /// </summary>
    public virtual IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
    {
        List<ResourceBase> resources = new List<ResourceBase>();
        foreach (var layer in layers)
        {
            resources.Add(layer);
            if (_recursive)
                resources.AddRange(layer.GetResources(_sort, _recursive));
        }
        return _sort(resources);
    }
	
    public virtual bool AddResource(ResourceBase _res)
    {
        GMRLayer layer = _res as GMRLayer;
        // A layer already in the list is rejected, except while a project is loading.
        if (layer != null && (ProjectInfo.Loading != null || !layers.Contains(layer)))
        {
            layers.Add(layer);
            return true;
        }
        return false;
    }

    public virtual bool RemoveResource(ResourceBase _res)
    {
        GMRLayer layer = _res as GMRLayer;
        return layer != null && layers.Remove(layer);
    }

    public virtual bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
    {
        // Matches this layer's own name first, then each child's name, then descends into that
        // child before moving on to the next one.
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
            if (_recursive)
                if (layer.GetResource(_resourceName, _resourcePath, _recursive, out _res))
                    return true;
        }

        _res = null;
        return false;
    }

    #endregion IResourceContainer
#endregion

}
}
