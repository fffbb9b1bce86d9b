/*
 * Exposes the editable fields of a background-layer model to the inspector and applies edits to
 * the model only when they pass its guards. Each getter reads the model found by casting
 * m_pObject, so the controller keeps no values of its own. Each setter first checks the model's
 * locked flag. Most setters then also pass the new value, the property's reflected PropertyInfo
 * and the model to MVC.Validation.Validate, so the attributes on that property (such as the
 * frozen-layer check) can veto the write. parentLayer and spriteId check only the lock.
 */
using System;
using SolbeTec.MVC;
using SolbeTec.Inspector;
using SolbeTec.Core.Utils;
using Newtonsoft.Json;

namespace SolbeTec.MVCFormat
{
    [InspectableAttribute("GMRBackgroundLayer")]
    public class GMRBackgroundLayer_Controller : GMRLayer_Controller
    {
        /// <summary>
        /// Names the model class this controller is paired with, which the base type can use to
        /// match controller and model.
        /// </summary>
        internal override Type ModelType { get { return typeof(GMRBackgroundLayer_Model); } }
        /// <summary>
        /// The cast uses 'as', so a model of any other type yields null and every accessor below
        /// would then throw NullReferenceException.
        /// </summary>
        private GMRBackgroundLayer_Model objectModel	{ get { return m_pObject as GMRBackgroundLayer_Model; } }
        /// <summary>
        /// The view is fetched from the model rather than cached, so it always matches the model's
        /// current view object.
        /// </summary>
        public GMRBackgroundLayer_View view				{ get { return m_pObject.view as GMRBackgroundLayer_View; } }
        
		/// <summary>
		/// parentType and parent expose this same object typed as the base layer controller, with
		/// parentType naming that base type.
		/// </summary>
		public Type parentType { get { return typeof(GMRLayer_Controller); } }
		public GMRLayer_Controller parent { get { return this; } }
		
		/// <summary>
		/// Unlike most properties here, parentLayer has no frozen-layer attribute and its setter
		/// skips Validate, so only the lock can block it.
		/// </summary>
		[InspectableAttribute("parentLayer", "Inspector_Tooltip_parentLayer")]
		public GMRBackgroundLayer_View parentLayer
		{
			get { return objectModel.parentLayer; }
			set { if(!objectModel.locked) objectModel.parentLayer = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("spriteView", "Inspector_Tooltip_spriteView")]
		public GMSprite_View spriteView
		{
			get { return objectModel.spriteView; }
			// The string passed to GetProperty must match the property name exactly, or Validate
			// receives a null PropertyInfo; renaming the property means updating this string too.
			// Because '&&' short-circuits, Validate is not called at all while the model is
			// locked.
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("spriteView"), m_pObject)) objectModel.spriteView = value; }
		}
		
		[InspectableAttribute("spriteId", "Inspector_Tooltip_spriteId")]
		public System.Guid spriteId
		{
			get { return objectModel.spriteId; }
			// spriteId is written with only the lock check, so it can change independently of
			// spriteView without any validation.
			set { if(!objectModel.locked) objectModel.spriteId = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("colour", "Inspector_Tooltip_colour")]
		public Colour colour
		{
			get { return objectModel.colour; }
			// Same lock-then-validate pattern: the model is written only when it is unlocked and
			// Validate accepts the Colour value for the "colour" property.
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("colour"), m_pObject)) objectModel.colour = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("x", "Inspector_Tooltip_x")]
		public int x
		{
			get { return objectModel.x; }
			// x and y are whole-number offsets, and each is validated on its own, so setting both
			// means two separate Validate calls.
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("x"), m_pObject)) objectModel.x = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("y", "Inspector_Tooltip_y")]
		public int y
		{
			get { return objectModel.y; }
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("y"), m_pObject)) objectModel.y = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("htiled", "Inspector_Tooltip_htiled")]
		public bool htiled
		{
			get { return objectModel.htiled; }
			// htiled and vtiled are independent flags, each gated by the lock and validated
			// separately.
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("htiled"), m_pObject)) objectModel.htiled = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("vtiled", "Inspector_Tooltip_vtiled")]
		public bool vtiled
		{
			get { return objectModel.vtiled; }
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("vtiled"), m_pObject)) objectModel.vtiled = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("hspeed", "Inspector_Tooltip_hspeed")]
		public float hspeed
		{
			get { return objectModel.hspeed; }
			// hspeed and vspeed are floats, so fractional values reach the model unchanged once
			// validated.
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("hspeed"), m_pObject)) objectModel.hspeed = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("vspeed", "Inspector_Tooltip_vspeed")]
		public float vspeed
		{
			get { return objectModel.vspeed; }
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("vspeed"), m_pObject)) objectModel.vspeed = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("stretch", "Inspector_Tooltip_stretch")]
		public bool stretch
		{
			get { return objectModel.stretch; }
			// stretch goes through the same lock and Validate gate as the tiling flags.
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("stretch"), m_pObject)) objectModel.stretch = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("animationFPS", "Inspector_Tooltip_animationFPS")]
		public float animationFPS
		{
			get { return objectModel.animationFPS; }
			// animationFPS is stored as given. Any link to animationSpeedType or
			// userdefined_animFPS is not enforced here.
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("animationFPS"), m_pObject)) objectModel.animationFPS = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("animationSpeedType", "Inspector_Tooltip_animationSpeedType")]
		public eAnimSpeedType animationSpeedType
		{
			get { return objectModel.animationSpeedType; }
			// The enum value is validated like the others; no range check is made in this setter.
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("animationSpeedType"), m_pObject)) objectModel.animationSpeedType = value; }
		}
		
		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage="Validation_LayerFrozen", DontShowWarningPreference="cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[InspectableAttribute("userdefined_animFPS", "Inspector_Tooltip_userdefined_animFPS")]
		public bool userdefined_animFPS
		{
			get { return objectModel.userdefined_animFPS; }
			set { if(!objectModel.locked && MVC.Validation.Validate(value, GetType().GetProperty("userdefined_animFPS"), m_pObject)) objectModel.userdefined_animFPS = value; }
		}
		

        /// <summary>
        /// Hands the model to the base controller; the accessors above then reach it through
        /// m_pObject.
        /// </summary>
        public GMRBackgroundLayer_Controller(GMRBackgroundLayer_Model _model) : base(_model)
        {
        }

        /// <summary>
        /// Hides the base Clone with a typed version; the 'as' cast returns null if the base clone
        /// is not a GMRBackgroundLayer_Controller.
        /// </summary>
        public new GMRBackgroundLayer_Controller Clone()
        {
          return base.Clone() as GMRBackgroundLayer_Controller;
        }
    }
}
