/*
 * Stores a shader resource's type for serialization and for the controller and view built over it.
 * The type property reads through GetConfigProperty with m_type as the field value, and writes
 * through SetConfigProperty followed by a change event. Copy and OverwriteWithModel instead write
 * m_type directly: one raises an event, the other records a ModelPropertyChange. The controller
 * and view are created on first access, and FixDeprecatedValues maps HLSL9 to HLSL11 before the
 * base fix-up runs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMShader_Model : GMResource_Model
	{
		#region Constructors

		internal static MVCVersion LatestMVCVersion {
			get
			{
				return MVCVersion.Parse("1.0");
			}
		}

		public GMShader_Model() :
			base()
		{
			m_modelName = "GMShader";
			m_mvcversion = LatestMVCVersion;
		}

		public GMShader_Model(Guid _id, ModelManager _pModelManager) :
			base(_id, _pModelManager)
		{
			m_modelName = "GMShader";
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>
		/// Unlike the other constructors this one does not set m_mvcversion, so it keeps whatever
		/// the base constructor leaves there.
		/// </summary>
		public GMShader_Model(Guid _id, ModelManager _pModelManager, GMShader_Model _cloneModel) :
			base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMShader";
		}

		#endregion

		#region MVC methods

		new public GMShader_Model Clone()
		{
			return (GMShader_Model)base.Clone();
		}

		/// <summary>
		/// Base fields are copied first; if _copyModel is not a shader model, only they are copied.
		/// m_type is written directly, skipping the setter's lock and deleted checks, and the event
		/// fires only when the value differed and _sendEvents is true.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			base.Copy(_copyModel, _sendEvents);

			GMShader_Model modelToCopy = _copyModel as GMShader_Model;
			if (modelToCopy != null)
			{
				if (m_type != modelToCopy.m_type)
				{
					m_type = modelToCopy.m_type;

					if (_sendEvents)
						Throw_OnChange("type");
				}
			}
		}

		/// <summary>
		/// Same comparison as Copy, but the change is appended to _changeList instead of raised as
		/// an event, so the list must be non-null whenever type differs.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);

			GMShader_Model modelToCopy = _copyModel as GMShader_Model;
			if (modelToCopy != null)
			{
				if (m_type != modelToCopy.m_type)
				{
					m_type = modelToCopy.m_type;

					_changeList.Add(new ModelPropertyChange(this, "type"));
				}
			}
		}

		public override List<ModelBase> AllSubMVCModels()
		{
			return base.AllSubMVCModels();
		}

		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMShader_Controller));
		}

		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMShader_View));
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

		#endregion

		#region Config

		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}
		#endregion

		#region Deprecated

		public override void FixDeprecatedValues()
		{
			// Goes through the setter, so a locked or deleted model keeps HLSL9.
			if (type == eShaderType.HLSL9)
			{
				type = eShaderType.HLSL11;
			}

			base.FixDeprecatedValues();
		}
		#endregion

		#region Controller & View

		public GMShader_Controller controller
		{
			get
			{
				// Lazily created on first read; the as cast returns null if CreateController
				// stored a different type.
				if (m_controller == null) CreateController();

				return m_controller as GMShader_Controller;
			}
		}

		public GMShader_View view
		{
			get
			{
				if (m_view == null) CreateView();
				return m_view as GMShader_View;
			}
		}

		#endregion

		#region Inheritance

		public System.Type parentType { get { return typeof(GMResource_Model); } }

		public GMResource_Model parent { get { return this; } }

		#endregion

		#region Variables

		[DataMember]
		public eShaderType type
		{
			get
			{
				return (eShaderType)GetConfigProperty("type", m_type);
			}
			set
			{
				// The new value is compared with the getter's result, not the raw field, and an
				// equal value raises no event.
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, type))
				{
					SetConfigProperty("type", value, ref m_type);
					Throw_OnChange("type");
				}
			}
		}eShaderType m_type = eShaderType.GLSLES;

		#endregion
	}
}
