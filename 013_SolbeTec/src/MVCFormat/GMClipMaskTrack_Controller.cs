using System;
using SolbeTec;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Inspector;
using Newtonsoft.Json;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// This is the controller for the GMClipMaskTrack track.
	/// This Controller covers all of the sub components of the Instance and ensures all parameters are updated.
	/// </summary>
	[InspectableAttribute("GMClipMaskTrack", null, 8276, IsLocalised = false)]
	public class GMClipMaskTrack_Controller : GMComponentTrack_Controller
	{
		/// <summary>
		/// This returns null if the bound object is not a GMClipMaskTrack_Model, and every member
		/// below would then throw.
		/// </summary>
		private GMClipMaskTrack_Model objectModel { get { return m_pObject as GMClipMaskTrack_Model; } }

		internal override Type ModelType { get { return typeof(GMClipMaskTrack_Model); } }

		/// <summary>
		/// The View model.
		/// </summary>
		new public GMClipMaskTrack_View view { get { return m_pObject.view as GMClipMaskTrack_View; } }

		/// <summary>
		/// The parent type.
		/// </summary>
		new public Type parentType{ get { return typeof(GMComponentTrack_Controller); } }

		/// <summary>
		/// The parent track.
		/// </summary>
		new public GMComponentTrack_Controller parent{ get { return this; } }

		/// <summary>
		/// This allows sub tracks to be added under the clip mask.
		/// </summary>
		[Inspectable("allowChildren", "Inspector_Tooltip_allowChildren", 8305, IsLocalised = false)]
		public bool allowChildren
		{
			get { return objectModel.allowChildren; }
			// Writes are dropped while the model is locked. The model setter checks the lock
			// again, and also checks deletion.
			set { if (!objectModel.locked) objectModel.allowChildren = value; }
		}
		/// <summary>
		/// This determines if this track has it's own canvas element.
		/// </summary>
		[Inspectable("hasCanvasElement", "Inspector_Tooltip_hasCanvasElement", 8315, IsLocalised = false)]
		public bool hasCanvasElement
		{
			get { return objectModel.hasCanvasElement; }
			set { if (!objectModel.locked) objectModel.hasCanvasElement = value; }
		}
		/// <summary>
		/// Used in conjunction with hasCanvasElement.  This determines if the canvas element is currently active or not.
		/// </summary>
		[Inspectable("isCanvasElementActive", "Inspector_Tooltip_isCanvasElementActive", 8325, IsLocalised = false)]
		public bool isCanvasElementActive
		{
			// This forwards the derived value, which is true only when both the mask and the
			// subject sub-tracks exist.
			get { return objectModel.isCanvasElementActive; }
			// The model compares against its derived value, so setting a value equal to the
			// current sub-track state does nothing.
			set { if (!objectModel.locked) objectModel.isCanvasElementActive = value; }
		}
		/// <summary>
		/// This determines if the keyframes of this track should be persistant, regardless of which keyframe is selected.
		/// </summary>
		[Inspectable("isCanvasElementPersistent", "Inspector_Tooltip_isCanvasElementPersistent", 8335, IsLocalised = false)]
		public bool isCanvasElementPersistent
		{
			get { return objectModel.isCanvasElementPersistent; }
			set { if (!objectModel.locked) objectModel.isCanvasElementPersistent = value; }
		}

		public GMClipMaskTrack_Controller(GMClipMaskTrack_Model _model) : base(_model) {}
		

		public GMClipMaskTrack_Controller Clone() { return (GMClipMaskTrack_Controller)base.Clone(); }

		public void setDefaultTracks() {
			// This rebuilds the model's sub-tracks, replacing any mask and subject already
			// present.
			objectModel.setDefaultTracks();
		}

		public GMBaseTrack_Controller getMaskTrack() {
			// This returns null when no sub-track is named "mask".
			return objectModel.getMaskTrack();
		}

		public GMBaseTrack_Controller getSubjectTrack() {
			return objectModel.getSubjectTrack();
		}


		/// <summary>
		/// Get the canvas item for a canvas
		/// </summary>
		/// <param name="canvas">Canvas.</param>
		public override CanvasItem getCanvasItem(SequenceCanvas canvas, IKeyframe keyframe)
		{
			// This forwards to the model, which always returns null for this track.
			return objectModel.getCanvasItem(canvas, keyframe);
		}

		/// <summary>
		/// Gets the dope sheet key for a dope sheet
		/// </summary>
		public override SolbeTec.SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe)
		{
			// This forwards to the model, which always returns null.
			return objectModel.getDopeSheetKey(dopesheet, keyframe);
		}
	}
}
