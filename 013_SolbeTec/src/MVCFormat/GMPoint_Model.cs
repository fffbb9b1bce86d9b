/*
 * Holds one 2D point as float x and y, using the same config-aware getters, guarded setters and
 * change events as the path model. Copy raises events for the fields that changed, while
 * OverwriteWithModel records them in a change list instead. It owns no child models, so its
 * sub-model, reference and config-collection overrides add nothing of their own.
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
    public class GMPoint_Model : ModelBase
    {
        internal static MVCVersion LatestMVCVersion
        {
            get { return MVCVersion.Parse("1.0"); }
        }
        public GMPoint_Controller controller
        {
            get
            {
                if (m_controller == null) CreateController();
                return m_controller as GMPoint_Controller;
            }
        }
        public GMPoint_View view
        {
            get
            {
                if (m_view == null) CreateView();
                return m_view as GMPoint_View;
            }
        }
        public Type parentType
        {
            get { return typeof(ModelBase); }
        }
        public ModelBase parent
        {
            get { return this; }
        }
        /// <summary>
        /// Both coordinates start at 0.
        /// </summary>
        private float m_x;
        private float m_y;
        /// <summary>
        /// A write is skipped when the model is locked, deleted, or ComparePropertyValue finds it
        /// equal to the current value. Otherwise it goes through SetConfigProperty and an x change
        /// is raised.
        /// </summary>
        [DataMember]
        public float x
        {
            get { return (float)GetConfigProperty("x", m_x); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, x))
                {
                    SetConfigProperty("x", value, ref m_x);
                    Throw_OnChange("x");
                }
            }
        }
        [DataMember]
        public float y
        {
            get { return (float)GetConfigProperty("y", m_y); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, y))
                {
                    SetConfigProperty("y", value, ref m_y);
                    Throw_OnChange("y");
                }
            }
        }
        public GMPoint_Model()
        {
            m_modelName = @"GMPoint";
            m_mvcversion = LatestMVCVersion;
        }
        public GMPoint_Model(Guid _id, ModelManager _pModelManager)
            : base(_id, _pModelManager)
        {
            m_modelName = "GMPoint";
            m_mvcversion = LatestMVCVersion;
        }
        /// <summary>
        /// Passes the source model to base and sets only the name here.
        /// </summary>
        public GMPoint_Model(Guid _id, ModelManager _pModelManager, GMPoint_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMPoint";
        }
        /// <summary>
        /// Compares with !=, so copying 1.5 onto 1.5 raises nothing. A NaN coordinate counts as
        /// changed on every copy and raises its event each time when _sendEvents is true.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            GMPoint_Model pointmodel = _copyModel as GMPoint_Model;
            if (pointmodel != null)
            {
                if (m_x != pointmodel.m_x)
                {
                    m_x = pointmodel.m_x;
                    if (_sendEvents)
                        Throw_OnChange("x");
                }
                if (m_y != pointmodel.m_y)
                {
                    m_y = pointmodel.m_y;
                    if (_sendEvents)
                        Throw_OnChange("y");
                }
            }
        }
        /// <summary>
        /// Uses the same field comparison as Copy, but each difference is added to _changeList as a
        /// ModelPropertyChange and no event is raised here.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
            GMPoint_Model pPoint = _copyModel as GMPoint_Model;
            if (pPoint != null)
            {
                if (m_x != pPoint.m_x)
                {
                    m_x = pPoint.m_x;
                    _changeList.Add(new ModelPropertyChange(this, "x"));
                }
                if (m_y != pPoint.m_y)
                {
                    m_y = pPoint.m_y;
                    _changeList.Add(new ModelPropertyChange(this, "y"));
                }
            }
        }
        /// <summary>
        /// A point has no children, so the base list is returned unchanged.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
            return base.AllSubMVCModels();
        }
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMPoint_Controller));
        }
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMPoint_View));
        }
        /// <summary>
        /// These three bodies are empty: there are no children to delete, destroy or dispose, and
        /// the base methods are not called.
        /// </summary>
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
        /// <summary>
        /// Empty, because there are no child points to invoke the method on or to collect deltas
        /// from.
        /// </summary>
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
        }
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
        }
        /// <summary>
        /// Casts the base clone to the point model type.
        /// </summary>
        public GMPoint_Model Clone()
        {
            return (GMPoint_Model)base.Clone();
        }
    }
}
