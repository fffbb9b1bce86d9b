/*
 * Model for particle tracks: it holds a hasCanvasElement flag and a KeyframeStore of GuidKeyframe
 * values, and implements the keyframe-model methods against that store. New instances get version
 * 1.0, the name "GMParticleTrack" and an empty store, while the clone constructor sets only the
 * model name. Copy and OverwriteWithModel first run the base step, then carry over the flag and
 * the store when they differ; Copy fires events and OverwriteWithModel lists changes. Unlike the
 * component and group track models, this class declares no KnownType hook.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat
{
    [DataContract]
    public class GMParticleTrack_Model : GMResourceTrack_Model
    {
        internal static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");

        #region Getters

        public GMParticleTrack_Controller controller
        {
            get { if (m_controller == null) { CreateController(); } return m_controller as GMParticleTrack_Controller; }
        }
        public GMParticleTrack_View view
        {
            get { if (m_view == null) { CreateView(); } return m_view as GMParticleTrack_View; }
        }
        public Type parentType { get => typeof(GMResourceTrack_Model); }
        public GMResourceTrack_Model parent { get => this; }
        #endregion

        #region Variables
        private bool m_hasCanvasElement;
        /// <summary>
        /// Serialized through the property, whose getter returns true regardless of
        /// m_hasCanvasElement.
        /// </summary>
        [DataMember]
        public override bool hasCanvasElement
        {
            get => true;
            // Returns early when locked, deleted, or when ComparePropertyValue judges the value
            // equal to true, the getter's constant. Otherwise it stores the value through
            // SetConfigProperty and raises "hasCanvasElement".
            set { if (m_locked || m_deleted || ComparePropertyValue(value, hasCanvasElement)) return; this.SetConfigProperty("hasCanvasElement", value, ref m_hasCanvasElement); Throw_OnChange("hasCanvasElement"); }
        }

        private KeyframeStore<GuidKeyframe> m_keyframes;
        [DataMember]
        public KeyframeStore<GuidKeyframe> keyframes
        {
            // Reads through GetConfigProperty, passing the key "keyframes" together with the
            // backing field.
            get => (KeyframeStore<GuidKeyframe>)GetConfigProperty("keyframes", m_keyframes);
            // Has no equality check, so assigning the same store still goes through
            // SetConfigProperty and raises a change event. Locked or deleted models ignore the
            // write.
            set { if (m_locked || m_deleted) return; this.SetConfigProperty("keyframes", value, ref m_keyframes); Throw_OnChange("keyframes"); }
        }

        #endregion

        #region Constructors

        public GMParticleTrack_Model()
        {
            m_modelName = "GMParticleTrack";
            m_mvcversion = LatestMVCVersion;

            // Assigned through the property, so the new store passes through SetConfigProperty and
            // a change event is raised.
            keyframes = new KeyframeStore<GuidKeyframe>();
        }

        public GMParticleTrack_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMParticleTrack";
            m_mvcversion = LatestMVCVersion;

            keyframes = new KeyframeStore<GuidKeyframe>();
        }

        /// <summary>
        /// Clone constructor: sets only the model name and creates no keyframe store here.
        /// </summary>
        public GMParticleTrack_Model(Guid _id, ModelManager _pModelManager, GMParticleTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMParticleTrack";
        }
        #endregion

        #region Copy / Clone

        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            GMParticleTrack_Model copyModel = _copyModel as GMParticleTrack_Model;
            if (copyModel != null)
            {
                if (m_hasCanvasElement != copyModel.m_hasCanvasElement) { m_hasCanvasElement = copyModel.m_hasCanvasElement;  if (_sendEvents) { Throw_OnChange("hasCanvasElement"); } }
                // Compares store references. When they differ, a new KeyframeStore is built from
                // the source's store and assigned through the property, so the setter's lock check
                // and its own change event apply before the optional event here.
                if (m_keyframes != copyModel.m_keyframes) { this.keyframes = new KeyframeStore<GuidKeyframe>(copyModel.m_keyframes);  if (_sendEvents) { Throw_OnChange("keyframes"); } }
            }

            // Runs after both fields are settled, using the store returned by the getKeyframeStore
            // override below.
            GMTracks.PostCloneBaseTrack(this, this.getKeyframeStore());
        }

        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            GMParticleTrack_Model copyModel = _copyModel as GMParticleTrack_Model;
            if (copyModel != null)
            {
                if (m_hasCanvasElement != copyModel.m_hasCanvasElement) { m_hasCanvasElement = copyModel.m_hasCanvasElement; _changeList.Add(new ModelPropertyChange(this, "hasCanvasElement")); }
                // Unlike Copy, this assigns the source's store reference to the field directly, so
                // both models then hold the same store object. No setter checks or events run; the
                // change goes into _changeList instead.
                if (m_keyframes != copyModel.m_keyframes) { m_keyframes = copyModel.m_keyframes; _changeList.Add(new ModelPropertyChange(this, "keyframes")); }
            }
        }

        public GMParticleTrack_Model Clone()
        {
            return (GMParticleTrack_Model)base.Clone();
        }

        public override List<ModelBase> AllSubMVCModels()
        {
            return base.AllSubMVCModels();
        }

        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMParticleTrack_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMParticleTrack_View));
        }
        #endregion

        #region Destroy / Delete / Dispose

        internal override void DeleteMVCObjectReferences()
        {
            base.DeleteMVCObjectReferences();

        }
        internal override void DestroyMVCObjectReferences()
        {
            base.DestroyMVCObjectReferences();

        }
        internal override void DisposeMVCObjectReferences()
        {
            base.DisposeMVCObjectReferences();
        }
        #endregion

        #region Config Management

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
        #endregion

        #region Keyframe Model implementation

        /// <summary>
        /// Uses exact type equality: subclasses of GuidParticleSystemKeyframe are not accepted, and
        /// neither is GuidKeyframe itself.
        /// </summary>
        public override bool supportsKeyframe(Type _keyframeType) { return _keyframeType == typeof(GuidParticleSystemKeyframe); }
        public override IKeyframeStore getKeyframeStore() { return keyframes; }
        public override IKeyframeStore createEmptyKeyframeStore() { return new KeyframeStore<GuidKeyframe>(); }
        /// <summary>
        /// The cast throws InvalidCastException for any other store type. The write goes through
        /// the setter, so a locked or deleted model ignores it.
        /// </summary>
        public override void setKeyframeStore(IKeyframeStore _store) { keyframes = (KeyframeStore<GuidKeyframe>)_store; }
        /// <summary>
        /// Returns null, so particle keyframes yield no canvas item or dope sheet key from this
        /// model.
        /// </summary>
        public override CanvasItem getCanvasItem(SequenceCanvas canvas, IKeyframe keyframe) { return null; }
        public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe) { return null; }
        #endregion
    }
}
