using System;
using SolbeTec.Inspector;
using SolbeTec.MVC;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// In MVC design, the controller manipulates the model and the view calls the controller and updates when
	/// the model changes.
	/// </summary>
	[Inspectable("GMKerningPair", null, 260, IsLocalised = false)]
	public class GMKerningPair_Controller: ControllerBase
	{
		// Accessors
		private GMKerningPair_Model objectModel
		{
			get
			{
				return (m_pObject as GMKerningPair_Model);
			}
		}

		// ModelBase overrides
		internal override Type ModelType { get { return typeof(GMKerningPair_Model); } }
		
		// Object access
		public GMKerningPair_View view { get { return m_pObject.view as GMKerningPair_View; } }
		
		// Typed parent.
		new public Type parentType { get { return typeof(ControllerBase); } }
		new public ControllerBase parent { get { return this; } }
		
		// Constructor.
		public GMKerningPair_Controller(GMKerningPair_Model _model) : base(_model) {}
		
		// Inspectable property
		[Inspectable("first", "Inspector_Tooltip_first", 289, IsLocalised = false)]
		public int first
		{
			get{ return objectModel.first;}
			// A locked model is checked here as well as in the model setter, which also rejects
			// deleted models.
			set{ if (objectModel.locked == false) objectModel.first = value; }
		}
		
		// Inspectable property
		[Inspectable("second", "Inspector_Tooltip_second", 299, IsLocalised = false)]
		public int second
		{
			get{ return objectModel.second;}
			set{ if (objectModel.locked == false) objectModel.second = value; }
		}
		
		// Inspectable property
		[Inspectable("amount", "Inspector_Tooltip_amount", 309, IsLocalised = false)]
		public int amount
		{
			get{ return objectModel.amount;}
			set{ if (objectModel.locked == false) objectModel.amount = value; }
		}
		
		// This has to re-cast as, otherwise, it could cause strange unknown when this Clone_Controller call through .net is casted to a .Clone_View cast.
		new public GMKerningPair_Controller Clone() 
		{
			// The base clone is cast back to the kerning pair controller type, and the cast throws
			// if the type differs.
			return (GMKerningPair_Controller)base.Clone();
		}
	}
}
