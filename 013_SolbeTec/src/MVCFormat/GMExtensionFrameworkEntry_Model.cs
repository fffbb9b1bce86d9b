/*
 * Stores one framework entry of an extension as a model with three serialized settings, plus a
 * controller and a view that wrap it. Each setting's getter goes through GetConfigProperty with
 * the backing field as the fallback. Each setter is ignored while the model is locked or deleted,
 * or when the value is unchanged. Otherwise it stores the value through SetConfigProperty and
 * raises a change event named after the property. The controller and view are created on first
 * access and cached, and Copy transfers values field by field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// An iOS/tvOS framework an extension links (name, weak or not, embedding); read by the extension model, controller, view and the conversion.
    /// </summary>
    [DataContract]
    public class GMExtensionFrameworkEntry_Model : ModelBase
    {
        /// <summary>
        /// Stamped on new models by the two plain constructors. The cloning constructor does not
        /// set it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        /// <summary>
        /// Created on first read through CreateController and then reused, so all callers share one
        /// controller per model. The view below works the same way.
        /// </summary>
        public GMExtensionFrameworkEntry_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMExtensionFrameworkEntry_Controller; } }
        public GMExtensionFrameworkEntry_View view { get { if (m_view == null) { CreateView(); } return m_view as GMExtensionFrameworkEntry_View; } }
        public Type parentType { get { return typeof(ModelBase); } }
        public ModelBase parent { get { return this; } }

        private string m_frameworkName = "";
        [DataMember]
        public string frameworkName { get { return (string)GetConfigProperty("frameworkName", m_frameworkName); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, frameworkName)) { SetConfigProperty<string>("frameworkName", value, ref m_frameworkName); Throw_OnChange("frameworkName"); } } }
        private bool m_weakReference = false;
        [DataMember]
        public bool weakReference { get { return (bool)GetConfigProperty("weakReference", m_weakReference); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, weakReference)) { SetConfigProperty<bool>("weakReference", value, ref m_weakReference); Throw_OnChange("weakReference"); } } }
        /// <summary>
        /// embed is a plain number that this model does not range-check; any int is stored.
        /// </summary>
        private int m_embed = 0;
        [DataMember]
        public int embed { get { return (int)GetConfigProperty("embed", m_embed); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, embed)) { SetConfigProperty<int>("embed", value, ref m_embed); Throw_OnChange("embed"); } } }

        public GMExtensionFrameworkEntry_Model() : base()
        {
            m_modelName = "GMExtensionFrameworkEntry";
            m_mvcversion = LatestMVCVersion;
        }

        public GMExtensionFrameworkEntry_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMExtensionFrameworkEntry";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Builds a model from _cloneModel with the given id and manager. Only the model name is
        /// set here.
        /// </summary>
        public GMExtensionFrameworkEntry_Model(Guid _id, ModelManager _pModelManager, GMExtensionFrameworkEntry_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMExtensionFrameworkEntry";
        }

        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // The base copies its own state first. The fields below are then written directly,
            // which bypasses the setters' lock and deleted checks. A change event is raised only
            // for a field that actually differed, and only when _sendEvents is true.
            base.Copy(_copyModel, _sendEvents);
            GMExtensionFrameworkEntry_Model obj = _copyModel as GMExtensionFrameworkEntry_Model;
            if (obj != null)
            {
                if (!Equals(m_frameworkName, obj.m_frameworkName)) { m_frameworkName = obj.m_frameworkName; if (_sendEvents) Throw_OnChange("frameworkName"); }
                if (!Equals(m_weakReference, obj.m_weakReference)) { m_weakReference = obj.m_weakReference; if (_sendEvents) Throw_OnChange("weakReference"); }
                if (!Equals(m_embed, obj.m_embed)) { m_embed = obj.m_embed; if (_sendEvents) Throw_OnChange("embed"); }
            }
        }

        protected override void CreateController() { m_controller = CreateAccess(typeof(GMExtensionFrameworkEntry_Controller)); }
        protected override void CreateView() { m_view = CreateAccess(typeof(GMExtensionFrameworkEntry_View)); }
        /// <summary>
        /// These are empty because this model owns no sub-models, so deletion, config calls and
        /// deltas have nothing to pass on.
        /// </summary>
        internal override void DeleteMVCObjectReferences() { }
        internal override void DestroyMVCObjectReferences() { }
        internal override void DisposeMVCObjectReferences() { }
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, System.Object[] _params) { }
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas) { }

        public new GMExtensionFrameworkEntry_Model Clone() { return (GMExtensionFrameworkEntry_Model)(base.Clone()); }
    }

    public class GMExtensionFrameworkEntry_Controller : ControllerBase
    {
        private GMExtensionFrameworkEntry_Model objectModel { get { return m_pObject as GMExtensionFrameworkEntry_Model; } }
        internal override Type ModelType { get { return typeof(GMExtensionFrameworkEntry_Model); } }
        public GMExtensionFrameworkEntry_View view { get { return m_pObject.view as GMExtensionFrameworkEntry_View; } }
        /// <summary>
        /// The controller checks the lock itself, and the model setter checks it again along with
        /// the deleted flag and equality.
        /// </summary>
        public string frameworkName { get { return objectModel.frameworkName; } set { if (!objectModel.locked) objectModel.frameworkName = value; } }
        public bool weakReference { get { return objectModel.weakReference; } set { if (!objectModel.locked) objectModel.weakReference = value; } }
        public int embed { get { return objectModel.embed; } set { if (!objectModel.locked) objectModel.embed = value; } }
        public GMExtensionFrameworkEntry_Controller(GMExtensionFrameworkEntry_Model _model) : base(_model) { }
        public new GMExtensionFrameworkEntry_Controller Clone() { return (GMExtensionFrameworkEntry_Controller)base.Clone(); }
    }

    public class GMExtensionFrameworkEntry_View : ViewBase
    {
        private GMExtensionFrameworkEntry_Model objectModel { get { return m_pObject as GMExtensionFrameworkEntry_Model; } }
        internal override Type ModelType { get { return typeof(GMExtensionFrameworkEntry_Model); } }
        /// <summary>
        /// The view only reads, so each property goes straight to the model's getter.
        /// </summary>
        public string frameworkName { get { return objectModel.frameworkName; } }
        public bool weakReference { get { return objectModel.weakReference; } }
        public int embed { get { return objectModel.embed; } }
        public GMExtensionFrameworkEntry_View(GMExtensionFrameworkEntry_Model _model) : base(_model) { }
        public new GMExtensionFrameworkEntry_View Clone() { return (GMExtensionFrameworkEntry_View)base.Clone(); }
    }
}
