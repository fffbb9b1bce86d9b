using System;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// In MVC design, the controller manipulates the model and the view calls the controller and updates when
	/// the model changes.
	/// </summary>
	[Inspectable("GMGlyph", null, 270, IsLocalised = false)]
	public partial class GMGlyph_Controller: ControllerBase
	{
		// Accessors
		private GMGlyph_Model objectModel
		{
			get
			{
				return (m_pObject as GMGlyph_Model);
			}
		}

		// ModelBase overrides
		internal override Type ModelType { get { return typeof(GMGlyph_Model); } }
		
		// Object access
		public GMGlyph_View view { get { return m_pObject.view as GMGlyph_View; } }
		
		// Typed parent.
		new public Type parentType { get { return typeof(ControllerBase); } }
		new public ControllerBase parent { get { return this; } }
		
		// Constructor.
		public GMGlyph_Controller(GMGlyph_Model _model) : base(_model) {}
		
		// Inspectable property
		[Inspectable("x", "Inspector_Tooltip_x", 299, IsLocalised = false)]
		public int x
		{
			get{ return objectModel.x;}
			// The controller checks the lock, and the model setter also rejects deleted models and
			// equal values.
			set{ if (objectModel.locked == false) objectModel.x = value; }
		}
		
		// Inspectable property
		[Inspectable("y", "Inspector_Tooltip_y", 309, IsLocalised = false)]
		public int y
		{
			get{ return objectModel.y;}
			set{ if (objectModel.locked == false) objectModel.y = value; }
		}
		
		// Inspectable property
		[Inspectable("w", "Inspector_Tooltip_w", 319, IsLocalised = false)]
		public int w
		{
			get{ return objectModel.w;}
			set{ if (objectModel.locked == false) objectModel.w = value; }
		}
		
		// Inspectable property
		[Inspectable("h", "Inspector_Tooltip_h", 329, IsLocalised = false)]
		public int h
		{
			get{ return objectModel.h;}
			set{ if (objectModel.locked == false) objectModel.h = value; }
		}
		
		// Inspectable property
		[Inspectable("character", "Inspector_Tooltip_character", 339, IsLocalised = false)]
		public int character
		{
			get{ return objectModel.character;}
			set{ if (objectModel.locked == false) objectModel.character = value; }
		}
		
		// Inspectable property
		[Inspectable("shift", "Inspector_Tooltip_shift", 349, IsLocalised = false)]
		public int shift
		{
			get{ return objectModel.shift;}
			set{ if (objectModel.locked == false) objectModel.shift = value; }
		}
		
		// Inspectable property
		[Inspectable("offset", "Inspector_Tooltip_offset", 359, IsLocalised = false)]
		public int offset
		{
			get{ return objectModel.offset;}
			set{ if (objectModel.locked == false) objectModel.offset = value; }
		}
		
		// This has to re-cast as, otherwise, it could cause strange unknown when this Clone_Controller call through .net is casted to a .Clone_View cast.
		new public GMGlyph_Controller Clone() 
		{
			// The base clone is cast back to the glyph controller type, and the cast throws if the
			// type differs.
			return (GMGlyph_Controller)base.Clone();
		}
	}
}
