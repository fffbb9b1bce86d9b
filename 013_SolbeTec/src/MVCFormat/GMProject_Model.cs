/*
 * Holds the project-level data of a model tree: the parent project, config names, script order, a
 * Guid-keyed resource table and three flags. Each of these is exposed through a property that
 * reads via GetConfigProperty and writes via SetConfigProperty, followed by a change event. The
 * controller and view are created on first access and kept on this model. Every tree-wide
 * operation (registering, dirty tracking, finalising, deleting, config deltas) goes first to the
 * parent project and then to each non-null resource entry in Guid order. Children are handled
 * before the base call, except in AllSubMVCModels, which starts from the base list.
 * SetResourceInactive moves a resource out of the live table while keeping it in allresources,
 * which otherwise just returns resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// The 2.2 project file (.yyp): its resources (id to resource info), configs, script order and
    /// the project it inherits from. Read by GMProject_Controller/GMProject_View and the
    /// ResourceManager, which also writes it.
    /// </summary>
    [DataContract]
    public class GMProject_Model
        : ModelBase
    {
        #region MVC System

        /// <summary>
        /// Lazily created: the first read calls CreateController and later reads reuse
        /// m_controller; the cast yields null if m_controller holds something other than a
        /// GMProject_Controller.
        /// </summary>
        public GMProject_Controller controller
        {
            get
            {
                if (m_controller == null)
                {
                    CreateController();
                }
                return m_controller as GMProject_Controller;
            }
        }

        /// <summary>
        /// Same lazy pattern as controller, through CreateView and m_view.
        /// </summary>
        public GMProject_View view
        {
            get
            {
                if (m_view == null)
                {
                    CreateView();
                }
                return m_view as GMProject_View;
            }
        }

        /// <summary>
        /// Parsed afresh on every read; the two creating constructors stamp it into m_mvcversion.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        public Type parentType { get { return typeof(ModelBase); } }

        public ModelBase parent { get { return this; } }

        #endregion

        #region Model Variables

        private GMProjectParent_Model m_parentProject;
        /// <summary>
        /// Pattern shared by every [DataMember] property here: the getter passes the name and
        /// backing field to GetConfigProperty and casts the result. The setter does nothing while
        /// the model is locked or deleted; otherwise it stores through SetConfigProperty and raises
        /// a change under the same name.
        /// </summary>
        [DataMember]
        public GMProjectParent_Model parentProject { get { return (GMProjectParent_Model)GetConfigProperty("parentProject", m_parentProject); } set { if (!m_locked && !m_deleted) { SetConfigProperty<GMProjectParent_Model>("parentProject", value, ref m_parentProject); Throw_OnChange("parentProject"); } } }

        private List<string> m_configs = new List<string>();
        /// <summary>
        /// Collection setters have no equality check, so assigning even the same list raises a
        /// change event.
        /// </summary>
        [DataMember]
        public List<string> configs { get { return (List<string>)GetConfigProperty("configs", m_configs); } set { if (!m_locked && !m_deleted) { SetConfigProperty<List<string>>("configs", value, ref m_configs); Throw_OnChange("configs"); } } }

        private List<Guid> m_script_order = new List<Guid>();
        [DataMember]
        public List<Guid> script_order { get { return (List<Guid>)GetConfigProperty("script_order", m_script_order); } set { if (!m_locked && !m_deleted) { SetConfigProperty<List<Guid>>("script_order", value, ref m_script_order); Throw_OnChange("script_order"); } } }

        private SortedDictionary<Guid, GMResourceInfo_Model> m_resources = new SortedDictionary<Guid, GMResourceInfo_Model>();
        [DataMember]
        public SortedDictionary<Guid, GMResourceInfo_Model> resources { get { return (SortedDictionary<Guid, GMResourceInfo_Model>)GetConfigProperty("resources", m_resources); } set { if (!m_locked && !m_deleted) { SetConfigProperty<SortedDictionary<Guid, GMResourceInfo_Model>>("resources", value, ref m_resources); Throw_OnChange("resources"); } } }

        /// <summary>
        /// Null until the first SetResourceInactive call, and while null allresources returns the
        /// resources getter's dictionary. Without [DataMember] it is not written by the data
        /// contract serializer, and its setter assigns the field directly, bypassing
        /// SetConfigProperty.
        /// </summary>
        private SortedDictionary<Guid, GMResourceInfo_Model> m_allresources;
        /// <summary>
        /// Every resource of the project, the inactive ones (taken out of resources for this config) too.
        /// </summary>
        public SortedDictionary<Guid, GMResourceInfo_Model> allresources { get { return m_allresources ?? resources; } set { if (!m_locked && !m_deleted) { m_allresources = value; Throw_OnChange("allresources"); } } }

        private bool m_IsDnDProject = false;
        /// <summary>
        /// The bool and string setters also return early when ComparePropertyValue(value, current
        /// getter value) is true, so reassigning the current value raises no event.
        /// </summary>
        [DataMember]
        public bool IsDnDProject { get { return (bool)GetConfigProperty("IsDnDProject", m_IsDnDProject); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, IsDnDProject)) { SetConfigProperty<bool>("IsDnDProject", value, ref m_IsDnDProject); Throw_OnChange("IsDnDProject"); } } }

        private bool m_option_ecma = false;
        [DataMember]
        public bool option_ecma { get { return (bool)GetConfigProperty("option_ecma", m_option_ecma); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, option_ecma)) { SetConfigProperty<bool>("option_ecma", value, ref m_option_ecma); Throw_OnChange("option_ecma"); } } }

        private string m_tutorial = string.Empty;
        [DataMember]
        public string tutorial { get { return (string)GetConfigProperty("tutorial", m_tutorial); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, tutorial)) { SetConfigProperty<string>("tutorial", value, ref m_tutorial); Throw_OnChange("tutorial"); } } }

        #endregion

        /// <summary>
        /// This path leaves m_parentProject null and the collections at their empty initial values;
        /// only the ModelManager constructor creates a parent project.
        /// </summary>
        public GMProject_Model() : base()
        {
            m_modelName = "GMProject";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>A new project (not one read from a file) starts with an empty parent project.</summary>
        public GMProject_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMProject";
            m_mvcversion = LatestMVCVersion;
            m_parentProject = _pModelManager.CreateObject<GMProjectParent_Model>("GMProjectParent");
        }

        /// <summary>
        /// Sets only the model name; everything else comes through the base clone constructor.
        /// </summary>
        public GMProject_Model(Guid _id, ModelManager _pModelManager, GMProject_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMProject";
        }

        /// <summary>
        /// A resource left out of the current config: it leaves resources but stays in allresources.
        /// </summary>
        internal void SetResourceInactive(Guid _id, GMResourceInfo_Model _resInfo)
        {
            // The first call snapshots m_resources into a new dictionary with the same entry
            // objects, so every resource active at that moment stays visible through allresources.
            // Example: with resources {A, B}, SetResourceInactive(B, infoB) leaves allresources
            // {A, B} and resources {A} and raises one resources event. Repeating the call changes
            // nothing and raises nothing, because Remove returns false.
            if (m_allresources == null)
                m_allresources = new SortedDictionary<Guid, GMResourceInfo_Model>(m_resources);
            // Indexer assignment adds or overwrites, so an entry already in the snapshot is
            // replaced by _resInfo.
            m_allresources[_id] = _resInfo;
            // Works on the field rather than the config-aware resources getter, and the event
            // fires only if an entry was actually removed.
            if (m_resources.Remove(_id))
                Throw_OnChange("resources");
        }

        public override bool OnDeserialize()
        {
            // A file without these members leaves the fields null after deserialization; they are
            // reset to empty before the base runs, so readers see empty collections instead.
            if (m_configs == null) m_configs = new List<string>();
            if (m_script_order == null) m_script_order = new List<Guid>();
            if (m_resources == null) m_resources = new SortedDictionary<Guid, GMResourceInfo_Model>();
            return base.OnDeserialize();
        }

        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // Base state is copied first; the sub-objects are then copied so the two models share
            // no parent project, list or resource entry.
            base.Copy(_copyModel, _sendEvents);
            GMProject_Model obj = _copyModel as GMProject_Model;
            if (obj != null)
            {
                // With _sendEvents true, the collection members always raise their change event,
                // while the three scalar members below do so only if the value differs. A null
                // source collection stays null here.
                m_parentProject = obj.m_parentProject?.Clone(); if (_sendEvents) Throw_OnChange("parentProject");
                m_configs = obj.m_configs != null ? new List<string>(obj.m_configs) : null; if (_sendEvents) Throw_OnChange("configs");
                m_script_order = obj.m_script_order != null ? new List<Guid>(obj.m_script_order) : null; if (_sendEvents) Throw_OnChange("script_order");
                // Each resource value is cloned into an intermediate Dictionary that the
                // SortedDictionary constructor re-sorts by Guid. m_allresources is not copied, so
                // the copy's allresources falls back to its own resources.
                m_resources = obj.m_resources != null ? new SortedDictionary<Guid, GMResourceInfo_Model>(obj.m_resources.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Clone())) : null; if (_sendEvents) Throw_OnChange("resources");
                if (m_IsDnDProject != obj.m_IsDnDProject) { m_IsDnDProject = obj.m_IsDnDProject; if (_sendEvents) Throw_OnChange("IsDnDProject"); }
                if (m_option_ecma != obj.m_option_ecma) { m_option_ecma = obj.m_option_ecma; if (_sendEvents) Throw_OnChange("option_ecma"); }
                if (m_tutorial != obj.m_tutorial) { m_tutorial = obj.m_tutorial; if (_sendEvents) Throw_OnChange("tutorial"); }
            }
        }

        public override List<ModelBase> AllSubMVCModels()
        {
            // Depth-first: each child is added just before its own descendants, parent project
            // first, then resources in Guid order, all after the base list.
            List<ModelBase> allSubMVCModels = base.AllSubMVCModels();
            if (m_parentProject != null) { allSubMVCModels.Add(m_parentProject); allSubMVCModels.AddRange(m_parentProject.AllSubMVCModels()); }
            if (m_resources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_resources) if (kvp.Value != null) { allSubMVCModels.Add(kvp.Value); allSubMVCModels.AddRange(kvp.Value.AllSubMVCModels()); } }
            return allSubMVCModels;
        }

        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMProject_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMProject_View));
        }

        /// <summary>
        /// Direct children only, yielded lazily; null resource entries are skipped.
        /// </summary>
        IEnumerable<ModelBase> SubModels()
        {
            if (m_parentProject != null) yield return m_parentProject;
            if (m_resources != null) foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_resources) if (kvp.Value != null) yield return kvp.Value;
        }

        /// <summary>
        /// ToList takes the list of children before any Delete, Destroy or Dispose call runs, so a
        /// child that changes m_resources does not break the enumeration in progress.
        /// </summary>
        internal override void DeleteMVCObjectReferences() { foreach (ModelBase m in SubModels().ToList()) m.Delete(); }
        internal override void DestroyMVCObjectReferences() { foreach (ModelBase m in SubModels().ToList()) m.Destroy(); }
        internal override void DisposeMVCObjectReferences() { foreach (ModelBase m in SubModels().ToList()) m.Dispose(); }

        /// <summary>
        /// Invokes the same reflected method with the same arguments on each direct child; no
        /// snapshot is taken here.
        /// </summary>
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, System.Object[] _params)
        {
            foreach (ModelBase m in SubModels()) _method.Invoke(m, _params);
        }

        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            foreach (ModelBase m in SubModels()) m.AbsorbConfigDeltas(_configDeltas);
        }

        protected override bool CheckSubMVCDirty()
        {
            // Returns at the first dirty child; the base check runs only when no child is dirty.
            if (m_parentProject != null && m_parentProject.CheckDirty()) return true;
            if (m_resources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_resources) if (kvp.Value != null && kvp.Value.CheckDirty()) return true; }
            return base.CheckSubMVCDirty();
        }

        protected override void SetSubMVCDirty(bool _dirty)
        {
            // Pushes the flag to every child, with the second argument true, before the base
            // records it.
            m_parentProject?.SetDirty(_dirty, true);
            if (m_resources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_resources) if (kvp.Value != null) kvp.Value.SetDirty(_dirty, true); }
            base.SetSubMVCDirty(_dirty);
        }

        public override void RegisterSubMVCModels()
        {
            // Each child is registered before its own sub-models, and all children before the
            // base.
            if (m_parentProject != null) { ModelManager.RegisterObject(m_parentProject); m_parentProject.RegisterSubMVCModels(); }
            if (m_resources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_resources) if (kvp.Value != null) { ModelManager.RegisterObject(kvp.Value); kvp.Value.RegisterSubMVCModels(); } }
            base.RegisterSubMVCModels();
        }

        internal override void ReregisterSubMVCModels()
        {
            // Mirrors RegisterSubMVCModels, using ReregisterObject in the same order.
            if (m_parentProject != null) { ModelManager.ReregisterObject(m_parentProject); m_parentProject.ReregisterSubMVCModels(); }
            if (m_resources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_resources) if (kvp.Value != null) { ModelManager.ReregisterObject(kvp.Value); kvp.Value.ReregisterSubMVCModels(); } }
            base.ReregisterSubMVCModels();
        }

        public override void Finalise()
        {
            // Children are finalised before the model itself.
            m_parentProject?.Finalise();
            if (m_resources != null) { foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in m_resources) if (kvp.Value != null) kvp.Value.Finalise(); }
            base.Finalise();
        }

        public GMProject_Model Clone()
        {
            // The cast throws InvalidCastException if the base returns another type.
            return (GMProject_Model)(base.Clone());
        }
    }
}
