/*
 * Exposes a project model through an editable controller and a read-only view, and defines a full
 * model, controller and view for a project-parent record. Controller setters check the model's
 * locked flag and drop the write when it is set. When a controller is written back, the code keeps
 * only its id and finds the model registered under that id in the ModelManager. Views return
 * copies or view wrappers and have no setters. GMProjectParent_Model stores values through config
 * properties, raises change events, and passes copying, registration, dirty tracking, config
 * deltas and teardown on to the resource-info models in alteredResources.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
    #region GMProject Definition

    /// <summary>
    /// Editable access to a project model; every setter first checks objectModel.locked and
    /// silently ignores the assignment when the model is locked.
    /// </summary>
    [Inspectable("GMProject", null, 914, IsLocalised = false)]
    public class GMProject_Controller
        : ControllerBase
    {
        #region MVC System

        // Create model link.
        private GMProject_Model objectModel { get { return m_pObject as GMProject_Model; } }
        internal override Type ModelType { get { return typeof(GMProject_Model); } }

        // Viewer Properties.
        public GMProject_View view { get { return m_pObject.view as GMProject_View; } }
        /// <summary>
        /// parent returns this same object, typed as its base, and parentType names that base type.
        /// </summary>
        public Type parentType { get { return typeof(ControllerBase); } }
        public ControllerBase parent { get { return this; } }

        #endregion

        [Inspectable("parentProject", "Inspector_Tooltip_parentProject", 943, IsLocalised = false)]
        public GMProjectParent_Controller parentProject
        { 
            // Returns the controller of the linked parent model, or null when no parent is linked.
            get { if (objectModel.parentProject == null) return null; return objectModel.parentProject.controller; } 
            // Only the supplied controller's id is used: the stored model is whatever
            // ModelManager.FindObject returns for that id. Assigning null clears the link.
            set { if (!objectModel.locked) { if (value == null) { objectModel.parentProject = null; return; } objectModel.parentProject = m_pObject.ModelManager.FindObject<GMProjectParent_Model>(value.id); } } 
        }

        [Inspectable("configs", "Inspector_Tooltip_configs", 953, IsLocalised = false)]
        public List<string> configs
        { 
            // Returns a new list on every read, so edits to the result do not reach the model; to
            // change configs, assign a whole list back.
            get { if (objectModel.configs == null) return null; return new List<string>(objectModel.configs); } 
            // Copies the incoming list so later changes by the caller are not seen by the model.
            set { if (!objectModel.locked) { if (value == null) { objectModel.configs = null; return; } objectModel.configs = new List<string>(value); } } 
        }

        [Inspectable("script_order", "Inspector_Tooltip_script_order", 963, IsLocalised = false)]
        public List<Guid> script_order
        { 
            // Same copy-on-read and copy-on-write rules as configs, applied to the Guid ordering
            // list.
            get { if (objectModel.script_order == null) return null; return new List<Guid>(objectModel.script_order); } 
            set { if (!objectModel.locked) { if (value == null) { objectModel.script_order = null; return; } objectModel.script_order = new List<Guid>(value); } } 
        }

        [Inspectable("resources", "Inspector_Tooltip_resources", 973, IsLocalised = false)]
        public SortedDictionary<Guid, GMResourceInfo_Controller> resources
        { 
            // Builds a fresh SortedDictionary each read, mapping every key to its resource model's
            // controller; adding to or removing from the result leaves the model untouched.
            get { if (objectModel.resources == null) return null; SortedDictionary<Guid, GMResourceInfo_Controller> conv = new SortedDictionary<Guid, GMResourceInfo_Controller>(); foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in objectModel.resources) { conv.Add(kvp.Key, kvp.Value.controller); } return conv; } 
            // Converts back by id: an entry {g1 -> controller with id X} becomes {g1 -> model
            // registered under X}. Keys are kept unchanged and the old dictionary is replaced as a
            // whole.
            set { if (!objectModel.locked) { if (value == null) { objectModel.resources = null; return; } SortedDictionary<Guid, GMResourceInfo_Model> conv = new SortedDictionary<Guid, GMResourceInfo_Model>(); foreach (KeyValuePair<Guid, GMResourceInfo_Controller> kvp in value) { conv.Add(kvp.Key, m_pObject.ModelManager.FindObject<GMResourceInfo_Model>(kvp.Value.id)); } objectModel.resources = conv; } } 
        }

        [Inspectable("allresources", "Inspector_Tooltip_allresources", 983, IsLocalised = false)]
        public SortedDictionary<Guid, GMResourceInfo_Controller> allresources
        { 
            // Same model-to-controller conversion as resources, applied to the separate
            // allresources collection.
            get { if (objectModel.allresources == null) return null; SortedDictionary<Guid, GMResourceInfo_Controller> conv = new SortedDictionary<Guid, GMResourceInfo_Controller>(); foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in objectModel.allresources) { conv.Add(kvp.Key, kvp.Value.controller); } return conv; } 
            // Same id-based conversion as the resources setter, replacing allresources as a whole.
            set { if (!objectModel.locked) { if (value == null) { objectModel.allresources = null; return; } SortedDictionary<Guid, GMResourceInfo_Model> conv = new SortedDictionary<Guid, GMResourceInfo_Model>(); foreach (KeyValuePair<Guid, GMResourceInfo_Controller> kvp in value) { conv.Add(kvp.Key, m_pObject.ModelManager.FindObject<GMResourceInfo_Model>(kvp.Value.id)); } objectModel.allresources = conv; } } 
        }

        /// <summary>
        /// Plain pass-throughs to the model; writes are dropped while the model is locked.
        /// </summary>
        [Inspectable("IsDnDProject", "Inspector_Tooltip_IsDnDProject", 993, IsLocalised = false)]
        public bool IsDnDProject { get { return objectModel.IsDnDProject; } set { if (!objectModel.locked) objectModel.IsDnDProject = value; } }

        [Inspectable("option_ecma", "Inspector_Tooltip_option_ecma", 1003, IsLocalised = false)]
        public bool option_ecma { get { return objectModel.option_ecma; } set { if (!objectModel.locked) objectModel.option_ecma = value; } }

        [Inspectable("tutorial", "Inspector_Tooltip_tutorial", 1013, IsLocalised = false)]
        public string tutorial { get { return objectModel.tutorial; } set { if (!objectModel.locked) objectModel.tutorial = value; } }


        public GMProject_Controller(GMProject_Model _model)
            : base(_model)
        {
        }

        public GMProject_Controller Clone()
        {
            // Cast assumes base.Clone returns an instance of this controller type.
            return (GMProject_Controller)(base.Clone());
        }

        public override bool OnDeserialize()
        {
            // Forwards deserialization handling to the model and returns its result unchanged.
            return objectModel.OnDeserialize();
        }

        /// <summary>
        /// Unlike the property setters, this pass-through does not check the locked flag before
        /// calling the model.
        /// </summary>
        internal void SetResourceInactive(Guid _id, GMResourceInfo_Model _resInfo) { objectModel.SetResourceInactive(_id, _resInfo); }
    }

    /// <summary>
    /// Read-only counterpart of the controller: the same getters, returning views in place of
    /// controllers, with no setters.
    /// </summary>
    public class GMProject_View
        : ViewBase
    {
        #region MVC System

        // Create model link.
        private GMProject_Model objectModel { get { return m_pObject as GMProject_Model; } }
        internal override Type ModelType { get { return typeof(GMProject_Model); } }

        // Viewer Properties.
        public Type parentType { get { return typeof(ViewBase); } }
        public ViewBase parent { get { return this; } }

        #endregion

        public GMProjectParent_View parentProject
        { 
            // Returns the linked parent model's view, or null when none is linked.
            get { if (objectModel.parentProject == null) return null; return objectModel.parentProject.view; } 
        }

        public List<string> configs
        { 
            // Copies on each read, as the controller does.
            get { if (objectModel.configs == null) return null; return new List<string>(objectModel.configs); } 
        }

        public List<Guid> script_order
        { 
            get { if (objectModel.script_order == null) return null; return new List<Guid>(objectModel.script_order); } 
        }

        public SortedDictionary<Guid, GMResourceInfo_View> resources
        { 
            // Builds a new sorted dictionary of resource views on each read; the model's
            // dictionary is not exposed.
            get { if (objectModel.resources == null) return null; SortedDictionary<Guid, GMResourceInfo_View> conv = new SortedDictionary<Guid, GMResourceInfo_View>(); foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in objectModel.resources) { conv.Add(kvp.Key, kvp.Value.view); } return conv; } 
        }

        public SortedDictionary<Guid, GMResourceInfo_View> allresources
        { 
            // Same view conversion over allresources.
            get { if (objectModel.allresources == null) return null; SortedDictionary<Guid, GMResourceInfo_View> conv = new SortedDictionary<Guid, GMResourceInfo_View>(); foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in objectModel.allresources) { conv.Add(kvp.Key, kvp.Value.view); } return conv; } 
        }

        public bool IsDnDProject { get { return objectModel.IsDnDProject; } }

        public bool option_ecma { get { return objectModel.option_ecma; } }

        public string tutorial { get { return objectModel.tutorial; } }


        public GMProject_View(GMProject_Model _model)
            : base(_model)
        {
        }

        public GMProject_View Clone()
        {
            return (GMProject_View)(base.Clone());
        }
    }
    #endregion

    #region GMProjectParent Definition

    /// <summary>
    /// Data-contract serialised; the three [DataMember] properties are the persisted data.
    /// </summary>
    [DataContract]
    public class GMProjectParent_Model
        : ModelBase
    {
        #region MVC System

        /// <summary>
        /// Creates the controller on first access through CreateController and then returns the
        /// cached m_controller.
        /// </summary>
        public GMProjectParent_Controller controller
        {
            get
            {
                if (m_controller == null)
                {
                    CreateController();
                }
                return m_controller as GMProjectParent_Controller;
            }
        }

        /// <summary>
        /// Lazily creates and caches the view the same way as the controller.
        /// </summary>
        public GMProjectParent_View view
        {
            get
            {
                if (m_view == null)
                {
                    CreateView();
                }
                return m_view as GMProjectParent_View;
            }
        }

        /// <summary>
        /// Parsed anew on each call; the first two constructors stamp new models with it, while the
        /// cloning constructor leaves the version to the base.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        public Type parentType { get { return typeof(ModelBase); } }

        // Model Parenting Properties.
        public ModelBase parent { get { return this; } }

        #endregion

        #region Model Variables

        /// <summary>
        /// Defaults to an empty string; the two collection fields below start as null.
        /// </summary>
        private string m_projectPath = string.Empty;
        /// <summary>
        /// Reads go through GetConfigProperty with the field as fallback, so the result can depend
        /// on the active config. Writes are ignored when locked or deleted, and also when
        /// ComparePropertyValue finds the value unchanged, so a no-op assignment raises no change
        /// event.
        /// </summary>
        [DataMember]
        public string projectPath { get { return (string)GetConfigProperty("projectPath", m_projectPath); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, projectPath)) { SetConfigProperty<string>("projectPath", value, ref m_projectPath); Throw_OnChange("projectPath"); } } }

        private List<Guid> m_hiddenResources;
        /// <summary>
        /// Has no equality check, unlike projectPath: every permitted assignment raises a change
        /// event, even when the same list is assigned again.
        /// </summary>
        [DataMember]
        public List<Guid> hiddenResources { get { return (List<Guid>)GetConfigProperty("hiddenResources", m_hiddenResources); } set { if (!m_locked && !m_deleted) { SetConfigProperty<List<Guid>>("hiddenResources", value, ref m_hiddenResources); Throw_OnChange("hiddenResources"); } } }

        private Dictionary<Guid, GMResourceInfo_Model> m_alteredResources;
        /// <summary>
        /// Holds the resource-info models that the lifecycle overrides below walk through; same
        /// lock, delete and event rules as hiddenResources.
        /// </summary>
        [DataMember]
        public Dictionary<Guid, GMResourceInfo_Model> alteredResources { get { return (Dictionary<Guid, GMResourceInfo_Model>)GetConfigProperty("alteredResources", m_alteredResources); } set { if (!m_locked && !m_deleted) { SetConfigProperty<Dictionary<Guid, GMResourceInfo_Model>>("alteredResources", value, ref m_alteredResources); Throw_OnChange("alteredResources"); } } }

        #endregion

        /// <summary>
        /// Sets the model name and stamps the latest MVC version.
        /// </summary>
        public GMProjectParent_Model() : base()
        {
            m_modelName     = "GMProjectParent";
            m_mvcversion    = LatestMVCVersion;
        }

        public GMProjectParent_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName     = "GMProjectParent";
            m_mvcversion    = LatestMVCVersion;
        }

        /// <summary>
        /// Cloning constructor sets only the model name.
        /// </summary>
        public GMProjectParent_Model(Guid _id, ModelManager _pModelManager, GMProjectParent_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName     = "GMProjectParent";
        }

        /// <summary>
        /// projectPath is copied and raises an event only when it differs. Both collections are
        /// always replaced, and each raises an event when _sendEvents is true. hiddenResources gets
        /// a new list.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            GMProjectParent_Model obj = _copyModel as GMProjectParent_Model;
            if (obj != null)
            {
                if (m_projectPath != obj.m_projectPath) { m_projectPath = obj.m_projectPath; if (_sendEvents) Throw_OnChange("projectPath"); }
                m_hiddenResources = obj.m_hiddenResources != null ? new List<Guid>(obj.m_hiddenResources) : null; if (_sendEvents) Throw_OnChange("hiddenResources");
                {
                    // Starts as a shallow copy of the source dictionary; the loop below replaces
                    // each value with a clone, so the two models do not share resource instances.
                    m_alteredResources = obj.m_alteredResources != null ? new Dictionary<Guid, GMResourceInfo_Model>(obj.m_alteredResources) : null;
                    if (m_alteredResources != null)
                    {
                        // Iterates a snapshot because m_alteredResources is changed inside the
                        // loop. Example: source {a -> M1, b -> M2} ends as {a -> clone of M1, b ->
                        // clone of M2}.
                        Dictionary<Guid, GMResourceInfo_Model> tempAlteredResources = new Dictionary<Guid, GMResourceInfo_Model>(m_alteredResources);
                        for (int i = 0; i < tempAlteredResources.Count; i++) { KeyValuePair<Guid, GMResourceInfo_Model> kvp = tempAlteredResources.ElementAt(i); m_alteredResources.Remove(kvp.Key); m_alteredResources.Add(kvp.Key, kvp.Value.Clone()); }
                    }
                    if (_sendEvents) Throw_OnChange("alteredResources");
                }
            }
        }

        /// <summary>
        /// Mirrors Copy but records each change in _changeList instead of raising events. Here
        /// alteredResources is copied shallowly, so its values are the same model instances held by
        /// obj.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
            GMProjectParent_Model obj = _copyModel as GMProjectParent_Model;
            if (obj != null)
            {
                if (m_projectPath != obj.m_projectPath) { m_projectPath = obj.m_projectPath; _changeList.Add(new ModelPropertyChange(this, "projectPath")); }
                m_hiddenResources = obj.m_hiddenResources != null ? new List<Guid>(obj.m_hiddenResources) : null; _changeList.Add(new ModelPropertyChange(this, "hiddenResources"));
                m_alteredResources = obj.m_alteredResources != null ? new Dictionary<Guid, GMResourceInfo_Model>(obj.m_alteredResources) : null; _changeList.Add(new ModelPropertyChange(this, "alteredResources"));
            }
        }

        /// <summary>
        /// The result lists the base models first, then each non-null altered resource followed by
        /// all of its own sub-models, gathered recursively.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> allSubMVCModels = base.AllSubMVCModels();
            if (m_alteredResources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_alteredResources) if (kvp.Value != null) { allSubMVCModels.Add(kvp.Value); allSubMVCModels.AddRange(kvp.Value.AllSubMVCModels()); } }
            return allSubMVCModels;
        }

        /// <summary>
        /// Used by the lazy controller getter; CreateAccess is given the controller type to build.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMProjectParent_Controller));
        }

        /// <summary>
        /// Used by the lazy view getter in the same way.
        /// </summary>
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMProjectParent_View));
        }

        internal override void DeleteMVCObjectReferences()
        {
            // Deletes each non-null altered resource; null entries are skipped.
            if (m_alteredResources != null) foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_alteredResources) if (kvp.Value != null) kvp.Value.Delete();
        }

        internal override void DestroyMVCObjectReferences()
        {
            // Iterates a copy, so the loop is not disturbed if Destroy changes m_alteredResources.
            if (m_alteredResources != null) foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in new Dictionary<Guid, GMResourceInfo_Model>(m_alteredResources)) if (kvp.Value != null) kvp.Value.Destroy();
        }

        internal override void DisposeMVCObjectReferences()
        {
            // Same copy-then-iterate pattern for Dispose.
            if (m_alteredResources != null) foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in new Dictionary<Guid, GMResourceInfo_Model>(m_alteredResources)) if (kvp.Value != null) kvp.Value.Dispose();
        }

        internal override void PushConfig_Collections(string _configName)
        {
            // If a delta is stored for this config, it restores the hiddenResources list changes
            // before the base push runs.
            ConfigDelta delta; if (ConfigDeltas.TryGetValue(_configName, out delta)) { delta.RestoreListChanges(hiddenResources, "hiddenResources"); }
            base.PushConfig_Collections(_configName);
        }

        internal override void PopConfig_Collections()
        {
            // With an empty stack it returns early, and base.PopConfig_Collections is skipped too.
            // Otherwise it takes the top delta, records the hiddenResources list changes into it,
            // and pushes it back so the stack depth is unchanged when the base runs.
            if (ConfigStack.Count <= 0) return; ConfigDelta delta = ConfigStack.Pop();
            delta.EnumerateListChanges(hiddenResources, "hiddenResources");
            ConfigStack.Push(delta);
            base.PopConfig_Collections();
        }

        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, System.Object[] _params)
        {
            // Runs the reflected method on each non-null altered resource with the same
            // parameters, passing config operations down to the sub-models.
            if (alteredResources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in alteredResources) if (kvp.Value != null) _method.Invoke(kvp.Value, _params); }
        }

        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            // Each resource merges its own config deltas into the shared dictionary passed in.
            if (alteredResources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in alteredResources) if (kvp.Value != null) kvp.Value.AbsorbConfigDeltas(_configDeltas); }
        }

        protected override bool CheckSubMVCDirty()
        {
            // Returns true at the first dirty resource; the base check runs only when none of them
            // is dirty.
            if (m_alteredResources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_alteredResources) if (kvp.Value != null && kvp.Value.CheckDirty()) return true; }
            return base.CheckSubMVCDirty();
        }

        protected override void SetSubMVCDirty(bool _dirty)
        {
            // Applies the flag to every non-null resource before the base applies it to the rest.
            if (m_alteredResources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_alteredResources) if (kvp.Value != null) kvp.Value.SetDirty(_dirty, true); }
            base.SetSubMVCDirty(_dirty);
        }

        public override void RegisterSubMVCModels()
        {
            // Registers each resource with the ModelManager and then recurses, so nested
            // sub-models are registered too; the base runs last.
            if (m_alteredResources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_alteredResources) if (kvp.Value != null) { ModelManager.RegisterObject(kvp.Value); kvp.Value.RegisterSubMVCModels(); } }
            base.RegisterSubMVCModels();
        }

        internal override void ReregisterSubMVCModels()
        {
            // Same order as registration, using ReregisterObject.
            if (m_alteredResources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_alteredResources) if (kvp.Value != null) { ModelManager.ReregisterObject(kvp.Value); kvp.Value.ReregisterSubMVCModels(); } }
            base.ReregisterSubMVCModels();
        }

        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            // Reads through the alteredResources property, which is config-aware, whereas the
            // register, dirty and finalise overrides use the m_alteredResources field directly.
            if (alteredResources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in alteredResources) if (kvp.Value != null) kvp.Value.ClearConfigDelta(_config); }
            base.ClearSubMVCConfigDeltas(_config);
        }

        public override void Finalise()
        {
            // Finalises child resources before the base finalises this model.
            if (m_alteredResources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_alteredResources) if (kvp.Value != null) kvp.Value.Finalise(); }
            base.Finalise();
        }

        public GMProjectParent_Model Clone()
        {
            // Cast assumes base.Clone returns an instance of this model type.
            return (GMProjectParent_Model)(base.Clone());
        }
    }

    /// <summary>
    /// Editable access to a project-parent model; writes are dropped while the model is locked.
    /// </summary>
    [Inspectable("GMProjectParent", null, 445, IsLocalised = false)]
    public class GMProjectParent_Controller
        : ControllerBase
    {
        #region MVC System

        // Create model link.
        private GMProjectParent_Model objectModel { get { return m_pObject as GMProjectParent_Model; } }
        internal override Type ModelType { get { return typeof(GMProjectParent_Model); } }

        // Viewer Properties.
        public GMProjectParent_View view { get { return m_pObject.view as GMProjectParent_View; } }
        public Type parentType { get { return typeof(ControllerBase); } }
        public ControllerBase parent { get { return this; } }

        #endregion

        [Inspectable("projectPath", "Inspector_Tooltip_projectPath", 474, IsLocalised = false)]
        public string projectPath { get { return objectModel.projectPath; } set { if (!objectModel.locked) objectModel.projectPath = value; } }

        [Inspectable("hiddenResources", "Inspector_Tooltip_hiddenResources", 484, IsLocalised = false)]
        public List<Guid> hiddenResources
        { 
            // Copies on read; the setter below copies on write.
            get { if (objectModel.hiddenResources == null) return null; return new List<Guid>(objectModel.hiddenResources); } 
            set { if (!objectModel.locked) { if (value == null) { objectModel.hiddenResources = null; return; } objectModel.hiddenResources = new List<Guid>(value); } } 
        }

        [Inspectable("alteredResources", "Inspector_Tooltip_alteredResources", 494, IsLocalised = false)]
        public Dictionary<Guid, GMResourceInfo_Controller> alteredResources
        { 
            // Uses an unsorted Dictionary, unlike the project's SortedDictionary, so enumeration
            // order is not sorted by key.
            get { if (objectModel.alteredResources == null) return null; Dictionary<Guid, GMResourceInfo_Controller> conv = new Dictionary<Guid, GMResourceInfo_Controller>(); foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in objectModel.alteredResources) { conv.Add(kvp.Key, kvp.Value.controller); } return conv; } 
            // Resolves each controller back to its model by id through the ModelManager, keeping
            // the keys.
            set { if (!objectModel.locked) { if (value == null) { objectModel.alteredResources = null; return; } Dictionary<Guid, GMResourceInfo_Model> conv = new Dictionary<Guid, GMResourceInfo_Model>(); foreach (KeyValuePair<Guid, GMResourceInfo_Controller> kvp in value) { conv.Add(kvp.Key, m_pObject.ModelManager.FindObject<GMResourceInfo_Model>(kvp.Value.id)); } objectModel.alteredResources = conv; } } 
        }


        public GMProjectParent_Controller(GMProjectParent_Model _model)
            : base(_model)
        {
        }

        public GMProjectParent_Controller Clone()
        {
            return (GMProjectParent_Controller)(base.Clone());
        }
    }

    /// <summary>
    /// Read-only view of the project-parent model with no setters.
    /// </summary>
    public class GMProjectParent_View
        : ViewBase
    {
        #region MVC System

        // Create model link.
        private GMProjectParent_Model objectModel { get { return m_pObject as GMProjectParent_Model; } }
        internal override Type ModelType { get { return typeof(GMProjectParent_Model); } }

        // Viewer Properties.
        public Type parentType { get { return typeof(ViewBase); } }
        public ViewBase parent { get { return this; } }

        #endregion

        public string projectPath { get { return objectModel.projectPath; } }

        public List<Guid> hiddenResources
        { 
            // Copies on each read.
            get { if (objectModel.hiddenResources == null) return null; return new List<Guid>(objectModel.hiddenResources); } 
        }

        public Dictionary<Guid, GMResourceInfo_View> alteredResources
        { 
            // Builds a new dictionary of resource views on each read.
            get { if (objectModel.alteredResources == null) return null; Dictionary<Guid, GMResourceInfo_View> conv = new Dictionary<Guid, GMResourceInfo_View>(); foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in objectModel.alteredResources) { conv.Add(kvp.Key, kvp.Value.view); } return conv; } 
        }


        public GMProjectParent_View(GMProjectParent_Model _model)
            : base(_model)
        {
        }

        public GMProjectParent_View Clone()
        {
            return (GMProjectParent_View)(base.Clone());
        }
    }
    #endregion
}
