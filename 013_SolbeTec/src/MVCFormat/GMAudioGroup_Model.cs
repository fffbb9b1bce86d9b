namespace SolbeTec.MVCFormat
{
	/// <summary>Model part of the GMAudioGroup MVC structure.</summary>
	[System.Runtime.Serialization.DataContractAttribute]
	
	public class GMAudioGroup_Model : GMBaseGroup_Model
	{
		#region MVC Version
		/// <summary>The latest mvc version for this model type.</summary>
		static internal SolbeTec.MVC.MVCVersion LatestMVCVersion
		{
			get
			{
				return SolbeTec.MVC.MVCVersion.Parse("1.0");
			}
		}
		#endregion

		#region Access
		/// <summary>Access for controllers.</summary>
		public GMAudioGroup_Controller controller
		{
			get
			{
				if (m_controller == null)
				{
					CreateController();
				}
				return m_controller as GMAudioGroup_Controller;
			}
		}
		
		/// <summary>Access for views.</summary>
		public GMAudioGroup_View view
		{
			get
			{
				if (m_view == null)
				{
					CreateView();
				}
				return m_view as GMAudioGroup_View;
			}
		}
		#endregion
		
		#region State Info
		/// <summary>The type of 'parent'. For subobject models parent is that which the subobject is a member of (not the subobject's "Model" type).</summary>
		public System.Type parentType { get { return typeof(SolbeTec.MVCFormat.GMBaseGroup_Model); } }

		/// <summary>The parent of this object if it is a subobject (e.g. points in paths etc.).</summary>
		public GMBaseGroup_Model parent { get { return this; } }
		
		#endregion

		#region Constructors
		/// <summary>Constructor for deserialising.</summary>
		public GMAudioGroup_Model()
		{
			m_modelName = "GMAudioGroup";
			m_mvcversion = LatestMVCVersion;
			
			// Every new group starts as the default group and is registered with the resource
			// manager before any load or user edit can rename it.
			groupName = "audiogroup_default";
			// Registration runs while the object is still being built, so the manager sees the
			// default name at that point.
			SolbeTec.MVC.ResourceManager.AudioGroupAdd(this);
		}

		/// <summary>This constructor is used when loading objects from the ModelManager.</summary>
		public GMAudioGroup_Model(System.Guid _id, SolbeTec.MVC.ModelManager _pModelManager)
			: base(_id, _pModelManager)
		{
			m_modelName = "GMAudioGroup";
			m_mvcversion = LatestMVCVersion;
			
			groupName = "audiogroup_default";
			// Same as the deserialising constructor: default name first, then registration.
			SolbeTec.MVC.ResourceManager.AudioGroupAdd(this);
		}
						
		/// <summary>This constructor is used when load cloning objects from the ModelManager.</summary>
		public GMAudioGroup_Model(System.Guid _id, SolbeTec.MVC.ModelManager _pModelManager, GMAudioGroup_Model _cloneModel)
			: base(_id, _pModelManager, _cloneModel)
		{
			// The clone constructor neither resets the name nor registers; Finalise does the
			// registration.
			m_modelName = "GMAudioGroup";
		}
		#endregion
	
		#region Copy from another model
		/// <summary>Copies all data from the _copyModel to this model. Only copies values that have changed. This should only be used by
		/// MVC internals in undo/redo.</summary>
		public override void Copy(SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents = true)
		{
			// General copy for ancestors.
			base.Copy(_copyModel,_sendEvents); 
		} 
		#endregion

		// This function is used internally to reset references to other objects after undo/redo operations.
		internal override void OverwriteWithModel(SolbeTec.MVC.ModelBase _copyModel, System.Collections.Generic.List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
		}
		
		/// <summary>Returns a list of all models that are members of this model, including this model.</summary>
		public override System.Collections.Generic.List<SolbeTec.MVC.ModelBase> AllSubMVCModels()
		{
			System.Collections.Generic.List<SolbeTec.MVC.ModelBase> list = base.AllSubMVCModels();
			
			return list;
		}

		#region Generating access classes
		/// <summary>Creates the controller object for this model.</summary>
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMAudioGroup_Controller));
		}
		/// <summary>Creates the view object for this model.</summary>
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMAudioGroup_View));
		}
		#endregion

		#region Finalising Methods
		/// <summary>This function deletes (marks as deleted) any MVC models attached to this one via model object references.</summary>
		internal override void DeleteMVCObjectReferences()
		{
			base.DeleteMVCObjectReferences();
		}
		/// <summary>This permanently destroys any MVC models attached to this one via model object references.</summary>
		internal override void DestroyMVCObjectReferences()
		{
			base.DestroyMVCObjectReferences();
		}
		/// <summary>Disposes of any references to other models.</summary>
		internal override void DisposeMVCObjectReferences()
		{
			base.DisposeMVCObjectReferences();
		}
		#endregion

		#region Configuration Methods
		/// <summary>This is ONLY used by MVC internals before a save to disk occurs, to restore lists to a particular config state.</summary>
		internal override void PushConfig_Collections(string _configName)
		{
			base.PushConfig_Collections(_configName);
		}
		
		/// <summary>This is ONLY used by MVC internals to enumerate lists back to 'running' mode after a save to disk.</summary>
		internal override void PopConfig_Collections()
		{
			base.PopConfig_Collections();
		}
		
		/// <summary>This is used to ensure all current values are copied into current config deltas (e.g. saving old legacy data to a new config, before saving).</summary>
		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
		}

		/// <summary>This is used to transfer deltas up the chain of properties (when saving to disk configs sometimes need to add information other than their own, e.g. skeleton sprites ) </summary>
		protected override void AddSubMVCDeltas(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<System.Guid, SolbeTec.MVC.ConfigDelta>> _configDeltas)
		{
		}
		#endregion

		public override void Finalise()
		{
			// Registers again once loading is done, so the manager sees the group with its final
			// state; this runs before the base class finalises. It is called for every group, so
			// AudioGroupAdd must tolerate a group already added by a constructor.
			SolbeTec.MVC.ResourceManager.AudioGroupAdd(this);
			base.Finalise();
		}
		
		/// <summary>Strong clone - returns a new Model that is copy of this one with its own ID.</summary>
		public new GMAudioGroup_Model Clone()
		{
			return (GMAudioGroup_Model)base.Clone();
		}
	}
}
