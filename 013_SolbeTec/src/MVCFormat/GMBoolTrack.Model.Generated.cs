using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Runtime.Serialization;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;

namespace SolbeTec.MVCFormat
{
	///
	/// This is the generated Model class for GMBoolTrack.
	/// It contains all your Model properites as specified in the .mvc file.
	/// 
	/// YOU SHOULD NOT CHANGE ANYTHING IN THIS FILE!
	/// 
	/// This file gets auto-regenerated every time your MVC file is saved.
	/// 
	[DataContract]
	public partial class GMBoolTrack_Model : GMParameterTrack_Model
	{

		/// CONFIG VARIABLES ///

		//Config variables belonging to A_DEFAULT

		// Use accessor property for Config variable keyframes
		// DEFAULT VALUE: new KeyframeStore<BoolKeyframe>()
		private SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.BoolKeyframe> m_keyframes;

		/// PROPERTIES FROM THE ROOT MODEL ///

		static internal MVCVersion LatestMVCVersion
		{
			get
			{
				// The version is fixed at 1.0, and both non-clone constructors stamp it into
				// m_mvcversion.
				return MVCVersion.Parse("1.0");
			}
		}

		// Returns a reference to this object's Controller
		public new GMBoolTrack_Controller controller 
		{
			get
			{
				// The Controller is created on first access and cached in m_controller. The "as"
				// cast gives null if the stored object is of another type.
				if(m_controller == null) CreateController();
				return m_controller as GMBoolTrack_Controller;
			}
		}
		// Returns a reference to this object's View
		public new GMBoolTrack_View view 
		{
			get
			{
				// The View is created on first access and cached in m_view, the same way as the
				// Controller.
				if(m_view == null) CreateView();
				return m_view as GMBoolTrack_View;
			}
		}

		// Returns a reference to this object's Parent Model's type
		public System.Type parentType { get { return typeof(GMParameterTrack_Model); } } 

		// Returns a reference to this object's Parent Model
		public GMParameterTrack_Model parent { get { return this; } }


		/// PROPERTIES FROM THE MODEL ///

		//keyframes from the Model
		[DataMember]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.BoolKeyframe> keyframes
		{
			get
			{
				// This goes through GetConfigProperty with the backing field passed in, so the
				// active config can supply a store other than m_keyframes.
				return (SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.BoolKeyframe>)GetConfigProperty("keyframes", m_keyframes);
			}
			set
			{
				// no changes can be made when the model is locked or is deleted
				if(m_locked || m_deleted)return;
				// This is reached only when the model is neither locked nor deleted. Every write
				// that gets here raises a keyframes change, even if the same store is assigned
				// again.
				SetConfigProperty<SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.BoolKeyframe>>("keyframes", value, ref m_keyframes);
				Throw_OnChange("keyframes");
			}
		}


        /// MODEL CONSTRUCTORS ///

		/// Default constructor
		public GMBoolTrack_Model()
		{
			m_modelName = "GMBoolTrack";
			m_mvcversion = LatestMVCVersion;
			this.displayName = "Track_Bool";
			// Each new track starts with its own empty store, so new tracks never share a keyframe
			// list.
			this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.BoolKeyframe>();
		}
		/// Constructor with ID and ModelManager
		public GMBoolTrack_Model(Guid _id, SolbeTec.MVC.ModelManager _pModelManager) : base(_id, _pModelManager)
		{
			m_modelName = "GMBoolTrack";
			m_mvcversion = LatestMVCVersion;
			this.displayName = "Track_Bool";
			this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.BoolKeyframe>();
		}
		/// Clone Constructor
		public GMBoolTrack_Model(Guid _id, SolbeTec.MVC.ModelManager _pModelManager, GMBoolTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			// The clone constructor sets neither keyframes nor the version here; both are left to
			// the base clone constructor.
			m_modelName = "GMBoolTrack";

		}


		/// MODEL FUNCTIONS ///

		// FUNCTION: public override void Copy (SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents=true)
		public override void Copy (SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents=true)
		{
			// Base properties are copied before this type's keyframes.
			base.Copy(_copyModel, _sendEvents);
			GMBoolTrack_Model copiedModel = _copyModel as GMBoolTrack_Model;
			if(copiedModel != null) 
			{
				// This compares references, so the store is copied only when the two models hold
				// different store objects.
				if(this.m_keyframes != copiedModel.m_keyframes)
				{
					// A new store is built from the source store instead of sharing the source's
					// reference. It goes through the property, so the lock and deleted checks
					// apply.
					this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.BoolKeyframe>(copiedModel.m_keyframes);
					if(_sendEvents) Throw_OnChange("keyframes");
				}
			}
			// This runs even when _copyModel is not a GMBoolTrack_Model, using whatever store this
			// track already holds.
			GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
		}

		// FUNCTION: internal override void OverwriteWithModel (SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		internal override void OverwriteWithModel (SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		{

			// first overwrite with the base model
			base.OverwriteWithModel(_copyModel, _changeList);

			// check this model is the correct type before attempting to overwrite with it
			GMBoolTrack_Model copiedModel = _copyModel as GMBoolTrack_Model;
			if(copiedModel != null) 
			{
				// Unlike Copy, this assigns the source's store reference directly, so both models
				// then hold the same object. It skips the lock check and the event, and reports
				// the change through _changeList.
				if(this.m_keyframes != copiedModel.m_keyframes)
				{
					this.m_keyframes = copiedModel.m_keyframes;
					_changeList.Add(new ModelPropertyChange(this, "keyframes"));
				}
			}
		}

		// Returns a list of all sub Models from base and inherited Models
		public override List<SolbeTec.MVC.ModelBase> AllSubMVCModels()
		{
		    return base.AllSubMVCModels();
		}

		// FUNCTION: protected override void CreateController() 
		protected override void CreateController()
		{
			this.m_controller = CreateAccess(typeof(GMBoolTrack_Controller));
		}

		// FUNCTION: protected override void CreateView() 
		protected override void CreateView()
		{
			this.m_view = CreateAccess(typeof(GMBoolTrack_View));
		}

		internal override void DeleteMVCObjectReferences()
		{
			base.DeleteMVCObjectReferences();
		}

		internal override void DestroyMVCObjectReferences()
		{
			base.DestroyMVCObjectReferences();
		}

		internal override void DisposeMVCObjectReferences()
		{
			base.DisposeMVCObjectReferences();
		}

		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}
		
		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}

		// Called by MVCSystem when a MVCConfigWrapper is created
		// This function should add Config Functions with the optional call to ApplyConfigState
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
			
		}
		
		// Called by MVCSystem.GetAllConfigDeltas
		// This function should add to the config deltas all the sub config deltas that this model contains
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
			
		}
		
		/// CUSTOM FUNCTIONS ///
		public GMBoolTrack_Model Clone()
		{
			return (GMBoolTrack_Model)base.Clone();
		}
		public override bool supportsKeyframe(Type _keyframeType)
		{
			// Only the exact BoolKeyframe type matches; a derived keyframe type returns false.
			return _keyframeType == typeof(BoolKeyframe);
		}
		public override IKeyframeStore getKeyframeStore()
		{
			return this.keyframes;
		}
		public override IKeyframeStore createEmptyKeyframeStore()
		{
			return new KeyframeStore<BoolKeyframe>();
		}
		public override void setKeyframeStore(IKeyframeStore _store)
		{
			// This throws InvalidCastException if the store is not a KeyframeStore<BoolKeyframe>.
			this.keyframes = (KeyframeStore<BoolKeyframe>)_store;
		}
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe)
		{
			// Bool tracks supply no dope sheet key, so callers always get null.
			return null;
		}
		public override object getValue(int _channel, float _key, float _length, object _default)
		{
			// if there's no key at or before this position, just output the default
			IKeyframe prevKey = getThisOrPreviousKeyframe(_key);
			// A value holds from the keyframe at or before _key until the next keyframe. Before
			// the first keyframe the default is returned. Example: with keys at 0 (false) and 10
			// (true), _key 5 gives false and _key 10 gives true.
			if (prevKey == null) return _default;
			
		    // A keyframe without this channel gives the default; the lookup does not fall back to
		    // an earlier keyframe.
		    if (!prevKey.HasChannel(_channel))
		        return _default;
		    
			// _length is not used, because bool values step from key to key and never blend.
			return ((BoolKeyframe)prevKey.GetValue(_channel)).Value;
		}
	}
}
