/*
 * Defines a model, controller and view trio for one argument that holds a kind and a string value.
 * The model stores both values. It routes reads and writes through the base class's
 * config-property helpers and announces each real change through Throw_OnChange. The model builds
 * its controller and view lazily, and both reach the same model through m_pObject. The controller
 * exposes inspectable properties that pass writes to the model unless it is locked, while the view
 * offers the same two values read-only.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMArgument_Model : ModelBase
    {
        /// <summary>
        /// Parsed again on every read; the first two constructors stamp each new model with this
        /// version.
        /// </summary>
        internal static MVCVersion LatestMVCVersion
        {
            get { return MVCVersion.Parse("1.0"); }
        }

        /// <summary>
        /// Built on first access through CreateController, so later reads return the same instance;
        /// the as-cast yields null if m_controller holds some other type.
        /// </summary>
        public GMArgument_Controller controller
        {
            get
            {
                if (m_controller == null)
                {
                    CreateController();
                }
                return m_controller as GMArgument_Controller;
            }
        }

        /// <summary>
        /// Built lazily like the controller, through CreateView on first access.
        /// </summary>
        public GMArgument_View view
        {
            get
            {
                if (m_view == null)
                {
                    CreateView();
                }
                return m_view as GMArgument_View;
            }
        }

        /// <summary>
        /// parentType names the base class, while parent returns the model itself rather than a
        /// separate object.
        /// </summary>
        public Type parentType
        {
            get { return typeof(ModelBase); }
        }

        public ModelBase parent
        {
            get { return this; }
        }

        /// <summary>
        /// Backing field and default for kind; reads go through GetConfigProperty with this field
        /// as the value passed in.
        /// </summary>
        private eArgTypes m_kind = eArgTypes.ARG_CONSTANT;

        [DataMember]
        public eArgTypes kind
        {
            get { return (eArgTypes)GetConfigProperty("kind", m_kind); }
            set {
                // A write is dropped when the model is locked or deleted, or when the new value
                // equals the current one, so a no-op assignment raises no change event.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, kind))
                {
                    // SetConfigProperty receives the field by ref, and only after it has stored
                    // the value is the change announced.
                    SetConfigProperty<eArgTypes>("kind", value, ref m_kind);
                    Throw_OnChange("kind");
                }
            }
        }

        private string m_value = "";

        [DataMember]
        public string value
        {
            get { return (string)GetConfigProperty("value", m_value); }
            set {
                // Same guard as kind; this.value is needed because the setter's implicit value
                // parameter shadows the property name.
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, this.value))
                {
                    SetConfigProperty<string>("value", value, ref m_value);
                    Throw_OnChange("value");
                }
            }
        }

        /// <summary>
        /// GMArgument_Model
        /// </summary>
        public GMArgument_Model()
        {
            // Sets the model name and stamps LatestMVCVersion, as the Guid-based constructor also
            // does.
            m_modelName = "GMArgument";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// GMArgument_Model
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_pModelManager"></param>
        public GMArgument_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMArgument";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// GMArgument_Model
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_cloneModel"></param>
        public GMArgument_Model(Guid _id, ModelManager _pModelManager, GMArgument_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMArgument";
        }

        /// <summary>
        ///  Copy values to this model
        /// </summary>
        /// <param name="_copyModel"></param>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // The base copy runs first. The two fields are then compared and overwritten directly,
            // bypassing the property setters and with them the locked, deleted and config checks.
            base.Copy(_copyModel, _sendEvents);
        
            // The as-cast means a source of another model type gets only the base copy.
            GMArgument_Model model = _copyModel as GMArgument_Model;
            if (model != null)
            {
                if (m_kind != model.m_kind)
                {
                    m_kind = model.m_kind;
                    
                    // An event is raised per field only when that field actually differed and
                    // _sendEvents is true, so copying identical values raises nothing.
                    if (_sendEvents == true)
                    {
                        Throw_OnChange("kind");
                    }
                }
            
                if (m_value != model.m_value)
                {
                    m_value = model.m_value;
                    
                    if (_sendEvents == true)
                    {
                        Throw_OnChange("value");
                    }
                }
            }
        }

        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            // Works like Copy, but instead of raising events it appends one ModelPropertyChange
            // per differing field to _changeList, leaving the caller to announce them.
            base.OverwriteWithModel(_copyModel, _changeList);
        
            GMArgument_Model model = _copyModel as GMArgument_Model;
            if (model != null)
            {
                if (m_kind != model.m_kind)
                {
                    m_kind = model.m_kind;
                    _changeList.Add(new ModelPropertyChange(this, "kind"));
                }
                if (m_value != model.m_value)
                {
                    m_value = model.m_value;
                    _changeList.Add(new ModelPropertyChange(this, "value"));
                }
            }
        }

        public override List<ModelBase> AllSubMVCModels()
        {
            // Nothing is added to the base list for this model.
            var all      = base.AllSubMVCModels();
        
            return all;
        }

        protected override void CreateController()
        {
            // Reached from the controller getter on first use only.
            m_controller = CreateAccess(typeof(GMArgument_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMArgument_View));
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

        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
        }

        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
        }

        /// <summary>
        ///  Make clone of GMArgument_Model, recursively cloning all MVCModel objects internal
        /// </summary>
        /// <returns>new clone object</returns>
        public GMArgument_Model Clone()
        {
            // The explicit cast throws if the base clone returns anything other than a
            // GMArgument_Model.
            return (GMArgument_Model)base.Clone();
        }
    }

    /// <summary>
    /// Registers the controller with the inspector under the name GMArgument, and both of its
    /// properties are marked Inspectable.
    /// </summary>
    [Inspectable("GMArgument", null, IsLocalised= false)]
    public class GMArgument_Controller : ControllerBase
    {
        /// <summary>
        /// The wrapped model, cast from m_pObject; null if that object is not a GMArgument_Model.
        /// </summary>
        private GMArgument_Model objectModel
        {
            get { return m_pObject as GMArgument_Model; }
        }
        
        internal override Type ModelType
        {
            get
            {
                return typeof(GMArgument_Model);
            }
        }

        /// <summary>
        /// Goes through the model's lazy view getter, so reading it may create the view.
        /// </summary>
        public GMArgument_View view
        {
            get { return m_pObject.view as GMArgument_View; }
        }

        public Type parentType
        {
            get { return typeof(ControllerBase); }
        }

        public ControllerBase parent
        {
            get { return this; }
        }

        [Inspectable("kind", "Inspector_Tooltip_kind", IsLocalised = false)]
        public eArgTypes kind
        {
            get { return objectModel.kind; }
            set {
                // Checks the public locked flag before writing. The model's setter repeats its own
                // locked and deleted checks, so a write to a deleted model is still ignored there.
                if (!objectModel.locked)
                {
                    objectModel.kind = value;
                }
            }
        }

        [Inspectable("value", "Inspector_Tooltip_value", IsLocalised = false)]
        public string value
        {
            get { return objectModel.value; }
            set {
                if (!objectModel.locked)
                {
                    objectModel.value = value;
                }
            }
        }

        /// <summary>
        /// GMArgument_Controller
        /// </summary>
        /// <param name="_model"></param>
        public GMArgument_Controller(GMArgument_Model _model) : base(_model)
        {
        }

        /// <summary>
        ///  Make clone of GMArgument_Controller, recursively cloning all MVCModel objects internal
        /// </summary>
        /// <returns>new clone object</returns>
        public GMArgument_Controller Clone()
        {
            return (GMArgument_Controller)base.Clone();
        }
    }

    public class GMArgument_View : ViewBase
    {
        /// <summary>
        /// Same cast as the controller's: the view reads values straight from the shared model.
        /// </summary>
        private GMArgument_Model objectModel
        {
            get { return m_pObject as GMArgument_Model; }
        }

        internal override Type ModelType
        {
            get
            {
                return typeof(GMArgument_Model);
            }
        }

        public Type parentType
        {
            get { return typeof(ViewBase); }
        }

        public ViewBase parent
        {
            get { return this; }
        }

        /// <summary>
        /// Read-only: the view exposes the model's values without setters, so edits must go through
        /// the controller or the model.
        /// </summary>
        public eArgTypes kind
        {
            get { return objectModel.kind; }
        }

        public string value
        {
            get { return objectModel.value; }
        }

        /// <summary>
        /// GMArgument_View
        /// </summary>
        /// <param name="_model"></param>
        public GMArgument_View(GMArgument_Model _model) : base(_model)
        {
        }

        /// <summary>
        ///  Make clone of GMArgument_View, recursively cloning all MVCModel objects internal
        /// </summary>
        /// <returns>new clone object</returns>
        public GMArgument_View Clone()
        {
            return (GMArgument_View)base.Clone();
        }
    }
} // namespace SolbeTec.MVCFormat
