using System;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// This is the View component of the GMClipMaskTrack track.  Anything of this track that must be drawn to the UI
	/// belongs in this class.
	/// </summary>
	public class GMClipMaskTrack_View : GMComponentTrack_View
	{
		/// <summary>
		/// This is a read-only mirror of the model. The view has no setters, so edits go through
		/// the controller.
		/// </summary>
		private GMClipMaskTrack_Model objectModel { get { return m_pObject as GMClipMaskTrack_Model; } }

		internal override Type ModelType { get { return typeof(GMClipMaskTrack_Model); } }

		/// <summary>
		/// The parent type.
		/// </summary>
		new public Type parentType{ get { return typeof(GMComponentTrack_View); } }

		/// <summary>
		/// The parent track.
		/// </summary>
		new public GMComponentTrack_View parent{ get { return this; } }

		/// <summary>
		/// This allows sub tracks to be added under the clip mask.
		/// </summary>
		public bool allowChildren { get { return objectModel.allowChildren; } }
		/// <summary>
		/// This determines if this track has it's own canvas element.
		/// </summary>
		public bool hasCanvasElement { get { return objectModel.hasCanvasElement; } }
		/// <summary>
		/// Used in conjunction with hasCanvasElement.  This determines if the canvas element is currently active or not.
		/// </summary>
		public bool isCanvasElementActive { get { return objectModel.isCanvasElementActive; } }
		/// <summary>
		/// This determines if the keyframes of this track should be persistant, regardless of which keyframe is selected.
		/// </summary>
		public bool isCanvasElementPersistent { get { return objectModel.isCanvasElementPersistent; } }
		
		/// <summary>
		/// The view holds the model only, and every property reads through to it.
		/// </summary>
		public GMClipMaskTrack_View(GMClipMaskTrack_Model _model) : base(_model) {}

		public GMClipMaskTrack_View Clone() { return (GMClipMaskTrack_View)base.Clone(); }
	}
}
