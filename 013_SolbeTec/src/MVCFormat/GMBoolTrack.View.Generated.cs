using System;
using System.Linq;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Resources;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	///
	/// This is the generated View class for GMBoolTrack.
	/// It makes available all public properites of the Model,
	/// as well as the View's public properties 
	/// 
	/// YOU SHOULD NOT CHANGE ANYTHING IN THIS FILE!
	/// 
	/// This file gets auto-regenerated every time your MVC Format file is saved.
	///
	public partial class GMBoolTrack_View : GMParameterTrack_View
	{
		// A private reference to the Model
		private GMBoolTrack_Model objectModel { get { return m_pObject as GMBoolTrack_Model; } }
		
		// Get the Model Type that goes with this View Type.
		// This is needed for some advanced usages, like creating and destroying Views and Models.
		internal override System.Type ModelType
		{
			get
			{
				// This must match the Model type paired with this View.
				return typeof(GMBoolTrack_Model);
			}
		}
		
		/// PROPERTIES FROM THE ROOT MODEL ///
		
		// Returns a reference to this object's Parent View's type
		public System.Type parentType { get { return typeof(GMParameterTrack_View); } }
		
		// Returns a reference to this object's Parent View
		public GMParameterTrack_View parent { get { return this; } }


		
		
		/// PROPERTIES FROM THE MODEL ///
		
		// keyframes from the Model
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.BoolKeyframe> keyframes
		{
			get
			{
				// This is a read-only pass-through. Edits go through the Controller so the lock
				// checks apply.
				return objectModel.keyframes;
			}
		}

		// Constructor with the Model this View belongs to
		public GMBoolTrack_View(GMBoolTrack_Model _model) : base(_model)
		{
		}

		// Function for copying this View's Model.
		public GMBoolTrack_View Clone()
		{
			// The cast throws InvalidCastException if the base clone is not of this View type.
			return (GMBoolTrack_View)base.Clone();
		}

	}
}
