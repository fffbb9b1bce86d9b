using System;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// This is the View component of the GMClipMask_Mask track.  Anything of this track that must be drawn to the UI
	/// belongs in this class.
	/// </summary>
	public class GMClipMask_Mask_View : GMGroupTrack_View
	{
		/// <summary>
		/// This is a read-only mirror of the mask model. Edits go through the controller.
		/// </summary>
		private GMClipMask_Mask_Model objectModel { get { return m_pObject as GMClipMask_Mask_Model; } }

		internal override Type ModelType { get { return typeof(GMClipMask_Mask_Model); } }

		/// <summary>
		/// The parent type.
		/// </summary>
		new public Type parentType{ get { return typeof(GMGroupTrack_View); } }

		/// <summary>
		/// The parent track.
		/// </summary>
		new public GMGroupTrack_View parent{ get { return this; } }

		/// <summary>
		/// This determines if this track has it's own canvas element.
		/// </summary>
		public bool hasCanvasElement { get { return objectModel.hasCanvasElement; } }
		/// <summary>
		/// This determines if the keyframes of this track should be persistant, regardless of which keyframe is selected.
		/// </summary>
		public bool isCanvasElementPersistent { get { return objectModel.isCanvasElementPersistent; } }
		
		/// <summary>
		/// The view keeps only the model, and every property reads through it.
		/// </summary>
		public GMClipMask_Mask_View(GMClipMask_Mask_Model _model) : base(_model) {}

		public GMClipMask_Mask_View Clone() { return (GMClipMask_Mask_View)base.Clone(); }
	}
}
