/*
 * Exposes a room's settings held in a GMRoomSettings_Model through two thin wrappers: a controller
 * whose properties carry Inspector attributes, and a view with the same properties but no
 * Inspector attributes. Both read every value straight from the model. Both write only when the
 * model is not locked, so a locked model ignores assignments without any error. Width and Height
 * writes must also pass Validation.Validate before they reach the model. parentSettings is typed
 * as the view, so one room settings object refers to another through its view.
 */
using SolbeTec.Inspector;
using System;
using System.Reflection;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	#region Controller

	[InspectableAttribute( "GMRoomSettings", null, 2931, IsLocalised=false)]
	public class GMRoomSettings_Controller : ControllerBase
	{
		#region Properties

		/// <summary>
		/// Typed access to m_pObject through an as cast; every property below reads and writes
		/// through it.
		/// </summary>
		private GMRoomSettings_Model objectModel { get { return m_pObject as GMRoomSettings_Model; } }
		internal override Type ModelType { get { return typeof(GMRoomSettings_Model); } }

		public GMRoomSettings_View view { get { return m_pObject.view as GMRoomSettings_View; } }

		public Type parentType { get { return typeof(ControllerBase); } }
		/// <summary>
		/// Returns this object itself, and parentType names the base class; neither is related to
		/// parentSettings.
		/// </summary>
		public ControllerBase parent { get { return this; } }

		[InspectableAttribute( "parentSettings", "Inspector_Tooltip_parentSettings", 2960, IsLocalised=false)]
		public GMRoomSettings_View parentSettings
		{
			get
			{
				return objectModel.parentSettings;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.parentSettings = value;
				}
			}
		}

		[InspectableAttribute( "inheritRoomSettings", "Inspector_Tooltip_inheritRoomSettings", 2970, IsLocalised=false)]
		public bool inheritRoomSettings
		{
			get
			{
				return objectModel.inheritRoomSettings;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.inheritRoomSettings = value;
				}
			}
		}

		[InspectableAttribute( "Width", "Inspector_Tooltip_Width", 2981, IsLocalised=false)]
		[LocalisedRange(0, int.MaxValue, LocaliseErrorMessage = "Validate_Range")]
		public int Width
		{
			get
			{
				return objectModel.Width;
			}
			set
			{
				// Validation.Validate gets the value, this type's reflected Width property (which
				// carries the LocalisedRange attribute of 0 to int.MaxValue) and the model. The
				// model changes only when the lock check passes and Validate returns true.
				if (!objectModel.locked &&

					Validation.Validate<int>(value,GetType().GetProperty("Width"),m_pObject))
				{
					objectModel.Width = value;
				}
			}
		}

		[InspectableAttribute( "Height", "Inspector_Tooltip_Height", 2992, IsLocalised=false)]
		[LocalisedRange(0, int.MaxValue, LocaliseErrorMessage = "Validate_Range")]
		public int Height
		{
			get
			{
				return objectModel.Height;
			}
			set
			{
				if (!objectModel.locked &&

					Validation.Validate<int>(value,GetType().GetProperty("Height"),m_pObject))
				{
					objectModel.Height = value;
				}
			}
		}

		[InspectableAttribute( "persistent", "Inspector_Tooltip_persistent", 3002, IsLocalised=false)]
		public bool persistent
		{
			get
			{
				return objectModel.persistent;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.persistent = value;
				}
			}
		}

		#endregion

		public GMRoomSettings_Controller(GMRoomSettings_Model _model) : base(_model)
		{
		}

		/// <summary>
		/// Hides the base Clone to give a typed result; the as cast yields null instead of throwing
		/// if the base returns another type.
		/// </summary>
		public new GMRoomSettings_Controller Clone()
		{
			return (base.Clone() as GMRoomSettings_Controller);
		}
	}

	#endregion

	#region View

	/// <summary>
	/// Mirrors the controller without Inspector attributes; parentSettings holds objects of this
	/// type.
	/// </summary>
	public class GMRoomSettings_View : ViewBase
	{
		#region Properties

		private GMRoomSettings_Model objectModel { get { return m_pObject as GMRoomSettings_Model; } }
		internal override Type ModelType { get { return typeof(GMRoomSettings_Model); } }

		public Type parentType { get { return typeof(ViewBase); } }
		public ViewBase parent { get { return this; } }

		public GMRoomSettings_View parentSettings
		{
			get
			{
				return objectModel.parentSettings;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.parentSettings = value;
				}
			}
		}
		public bool inheritRoomSettings
		{
			get
			{
				return objectModel.inheritRoomSettings;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.inheritRoomSettings = value;
				}
			}
		}
		[LocalisedRange(0, int.MaxValue, LocaliseErrorMessage = "Validate_Range")]
		public int Width
		{
			get
			{
				return objectModel.Width;
			}
			set
			{
				// Same two-part guard as the controller's Width, but it passes the view's own
				// reflected property to Validation.Validate.
				if (!objectModel.locked &&

					Validation.Validate<int>(value, GetType().GetProperty("Width"), m_pObject))
				{
					objectModel.Width = value;
				}
			}
		}
		[LocalisedRange(0, int.MaxValue, LocaliseErrorMessage = "Validate_Range")]
		public int Height
		{
			get
			{
				return objectModel.Height;
			}
			set
			{
				if (!objectModel.locked &&

					Validation.Validate<int>(value, GetType().GetProperty("Height"), m_pObject))
				{
					objectModel.Height = value;
				}
			}
		}
		public bool persistent
		{
			get
			{
				return objectModel.persistent;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.persistent = value;
				}
			}
		}

		#endregion

		public GMRoomSettings_View(GMRoomSettings_Model _model) : base(_model)
		{
		}

		public new GMRoomSettings_View Clone()
		{
			return (base.Clone() as GMRoomSettings_View);
		}
	}

	#endregion
}
