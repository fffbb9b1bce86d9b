using System;
using SolbeTec.MVC;
using SolbeTec.Resources;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// The controller class for the object GMGlyph
	/// GMGlyph must not be declared partial
	/// </summary>
	[Inspectable("GMGlyph", null, 730, IsLocalised = false)]
	public class GMGlyph_Controller : ControllerBase
	{
		/// <summary>
		/// Reference to the model
		/// </summary>
		private GMGlyph_Model objectModel { get { return m_pObject as GMGlyph_Model; } }

		/// <summary>
		/// The type of this MVC's Model
		/// </summary>
		internal override Type ModelType { get { return typeof(GMGlyph_Model); } }

		/// <summary>
		/// Reference to the view
		/// </summary>
		public GMGlyph_View view { get { return m_pObject.view as GMGlyph_View; } }

		/// <summary>
		/// The parent controller type
		/// </summary>
		public Type parentType { get { return typeof(ControllerBase); } }
		
		/// <summary>
		/// The parent controller
		/// </summary>
		public ControllerBase parent { get { return this; } }
		
		[Inspectable("x", "Inspector_Tooltip_x", 759, IsLocalised = false)]
		public Int32 x
		{
			// Reads go straight to the model and still work while locked, so the inspector can
			// show locked glyphs.
			get { return objectModel.x; }
			// When the model is locked the write is silently dropped. No error is raised and the
			// getter keeps returning the old value. No range check is made, so negative widths or
			// heights are stored as given when unlocked.
			set { if (!objectModel.locked) { objectModel.x = value; } }
		}
		
		[Inspectable("y", "Inspector_Tooltip_y", 769, IsLocalised = false)]
		public Int32 y
		{
			get { return objectModel.y; }
			// Same lock rule as x: the write is ignored while the model is locked.
			set { if (!objectModel.locked) { objectModel.y = value; } }
		}
		
		[Inspectable("w", "Inspector_Tooltip_w", 779, IsLocalised = false)]
		public Int32 w
		{
			get { return objectModel.w; }
			set { if (!objectModel.locked) { objectModel.w = value; } }
		}
		
		[Inspectable("h", "Inspector_Tooltip_h", 789, IsLocalised = false)]
		public Int32 h
		{
			get { return objectModel.h; }
			set { if (!objectModel.locked) { objectModel.h = value; } }
		}
		
		[Inspectable("character", "Inspector_Tooltip_character", 799, IsLocalised = false)]
		public Int32 character
		{
			get { return objectModel.character; }
			// The character is kept as a plain Int32 and is stored as given, with no check that it
			// is a valid code point.
			set { if (!objectModel.locked) { objectModel.character = value; } }
		}
		
		[Inspectable("shift", "Inspector_Tooltip_shift", 809, IsLocalised = false)]
		public Int32 shift
		{
			get { return objectModel.shift; }
			// shift and offset follow the same lock rule as the other fields. Writes while locked
			// are lost without notice.
			set { if (!objectModel.locked) { objectModel.shift = value; } }
		}
		
		[Inspectable("offset", "Inspector_Tooltip_offset", 819, IsLocalised = false)]
		public Int32 offset
		{
			get { return objectModel.offset; }
			set { if (!objectModel.locked) { objectModel.offset = value; } }
		}
		
		/// <summary>
		/// Constructor for GMGlyph_Controller. This should never be called explicitly, but is called by the GaleEngine object loading.
		/// </summary>
		/// <param name="_model">The corresponding model object</param>
		public GMGlyph_Controller(GMGlyph_Model _model) : base(_model)
		{
		}
		
		/// <summary>
		/// Clones this instance.This creates a deep copy of this controller and all it's children.
		/// When controller property changes occur, the model branch of that MVC will clone along
		/// with its MVC siblings, but the parent MVC will not be cloned.
		/// To force a parent to clone, call controller.SubModelBranchChange
		/// </summary>
		/// <returns>A cloned GMGlyph_Controller</returns>
		public new GMGlyph_Controller Clone() { return base.Clone() as GMGlyph_Controller; }
	}

	/// <summary>
	/// The view class for the MVC object GMGlyph
	/// </summary>
	public class GMGlyph_View : ViewBase
	{
		/// <summary>
		/// Reference to the model
		/// </summary>
		private GMGlyph_Model objectModel { get { return m_pObject as GMGlyph_Model; } }

		/// <summary>
		/// The type of this MVC's Model
		/// </summary>
		internal override Type ModelType { get { return typeof(GMGlyph_Model); } }

		/// <summary>
		/// The parent view type
		/// </summary>
		public Type parentType { get { return typeof(ViewBase); } }
		
		/// <summary>
		/// The parent view
		/// </summary>
		public ViewBase parent { get { return this; } }
		
		/// <summary>
		/// The view exposes read-only mirrors of the model fields. Changes must go through the
		/// controller, where the lock is checked.
		/// </summary>
		public Int32 x { get { return objectModel.x; } }
		
		public Int32 y { get { return objectModel.y; } }
		
		public Int32 w { get { return objectModel.w; } }
		
		public Int32 h { get { return objectModel.h; } }
		
		public Int32 character { get { return objectModel.character; } }
		
		public Int32 shift { get { return objectModel.shift; } }
		
		public Int32 offset { get { return objectModel.offset; } }
		
		/// <summary>
		/// Constructor for GMGlyph_View. This should never be called explicitly, but is called by the GaleEngine object loading.
		/// </summary>
		/// <param name="_model">The corresponding model object</param>
		public GMGlyph_View(GMGlyph_Model _model) : base(_model)
		{
		}
		
		/// <summary>
		/// Clones this instance.This creates a deep copy of this view and all it's children.
		/// When view property changes occur, the model branch of that MVC will clone along
		/// with its MVC siblings, but the parent MVC will not be cloned.
		/// To force a parent to clone, call controller.SubModelBranchChange
		/// </summary>
		/// <returns>A cloned GMGlyph_View</returns>
		public new GMGlyph_View Clone() { return base.Clone() as GMGlyph_View; }
	}
}
