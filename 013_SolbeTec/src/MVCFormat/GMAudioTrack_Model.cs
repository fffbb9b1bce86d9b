/*
 * Defines the audio keyframe track as a model, controller and view built on GMResourceTrack. The
 * model holds the state: a store of AudioKeyframe entries and a canvas flag. Both are read and
 * written through the base config-property helpers and announced with Throw_OnChange. The model
 * creates the controller and view lazily through CreateAccess, and each of them reaches back to
 * the model through m_pObject. The controller forwards edits and keyframe-store calls to the
 * model, while the view only reads. Copy pulls both fields from another audio track and raises
 * events, whereas OverwriteWithModel records the same changes in a list instead.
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
	public class GMAudioTrack_Model : GMResourceTrack_Model
	{
		/// <summary>
		/// Expression-bodied, so each read parses the string again and returns a new MVCVersion;
		/// only the two non-clone constructors copy it into m_mvcversion.
		/// </summary>
		internal static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.0");
		/// <summary>
		/// Built on the first read by CreateController and then cast; the cast yields null if
		/// m_controller holds some other type.
		/// </summary>
		public GMAudioTrack_Controller controller
		{
			get
			{
				if (m_controller == null==true)
				{
					CreateController();
				}
				return m_controller as GMAudioTrack_Controller;
			}
		}
		/// <summary>
		/// Created lazily by CreateView in the same way as the controller.
		/// </summary>
		public GMAudioTrack_View view
		{
			get
			{
				if (m_view == null==true)
				{
					CreateView();
				}
				return m_view as GMAudioTrack_View;
			}
		}
		
		
		/// <summary>
		/// Names the base model type that parent is exposed as; parent is this same object, typed
		/// as that base.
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
		/// Written by the setter, Copy and OverwriteWithModel, but the getter below never reads it.
		/// </summary>
		private bool m_hasCanvasElement;
		[DataMember]
		public override bool hasCanvasElement
		{
			// Returns true whatever m_hasCanvasElement holds.
			get
			{
				return true;
			}
			set
			{
				// Compares against the getter, which is always true, so assigning true does
				// nothing. Assigning false on an unlocked, undeleted model stores false in the
				// field and raises a change, yet reads still return true.
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, hasCanvasElement))
				{
					SetConfigProperty("hasCanvasElement", value, ref m_hasCanvasElement);
					Throw_OnChange("hasCanvasElement");
				}
			}
		}
		/// <summary>
		/// Every model built by the first two constructors starts with an empty store.
		/// </summary>
		private SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.AudioKeyframe> m_keyframes;
		[DataMember]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.AudioKeyframe> keyframes
		{
			get
			{
				// The backing field is passed to GetConfigProperty along with the name, and the
				// result is cast back to the typed store.
				return (SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.AudioKeyframe>)GetConfigProperty("keyframes", m_keyframes);
			}
			set
			{
				// There is no equality check, so any assignment on an unlocked, undeleted model
				// writes through SetConfigProperty and raises a change, even when the same store
				// is set again.
				if (!m_locked && !m_deleted)
				{
					SetConfigProperty("keyframes", value, ref m_keyframes);
					Throw_OnChange("keyframes");
				}
			}
		}
		public GMAudioTrack_Model()
		: base()
		{
			m_modelName = "GMAudioTrack";
			m_mvcversion = LatestMVCVersion;
			// Goes through the property rather than the field, so the lock and deleted checks and
			// the change event apply here as well.
			this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.AudioKeyframe>();
		}
		public GMAudioTrack_Model(System.Guid _id,SolbeTec.MVC.ModelManager _pModelManager)
		: base(_id,_pModelManager)
		{
			m_modelName = "GMAudioTrack";
			m_mvcversion = LatestMVCVersion;
			this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.AudioKeyframe>();
		}
		/// <summary>
		/// Clone constructor; this body sets the name only and touches neither m_mvcversion nor
		/// keyframes.
		/// </summary>
		public GMAudioTrack_Model(System.Guid _id,SolbeTec.MVC.ModelManager _pModelManager,GMAudioTrack_Model _cloneModel)
		:base(_id,_pModelManager,_cloneModel)
		{
			m_modelName = "GMAudioTrack";
		}
		//implement ModelBase::Copy
		public override void Copy(SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents = true)
		{
			// Base state is copied first. If _copyModel is not a GMAudioTrack_Model, p is null,
			// and only the base copy and the post-clone call at the end run.
			base.Copy(_copyModel, _sendEvents);
			GMAudioTrack_Model p = _copyModel as GMAudioTrack_Model;
			if (p != null)
			{
				if (m_hasCanvasElement != p.m_hasCanvasElement)
				{
					// The flag is written straight to the field, with no lock check.
					m_hasCanvasElement = p.m_hasCanvasElement;
					if (_sendEvents)
					{
						Throw_OnChange("hasCanvasElement");
					}
				}
				if (m_keyframes != p.m_keyframes)
				{
					// Builds a new store from p's store and assigns it through the property
					// setter, so the lock and deleted checks apply to this write.
					keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.AudioKeyframe>(p.m_keyframes);
					if (_sendEvents)
					{
						Throw_OnChange("keyframes");
					}
				}
			}
			// Runs at the end of every Copy, whatever the type of _copyModel, and receives the
			// store that getKeyframeStore returns after the copy.
			GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
		}
		internal override void OverwriteWithModel(SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		{
			// Unlike Copy, this writes fields directly and raises no events. Each field that
			// differs is appended to _changeList so the caller can report it.
			base.OverwriteWithModel(_copyModel, _changeList);
			GMAudioTrack_Model p = _copyModel as GMAudioTrack_Model;
			if (p != null)
			{
				if (m_hasCanvasElement != p.m_hasCanvasElement)
				{
					m_hasCanvasElement = p.m_hasCanvasElement;
					_changeList.Add(new SolbeTec.MVC.ModelPropertyChange(this, "hasCanvasElement"));
				}
				if (m_keyframes != p.m_keyframes)
				{
					// Takes p's store as is rather than constructing a new one as Copy does.
					m_keyframes = p.m_keyframes;
					_changeList.Add(new SolbeTec.MVC.ModelPropertyChange(this, "keyframes"));
				}
			}
		}
		public override System.Collections.Generic.List<SolbeTec.MVC.ModelBase> AllSubMVCModels()
		{
			// Adds nothing to the base list.
			System.Collections.Generic.List<SolbeTec.MVC.ModelBase> list = base.AllSubMVCModels();
			return list;
		}
		protected override void CreateController()
		{
			// The controller and view properties reach this method and CreateView only when their
			// field is still null.
			m_controller = CreateAccess(typeof(SolbeTec.MVCFormat.GMAudioTrack_Controller));
		}
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(SolbeTec.MVCFormat.GMAudioTrack_View));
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
		/// Empty, so this track adds no handling of its own to config calls here or to sub-model
		/// deltas below.
		/// </summary>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<System.Guid, ConfigDelta> > _configDeltas)
		{
			
		}
		/// @brief  Does a deep clone of the entire model, including object references
		/// @return perfect clone of model
		public GMAudioTrack_Model Clone()
		{
			return (GMAudioTrack_Model)base.Clone();
		}
		/// <summary>
		/// Uses exact Type equality, so only AudioKeyframe itself matches and a subclass of it does
		/// not.
		/// </summary>
		public override bool supportsKeyframe(System.Type _keyframeType){
			return _keyframeType == typeof(SolbeTec.MVC.Sequences.AudioKeyframe);
		}
		public override SolbeTec.MVC.Sequences.IKeyframeStore getKeyframeStore(){
			return this.keyframes;
		}
		public override SolbeTec.MVC.Sequences.IKeyframeStore createEmptyKeyframeStore(){
			return new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.AudioKeyframe>();
		}
		public override void setKeyframeStore(SolbeTec.MVC.Sequences.IKeyframeStore _store){
			// The cast throws InvalidCastException for any store that is not a KeyframeStore of
			// AudioKeyframe, though null passes. The assignment then follows the keyframes setter
			// rules.
			this.keyframes = ((SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.AudioKeyframe>)_store);
		}
		/// <summary>
		/// Returns null for every keyframe, as getDopeSheetKey does below.
		/// </summary>
		public override SolbeTec.CanvasItem getCanvasItem(SolbeTec.SequenceCanvas canvas, SolbeTec.MVC.Sequences.IKeyframe keyframe){
			return null;
		}
		public override SolbeTec.SequenceDopeSheetKey getDopeSheetKey(SolbeTec.SequenceDopeSheet dopesheet, SolbeTec.MVC.Sequences.IKeyframe keyframe){
			return null;
		}
	}
	/// <summary>
	/// Controller exposed to the inspector; its members read and write the model through
	/// objectModel.
	/// </summary>
	[Inspectable("GMAudioTrack", null, 5501, IsLocalised = false)]
	public class GMAudioTrack_Controller : GMResourceTrack_Controller
	{
		/// <summary>
		/// Yields null if m_pObject is not a GMAudioTrack_Model, in which case the members that use
		/// it throw NullReferenceException.
		/// </summary>
		private GMAudioTrack_Model objectModel
		{
			get
			{
				return m_pObject as GMAudioTrack_Model;
			}
		}
		internal override System.Type ModelType
		{
			get
			{
				return typeof(GMAudioTrack_Model);
			}
		}
		/// <summary>
		/// The new keyword hides the base view property with one typed as the audio view. The
		/// model's lazily created view is read through m_pObject.
		/// </summary>
		new public GMAudioTrack_View view
		{
			get
			{
				return m_pObject.view as GMAudioTrack_View;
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
		[Inspectable("hasCanvasElement", "Inspector_Tooltip_hasCanvasElement", 5530, IsLocalised = false)]
		public bool hasCanvasElement
		{
			get
			{
				return objectModel.hasCanvasElement;
			}
			set
			{
				// Checks locked here, and the model setter then checks m_locked and m_deleted
				// again before writing.
				if (!objectModel.locked == true)
				{
					objectModel.hasCanvasElement = value;
				}
			}
		}
		[Inspectable("keyframes", "Inspector_Tooltip_keyframes", 5540, IsLocalised = false)]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.AudioKeyframe> keyframes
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
		public GMAudioTrack_Controller(GMAudioTrack_Model _model)
		: base(_model)
		{
		}
		/// @brief Does a deep clone of the entire controller, including object references
		/// @return perfect clone of object
		public GMAudioTrack_Controller Clone()
		{
			return (GMAudioTrack_Controller)base.Clone();
		}
		/// <summary>
		/// Each keyframe method forwards to the model, so the exact-type match, the store cast and
		/// the null returns there apply unchanged.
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
	/// A read-only view: it exposes getters only, so hasCanvasElement reads true here as well.
	/// </summary>
	public class GMAudioTrack_View : GMResourceTrack_View
	{
		private GMAudioTrack_Model objectModel
		{
			get
			{
				return m_pObject as GMAudioTrack_Model;
			}
		}
		internal override System.Type ModelType
		{
			get
			{
				return typeof(GMAudioTrack_Model);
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
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.AudioKeyframe> keyframes
		{
			get
			{
				return objectModel.keyframes;
			}
		}
	public GMAudioTrack_View(GMAudioTrack_Model _model)
	:base(_model)
	{
	}
	public GMAudioTrack_View Clone()
	{
		return (GMAudioTrack_View)base.Clone();
	}
	}
}
