/*
 * Holds the model and controller for a room graphic item: a sprite reference, integer size and
 * u0/v0/u1/v1 values, and a colour. Each model getter returns the parent item's value when
 * inheritItemSettings is set and a parentItem exists. Otherwise it returns GetConfigProperty with
 * the backing field as the fallback. Each setter does nothing when the model is locked, deleted or
 * the value is unchanged; otherwise it turns inheritance off, stores the value and raises a change
 * named after the property. Copy, CopyParent and OverwriteWithModel write the backing fields
 * directly, and the controller adds a lock check, and for most properties a Validation.Validate
 * call, before reaching the model.
 */
using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.Resources;
using SolbeTec.Inspector;
using System.Reflection;
using SolbeTec.Core.Utils;
using System.Runtime.Serialization;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMRGraphic_Model : GMRItem_Model
    {
        /// <summary>
        /// Parsed again on each access; the first two constructors stamp it into m_mvcversion, and
        /// the cloning constructor does not assign it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");

        /// <summary>
        /// Created on first access through CreateController, which stores into m_controller, and
        /// then cast; the view property below works the same way through CreateView.
        /// </summary>
        public GMRGraphic_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMRGraphic_Controller; } }
        public GMRGraphic_View view { get { if (m_view == null) { CreateView(); } return m_view as GMRGraphic_View; } }

        /// <summary>
        /// parent returns this typed as GMRItem_Model, so parent.parentItem reaches the base
        /// property that the `new` parentItem below hides.
        /// </summary>
        public Type parentType { get { return typeof(GMRItem_Model); } }
        public GMRItem_Model parent { get { return this; } }

        #region Properties
        //--------------------------------------------------
        // GMRItem_Model
        //--------------------------------------------------
        public new GMRGraphic_View parentItem  { get { return parent.parentItem as GMRGraphic_View; } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentItem)) parent.parentItem = value; } }

        /// <summary>
        /// Cached sprite view, not a DataMember; Finalise, Copy and OverwriteWithModel rebuild it
        /// from the sprite id through ResourceManager.
        /// </summary>
        private GMSprite_View m_sprView = null;
        /// <summary>
        /// Unlike the other setters, this one writes the field directly rather than through
        /// SetConfigProperty, keeps m_spriteId in step (Guid.Empty for null) and sets Dirty itself.
        /// </summary>
        public GMSprite_View sprView { get { return inheritItemSettings && parentItem != null ? parentItem.sprView : (GMSprite_View)GetConfigProperty("sprView", m_sprView); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, sprView)) { if (inheritItemSettings) { inheritItemSettings = false; } m_sprView = value; m_spriteId = value != null ? value.id : System.Guid.Empty; Dirty = true; Throw_OnChange("sprView"); } } }
        /// <summary>
        /// Re-raises a change from the sprite as "sprView.&lt;property&gt;" unless this item is
        /// deleted; the handler below deletes this item when the sprite is deleted.
        /// </summary>
        void sprViewChanged(object _sender, string _property)   { if (!m_deleted) Throw_OnChange("sprView." + _property); }
        void sprViewDeleted(object _sender)                     { DeleteItem(); }

        private System.Guid m_spriteId;
        /// <summary>
        /// Setting spriteId alone does not refresh m_sprView, and OnGraphicSerialize later replaces
        /// spriteId with sprView's id if the two differ.
        /// </summary>
        [DataMember] public System.Guid spriteId    { get { return inheritItemSettings && parentItem != null ? parentItem.spriteId : (System.Guid)GetConfigProperty("spriteId", m_spriteId); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, spriteId)) { if (inheritItemSettings) { inheritItemSettings = false; } this.SetConfigProperty<System.Guid>("spriteId", value, ref m_spriteId); Throw_OnChange("spriteId"); } } }

        private int m_w = 0;
        /// <summary>
        /// Example of the shared pattern: with inheritItemSettings true and a parent whose w is 64,
        /// reading w gives 64. Setting w to 32 first clears inheritItemSettings and then stores 32,
        /// so later reads give 32 and no longer follow the parent. Setting 64 instead changes
        /// nothing, because ComparePropertyValue matches the current inherited value.
        /// </summary>
        [DataMember] public int w                   { get { return inheritItemSettings && parentItem != null ? parentItem.w : (int)GetConfigProperty("w", m_w); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, w)) { if (inheritItemSettings) { inheritItemSettings = false; } this.SetConfigProperty<int>("w", value, ref m_w); Throw_OnChange("w"); } } }

        private int m_h = 0;
        [DataMember] public int h                   { get { return inheritItemSettings && parentItem != null ? parentItem.h : (int)GetConfigProperty("h", m_h); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, h)) { if (inheritItemSettings) { inheritItemSettings = false; } this.SetConfigProperty<int>("h", value, ref m_h); Throw_OnChange("h"); } } }

        private int m_u0 = 0;
        [DataMember] public int u0                  { get { return inheritItemSettings && parentItem != null ? parentItem.u0 : (int)GetConfigProperty("u0", m_u0); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, u0)) { if (inheritItemSettings) { inheritItemSettings = false; } this.SetConfigProperty<int>("u0", value, ref m_u0); Throw_OnChange("u0"); } } }

        private int m_v0 = 0;
        [DataMember] public int v0                  { get { return inheritItemSettings && parentItem != null ? parentItem.v0 : (int)GetConfigProperty("v0", m_v0); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, v0)) { if (inheritItemSettings) { inheritItemSettings = false; } this.SetConfigProperty<int>("v0", value, ref m_v0); Throw_OnChange("v0"); } } }

        private int m_u1 = 0;
        [DataMember] public int u1                  { get { return inheritItemSettings && parentItem != null ? parentItem.u1 : (int)GetConfigProperty("u1", m_u1); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, u1)) { if (inheritItemSettings) { inheritItemSettings = false; } this.SetConfigProperty<int>("u1", value, ref m_u1); Throw_OnChange("u1"); } } }

        private int m_v1 = 0;
        [DataMember] public int v1                  { get { return inheritItemSettings && parentItem != null ? parentItem.v1 : (int)GetConfigProperty("v1", m_v1); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, v1)) { if (inheritItemSettings) { inheritItemSettings = false; } this.SetConfigProperty<int>("v1", value, ref m_v1); Throw_OnChange("v1"); } } }

        /// <summary>
        /// New models start with the Colour built from this hex literal; the cloning constructor
        /// leaves the field to the base copy.
        /// </summary>
        private Colour m_colour = new Colour("#ffffffff");
        [DataMember] public Colour colour           { get { return inheritItemSettings && parentItem != null ? parentItem.colour : (Colour)GetConfigProperty("colour", m_colour); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, colour)) { if (inheritItemSettings) { inheritItemSettings = false; } this.SetConfigProperty<Colour>("colour", value, ref m_colour); Throw_OnChange("colour"); } } }

        #endregion

        //----------------------------------------------------------------------------------

        public GMRGraphic_Model(GMRoom_View _ownerRoom) : base(_ownerRoom)
        {
            // Sets the model name and version before LinkProperties, which has an empty body here.
            m_modelName     = "GMRGraphic";
            m_mvcversion    = LatestMVCVersion;

            LinkProperties();
        }

        public GMRGraphic_Model(System.Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom) : base(_id, _pModelManager, _ownerRoom)
        {
            m_modelName     = "GMRGraphic";
            m_mvcversion    = LatestMVCVersion;

            LinkProperties();
        }

        /// <summary>
        /// Cloning path: sets only the model name and does not call LinkProperties.
        /// </summary>
        public GMRGraphic_Model(System.Guid _id, ModelManager _pModelManager, GMRGraphic_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName     = "GMRGraphic";
        }

        #region Copying and Comparison

        /// <summary>
        /// The base copy runs first. Each field then changes only if it differs, bypassing the
        /// public setters, so lock state, inheritItemSettings and Dirty are untouched. A new sprite
        /// id also re-resolves m_sprView and raises both spriteId and sprView when _sendEvents is
        /// true. If _copyModel is not a graphic model, only the base copy applies.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            var _copy = _copyModel as GMRGraphic_Model;
            if (_copy != null)
            {
                if (m_spriteId != _copy.m_spriteId) {m_spriteId = _copy.m_spriteId; m_sprView = ResourceManager.RetrieveResourceView <GMSprite_View>(m_spriteId); if (_sendEvents) { Throw_OnChange("spriteId"); Throw_OnChange("sprView"); } }
                if (m_w != _copy.m_w) {m_w = _copy.m_w; if (_sendEvents) { Throw_OnChange("w"); } }
                if (m_h != _copy.m_h) {m_h = _copy.m_h; if (_sendEvents) { Throw_OnChange("h"); } }
                if (m_u0 != _copy.m_u0) {m_u0 = _copy.m_u0; if (_sendEvents) { Throw_OnChange("u0"); } }
                if (m_v0 != _copy.m_v0) {m_v0 = _copy.m_v0; if (_sendEvents) { Throw_OnChange("v0"); } }
                if (m_u1 != _copy.m_u1) {m_u1 = _copy.m_u1; if (_sendEvents) { Throw_OnChange("u1"); } }
                if (m_v1 != _copy.m_v1) {m_v1 = _copy.m_v1; if (_sendEvents) { Throw_OnChange("v1"); } }
                if (m_colour != _copy.m_colour) {m_colour = _copy.m_colour; if (_sendEvents) { Throw_OnChange("colour"); } }
            }
        }

        /// <summary>
        /// Runs only while inheriting from a non-null parent. It writes the parent's effective
        /// values into the backing fields, so they hold those values once inheritance is turned
        /// off. sprView and spriteId are copied separately, each with its own change event.
        /// </summary>
        public override void CopyParent(bool _sendEvents = true)
        {
            base.CopyParent(_sendEvents);

            if (parentItem != null && inheritItemSettings)
            {
                if (m_sprView != parentItem.sprView) { m_sprView = parentItem.sprView; if (_sendEvents) { Throw_OnChange("sprView"); } }
                if (m_spriteId != parentItem.spriteId) { m_spriteId = parentItem.spriteId; if (_sendEvents) { Throw_OnChange("spriteId"); } }
                if (m_w != parentItem.w) { m_w = parentItem.w; if (_sendEvents) { Throw_OnChange("w"); } }
                if (m_h != parentItem.h) { m_h = parentItem.h; if (_sendEvents) { Throw_OnChange("h"); } }
                if (m_u0 != parentItem.u0) { m_u0 = parentItem.u0; if (_sendEvents) { Throw_OnChange("u0"); } }
                if (m_v0 != parentItem.v0) { m_v0 = parentItem.v0; if (_sendEvents) { Throw_OnChange("v0"); } }
                if (m_u1 != parentItem.u1) { m_u1 = parentItem.u1; if (_sendEvents) { Throw_OnChange("u1"); } }
                if (m_v1 != parentItem.v1) { m_v1 = parentItem.v1; if (_sendEvents) { Throw_OnChange("v1"); } }
                if (m_colour != parentItem.colour) { m_colour = parentItem.colour; if (_sendEvents) { Throw_OnChange("colour"); } }
            }
        }

        /// <summary>
        /// Same field comparison as Copy, but each difference appends a ModelPropertyChange to
        /// _changeList instead of raising an event; a sprite id change adds entries for both
        /// spriteId and sprView.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            var _copy = _copyModel as GMRGraphic_Model;
            if (_copy != null)
            {
                if (m_spriteId != _copy.m_spriteId) {m_spriteId = _copy.m_spriteId; m_sprView = ResourceManager.RetrieveResourceView <GMSprite_View>(m_spriteId); _changeList.Add(new ModelPropertyChange(this, "spriteId")); _changeList.Add(new ModelPropertyChange(this, "sprView")); }
                if (m_w != _copy.m_w) { m_w = _copy.m_w; _changeList.Add(new ModelPropertyChange(this, "w")); }
                if (m_h != _copy.m_h) { m_h = _copy.m_h; _changeList.Add(new ModelPropertyChange(this, "h")); }
                if (m_u0 != _copy.m_u0) { m_u0 = _copy.m_u0; _changeList.Add(new ModelPropertyChange(this, "u0")); }
                if (m_v0 != _copy.m_v0) { m_v0 = _copy.m_v0; _changeList.Add(new ModelPropertyChange(this, "v0")); }
                if (m_u1 != _copy.m_u1) { m_u1 = _copy.m_u1; _changeList.Add(new ModelPropertyChange(this, "u1")); }
                if (m_v1 != _copy.m_v1) { m_v1 = _copy.m_v1; _changeList.Add(new ModelPropertyChange(this, "v1")); }
                if (m_colour != _copy.m_colour) { m_colour = _copy.m_colour; _changeList.Add(new ModelPropertyChange(this, "colour")); }
            }
        }

        /// <summary>
        /// Adds nothing to the base list; a graphic holds no sub-models of its own.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            var _objectList = base.AllSubMVCModels();
            return _objectList;
        }
        #endregion
        //----------------------------------------------------------------------------------

        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMRGraphic_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMRGraphic_View));
        }

        internal override void DeleteMVCObjectReferences()
        {
            base.DeleteMVCObjectReferences();
        }

        internal override void DestroyMVCObjectReferences()
        {
            base.DestroyMVCObjectReferences();
        }

        internal override void DisposeMVCObjectReferences()
        {
            base.DisposeMVCObjectReferences();
        }

        internal override void PushConfig_Collections(string _configName)
        {
            base.PushConfig_Collections(_configName);
        }

        internal override void PopConfig_Collections()
        {
            base.PopConfig_Collections();
        }

        protected override void MVCConfigsFunction(MethodBase _method, object[] _params) {}

        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<System.Guid, ConfigDelta>> _configDeltas) {}

        /// <summary>
        /// Resolves m_sprView through the spriteId getter, so an inheriting item caches the
        /// parent's sprite. LinkProperties runs only for a model that has not been loaded, and
        /// base.Finalise runs last.
        /// </summary>
        public override void Finalise()
        {
            m_sprView = ResourceManager.RetrieveResourceView <GMSprite_View>(spriteId);

            if (!m_loaded)
            {
                LinkProperties();
            }

            base.Finalise();
        }

        private void LinkProperties()
        {
        }

        /// <summary>
        /// Narrows the base clone to this type; the cast fails if the base returns another model
        /// type.
        /// </summary>
        public new GMRGraphic_Model Clone()
        {
            return (GMRGraphic_Model)(base.Clone());
        }

        //----------------------------------------------------------------------------------
        // Serialization
        //----------------------------------------------------------------------------------
        [OnSerializing] public void OnGraphicSerialize(StreamingContext context)
        {
            // Bring them back in sync
            var _spriteId = sprView != null ? sprView.id : System.Guid.Empty;
            // The comparison avoids running the setter when the ids already match; the setter
            // would otherwise clear inheritItemSettings and raise a change event. The setter is
            // ignored while the model is locked or deleted.
            if (spriteId != _spriteId)
            {
                spriteId = _spriteId;
            }
        }

        //----------------------------------------------------------------------------------

        public void CopyGraphicSettings(GMRItem_Controller _copyItem)
        {
            // Anything that is not a graphic controller is ignored. Values go through the public
            // setters, so each one is skipped while locked or deleted and clears
            // inheritItemSettings when it differs. sprView is assigned first, which also sets the
            // sprite id; x and y come from the base item.
            var _copyGraphic = _copyItem as GMRGraphic_Controller;
            if (_copyGraphic != null)
            {
                sprView     = _copyGraphic.sprView;
                x           = _copyGraphic.x;
                y           = _copyGraphic.y;
                w           = _copyGraphic.w;
                h           = _copyGraphic.h;
                u0          = _copyGraphic.u0;
                v0          = _copyGraphic.v0;
                u1          = _copyGraphic.u1;
                v1          = _copyGraphic.v1;
                colour      = new Colour(_copyGraphic.colour);
            }
        }
    }

    //----------------------------------------------------------------------------------

    [Inspectable("GMRGraphic", null, 707, IsLocalised = false)]
    public class GMRGraphic_Controller : GMRItem_Controller
    {
        /// <summary>
        /// Null if m_pObject is not a graphic model, and every property below then throws on
        /// access.
        /// </summary>
        private GMRGraphic_Model objectModel { get { return m_pObject as GMRGraphic_Model; } }
        internal override Type ModelType { get { return typeof(GMRGraphic_Model); } }

        public GMRGraphic_View view { get { return m_pObject.view as GMRGraphic_View; } }
        public Type parentType { get { return typeof(GMRItem_Controller); } }
        public GMRItem_Controller parent { get { return this; } }

        [Inspectable("parentItem", "Inspector_Tooltip_parentItem", 736, IsLocalised = false)]
        public new GMRGraphic_View parentItem { get { return objectModel.parentItem; } set { if (!objectModel.locked) { objectModel.parentItem = value; } } }
        
        /// <summary>
        /// Validate receives the value, this property's PropertyInfo and the model. A false result
        /// drops the assignment without error, and a locked model also drops it.
        /// </summary>
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("sprView", "Inspector_Tooltip_sprView", 748, IsLocalised = false)]
        public GMSprite_View sprView { get { return objectModel.sprView; } set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("sprView"), m_pObject)) { objectModel.sprView = value; } } }

        /// <summary>
        /// Carries no frozen-check attributes and no Validate call, and setting it does not update
        /// sprView on the model.
        /// </summary>
        [Inspectable("spriteId", "Inspector_Tooltip_spriteId", 758, IsLocalised = false)]
        public System.Guid spriteId { get { return objectModel.spriteId; } set { if (!objectModel.locked) { objectModel.spriteId = value; } } }

        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("w", "Inspector_Tooltip_w", 770, IsLocalised = false)]
        public int w { get { return objectModel.w; } set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("w"), m_pObject)) { objectModel.w = value; } } }

        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("h", "Inspector_Tooltip_h", 782, IsLocalised = false)]
        public int h { get { return objectModel.h; } set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("h"), m_pObject)) { objectModel.h = value; } } }

        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("u0", "Inspector_Tooltip_u0", 794, IsLocalised = false)]
        public int u0 { get { return objectModel.u0; } set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("u0"), m_pObject)) { objectModel.u0 = value; } } }


        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("v0", "Inspector_Tooltip_v0", 806, IsLocalised = false)]
        public int v0 { get { return objectModel.v0; } set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("v0"), m_pObject)) { objectModel.v0 = value; } } }

        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("u1", "Inspector_Tooltip_u1", 818, IsLocalised = false)]
        public int u1 { get { return objectModel.u1; } set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("u1"), m_pObject)) { objectModel.u1 = value; } } }

        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("v1", "Inspector_Tooltip_v1", 830, IsLocalised = false)]
        public int v1 { get { return objectModel.v1; } set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("v1"), m_pObject)) { objectModel.v1 = value; } } }

        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("colour", "Inspector_Tooltip_colour", 842, IsLocalised = false)]
        public Colour colour { get { return objectModel.colour; } set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("colour"), m_pObject)) { objectModel.colour = value; } } }

        //==================================================

        public GMRGraphic_Controller(GMRGraphic_Model _model) : base(_model)
        {
        }
        
        //==================================================

        public new GMRGraphic_Controller Clone()	{ return (GMRGraphic_Controller)(base.Clone()); }

        /// <summary>
        /// Passes straight to the model, so the controller's Validate checks are skipped; only the
        /// model's lock, deleted and change checks apply.
        /// </summary>
        public void CopyGraphicSettings(GMRItem_Controller _copyItem)
        {
            objectModel.CopyGraphicSettings(_copyItem);
        }

    }
}
