using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using System.Runtime.Serialization;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// This is the model that holds the data for the clip mask.
	/// </summary>
	[DataContract]
	public class GMClipMaskTrack_Model : GMComponentTrack_Model
	{
		/// <summary>
		/// The model version is parsed fresh on each read, so every call returns a new 1.0
		/// instance.
		/// </summary>
		internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }
		
		/// <summary>
		/// The controller is created lazily on first read and cached in m_controller. Later reads
		/// reuse it.
		/// </summary>
		public new GMClipMaskTrack_Controller controller { 
			get {
				if (m_controller == null) CreateController();
				return m_controller as GMClipMaskTrack_Controller;
			}
		}
		/// <summary>
		/// The view is created lazily on first read and cached in m_view, the same way as the
		/// controller.
		/// </summary>
		public new GMClipMaskTrack_View view {
			get {
				if (m_view == null) CreateView();
				return m_view as GMClipMaskTrack_View;
			}
		}

		/// <summary>
		/// The parent type.
		/// </summary>
		public Type parentType{ get { return typeof(GMComponentTrack_Model); } }

		/// <summary>
		/// The parent track.
		/// </summary>
		public GMComponentTrack_Model parent{ get { return this; } }

		/// <summary>
		/// This field is stored and carried through Copy and OverwriteWithModel, but the getter
		/// below never reads it.
		/// </summary>
		private bool m_allowChildren = false;
		/// <summary>
		/// This allows sub tracks to be added under the clip mask.
		/// </summary>
		[DataMember]
		public override bool allowChildren
		{
			// Reads always report false, whatever has been stored, so no sub-tracks can be added
			// beyond the fixed mask and subject.
			get { return false; }
			set {
				// The comparison uses the getter's constant. Setting false therefore returns at
				// once, and only true reaches the store.
				if (m_locked || m_deleted || ComparePropertyValue(value, allowChildren)) return;
				SetConfigProperty("allowChildren", value, ref m_allowChildren);
                Throw_OnChange("allowChildren");
			}
		}
		private bool m_hasCanvasElement;
		/// <summary>
		/// This determines if this track has it's own canvas element.
		/// </summary>
		[DataMember]
		public override bool hasCanvasElement
		{
			// Reads always report true, so this track always has its own canvas element.
			get { return true; }
			set {
				// Because the getter always returns true, setting true is a no-op. Only false is
				// written to the backing field.
				if (m_locked || m_deleted || ComparePropertyValue(value, hasCanvasElement)) return;
				SetConfigProperty("hasCanvasElement", value, ref m_hasCanvasElement);
                Throw_OnChange("hasCanvasElement");
			}
		}
		private bool m_isCanvasElementActive = false;
		/// <summary>
		/// Used in conjunction with hasCanvasElement.  This determines if the canvas element is currently active or not.
		/// </summary>
		[DataMember]
		public override bool isCanvasElementActive
		{
			// This is derived, not stored: it is true only when both the "mask" and "subject"
			// sub-tracks are found by name. For example, with only the mask present it is false,
			// and with both present it is true.
			get { return this.getSubjectTrack()!=null && this.getMaskTrack()!=null; }
			set {
				// The comparison uses the derived value. A write is stored only when it differs
				// from the current presence of both sub-tracks.
				if (m_locked || m_deleted || ComparePropertyValue(value, isCanvasElementActive)) return;
				SetConfigProperty("isCanvasElementActive", value, ref m_isCanvasElementActive);
                Throw_OnChange("isCanvasElementActive");
			}
		}
		private bool m_isCanvasElementPersistent;
		/// <summary>
		/// This determines if the keyframes of this track should be persistant, regardless of which keyframe is selected.
		/// </summary>
		[DataMember]
		public override bool isCanvasElementPersistent
		{
			// Reads always report true, so keyframes are treated as persistent regardless of
			// selection.
			get { return true; }
			set {
				// Setting true is a no-op because the comparison uses the constant getter.
				if (m_locked || m_deleted || ComparePropertyValue(value, isCanvasElementPersistent)) return;
				SetConfigProperty("isCanvasElementPersistent", value, ref m_isCanvasElementPersistent);
                Throw_OnChange("isCanvasElementPersistent");
			}
		}
		/// <summary>
		/// Clip Mask Track desc
		/// </summary>
		public GMClipMaskTrack_Model() : base() {
			// This name identifies the model type, and each of the three constructors sets it.
			m_modelName = "GMClipMaskTrack";
			m_mvcversion = LatestMVCVersion;
			// The track's display name defaults to "clipping_mask" for newly created tracks.
			name = "clipping_mask";
			
			// New tracks always start with the fixed mask and subject pair.
			setDefaultTracks();
		}
		/// <summary>
		/// Clip Mask Track desc
		/// </summary>
		public GMClipMaskTrack_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager) {
			m_modelName = "GMClipMaskTrack";
			m_mvcversion = LatestMVCVersion;
			name = "clipping_mask";
			
			setDefaultTracks();
		}
		/// <summary>
		/// Clip Mask Track desc
		/// </summary>
		public GMClipMaskTrack_Model(Guid _id, ModelManager _pModelManager, GMClipMaskTrack_Model _cloneModel) : base(_id, _pModelManager, _cloneModel) {
			m_modelName = "GMClipMaskTrack";
		}

		/// <summary>
		/// Copies the data from the model specified
		/// </summary>
		/// <param name="_copyModel">The model to copy from.</param>
		/// <param name="_sendEvents">Whether to send the OnChanged events for the properties that are different when completing the copy operation.</param>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base copy runs first, so shared state is in place before these fields are
			// compared.
			base.Copy(_copyModel, _sendEvents);
			GMClipMaskTrack_Model copyModel = _copyModel as GMClipMaskTrack_Model;
			if (copyModel != null)
			{
				// A field is overwritten and its change event raised only when it differs. Events
				// are suppressed when _sendEvents is false.
				if (this.m_allowChildren != copyModel.m_allowChildren) { this.m_allowChildren = copyModel.m_allowChildren; if (_sendEvents) { Throw_OnChange("allowChildren"); } }
				if (this.m_hasCanvasElement != copyModel.m_hasCanvasElement) { this.m_hasCanvasElement = copyModel.m_hasCanvasElement; if (_sendEvents) { Throw_OnChange("hasCanvasElement"); } }
				if (this.m_isCanvasElementActive != copyModel.m_isCanvasElementActive) { this.m_isCanvasElementActive = copyModel.m_isCanvasElementActive; if (_sendEvents) { Throw_OnChange("isCanvasElementActive"); } }
				if (this.m_isCanvasElementPersistent != copyModel.m_isCanvasElementPersistent) { this.m_isCanvasElementPersistent = copyModel.m_isCanvasElementPersistent; if (_sendEvents) { Throw_OnChange("isCanvasElementPersistent"); } }
			}
			// This post-clone step runs last, after all fields are copied, and it runs even when
			// the source is another model type.
			GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
		}

		// used by reload file to overwrite with values from model
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			// The base overwrite runs first. Differences here are recorded in _changeList rather
			// than raised as events.
			base.OverwriteWithModel(_copyModel, _changeList);
			GMClipMaskTrack_Model copyModel = _copyModel as GMClipMaskTrack_Model;
			if (copyModel != null)
			{
			
			    //BaseProperty
				if (this.m_allowChildren != copyModel.m_allowChildren) { this.m_allowChildren = copyModel.m_allowChildren; _changeList.Add(new ModelPropertyChange(this, "allowChildren")); } 
				
			    //BaseProperty
				if (this.m_hasCanvasElement != copyModel.m_hasCanvasElement) { this.m_hasCanvasElement = copyModel.m_hasCanvasElement; _changeList.Add(new ModelPropertyChange(this, "hasCanvasElement")); } 
				
			    //BaseProperty
				if (this.m_isCanvasElementActive != copyModel.m_isCanvasElementActive) { this.m_isCanvasElementActive = copyModel.m_isCanvasElementActive; _changeList.Add(new ModelPropertyChange(this, "isCanvasElementActive")); } 
				
			    //BaseProperty
				if (this.m_isCanvasElementPersistent != copyModel.m_isCanvasElementPersistent) { this.m_isCanvasElementPersistent = copyModel.m_isCanvasElementPersistent; _changeList.Add(new ModelPropertyChange(this, "isCanvasElementPersistent")); } 
			}
		}

		/// <summary>
		/// Example function to get a list of all sub tracks.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			// No extra sub-models are added here. The mask and subject come through the base list.
			List<ModelBase> models = base.AllSubMVCModels();
			
			return models;
		}
			/// <summary>
		/// This creates the controller.
		/// </summary>
		protected override void CreateController() {
			// CreateAccess builds the controller bound to this model.
			m_controller = CreateAccess(typeof(GMClipMaskTrack_Controller));
		}

		/// <summary>
		/// This creates the view.
		/// </summary>
		protected override void CreateView() {
			// CreateAccess builds the view bound to this model.
			m_view = CreateAccess(typeof(GMClipMaskTrack_View));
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
		
		/// <summary>
		/// Called by the config manager to push within the context of a config.
		/// </summary>
		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}

		/// <summary>
		/// Called by the config manager to pop a config that was pushed using PushConfig_Collections.
		/// </summary>
		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}
		
		/// <summary>
		/// Called from ModelBase.MVCConfigsFunction to invoke the given method.
		/// </summary>
		/// <param name="_method">Method object representing the methof to be invoked.</param>
		/// <param name="_params">List of parameters to pass to the method.</param>
		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
		}

		/// <summary>
		/// This is empty on purpose: this track contributes no config deltas of its own.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		public GMClipMaskTrack_Model Clone() { return (GMClipMaskTrack_Model)base.Clone(); }
		
		/// <summary>
		/// This replaces the whole track list, with mask first and subject second. Calling it again
		/// discards any existing sub-tracks and creates fresh ones through the model manager.
		/// </summary>
		public void setDefaultTracks() {
			
			GMClipMask_Mask_Model mask = IDE.ModelManager.CreateObject<GMClipMask_Mask_Model>("GMClipMask_Mask");
			GMClipMask_Subject_Model subj = IDE.ModelManager.CreateObject<GMClipMask_Subject_Model>("GMClipMask_Subject");
			
			this.tracks = new List<GMBaseTrack_Model>(2){ mask, subj };
			
		}
		
		/// <summary>
		/// The lookup is by the name "mask", set in the mask model's constructor. Renaming that
		/// track makes this return null and turns isCanvasElementActive false.
		/// </summary>
		public GMBaseTrack_Controller getMaskTrack() {
			return this.getTrackByName("mask");
		}
		
		/// <summary>
		/// The lookup is by the name "subject". A null result means the subject is missing, and the
		/// track reports as inactive.
		/// </summary>
		public GMBaseTrack_Controller getSubjectTrack() {
			return this.getTrackByName("subject");
		}
		
				
		/// <summary>
		/// Get the canvas item for a canvas
		/// </summary>
		/// <param name="canvas">Canvas.</param>
		public override CanvasItem getCanvasItem(SequenceCanvas canvas, IKeyframe keyframe)
		{
			// The clip mask track supplies no canvas item of its own, so null is always returned.
			return null;
		}
		
		/// <summary>
		/// Gets the dope sheet key for a dope sheet
		/// </summary>
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe)
		{
			// There is no dope sheet key for this track, so null is always returned.
			return null;
		}
	}
}
