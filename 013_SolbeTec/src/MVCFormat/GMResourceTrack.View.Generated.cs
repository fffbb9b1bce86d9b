using System;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Resources;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	///
	/// This is the generated View class for GMResourceTrack.
	/// It makes available all public properites of the Model,
	/// as well as the View's public properties 
	/// 
	/// YOU SHOULD NOT CHANGE ANYTHING IN THIS FILE!
	/// 
	/// This file gets auto-regenerated every time your MVC Format file is saved.
	///
	public partial class GMResourceTrack_View : GMBaseTrack_View
	{
		// A private reference to the Model
		private GMResourceTrack_Model objectModel { get { return m_pObject as GMResourceTrack_Model; } }
		
		// Get the Model Type that goes with this View Type.
		// This is needed for some advanced usages, like creating and destroying Views and Models.
		internal override System.Type ModelType
		{
			get
			{
				// This must match the Model type paired with this View.
				return typeof(GMResourceTrack_Model);
			}
		}
		
		/// PROPERTIES FROM THE ROOT MODEL ///
		
		// Returns a reference to this object's Parent View's type
		public System.Type parentType { get { return typeof(GMBaseTrack_View); } }
		
		// Returns a reference to this object's Parent View
		public GMBaseTrack_View parent { get { return this; } }


		// Constructor with the Model this View belongs to
		public GMResourceTrack_View(GMResourceTrack_Model _model) : base(_model)
		{
		}

		// Function for copying this View's Model.
		public GMResourceTrack_View Clone()
		{
			// The cast throws InvalidCastException if the base clone is not of this View type.
			return (GMResourceTrack_View)base.Clone();
		}

	}
}
