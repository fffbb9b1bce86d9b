/*
 * Stores one function of an extension as a model: its name, external name, kind, help text, hidden
 * flag, return type, argument count and argument type list. It is wrapped by a lazily created
 * controller and a read-only view. Scalar setters are ignored while the model is locked or
 * deleted, or when the value is unchanged. Otherwise they store the value through
 * SetConfigProperty and raise a change event named after the property. The argument list setter
 * skips the equality test. Copy moves every field over from another model, clones the argument
 * list, and raises change events when asked.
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
    /// One function of an extension file (GML name, external name, kind, help, return and argument types); read by the file model and the conversion.
    /// </summary>
    [DataContract]
    public class GMExtensionFunction_Model : ModelBase
    {
        /// <summary>
        /// Applied by the two plain constructors to mark new models. The cloning constructor does
        /// not set it.
        /// </summary>
        internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

        /// <summary>
        /// Created on first access and cached in m_controller, so repeated reads give the same
        /// controller. The view is handled the same way.
        /// </summary>
        public GMExtensionFunction_Controller controller { get { if (m_controller == null) { CreateController(); } return m_controller as GMExtensionFunction_Controller; } }
        public GMExtensionFunction_View view { get { if (m_view == null) { CreateView(); } return m_view as GMExtensionFunction_View; } }
        public Type parentType { get { return typeof(ModelBase); } }
        public ModelBase parent { get { return this; } }

        private string m_name = "";
        [DataMember]
        public string name { get { return (string)GetConfigProperty("name", m_name); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, name)) { SetConfigProperty<string>("name", value, ref m_name); Throw_OnChange("name"); } } }
        private string m_externalName = "";
        [DataMember]
        public string externalName { get { return (string)GetConfigProperty("externalName", m_externalName); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, externalName)) { SetConfigProperty<string>("externalName", value, ref m_externalName); Throw_OnChange("externalName"); } } }
        /// <summary>
        /// kind starts at 11 and returnType at 2. Their setters accept any int without a range
        /// check.
        /// </summary>
        private int m_kind = 11;
        [DataMember]
        public int kind { get { return (int)GetConfigProperty("kind", m_kind); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, kind)) { SetConfigProperty<int>("kind", value, ref m_kind); Throw_OnChange("kind"); } } }
        private string m_help = "";
        [DataMember]
        public string help { get { return (string)GetConfigProperty("help", m_help); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, help)) { SetConfigProperty<string>("help", value, ref m_help); Throw_OnChange("help"); } } }
        private bool m_hidden = false;
        [DataMember]
        public bool hidden { get { return (bool)GetConfigProperty("hidden", m_hidden); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, hidden)) { SetConfigProperty<bool>("hidden", value, ref m_hidden); Throw_OnChange("hidden"); } } }
        private int m_returnType = 2;
        [DataMember]
        public int returnType { get { return (int)GetConfigProperty("returnType", m_returnType); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, returnType)) { SetConfigProperty<int>("returnType", value, ref m_returnType); Throw_OnChange("returnType"); } } }
        /// <summary>
        /// argCount is stored as a separate number. Nothing in this model keeps it equal to the
        /// length of args.
        /// </summary>
        private int m_argCount = 0;
        [DataMember]
        public int argCount { get { return (int)GetConfigProperty("argCount", m_argCount); } set { if (!m_locked && !m_deleted && !ComparePropertyValue(value, argCount)) { SetConfigProperty<int>("argCount", value, ref m_argCount); Throw_OnChange("argCount"); } } }
        private List<int> m_args = new List<int>();
        /// <summary>
        /// Because there is no equality test, assigning args always stores the value and raises the
        /// change event, even when the same list is assigned again.
        /// </summary>
        [DataMember]
        public List<int> args { get { return (List<int>)GetConfigProperty("args", m_args); } set { if (!m_locked && !m_deleted) { SetConfigProperty<List<int>>("args", value, ref m_args); Throw_OnChange("args"); } } }

        public GMExtensionFunction_Model() : base()
        {
            m_modelName = "GMExtensionFunction";
            m_mvcversion = LatestMVCVersion;
        }

        public GMExtensionFunction_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMExtensionFunction";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Builds a model from _cloneModel with the given id and manager. Only the model name is
        /// set here.
        /// </summary>
        public GMExtensionFunction_Model(Guid _id, ModelManager _pModelManager, GMExtensionFunction_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMExtensionFunction";
        }

        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // The base state is copied first. Scalars are compared with Equals and written
            // straight to the fields, so the setters' lock and deleted checks are bypassed. Each
            // one raises its event only if it changed and _sendEvents is true.
            base.Copy(_copyModel, _sendEvents);
            GMExtensionFunction_Model obj = _copyModel as GMExtensionFunction_Model;
            if (obj != null)
            {
                if (!Equals(m_name, obj.m_name)) { m_name = obj.m_name; if (_sendEvents) Throw_OnChange("name"); }
                if (!Equals(m_externalName, obj.m_externalName)) { m_externalName = obj.m_externalName; if (_sendEvents) Throw_OnChange("externalName"); }
                if (!Equals(m_kind, obj.m_kind)) { m_kind = obj.m_kind; if (_sendEvents) Throw_OnChange("kind"); }
                if (!Equals(m_help, obj.m_help)) { m_help = obj.m_help; if (_sendEvents) Throw_OnChange("help"); }
                if (!Equals(m_hidden, obj.m_hidden)) { m_hidden = obj.m_hidden; if (_sendEvents) Throw_OnChange("hidden"); }
                if (!Equals(m_returnType, obj.m_returnType)) { m_returnType = obj.m_returnType; if (_sendEvents) Throw_OnChange("returnType"); }
                if (!Equals(m_argCount, obj.m_argCount)) { m_argCount = obj.m_argCount; if (_sendEvents) Throw_OnChange("argCount"); }
                // The argument list is copied into a new list, so the two models never share one,
                // and a null source list gives null. Unlike the scalars, its change event is
                // raised whenever _sendEvents is true, whether or not the list changed.
                m_args = obj.m_args != null ? new List<int>(obj.m_args) : null; if (_sendEvents) Throw_OnChange("args");
            }
        }

        protected override void CreateController() { m_controller = CreateAccess(typeof(GMExtensionFunction_Controller)); }
        protected override void CreateView() { m_view = CreateAccess(typeof(GMExtensionFunction_View)); }
        /// <summary>
        /// This model owns no sub-models, so the lifecycle and delta hooks have nothing to pass on.
        /// </summary>
        internal override void DeleteMVCObjectReferences() { }
        internal override void DestroyMVCObjectReferences() { }
        internal override void DisposeMVCObjectReferences() { }
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, System.Object[] _params) { }
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas) { }

        public new GMExtensionFunction_Model Clone() { return (GMExtensionFunction_Model)(base.Clone()); }
    }

    public class GMExtensionFunction_Controller : ControllerBase
    {
        private GMExtensionFunction_Model objectModel { get { return m_pObject as GMExtensionFunction_Model; } }
        internal override Type ModelType { get { return typeof(GMExtensionFunction_Model); } }
        public GMExtensionFunction_View view { get { return m_pObject.view as GMExtensionFunction_View; } }
        /// <summary>
        /// The controller refuses writes while the model is locked. The model setter then applies
        /// its own lock, deleted and equality checks.
        /// </summary>
        public string name { get { return objectModel.name; } set { if (!objectModel.locked) objectModel.name = value; } }
        public string externalName { get { return objectModel.externalName; } set { if (!objectModel.locked) objectModel.externalName = value; } }
        public int kind { get { return objectModel.kind; } set { if (!objectModel.locked) objectModel.kind = value; } }
        public string help { get { return objectModel.help; } set { if (!objectModel.locked) objectModel.help = value; } }
        public bool hidden { get { return objectModel.hidden; } set { if (!objectModel.locked) objectModel.hidden = value; } }
        public int returnType { get { return objectModel.returnType; } set { if (!objectModel.locked) objectModel.returnType = value; } }
        public int argCount { get { return objectModel.argCount; } set { if (!objectModel.locked) objectModel.argCount = value; } }
        /// <summary>
        /// Passes on whatever the model getter returns, without building a new list.
        /// </summary>
        public List<int> args { get { return objectModel.args; } set { if (!objectModel.locked) objectModel.args = value; } }
        public GMExtensionFunction_Controller(GMExtensionFunction_Model _model) : base(_model) { }
        public new GMExtensionFunction_Controller Clone() { return (GMExtensionFunction_Controller)base.Clone(); }
    }

    public class GMExtensionFunction_View : ViewBase
    {
        private GMExtensionFunction_Model objectModel { get { return m_pObject as GMExtensionFunction_Model; } }
        internal override Type ModelType { get { return typeof(GMExtensionFunction_Model); } }
        /// <summary>
        /// A read-only mirror: every read goes to the model, so the view always shows the current
        /// values.
        /// </summary>
        public string name { get { return objectModel.name; } }
        public string externalName { get { return objectModel.externalName; } }
        public int kind { get { return objectModel.kind; } }
        public string help { get { return objectModel.help; } }
        public bool hidden { get { return objectModel.hidden; } }
        public int returnType { get { return objectModel.returnType; } }
        public int argCount { get { return objectModel.argCount; } }
        public List<int> args { get { return objectModel.args; } }
        public GMExtensionFunction_View(GMExtensionFunction_Model _model) : base(_model) { }
        public new GMExtensionFunction_View Clone() { return (GMExtensionFunction_View)base.Clone(); }
    }
}
