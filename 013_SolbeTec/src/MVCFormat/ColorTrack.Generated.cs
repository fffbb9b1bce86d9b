using System;
using System.Linq;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Resources;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	///
	/// This is the generated View class for GMColorTrack.
	/// It makes available all public properites of the Model,
	/// as well as the View's public properties 
	/// 
	/// YOU SHOULD NOT CHANGE ANYTHING IN THIS FILE!
	/// 
	/// This file gets auto-regenerated every time your MVC Format file is saved.
	///
	public partial class GMColorTrack_View : GMParameterTrack_View
	{
		// A private reference to the Model
		private GMColorTrack_Model objectModel { get { return m_pObject as GMColorTrack_Model; } }
		
		// Get the Model Type that goes with this View Type.
		// This is needed for some advanced usages, like creating and destroying Views and Models.
		internal override System.Type ModelType
		{
			get
			{
				// Views and Models are created and destroyed by this type, so it must stay the
				// Model type paired with this View.
				return typeof(GMColorTrack_Model);
			}
		}
		
		/// PROPERTIES FROM THE ROOT MODEL ///
		
		// Returns a reference to this object's Parent View's type
		public System.Type parentType { get { return typeof(GMParameterTrack_View); } }
		
		// Returns a reference to this object's Parent View
		public GMParameterTrack_View parent { get { return this; } }


		
		
		/// PROPERTIES FROM THE MODEL ///
		
		// keyframes from the Model
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.ColorKeyframe> keyframes
		{
			get
			{
				// This reads straight from the Model. objectModel is an "as" cast, so this throws
				// a NullReferenceException if the wrapped object is not a GMColorTrack_Model.
				return objectModel.keyframes;
			}
		}

		// Constructor with the Model this View belongs to
		public GMColorTrack_View(GMColorTrack_Model _model) : base(_model)
		{
		}

		// Function for copying this View's Model.
		public GMColorTrack_View Clone()
		{
			// The cast narrows the base clone to this View type and throws InvalidCastException if
			// the base returns another type.
			return (GMColorTrack_View)base.Clone();
		}

	}
}
