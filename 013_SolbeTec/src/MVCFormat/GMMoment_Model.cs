/*
 * Holds one timed event of a timeline: an integer moment and one owned GMEvent_Model. Both
 * properties read and write through the config property helpers, so each value can differ per
 * config, and each setter raises a change only when the value really changes. The event is treated
 * as a child. Copying, overwriting, registration, dirty tracking, config deltas, deletion,
 * destruction, disposal and finalisation are each passed on to it alongside the base class. The
 * controller and view are created on first access and cached in m_controller and m_view.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMMoment_Model : GMResource_Model
    {
        /// <summary>
        /// Describes a legacy serialised shape of a moment, holding only a description string.
        /// </summary>
        [DataContract]
        internal class OriginalFormat
        {
            [DataMember]
            internal string description
            {
                get;
                set;
            }
        }

        private Int32 m_moment;
        private GMEvent_Model m_evnt;
        
        public GMMoment_Controller controller
        {
            // Built on first use by CreateController and reused afterwards.
            get { if (m_controller==null) CreateController(); return m_controller as GMMoment_Controller; }
        }
        public GMMoment_View view
        {
            get { if (m_view==null) CreateView(); return m_view as GMMoment_View; }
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
        /// the time, on the timeline, this event happens.
        /// </summary>
        [DataMember]
        public Int32 moment
        {
            get { return (Int32)GetConfigProperty("moment", m_moment); }
            // Locked or deleted models ignore writes, and an equal value returns early so no
            // change event fires. Otherwise SetConfigProperty stores the value and OnChange is
            // raised for moment.
            set { if (m_locked) return; if ((m_deleted)) return; if (ComparePropertyValue(value, this.moment)) return;  this.SetConfigProperty( "moment", value, ref m_moment); Throw_OnChange("moment");}
        }

        /// <summary>
        /// an individual event that occurs in a particular step
        /// </summary>
        [DataMember]
        public GMEvent_Model evnt
        {
            get { return (GMEvent_Model)GetConfigProperty("evnt", m_evnt); }
            set { if (m_locked) return; if ((m_deleted)) return; if (ComparePropertyValue(value, this.evnt)) return;  this.SetConfigProperty( "evnt", value, ref m_evnt); Throw_OnChange("evnt");}
        }
        public GMMoment_Model() :base()
        {
            m_modelName = @"GMMoment";
            m_mvcversion = LatestMVCVersion;
        }
        public GMMoment_Model(Guid _id, ModelManager _pModelManager)
            :base(_id, _pModelManager)
        {
            m_modelName = @"GMMoment";
            m_mvcversion = LatestMVCVersion;
        }

        /// <summary>
        /// Clone constructor. It sets only the model name here, while the other two constructors
        /// also set m_mvcversion.
        /// </summary>
        public GMMoment_Model(Guid _id, ModelManager _pModelManager, GMMoment_Model _cloneModel)
            :base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = @"GMMoment";
        }
        internal static MVCVersion LatestMVCVersion
        {
            get { return MVCVersion.Parse("1.0"); }
        }
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            // Base fields are copied first. When the source is not a GMMoment_Model, only that
            // base part is copied.
            base.Copy(_copyModel, _sendEvents);
            var copyModel = _copyModel as GMMoment_Model;
            if (copyModel!=null)
            {
                // Compares the backing fields directly, bypassing any config value. An event is
                // raised only when _sendEvents is true and the value differed; for example,
                // copying moment 30 over 30 raises nothing.
                if (this.m_moment != copyModel.m_moment)
                {
                    this.m_moment = copyModel.m_moment;
                    if (_sendEvents) Throw_OnChange(@"moment");
                }
                // This is a reference comparison. The copy gets its own clone of the event, so the
                // two moments never share one event model. If the source has no event the copy's
                // event is cleared.
                if (this.m_evnt != copyModel.m_evnt)
                {
                    this.m_evnt = copyModel.m_evnt != null ? copyModel.m_evnt.Clone() : null;
                    if (_sendEvents) Throw_OnChange(@"evnt");
                }
            }
        }
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            // Unlike Copy, the event instance from the source is taken as it is rather than
            // cloned. Each change is added to _changeList instead of being raised.
            base.OverwriteWithModel(_copyModel, _changeList);
            var copyModel = _copyModel as GMMoment_Model;
            if (copyModel!=null)
            {if (this.m_moment != copyModel.m_moment)
                {
                    this.m_moment = copyModel.m_moment;
                    _changeList.Add(new ModelPropertyChange(this, @"moment"));
                }
                if (this.m_evnt != copyModel.m_evnt)
                {
                    this.m_evnt = copyModel.m_evnt;
                    _changeList.Add(new ModelPropertyChange(this, @"evnt"));
                }
            }
        }
        public override List<ModelBase> AllSubMVCModels()
        {
            List<ModelBase> result = base.AllSubMVCModels();
            // The event is added first and then all its descendants, so a parent always comes
            // before its children in the list.
            if (m_evnt!=null) result.Add(m_evnt);if (m_evnt!=null) result.AddRange(m_evnt.AllSubMVCModels());
            return result;
        }
        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMMoment_Controller));
        }
        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMMoment_View));
        }
        internal override void DeleteMVCObjectReferences()
        {
        // The owned event is deleted before the base runs, so deleting a moment also deletes its
        // event.
        if (m_evnt!=null) m_evnt.Delete();
            base.DeleteMVCObjectReferences();
        }
        internal override void DestroyMVCObjectReferences()
        {
        if (m_evnt!=null) m_evnt.Destroy();
            base.DestroyMVCObjectReferences();
        }
        internal override void DisposeMVCObjectReferences()
        {
        if (m_evnt!=null) m_evnt.Dispose();
            base.DisposeMVCObjectReferences();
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
            // Invokes the given reflected method on the event so that config operations reach it
            // too. Nothing happens when there is no event.
            if (evnt!=null) _method.Invoke(evnt, _params);
        }
        protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
        {
            if (evnt!=null) evnt.AbsorbConfigDeltas(_configDeltas);
        }
        protected override bool CheckSubMVCDirty()
        {
            // A dirty event makes the moment count as dirty. The base is asked only when the event
            // is clean or absent.
            if (m_evnt != null && m_evnt.CheckDirty()) return true;
            return base.CheckSubMVCDirty();
        }
        protected override void SetSubMVCDirty(bool _dirty)
        {
            if (m_evnt != null) m_evnt.SetDirty(_dirty);
            base.SetSubMVCDirty(_dirty);
        }
        public override void RegisterSubMVCModels()
        {
            if (m_evnt != null)
            {
                // The event is registered with the model manager before its own children are
                // registered. The base class then registers the rest.
                ModelManager.RegisterObject(m_evnt);
                m_evnt.RegisterSubMVCModels();
            }
            base.RegisterSubMVCModels();
        }
        internal override void ReregisterSubMVCModels()
        {
            if (m_evnt != null)
            {
                ModelManager.ReregisterObject(m_evnt);
                m_evnt.ReregisterSubMVCModels();
            }
            base.ReregisterSubMVCModels();
        }
        protected override void ClearSubMVCConfigDeltas(string _config)
        {
            if (evnt!=null) evnt.ClearConfigDelta(_config);
            base.ClearSubMVCConfigDeltas(_config);
        }
        public override void Finalise()
        {
            // Finalises the event before the moment itself.
            if (m_evnt!=null) m_evnt.Finalise();
            base.Finalise();
        }
        public new GMMoment_Model Clone()
        {
            return (GMMoment_Model)base.Clone();
        }
    }
}
