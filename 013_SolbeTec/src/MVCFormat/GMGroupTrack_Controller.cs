/*
 * Controller for group tracks, listed by the inspector under "GMGroupTrack", that adds two
 * inspectable flags and forwards canvas and dope sheet lookups to the group model. Writes to the
 * flags are dropped while the model is locked; otherwise they go to the model setters, which carry
 * their own lock, deleted and equality checks. Reads come from the model getters, which always
 * return true.
 */
using System;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVCFormat
{
    [Inspectable("GMGroupTrack", null, 7836, IsLocalised = false)]
    public class GMGroupTrack_Controller : GMComponentTrack_Controller
    {
        private GMGroupTrack_Model objectModel => m_pObject as GMGroupTrack_Model;
        internal override Type ModelType { get => typeof(GMGroupTrack_Model); }

        #region Getters

        public GMGroupTrack_View view { get => (m_pObject.view as GMGroupTrack_View); }
        public Type parentType { get => typeof(GMComponentTrack_Controller); }
        public GMComponentTrack_Controller parent { get => this; }
        #endregion

        #region Inspectable Properties

        [Inspectable("hasCanvasElement", "Inspector_Tooltip_hasCanvasElement", 7865, IsLocalised = false)]
        public bool hasCanvasElement
        {
            // Throws NullReferenceException if m_pObject is not a GMGroupTrack_Model, since
            // objectModel is then null.
            get => objectModel.hasCanvasElement;
            // Checks the lock here as well as in the model, so a locked model's setter is never
            // called.
            set { if (objectModel.locked) return; objectModel.hasCanvasElement = value; }
        }

        [Inspectable("isCanvasElementPersistent", "Inspector_Tooltip_isCanvasElementPersistent", 7875, IsLocalised = false)]
        public bool isCanvasElementPersistent
        {
            get => objectModel.isCanvasElementPersistent;
            set { if (objectModel.locked) return; objectModel.isCanvasElementPersistent = value; }
        }
        #endregion

        #region Constructors

        public GMGroupTrack_Controller(GMGroupTrack_Model _model) : base(_model) { }
        #endregion

        #region Copy / Clone

        public new GMGroupTrack_Controller Clone()
        {
            return (GMGroupTrack_Controller)base.Clone();
        }
        #endregion
        #region Keyframe Model overrides

        /// <summary>
        /// Both lookups end in the model, which returns null for each, so group tracks yield no
        /// canvas item and no dope sheet key.
        /// </summary>
        public override CanvasItem getCanvasItem(SequenceCanvas canvas, IKeyframe keyframe) { return objectModel.getCanvasItem(canvas, keyframe); }
        public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe) { return objectModel.getDopeSheetKey(dopesheet, keyframe); }
        #endregion
    }
}
