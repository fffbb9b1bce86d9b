/*
 * Defines the instance keyframe track as a model, controller and view on GMResourceTrack, whose
 * store holds GuidKeyframe entries. The model keeps a keyframe store and a canvas flag behind the
 * base config-property helpers, and raises Throw_OnChange when either is set. Its controller and
 * view are created on demand through CreateAccess. Both hold the model in m_pObject: the
 * controller passes writes and keyframe calls through to it, while the view only reads. Copy and
 * OverwriteWithModel take both fields from another instance track; the first raises events, and
 * the second lists the changes for its caller.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;

using System.Reflection;
using SolbeTec.Inspector;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;


namespace SolbeTec.MVCFormat
{
	[DataContract]
	public class GMInstanceTrack_Model : GMResourceTrack_Model
	{
		/// <summary>
		/// Parsed again on every read; the default and id constructors store the result in
		/// m_mvcversion.
		/// </summary>
		internal static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");
		/// <summary>
		/// CreateController fills m_controller on the first read, and the value is then cast,
		/// giving null for any other type.
		/// </summary>
		public GMInstanceTrack_Controller controller
		{
			get
			{
				if (m_controller == null==true)
				{
					CreateController();
				}
				return m_controller as GMInstanceTrack_Controller;
			}
		}
		/// <summary>
		/// Created on demand by CreateView, following the same pattern as the controller.
		/// </summary>
		public GMInstanceTrack_View view
		{
			get
			{
				if (m_view == null==true)
				{
					CreateView();
				}
				return m_view as GMInstanceTrack_View;
			}
		}
		
		
		/// <summary>
		/// Names the base model type, and parent returns this object typed as that base.
		/// </summary>
		public System.Type parentType
		{
			get
			{
				return typeof(GMResourceTrack_Model);
			}
		}
		public GMResourceTrack_Model parent
		{
			get
			{
				return this;
			}
		}
		/// <summary>
		/// Only the setter, Copy and OverwriteWithModel use this field; the getter does not read
		/// it.
		/// </summary>
		private bool m_hasCanvasElement;
		[DataMember]
		public override bool hasCanvasElement
		{
			// Returns the constant true, not the field.
			get
			{
				return true;
			}
			set
			{
				// Because the comparison is against the constant true, setting true is skipped.
				// Setting false on an unlocked, undeleted model writes the field and raises a
				// change, while reads go on returning true.
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, hasCanvasElement))
				{
					SetConfigProperty("hasCanvasElement", value, ref m_hasCanvasElement);
					Throw_OnChange("hasCanvasElement");
				}
			}
		}
		/// <summary>
		/// Holds GuidKeyframe entries; the two non-clone constructors start it empty.
		/// </summary>
		private SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> m_keyframes;
		[DataMember]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> keyframes
		{
			get
			{
				// The field and name go to GetConfigProperty, and the returned object is cast to
				// the GuidKeyframe store.
				return (SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>)GetConfigProperty("keyframes", m_keyframes);
			}
			set
			{
				// Raises a change on every accepted write, including one that sets the same store
				// again, because no comparison is made.
				if (!m_locked && !m_deleted)
				{
					SetConfigProperty("keyframes", value, ref m_keyframes);
					Throw_OnChange("keyframes");
				}
			}
		}
		public GMInstanceTrack_Model()
		: base()
		{
			m_modelName = "GMInstanceTrack";
			m_mvcversion = LatestMVCVersion;
			// Uses the property setter, so the empty store is subject to the lock and deleted
			// checks and fires a change.
			this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>();
		}
		public GMInstanceTrack_Model(System.Guid _id,SolbeTec.MVC.ModelManager _pModelManager)
		: base(_id,_pModelManager)
		{
			m_modelName = "GMInstanceTrack";
			m_mvcversion = LatestMVCVersion;
			this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>();
		}
		/// <summary>
		/// This clone constructor body sets only m_modelName, leaving m_mvcversion and keyframes
		/// untouched here.
		/// </summary>
		public GMInstanceTrack_Model(System.Guid _id,SolbeTec.MVC.ModelManager _pModelManager,GMInstanceTrack_Model _cloneModel)
		:base(_id,_pModelManager,_cloneModel)
		{
			m_modelName = "GMInstanceTrack";
		}
		//implement ModelBase::Copy
		public override void Copy(SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents = true)
		{
			// Copies the base first; when _copyModel is some other track type, p is null and the
			// field copies below are skipped.
			base.Copy(_copyModel, _sendEvents);
			GMInstanceTrack_Model p = _copyModel as GMInstanceTrack_Model;
			if (p != null)
			{
				if (m_hasCanvasElement != p.m_hasCanvasElement)
				{
					// Direct field write, so no lock check applies to it.
					m_hasCanvasElement = p.m_hasCanvasElement;
					if (_sendEvents)
					{
						Throw_OnChange("hasCanvasElement");
					}
				}
				if (m_keyframes != p.m_keyframes)
				{
					// Copies p's store into a new KeyframeStore and assigns it via the setter,
					// which applies the lock and deleted checks.
					keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>(p.m_keyframes);
					if (_sendEvents)
					{
						Throw_OnChange("keyframes");
					}
				}
			}
			// Called unconditionally after the copy, with the store that getKeyframeStore now
			// returns.
			GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
		}
		internal override void OverwriteWithModel(SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		{
			// Writes the differing fields straight into the backing fields with no events, and
			// adds one ModelPropertyChange per field for the caller.
			base.OverwriteWithModel(_copyModel, _changeList);
			GMInstanceTrack_Model p = _copyModel as GMInstanceTrack_Model;
			if (p != null)
			{
				if (m_hasCanvasElement != p.m_hasCanvasElement)
				{
					m_hasCanvasElement = p.m_hasCanvasElement;
					_changeList.Add(new SolbeTec.MVC.ModelPropertyChange(this, "hasCanvasElement"));
				}
				if (m_keyframes != p.m_keyframes)
				{
					// Assigns p's store directly, without building a new one the way Copy does.
					m_keyframes = p.m_keyframes;
					_changeList.Add(new SolbeTec.MVC.ModelPropertyChange(this, "keyframes"));
				}
			}
		}
		public override System.Collections.Generic.List<SolbeTec.MVC.ModelBase> AllSubMVCModels()
		{
			// Returns the base list unchanged.
			System.Collections.Generic.List<SolbeTec.MVC.ModelBase> list = base.AllSubMVCModels();
			return list;
		}
		protected override void CreateController()
		{
			// Reached from the controller and view getters only when the field is still null.
			m_controller = CreateAccess(typeof(SolbeTec.MVCFormat.GMInstanceTrack_Controller));
		}
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(SolbeTec.MVCFormat.GMInstanceTrack_View));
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
		/// <summary>
		/// Both this and AddSubMVCDeltas have empty bodies, so the track contributes nothing of its
		/// own to either step.
		/// </summary>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<System.Guid, ConfigDelta> > _configDeltas)
		{
			
		}
		/// @brief  Does a deep clone of the entire model, including object references
		/// @return perfect clone of model
		public GMInstanceTrack_Model Clone()
		{
			return (GMInstanceTrack_Model)base.Clone();
		}
		public override bool supportsKeyframe(System.Type _keyframeType){
			// Matches only GuidInstanceKeyframe by exact Type equality, not the GuidKeyframe
			// element type of the store: supportsKeyframe(typeof(GuidKeyframe)) returns false,
			// since the two types differ.
			return _keyframeType == typeof(SolbeTec.MVC.Sequences.GuidInstanceKeyframe);
		}
		public override SolbeTec.MVC.Sequences.IKeyframeStore getKeyframeStore(){
			return this.keyframes;
		}
		public override SolbeTec.MVC.Sequences.IKeyframeStore createEmptyKeyframeStore(){
			return new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>();
		}
		public override void setKeyframeStore(SolbeTec.MVC.Sequences.IKeyframeStore _store){
			// A store of any other type makes the cast throw InvalidCastException, while null
			// passes. The write then obeys the keyframes setter.
			this.keyframes = ((SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>)_store);
		}
		/// <summary>
		/// Returns null for any canvas and keyframe, and getDopeSheetKey below does the same.
		/// </summary>
		public override SolbeTec.CanvasItem getCanvasItem(SolbeTec.SequenceCanvas canvas, SolbeTec.MVC.Sequences.IKeyframe keyframe){
			return null;
		}
		public override SolbeTec.SequenceDopeSheetKey getDopeSheetKey(SolbeTec.SequenceDopeSheet dopesheet, SolbeTec.MVC.Sequences.IKeyframe keyframe){
			return null;
		}
	}
	/// <summary>
	/// Inspector-facing controller; each property and keyframe method reaches the model through
	/// objectModel.
	/// </summary>
	[Inspectable("GMInstanceTrack", null, 5100, IsLocalised = false)]
	public class GMInstanceTrack_Controller : GMResourceTrack_Controller
	{
		/// <summary>
		/// Gives null when m_pObject is not an instance track model, and the members that use it
		/// then throw NullReferenceException.
		/// </summary>
		private GMInstanceTrack_Model objectModel
		{
			get
			{
				return m_pObject as GMInstanceTrack_Model;
			}
		}
		internal override System.Type ModelType
		{
			get
			{
				return typeof(GMInstanceTrack_Model);
			}
		}
		/// <summary>
		/// Hides the base view member and returns the model's view, created on demand, cast to
		/// GMInstanceTrack_View.
		/// </summary>
		new public GMInstanceTrack_View view
		{
			get
			{
				return m_pObject.view as GMInstanceTrack_View;
			}
		}
		public System.Type parentType
		{
			get
			{
				return typeof(GMResourceTrack_Controller);
			}
		}
		public GMResourceTrack_Controller parent
		{
			get
			{
				return this;
			}
		}
		[Inspectable("hasCanvasElement", "Inspector_Tooltip_hasCanvasElement", 5129, IsLocalised = false)]
		public bool hasCanvasElement
		{
			get
			{
				return objectModel.hasCanvasElement;
			}
			set
			{
				// Guards on locked here; the model setter repeats its own m_locked and m_deleted
				// checks.
				if (!objectModel.locked == true)
				{
					objectModel.hasCanvasElement = value;
				}
			}
		}
		[Inspectable("keyframes", "Inspector_Tooltip_keyframes", 5139, IsLocalised = false)]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> keyframes
		{
			get
			{
				return objectModel.keyframes;
			}
			set
			{
				if (!objectModel.locked == true)
				{
					objectModel.keyframes = value;
				}
			}
		}
		public GMInstanceTrack_Controller(GMInstanceTrack_Model _model)
		: base(_model)
		{
		}
		/// @brief Does a deep clone of the entire controller, including object references
		/// @return perfect clone of object
		public GMInstanceTrack_Controller Clone()
		{
			return (GMInstanceTrack_Controller)base.Clone();
		}
		/// <summary>
		/// Forwards to the model, so the exact GuidInstanceKeyframe match applies here too.
		/// </summary>
		public override bool supportsKeyframe(System.Type _keyframeType){
			return objectModel.supportsKeyframe(_keyframeType);
		}
		public override SolbeTec.MVC.Sequences.IKeyframeStore getKeyframeStore(){
			return objectModel.getKeyframeStore();
		}
		public override SolbeTec.MVC.Sequences.IKeyframeStore createEmptyKeyframeStore(){
			return objectModel.createEmptyKeyframeStore();
		}
		/// <summary>
		/// Passes the store on, so the model's cast and setter rules decide whether it is accepted.
		/// </summary>
		public override void setKeyframeStore(SolbeTec.MVC.Sequences.IKeyframeStore _store){
			objectModel.setKeyframeStore(_store);
		}
		public override SolbeTec.CanvasItem getCanvasItem(SolbeTec.SequenceCanvas canvas, SolbeTec.MVC.Sequences.IKeyframe keyframe){
			return objectModel.getCanvasItem(canvas, keyframe);
		}
		public override SolbeTec.SequenceDopeSheetKey getDopeSheetKey(SolbeTec.SequenceDopeSheet dopesheet, SolbeTec.MVC.Sequences.IKeyframe keyframe){
			return objectModel.getDopeSheetKey(dopesheet, keyframe);
		}
	}
	/// <summary>
	/// Read-only view of the model's two fields; its hasCanvasElement returns true, as the model's
	/// does.
	/// </summary>
	public class GMInstanceTrack_View : GMResourceTrack_View
	{
		private GMInstanceTrack_Model objectModel
		{
			get
			{
				return m_pObject as GMInstanceTrack_Model;
			}
		}
		internal override System.Type ModelType
		{
			get
			{
				return typeof(GMInstanceTrack_Model);
			}
		}
		public System.Type parentType
		{
			get
			{
				return typeof(GMResourceTrack_View);
			}
		}
		public GMResourceTrack_View parent
		{
			get
			{
				return this;
			}
		}
		public bool hasCanvasElement
		{
			get
			{
				return objectModel.hasCanvasElement;
			}
		}
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> keyframes
		{
			get
			{
				return objectModel.keyframes;
			}
		}
	public GMInstanceTrack_View(GMInstanceTrack_Model _model)
	:base(_model)
	{
	}
	public GMInstanceTrack_View Clone()
	{
		return (GMInstanceTrack_View)base.Clone();
	}
	}
}
