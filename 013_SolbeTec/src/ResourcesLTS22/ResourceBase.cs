/*
 * Abstract base for every project resource. It tracks a lifecycle State, the parent and project
 * links, the links between resources, tags, per-config property overrides, flags for files changed
 * on disk, and the renaming and JSON loading and saving of a resource. Property setters go through
 * SetValueAndThrowChange, which records undo and calls Throw_Change. Throw_Change notifies
 * watchers and then climbs the Owner chain, which is the parent chain, as StoreUndoCommand and the
 * undo hooks also do. Resource-valued properties go through UpdateResourceReference. It records a
 * patch entry, adds this resource to the target's references list and hooks the target's OnDeleted
 * so the property is cleared. The static ProjectInfo.Loading and Converting flags turn off events
 * and most checks while a project is being loaded or converted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// This class implements the base functionality of the resources in existence within GMEdit.
    /// </summary>
    [DataContract]
    public abstract class ResourceBase : IChangeable, IJSONSerialise, ISerialise, IResourcePathSource
    {
        /// <summary>
        /// Pairs a resource held by one of this resource's properties with that property's name.
        /// Reflection then finds the property by name to rewrite it (ChangeReferences, Restore) or
        /// clear it (Delete, delete hooks).
        /// </summary>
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

        public ResourceSCMState SCMState;
        public const int StartOrder = 3;

        /// <summary>
        /// One entry per resource-valued property of this resource that points into another file,
        /// or any property set while loading. Entries are added and removed by
        /// UpdateResourceReferenceInternal and are replayed by PostDeserialise.
        /// </summary>
        internal List<SIdRefProp> m_refPatchList = new List<SIdRefProp>();
        /// <summary>
        /// Filled by Delete with the patch entries it cleared, so Restore can assign the same
        /// resources back. Restore empties it afterwards.
        /// </summary>
        private readonly List<SIdRefProp> mRestorableIds = new List<SIdRefProp>();

        /// <summary>
        /// Field that holds the name the resource is currently being
        /// operated on for a specific configuration.
        /// </summary>
        private string mConfig = string.Empty;

        /// <summary>
        /// The adapter comes from the metadata registered under the runtime type's short name; it
        /// is null when there is no entry or the entry is not ResourceMetaData.
        /// SetIChangeableOwners is virtual, so an override runs here before the derived constructor
        /// body.
        /// </summary>
        public ResourceBase()
        {
            mAdapter = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.CreateAdapter(this);
            SetIChangeableOwners();
        }

        /// <summary>
        /// Only this class changes State: the project setter, parent setter, undo/redo hooks, the
        /// serialising flags, Delete and Restore.
        /// </summary>
        public ResourceState State { get; private set; }

        /// <summary>
        /// Returns if the resource is active
        /// </summary>
        public bool IsActive => State >= ResourceState.Active;

        /// <summary>
        /// This returns a list of the resources that will 
        /// also be affected if this one is altered.
        /// 
        /// The inverse of GetRequiredResources.
        /// </summary>
        /// <returns></returns>
        public List<ResourceBase> GetDependentResources()
        {
            // Seeding the set with this stops the walk from recursing back into the start resource
            // on a cycle. For A -> B -> A, the walk from A collects {A, B}, and after the removal
            // the result is [B].
            HashSet<ResourceBase> allRefs = new HashSet<ResourceBase>();
            allRefs.Add(this);
            AddDependants(allRefs);
            // Don't want to return the original.
            allRefs.Remove(this);

            return allRefs.ToList();
        }

        /// <summary>
        /// Trawl through the resources recursively looking
        /// for anything that uses this resource.
        /// </summary>
        /// <param name="_refs"></param>
        private void AddDependants(HashSet<ResourceBase> _refs)
        {
            // The walk follows m_refPatchList, which holds the resources this one's properties
            // point to, and recurses transitively. HashSet.Add returns false for a resource
            // already seen, so each resource is expanded at most once. A snapshot is iterated so
            // recursion cannot disturb the list being read.
            foreach (ResourceBase res in m_refPatchList.Select(_idProp => _idProp.resource).ToList())
            {
                if (res != null && _refs.Add(res))
                {
                    res.AddDependants(_refs);
                }
            }
        }

        /// <summary>
        /// This goes through the resources and changes their references
        /// from one resource to another.
        /// </summary>
        /// <param name="_from">The old resource that they're used to.</param>
        /// <param name="_to">The new resource that they should now reference</param>
        /// <returns></returns>
        public bool ChangeReferences(ResourceBase _from, ResourceBase _to)
        {
            // The runtime types must match exactly; a subclass and its base class count as
            // different types.
            if ((_from == null) || (_to == null) || (_from.GetType() != _to.GetType()))
                return false;

            bool flag = false;
            // A snapshot is iterated because assigning a resource property can go back through
            // UpdateResourceReference, which edits m_refPatchList.
            foreach (SIdRefProp _idProp in m_refPatchList.ToList()) {
                if (_idProp.resource == _from)
                {
                    try
                    {
                        // The property is found by name on the runtime type. A missing property is
                        // skipped, and an exception from the setter is logged without stopping the
                        // loop. The method returns true if at least one property was reassigned.
                        PropertyInfo pInfo = GetType().GetProperty(_idProp.propertyName);
                        if (null != pInfo) {
                            pInfo.SetValue(this, _to);
                            flag = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("ChangeReference exception: {0}", ex.Message);
                    }
                }
            }

            return flag;
        }

        private ResourceAdapter mAdapter;

        /// <summary>
        /// Returns null when no adapter was created or when it is not of type T.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T adapter<T>() where T : ResourceAdapter
        { return mAdapter as T; }

        public int sortOrder { get; set; }

        private ResourceBase mParent;
        [DataMember]
        [InspectableIgnore]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public ResourceBase parent
        {
            // The getter returns the field as it is; GetValue is an identity hook.
            get { return (GetValue(mParent)); }
            set
            {
                // Making an active resource its own parent is refused, and a debugger break is
                // requested first.
                if (State == ResourceState.Active && value == this)
                {
                    Debugger.Break();
                    return;
                }

                // The old parent is kept so UpdateParent can unhook from it after the field
                // changes.
                var prevParent = mParent;
                // Assigning the same parent again is a no-op only while active. In other states
                // the call falls through to the setter helper.
                if (State == ResourceState.Active && mParent == value)
                {
                    return;
                }

                SetValueAndThrowChange(value, ref mParent);
                // UpdateParent acts only while Active. It moves the serialisation-flag watchers
                // and the parent's reverse reference from the old parent to the new one.
                UpdateParent(prevParent);

                // Skipped during project load or conversion. Otherwise the resource takes the
                // parent's State and the new parent drops stale references. For example, a Created
                // resource moved under an Active folder of a project becomes Active.
                if (ProjectInfo.Loading == null && !ProjectInfo.Converting)
                {
                    if (mParent?.project != null)
                    {
                        State = mParent.State;
                    }

                    mParent?.RemoveBadReferences();
                }
            }
        }
        /// <summary>
        /// Maps a config name to a map of property name -&gt; JSON text of that property's
        /// override. String values are stored without their surrounding quotes. The plain fields
        /// hold the values for the root config (project.configs.name), so only other configs appear
        /// here.
        /// </summary>
        [DataMember]
        protected Dictionary<string, Dictionary<string, string>> ConfigValues;
        public bool HasConfigValues => ConfigValues != null && ConfigValues.Any();

        [InspectableIgnore]
        public string config
        {
            // Lazily takes the project's root config name when blank, and stays blank while there
            // is no project. This is the config whose values live in the plain fields, as the
            // config-value helpers below assume.
            get
            {
                if (string.IsNullOrWhiteSpace(mConfig))
                {
                    mConfig = project != null ? project.configs.name : string.Empty;
                }

                return GetValue(mConfig);
            }
            // Set from the project setter when the resource first joins a project.
            internal set { SetValueAndThrowChange(value, ref mConfig); }
        }
        /////
        // parent/child relationships
        //
        private GMProject mProject;
        [InspectableIgnore]
        public GMProject project
        {
            get
            {
                // A resource without its own project link inherits one through the parent chain,
                // recursively, so only top-level resources need mProject.
                GMProject proj = mProject;
                if (proj == null)
                    proj = parent?.project;
                return GetValue(proj);
            }

            set
            {
                // A null project sends the resource back to Created. A non-null project gives it a
                // config if it lacks one and promotes Created to Active. Other states, such as
                // Deserialising, are left alone.
                SetValueAndThrowChange(value, ref mProject);

                if (mProject == null)
                {
                    State = ResourceState.Created;
                }
                else
                {
                    // If we don't have a config (i.e. we've been added to the project), set one up.
                    if (string.IsNullOrEmpty(config))
                    {
                        config = mProject.configs.name;
                    }

                    if (State == ResourceState.Created)
                    {
                        State = ResourceState.Active;
                    }
                }
            }
        }

        #region Undoable
        /// <summary>
        /// Owner is the parent, and it is what undo, redo, undo storage and change notifications
        /// climb through. The setter ignores its value.
        /// </summary>
        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner
        {
            get => parent;
            set { /* Read Only */ }
        }

        /// <summary>
        /// Only an Active resource is marked Undoing, so Created or Destroyed resources keep their
        /// state. The call then repeats up the owner chain.
        /// </summary>
        public virtual void PreUndo()
        {
            if (State == ResourceState.Active)
                State = ResourceState.Undoing;

            Owner?.PreUndo();
        }

        /// <summary>
        /// Base Undo and Redo do no work and return the resource itself.
        /// </summary>
        public virtual object Undo()
        {
            return this;
        }

        /// <summary>
        /// Moves back to Active only from Undoing, which matches PreUndo, and then climbs the owner
        /// chain.
        /// </summary>
        public virtual void PostUndo()
        {
            if (State == ResourceState.Undoing)
                State = ResourceState.Active;

            Owner?.PostUndo();
        }

        /// <summary>
        /// Same scheme as PreUndo, using the Redoing state.
        /// </summary>
        public virtual void PreRedo()
        {
            if (State == ResourceState.Active)
                State = ResourceState.Redoing;

            Owner?.PreRedo();
        }

        public virtual object Redo()
        {
            return this;
        }

        /// <summary>
        /// Returns to Active only from Redoing, then climbs the owner chain.
        /// </summary>
        public virtual void PostRedo()
        {
            if (State == ResourceState.Redoing)
                State = ResourceState.Active;

            Owner?.PostRedo();
        }

        public bool UndoSuppressed { get; set; }

        /// <summary>
        /// Commands are forwarded up the owner chain. Only a resource with no parent stores into
        /// the project, and only when it is Active, no load is running and it has a project;
        /// otherwise the command is dropped. Null commands and suppressed resources drop it at
        /// once.
        /// </summary>
        public virtual void StoreUndoCommand(IUndoCommand _command)
        {
            if (_command == null)
                return;

            if (UndoSuppressed)
                return;

            if (Owner != null)
            {
                Owner.StoreUndoCommand(_command);
            }
            else
            if ((State == ResourceState.Active) && (ProjectInfo.Loading == null) && (project != null))
            {
                project.StoreUndoCommand(_command);
            }
        }
        #endregion // Undoable

        /// <summary>
        /// Json.NET calls ShouldSerialize plus a member name to decide whether to write it. The
        /// parent is written when it is a folder, or when it is the project, unless this is an
        /// audio group, texture group or included file.
        /// </summary>
        public virtual bool ShouldSerializeparent()
        {
            return (parent is GMFolder) || ((parent is GMProject) && (!(this is GMAudioGroup || this is GMTextureGroup || this is GMIncludedFile)));
        }

        /// <summary>
        /// ConfigValues is written only once at least one override has created the dictionary.
        /// </summary>
        public virtual bool ShouldSerializeConfigValues()
        {
            return ConfigValues != null;
        }

        /// <summary>
        /// Written as a string form of the current format version. Together with resourceType
        /// (-10540) and name (-10538), the negative Order values put these three first in the JSON.
        /// </summary>
        [DataMember]
        [JsonProperty(Order = -10539)]
        public string resourceVersion { get { return version.ToString(); } }
        /// <summary>
        /// The format this class writes. PostDeserialise compares it with loadedVersion to spot
        /// files saved in another format.
        /// </summary>
        protected SerialiseVersion version
            = new SerialiseVersion(1, 0);
        public SerialiseVersion loadedVersion { get; set; }

        protected string mName = string.Empty;
        [DataMember]
        [JsonProperty(Order = -10538)]
        [Inspectable(CustomLayout = "Inspector_AssetInfoPanel", Sticky = true, Order = 0, AllowCoalesce = false)]
        public virtual string name
        {
            get { return GetValue(mName); }
            set
            {
                // A null name is stored as an empty string.
                if (value == null)
                    value = "";

                // Make sure we can't end up with spaces before and after our resource names.
                // This serves no purpose to the game and can easily cause problems.
                string newValue = IsActive ? value.Trim() : value;
                // Rename validates the name and moves files on disk, and returns false to reject
                // the change. While active, the name is trimmed first, so " spr_a " becomes
                // "spr_a". The file watcher entry is removed before the name changes and added
                // again after, and the adapter is told the old name.
                if (Rename(newValue))
                {
                    string oldName = mName;
                    if (IsActive)
                        project?.Watcher.DeleteResource(this);
                    SetValueAndThrowChange(newValue, ref mName);
                    if (IsActive)
                    {
                        project?.Watcher.AddResource(this);
                        mAdapter?.Renamed(oldName);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the field directly, with no validation, trimming, watcher update, undo or change
        /// event.
        /// </summary>
        public void SetName(string _name)
        {
            mName = _name;
        }

        /// <summary>
        /// The base GetPath returns the name plus ".yy", which is never empty, so this is true
        /// unless a subclass overrides GetPath.
        /// </summary>
        public virtual bool NameMustBeUnique()
        {
            return !string.IsNullOrEmpty(GetPath());
        }

        /// <summary>
        /// By default, a resource is referenced by name exactly when its name must be unique.
        /// </summary>
        public virtual bool ReferencedByName()
        {
            return NameMustBeUnique();
        }

        #region Tagging
        private List<string> mTags = new List<string>();
        [DataMember]
        [InspectableIgnore]
        public List<string> tags
        {
            get { return GetValue(mTags); }
            // Throws a change even when the same list instance is assigned again.
            set { Changeable.SetValueAndAlwaysThrowChangeIn(value, ref mTags, this, nameof(tags), true); }
        }

        /// <summary>
        /// Tags are left out of the JSON when the list is empty.
        /// </summary>
        public bool ShouldSerializetags()
        {
            return tags.Any();
        }
        #endregion // Tagging

        #region Referencing
        [InspectableIgnore]
        public bool isDirty { get; internal set; } = true;

        /// <summary>
        /// Reverse links: the resources whose properties point at this one (added by
        /// UpdateResourceReferenceInternal and PostDeserialise), plus the children of this resource
        /// (added by UpdateParent).
        /// </summary>
        private ResourceList<ResourceBase> mReferences
            = new ResourceList<ResourceBase>();
        public ResourceList<ResourceBase> references
        {
            get { return GetValue(mReferences); }
            private set { Changeable.SetValueAndThrowChangeIn(value, ref mReferences, this, nameof(references), true); }
        }

        /// <summary>
        /// Rejects self and null. During load or conversion it adds with no duplicate check and no
        /// event, so loading stays fast. Otherwise it rejects duplicates and resources stored in
        /// the same hosted file as this one, then adds and throws a change.
        /// </summary>
        public virtual bool AddReference(ResourceBase _ref)
        {
            if (this == _ref)
                return false;

            if (_ref == null)
                return false;

            if ((ProjectInfo.Loading != null) || ProjectInfo.Converting)
            {
                references.Add(_ref);
                return true;
            }
            else
            {
                if (references.Contains(_ref))
                    return false;

                if (_ref.GetHostedFilePath() == GetHostedFilePath())
                    return false;

                references.Add(_ref);
                Throw_Change(nameof(references));
            }

            return true;
        }

        public virtual bool RemoveReference(ResourceBase _ref)
        {
            // A change is thrown only when something was actually removed.
            bool flag = references.Remove(_ref);
            if (flag)
                Throw_Change(nameof(references));
            return flag;
        }
        #endregion // Referencing

        #region Tagging
        /// <summary>
        /// Duplicates are rejected by the list's default string equality, which is case-sensitive.
        /// A new tag throws a change.
        /// </summary>
        public bool AddTag(string _tag)
        {
            if (tags.Contains(_tag))
            {
                return false;
            }

            tags.Add(_tag);
            Throw_Change(nameof(tags));
            return true;
        }

        /// <summary>
        /// A change is thrown only when the tag was present.
        /// </summary>
        public bool RemoveTag(string _tag)
        {
            bool flag = tags.Remove(_tag);
            if (flag)
                Throw_Change(nameof(tags));
            return flag;
        }
        #endregion // Tagging

        /// <summary>
        /// Called to determine if we need to reassess this resource because a file has changed,
        /// this mostly applies to textures used by a texture group etc, but also referenced 
        /// sprites, audio referenced by a sound etc.
        /// </summary>
        /// <param name="_platformSafeFile"></param>
        /// <returns></returns>
        public virtual bool HandlesFile(string _platformSafeFile)
        {
            // Matches the resource's own path exactly, or any file whose path starts with the
            // resource's directory.
            return ((path == _platformSafeFile) || _platformSafeFile.StartsWith(GetDirectory()));
        }

        /// <summary>
        /// The order matters. Setting project first promotes a Created resource to Active, so the
        /// later parent assignment runs UpdateParent. Then the adapter runs, then the reverse links
        /// and delete hooks are rebuilt from the patch list, then orphans are placed, and last the
        /// version is checked.
        /// </summary>
        public virtual void PostDeserialise(GMProject _project)
        {
            project = _project;

            mAdapter?.PostDeserialise(_project);

            if (m_refPatchList != null) {
                foreach (SIdRefProp _idProp in m_refPatchList) {
                    ResourceBase _res = _idProp.resource;
                    if (_res != null)
                    {
                        if (!_res.references.Contains(this))
                            _res.AddReference(this);
                        // The current value is passed as null, so nothing is unhooked here; this
                        // only attaches the delete callback for the loaded reference.
                        HookIdRefDeleteCallback(null, _res, _idProp.propertyName);
                    }
                }
            }

            // The project itself, folders, included files, options, texture groups and audio
            // groups may have no parent. Any other parentless resource is recorded by name in
            // LostResources and placed directly under the project.
            if ((parent == null) && (this != _project) && !(this is GMFolder) && !(this is GMIncludedFile) && !(this is GMOptionsBase) && !(this is GMTextureGroup) && !(this is GMAudioGroup))
            {
                _project.LostResources.Add(name);
                parent = _project;
            }

            // If this is a legacy resource, then it was loaded with an old version of itself
            // we want to make sure it resaves as the current version.
            if (loadedVersion != version)
            {
                // SetDirty also dirties every ancestor, so an upgraded resource is written back in
                // the current format on the next save. The adapter then gets its upgrade hook.
                SetDirty();
                mAdapter?.PostUpgrade();
            }

            SetIChangeableOwners();
        }

        #region Owning
        // Sometimes a resource owns an IChangeable
        protected virtual void SetIChangeableOwners()
        {
        }
        #endregion // Owning

        #region Serialisation
        /// <summary>
        /// Json.NET honours these DataContract callbacks. They switch State to Serialising or
        /// Deserialising and back, and through the watchers set in UpdateParent, children copy the
        /// parent's flags. Throw_Change is muted while State is Serialising or Deserialising, so
        /// watchers hear the flag change only when it is cleared.
        /// </summary>
        [OnSerializing()]
        private void OnSerialising(StreamingContext context)
        {
            isSerialising = true;
        }

        [OnSerialized()]
        private void OnSerialised(StreamingContext context)
        {
            isSerialising = false;
        }

        [OnDeserializing()]
        private void OnDeserialising(StreamingContext context)
        {
            isDeserialising = true;
        }

        [OnDeserialized()]
        private void OnDeserialised(StreamingContext context)
        {
            isDeserialising = false;
        }
        #endregion // Serialisation

        #region Events

        public event DeleteEventCallback OnDestroyed;
        public event DeleteEventCallback OnDisposed;
        public event DeleteEventCallback OnDeleted;
        public event RestoreEventCallback OnRestored;
        public event RefreshEventCallback OnRefreshed;
        public event RefreshPendingCallback OnPendingRefresh;

        #endregion // Events

        #region Resource Watcher

        /// <summary>
        /// The files of this resource that have been modified on disk.
        /// </summary>
        [InspectableIgnore]
        public List<string> modifiedFiles = new List<string>();

        [InspectableIgnore]
        public bool isModified => needsRefresh || hasDisappearedFromDisk;

        private bool mNeedsRefresh;
        [InspectableIgnore]
        public bool needsRefresh
        {
            get
            {
                return mNeedsRefresh;
            }
            // Ignored unless isInterestedInModifications allows it. Setting true raises
            // OnPendingRefresh on this resource and on its project; setting false empties
            // modifiedFiles.
            internal set
            {
                if (!isInterestedInModifications())
                    return;

                mNeedsRefresh = value;
                if (value == true)
                {
                    OnPendingRefresh?.Invoke(this);
                    // The check against this keeps the project from raising its own event twice
                    // when the project itself is refreshed.
                    if ((project != null) && (project != this))
                        project.OnPendingRefresh?.Invoke(this);
                }
                else
                    modifiedFiles.Clear();
            }
        }

        protected virtual bool isInterestedInModifications()
        {
            return true;
        }

        private bool mHasDisappearedFromDisk;
        [InspectableIgnore]
        public bool hasDisappearedFromDisk
        {
            get
            {
                return mHasDisappearedFromDisk;
            }

            // Same pattern as needsRefresh, gated by isInterestedInDeletions, but with no check
            // against project being this resource.
            internal set
            {
                if (!isInterestedInDeletions())
                    return;

                mHasDisappearedFromDisk = value;
                if (value == true)
                {
                    OnPendingRefresh?.Invoke(this);
                    project?.OnPendingRefresh?.Invoke(this);
                }
                else
                    modifiedFiles.Clear();
            }
        }

        protected virtual bool isInterestedInDeletions()
        {
            return true;
        }

        /// <summary>
        /// Marks this resource and every ancestor dirty, so containers up to the project are
        /// rewritten.
        /// </summary>
        internal void SetDirty()
        {
            isDirty = true;
            parent?.SetDirty();
        }

        public virtual void Refresh()
        {
            // "needsRefresh" will be set true for this resource by the resource change watcher object.

            // Update the variables of the resource.
            string basePath = "";
            // Resource paths are relative to the folder that holds the project file. A project
            // uses its own path because its project link may be null.
            if (project != null)
            {
                basePath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            }
            else if (this is GMProject)
            {
                basePath = FileIO.FolderName(ProjectInfo.GetProjectPath(this as GMProject));
            }

            string hostedFilePath = GetHostedFilePath();
            // The JSON is read back only when the resource's own hosted file is among the changed
            // files, compared case-insensitively. Other changed files only cause the notifications
            // below.
            if (modifiedFiles.Contains(hostedFilePath, StringComparer.OrdinalIgnoreCase))
            {
                // The project is captured before the reload, because populating from JSON can
                // assign parent, from which project is derived.
                GMProject proj = project;

                ProjectInfo.Current?.PreparePatchup();
                // Populates this same instance between PreparePatchup and PatchReferences, so
                // resource links read from the file are resolved. PostDeserialise then rebuilds
                // references and hooks.
                DeserialiseInto(FileIO.PathCombine(basePath, path), this);
                ProjectInfo.Current?.PatchReferences();

                PostDeserialise(proj);
            }

            // A wildcard change with no dirtying: the new values came from disk and are not
            // unsaved edits.
            Throw_Change(Changeable.Wildcard, null, false);
            this.adapter<ResourceAdapter>()?.Refresh();
            Throw_Refresh(this);
            project?.Throw_Refresh(this);

            // Clearing the flag also empties modifiedFiles through the needsRefresh setter.
            needsRefresh = false;
        }

        protected void Throw_Refresh(ResourceBase _sender)
        {
            OnRefreshed?.Invoke(_sender);
        }
        #endregion // Resource Watcher

        #region IChangeAble

        /// <summary>
        /// Property name -&gt; callbacks, managed by the shared Changeable helpers. Throw_Change
        /// reads it.
        /// </summary>
        protected Dictionary<string, List<ChangedEventCallback>> WatchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        public void StartWatchingForChange(ChangedEventCallback _callback, string _property = null)
        { Changeable.StartWatchingForChangeIn(WatchedProperties, _callback, _property); }
        public void StopWatchingForChange(ChangedEventCallback _callback, string _property = null)
        { Changeable.StopWatchingForChangeIn(WatchedProperties, _callback, _property); }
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

        /// <summary>
        /// Sets a value, broadcasting a change message, this is always dirty.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_toSet"></param>
        /// <param name="_value"></param>
        /// <param name="_property"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool SetValueAndThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
        { return Changeable.SetValueAndThrowChangeIn(_value, ref _toSet, this, _property, true); }

        /// <summary>
        /// Sets a value, broadcasting a change message, not dirtying the resource.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_toSet"></param>
        /// <param name="_value"></param>
        /// <param name="_property"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetValueAndThrowChangeNoDirty<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
        { Changeable.SetValueAndThrowChangeIn(_value, ref _toSet, this, _property, false); }

        /// <summary>
        /// Works only while Active or Destroyed, and not during conversion. The callback is moved
        /// from the old resource to the new one. A Destroyed resource only stops watching the old
        /// one and never starts watching the new one.
        /// </summary>
        protected void SetReferencedResourceListener(ResourceBase oldRes, ResourceBase newRes, 
                                ChangedEventCallback _callback, string _watchedProp = null)
        {
            if ((State == ResourceState.Active) || (State == ResourceState.Destroyed))
            {
                if (ProjectInfo.Converting)
                    return;

                if (oldRes != newRes)
                {
                    if (oldRes != null)
                        oldRes.StopWatchingForChange(_callback, _watchedProp);
                    if ((newRes != null) && (State == ResourceState.Active))
                        newRes.StartWatchingForChange(_callback, _watchedProp);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetValueAndAlwaysThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
        { Changeable.SetValueAndAlwaysThrowChangeIn(_value, ref _toSet, this, _property, true); }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetConfigValueAndThrowChange<T>(T _value, ref T _toSet, bool _relativePath = false, [CallerMemberName] string _property = null)
        {
            // When the project's current config is this resource's own config, or there is none,
            // the plain field is written directly with undo and a change event. Otherwise an
            // override is stored in ConfigValues under the current config.
            string localConfig = project?.config;
            if ((localConfig == null) || (localConfig == config) || (string.Empty == localConfig))
            {
                // Null-safe inequality test. For example, old null and new "a" writes; old "a" and
                // new "a" does nothing.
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

            // A new dictionary is not added to ConfigValues until the final assignment below, so
            // an early return leaves nothing behind.
            if (!ConfigValues.TryGetValue(localConfig, out Dictionary<string, string> configDict))
            {
                // There is no dictionary with values for our config.
                configDict = new Dictionary<string, string>();
            }

            // Have to make sure that we're not subsetting the value of some other property.
            string jsonValue = JsonConvert.SerializeObject(_value, new ResourceLinkConverter());
            // The value is serialised with ResourceLinkConverter so resource references become
            // links. One pair of surrounding quotes is stripped from string results, so "\"abc\""
            // becomes "abc", while numbers and booleans stay as they are.
            if (jsonValue.Length >= 2 && jsonValue.StartsWith("\"") && jsonValue.EndsWith("\""))
            {
                jsonValue = jsonValue.Substring(1, jsonValue.Length - 2);
            }
         
            // When the current config has no override for this property, the loop walks up the
            // config parents to the root. At the first ancestor that has one, an equal value means
            // the setting is already inherited, so it returns with no undo. A different value, or
            // a relative path, breaks out to write an override for the current config.
            if (!configDict.ContainsKey(_property))
            {
                // Move up through the parents configs until we find one that has it set already.
                while (localConfig != project?.configs?.name)
                {
                    if (ConfigValues.TryGetValue(localConfig, out Dictionary<string, string> parentConfDict)
                            && parentConfDict.TryGetValue(_property, out string value))
                    {
                        jsonValue = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim(new char[]{'"'});

                        // At this point, were changing the value as well
                        if (value != jsonValue || _relativePath)
                        {
                            break;
                        }
                        else
                        {
                            return; // Nothing changed so no undo is needed.
                        }
                    }

                    // The walk stops once localConfig reaches the root name, because root values
                    // live in the fields, not in ConfigValues.
                    localConfig = project?.GetConfigParent(localConfig);
                }
            }

            if (string.IsNullOrWhiteSpace(jsonValue))
            {
                jsonValue = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim(new char[]{'"'});
            }

            // Undo records the field's current value as the old value, but the field itself is
            // left unchanged; the new value exists only as the JSON override.
            StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
            configDict[_property] = jsonValue;
            // Stored under the project's current config, not the ancestor the walk stopped at.
            // configDict was looked up before the walk, so it belongs to the current config.
            ConfigValues[project?.config] = configDict;
            Throw_Change(_property);
        }

        /// <summary>
        /// Same as SetConfigValueAndThrowChange, except that the direct path stores undo and throws
        /// even when the value is unchanged. The ancestor walk also has no relative-path option and
        /// reads project without a null check.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetConfigValueAndAlwaysThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
        {
            string localConfig = project?.config;
            if ((localConfig == null) || (localConfig == config) || (string.Empty == localConfig))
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

            if (!ConfigValues.TryGetValue(localConfig, out Dictionary<string, string> configDict))
            {
                // There is no dictionary with values for our config.
                configDict = new Dictionary<string, string>();
            }

            // Have to make sure that we're not subsetting the value of some other property.
            string jsonValue = JsonConvert.SerializeObject(_value, new ResourceLinkConverter());
            if (jsonValue.Length >= 2 && jsonValue.StartsWith("\"") && jsonValue.EndsWith("\""))
            {
                jsonValue = jsonValue.Substring(1, jsonValue.Length - 2);
            }

            if (!configDict.ContainsKey(_property))
            {
                // Move up through the parents configs until we find one that has it set already.
                while (localConfig != project.configs.name)
                {
                    if (ConfigValues.TryGetValue(localConfig, out Dictionary<string, string> parentConfDict)
                            && parentConfDict.TryGetValue(_property, out string value))
                    {
                        jsonValue = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim(new char[]{'"'});

                        // At this point, were changing the value as well
                        if (value != jsonValue)
                        {

                            break;
                        }
                        else
                        {
                            return; // Nothing changed so no undo is needed.
                        }
                    }

                    localConfig = project.GetConfigParent(localConfig);
                }
            }

            if (string.IsNullOrWhiteSpace(jsonValue))
            {
                jsonValue = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim(new char[]{'"'});
            }

            StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));
            configDict[_property] = jsonValue;
            ConfigValues[project?.config] = configDict;
            Throw_Change(_property);
        }

        /// <summary>
        /// Overrides are read only while Active and only when ConfigValues exists. If the project's
        /// current config is this resource's config, or is empty, the field's value is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected T GetConfigValue<T>(T _value, [CallerMemberName] string _property = null)
        {
            if (ConfigValues != null && State == ResourceState.Active)
            {
                // Check against Config Values dict and return if found, else return default.
                string localConfig = project?.config;
                if ((localConfig == config) || (string.Empty == localConfig))
                {
                    return _value;
                }

                // Find any override for the property in the current config or any of its parents.
                if (!ConfigValues.TryGetValue(localConfig, out Dictionary<string, string> configDict))
                {
                    // Search up through the inheritance tree to see if any of our parent configs have set the value.
                    while (localConfig != project.configs.name)
                    {
                        if (ConfigValues.TryGetValue(localConfig, out configDict))
                            break;

                        localConfig = project.GetConfigParent(localConfig);
                    }
                }
                // Resource-typed values are stored as a JSON object with name and path, resolved
                // through the project; an empty token or a missing name or path gives default.
                // Other values are wrapped in a one-field object and converted. For example, a
                // stored 12 for an int property is read from {"speed" : "12"} as 12.
                if (configDict != null && configDict.TryGetValue(_property, out string jsonRet))
                {
                    // We can't just set the value and set the config as one is per resource, in the JSON.
                    if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
                    {
                        JToken token = JToken.Parse(jsonRet);

                        if (!token.HasValues)
                            return default(T);

                        string name = token.Value<string>("name");
                        string path = token.Value<string>("path");

                        if (!string.IsNullOrWhiteSpace(name)
                            && !string.IsNullOrWhiteSpace(path))
                        {
                            return (T)(object)project.ResolveResourceLink(new ResourceLinkTarget() {name = name, path = path });
                        }

                        return default(T);
                    }

                    return JToken.Parse("{\""+_property+"\" : \""+jsonRet+"\"}").Value<T>(_property);
                }

                // The dictionary found lacked the property, so the search goes on through
                // ancestors up to, but not including, the root. If nothing is found, the field's
                // value, which is the root config's, is returned.
                while (localConfig != project.configs.name)
                {
                    if (ConfigValues.TryGetValue(localConfig, out configDict)
                    && configDict.TryGetValue(_property, out jsonRet))
                    {
                        // We can't just set the value and set the config as one is per resource, in the JSON.
                        if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
                        {
                            JToken token = JToken.Parse(jsonRet);

                            if (!token.HasValues)
                                return default(T);

                            string name = token.Value<string>("name");
                            string path = token.Value<string>("path");

                            if (!string.IsNullOrWhiteSpace(name)
                                && !string.IsNullOrWhiteSpace(path))
                            {
                                return (T)(object)project.ResolveResourceLink(new ResourceLinkTarget() {name = name, path = path });
                            }

                            return default(T);
                        }

                        return JToken.Parse("{\""+_property+"\" : \""+jsonRet+"\"}").Value<T>(_property);
                    }

                    localConfig = project.GetConfigParent(localConfig);
                }
            }

            return _value;
        }
        /// <summary>
        /// Drops all overrides kept for the deleted config. Only this resource is marked dirty, not
        /// its ancestors.
        /// </summary>
        internal virtual bool ConfigDeleted(string _configName)
        {
            bool results = false;
            if (ConfigValues != null && ConfigValues.TryGetValue(_configName, out var setDict))
            {
                ConfigValues.Remove(_configName);
                isDirty = true;
                results = true;
            }

            return results;
        }
        /// <summary>
        /// Moves the overrides to the new name, replacing any existing entry there, and marks this
        /// resource dirty.
        /// </summary>
        internal virtual bool ConfigRenamed(string _oldName, string _newName)
        {
            bool results = false;
            if (ConfigValues != null && ConfigValues.TryGetValue(_oldName, out var setDict))
            {
                ConfigValues.Remove(_oldName);
                ConfigValues[_newName] = setDict; // Add new one.
                isDirty = true; // Rewrite obviously.
                results = true;
            }

            return results;
        }

        /// <summary>
        /// Identity hook that every property getter passes its value through. The property name is
        /// accepted but not used here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected T GetValue<T>(T _value, [CallerMemberName] string _property = null)
        { return _value; }

        private bool mSuppress;
        /// <summary>
        /// While EventsSuppressed is true, nothing happens, not even the dirty flag. Otherwise the
        /// resource's own watchers are notified, and the change climbs the owner chain. The
        /// original object is passed along, so ancestors see which resource changed.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (EventsSuppressed)
                return;

            if (_setDirty)
                isDirty = true;

            if (_object == null)
                _object = this;

            Changeable.ThrowChangeIn(WatchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        public bool EventsSuppressed
        {
            // Combines the lifecycle states and the global load, convert and project-saving flags
            // with the local flag. The setter stores only the local flag, so setting false cannot
            // lift the other conditions.
            get
            {
                // Return coalesced value;
                if (State == ResourceState.Created || State == ResourceState.Deserialising
                    || State == ResourceState.Serialising || State == ResourceState.Destroyed
                    || ProjectInfo.Loading != null || ProjectInfo.Converting
                    || (project != null && project.isSaving == true))
                    return true;
            
                return mSuppress;
            }
            
            set
            {
                // Only set the actual value;
                mSuppress = value;
            }
        }
        #endregion // IChangeable
        #region Resource ID Management

        /// <summary>
        /// Property name -&gt; the delete callback this resource attached to the OnDeleted event of
        /// the resource that property points at. There is at most one per property.
        /// </summary>
        private readonly Dictionary<string, DeleteEventCallback> IdRefProperties = new Dictionary<string, DeleteEventCallback>();

        /// <summary>
        /// Detaches the old callback only when both the old resource and a stored entry exist. A
        /// new resource in a different hosted file gets a callback that clears the named property
        /// by reflection when that resource raises OnDeleted.
        /// </summary>
        private void HookIdRefDeleteCallback(ResourceBase resCurr, ResourceBase resNew, string _propertyName)
        {
            // Remove.
            if (resCurr != null && IdRefProperties.TryGetValue(_propertyName, out DeleteEventCallback cb))
            {
                resCurr.OnDeleted -= cb;
                IdRefProperties.Remove(_propertyName);
            }

            // Add
            if (resNew != null)
            {

                // Resources stored in the same file as this one are not hooked.
                if (resNew.GetHostedFilePath() == GetHostedFilePath())
                {
                    return;
                }

                DeleteEventCallback pcb = new DeleteEventCallback((object _res) =>
                {
                    // We only need to set the ref to null if being deleted from the project.
                    GetType().GetProperty(_propertyName)?.SetValue(this, null);
                });
                resNew.OnDeleted += pcb;
                IdRefProperties[_propertyName] = pcb;
            }
        }

        /// <summary>
        /// Bookkeeping done before a resource-valued field is written. It returns false when the
        /// value is unchanged. Otherwise it drops this resource from the old target's references
        /// and drops the old patch entry. While Active, it adds this to the new target's references
        /// and moves the delete hook. It records a new patch entry when loading, or when the target
        /// sits in another file.
        /// </summary>
        private bool UpdateResourceReferenceInternal<T>(T _value, ref T _toSet, string _propertyName) where T : ResourceBase
        {
            if (_toSet == _value)
                return false;

            ((ResourceBase)_toSet)?.RemoveReference(this);

            var prevValue = _toSet;
            // Only the first entry matching the old resource and this property name is removed.
            int prevRef = m_refPatchList.FindIndex(_idProp => _idProp.resource == prevValue && _idProp.propertyName == _propertyName);
            if (prevRef >= 0)
                m_refPatchList.RemoveAt(prevRef);

            if (State == ResourceState.Active)
            {
                ((ResourceBase)_value)?.AddReference(this);

                HookIdRefDeleteCallback(_toSet, _value, _propertyName);
            }

            // If we're still loading a resource, no point validating it, but hook any events or anything.
            if ((ProjectInfo.Loading != null) || ((_value != null) && (GetHostedFilePath() != _value.GetHostedFilePath())))
                m_refPatchList.Add(new SIdRefProp(_value, _propertyName));

            return true;
        }

        /// <summary>
        /// Bookkeeping must run first, because UpdateResourceReferenceInternal compares the new
        /// value with the field before it is overwritten.
        /// </summary>
        internal void UpdateResourceReference<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null) where T : ResourceBase
        {
            if (UpdateResourceReferenceInternal(_value, ref _toSet, _property))
                SetValueAndThrowChange(_value, ref _toSet, _property);
        }

        /// <summary>
        /// Config-dependent references are stored only as config values, with no reverse link,
        /// patch entry or delete hook.
        /// </summary>
        protected void UpdateConfigResourceReference<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null) where T : ResourceBase
        {
            SetConfigValueAndThrowChange(_value, ref _toSet, false, _property);
        }

        #endregion // Resource ID Management
        #region Resource Management

        /// <summary>
        /// The state becomes Destroyed before anything else, so the change events from clearing
        /// properties are muted. Each patched property is saved for Restore and then set to null.
        /// The OnDeleted event then lets referencing resources clear their own properties. Last,
        /// the resource's folder is removed from disk, unless this is the project, the project is
        /// read-only or the resource has no own directory.
        /// </summary>
        public virtual void Delete()
        {
            mAdapter?.PreDelete();

            State = ResourceState.Destroyed;
            project?.RemoveResourceNameLookup(this);

            if (m_refPatchList.Any())
            {
                // A snapshot is iterated because clearing a property can go through
                // UpdateResourceReference, which edits m_refPatchList.
                foreach (SIdRefProp _idProp in m_refPatchList.ToList())
                {
                    mRestorableIds.Add(_idProp);
                    PropertyInfo pInfo = GetType().GetProperty(_idProp.propertyName);
                    if (pInfo != null) {
                        pInfo.SetValue(this, null);
                    }
                }
            }

            mAdapter?.Deleted();

            Throw_Delete();

            if (!(this is GMProject) && (project != null) && !project.isReadOnly && HasOwnDirectory())
            {
                string gmProjectFolder = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
                string deletePath = FileIO.PathCombine(gmProjectFolder, GetDirectory());
                // Skips deletion when the directory resolves to the project folder itself.
                if (FileIO.CheckFolderExists(deletePath) && deletePath != gmProjectFolder)
                {
                    bool flag = FileIO.DeleteFolder(deletePath);
                    MessageIO.ShowDebugInfo("deleted resource folder: " + deletePath + " :" + flag);
                }
                FileIO.RequestProjectSave();
            }
        }
        public virtual void Restore()
        {
            // Returns to Active when the resource still has a project, else to Created, so the
            // restored assignments below go through the active bookkeeping.
            State = project != null ? ResourceState.Active : ResourceState.Created;
            project?.AddResourceNameLookup(this);

            if (mRestorableIds.Any())
            {
                foreach (SIdRefProp _idProp in mRestorableIds.ToList())
                {
                    PropertyInfo pInfo = GetType().GetProperty(_idProp.propertyName);
                    if (pInfo != null)
                    {
                        pInfo.SetValue(this, _idProp.resource);
                    }
                }
            }
            // Cleared so that a second Restore does not apply the saved references again.
            mRestorableIds.Clear();

            mAdapter?.Restored();

            Throw_Restore();
        }
        #endregion // Resource Management
        #region Parent Management

        /// <summary>
        /// Runs only while Active and only when the parent really changed. The serialisation-flag
        /// watchers and the reverse reference move from the old parent to the new one, so a
        /// parent's references list includes its children.
        /// </summary>
        protected virtual void UpdateParent(ResourceBase _oldParent)
        {
            if (ResourceState.Active != State)
                return;

            if (this.parent == _oldParent)
                return;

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

        /// <summary>
        /// Copies the parent's serialising or deserialising state into this child. The child's own
        /// setter throws the same property change, so the state passes down the tree level by
        /// level.
        /// </summary>
        private void OnParentSerialisationChange(object _sender, string _property)
        {
            if (this.parent == _sender)
            {
                switch (_property) {
                    case nameof(isSerialising):
                        isSerialising = ResourceState.Serialising == parent.State;
                        break;

                    case nameof(isDeserialising):
                        isDeserialising = ResourceState.Deserialising == parent.State;
                        break;
                }

            }
        }

        /// <summary>
        /// Write-only flag that drives State. Clearing it during a project load leaves the resource
        /// Created; outside a load it becomes Active if it has a project, else Created.
        /// </summary>
        protected bool isDeserialising
        {
            set
            {
                if (value == true)
                {
                    State = ResourceState.Deserialising;
                }
                else
                {
                    if (ProjectInfo.Loading != null)
                    {
                        State = ResourceState.Created;
                    }
                    else
                    {
                        State = project != null ? ResourceState.Active : ResourceState.Created;
                    }
                }
                Throw_Change(nameof(isDeserialising), this, false);
            }
        }
        /// <summary>
        /// Clearing the flag returns to Active or Created based on the project link alone, with no
        /// special case for loading.
        /// </summary>
        protected bool isSerialising
        {
            set
            {
                if (value == true)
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

        #endregion // Parent Management
        #region Referencing Resource Names
        /// <summary>
        /// Joins the source's directory and file name and normalises the result with
        /// ResourceReferencePath.
        /// </summary>
        internal static string FindPathFor(IResourcePathSource pathSource)
        {
            return FileIO.ResourceReferencePath(FileIO.PathCombine(pathSource.GetDirectory(), pathSource.GetPath()));
        }
        #endregion // Referencing Resource Names
        #region Path Methods

        [InspectableIgnore]
        public string path => FindPathFor(this);

        /// <summary>
        /// A resource with its own file uses its own path. Otherwise it reports the file of the
        /// nearest ancestor that has one, and an empty string with no parent. Resources with equal
        /// hosted paths count as stored together, which AddReference, the delete hooks and
        /// RemoveBadReferences rely on.
        /// </summary>
        public virtual string GetHostedFilePath()
        {
            if (!string.IsNullOrWhiteSpace(GetPath()))
            {
                return FileIO.ResourceReferencePath(path);
            }

            if (parent != null)
            {
                return FileIO.ResourceReferencePath(parent.GetHostedFilePath());
            }

            return string.Empty;
        }

        /// <summary>
        /// The explicit interface members forward to the virtual forms, so FindPathFor sees
        /// subclass overrides.
        /// </summary>
        string IResourcePathSource.GetPath()
        {
            return GetPath();
        }
        /// <summary>
        /// An explicit argument is returned as it is; with no argument, the name plus ".yy" is
        /// returned.
        /// </summary>
        public virtual string GetPath(string _name = null)
        {
            return _name ?? (name + ".yy");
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
        /// True whenever GetPath gives a non-empty string, which the base GetPath always does.
        /// </summary>
        public virtual bool HasOwnDirectory()
        {
            return !String.IsNullOrEmpty(GetPath());
        }

        /// <summary>
        /// The folder is moved by copying and deleting, through a ".new" temporary folder: current
        /// -&gt; temp, delete current, temp -&gt; new, delete temp. For example, "spr_a" to "spr_b"
        /// goes through GetDirectory("spr_b.new"). Only the two folder copies affect the result. A
        /// missing source folder returns true.
        /// </summary>
        protected virtual bool RenameResourceDirectory(string _current, string _newName)
        {
            if (string.IsNullOrWhiteSpace(_current) || string.IsNullOrWhiteSpace(_newName))
            {
                return false;
            }

            string projectPath = ProjectInfo.GetProjectPath(project);
            string projectFolder = FileIO.FolderName(projectPath);
            string currentLocation = FileIO.PathCombine(projectFolder, GetDirectory(_current));
            string newTempLocation = FileIO.PathCombine(projectFolder, GetDirectory(_newName + ".new"));
            string newLocation = FileIO.PathCombine(projectFolder, GetDirectory(_newName));

            // Built from newLocation because, by the time it is used, the folder has already moved
            // to the new name.
            string currentResFile = FileIO.PathCombine(newLocation, _current + ".yy");
            string newTempResFile = FileIO.PathCombine(newLocation, _newName + ".new");
            string newResFile = FileIO.PathCombine(newLocation, _newName + ".yy");

            if (FileIO.CheckFolderExists(currentLocation))
            {
                if (FileIO.CopyFolder(currentLocation, newTempLocation, null))
                {
                    FileIO.DeleteFolder(currentLocation);
                    if (FileIO.CopyFolder(newTempLocation, newLocation, null))
                    {
                        FileIO.DeleteFolder(newTempLocation);
                        // After the folder move, the inner .yy file is renamed the same way,
                        // through a ".new" temporary file. This is skipped when the old and new
                        // file paths are the same.
                        if ((newResFile != currentResFile) && FileIO.CheckFileExists(currentResFile))
                        {
                            if (FileIO.CopyFile(currentResFile, newTempResFile))
                            {
                                FileIO.DeleteFile(currentResFile);
                                if (FileIO.CopyFile(newTempResFile, newResFile))
                                {
                                    FileIO.DeleteFile(newTempResFile);
                                }
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Renames one file inside the directory of the named resource, through a
        /// "&lt;current&gt;.new" temporary copy. It returns false on a failed copy and true when
        /// the source file does not exist.
        /// </summary>
        public virtual bool RenameResourceFile(string _resName, string _current, string _newName)
        {
            if (string.IsNullOrWhiteSpace(_current) || string.IsNullOrWhiteSpace(_newName))
            {
                return false;
            }

            string projectPath = ProjectInfo.GetProjectPath(project);
            string projectFolder = FileIO.FolderName(projectPath);
            string currentLocation = FileIO.PathCombine(projectFolder, GetDirectory(_resName), _current);
            string newTempLocation = FileIO.PathCombine(projectFolder, GetDirectory(_resName), _current + ".new");
            string newLocation = FileIO.PathCombine(projectFolder, GetDirectory(_resName), _newName);

            if (FileIO.CheckFileExists(currentLocation))
            {
                if (FileIO.CopyFile(currentLocation, newTempLocation))
                {
                    FileIO.DeleteFile(currentLocation);
                    if (!FileIO.CopyFile(newTempLocation, newLocation))
                        return false;
                    FileIO.DeleteFile(newTempLocation);
                }
                else
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns whether the name setter should apply the new name. Inactive resources always
        /// accept. An active resource with no project also accepts, because null == false is false,
        /// so the checks are skipped. A writable project rejects an unchanged name, a name the
        /// validator refuses, or a failed folder rename.
        /// </summary>
        protected virtual bool Rename(string _newName)
        {
            bool shouldApply = true;

            if (IsActive)
            {
                if (false == project?.isReadOnly)
                {
                    // No change?
                    if (_newName == name)
                    {
                        return false;
                    }

                    ValidateResourceName validator
                        = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.nameValidator;
                    // A missing validator gives null, which is not false, so the name passes. The
                    // check is also skipped when the current name is null.
                    if ((name != null)
                        && (false == validator?.Invoke(this, _newName, true)))
                    {
                        shouldApply = false;
                    }
                    else
                    {
                        if (HasOwnDirectory() && (false == string.IsNullOrWhiteSpace(name)))
                        {
                            if (RenameResourceDirectory(name, _newName) == false)
                            {
                                // Critical error if this fails.
                                return false;
                            }
                        }

                        project?.UpdateResourceNameLookup(this, name, _newName);
                    }

                    if (shouldApply)
                    {
                        // Every resource in references is dirtied so it is rewritten with the new
                        // name, and a project save is requested.
                        foreach (ResourceBase res in references)
                        {
                            res.SetDirty();
                        }

                        FileIO.RequestProjectSave();
                    }
                }
            }

            return shouldApply;
        }
        #endregion // Path Methods

        #region Serialisation
        /// <summary>
        /// Uses the shared default settings, so any registered converters, such as
        /// ResourceLinkConverter, apply.
        /// </summary>
        public virtual string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Returns a new object; this instance is not changed.
        /// </summary>
        public virtual object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<ResourceBase>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public virtual bool Populate(string _object)
        {
            try
            {
                // The resource being filled is put in the serializer's shared context so
                // converters can reach it; the previous context is restored in the finally block.
                // Any exception is reported to the user and gives false.
                var ctxt = JSONSerialiseInfo.DefaultSettings.Context;
                // The resource being populated is passed through the serializer context. The
                // previous context is restored even if populate throws.
                JSONSerialiseInfo.DefaultSettings.Context = new StreamingContext(StreamingContextStates.Other, this);
                try
                {
                    JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                }
                finally
                {
                    JSONSerialiseInfo.DefaultSettings.Context = ctxt;
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageIO.ShowError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Parses the text and writes it back with the default settings. The base version only
        /// changes the formatting, not the structure.
        /// </summary>
        public virtual string Upgrade(string _object)
        {
            return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
        }

        public virtual bool Verify(string _object)
        {
            // Exact text comparison, so any difference in formatting or property order counts as a
            // failure.
            return Serialise() == _object;
        }

        /// <summary>
        /// The runtime type name, written first (Order -10540) so a reader knows the type before
        /// the other fields.
        /// </summary>
        [DataMember]
        [JsonProperty(Order = -10540)]
        public virtual string resourceType { get { return GetType().Name; } }

        /// <summary>
        /// Round-trips through a plain dictionary so the copy starts with no parent, project or
        /// name, and in the Created state. Deserialising between PreparePatchup and PatchReferences
        /// resolves resource links. Passing true skips PostDuplicate so the caller can call it
        /// later, for example after placing the copy.
        /// </summary>
        public virtual ResourceBase Duplicate(bool _deferPostDuplicate = false)
        {
            Dictionary<string, object> repr = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings));
            repr["parent"] = null;
            repr["project"] = null;
            repr["name"] = null;
            repr["State"] = "Created";

            var json = JsonConvert.SerializeObject(repr, JSONSerialiseInfo.DefaultSettings);
            ProjectInfo.Current?.PreparePatchup();
            var res = JsonConvert.DeserializeObject<ResourceBase>(json, JSONSerialiseInfo.DefaultSettings);
            ProjectInfo.Current?.PatchReferences();

            if (!_deferPostDuplicate)
                res.PostDuplicate(this);

            return res;
        }

        public virtual void PostDuplicate(ResourceBase _from)
        {
            mAdapter?.PostDuplicate(_from);
        }

        /// <summary>
        /// A direct round trip that keeps the name and parent link, then runs PostDeserialise with
        /// this resource's project to rebuild references and hooks.
        /// </summary>
        public T Duplicate<T>() where T : ResourceBase
        {
            T res = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings), JSONSerialiseInfo.DefaultSettings);
            res.PostDeserialise(project);
            return res;
        }
        #endregion // Serialisation
        #region File Management

        public delegate void OnLoadSaveUpdate(ResourceBase _sender, float _updatePercentage);
        public delegate void OnLoadSaveSuccess(ResourceBase _sender);
        public delegate void OnLoadSaveFailed(ResourceBase _sender);

        /// <summary>
        /// The base Load reads nothing. It reports 100% and success, then clears the dirty and
        /// refresh flags, so the callbacks still see the resource as dirty.
        /// </summary>
        public virtual void Load(string _path,
            OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            _onUpdate?.Invoke(this, 1.0f);
            _onSuccess?.Invoke(this);
            isDirty = false;
            needsRefresh = false;
        }

        /// <summary>
        /// The adapter saves first, then the callbacks run, then the dirty and disappeared flags
        /// are cleared. The base class itself writes no file.
        /// </summary>
        public virtual void Save(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            mAdapter?.Save(_onUpdate);

            _onUpdate?.Invoke(this, 1.0f);
            _onSuccess?.Invoke(this);
            isDirty = false;
            hasDisappearedFromDisk = false;
        }

        /// <summary>
        /// An empty or whitespace file gives null. Read or parse errors request a debugger break,
        /// log the file text with the error, and also give null.
        /// </summary>
        public static T Deserialise<T>(string _path) where T : ResourceBase
        {
            string s = "";
            try
            {
                s = FileIO.ReadTextFile(_path);
                T res = null;
                if (!string.IsNullOrWhiteSpace(s))
                {
                    // do the actual binding here for "T", so it knows what it is when adapters get there in post deserialise.
                    res = JsonConvert.DeserializeObject<T>(s, JSONSerialiseInfo.DefaultSettings);
                }
                return res;
            }
            catch (Exception ex)
            {
                Debugger.Break();
                Console.WriteLine("Do not recognise this to load: " + s + ex.Message + ex.StackTrace + ex.InnerException?.Message + ex.InnerException?.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Fills an existing object instead of creating one, with the same context swap as
        /// Populate. A blank file leaves the object unchanged and still returns it; an error
        /// returns null.
        /// </summary>
        public static T DeserialiseInto<T>(string _path, T _object) where T : ResourceBase
        {
            string s = "";
            try
            {
                s = FileIO.ReadTextFile(_path);
                var ctxt = JSONSerialiseInfo.DefaultSettings.Context;
                // Same context swap as in Populate, restored even if an exception is thrown.
                JSONSerialiseInfo.DefaultSettings.Context = new StreamingContext(StreamingContextStates.Other, _object);
                try
                {
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        JsonConvert.PopulateObject(s, _object, JSONSerialiseInfo.DefaultSettings);
                    }
                }
                finally
                {
                    JSONSerialiseInfo.DefaultSettings.Context = ctxt;
                }
                return _object;
            }
            catch (Exception ex)
            {
                Debugger.Break();
                Console.WriteLine("Do not recognise this to load: " + s + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Only a top-level JSON object becomes a dictionary. Blank files, arrays or plain values
        /// give null, as do errors, which are logged with the path.
        /// </summary>
        public static Dictionary<string, object> DeserialiseToDictionary(string _path)
        {
            string s = "";
            try
            {
                s = FileIO.ReadTextFile(_path);
                object jObject = null;
                if (!string.IsNullOrWhiteSpace(s))
                {
                    jObject = JsonConvert.DeserializeObject(s, JSONSerialiseInfo.DefaultSettings);
                }
                return (jObject as JObject)?.ToObject<Dictionary<string, object>>();
            }
            catch (Exception ex)
            {
                Debugger.Break();
                Console.WriteLine("Error deserialising json: " + _path + ex.Message + ex.StackTrace + ex.InnerException?.Message + ex.InnerException?.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Forwards to the adapter, if there is one.
        /// </summary>
        public virtual void AddedToProject(GMProject _project)
        {
            mAdapter?.AddedToProject(_project);
        }

        /// <summary>
        /// Remove any undead references from resources.
        /// </summary>
        protected void RemoveBadReferences()
        {
            foreach (ResourceBase res in references.Where(c => (c.GetHostedFilePath() == GetHostedFilePath()) || (c.project != project)).ToList())
            {
                RemoveReference(res);
            }
        }

        /// <summary>
        /// The base resource reports only its own file; subclasses with extra files override this.
        /// </summary>
        public virtual List<string> GetAllFilePaths()
        {
            return new List<string>() { path };
        }

        /// <summary>
        /// Forwards to the adapter, if there is one.
        /// </summary>
        public virtual void Finalise()
        {
            mAdapter?.Finalise();
        }

        #endregion // File Management
    }
}
