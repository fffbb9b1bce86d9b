/*
 * View for particle tracks that exposes hasCanvasElement and the keyframe store of the model in
 * m_pObject as read-only properties.
 */
using System;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat
{
    public class GMParticleTrack_View : GMResourceTrack_View
    {
        private GMParticleTrack_Model objectModel => m_pObject as GMParticleTrack_Model;
        internal override Type ModelType { get => typeof(GMParticleTrack_Model); }

        #region Getters

        public Type parentType { get => typeof(GMResourceTrack_View); }
        public GMResourceTrack_View parent { get => this; }
        #endregion

        #region Public Properties

        /// <summary>
        /// Always true, since the model getter returns a constant. Throws NullReferenceException
        /// when m_pObject is not a GMParticleTrack_Model.
        /// </summary>
        public bool hasCanvasElement { get => objectModel.hasCanvasElement; }

        /// <summary>
        /// Returns whatever the model's GetConfigProperty lookup yields for "keyframes"; the view
        /// offers no setter.
        /// </summary>
        public KeyframeStore<GuidKeyframe> keyframes { get => objectModel.keyframes; }

        #endregion

        #region Constructors

        public GMParticleTrack_View(GMParticleTrack_Model _model) : base(_model) { }
        #endregion

        #region Copy / Clone / Synchronize

        public new GMParticleTrack_View Clone()
        {
            return (GMParticleTrack_View)base.Clone();
        }
        #endregion
    }
}
