/*
 * Holds a room's view options in a model that can inherit them from a parent settings object, and
 * exposes them through an Inspector-facing controller and a plain view. While inheriting, each
 * value getter returns the parent's value, and the parent's change events are re-raised on this
 * model. Inheritance ends when it is switched off, when a value is written or when the parent is
 * dropped or deleted; in each case the parent's current values are first copied into this model's
 * fields, so the visible settings do not jump. The model ignores all writes while it is locked or
 * deleted, and the controller and view only forward to the model.
 */
using SolbeTec.Inspector;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;


namespace SolbeTec.MVCFormat
{
	#region Model

	[DataContract]
	public class GMRoomViewSettings_Model : ModelBase
	{
		#region Properties

		/// <summary>
		/// Backing fields for this model's own values; while inheriting, the getters do not read
		/// them, and only CopyParent refreshes them from the parent.
		/// </summary>
		private GMRoomViewSettings_View m_parentSettings = null;
		private bool m_enableViews;
		private bool m_clearViewBackground = false;

		/// <summary>
		/// Defaults to true, but the getter reports false whenever there is no parent.
		/// </summary>
		private bool m_inheritViewSettings = true;
		private bool m_clearDisplayBuffer = true;

		internal new static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		/// <summary>
		/// Creates the controller on first access through CreateController, then returns it with a
		/// typed cast; the view getter below works the same way.
		/// </summary>
		public new GMRoomViewSettings_Controller controller
		{
			get
			{
				if (m_controller == null)
					CreateController();
				return m_controller as GMRoomViewSettings_Controller;
			}
		}
		public new GMRoomViewSettings_View view
		{
			get
			{
				if (m_view == null)
					CreateView();
				return m_view as GMRoomViewSettings_View;
			}
		}

		public Type parentType { get { return typeof(ModelBase); } }
		public ModelBase parent { get { return this; } }

		public GMRoomViewSettings_View parentSettings
		{
			get
			{
				return m_parentSettings;
			}
			set
			{
				if (!locked && !deleted &&
					!ComparePropertyValue(value, parentSettings))
				{
					// When a parent is dropped while inheriting, its values are copied into the
					// local fields before inheritance is switched off (that switch copies once
					// more). This way the settings read the same after the parent is gone.
					if (value == null && parentSettings != null)
					{
						// Erasing parent
						if (inheritViewSettings)
						CopyParent();
						inheritViewSettings = false;
					}
					// The old parent's handlers are removed before it is replaced, so its later
					// changes or deletion no longer reach this model; the new parent is then
					// hooked. The ?. makes each step a no-op for a null parent.
					m_parentSettings?.OnChange.Remove(parentSettingsChanged);
					m_parentSettings?.OnDelete.Remove(parentSettingsDeleted);
					m_parentSettings = value;
					m_parentSettings?.OnChange.DoEveryTime(parentSettingsChanged);
					m_parentSettings?.OnDelete.DoEveryTime(parentSettingsDeleted);
					Dirty = true;
					Throw_OnChange("parentSettings");

					// Runs only after the new parent is stored; with a null parent
					// inheritViewSettings reads false, so nothing is copied.
					if (inheritViewSettings)
					{
						// To copy from new parent
						CopyParent();
					}
				}
			}
		}

		/// <summary>
		/// While inheriting, a change on the parent also changes this model's effective value, so
		/// the bare name is raised and the model is marked dirty. The prefixed name is raised in
		/// every case. For example, a parent enableViews change raises "enableViews" and
		/// "parentSettings.enableViews" when inheriting, and only the second otherwise. The local
		/// fields are not updated here.
		/// </summary>
		private void parentSettingsChanged(object _sender, string _property)
		{
			if (!deleted)
			{
				if (inheritViewSettings)
				{
					Throw_OnChange(_property);
					Dirty = true;
				}
				Throw_OnChange("parentSettings." + _property);
			}
		}

		/// <summary>
		/// Going through the setter means the parent's values are copied in before the link is
		/// dropped.
		/// </summary>
		private void parentSettingsDeleted(object _sender)
		{
			parentSettings = null;
		}

		[DataMember]
		public bool inheritViewSettings
		{
			get
			{
				if (parentSettings == null)
					return false;
				// Without a parent the stored flag is ignored and false is returned, so the value
				// getters then fall back to this model's own settings.
				return (bool)GetConfigProperty("inheritViewSettings", m_inheritViewSettings);
			}
			set
			{
				if (!locked && !deleted &&
					!ComparePropertyValue(value, inheritViewSettings))
				{
					// Both flags come from the effective value before the change, and their order
					// matters. On disabling, CopyParent must run while inheritance is still on,
					// because it does nothing otherwise; on enabling, it must run after the flag
					// is set. Example: the parent's enableViews is true and the local field is
					// false; switching inheritance off copies true in, so enableViews still reads
					// true.
					bool disablingInherit = inheritViewSettings && !value;
					bool enablingInherit = !inheritViewSettings && value;

					if (disablingInherit)
					{
						CopyParent();
					}

					SetConfigProperty("inheritViewSettings", value, ref m_inheritViewSettings);
					Throw_OnChange("inheritViewSettings");

					if (enablingInherit)
					{
						CopyParent();
					}
				}
			}
		}

		[DataMember]
		public bool enableViews
		{
			get
			{
				// Effective value: the parent's while inheriting, otherwise this model's own value
				// read through GetConfigProperty with the backing field.
				if (inheritViewSettings && parentSettings != null)
					return parentSettings.enableViews;
				return (bool)GetConfigProperty("enableViews", m_enableViews);
			}
			set
			{
				// The comparison uses the effective value, so assigning the value already
				// inherited changes nothing and inheritance stays on. Any other value first turns
				// inheritance off, which copies all of the parent's values, and then overwrites
				// this one.
				if (!locked && !deleted &&
					!ComparePropertyValue(value, enableViews))
				{
					if (inheritViewSettings)
						inheritViewSettings = false;
					SetConfigProperty("enableViews", value, ref m_enableViews);
					Throw_OnChange("enableViews");
				}
			}
		}
		[DataMember]
		public bool clearViewBackground
		{
			get
			{
				if (inheritViewSettings && parentSettings != null)
					return parentSettings.clearViewBackground;
				return (bool)GetConfigProperty("clearViewBackground", m_clearViewBackground);
			}
			set
			{
				if (!locked && !deleted &&
					!ComparePropertyValue(value, clearViewBackground))
				{
					if (inheritViewSettings)
						inheritViewSettings = false;
					SetConfigProperty("clearViewBackground", value, ref m_clearViewBackground);
					Throw_OnChange("clearViewBackground");
				}
			}
		}

		[DataMember]
		public bool clearDisplayBuffer
		{
			get
			{
				if (inheritViewSettings && parentSettings != null)
					return parentSettings.clearDisplayBuffer;
				return (bool)GetConfigProperty("clearDisplayBuffer", m_clearDisplayBuffer);
			}
			set
			{
				if (!locked && !deleted &&
					!ComparePropertyValue(value, clearDisplayBuffer))
				{
					if (inheritViewSettings)
						inheritViewSettings = false;
					SetConfigProperty("clearDisplayBuffer", value, ref m_clearDisplayBuffer);
					Throw_OnChange("clearDisplayBuffer");
				}
			}
		}

		#endregion

		/// <summary>
		/// Every constructor sets the model name; only the first two also set the MVC version to
		/// LatestMVCVersion.
		/// </summary>
		public GMRoomViewSettings_Model()
		{
			m_modelName = "GMRoomViewSettings";
			m_mvcversion = LatestMVCVersion;
		}

		public GMRoomViewSettings_Model(Guid _id, ModelManager _pModelManager) :
			base(_id, _pModelManager)
		{
			m_modelName = "GMRoomViewSettings";
			m_mvcversion = LatestMVCVersion;
		}
		public GMRoomViewSettings_Model(Guid _id, ModelManager _pModelManager, GMRoomViewSettings_Model _cloneModel) :
			base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMRoomViewSettings";
		}

		/// <summary>
		/// Copies only the raw backing fields, not parentSettings. When _sendEvents is true it
		/// raises one change event for each field that actually differs.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);

			GMRoomViewSettings_Model copyModel = _copyModel as GMRoomViewSettings_Model;
			if (copyModel != null)
			{
				if (m_inheritViewSettings != copyModel.m_inheritViewSettings)
				{
					m_inheritViewSettings = copyModel.m_inheritViewSettings;
					if (_sendEvents) { Throw_OnChange("inheritViewSettings"); }
				}


				if (m_enableViews != copyModel.m_enableViews)
				{
					m_enableViews = copyModel.m_enableViews;
					if (_sendEvents) { Throw_OnChange("enableViews"); }
				}

				if (m_clearViewBackground != copyModel.m_clearViewBackground)
				{
					m_clearViewBackground = copyModel.m_clearViewBackground;
					if (_sendEvents) { Throw_OnChange("clearViewBackground"); }
				}

				if (m_clearDisplayBuffer != copyModel.m_clearDisplayBuffer)
				{
					m_clearDisplayBuffer = copyModel.m_clearDisplayBuffer;
					if (_sendEvents) { Throw_OnChange("clearDisplayBuffer"); }
				}
			}
		}

		/// <summary>
		/// Pulls the parent's effective values into the backing fields, but only when a parent
		/// exists and inheritance is on. A parent that itself inherits passes on its own parent's
		/// values, because its view getters read its model's effective values.
		/// </summary>
		public override void CopyParent(bool _sendEvents = true)
		{
			base.CopyParent(_sendEvents);
			if (parentSettings != null && inheritViewSettings)
			{
				if (m_enableViews != parentSettings.enableViews)
				{
					m_enableViews = parentSettings.enableViews;
					if (_sendEvents) { Throw_OnChange("enableViews"); }
				}
				if (m_clearViewBackground != parentSettings.clearViewBackground)
				{
					m_clearViewBackground = parentSettings.clearViewBackground;
					if (_sendEvents) { Throw_OnChange("clearViewBackground"); }
				}

				if (m_clearDisplayBuffer != parentSettings.clearDisplayBuffer)
				{
					m_clearDisplayBuffer = parentSettings.clearDisplayBuffer;
					if (_sendEvents) { Throw_OnChange("clearDisplayBuffer"); }
				}
			}
		}

		/// <summary>
		/// Uses the same field-by-field comparison as Copy, but records each difference as a
		/// ModelPropertyChange in _changeList instead of raising events.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);

			GMRoomViewSettings_Model copyModel = _copyModel as GMRoomViewSettings_Model;
			if (copyModel != null)
			{
				if (m_inheritViewSettings != copyModel.m_inheritViewSettings)
				{
					m_inheritViewSettings = copyModel.m_inheritViewSettings;
					_changeList.Add(new ModelPropertyChange(this, "inheritViewSettings"));
				}


				if (m_enableViews != copyModel.m_enableViews)
				{
					m_enableViews = copyModel.m_enableViews;
					_changeList.Add(new ModelPropertyChange(this, "enableViews"));
				}


				if (m_clearViewBackground != copyModel.m_clearViewBackground)
				{
					m_clearViewBackground = copyModel.m_clearViewBackground;
					_changeList.Add(new ModelPropertyChange(this, "clearViewBackground"));
				}
				if (m_clearDisplayBuffer != copyModel.m_clearDisplayBuffer)
				{
					m_clearDisplayBuffer = copyModel.m_clearDisplayBuffer;
					_changeList.Add(new ModelPropertyChange(this, "clearDisplayBuffer"));
				}
			}
		}

		/// <summary>
		/// This model adds no sub-models, so the base list is returned unchanged.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> list = base.AllSubMVCModels();
			return list;
		}

		/// <summary>
		/// Called by the lazy controller getter; CreateView below serves the view getter.
		/// </summary>
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMRoomViewSettings_Controller));
		}

		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMRoomViewSettings_View));
		}

		internal override void DeleteMVCObjectReferences()
		{
		}

		internal override void DestroyMVCObjectReferences()
		{
		}

		internal override void DisposeMVCObjectReferences()
		{
		}

		/// <summary>
		/// There are no collections here, so only the base configuration is pushed and popped.
		/// </summary>
		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}
		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		protected override void MVCConfigsFunction(MethodBase _method, Object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}


		/// <summary>
		/// Typed Clone that hides the base one; the as cast gives null if the base returns another
		/// type.
		/// </summary>
		public new GMRoomViewSettings_Model Clone()
		{
			return (base.Clone() as GMRoomViewSettings_Model);
		}
	}

	#endregion

	#region Controller

	/// <summary>
	/// Inspector-facing wrapper whose setters forward only when the model is unlocked. The model
	/// then applies its own lock, deleted and inheritance rules.
	/// </summary>
	[InspectableAttribute( "GMRoomViewSettings", null, 3525, IsLocalised=false)]
	public class GMRoomViewSettings_Controller : ControllerBase
	{
		#region Properties

		private GMRoomViewSettings_Model objectModel { get { return m_pObject as GMRoomViewSettings_Model; } }
		internal override Type ModelType { get { return typeof(GMRoomViewSettings_Model); } }

		public GMRoomViewSettings_View view { get { return m_pObject.view as GMRoomViewSettings_View; } }

		public Type parentType { get { return typeof(ControllerBase); } }
		public ControllerBase parent { get { return this; } }

		[InspectableAttribute( "parentSettings", "Inspector_Tooltip_parentSettings", 3554, IsLocalised=false)]
		public GMRoomViewSettings_View parentSettings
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

		/// <summary>
		/// Writing true while no parent is set is stored by the model, but this getter keeps
		/// returning false until a parent is assigned.
		/// </summary>
		[InspectableAttribute( "inheritViewSettings", "Inspector_Tooltip_inheritViewSettings", 3564, IsLocalised=false)]
		public bool inheritViewSettings
		{
			get
			{
				return objectModel.inheritViewSettings;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.inheritViewSettings = value;
				}
			}
		}

		/// <summary>
		/// Assigning a value that differs from the current effective one makes the model turn
		/// inheritance off before storing it.
		/// </summary>
		[InspectableAttribute( "enableViews", "Inspector_Tooltip_enableViews", 3574, IsLocalised=false)]
		public bool enableViews
		{
			get
			{
				return objectModel.enableViews;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.enableViews = value;
				}
			}
		}

		[InspectableAttribute( "clearViewBackground", "Inspector_Tooltip_clearViewBackground", 3584, IsLocalised=false)]
		public bool clearViewBackground
		{
			get
			{
				return objectModel.clearViewBackground;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.clearViewBackground = value;
				}
			}
		}

		[InspectableAttribute("clearDisplayBuffer", "Inspector_Tooltip_clearDisplayBuffer", 3594, IsLocalised = false)]
		public bool clearDisplayBuffer
		{
			get
			{
				return objectModel.clearDisplayBuffer;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.clearDisplayBuffer = value;
				}
			}
		}

		#endregion

		public GMRoomViewSettings_Controller(GMRoomViewSettings_Model _model) : base(_model)
		{
		}

		public new GMRoomViewSettings_Controller Clone()
		{
			return (base.Clone() as GMRoomViewSettings_Controller);
		}
	}

	#endregion

	#region View

	/// <summary>
	/// Forwards to the model like the controller, without Inspector attributes. A model's
	/// parentSettings holds objects of this type, and CopyParent reads a parent's values through
	/// these getters.
	/// </summary>
	public class GMRoomViewSettings_View : ViewBase
	{
		#region Properties

		private GMRoomViewSettings_Model objectModel { get { return m_pObject as GMRoomViewSettings_Model; } }
		internal override Type ModelType { get { return typeof(GMRoomViewSettings_Model); } }

		public Type parentType { get { return typeof(ViewBase); } }
		public ViewBase parent { get { return this; } }

		public GMRoomViewSettings_View parentSettings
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
		public bool inheritViewSettings
		{
			get
			{
				return objectModel.inheritViewSettings;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.inheritViewSettings = value;
				}
			}
		}
		public bool enableViews
		{
			get
			{
				return objectModel.enableViews;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.enableViews = value;
				}
			}
		}
		public bool clearViewBackground
		{
			get
			{
				return objectModel.clearViewBackground;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.clearViewBackground = value;
				}
			}
		}
		public bool clearDisplayBuffer
		{
			get
			{
				return objectModel.clearDisplayBuffer;
			}
			set
			{
				if (!objectModel.locked)
				{
					objectModel.clearDisplayBuffer = value;
				}
			}
		}

		#endregion

		public GMRoomViewSettings_View(GMRoomViewSettings_Model _model) : base(_model)
		{
		}

		/// <summary>
		/// Typed Clone that hides the base one, with the same as cast as the model's.
		/// </summary>
		public new GMRoomViewSettings_View Clone()
		{
			return (base.Clone() as GMRoomViewSettings_View);
		}
	}

	#endregion
}
