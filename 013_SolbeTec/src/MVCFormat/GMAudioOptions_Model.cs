namespace SolbeTec.MVCFormat
{
	/// <summary>Model part of the GMAudioOptions MVC structure.</summary>
	[System.Runtime.Serialization.DataContractAttribute]
	
	public class GMAudioOptions_Model : GMOptionsBase_Model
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
		public GMAudioOptions_Controller controller
		{
			get
			{
				if (m_controller == null)
				{
					CreateController();
				}
				return m_controller as GMAudioOptions_Controller;
			}
		}
		
		/// <summary>Access for views.</summary>
		public GMAudioOptions_View view
		{
			get
			{
				if (m_view == null)
				{
					CreateView();
				}
				return m_view as GMAudioOptions_View;
			}
		}
		#endregion
		
		#region State Info
		/// <summary>The type of 'parent'. For subobject models parent is that which the subobject is a member of (not the subobject's "Model" type).</summary>
		public System.Type parentType { get { return typeof(SolbeTec.MVCFormat.GMOptionsBase_Model); } }

		/// <summary>The parent of this object if it is a subobject (e.g. points in paths etc.).</summary>
		public GMOptionsBase_Model parent { get { return this; } }
		
		[System.Runtime.Serialization.DataMember]
		public System.Collections.Generic.List<GMAudioGroup_Model> audioGroups
		{
			// Reads through the active config when one is set and otherwise returns m_audioGroups.
			get { return (System.Collections.Generic.List<GMAudioGroup_Model>)GetConfigProperty("audioGroups", m_audioGroups); }
			set
			{
				// Assignments to a locked or deleted model are dropped without an event.
				if ((m_locked == false) && (m_deleted == false))
				{
					SetConfigProperty<System.Collections.Generic.List<GMAudioGroup_Model>>("audioGroups", value, ref m_audioGroups);
					Throw_OnChange("audioGroups");
				}
			}
		}
		System.Collections.Generic.List<GMAudioGroup_Model> m_audioGroups;
		
		#endregion

		#region Constructors
		/// <summary>Constructor for deserialising.</summary>
		public GMAudioOptions_Model()
		{
			m_modelName = "GMAudioOptions";
			m_mvcversion = LatestMVCVersion;
		}

		/// <summary>This constructor is used when loading objects from the ModelManager.</summary>
		public GMAudioOptions_Model(System.Guid _id, SolbeTec.MVC.ModelManager _pModelManager)
			: base(_id, _pModelManager)
		{
			m_modelName = "GMAudioOptions";
			m_mvcversion = LatestMVCVersion;
		}
						
		/// <summary>This constructor is used when load cloning objects from the ModelManager.</summary>
		public GMAudioOptions_Model(System.Guid _id, SolbeTec.MVC.ModelManager _pModelManager, GMAudioOptions_Model _cloneModel)
			: base(_id, _pModelManager, _cloneModel)
		{
			// Only the name is set; the version comes from the base constructor.
			m_modelName = "GMAudioOptions";
		}
		#endregion
	
		#region Copy from another model
		/// <summary>Copies all data from the _copyModel to this model. Only copies values that have changed. This should only be used by
		/// MVC internals in undo/redo.</summary>
		public override void Copy(SolbeTec.MVC.ModelBase _copyModel, bool _sendEvents = true)
		{
			// General copy for ancestors.
			base.Copy(_copyModel,_sendEvents); 
			GMAudioOptions_Model __copyModel = _copyModel as GMAudioOptions_Model;
			if (__copyModel != null)
			{						
				// The group list is never shared with the source; each entry is then replaced by a
				// clone.
				m_audioGroups = (__copyModel.m_audioGroups != null)
					? new System.Collections.Generic.List<GMAudioGroup_Model>(__copyModel.m_audioGroups)
					: null;
				if (m_audioGroups != null)
				{
					System.Collections.Generic.List<GMAudioGroup_Model> __tempList = new System.Collections.Generic.List<GMAudioGroup_Model>(m_audioGroups);
					for (int i = 0; i < __tempList.Count; i++)
					{
						// Cloning a group creates a new model with its own id; its Finalise still
						// registers it with the resource manager. A null entry would throw here.
						m_audioGroups[i] = m_audioGroups[i].Clone();
					}
				}				
				
				if (_sendEvents) 
				{
					Throw_OnChange(@"audioGroups");
				}
			}
		} 
		#endregion

		// This function is used internally to reset references to other objects after undo/redo operations.
		internal override void OverwriteWithModel(SolbeTec.MVC.ModelBase _copyModel, System.Collections.Generic.List<SolbeTec.MVC.ModelPropertyChange> _changeList)
		{
			base.OverwriteWithModel(_copyModel, _changeList);
			GMAudioOptions_Model copyModel = _copyModel as GMAudioOptions_Model;
			if (copyModel != null)
			{
				
				if (copyModel.m_audioGroups == null)
				{
					m_audioGroups = null;
				}
				else
				{
					// Groups are matched by id: matched ones are overwritten in place and kept,
					// unmatched incoming ones are taken as they are, and groups missing from the
					// source are dropped. Example: here [G1,G2], source [G2,G3] gives
					// [G2(updated),G3]. If m_audioGroups is null while the source list is not,
					// every incoming group is taken as it is.
					System.Collections.Generic.List<GMAudioGroup_Model> tempList = new System.Collections.Generic.List<GMAudioGroup_Model>(copyModel.m_audioGroups.Count);
					foreach (GMAudioGroup_Model newModel in copyModel.m_audioGroups)
					{
						GMAudioGroup_Model oldModel = (m_audioGroups != null) ? m_audioGroups.Find(_model => _model.id == newModel.id) : null;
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
					m_audioGroups = tempList;
				}			
				// The list is always reported as changed, whether or not its contents differ.
				_changeList.Add(new SolbeTec.MVC.ModelPropertyChange(this, @"audioGroups"));
			}
		}
		
		/// <summary>Returns a list of all models that are members of this model, including this model.</summary>
		public override System.Collections.Generic.List<SolbeTec.MVC.ModelBase> AllSubMVCModels()
		{
			// Each group is followed by its own sub-models, parent first.
			System.Collections.Generic.List<SolbeTec.MVC.ModelBase> list = base.AllSubMVCModels();
			
			if (m_audioGroups != null)
			{
				foreach (GMAudioGroup_Model subModel in m_audioGroups)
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
			m_controller = CreateAccess(typeof(GMAudioOptions_Controller));
		}
		/// <summary>Creates the view object for this model.</summary>
		protected override void CreateView()
		{
			m_view = CreateAccess(typeof(GMAudioOptions_View));
		}
		#endregion

		#region Finalising Methods
		/// <summary>This function deletes (marks as deleted) any MVC models attached to this one via model object references.</summary>
		internal override void DeleteMVCObjectReferences()
		{
			if (m_audioGroups != null)
			{
				foreach (GMAudioGroup_Model childObject in m_audioGroups)
				{
					if (childObject != null)
					{
						// Groups are only marked deleted and stay in the list for undo.
						childObject.Delete();
					}
				}
			}		
			base.DeleteMVCObjectReferences();
		}
		/// <summary>This permanently destroys any MVC models attached to this one via model object references.</summary>
		internal override void DestroyMVCObjectReferences()
		{
			if (m_audioGroups != null)
			{
				// A copy of the list is walked since destroying a group may change m_audioGroups.
				foreach (GMAudioGroup_Model childObject in new System.Collections.Generic.List<GMAudioGroup_Model>(m_audioGroups))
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
			if (m_audioGroups != null)
			{
				// A copy of the list is walked since disposal may change m_audioGroups.
				foreach (GMAudioGroup_Model childObject in new System.Collections.Generic.List<GMAudioGroup_Model>(m_audioGroups))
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
			// Checks the list seen through the active config.
			if (ListHasDeltaChanges<GMAudioGroup_Model>(audioGroups, _configName))
			{
				collections.Add("audioGroups");
			}
			return collections;
		}

		/// <summary>This is ONLY used by MVC internals before a save to disk occurs, to restore lists to a particular config state.</summary>
		internal override void PushConfig_Collections(string _configName)
		{
			SolbeTec.MVC.ConfigDelta configDelta;
			if (ConfigDeltas.TryGetValue(_configName, out configDelta))
			{
				// With no delta for this config the list is left untouched.
				configDelta.RestoreListChanges(audioGroups, "audioGroups");
			}
			base.PushConfig_Collections(_configName);
		}
		
		/// <summary>This is ONLY used by MVC internals to enumerate lists back to 'running' mode after a save to disk.</summary>
		internal override void PopConfig_Collections()
		{
			// With an empty stack the method returns early, so the base class does not run either.
			if (ConfigStack.Count == 0) 
			{
				return;
			}
			// The top delta is read and pushed back so the base class can pop from the same entry.
			SolbeTec.MVC.ConfigDelta configDelta = ConfigStack.Pop();						
			configDelta.EnumerateListChanges(audioGroups, "audioGroups");
			ConfigStack.Push(configDelta);
			base.PopConfig_Collections();
		}
		
		/// <summary>This is used to ensure all current values are copied into current config deltas (e.g. saving old legacy data to a new config, before saving).</summary>
		protected override void MVCConfigsFunction(System.Reflection.MethodBase _method, object[] _params)
		{
			if (audioGroups != null)
			{
				foreach (GMAudioGroup_Model subModel in audioGroups)
				{
					if (subModel != null)
					{
						_method.Invoke(subModel, _params);
					}
				}
			}
			
		}

		/// <summary>This is used to transfer deltas up the chain of properties (when saving to disk configs sometimes need to add information other than their own, e.g. skeleton sprites ) </summary>
		protected override void AddSubMVCDeltas(System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<System.Guid, SolbeTec.MVC.ConfigDelta>> _configDeltas)
		{
			if (audioGroups != null)
			{
				foreach (GMAudioGroup_Model subModel in audioGroups)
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
			if (m_audioGroups != null)
			{
				foreach (GMAudioGroup_Model subModel in m_audioGroups)
				{
					// Stops at the first dirty group; the base class is only consulted when no
					// group is dirty.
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
			if (m_audioGroups != null)
			{
				foreach (GMAudioGroup_Model subModel in m_audioGroups)
				{
					if (subModel != null)
					{
						// Spreads the flag to each group and, through the second argument, to that
						// group's own sub-models.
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
			if (m_audioGroups != null)
			{
				foreach (GMAudioGroup_Model subModel in m_audioGroups)
				{
					if (subModel != null)
					{
						// A group is registered before its own sub-models.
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
			if (m_audioGroups != null)
			{
				foreach (GMAudioGroup_Model subModel in m_audioGroups)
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
			if (audioGroups != null)
			{
				foreach (GMAudioGroup_Model subModel in audioGroups)
				{
					if (subModel != null)
					{
						subModel.ClearConfigDelta(_config);
					}
				}
			}
			base.ClearSubMVCConfigDeltas(_config);			
		}
		
		public override void Finalise()
		{
			if (m_audioGroups != null)
			{
				foreach (GMAudioGroup_Model subModel in m_audioGroups)
				{
					if (subModel != null)
					{
						// Finalising each group registers it with the resource manager, before the
						// options object finalises.
						subModel.Finalise();
					}
				}
			}
			base.Finalise();
		}
		
		/// <summary>Strong clone - returns a new Model that is copy of this one with its own ID.</summary>
		public new GMAudioOptions_Model Clone()
		{
			return (GMAudioOptions_Model)base.Clone();
		}
	}
}
