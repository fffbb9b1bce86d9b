/*
 * Defines the model, controller and view for a proxy file record with two serialized values, a
 * name and a TargetMask. Model properties read through GetConfigProperty, so an active config can
 * override the stored value. They write through SetConfigProperty only when the model is not
 * locked or deleted and the value actually changes, and then they raise OnChange. The controller
 * and view are created lazily from the model. The controller adds a lock check in front of each
 * setter, and the view exposes getters only. Copy and OverwriteWithModel move both backing fields
 * across from another instance, reporting each real change either as an OnChange event or as an
 * entry in a change list.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMProxyFile_Model : ModelBase
    {
        /// <summary>
        /// Starts as an empty string rather than null, so a fresh model reads as an empty name.
        /// </summary>
        private string m_proxyName = "";
        private long m_TargetMask;
        
        /// <summary>
        /// Parsed on each call and stamped into m_mvcversion by the first two constructors.
        /// </summary>
        internal static MVCVersion LatestMVCVersion
        {
            get
            {
                return MVCVersion.Parse("1.0");
            }
        }

        /// <summary>
        /// Built on first access by CreateController and reused after that.
        /// </summary>
        public GMProxyFile_Controller controller
        {
            get
            {
                if (m_controller == null)
                {
                    CreateController();
                }
                return m_controller as GMProxyFile_Controller;
            }
        }

        /// <summary>
        /// Same lazy pattern as the controller. The cast gives null if CreateView produced another
        /// type.
        /// </summary>
        public GMProxyFile_View view
        {
            get
            {
                if (m_view == null)
                {
                    CreateView();
                }
                return m_view as GMProxyFile_View;
            }
        }

        public Type parentType
        {
            get
            {
                return typeof(ModelBase);
            }
        }
                
        public ModelBase parent
        {
            get
            {
                return this;
            }
        }
                

        /// <summary>
        /// The setter compares against the current, possibly config-overridden value, so writing
        /// the value already shown does nothing and raises no event.
        /// </summary>
        [DataMember]
       public string proxyName
        {
            get
            {
                // If model is in a config then return config value (may be default value)
                return (string)GetConfigProperty("proxyName", m_proxyName);
            }
            set 
            {
                // Guard against setting whilst Model is locked and when values are the same
                if ((!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, proxyName)))
                {
                    // If not setting for a config then set value on default
                    SetConfigProperty<string>("proxyName", value, ref m_proxyName);

                    // Send OnChange event
                    Throw_OnChange("proxyName");
                }
            }
        }
        
        /// <summary>
        /// The getter unboxes with (long), so a config value stored as a boxed int instead of a
        /// long would throw InvalidCastException.
        /// </summary>
        [DataMember]
       public long TargetMask
        {
            get
            {
                // If model is in a config then return config value (may be default value)
                return (long)GetConfigProperty("TargetMask", m_TargetMask);
            }
            set 
            {
                // Guard against setting whilst Model is locked and when values are the same
                if ((!m_locked) && (!m_deleted) && (!ComparePropertyValue(value, TargetMask)))
                {
                    // If not setting for a config then set value on default
                    SetConfigProperty<long>("TargetMask", value, ref m_TargetMask);

                    // Send OnChange event
                    Throw_OnChange("TargetMask");
                }
            }
        }
        
        /// <summary>
        /// Sets the model name and current version. TargetMask starts at 0 and proxyName empty.
        /// </summary>
        public GMProxyFile_Model() :
            base()
        {
            m_modelName = "GMProxyFile";
            m_mvcversion = LatestMVCVersion;
            
        }

        
        public GMProxyFile_Model(Guid _id, ModelManager _pModelManager) :
            base(_id, _pModelManager)
        {
            m_modelName = "GMProxyFile";
            m_mvcversion = LatestMVCVersion;
            
        }

        /// <summary>
        /// Sets only the model name, without stamping the version.
        /// </summary>
        public GMProxyFile_Model(Guid _id, ModelManager _pModelManager, GMProxyFile_Model _cloneModel) :
                     base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMProxyFile";
            
        }
        
        /// <summary>
        /// Base copy first, then each field only if it differs; a source of another type leaves
        /// just the base copy. For example, with this name empty and the source name "a", proxyName
        /// becomes "a" and OnChange("proxyName") fires when _sendEvents is true, while an equal
        /// TargetMask raises nothing. Fields are written directly, so the lock and config paths of
        /// the setters are bypassed.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            // Cast _copyModel as this type
            GMProxyFile_Model _model = _copyModel as GMProxyFile_Model;
            if (_model != null)
            {
                // Set proxyName property value and raise event when changed
                if (m_proxyName != _model.m_proxyName)
                {
                    m_proxyName = _model.m_proxyName;
                    if (_sendEvents)
                    {
                        Throw_OnChange("proxyName");
                    }
                }

                // Set TargetMask property value and raise event when changed
                if (m_TargetMask != _model.m_TargetMask)
                {
                    m_TargetMask = _model.m_TargetMask;
                    if (_sendEvents)
                    {
                        Throw_OnChange("TargetMask");
                    }
                }
            }            
        }

        /// <summary>
        /// Same comparisons as Copy, but each change is recorded as a ModelPropertyChange in
        /// _changeList, so a caller can report the changes after the overwrite instead of getting
        /// events one by one.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            // Cast _copyModel as this type
            GMProxyFile_Model _model = _copyModel as GMProxyFile_Model;
            if (_model != null)
            {
                // Set proxyName property value and add to list if changed
                if (m_proxyName != _model.m_proxyName)
                {
                    m_proxyName = _model.m_proxyName;
                    _changeList.Add(new ModelPropertyChange(this, "proxyName"));
                }

                // Set TargetMask property value and add to list if changed
                if (m_TargetMask != _model.m_TargetMask)
                {
                    m_TargetMask = _model.m_TargetMask;
                    _changeList.Add(new ModelPropertyChange(this, "TargetMask"));
                }
            }
        }

        /// <summary>
        /// The base list is returned as is, because this model has no sub-models.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> list = base.AllSubMVCModels();
            return list;
        }

        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMProxyFile_Controller));
        }
        
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMProxyFile_View));            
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
            // Call base class function to ensure factory lists are operated on first
            base.PushConfig_Collections(_configName);

        }
        
        internal override void PopConfig_Collections()
        {
            // Call base class function to ensure factory lists are operated on first
            base.PopConfig_Collections();

        }
        
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
        }

        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            // No submodels to add deltas for
        }
        
        /// <summary>
        /// Hides the base Clone; the cast throws InvalidCastException if the base clone is another
        /// model type.
        /// </summary>
        public new GMProxyFile_Model Clone() 
        {
            return (GMProxyFile_Model)base.Clone();
        }
    }
    
    /// <summary>
    /// Editable wrapper over a proxy file model. Both setters skip the write when the model is
    /// locked, and the model setter repeats that guard and also ignores deleted models and
    /// unchanged values.
    /// </summary>
    [Inspectable("GMProxyFile", null, 254, IsLocalised = false)]
    public class GMProxyFile_Controller : ControllerBase
    {
        /// <summary>
        /// An as cast, so a model of another type leaves this null and the properties throw on use.
        /// </summary>
        private GMProxyFile_Model objectModel
        {
            get
            {
                return m_pObject as GMProxyFile_Model;
            }
        }

        internal override Type ModelType
        {
            get
            {
                return typeof(GMProxyFile_Model);
            }
        }

        public GMProxyFile_View view
        {
            get
            {
                return m_pObject.view as GMProxyFile_View;
            }
        }
        
        public Type parentType
        {
            get
            {
                return typeof(ControllerBase);
            }
        }
        
        public ControllerBase parent
        {
            get
            {
                return this;
            }
        }
                
                        
        /// <summary>
        /// Reading returns the config-aware name. Writing a new value raises OnChange on the model.
        /// </summary>
        [Inspectable("proxyName", "Inspector_Tooltip_proxyName",283, IsLocalised = false)]
        public string proxyName
        {
            get
            {
                return objectModel.proxyName;
            }
            set
            {
                if(!objectModel.locked)
                {
                    objectModel.proxyName = value;
                }
            }
        }

        /// <summary>
        /// Passed straight through as a long, with no range check at this level.
        /// </summary>
        [Inspectable("TargetMask", "Inspector_Tooltip_TargetMask",293, IsLocalised = false)]
        public long TargetMask
        {
            get
            {
                return objectModel.TargetMask;
            }
            set
            {
                if(!objectModel.locked)
                {
                    objectModel.TargetMask = value;
                }
            }
        }


        public GMProxyFile_Controller(GMProxyFile_Model _model) : base(_model)
        {
                        
        }

        public new GMProxyFile_Controller Clone() 
        {
            return  (GMProxyFile_Controller) base.Clone();
        }
    }

    /// <summary>
    /// Read-only view of the same two values. It adds no caching, so each read goes back to the
    /// model and its current config.
    /// </summary>
    public class GMProxyFile_View : ViewBase
    {
        private GMProxyFile_Model objectModel
        {
            get
            {
                return m_pObject as GMProxyFile_Model;
            }
        }

        internal override Type ModelType
        {
            get
            {
                return typeof(GMProxyFile_Model);
            }
        }
        
        public Type parentType
        {
            get
            {
                return typeof(ViewBase);
            }
        }
        
        public ViewBase parent
        {
            get
            {
                return this;
            }
        }
                
                        
        public string proxyName
        {
            get
            {
                return objectModel.proxyName;
            }
        }
        public long TargetMask
        {
            get
            {
                return objectModel.TargetMask;
            }
        }


        public GMProxyFile_View(GMProxyFile_Model _model) : base(_model)
        {
                        
        }

        /// <summary>
        /// Hides the base Clone and casts the result to GMProxyFile_View.
        /// </summary>
        public new GMProxyFile_View Clone() 
        {
            return  (GMProxyFile_View) base.Clone();
        }
    }
}
