/*
 * Exposes a sequence graphic's settings to the inspector and other callers by forwarding each
 * property to the GMRSequenceGraphic_Model held in m_pObject. Reads go straight to the model.
 * Writes are dropped while the model is locked, and most of them also pass Validation.Validate
 * with the property's reflection info before reaching the model setter. The model setter then
 * applies its own deletion, equality and inheritance checks. Side effects such as flip/scale
 * syncing and reseeding the animation rate happen in the model, not here, and this controller
 * keeps no state beyond the base's model reference.
 */
using System;
using System.ComponentModel;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.Core.Utils;

namespace SolbeTec.MVCFormat
{
    [Inspectable("GMRSequenceGraphic", null, 3022, IsLocalised = false)]
    public class GMRSequenceGraphic_Controller : GMRItem_Controller
    {
        /// <summary>
        /// Typed view of the base's model reference. The `as` cast gives null if m_pObject holds
        /// another model type, and every property below would then throw NullReferenceException.
        /// </summary>
        private GMRSequenceGraphic_Model objectModel
        {
            get {return m_pObject as GMRSequenceGraphic_Model;}
        }
        /// <summary>
        /// Overrides the base's ModelType so it reports the sequence graphic model type.
        /// </summary>
        internal override Type ModelType {get{return typeof(GMRSequenceGraphic_Model);}}
        /// <summary>
        /// The view is reached through the model rather than held here. It is cast with `as`, so it
        /// reads as null when the model's view is of another type.
        /// </summary>
        public GMRSequenceGraphic_View view
        { get {return m_pObject.view as GMRSequenceGraphic_View;} }
        /// <summary>
        /// `new` hides the base members rather than overriding them, so code holding this object as
        /// a GMRItem_Controller sees the base versions. parent returns this object itself, typed as
        /// its base.
        /// </summary>
        public new Type parentType { get {return typeof(GMRItem_Controller);} }
        public new GMRItem_Controller parent { get {return this;} }
        #region Property: parentItem
        [Inspectable("parentItem", "Inspector_Tooltip_parentItem", 3051, IsLocalised = false)]
        public GMRSequenceGraphic_View parentItem
        {
        	get { return objectModel.parentItem; }
        	// Only the lock check guards this setter; unlike most properties here, no Validate
        	// call is made.
        	set { if (!objectModel.locked) objectModel.parentItem = value; }
        }
        #endregion
        #region Property: sequenceView
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("sequenceView", "Inspector_Tooltip_sequenceView", 3063, IsLocalised = false)]
        public GMSequence_View sequenceView
        {
        	get { return objectModel.sequenceView; }
        	// The PropertyInfo is looked up by its name string at run time, so the string must
        	// change with the property name; the frozen-check attributes above are declared on
        	// that property. The model is written only when it is unlocked and Validate returns
        	// true, and a false result leaves the value unchanged without error.
        	set { if (!objectModel.locked && Validation.Validate<GMSequence_View>(value, GetType().GetProperty("sequenceView"), m_pObject, true)) objectModel.sequenceView = value; }
        }
        #endregion
        #region Property: sequenceId
        [Inspectable("sequenceId", "Inspector_Tooltip_sequenceId", 3073, IsLocalised = false)]
        public Guid sequenceId
        {
            get {return objectModel.sequenceId;}
            // Only the lock check runs here, with no validation. In the model, setting the id
            // alone does not change sequenceView, whereas setting sequenceView also rewrites the
            // id.
            set {if (!objectModel.locked) objectModel.sequenceId = value;}
        }
        #endregion
        #region Property: headPosition
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("headPosition", "Inspector_Tooltip_headPosition", 3085, IsLocalised = false)]
        public int headPosition
        {
        	get { return objectModel.headPosition; }
        	// Same lock-then-validate pattern as sequenceView, with the type argument matching the
        	// property type.
        	set { if (!objectModel.locked && Validation.Validate<int>(value, GetType().GetProperty("headPosition"), m_pObject, true)) objectModel.headPosition = value; }
        }
        #endregion
        #region Property: colour
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("colour", "Inspector_Tooltip_colour", 3097, IsLocalised = false)]
        public Colour colour
        {
        	get { return objectModel.colour; }
        	set { if (!objectModel.locked && Validation.Validate<Colour>(value, GetType().GetProperty("colour"), m_pObject, true)) objectModel.colour = value; }
        }
        #endregion
        #region Property: rotation
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("rotation", "Inspector_Tooltip_rotation", 3109, IsLocalised = false)]
        public float rotation
        {
        	get { return objectModel.rotation; }
        	set { if (!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("rotation"), m_pObject, true)) objectModel.rotation = value; }
        }
        #endregion
        #region Property: scaleX
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("scaleX", "Inspector_Tooltip_scaleX", 3121, IsLocalised = false)]
        public float scaleX
        {
        	get { return objectModel.scaleX; }
        	// The model setter also sets flipX from the sign of the new value, so writing -2 here
        	// leaves flipX true.
        	set { if (!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("scaleX"), m_pObject, true)) objectModel.scaleX = value; }
        }
        #endregion
        #region Property: scaleY
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("scaleY", "Inspector_Tooltip_scaleY", 3133, IsLocalised = false)]
        public float scaleY
        {
        	get { return objectModel.scaleY; }
        	set { if (!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("scaleY"), m_pObject, true)) objectModel.scaleY = value; }
        }
        #endregion
        #region Property: flipX
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("flipX", "Inspector_Tooltip_flipX", 3145, IsLocalised = false)]
        public bool flipX
        {
        	get { return objectModel.flipX; }
        	// The model setter negates scaleX when its sign disagrees with the flag. For example,
        	// scaleX 2 with flipX set true becomes -2, and the nested scaleX setter then finds
        	// flipX already true and stops.
        	set { if (!objectModel.locked && Validation.Validate<bool>(value, GetType().GetProperty("flipX"), m_pObject, true)) objectModel.flipX = value; }
        }
        #endregion
        #region Property: flipY
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("flipY", "Inspector_Tooltip_flipY", 3157, IsLocalised = false)]
        public bool flipY
        {
        	get { return objectModel.flipY; }
        	set { if (!objectModel.locked && Validation.Validate<bool>(value, GetType().GetProperty("flipY"), m_pObject, true)) objectModel.flipY = value; }
        }
        #endregion
        #region Property: animationFPS
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("animationFPS", "Inspector_Tooltip_animationFPS", 3169, IsLocalised = false)]
        public float animationFPS
        {
        	get { return objectModel.animationFPS; }
        	// While userdefined_animFPS is false and a sequence is assigned, the model's getter
        	// returns the sequence's playbackSpeed. A value written here is therefore stored but
        	// not seen until that flag turns on.
        	set { if (!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("animationFPS"), m_pObject, true)) objectModel.animationFPS = value; }
        }
        #endregion
        #region Property: userdefined_animFPS
        [LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
        [LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
        [Inspectable("userdefined_animFPS", "Inspector_Tooltip_userdefined_animFPS", 3181, IsLocalised = false)]
        public bool userdefined_animFPS
        {
        	get { return objectModel.userdefined_animFPS; }
        	// Turning this on in the model copies the sequence's current playbackSpeed into
        	// animationFPS, so the shown rate stays the same at the switch.
        	set { if (!objectModel.locked && Validation.Validate<bool>(value, GetType().GetProperty("userdefined_animFPS"), m_pObject, true)) objectModel.userdefined_animFPS = value; }
        }
        #endregion

        #region Member Functions
        /// <summary>
        /// Holds no state of its own; everything read or written goes through the model given here.
        /// </summary>
        public GMRSequenceGraphic_Controller(GMRSequenceGraphic_Model _model) : base(_model)
        {}
        /// <summary>
        /// Casts the base clone to this type, which throws InvalidCastException if the base returns
        /// any other controller type.
        /// </summary>
        public GMRSequenceGraphic_Controller Clone()
        { return (GMRSequenceGraphic_Controller)base.Clone();}
        public void CopyGraphicSettings(GMRItem_Controller _copyItem)
        {
            // The model ignores the source unless it is also a GMRSequenceGraphic_Controller.
            objectModel.CopyGraphicSettings(_copyItem);
        }
        #endregion
    }
}
