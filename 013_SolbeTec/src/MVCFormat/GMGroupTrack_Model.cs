/*
 * Model for group tracks: it extends the component track model with two stored flags,
 * hasCanvasElement and isCanvasElementPersistent. New instances get version 1.1, the name "group"
 * and the ChildrenShouldIgnoreOrigin trait. Copy and OverwriteWithModel first run the base step,
 * then take each flag that differs from the source; Copy can raise change events, while
 * OverwriteWithModel records ModelPropertyChange entries for the caller. After Copy, the track and
 * its keyframe store are passed to GMTracks.PostCloneBaseTrack, and the canvas and dope sheet
 * hooks return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat
{
    [DataContract, KnownType("SerializationTypes")]
    public class GMGroupTrack_Model : GMComponentTrack_Model
    {
        /// <summary>
        /// Hides the component track's 1.0 value, so the first two constructors here stamp "1.1".
        /// </summary>
        internal static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.1");

        #region Getters

        public GMGroupTrack_Controller controller
        {
            get { if (m_controller == null) { CreateController(); } return m_controller as GMGroupTrack_Controller; }
        }
        public GMGroupTrack_View view
        {
            get { if (m_view == null) { CreateView(); } return m_view as GMGroupTrack_View; }
        }
        public Type parentType { get => typeof(GMComponentTrack_Model); }
        public GMComponentTrack_Model parent { get => this; }
        #endregion

        #region Variables
        /// <summary>
        /// Written by the setters and by Copy and OverwriteWithModel; the property getters never
        /// read them.
        /// </summary>
        private bool m_hasCanvasElement;
        private bool m_isCanvasElementPersistent;

        /// <summary>
        /// Serialized through the property, so the getter's constant true is what gets written,
        /// whatever the field holds.
        /// </summary>
        [DataMember]
        public override bool hasCanvasElement
        {
            get => true;
            // Returns early when locked, deleted, or when ComparePropertyValue judges the value
            // equal to the getter's result, which is always true. Otherwise the value goes through
            // SetConfigProperty into the field and a change event is raised.
            set { if (m_locked || m_deleted || ComparePropertyValue(value, hasCanvasElement)) return; this.SetConfigProperty("hasCanvasElement", value, ref m_hasCanvasElement); Throw_OnChange("hasCanvasElement"); }
        }


        [DataMember]
        public override bool isCanvasElementPersistent
        {
            get => true;
            // Same guards as hasCanvasElement, compared against this getter's constant true.
            set { if (m_locked || m_deleted || ComparePropertyValue(value, isCanvasElementPersistent)) return; this.SetConfigProperty("isCanvasElementPersistent", value, ref m_isCanvasElementPersistent); Throw_OnChange("isCanvasElementPersistent"); }
        }


        #endregion

        #region Constructors

        public GMGroupTrack_Model()
        {
            m_modelName = "GMGroupTrack";
            m_mvcversion = LatestMVCVersion;

            // Set through the properties after the model name and version; the clone constructor
            // does not assign these.
            name = "group";
            traits = eTrackTraits.ChildrenShouldIgnoreOrigin;
        }

        public GMGroupTrack_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
        {
            m_modelName = "GMGroupTrack";
            m_mvcversion = LatestMVCVersion;

            name = "group";
            traits = eTrackTraits.ChildrenShouldIgnoreOrigin;
        }

        /// <summary>
        /// Clone constructor: sets only the model name, so version, name and traits are not
        /// assigned here.
        /// </summary>
        public GMGroupTrack_Model(Guid _id, ModelManager _pModelManager, GMGroupTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
        {
            m_modelName = "GMGroupTrack";
        }
        #endregion

        #region Copy / Clone

        /// <summary>
        /// Compares the raw fields, not the property values, so a stored difference is copied even
        /// though both getters read true. Example: this field is false and the source field is
        /// true, so the field becomes true and, with _sendEvents, one "hasCanvasElement" event
        /// fires.
        /// </summary>
        public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
        {
            base.Copy(_copyModel, _sendEvents);

            GMGroupTrack_Model copyModel = _copyModel as GMGroupTrack_Model;
            if (copyModel != null)
            {
                if (m_hasCanvasElement != copyModel.m_hasCanvasElement) { m_hasCanvasElement = copyModel.m_hasCanvasElement;  if (_sendEvents) { Throw_OnChange("hasCanvasElement"); } }
                if (m_isCanvasElementPersistent != copyModel.m_isCanvasElementPersistent) { m_isCanvasElementPersistent = copyModel.m_isCanvasElementPersistent;  if (_sendEvents) { Throw_OnChange("isCanvasElementPersistent"); } }
            }

            // Runs whether or not the source was a GMGroupTrack_Model, after both flags are
            // settled. getKeyframeStore is not overridden in this class.
            GMTracks.PostCloneBaseTrack(this, this.getKeyframeStore());
        }

        /// <summary>
        /// Uses the same field comparison as Copy but raises no events; each changed flag adds one
        /// ModelPropertyChange to _changeList, which must not be null when a flag differs.
        /// </summary>
        internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
        {
            base.OverwriteWithModel(_copyModel, _changeList);

            GMGroupTrack_Model copyModel = _copyModel as GMGroupTrack_Model;
            if (copyModel != null)
            {
                if (m_hasCanvasElement != copyModel.m_hasCanvasElement) { m_hasCanvasElement = copyModel.m_hasCanvasElement; _changeList.Add(new ModelPropertyChange(this, "hasCanvasElement")); }
                if (m_isCanvasElementPersistent != copyModel.m_isCanvasElementPersistent) { m_isCanvasElementPersistent = copyModel.m_isCanvasElementPersistent; _changeList.Add(new ModelPropertyChange(this, "isCanvasElementPersistent")); }
            }
        }

        public GMGroupTrack_Model Clone()
        {
            return (GMGroupTrack_Model)base.Clone();
        }

        public override List<ModelBase> AllSubMVCModels()
        {
            return base.AllSubMVCModels();
        }

        protected override void CreateController()
        {
            m_controller = CreateAccess(typeof(GMGroupTrack_Controller));
        }

        protected override void CreateView()
        {
            m_view = CreateAccess(typeof(GMGroupTrack_View));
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

        #region Serialization

        /// <summary>
        /// "new" hides the component track's list, so the KnownType attribute on this class
        /// resolves to this method, which lists the clip mask mask and subject models.
        /// </summary>
        public static new IEnumerable<Type> SerializationTypes()
        {
            return new List<Type>
            {
                typeof(GMClipMask_Mask_Model),
                typeof(GMClipMask_Subject_Model),
            };
        }
        #endregion

        #region Keyframe Model overrides

        /// <summary>
        /// Returns null, so group tracks produce no canvas item or dope sheet key for any keyframe.
        /// </summary>
        public override CanvasItem getCanvasItem(SequenceCanvas canvas, IKeyframe keyframe) { return null; }
        public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe) { return null; }
        #endregion
    }
}
