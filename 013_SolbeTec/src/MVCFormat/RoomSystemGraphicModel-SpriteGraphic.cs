/*
 * Exposes the settings of a sprite graphic room item through two wrappers that share one model
 * object, held in m_pObject and cast by objectModel: a controller that can read and write, and a
 * view that can only read. Each controller getter reads straight from the model. Each controller
 * setter writes only while the model's locked flag is false, and most setters also need
 * Validation.Validate to accept the value for the named property. The view repeats the same values
 * as getters only, so they cannot be changed through its properties. Each wrapper's Clone returns
 * the base clone cast to its own wrapper type.
 */
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Controller for a sprite graphic room item. The Inspectable attributes on the class and its
	/// properties give each one a display name, a tooltip key and a sort order; property orders run
	/// upward from 1901 in steps of about twelve.
	/// </summary>
	[Inspectable(LocalisedName = "GMRSpriteGraphic", Order = 1872, IsLocalised = false)]
	public class GMRSpriteGraphic_Controller : GMRItem_Controller
	{
		/// <summary>
		/// Uses an 'as' cast, so if m_pObject is not a GMRSpriteGraphic_Model this yields null and
		/// every accessor below throws NullReferenceException.
		/// </summary>
		private GMRSpriteGraphic_Model objectModel { get { return this.m_pObject as GMRSpriteGraphic_Model; } }
		/// <summary>
		/// Names the model type this wrapper expects, the same type that objectModel casts to.
		/// </summary>
		internal override Type ModelType { get { return typeof(GMRSpriteGraphic_Model); } }
		/// <summary>
		/// Hides the base view member with 'new', so code holding this object as a
		/// GMRItem_Controller reaches the base member instead. The 'as' cast returns null when the
		/// model's view is not a GMRSpriteGraphic_View.
		/// </summary>
		public new GMRSpriteGraphic_View view
		{
			get
			{
				return this.m_pObject.view as GMRSpriteGraphic_View;
			}
		}
		/// <summary>
		/// Returns the base controller type, not the runtime type of this object.
		/// </summary>
		public Type parentType
		{
			get{ return typeof(GMRItem_Controller);}
		}
		/// <summary>
		/// Returns this same instance typed as GMRItem_Controller, which reaches base members
		/// without a cast.
		/// </summary>
		public GMRItem_Controller parent
		{
			get
			{
				return this; 
			}
		}
		#region zzAccessors
		#region ReadWrite
		#region parentItem
		/// <summary>
		/// The setter checks only the locked flag. Unlike most properties below, it has no
		/// Validation call and no frozen-check attributes, so a frozen item or layer does not block
		/// it.
		/// </summary>
		[Inspectable(LocalisedName = "parentItem", LocalisedDescription = "Inspector_Tooltip_parentItem", Order = 1901, IsLocalised = false)]
		public GMRSpriteGraphic_View parentItem
		{
			get
			{
				return objectModel.parentItem;
				
			}
			set
			{
				if(!objectModel.locked)
					objectModel.parentItem = value;
			}
		}
		#endregion
		#region sprView
		/// <summary>
		/// The two frozen-check attributes hold error message keys and a preference path for the
		/// confirm dialog; these attributes are repeated on every validated property below.
		/// </summary>
		[Inspectable(LocalisedName = "sprView", LocalisedDescription = "Inspector_Tooltip_sprView", Order = 1913, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public GMSprite_View sprView
		{
			get
			{
				return objectModel.sprView;
				
			}
			set
			{
				// The locked test comes first, and && short-circuits, so Validate is never called
				// on a locked model. The property is looked up by its name string through
				// reflection, so renaming the property without changing the string makes
				// GetProperty return null. A rejected value is dropped without an exception, and
				// the model keeps its old value.
				if(!objectModel.locked && Validation.Validate<GMSprite_View>(value, GetType().GetProperty("sprView"), m_pObject, true))
					objectModel.sprView = value;
			}
		}
		#endregion
		#region spriteId
		/// <summary>
		/// Like parentItem, this setter checks only the locked flag. The same model also holds
		/// sprView, and this setter writes spriteId alone.
		/// </summary>
		[Inspectable(LocalisedName = "spriteId", LocalisedDescription = "Inspector_Tooltip_spriteId", Order = 1923, IsLocalised = false)]
		public Guid spriteId
		{
			get
			{
				return objectModel.spriteId;
				
			}
			set
			{
				if(!objectModel.locked)
					objectModel.spriteId = value;
			}
		}
		#endregion
		#region headPosition
		[Inspectable(LocalisedName = "headPosition", LocalisedDescription = "Inspector_Tooltip_headPosition", Order = 1935, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public float headPosition
		{
			get
			{
				return objectModel.headPosition;
				
			}
			set
			{
				// For example, setting headPosition to 0.5f while locked is true leaves the
				// model's value as it was, and no validation runs. When the model is unlocked, the
				// value is stored only if Validate returns true.
				if(!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("headPosition"), m_pObject, true))
					objectModel.headPosition = value;
			}
		}
		#endregion
		#region colour
		[Inspectable(LocalisedName = "colour", LocalisedDescription = "Inspector_Tooltip_colour", Order = 1947, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public Colour colour
		{
			get
			{
				return objectModel.colour;
				
			}
			set
			{
				// Colour follows the same two guards. Whether the value is copied or shared on
				// assignment depends on how Colour is declared.
				if(!objectModel.locked && Validation.Validate<Colour>(value, GetType().GetProperty("colour"), m_pObject, true))
					objectModel.colour = value;
			}
		}
		#endregion
		#region rotation
		[Inspectable(LocalisedName = "rotation", LocalisedDescription = "Inspector_Tooltip_rotation", Order = 1959, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public float rotation
		{
			get
			{
				return objectModel.rotation;
				
			}
			set
			{
				// No range is enforced here. Any limit on rotation, such as wrapping past 360,
				// would have to come from Validate or the model.
				if(!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("rotation"), m_pObject, true))
					objectModel.rotation = value;
			}
		}
		#endregion
		#region scaleX
		[Inspectable(LocalisedName = "scaleX", LocalisedDescription = "Inspector_Tooltip_scaleX", Order = 1971, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public float scaleX
		{
			get
			{
				return objectModel.scaleX;
				
			}
			set
			{
				// scaleX and scaleY are set independently, so a uniform scale needs two
				// assignments, and either one can be rejected on its own.
				if(!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("scaleX"), m_pObject, true))
					objectModel.scaleX = value;
			}
		}
		#endregion
		#region scaleY
		[Inspectable(LocalisedName = "scaleY", LocalisedDescription = "Inspector_Tooltip_scaleY", Order = 1983, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public float scaleY
		{
			get
			{
				return objectModel.scaleY;
				
			}
			set
			{
				if(!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("scaleY"), m_pObject, true))
					objectModel.scaleY = value;
			}
		}
		#endregion
		#region flipX
		[Inspectable(LocalisedName = "flipX", LocalisedDescription = "Inspector_Tooltip_flipX", Order = 1995, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public bool flipX
		{
			get
			{
				return objectModel.flipX;
				
			}
			set
			{
				// flipX and flipY are stored as separate flags next to scaleX and scaleY. This
				// setter does not change the scale values.
				if(!objectModel.locked && Validation.Validate<bool>(value, GetType().GetProperty("flipX"), m_pObject, true))
					objectModel.flipX = value;
			}
		}
		#endregion
		#region flipY
		[Inspectable(LocalisedName = "flipY", LocalisedDescription = "Inspector_Tooltip_flipY", Order = 2007, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public bool flipY
		{
			get
			{
				return objectModel.flipY;
				
			}
			set
			{
				if(!objectModel.locked && Validation.Validate<bool>(value, GetType().GetProperty("flipY"), m_pObject, true))
					objectModel.flipY = value;
			}
		}
		#endregion
		#region animationFPS
		[Inspectable(LocalisedName = "animationFPS", LocalisedDescription = "Inspector_Tooltip_animationFPS", Order = 2019, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public float animationFPS
		{
			get
			{
				return objectModel.animationFPS;
				
			}
			set
			{
				// Writes only animationFPS. The animationSpeedType and userdefined_animFPS
				// settings are separate properties, and this setter does not change them.
				if(!objectModel.locked && Validation.Validate<float>(value, GetType().GetProperty("animationFPS"), m_pObject, true))
					objectModel.animationFPS = value;
			}
		}
		#endregion
		#region animationSpeedType
		[Inspectable(LocalisedName = "animationSpeedType", LocalisedDescription = "Inspector_Tooltip_animationSpeedType", Order = 2031, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public eAnimSpeedType animationSpeedType
		{
			get
			{
				return objectModel.animationSpeedType;
				
			}
			set
			{
				// The enum value goes through the same Validate call, so the lock and frozen rules
				// for numeric settings apply to it as well.
				if(!objectModel.locked && Validation.Validate<eAnimSpeedType>(value, GetType().GetProperty("animationSpeedType"), m_pObject, true))
					objectModel.animationSpeedType = value;
			}
		}
		#endregion
		#region userdefined_animFPS
		[Inspectable(LocalisedName = "userdefined_animFPS", LocalisedDescription = "Inspector_Tooltip_userdefined_animFPS", Order = 2043, IsLocalised = false)]
		[LocalisedRoomItemOwnerLayerFrozenCheck(LocaliseErrorMessage = "Validation_ItemOwnerLayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemOwnerLayerFrozenConfirm")]
		[LocalisedRoomItemFrozenCheck(LocaliseErrorMessage = "Validation_ItemFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.ItemFrozenConfirm")]
		public bool userdefined_animFPS
		{
			get
			{
				return objectModel.userdefined_animFPS;
				
			}
			set
			{
				// Like every guarded setter here, this writes nothing when locked is true, even if
				// the new value matches the current one.
				if(!objectModel.locked && Validation.Validate<bool>(value, GetType().GetProperty("userdefined_animFPS"), m_pObject, true))
					objectModel.userdefined_animFPS = value;
			}
		}
		#endregion
	#endregion
		#endregion

		/// <summary>
		/// The parameter must be a GMRSpriteGraphic_Model, the type given by ModelType, and the
		/// constructor passes it to the base constructor unchanged.
		/// </summary>
		public GMRSpriteGraphic_Controller(GMRSpriteGraphic_Model _model) :base (_model)
		{
		}
		
		/// <summary>
		/// Hides the base Clone with 'new'. The cast is a direct cast, so it throws
		/// InvalidCastException if the base clone is not a GMRSpriteGraphic_Controller.
		/// </summary>
		public new GMRSpriteGraphic_Controller Clone()
		{
			return (GMRSpriteGraphic_Controller)base.Clone();
		}

		///////////////////////////////////////////////////////////////////////////////////////////////////////////
		// Function to copy the graphic settings of another item to this one
		///////////////////////////////////////////////////////////////////////////////////////////////////////////
		public void CopyGraphicSettings(GMRItem_Controller _copyItem)
		{
			// Passes straight to the model without testing locked or calling Validate, unlike the
			// property setters above.
			objectModel.CopyGraphicSettings(_copyItem);
		}

	}	


	///////////////////////////////////////////////////////////////////////////////////////////////////////
	// View wrapper to allow for easy casting
	///////////////////////////////////////////////////////////////////////////////////////////////////////

	public class GMRSpriteGraphic_View : GMRItem_View
	{
		/// <summary>
		/// Same 'as' cast as the controller: a model of another type gives null, and every getter
		/// then throws.
		/// </summary>
		private GMRSpriteGraphic_Model objectModel { get { return this.m_pObject as GMRSpriteGraphic_Model; } }
		internal override Type ModelType { get { return typeof(GMRSpriteGraphic_Model); } }
		/// <summary>
		/// Returns the base view type, matching the controller's parentType pattern.
		/// </summary>
		public Type parentType
		{
			get{ return typeof(GMRItem_View);}
		}
		/// <summary>
		/// Returns this instance typed as GMRItem_View.
		/// </summary>
		public GMRItem_View parent
		{
			get
			{
				return this; 
			}
		}
		#region zzAccessors
		#region ReadWrite
		#region parentItem
		/// <summary>
		/// Getter only, like every property of this view.
		/// </summary>
		public GMRSpriteGraphic_View parentItem
		{
			get
			{
				return objectModel.parentItem;
				
			}
		}
		#endregion
		#region sprView
		/// <summary>
		/// Reads the model's sprView, which the controller can only set after validation.
		/// </summary>
		public GMSprite_View sprView
		{
			get
			{
				return objectModel.sprView;
				
			}
		}
		#endregion
		#region spriteId
		/// <summary>
		/// Read as stored, with no check against sprView.
		/// </summary>
		public Guid spriteId
		{
			get
			{
				return objectModel.spriteId;
				
			}
		}
		#endregion
		#region headPosition
		public float headPosition
		{
			get
			{
				return objectModel.headPosition;
				
			}
		}
		#endregion
		#region colour
		public Colour colour
		{
			get
			{
				return objectModel.colour;
				
			}
		}
		#endregion
		#region rotation
		public float rotation
		{
			get
			{
				return objectModel.rotation;
				
			}
		}
		#endregion
		#region scaleX
		public float scaleX
		{
			get
			{
				return objectModel.scaleX;
				
			}
		}
		#endregion
		#region scaleY
		public float scaleY
		{
			get
			{
				return objectModel.scaleY;
				
			}
		}
		#endregion
		#region flipX
		public bool flipX
		{
			get
			{
				return objectModel.flipX;
				
			}
		}
		#endregion
		#region flipY
		public bool flipY
		{
			get
			{
				return objectModel.flipY;
				
			}
		}
		#endregion
		#region animationFPS
		/// <summary>
		/// Read separately from animationSpeedType and userdefined_animFPS, so a caller needs all
		/// three getters to see the full animation settings.
		/// </summary>
		public float animationFPS
		{
			get
			{
				return objectModel.animationFPS;
				
			}
		}
		#endregion
		#region animationSpeedType
		public eAnimSpeedType animationSpeedType
		{
			get
			{
				return objectModel.animationSpeedType;
				
			}
		}
		#endregion
		#region userdefined_animFPS
		public bool userdefined_animFPS
		{
			get
			{
				return objectModel.userdefined_animFPS;
				
			}
		}
		#endregion
	#endregion
		#endregion

		/// <summary>
		/// Takes the same model type as the controller, so a view and a controller built from one
		/// model read the same values.
		/// </summary>
		public GMRSpriteGraphic_View(GMRSpriteGraphic_Model _model) :base (_model)
		{
		}

		/// <summary>
		/// The direct cast throws InvalidCastException if the base clone is not a
		/// GMRSpriteGraphic_View.
		/// </summary>
		public new GMRSpriteGraphic_View Clone()
		{
			return (GMRSpriteGraphic_View)base.Clone();
		}
	}

}
