/*
 * Holds the editable state of one room layer: visibility, freezing, depth, grid spacing, name and
 * a nested list of sub-layers, each read through GetConfigProperty and written through
 * SetConfigProperty so that per-config values can override the stored fields. A layer may point at
 * a parent layer's view and, through its inherit flags, take name, visibility and depth from it;
 * CopyParent snapshots the parent's values into the local fields whenever an inherit flag or the
 * parent link changes. The hierarchy properties walk upward through the owner room's layer tree
 * with GMRoomHelper.FindOwnerLayer, and ThrowLayerHierarchyEvents pushes notifications downward to
 * nested sub-layers. Copy, OverwriteWithModel and the Sub-MVC overrides recurse into the layers
 * list so that cloning, merging, dirty tracking, registration, deletion and config deltas reach
 * nested layers. OnSerialize records the parent id and frozen flag before saving, and Finalise
 * turns them back into live state after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using System.Text.Json.Serialization;
using SolbeTec.MVC;

/// @DNAAddComment The room layer model object
namespace SolbeTec.MVCFormat
{
    /// @DNAClass(tags = "components;steam,10,PS4,50,PS5,50,PS5,50,SWITCH,50,XBSX,50,XBSXS,50");
    [DataContract]
    [KnownType("SerializationTypes")]
    public class GMRLayer_Model : ModelBase
    {
        #region Stored setting data
        /// <summary>
        /// Local visibility, read only when the layer is not inheriting visibility from a parent
        /// layer.
        /// </summary>
        private bool m_visible = true;
        private bool m_inheritVisibility = true;
        /// <summary>
        /// Carries the frozen state across serialisation, because m_frozen itself is not a data
        /// member; OnSerialize fills it and Finalise copies it back into frozen.
        /// </summary>
        [DataMember] private bool m_serialiseFrozen = false;
        private bool m_frozen = false;
        private int m_depth = 0;
        private bool m_inheritLayerDepth = true;
        /// <summary>
        /// Whether the depth was chosen by the user; while depth is inherited, the parent's value
        /// of this flag decides whether the parent's depth is used.
        /// </summary>
        private bool m_userdefined_depth = false;
        private bool m_inheritLayerSettings = true;
        private string m_name = "";
        /// <summary>
        /// Sub-layers contained in this layer. This is a different relation from parentLayer: the
        /// owner of a layer is the layer whose list holds it, while the parent is only a source of
        /// inherited settings.
        /// </summary>
        List<GMRLayer_Model> m_layers = new List<GMRLayer_Model>();
        private bool m_inheritSubLayers = true;
        /// <summary>
        /// Parent link stored as an id for serialisation; the live link is m_parentLayer, and the
        /// two are synchronised only in OnSerialize and Finalise.
        /// </summary>
        [DataMember] public Guid m_parentID = Guid.Empty;
        /// <summary>
        /// The inheritance parent is held as a view, so reads such as parentLayer.visible go
        /// through the view's members.
        /// </summary>
        private GMRLayer_View m_parentLayer = null;
        /// <summary>
        /// Room model that owns this layer; while it is null, the upward hierarchy walks and
        /// room-wide depth updates are skipped.
        /// </summary>
        public GMRoom_Model m_ownerRoom = null;
        private int m_grid_x = 0;
        private int m_grid_y = 0;
        #endregion
        #region Runtime setting data
        /// <summary>
        /// Runtime-only flag, deliberately kept out of the data members so it is never saved.
        /// </summary>
        private bool m_suppressLayerEvents = false;
        #endregion

        /// <summary>
        /// Version stamped onto newly built layers by the id-less and id-based constructors; the
        /// clone constructor does not set it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }
        /// <summary>
        /// Hides the base member to return the typed controller, creating it on first use; the "as"
        /// cast yields null if the stored object is not a GMRLayer_Controller.
        /// </summary>
        public new GMRLayer_Controller controller
        {
            get { if (m_controller == null) CreateController(); return m_controller as GMRLayer_Controller; }
        }
        /// <summary>
        /// Typed view, created on first access in the same lazy way as the controller.
        /// </summary>
        public new GMRLayer_View view
        {
            get { if (m_view == null) CreateView(); return m_view as GMRLayer_View; }
        }
        /// <summary>
        /// Reports ModelBase as the parent type, and parent returns this layer itself, not
        /// parentLayer.
        /// </summary>
        public Type parentType { get { return typeof(ModelBase); } }
        public ModelBase parent { get { return this; } }

        #region Runtime properties
        /// @DNAProperty(category = "Model Control", tags = "nosave")
        /// Setting to suppress the layer events. Cannot be serialised etc and has no project history. Designed for events that change the layers in bulk (for performance).
        public bool suppressLayerEvents
        {
            get { return m_suppressLayerEvents; }
            // Writes the field directly rather than through SetConfigProperty, so the value is not
            // per-config; locked or deleted layers ignore the write, and an unchanged value does
            // not mark the layer dirty.
            set { if (!m_locked && !m_deleted) { if (!ComparePropertyValue(value, suppressLayerEvents)) { m_suppressLayerEvents = value; Dirty = true; } } }
        }
        #endregion
        #region Configuration properties
        /// @DNAProperty(category = "Layer", tags = "config/editor/room_editor")
        /// @DNASerialiseTest(flags = "config")
        /// Whether this layer (including its child layers) is frozen. This is an editor property that has no influence on the game (write access only)
        public bool frozen
        {
            // The active config may override the value; m_frozen is the fallback.
            get { return (bool)GetConfigProperty("frozen", m_frozen); }
            set
            {
                if (!m_locked && !m_deleted)
                    if (!ComparePropertyValue(value, frozen))
                    {
                        // Stores the value, notifies listeners of frozen, then raises
                        // hierarchyFrozen on this layer and its sub-layers, because their computed
                        // hierarchyFrozen depends on this flag.
                        SetConfigProperty("frozen", value, ref m_frozen);
                        Throw_OnChange("frozen");
                        ThrowLayerHierarchyEvents("hierarchyFrozen");
                    }
            }
        }
        /// @DNAProperty(category = "Model Control", tags = "nosave")
        [DataMember]
        public bool hierarchyFrozen
        {
            // True when this layer or any layer that contains it is frozen. Example: A contains B,
            // B contains C, and only A is frozen; for C, its own flag is false, so it asks B, B
            // asks A, and A returns true. The recursion ends at a top-level layer, where
            // FindOwnerLayer returns null.
            get
            {
                bool frozenValue = frozen;
                if (!frozenValue)
                {
                    if (m_ownerRoom != null)
                    {
                        GMRLayer_Model ownerLayer = GMRoomHelper.FindOwnerLayer(this, null, m_ownerRoom.layers);
                        if (ownerLayer != null)
                            frozenValue = ownerLayer.hierarchyFrozen;
                    }
                 }
                 return frozenValue;
            }
            // Writes only this layer's own frozen flag, so setting false on a layer inside a
            // frozen owner still leaves the getter returning true through the owner.
            set
            {
                if (!m_locked && !m_deleted)
                    if (!ComparePropertyValue(value, hierarchyFrozen))
                    {
                        frozen = value;
                    }
            }
        }
        /// @DNAProperty(category = "Layer", tags = "config/editor/room_editor", proxy = "frozen")
        /// Whether this layer is visible in the Room Editor.
        [DataMember]
        public bool visible
        {
            // While inheriting, the parent's visible is returned, and that value may itself come
            // from the parent's own parent. Without a parent, inheritVisibility already reads as
            // false.
            get
            {
                if (inheritVisibility)
                {
                    if (parentLayer != null)
                        return parentLayer.visible;
                }
                return (bool)GetConfigProperty("visible", m_visible);
            }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, visible))
                    {
                        // An explicit set first breaks inheritance; turning inheritVisibility off
                        // snapshots the parent's value into m_visible, which the assignment below
                        // then replaces.
                        if (inheritVisibility)
                            inheritVisibility = false;
                        // A layer inside an owner that is not hierarchy-visible is stored as
                        // hidden, whatever value was requested. Example: setting true on a child
                        // of a hidden owner stores false.
                        bool setValue = value;
                        if (m_ownerRoom != null)
                        {
                            GMRLayer_Model ownerLayer = GMRoomHelper.FindOwnerLayer(this, null, m_ownerRoom.layers);
                            if (ownerLayer != null)
                            {
                                if (!ownerLayer.hierarchyVisible)
                                    setValue = false;
                            }
                        }
                        SetConfigProperty("visible", setValue, ref m_visible);
                        Throw_OnChange("visible");
                        // hierarchyVisible is derived from visible, so it is announced too, and
                        // then both names are raised down the sub-layer tree.
                        Throw_OnChange("hierarchyVisible");
                        ThrowLayerHierarchyEvents("hierarchyVisible");
                        ThrowLayerHierarchyEvents("visible");
                        if (layers != null && layers.Count > 0)
                        {
                            // Each layer returned by RetrieveAllSubLayers gets the originally
                            // requested value, not setValue, and each one repeats the owner check
                            // in its own setter.
                            foreach (GMRLayer_Model layer in GMRoomHelper.RetrieveAllSubLayers(layers))
                            {
                                layer.visible = value;
                            }
                        }
                    }
                }
            }
        }
        /// @DNAProperty(category = "Layer", tags = "config/editor/room_editor")
        /// If this layer should inherit it's parent layer's visibility value. Only valid if the layer has a parent layer.
        [DataMember]
        public bool inheritVisibility
        {
            get
            {
                // Without a parent layer there is nothing to inherit, so the flag reads false
                // whatever is stored.
                if (parentLayer == null)
                    return false;
                return (bool)GetConfigProperty("inheritVisibility", m_inheritVisibility);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, inheritVisibility))
                {
                    // oldValue is true when inheritance is being switched off, and newValue when
                    // it is being switched on. When switching off, CopyParent runs before the flag
                    // changes, while it still reads true, so the parent's current visibility is
                    // frozen into m_visible and the layer looks the same. When switching on,
                    // CopyParent runs after the flag is set.
                    bool oldValue = inheritVisibility && (!value);
                    bool newValue = !inheritVisibility && (value);
                    if (oldValue)
                        CopyParent();
                    SetConfigProperty("inheritVisibility", value, ref m_inheritVisibility);
                    Throw_OnChange("inheritVisibility");
                    if (newValue)
                        CopyParent();
                    // Inheriting or not can change the effective visibility of this subtree, so
                    // the hierarchy event is raised down the tree.
                    ThrowLayerHierarchyEvents("hierarchyVisible");
                }
            }
        }
        /// @DNAProperty(category = "Model Control", tags = "nosave")
        [DataMember]
        public bool hierarchyVisible
        {
            get
            {
                // The opposite of hierarchyFrozen: the layer is hierarchy-visible only if it and
                // every layer that contains it are visible. Example: with A hidden and B inside A,
                // B.visible may be true, but B asks A, and the result is false.
                bool visibleValue = visible;
                if (visibleValue)
                {
                    if (m_ownerRoom != null)
                    {
                        GMRLayer_Model ownerLayer = GMRoomHelper.FindOwnerLayer(this, null, m_ownerRoom.layers);
                        if (ownerLayer != null)
                            visibleValue = ownerLayer.hierarchyVisible;
                    }
                }
                return visibleValue;
            }
            set
            {
                if (!m_locked && !m_deleted)
                    if (!ComparePropertyValue(value, hierarchyVisible))
                    {
                        // Writes only the local visible; the visible setter then applies the owner
                        // check and cascades to the sub-layers.
                        visible = value;
                    }
            }
        }
        /// @DNAProperty(category = "Layer", tags = "Config", proxy = "depth")
        /// The layer's depth, which determines the render order in the room (the lower this number, the higher the layer is rendered in the room).
        [DataMember]
        public int depth
        {
            get
            {
                // The parent's depth is used only when depth is inherited and the parent's depth
                // is user-defined. Example: if the parent has depth 100 with userdefined_depth
                // true, this layer reads 100; if the parent's flag is false, this layer reads its
                // own config or stored depth.
                if (inheritLayerDepth && parentLayer != null && parentLayer.userdefined_depth)
                    return parentLayer.depth;
                return (int)GetConfigProperty("depth", m_depth);
            }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, depth))
                    {
                        // Breaks inheritance only when the effective depth is user-defined, and
                        // userdefined_depth itself reflects the parent's flag while depth is
                        // inherited; the inheritLayerDepth setter snapshots the parent's depth
                        // before the new value is written.
                        if (inheritLayerDepth && userdefined_depth)
                            inheritLayerDepth = false;
                        SetConfigProperty("depth", value, ref m_depth);
                        Throw_OnChange("depth");
                    }
                }
            }
        }
        /// @DNAProperty(category = "Layer", tags = "Config")
        /// Internal property to allow depths to be set automatically by the layer system.
        [DataMember]
        public bool userdefined_depth
        {
            get
            {
                // While depth is inherited, this flag always follows the parent, with no extra
                // condition.
                if (inheritLayerDepth && parentLayer != null)
                    return parentLayer.userdefined_depth;
                return (bool)GetConfigProperty("userdefined_depth", m_userdefined_depth);
            }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, userdefined_depth))
                    {
                        // Any explicit change to the flag stops depth inheritance first.
                        if (inheritLayerDepth)
                            inheritLayerDepth = false;
                        SetConfigProperty("userdefined_depth", value, ref m_userdefined_depth);
                        Throw_OnChange("userdefined_depth");
                    }
                }
            }
        }
        /// @DNAProperty(category = "Layer", tags = "config/editor/room_editor")
        /// If true, the depth of this layer will be inherited from the parent layer (if the parent layer exists).
        [DataMember]
        public bool inheritLayerDepth
        {
            get
            {
                // Without a parent layer depth cannot be inherited, so the flag reads false.
                if (parentLayer == null)
                    return false;
                return (bool)GetConfigProperty("inheritLayerDepth", m_inheritLayerDepth);
            }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, inheritLayerDepth))
                    {
                        // Same snapshot order as inheritVisibility: when switching off, CopyParent
                        // copies the parent's depth and userdefined_depth before the flag drops;
                        // when switching on, it runs after the flag is set.
                        bool oldValue = inheritLayerDepth && (!value);
                        bool newValue = !inheritLayerDepth && (value);
                        if (oldValue)
                            CopyParent();
                        SetConfigProperty("inheritLayerDepth", value, ref m_inheritLayerDepth);
                        Throw_OnChange("inheritLayerDepth");
                        if (newValue)
                            CopyParent();
                    }
                }
            }
        }
        /// @DNAProperty(category = "Layer", tags = "config")
        public GMRLayer_View parentLayer
        {
            get { return m_parentLayer; }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, parentLayer))
                    {
                        // True only when the layer gains its first parent or loses its parent; the
                        // inherit getters return false without a parent, so only then do their
                        // observed values flip and need announcing.
                        bool inheritChange = (value == null) != (parentLayer == null);

                        if (value == null)
                        {
                            // Before the link is cleared, CopyParent runs while the inherit flags
                            // still read true, so the inherited values survive in the local
                            // fields.
                            if (inheritLayerSettings || inheritVisibility)
                                CopyParent();
                            // Sub-layers that were linked through sub-layer inheritance lose their
                            // parents once this layer has none.
                            if (inheritSubLayers)
                                GMRoomHelper.ClearSubLayerParents(layers);
                        }
                        m_parentLayer = value;
                        Dirty = true;
                        Throw_OnChange("parentLayer");
                        // After the new parent is assigned, its values are copied in; when the
                        // value is null, CopyParent finds no parent and copies nothing.
                        if (inheritLayerSettings || inheritVisibility)
                            CopyParent();
                        if (inheritChange)
                        {
                            Throw_OnChange("inheritLayerSettings");
                            Throw_OnChange("inheritSubLayers");
                        }
                        // Hook for derived layer types to react to the new parent; the base
                        // implementation does nothing.
                        OnUpdateParentLayer();
                    }
                }
            }
        }
        /// <summary>
        /// Relays a change from the parent: the same property name is re-raised and the layer
        /// marked dirty only while inheriting settings, and a prefixed "parentLayer." event is
        /// always raised unless the layer is deleted.
        /// </summary>
        private void parentLayerChanged(object _sender, string _property)
        {
            if (!m_deleted)
            {
                if (inheritLayerSettings)
                {
                    Throw_OnChange(_property);
                    Dirty = true;
                }
                Throw_OnChange("parentLayer." + _property);
            }
        }
        private void parentLayerDeleted(object _sender)
        {
            // Goes through the parentLayer setter, so inherited values are snapshotted before the
            // link is dropped.
            parentLayer = null;
        }
        /// @DNAProperty(category = "Layer", tags = "config/editor/room_editor")
        /// True if the layer settings should match the parent layer (name, visibility, depth, etc.)
        [DataMember]
        public bool inheritLayerSettings
        {
            get
            {
                // Without a parent layer, settings cannot be inherited, so the flag reads false.
                if (parentLayer == null)
                    return false;
                return (bool)GetConfigProperty("inheritLayerSettings", m_inheritLayerSettings);
            }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, inheritLayerSettings))
                    {
                        // Snapshot order as in the other inherit flags, with OnUpdateParentLayer
                        // called after the stored flag has changed and before the change is
                        // announced.
                        bool oldValue = inheritLayerSettings && (!value);
                        bool newValue = !inheritLayerSettings && (value);
                        if (oldValue)
                            CopyParent();
                        SetConfigProperty("inheritLayerSettings", value, ref m_inheritLayerSettings);
                        if (oldValue || newValue)
                            OnUpdateParentLayer();
                        Throw_OnChange("inheritLayerSettings");
                        if (newValue)
                            CopyParent();
                    }
                }
            }
        }
        /// @DNAProperty(category = "Layer", tags = "Config config/editor/room_editor")
        /// Defines the width of the grid used when placing objects in this room.
        [DataMember]
        public int grid_x
        {
            // Grid spacing is never inherited; the constructors and Finalise seed it from the IDE
            // defaults.
            get { return (int)GetConfigProperty("grid_x", m_grid_x); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, grid_x))
                    {
                        SetConfigProperty("grid_x", value, ref m_grid_x);
                        Throw_OnChange("grid_x");
                    }
                }
            }
        }
        /// @DNAProperty(category = "Layer", tags = "Config config/editor/room_editor")
        /// Defines the height of the grid used when placing objects in this room.
        [DataMember]
        public int grid_y
        {
            get { return (int)GetConfigProperty("grid_y", m_grid_y); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, grid_y))
                    {
                        SetConfigProperty("grid_y", value, ref m_grid_y);
                        Throw_OnChange("grid_y");
                    }
                }
            }
        }
        /// @DNAProperty(category = "Layer", tags = "config")
        [DataMember]
        public string name
        {
            get
            {
                // The name follows the parent only under inheritLayerSettings.
                if (inheritLayerSettings && parentLayer != null)
                    return parentLayer.name;
                return (string)GetConfigProperty("name", m_name);
            }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    if (!ComparePropertyValue(value, name))
                    {
                        // Renaming ends settings inheritance; that setter's CopyParent copies the
                        // parent's name into m_name before the new name overwrites it.
                        if (inheritLayerSettings)
                            inheritLayerSettings = false;
                        SetConfigProperty("name", value, ref m_name);
                        Throw_OnChange("name");
                    }
                }
            }
        }
        /// @DNAProperty(category = "Sub Layers", tags = "iscollection")
        [DataMember]
        public List<GMRLayer_Model> layers
        {
            // The sub-layer list may be replaced per config through GetConfigProperty.
            get { return (List<GMRLayer_Model>)GetConfigProperty("layers", m_layers); }
            set
            {
                if (!m_locked && !m_deleted)
                {
                    // Assigning a list stops sub-layer inheritance, except while events are
                    // suppressed, so bulk edits under suppressLayerEvents keep the flag.
                    if (inheritSubLayers && !suppressLayerEvents)
                        inheritSubLayers = false;
                    SetConfigProperty<List<GMRLayer_Model>>("layers", value, ref m_layers);
                    // The room's instance creation order is recomputed even when events are
                    // suppressed.
                    GMRoomHelper.UpdateInstanceCreationOrder(m_ownerRoom);
                    if (!suppressLayerEvents)
                    {
                        Throw_OnChange("layers");
                        if (m_ownerRoom != null)
                        {
                            m_ownerRoom.Throw_OnChange("layers");
                            // A change to the layer list can alter depths across the whole room,
                            // so the room recomputes them after being notified.
                            GMRoomHelper.UpdateLayerDepths(m_ownerRoom.controller);
                        }
                    }
                    // Each assigned sub-layer has a new owner, so its hierarchy-derived frozen and
                    // visible states are re-announced down its subtree.
                    foreach (GMRLayer_Model layer in value)
                    {
                        layer.ThrowLayerHierarchyEvents("hierarchyFrozen");
                        layer.ThrowLayerHierarchyEvents("hierarchyVisible");
                    }
                }
            }
        }
        /// @DNAProperty(category = "Sub Layers")
        /// If true, the sub-layers (even if not inside the layers collection) should match this layer's sub-layer collection.
        [DataMember]
        public bool inheritSubLayers
        {
            get
            {
                if (parentLayer == null)
                    return false;
                // Without a parent layer, sub-layers cannot be inherited, so the flag reads false.
                return (bool)GetConfigProperty("inheritSubLayers", m_inheritSubLayers);
            }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, inheritSubLayers))
                {
                    bool oldValue = inheritSubLayers;
                    SetConfigProperty("inheritSubLayers", value, ref m_inheritSubLayers);
                    // Turning inheritance on asks the helper to relink layer parents across the
                    // owner room, except while the room's updatingLayers flag is set; turning it
                    // off clears the parents of this layer's sub-layers.
                    if (value != oldValue)
                    {
                        if (value)
                        {
                            if (m_ownerRoom != null && !m_ownerRoom.updatingLayers)
                            {
                                GMRoomHelper.UpdateLayersParent(m_ownerRoom);
                            }
                        }
                        else
                        {
                            GMRoomHelper.ClearSubLayerParents(layers);
                        }
                    }
                    Throw_OnChange("inheritSubLayers");
                }
                else
                {
                    // When the guard fails, the value is still passed to SetConfigProperty, but
                    // without the relinking or the change event.
                    SetConfigProperty("inheritSubLayers", value, ref m_inheritSubLayers);
                }
            }
        }
        #endregion

        /// <summary>
        /// Builds a layer with no id or model manager and leaves m_ownerRoom null; the grid setters
        /// pass the locked and deleted guard because a new layer is neither.
        /// </summary>
        public GMRLayer_Model(GMRoom_View _ownerRoom)
        {
            m_modelName = "GMRLayer";
            m_mvcversion = LatestMVCVersion;
            grid_x = IDE.GridXSpacing;
            grid_y = IDE.GridYSpacing;
        }

        public GMRLayer_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom) : base(_id, _pModelManager)
        {
            m_modelName = "GMRLayer";
            m_mvcversion = LatestMVCVersion;
            // The owner is given as a view, and its model is looked up by id in the model manager.
            m_ownerRoom = _ownerRoom != null ? ModelManager.FindObject<GMRoom_Model>(_ownerRoom.id) : null;
            grid_x = IDE.GridXSpacing;
            grid_y = IDE.GridYSpacing;
        }

        /// <summary>
        /// Passes the source model to the base constructor and sets only the model name itself.
        /// </summary>
        public GMRLayer_Model(Guid _id, ModelManager _pModelManager, GMRLayer_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMRLayer";
        }

        /// <summary>
        /// Copies the raw backing fields, not the properties, so lock state, config overrides and
        /// inheritance are bypassed. An event is raised only for a field that actually differed,
        /// except layers, which always signals. m_frozen and m_parentLayer are not copied;
        /// m_serialiseFrozen and m_parentID are copied silently.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            GMRLayer_Model copyModel = _copyModel as GMRLayer_Model;
            if (copyModel != null)
            {
                m_serialiseFrozen = copyModel.m_serialiseFrozen;
                m_parentID = copyModel.m_parentID;

                if (m_visible != copyModel.m_visible)
                {
                    m_visible = copyModel.m_visible;
                    if (_sendEvents) { Throw_OnChange("visible"); Throw_OnChange("hierarchyVisible"); }
                }
                if (m_inheritVisibility != copyModel.m_inheritVisibility)
                {
                    m_inheritVisibility = copyModel.m_inheritVisibility;
                    if (_sendEvents) { Throw_OnChange("inheritVisibility"); }
                }
                if (m_depth != copyModel.m_depth)
                {
                    m_depth = copyModel.m_depth;
                    if (_sendEvents) { Throw_OnChange("depth"); }
                }
                if (m_userdefined_depth != copyModel.m_userdefined_depth)
                {
                    m_userdefined_depth = copyModel.m_userdefined_depth;
                    if (_sendEvents) { Throw_OnChange("userdefined_depth"); }
                }
                if (m_inheritLayerDepth != copyModel.m_inheritLayerDepth)
                {
                    m_inheritLayerDepth = copyModel.m_inheritLayerDepth;
                    if (_sendEvents) { Throw_OnChange("inheritLayerDepth"); }
                }
                if (m_inheritLayerSettings != copyModel.m_inheritLayerSettings)
                {
                    m_inheritLayerSettings = copyModel.m_inheritLayerSettings;
                    if (_sendEvents) { Throw_OnChange("inheritLayerSettings"); }
                }
                if (m_grid_x != copyModel.m_grid_x)
                {
                    m_grid_x = copyModel.m_grid_x;
                    if (_sendEvents) { Throw_OnChange("grid_x"); }
                }
                if (m_grid_y != copyModel.m_grid_y)
                {
                    m_grid_y = copyModel.m_grid_y;
                    if (_sendEvents) { Throw_OnChange("grid_y"); }
                }
                if (m_name != copyModel.m_name)
                {
                    m_name = copyModel.m_name;
                    if (_sendEvents) { Throw_OnChange("name"); }
                }
                // The list is first copied shallowly, and then each entry is replaced with its
                // Clone(), so the two models do not share sub-layer objects; baseLayers supplies
                // only the loop count.
                m_layers = copyModel.m_layers != null ? new List<GMRLayer_Model>(copyModel.m_layers) : null;
                if (m_layers != null)
                {
                    List<GMRLayer_Model> baseLayers = new List<GMRLayer_Model>(m_layers);
                    for (int i = 0; i < baseLayers.Count; i++)
                        m_layers[i] = m_layers[i].Clone();
                }
                if (_sendEvents) { Throw_OnChange("layers"); }
                if (m_inheritSubLayers != copyModel.m_inheritSubLayers)
                {
                    m_inheritSubLayers = copyModel.m_inheritSubLayers;
                    if (_sendEvents) { Throw_OnChange("inheritSubLayers"); }
                }
            }
        }

        /// <summary>
        /// Snapshots the parent's effective values into the local fields for each group whose
        /// inherit flag is on: visibility, depth with userdefined_depth, and the name under
        /// inheritLayerSettings. The getters read the parent directly while inheriting, so these
        /// copies matter once inheritance or the parent link is dropped. Grid spacing and frozen
        /// are never copied.
        /// </summary>
        public override void CopyParent(bool _sendEvents = true)
        {
            base.CopyParent(_sendEvents);
            if (parentLayer != null)
            {
                if (inheritVisibility)
                {
                    if (m_visible != parentLayer.visible)
                    {
                        m_visible = parentLayer.visible;
                        if (_sendEvents) { Throw_OnChange("visible"); }
                    }
                }
                if (inheritLayerDepth)
                {
                    if (m_depth != parentLayer.depth)
                    {
                        m_depth = parentLayer.depth;
                        if (_sendEvents) { Throw_OnChange("depth"); }
                    }
                    if (m_userdefined_depth != parentLayer.userdefined_depth)
                    {
                        m_userdefined_depth = parentLayer.userdefined_depth;
                        if (_sendEvents) { Throw_OnChange("userdefined_depth"); }
                    }
                }
                if (inheritLayerSettings)
                {
                    if (m_name != parentLayer.name)
                    {
                        m_name = parentLayer.name;
                        if (_sendEvents) { Throw_OnChange("name"); }
                    }
                }
            }
        }

        /// <summary>
        /// Works like Copy, but records each difference as a ModelPropertyChange in _changeList
        /// instead of raising events, and merges sub-layers by id rather than cloning them.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
            GMRLayer_Model copyModel = _copyModel as GMRLayer_Model;
            if (copyModel != null)
            {
                m_serialiseFrozen = copyModel.m_serialiseFrozen;
                m_parentID = copyModel.m_parentID;
                if (m_visible != copyModel.m_visible)
                {
                    m_visible = copyModel.m_visible;
                    _changeList.Add(new ModelPropertyChange(this, "visible"));
                    _changeList.Add(new ModelPropertyChange(this, "hierarchyVisible"));
                }
                if (m_inheritVisibility != copyModel.m_inheritVisibility)
                {
                    m_inheritVisibility = copyModel.m_inheritVisibility;
                    _changeList.Add(new ModelPropertyChange(this, "inheritVisibility"));
                }
                if (m_depth != copyModel.m_depth)
                {
                    m_depth = copyModel.m_depth;
                    _changeList.Add(new ModelPropertyChange(this, "depth"));
                }
                if (m_userdefined_depth != copyModel.m_userdefined_depth)
                {
                    m_userdefined_depth = copyModel.m_userdefined_depth;
                    _changeList.Add(new ModelPropertyChange(this, "userdefined_depth"));
                }
                if (m_inheritLayerDepth != copyModel.m_inheritLayerDepth)
                {
                    m_inheritLayerDepth = copyModel.m_inheritLayerDepth;
                    _changeList.Add(new ModelPropertyChange(this, "inheritLayerDepth"));
                }
                if (m_inheritLayerSettings != copyModel.m_inheritLayerSettings)
                {
                    m_inheritLayerSettings = copyModel.m_inheritLayerSettings;
                    _changeList.Add(new ModelPropertyChange(this, "inheritLayerSettings"));
                }
                if (m_grid_x != copyModel.m_grid_x)
                {
                    m_grid_x = copyModel.m_grid_x;
                    _changeList.Add(new ModelPropertyChange(this, "grid_x"));
                }
                if (m_grid_y != copyModel.m_grid_y)
                {
                    m_grid_y = copyModel.m_grid_y;
                    _changeList.Add(new ModelPropertyChange(this, "grid_y"));
                }
                if (m_name != copyModel.m_name)
                {
                    m_name = copyModel.m_name;
                    _changeList.Add(new ModelPropertyChange(this, "name"));
                }
                if (copyModel.m_layers == null)
                    m_layers = null;
                else
                {
                    List<GMRLayer_Model> updatedList = new List<GMRLayer_Model>(copyModel.m_layers.Count);
                    foreach (GMRLayer_Model newModel in copyModel.m_layers)
                    {
                        // Sub-layers are matched by id. A match is merged in place and keeps its
                        // object identity; a layer with no match is adopted as it is. Layers
                        // missing from copyModel are dropped without Delete being called. When
                        // m_layers is null every layer is adopted as it is.
                        GMRLayer_Model existingModel = m_layers != null ? m_layers.Find((GMRLayer_Model _model) => { return _model.id == newModel.id; }) : null;
                        if (existingModel != null)
                        {
                            existingModel.OverwriteWithModel(newModel, _changeList);
                            updatedList.Add(existingModel);
                        }
                        else
                            updatedList.Add(newModel);
                    }
                    m_layers = updatedList;
                }
                // The layers change is recorded whether or not the list differed.
                _changeList.Add(new ModelPropertyChange(this, "layers"));
                if (m_inheritSubLayers != copyModel.m_inheritSubLayers)
                {
                    m_inheritSubLayers = copyModel.m_inheritSubLayers;
                    _changeList.Add(new ModelPropertyChange(this, "inheritSubLayers"));
                }
            }
        }

        /// <summary>
        /// Returns the models under this layer in depth-first pre-order. Example: with B holding C
        /// in this layer's list, the result is the base list followed by B, then C.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> modelList = base.AllSubMVCModels();
            if (m_layers != null)
            {
                foreach (GMRLayer_Model model in m_layers)
                {
                    if (model != null)
                    {
                        modelList.Add(model);
                        modelList.AddRange(model.AllSubMVCModels());
                    }
                }
            }
            return modelList;
        }

        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMRLayer_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMRLayer_View));
        }

        internal override void DeleteMVCObjectReferences()
        {
            // Deletes each direct sub-layer; any deeper layers are left to that sub-layer's own
            // Delete.
            if (m_layers != null)
            {
                foreach (GMRLayer_Model model in m_layers)
                {
                    if (model != null)
                        model.Delete();
                }
            }
        }

        internal override void DestroyMVCObjectReferences()
        {
            if (m_layers != null)
            {
                // Iterates over a copy of the list, so the loop is not affected if m_layers
                // changes during the Destroy calls.
                foreach (GMRLayer_Model model in new List<GMRLayer_Model>(m_layers))
                {
                    if (model != null) model.Destroy();
                }
            }
        }

        internal override void DisposeMVCObjectReferences()
        {
            if (m_layers != null)
            {
                // Iterates over a snapshot for the same reason as the Destroy loop.
                foreach (GMRLayer_Model model in new List<GMRLayer_Model>(m_layers))
                {
                    if (model != null)
                        model.Dispose();
                }
            }
        }

        #region ConfigDeltas
        /// <summary>
        /// Reports "layers" only when ListHasDeltaChanges finds a list change recorded for the
        /// given config.
        /// </summary>
        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            List<string> nameList = new List<string>();
            if (ListHasDeltaChanges(layers, _configName))
                nameList.Add("layers");
            return nameList;
        }
        internal override void PushConfig_Collections(string _configName)
        {
            ConfigDelta configData;
            if (ConfigDeltas.TryGetValue(_configName, out configData))
            {
                // Replays the stored list changes for the config onto the layers list before the
                // base class pushes its own state.
                configData.RestoreListChanges(layers, "layers");
            }
            base.PushConfig_Collections(_configName);
        }

        internal override void PopConfig_Collections()
        {
            // With an empty stack there is nothing to pop, and the base call is skipped as well.
            if (ConfigStack.Count == 0)
                return;
            // The top delta is popped only to enumerate the list changes into it and is then
            // pushed back, so the stack depth is unchanged when the base method runs.
            ConfigDelta configData = ConfigStack.Pop();
            configData.EnumerateListChanges(layers, "layers");
            ConfigStack.Push(configData);
            base.PopConfig_Collections();
        }

        /// <summary>
        /// Invokes the reflected method on each direct sub-layer with the same arguments; any
        /// deeper recursion depends on what that method does.
        /// </summary>
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
            if (layers != null)
            {
                foreach (GMRLayer_Model model in layers)
                {
                    if (model != null)
                        _method.Invoke(model, _params);
                }
            }
        }

        /// <summary>
        /// Each sub-layer merges its own config deltas into the shared dictionary.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (layers != null)
            {
                foreach (GMRLayer_Model model in layers)
                {
                    if (model != null)
                        model.AbsorbConfigDeltas(_configDeltas);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns at the first dirty sub-layer, so the base check runs only when no sub-layer is
        /// dirty.
        /// </summary>
        protected override bool CheckSubMVCDirty()
        {
            if (m_layers != null)
            {
                foreach (GMRLayer_Model model in m_layers)
                {
                    if (model != null)
                    {
                        if (model.CheckDirty())
                            return true;
                    }
                }
            }
            return base.CheckSubMVCDirty();
        }

        /// <summary>
        /// Sub-layers are marked before the base class handles its own sub-models; the second
        /// argument is passed as true to each SetDirty call.
        /// </summary>
        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_layers != null)
            {
                foreach (GMRLayer_Model model in m_layers)
                {
                    if (model != null)
                        model.SetDirty(_dirty, true);
                }
            }
            base.SetSubMVCDirty(_dirty);
        }

        /// <summary>
        /// Registers each sub-layer and then its descendants, so the whole subtree can be found
        /// through the model manager.
        /// </summary>
        public override void RegisterSubMVCModels()
        {
            if (m_layers != null)
            {
                foreach (GMRLayer_Model model in m_layers)
                {
                    if (model != null)
                    {
                        ModelManager.RegisterObject(model);
                        model.RegisterSubMVCModels();
                    }
                }
            }
            base.RegisterSubMVCModels();
        }

        /// <summary>
        /// Re-registers the subtree in the same depth-first order.
        /// </summary>
        internal override void ReregisterSubMVCModels()
        {
            if (m_layers != null)
            {
                foreach (GMRLayer_Model model in m_layers)
                {
                    if (model != null)
                    {
                        ModelManager.ReregisterObject(model);
                        model.ReregisterSubMVCModels();
                    }
                }
            }
            base.ReregisterSubMVCModels();
        }

        /// <summary>
        /// Clears the named config delta on each sub-layer before the base class clears its own.
        /// </summary>
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (layers != null)
            {
                foreach (GMRLayer_Model model in layers)
                {
                    if (model != null)
                        model.ClearConfigDelta(_config);
                }
            }
            base.ClearSubMVCConfigDeltas(_config);
        }

        /// <summary>
        /// Rebuilds live state after loading. The stored parent id is resolved to a model and its
        /// view is assigned through the parentLayer setter, which runs CopyParent and the related
        /// notifications. A parent that cannot be found leaves the link null, so the parent must
        /// already be registered in the model manager. Zero grid spacing is replaced by the IDE
        /// default, and sub-layers are finalised after this layer's own state and before the base
        /// call.
        /// </summary>
        public override void Finalise()
        {
            GMRLayer_Model parentLayerModel = ModelManager.FindObject<GMRLayer_Model>(m_parentID);
            parentLayer = parentLayerModel != null ? parentLayerModel.view : null;
            frozen = m_serialiseFrozen;
            if (grid_x == 0)
                grid_x = IDE.GridXSpacing;
            if (grid_y == 0)
                grid_y = IDE.GridYSpacing;
            if (m_layers != null)
            {
                foreach (GMRLayer_Model layer in m_layers)
                {
                    if (layer != null)
                        layer.Finalise();
                }
            }
            base.Finalise();
        }

        public new GMRLayer_Model Clone()
        {
            // Typed wrapper over the base Clone; the cast assumes the base returns an object of
            // this type.
            return (GMRLayer_Model)base.Clone();
        }

        #region Serialization methods
        /// <summary>
        /// Named by the KnownType attribute on the class, so the data contract serializer can
        /// accept these five subclasses wherever a GMRLayer_Model is expected, such as entries in
        /// the layers list.
        /// </summary>
        public static IEnumerable<Type> SerializationTypes()   //internal used for collection serializations (reflection)
        {
            return new List<Type>()
            {
                typeof(GMRTileLayer_Model),
                typeof(GMRBackgroundLayer_Model),
                typeof(GMRInstanceLayer_Model),
                typeof(GMRAssetLayer_Model),
                typeof(GMRPathLayer_Model)
            };
        }
        
        [OnSerializing]
        public void OnSerialize(StreamingContext context)
        {
            // Captures the effective frozen value, including any config override, and the parent's
            // id, because neither m_frozen nor m_parentLayer is a data member.
            m_serialiseFrozen = frozen;
            m_parentID = m_parentLayer != null ? m_parentLayer.id : Guid.Empty;
        }
        #endregion

        /// <summary>
        /// Change handler that recomputes room-wide depths only for depth and userdefined_depth
        /// changes, and only when an owner room is set.
        /// </summary>
        public void UpdateLayerDepths(object _sender, string _property)
        {
            if (_property == "depth" || _property == "userdefined_depth")
            {
                if (m_ownerRoom != null)
                    GMRoomHelper.UpdateLayerDepths(m_ownerRoom.controller);
            }
        }
        public virtual void ParentLayerChanged(object _sender, string _property)
        {
            if (_property == "depth" || _property == "userdefined_depth")
            {
                if (inheritLayerDepth)
                {
                    // Sets the room's updatingDepths flag only if it was not already set, and
                    // clears only a flag it set itself, so a nested call does not clear the flag
                    // of an outer depth update.
                    bool updatingDepths = m_ownerRoom != null && (!m_ownerRoom.updatingDepths);
                    if (updatingDepths)
                        m_ownerRoom.updatingDepths = true;
                    Throw_OnChange(_property);
                    Dirty = true;
                    if (updatingDepths)
                        m_ownerRoom.updatingDepths = false;
                }
            }
            else if (inheritLayerSettings && (_property != "layers"))
            {
                Throw_OnChange(_property);
                if (!_property.Contains('.'))
                    Dirty = true;
            }
            // Always raised, so listeners can follow the parent's changes whether or not they are
            // inherited. For example, a relayed "parentLayer.name" arriving here is raised again
            // as "parentLayer.parentLayer.name".
            Throw_OnChange("parentLayer." + _property);
        }
        public virtual void OnUpdateParentLayer()
        {
        }
        /// <summary>
        /// Raises the event on this layer and then on each layer returned by RetrieveAllSubLayers,
        /// the same set the visible setter cascades to.
        /// </summary>
        public void ThrowLayerHierarchyEvents(string _event)
        {
            Throw_OnChange(_event);
            if (layers != null && layers.Count > 0)
            {
                foreach (GMRLayer_Model layer in GMRoomHelper.RetrieveAllSubLayers(layers))
                {
                    layer.Throw_OnChange(_event);
                }
            }
        }
        /// <summary>
        /// Marks the layer dirty and announces the list together with inheritSubLayers, for callers
        /// that edit the list in place instead of assigning it.
        /// </summary>
        public void LayersChanged()
        {
            Dirty = true;
            Throw_OnChange("layers");
            Throw_OnChange("inheritSubLayers");
        }
        /// <summary>
        /// Returns the controller of the layer whose list contains this one; it is null for a
        /// top-level layer or when there is no owner room.
        /// </summary>
        public GMRLayer_Controller OwnerLayer()
        {
            if (m_ownerRoom == null)
                return null;
            GMRLayer_Model parent = GMRoomHelper.FindOwnerLayer(this, null, m_ownerRoom.layers);
            if (parent == null)
                return null;
            return parent.controller;
        }
        /// <summary>
        /// Flattens the subtree into controllers in depth-first pre-order, and returns null rather
        /// than an empty list when there are no sub-layers. That is why the recursive result is
        /// checked for null. Example: a layer holding B, where B holds C, yields the controllers of
        /// B and then C.
        /// </summary>
        public List<GMRLayer_Controller> GetChildLayers()
        {
            if (layers == null || layers.Count() == 0)
                return null;
            List<GMRLayer_Controller> controllers = new List<GMRLayer_Controller>();
            foreach (GMRLayer_Model l in layers)
            {
                controllers.Add(l.controller);
                List<GMRLayer_Controller> childLayers = l.GetChildLayers();
                if (childLayers != null)
                    controllers.AddRange(childLayers);
            }
            return controllers;
        }
    }
}
