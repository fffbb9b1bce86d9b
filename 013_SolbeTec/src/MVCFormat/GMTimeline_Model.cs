/*
 * Holds a timeline: an ordered list of GMMoment models that this timeline owns. The list property
 * reads and writes through the config helpers. Each lifecycle step of the base model, such as
 * copying, overwriting, registration, dirty tracking, config deltas and deletion, is passed on to
 * each non-null moment. Config push and pop also restore or record list-level changes to
 * momentList through ConfigDelta. FixDeprecatedValues turns data stored in an older layout of
 * parallel lists into moment models and makes each moment's event belong to this timeline.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMTimeline_Model : GMResource_Model
    {
        /// <summary>
        /// Legacy serialised layout, whose moments and eventList are read as parallel lists by
        /// FixDeprecatedValues.
        /// </summary>
        [DataContract]
        internal class OriginalFormat
        {
            [DataMember]
            internal List<int> moments
            {
                get;
                set;
            }
            [DataMember]
            internal List<string> descriptions
            {
                get;
                set;
            }
            [DataMember]
            internal List<GMEvent_Model> eventList
            {
                get;
                set;
            }
        }

        private List<GMMoment_Model> m_momentList;
        
        public GMTimeline_Controller controller
        {
            get { if (m_controller==null) CreateController(); return m_controller as GMTimeline_Controller; }
        }
        public GMTimeline_View view
        {
            get { if (m_view==null) CreateView(); return m_view as GMTimeline_View; }
        }
        public Type parentType
        {
            get { return typeof(GMResource_Model);}
        }
        public GMResource_Model parent
        {
            get { return this;}
        }

        /// <summary>
        /// list of events tied to this timeline and also the time on the timeline when they occur
        /// </summary>
        [DataMember]
        public List<GMMoment_Model> momentList
        {
            get { return (List<GMMoment_Model>)GetConfigProperty("momentList", m_momentList); }
            // Unlike GMMoment's setters there is no equality check, so assigning a list always
            // raises a change for momentList.
            set { if (m_locked) return; if ((m_deleted)) return; this.SetConfigProperty( "momentList", value, ref m_momentList); Throw_OnChange("momentList");}
        }
        public GMTimeline_Model() :base()
        {
            m_modelName = @"GMTimeline";
            m_mvcversion = LatestMVCVersion;
        }
        public GMTimeline_Model(Guid _id, ModelManager _pModelManager)
            :base(_id, _pModelManager)
        {
            m_modelName = @"GMTimeline";
            m_mvcversion = LatestMVCVersion;
        }

        public GMTimeline_Model(Guid _id, ModelManager _pModelManager, GMTimeline_Model _cloneModel)
            :base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = @"GMTimeline";
        }
        internal static MVCVersion LatestMVCVersion
        {
            get { return MVCVersion.Parse("1.0"); }
        }
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);
            var copyModel = _copyModel as GMTimeline_Model;
            if (copyModel!=null)
            {
                // The list is copied and then every element is replaced by its Clone, so the copy
                // never shares moment models with the source. A source with two moments gives two
                // new clones in the same order. The change event fires whenever _sendEvents is
                // true, even if nothing differed.
                this.m_momentList = copyModel.m_momentList==null? null : new List<GMMoment_Model>(copyModel.m_momentList);
                if (this.m_momentList!=null) { List<GMMoment_Model> __momentListCopy = new List<GMMoment_Model>(this.m_momentList);for (int i = 0; i < __momentListCopy.Count; ++i) { this.m_momentList[i] = this.m_momentList[i].Clone(); } }
                if (_sendEvents) Throw_OnChange(@"momentList");
            }
        }
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);
            var copyModel = _copyModel as GMTimeline_Model;
            if (copyModel!=null)
            {
                if (copyModel.m_momentList == null) { this.m_momentList = null; }
                else
                {
                    // Worked case: a current list [A, B] and a source list [B2, C], where B2 has
                    // B's id, give [B updated from B2, C], and A is dropped.
                    List<GMMoment_Model> __momentListResult = new List<GMMoment_Model>(copyModel.m_momentList.Count);
                    foreach (GMMoment_Model __momentNewModel in copyModel.m_momentList)
                    {
                        // Moments are matched by id, so a moment that already exists keeps its
                        // instance and is updated in place. New ids take the source instance, and
                        // moments missing from the source are dropped. A null current list is
                        // treated as empty.
                        GMMoment_Model __momentExistingModel = this.m_momentList == null ? null : this.m_momentList.Find((GMMoment_Model _model) => _model.id == __momentNewModel.id);
                        if (__momentExistingModel != null) { __momentExistingModel.OverwriteWithModel(__momentNewModel, _changeList); __momentListResult.Add(__momentExistingModel); }
                        else
                        {
                                __momentListResult.Add(__momentNewModel);
                        }
                    }
                    this.m_momentList = __momentListResult;
                }
                // The list change is recorded every time the source is a timeline, whether or not
                // any moment differed.
                _changeList.Add(new ModelPropertyChange(this, @"momentList"));
            }
        }
        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> result = base.AllSubMVCModels();
            // Each moment is followed by its own descendants, so the result is depth first in list
            // order.
            if (m_momentList!=null) foreach(GMMoment_Model mv in m_momentList) { if (mv!=null) result.Add(mv); if (mv!=null) result.AddRange(mv.AllSubMVCModels());}
            return result;
        }
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMTimeline_Controller));
        }
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMTimeline_View));
        }
        internal override void DeleteMVCObjectReferences()
        {
        // Deleting the timeline deletes each of its moments before the base class runs.
        if (m_momentList!=null) foreach(GMMoment_Model mv in m_momentList) { if (mv!=null) mv.Delete(); }
            base.DeleteMVCObjectReferences();
        }
        internal override void DestroyMVCObjectReferences()
        {
        // Iterates over a snapshot of the list, so the loop is not broken if destroying a moment
        // changes m_momentList.
        if (m_momentList!=null) foreach(GMMoment_Model mv in new List<GMMoment_Model>(m_momentList)) { if (mv!=null) mv.Destroy(); }
            base.DestroyMVCObjectReferences();
        }
        internal override void DisposeMVCObjectReferences()
        {
        if (m_momentList!=null) foreach(GMMoment_Model mv in new List<GMMoment_Model>(m_momentList)) { if (mv!=null) mv.Dispose(); }
            base.DisposeMVCObjectReferences();
        }
        protected override List<string> CollectionsWithDeltaChanges(string _configName)
        {
            List<string> result = new List<string>();
            // Reports momentList as changed when the list helper finds delta changes for it under
            // the named config.
            if (this.ListHasDeltaChanges(this.momentList, _configName)) { result.Add("momentList"); }
            return result;
        }
        internal override void PushConfig_Collections(string _configName)
        {
            ConfigDelta __delta;
            // When a delta exists for the config, the list changes stored in it are replayed onto
            // momentList before the base pushes the other collections.
            if (ConfigDeltas.TryGetValue(_configName, out __delta))
            {
                __delta.RestoreListChanges(momentList, "momentList");
            }
            base.PushConfig_Collections(_configName);
        }
        internal override void PopConfig_Collections()
        {
            // With an empty stack, nothing is recorded and the base is not called.
            if (ConfigStack.Count == 0)
                return;
            // The top delta is popped only so that the current list changes can be recorded into
            // it, and it is pushed straight back, so the stack keeps its depth.
            ConfigDelta __delta = ConfigStack.Pop();
            __delta.EnumerateListChanges(momentList, "momentList");
            ConfigStack.Push(__delta);
            	base.PopConfig_Collections();
        }
        protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
        {
            // Runs the reflected method on each non-null moment, reading the list through the
            // config-aware property.
            if (momentList!=null) foreach(GMMoment_Model mv in momentList) { if (mv!=null) _method.Invoke(mv, _params); }
        }
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (momentList!=null) foreach(GMMoment_Model mv in momentList) { if (mv!=null) mv.AbsorbConfigDeltas(_configDeltas); }
        }
        protected override bool CheckSubMVCDirty()
        {
            // Stops at the first dirty moment. The base is consulted only when no moment is dirty.
            if (m_momentList != null) foreach(GMMoment_Model mv in m_momentList) { if (mv != null && mv.CheckDirty()) return true;}
            return base.CheckSubMVCDirty();
        }
        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_momentList != null) foreach(GMMoment_Model mv in m_momentList) { if (mv != null) mv.SetDirty(_dirty);}
            base.SetSubMVCDirty(_dirty);
        }
        public override void RegisterSubMVCModels()
        {
            // Each moment is registered before its sub models, and then the base registers its
            // own.
            if (m_momentList != null) foreach(GMMoment_Model mv in m_momentList)
            { if (mv != null)
                {
                    ModelManager.RegisterObject(mv);
                    mv.RegisterSubMVCModels();
                }
            }
            base.RegisterSubMVCModels();
        }
        internal override void ReregisterSubMVCModels()
        {
            if (m_momentList != null) foreach(GMMoment_Model mv in m_momentList)
            { if (mv != null)
                {
                    ModelManager.ReregisterObject(mv);
                    mv.ReregisterSubMVCModels();
                }
            }
            base.ReregisterSubMVCModels();
        }
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (momentList!=null) foreach(GMMoment_Model mv in momentList) { if (mv!=null) mv.ClearConfigDelta(_config); }
            base.ClearSubMVCConfigDeltas(_config);
        }
        public override void Finalise()
        {
            if (m_momentList!=null) foreach(GMMoment_Model mv in m_momentList) { if (mv!=null) mv.Finalise(); }
            base.Finalise();
        }
        public override void FixDeprecatedValues()
        {
            // Conversion runs only when both legacy keys exist in the extension data. Otherwise
            // the existing momentList is kept.
            if (HasExtensionData("moments") && HasExtensionData("descriptions"))
            {
                OriginalFormat __original = ParseExtensionData(typeof(OriginalFormat), GetType()) as OriginalFormat;
                momentList = new List<GMMoment_Model>();
                // Builds one moment per entry of moments and takes the event at the same index, so
                // eventList needs at least as many entries. For example, moments [0, 10] with two
                // events give two moments at times 0 and 10.
                for (int i = 0; i < __original.moments.Count; i++)
                {
                    GMMoment_Model __moment = IDE.ModelManager.CreateObject<GMMoment_Model>("GMMoment");
                    __moment.moment = __original.moments[i];
                    __moment.evnt = __original.eventList[i];
                    momentList.Add(__moment);
                    // The legacy event and its sub models are registered with the IDE's model
                    // manager as each moment is built.
                    IDE.ModelManager.RegisterObject(__moment.evnt);
                    __moment.evnt.RegisterSubMVCModels();
                }
            }
            // Runs in every case, so momentList and each moment's event are dereferenced here.
            // Every event ends up owned by this timeline's id.
            foreach (var moment in momentList)
            {
                if (moment.evnt.m_owner != id)
                {
                    moment.evnt.m_owner = id; //quick fix for legacy serialisation (issues only arose when duplicating MVC objects).
                }
            }
            base.FixDeprecatedValues();
        }
        public new GMTimeline_Model Clone()
        {
            return (GMTimeline_Model)base.Clone();
        }
    }
}
