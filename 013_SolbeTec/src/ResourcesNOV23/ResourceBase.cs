/*
 * Defines the behaviour shared by project resources: a name, a parent in a single-parent tree,
 * tags, a list of resources that use this one, per-config overrides of property values, and a
 * lifecycle State that gates events, undo and reference bookkeeping. Property setters here go
 * through SetValueAndThrowChange or the config and reference helpers, which record undo commands
 * and raise change events that climb the parent chain towards the project. Links between resources
 * are held in three places: m_refPatchList, the target's references list, and OnDeleted callbacks.
 * Rename, delete, restore, duplicate and load all work on these structures. Loading runs JSON
 * deserialisation first, whose callbacks move State through Deserialising, and then
 * PostDeserialise with the project, which makes the resource Active and hooks its links.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using GMSCLibrary;

using GMTool;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    /// <summary>
    /// A per-type ResourceAdapter, created from serialisation metadata, receives the lifecycle
    /// hooks (rename, delete, duplicate, upgrade, save, refresh), so a type can react to them
    /// without this class knowing about it.
    /// </summary>
    [GMSCNotifyCreated]
    [GMSCParentNode]
    [GMSCFileRoot]
    [DataContract]
    [DebuggerDisplay("{DebugBrowserSummary,nq}")]
    public abstract class ResourceBase
        : IChangeable, IJSONSerialise, ISerialise, IResourcePathSource
    {
        public ResourceSCMState SCMState;

        public const int StartOrder = 3;

        /// <summary>
        /// Compared with version in PostDeserialise; when the two differ, the resource is marked
        /// dirty and the adapter's PostUpgrade runs.
        /// </summary>
        public SerialiseVersion loadedVersion { get; set; }

        /// <summary>
        /// Pairs a property of the owning resource, named by propertyName, with the resource it
        /// points at. The entries drive the dependent lookup, reference swapping, clearing on
        /// delete and putting back on restore.
        /// </summary>
        internal class SIdRefProp
        {
            public ResourceBase resource = null;
            public string       propertyName = null;

            public SIdRefProp(ResourceBase _res, string _propertyName)
            {
                resource = _res;
                propertyName = _propertyName;
            }
        }

        /// <summary>
        /// Callback types for Load and Save; the base implementations report 1.0 progress and
        /// success straight away.
        /// </summary>
        public delegate void OnLoadSaveFailed(ResourceBase _sender);
        public delegate void OnLoadSaveSuccess(ResourceBase _sender);
        public delegate void OnLoadSaveUpdate(ResourceBase _sender, float _updatePercentage);

        // Our adapter handling the virtual methods
        ResourceAdapter mAdapter = null;

        //Serialised values
        protected SerialiseVersion version                = new SerialiseVersion(1, 0);
        /// <summary>
        /// Backing field for name. SetName writes it with no notification, while the name setter
        /// goes through Rename first.
        /// </summary>
        protected string           mName                  = string.Empty;  
        /// <summary>
        /// Backing field for parent. The project getter falls back to the parent's project when
        /// mProject is null, so a resource picks up its project by being attached to the tree.
        /// </summary>
        ResourceBase               mParent                = null;

        /// <summary>
        /// Per-config overrides: config name maps to property name, which maps to the value
        /// serialised as JSON text with its outer quotes removed. It is null until the first
        /// override is stored and is written out only when not null.
        /// </summary>
        [DataMember]
        public Dictionary<string, Dictionary<string, string>> ConfigValues = null;

        // not serialised values
        private bool           mNeedsRefresh     = false;
        private bool           mHasDisappearedFromDisk = false;
        /// <summary>
        /// Set only by the project setter; when it is null, the project getter asks the parent
        /// chain.
        /// </summary>
        private GMProject      mProject          = null;

        /// <summary>
        /// Holds links to resources in other files, and every link while loading. PostDeserialise
        /// uses it to register this resource in each target's references and to hook delete
        /// callbacks.
        /// </summary>
        internal List<SIdRefProp> m_refPatchList = new List<SIdRefProp>();
        /// <summary>
        /// Filled by Delete before the linked properties are nulled, so Restore can assign the same
        /// targets again; it is emptied at the end of Restore.
        /// </summary>
        private readonly List<SIdRefProp> mRestorableIds = new List<SIdRefProp>();

        /// <summary>
        /// Stays empty until config is first read, which fills it with the project's top config
        /// name.
        /// </summary>
        private string mConfig = string.Empty;

        /// <summary>
        /// Holds files reported as changed on disk. Refresh reloads only when the hosted file is
        /// listed here (case-insensitive), and resetting needsRefresh or hasDisappearedFromDisk to
        /// false empties it.
        /// </summary>
        [InspectableIgnore]
        public List<string> modifiedFiles = new List<string>();

        /// <summary>
        /// Maps a property name to the callbacks registered through StartWatchingForChange;
        /// Throw_Change runs the ones for the changed property.
        /// </summary>
        protected Dictionary<string, List<ChangedEventCallback>> WatchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        /// <summary>
        /// Manual suppression flag. It is honoured only when EventsSuppressed is not already forced
        /// true by the state or by project activity.
        /// </summary>
        bool mSuppress = false;

        public ResourceBase()
        {
            // The adapter comes from metadata registered under the runtime type name. With no
            // entry, or an entry that is not ResourceMetaData, mAdapter stays null and each
            // adapter hook below is skipped by its null-conditional call.
            mAdapter = ( SerialiseInfo.GetMetaData( GetType().Name ) as ResourceMetaData )?.CreateAdapter( this );
            // Runs from the base constructor, so overrides execute before subclass constructor
            // bodies; PostDeserialise calls it again once loading is done.
            SetIChangeableOwners();
        }

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public string DebugBrowserSummary => DebugBrowser.Summary.PropertiesOfObject( this, x => $"'{x.name}'" );

        /// <summary>
        /// The setter discards its value, so a type name read from JSON never changes it. The
        /// negative Order values write resourceType, resourceVersion and name before unordered
        /// properties, in that sequence.
        /// </summary>
        [DataMember]
        [JsonProperty(Order = -10540)]
        public virtual string resourceType { get => GetType().Name; set { } }

        [DataMember]
        [JsonProperty(Order = -10539)]
        public string resourceVersion => version.ToString();

        // New naming scheme for friendly GML
        [DataMember]
        [JsonProperty(Order = -10538)]
        [Inspectable(CustomLayout = "Inspector_AssetInfoPanel", Sticky = true, Order = 0, AllowCoalesce=false)]
        public virtual string name
        {
            get => GetValue( mName );
            set
            {
                // A null name is stored as an empty string, so GetPath always has a string to
                // append .yy to.
                if (value == null)
                {
                    value = "";
                }

                // Names are trimmed only once the resource is active, so names applied during
                // construction or loading are kept exactly as read.
                string newName = ( IsActive == true ) ? value.Trim() : value;

                // Rename returns false for an unchanged name, a rejected name or a failed folder
                // move, and mName is then left untouched. For inactive resources it returns true
                // without touching disk, so the field is simply assigned.
                if (Rename(newName) == true)
                {
                    // rename the resource
                    string oldName = mName;

                    if (IsActive == true)
                    {
                        project?.Watcher.DeleteResource(this); // need to remove from the directory of resources
                    }

                    SetValueAndThrowChange( newName, ref mName );

                    if ( IsActive == true )
                    {
                        project?.Watcher.AddResource(this); // need to re-add it with the new name
                        mAdapter?.Renamed(oldName);
                    }
                }
            }
        }
        /// <summary>
        /// Only this class changes State, through project, parent, the serialisation flags, undo
        /// and redo, Delete and Restore.
        /// </summary>
        public ResourceState State { get; private set;  } = ResourceState.Created;

        /// <summary>
        /// Relies on enum order: any state declared at or after Active counts as active.
        /// </summary>
        public bool IsActive => State >= ResourceState.Active;

				/// <summary>
				/// Reads the isPrimary flag of the metadata for resourceType; the result is false
				/// when there is no ResourceMetaData.
				/// </summary>
				public bool IsPrimary { get => SerialiseInfo.GetMetaData( resourceType ) is ResourceMetaData metaData && ( metaData?.isPrimary == true ); }

        /// <summary>
        /// Returns the resources reachable through m_refPatchList links, transitively, without this
        /// one. Example: A links to B, B links to C, and C links back to A. Seeding the set with A
        /// stops the cycle, and the result is B and C.
        /// </summary>
        public List<ResourceBase> GetDependentResources()
        {
            HashSet<ResourceBase> refs = new HashSet<ResourceBase>();
            refs.Add(this);
            AddDependants(refs);
            refs.Remove(this);

            return refs.ToList();
        }

        /// <summary>
        /// Depth-first walk. HashSet.Add returns false for a resource already visited, which ends
        /// recursion on cycles and on shared targets.
        /// </summary>
        private void AddDependants(HashSet<ResourceBase> _refs)
        {
            foreach (ResourceBase res in m_refPatchList.Select(_idProp => _idProp.resource).ToList())
            {
                // in case the entire structure is cyclic, we check if we're already recursed here
                if ( res != null && _refs.Add(res) )
                {
                    res.AddDependants(_refs);
                }
            }
        }

        /// <summary>
        /// Points each property linked to _from at _to instead, using reflection on the property
        /// name stored in the link. Both must be non-null and of the same runtime type, otherwise
        /// nothing changes and false is returned; true means at least one property was assigned.
        /// </summary>
        public virtual bool ChangeReferences(ResourceBase _from, ResourceBase _to)
        {
            if (_from == null || _to == null || _from.GetType() != _to.GetType())
            {
                return false;
            }

            bool changedSomething = false;

            // we have to get rid of linked-to references, and replace them with the
            // duplicates sent to us instead.
            List<SIdRefProp> refsCopy = m_refPatchList.ToList();  // to prevent enumeration errors from changending m_refPatchList when ChangeReferences called

            foreach (SIdRefProp _idProp in refsCopy)
            {
                if (_idProp.resource == _from)
                {
                    try
                    {
                        // A property that cannot be found is skipped. A setter that throws is
                        // logged, and the loop moves on to the next link.
                        System.Reflection.PropertyInfo prop = this.GetType().GetProperty(_idProp.propertyName);
                        if ( prop != null )
                        {
                            prop.SetValue(this, _to);
                            changedSomething = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ChangeReference exception: {0}", e.Message);
                    }
                }
            }
            return changedSomething;
        }

        /// <summary>
        /// Returns null when there is no adapter or when the adapter is not a T.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T adapter<T>() where T : ResourceAdapter => mAdapter as T;

        public int sortOrder { get; set; }

        // Ideally the adapter system should be used but there are some very specific situations
        // that require direct access and you should think hard before trying it
        [DataMember]
        [InspectableIgnore]
        [JsonConverter(typeof(ResourceLinkConverter))]
        [GMSCSymbolicLink(typeof(FastSerialisation.FolderSymbolicLink))]
        public ResourceBase parent
        {
            get => GetValue( mParent );
            set
            {
                // Self-parenting is stopped with a debugger break only while active; in other
                // states this check is skipped.
                if (ResourceState.Active == State)
                {
                    if (value == this)
                    {
                        System.Diagnostics.Debugger.Break();

                        return;
                    }
                }

                ResourceBase oldParent = mParent;

                // Reassigning the same parent while active is a no-op, so it produces no undo
                // entry, event or reference change.
                if (ResourceState.Active == State && mParent == value)
                {
                    return;
                }

                // The field is set before UpdateParent, which reads parent for the new side and
                // receives the old parent as its argument.
                SetValueAndThrowChange( value, ref mParent );
                UpdateParent( oldParent );

                // Outside loading and conversion, a resource that joins a parent belonging to a
                // project takes on that parent's State, for example becoming Active under an
                // active folder. The new parent then drops references that now sit in its own file
                // or belong to another project.
                if (ProjectInfo.IsLoading == false && !ProjectInfo.Converting)
                {
                    if (mParent?.project != null)
                    {
                        State = mParent.State;
                    }

                    mParent?.RemoveBadReferences();
                }
            }
        }

        public bool HasConfigValues => ConfigValues != null && ConfigValues.Any();

        [InspectableIgnore]
        public string config
        {
            get
            {
                // Lazy default: a blank config is replaced by the project's top config name
                // without raising a change. With no project it stays empty and is tried again on
                // the next read.
                if (string.IsNullOrWhiteSpace(mConfig))
                {
                    mConfig = project != null ? project.configs.name : string.Empty;
                }
                return GetValue( mConfig );
            }
            internal set
            {
                SetValueAndThrowChange( value, ref mConfig );
            }
        }

				[InspectableIgnore]
				public GMProject project
				{
					// A resource with no mProject reports the project of its nearest ancestor that
					// has one.
					get => GetValue( mProject ?? mParent?.project );
					// Setting null sends the resource back to Created. Setting a project fills an
					// empty config and promotes Created to Active, leaving other states such as
					// Deserialising alone.
					set
					{
						SetValueAndThrowChange( value, ref mProject );

						if ( mProject == null )
						{
							State = ResourceState.Created;
						}
						else
						{
							if ( string.IsNullOrEmpty( config ) )
							{
								config = mProject.configs.name;
							}

							if ( State == ResourceState.Created )
							{
								State = ResourceState.Active;
							}
						}
					}
				}

        // For Undo
        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get => parent; set { } }

        /// <summary>
        /// Owner is parent, so undo and redo state changes walk up the tree. Only an Active
        /// resource moves to Undoing, and PostUndo returns to Active only from Undoing, so
        /// resources in other states are left as they were.
        /// </summary>
        public virtual void PreUndo()
        {
            if (State == ResourceState.Active)
            {
                State = ResourceState.Undoing;
            }

            Owner?.PreUndo();
        }
        /// <summary>
        /// The base resource has nothing to revert and returns itself; Redo below does the same.
        /// </summary>
        public virtual object Undo() => this;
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
        public virtual object Redo() => this;
        public virtual void PostRedo()
        {
            if (State == ResourceState.Redoing)
            {
                State = ResourceState.Active;
            }

            Owner?.PostRedo();
        }
        /// <summary>
        /// Commands climb the parent chain, and the top resource hands them to its project only
        /// when Active and not loading. A null command, or a resource with UndoSuppressed set,
        /// stops the command at that point.
        /// </summary>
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
            }
            else if (ResourceState.Active == State && !ProjectInfo.IsLoading)
            {
                project?.StoreUndoCommand(_command);
            }
        }

        /// <summary>
        /// Follows Newtonsoft's ShouldSerialize&lt;Name&gt; convention. The parent link is written
        /// for resources in a folder and for those directly under a project, except audio groups,
        /// texture groups and included files.
        /// </summary>
        public virtual bool ShouldSerializeparent() //GMFolders want their parent serialising
            => parent is GMFolder || ( parent is GMProject && ( !( this is GMAudioGroup ) && !( this is GMTextureGroup ) && !( this is GMIncludedFile ) ) );

        public virtual bool ShouldSerializeConfigValues() => ConfigValues != null;

        /// <summary>
        /// Assigns the field only: no rename on disk, no watcher update, no undo entry and no
        /// change event.
        /// </summary>
        public void SetName( string _name ) => mName = _name; // careful if this is ever needed to be changed: needs SetValueAndThrowChange to refactor settings notification chain

        /// <summary>
        /// In the base class, GetPath returns at least ".yy", so this is true unless a subclass
        /// returns an empty path.
        /// </summary>
        public virtual bool NameMustBeUnique() => !String.IsNullOrEmpty(GetPath());

        public virtual bool ReferencedByName() => NameMustBeUnique();

				[InspectableIgnore]
				public string path => FindPathFor( this );

        /// <summary>
        /// Joins the directory and the file name, then normalises the result with
        /// ResourceReferencePath. A base resource named spr gives spr.yy under an empty directory.
        /// </summary>
        internal static string FindPathFor( IResourcePathSource _pathSource ) => FileIO.ResourceReferencePath( FileIO.PathCombine( _pathSource.GetDirectory(), _pathSource.GetPath() ) );

        string IResourcePathSource.GetPath() => GetPath();
        /// <summary>
        /// Because ?? binds more loosely than +, a given _name comes back unchanged and only the
        /// default gets the extension: GetPath("spr") is "spr", while GetPath() for a resource
        /// named spr is "spr.yy".
        /// </summary>
        public virtual string GetPath(string _name=null) => _name ?? name + ".yy";

        string IResourcePathSource.GetDirectory() => GetDirectory();
				/// <summary>
				/// The base class has no directory of its own: a given name is returned as it is,
				/// otherwise an empty string.
				/// </summary>
				public virtual string GetDirectory( string _name = null ) => _name ?? string.Empty;

				/// <summary>
				/// Returns the file the resource is stored in: its own path when GetPath is
				/// non-blank, otherwise the hosting file of the nearest ancestor, or empty when no
				/// ancestor has one. Two resources with equal results share a file, which
				/// AddReference, RemoveBadReferences and the link bookkeeping test for.
				/// </summary>
				public virtual string GetHostedFilePath()
        {
        	if (string.IsNullOrWhiteSpace(GetPath()) == false) // has unique path
        	{
        		return FileIO.ResourceReferencePath(path);
        	}
        	if (parent != null)
        	{
        		return FileIO.ResourceReferencePath(parent.GetHostedFilePath());
        	}

            return string.Empty; // dangling resource
        }

        /// <summary>
        /// Decides whether Rename moves a folder and whether Delete removes one.
        /// </summary>
        public virtual bool HasOwnDirectory() => !string.IsNullOrEmpty( GetPath() );

        [DataMember]
        [InspectableIgnore]
        public List<string> tags
        {
            get => GetValue( mTags );
            set => Changeable.SetValueAndAlwaysThrowChangeIn( value, ref mTags, this, nameof(tags), true );
        }
        /// <summary>
        /// Tags are written only when there is at least one.
        /// </summary>
        public bool ShouldSerializetags() => ( tags.Any() );
        private List<string> mTags = new List<string>();

        /// <summary>
        /// Holds the resources that use this one: linking resources registered by PostDeserialise
        /// and UpdateResourceReferenceInternal, and children added by UpdateParent.
        /// </summary>
        public ResourceList<ResourceBase> references
        {
            get => GetValue( mReferences );
            private set => Changeable.SetValueAndThrowChangeIn( value, ref mReferences, this, nameof(references), true );
        }
        private ResourceList<ResourceBase> mReferences = new ResourceList<ResourceBase>();

        /// <summary>
        /// Adds a resource that uses this one and returns whether it was added. Self and null are
        /// refused. While loading or converting, the entry goes in unchecked and without a change
        /// event. Otherwise, duplicates and resources stored in the same file as this one are
        /// refused, and a successful add marks the resource dirty through Throw_Change.
        /// </summary>
        public virtual bool AddReference(ResourceBase _ref)
        {
            if (this == _ref)
            {
                return false;
            }
            // we need to maintain tree structure where each resource has only one parent in the data
            // so for references, we need to keep a count for them to recognise that a resource is being used
            // for our insertion operations here
            if (_ref == null)
            {
                return false;
            }
            if ((ProjectInfo.IsLoading) || ProjectInfo.Converting)
            {
                references.Add(_ref);
                return true;
            }

            if (references.Contains(_ref))
            {
                return false;
            }

            // Matching hosted files mean the two are stored together, such as a child with no path
            // of its own inside its parent's file, so the link is not tracked as a reference.
            if (_ref.GetHostedFilePath() == GetHostedFilePath())
            {
                return false;
            }

            references.Add(_ref);
            Throw_Change(nameof(references));

            return true;
        }

        public virtual bool RemoveReference(ResourceBase _ref)
        {
            // Removes one occurrence. The change event, and with it the dirty flag, follows only
            // when something was actually removed.
            bool ret = references.Remove(_ref);

            if (ret)
            {
                Throw_Change(nameof(references));
            }

            return ret;
        }

        /// <summary>
        /// Tags are kept unique; adding a duplicate returns false without an event.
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

        public bool RemoveTag(string _tag)
        {
            bool ret = tags.Remove(_tag);

            if (ret)
            {
                Throw_Change(nameof(tags));
            }

            return ret;
        }

        /// <summary>
        /// True for the resource's own path or any file whose path begins with its directory. With
        /// the base GetDirectory returning an empty string, every file passes the prefix test.
        /// </summary>
        public virtual bool HandlesFile(string _platformSafeFile) => path == _platformSafeFile || _platformSafeFile.StartsWith( GetDirectory() );

        /// <summary>
        /// Finishes loading once the JSON has been read. Setting project makes a Created resource
        /// Active; then the adapter runs, links are registered, orphans are placed under the
        /// project, upgrades are flagged and owners are set again.
        /// </summary>
        public virtual void PostDeserialise(GMProject _project)
        {
            project = _project;

            mAdapter?.PostDeserialise(_project);

            if (m_refPatchList != null)
            {
                foreach (SIdRefProp idProp in m_refPatchList)
                {
                    ResourceBase propResource = idProp.resource;

                    // we need to add reference names and hook the delete callbacks
                    if (propResource != null)
                    {
                        // Each linked target records this resource in its references. A delete
                        // callback is hooked for each property not already hooked, so deleting the
                        // target clears the property here.
                        if (propResource.references.Contains(this) == false)
                        {
                            propResource.AddReference(this);
                        }
												
                        if( IdRefProperties.ContainsKey( idProp.propertyName ) == false )
                        {
                            HookIdRefDeleteCallback( null, propResource, idProp.propertyName );
                        }
                    }
                }
            }

            // This is because old GMX imports don't have layers in their layer folders, so we don't know parent names
            // on import
            if (parent == null && this != _project &&
                (this is GMFolder) == false && (this is GMIncludedFile) == false && (this is GMOptionsBase) == false && 
                (this is GMTextureGroup) == false && (this is GMAudioGroup) == false)
            {
                // The orphan's name is noted in LostResources before it is parented directly to
                // the project.
                _project.LostResources.Add(name);
                parent = _project;
            }

            // Marking dirty through the parent chain makes upgraded data count as unsaved.
            if (loadedVersion != version) //resource was upgraded
            {
                SetDirty();
                mAdapter?.PostUpgrade();
            }

            SetIChangeableOwners();
        }

        /// <summary>
        /// Does the same work as PostDeserialise for imported data, but recurses into the
        /// sub-resources of containers. It then drops references that are in the same file or in
        /// another project.
        /// </summary>
        public virtual void PostImport(GMProject _project)
        {
            project = _project;

            mAdapter?.PostImport(_project);

            if ((this is IResourceContainer container) && container.ContainsSubResources())
            {
                ResourceList<ResourceBase> resources =
                    container.GetResources(ContainerSorting.None, false);
                foreach (ResourceBase subRes in resources)
                {
                    subRes.PostImport(_project);
                }
            }

            RemoveBadReferences();
        }

        /// <summary>
        /// Hook for subclasses to set the owners of nested IChangeable members; it is empty here.
        /// </summary>
        protected virtual void SetIChangeableOwners() { }

        /// <summary>
        /// These DataContract callbacks toggle isSerialising and isDeserialising, whose setters
        /// move State and raise a change that does not mark the resource dirty.
        /// </summary>
        [OnSerializing]
        private void OnSerialising(StreamingContext context)
        {
            isSerialising = true; //i.e. true
        }

        [OnSerialized]
        private void OnSerialised(StreamingContext context)
        {
            isSerialising = false; //i.e. false
        }

        [OnDeserializing]
        private void OnDeserialising(StreamingContext context)
        {
            isDeserialising = true; //i.e. true
        }

        [OnDeserialized]
        private void OnDeserialised(StreamingContext context)
        {
            isDeserialising = false; //i.e. false
        }

        /// <summary>
        /// Moves the child's bookkeeping from the old parent to the new one. It stops mirroring the
        /// old parent's serialisation flags and drops its reference there, then watches the new
        /// parent's flags and adds a reference to it. This runs only when Active and only when the
        /// parent really changed.
        /// </summary>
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
                _oldParent.StopWatchingForChange(OnParentSerialisationChange, "isSerialising");
                _oldParent.StopWatchingForChange(OnParentSerialisationChange, "isDeserialising");
                _oldParent.RemoveReference(this);
            }

            if (parent != null)
            {
                parent.StartWatchingForChange(OnParentSerialisationChange, "isSerialising");
                parent.StartWatchingForChange(OnParentSerialisationChange, "isDeserialising");
                // AddReference refuses this when the child shares the parent's hosted file, so in
                // that case only the watches are set up.
                parent.AddReference(this);
            }
        }

        /// <summary>
        /// Mirrors the parent's serialisation phase. When the parent raises isDeserialising or
        /// isSerialising, this resource sets its own flag from the parent's State, entering the
        /// phase with the parent and leaving when it leaves. Changes from other senders are
        /// ignored.
        /// </summary>
        private void OnParentSerialisationChange(object _sender, string _property)
        {
            if (parent == _sender)
            {
                switch (_property)
                {
                    case "isDeserialising":
                        isDeserialising = ResourceState.Deserialising == parent.State;
                        break;
                    case "isSerialising":
                        isSerialising = ResourceState.Serialising == parent.State;
                        break;

                    default:
                        return;
                }
            }
        }

        public virtual string Serialise() => JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);

        /// <summary>
        /// Returns a new object built from the JSON rather than filling this one; Populate does the
        /// filling.
        /// </summary>
        public virtual object Deserialise(string _object) => JsonConvert.DeserializeObject<ResourceBase>(_object, JSONSerialiseInfo.DefaultSettings);

        /// <summary>
        /// Populates an existing ResourceBase object with serialised JSON data
        /// </summary>
        /// <param name="_object">The serialised JSON data to populate the object with</param>
        /// <returns>Returns true if population was successful.</returns>
        public virtual bool Populate(string _object)
        {
            try
            {
                StreamingContext oldcontext = JSONSerialiseInfo.DefaultSettings.Context;
                
                // Converters can read this resource from the context while populating. The old
                // context is put back in finally, and any failure is shown to the user and returns
                // false.
                JSONSerialiseInfo.DefaultSettings.Context = new StreamingContext( StreamingContextStates.Other, this );
                try
                {
                    JsonConvert.PopulateObject( _object, this, JSONSerialiseInfo.DefaultSettings );
                }
                finally
                {
                    JSONSerialiseInfo.DefaultSettings.Context = oldcontext;
                }
                
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);

                return false;
            }
        }

        /// <summary>
        /// Parses the text and writes it again with the shared settings.
        /// </summary>
        public virtual string Upgrade(string _object) => JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);

        /// <summary>
        /// Uses exact string comparison, so any difference in formatting or property order fails.
        /// </summary>
        public virtual bool Verify(string _object) => Serialise() == _object;

        /// <summary>
        /// Copies the resource by a JSON round trip through a dictionary; the copy has no parent,
        /// project or name and starts as Created. Links inside are resolved between PreparePatchup
        /// and PatchReferences. With _deferPostDuplicate set, PostDuplicate is left for the caller
        /// to run.
        /// </summary>
        public virtual ResourceBase Duplicate(bool _deferPostDuplicate = false)
        {
            Dictionary<string, object> dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>( JsonConvert.SerializeObject( this, JSONSerialiseInfo.DefaultSettings ) );

            // These entries are overwritten or added, so the copy does not take over the source's
            // place in the tree or its name.
            dictionary["parent"]  = null;
            dictionary["project"] = null;
            dictionary["name"]    = null;
            dictionary["State"]   = ResourceState.Created.ToString();

            string newObject = JsonConvert.SerializeObject( dictionary, JSONSerialiseInfo.DefaultSettings );
            
            ProjectInfo.Current?.PreparePatchup();
            
            // Deserialising inside the patch-up bracket lets resource links in the JSON be matched
            // to existing resources.
            ResourceBase newRecord = JsonConvert.DeserializeObject<ResourceBase>(newObject, JSONSerialiseInfo.DefaultSettings);
            
            ProjectInfo.Current?.PatchReferences();

            // now it's had our non-serialise values set, we can make amendments
            // that might persist - things that dont want to be deserialised
            if (_deferPostDuplicate == false)
            {
                newRecord.PostDuplicate(this);
            }

            return newRecord;
        }

        public virtual void PostDuplicate(ResourceBase _from)
        {
            mAdapter?.PostDuplicate(_from);
        }

        /// <summary>
        /// Moves the resource folder from _current to _newName by copy and delete through a .new
        /// staging folder, then renames the inner .yy file the same way. With the base
        /// GetDirectory, renaming spr_a to spr_b goes spr_a to spr_b.new to spr_b, then
        /// spr_b/spr_a.yy to spr_b/spr_b.new to spr_b/spr_b.yy. It returns false only for blank
        /// names or a failed folder copy.
        /// </summary>
        protected virtual bool RenameResourceDirectory(string _current, string _newName)
        {
            if (string.IsNullOrWhiteSpace(_current) || string.IsNullOrWhiteSpace(_newName))
            {
                return false;
            }

            string projectPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));

            // current resource directory
            string currentPath = FileIO.PathCombine(projectPath, GetDirectory(_current));

            // new temporary directory
            string tempPath = FileIO.PathCombine(projectPath, GetDirectory(_newName + ".new"));

            // renamed directory
            string newPath = FileIO.PathCombine(projectPath, GetDirectory(_newName));

            // sprite arrangement paths, need to be renamed
            string currentSprite = FileIO.PathCombine(newPath, _current + ".yy");
            string tempSprite = FileIO.PathCombine(newPath, _newName + ".new");
            string newSprite = FileIO.PathCombine(newPath, _newName + ".yy");

            // rename and move around resource folders in disc if all of the above apply (as well as the resource file within) 
            if (FileIO.CheckFolderExists(currentPath))
            {
                // Each step copies before deleting, so a source is removed only after its copy
                // succeeded.
                if (FileIO.CopyFolder(currentPath, tempPath))
                {
                    FileIO.DeleteFolder(currentPath);
                    if (FileIO.CopyFolder(tempPath, newPath))
                    {
                        FileIO.DeleteFolder(tempPath);

                        // if we renamed resource which hosts a sprite arrangement file (.yy file of the same filename)
                        if (newSprite != currentSprite && FileIO.CheckFileExists(currentSprite))
                        {
                            if (FileIO.CopyFile(currentSprite, tempSprite))
                            {
                                FileIO.DeleteFile(currentSprite);
                                if (FileIO.CopyFile(tempSprite, newSprite))
                                {
                                    FileIO.DeleteFile(tempSprite);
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
        /// Renames one file inside the folder for _resName through a .new staging file. Blank names
        /// give false, a missing file gives true with nothing done, and a failed copy gives false.
        /// </summary>
        public virtual bool RenameResourceFile(string _resName, string _current, string _newName)
        {
            if (string.IsNullOrWhiteSpace(_current) || string.IsNullOrWhiteSpace(_newName))
            {
                return false;
            }

            string projectPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            string currentFile = FileIO.PathCombine( projectPath, GetDirectory( _resName ), _current );
            string tempFile = FileIO.PathCombine(projectPath, GetDirectory(_resName), _current + ".new");
            string newFile = FileIO.PathCombine(projectPath, GetDirectory(_resName), _newName);

            // rename and move around (project) resource file on disk 
            if (FileIO.CheckFileExists( currentFile ))
            {
                if (FileIO.CopyFile(currentFile, tempFile))
                {
                    FileIO.DeleteFile(currentFile);
                    if (FileIO.CopyFile(tempFile, newFile))
                    {
                        FileIO.DeleteFile(tempFile);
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
        /// Validates a rename and applies it on disk and in the project's lookup, in that order,
        /// before the name setter stores the new name. For inactive resources, or when the project
        /// is null or read-only, it returns true and nothing outside the field changes.
        /// </summary>
        protected virtual bool Rename(string _newName)
        {
            bool processSuccess = true;

            // modifying the disk directly does potentially nasty event chains
            // so we need to do this in exactly the correct order
            if (IsActive == true)
            {
                if ( project?.isReadOnly == false )
                {
                    // bail if same name
                    if ( _newName == name )
                    {
                        return false;
                    }

                    // bail if invalid name
                    if ( name != null && ( ( SerialiseInfo.GetMetaData( GetType().Name ) as ResourceMetaData )?.nameValidator?.Invoke( this, _newName, true ) == false ) )
                    {
                        // A rejected name leaves processSuccess false, so the lookup, dependants
                        // and save are skipped and the setter keeps the old name. The validator is
                        // asked only when name is not null.
                        processSuccess = false;
                    }
                    else
                    {
                        // rename and move directory - e.g. for sprites for example
                        if ( HasOwnDirectory() && !string.IsNullOrWhiteSpace( name ) && RenameResourceDirectory( name, _newName ) == false )
                        {
                            return false;
                        }

                        // Runs while name still holds the old value, so the lookup sees both the
                        // old and the new name.
                        project?.UpdateResourceNameLookup( this, name, _newName );
                    }

                    if ( processSuccess == true )
                    {
                        // Resources that use this one are marked dirty, along with their
                        // ancestors, so they are written out again after the rename.
                        foreach (ResourceBase reference in references)
                        {
                            reference.SetDirty();
                        }

                        FileIO.RequestProjectSave(null);
                    }
                }
            }

            return processSuccess;
        }

        /// <summary>
        /// Typed copy that clears no fields, unlike Duplicate. It runs PostDeserialise with this
        /// resource's project instead of taking the PostDuplicate path.
        /// </summary>
        public T Duplicate<T>() where T : ResourceBase
        {
            T ret = JsonConvert.DeserializeObject<T>( JsonConvert.SerializeObject( this, JSONSerialiseInfo.DefaultSettings ), JSONSerialiseInfo.DefaultSettings );

            ret.PostDeserialise(project);

            return ret;
        }

        #region State clearing

        /// <summary>
        /// These write-only flags are driven by the serialisation callbacks and the parent mirror.
        /// When deserialisation ends outside loading, State becomes Active if a project is set and
        /// Created otherwise. The change is raised without marking dirty, so watching children can
        /// follow.
        /// </summary>
        protected bool isDeserialising { set
        {
            if (value ==  true)
            {
                // We are in a deserialisation state version of what we may end up being when fully deserialised
                State = ResourceState.Deserialising;
            }
            else
            {
                if ( ProjectInfo.IsLoading == true )
                {
                    // We need to remain in the created state, as the owner resources are not yet deserialised
                    State = ResourceState.Created;
                }
                else
                {
                    State = ( project != null ) ? ResourceState.Active : ResourceState.Created;
                }
            }

            Throw_Change( "isDeserialising", this, false );
        } }

        protected bool isSerialising { set
        {
            if (value == true)
            {
                State = ResourceState.Serialising;
            }
            else
            {
                State = ( project != null ) ? ResourceState.Active : ResourceState.Created;
            }

            Throw_Change( "isSerialising", this, false );
        } }

        // this is not serialised
        [InspectableIgnore]
				public bool isDirty { get; internal set; } = true;

        /// <summary>
        /// A resource counts as modified while a refresh is pending or while its file has gone from
        /// disk.
        /// </summary>
        [InspectableIgnore]
        public bool isModified => ( needsRefresh == true || hasDisappearedFromDisk == true );

        [InspectableIgnore]
        public bool needsRefresh
        {
            get => mNeedsRefresh;
						internal set
            {
                // A subclass can opt out through isInterestedInModifications, and assignments are
                // then ignored entirely. Setting true notifies the resource and its project, only
                // once when the resource is the project; setting false empties modifiedFiles.
                if (!isInterestedInModifications())
                {
                    return;
                }

                mNeedsRefresh = value;

                if (value == true) //only true when a refresh is pending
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

        protected virtual bool isInterestedInModifications() => true;

        [InspectableIgnore]
        public bool hasDisappearedFromDisk
        {
            get => mHasDisappearedFromDisk;
            internal set
            {
                // Follows the same pattern as needsRefresh, gated by isInterestedInDeletions. Here
                // the project is notified without checking whether it is the resource itself.
                if (!isInterestedInDeletions())
                {
                    return;
                }

                mHasDisappearedFromDisk = value;

                if (value == true) //only true when a refresh is pending
                {
                    OnPendingRefresh?.Invoke(this);
                    project?.OnPendingRefresh?.Invoke(this);
                }
                else // false when no refresh is expected, and/or we don't care, or we will be deleted
                {
                    modifiedFiles.Clear();
                }
            }
        }

        protected virtual bool isInterestedInDeletions() => true;

        /// <summary>
        /// Marks this resource and every ancestor dirty.
        /// </summary>
        internal void SetDirty()
        {
            isDirty = true;
            ResourceBase bob = parent;
            bob?.SetDirty();
        }

        /// <summary>
        /// Clears only this resource; its ancestors keep their flags.
        /// </summary>
        internal virtual void ClearDirty() => isDirty = false;

        public event DeleteEventCallback  OnDestroyed;
        public event DeleteEventCallback  OnDisposed;
        /// <summary>
        /// HookIdRefDeleteCallback subscribes here so that resources linking to this one clear
        /// their property when it is deleted.
        /// </summary>
        public event DeleteEventCallback  OnDeleted;
        public event RestoreEventCallback OnRestored;
        public event RefreshEventCallback OnRefreshed;
        public event RefreshPendingCallback OnPendingRefresh;

        #endregion

        #region Refresh
        /// <summary>
        /// Reloads from disk only when the hosted file appears in modifiedFiles, reading the
        /// changes into this same object and running PostDeserialise again with the previous
        /// project. Listeners are then told through a wildcard change, the adapter refresh and
        /// OnRefreshed on the resource and its project. needsRefresh is cleared last, which also
        /// empties modifiedFiles.
        /// </summary>
        public virtual void Refresh()
        {
            string projectPath = "";

            // The project folder comes from the owning project, or from the resource itself when
            // it is the project.
            if (project != null)
            {
                projectPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
            }
            else
            {
                if (this is GMProject projResource)
                {
                    projectPath = FileIO.FolderName(ProjectInfo.GetProjectPath(projResource));
                }
            }

            string hostedFilePath = GetHostedFilePath();

            if ( modifiedFiles.Contains( hostedFilePath, StringComparer.OrdinalIgnoreCase ) == true )
            {
				// store this temporarily, as we need to update it again now on the deserialised resources
				GMProject prev = project;

				ProjectInfo.Current?.PreparePatchup();
                // Reads the resource's own path, joined to the project folder, into this object
                // inside the patch-up bracket so that links resolve.
                DeserialiseInto(FileIO.PathCombine(projectPath, path), this);
                ProjectInfo.Current?.PatchReferences();

				// restore creation state
				PostDeserialise( prev );
            }

            // The wildcard change tells watchers to re-read everything, without marking dirty.
            Throw_Change(Changeable.Wildcard, null, false);

            // forces refresh of adapter (sprites), even if this.modifiedFiles is empty
            adapter<ResourceAdapter>()?.Refresh();

            Throw_Refresh(this);
            project?.Throw_Refresh(this);

            needsRefresh = false;
        }

        protected void Throw_Refresh(ResourceBase _sender) => OnRefreshed?.Invoke(_sender);

        /// <summary>
        /// Registers the callback in WatchedProperties; Throw_Change runs it.
        /// </summary>
        public void StartWatchingForChange( ChangedEventCallback _callback, string _property = null ) => Changeable.StartWatchingForChangeIn( WatchedProperties, _callback, _property );
        public void StopWatchingForChange( ChangedEventCallback _callback, string _property = null ) => Changeable.StopWatchingForChangeIn( WatchedProperties, _callback, _property );
        #endregion

        #region Events
        public virtual void Throw_Delete() => OnDeleted?.Invoke( this );
        protected virtual void Throw_Dispose() => OnDisposed?.Invoke( this );
        protected virtual void Throw_Destroy() => OnDestroyed?.Invoke( this );
        protected virtual void Throw_Restore( object _userdata = null ) => OnRestored?.Invoke( this, _userdata );

        /// <summary>
        /// CallerMemberName supplies the setter's property name. The true argument asks the shared
        /// helper to mark dirty, and the NoDirty variant passes false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool SetValueAndThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null) => Changeable.SetValueAndThrowChangeIn( _value, ref _toSet, this, _property, true );

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetValueAndThrowChangeNoDirty<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null) => Changeable.SetValueAndThrowChangeIn( _value, ref _toSet, this, _property, false );

        /// <summary>
        /// Moves a change watch from the old referenced resource to the new one. It runs only when
        /// Active or Destroyed and not converting; a Destroyed resource only stops watching and
        /// starts no new watch.
        /// </summary>
        protected void SetReferencedResourceListener(ResourceBase oldRes, ResourceBase newRes, ChangedEventCallback _callback, string _watchedProp = null)
        {
            if (ResourceState.Active == State || ResourceState.Destroyed == State)
            {
                if (ProjectInfo.Converting == false)
                {
                    if (oldRes != newRes)
                    {
                        oldRes?.StopWatchingForChange(_callback, _watchedProp);

                        if (newRes != null && ResourceState.Active == State)
                        {
                            // do not create a watch list item on a new resource unless we are active
                            newRes.StartWatchingForChange(_callback, _watchedProp);
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetValueAndAlwaysThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null) => Changeable.SetValueAndAlwaysThrowChangeIn( _value, ref _toSet, this, _property, true );

        /// <summary>
        /// Stores a value for the project's current config. When that config is empty or is this
        /// resource's own base config, the field itself is set, with undo and a change, only if the
        /// value differs. Otherwise the value is kept as text in ConfigValues unless a parent
        /// config already holds the same text. Example: with Windows under Desktop under the top
        /// config, editing under Windows a value that Desktop already stores as "5" stores nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetConfigValueAndThrowChange<T>(T _value, ref T _toSet, bool _relativePath = false, [CallerMemberName] string _property = null)
        {
            string configName = project?.config;

            if (configName == null || configName == config || string.Empty == configName)
            {
                // Null-safe inequality: a change from null to a value, or any value that does not
                // Equals the current one.
                if ((_toSet == null && _value != null) || (_toSet != null  && !_toSet.Equals( _value )))
                {
                    StoreUndoCommand(PropertyUndoCommand<T>.Create( _toSet, _value, this, _property ));

                    _toSet = _value;
                    Throw_Change( _property );
                }

                return;
            }
            
            // set in config values 
            if (ConfigValues == null)
            {
                ConfigValues = new Dictionary<string, Dictionary<string, string>>();
            }
            
            // A config with no overrides yet gets a fresh map. It is put into ConfigValues only at
            // the end, so an early return leaves no empty entry.
            if (ConfigValues.TryGetValue(configName, out Dictionary<string, string> values) == false)
            {
                values = new Dictionary<string, string>();
            }

            // strip the leading and trailing quote characters from serialised strings
            string serialised = JsonConvert.SerializeObject(_value, new ResourceLinkConverter());

            // Strings serialise with surrounding quotes, so hello becomes "hello"; only the outer
            // pair is removed, and the stored text is hello.
            if ((serialised.Length >= 2) && serialised.StartsWith("\"") && serialised.EndsWith("\""))
            {
                serialised = serialised.Substring(1, serialised.Length - 2);
            }

            // Inheritance is checked only when this config has no override of its own for the
            // property; an existing override of its own is always replaced.
            if (!values.ContainsKey(_property))
            {
                // default the value to the global value if nothing's being set
                while (configName != project?.configs?.name)
                {
                    // The first config holding the property, starting with the current one and
                    // going up, decides. An equal value makes the override redundant, unless
                    // _relativePath asks for it to be stored anyway. Reaching the top config ends
                    // the search with nothing found.
                    if (ConfigValues.TryGetValue(configName, out Dictionary<string, string> configInheritedValues) &&
                        configInheritedValues.TryGetValue(_property, out string configInheritedVal))
                    {
                        serialised = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('\"');
                        if (configInheritedVal == serialised && !_relativePath)
                        {
                            return;
                        }

                        break;
                    }
                    configName = project?.GetConfigParent(configName);
                }
            }

            if (string.IsNullOrWhiteSpace(serialised))
            {
                serialised = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('\"');
            }

            // The undo command records the plain field value as the old value, together with the
            // new value and the property name.
            StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));

            values[_property] = serialised;

            // The key is read again from the project because the inheritance loop may have moved
            // configName up to an ancestor.
            ConfigValues[project?.config] = values;
            Throw_Change( _property );
        }

        /// <summary>
        /// Works like SetConfigValueAndThrowChange without the _relativePath option. On the base
        /// config it sets the field, records undo and raises a change even when the value is
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void SetConfigValueAndAlwaysThrowChange<T>(T _value, ref T _toSet, [CallerMemberName] string _property = null)
        {
            string configName = project?.config;

            if (configName == null || configName == config || string.Empty == configName)
            {
                StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));

                _toSet = _value;
                Throw_Change( _property );

                return;
            }

            // set in config values 
            if (ConfigValues == null)
            {
                ConfigValues = new Dictionary<string, Dictionary<string, string>>();
            }
            
            if (ConfigValues.TryGetValue(configName, out Dictionary<string, string> values) == false)
            {
                values = new Dictionary<string, string>();
            }

            // strip the leading and trailing quote characters from serialised strings
            string serialised = JsonConvert.SerializeObject(_value, new ResourceLinkConverter());

            if ((serialised.Length >= 2) && serialised.StartsWith("\"") && serialised.EndsWith("\""))
            {
                serialised = serialised.Substring(1, serialised.Length - 2);
            }

            if (!values.ContainsKey(_property))
            {
                // default the value to the global value if nothing's being set
                while (configName != project.configs.name)
                {
                    if (ConfigValues.TryGetValue(configName, out Dictionary<string, string> configInheritedValues) &&
                        configInheritedValues.TryGetValue(_property, out string configInheritedVal))
                    {
                        serialised = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('\"');
                        if (configInheritedVal == serialised)
                        {
                            return;
                        }

                        break;
                    }
                    configName = project.GetConfigParent(configName);
                }
            }

            if (string.IsNullOrWhiteSpace(serialised))
            {
                serialised = JsonConvert.SerializeObject(_value, new ResourceLinkConverter()).Trim('\"');
            }

            StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, this, _property));

            values[_property] = serialised;

            ConfigValues[project?.config] = values;
            Throw_Change( _property );
        }

        /// <summary>
        /// Reads a property for the project's current config. The plain field value is returned
        /// when there are no overrides, when the resource is not Active, or when the current config
        /// is empty or is the resource's base config. Otherwise the nearest config, from the
        /// current one up towards the top, that stores the property wins, and its text is parsed to
        /// T; if none stores it, the field value is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected T GetConfigValue<T>(T _value, [CallerMemberName] string _property = null)
        {
            if (ConfigValues != null && ResourceState.Active == State)
            {
                string configName = project?.config;
                if (configName == config || string.Empty == configName)
                {
                    // current config returns the global value
                    return _value;
                }

                // If the current config has no map at all, this jumps to the closest ancestor that
                // has one, and the search below continues up from there.
                if (ConfigValues.TryGetValue(configName, out Dictionary<string, string> values) == false)
                {
                    // if the value doesn't exist here, go fish
                    while (configName != project.configs.name)
                    {
                        if (ConfigValues.TryGetValue(configName, out values))
                        {
                            break;
                        }

                        configName = project.GetConfigParent(configName);
                    }
                }

                if (values != null && values.TryGetValue(_property, out string stored)) // property might not be there, just to keep things in sync
                {
                    return ParseConfigValue<T>(stored, _property);
                }

                // otherwise keep looking through the parent configs
                while (configName != project.configs.name)
                {
                    // Walks the remaining ancestors, rechecking the starting config once. The top
                    // config is never read from ConfigValues, because its value is the field.
                    if (ConfigValues.TryGetValue(configName, out values) && values.TryGetValue(_property, out stored))
                    {
                        return ParseConfigValue<T>(stored, _property);
                    }

                    configName = project.GetConfigParent(configName);
                }
            }

            return _value;
        }

        /// <summary>
        /// Resource-typed values are stored as a link object with name and path and are resolved
        /// through the project; an empty object or a missing part gives null. Other types are
        /// wrapped as a JSON string property and converted by Newtonsoft: stored 12 for an int
        /// property named speed becomes {"speed" : "12"} and yields 12.
        /// </summary>
        private T ParseConfigValue<T>(string _stored, string _property)
        {
            if (typeof(T).IsAssignableTo(typeof(ResourceBase)))
            {
                JToken resourceLink = JToken.Parse(_stored);
                
                if (resourceLink.HasValues == false)
                {
                    return default(T);
                }

                string name = resourceLink.Value<string>("name");
                string path = resourceLink.Value<string>("path");
                if (string.IsNullOrWhiteSpace(name) == false && string.IsNullOrWhiteSpace( path ) == false)
                {
                    return (T)(object)project.ResolveResourceLink(new ResourceLinkTarget{ name = name, path = path });    
                }

                return default(T);
            }

            return JToken.Parse("{\"" + _property + "\" : \"" + _stored +"\"}").Value<T>(_property);
        }

        /// <summary>
        /// Drops the overrides of a deleted config and marks dirty directly, without a change
        /// event; it returns whether anything was removed.
        /// </summary>
        internal virtual bool ConfigDeleted(string _configName)
        {
            bool res = false;

            if (ConfigValues != null && ConfigValues.TryGetValue(_configName, out Dictionary<string, string> configValues))
            {
                ConfigValues.Remove( _configName );

                isDirty = true;
                res = true;
            }


            return res;
        }

        /// <summary>
        /// Moves the overrides from the old config name to the new one, replacing any map already
        /// stored under the new name.
        /// </summary>
        internal virtual bool ConfigRenamed(string _oldName, string _newName)
        {
            bool res = false;

            if (ConfigValues != null && ConfigValues.TryGetValue(_oldName, out Dictionary<string, string> configValues))
            {
                ConfigValues.Remove( _oldName );
                ConfigValues[_newName] = configValues;

                isDirty = true;
                res = true;
            }


            return res;
        }

        /// <summary>
        /// Returns the value unchanged; property getters route through it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected T GetValue<T>(T _value, [CallerMemberName] string _property = null) => _value;

        /// <summary>
        /// Raises a property change. Nothing happens while events are suppressed. Otherwise the
        /// resource is optionally marked dirty, its watchers run, and the same change is raised
        /// again on the owner, so each ancestor sees its descendants' changes with the original
        /// object as sender.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (EventsSuppressed)
            {
                return;
            }

            if (_setDirty)
            {
                isDirty = true;
            }

            if (_object == null)
            {
                _object = this;
            }

            Changeable.ThrowChangeIn( WatchedProperties, _property, _object );

            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        public bool EventsSuppressed
        {
            // Events are forced off while Created, Deserialising, Serialising or Destroyed, during
            // project loading or conversion, and while the project is saving; only outside all of
            // these does the manual flag decide. Setting true therefore silences an Active
            // resource, but setting false cannot enable events in those states.
            get => ( ( ResourceState.Created != State    && 
                       ResourceState.Deserialising != State && 
                       ResourceState.Serialising != State && 
                       ResourceState.Destroyed != State    &&
                       !ProjectInfo.IsLoading == true &&
                       !ProjectInfo.Converting == true) && 
                      (project == null || project.isSaving == false ) ) ? mSuppress :
                    true;
            set => mSuppress = value;
        }

        public bool UndoSuppressed { get; set; }

        #endregion

        #region Inherrited Resource
        // property name -> delete callback hooked on the resource that property references,
        // so the property is cleared when the referenced resource is deleted
        private readonly Dictionary<string, DeleteEventCallback> IdRefProperties = new Dictionary<string, DeleteEventCallback>();

		/// <summary>
		/// Keeps at most one OnDeleted callback per property. The callback stored for the property
		/// is removed from the old target, then a new one is hooked on the new target unless that
		/// target lives in this resource's own file. When resCurr is null, as in PostDeserialise,
		/// nothing is unhooked.
		/// </summary>
		void HookIdRefDeleteCallback( ResourceBase resCurr, ResourceBase resNew, string _propertyName )
		{
			DeleteEventCallback fnCallback;

			if ( resCurr != null )
			{
				if ( IdRefProperties.TryGetValue( _propertyName, out fnCallback ) == true )
				{
					// get rid of any references assigned for this value.
					resCurr.OnDeleted -= fnCallback;
					IdRefProperties.Remove( _propertyName );
				}
			}

			if ( resNew != null && resNew.GetHostedFilePath() != this.GetHostedFilePath() )
			{
				// When the target is deleted, this clears the property through its setter by
				// reflection; a missing property is skipped.
				fnCallback = ( object _res ) => { GetType()?.GetProperty( _propertyName )?.SetValue( this, null ); }; // clear this value

				resNew.OnDeleted += fnCallback;
				IdRefProperties[ _propertyName ] = fnCallback;
			}
		}

		/// <summary>
		/// Does the reference bookkeeping for a resource-typed property before the field is
		/// assigned, and returns false when the same instance is set again so the caller skips the
		/// change. The old target loses this resource from its references and the old link entry is
		/// removed. While Active, the new target gets the reference and the delete hook is moved. A
		/// new link entry is recorded during loading or when the target is in another file.
		/// </summary>
		private bool UpdateResourceReferenceInternal<T>( T _value, ref T _toSet, string _propertyName ) where T : ResourceBase
		{
			if ( object.ReferenceEquals( _toSet, _value ) == true )
			{
				return false;
			}

			// remove old reference
			( _toSet as ResourceBase )?.RemoveReference( this );

			T	  prevValue = _toSet;
			// Matches both the target and the property, so another property pointing at the same
			// resource keeps its entry.
			int fndNdx      = this.m_refPatchList?.FindIndex( ( SIdRefProp _idProp ) => _idProp.resource == prevValue && _idProp.propertyName == _propertyName ) ?? -1;

			// we need to unhook the last reference for patching (during load, it was the load value, otherwise it is the last value)
			// ( we do not want to patch any references to the original value at any time )
			if ( fndNdx >= 0 )
			{
				this.m_refPatchList.RemoveAt( fndNdx );
			}

			// Outside Active, for example while deserialising, only link entries are kept;
			// PostDeserialise adds the references and hooks later from m_refPatchList.
			if ( this.State == ResourceState.Active )
			{
				// add new reference
				( _value as ResourceBase )?.AddReference( this );

				ResourceBase prevRes = ( _toSet as ResourceBase );
				ResourceBase newRes  = ( _value  as ResourceBase );

				this.HookIdRefDeleteCallback( prevRes, newRes, _propertyName );
            }

            // Null targets are recorded only while loading.
            if (ProjectInfo.IsLoading || (_value != null && GetHostedFilePath() != _value.GetHostedFilePath()))
            {
				m_refPatchList.Add(new SIdRefProp(_value, _propertyName));
			}

			return true;
		}

		/// <summary>
		/// Entry point for resource-typed property setters: the bookkeeping runs first, then the
		/// normal assignment and change event.
		/// </summary>
		internal void UpdateResourceReference<T>( T _value, ref T _toSet, [CallerMemberName] string _property = null ) where T : ResourceBase
		{
			if ( UpdateResourceReferenceInternal<T>( _value, ref _toSet, _property ) )
			{
				SetValueAndThrowChange( _value, ref _toSet, _property );
			}
		}

		/// <summary>
		/// Config-aware variant that only stores a config override or field value, with none of the
		/// reference, link or delete-hook bookkeeping.
		/// </summary>
		protected void UpdateConfigResourceReference<T>( T _value, ref T _toSet, [CallerMemberName] string _property = null ) where T : ResourceBase
		{
			SetConfigValueAndThrowChange( _value, ref _toSet, false, _property );
        }

		#endregion

		#region Serialisation
		/// <summary>
		/// The order matters. The adapter sees the resource before anything is removed, and State
		/// becomes Destroyed so later setters raise no events. Links are then saved and their
		/// properties nulled, listeners hear OnDeleted, and finally the resource folder is removed
		/// from disk.
		/// </summary>
		public virtual void Delete()
		{
			this.adapter<ResourceAdapter>()?.PreDelete();

			State = ResourceState.Destroyed;
            
            project?.RemoveResourceNameLookup( this );

            // null out the id reference properties, keeping them so a restore can put them back
            if ( m_refPatchList.Any() == true )
            {
                // Iterates a copy, because nulling a property through its setter can remove the
                // entry from m_refPatchList.
                foreach ( SIdRefProp idProp in m_refPatchList.ToList<SIdRefProp>() )
                {
                    mRestorableIds.Add( idProp );

                    PropertyInfo info = GetType().GetProperty( idProp.propertyName );

                    if ( info != null )
                    {
                        info.SetValue( this, null );
                    }
                }
            }

            this.adapter<ResourceAdapter>()?.Deleted();
            
            Throw_Delete();

            // The project itself skips the folder removal. For other resources, removal happens
            // only when the folder exists and the combined path is not the project folder itself.
            if ((this is GMProject) == false)
			{
				// want to kind of get rid of anything that lived off a resource when doing this
				if (project?.isReadOnly == false && HasOwnDirectory() == true)
				{
					string projectPath = FileIO.FolderName(ProjectInfo.GetProjectPath(project));
					string currentPath = FileIO.PathCombine( projectPath, GetDirectory() );

                    if ( FileIO.CheckFolderExists( currentPath ) == true && currentPath != projectPath )
                    {
                        bool ret = FileIO.DeleteFolder( currentPath );

                        MessageIO.ShowDebugInfo( "deleted resource folder: " + currentPath + " :" + ret.ToString() );
                    }

                    // and save the project
                    FileIO.RequestProjectSave( null );
				}
			}
		}

		/// <summary>
		/// Reverses Delete in memory. State returns to Active, or Created when there is no project,
		/// and the name lookup entry is added again. Saved links are then assigned again through
		/// their setters, and finally the adapter and the OnRestored listeners are told.
		/// </summary>
		public virtual void Restore()
		{
			State = ( project != null ) ? ResourceState.Active : ResourceState.Created;

            // put back the id reference properties that were nulled out on delete
            project?.AddResourceNameLookup( this, false );

            if ( mRestorableIds.Any() == true )
            {
                foreach ( SIdRefProp idProp in mRestorableIds.ToList<SIdRefProp>() )
                {
                    PropertyInfo info = GetType().GetProperty( idProp.propertyName );

                    if ( info != null )
                    {
                        info.SetValue( this, idProp.resource );
                    }
                }
            }

            mRestorableIds.Clear();
            
            // then notify the world we're restored
            this.adapter<ResourceAdapter>()?.Restored();
            Throw_Restore();
        }

        /// <summary>
        /// The base load does no I/O: it reports full progress and success at once, and only after
        /// those callbacks clears isDirty and needsRefresh.
        /// </summary>
        public virtual void Load( string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed )
        {
            _onUpdate?.Invoke( this, 1.0f );
            _onSuccess?.Invoke(this);

            isDirty = false;
            needsRefresh = false; //reset
        }

        /// <summary>
        /// The adapter writes first; then progress and success are reported, and isDirty and
        /// hasDisappearedFromDisk are reset.
        /// </summary>
        public virtual void Save( OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed )
        {
            mAdapter?.Save( _onUpdate );

            _onUpdate?.Invoke( this, 1.0f );
            _onSuccess?.Invoke(this);

            isDirty = false;
            hasDisappearedFromDisk = false; //reset
        }

        /// <summary>
        /// Reads a file and deserialises it into a new T. An empty or whitespace-only file gives
        /// null, and any read or parse failure calls Debugger.Break, logs the text and the error,
        /// and returns null.
        /// </summary>
        public static T Deserialise<T>(string _path) where T: ResourceBase
        {
            string serialised = "";

            try
            {
                serialised = FileIO.ReadTextFile(_path);

                // Ignore invalid gms2 files that are completely empty. GameMaker doesn't complain about them, so
                // we'll just silently ignore them too.
                return string.IsNullOrWhiteSpace( serialised ) ? default( T ) : JsonConvert.DeserializeObject<T>( serialised, JSONSerialiseInfo.DefaultSettings );
            }
            catch (Exception _exception)
            {
                System.Diagnostics.Debugger.Break();
                Console.WriteLine("Do not recognise this to load: " + serialised + _exception.Message + _exception.StackTrace + _exception.InnerException?.Message + _exception.InnerException?.StackTrace);

                return null;
            }
        }

        /// <summary>
        /// Populates an existing object from a file and returns it. An empty file leaves the object
        /// unchanged, and a failure returns null after Debugger.Break and a log line.
        /// </summary>
        public static T DeserialiseInto<T>(string _path, T _object) where T : ResourceBase
        {
            string serialised = "";

            try
            {
                serialised = FileIO.ReadTextFile(_path);

                StreamingContext orig = JSONSerialiseInfo.DefaultSettings.Context;

                // The settings are shared, so the target object is passed through the streaming
                // context for this one populate and then put back, even if populate throws.
                JSONSerialiseInfo.DefaultSettings.Context = new StreamingContext(StreamingContextStates.Other, _object);
                
                // Ignore invalid gms2 files that are completely empty. GameMaker doesn't complain about them, so
                // we'll just silently ignore them too.
                try
                {
                    if ( !string.IsNullOrWhiteSpace( serialised ) ) JsonConvert.PopulateObject( serialised, _object, JSONSerialiseInfo.DefaultSettings );
                }
                finally
                {
                    JSONSerialiseInfo.DefaultSettings.Context = orig;
                }

                return _object;
            }
            catch (Exception _exception)
            {
                System.Diagnostics.Debugger.Break();
                Console.WriteLine("Do not recognise this to load: " + serialised + _exception.Message);

                return null;
            }
        }

        /// <summary>
        /// Returns the file's top-level JSON object as a dictionary; an empty file, or a top-level
        /// array or plain value, gives null.
        /// </summary>
        public static Dictionary<string, object> DeserialiseToDictionary(string _path)
        {
            string serialised = "";

            try
            {
                serialised = FileIO.ReadTextFile(_path);
                object deserialised = null;
                
                // Ignore invalid gms2 files that are completely empty. GameMaker doesn't complain about them, so
                // we'll just silently ignore them too.
                if ( !string.IsNullOrWhiteSpace( serialised ) )
                {
                    deserialised = JsonConvert.DeserializeObject( serialised, JSONSerialiseInfo.DefaultSettings );
                }

                return ( deserialised as JObject )?.ToObject<Dictionary<string, object>>( );
            }
            catch (Exception _exception)
            {
                System.Diagnostics.Debugger.Break();
                Console.WriteLine("Error deserialising json: " + _path + _exception.Message + _exception.StackTrace + _exception.InnerException?.Message + _exception.InnerException?.StackTrace);

                return null;
            }
        }
        #endregion

        #region reference related functions
        public virtual void AddedToProject(GMProject _project)
        {
            mAdapter?.AddedToProject(_project);
        }

        /// <summary>
        /// Drops references from resources in this resource's own file or in a different project.
        /// The matches are copied first because RemoveReference changes the list.
        /// </summary>
        protected void RemoveBadReferences()
        {
            ResourceBase[] refClone = references.Where
            (
                _c => _c.GetHostedFilePath() == this.GetHostedFilePath() || _c.project != project
            ).ToArray();

            foreach (ResourceBase reference in refClone)
            {
                RemoveReference(reference);
            }
        }

        #endregion

        /// <summary>
        /// The base resource reports only its own path.
        /// </summary>
        public virtual List<string> GetAllFilePaths() => new List<string>{path};

        /// <summary>
        /// Forwards to the adapter; the base class does nothing else here.
        /// </summary>
        public virtual void Finalise()
        {
            mAdapter?.Finalise();
        }
    }
}
