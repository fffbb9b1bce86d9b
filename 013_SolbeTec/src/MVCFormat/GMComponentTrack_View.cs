/*
 * View for component tracks that reads through m_pObject as a GMComponentTrack_Model. It offers a
 * typed Clone and a parent accessor that returns itself as a GMBaseTrack_View.
 */
using System;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat
{
    public class GMComponentTrack_View : GMBaseTrack_View
    {
        private GMComponentTrack_Model objectModel => m_pObject as GMComponentTrack_Model;
        internal override Type ModelType { get => typeof(GMComponentTrack_Model); }

        #region Getters

        public Type parentType { get => typeof(GMBaseTrack_View); }
        public GMBaseTrack_View parent { get => this; }
        #endregion

        #region Constructors

        public GMComponentTrack_View(GMComponentTrack_Model _model) : base(_model) { }
        #endregion

        #region Copy / Clone / Synchronize

        /// <summary>
        /// The cast throws InvalidCastException if base.Clone yields something that is not a
        /// GMComponentTrack_View.
        /// </summary>
        public new GMComponentTrack_View Clone()
        {
            return (GMComponentTrack_View)base.Clone();
        }
        #endregion
    }
}
