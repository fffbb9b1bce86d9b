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
	/// This is the generated Model class for GMGraphicTrack.
	/// It contains all your Model properites as specified in the .mvc file.
	/// 
	/// YOU SHOULD NOT CHANGE ANYTHING IN THIS FILE!
	/// 
	/// This file gets auto-regenerated every time your MVC file is saved.
	/// 
	[DataContract]
	public partial class GMGraphicTrack_Model : GMResourceTrack_Model
	{

		/// CONFIG VARIABLES ///

		//Config variables belonging to A_DEFAULT

		// Use accessor property for Config variable hasCanvasElement
		// DEFAULT VALUE: true
		private bool m_hasCanvasElement;

		// Use accessor property for Config variable keyframes
		// DEFAULT VALUE: new KeyframeStore<GuidKeyframe>()
		private SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> m_keyframes;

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
		public new GMGraphicTrack_Controller controller 
		{
			get
			{
				if(m_controller == null) CreateController();
				return m_controller as GMGraphicTrack_Controller;
			}
		}
		// Returns a reference to this object's View
		public new GMGraphicTrack_View view 
		{
			get
			{
				if(m_view == null) CreateView();
				return m_view as GMGraphicTrack_View;
			}
		}

		// Returns a reference to this object's Parent Model's type
		public System.Type parentType { get { return typeof(GMResourceTrack_Model); } } 

		// Returns a reference to this object's Parent Model
		public GMResourceTrack_Model parent { get { return this; } }


		/// PROPERTIES FROM THE MODEL ///

		//hasCanvasElement from the Model
		[DataMember]
		public override bool hasCanvasElement
		{
			get
			{
				// This always returns true, whatever m_hasCanvasElement holds.
				return true;
			}
			set
			{
				// no changes can be made when the model is locked or is deleted
				if(m_locked || m_deleted)return;
				// The comparison is against the getter, which is always true. Writing true is
				// therefore a no-op, and only false is stored and raises an event.
				if(ComparePropertyValue(value, hasCanvasElement))return;
				SetConfigProperty<bool>("hasCanvasElement", value, ref m_hasCanvasElement);
				Throw_OnChange("hasCanvasElement");
			}
		}


		//keyframes from the Model
		[DataMember]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> keyframes
		{
			get
			{
				// This goes through GetConfigProperty with the backing field passed in, so the
				// active config can supply a different store.
				return (SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>)GetConfigProperty("keyframes", m_keyframes);
			}
			set
			{
				// no changes can be made when the model is locked or is deleted
				if(m_locked || m_deleted)return;
				// This is reached only when the model is neither locked nor deleted. Every write
				// that gets here raises a keyframes change.
				SetConfigProperty<SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>>("keyframes", value, ref m_keyframes);
				Throw_OnChange("keyframes");
			}
		}


        /// MODEL CONSTRUCTORS ///

		/// Default constructor
		public GMGraphicTrack_Model()
		{
			m_modelName = "GMGraphicTrack";
			m_mvcversion = LatestMVCVersion;
			// Each new track gets its own empty store, so new tracks never share keyframes.
			this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>();
		}
		/// Constructor with ID and ModelManager
		public GMGraphicTrack_Model(Guid _id, SolbeTec.MVC.ModelManager _pModelManager) : base(_id, _pModelManager)
		{
			m_modelName = "GMGraphicTrack";
			m_mvcversion = LatestMVCVersion;
			this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>();
		}
		/// Clone Constructor
		public GMGraphicTrack_Model(Guid _id, SolbeTec.MVC.ModelManager _pModelManager, GMGraphicTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMGraphicTrack";

		}


		/// MODEL FUNCTIONS ///

		// FUNCTION: public override void Copy (SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents=true)
		public override void Copy (SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents=true)
		{
			base.Copy(_copyModel, _sendEvents);
			GMGraphicTrack_Model copiedModel = _copyModel as GMGraphicTrack_Model;
			if(copiedModel != null) 
			{
				// The backing field is copied directly, which skips the lock check. An event is
				// raised only when _sendEvents is true.
				if(this.m_hasCanvasElement != copiedModel.m_hasCanvasElement)
				{
					this.m_hasCanvasElement = copiedModel.m_hasCanvasElement;
					if(_sendEvents) Throw_OnChange("hasCanvasElement");
				}
				if(this.m_keyframes != copiedModel.m_keyframes)
				{
					// A new store is built from the source store instead of sharing its reference.
					this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>(copiedModel.m_keyframes);
					if(_sendEvents) Throw_OnChange("keyframes");
				}
			}
			// This runs even when _copyModel is not a GMGraphicTrack_Model, using the store this
			// track already holds.
			GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
		}

		// FUNCTION: internal override void OverwriteWithModel (SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		internal override void OverwriteWithModel (SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		{

			// first overwrite with the base model
			base.OverwriteWithModel(_copyModel, _changeList);

			// check this model is the correct type before attempting to overwrite with it
			GMGraphicTrack_Model copiedModel = _copyModel as GMGraphicTrack_Model;
			if(copiedModel != null) 
			{
				if(this.m_hasCanvasElement != copiedModel.m_hasCanvasElement)
				{
					this.m_hasCanvasElement = copiedModel.m_hasCanvasElement;
					_changeList.Add(new ModelPropertyChange(this, "hasCanvasElement"));
				}
				if(this.m_keyframes != copiedModel.m_keyframes)
				{
					// The source's store reference is shared directly, with no lock check. The
					// change is reported only through _changeList.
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
			this.m_controller = CreateAccess(typeof(GMGraphicTrack_Controller));
		}

		// FUNCTION: protected override void CreateView() 
		protected override void CreateView()
		{
			this.m_view = CreateAccess(typeof(GMGraphicTrack_View));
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
		public GMGraphicTrack_Model Clone()
		{
			return (GMGraphicTrack_Model)base.Clone();
		}
		public override bool supportsKeyframe(Type _keyframeType)
		{
			// Only the exact GuidSpriteKeyframe type returns true, while the store is typed for
			// GuidKeyframe.
			return _keyframeType == typeof(GuidSpriteKeyframe);
		}
		public override IKeyframeStore getKeyframeStore()
		{
			return this.keyframes;
		}
		public override IKeyframeStore createEmptyKeyframeStore()
		{
			return new KeyframeStore<GuidKeyframe>();
		}
		public override void setKeyframeStore(IKeyframeStore _store)
		{
			// This throws InvalidCastException if the store is not a KeyframeStore<GuidKeyframe>.
			this.keyframes = (KeyframeStore<GuidKeyframe>)_store;
		}
		public override CanvasItem getCanvasItem(SequenceCanvas canvas, IKeyframe keyframe)
		{
			// Graphic tracks supply no canvas item or dope sheet key here, so callers always get
			// null.
			return null;
		}
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe)
		{
			return null;
		}
	}
}
