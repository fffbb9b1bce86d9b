/*
 * View for group tracks that exposes the two canvas flags read-only from the model held in
 * m_pObject. Both always read true, because the model getters return constants.
 */
using System;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat
{
    public class GMGroupTrack_View : GMComponentTrack_View
    {
        private GMGroupTrack_Model objectModel => m_pObject as GMGroupTrack_Model;
        internal override Type ModelType { get => typeof(GMGroupTrack_Model); }

        #region Getters

        public Type parentType { get => typeof(GMComponentTrack_View); }
        public GMComponentTrack_View parent { get => this; }
        #endregion

        #region Public Properties

        /// <summary>
        /// Throws NullReferenceException if m_pObject is not a GMGroupTrack_Model.
        /// </summary>
        public bool hasCanvasElement { get => objectModel.hasCanvasElement; }

        public bool isCanvasElementPersistent { get => objectModel.isCanvasElementPersistent; }

        #endregion

        #region Constructors

        public GMGroupTrack_View(GMGroupTrack_Model _model) : base(_model) { }
        #endregion

        #region Copy / Clone / Synchronize

        /// <summary>
        /// The cast throws if base.Clone yields something that is not a GMGroupTrack_View.
        /// </summary>
        public new GMGroupTrack_View Clone()
        {
            return (GMGroupTrack_View)base.Clone();
        }
        #endregion
    }
}
