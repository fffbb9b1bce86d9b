using System;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Resources;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	///
	/// This is the generated Controller class for GMResourceTrack.
	/// It makes available all public properites of the Model,
	/// as well as the Controller Sync Function commands and member variables.
	/// 
	/// YOU SHOULD NOT CHANGE ANYTHING IN THIS FILE!
	/// 
	/// This file gets auto-regenerated every time your .mvc file is saved.
	/// 
	[Inspectable("GMResourceTrack", null, 4372, IsLocalised = false)]
	public partial class GMResourceTrack_Controller : GMBaseTrack_Controller
	{

		// A private reference to the Model
		private GMResourceTrack_Model objectModel { get { return m_pObject as GMResourceTrack_Model; } }
		
		// Get the Model Type that goes with this Controller Type.
		// This is needed for some advanced usages, like creating and destroying Controllers and Models.
		internal override System.Type ModelType
		{
			get
			{
				// This must match the Model type paired with this Controller.
				return typeof(GMResourceTrack_Model);
			}
		}
		
		// Returns a reference to this object's View
		public new GMResourceTrack_View view { get { return m_pObject.view as GMResourceTrack_View; } }
		
		// Returns a reference to this object's Parent Model's type
		public System.Type parentType { get { return typeof(GMBaseTrack_Controller); } } 

		// Returns a reference to this object's Parent Model
		public GMBaseTrack_Controller parent { get { return this; } }
		

		// Constructor with the Model this Controller belongs to
		public GMResourceTrack_Controller(GMResourceTrack_Model _model) : base(_model)
		{
		}

		// Function for copying this Controller's Model. 
		public GMResourceTrack_Controller Clone()
		{
			// The cast throws InvalidCastException if the base clone is not of this Controller
			// type.
			return (GMResourceTrack_Controller)base.Clone();
		}

	}
}
