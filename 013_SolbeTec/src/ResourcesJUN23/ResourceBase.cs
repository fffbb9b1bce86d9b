using GMSCLibrary23;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using SolbeTec.Inspector23;
using SolbeTec.ProjectPanel23;
using SolbeTec.ResourcesJUN23.DebugBrowser;
using SolbeTec.ResourcesJUN23.FastSerialisation;

namespace SolbeTec.ResourcesJUN23
{
	/// <inheritdoc cref="Changeable"/>
	/// <inheritdoc cref="IJSONSerialise"/>
	/// <inheritdoc cref="ISerialise"/>
	/// <inheritdoc cref="IResourcePathSource"/>
	[GMSCNotifyCreated]
	[GMSCParentNode]
	[GMSCFileRoot]
    [DataContract]
    [DebuggerDisplay("{DebugBrowserSummary,nq}")]
    public abstract class ResourceBase : IChangeable, IJSONSerialise, ISerialise, IResourcePathSource
	{
		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		public string DebugBrowserSummary => Summary.PropertiesOfObject(this, x => "'" + x.name + "'");

		/// <summary>
		/// Tools may need to sort or save the state of a resource, use this to store that.
		/// </summary>
		public ResourceSCMState SCMState = null;

		public const int StartOrder = 3;

		private ResourceAdapter mAdapter = null;

		private ResourceBase mParent = null;

		/// <summary>
		/// The version of this resource format. Change to set to a new version.
		/// </summary>
		protected SerialiseVersion version = new SerialiseVersion(1, 0);

		[DataMember]
		[JsonProperty(Order = -10540)]
		public virtual string resourceType
		{
			get { return GetType().Name; }
			set
			{
				// intentionally not throwing change. This is merely serialised state.
			}
		}

		[DataMember]
		[JsonProperty(Order = -10539)]
		public string resourceVersion
		{
			get { return version.ToString(); }
		}

		/// <summary>
		/// Version of the file format this resource was loaded from
		/// </summary>
		public SerialiseVersion loadedVersion { get; set; } = null;

		/// <summary>
		/// The name of the resource. Resource files must be called the same as this.
		/// </summary>
		protected string mName = string.Empty;

		[DataMember]
		[JsonProperty(Order = -10538)]
		[Inspectable(Sticky = true, AllowCoalesce = false, Order = 0, CustomLayout = nameof(SolbeTec.ProjectPanel23.Inspector_AssetInfoPanel))]
		public virtual string name
		{
			get { return GetValue(mName); }
			set
			{
				if (value == null)
				{
					value = "";
				}

				string newName = IsActive ? value.Trim() : value;
				if (Rename(newName) == true)
				{
					string oldName = mName;

					if(IsActive)
					{
						project?.Watcher.DeleteResource(this);
					}

					SetValueAndThrowChange(newName, ref mName);

					if (IsActive)
					{
						project?.Watcher.AddResource(this);
						mAdapter?.Renamed(oldName);
					}
				}
			}
		}

		/// <summary>
		/// Resources can be in different phases of existence.
		/// </summary>
		public ResourceState State { get; private set; } = ResourceState.Created;

		public bool IsActive
		{
			get { return ResourceState.Active <= State; }
		}

		public bool IsPrimary
		{
			get
			{
				return ((SerialiseInfo.GetMetaData(resourceType) as ResourceMetaData)?.isPrimary).GetValueOrDefault();
			}
		}

		public List<ResourceBase> GetDependentResources()
		{
			var deps = new HashSet<ResourceBase>();

			deps.Add(this);

			AddDependants(deps);

			deps.Remove(this);
			return deps.ToList();
		}

		void AddDependants(HashSet<ResourceBase> _refs)
		{
			var idRefs = m_refPatchList.Select(_idProp => _idProp.resource).ToList();

			foreach (var prop in idRefs)
			{
				if (prop != null && _refs.Add(prop))
				{
					prop.AddDependants(_refs);
				}
			}
		}

		public virtual bool ChangeReferences(ResourceBase _from, ResourceBase _to)
		{
			if (_from == null || _to == null || _from.GetType() != _to.GetType())
			{
				return false;
			}

			bool changed = false;

			foreach (var prop in m_refPatchList.ToList())
			{
				if (prop.resource == _from)
				{
					try
					{
						var p = GetType().GetProperty(prop.propertyName);
						if (null != p)
						{
							p.SetValue(this, _to);
							changed = true;
						}
					}
					catch (Exception e)
					{
						Console.WriteLine("ChangeReference exception: {0}", e.Message);
					}
				}
			}

			return changed;
		}

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T adapter<T>() where T : ResourceAdapter
		{
			return mAdapter as T;
		}
		public int sortOrder
        {
			get;set;
        }
		[GMSCSymbolicLink(typeof(FolderSymbolicLink))]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[DataMember]
		[InspectableIgnore]
		public ResourceBase parent
		{
			get { return GetValue(mParent); }
			set
			{
				// just to be doubly safe.
				if (ResourceState.Active == State && value == this)
				{
					Debugger.Break();
					return;
				}
				var oldParent = mParent;
				if (ResourceState.Active == State && mParent == value)
				{
					return;
				}
				
				SetValueAndThrowChange(value, ref mParent);
				UpdateParent(oldParent);

				if (!ProjectInfo.IsLoading && !ProjectInfo.Converting)
				{
					// NOTE Loading project (async) makes parent assignment more unpredictable. We'll need the parent to always be set with non-valid state this whole time.
					if (mParent?.project != null)
					{
						State = mParent.State;
					}

					mParent?.RemoveBadReferences();
				}
			}
		}
        [DataMember]
        public Dictionary<string, Dictionary<string, string>> ConfigValues = null;

        public bool HasConfigValues
        {
	        get { return ConfigValues != null && ConfigValues.Any(); }
        }

        private string mConfig = string.Empty;
        [InspectableIgnore]
        public string config
        {
	        get
	        {
		        if (string.IsNullOrWhiteSpace(mConfig))
		        {
			        mConfig = project != null ? project.configs.name : string.Empty;
		        }
		        return GetValue(mConfig);
	        }
	        internal set { SetValueAndThrowChange(value, ref mConfig); }
        }

        private GMProject mProject = null;

        /// <summary>
        /// The project this resource is in.
        /// </summary>
        [InspectableIgnore]
        public GMProject project
        {
	        get
	        {
		        var res = mProject;
		        if (res == null)
		        {
			        res = parent?.project;
		        }
		        return GetValue(res);
	        }
	        set
	        {
		        SetValueAndThrowChange(value, ref mProject);
		        if (mProject == null)
		        {
			        State = ResourceState.Created;
		        }
		        else
		        {
			        if (string.IsNullOrEmpty(config))
			        {
				        config = mProject.configs.name;
			        }

			        if (ResourceState.Created == State)
			        {
				        State = ResourceState.Active;
			        }
		        }
	        }
        }

        #region Undo-ing
        internal class SIdRefProp
        {
	        public ResourceBase resource = null;
	        public string propertyName = null;
	        public SIdRefProp(ResourceBase _res, string _propertyName)
	        {
		        resource = _res;
		        propertyName = _propertyName;
	        }
        }

		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner
		{
			get { return parent; }
			set { }
		}

		public virtual void PreUndo()
		{
			if (State == ResourceState.Active)
			{
				State = ResourceState.Undoing;
			}

			Owner?.PreUndo();
		}

		public virtual object Undo()
		{
			return this;
		}

		public virtual void PostUndo()
		{
			if (State == ResourceState.Undoing)
			{
				State = ResourceState.Active;
			}

			Owner?.PostUndo();
		}

		public virtual void PreRedo()
		{
			if (State == ResourceState.Active)
			{
				State = ResourceState.Redoing;
			}

			Owner?.PreRedo();
		}

		public virtual object Redo()
		{
			return this;
		}

		public virtual void PostRedo()
		{
			if (State == ResourceState.Redoing)
			{
				State = ResourceState.Active;
			}

			Owner?.PostRedo();
		}
		#endregion

		#region Undoable interface

		public virtual void StoreUndoCommand(IUndoCommand _command)
		{
			if (_command == null)
			{
				return;
			}

			if (UndoSuppressed)
			{
				return;
			}

			if (Owner != null)
			{
				Owner.StoreUndoCommand(_command);
				return;
			}

			if (ResourceState.Active == State && !ProjectInfo.IsLoading && project != null)
			{
				project.StoreUndoCommand(_command);
			}
		}

		#endregion

		#region Serialising
		public virtual bool ShouldSerializeparent()
		{
			return parent is GMFolder || (parent is GMProject && !(this is GMAudioGroup) && !(this is GMTextureGroup) && !(this is GMIncludedFile));
		}

        public virtual bool ShouldSerializeConfigValues()
        {
	        return ConfigValues != null;
        }
        #endregion

        #region Full Pathing

        public void SetName(string _name)
		{
			mName = _name;
		}

		public virtual bool NameMustBeUnique()
		{
			return !string.IsNullOrEmpty(GetPath());
		}

		public virtual bool ReferencedByName()
		{
			return NameMustBeUnique();
		}

		/// <summary>
		/// Gets the project subfolder path for this object.
		/// </summary>
		[InspectableIgnore]
		public string path => FindPathFor(this);

		internal static string FindPathFor(IResourcePathSource pathSource)
		{
			return FileIO.ResourceReferencePath(FileIO.PathCombine(pathSource.GetDirectory(), pathSource.GetPath()));
		}

		string IResourcePathSource.GetPath()
		{
			return GetPath();
		}

		public virtual string GetPath(string _name = null)
		{
			return _name ?? name + ".yy";
		}

		string IResourcePathSource.GetDirectory()
		{
			return GetDirectory();
		}

		public virtual string GetDirectory(string _name = null)
		{
			return _name ?? string.Empty;
		}

		public virtual string GetHostedFilePath()
		{
			if (!string.IsNullOrWhiteSpace(GetPath()))
			{
				return FileIO.ResourceReferencePath(path);
			}

			if (parent != null)
			{
#if DEBUG
				if (parent == this)
				{
					throw new InvalidDataException("Parent cannot be itself for resource " + name);
				}
#endif
				return FileIO.ResourceReferencePath(parent.GetHostedFilePath());
			}

			return string.Empty;
		}

		public virtual bool HasOwnDirectory()
		{
			return !string.IsNullOrEmpty(GetPath());
		}

		#endregion

		#region Properties

		#region tags
		[DataMember]
		[InspectableIgnore]
		public List<string> tags
		{
			get { return GetValue(mTags); }
			set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mTags, this, nameof(tags), true); }
		}

		public bool ShouldSerializetags()
		{
			return tags.Any();
		}

		private List<string> mTags = new List<string>();

		public bool AddTag(string _tag)
		{
			if (tags.Contains(_tag))
			{
				return false;
			}
			tags.Add(_tag);
			Throw_Change(nameof(tags), null, true);
			return true;
		}

		public bool RemoveTag(string _tag)
		{
			var ret = tags.Remove(_tag);
			if (ret == true)
			{
				Throw_Change(nameof(tags), null, true);
			}
			return ret;
		}
		#endregion
		#region references
		public ResourceList<ResourceBase> references
		{
			get { return GetValue(mReferences); }
			private set { Changeable.SetValueAndThrowChangeIn(value, ref mReferences, this, nameof(references), true); }
		}
		private ResourceList<ResourceBase> mReferences = new ResourceList<ResourceBase>();

		public virtual bool AddReference(ResourceBase _ref)
		{
			if (this == _ref)
			{
				return false;
			}
			if (_ref == null)
			{
				return false;
			}
			if (ProjectInfo.IsLoading || ProjectInfo.Converting)
			{
				references.Add(_ref);
				return true;
			}
			if (references.Contains(_ref))
			{
				return false;
			}
			if (_ref.GetHostedFilePath() == GetHostedFilePath())
			{
				return false;
			}
			references.Add(_ref);
			Throw_Change(nameof(references), null, true);
			return true;
		}

		public virtual bool RemoveReference(ResourceBase _ref)
		{
			var ret = references.Remove(_ref);
			if (ret == true)
			{
				Throw_Change(nameof(references), null, true);
			}
			return ret;
		}
		#endregion
		#endregion

		#region Post processing

		public virtual bool HandlesFile(string _platformSafeFile)
		{
			return path == _platformSafeFile || _platformSafeFile.StartsWith(GetDirectory());
		}

		public virtual void PostDeserialise(GMProject _project)
		{
			project = _project;
			mAdapter?.PostDeserialise(_project);

			if (m_refPatchList != null)
			{
				foreach (var prop in m_refPatchList)
				{
					var res = prop.resource;
					if (res != null)
					{
						if (!res.references.Contains(this))
						{
							res.AddReference(this);
						}

						if (!IdRefProperties.ContainsKey(prop.propertyName))
						{
							HookIdRefDeleteCallback(null, res, prop.propertyName);
						}
					}
				}
			}

			if (parent == null && this != _project && !(this is GMFolder) && !(this is GMIncludedFile) && !(this is GMOptionsBase) && !(this is GMTextureGroup) && !(this is GMAudioGroup))
			{
				_project.LostResources.Add(name);
				parent = _project;
			}

			if (loadedVersion != version)
			{
				SetDirty();
				mAdapter?.PostUpgrade();
			}

			SetIChangeableOwners();
		}

		public virtual void PostImport(GMProject _project)
		{
			project = _project;
			mAdapter?.PostImport(_project);

			var container = this as IResourceContainer;
			if (container != null && container.ContainsSubResources())
			{
				foreach (var res in container.GetResources(ContainerSorting.None, false))
				{
					res.PostImport(_project);
				}
			}

			RemoveBadReferences();
		}

		protected virtual void SetIChangeableOwners()
		{
		}

		[OnSerializing]
		private void OnSerialising(StreamingContext context)
		{
			isSerialising = true;
		}

		[OnSerialized]
		private void OnSerialised(StreamingContext context)
		{
			isSerialising = false;
		}

		[OnDeserializing]
		private void OnDeserialising(StreamingContext context)
		{
			isDeserialising = true;
		}

		[OnDeserialized]
		private void OnDeserialised(StreamingContext context)
		{
			isDeserialising = false;
		}

		public void FastSerialiserSetParent(ResourceBase parent)
		{
			mParent = parent;
			parent.references.Add(this);
		}

		protected virtual void UpdateParent(ResourceBase _oldParent)
		{
			if (ResourceState.Active != State)
			{
				return;
			}

			if (parent == _oldParent)
			{
				return;
			}

			if (_oldParent != null)
			{
				_oldParent.StopWatchingForChange(OnParentSerialisationChange, nameof(isSerialising));
				_oldParent.StopWatchingForChange(OnParentSerialisationChange, nameof(isDeserialising));
				_oldParent.RemoveReference(this);
			}

			if (parent != null)
			{
				parent.StartWatchingForChange(OnParentSerialisationChange, nameof(isSerialising));
				parent.StartWatchingForChange(OnParentSerialisationChange, nameof(isDeserialising));
				parent.AddReference(this);
			}
		}

		private void OnParentSerialisationChange(object _sender, string _property)
		{
			if (parent != _sender)
			{
				return;
			}

			if (_property == nameof(isDeserialising))
			{
				isDeserialising = ResourceState.Deserialising == parent.State;
			}
			else if (_property == nameof(isSerialising))
			{
				isSerialising = ResourceState.Serialising == parent.State;
			}
		}

		public virtual string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}

		public virtual object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<ResourceBase>(_object, JSONSerialiseInfo.DefaultSettings);
		}

		public virtual bool Populate(string _object)
		{
			try
			{
				var savedContext = JSONSerialiseInfo.DefaultSettings.Context;
				JSONSerialiseInfo.DefaultSettings.Context = new StreamingContext(StreamingContextStates.Other, this);
				try
				{
					JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
				}
				finally
				{
					JSONSerialiseInfo.DefaultSettings.Context = savedContext;
				}
				return true;
			}
			catch (Exception exception)
			{
				MessageIO.ShowError(exception.Message);
				return false;
			}
		}

		public virtual string Upgrade(string _object)
		{
			return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
		}

		public virtual bool Verify(string _object)
		{
			return Serialise() == _object;
		}

		public virtual ResourceBase Duplicate(bool _deferPostDuplicate = false)
		{
			var values = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings));
			values["parent"] = null;
			values["project"] = null;
			values["name"] = null;
			values["State"] = "Created";
			var json = JsonConvert.SerializeObject(values, JSONSerialiseInfo.DefaultSettings);

			ProjectInfo.Current?.PreparePatchup();
			var copy = JsonConvert.DeserializeObject<ResourceBase>(json, JSONSerialiseInfo.DefaultSettings);
			ProjectInfo.Current?.PatchReferences();

			if (!_deferPostDuplicate)
			{
				copy.PostDuplicate(this);
			}
			return copy;
		}

		public virtual void PostDuplicate(ResourceBase _from)
		{
			mAdapter?.PostDuplicate(_from);
		}

		protected virtual bool RenameResourceDirectory(string _current, string _newName)
		{
			if (string.IsNullOrWhiteSpace(_current) || string.IsNullOrWhiteSpace(_newName))
			{
				return false;
			}

			var projectDirectory = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
			var currentDirectory = FileIO.PathCombine(projectDirectory, GetDirectory(_current));
			var tempDirectory = FileIO.PathCombine(projectDirectory, GetDirectory(_newName + ".new"));
			var newDirectory = FileIO.PathCombine(projectDirectory, GetDirectory(_newName));
			var oldFile = FileIO.PathCombine(newDirectory, _current + ".yy");
			var tempFile = FileIO.PathCombine(newDirectory, _newName + ".new");
			var newFile = FileIO.PathCombine(newDirectory, _newName + ".yy");

			if (FileIO.CheckFolderExists(currentDirectory))
			{
				if (!FileIO.CopyFolder(currentDirectory, tempDirectory, null))
				{
					return false;
				}
				FileIO.DeleteFolder(currentDirectory);

				if (!FileIO.CopyFolder(tempDirectory, newDirectory, null))
				{
					return false;
				}
				FileIO.DeleteFolder(tempDirectory);

				if (newFile != oldFile && FileIO.CheckFileExists(oldFile) && FileIO.CopyFile(oldFile, tempFile))
				{
					FileIO.DeleteFile(oldFile);
					if (FileIO.CopyFile(tempFile, newFile))
					{
						FileIO.DeleteFile(tempFile);
					}
				}
			}

			return true;
		}

		public virtual bool RenameResourceFile(string _resName, string _current, string _newName)
		{
			if (string.IsNullOrWhiteSpace(_current) || string.IsNullOrWhiteSpace(_newName))
			{
				return false;
			}

			var projectDirectory = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
			var currentFile = FileIO.PathCombine(projectDirectory, GetDirectory(_resName), _current);
			var tempFile = FileIO.PathCombine(projectDirectory, GetDirectory(_resName), _current + ".new");
			var newFile = FileIO.PathCombine(projectDirectory, GetDirectory(_resName), _newName);

			if (FileIO.CheckFileExists(currentFile))
			{
				if (!FileIO.CopyFile(currentFile, tempFile))
				{
					return false;
				}
				FileIO.DeleteFile(currentFile);

				if (!FileIO.CopyFile(tempFile, newFile))
				{
					return false;
				}
				FileIO.DeleteFile(tempFile);
			}

			return true;
		}

		protected virtual bool Rename(string _newName)
		{
			bool ok = true;
			if (IsActive && project?.isReadOnly == false)
			{
				if (_newName == name)
				{
					return false;
				}

				var validator = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.nameValidator;
				if (name != null && validator?.Invoke(this, _newName, true) == false)
				{
					ok = false;
				}
				else
				{
					if (HasOwnDirectory() && !string.IsNullOrWhiteSpace(name) && !RenameResourceDirectory(name, _newName))
					{
						return false;
					}

					project?.UpdateResourceNameLookup(this, name, _newName);
				}

				if (ok)
				{
					foreach (var reference in references)
					{
						reference.SetDirty();
					}
					FileIO.RequestProjectSave();
				}
			}
			return ok;
		}

		public T Duplicate<T>() where T : ResourceBase
		{
			var copy = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings), JSONSerialiseInfo.DefaultSettings);
			copy.PostDeserialise(project);
			return copy;
		}

		protected bool isDeserialising
		{
			set
			{
				if (value)
				{
					State = ResourceState.Deserialising;
				}
				else if (ProjectInfo.IsLoading)
				{
					State = ResourceState.Created;
				}
				else
				{
					State = project != null ? ResourceState.Active : ResourceState.Created;
				}
				Throw_Change(nameof(isDeserialising), this, false);
			}
		}

		protected bool isSerialising
		{
			set
			{
				if (value)
				{
					State = ResourceState.Serialising;
				}
				else
				{
					State = project != null ? ResourceState.Active : ResourceState.Created;
				}
				Throw_Change(nameof(isSerialising), this, false);
			}
		}

		#endregion

		[InspectableIgnore]
		public bool isDirty { get; internal set; } = true;

		[InspectableIgnore]
		public List<string> modifiedFiles = new List<string>();

		[InspectableIgnore]
		public bool isModified
		{
			get { return needsRefresh || hasDisappearedFromDisk; }
		}

		[InspectableIgnore]
		public bool needsRefresh
		{
			get { return mNeedsRefresh; }
			internal set
			{
				if (!isInterestedInModifications())
				{
					return;
				}

				mNeedsRefresh = value;
				if (value)
				{
					OnPendingRefresh?.Invoke(this);
					if (project != null && project != this)
					{
						project.OnPendingRefresh?.Invoke(this);
					}
				}
				else
				{
					modifiedFiles.Clear();
				}
			}
		}

		protected virtual bool isInterestedInModifications()
		{
			return true;
		}

		private bool mNeedsRefresh = false;

		[InspectableIgnore]
		public bool hasDisappearedFromDisk
		{
			get { return mHasDisappearedFromDisk; }
			internal set
			{
				if (!isInterestedInDeletions())
				{
					return;
				}

				mHasDisappearedFromDisk = value;
				if (value)
				{
					OnPendingRefresh?.Invoke(this);
					project?.OnPendingRefresh?.Invoke(this);
				}
				else
				{
					modifiedFiles.Clear();
				}
			}
		}

		protected virtual bool isInterestedInDeletions()
		{
			return true;
		}
		private bool mHasDisappearedFromDisk = false;

		internal void SetDirty()
		{
			isDirty = true;
			var p = parent;
			if (p != null)
			{
				p.SetDirty();
			}
		}

		internal void ClearDirty()
		{
			isDirty = false;
		}

		#region Refresh
		public event DeleteEventCallback OnDestroyed = null;
		public event DeleteEventCallback OnDisposed = null;
		public event DeleteEventCallback OnDeleted = null;
		public event RestoreEventCallback OnRestored = null;
		public event RefreshEventCallback OnRefreshed = null;
		public event RefreshPendingCallback OnPendingRefresh = null;

		public virtual void Refresh()
		{
			var targetDir = "";
			if (project != null)
			{
				targetDir = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
			}
			else if (this is GMProject)
			{
				targetDir = FileIO.FolderName(ProjectInfo.GetProjectPath(this as GMProject));
			}
			var localpath = GetHostedFilePath();
			if (modifiedFiles.Contains(localpath, System.StringComparer.OrdinalIgnoreCase) == true)
			{
				var prevProj = project;
				ProjectInfo.Current?.PreparePatchup();
				DeserialiseInto(FileIO.PathCombine(targetDir, path), this);
				ProjectInfo.Current?.PatchReferences();
				PostDeserialise(prevProj);
			}
			Throw_Change(Changeable.Wildcard, null, false);
			adapter<ResourceAdapter>()?.Refresh();
			Throw_Refresh(this);
			project?.Throw_Refresh(this);
			needsRefresh = false;
		}

		protected void Throw_Refresh(ResourceBase _sender)
		{
			OnRefreshed?.Invoke(_sender);
		}
		#endregion

		// Changeable properties
		protected Dictionary<string, List<ChangedEventCallback>> WatchedProperties =
			new Dictionary<string, List<ChangedEventCallback>>();

		private readonly Dictionary<string, DeleteEventCallback> IdRefProperties =
			new Dictionary<string, DeleteEventCallback>();

		public void StartWatchingForChange(ChangedEventCallback _callback, string _property = null)
        {
            Changeable.StartWatchingForChangeIn(WatchedProperties, _callback, _property);
        }

		public void StopWatchingForChange(ChangedEventCallback _callback, string _property = null)
        {
            Changeable.StopWatchingForChangeIn(WatchedProperties, _callback, _property);
        }

        #region Event Throwing

        public virtual void Throw_Delete()
        {
			OnDeleted?.Invoke(this);
		}

		protected virtual void Throw_Dispose()
		{
			OnDisposed?.Invoke(this);
		}

		protected virtual void Throw_Destroy()
		{
			OnDestroyed?.Invoke(this);
		}

		protected virtual void Throw_Restore(object _userdata = null)
		{
			OnRestored?.Invoke(this, _userdata);
		}

		#endregion

        #region Change helpers

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool SetValueAndThrowChange<T>(T _value, ref T _toSet, [System.Runtime.CompilerServices.CallerMemberName] string _property = null)
        {
            return Changeable.SetValueAndThrowChangeIn(_value, ref _toSet, this, _property, true);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetValueAndThrowChangeNoDirty<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
		{
			Changeable.SetValueAndThrowChangeIn(_value, ref _toSet, this, _property, false);
		}
        
        protected void SetReferencedResourceListener(ResourceBase oldRes, ResourceBase newRes, ChangedEventCallback _callback, string _watchedProp = null)
        {
	        if(ResourceState.Active == State  ||ResourceState.Destroyed == State)
	        {
		        if (!ProjectInfo.Converting && oldRes != newRes)
		        {
			        if (oldRes != null)
			        {
				        oldRes.StopWatchingForChange(_callback, _watchedProp);
			        }

			        if (ResourceState.Active == State && newRes != null)
			        {
				        newRes.StartWatchingForChange(_callback, _watchedProp);
			        }
		        }
	        }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetValueAndAlwaysThrowChange<T>(T _value, ref T _toSet, [System.Runtime.CompilerServices.CallerMemberName] string _property = null)
        {
            Changeable.SetValueAndAlwaysThrowChangeIn(_value, ref _toSet, this, _property, true);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetConfigValueAndThrowChange<T>(T _value, ref T _toSet, bool _relativePath = false, [System.Runtime.CompilerServices.CallerMemberName] string _property = null)
        {
	        string conf = project?.config;
	        if (conf == null || conf == config || string.Empty == conf)
	        {
		        // default config or force default config
		        if ((_toSet == null && _value != null) || (_toSet != null && !_toSet.Equals(_value)))
		        {
			        StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
			        _toSet = _value;
			        Throw_Change(_property);
		        }
		        return;
	        }

	        if (ConfigValues == null)
	        {
		        ConfigValues = new Dictionary<string, Dictionary<string, string>>();
	        }

	        if (!ConfigValues.TryGetValue(conf, out var dict))
	        {
		        dict = new Dictionary<string, string>();
	        }

	        var val = JsonConvert.SerializeObject(_value, new ResourceLinkConverter());
	        if (val.Length >= 2 && val.StartsWith("\"") && val.EndsWith("\""))
	        {
		        // no need to encode strings into encoded strings.
		        val = val.Substring(1, val.Length - 2);
	        }
	        if (!dict.ContainsKey(_property))
	        {
		        // if we need to use its parent. lookup. 
		        while (conf != project?.configs?.name)
		        {
					if(ConfigValues.TryGetValue(conf, out var parentConfig) && parentConfig.TryGetValue(_property, out var parentValue))
					{
						val = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('"');
						if (parentValue == val && !_relativePath)
						{
							// ok, our parent has the same, and we're allowed to skip.
							return;
						}
						break;
					}
					conf = project?.GetConfigParent(conf);
		        }
	        }
	        if (string.IsNullOrWhiteSpace(val))
	        {
		        val = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('"');
	        }
			StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
			dict[_property] = val;
			ConfigValues[project?.config] = dict;
			Throw_Change(_property);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected void SetConfigValueAndAlwaysThrowChange<T>(T _value, ref T _toSet, [System.Runtime.CompilerServices.CallerMemberName] string _property = null)
		{
			string conf = project?.config;
			if (conf == null || conf == config || string.Empty == conf)
			{
				StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
				_toSet = _value;
				Throw_Change(_property);
				return;
			}

			if (ConfigValues == null)
			{
				ConfigValues = new Dictionary<string, Dictionary<string, string>>();
			}

			if (!ConfigValues.TryGetValue(conf, out var dict))
			{
				dict = new Dictionary<string, string>();
			}

			var val = JsonConvert.SerializeObject(_value, new ResourceLinkConverter());
			if (val.Length >= 2 && val.StartsWith("\"") && val.EndsWith("\""))
			{
				// no need to encode strings into encoded strings.
				val = val.Substring(1, val.Length - 2);
			}
			if (!dict.ContainsKey(_property))
			{
				// if we need to use its parent. lookup. 
				while (conf != project.configs.name)
				{
					if(ConfigValues.TryGetValue(conf, out var parentConfig) && parentConfig.TryGetValue(_property, out var parentValue))
					{
						val = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('"');
						if (parentValue == val)
						{
							// ok, our parent has the same, and we're allowed to skip.
							return;
						}
						break;
					}
					conf = project.GetConfigParent(conf);
				}
			}
			if (string.IsNullOrWhiteSpace(val))
			{
				val = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('"');
			}

			StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
			dict[_property] = val;
			ConfigValues[project?.config] = dict;
			Throw_Change(_property);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected T GetConfigValue<T>(T _value, [System.Runtime.CompilerServices.CallerMemberName] string _property = null)
		{
			if (ConfigValues == null || ResourceState.Active != State)
			{
				return _value;
			}

			string conf = project?.config;
			if (conf == config || string.Empty == conf)
			{
				// default config or force default config
				return _value;
			}

			if (!ConfigValues.TryGetValue(conf, out var dict))
			{
				// if we need to use its parent. lookup. 
				while (conf != project.configs.name)
				{
					if (ConfigValues.TryGetValue(conf, out dict))
					{
						break;
					}
					conf = project.GetConfigParent(conf);
				}
			}

			string val = null;
			var found = dict != null && dict.TryGetValue(_property, out val);
			while (!found && conf != project.configs.name)
			{
				found = ConfigValues.TryGetValue(conf, out dict) && dict.TryGetValue(_property, out val);
				if (!found)
				{
					conf = project.GetConfigParent(conf);
				}
			}

			if (found)
			{
				if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
				{
					var jToken = JToken.Parse(val);
					if (!jToken.HasValues)
					{
						return default(T);
					}
					var nameValue = jToken.Value<string>("name");
					var pathValue = jToken.Value<string>("path");
					if (string.IsNullOrWhiteSpace(nameValue) || string.IsNullOrWhiteSpace(pathValue))
					{
						return default(T);
					}

					return (T)(object)project.ResolveResourceLink(new ResourceLinkTarget {
						name = nameValue,
						path = pathValue
					});
				}
				return Newtonsoft.Json.Linq.JToken.Parse("{\"" + _property + "\" : \"" + val + "\"}").Value<T>(_property);
			}
			return _value;
		}

		internal virtual bool ConfigDeleted(string _configName)
		{
			var ret = false;
			if (ConfigValues != null && ConfigValues.TryGetValue(_configName, out var dict))
			{
				ConfigValues.Remove(_configName);
				isDirty = true;
				ret = true;
			}

			return ret;
		}

		internal virtual bool ConfigRenamed(string _oldName, string _newName)
		{
			var ret = false;
			if (ConfigValues != null && ConfigValues.TryGetValue(_oldName, out var dict))
			{
				ConfigValues.Remove(_oldName);
				ConfigValues[_newName] = dict;
				isDirty = true;
				ret = true;
			}

			return ret;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected T GetValue<T>(T _value, [System.Runtime.CompilerServices.CallerMemberName] string _property = null)
        {
            return _value;
        }

        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (EventsSuppressed)
                return;

            if (_setDirty)
            {
                isDirty = true;
            }

            _object ??= this;

            Changeable.ThrowChangeIn(WatchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        private bool mSuppress = false;

        public bool EventsSuppressed
		{
			get
			{
				if (ResourceState.Created != State &&
				    ResourceState.Deserialising != State &&
				    ResourceState.Serialising != State &&
				    ResourceState.Destroyed != State &&
				    !ProjectInfo.IsLoading &&
				    !ProjectInfo.Converting &&
				    !(project != null && project.isSaving))
				{
					return mSuppress;
				}

				return true;
			}

			set { mSuppress = value; }
        }

        public bool UndoSuppressed { get; set; } = false;
		#endregion

		#region Referencing Helpers

		void HookIdRefDeleteCallback(ResourceBase resCurr, ResourceBase resNew, string _propertyName)
		{
			if (resCurr != null && IdRefProperties.TryGetValue(_propertyName, out var currHookedCallback))
			{
				resCurr.OnDeleted -= currHookedCallback;
				IdRefProperties.Remove(_propertyName);
			}
			
			if (resNew != null && resNew.GetHostedFilePath() != GetHostedFilePath())
			{
				var newHookedCallback = new DeleteEventCallback(
					_res => GetType()?.GetProperty(_propertyName)?.SetValue(this, null));
				resNew.OnDeleted += newHookedCallback;
				IdRefProperties[_propertyName] = newHookedCallback;
			}
		}

		bool UpdateResourceReferenceInternal<T>(T _value, ref T _toSet, string _propertyName) where T : ResourceBase
		{
			if (_toSet == _value)
			{
				return false;
			}
			_toSet?.RemoveReference(this);
			T prevValue = _toSet;
			int idx = m_refPatchList.FindIndex(_idProp => _idProp.resource == prevValue && _idProp.propertyName == _propertyName);
			if (idx >= 0)
			{
				m_refPatchList.RemoveAt(idx);
			}

			if (ResourceState.Active == State)
			{
				_value?.AddReference(this);
				HookIdRefDeleteCallback(_toSet as ResourceBase, _value as ResourceBase, _propertyName);
			}

			if (ProjectInfo.IsLoading || (_value != null && GetHostedFilePath() != _value.GetHostedFilePath()))
			{
				m_refPatchList.Add(new SIdRefProp(_value, _propertyName));
			}

			return true;
		}

		internal void UpdateResourceReference<T>(T _value, ref T _toSet, [System.Runtime.CompilerServices.CallerMemberName] string _property = null) where T : ResourceBase
		{
			if (UpdateResourceReferenceInternal(_value, ref _toSet, _property))
			{
				SetValueAndThrowChange(_value, ref _toSet, _property);
			}
		}

		/// <summary>
		/// Updates a config resource reference.  Always use this function to change a resource reference.
		/// </summary>
		protected void UpdateConfigResourceReference<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null) where T : ResourceBase
		{
			SetConfigValueAndThrowChange(_value, ref _toSet, false, _property);
		}

		#endregion

		#region SaveLoad
		public virtual void Delete()
		{
			mAdapter?.PreDelete();
			State = ResourceState.Destroyed;

			project?.RemoveResourceNameLookup(this);

			if (m_refPatchList.Any())
			{
				foreach (var prop in m_refPatchList.ToList())
				{
					mRestorableIds.Add(prop);

					var p = GetType().GetProperty(prop.propertyName);
					if (null != p)
					{
						p.SetValue(this, null);
					}
				}
			}

			mAdapter?.Deleted();

			Throw_Delete();

			// remove the actual folder
			if (this is GMProject == false && project != null && project.isReadOnly == false && HasOwnDirectory())
			{
				var projectDirectory = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
				var filePath = FileIO.PathCombine(projectDirectory, GetDirectory());

				if (FileIO.CheckFolderExists(filePath) && filePath != projectDirectory)
				{
					var ok = FileIO.DeleteFolder(filePath);
					
					MessageIO.ShowDebugInfo("deleted resource folder: " + filePath + " :" + ok);
				}

				FileIO.RequestProjectSave();
			}
		}

		public virtual void Restore()
		{
			State = project != null ? ResourceState.Active : ResourceState.Created;

			project?.AddResourceNameLookup(this, false);

			// restore ids
			if (mRestorableIds.Any())
			{
				foreach (var prop in mRestorableIds.ToList())
				{
					var p = GetType().GetProperty(prop.propertyName);
					if (p != null)
					{
						p.SetValue(this, prop.resource);
					}
				}
			}
			mRestorableIds.Clear();

			mAdapter?.Restored();

			Throw_Restore();
		}

		public virtual void Load(string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed	)
		{
			_onUpdate?.Invoke(this, 1.0f);
			_onSuccess?.Invoke(this);

			isDirty = false;
			needsRefresh = false;
		}

		public virtual void Save(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
			mAdapter?.Save(_onUpdate);

			_onUpdate?.Invoke(this, 1.0f);
			_onSuccess?.Invoke(this);

			isDirty = false;
			hasDisappearedFromDisk = false;
		}

		public static T Deserialise<T>(string _path) where T : ResourceBase
		{
			string buffer = "";
			try
			{
				buffer = FileIO.ReadTextFile(_path);
				return string.IsNullOrWhiteSpace(buffer) ? null : JsonConvert.DeserializeObject<T>(buffer, JSONSerialiseInfo.DefaultSettings);
			}
			catch (Exception exception)
			{
				Debugger.Break();
				Console.WriteLine("Do not recognise this to load: " + buffer + exception.Message + exception.StackTrace + exception.InnerException?.Message + exception.InnerException?.StackTrace);
			}

			return null;
		}

		public static T DeserialiseInto<T>(string _path, T _object) where T : ResourceBase
		{
			string buffer = "";
			try
			{
				buffer = FileIO.ReadTextFile(_path);
				var savedContext = JSONSerialiseInfo.DefaultSettings.Context;
				JSONSerialiseInfo.DefaultSettings.Context = new StreamingContext(StreamingContextStates.Other, _object);
				try
				{
					if (!string.IsNullOrWhiteSpace(buffer))
					{
						JsonConvert.PopulateObject(buffer, _object, JSONSerialiseInfo.DefaultSettings);
					}
				}
				finally
				{
					JSONSerialiseInfo.DefaultSettings.Context = savedContext;
				}

				return _object;
			}
			catch (Exception exception)
			{
				Debugger.Break();
				Console.WriteLine("Do not recognise this to load: " + buffer + exception.Message);
			}

			return null;
		}

		public static Dictionary<string, object> DeserialiseToDictionary(string _path)
		{
			string buffer = "";
			try
			{
				buffer = FileIO.ReadTextFile(_path);
				object foo = null;

				if (!string.IsNullOrWhiteSpace(buffer))
				{
					foo = JsonConvert.DeserializeObject(buffer, JSONSerialiseInfo.DefaultSettings);
				}
				return (foo as JObject)?.ToObject<Dictionary<string, object>>();
			}
			catch (Exception exception)
			{
				Debugger.Break();
				Console.WriteLine("Error deserialising json: " + _path + exception.Message + exception.StackTrace + exception.InnerException?.Message + exception.InnerException?.StackTrace);
			}

			return null;
		}

		public virtual void AddedToProject(GMProject _project)
		{
			mAdapter?.AddedToProject(_project);
		}

		protected void RemoveBadReferences()
		{
			foreach (var iDelItem in references.Where(c => c.GetHostedFilePath() == GetHostedFilePath() || c.project != project).ToList())   // invalidated / no longer valid we want to remove them.
			{
				RemoveReference(iDelItem);
			}
		}

		public virtual List<string> GetAllFilePaths()
		{
			return new List<string> {path};
		}

        public virtual void Finalise()
        {
	        mAdapter?.Finalise();
        }

		internal List<SIdRefProp> m_refPatchList = new List<SIdRefProp>();

		private readonly List<SIdRefProp> mRestorableIds = new List<SIdRefProp>();
		#endregion

		public ResourceBase()
		{
			// this should allow the serialiser to know all about this base, and any inherited classes.
			mAdapter = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.CreateAdapter(this);
			SetIChangeableOwners();
		}

		public delegate void OnLoadSaveFailed(ResourceBase _sender);
		public delegate void OnLoadSaveSuccess(ResourceBase _sender);
		public delegate void OnLoadSaveUpdate(ResourceBase _sender, float _updatePercentage);
    }
}
