using System;
using SolbeTec.MVC;
namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// In MVC design, the view is accessed and should update when the model changes.
	/// </summary>
	public partial class GMGlyph_View: ViewBase
	{
		// Accessors
		private GMGlyph_Model objectModel { get { return m_pObject as GMGlyph_Model; } }
		
		// ModelBase overrides
		internal override Type ModelType { get { return typeof(GMGlyph_Model); } }
		
		// Typed parent.
		new public Type parentType { get { return typeof(ViewBase); } }
		new public ViewBase parent { get { return this; } }

		// Constructor.
		public GMGlyph_View(GMGlyph_Model _model) : base(_model) {}
		
		// View property on the model
		public int x
		{
			get
			{
				// Values are read through the model getters, so they follow the active config.
				return objectModel.x;
			}
		}
		
		// View property on the model
		public int y
		{
			get
			{
				return objectModel.y;
			}
		}
		
		// View property on the model
		public int w
		{
			get
			{
				return objectModel.w;
			}
		}
		
		// View property on the model
		public int h
		{
			get
			{
				return objectModel.h;
			}
		}
		
		// View property on the model
		public int character
		{
			get
			{
				return objectModel.character;
			}
		}
		
		// View property on the model
		public int shift
		{
			get
			{
				return objectModel.shift;
			}
		}
		
		// View property on the model
		public int offset
		{
			get
			{
				return objectModel.offset;
			}
		}

		// This has to re-cast as, otherwise, it could cause strange unknown when this Clone_Controller call through .net is casted to a .Clone_View cast.
		new public GMGlyph_View Clone() 
		{
			// The base clone is cast back to the glyph view type.
			return (GMGlyph_View)base.Clone();
		}
	}
}
