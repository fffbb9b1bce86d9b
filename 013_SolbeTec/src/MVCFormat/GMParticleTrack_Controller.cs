/*
 * Controller for particle tracks, listed by the inspector under "GMParticleTrack", that exposes
 * the hasCanvasElement flag and the GuidKeyframe store of its model. Setters are ignored while the
 * model is locked; otherwise they hand the value to the model, which applies its own checks. Every
 * keyframe method is a one-line pass-through to GMParticleTrack_Model, so the controller holds no
 * keyframe state of its own.
 */
using System;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat
{
    [Inspectable("GMParticleTrack", null, 7200, IsLocalised = false)]
    public class GMParticleTrack_Controller : GMResourceTrack_Controller
    {
        /// <summary>
        /// Null when m_pObject is not a GMParticleTrack_Model, and every member below then throws
        /// NullReferenceException.
        /// </summary>
        private GMParticleTrack_Model objectModel => m_pObject as GMParticleTrack_Model;
        internal override Type ModelType { get => typeof(GMParticleTrack_Model); }

        #region Getters

        public GMParticleTrack_View view { get => (m_pObject.view as GMParticleTrack_View); }
        public Type parentType { get => typeof(GMResourceTrack_Controller); }
        public GMResourceTrack_Controller parent { get => this; }
        #endregion

        #region Inspectable Properties

        [Inspectable("hasCanvasElement", "Inspector_Tooltip_hasCanvasElement", 7229, IsLocalised = false)]
        public bool hasCanvasElement
        {
            get => objectModel.hasCanvasElement;
            set { if (objectModel.locked) return; objectModel.hasCanvasElement = value; }
        }

        [Inspectable("keyframes", "Inspector_Tooltip_keyframes", 7239, IsLocalised = false)]
        public KeyframeStore<GuidKeyframe> keyframes
        {
            get => objectModel.keyframes;
            // Replaces the whole store object; individual keyframes are not merged.
            set { if (objectModel.locked) return; objectModel.keyframes = value; }
        }
        #endregion

        #region Constructors

        public GMParticleTrack_Controller(GMParticleTrack_Model _model) : base(_model) { }
        #endregion

        #region Copy / Clone

        public new GMParticleTrack_Controller Clone()
        {
            return (GMParticleTrack_Controller)base.Clone();
        }
        #endregion

        #region Keyframe Model implementation

        /// <summary>
        /// The model accepts only the exact GuidParticleSystemKeyframe type, and its canvas and
        /// dope sheet lookups return null.
        /// </summary>
        public override bool supportsKeyframe(Type _keyframeType) { return objectModel.supportsKeyframe(_keyframeType); }
        public override IKeyframeStore getKeyframeStore() { return objectModel.getKeyframeStore(); }
        public override IKeyframeStore createEmptyKeyframeStore() { return objectModel.createEmptyKeyframeStore(); }
        public override void setKeyframeStore(IKeyframeStore _store) { objectModel.setKeyframeStore(_store); }
        public override CanvasItem getCanvasItem(SequenceCanvas canvas, IKeyframe keyframe) { return objectModel.getCanvasItem(canvas, keyframe); }
        public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe) { return objectModel.getDopeSheetKey(dopesheet, keyframe); }
        #endregion
    }
}
