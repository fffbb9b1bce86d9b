/*
 * Holds a texture group's five settings as serialisable data members and handles their change
 * events, copying and registration. Each getter goes through GetConfigProperty with its backing
 * field. Each setter writes through SetConfigProperty and then raises a change named after the
 * property, but only when the model is neither locked nor deleted and the value differs. Copy and
 * OverwriteWithModel instead move the raw backing fields from another model: the first raises
 * events, the second logs changes. The controller and view are built on first access, and
 * ResourceManager.TextureGroupAdd is called from two constructors and from Finalise.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


using System.Runtime.Serialization;

using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	[DataContractAttribute]
	public class GMTextureGroup_Model : GMBaseGroup_Model
	{
		/// <summary>
		/// Stamped into m_mvcversion by the two non-cloning constructors.
		/// </summary>
		internal static new MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		public GMTextureGroup_Controller controller
		{
			get
			{ 
				// The controller is created on the first read and then reused; the view below
				// follows the same pattern.
				if (m_controller == null)
				{
					CreateController();
				}
				return m_controller as GMTextureGroup_Controller;
			}
		} 
		public GMTextureGroup_View view
		{
			get
			{ 
				if (m_view == null)
				{
					CreateView();
				}
				return m_view as GMTextureGroup_View;
			}
		}
		public Type parentType { get { return typeof(GMBaseGroup_Model); } }
		public GMBaseGroup_Model parent { get { return this; } }

		/// <summary>
		/// The backing fields carry the defaults: scaled and autocrop start true, border starts at
		/// 2, and the other two take their type defaults.
		/// </summary>
		private bool m_scaled = true;
		[DataMember]
		public bool scaled
		{
			get
			{
				return (bool)GetConfigProperty("scaled", m_scaled);
			}
			set
			{
				// The comparison is against the property rather than the field, so the getter's
				// current value decides the no-op case. For example, setting border to 2 while it
				// reads 2 skips both the store and the change event.
				if ( (!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, scaled) ) )
				{
					SetConfigProperty<bool>("scaled", value, ref m_scaled);
					// The change is raised only after SetConfigProperty has run, so a handler sees
					// the state that call left.
					Throw_OnChange("scaled");
				}
			}
		}
		private bool m_autocrop = true;
		[DataMember]
		public bool autocrop
		{
			get
			{
				return (bool)GetConfigProperty("autocrop", m_autocrop);
			}
			set
			{
				if ( (!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, autocrop) ) )
				{
					SetConfigProperty<bool>("autocrop", value, ref m_autocrop);
					Throw_OnChange("autocrop");
				}
			}
		}
		private int m_border = 2;
		[DataMember]
		public int border
		{
			get
			{
				return (int)GetConfigProperty("border", m_border);
			}
			set
			{
				if ( (!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, border) ) )
				{
					SetConfigProperty<int>("border", value, ref m_border);
					Throw_OnChange("border");
				}
			}
		}
		private Guid m_groupParent;
		[DataMember]
		public Guid groupParent
		{
			get
			{
				return (Guid)GetConfigProperty("groupParent", m_groupParent);
			}
			set
			{
				if ( (!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, groupParent) ) )
				{
					SetConfigProperty<Guid>("groupParent", value, ref m_groupParent);
					Throw_OnChange("groupParent");
				}
			}
		}
		private int m_mipsToGenerate;
		[DataMember]
		public int mipsToGenerate
		{
			get
			{
				return (int)GetConfigProperty("mipsToGenerate", m_mipsToGenerate);
			}
			set
			{
				if ( (!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, mipsToGenerate) ) )
				{
					SetConfigProperty<int>("mipsToGenerate", value, ref m_mipsToGenerate);
					Throw_OnChange("mipsToGenerate");
				}
			}
		}

        public GMTextureGroup_Model() 
            : base()
        {
            m_modelName = "GMTextureGroup";
            m_mvcversion = LatestMVCVersion;
			// Registers the model with the resource manager as soon as it is constructed.
			SolbeTec.MVC.ResourceManager.TextureGroupAdd(this);
        }
        public GMTextureGroup_Model(Guid _id, ModelManager _pModelManager) 
            : base(_id, _pModelManager)
        {
            m_modelName = "GMTextureGroup";
            m_mvcversion = LatestMVCVersion;
			SolbeTec.MVC.ResourceManager.TextureGroupAdd(this);
        }
        public GMTextureGroup_Model(Guid _id, ModelManager _pModelManager, GMTextureGroup_Model _cloneModel) 
            : base(_id, _pModelManager, _cloneModel)
        {
            // Unlike the two constructors above, this cloning constructor neither stamps
            // m_mvcversion nor calls TextureGroupAdd.
            m_modelName = "GMTextureGroup";
        }

        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // Base fields are copied first. If _copyModel is not a texture group model, the cast
            // below yields null and only the base part is copied.
            base.Copy(_copyModel, _sendEvents);

            GMTextureGroup_Model copyModel = _copyModel as GMTextureGroup_Model;
            if (copyModel != null)
            {
                // Fields are compared and assigned directly, bypassing the setters' locked,
                // deleted and config handling. A change is raised for each differing field only
                // when _sendEvents is true, so copying an identical model raises none.
                if (m_scaled != copyModel.m_scaled)
                {
                    m_scaled = copyModel.m_scaled;
                    if (_sendEvents)
                    {
                        Throw_OnChange("scaled");
                    }
                }
                if (m_autocrop != copyModel.m_autocrop)
                {
                    m_autocrop = copyModel.m_autocrop;
                    if (_sendEvents)
                    {
                        Throw_OnChange("autocrop");
                    }
                }
                if (m_border != copyModel.m_border)
                {
                    m_border = copyModel.m_border;
                    if (_sendEvents)
                    {
                        Throw_OnChange("border");
                    }
                }
                if (m_groupParent != copyModel.m_groupParent)
                {
                    m_groupParent = copyModel.m_groupParent;
                    if (_sendEvents)
                    {
                        Throw_OnChange("groupParent");
                    }
                }
                if (m_mipsToGenerate != copyModel.m_mipsToGenerate)
                {
                    m_mipsToGenerate = copyModel.m_mipsToGenerate;
                    if (_sendEvents)
                    {
                        Throw_OnChange("mipsToGenerate");
                    }
                }
			}
		}

		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
            base.OverwriteWithModel(_copyModel, _changeList);

            GMTextureGroup_Model copyModel = _copyModel as GMTextureGroup_Model;
			if (copyModel != null)
			{
				// Same field transfer as Copy, but each differing property is appended to
				// _changeList as a ModelPropertyChange instead of raising an event.
				if (m_scaled != copyModel.m_scaled)
				{
					m_scaled = copyModel.m_scaled;
					_changeList.Add(new ModelPropertyChange(this, "scaled"));
				}
				if (m_autocrop != copyModel.m_autocrop)
				{
					m_autocrop = copyModel.m_autocrop;
					_changeList.Add(new ModelPropertyChange(this, "autocrop"));
				}
				if (m_border != copyModel.m_border)
				{
					m_border = copyModel.m_border;
					_changeList.Add(new ModelPropertyChange(this, "border"));
				}
				if (m_groupParent != copyModel.m_groupParent)
				{
					m_groupParent = copyModel.m_groupParent;
					_changeList.Add(new ModelPropertyChange(this, "groupParent"));
				}
				if (m_mipsToGenerate != copyModel.m_mipsToGenerate)
				{
					m_mipsToGenerate = copyModel.m_mipsToGenerate;
					_changeList.Add(new ModelPropertyChange(this, "mipsToGenerate"));
				}
			}
		}

		public override List<ModelBase> AllSubMVCModels()
		{
			// Adds nothing to the base list, as none of the five settings here is a model.
			List<ModelBase> modelsToCheck = base.AllSubMVCModels(); 
			return modelsToCheck;
		}

		protected override void CreateController()
		{
			// CreateAccess builds the typed controller for this model, and the stored result is
			// what later reads of controller return.
			m_controller = CreateAccess(typeof(GMTextureGroup_Controller));
		}
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMTextureGroup_View));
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

		protected override void MVCConfigsFunction(MethodBase _method, Object[] _params)
		{
		}

		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
        }

        public override void Finalise()
        {
			// Registration runs again here before base finalisation, so a model built by the
			// cloning constructor is also added to the resource manager when Finalise is called.
			SolbeTec.MVC.ResourceManager.TextureGroupAdd(this);
            base.Finalise();
        }

        public new GMTextureGroup_Model Clone()
        {
            // Typed wrapper over base.Clone; the cast throws if the base returns another type.
            GMTextureGroup_Model mvcModel = (GMTextureGroup_Model)base.Clone();
            return mvcModel;
        }
    }
}
