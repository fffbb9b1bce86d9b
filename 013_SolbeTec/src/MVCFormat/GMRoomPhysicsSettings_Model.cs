using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Core;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMRoomPhysicsSettings_Model : ModelBase
	{
		internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		#region Auto controller

		public new GMRoomPhysicsSettings_Controller controller
		{
			get
			{
				if (m_controller == null)
				{
					CreateController();
				}
				return (GMRoomPhysicsSettings_Controller)m_controller;
			}
		}

		#endregion //Controller

		#region Auto view

		public new GMRoomPhysicsSettings_View view
		{
			get
			{
				if (m_view == null)
				{
					CreateView();
				}
				return (GMRoomPhysicsSettings_View)m_view;
			}
		}

		#endregion //View

		#region Parent

		public Type parentType { get { return typeof(ModelBase); } }
		public ModelBase parent { get { return this; } }

		#endregion //Parent

		#region Property inheritPhysicsSettings

		private bool m_inheritPhysicsSettings = true;

		[DataMember]
		public bool inheritPhysicsSettings
		{
			get { return (parentSettings == null) ? false : (bool)GetConfigProperty("inheritPhysicsSettings", m_inheritPhysicsSettings); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, inheritPhysicsSettings))
				{
					bool lostParent = inheritPhysicsSettings && !value;
					bool gainParent = !inheritPhysicsSettings && value;

					if (lostParent) {
						CopyParent();
					}

					SetConfigProperty("inheritPhysicsSettings", value, ref m_inheritPhysicsSettings);

					Throw_OnChange("inheritPhysicsSettings");

					if(gainParent) {
						CopyParent();
					}
				}
			}
		}

		#endregion //Property

		#region Sub MVC model parentSettings

		private GMRoomPhysicsSettings_View m_parentSettings;

		public GMRoomPhysicsSettings_View parentSettings
		{
			get { return m_parentSettings; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentSettings))
				{
					if (value == null && parentSettings != null) {
						if(inheritPhysicsSettings) {
							CopyParent();
						}
						inheritPhysicsSettings = false;
					}

					m_parentSettings?.OnChange.Remove(parentSettingsChanged);
					m_parentSettings?.OnDelete.Remove(parentSettingsDeleted);
					m_parentSettings = value;
					m_parentSettings?.OnChange.DoEveryTime(parentSettingsChanged);
					m_parentSettings?.OnDelete.DoEveryTime(parentSettingsDeleted);

					Dirty = true;
					Throw_OnChange("parentSettings");

					if (inheritPhysicsSettings) {
						CopyParent();
					}
				}
			}
		}

		private void parentSettingsChanged(object _sender, string _property)
		{
			if(!m_deleted) {
				if(inheritPhysicsSettings) {
					Throw_OnChange(_property);
					Dirty = true;
				}

				Throw_OnChange("parentSettings." + _property);
			}
		}

		private void parentSettingsDeleted(object _sender)
		{
			parentSettings = null;
		}

		#endregion //Sub MVC model
		
		#region Property PhysicsWorld

		private bool m_PhysicsWorld;

		[DataMember]
		public bool PhysicsWorld
		{
			get { return (inheritPhysicsSettings && (parentSettings != null))
					? parentSettings.PhysicsWorld
					: (bool)GetConfigProperty("PhysicsWorld", m_PhysicsWorld); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, PhysicsWorld))
				{
					if (inheritPhysicsSettings) {
						inheritPhysicsSettings = false;
					}

					SetConfigProperty("PhysicsWorld", value, ref m_PhysicsWorld);
					Throw_OnChange("PhysicsWorld");
				}
			}
		}

		#endregion //Property

		#region Property PhysicsWorldGravityX

		private float m_PhysicsWorldGravityX;

		[DataMember]
		public float PhysicsWorldGravityX
		{
			get { return (inheritPhysicsSettings && (parentSettings != null))
					? parentSettings.PhysicsWorldGravityX
					: (float)GetConfigProperty("PhysicsWorldGravityX", m_PhysicsWorldGravityX); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, PhysicsWorldGravityX))
				{
					if (inheritPhysicsSettings) {
						inheritPhysicsSettings = false;
					}

					SetConfigProperty("PhysicsWorldGravityX", value, ref m_PhysicsWorldGravityX);
					Throw_OnChange("PhysicsWorldGravityX");
				}
			}
		}

		#endregion //Property

		#region Property PhysicsWorldGravityY

		private float m_PhysicsWorldGravityY = 10.0f;

		[DataMember]
		public float PhysicsWorldGravityY
		{
			get { return (inheritPhysicsSettings && (parentSettings != null))
					? parentSettings.PhysicsWorldGravityY
					: (float)GetConfigProperty("PhysicsWorldGravityY", m_PhysicsWorldGravityY); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, PhysicsWorldGravityY))
				{
					if (inheritPhysicsSettings) {
						inheritPhysicsSettings = false;
					}

					SetConfigProperty("PhysicsWorldGravityY", value, ref m_PhysicsWorldGravityY);
					Throw_OnChange("PhysicsWorldGravityY");
				}
			}
		}

		#endregion //Property

		#region Property PhysicsWorldPixToMeters

		private float m_PhysicsWorldPixToMeters = 0.1f;

		[DataMember]
		public float PhysicsWorldPixToMeters
		{
			get { return (inheritPhysicsSettings && (parentSettings != null))
					? parentSettings.PhysicsWorldPixToMeters
					: (float)GetConfigProperty("PhysicsWorldPixToMeters", m_PhysicsWorldPixToMeters); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, PhysicsWorldPixToMeters))
				{
					if (inheritPhysicsSettings) {
						inheritPhysicsSettings = false;
					}

					SetConfigProperty("PhysicsWorldPixToMeters", value, ref m_PhysicsWorldPixToMeters);
					Throw_OnChange("PhysicsWorldPixToMeters");
				}
			}
		}

		#endregion //Property

		public GMRoomPhysicsSettings_Model() : base()
		{
			m_modelName = "GMRoomPhysicsSettings";
			m_mvcversion = LatestMVCVersion;
		}

		public GMRoomPhysicsSettings_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
		{
			m_modelName = "GMRoomPhysicsSettings";
			m_mvcversion = LatestMVCVersion;
		}

		public GMRoomPhysicsSettings_Model(Guid _id, ModelManager _pModelManager, GMRoomPhysicsSettings_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMRoomPhysicsSettings";
		}

		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);

			var _typedModel = _copyModel as GMRoomPhysicsSettings_Model;
			if (_typedModel != null)
			{
				if (m_inheritPhysicsSettings != _typedModel.m_inheritPhysicsSettings)
				{
					m_inheritPhysicsSettings = _typedModel.m_inheritPhysicsSettings;

					if (_sendEvents)
					{
						Throw_OnChange("inheritPhysicsSettings");
					}
				}

				if (m_PhysicsWorld != _typedModel.m_PhysicsWorld)
				{
					m_PhysicsWorld = _typedModel.m_PhysicsWorld;

					if (_sendEvents)
					{
						Throw_OnChange("PhysicsWorld");
					}
				}
				
				if (m_PhysicsWorldGravityX != _typedModel.m_PhysicsWorldGravityX)
				{
					m_PhysicsWorldGravityX = _typedModel.m_PhysicsWorldGravityX;

					if (_sendEvents)
					{
						Throw_OnChange("PhysicsWorldGravityX");
					}
				}
				
				if (m_PhysicsWorldGravityY != _typedModel.m_PhysicsWorldGravityY)
				{
					m_PhysicsWorldGravityY = _typedModel.m_PhysicsWorldGravityY;

					if (_sendEvents)
					{
						Throw_OnChange("PhysicsWorldGravityY");
					}
				}
				
				if (m_PhysicsWorldPixToMeters != _typedModel.m_PhysicsWorldPixToMeters)
				{
					m_PhysicsWorldPixToMeters = _typedModel.m_PhysicsWorldPixToMeters;

					if (_sendEvents)
					{
						Throw_OnChange("PhysicsWorldPixToMeters");
					}
				}
			}
		}

		public override void CopyParent(bool _sendEvents = true)
		{
			base.CopyParent(_sendEvents);

			if ((parentSettings != null) && inheritPhysicsSettings)
			{
				if (m_PhysicsWorld != parentSettings.PhysicsWorld)
				{
					m_PhysicsWorld = parentSettings.PhysicsWorld;
			
					if (_sendEvents)
					{
						Throw_OnChange("PhysicsWorld");
					}
				}
				
				if (m_PhysicsWorldGravityX != parentSettings.PhysicsWorldGravityX)
				{
					m_PhysicsWorldGravityX = parentSettings.PhysicsWorldGravityX;
			
					if (_sendEvents)
					{
						Throw_OnChange("PhysicsWorldGravityX");
					}
				}
				
				if (m_PhysicsWorldGravityY != parentSettings.PhysicsWorldGravityY)
				{
					m_PhysicsWorldGravityY = parentSettings.PhysicsWorldGravityY;
			
					if (_sendEvents)
					{
						Throw_OnChange("PhysicsWorldGravityY");
					}
				}
				
				if (m_PhysicsWorldPixToMeters != parentSettings.PhysicsWorldPixToMeters)
				{
					m_PhysicsWorldPixToMeters = parentSettings.PhysicsWorldPixToMeters;
			
					if (_sendEvents)
					{
						Throw_OnChange("PhysicsWorldPixToMeters");
					}
				}
			}
		}

		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);

			var _typedModel = _copyModel as GMRoomPhysicsSettings_Model;
			if (_typedModel != null)
			{
				if (m_inheritPhysicsSettings != _typedModel.m_inheritPhysicsSettings)
				{
					m_inheritPhysicsSettings = _typedModel.m_inheritPhysicsSettings;

					_changeList.Add(new ModelPropertyChange(this, "inheritPhysicsSettings"));
				}

				if (m_PhysicsWorld != _typedModel.m_PhysicsWorld)
				{
					m_PhysicsWorld = _typedModel.m_PhysicsWorld;

					_changeList.Add(new ModelPropertyChange(this, "PhysicsWorld"));
				}
				
				if (m_PhysicsWorldGravityX != _typedModel.m_PhysicsWorldGravityX)
				{
					m_PhysicsWorldGravityX = _typedModel.m_PhysicsWorldGravityX;

					_changeList.Add(new ModelPropertyChange(this, "PhysicsWorldGravityX"));
				}
				
				if (m_PhysicsWorldGravityY != _typedModel.m_PhysicsWorldGravityY)
				{
					m_PhysicsWorldGravityY = _typedModel.m_PhysicsWorldGravityY;

					_changeList.Add(new ModelPropertyChange(this, "PhysicsWorldGravityY"));
				}
				
				if (m_PhysicsWorldPixToMeters != _typedModel.m_PhysicsWorldPixToMeters)
				{
					m_PhysicsWorldPixToMeters = _typedModel.m_PhysicsWorldPixToMeters;

					_changeList.Add(new ModelPropertyChange(this, "PhysicsWorldPixToMeters"));
				}
			}
		}

		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> submvcs = base.AllSubMVCModels();

			return submvcs;
		}

		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMRoomPhysicsSettings_Controller));
		}

		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMRoomPhysicsSettings_View));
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

		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		//Cloning Functionality

		public new GMRoomPhysicsSettings_Model Clone()
		{
			return (GMRoomPhysicsSettings_Model)base.Clone();
		}
	}
#if INCLUDE_INSPECTORS
	[Inspectable("GMRoomPhysicsSettings", null, IsLocalised = false)]
	public class GMRoomPhysicsSettings_Controller : ControllerBase
	{
		private GMRoomPhysicsSettings_Model objectModel { get { return m_pObject as GMRoomPhysicsSettings_Model; } }
		internal override Type ModelType { get { return typeof(GMRoomPhysicsSettings_Model); } }

		public new GMRoomPhysicsSettings_View view { get { return m_pObject.view as GMRoomPhysicsSettings_View; } }

		#region Parent

		public Type parentType { get { return typeof(ControllerBase); } }
		public ControllerBase parent { get { return this; } }

		#endregion //Parent

		#region Settings inheritPhysicsSettings

		[Inspectable("inheritPhysicsSettings", "Inspector_Tooltip_inheritPhysicsSettings", IsLocalised = false)]
		public bool inheritPhysicsSettings
		{
			get { return objectModel.inheritPhysicsSettings; }
			set
			{
				if (!objectModel.locked)
				{
					objectModel.inheritPhysicsSettings = value;
				}
			}
		}

		#endregion

		#region Sub MVC control parentSettings

		[Inspectable("parentSettings", "Inspector_Tooltip_parentSettings", IsLocalised = false)]
		public GMRoomPhysicsSettings_View parentSettings
		{
			get { return objectModel.parentSettings; }
			set
			{
				if (!objectModel.locked)
				{
					objectModel.parentSettings = value;
				}
			}
		}

		#endregion //Sub MVC control

		#region Settings PhysicsWorld

		[Inspectable("PhysicsWorld", "Inspector_Tooltip_PhysicsWorld", IsLocalised = false)]
		public bool PhysicsWorld
		{
			get { return objectModel.PhysicsWorld; }
			set
			{
				if(!objectModel.locked) {
					objectModel.PhysicsWorld = value;
				}
			}
		}

		#endregion //Settings

		#region Settings PhysicsWorldGravityX

		[Inspectable("PhysicsWorldGravityX", "Inspector_Tooltip_PhysicsWorldGravityX", IsLocalised = false)]
		public float PhysicsWorldGravityX
		{
			get { return objectModel.PhysicsWorldGravityX; }
			set
			{
				if(!objectModel.locked) {
					objectModel.PhysicsWorldGravityX = value;
				}
			}
		}

		#endregion //Settings

		#region Settings PhysicsWorldGravityY

		[Inspectable("PhysicsWorldGravityY", "Inspector_Tooltip_PhysicsWorldGravityY", IsLocalised = false)]
		public float PhysicsWorldGravityY
		{
			get { return objectModel.PhysicsWorldGravityY; }
			set
			{
				if(!objectModel.locked) {
					objectModel.PhysicsWorldGravityY = value;
				}
			}
		}

		#endregion //Settings

		#region Settings PhysicsWorldPixToMeters

		[Inspectable("PhysicsWorldPixToMeters", "Inspector_Tooltip_PhysicsWorldPixToMeters", IsLocalised = false)]
		public float PhysicsWorldPixToMeters
		{
			get { return objectModel.PhysicsWorldPixToMeters; }
			set
			{
				if(!objectModel.locked) {
					objectModel.PhysicsWorldPixToMeters = value;
				}
			}
		}

		#endregion //Settings
		
		public GMRoomPhysicsSettings_Controller(GMRoomPhysicsSettings_Model _model) : base(_model)
		{
		}

		//Cloning Functionality

		public new GMRoomPhysicsSettings_Controller Clone()
		{
			return (GMRoomPhysicsSettings_Controller)base.Clone();
		}
	}
#endif //INCLUDE_INSPECTORS
	public class GMRoomPhysicsSettings_View : ViewBase
	{
		private GMRoomPhysicsSettings_Model objectModel { get { return m_pObject as GMRoomPhysicsSettings_Model; } }
		internal override Type ModelType { get { return typeof(GMRoomPhysicsSettings_Model); } }

		#region Parent

		public Type parentType { get { return typeof(ViewBase); } }
		public ViewBase parent { get { return this; } }

		#endregion Parent

		#region Sub MVC view parentSettings

		public GMRoomPhysicsSettings_View parentSettings
		{
			get { return objectModel.parentSettings; }
			set
			{
				if (!objectModel.locked)
				{
					objectModel.parentSettings = value;
				}
			}
		}

		#endregion //Sub MVC view

		#region Exposed Model inheritPhysicsSettings

		public bool inheritPhysicsSettings
		{
			get { return objectModel.inheritPhysicsSettings; }
			set
			{
				if (!objectModel.locked)
				{
					objectModel.inheritPhysicsSettings = value;
				}
			}
		}

		#endregion //Exposed view to Model property

		#region Exposed Model PhysicsWorld

		public bool PhysicsWorld
		{
			get { return objectModel.PhysicsWorld; }
			set
			{
				if (!objectModel.locked)
				{
					objectModel.PhysicsWorld = value;
				}
			}
		}

		#endregion //Exposed view to Model property

		#region Exposed Model PhysicsWorldGravityX

		public float PhysicsWorldGravityX
		{
			get { return objectModel.PhysicsWorldGravityX; }
			set
			{
				if (!objectModel.locked)
				{
					objectModel.PhysicsWorldGravityX = value;
				}
			}
		}

		#endregion //Exposed view to Model property

		#region Exposed Model PhysicsWorldGravityY

		public float PhysicsWorldGravityY
		{
			get { return objectModel.PhysicsWorldGravityY; }
			set
			{
				if (!objectModel.locked)
				{
					objectModel.PhysicsWorldGravityY = value;
				}
			}
		}

		#endregion //Exposed view to Model property

		#region Exposed Model PhysicsWorldPixToMeters

		public float PhysicsWorldPixToMeters
		{
			get { return objectModel.PhysicsWorldPixToMeters; }
			set
			{
				if (!objectModel.locked)
				{
					objectModel.PhysicsWorldPixToMeters = value;
				}
			}
		}

		#endregion //Exposed view to Model property
		
		public GMRoomPhysicsSettings_View(GMRoomPhysicsSettings_Model _model) : base(_model)
		{
		}

		//Cloning Functionality

		public new GMRoomPhysicsSettings_View Clone()
		{
			return (GMRoomPhysicsSettings_View)base.Clone();
		}
	}
}
