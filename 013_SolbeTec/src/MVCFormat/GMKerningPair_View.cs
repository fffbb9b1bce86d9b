using System;
using SolbeTec.MVC;
namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// In MVC design, the view is accessed and should update when the model changes.
	/// </summary>
	public class GMKerningPair_View: ViewBase
	{
		// Accessors
		private GMKerningPair_Model objectModel { get { return m_pObject as GMKerningPair_Model; } }
		
		// ModelBase overrides
		internal override Type ModelType { get { return typeof(GMKerningPair_Model); } }
		
		// Typed parent.
		new public Type parentType { get { return typeof(ViewBase); } }
		/// <summary>
		/// The typed parent returns this same object.
		/// </summary>
		new public ViewBase parent { get { return this; } }

		// Constructor.
		public GMKerningPair_View(GMKerningPair_Model _model) : base(_model) {}
		
		// View property on the model
		public int first
		{
			get
			{
				// Reads go through the model getter, so the active config's value is returned, not
				// the raw field.
				return objectModel.first;
			}
		}
		
		// View property on the model
		public int second
		{
			get
			{
				return objectModel.second;
			}
		}
		
		// View property on the model
		public int amount
		{
			get
			{
				return objectModel.amount;
			}
		}

		// This has to re-cast as, otherwise, it could cause strange unknown when this Clone_Controller call through .net is casted to a .Clone_View cast.
		new public GMKerningPair_View Clone() 
		{
			return (GMKerningPair_View)base.Clone();
		}
	}
}
