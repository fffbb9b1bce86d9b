/*
 * Defines a model, controller and view for a group that holds a name and a target-platform value.
 * The model stores both values in fields that are read and written through the config-property
 * helpers. It raises a change notification only when the incoming value differs from the current
 * one. It builds its controller and view on first access and then caches them. The controller is
 * the edit path: it ignores writes while the model is locked and validates the name before passing
 * it on. The view only reads both values from the model.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using SolbeTec.MVC;
using SolbeTec.Core;
using SolbeTec.Inspector;
using SolbeTec.Resources;

namespace SolbeTec.MVCFormat
{
    [System.Runtime.Serialization.DataContract]
    public class GMBaseGroup_Model : ModelBase
    {
        /// <summary>
        /// Parsed on every read. The two non-cloning constructors stamp it into m_mvcversion, so a
        /// freshly built model records version 1.0.
        /// </summary>
        internal static MVCVersion LatestMVCVersion
        {
            get { return MVCVersion.Parse("1.0"); }
        }
        

        /// <summary>
        /// Built by CreateController on the first read and cached in m_controller afterwards. The
        /// cast yields null if the cached object is of another type.
        /// </summary>
        public GMBaseGroup_Controller controller
        {
            get
            {
                if (m_controller == null) { CreateController(); }
                return m_controller as GMBaseGroup_Controller;
            }
        }

        /// <summary>
        /// Lazily built and cached in the same way as the controller, through CreateView.
        /// </summary>
        public GMBaseGroup_View view
        {
            get
            {
                if (m_view == null) { CreateView(); }
                return m_view as GMBaseGroup_View;
            }
        }

        /// <summary>
        /// parentType names the base class ModelBase, while parent returns this model itself, not a
        /// container.
        /// </summary>
        public Type parentType
        {
            get
            {
                return (typeof(ModelBase));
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
        /// The field value is handed to GetConfigProperty as the fallback. SetConfigProperty
        /// receives the field by reference when a new value is stored.
        /// </summary>
        private string m_groupName = "Default";
        [System.Runtime.Serialization.DataMember]
        public string groupName
        {
            get
            {
                return (string)GetConfigProperty("groupName", m_groupName);
            }
            set
            {
                // Writes to a locked or deleted model are dropped without an error, so callers
                // cannot tell that nothing was stored.
                if (!m_locked)
                {
                    if (m_deleted) return;
                    // The comparison uses the getter, which is the config-resolved value, not the
                    // raw field. Assigning the value already in effect therefore raises no
                    // OnChange.
                    if (!ComparePropertyValue(value, groupName))
                    {
                        this.SetConfigProperty("groupName", value, ref m_groupName);
                        Throw_OnChange("groupName");
                    }
                }
            }
        }
                
        /// <summary>
        /// Defaults to AllPlatforms and follows the same locked, deleted and compare-before-write
        /// rules as groupName.
        /// </summary>
        private eTargetPlatforms m_targets = eTargetPlatforms.AllPlatforms;
        [System.Runtime.Serialization.DataMember]
        public eTargetPlatforms targets
        {
            get
            {
                return (eTargetPlatforms)GetConfigProperty("targets", m_targets);
            }
            set
            {
                if (!m_locked)
                {
                    if (m_deleted) return;
                    if (!ComparePropertyValue(value, targets))
                    {
                        this.SetConfigProperty("targets", value, ref m_targets);
                        Throw_OnChange("targets");
                    }
                }
            }
        }


        public GMBaseGroup_Model()
        {
            m_modelName = "GMBaseGroup";
            m_mvcversion = LatestMVCVersion;
        }

        public GMBaseGroup_Model(Guid _id, ModelManager _pModelManager)
            : base(_id, _pModelManager)
        {
            m_modelName = "GMBaseGroup";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Unlike the other two constructors, this cloning constructor does not assign m_mvcversion
        /// here.
        /// </summary>
        public GMBaseGroup_Model(Guid _id, ModelManager _pModelManager, GMBaseGroup_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMBaseGroup";
        }

        /// <summary>
        /// Runs the base copy first, then compares raw fields, bypassing the config getters. If
        /// _copyModel is not a GMBaseGroup_Model, only the base part is copied. Example: this holds
        /// "Default" and the source holds "Sprites"; the field becomes "Sprites", and a groupName
        /// OnChange is raised only when _sendEvents is true.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel,_sendEvents);

            GMBaseGroup_Model copyModel = _copyModel as GMBaseGroup_Model;
            if (copyModel != null)
            {
                if (this.m_groupName != copyModel.m_groupName)
                {
                    this.m_groupName = copyModel.m_groupName;
                    if (_sendEvents) { Throw_OnChange("groupName"); }
                }
                if (this.m_targets != copyModel.m_targets)
                {
                    this.m_targets = copyModel.m_targets;
                    if (_sendEvents) { Throw_OnChange("targets"); }
                }
            }
        }

        /// <summary>
        /// Works like Copy but raises no events. Each field that actually changed adds one
        /// ModelPropertyChange to the caller's list, and an equal field adds nothing.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel,List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel,_changeList);

            GMBaseGroup_Model copyModel = _copyModel as GMBaseGroup_Model;
            if (copyModel != null)
            {
                if (this.m_groupName != copyModel.m_groupName)
                {
                    this.m_groupName = copyModel.m_groupName;
                    _changeList.Add(new ModelPropertyChange(this, "groupName"));
                }
                if (this.m_targets != copyModel.m_targets)
                {
                    this.m_targets = copyModel.m_targets;
                    _changeList.Add(new ModelPropertyChange(this, "targets"));
                }
            
            }
        }

        /// <summary>
        /// The group has no child models of its own, so the result is whatever the base reports.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            return base.AllSubMVCModels();
        }


        /// <summary>
        /// The controller and view getters call this and CreateView only when their cached field is
        /// null.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = this.CreateAccess(typeof(GMBaseGroup_Controller));
        }

        protected override void CreateView()
        {
            m_view = this.CreateAccess(typeof(GMBaseGroup_View));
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
        /// Only the base collections take part in config pushes and pops, because this model
        /// declares no collection fields.
        /// </summary>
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


        /// <summary>
        /// Hides the base Clone with a typed result. The cast yields null if the base returns
        /// another type.
        /// </summary>
        new public GMBaseGroup_Model Clone()
        {
            return base.Clone() as GMBaseGroup_Model;
        }

        internal override bool SupportsConfigs() { return true; }
        /// <summary>
        /// The switch has only a default branch, so every property name counts as configurable.
        /// </summary>
        protected override bool IsPropConfigurable(string _name)
        {
            switch (_name)
            {                
                default: return true;
            }
        }

    }

    /// <summary>
    /// Exposes the model's two properties to the inspector, validating names before they reach the
    /// model.
    /// </summary>
    [Inspectable("GMBaseGroup", null, 250, IsLocalised = false)]
    public class GMBaseGroup_Controller : ControllerBase
    {
        /// <summary>
        /// Both this class and the view read their model from m_pObject. Every property here
        /// assumes it holds a GMBaseGroup_Model.
        /// </summary>
        private GMBaseGroup_Model objectModel
        {
            get { return m_pObject as GMBaseGroup_Model; }
        }
        internal override Type ModelType
        {
            get
            {
                return typeof(GMBaseGroup_Model);
            }
        }

        public GMBaseGroup_View view
        {
            get
            {
                return m_pObject.view as GMBaseGroup_View;
            }
        }

        public Type parentType
        {
            get
            {
                return (typeof(ControllerBase));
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
        /// Validate reads these attributes through reflection. The property is looked up by the
        /// string "groupName", so that string must stay equal to the property name.
        /// </summary>
        [LocalisedStringLength(1,50,LocaliseErrorMessage="Validate_NameLength")]
        [LocalisedValidGroupName(LocaliseErrorMessage = "Validate_NameLength")]
        [LocalisedUniqueResourceName(LocaliseErrorMessage = "Validate_UniqueName")]
        [Inspectable("groupName", "Inspector_Tooltip_groupName", 282, IsLocalised = false)]
        public string groupName
        {            
            get { return objectModel.groupName; }
            set
            {                
                // The lock is checked here and again inside the model setter. A name that fails
                // validation is simply not assigned; this setter itself throws nothing.
                if (!objectModel.locked)
                {
                    if (Validation.Validate<string>(value, this.GetType().GetProperty("groupName"), m_pObject, true))
                    {                        
                        objectModel.groupName = value;
                    }      
                }                                      
            }
        }
                
        /// <summary>
        /// No validation is applied, so any value passes straight to the model setter.
        /// </summary>
        [Inspectable("targets", "Inspector_Tooltip_targets", 292, IsLocalised = false)]
        public eTargetPlatforms targets
        {            
            get { return objectModel.targets; }
            set
            {                
                if (!objectModel.locked)
                {                    
                    objectModel.targets = value;                   
                }                                      
            }
        }

        public GMBaseGroup_Controller(GMBaseGroup_Model _model) : base(_model)
        {
        }

        new public GMBaseGroup_Controller Clone()
        {
            return base.Clone() as GMBaseGroup_Controller;
        }


        /// <summary>
        /// Defers to the model, whose SupportsConfigs always returns true.
        /// </summary>
        internal override bool SupportsConfigs() { return objectModel.SupportsConfigs(); }
    }

    /// <summary>
    /// Read-only counterpart of the controller. Its properties have getters only, so edits must go
    /// through the controller or the model.
    /// </summary>
    public class GMBaseGroup_View : ViewBase
    {
        private GMBaseGroup_Model objectModel
        {
            get { return m_pObject as GMBaseGroup_Model; }
        }
        internal override Type ModelType
        {
            get
            {
                return typeof(GMBaseGroup_Model);
            }
        }

        public Type parentType
        {
            get
            {
                return (typeof(ViewBase));
            }
        }

        public ViewBase parent
        {
            get
            {
                return this;
            }
        }

        
        /// <summary>
        /// Returns the model's config-resolved value, the same one the controller shows.
        /// </summary>
        public string groupName
        {
            get { return objectModel.groupName; }
        }
                
        public eTargetPlatforms targets
        {
            get { return objectModel.targets; }
        }

        public GMBaseGroup_View(GMBaseGroup_Model _model) : base(_model)
        {
        }

        new public GMBaseGroup_View Clone()
        {
            return base.Clone() as GMBaseGroup_View;
        }


        /// <summary>
        /// Defers to the model in the same way as the controller.
        /// </summary>
        internal override bool SupportsConfigs()
        {
            return objectModel.SupportsConfigs();
        }
    }
}
