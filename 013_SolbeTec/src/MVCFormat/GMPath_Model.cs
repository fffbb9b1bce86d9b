/*
 * Holds the data for a path resource: kind, closed flag, precision, horizontal and vertical snap,
 * and a list of owned path point models. Every property read goes through GetConfigProperty with
 * its backing field, and every accepted write goes through SetConfigProperty and then raises an
 * OnChange event. The point list is treated as owned children, so copy, overwrite, registration,
 * dirty tracking, config deltas, deletion and finalisation all walk it. The controller and view
 * wrappers are created on first access and cached.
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
    public class GMPath_Model : GMResource_Model
    {
        /// <summary>
        /// Version stamped onto models built by the first two constructors.
        /// </summary>
        internal static MVCVersion LatestMVCVersion
        {
            get { return MVCVersion.Parse("1.0"); }
        }
        /// <summary>
        /// CreateController runs on the first access and caches the result in m_controller, so
        /// later reads return the same instance; the view property works the same way.
        /// </summary>
        public GMPath_Controller controller
        {
            get
            {
                if (m_controller == null) CreateController();
                return m_controller as GMPath_Controller;
            }
        }
        public GMPath_View view
        {
            get
            {
                if (m_view == null) CreateView();
                return m_view as GMPath_View;
            }
        }
        /// <summary>
        /// parentType names the base model type, and parent returns this same instance typed as
        /// that base.
        /// </summary>
        public Type parentType
        {
            get { return typeof(GMResource_Model); }
        }
        public GMResource_Model parent
        {
            get { return this; }
        }
        private int      m_kind;
        private bool     m_closed;
        /// <summary>
        /// Defaults are precision 4, kind, hsnap and vsnap 0, and closed false. The points list
        /// starts empty, not null.
        /// </summary>
        private int      m_precision = 4;
        private int      m_hsnap;
        private int      m_vsnap;
        private List<GMPathPoint_Model> m_points = new List<GMPathPoint_Model>();
        /// <summary>
        /// A write is ignored when the model is locked or deleted, or when ComparePropertyValue
        /// finds it equal to the current value, and then no change event fires. For example,
        /// setting kind to 2 while it already reads 2 does nothing.
        /// </summary>
        [DataMember]
        public int kind
        {
            // The backing field is passed to GetConfigProperty, and the result is cast back to
            // int.
            get { return (int)GetConfigProperty("kind", m_kind); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, kind))
                {
                    SetConfigProperty("kind", value, ref m_kind);
                    Throw_OnChange("kind");
                }
            }
        }
        [DataMember]
        public bool closed
        {
            get { return (bool)GetConfigProperty("closed", m_closed); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, closed))
                {
                    SetConfigProperty("closed", value, ref m_closed);
                    Throw_OnChange("closed");
                }
            }
        }
        [DataMember]
        public int precision
        {
            get { return (int)GetConfigProperty("precision", m_precision); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, precision))
                {
                    SetConfigProperty("precision", value, ref m_precision);
                    Throw_OnChange("precision");
                }
            }
        }
        [DataMember]
        public int hsnap
        {
            get { return (int)GetConfigProperty("hsnap", m_hsnap); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, hsnap))
                {
                    SetConfigProperty("hsnap", value, ref m_hsnap);
                    Throw_OnChange("hsnap");
                }
            }
        }
        [DataMember]
        public int vsnap
        {
            get { return (int)GetConfigProperty("vsnap", m_vsnap); }
            set
            {
                if (!m_locked && !m_deleted && !ComparePropertyValue(value, vsnap))
                {
                    SetConfigProperty("vsnap", value, ref m_vsnap);
                    Throw_OnChange("vsnap");
                }
            }
        }
        [DataMember]
        public List<GMPathPoint_Model> points
        {
            get { return (List<GMPathPoint_Model>)GetConfigProperty("points", m_points); }
            // Unlike the scalar setters, this one has no equality check. Assigning any list, even
            // the current one, stores it and raises a points change.
            set
            {
                if (!m_locked && !m_deleted)
                {
                    SetConfigProperty("points", value, ref m_points);
                    Throw_OnChange("points");
                }
            }
        }
        /// <summary>
        /// Assigns only the name and the version; no id or ModelManager is set here.
        /// </summary>
        public GMPath_Model()
        {
            m_modelName = @"GMPath";
            m_mvcversion = LatestMVCVersion;
        }
        public GMPath_Model(Guid _id, ModelManager _pModelManager)
            : base(_id, _pModelManager)
        {
            m_modelName = "GMPath";
            m_mvcversion = LatestMVCVersion;
        }
        /// <summary>
        /// Passes the source model to base and sets the name; unlike the other constructors it does
        /// not assign m_mvcversion here.
        /// </summary>
        public GMPath_Model(Guid _id, ModelManager _pModelManager, GMPath_Model _cloneModel)
            : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMPath";
        }
        /// <summary>
        /// Copies the scalar fields straight from the source's backing fields, skipping the lock,
        /// deleted and config checks. When _sendEvents is true, it raises one change for each field
        /// that differed. A source of another type gets only the base copy.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            GMPath_Model pathmodel = _copyModel as GMPath_Model;
            if (pathmodel != null)
            {
                if (m_kind != pathmodel.m_kind)
                {
                    m_kind = pathmodel.m_kind;
                    if (_sendEvents)
                        Throw_OnChange("kind");
                }
                if (m_closed != pathmodel.m_closed)
                {
                    m_closed = pathmodel.m_closed;
                    if (_sendEvents)
                        Throw_OnChange("closed");
                }
                if (m_precision != pathmodel.m_precision)
                {
                    m_precision = pathmodel.m_precision;
                    if (_sendEvents)
                        Throw_OnChange("precision");
                }
                if (m_hsnap != pathmodel.m_hsnap)
                {
                    m_hsnap = pathmodel.m_hsnap;
                    if (_sendEvents)
                        Throw_OnChange("hsnap");
                }
                if (m_vsnap != pathmodel.m_vsnap)
                {
                    m_vsnap = pathmodel.m_vsnap;
                    if (_sendEvents)
                        Throw_OnChange("vsnap");
                }
                // Replaces the list with a new one whose entries are clones of the source points,
                // so this model shares no point instances with the source. A null source list
                // becomes null.
                m_points = pathmodel.m_points != null ? new List<GMPathPoint_Model>(pathmodel.m_points) : null;
                if (m_points != null)
                {
                    List<GMPathPoint_Model> worklist = new List<GMPathPoint_Model>(m_points);
                    for (int i = 0; i < worklist.Count; i++)
                        m_points[i] = m_points[i].Clone();
                }
                // The points change is raised whenever events are on, even if the points were
                // identical.
                if (_sendEvents)
                    Throw_OnChange("points");
            }
        }
        /// <summary>
        /// Overwrites this model in place and records each difference in _changeList instead of
        /// raising events.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
            GMPath_Model pPath = _copyModel as GMPath_Model;
            if (pPath != null)
            {
                if (m_kind != pPath.m_kind)
                {
                    m_kind = pPath.m_kind;
                    _changeList.Add(new ModelPropertyChange(this, "kind"));
                }
                if (m_closed != pPath.m_closed)
                {
                    m_closed = pPath.m_closed;
                    _changeList.Add(new ModelPropertyChange(this, "closed"));
                }
                if (m_precision != pPath.m_precision)
                {
                    m_precision = pPath.m_precision;
                    _changeList.Add(new ModelPropertyChange(this, "precision"));
                }
                if (m_hsnap != pPath.m_hsnap)
                {
                    m_hsnap = pPath.m_hsnap;
                    _changeList.Add(new ModelPropertyChange(this, "hsnap"));
                }
                if (m_vsnap != pPath.m_vsnap)
                {
                    m_vsnap = pPath.m_vsnap;
                    _changeList.Add(new ModelPropertyChange(this, "vsnap"));
                }
                if (pPath.m_points == null)
                    m_points = null;
                else
                {
                    // Points are matched by id. An existing point with the same id is kept and
                    // overwritten from the incoming one, adding its own changes to _changeList,
                    // and an unmatched incoming point is adopted as is. For example, old [A, B]
                    // and incoming [B', C] give [B overwritten from B', C]. A is dropped from the
                    // list without being deleted here.
                    List<GMPathPoint_Model> list = new List<GMPathPoint_Model>(pPath.m_points.Count);
                    foreach (GMPathPoint_Model newModel in pPath.m_points)
                    {
                        GMPathPoint_Model pOld = m_points != null ? m_points.Find(_model => _model.id == newModel.id) : null;
                        if (pOld != null)
                        {
                            pOld.OverwriteWithModel(newModel, _changeList);
                            list.Add(pOld);
                        }
                        else
                            list.Add(newModel);
                    }
                    m_points = list;
                }
                // Recorded even when the resulting list matches the old one.
                _changeList.Add(new ModelPropertyChange(this, "points"));
            }
        }
        /// <summary>
        /// Returns the base sub-models followed by each non-null point and then, recursively, that
        /// point's own sub-models, in list order.
        /// </summary>
        public override List<ModelBase> AllSubMVCModels()
        {
           List<ModelBase> list = base.AllSubMVCModels();
            if (m_points != null)
            {
                foreach (GMPathPoint_Model component in m_points)
                {
                    if (component != null)
                    {
                        list.Add(component);
                        list.AddRange(component.AllSubMVCModels());
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Called on demand by the controller property; CreateAccess builds the wrapper from the
        /// given type.
        /// </summary>
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMPath_Controller));
        }
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMPath_View));
        }
        /// <summary>
        /// Deletes each point before the base clean-up. The list itself is left in place.
        /// </summary>
        internal override void DeleteMVCObjectReferences()
        {
            if (m_points != null) foreach (GMPathPoint_Model childModel in m_points) if (childModel != null) childModel.Delete();
            base.DeleteMVCObjectReferences();
        }
        /// <summary>
        /// Destroy and Dispose loop over a copy of m_points, so changes made to m_points while the
        /// children are torn down cannot break the enumeration.
        /// </summary>
        internal override void DestroyMVCObjectReferences()
        {
            if (m_points != null) foreach (GMPathPoint_Model childModel in new List<GMPathPoint_Model>(m_points)) if (childModel != null) childModel.Destroy();
            base.DestroyMVCObjectReferences();
        }
        internal override void DisposeMVCObjectReferences()
        {
            if (m_points != null) foreach (GMPathPoint_Model childModel in new List<GMPathPoint_Model>(m_points)) if (childModel != null) childModel.Dispose();
            base.DisposeMVCObjectReferences();
        }
        /// <summary>
        /// Returns a list holding "points" when ListHasDeltaChanges reports differences for the
        /// named config, and an empty list otherwise.
        /// </summary>
        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            List<string> list = new List<string>();
            if (ListHasDeltaChanges(points, _configName))
                list.Add("points");
            return list;
        }
        /// <summary>
        /// Reapplies the list changes stored for the named config, if there are any, before the
        /// base push runs.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
        {
            ConfigDelta deltas;
            if (ConfigDeltas.TryGetValue(_configName, out deltas))
                deltas.RestoreListChanges(points, "points");
            base.PushConfig_Collections(_configName);
        }
        /// <summary>
        /// With an empty config stack nothing happens, not even the base call. Otherwise the top
        /// delta is popped only long enough to record the current list changes into it and is then
        /// pushed back, so the stack depth is unchanged when the base runs.
        /// </summary>
        internal override void PopConfig_Collections()
        {
            if (ConfigStack.Count == 0)
                return;
            ConfigDelta deltas = ConfigStack.Pop();
            deltas.EnumerateListChanges(points, "points");
            ConfigStack.Push(deltas);
            base.PopConfig_Collections();
        }
        /// <summary>
        /// Invokes the reflected method on each non-null point with the same arguments. This method
        /// and the delta methods read through the points property, while dirty tracking,
        /// registration and finalisation use m_points directly.
        /// </summary>
        protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
        {
            if (points != null) foreach (GMPathPoint_Model childModel in points) if (childModel != null) _method.Invoke(childModel, _params);
        }
        /// <summary>
        /// Each non-null point adds its own config deltas to the shared dictionary.
        /// </summary>
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (points != null) foreach (GMPathPoint_Model childModel in points) if (childModel != null) childModel.AbsorbConfigDeltas(_configDeltas);
        }
        /// <summary>
        /// Stops at the first dirty point. The base check runs only when no point is dirty.
        /// </summary>
        protected override bool CheckSubMVCDirty()
        {
            if (m_points != null)
            {
                foreach (GMPathPoint_Model childModel in m_points)
                    if (childModel != null && childModel.CheckDirty())
                        return true;
            }
            return base.CheckSubMVCDirty();
        }
        /// <summary>
        /// Marks the points before the base, passing true as the second argument to each point's
        /// SetDirty.
        /// </summary>
        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_points != null) foreach (GMPathPoint_Model childModel in m_points) if (childModel != null) childModel.SetDirty(_dirty, true);
            base.SetSubMVCDirty(_dirty);
        }
        /// <summary>
        /// Registers each point with this model's ModelManager and then lets that point register
        /// its own sub-models, all before the base registration. Reregistration follows the same
        /// order.
        /// </summary>
        public override void RegisterSubMVCModels()
        {
            if (m_points != null)
            {
                foreach (GMPathPoint_Model childModel in m_points)
                {
                    if (childModel != null)
                    {
                        ModelManager.RegisterObject(childModel);
                        childModel.RegisterSubMVCModels();
                    }
                }
            }
            base.RegisterSubMVCModels();
        }
        internal override void ReregisterSubMVCModels()
        {
            if (m_points != null)
            {
                foreach (GMPathPoint_Model childModel in m_points)
                {
                    if (childModel != null)
                    {
                        ModelManager.ReregisterObject(childModel);
                        childModel.ReregisterSubMVCModels();
                    }
                }
            }
            base.ReregisterSubMVCModels();
        }
        /// <summary>
        /// Clears the named config delta on each non-null point before the base runs.
        /// </summary>
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (points != null) foreach (GMPathPoint_Model childModel in points) if (childModel != null) childModel.ClearConfigDelta(_config);
            base.ClearSubMVCConfigDeltas(_config);
        }
        /// <summary>
        /// Finalises every non-null point before the base.
        /// </summary>
        public override void Finalise()
        {
            if (m_points != null)
            {
                foreach (GMPathPoint_Model childModel in m_points)
                {
                    if (childModel != null)
                        childModel.Finalise();
                }
            }
            base.Finalise();
        }
        public GMPath_Model Clone()
        {
            return (GMPath_Model)base.Clone();
        }
        /// <summary>
        /// Raises a points change without touching the list, and only when OnChange has listeners.
        /// </summary>
        public void RefreshPoints()
        {
            if (OnChange.HasListeners) OnChange.Throw(this, "points");
        }
    }
}
