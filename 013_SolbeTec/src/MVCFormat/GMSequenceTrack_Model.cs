/*
 * Defines the sequence track model, a GMResourceTrack model whose keyframe store holds
 * GuidKeyframe entries. It keeps a store and a canvas flag behind the base config-property
 * helpers, raising Throw_OnChange on writes. Its two non-clone constructors also set traits to
 * ChildrenShouldIgnoreOrigin. Controller and view objects are made on demand through CreateAccess.
 * Copy and OverwriteWithModel take both fields from another sequence track, with events or with a
 * change list respectively.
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
	public class GMSequenceTrack_Model : GMResourceTrack_Model
	{
		/// <summary>
		/// Reparsed on each read; the default and id constructors save the result in m_mvcversion.
		/// </summary>
		internal static MVCVersion LatestMVCVersion => MVCVersion.Parse("1.1");
		/// <summary>
		/// Created by CreateController on the first read and cast, giving null for any other type.
		/// </summary>
		public GMSequenceTrack_Controller controller
		{
			get
			{
				if (m_controller == null==true)
				{
					CreateController();
				}
				return m_controller as GMSequenceTrack_Controller;
			}
		}
		public GMSequenceTrack_View view
		{
			get
			{
				if (m_view == null==true)
				{
					CreateView();
				}
				return m_view as GMSequenceTrack_View;
			}
		}
		
		
		/// <summary>
		/// Base model type paired with parent, which returns this object typed as that base.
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
		private bool m_hasCanvasElement;
		[DataMember]
		public override bool hasCanvasElement
		{
			get
			{
				// Always true; the field is not consulted.
				return true;
			}
			set
			{
				// Because the comparison is against true, setting true is ignored. Setting false
				// on an unlocked, undeleted model stores it and raises a change, but reads stay
				// true.
				if (!m_locked && !m_deleted && !ComparePropertyValue(value, hasCanvasElement))
				{
					SetConfigProperty("hasCanvasElement", value, ref m_hasCanvasElement);
					Throw_OnChange("hasCanvasElement");
				}
			}
		}
		private SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> m_keyframes;
		[DataMember]
		public SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe> keyframes
		{
			get
			{
				// Passes the field and name to GetConfigProperty and casts the result to the
				// GuidKeyframe store.
				return (SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>)GetConfigProperty("keyframes", m_keyframes);
			}
			set
			{
				// No equality check, so each accepted write raises a change even when the same
				// store is set again.
				if (!m_locked && !m_deleted)
				{
					SetConfigProperty("keyframes", value, ref m_keyframes);
					Throw_OnChange("keyframes");
				}
			}
		}
		public GMSequenceTrack_Model()
		: base()
		{
			m_modelName = "GMSequenceTrack";
			m_mvcversion = LatestMVCVersion;
			this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>();
			// Set after the store, only in the default and id constructors; the clone constructor
			// below leaves traits untouched.
			traits = SolbeTec.MVC.Sequences.eTrackTraits.ChildrenShouldIgnoreOrigin;
		}
		public GMSequenceTrack_Model(System.Guid _id,SolbeTec.MVC.ModelManager _pModelManager)
		: base(_id,_pModelManager)
		{
			m_modelName = "GMSequenceTrack";
			m_mvcversion = LatestMVCVersion;
			this.keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>();
			traits = SolbeTec.MVC.Sequences.eTrackTraits.ChildrenShouldIgnoreOrigin;
		}
		/// <summary>
		/// Sets only the name, leaving version, keyframes and traits untouched in this body.
		/// </summary>
		public GMSequenceTrack_Model(System.Guid _id,SolbeTec.MVC.ModelManager _pModelManager,GMSequenceTrack_Model _cloneModel)
		:base(_id,_pModelManager,_cloneModel)
		{
			m_modelName = "GMSequenceTrack";
		}
		//implement ModelBase::Copy
		public override void Copy(SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents = true)
		{
			// Base copy comes first; when _copyModel is not a sequence track, p is null and only
			// the post-clone call below follows.
			base.Copy(_copyModel, _sendEvents);
			GMSequenceTrack_Model p = _copyModel as GMSequenceTrack_Model;
			if (p != null)
			{
				if (m_hasCanvasElement != p.m_hasCanvasElement)
				{
					m_hasCanvasElement = p.m_hasCanvasElement;
					if (_sendEvents)
					{
						Throw_OnChange("hasCanvasElement");
					}
				}
				if (m_keyframes != p.m_keyframes)
				{
					// A fresh store copied from p's store, assigned through the setter so that the
					// lock and deleted checks apply.
					keyframes = new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>(p.m_keyframes);
					if (_sendEvents)
					{
						Throw_OnChange("keyframes");
					}
				}
			}
			// Runs after every Copy, using the store the model now holds.
			GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
		}
		internal override void OverwriteWithModel(SolbeTec.MVC.ModelBase _copyModel, List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		{
			// Writes fields directly with no events, and lists each changed field in _changeList
			// for the caller.
			base.OverwriteWithModel(_copyModel, _changeList);
			GMSequenceTrack_Model p = _copyModel as GMSequenceTrack_Model;
			if (p != null)
			{
				if (m_hasCanvasElement != p.m_hasCanvasElement)
				{
					m_hasCanvasElement = p.m_hasCanvasElement;
					_changeList.Add(new SolbeTec.MVC.ModelPropertyChange(this, "hasCanvasElement"));
				}
				if (m_keyframes != p.m_keyframes)
				{
					// Takes p's store itself rather than building a copy as Copy does.
					m_keyframes = p.m_keyframes;
					_changeList.Add(new SolbeTec.MVC.ModelPropertyChange(this, "keyframes"));
				}
			}
		}
		public override System.Collections.Generic.List<SolbeTec.MVC.ModelBase> AllSubMVCModels()
		{
			System.Collections.Generic.List<SolbeTec.MVC.ModelBase> list = base.AllSubMVCModels();
			return list;
		}
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(SolbeTec.MVCFormat.GMSequenceTrack_Controller));
		}
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(SolbeTec.MVCFormat.GMSequenceTrack_View));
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
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
		}
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<System.Guid, ConfigDelta> > _configDeltas)
		{
			
		}
		/// @brief  Does a deep clone of the entire model, including object references
		/// @return perfect clone of model
		public GMSequenceTrack_Model Clone()
		{
			return (GMSequenceTrack_Model)base.Clone();
		}
		public override bool supportsKeyframe(System.Type _keyframeType){
			// Exact match on GuidSequenceKeyframe, which is not the store's GuidKeyframe type, so
			// typeof(GuidKeyframe) returns false.
			return _keyframeType == typeof(SolbeTec.MVC.Sequences.GuidSequenceKeyframe);
		}
		public override SolbeTec.MVC.Sequences.IKeyframeStore getKeyframeStore(){
			return this.keyframes;
		}
		public override SolbeTec.MVC.Sequences.IKeyframeStore createEmptyKeyframeStore(){
			return new SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>();
		}
		public override void setKeyframeStore(SolbeTec.MVC.Sequences.IKeyframeStore _store){
			// Throws InvalidCastException for any other store type, while null passes, and then
			// follows the keyframes setter rules.
			this.keyframes = ((SolbeTec.MVC.Sequences.KeyframeStore<SolbeTec.MVC.Sequences.GuidKeyframe>)_store);
		}
		/// <summary>
		/// No canvas item for any keyframe; getDopeSheetKey below likewise returns null.
		/// </summary>
		public override SolbeTec.CanvasItem getCanvasItem(SolbeTec.SequenceCanvas canvas, SolbeTec.MVC.Sequences.IKeyframe keyframe){
			return null;
		}
		public override SolbeTec.SequenceDopeSheetKey getDopeSheetKey(SolbeTec.SequenceDopeSheet dopesheet, SolbeTec.MVC.Sequences.IKeyframe keyframe){
			return null;
		}
	}
}
