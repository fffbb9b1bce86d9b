using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using System.Runtime.Serialization;

namespace SolbeTec.MVCFormat
{
	/// <summary>
	/// Group Track desc
	/// </summary>
	[DataContract]
	public class GMClipMask_Mask_Model : GMGroupTrack_Model
	{
		/// <summary>
		/// The version is parsed on each read, with a fixed value of 1.0.
		/// </summary>
		internal static MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }
		
		/// <summary>
		/// The controller is created on first read and then cached.
		/// </summary>
		public new GMClipMask_Mask_Controller controller { 
			get {
				if (m_controller == null) CreateController();
				return m_controller as GMClipMask_Mask_Controller;
			}
		}
		public new GMClipMask_Mask_View view {
			get {
				if (m_view == null) CreateView();
				return m_view as GMClipMask_Mask_View;
			}
		}

		/// <summary>
		/// The parent type.
		/// </summary>
		public Type parentType{ get { return typeof(GMGroupTrack_Model); } }

		/// <summary>
		/// The parent track.
		/// </summary>
		public GMGroupTrack_Model parent{ get { return this; } }

		private bool m_hasCanvasElement;
		/// <summary>
		/// This determines if this track has it's own canvas element.
		/// </summary>
		[DataMember]
		public override bool hasCanvasElement
		{
			// Reads always report true, so the mask always owns a canvas element.
			get { return true; }
			set {
				// The comparison uses the constant getter, so only writes of false reach the
				// backing field.
				if (m_locked || m_deleted || ComparePropertyValue(value, hasCanvasElement)) return;
				SetConfigProperty("hasCanvasElement", value, ref m_hasCanvasElement);
                Throw_OnChange("hasCanvasElement");
			}
		}
		private bool m_isCanvasElementPersistent;
		/// <summary>
		/// This determines if the keyframes of this track should be persistant, regardless of which keyframe is selected.
		/// </summary>
		[DataMember]
		public override bool isCanvasElementPersistent
		{
			// Reads always report true, so mask keyframes always count as persistent.
			get { return true; }
			set {
				if (m_locked || m_deleted || ComparePropertyValue(value, isCanvasElementPersistent)) return;
				SetConfigProperty("isCanvasElementPersistent", value, ref m_isCanvasElementPersistent);
                Throw_OnChange("isCanvasElementPersistent");
			}
		}
		/// <summary>
		/// Group Track desc
		/// </summary>
		public GMClipMask_Mask_Model() : base() 
		{
			m_modelName = "GMClipMask_Mask";
			m_mvcversion = LatestMVCVersion;
			// Reordering is disabled so the mask keeps its fixed place in the parent's two-entry
			// list.
			allowReorder = false;
			 
			// This name is the key the clip mask track uses in getMaskTrack. Changing it breaks
			// that lookup and the active state.
			name = "mask";
		}
		/// <summary>
		/// Group Track desc
		/// </summary>
		public GMClipMask_Mask_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager) 
		{
			m_modelName = "GMClipMask_Mask";
			m_mvcversion = LatestMVCVersion;
			// Reordering is disabled here as well, the same as in the parameterless constructor.
			allowReorder = false;
			 
			name = "mask";
		}
		/// <summary>
		/// Group Track desc
		/// </summary>
		public GMClipMask_Mask_Model(Guid _id, ModelManager _pModelManager, GMClipMask_Mask_Model _cloneModel) : base(_id, _pModelManager, _cloneModel) 
		{
			m_modelName = "GMClipMask_Mask";
		}

		/// <summary>
		/// Copies the data from the model specified
		/// </summary>
		/// <param name="_copyModel">The model to copy from.</param>
		/// <param name="_sendEvents">Whether to send the OnChanged events for the properties that are different when completing the copy operation.</param>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base copy runs before the local fields are compared.
			base.Copy(_copyModel, _sendEvents);
			GMClipMask_Mask_Model copyModel = _copyModel as GMClipMask_Mask_Model;
			if (copyModel != null)
			{
				// The field is changed and its event raised only when the value differs and
				// _sendEvents is true.
				if (this.m_hasCanvasElement != copyModel.m_hasCanvasElement) { this.m_hasCanvasElement = copyModel.m_hasCanvasElement; if (_sendEvents) { Throw_OnChange("hasCanvasElement"); } }
				if (this.m_isCanvasElementPersistent != copyModel.m_isCanvasElementPersistent) { this.m_isCanvasElementPersistent = copyModel.m_isCanvasElementPersistent; if (_sendEvents) { Throw_OnChange("isCanvasElementPersistent"); } }
			}
			// This post-clone step always runs last, even if the source is another type.
			GMTracks.PostCloneBaseTrack(this, getKeyframeStore());
		}

		// used by reload file to overwrite with values from model
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			// The base runs first. Changes are collected into _changeList instead of raising
			// events.
			base.OverwriteWithModel(_copyModel, _changeList);
			GMClipMask_Mask_Model copyModel = _copyModel as GMClipMask_Mask_Model;
			if (copyModel != null)
			{
			
			    //BaseProperty
				if (this.m_hasCanvasElement != copyModel.m_hasCanvasElement) { this.m_hasCanvasElement = copyModel.m_hasCanvasElement; _changeList.Add(new ModelPropertyChange(this, "hasCanvasElement")); } 
				
			    //BaseProperty
				if (this.m_isCanvasElementPersistent != copyModel.m_isCanvasElementPersistent) { this.m_isCanvasElementPersistent = copyModel.m_isCanvasElementPersistent; _changeList.Add(new ModelPropertyChange(this, "isCanvasElementPersistent")); } 
			}
		}

		/// <summary>
		/// Example function to get a list of all sub tracks.
		/// </summary>
		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> models = base.AllSubMVCModels();
			
			return models;
		}
			/// <summary>
		/// This creates the controller.
		/// </summary>
		protected override void CreateController() {
			// This builds the mask controller bound to this model.
			m_controller = CreateAccess(typeof(GMClipMask_Mask_Controller));
		}

		/// <summary>
		/// This creates the view.
		/// </summary>
		protected override void CreateView() {
			m_view = CreateAccess(typeof(GMClipMask_Mask_View));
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
		/// This is empty: the mask adds no config deltas of its own.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}

		public GMClipMask_Mask_Model Clone() { return (GMClipMask_Mask_Model)base.Clone(); }
		
				
		/// <summary>
		/// Get the canvas item for a canvas
		/// </summary>
		/// <param name="canvas">Canvas.</param>
		public override CanvasItem getCanvasItem(SequenceCanvas canvas, IKeyframe keyframe)
		{
			// The mask provides no canvas item of its own and always returns null.
			return null;
		}
		
		/// <summary>
		/// Gets the dope sheet key for a dope sheet
		/// </summary>
		public override SequenceDopeSheetKey getDopeSheetKey(SequenceDopeSheet dopesheet, IKeyframe keyframe)
		{
			// The mask provides no dope sheet key and always returns null.
			return null;
		}
	}
}
