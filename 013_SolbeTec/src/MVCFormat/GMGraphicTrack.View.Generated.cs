using System;
using System.Linq;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Resources;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	///
	/// This is the generated View class for GMGraphicTrack.
	/// It makes available all public properites of the Model,
	/// as well as the View's public properties 
	/// 
	/// YOU SHOULD NOT CHANGE ANYTHING IN THIS FILE!
	/// 
	/// This file gets auto-regenerated every time your MVC Format file is saved.
	///
	public partial class GMGraphicTrack_View : GMResourceTrack_View
	{
		// A private reference to the Model
		private GMGraphicTrack_Model objectModel { get { return m_pObject as GMGraphicTrack_Model; } }
		
		// Get the Model Type that goes with this View Type.
		// This is needed for some advanced usages, like creating and destroying Views and Models.
		internal override System.Type ModelType
		{
			get
			{
				// This must match the Model type paired with this View.
				return typeof(GMGraphicTrack_Model);
			}
		}
		
		/// PROPERTIES FROM THE ROOT MODEL ///
		
		// Returns a reference to this object's Parent View's type
		public System.Type parentType { get { return typeof(GMResourceTrack_View); } }
		
		// Returns a reference to this object's Parent View
		public GMResourceTrack_View parent { get { return this; } }


		
		
		/// PROPERTIES FROM THE MODEL ///
		
		// hasCanvasElement from the Model
		public bool hasCanvasElement
		{
			get
			{
				// This reads the Model getter, which always returns true.
				return objectModel.hasCanvasElement;
			}
		}

		// keyframes from the Model
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> keyframes
		{
			get
			{
				// This is a read-only pass-through. Edits go through the Controller so the lock
				// checks apply.
				return objectModel.keyframes;
			}
		}

		// Constructor with the Model this View belongs to
		public GMGraphicTrack_View(GMGraphicTrack_Model _model) : base(_model)
		{
		}

		// Function for copying this View's Model.
		public GMGraphicTrack_View Clone()
		{
			// The cast throws InvalidCastException if the base clone is not of this View type.
			return (GMGraphicTrack_View)base.Clone();
		}

	}
}
