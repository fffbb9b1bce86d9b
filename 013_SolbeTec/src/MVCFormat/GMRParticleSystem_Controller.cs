/*
 * Exposes a particle-system room item's model to the inspector as editable properties. Every
 * getter reads straight from the model held in m_pObject. Every setter first checks that the model
 * isn't locked, and all but parentItem's then pass the value to Validation.Validate along with the
 * property's reflected info. The value reaches the model only when every check passes; otherwise
 * it is dropped silently, with no exception. The view class below reads the same model fields but
 * has no setters.
 */
using System;

using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Registers the class with the inspector under the name GMRParticleSystem. The same attribute
	/// on each property below gives that property's name and tooltip key.
	/// </summary>
	[Inspectable("GMRParticleSystem", null, 4185, IsLocalised = false)]
	public class GMRParticleSystem_Controller : GMRItem_Controller
	{
		/// <summary>
		/// The cast uses as, so if m_pObject holds some other model type this yields null. Every
		/// accessor below that dereferences it would then throw NullReferenceException.
		/// </summary>
		private GMRParticleSystem_Model objectModel { get { return m_pObject as GMRParticleSystem_Model; } }
		/// <summary>
		/// Names the model type this controller expects, the same type objectModel casts to.
		/// </summary>
		internal override Type ModelType { get { return typeof(GMRParticleSystem_Model); } }
		
		/// <summary>
		/// Reaches the view through the model object, not through this controller; the as-cast
		/// gives null when the model's view is of another type.
		/// </summary>
		public GMRParticleSystem_View view { get { return m_pObject.view as GMRParticleSystem_View; } }
		
		/// <summary>
		/// parent returns this same object typed as the base controller, and parentType names that
		/// base type; neither walks to another item.
		/// </summary>
		public Type parentType { get { return typeof(GMRItem_Controller); } }
		public GMRItem_Controller parent { get { return this; } }
		
		[Inspectable("parentItem", "Inspector_Tooltip_parentItem", 4214, IsLocalised = false)]
		public GMRParticleSystem_View parentItem
		{
			get	{ return objectModel.parentItem; }
			// Unlike the setters below, this one skips Validation.Validate and carries no
			// frozen-check attributes, so only the lock gates it; a null value is stored as given.
			set { if (!objectModel.locked) { objectModel.parentItem = value; } }
		}
		
		[Inspectable("timeOffset", "Inspector_Tooltip_timeOffset", 4226, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public float timeOffset
		{
			get	{ return objectModel.timeOffset; }
			// Every validated property below uses this setter pattern. The && short-circuits, so a
			// locked model never reaches validation. The string given to GetProperty must match
			// the property name exactly, or reflection returns null and that null is what Validate
			// receives.
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("timeOffset"), m_pObject, true)) { objectModel.timeOffset = value; } }
		}
		
		[Inspectable("automaticUpdate", "Inspector_Tooltip_automaticUpdate", 4238, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public bool automaticUpdate
		{
			get	{ return objectModel.automaticUpdate; }
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("automaticUpdate"), m_pObject, true)) { objectModel.automaticUpdate = value; } }
		}
		
		[Inspectable("automaticDraw", "Inspector_Tooltip_automaticDraw", 4250, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public bool automaticDraw
		{
			get	{ return objectModel.automaticDraw; }
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("automaticDraw"), m_pObject, true)) { objectModel.automaticDraw = value; } }
		}
		
		[Inspectable("colour", "Inspector_Tooltip_colour", 4262, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public Colour colour
		{
			get	{ return objectModel.colour; }
			// A rejected or locked assignment leaves the model's existing colour untouched, just
			// as with the numeric and flag properties.
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("colour"), m_pObject, true)) { objectModel.colour = value; } }
		}
		
		[Inspectable("rotation", "Inspector_Tooltip_rotation", 4274, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public float rotation
		{
			get	{ return objectModel.rotation; }
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("rotation"), m_pObject, true)) { objectModel.rotation = value; } }
		}
		
		[Inspectable("scaleX", "Inspector_Tooltip_scaleX", 4286, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public float scaleX
		{
			get	{ return objectModel.scaleX; }
			// scaleX and scaleY are stored and validated independently; setting one never changes
			// the other.
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("scaleX"), m_pObject, true)) { objectModel.scaleX = value; } }
		}
		
		[Inspectable("scaleY", "Inspector_Tooltip_scaleY", 4298, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public float scaleY
		{
			get	{ return objectModel.scaleY; }
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("scaleY"), m_pObject, true)) { objectModel.scaleY = value; } }
		}
		
		[Inspectable("flipX", "Inspector_Tooltip_flipX", 4310, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public bool flipX
		{
			get	{ return objectModel.flipX; }
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("flipX"), m_pObject, true)) { objectModel.flipX = value; } }
		}
		
		[Inspectable("flipY", "Inspector_Tooltip_flipY", 4322, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public bool flipY
		{
			get	{ return objectModel.flipY; }
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("flipY"), m_pObject, true)) { objectModel.flipY = value; } }
		}
		
		[Inspectable("animationFPS", "Inspector_Tooltip_animationFPS", 4334, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public float animationFPS
		{
			get	{ return objectModel.animationFPS; }
			// animationFPS and userdefined_animFPS are separate model fields set through separate
			// setters; neither setter updates the other.
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("animationFPS"), m_pObject, true)) { objectModel.animationFPS = value; } }
		}
		
		[Inspectable("userdefined_animFPS", "Inspector_Tooltip_userdefined_animFPS", 4346, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public bool userdefined_animFPS
		{
			get	{ return objectModel.userdefined_animFPS; }
			set { if (!objectModel.locked && Validation.Validate(value, GetType().GetProperty("userdefined_animFPS"), m_pObject, true)) { objectModel.userdefined_animFPS = value; } }
		}
		
		
		/// <summary>
		/// Hands the model to the base constructor; objectModel relies on it being a
		/// GMRParticleSystem_Model.
		/// </summary>
		public GMRParticleSystem_Controller(GMRParticleSystem_Model _model) : base(_model) {}
		/// <summary>
		/// new hides the base Clone so callers get the derived type. The explicit cast throws
		/// InvalidCastException if the base returns anything other than a
		/// GMRParticleSystem_Controller.
		/// </summary>
		public new GMRParticleSystem_Controller Clone() { return (GMRParticleSystem_Controller)base.Clone(); }
		/// <summary>
		/// Delegates entirely to the model and passes the source controller through unchanged;
		/// unlike the setters, it checks neither the lock nor validation here.
		/// </summary>
		public void CopyGraphicSettings(GMRItem_Controller _copyItem) { objectModel.CopyGraphicSettings(_copyItem); }
	}
}
