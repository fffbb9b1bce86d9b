using System;
using System.Linq;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{
	///
	/// This is the generated Controller class for GMBoolTrack.
	/// It makes available all public properites of the Model,
	/// as well as the Controller Sync Function commands and member variables.
	/// 
	/// YOU SHOULD NOT CHANGE ANYTHING IN THIS FILE!
	/// 
	/// This file gets auto-regenerated every time your .mvc file is saved.
	/// 
	[Inspectable("GMBoolTrack", null, 4071, IsLocalised = false)]
	public partial class GMBoolTrack_Controller : GMParameterTrack_Controller
	{

		// A private reference to the Model
		private GMBoolTrack_Model objectModel { get { return m_pObject as GMBoolTrack_Model; } }
		
		// Get the Model Type that goes with this Controller Type.
		// This is needed for some advanced usages, like creating and destroying Controllers and Models.
		internal override System.Type ModelType
		{
			get
			{
				// This must match the Model type paired with this Controller when Controllers are
				// created and destroyed.
				return typeof(GMBoolTrack_Model);
			}
		}
		
		// Returns a reference to this object's View
		public new GMBoolTrack_View view { get { return m_pObject.view as GMBoolTrack_View; } }
		
		// Returns a reference to this object's Parent Model's type
		public System.Type parentType { get { return typeof(GMParameterTrack_Controller); } } 

		// Returns a reference to this object's Parent Model
		public GMParameterTrack_Controller parent { get { return this; } }
		

		/// MODEL PROPERTIES ///
		
		// keyframes from the Model
		[Inspectable("keyframes", "Inspector_Tooltip_keyframes", 4100, IsLocalised=false)]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.BoolKeyframe> keyframes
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
					// This is skipped when the model is locked. The Model setter also drops the
					// write if the model is deleted.
					objectModel.keyframes = value;
				}
			}
		}

		// Constructor with the Model this Controller belongs to
		public GMBoolTrack_Controller(GMBoolTrack_Model _model) : base(_model)
		{
		}

		// Function for copying this Controller's Model. 
		public GMBoolTrack_Controller Clone()
		{
			// The cast throws InvalidCastException if the base clone is not of this Controller
			// type.
			return (GMBoolTrack_Controller)base.Clone();
		}

		public override bool supportsKeyframe(Type _keyframeType)
		{
			// Controller calls forward to the Model, so all Controllers of one Model give the same
			// answers.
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
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe)
		{
			return objectModel.getDopeSheetKey(dopesheet, keyframe);
		}
		public override object getValue(int _channel, float _key, float _length, object _default)
		{
			// This is plain forwarding with no Controller state involved.
			return objectModel.getValue(_channel, _key, _length, _default);
		}

	}
}
