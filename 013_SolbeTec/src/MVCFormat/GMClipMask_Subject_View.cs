using System;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// This is the View component of the GMClipMask_Subject track.  Anything of this track that must be drawn to the UI
	/// belongs in this class.
	/// </summary>
	public class GMClipMask_Subject_View : GMGroupTrack_View
	{
		/// <summary>
		/// This is a read-only mirror of the subject model. Edits go through the controller.
		/// </summary>
		private GMClipMask_Subject_Model objectModel { get { return m_pObject as GMClipMask_Subject_Model; } }

		internal override Type ModelType { get { return typeof(GMClipMask_Subject_Model); } }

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
		public GMClipMask_Subject_View(GMClipMask_Subject_Model _model) : base(_model) {}

		public GMClipMask_Subject_View Clone() { return (GMClipMask_Subject_View)base.Clone(); }
	}
}
