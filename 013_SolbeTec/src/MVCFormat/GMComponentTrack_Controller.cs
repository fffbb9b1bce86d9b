/*
 * Controller for component tracks, listed by the inspector under "GMComponentTrack", that gives
 * typed access to the model held in m_pObject and to that model's view.
 */
using System;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat
{
    [Inspectable("GMComponentTrack", null, 7513, IsLocalised = false)]
    public class GMComponentTrack_Controller : GMBaseTrack_Controller
    {
        /// <summary>
        /// Uses an "as" cast, so it is null when m_pObject is not a GMComponentTrack_Model.
        /// </summary>
        private GMComponentTrack_Model objectModel => m_pObject as GMComponentTrack_Model;
        internal override Type ModelType { get => typeof(GMComponentTrack_Model); }

        #region Getters

        public GMComponentTrack_View view { get => (m_pObject.view as GMComponentTrack_View); }
        public Type parentType { get => typeof(GMBaseTrack_Controller); }
        public GMBaseTrack_Controller parent { get => this; }
        #endregion

        #region Constructors

        public GMComponentTrack_Controller(GMComponentTrack_Model _model) : base(_model) { }
        #endregion

        #region Copy / Clone

        /// <summary>
        /// Hides the base Clone and casts its result; the cast throws if base.Clone returns an
        /// object that is not a GMComponentTrack_Controller.
        /// </summary>
        public new GMComponentTrack_Controller Clone()
        {
            return (GMComponentTrack_Controller)base.Clone();
        }
        #endregion
    }
}
