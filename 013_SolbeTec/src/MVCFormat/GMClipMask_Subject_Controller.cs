using System;
using SolbeTec;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Inspector;
using Newtonsoft.Json;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// This is the controller for the GMClipMask_Subject track.
	/// This Controller covers all of the sub components of the Instance and ensures all parameters are updated.
	/// </summary>
	[InspectableAttribute("GMClipMask_Subject", null, 9039, IsLocalised = false)]
	public class GMClipMask_Subject_Controller : GMGroupTrack_Controller
	{
		/// <summary>
		/// This is null if the bound object is not a subject model, and the members below would
		/// then throw.
		/// </summary>
		private GMClipMask_Subject_Model objectModel { get { return m_pObject as GMClipMask_Subject_Model; } }

		internal override Type ModelType { get { return typeof(GMClipMask_Subject_Model); } }

		/// <summary>
		/// The View model.
		/// </summary>
		new public GMClipMask_Subject_View view { get { return m_pObject.view as GMClipMask_Subject_View; } }

		/// <summary>
		/// The parent type.
		/// </summary>
		new public Type parentType{ get { return typeof(GMGroupTrack_Controller); } }

		/// <summary>
		/// The parent track.
		/// </summary>
		new public GMGroupTrack_Controller parent{ get { return this; } }

		/// <summary>
		/// This determines if this track has it's own canvas element.
		/// </summary>
		[Inspectable("hasCanvasElement", "Inspector_Tooltip_hasCanvasElement", 9068, IsLocalised = false)]
		public bool hasCanvasElement
		{
			get { return objectModel.hasCanvasElement; }
			// Writes are ignored while locked. Setting true is a no-op because the model getter is
			// constant.
			set { if (!objectModel.locked) objectModel.hasCanvasElement = value; }
		}
		/// <summary>
		/// This determines if the keyframes of this track should be persistant, regardless of which keyframe is selected.
		/// </summary>
		[Inspectable("isCanvasElementPersistent", "Inspector_Tooltip_isCanvasElementPersistent", 9078, IsLocalised = false)]
		public bool isCanvasElementPersistent
		{
			get { return objectModel.isCanvasElementPersistent; }
			// Writes are ignored while locked. The model reads always report true.
			set { if (!objectModel.locked) objectModel.isCanvasElementPersistent = value; }
		}

		public GMClipMask_Subject_Controller(GMClipMask_Subject_Model _model) : base(_model) {}
		

		public GMClipMask_Subject_Controller Clone() { return (GMClipMask_Subject_Controller)base.Clone(); }


		/// <summary>
		/// Get the canvas item for a canvas
		/// </summary>
		/// <param name="canvas">Canvas.</param>
		public override CanvasItem getCanvasItem(SequenceCanvas canvas, IKeyframe keyframe)
		{
			// This forwards to the model, which always returns null.
			return objectModel.getCanvasItem(canvas, keyframe);
		}

		/// <summary>
		/// Gets the dope sheet key for a dope sheet
		/// </summary>
		public override SolbeTec.SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe)
		{
			return objectModel.getDopeSheetKey(dopesheet, keyframe);
		}
	}
}
