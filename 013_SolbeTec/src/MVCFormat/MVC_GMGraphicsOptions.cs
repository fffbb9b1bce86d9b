using System.Runtime.Serialization;
using System.Reflection;
using System.Linq;
using System;
using System.Collections.Generic;
using SolbeTec.MVC;
using SolbeTec.Resources;
using SolbeTec.Inspector;

namespace SolbeTec.MVCFormat
{	
	/// <summary>
	/// The model class for MVC object GMGraphicsOptions
	/// </summary>
	[DataContract]
	public class GMGraphicsOptions_Model : GMOptionsBase_Model
	{
		internal static new MVCVersion LatestMVCVersion { get { return MVCVersion.Parse("1.0"); } }

		/// <summary>
		/// The controller is created on first access and reused afterwards. view below works the
		/// same way.
		/// </summary>
		public new GMGraphicsOptions_Controller controller { get { if (m_controller == null) CreateController(); return m_controller as GMGraphicsOptions_Controller; } }
		
		public new GMGraphicsOptions_View view { get { if (m_view == null) CreateView(); return m_view as GMGraphicsOptions_View; } }

		public Type parentType { get { return typeof(GMOptionsBase_Model); } }
		
		public new GMOptionsBase_Model parent { get { return this; } }
		
		private List<GMTextureGroup_Model> m_textureGroups = new List<GMTextureGroup_Model>();


		/// <summary>
		/// Property for MVC member textureGroups
		/// </summary>
		[DataMember]
		public List<GMTextureGroup_Model> textureGroups
		{
			// Reads go through the config layer, so the value seen may be a configuration's
			// override rather than m_textureGroups itself.
			get { return (List<GMTextureGroup_Model>)GetConfigProperty("textureGroups", m_textureGroups); }
			// Writes are ignored while locked or deleted. The change event fires only after the
			// config-aware store.
			set { if (!m_locked && !m_deleted) { SetConfigProperty<List<GMTextureGroup_Model>>("textureGroups", value, ref m_textureGroups); Throw_OnChange("textureGroups"); } }
		}


		/// <summary>
		/// Constructor for GMGraphicsOptions_Model
		/// </summary>
		public GMGraphicsOptions_Model()
		{
			m_modelName = "GMGraphicsOptions";
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>
		/// Constructor for GMGraphicsOptions_Model
		/// </summary>
		/// <param name="_id">The unique id</param>
		/// <param name="_pModelManager">The ModelManager this belongs in</param>
		public GMGraphicsOptions_Model(Guid _id, ModelManager _pModelManager) : base (_id,_pModelManager)
		{
			m_modelName = "GMGraphicsOptions";
			m_mvcversion = LatestMVCVersion;
		}
		
		/// <summary>
		/// Constructor for GMGraphicsOptions_Model
		/// </summary>
		/// <param name="_id">The unique id</param>
		/// <param name="_pModelManager">The ModelManager this belongs in</param>
		/// <param name="_cloneModel">The model that this model is a copy of</param>
		public GMGraphicsOptions_Model(Guid _id, ModelManager _pModelManager, GMGraphicsOptions_Model _cloneModel) : base (_id,_pModelManager,_cloneModel)
		{
			// Unlike the other constructors this one does not set m_mvcversion, so the version is
			// left to the base clone constructor.
			m_modelName = "GMGraphicsOptions";
		}
		
		/// <summary>
		/// Copies the specified model into this model
		/// </summary>
		/// <param name="_copyModel">The model to copy</param>
		/// <param name="_sendEvents">If set to <c>true</c> will send model notification events</param>
		public override void Copy(ModelBase _copyModel, bool _sendEvents = true)
		{
			// The base fields are copied first, so they are settled before the textureGroups
			// change event can fire below.
			base.Copy(_copyModel, _sendEvents);
			
			var copyModel = _copyModel as GMGraphicsOptions_Model;
			if (copyModel != null)
			{
				// The source list is copied rather than shared, so later edits to this list leave
				// the source untouched. A null source list makes this list null too.
				m_textureGroups = copyModel.m_textureGroups != null ? new List<GMTextureGroup_Model>(copyModel.m_textureGroups) : null;
				if (m_textureGroups != null)
				{
					// This snapshot only fixes the loop count. Each slot in m_textureGroups is
					// replaced in place by a clone, so this model ends up owning its own
					// texture-group instances rather than the source's.
					List<GMTextureGroup_Model> m_cacheTextureGroups = new List<GMTextureGroup_Model>(m_textureGroups);
					for (int i = 0; i < m_cacheTextureGroups.Count; ++i)
					{
						m_textureGroups[i] = m_textureGroups[i].Clone();
					}
				}
				// The change event is raised only when _sendEvents is true. It fires even if the
				// copied list is identical.
				if(_sendEvents) Throw_OnChange("textureGroups");
			}
		}
		
		/// <summary>
		/// Preserves object references, but overwrites this model with the _copyModel specified. We use this to
		/// make changes undoable (operation does not replace this model per se, but the data is brought in
		/// line with the new data).
		/// </summary>
		/// <param name="_copyModel">The model to copy</param>
		internal override void OverwriteWithModel(ModelBase _copyModel, List<ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			
			var copyModel = _copyModel as GMGraphicsOptions_Model;
			if (copyModel != null)
			{
				if (copyModel.m_textureGroups == null)
				{
					m_textureGroups = null;
				}
				else
				{
					List<GMTextureGroup_Model> newModels = new List<GMTextureGroup_Model>(copyModel.m_textureGroups.Count);
					foreach (GMTextureGroup_Model newModel in copyModel.m_textureGroups)
					{
						// An existing group with the same id is reused and overwritten in place,
						// so references held elsewhere stay valid for undo. The result takes
						// copyModel's order. Groups missing from copyModel drop out of the list
						// but are not deleted here.
						GMTextureGroup_Model model = m_textureGroups != null ? m_textureGroups.Find(_model => _model.id == newModel.id) : null;
						if (model != null)
						{
							model.OverwriteWithModel(newModel, _changeList);
							newModels.Add(model);
						}
						else
						{
							// A group with no match here is taken from copyModel as the same
							// instance, not as a clone.
							newModels.Add(newModel);
						}
			
					}
					m_textureGroups = newModels;
				}
				// The change is always recorded, including when the list became null or nothing
				// differed.
				_changeList.Add(new ModelPropertyChange(this, "textureGroups"));
			}
		}

		/// <summary>
		/// Returns all MVC model children
		/// </summary>
		/// <returns>All MVC model children</returns>
		public override List<ModelBase> AllSubMVCModels()
		{
			List<ModelBase> subModels = base.AllSubMVCModels();
		
			if (m_textureGroups != null)
			{
			  foreach (GMTextureGroup_Model model in m_textureGroups)
			  {
			    if (model != null)
			    {
				    subModels.Add(model);
			      subModels.AddRange(model.AllSubMVCModels());
			    }
			  }
			}
		
		  return subModels;
		}

		/// <summary>
		/// Creates an instance of the controller, used for all programmatic property access
		/// </summary>
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMGraphicsOptions_Controller));
		}
		
		/// <summary>
		/// Creates an instance of the view, used for all inspectable view access
		/// </summary>
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMGraphicsOptions_View));
		}

		/// <summary>
		/// Deletes all MVC object references. This function should never be called explicitly
		/// </summary>
		internal override void DeleteMVCObjectReferences()
		{
			if (m_textureGroups != null)
			{
			  foreach (GMTextureGroup_Model model in m_textureGroups)
			  {
			    if (model != null)
			    {
			      model.Delete();
			    }
			  }
			}

			// The children are handled before the base, so sub-models are deleted before this
			// model's own references go.
			base.DeleteMVCObjectReferences();
		}

		/// <summary>
		/// Destroys all MVC object references. This function should never be called explicitly
		/// </summary>
		internal override void DestroyMVCObjectReferences()
		{
			if (m_textureGroups != null)
			{
			  // The loop runs over a copy, so it stays valid if the list is changed while each
			  // group is destroyed. Dispose below does the same, but Delete above walks the live
			  // list.
			  foreach (GMTextureGroup_Model model in new List<GMTextureGroup_Model>(m_textureGroups))
			  {
			    if (model != null)
			    {
			      model.Destroy();
			    }
			  }
			}

			base.DestroyMVCObjectReferences();
		}

		/// <summary>
		/// Passivates / Disposes all MVC object references.
		/// </summary>
		internal override void DisposeMVCObjectReferences()
		{
			if (m_textureGroups != null)
			{
			  foreach (GMTextureGroup_Model model in new List<GMTextureGroup_Model>(m_textureGroups))
			  {
			    if (model != null)
			    {
			      model.Dispose();
			    }
			  }
			}

			base.DisposeMVCObjectReferences();
		}

		/// <summary>
		/// Returns the names of the collections that have changes within the delta configuration specified
		/// </summary>
		/// <param name="_configName">Config name.</param>
		protected override List<string> CollectionsWithDeltaChanges(string _configName)
		{
			List<string> deltas = new List<string>();
			// The config-aware property is used here, not the field, so the active configuration's
			// list is the one checked.
			if (ListHasDeltaChanges<GMTextureGroup_Model>(textureGroups, _configName)) deltas.Add("textureGroups");
			return deltas;
		}

		/// <summary>
		/// Preserves configuration delta values so they do not get overwritten with other config values
		/// </summary>
		/// <param name="_configName">Config name.</param>
		internal override void PushConfig_Collections(string _configName)
		{
			ConfigDelta delta;
			// The list changes are restored only when a delta exists for this config name. The
			// base call runs either way.
			if (ConfigDeltas.TryGetValue(_configName,out delta))
			{
				delta.RestoreListChanges(textureGroups, "textureGroups");
			}
			
			base.PushConfig_Collections(_configName);
		}

		internal override void PopConfig_Collections()
		{
			// With an empty stack the method returns early and the base PopConfig_Collections is
			// not reached.
			if (ConfigStack.Count == 0) return;
			// Pop followed by Push acts as a peek: the top delta is read for the list changes and
			// stays on the stack for the base call.
			ConfigDelta delta = ConfigStack.Pop();
			delta.EnumerateListChanges(textureGroups, "textureGroups");
			ConfigStack.Push(delta);

			base.PopConfig_Collections();
		}

		/// <summary>
		/// Iterates all MVC children models and runs the specified method on them with the supplied method arguments
		/// </summary>
		/// <param name="_method">The method to be invoked on this and all child MVC models</param>
		/// <param name="_params">The parameters to the method</param>
		protected override void MVCConfigsFunction(MethodBase _method, object[] _params)
		{
			// The method is invoked only on non-null children. The base is not called here, and
			// nothing is invoked on this model itself.
			if (textureGroups != null)
			{
				foreach (GMTextureGroup_Model model in textureGroups)
				{
					if (model != null)
					{
						_method.Invoke(model, _params);
					}
				}
			}
		}

		/// <summary>
		/// Adds the sub MVC deltas to the config deltas
		/// </summary>
		/// <param name="_configDeltas">The delta changes for this configuration that are going to be put back into the specific config branches</param>
		protected override void AddSubMVCDeltas(Dictionary<string, Dictionary<Guid, ConfigDelta>> _configDeltas)
		{
			if (textureGroups != null)
			{
				foreach (GMTextureGroup_Model model in textureGroups)
				{
					if (model != null)
					{
						model.AbsorbConfigDeltas(_configDeltas);
					}
				}
			}
		}

		protected override bool CheckSubMVCDirty()
		{
		  if (m_textureGroups != null)
		  {
		    foreach (GMTextureGroup_Model model in m_textureGroups)
		    {
		      if (model != null)
		      {
		        // The check stops at the first dirty child. The base check only runs when no
		        // texture group is dirty.
		        if (model.CheckDirty()) return true;
		      }
		    }
		  }
		  return base.CheckSubMVCDirty();
		}

		protected override void SetSubMVCDirty(bool _dirty)
		{
		  if (m_textureGroups != null)
		  {
		    foreach (GMTextureGroup_Model model in m_textureGroups)
		    {
		      if (model != null)
		      {
		        // Every non-null child is marked with the same flag before the base is updated.
		        model.SetDirty(_dirty, true);
		      }
		    }
		  }
		  base.SetSubMVCDirty(_dirty);
		}

		/// <summary>
		/// Registers all this and sub MVC models.This happens when the object is finishing loading from file.
		/// </summary>
		public override void RegisterSubMVCModels()
		{
			if (m_textureGroups != null)
			{
				foreach (GMTextureGroup_Model model in m_textureGroups)
				{
					if (model != null)
					{
						// Each group is registered before its own sub-models, and this model's
						// base registration runs last.
						ModelManager.RegisterObject(model);
						model.RegisterSubMVCModels();
					}
				}
			}
			base.RegisterSubMVCModels();
		}
		
		/// <summary>
		/// Reregisters all this and sub MVC models in case the Guid changes
		/// </summary>
		internal override void ReregisterSubMVCModels()
		{
			if (m_textureGroups != null)
			{
				foreach (GMTextureGroup_Model model in m_textureGroups)
				{
					if (model != null)
					{
						// The children are re-registered so that lookups by id keep working after
						// a Guid change.
						ModelManager.ReregisterObject(model);
						model.ReregisterSubMVCModels();
					}
				}
			}
			base.ReregisterSubMVCModels();
		}
		
		/// <summary>
		/// Clears all config deltas in the given configuration
		/// </summary>
		/// <param name="_config">Config name.</param>
		protected override void ClearSubMVCConfigDeltas(string _config)
		{
			if (textureGroups != null)
			{
				foreach (GMTextureGroup_Model model in textureGroups)
				{
					if (model != null)
					{
						model.ClearConfigDelta(_config);
					}
				}
			}
			base.ClearSubMVCConfigDeltas(_config);
		}
		
		
		public override void Finalise()
		{
			if (m_textureGroups != null)
			{
				foreach (GMTextureGroup_Model model in m_textureGroups)
				{
					if (model != null)
					{
						// The children are finalised before the base finalises this model.
						model.Finalise();
					}
				}
			}
			base.Finalise();
		}

		/// <summary>
		/// Clones this instance.This creates a deep copy of this model and all it's children.
		/// When model property changes occur, the model branch of that MVC will clone along
		/// with its MVC siblings, but the parent MVC will not be cloned.
		/// To force a parent to clone, call controller.SubModelBranchChange
		/// </summary>
		/// <returns>A cloned GMGraphicsOptions_Model</returns>
		new public GMGraphicsOptions_Model Clone() { return base.Clone() as GMGraphicsOptions_Model; }
	}
	
	/// <summary>
	/// The controller class for the object GMGraphicsOptions
	/// GMGraphicsOptions must not be declared partial
	/// </summary>
	[Inspectable("GMGraphicsOptions", null, 431, IsLocalised = false)]
	public class GMGraphicsOptions_Controller : GMOptionsBase_Controller
	{
		/// <summary>
		/// Reference to the model
		/// </summary>
		private GMGraphicsOptions_Model objectModel { get { return m_pObject as GMGraphicsOptions_Model; } }

		/// <summary>
		/// The type of this MVC's Model
		/// </summary>
		internal override Type ModelType { get { return typeof(GMGraphicsOptions_Model); } }

		/// <summary>
		/// Reference to the view
		/// </summary>
		public new GMGraphicsOptions_View view { get { return m_pObject.view as GMGraphicsOptions_View; } }

		/// <summary>
		/// The parent controller type
		/// </summary>
		public Type parentType { get { return typeof(GMOptionsBase_Controller); } }
		
		/// <summary>
		/// The parent controller
		/// </summary>
		public new GMOptionsBase_Controller parent { get { return this; } }
		
		[Inspectable("textureGroups", "Inspector_Tooltip_textureGroups", 460, IsLocalised = false)]
		public List<GMTextureGroup_Controller> textureGroups
		{
			get
			{
				if (objectModel.textureGroups == null)
				{
					return null;
				}
				// A new list is built on every read, so adding to or removing from the returned
				// list does not change the model. Null entries are skipped, so the count can be
				// lower than the model's.
				List<GMTextureGroup_Controller> newList = new List<GMTextureGroup_Controller>();
				foreach (GMTextureGroup_Model model in objectModel.textureGroups)
				{
					if (model != null)
					{
						newList.Add(model.controller);
					}
				}
				return newList;
			}
			set
			{
				// While locked, the whole assignment is ignored, including a null value.
				if (!objectModel.locked)
				{
					if(value == null)
					{
						// A null value clears the list to null rather than to an empty list.
						objectModel.textureGroups = null;
						return;
					}
					List<GMTextureGroup_Model> newList = new List<GMTextureGroup_Model>();
					foreach (GMTextureGroup_Controller controller in value)
					{
					   // The model list is rebuilt by id lookup in the ModelManager, so each
					   // controller maps back to its registered model in the given order.
					   newList.Add(m_pObject.ModelManager.FindObject<GMTextureGroup_Model>(controller.id));
					}
					objectModel.textureGroups = newList;
				}
				
			}
		}
		
		/// <summary>
		/// Constructor for GMGraphicsOptions_Controller. This should never be called explicitly, but is called by the GaleEngine object loading.
		/// </summary>
		/// <param name="_model">The corresponding model object</param>
		public GMGraphicsOptions_Controller(GMGraphicsOptions_Model _model) : base(_model)
		{
		}
		
		/// <summary>
		/// Clones this instance.This creates a deep copy of this controller and all it's children.
		/// When controller property changes occur, the model branch of that MVC will clone along
		/// with its MVC siblings, but the parent MVC will not be cloned.
		/// To force a parent to clone, call controller.SubModelBranchChange
		/// </summary>
		/// <returns>A cloned GMGraphicsOptions_Controller</returns>
		public new GMGraphicsOptions_Controller Clone() { return base.Clone() as GMGraphicsOptions_Controller; }
	}

	/// <summary>
	/// The view class for the MVC object GMGraphicsOptions
	/// </summary>
	public class GMGraphicsOptions_View : GMOptionsBase_View
	{
		/// <summary>
		/// Reference to the model
		/// </summary>
		private GMGraphicsOptions_Model objectModel { get { return m_pObject as GMGraphicsOptions_Model; } }

		/// <summary>
		/// The type of this MVC's Model
		/// </summary>
		internal override Type ModelType { get { return typeof(GMGraphicsOptions_Model); } }

		/// <summary>
		/// The parent view type
		/// </summary>
		public Type parentType { get { return typeof(GMOptionsBase_View); } }
		
		/// <summary>
		/// The parent view
		/// </summary>
		public new GMOptionsBase_View parent { get { return this; } }
		
		public List<GMTextureGroup_View> textureGroups
		{
			get
			{
				if (objectModel.textureGroups == null)
				{
					return null;
				}
				// As with the controller, this is a fresh list of views on each read, and null
				// models are skipped.
				List<GMTextureGroup_View> newList = new List<GMTextureGroup_View>();
				foreach (GMTextureGroup_Model model in objectModel.textureGroups)
				{
					if (model != null)
					{
						newList.Add(model.view);
					}
				}
				return newList;
			}
		}
		
		/// <summary>
		/// Constructor for GMGraphicsOptions_View. This should never be called explicitly, but is called by the GaleEngine object loading.
		/// </summary>
		/// <param name="_model">The corresponding model object</param>
		public GMGraphicsOptions_View(GMGraphicsOptions_Model _model) : base(_model)
		{
		}
		
		/// <summary>
		/// Clones this instance.This creates a deep copy of this view and all it's children.
		/// When view property changes occur, the model branch of that MVC will clone along
		/// with its MVC siblings, but the parent MVC will not be cloned.
		/// To force a parent to clone, call controller.SubModelBranchChange
		/// </summary>
		/// <returns>A cloned GMGraphicsOptions_View</returns>
		public new GMGraphicsOptions_View Clone() { return base.Clone() as GMGraphicsOptions_View; }
	}
}
