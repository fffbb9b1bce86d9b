using System;
using System.Linq;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	///
	/// This is the generated Controller class for GMGraphicTrack.
	/// It makes available all public properites of the Model,
	/// as well as the Controller Sync Function commands and member variables.
	/// 
	/// YOU SHOULD NOT CHANGE ANYTHING IN THIS FILE!
	/// 
	/// This file gets auto-regenerated every time your .mvc file is saved.
	/// 
	[Inspectable("GMGraphicTrack", null, 4703, IsLocalised = false)]
	public partial class GMGraphicTrack_Controller : GMResourceTrack_Controller
	{

		// A private reference to the Model
		private GMGraphicTrack_Model objectModel { get { return m_pObject as GMGraphicTrack_Model; } }
		
		// Get the Model Type that goes with this Controller Type.
		// This is needed for some advanced usages, like creating and destroying Controllers and Models.
		internal override System.Type ModelType
		{
			get
			{
				// This must match the Model type paired with this Controller.
				return typeof(GMGraphicTrack_Model);
			}
		}
		
		// Returns a reference to this object's View
		public new GMGraphicTrack_View view { get { return m_pObject.view as GMGraphicTrack_View; } }
		
		// Returns a reference to this object's Parent Model's type
		public System.Type parentType { get { return typeof(GMResourceTrack_Controller); } } 

		// Returns a reference to this object's Parent Model
		public GMResourceTrack_Controller parent { get { return this; } }
		

		/// MODEL PROPERTIES ///
		
		// hasCanvasElement from the Model
		[Inspectable("hasCanvasElement", "Inspector_Tooltip_hasCanvasElement", 4732, IsLocalised=false)]
		public bool hasCanvasElement
		{
			get
			{
				// The Model getter always returns true, so the inspector shows true whatever was
				// set.
				return objectModel.hasCanvasElement;
			}
			set
			{
				// Only pass the value on when the model is not locked
				if(!objectModel.locked)
				{
					// This is skipped when locked. The Model setter also drops the write when
					// deleted, or when the value is true.
					objectModel.hasCanvasElement = value;
				}
			}
		}

		// keyframes from the Model
		[Inspectable("keyframes", "Inspector_Tooltip_keyframes", 4742, IsLocalised=false)]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> keyframes
		{
			get
			{
				return objectModel.keyframes;
			}
			set
			{
				// Only pass the value on when the model is not locked
				if(!objectModel.locked)
				{
					// This is skipped when locked. The Model setter also drops the write when
					// deleted.
					objectModel.keyframes = value;
				}
			}
		}

		// Constructor with the Model this Controller belongs to
		public GMGraphicTrack_Controller(GMGraphicTrack_Model _model) : base(_model)
		{
		}

		// Function for copying this Controller's Model. 
		public GMGraphicTrack_Controller Clone()
		{
			// The cast throws InvalidCastException if the base clone is not of this Controller
			// type.
			return (GMGraphicTrack_Controller)base.Clone();
		}

		public override bool supportsKeyframe(Type _keyframeType)
		{
			// Controller calls forward to the Model, so every Controller of one Model gives the
			// same answers.
			return objectModel.supportsKeyframe(_keyframeType);
		}
		public override IKeyframeStore getKeyframeStore()
		{
			return objectModel.getKeyframeStore();
		}
		public override IKeyframeStore createEmptyKeyframeStore()
		{
			return objectModel.createEmptyKeyframeStore();
		}
		public override void setKeyframeStore(IKeyframeStore _store)
		{
			// The Model casts the store, so a store of the wrong keyframe type throws there.
			objectModel.setKeyframeStore(_store);
		}
		public override CanvasItem getCanvasItem(SequenceCanvas canvas, IKeyframe keyframe)
		{
			// The Model returns null here, so callers must handle a missing canvas item.
			return objectModel.getCanvasItem(canvas, keyframe);
		}
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe)
		{
			return objectModel.getDopeSheetKey(dopesheet, keyframe);
		}

	}
}
