using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMRPathLayer_Model : GMRLayer_Model
	{
		internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		#region Auto controller

		public new GMRPathLayer_Controller controller
		{
			get
			{
				if (m_controller == null)
				{
					CreateController();
				}
				return (GMRPathLayer_Controller)m_controller;
			}
		}

		#endregion //Controller

		#region Auto view

		public new GMRPathLayer_View view
		{
			get
			{
				if (m_view == null)
				{
					CreateView();
				}
				return (GMRPathLayer_View)m_view;
			}
		}

		#endregion //View

		#region Parent

		public Type parentType { get { return typeof(GMRLayer_Model); } }
		public GMRLayer_Model parent { get { return this; } }

		#endregion //Parent

		#region Property pathId

		private Guid m_pathId;

		[DataMember]
		public Guid pathId
		{
			get { return (Guid)GetConfigProperty("pathId", m_pathId); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, pathId))
				{
					if (inheritLayerSettings) {
						inheritLayerSettings = false;
					}

					SetConfigProperty("pathId", value, ref m_pathId);
					Throw_OnChange("pathId");
				}
			}
		}

		#endregion //Property

		#region Link property Path

		GMPath_Controller m_Path;

		public GMRPathLayer_View parentLayer
		{
			get { return parent.parentLayer as GMRPathLayer_View; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, parentLayer))
				{
					parent.parentLayer = value;
				}
			}
		}

		public GMPath_Controller Path
		{
			get { return (inheritLayerSettings && (parentLayer != null))
					? parentLayer.Path
					: (GMPath_Controller)GetConfigProperty("Path", m_Path); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, Path)) {

					if (inheritLayerSettings) {
						inheritLayerSettings = false;
					}

					m_Path = value;
					m_pathId = value?.id ?? Guid.Empty;

					Dirty = true;
					Throw_OnChange("Path");
					Throw_OnChange("kind");
					Throw_OnChange("closed");
					Throw_OnChange("precision");
				}
			}
		}

		private void PathChanged(object _sender, string _property)
		{
			if (!m_deleted)
			{
				Throw_OnChange("Path." + _property);
			}
		}

		private void PathDeleted(object _sender)
		{
			Path = null;
		}

		public int kind
		{
			get { return (Path == null) ? 0 : Path.kind; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, kind))
				{
					if (Path != null) {
						Path.kind = value;
					}
				}
			}
		}

		public bool closed
		{
			get { return (Path == null) ? false : Path.closed; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, closed))
				{
					if (Path != null) {
						Path.closed = value;
					}
				}
			}
		}

		public int precision
		{
			get { return (Path == null) ? 0 : Path.precision; }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, precision))
				{
					if (Path != null) {
						Path.precision = value;
					}
				}
			}
		}

		#endregion //Property link

		#region Property colour

		private Colour m_colour = Colour.Red;

		[DataMember]
		public Colour colour
		{
			get { return (Colour)GetConfigProperty("colour", m_colour); }
			set
			{
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, colour))
				{
					SetConfigProperty("colour", value, ref m_colour);
					Throw_OnChange("colour");
				}
			}
		}

		#endregion //Property

		public GMRPathLayer_Model(GMRoom_View _ownerRoom) : base(_ownerRoom)
		{
			m_modelName = "GMRPathLayer";
			m_mvcversion = LatestMVCVersion;
			LinkProperties();
		}

		public GMRPathLayer_Model(Guid _id, ModelManager _pModelManager, GMRoom_View _ownerRoom) : base(_id, _pModelManager, _ownerRoom)
		{
			m_modelName = "GMRPathLayer";
			m_mvcversion = LatestMVCVersion;
			LinkProperties();
		}

		public GMRPathLayer_Model(Guid _id, ModelManager _pModelManager, GMRPathLayer_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMRPathLayer";
		}

		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);

			var _typedModel = _copyModel as GMRPathLayer_Model;
			if (_typedModel != null)
			{
				if (m_pathId != _typedModel.m_pathId)
				{
					m_pathId = _typedModel.m_pathId;

					if (_sendEvents)
					{
						Throw_OnChange("pathId");
					}
				}
				
				if (m_colour != _typedModel.m_colour)
				{
					m_colour = _typedModel.m_colour;

					if (_sendEvents)
					{
						Throw_OnChange("colour");
					}
				}
			}
		}

		public override void CopyParent(bool _sendEvents = true)
		{
			base.CopyParent(_sendEvents);

			if ((parentLayer != null) && inheritLayerSettings)
			{
				if (m_Path != parentLayer.Path)
				{
					m_Path = parentLayer.Path;

					if (_sendEvents)
					{
						Throw_OnChange("Path");
					}
				}
			}
		}

		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);

			var _typedModel = _copyModel as GMRPathLayer_Model;
			if (_typedModel != null)
			{
				if (m_pathId != _typedModel.m_pathId)
				{
					m_pathId = _typedModel.m_pathId;

					_changeList.Add(new ModelPropertyChange(this, "pathId"));
				}

				if (m_colour != _typedModel.m_colour)
				{
					m_colour = _typedModel.m_colour;

					_changeList.Add(new ModelPropertyChange(this, "colour"));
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
			m_controller = CreateAccess(typeof(GMRPathLayer_Controller));
		}

		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMRPathLayer_View));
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

		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		//Model life cycle functions

		public override void Finalise()
		{
			m_Path = ResourceManager.RetrieveResourceController<GMPath_Controller>(pathId);

			if (!m_loaded)
			{
				LinkProperties();
			}

			base.Finalise();
		}

		//Link Property Manipulation

		private void LinkProperties()
		{
		}

		//Cloning Functionality

		public new GMRPathLayer_Model Clone()
		{
			return (GMRPathLayer_Model)base.Clone();
		}

	    public void Layer_PathChanged(object _sender, string _name)
	    {
	        if (_sender == Path)
	        {
	            if (_name == "kind" || _name == "closed" || _name == "precision")
	            {
	                Throw_OnChange(_name);
	            }

			    Throw_OnChange("Path." + _name);
	        }
	    }
    }

#if INCLUDE_INSPECTORS
	[Inspectable("GMRPathLayer", null, IsLocalised = false)]
	public class GMRPathLayer_Controller : GMRLayer_Controller
	{
		private GMRPathLayer_Model objectModel { get { return m_pObject as GMRPathLayer_Model; } }
		internal override Type ModelType { get { return typeof(GMRPathLayer_Model); } }

		public new GMRPathLayer_View view { get { return m_pObject.view as GMRPathLayer_View; } }

		#region Parent

		public Type parentType { get { return typeof(GMRLayer_Controller); } }
		public GMRLayer_Controller parent { get { return this; } }

		#endregion //Parent

		#region Sub MVC control parentLayer

		[Inspectable("parentLayer", "Inspector_Tooltip_parentLayer", IsLocalised = false)]
		public GMRPathLayer_View parentLayer
		{
			get { return objectModel.parentLayer; }
			set
			{
				if (!objectModel.locked)
				{
					objectModel.parentLayer = value;
				}
			}
		}

		#endregion //Sub MVC control

		#region Link control Path

		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[Inspectable("Path", "Inspector_Tooltip_Path", IsLocalised = false)]
		public GMPath_Controller Path
		{
			get { return objectModel.Path; }
			set
			{
				if (!objectModel.locked && Validation.Validate<GMPath_Controller>(value, GetType().GetProperty("Path"), m_pObject, true))
				{
					objectModel.Path = value;
				}
			}
		}

		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[Inspectable("kind", "Inspector_Tooltip_kind", IsLocalised = false)]
		public int kind
		{
			get { return objectModel.kind; }
			set
			{
				if (!objectModel.locked && Validation.Validate<int>(value, GetType().GetProperty("kind"), m_pObject, true))
				{
					objectModel.kind = value;
				}
			}
		}

		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[Inspectable("closed", "Inspector_Tooltip_closed", IsLocalised = false)]
		public bool closed
		{
			get { return objectModel.closed; }
			set
			{
				if (!objectModel.locked && Validation.Validate<bool>(value, GetType().GetProperty("closed"), m_pObject, true))
				{
					objectModel.closed = value;
				}
			}
		}

		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[Inspectable("precision", "Inspector_Tooltip_precision", IsLocalised = false)]
		public int precision
		{
			get { return objectModel.precision; }
			set
			{
				if (!objectModel.locked && Validation.Validate<int>(value, GetType().GetProperty("precision"), m_pObject, true))
				{
					objectModel.precision = value;
				}
			}
		}

		#endregion //Link control

		#region Settings colour

		[LocalisedRoomLayerFrozenCheck(LocaliseErrorMessage = "Validation_LayerFrozen", DontShowWarningPreference = "cloud.Room Editor.Confirm Dialogs.LayerFrozenConfirm")]
		[Inspectable("colour", "Inspector_Tooltip_colour", IsLocalised = false)]
		public Colour colour
		{
			get { return objectModel.colour; }
			set
			{
				if(!objectModel.locked && Validation.Validate<Colour>(value, GetType().GetProperty("colour"), m_pObject, true)) {
					objectModel.colour = value;
				}
			}
		}

		#endregion //Settings

		public GMRPathLayer_Controller(GMRPathLayer_Model _model) : base(_model)
		{
		}

		//Cloning Functionality

		public new GMRPathLayer_Controller Clone()
		{
			return (GMRPathLayer_Controller)base.Clone();
		}
	}
#endif //INCLUDE_INSPECTORS
}
