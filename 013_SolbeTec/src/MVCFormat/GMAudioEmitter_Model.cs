namespace SolbeTec.MVCFormat
{
	/// <summary>Model part of the GMAudioEmitter MVC structure.</summary>
	[System.Runtime.Serialization.DataContractAttribute]
	
	public class GMAudioEmitter_Model : GMResource_Model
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
		public GMAudioEmitter_Controller controller
		{
			get
			{
				if (m_controller == null)
				{
					CreateController();
				}
				return m_controller as GMAudioEmitter_Controller;
			}
		}
		
		/// <summary>Access for views.</summary>
		public GMAudioEmitter_View view
		{
			get
			{
				if (m_view == null)
				{
					CreateView();
				}
				return m_view as GMAudioEmitter_View;
			}
		}
		#endregion
		
		#region State Info
		/// <summary>The type of 'parent'. For subobject models parent is that which the subobject is a member of (not the subobject's "Model" type).</summary>
		public System.Type parentType { get { return typeof(SolbeTec.MVCFormat.GMResource_Model); } }

		/// <summary>The parent of this object if it is a subobject (e.g. points in paths etc.).</summary>
		public GMResource_Model parent { get { return this; } }
		
		/// <summary>
		/// The getter returns the value for the active config when one is set, falling back to
		/// m_sounds; code that must see the stored list should read m_sounds directly.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public System.Collections.Generic.List<GMSound_Model> sounds
		{
			get { return (System.Collections.Generic.List<GMSound_Model>)GetConfigProperty("sounds", m_sounds); }
			set
			{
				// Writes to a locked or deleted model are silently ignored, so no change event
				// fires in that case.
				if ((m_locked == false) && (m_deleted == false))
				{
					SetConfigProperty<System.Collections.Generic.List<GMSound_Model>>("sounds", value, ref m_sounds);
					// The change event fires after the config-aware store, so listeners read the
					// new value.
					Throw_OnChange("sounds");
				}
			}
		}
		System.Collections.Generic.List<GMSound_Model> m_sounds;
		
		#endregion

		#region Constructors
		/// <summary>Constructor for deserialising.</summary>
		public GMAudioEmitter_Model()
		{
			m_modelName = "GMAudioEmitter";
			// Models built through these constructors are stamped with the current version; the
			// clone constructor leaves the version to the base class.
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>This constructor is used when loading objects from the ModelManager.</summary>
		public GMAudioEmitter_Model(System.Guid _id, SolbeTec.MVC.ModelManager _pModelManager)
			: base(_id, _pModelManager)
		{
			m_modelName = "GMAudioEmitter";
			m_mvcversion = LatestMVCVersion;
		}
						
		/// <summary>This constructor is used when load cloning objects from the ModelManager.</summary>
		public GMAudioEmitter_Model(System.Guid _id, SolbeTec.MVC.ModelManager _pModelManager, GMAudioEmitter_Model _cloneModel)
			: base(_id, _pModelManager, _cloneModel)
		{
			// Only the name is set here; the version is left to the base constructor working from
			// the clone source.
			m_modelName = "GMAudioEmitter";
		}
		#endregion
	
		#region Copy from another model
		/// <summary>Copies all data from the _copyModel to this model. Only copies values that have changed. This should only be used by
		/// MVC internals in undo/redo.</summary>
		public override void Copy(SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents = true)
		{
			// General copy for ancestors.
			base.Copy(_copyModel,_sendEvents); 
			GMAudioEmitter_Model __copyModel = _copyModel as GMAudioEmitter_Model;
			if (__copyModel != null)
			{						
				// A fresh list is made so this model never shares a list instance with the source.
				// Each sound keeps the instance and id from the source, so references to it and
				// later id matching in OverwriteWithModel stay valid.
				m_sounds = (__copyModel.m_sounds != null)
					? new System.Collections.Generic.List<GMSound_Model>(__copyModel.m_sounds)
					: null;
				
				// Events are sent even when the list did not change, since no comparison is made.
				if (_sendEvents) 
				{
					Throw_OnChange(@"sounds");
				}
			}
		} 
		#endregion

		// This function is used internally to reset references to other objects after undo/redo operations.
		internal override void OverwriteWithModel(SolbeTec.MVC.ModelBase _copyModel, System.Collections.Generic.List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			GMAudioEmitter_Model copyModel = _copyModel as GMAudioEmitter_Model;
			if (copyModel != null)
			{
				
				if (copyModel.m_sounds == null)
				{
					m_sounds = null;
				}
				else
				{
					// Sounds whose id already exists here are kept and overwritten in place, so
					// outside references to them stay valid; unknown ids take the incoming object.
					// Sounds missing from the source are dropped. Example: here [A,B], source
					// [B,C] gives [B(updated),C]. If m_sounds is null, every incoming sound is
					// taken as is.
					System.Collections.Generic.List<GMSound_Model> tempList = new System.Collections.Generic.List<GMSound_Model>(copyModel.m_sounds.Count);
					foreach (GMSound_Model newModel in copyModel.m_sounds)
					{
						GMSound_Model oldModel = (m_sounds != null) ? m_sounds.Find(_model => _model.id == newModel.id) : null;
						if (oldModel != null)
						{
							oldModel.OverwriteWithModel(newModel, _changeList);
							tempList.Add(oldModel);
						}
						else
						{
							tempList.Add(newModel);
						}
					}
					m_sounds = tempList;
				}			
				// A change is always recorded for the list, even when nothing in it differed.
				_changeList.Add(new SolbeTec.MVC.ModelPropertyChange(this, @"sounds"));
			}
		}
		
		/// <summary>Returns a list of all models that are members of this model, including this model.</summary>
		public override System.Collections.Generic.List<SolbeTec.MVC.ModelBase> AllSubMVCModels()
		{
			// Sounds are added before their own sub-models, so the list runs parent first, depth
			// first.
			System.Collections.Generic.List<SolbeTec.MVC.ModelBase> list = base.AllSubMVCModels();
			
			if (m_sounds != null)
			{
				foreach (GMSound_Model subModel in m_sounds)
				{
					if (subModel != null)
					{
						list.Add(subModel);
						list.AddRange(subModel.AllSubMVCModels());
					}
				}
			}		
			return list;
		}

		#region Generating access classes
		/// <summary>Creates the controller object for this model.</summary>
		protected override void CreateController()
		{
			m_controller = CreateAccess(typeof(GMAudioEmitter_Controller));
		}
		/// <summary>Creates the view object for this model.</summary>
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMAudioEmitter_View));
		}
		#endregion

		#region Finalising Methods
		/// <summary>This function deletes (marks as deleted) any MVC models attached to this one via model object references.</summary>
		internal override void DeleteMVCObjectReferences()
		{
			if (m_sounds != null)
			{
				foreach (GMSound_Model childObject in m_sounds)
				{
					if (childObject != null)
					{
						// Deletion only marks each sound; the list keeps its members so an undo
						// can restore them.
						childObject.Delete();
					}
				}
			}		
			base.DeleteMVCObjectReferences();
		}
		/// <summary>This permanently destroys any MVC models attached to this one via model object references.</summary>
		internal override void DestroyMVCObjectReferences()
		{
			if (m_sounds != null)
			{
				// A snapshot is iterated because destroying a sound may remove it from m_sounds
				// while the loop runs.
				foreach (GMSound_Model childObject in new System.Collections.Generic.List<GMSound_Model>(m_sounds))
				{
					if (childObject != null)
					{
						childObject.Destroy();
					}
				}
			}		
			base.DestroyMVCObjectReferences();
		}
		/// <summary>Disposes of any references to other models.</summary>
		internal override void DisposeMVCObjectReferences()
		{
			if (m_sounds != null)
			{
				// Iterates a snapshot for the same reason as destroy: disposal may alter m_sounds.
				foreach (GMSound_Model childObject in new System.Collections.Generic.List<GMSound_Model>(m_sounds))
				{
					if (childObject != null)
					{
						childObject.Dispose();
					}
				}
			}		
			base.DisposeMVCObjectReferences();
		}
		#endregion

		#region Configuration Methods
		/// <summary>This is ONLY used by MVC internals when pushing changes from the ConfigDeltas onto the property values.</summary>
		protected override System.Collections.Generic.List<string> CollectionsWithDeltaChanges(string _configName)
		{
			System.Collections.Generic.List<string> collections = new System.Collections.Generic.List<string>();
			// Uses the config-aware getter, so the check is against the list for the active
			// config.
			if (ListHasDeltaChanges<GMSound_Model>(sounds, _configName))
			{
				collections.Add("sounds");
			}
			return collections;
		}

		/// <summary>This is ONLY used by MVC internals before a save to disk occurs, to restore lists to a particular config state.</summary>
		internal override void PushConfig_Collections(string _configName)
		{
			SolbeTec.MVC.ConfigDelta configDelta;
			if (ConfigDeltas.TryGetValue(_configName, out configDelta))
			{
				// A config with no stored delta leaves the list as it is; the base class still
				// runs.
				configDelta.RestoreListChanges(sounds, "sounds");
			}
			base.PushConfig_Collections(_configName);
		}
		
		/// <summary>This is ONLY used by MVC internals to enumerate lists back to 'running' mode after a save to disk.</summary>
		internal override void PopConfig_Collections()
		{
			// With nothing pushed there is no delta to undo, so neither this nor the base class
			// runs.
			if (ConfigStack.Count == 0) 
			{
				return;
			}
			// The delta is only peeked at: it goes back on the stack so the base class can pop its
			// own state from the same entry.
			SolbeTec.MVC.ConfigDelta configDelta = ConfigStack.Pop();						
			configDelta.EnumerateListChanges(sounds, "sounds");
			ConfigStack.Push(configDelta);
			base.PopConfig_Collections();
		}
		
		/// <summary>This is used to ensure all current values are copied into current config deltas (e.g. saving old legacy data to a new config, before saving).</summary>
		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
			if (sounds != null)
			{
				foreach (GMSound_Model subModel in sounds)
				{
					if (subModel != null)
					{
						// The same reflected method is applied to each non-null sound; sounds pass
						// it further down themselves.
						_method.Invoke(subModel, _params);
					}
				}
			}
			
		}

		/// <summary>This is used to transfer deltas up the chain of properties (when saving to disk configs sometimes need to add information other than their own, e.g. skeleton sprites ) </summary>
		protected override void AddSubMVCDeltas(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<System.Guid, SolbeTec.MVC.ConfigDelta>> _configDeltas)
		{
			if (sounds != null)
			{
				foreach (GMSound_Model subModel in sounds)
				{
					if (subModel != null)
					{
						subModel.AbsorbConfigDeltas(_configDeltas);
					}
				}
			}			
		}
		#endregion

		#region Dirty Flags
		/// <summary>This checks if any of the object's subcomponents are dirty (when it has a reference count for itself > 0).</summary>		
		protected override bool CheckSubMVCDirty() 
		{
			if (m_sounds != null)
			{
				foreach (GMSound_Model subModel in m_sounds)
				{
					// Returns on the first dirty sound; the base class is asked only when no sound
					// is dirty.
					if ((subModel != null) && (subModel.CheckDirty() == true))
					{
						return true;
					}
				}
			}
			return base.CheckSubMVCDirty();
		}
		
		/// <summary>This sets all of the object's subcomponents to be dirty (or not), to mirror their own dirty status, when not reference counting.</summary>
		protected override void SetSubMVCDirty(bool _dirty)
		{
			if (m_sounds != null)
			{
				foreach (GMSound_Model subModel in m_sounds)
				{
					if (subModel != null)
					{
						// The second argument passes the flag further down into each sound's own
						// sub-models.
						subModel.SetDirty(_dirty, true);
					}
				}
			}
			base.SetSubMVCDirty(_dirty);
		}
		#endregion
		
		#region Model Manager Registration	
		/// <summary>This dictionary registers all sub mvc models that must be registered with the ModelManager.</summary>
		public override void RegisterSubMVCModels()
		{
			if (m_sounds != null)
			{
				foreach (GMSound_Model subModel in m_sounds)
				{
					if (subModel != null)
					{
						// Each sound is registered before its children, so a child's registration
						// can find its parent already known.
						ModelManager.RegisterObject(subModel);
						subModel.RegisterSubMVCModels();
					}
				}
			}
			base.RegisterSubMVCModels();
		}

		/// <summary>This dictionary registers all sub mvc models that must be registered with the ModelManager.</summary>
		internal override void ReregisterSubMVCModels()
		{
			if (m_sounds != null)
			{
				foreach (GMSound_Model subModel in m_sounds)
				{
					if (subModel != null)
					{
						ModelManager.ReregisterObject(subModel);
						subModel.ReregisterSubMVCModels();
					}
				}
			}
			base.ReregisterSubMVCModels();
		}		
		#endregion

		protected override void ClearSubMVCConfigDeltas(string _config)
		{
			if (sounds != null)
			{
				foreach (GMSound_Model subModel in sounds)
				{
					if (subModel != null)
					{
						subModel.ClearConfigDelta(_config);
					}
				}
			}
			base.ClearSubMVCConfigDeltas(_config);			
		}
		
		/// <summary>
		/// Sounds are finalised before the emitter itself.
		/// </summary>
		public override void Finalise()
		{
			if (m_sounds != null)
			{
				foreach (GMSound_Model subModel in m_sounds)
				{
					if (subModel != null)
					{
						subModel.Finalise();
					}
				}
			}
			base.Finalise();
		}
		
		/// <summary>Strong clone - returns a new Model that is copy of this one with its own ID.</summary>
		public new GMAudioEmitter_Model Clone()
		{
			// Hides the base Clone only to give a typed result; the clone has its own id.
			return (GMAudioEmitter_Model)base.Clone();
		}
	}
}
