using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SolbeTec.Resources;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;
using SolbeTec.Inspector;
using System.Reflection;

namespace SolbeTec.MVCFormat
{
    /// <summary>
    /// Holds a process-wide event; static, so every subscriber hears every curve change.
    /// </summary>
    internal static class AnimCurveHelper
    {
        /// <summary>
        /// Being weak, this event should not keep subscribers alive, so a subscriber can be
        /// collected without unsubscribing first.
        /// </summary>
        public static WeakEvent<EmptyCallback> OnAnyAnimCurveChanged = new WeakEvent<EmptyCallback>();
    }
#region $GenDocs { "descriptionSummary" : "", "descriptionRemarks" : "", "exampleUsage" : "" }
	/// <summary>
	/// 
	/// Model 'GMCurvePoint' :
	/// </summary>
#endregion // $GenDocs

	[DataContract]
	public class GMCurvePoint_Model : ModelBase
	{
		#region Properties
		private float m_x = 0f;
		private float m_value = 0f;
		/// <summary>
		/// Null means no control points; Copy and OverwriteWithModel keep null as null and never
		/// turn it into an empty list.
		/// </summary>
		private List<point> m_controlPoints = null;
		#endregion

		/// <summary>
		/// Is generated automatically, for versioning purposes.
		/// </summary>
		internal static MVCVersion LatestMVCVersion { get{ return MVCVersion.Parse("1.0"); } }

		/// <summary>
		/// Get the GMCurvePoint Controller associated with this model.
		/// </summary>
		public GMCurvePoint_Controller controller { 
			get { 
				// The controller is created lazily on first access and then reused for the model's
				// lifetime.
				if (m_controller == null) CreateController();
				return m_controller as GMCurvePoint_Controller; 	
			} 
		}
		/// <summary>
		/// Get the GMCurvePoint View associated with this model.
		/// </summary>
		public GMCurvePoint_View view { 
			get { 
				// Like the controller, the view is built on first use and cached.
				if (m_view == null) CreateView();
				return m_view as GMCurvePoint_View; 	
			} 
		}
		
		#region // $InheritanceDefinitionModel
		/// <summary>
		/// Get the type of the base model that this model inherits from.
		/// </summary>
      public Type parentType { get { return typeof(ModelBase); } }
      /// <summary>
      /// Get the base model that this model inherits from.
      /// </summary>
      public ModelBase parent { get { return this; } }
		#endregion

    	#region // $MVCFormat_ModelInternals
		#endregion
	
		#region // $ModelProperties
		/// <summary>
		/// Get/set the 'x' model property. This will not inform anything as this is a model, to do any procedure based off property changing, please use the according controller.
		/// </summary>
		[DataMember]
		public float x
		{
			// A value from the active configuration, if any, takes precedence over the stored
			// field m_x.
			get { return (float)GetConfigProperty("x", m_x); }
			set 
			{
				// Locked or deleted models ignore writes, and an equal value is skipped so no
				// change event fires for a no-op.
				if (m_locked || m_deleted || ComparePropertyValue(value, x)) return;
				SetConfigProperty("x", value, ref m_x);
				Throw_OnChange("x");
			}
		}
		/// <summary>
		/// Get/set the 'value' model property. This will not inform anything as this is a model, to do any procedure based off property changing, please use the according controller.
		/// </summary>
		[DataMember]
		public float value
		{
			get { return (float)GetConfigProperty("value", m_value); }
			set 
			{
				// this.value is needed because the bare name refers to the setter's implicit
				// parameter.
				if (m_locked || m_deleted || ComparePropertyValue(value, this.value)) return;
				SetConfigProperty("value", value, ref m_value);
				Throw_OnChange("value");
			}
		}
		/// <summary>
		/// Get/set the 'controlPoints' model property. This will not inform anything as this is a model, to do any procedure based off property changing, please use the according controller.
		/// </summary>
		[DataMember]
		public List<point> controlPoints
		{
			get { return (List<point>)GetConfigProperty("controlPoints", m_controlPoints); }
			set 
			{
				// There is no equality check for the list, so assigning even the same list always
				// raises a change event.
				if (m_locked || m_deleted) return;
				SetConfigProperty("controlPoints", value, ref m_controlPoints);
				Throw_OnChange("controlPoints");
			}
		}
		#endregion
		#region // $MVCFormat_InitiationModel
		/// <summary>
		/// Initiation constructor
		/// </summary>
		public GMCurvePoint_Model() : base()
		{
			m_modelName = "GMCurvePoint";
			// Only new models get the latest format version; the clone constructor leaves
			// m_mvcversion to the base, which receives the source model.
			m_mvcversion = LatestMVCVersion;
			#region // $ModelConstruction
			#endregion
		}
		/// <summary>
		/// Runtime constructor, for the creation of a new model via the ModelManager. Creates a new unique id number for construction.
		/// </summary>
		public GMCurvePoint_Model(Guid _id, ModelManager _pModelManager) : base(_id, _pModelManager)
		{
			m_modelName = "GMCurvePoint";
			m_mvcversion = LatestMVCVersion;
			#region // $ModelConstruction
			#endregion
		}
		/// <summary>
		/// Runtime clone constructor for creating a clone model object.
		/// </summary>
		public GMCurvePoint_Model(Guid _id, ModelManager _pModelManager, GMCurvePoint_Model _cloneModel) : base(_id, _pModelManager, _cloneModel)
		{
			m_modelName = "GMCurvePoint";
			#region // $ModelConstruction
			#endregion
		}
		/// <summary>
		/// Copy the properties of another model of the same type, or null to clear.
		/// </summary>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base copies shared state first; a null or mismatched model then leaves this
			// type's fields untouched.
			base.Copy(_copyModel, _sendEvents);
			GMCurvePoint_Model copyModel = _copyModel as GMCurvePoint_Model;
			if (copyModel != null) 
			{
				if (m_x != copyModel.m_x)
				{ 
					m_x = copyModel.m_x;
					if (_sendEvents) Throw_OnChange("x");
				}
				if (m_value != copyModel.m_value)
				{ 
					m_value = copyModel.m_value;
					if (_sendEvents) Throw_OnChange("value");
				}
				// The list is duplicated so the two models never share one list instance, and its
				// change event always fires, since lists are not compared.
				m_controlPoints = copyModel.m_controlPoints != null ? new List<point>(copyModel.m_controlPoints) : null;
				if (_sendEvents) Throw_OnChange("controlPoints");
			}

			#region // $CopyConstruction
			#endregion
		}
		/// <summary>
		/// Like Copy, but records each change in _changeList instead of raising events, so a caller
		/// can publish them together later.
		/// </summary>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			GMCurvePoint_Model copyModel = _copyModel as GMCurvePoint_Model;
			if (copyModel != null) 
			{
				if (m_x != copyModel.m_x)
				{ 
					m_x = copyModel.m_x;
					_changeList.Add(new ModelPropertyChange(this, "x"));
				}
				if (m_value != copyModel.m_value)
				{ 
					m_value = copyModel.m_value;
					_changeList.Add(new ModelPropertyChange(this, "value"));
				}
				m_controlPoints = copyModel.m_controlPoints != null ? new List<point>(copyModel.m_controlPoints) : null;
				// Always listed as changed, even when the contents match, because the list is not
				// compared.
				_changeList.Add(new ModelPropertyChange(this, "controlPoints"));
			}

			#region // $OverwriteConstruction
			#endregion
		}

		public override List<ModelBase> AllSubMVCModels()
		{
			return base.AllSubMVCModels();
		}

		/// <summary>
		/// Create the GMCurvePoint associated Controller object
		/// </summary>
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMCurvePoint_Controller));
		}
		/// <summary>
		/// Create the GMCurvePoint associated View object
		/// </summary>
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMCurvePoint_View));
		}
		

		/// <summary>
		/// Informs GMCurvePoint of a MVCFormat model delete.
		/// </summary>
		internal override void DeleteMVCObjectReferences()
		{
		}

		/// <summary>
		/// Informs GMCurvePoint of a MVCFormat model destruction.
		/// </summary>
		internal override void DestroyMVCObjectReferences()
		{
		}

		/// <summary>
		/// Informs GMCurvePoint of a MVCFormat model disposal.
		/// </summary>
		internal override void DisposeMVCObjectReferences()
		{
		}

        /// <summary>
        /// Saved list changes for this configuration are applied to controlPoints before the base
        /// pushes its own state.
        /// </summary>
        internal override void PushConfig_Collections(string _configName)
		{
			ConfigDelta configDelta;
			if (ConfigDeltas.TryGetValue(_configName, out configDelta))
			configDelta.RestoreListChanges(controlPoints, "controlPoints");
			
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			// With no configuration on the stack there is nothing to record, so the base call is
			// skipped as well.
			if (ConfigStack.Count == 0) return;
			
			// The delta is taken off only to be examined; pushing it straight back leaves the
			// stack depth unchanged.
			ConfigDelta configDelta = ConfigStack.Pop();
			// Records how controlPoints differs from the delta before the base pops the
			// configuration.
			configDelta.EnumerateListChanges(controlPoints, "controlPoints");
			ConfigStack.Push(configDelta);
			
			base.PopConfig_Collections();
		}

		/// <summary>
		/// This method should not be accesed publicly, as you should be using the interface methods in the Controller class.
		/// </summary>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
			
		}

		/// <summary>
		/// Left empty: a curve point owns no sub-models, so it adds no deltas of its own.
		/// </summary>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
		}
		#endregion
		#region // $MVCFormat_CloneModel
		/// <summary>
		/// Create a full clone of this object, to use dependent on this. (Prefer to use this version for accessing critical data, opposed to copies)
		/// </summary>
		public GMCurvePoint_Model Clone()
		{
			return base.Clone() as GMCurvePoint_Model;
		}
		#endregion
	}

[Inspectable("GMCurvePoint", null, IsLocalised = false)]
    public class GMCurvePoint_Controller : ControllerBase 
	{
		private GMCurvePoint_Model objectModel { get { return m_pObject as GMCurvePoint_Model; } }

        #region // $ControllerInternalsInsert

#endregion

        internal override Type ModelType { get { return typeof(GMCurvePoint_Model); } }

        /// <summary>
        /// Get the view model associated with this controller model.
        /// </summary>
        public GMCurvePoint_View view { get { return m_pObject.view as GMCurvePoint_View; } }

      #region // $InheritanceDefinition
		/// <summary>
		/// Get the type of the base model that this model controller inherits from.
		/// </summary>
		public Type parentType { get { return typeof(ControllerBase); } }
        /// <summary>
        /// Get the base model controller that this model controller inherits from.
        /// </summary>
        public ControllerBase parent { get { return this; } }
		#endregion

		#region // $Properties
		/// <summary>
		/// Get/set the 'x' model property.
		/// </summary>
		[Inspectable("x", "Inspector_Tooltip_x", IsLocalised = false)]
		public float x
		{
			get { return objectModel.x; }
			set 
			{
				// A locked model ignores the write; the model setter checks the same flag again.
				if (!objectModel.locked)
					objectModel.x = value;
			}
		}
		/// <summary>
		/// Get/set the 'value' model property.
		/// </summary>
		[Inspectable("value", "Inspector_Tooltip_value", IsLocalised = false)]
		public float value
		{
			get { return objectModel.value; }
			set 
			{
				if (!objectModel.locked)
					objectModel.value = value;
			}
		}
		/// <summary>
		/// Get/set the 'controlPoints' model property.
		/// </summary>
		[Inspectable("controlPoints", "Inspector_Tooltip_controlPoints", IsLocalised = false)]
		public List<point> controlPoints
		{
			// Returns a copy, so editing the returned list does not change the model; assign it
			// back through the setter to apply edits.
			get { return objectModel.controlPoints != null ? new List<point>(objectModel.controlPoints) : null; }
			set 
			{
				// The incoming list is copied, so later changes to the caller's list do not reach
				// the model.
				if (!objectModel.locked)
				objectModel.controlPoints = value != null ? new List<point>(value) : null;
			}
		}
		#endregion

        #region // $ControllerFunctions

#endregion

		/// <summary>
		/// Initiation constructor
		/// </summary>
		public GMCurvePoint_Controller(GMCurvePoint_Model _model) : base(_model)
		{
			#region // $ControllerConstruction
			#endregion
		}

		#region // $MVCFormat_CloneController
		/// <summary>
		/// Create a full clone of this object, to use dependent on this. (Prefer to use this version for accessing critical data, opposed to copies)
		/// </summary>
		public GMCurvePoint_Controller Clone()
		{
			return (GMCurvePoint_Controller)base.Clone();
		}
		#endregion
	}
#region $GenDocs { "descriptionSummary" : "", "descriptionRemarks" : "", "exampleUsage" : "" }
	/// <summary>
	/// 
	/// Model 'GMCurvePoint' :
	/// </summary>
#endregion // $GenDocs
	/// <summary>
	/// This is used for accessing/displaying model data, and should be retrieved through ModelManager.
	/// </summary>
	public class GMCurvePoint_View : ViewBase
	{
		private GMCurvePoint_Model objectModel { get { return m_pObject as GMCurvePoint_Model; } }

		#region // $Properties
		public float x { get { return objectModel.x; } }
		public float value { get { return objectModel.value; } }
		/// <summary>
		/// A copy again, so this read-only view cannot be used to change the model's list.
		/// </summary>
		public List<point> controlPoints { get { return objectModel.controlPoints != null ? new List<point>(objectModel.controlPoints) : null; } }
		#endregion

		#region // $InheritanceDefinition
		internal override Type ModelType { get { return typeof(GMCurvePoint_Model); } }
		/// <summary>
		/// Get the type of the base model that this model view inherits from.
		/// </summary>
		public Type parentType { get { return typeof(ViewBase); } }
	    /// <summary>
	    /// Get the base model view that this model view inherits from.
	    /// </summary>
	    public ViewBase parent { get { return this; } }
		#endregion

		/// <summary>
		/// Initiation constructor
		/// </summary>
		public GMCurvePoint_View(GMCurvePoint_Model _model) : base(_model)
		{
			#region // $ViewConstruction
			#endregion
		}

		#region // $MVCFormat_CloneView
		/// <summary>
		/// Create a full clone of this object.
		/// </summary>
		public GMCurvePoint_View Clone()
		{
			return (GMCurvePoint_View)base.Clone();
		}
		#endregion
	}
}
