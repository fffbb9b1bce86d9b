/*
 * Abstract base for project resources: it holds a resource's name, parent, project, tags and
 * per-configuration overrides, and keeps them consistent with the project, the files on disk and
 * other resources. Property setters go through SetValueAndThrowChange or the config variants,
 * which record undo commands, mark the resource dirty and raise change notifications that
 * Throw_Change passes up the parent chain through Owner. Links between resources are tracked in
 * two places: a target's references list holds the resources that point at it, and m_refPatchList
 * records which property of this resource points at which target, so that load, delete, restore
 * and rename can patch, null or dirty them. A State value gates many side effects; project
 * assignment, the serialisation callbacks and the undo/redo hooks move it. Loading, refreshing
 * from disk, duplicating and upgrading all go through Newtonsoft.Json, and PostDeserialise
 * rebuilds the links afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using GMSCLibrary23;

namespace SolbeTec.Resources
{
	[GMSCFileRoot]
	[GMSCNotifyCreated]
	[GMSCParentNode]
	[DataContract]
	[DebuggerDisplay("{DebugBrowserSummary,nq}")]
	public abstract partial class ResourceBase : IChangeable, IJSONSerialise, ISerialise, IResourcePathSource
	{
		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		public string DebugBrowserSummary =>
			DebugBrowser.Summary.PropertiesOfObject(this, x => $"'{x.name}'");
		
		public string link;
		public ResourceSCMState SCMState;
		public const int StartOrder = 3;
		private ResourceAdapter mAdapter;
		private ResourceBase mParent;
		[DataMember]
		public Dictionary<string, Dictionary<string, string>> ConfigValues;
		private GMProject mProject;
		
	    #region JSON serialise implementation

	    [DataMember]
	    public virtual string resourceType { get { return GetType().Name; } set { } }
	    [DataMember]
	    public string TypeTag { get { return "";} }
	    public bool ShouldSerializeTypeTag()
	    {
		    // TypeTag is left out only when writing a downgraded file.
		    return JSONSerialiseInfo.Downgrade == false;
	    }
	    [DataMember]
	    public string resourceVersion { get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; } set { } }
	    
	    /// <summary>
	    /// PostDeserialise compares this with version, and a mismatch marks the resource dirty and
	    /// runs the adapter's upgrade.
	    /// </summary>
	    public SerialiseVersion loadedVersion { get; set; }

	    /// <summary>
	    /// old version of the resource had name field not %Name. This is here to load that version of the YY file correctly
	    /// </summary>
	    [DataMember(Name="name")]
	    public string oldName { get { return name; } set { name = value; } }


	    [DataMember(Name = "%Name")] 
	    [SolbeTec.Inspector.Inspectable(CustomLayout="Inspector_AssetInfoPanel", Sticky=true, Order=0, AllowCoalesce=false)]
	    public virtual string name
	    {
		    // The setter first maps null to "" and trims the value only while the resource is
		    // active; inactive resources (for example during load) keep the text exactly as given.
		    get { return GetValue(mName); }
		    set 
		    {
			    if (value == null)
				    value = "";
			    // When resource is active in project, trim whitespace but don't change non-active resources
			    string valueA = IsActive ? value.Trim() : value;
			    // Rename returns false when the name is unchanged, the validator rejects it or the
			    // directory move fails; in each case the field stays as it was.
			    if (!Rename(valueA))
				    return;
			    string last = mName;
			    if (IsActive)
			    {
				    // The watcher is taken off under the old name before the field changes and put
				    // back afterwards, so its entry follows the new name.
				    project?.Watcher.DeleteResource(this);
			    }
			    SetValueAndThrowChange(valueA, ref mName);
			    if (IsActive)
			    {
				    project?.Watcher.AddResource(this);

				    // The adapter gets the previous name, captured before the assignment.
				    mAdapter?.Renamed(last);
			    }
		    }
	    }
	    
	    public ResourceState State { get; private set; } = ResourceState.Uninitialised;
	    /// <summary>
	    /// Depends on the declaration order of ResourceState: every state declared after Active
	    /// also counts as active.
	    /// </summary>
	    public bool IsActive => State >= ResourceState.Active;
	    public bool IsPrimary => (SerialiseInfo.GetMetaData(resourceType) as ResourceMetaData)?.isPrimary ?? false;

	    /// <summary>
	    /// Collects every resource reachable through m_refPatchList, transitively. The resource
	    /// seeds the set first so that a cycle leading back to it stops there, and it is removed
	    /// again before returning.
	    /// </summary>
	    public List<ResourceBase> GetDependentResources()
	    {
		    HashSet<ResourceBase> _refs = new HashSet<ResourceBase>();
		    _refs.Add(this);
		    AddDependants(_refs);
		    _refs.Remove(this);
		    return _refs.ToList();
	    }

	    private void AddDependants(HashSet<ResourceBase> _refs)
	    {
		    var refs = m_refPatchList
			    .Select(_idProp => _idProp.resource)
			    .ToList();
		    foreach (var r in refs)
		    {
			    // HashSet.Add returns false for a resource already seen, which ends recursion on
			    // cycles and shared targets.
			    if (r != null && _refs.Add(r))
			    {
				    r.AddDependants(_refs);
			    }
		    }
	    }

	    /// <summary>
	    /// Repoints every tracked property that holds _from to _to by setting the property through
	    /// reflection, which in turn runs the property's own setter. Both must be non-null and of
	    /// exactly the same runtime type. Returns true if at least one property was set.
	    /// </summary>
	    public virtual bool ChangeReferences(ResourceBase _from, ResourceBase _to)
	    {
		    if (_from == null || _to == null)
			    return false;
		    if (_from.GetType() != _to.GetType())
			    return false;
		    bool result = false;
		    // Iterates a copy because the property setters can add or remove m_refPatchList
		    // entries while the loop runs.
		    var list = m_refPatchList.ToList();
		    foreach (var idProp in list)
		    {
			    if (idProp.resource == _from)
			    {
				    try
				    {
					    var pi = GetType().GetProperty(idProp.propertyName);
					    if (null != pi)
					    {
						    pi.SetValue(this, _to);
						    result = true;
					    }
				    }
				    catch (Exception e)
				    {
					    // A failing property is logged and skipped; the remaining matches are
					    // still processed.
					    Console.WriteLine("ChangeReference exception: {0}", e.Message);
				    }
			    }
		    }
		    return result;
	    }
	    
	    /// <summary>The name to try for the _n-th rename of a name that is taken: "name_n".</summary>
	    public static string GetCandidateRenamedName(string _name, int _n) => _name + "_" + _n;

	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    public T adapter<T>() where T : ResourceAdapter
	    {
		    // Returns null when no adapter was created or when the adapter is not a T.
		    return mAdapter as T;
	    }
	    
	    public int sortOrder { get; set; } = 0;
	    
	    [DataMember]
	    [SolbeTec.Inspector.InspectableIgnore]
	    [Newtonsoft.Json.JsonConverter(typeof(ResourceLinkConverter))]
	    [GMSCSymbolicLink(typeof(FastSerialisation.FolderSymbolicLink))]
	    public ResourceBase parent 
	    { 
		    get { return GetValue(mParent); } 
		    set 
		    {
			    // While active, making a resource its own parent is refused after breaking into an
			    // attached debugger.
			    if (ResourceState.Active == State && value == this)
			    {
				    System.Diagnostics.Debugger.Break();
				    return;
			    }
			    // The old parent is captured before the assignment because UpdateParent needs it
			    // to move watchers and back-references.
			    ResourceBase lastParent = mParent;
				if (ResourceState.Active == State && mParent == value)
					return;
			    SetValueAndThrowChange(value, ref mParent);

			    UpdateParent(lastParent);

			    if (!ProjectInfo.IsLoading && !ProjectInfo.Converting)
			    {
				    //Parent can be different to currently stored one and have project set...
				    if (mParent?.project != null)
				    {
					    // A resource moved under a parent that already belongs to a project takes
					    // on that parent's state, e.g. it becomes Active when dropped into an
					    // active folder.
					    State = mParent.State;
				    }
				    
				    // The new parent drops back-references that now share its hosted file or
				    // belong to a different project.
				    mParent?.RemoveBadReferences();
			    }
		    } 
	    }

	    public bool HasConfigValues => ConfigValues != null && ConfigValues.Any();
	    
	    [SolbeTec.Inspector.InspectableIgnore]
	    public string config
	    {
		    get
		    {
			    // A blank config is filled lazily from the project's root configuration name, or
			    // stays empty when there is no project.
			    if (string.IsNullOrWhiteSpace(mConfig))
			    {
				    mConfig = project != null ? project.configs.name : string.Empty;
			    }
			    return GetValue(mConfig);
		    }
		    internal set
		    {
			    SetValueAndThrowChange(value, ref mConfig);
		    }
	    }		
	    
	    [SolbeTec.Inspector.InspectableIgnore]
	    public GMProject project
	    {
		    get
		    {
			    // A resource with no project of its own inherits one by walking up the parent
			    // chain.
			    GMProject res = mProject;
			    if (res == null)
			    {
				    res = parent?.project;
			    }
			    return GetValue(res);
		    }
		    set 
		    {
			    SetValueAndThrowChange(value, ref mProject);
			    
			    if(mProject == null)
			    {
				    // Clearing the project sends the resource back to Created.
				    State = ResourceState.Created;
			    }
			    else
			    {
				    if (string.IsNullOrEmpty(config))
				    {
					    config = mProject.configs.name;
				    }
				    
				    // Only Uninitialised and Created are promoted to Active, so a project
				    // assignment made during serialisation or undo does not overwrite those
				    // states.
				    if(ResourceState.Uninitialised == State || ResourceState.Created == State)
				    {
					    State = ResourceState.Active;
				    }
			    }
		    }
	    }
	    
	    [SolbeTec.Inspector.InspectableIgnore]
	    [UndoDisable]
	    [IgnoreDataMember]
	    public IChangeable Owner { get { return parent; } set { } }
	    public virtual void PreUndo()
	    {
		    // Each undo/redo hook switches only an Active resource into the transient state, and
		    // only that transient state is switched back; the hook then repeats on the owner.
		    if(State == ResourceState.Active)
		    {
			    State = ResourceState.Undoing;
		    }
		    Owner?.PreUndo();
	    }
	    public virtual Object Undo() { return this; }
		public virtual void PostUndo() 
	    { 
		    if(State == ResourceState.Undoing)
		    {
			    State = ResourceState.Active;
		    }
		    Owner?.PostUndo(); 
		}
	    public virtual void PreRedo() 
	    { 
		    if(State == ResourceState.Active)
		    {
			    State = ResourceState.Redoing;
		    }
		    Owner?.PreRedo(); 
	    }
	    public virtual Object Redo() { return this; }
	    public virtual void PostRedo()
	    { 
		    if(State == ResourceState.Redoing)
		    {
			    State = ResourceState.Active;
		    }
			Owner?.PostRedo(); 
		}
		/// <summary>
		/// Commands climb to the top of the owner chain; only a resource with no owner hands them
		/// to the project, and only while active and not loading.
		/// </summary>
		public virtual void StoreUndoCommand(IUndoCommand _command) 
		{
			if (null == _command)
				return;
			if (UndoSuppressed)
				return;
			if (Owner != null)
				Owner.StoreUndoCommand(_command);
			else if (ResourceState.Active == State && !ProjectInfo.IsLoading)
			{
				project?.StoreUndoCommand(_command);
			}
		}

	    public virtual bool ShouldSerializeparent()
	    {
		    // The parent link is written when the parent is a folder, or when it is the project,
		    // except for audio groups, texture groups and included files.
		    return (parent is GMFolder || (parent is GMProject && this is not (GMAudioGroup or GMTextureGroup or GMIncludedFile)));
	    }

	    public virtual bool ShouldSerializeConfigValues()
	    {
		    return ConfigValues != null;
	    }
	    #endregion

	    /// <summary>
	    /// Sets the backing field directly: no trimming, rename on disk, watcher update, undo or
	    /// change event.
	    /// </summary>
	    public void SetName(string _name)
	    {
		    mName = _name;
	    }

	    public virtual bool NameMustBeUnique()
	    {
		    // Only resources that map to a file of their own need a unique name, and
		    // ReferencedByName follows the same rule unless overridden.
		    return !string.IsNullOrEmpty(GetPath());
	    }
	    
	    public virtual bool ReferencedByName()
	    {
		    return NameMustBeUnique();
	    }

	    [SolbeTec.Inspector.InspectableIgnore]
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
		    // Because ?? binds looser than +, a supplied _name is returned unchanged without
		    // ".yy"; only the default case appends it, e.g. name "spr_a" gives "spr_a.yy".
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
	    
	    /// <summary>
	    /// Resources with their own file report that file; others report the nearest ancestor's
	    /// file, and a parentless resource without one reports an empty string. AddReference and
	    /// RemoveBadReferences compare these values to tell links inside one file from links across
	    /// files.
	    /// </summary>
	    public virtual string GetHostedFilePath()
	    {
		    if (!string.IsNullOrWhiteSpace(GetPath()))
			    return FileIO.ResourceReferencePath(path);
		    else if (parent != null)
			    return FileIO.ResourceReferencePath(parent.GetHostedFilePath());
		    else
			    return string.Empty;
	    }
	    
	    public virtual bool HasOwnDirectory()
	    {
		    return !string.IsNullOrEmpty(GetPath());
	    }
	    
		[DataMember] 
	    [SolbeTec.Inspector.InspectableIgnore]
	    public List<string> tags 
	    { 
		    get { return GetValue(mTags); }
		    set { SetValueAndAlwaysThrowChange(value, ref mTags); }
	    }

	    public bool ShouldSerializetags()
	    {
		    // Tags are written only when there is at least one.
		    return tags.Any();
	    }

	    /// <summary>
	    /// Holds the resources that refer to this one (children added by UpdateParent and holders
	    /// of reference properties), not the resources this one points at.
	    /// </summary>
	    public ResourceList<ResourceBase> references
	    {
		    get { return GetValue(mReferences); }
		    private set
		    {
			    SetValueAndThrowChange(value, ref mReferences);
		    }
	    }

	    public virtual bool AddReference(ResourceBase _ref)
	    {
		    if (this == _ref)
			    return false;

		    if (_ref == null)
			    return false;

		    // During load and conversion the referrer is appended without duplicate or same-file
		    // checks and without a change event, which is why PostDeserialise checks Contains
		    // before calling this.
		    if (ProjectInfo.IsLoading || ProjectInfo.Converting)
		    {
			    references.Add(_ref);
			    return true;
		    }

		    if (references.Contains(_ref))
			    return false;

		    // A referrer hosted in the same file is not recorded.
		    if (_ref.GetHostedFilePath() == GetHostedFilePath())
			    return false;

		    references.Add(_ref);
		    // Only an actual addition raises a change and marks the resource dirty.
		    Throw_Change("references", null, true);
		    return true;
	    }

	    public virtual bool RemoveReference(ResourceBase _ref)
	    {
		    var rem = references.Remove(_ref);
		    if (rem)
			    Throw_Change("references", null, true);
		    return rem;
	    }

	    public bool AddTag(string _tag)
	    {
		    if (tags.Contains(_tag)) return false;

		    tags.Add(_tag);
		    Throw_Change("tags", null, true);
		    return true;
	    }

	    public bool RemoveTag(string _tag)
	    {
		    var rem = tags.Remove(_tag);
		    if (rem)
			    Throw_Change("tags", null, true);
		    return rem;
	    }

	    public virtual bool HandlesFile(string _platformSafeFile)
	    {
		    // A file belongs to the resource when it equals the resource path or lies under the
		    // resource directory.
		    return path == _platformSafeFile || _platformSafeFile.StartsWith(GetDirectory());
	    }
	    
	    public virtual void PostDeserialise(GMProject _project)
	    {
		    // Assigning the project first makes the resource Active, so the AddReference and hook
		    // calls below take their active-state branches.
		    project = _project;
		    
		    mAdapter?.PostDeserialise(_project);
		    
		    // Rebuilds, from the loaded links, the back-references on each target and the
		    // callbacks that null this property when its target is deleted.
		    if (null != m_refPatchList)
		    {
			    foreach (SIdRefProp idProp in m_refPatchList)
			    {
				    ResourceBase res = idProp.resource;
				    if (null != res)
				    {
					    if (!res.references.Contains(this))
					    {
						    res.AddReference(this);
					    }

					    if (!IdRefProperties.ContainsKey(idProp.propertyName))
					    {
						    HookIdRefDeleteCallback(null, res, idProp.propertyName);
					    }
				    }
			    }
		    }
		    
		    //insert it back into the root
		    if(null == parent && this != _project 
		                      && !(this is GMFolder)
		                      && !(this is GMIncludedFile)
		                      && !(this is GMOptionsBase)
		                      && !(this is GMTextureGroup)
		                      && !(this is GMAudioGroup))
		    {
			    _project.LostResources.Add(name);
			    parent = _project;
		    }
		    
		    //We need to know the version of the file we loaded to know if it was upgraded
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

		    // Imports run depth-first: the container finishes its own import, then every
		    // sub-resource does its own.
		    IResourceContainer container = this as IResourceContainer;
		    if (container != null && container.ContainsSubResources())
		    {
			    foreach (ResourceBase r in container.GetResources(ContainerSorting.None, false))
			    {
				    r.PostImport(_project);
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

	    protected virtual void UpdateParent(ResourceBase _oldParent)
	    {
		    // Watchers and back-references are moved only for active resources whose parent really
		    // changed.
		    if (ResourceState.Active != State)
			    return;

		    if(parent == _oldParent)
			    return;

		    if (_oldParent != null)
		    {
			    // The child watches the old parent's serialisation flags no longer and is removed
			    // from its references; the new parent gets both instead.
			    _oldParent.StopWatchingForChange(OnParentSerialisationChange, "isSerialising");
			    _oldParent.StopWatchingForChange(OnParentSerialisationChange, "isDeserialising");
			    _oldParent.RemoveReference(this);
		    }
		    
		    if (parent != null)
		    {
			    parent.StartWatchingForChange(OnParentSerialisationChange, "isSerialising");
			    parent.StartWatchingForChange(OnParentSerialisationChange, "isDeserialising");
			    parent.AddReference(this);
		    }
	    }

	    private void OnParentSerialisationChange(object _sender, string _property)
	    {
		    // Only notifications sent by the current parent are acted on; the child copies whether
		    // that parent is still serialising or deserialising into its own flags.
		    if (parent == _sender)
		    {
			    switch (_property)
			    {
				    case "isDeserialising":
					    isDeserialising = parent.State == ResourceState.Deserialising;
					    break;
				    case "isSerialising":
					    isSerialising = parent.State == ResourceState.Serialising;
					    break;
			    }
		    }
	    }
	    
	    //
		//JSON Serialise
		//
		public virtual string Serialise()
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}
		public virtual object Deserialise(string _object)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<ResourceBase>(_object, JSONSerialiseInfo.DefaultSettings);
		}
		
		public virtual bool Populate(string _object)
		{
			try
			{
				StreamingContext old = JSONSerialiseInfo.DefaultSettings.Context;
				// The shared settings carry this object as the streaming context while populating,
				// and the finally block puts the previous context back even if PopulateObject
				// throws.
				JSONSerialiseInfo.DefaultSettings.Context = new StreamingContext(StreamingContextStates.Other, this);
				try
				{
					Newtonsoft.Json.JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
				}
				finally
				{
					JSONSerialiseInfo.DefaultSettings.Context = old;
				}
			}
			catch(Exception e)
			{
				// Failures are shown to the user and reported as false instead of thrown.
				MessageIO.ShowError(e.Message);
				return false;
			}
			return true;
		}
		
		public virtual string Upgrade(string _object)
		{
			// Only parses and re-serialises the JSON with the default settings; subclasses add
			// real upgrade steps.
			return Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
		}
		
		public virtual bool Verify(string _object)
	    {
		    // Succeeds only when the current serialisation matches the given text character for
		    // character.
		    return ( this.Serialise() == _object );
	    }

	    public virtual ResourceBase Duplicate(bool _deferPostDuplicate = false)
	    {
		    // Copies through an intermediate dictionary so parent, project and name can be blanked
		    // and State forced to Created before the copy is built, leaving it unattached and
		    // unnamed.
		    Dictionary<string, object> dict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(
			    Newtonsoft.Json.JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings));
		    dict["parent"] = null;
		    dict["project"] = null;
		    dict["name"] = null;
		    dict["State"] = "Created";
		    string json = Newtonsoft.Json.JsonConvert.SerializeObject(dict, JSONSerialiseInfo.DefaultSettings);
		    // Prepare for references to be patched in the next operation
		    if (ProjectInfo.Current != null)
		    {
			    // References inside the copy are resolved by the patch-up pass that brackets the
			    // deserialisation.
			    ProjectInfo.Current.PreparePatchup();
		    }

			ResourceBase x = Newtonsoft.Json.JsonConvert.DeserializeObject<ResourceBase>(json, JSONSerialiseInfo.DefaultSettings);

			if (ProjectInfo.Current != null)
		    {
			    ProjectInfo.Current.PatchReferences(null);
		    }
			// With _deferPostDuplicate the caller must call PostDuplicate on the copy itself,
			// passing this resource.
			if(!_deferPostDuplicate)
			    x.PostDuplicate(this);
		    return x;
	    }

	    public virtual void PostDuplicate(ResourceBase _from)
	    {
		    mAdapter?.PostDuplicate(_from);
	    }

		/// <summary>
		/// Moves the resource directory from _current to _newName through a temporary
		/// "&lt;newName&gt;.new" directory: copy, delete original, copy to final name, delete
		/// temporary. Inside the moved directory "&lt;current&gt;.yy" is then renamed to
		/// "&lt;newName&gt;.yy" through a "&lt;newName&gt;.new" file. Blank names give false.
		/// </summary>
		protected virtual bool RenameResourceDirectory(string _current, string _newName)
	    {
		    if (string.IsNullOrWhiteSpace(_current) || string.IsNullOrWhiteSpace(_newName))
		    {
			    return false;
		    }
		    
		    string basepath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

		    string directory = FileIO.PathCombine(basepath, GetDirectory(_current));
		    string sNewDirectoryName = FileIO.PathCombine(basepath, GetDirectory(_newName + ".new"));
		    string sNewDirectory = FileIO.PathCombine(basepath, GetDirectory(_newName));

		    // currentFile points into the new directory because the old directory is gone by the
		    // time the .yy file is renamed.
		    string currentFile = FileIO.PathCombine(sNewDirectory,_current + ".yy");
		    string sNewFile = FileIO.PathCombine(sNewDirectory, _newName + ".new");
		    string newFile = FileIO.PathCombine(sNewDirectory, _newName + ".yy");

		    if(FileIO.CheckFolderExists(directory))
		    {
			    //Copy to temp directory
			    if (FileIO.CopyFolder(directory, sNewDirectoryName))
			    {
				    //Delete old directory
				    FileIO.DeleteFolder(directory);
				    //Copy folder to new name then delete it
				    if (FileIO.CopyFolder(sNewDirectoryName, sNewDirectory))
				    {
					    FileIO.DeleteFolder(sNewDirectoryName);
					    // Failures while renaming the .yy file inside the directory do not change
					    // the result; only the two directory copies can make this return false.
					    if (newFile != currentFile && FileIO.CheckFileExists(currentFile))
					    {
						    //Copy to new name then delete it
						    if (FileIO.CopyFile(currentFile, sNewFile))
						    {
							    FileIO.DeleteFile(currentFile);
							    //reverse process
							    if (FileIO.CopyFile(sNewFile, newFile))
							    {
								    FileIO.DeleteFile(sNewFile);
							    }
						    }
					    }
				    }
				    else
					    return false;
			    }
			    else
				    return false;
		    }
		    
		    // A missing source directory counts as success.
		    return true;
	    }
	    
	    /// <summary>
	    /// Renames one file inside the directory of _resName by copying it to
	    /// "&lt;current&gt;.new", deleting the original, copying to _newName and deleting the
	    /// temporary. A missing source file returns true; a failed copy returns false.
	    /// </summary>
	    public virtual bool RenameResourceFile(string _resName, string _current, string _newName)
	    {
		    if (string.IsNullOrWhiteSpace(_current) || string.IsNullOrWhiteSpace(_newName))
		    {
			    return false;
		    }
		    
		    string basepath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

		    string currentFile = FileIO.PathCombine(basepath, GetDirectory(_resName), _current);
		    string sNewFile = FileIO.PathCombine(basepath, GetDirectory(_resName), _current + ".new");
		    string newFile = FileIO.PathCombine(basepath, GetDirectory(_resName), _newName);

		    if(FileIO.CheckFileExists(currentFile))
		    {
			    //Copy to new name then delete it
			    if (FileIO.CopyFile(currentFile, sNewFile))
			    {
				    FileIO.DeleteFile(currentFile);
					    //reverse process
					    if(FileIO.CopyFile(sNewFile, newFile))
					    {
						    FileIO.DeleteFile(sNewFile);
					    }
					    else
						    return false;
			    }
			    else
				    return false;
		    }
		    
		    return true;
	    }

	    protected virtual bool Rename(string _newName)
	    {
		    bool result = true;
			
		    // Disk and lookup work happens only for active resources in a writable project; in
		    // every other case this returns true, and the setter just stores the name.
		    if(IsActive && project?.isReadOnly == false)
		    {
			    // Renaming to the same name returns false, so the setter returns without raising a
			    // change.
			    if (_newName == name)
				    return false;
				    
			    // The type's metadata may supply a validator; a rejection leaves result false,
			    // which skips the directory move, the lookup update and the dirtying below.
			    if (name != null && SerialiseInfo.GetMetaData(GetType().Name) is ResourceMetaData { nameValidator: not null } r && r.nameValidator(this, _newName, true) == false)
			    {
				    result = false;
			    }
			    else
			    {
				    if (HasOwnDirectory() && !string.IsNullOrWhiteSpace(name))
				    {
					    if (!RenameResourceDirectory(name, _newName))
					    {
						    return false;
					    }
				    }

				    // The project's name lookup moves from the old name to the new one before the
				    // field changes.
				    project?.UpdateResourceNameLookup(this, name, _newName);
			    }

			    if (result)
			    {
				    // Every resource in references gets marked dirty, so each gets written again
				    // under the new name.
				    foreach (var res in references)
				    {
					    res.SetDirty();
				    }

				    FileIO.RequestProjectSave();
			    }
		    }

		    return result;
	    }

	    public T Duplicate<T>() where T : ResourceBase
	    {
		    // Unlike Duplicate, this copy keeps name, parent and project from the JSON and is
		    // immediately post-deserialised into the same project.
		    T dup = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(
			    Newtonsoft.Json.JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings), JSONSerialiseInfo.DefaultSettings);
		    dup.PostDeserialise(project);
		    return dup;
	    }

	    protected bool isDeserialising
	    {
		    set
		    {
			    // Entering deserialisation sets Deserialising; leaving it gives Created during a
			    // project load, otherwise Active with a project and Uninitialised without one.
			    // EventsSuppressed is true in the Serialising and Deserialising states, so the
			    // change event below reaches watchers only on the transition out.
			    if (value)
				    State = ResourceState.Deserialising;
			    else if (ProjectInfo.IsLoading)
				    State = ResourceState.Created;
			    else
				    State = (project != null) ? ResourceState.Active : ResourceState.Uninitialised;
			    Throw_Change("isDeserialising", this, false);
		    }
	    }

	    protected bool isSerialising
	    {
		    set
		    {
			    if (value)
				    State = ResourceState.Serialising;
			    else
				    State = (project != null) ? ResourceState.Active : ResourceState.Uninitialised;
			    Throw_Change("isSerialising", this, false);
		    }
	    }
	    
	    protected string mName = string.Empty;
	    protected SerialiseVersion version = new SerialiseVersion(1, 0);

		/// <summary>
		/// Each entry names a property of this resource and the resource it holds. Entries are
		/// added during load, and for targets in another hosted file, by
		/// UpdateResourceReferenceInternal.
		/// </summary>
		internal List<SIdRefProp> m_refPatchList = new List<SIdRefProp>();
	    /// <summary>
	    /// Holds the entries cleared by Delete so that Restore can put the same references back.
	    /// </summary>
	    private readonly List<SIdRefProp> mRestorableIds = new List<SIdRefProp>();
	    private string mConfig = string.Empty;
	    private List<string> mTags = new List<string>();
	    private ResourceList<ResourceBase> mReferences = new ResourceList<ResourceBase>();

	    public ResourceBase()
	    {
		    // The adapter comes from the metadata registered for the runtime type name and stays
		    // null when there is none.
		    mAdapter = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.CreateAdapter(this);
		    SetIChangeableOwners();
	    }

	    internal class SIdRefProp
	    {
		    public ResourceBase resource;
		    public string propertyName;

		    public SIdRefProp(ResourceBase _res, string _propertyName)
		    {
			    resource = _res;
			    propertyName = _propertyName;
		    }
	    }

	    [SolbeTec.Inspector.InspectableIgnore]
	    public bool isDirty { get; internal set; } = true;
	    
	    [SolbeTec.Inspector.InspectableIgnore]
	    public bool isModified => needsRefresh || hasDisappearedFromDisk;
	    
		[SolbeTec.Inspector.InspectableIgnore]
		public bool needsRefresh 
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return mNeedsRefresh; }
			internal set
			{
				// Resources that opt out of modification tracking ignore the flag. Setting it
				// raises the pending-refresh event on the resource and on its project (skipped
				// when the resource is the project); clearing it empties modifiedFiles.
				if (!isInterestedInModifications())
					return;

				mNeedsRefresh = value;
				if(value)
				{
					OnPendingRefresh?.Invoke(this);
					if(null != project && this != project)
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
		

		[SolbeTec.Inspector.InspectableIgnore]
		public bool hasDisappearedFromDisk 
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return mHasDisappearedFromDisk; }
			internal set
			{
				// Works like needsRefresh, gated by isInterestedInDeletions instead.
				if (!isInterestedInDeletions())
					return;

				mHasDisappearedFromDisk = value;
				if(value)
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

		/// <summary>
		/// Dirtiness climbs the whole parent chain; ClearDirty clears only this resource.
		/// </summary>
		internal void SetDirty()
		{
			isDirty = true;
			ResourceBase parent = this.parent;
			if(null != parent)
			{
				parent.SetDirty();
			}
		}

		internal virtual void ClearDirty()
		{
			isDirty = false;
		}

		public event DeleteEventCallback OnDestroyed;
		public event DeleteEventCallback OnDisposed;
		public event DeleteEventCallback OnDeleted;
		public event RestoreEventCallback OnRestored;
		public event RefreshEventCallback OnRefreshed;
		public event RefreshPendingCallback OnPendingRefresh;
		[SolbeTec.Inspector.InspectableIgnore]
		public List<string> modifiedFiles = new List<string>();

		/// <summary>
		/// Keeps at most one delete callback per property: the callback registered on the old
		/// target is removed, and a new one is registered on the new target, but only when that
		/// target lives in another hosted file. When the target is deleted, the callback sets the
		/// property to null through reflection.
		/// </summary>
		private void HookIdRefDeleteCallback(ResourceBase resCurr, ResourceBase resNew, string _propertyName)
		{
		    DeleteEventCallback eventCallback;
		    if (null != resCurr && IdRefProperties.TryGetValue(_propertyName, out eventCallback))
		    {
			    resCurr.OnDeleted -= eventCallback;
			    IdRefProperties.Remove(_propertyName);
		    }

		    if (null != resNew && resNew.GetHostedFilePath() != GetHostedFilePath())
		    {
			    DeleteEventCallback piOnRefDeleted = deletedObject =>
			    {
				    var prop = GetType()?.GetProperty(_propertyName);
				    prop?.SetValue(this,
					    null);
			    };
			    resNew.OnDeleted += piOnRefDeleted;
			    IdRefProperties[_propertyName] = piOnRefDeleted;
		    }
		}

		/// <summary>
		/// Change callbacks keyed by property name, managed through the Changeable helpers.
		/// </summary>
		protected Dictionary<string, List<ChangedEventCallback>> WatchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
		private readonly Dictionary<string, DeleteEventCallback> IdRefProperties = new Dictionary<string, DeleteEventCallback>();

		/// <summary>
		/// Returns false when the same instance is assigned again. Otherwise this resource is
		/// removed from the old target's references and the old patch entry for this property is
		/// dropped; only while Active is the new target's back-reference and delete hook added. A
		/// patch entry is recorded during load, or when the target sits in another hosted file.
		/// </summary>
		private bool UpdateResourceReferenceInternal<T>(T _value, ref T _toSet, [CallerMemberName] string _propertyName = null) where T : ResourceBase
		{
			if (ReferenceEquals(_toSet, _value))
				return false;

			_toSet?.RemoveReference(this);

			T prevValue = _toSet;
			int idx = m_refPatchList.FindIndex(p => ReferenceEquals(p.resource, prevValue) && p.propertyName == _propertyName);
			if (idx >= 0)
				m_refPatchList.RemoveAt(idx);

			if (ResourceState.Active == State)
			{
				_value?.AddReference(this);
				
				ResourceBase resCurr = _toSet;
				ResourceBase resNew = _value;
				
				HookIdRefDeleteCallback(resCurr, resNew, _propertyName);
			}

			// Example: during load every assignment is recorded, even null, while after load a
			// target in the same file leaves no entry, so Delete and ChangeReferences will not see
			// it.
			if (ProjectInfo.IsLoading || (null != _value && GetHostedFilePath() != _value.GetHostedFilePath()))
			{
				m_refPatchList.Add(new SIdRefProp(_value, _propertyName));
			}

			return true;
		}

	    internal void UpdateResourceReference<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null) where T : ResourceBase
	    {
		    // The field is assigned through the change helper only when the link bookkeeping
		    // reports that the reference actually changed.
		    if(UpdateResourceReferenceInternal(_value, ref _toSet, _property))
		    	SetValueAndThrowChange(_value, ref _toSet, _property);
	    }

	    protected void UpdateConfigResourceReference<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null) where T : ResourceBase
	    {
		    // Config-overridable references are stored as serialised links in ConfigValues; no
		    // back-references, patch entries or delete hooks are created for them.
		    SetConfigValueAndThrowChange(_value, ref _toSet, false, _property);
	    }

		public virtual void Delete()
	    {
		    mAdapter?.PreDelete();
			// State becomes Destroyed before properties are nulled, so the property setters skip
			// the active-only back-reference and hook work while clearing them.
			State = ResourceState.Destroyed;
		    
		    project?.RemoveResourceNameLookup(this); 
		    
		    //Clear all the references to this
		    if(m_refPatchList.Any())
		    {
			    // Iterates a copy because nulling each property through its setter removes its
			    // entry from m_refPatchList.
			    List<SIdRefProp> copy = m_refPatchList.ToList();
			    foreach (var idProp in copy)
			    {
				    mRestorableIds.Add(idProp);
				    var pi = GetType().GetProperty(idProp.propertyName);
				    if (null != pi)
				    {
					    pi.SetValue(this, null);
				    }
			    }
		    }

		    mAdapter?.Deleted();
		    
		    // OnDeleted subscribers, including other resources' delete hooks, null their
		    // properties that point here.
		    Throw_Delete();

		    if (!(this is GMProject) && project != null && !project.isReadOnly && HasOwnDirectory())
		    {
			    string basepath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
				string dir = FileIO.PathCombine(basepath, GetDirectory());
				// The folder is deleted only if it exists and is not the project folder itself,
				// which is what an empty GetDirectory result would produce.
				if(FileIO.CheckFolderExists(dir) && dir != basepath)
				{
					var result = FileIO.DeleteFolder(dir);
					MessageIO.ShowDebugInfo("deleted resource folder: " + dir + " :" + result);
				}
			    
			    FileIO.RequestProjectSave();
		    }
	    }

	    public virtual void Restore()
	    {
		    // Becomes Active before the saved references are reassigned, so their setters register
		    // back-references and delete hooks again.
		    State = (project != null) ? ResourceState.Active : ResourceState.Uninitialised;

			project?.AddResourceNameLookup(this);
		    
			if (mRestorableIds.Any())
			{
				List<SIdRefProp> copy = mRestorableIds.ToList();
				foreach (var idProp in copy)
				{
					var pi = GetType().GetProperty(idProp.propertyName);
					if (pi != null)
					{
						//Restore reference
						pi.SetValue(this, idProp.resource);
					}
				}
			}
		    mRestorableIds.Clear();

		    mAdapter?.Restored();
		    
			Throw_Restore();
	    }
	    
	    public virtual void Load(string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
	    {
		    // The base Load does no I/O: it reports full progress and success at once, then clears
		    // the dirty and refresh flags.
		    _onUpdate?.Invoke(this, 1);
		    _onSuccess?.Invoke(this);
		    isDirty = false;
		    needsRefresh = false;
	    }

	    public virtual void Save(OnLoadSaveSuccess _onSuccess = null, OnLoadSaveUpdate _onUpdate = null, OnLoadSaveFailed _onFailed = null)
	    {
		    // Only the adapter writes anything; afterwards the resource counts as clean and
		    // present on disk.
		    mAdapter?.Save(_onUpdate);
		    
			_onUpdate?.Invoke(this, 1);
		    _onSuccess?.Invoke(this);
			isDirty = false;
			hasDisappearedFromDisk = false;
	    }

	    public delegate void OnLoadSaveFailed(ResourceBase _sender);
	    public delegate void OnLoadSaveSuccess(ResourceBase _sender);
	    public delegate void OnLoadSaveUpdate(ResourceBase _sender, float _updatePercentage);

	    /// <summary>
	    /// An empty or whitespace file gives null. A read or parse failure breaks into an attached
	    /// debugger, logs the text and error, and also returns null.
	    /// </summary>
	    public static T Deserialise<T>(string _path) where T : ResourceBase
	    {
		    string data = "";
		    try
		    {
			    data = FileIO.ReadTextFile(_path);
			    T obj = null;
			    if (!string.IsNullOrWhiteSpace(data))
			    {
				    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(data, JSONSerialiseInfo.DefaultSettings);
			    }
			    return obj;
		    }
		    catch (Exception e)
		    {
			    System.Diagnostics.Debugger.Break();
			    Console.WriteLine($"Do not recognise this to load: {data}{e.Message}{e.StackTrace}{e.InnerException?.Message}{e.InnerException?.StackTrace}");
		    }
		    return null;
	    }

	    public static T DeserialiseInto<T>(string _path, T _object) where T : ResourceBase
	    {
		    string data = "";
		    try
		    {
			    data = FileIO.ReadTextFile(_path);
			    
			    // Same context swap as Populate, so converters can see the object being filled;
			    // the previous context is restored in finally.
			    StreamingContext old = JSONSerialiseInfo.DefaultSettings.Context;
			    JSONSerialiseInfo.DefaultSettings.Context = new StreamingContext(StreamingContextStates.Other, _object);
			    try
			    {
				    if (!string.IsNullOrWhiteSpace(data))
				    {
					    Newtonsoft.Json.JsonConvert.PopulateObject(data, _object, JSONSerialiseInfo.DefaultSettings);
				    }
			    }
			    finally
			    {
				    JSONSerialiseInfo.DefaultSettings.Context = old;
			    }
			    return _object;
		    }
		    catch (Exception e)
		    {
			    System.Diagnostics.Debugger.Break();
				Console.WriteLine($"Do not recognise this to load: {data}{e.Message}");
		    }
		    return null;
	    }

	    public static Dictionary<string, object> DeserialiseToDictionary(string _path)
	    {
		    string data;
		    try
		    {
			    data = FileIO.ReadTextFile(_path);
				object obj = null;
				if (!string.IsNullOrWhiteSpace(data))
				{
					obj = Newtonsoft.Json.JsonConvert.DeserializeObject(data, JSONSerialiseInfo.DefaultSettings);
				}
				// Only a JSON object becomes a dictionary; an array or scalar document yields
				// null.
				return (obj as Newtonsoft.Json.Linq.JObject)?.ToObject<Dictionary<string, object>>();
			}
		    catch (Exception e)
		    {
			    System.Diagnostics.Debugger.Break();
				Console.WriteLine($"Error deserialising json: {_path}{e.Message}{e.StackTrace}{e.InnerException?.Message}{e.InnerException?.StackTrace}");
			}
		    return null;
	    }

	    public virtual void AddedToProject(GMProject _project)
	    {
		    mAdapter?.AddedToProject(_project);
	    }
	    
	    protected void RemoveBadReferences()
		{
			// Drops referrers hosted in this resource's own file and referrers belonging to a
			// different project; ToList is taken first because RemoveReference edits the list.
			var bad = references.Where(c => c.GetHostedFilePath() == this.GetHostedFilePath() || c.project != this.project).ToList();
			foreach (var b in bad)
			{
				RemoveReference(b);
			}
		}

	    public virtual List<string> GetAllFilePaths()
	    {
		    return new List<string>() {path};
	    }

	    public virtual void Finalise()
	    {
		    mAdapter?.Finalise();
	    }
	    
	    /// <summary>
		/// Used for undo stack item setting config override
		/// </summary>
		internal virtual bool ConfigDeleted(string _configName)
		{
			bool changed = false;
			// Removes the overrides stored for a deleted configuration and marks the resource
			// dirty; returns false when nothing was stored for it.
			if (ConfigValues != null && ConfigValues.TryGetValue(_configName, out _))
			{
				ConfigValues.Remove(_configName);
				isDirty = true;
				changed = true;
			}
			return changed;
		}

	    /// <summary>
	    /// Used for undo stack item setting config override
	    /// </summary>
	    internal virtual bool ConfigRenamed(string _oldName, string _newName)
	    {
		    bool changed = false;
		    // The overrides move unchanged to the new configuration name.
		    if (ConfigValues != null && ConfigValues.TryGetValue(_oldName, out var configGroupDictionary))
		    {
			    ConfigValues.Remove(_oldName);
			    ConfigValues[_newName] = configGroupDictionary;
			    isDirty = true;
			    changed = true;
		    }
		    return changed;
	    }

	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    protected T GetConfigValue<T>(T _value, [CallerMemberName] string _property = null)
	    {
		    // Overrides apply only to active resources with ConfigValues; when the project's
		    // current configuration equals this resource's config or is empty, the field value
		    // _value is returned.
		    if (ConfigValues != null && ResourceState.Active == State)
		    {
			    string cfg = project?.config;
			    if (cfg == config || string.Empty == cfg)
				    return _value;

			    // If the current configuration has no override table, walk up GetConfigParent
			    // until a configuration with one is found or the root configuration is reached.
			    if (!ConfigValues.TryGetValue(cfg, out Dictionary<string, string> props))
			    {
				    while (cfg != project.configs.name)
				    {
					    if (ConfigValues.TryGetValue(cfg, out props))
						    break;
					    cfg = project.GetConfigParent(cfg);
				    }
			    }

			    if (props != null && props.TryGetValue(_property, out string pVal))
				    return FromConfigString(pVal);

			    // If the table found lacks the property, keep climbing the parents. Example:
			    // current "Debug" with parent "Release" and ConfigValues {"Release": {"speed":
			    // "5"}}: "Debug" has no table, the walk stops at "Release", and "5" is converted.
			    while (cfg != project.configs.name)
			    {
				    if (ConfigValues.TryGetValue(cfg, out props) && props.TryGetValue(_property, out pVal))
					    return FromConfigString(pVal);
				    cfg = project.GetConfigParent(cfg);
			    }
		    }
		    return _value;

		    T FromConfigString(string _stored)
		    {
			    // Resource-typed values are stored as link objects with name and path and resolved
			    // through the project; an empty or incomplete link gives default(T).
			    if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
			    {
				    var json = Newtonsoft.Json.Linq.JToken.Parse(_stored);
				    if (!json.HasValues)
					    return default(T);
				    var resName = json.Value<string>("name");
				    var resPath = json.Value<string>("path");
				    if (!string.IsNullOrWhiteSpace(resName) && !string.IsNullOrWhiteSpace(resPath))
				    {
					    var res = project.ResolveResourceLink(new ResourceLinkTarget() {name = resName, path = resPath});
					    return (T) (object) res;
				    }
				    return default(T);
			    }
			    // Other values were stored without quotes, so they are wrapped as a one-property
			    // JSON object and read back as T; for example "5" becomes {"speed" : "5"}, and
			    // Value<int> then yields 5.
			    return Newtonsoft.Json.Linq.JToken.Parse("{\"" + _property + "\" : \"" + _stored + "\"}")
				    .Value<T>(_property);
		    }
	    }
	    
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected T GetValue<T>(T _value, [CallerMemberName] string _property = null)
	    {
		    // A pass-through hook: every getter in this class returns its backing value through
		    // this unchanged.
		    return _value;
	    }

	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    protected bool SetValueAndThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
	    {	
		    return Changeable.SetValueAndThrowChangeIn(_value, ref _toSet, this, _property, true);
	    }
	    
	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    protected void SetValueAndThrowChangeNoDirty<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
	    {
		    Changeable.SetValueAndThrowChangeIn(_value, ref _toSet, this, _property, false);
	    }

	    protected void SetReferencedResourceListener(ResourceBase oldRes, ResourceBase newRes,
		    ChangedEventCallback _callback, string _watchedProp = null)
	    {
		    // Acts only while Active or Destroyed and not converting, and only when the two
		    // resources differ. The old watcher is always removed, but a new one is attached only
		    // while Active, so a destroyed resource just detaches.
		    if (!(ResourceState.Active == State || ResourceState.Destroyed == State) || ProjectInfo.Converting ||
		        ReferenceEquals(oldRes, newRes))
		    {
			    return;
		    }

		    oldRes?.StopWatchingForChange(_callback, _watchedProp);
		    if (newRes != null && ResourceState.Active == State)
		    {
			    newRes.StartWatchingForChange(_callback, _watchedProp);
		    }
	    }

	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    protected void SetValueAndAlwaysThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
	    {
		    Changeable.SetValueAndAlwaysThrowChangeIn(_value, ref _toSet, this, _property, true);
	    }
	    
	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    protected void SetConfigValueAndThrowChange<T>(T _value, ref T _toSet, bool _relativePath = false, [CallerMemberName] string _property = null)
	    {
		    string cfg = project?.config;
		    // A separate override is written only when the project's current configuration is
		    // non-empty and differs from this resource's config; otherwise the field itself is
		    // set.
		    if (cfg != null && cfg != config && string.Empty != cfg)
		    {
			    if (ConfigValues == null)
				    ConfigValues = new Dictionary<string, Dictionary<string, string>>();

			    if (!ConfigValues.TryGetValue(cfg, out Dictionary<string, string> props))
			    {
				    props = new Dictionary<string, string>();
			    }
				
			    string valStr = Newtonsoft.Json.JsonConvert.SerializeObject(_value, new ResourceLinkConverter());
			    // Surrounding quotes are removed so strings are stored bare, e.g. the JSON
			    // "\"abc\"" becomes abc while 5 stays "5".
			    if (valStr.Length >= 2 && valStr.StartsWith('"') && valStr.EndsWith('"'))
			    {
				    valStr = valStr.Substring(1, valStr.Length-2);
			    }

			    // When the current configuration has no value yet, ancestor configurations are
			    // checked: if the nearest one holding the property already has the same value,
			    // nothing is stored, so no redundant override is created. With _relativePath the
			    // override is written even when the values match.
			    if (!props.ContainsKey(_property))
			    {
				    while (cfg != project?.configs?.name)
				    {
					    if (ConfigValues.TryGetValue(cfg, out var propsTest))
					    {
						    if (propsTest.TryGetValue(_property, out string propValue))
						    {
							    valStr = Newtonsoft.Json.JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('"');
							    if (propValue != valStr || _relativePath)
							    {
								    break;
							    }
							    else
							    {
								    //No change...
								    return;
							    }
						    }
					    }
					    cfg = project?.GetConfigParent(cfg);
				    }
			    }

			    if (string.IsNullOrWhiteSpace(valStr))
			    {
				    valStr = Newtonsoft.Json.JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('"');
			    }
			    // The undo command keeps the field value as the old value; the field itself stays
			    // unchanged for overridden configurations.
			    StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
			    props[_property] = valStr;
				// Keyed by project.config rather than cfg because the ancestor walk above may have
				// moved cfg to a parent configuration.
				ConfigValues[project?.config] = props;
				Throw_Change(_property);
		    }
		    else
		    {
			    // In the base configuration a change is stored, with undo, only when the value
			    // really differs; null and non-null count as different.
			    if ((_toSet == null && _value != null) || (_toSet != null && !_toSet.Equals(_value)))
			    {
				    StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
				    _toSet = _value;
					Throw_Change(_property);
			    }
		    }
	    }

	    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	    protected void SetConfigValueAndAlwaysThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
	    {
		    // Same as SetConfigValueAndThrowChange without the relative-path option, except that
		    // the base-configuration branch records undo and raises a change even when the value
		    // is equal.
		    string cfg = project?.config;
		    if (cfg != null && cfg != config && string.Empty != cfg)
		    {
			    if(ConfigValues == null)
				    ConfigValues = new Dictionary<string, Dictionary<string, string>>();

			    if (!ConfigValues.TryGetValue(cfg, out Dictionary<string, string> props))
			    {
				    props = new Dictionary<string, string>();
			    }
				
			    string valStr = Newtonsoft.Json.JsonConvert.SerializeObject(_value, new ResourceLinkConverter());
			    if (valStr.Length >= 2 && valStr.StartsWith('"') && valStr.EndsWith('"'))
			    {
				    valStr = valStr.Substring(1, valStr.Length-2);
			    }

			    if (!props.ContainsKey(_property))
			    {
				    while (cfg != project.configs.name)
				    {
					    if (ConfigValues.TryGetValue(cfg, out var propsTest))
					    {
						    if (propsTest.TryGetValue(_property, out string propValue))
						    {
							    valStr = Newtonsoft.Json.JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('"');
							    if (propValue != valStr)
							    {
								    break;
							    }
							    else
							    {
								    //No change...
								    return;
							    }
						    }
					    }
					    cfg = project.GetConfigParent(cfg);
				    }
			    }

			    if (string.IsNullOrWhiteSpace(valStr))
			    {
				    valStr = Newtonsoft.Json.JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('"');
			    }
			    StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
			    props[_property] = valStr;
				ConfigValues[project?.config] = props;
			    Throw_Change(_property);
		    }
		    else
		    {
			    StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
			    _toSet = _value;
				Throw_Change(_property);
		    }
	    }
	    
	    
	    public void StartWatchingForChange(ChangedEventCallback _callback, string _property = null)
		{
			Changeable.StartWatchingForChangeIn(WatchedProperties, _callback, _property);
		}

	    public void StopWatchingForChange(ChangedEventCallback _callback, string _property = null)
		{
			Changeable.StopWatchingForChangeIn(WatchedProperties, _callback, _property);
		}

		public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			// While suppressed, nothing happens: no dirty flag, no watchers, no propagation to the
			// owner.
			if (EventsSuppressed)
			    return;

			if(_setDirty)
				isDirty = true;

			// With no explicit object, listeners receive this resource as the changed object.
			if(_object == null)
				_object = this;
			
			Changeable.ThrowChangeIn(WatchedProperties, _property, _object);
		    // The same property name and object are passed to the owner, so an ancestor's watchers
		    // also hear about changes in its descendants.
		    Owner?.Throw_Change( _property, _object, _setDirty);
		}
		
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

	    protected void Throw_Refresh(ResourceBase _sender)
	    {
		    OnRefreshed?.Invoke(_sender);
	    }

	    protected virtual void Throw_Restore(object _userdata = null)
	    {
		    OnRestored?.Invoke(this, _userdata);
	    }

	    private bool mNeedsRefresh = false;
	    private bool mHasDisappearedFromDisk = false;
	    private bool mSuppress = false;

		internal virtual void Refresh_DeserialiseInto(string _directory)
		{
			ResourceBase.DeserialiseInto(FileIO.PathCombine(_directory, path), this);
		}
		
		public virtual void Refresh()
		{
			string root = "";
			if (project != null)
			{
				root = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
			}
			else if (this is GMProject)
			{
				root = FileIO.FolderName(ProjectInfo.GetProjectPath(this as GMProject));
			}
			string pathtest = GetHostedFilePath();
			if (modifiedFiles.Contains(pathtest, StringComparer.OrdinalIgnoreCase))
			{
				var lastProject = project;
			    ProjectInfo.Current?.PreparePatchup();
				// The hosted file is read back into this instance with reference patch-up around
				// it, then PostDeserialise runs with the project held before the reload.
				ResourceBase.DeserialiseInto(FileIO.PathCombine(root, path), this);
			    ProjectInfo.Current?.PatchReferences(null);
				PostDeserialise(lastProject);
			}
			// A wildcard change tells every watcher that any property may differ, without marking
			// the resource dirty.
			Throw_Change(Changeable.Wildcard, null, false);

			adapter<ResourceAdapter>()?.Refresh();
			
			Throw_Refresh(this);
			project?.Throw_Refresh(this);
			// Clearing the flag also empties modifiedFiles.
			needsRefresh = false;
		}

		public bool EventsSuppressed
		{
			get
			{
				// Events are forced off while uninitialised, serialising, deserialising or
				// destroyed, during project load or conversion, and while the project is saving;
				// only in the other cases does the value set through the setter decide.
				if (ResourceState.Uninitialised != State && ResourceState.Deserialising != State && ResourceState.Serialising != State && ResourceState.Destroyed != State && !ProjectInfo.IsLoading && !ProjectInfo.Converting)
				{
					bool isSaving = project is { isSaving: true };
					if(!isSaving)
						return mSuppress;
				}
				return true;
			}
			set
			{
				mSuppress = value;
			}
		}

		/// <summary>
		/// When set, StoreUndoCommand drops commands before they reach the owner or project.
		/// </summary>
		public bool UndoSuppressed { get; set; }
    }
}
