/*
 * Holds the root of a project in memory: its resource lists, folders, audio and texture groups,
 * included files, emitters and options, with lookup tables by unique name and by exact runtime
 * type, a tree of room order nodes and a tree of build configs. AddResourceToStorage is the path
 * by which a resource enters the lists and lookups that FindResourceByName, GetResourcesByType and
 * StorageContains read, while AddResource and RemoveResource only change parent links. Loading and
 * saving are loops over ProjectLoadSaveState (Begin, Resources, Patchup, End, then Stopped). Load
 * reads each listed file on a background task into a bag the loop drains, patches recorded
 * cross-references, then runs PostDeserialise. Save runs on its own task, writes the project and
 * .resource_order files, then serialises dirty resources in parallel. ImportResources moves
 * resources in from another project, renaming clashes, recreating folders and patching references.
 */
using System;
using GMSCLibrary23;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Immutable;
using System.Collections.Concurrent;
using SolbeTec.ResourcesNOV23.FastSerialisation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Hjg.Pngcs;
using System.Xml;
using System.Diagnostics;

namespace SolbeTec.ResourcesNOV23
{
    /// <summary>
    /// Members marked DataMember make up the project file contents; the plain fields (storage,
    /// lookups, load and save state, watcher, undo stack) exist only in memory and are rebuilt on
    /// load.
    /// </summary>
    [DataContract]
    public class GMProject : ResourceBase, IResourceContainer
    {
        /// <summary>
        /// Pairs an ordinary resource with an order value; the resources list holds one of these
        /// per resource. order is refreshed from the resource's sortOrder just before the project
        /// file is written and copied back into sortOrder by CopyOrderToInnerSortOrder.
        /// </summary>
        [DataContract]
        [DebuggerDisplay("{DebugBrowserSummary,nq}")]
        public class ResourceWeight
        {
            /// <summary>
            /// Written and read through ResourceLinkConverter; the key "id" is the same one Upgrade
            /// builds when it wraps entries from pre-1.3 files.
            /// </summary>
            [DataMember]
            [JsonConverter(typeof(ResourceLinkConverter))]
            public ResourceBase id;
            /// <summary>
            /// Set from the resource's sortOrder by SaveProjectFileWithoutExceptionHandling before
            /// each project file write.
            /// </summary>
            public int order;

            /// <summary>
            /// AddResourceToStorage passes 0 here while loading and the next free index of the
            /// parent container for interactive adds.
            /// </summary>
            public ResourceWeight(ResourceBase _resource, int _weight)
            {
                this.id = _resource;
                this.order = _weight;
            }
            /// <summary>
            /// Gives the debugger a one-line view through the DebuggerDisplay attribute on the
            /// class, e.g. the resource summary followed by "order 3".
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            internal string DebugBrowserSummary => $"ResourceWeight {id?.DebugBrowserSummary} order {order}";
        }

        /// <summary>
        /// Steps of the load and save loops. Load and Save set Begin and each loop advances until
        /// it reaches Stopped; Save refuses to start unless the state is Stopped, and isSaving
        /// reads any other state as busy.
        /// </summary>
        private enum ProjectLoadSaveState
        {
            Begin,
            Resources,
            Patchup,
            End,
            Stopped
        }

        /// <summary>
        /// Signature of the per-resource writer SaveUpdate builds, so the same closure serves both
        /// the parallel batch and the sequential extension pass.
        /// </summary>
        private delegate void SaveResourceDelegate(ResourceBase _id);

        /// <summary>
        /// Folder under the project directory for included data files; SaveUpdate copies it from
        /// mSaveFrom, and GetResource maps the name "datafiles" to the project itself.
        /// </summary>
        public const string DataFilesDir = "datafiles";
        public const string DefaultConfigName = "Default";

        /// <summary>
        /// One generator shared by every instance; AddResourceToStorage draws the random insert
        /// position in the resources list from it.
        /// </summary>
        static Random mRand = new Random();

        #region Members

        #region Serialised Data

        /// <summary>
        /// One entry per ordinary resource; folders, groups, included files, emitters and options
        /// have their own lists and never get an entry here. The list order is the order SaveUpdate
        /// walks when choosing what to write.
        /// </summary>
        [DataMember]
        [UndoDisable]
        public ResourceList<ResourceWeight> resources = new ResourceList<ResourceWeight>();
        /// <summary>
        /// PostDeserialise sorts this by path and keeps one folder per path; AddResourceToStorage
        /// also rejects a second folder with an existing path.
        /// </summary>
        [DataMember]
        public ResourceList<GMFolder> Folders { get; set; } = new ResourceList<GMFolder>();
        /// <summary>
        /// AddResourceToStorage keeps group names unique in this list, rejecting a second group
        /// with a name already present.
        /// </summary>
        [DataMember]
        public ResourceList<GMAudioGroup> AudioGroups { get; set; } = new ResourceList<GMAudioGroup>();
        /// <summary>
        /// Same name rule as AudioGroups: a texture group whose name is already present is not
        /// added again.
        /// </summary>
        [DataMember]
        public ResourceList<GMTextureGroup> TextureGroups { get; set; } = new ResourceList<GMTextureGroup>();
        /// <summary>
        /// AddResourceToStorage keeps this sorted by fullFilePath after each add, with no duplicate
        /// check.
        /// </summary>
        [DataMember]
        public ResourceList<GMIncludedFile> IncludedFiles { get; set; } = new ResourceList<GMIncludedFile>();
        /// <summary>
        /// Stored in the file through a link-list converter, and rejected on add when an emitter of
        /// the same name is already present.
        /// </summary>
        [DataMember]
        [GMSCSymbolicLink(typeof(List<ResourceSymbolicLink>))]
        [JsonConverter(typeof(ResourceLinkListConverter<GMPSEmitter>))]
        public ResourceList<GMPSEmitter> LibraryEmitters { get; set; } = new ResourceList<GMPSEmitter>();

        /// <summary>
        /// Root of the config tree. The root's own name cannot be deleted or renamed, and lookups
        /// that find no parent fall back to it.
        /// </summary>
        private GMProjectConfig mConfigs = new GMProjectConfig();
        /// <summary>
        /// Starts Stopped so that the first Save is accepted; Load and Save each move it to Begin.
        /// </summary>
        private GMProject.ProjectLoadSaveState mLoadSaveState = ProjectLoadSaveState.Stopped;

        //Config
        public ResourceList<GMOptionsBase> Options = new ResourceList<GMOptionsBase>();

        /// <summary>
        /// Top-level room order nodes; group nodes hold further nodes in children, so rooms may be
        /// nested at any depth.
        /// </summary>
        private ResourceList<GMRoomOrderNode> mRoomOrderNodes = new ResourceList<GMRoomOrderNode>();
        eDefaultScriptType mDefaultScriptType;
        string mTemplateType;
        bool mIsEcma;
        private ResourceDictionary<string, string> mMetaData = new ResourceDictionary<string, string>();

        /// <summary>
        /// Replaced by each Save and cancelled when a save or load fails.
        /// </summary>
        private CancellationTokenSource mCancelTask;
        private Task mLoadSaveTask;
        /// <summary>
        /// Set by FullSave so that SaveUpdate writes the project file and every resource whether
        /// dirty or not; cleared in FullSave's callbacks.
        /// </summary>
        private bool mForceSave;
        /// <summary>
        /// Source project directory for a save that copies files; when non-empty SaveUpdate copies
        /// data files, .bat and .sh scripts and each resource's files from it. Reset to empty after
        /// a successful save.
        /// </summary>
        private string mSaveFrom = string.Empty;

        /// <summary>
        /// Relative paths whose files did not exist during load; cleared at the start of each load.
        /// </summary>
        public List<string> MissingResources = new List<string>();
        /// <summary>
        /// Relative paths whose files could not be read or parsed during load; cleared at the start
        /// of each load.
        /// </summary>
        public List<string> ErroredResources = new List<string>();
        public List<string> LostResources = new List<string>();

        /// <summary>
        /// When true, Save reports success without writing anything, and Rename skips moving the
        /// project file and requesting a save.
        /// </summary>
        public bool isReadOnly
        {
            get;
            set;
        }
        /// <summary>
        /// Json.NET's ShouldSerialize naming convention keeps isDnDProject out of written JSON,
        /// while the DataMember still lets older files set it on read.
        /// </summary>
        public bool ShouldSerializeisDnDProject() => false;
        /// <summary>
        /// A view over defaultScriptType: true reads and writes GMLVisual, and setting false writes
        /// GML regardless of any other type held before.
        /// </summary>
        [DataMember]
        public bool isDnDProject
        {
            get { return defaultScriptType == eDefaultScriptType.GMLVisual; }
            set { mDefaultScriptType = value ? eDefaultScriptType.GMLVisual : eDefaultScriptType.GML; }
        }
        /// <summary>
        /// Reads through GetValue and writes through SetValueAndThrowChange, the base class pattern
        /// the other serialised properties here also use.
        /// </summary>
        [DataMember]
        public eDefaultScriptType defaultScriptType
        {
            get { return GetValue(mDefaultScriptType); }
            set { SetValueAndThrowChange(value, ref mDefaultScriptType); }
        }
        [DataMember]
        public string templateType
        {
            get { return GetValue(mTemplateType); }
            set { SetValueAndThrowChange(value, ref mTemplateType); }
        }
        [DataMember]
        public bool isEcma
        {
            get { return GetValue(mIsEcma); }
            set { SetValueAndThrowChange(value, ref mIsEcma); }
        }
        #endregion

        /// <summary>
        /// Flat list of ordinary resources plus options (including dummy options resources);
        /// ContainsFile, GetContainingResource, StorageContains and PostDeserialise read it.
        /// Folders, groups, included files and emitters are never put here.
        /// </summary>
        private readonly List<ResourceBase> storage = new List<ResourceBase>();
        /// <summary>
        /// Name to resource map for resources whose NameMustBeUnique is true. It uses the default
        /// case-sensitive comparer, so "A" and "a" are separate keys.
        /// </summary>
        private readonly Dictionary<string, ResourceBase> m_resourceNameLookup = new Dictionary<string, ResourceBase>();
        /// <summary>
        /// Keyed by exact runtime type only, so a resource is not listed under its base types.
        /// Lists stay in place after they become empty.
        /// </summary>
        private readonly Dictionary<System.Type, List<ResourceBase>> m_resourcesByType = new Dictionary<System.Type, List<ResourceBase>>();

        /// <summary>
        /// Resources are put on its ignore list while their files are written and taken off after
        /// success or failure.
        /// </summary>
        public readonly ProjectFileWatcher Watcher = new ProjectFileWatcher();

        public UndoStack ProjectUndo = new UndoStack();  //This needs to be defined before any ID_BASEs are created.

        /// <summary>
        /// Sets the same version Upgrade stamps, so a new project and an upgraded one report 1.7.
        /// </summary>
        public GMProject()
        {
            version = new SerialiseVersion(1, 7);
        }

        /// <summary>
        /// Root config; the config name helpers below all start their search here.
        /// </summary>
        [DataMember]
        public GMProjectConfig configs
        {
            get { return GetValue(mConfigs); }
            set { SetValueAndThrowChange(value, ref mConfigs); }
        }

        #region handy accessors to important stuff - RoomOrderNodes, FirstRoom and RoomOrder

        /// <summary>
        /// Built afresh from the node tree on each read, so each access walks the whole tree and
        /// returns a new list.
        /// </summary>
        public List<GMRoom> RoomOrder => GetFlatRoomOrderList();
        /// <summary>
        /// Walks the node tree on each read; null when the tree holds no rooms.
        /// </summary>
        public GMRoom FirstRoom => GetFirstRoom();

        [DataMember]
        public ResourceList<GMRoomOrderNode> RoomOrderNodes
        {
            get => mRoomOrderNodes;
            set => mRoomOrderNodes = value;
        }

        #endregion

        /// <summary>
        /// Replacing the dictionary marks the project dirty; changing entries inside it does not go
        /// through this setter.
        /// </summary>
        [DataMember]
        public ResourceDictionary<string, string> MetaData
        {
            get { return mMetaData; }
            set
            {
                mMetaData = value;
                isDirty = true;
            }
        }

        /// <summary>
        /// Returns _defaultValue when the key is absent, e.g. MetaDataValue("k") with no "k" entry
        /// gives null.
        /// </summary>
        public string MetaDataValue(string _key, string _defaultValue = null)
        {
            string result = _defaultValue;
            if (MetaData.TryGetValue(_key, out string value))
            {
                result = value;
            }
            return result;
        }

        public delegate void ResourceCallback(ResourceBase _res);

        public event ResourceCallback OnResourceAdded;
        public event ResourceCallback OnResourceRemoved;
        public event Action OnConfigsChanged;
        /// <summary>
        /// Raised by SetConfig with the new active config name once it differs from the old one.
        /// </summary>
        public event ActiveConfigCallback OnActiveConfigChanged;
        /// <summary>
        /// Raised by Save before the state moves to Begin, and not raised when Save refuses or the
        /// project is read-only.
        /// </summary>
        public event Action OnSaveBegin = null;

        #endregion

        #region Resource Access Functions

        /// <summary>
        /// Returns null when no resource of exactly type T has been added. The list returned is the
        /// internal one, so adding to or removing from it changes the index itself.
        /// </summary>
        public List<ResourceBase> GetResourcesByType<T>()
        {
            List<ResourceBase> list = null;
            m_resourcesByType.TryGetValue(typeof(T), out list);
            return list;
        }

        /// <summary>
        /// Same as the generic form, for a type known only at run time; null when the type was
        /// never indexed.
        /// </summary>
        public List<ResourceBase> GetResourcesByType(System.Type _resType)
        {
            List<ResourceBase> list;
            m_resourcesByType.TryGetValue(_resType, out list);
            return list;
        }

        /// <summary>
        /// Creates the list for a type on its first resource, so GetKnownResourceTypes lists only
        /// types that have been added at least once.
        /// </summary>
        private void AddResourceByType(ResourceBase _resource)
        {
            Type resType = _resource.GetType();

            List<ResourceBase> list;
            if (!m_resourcesByType.TryGetValue(resType, out list))
            {
                list = new List<ResourceBase>();
                m_resourcesByType[resType] = list;
            }

            list.Add(_resource);
        }

        /// <summary>
        /// An emptied list stays in the dictionary, so its type keeps appearing in
        /// GetKnownResourceTypes.
        /// </summary>
        private void RemoveResourceByType(ResourceBase _resource)
        {

            List<ResourceBase> list;
            if (m_resourcesByType.TryGetValue(_resource.GetType(), out list))
            {
                list.Remove(_resource);
            }

        }

        /// <summary>
        /// Returns a new list of every type ever indexed, including types whose lists are now
        /// empty.
        /// </summary>
        public List<System.Type> GetKnownResourceTypes()
        {
            return m_resourcesByType.Keys.ToList();
        }
        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<string, ResourceBase> GetNamedResources()
        {
            return m_resourceNameLookup;
        }
        /// <summary>
        /// First tries an exact, case-sensitive match across all types, so another type with the
        /// same name wins. Only when that misses and a type is given does it scan that exact type
        /// ignoring case: a stored "spr_a" is found for "Spr_A" with the type, and not without it.
        /// A null name gives null.
        /// </summary>
        public ResourceBase FindResourceByName(string _resName, System.Type _resType = null)
        {
            ResourceBase res = null;

            if (_resName != null)
            {
                m_resourceNameLookup.TryGetValue(_resName, out res);
            }

            if ((res == null) && (_resName != null) && (_resType != null))
            {
                res = GetResourcesByType(_resType)?.Find(_res => _resName.Equals(_res.name, StringComparison.OrdinalIgnoreCase));
            }

            return res;
        }

        /// <summary>
        /// Called on rename. The old key is removed first; if the new name is already held, Add
        /// throws, the message is logged and the other holder keeps the name, so this resource is
        /// left with no entry.
        /// </summary>
        internal void UpdateResourceNameLookup(ResourceBase _resource, string _oldname, string _newname)
        {
            // Resources whose names need not be unique are never entered in the lookup, so there
            // is nothing to move.
            if (_resource.NameMustBeUnique())
            {
                if(!string.IsNullOrWhiteSpace(_oldname))
                    m_resourceNameLookup.Remove(_oldname);

                try
                {
                    m_resourceNameLookup.Add(_newname, _resource);
                }
                catch (Exception e)
                {
                    MessageIO.ShowDebugInfo("UpdateResourceName duplicate name exception..." + e.Message);
                }
            }
        }
        /// <summary>
        /// Returns true when the name was entered or may be ignored: names that need not be unique
        /// and empty names pass. Room items overwrite any holder. For other duplicates, a new group
        /// leaves the existing entry and passes, a group already holding the name is replaced, and
        /// any other clash returns false, which AddResourceToStorage reports as failure.
        /// </summary>
        internal bool AddResourceNameLookup(ResourceBase _resource, bool _isRoomItem = false)
        {
            if (_resource.NameMustBeUnique() && !String.IsNullOrEmpty(_resource.name))
            {
                if (_isRoomItem)
                {
                    //Overwrite old items for room items - there is no guarantee of unique view names
                    m_resourceNameLookup[_resource.name] = _resource;
                }
                else
                {
                    try
                    {
                        m_resourceNameLookup.Add(_resource.name, _resource);
                    }
                    catch (Exception e)
                    {
                        MessageIO.ShowDebugInfo("AddResourceName duplicate name " + _resource.name + " ... " + e.Message);

                        // A duplicate group name is tolerated and leaves the existing entry in place
                        if (_resource is GMBaseGroup)
                        {
                            return true;
                        }
                        ResourceBase otherRes;
                        if (m_resourceNameLookup.TryGetValue(_resource.name, out otherRes) && otherRes is GMBaseGroup)
                        {
                            // The name was held by a group, so this resource takes it over
                            m_resourceNameLookup[_resource.name] = _resource;
                            return true;
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Mirrors AddResourceNameLookup's test, so entries it never made are not removed; the
        /// entry is removed by name even if another resource holds it.
        /// </summary>
        internal void RemoveResourceNameLookup(ResourceBase _resource)
        {
            if (_resource.NameMustBeUnique() && !String.IsNullOrEmpty(_resource.name))
            {
                m_resourceNameLookup.Remove(_resource.name);
            }
        }

        #endregion

        /// <summary>
        /// Only a change to the project's own file, compared ignoring case, is treated as a
        /// modification of this resource.
        /// </summary>
        protected override bool isInterestedInModifications()
        {
            return modifiedFiles.Contains(GetHostedFilePath(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same test as for modifications: only the project's own file counts.
        /// </summary>
        protected override bool isInterestedInDeletions()
        {
            return modifiedFiles.Contains(GetHostedFilePath(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Pushes the saved order values back into each resource's sortOrder, the reverse of the
        /// copy done before writing the project file.
        /// </summary>
        public void CopyOrderToInnerSortOrder()
        {
            foreach (ResourceWeight weight in resources)
            {
                weight.id.sortOrder = weight.order;
            }
        }
        /// <summary>
        /// Marks every ordinary resource, every options resource and the project dirty; folders,
        /// groups, included files and emitters are left as they are.
        /// </summary>
        public void SetDirtyOnEverything()
        {
            foreach (ResourceWeight weight in resources)
            {
                weight.id.SetDirty();
            }
            foreach (GMOptionsBase options in Options)
            {
                options.SetDirty();
            }
            SetDirty();
        }
        /// <summary>
        /// Clears ordinary resources and the project only; options keep their dirty flags.
        /// </summary>
        public void ClearDirtyOnEverything()
        {
            foreach (ResourceWeight weight in resources)
            {
                weight.id.ClearDirty();
            }
            ClearDirty();
        }

        /// <summary>
        /// Runs after all resource files are loaded and references patched. The order matters:
        /// folders are sorted and deduplicated before their own PostDeserialise, child lists get
        /// their parent set, storage resources are finished, options are dropped from references,
        /// the room order is repaired, and only then is ordering rebuilt for old files and
        /// overridden by any .resource_order file.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            ProjectUndo.Owner = this;

            // string.CompareTo is culture-sensitive; DistinctBy then keeps the first folder for
            // each path, so after sorting, later duplicates are dropped.
            List<GMFolder> sortedFolders = Folders.ToList();

            sortedFolders.Sort((GMFolder a, GMFolder b) =>
            {
                return a.path.CompareTo(b.path);
            });

            Folders = new ResourceList<GMFolder>(sortedFolders.DistinctBy(f => f.path).ToList());

            // The count is read once; PostDeserialise on a folder is not expected to add folders
            // to this list.
            for (int length = Folders.Count, i = 0; i < length; i++)
            {
                Folders[i].PostDeserialise(_project);
            }

            foreach (GMAudioGroup group in AudioGroups)
            {
                group.PostDeserialise(_project);
                group.parent = this;
            }

            foreach (GMTextureGroup group in TextureGroups)
            {
                group.PostDeserialise(_project);
                group.parent = this;
            }

            foreach (GMIncludedFile file in IncludedFiles)
            {
                file.PostDeserialise(_project);
                file.parent = this;
            }

            foreach (GMPSEmitter emitter in LibraryEmitters)
            {
                emitter.PostDeserialise(_project);
                emitter.parent = this;
            }

            // Walks storage by index, which holds ordinary and options resources but not folders
            // or groups.
            for (int i = 0; i < storage.Count; i++)
            {
                storage[i].PostDeserialise(_project);
            }

            // options are held in Options, not as references of the project
            foreach (GMOptionsBase resource in references.Where(c => c is GMOptionsBase).Select(c => c as GMOptionsBase).ToList())
            {
                //Remove old references - this will prevent the room order getting changed by SetDirty for the project file.
                RemoveReference(resource);
            }


            //Get rid of/upgrade room order entries that have become redundant since RoomOrder (a list of only viewable rooms) was turned into the superset RoomOrderNodes list of new rooms and groups
            RepairRoomOrderNodes();

            // Room order nodes are finished with no project, after RepairRoomOrderNodes has
            // removed broken entries.
            foreach (GMRoomOrderNode node in RoomOrderNodes)
            {
                node.PostDeserialise(null);
            }

            // loadedVersion is null for a project built in memory rather than read, and the
            // version check then runs nothing.
            if (loadedVersion != null && loadedVersion < "1.3")
            {
                // adds inner order to resources listed in the project - with their (previously) global weight value
                BuildResourceOrder(this, ContainerSorting.AtoZFoldersFirst);
                //fall through to ApplyResourceOrderFileIfPresent() as a side-effect of supporting .resource_order files
            }

            // Called on the passed project, not on this instance; any ordering in the file
            // replaces the orders set above.
            _project.ApplyResourceOrderFileIfPresent();
        }

        /// <summary>
        /// Points each list at this project as Owner; each list is tested for null before use.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            ProjectUndo.Owner = this;
            if (RoomOrderNodes != null) RoomOrderNodes.Owner = this;
            if (AudioGroups != null) AudioGroups.Owner = this;
            if (TextureGroups != null) TextureGroups.Owner = this;
            if (IncludedFiles != null) IncludedFiles.Owner = this;
            if (Options != null) Options.Owner = this;
            if (Folders != null) Folders.Owner = this;
            if (LibraryEmitters != null) LibraryEmitters.Owner = this;
        }

        /// <summary>
        /// The project has a list of stuff - viewable rooms prior to Studio 1.4 which overlooked the need for physical editor manipulation of the niceties of folders or other groups in that list.
        /// After Studio 1.4 it is a superset RoomOrderNodes list of new rooms, and other nodes - used to build and restore the heirarchy of the OrderByRoom listing.
        /// Files loaded from pre- Studio 1.4 will have just the RoomOrder in them, and need to have it converted to a RoomOrderNodes list of flat room refs
        /// </summary>
        private void RepairRoomOrderNodes()
        {
            // get rid of or repair broken order entries
            List<GMRoomOrderNode> entriesToRepair = RoomOrderNodes.Where(_id => (_id.roomId == null && !_id.IsGroupNode)).ToList();
            // Entries with no room that are not groups are the broken ones; both group nodes and
            // room nodes with a room are kept.
            if (entriesToRepair.Count != 0)
            {
                foreach (GMRoomOrderNode roomIdentifier in entriesToRepair)
                {
                    RoomOrderNodes.Remove(roomIdentifier);
                }
            }

            // ok now use the flat-listing getter to replace the node list if we found bad entries, or if they mismatch the set of known rooms
            List<ResourceBase> rooms = GetResourcesByType<GMRoom>();
            // Null when no room has been added, in which case the node tree is left as it is.
            if (rooms != null)
            {
                List<GMRoom> flatRoomOrder = GetFlatRoomOrderList();
                // if project version is pre-1.4, a RoomOrder list will be present instead of the RoomOrderNodes. Ensure 1:1 correspondence with rooms list.
                if (rooms.Count != flatRoomOrder.Count)
                {
                    IEnumerable<GMRoom> foundRooms = flatRoomOrder.Select(_id => _id);
                    foreach (ResourceBase rb in rooms.Except(foundRooms))
                    {
                        // Each room absent from the tree is added at the top level, after every
                        // existing node.
                        RoomOrderNodes.Add(new GMRoomOrderNode(rb as GMRoom));
                    }

                    // to update our m_roomEntries set
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Clears and re-builds the global gml order list for a container. Container could be the project, a folder, or a group
        /// </summary>
        /// <remarks>recursive call - descends into folders</remarks>
        public void BuildResourceOrder(IResourceContainer _container, ContainerSortDelegate _sort)
        {
            // reorder internally
            IEnumerable<ResourceBase> orderedList = _container.GetResources(_sort, false);

            // Numbering restarts at 0 for each container: sorted [FolderA, spr1, spr2] get 0, 1,
            // 2, and FolderA's own contents are numbered 0 upward in the recursive call.
            int newResOrder = 0;
            foreach (ResourceBase resource in orderedList)
            {
                // Set new sort order... inner focus will set the weight when serialising
                resource.sortOrder = newResOrder++;

                if (resource is GMFolder container)
                {
                    BuildResourceOrder(container, _sort);
                }
            }
        }

        #region Overrides of ResourceBase

        /// <summary>
        /// Builds the project file name from _name, else the project name, else empty: name "Game"
        /// gives "Game.yyp", no name gives ".yyp".
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return (_name ?? (this.name ?? string.Empty)) + ".yyp";
        }

        /// <summary>
        /// The project file sits at the root of the project directory, so no subdirectory is added.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            return String.Empty;
        }

        #endregion

        #region IResourceContainer Implementations

        /// <summary>
        /// Matches the exact runtime type only; a subclass of T is not returned. Null when absent.
        /// </summary>
        public T GetOptions<T>() where T : GMOptionsBase
        {
            for (int i = 0; i < Options.Count; i++)
            {
                if (typeof(T) == Options[i].GetType())
                {
                    return Options[i] as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Without recursion the list is ordinary resources, included files and emitters; with
        /// recursion it adds the contents of any container among the resources, then folders,
        /// texture groups and audio groups. Options are never included. The project itself is added
        /// last, before _sort runs.
        /// </summary>
        public IEnumerable<ResourceBase> GetProjectResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> resToSort = new List<ResourceBase>();

            foreach (ResourceWeight res in resources)
            {
                resToSort.Add(res.id);
            }
            foreach (GMIncludedFile incFile in IncludedFiles)
            {
                resToSort.Add(incFile);
            }
            foreach (GMPSEmitter _emitter in LibraryEmitters)
            {
                resToSort.Add(_emitter);
            }
            if (_recursive)
            {
                foreach (ResourceWeight res in resources)
                {
                    ResourceBase rb = res.id;
                    if (rb is IResourceContainer)
                    {
                        resToSort.AddRange((rb as IResourceContainer).GetResources(ContainerSorting.None, _recursive));
                    }
                }
                foreach (GMFolder _folder in Folders)
                {
                    resToSort.Add(_folder);
                }
                foreach (GMTextureGroup _texGroup in TextureGroups)
                {
                    resToSort.Add(_texGroup);
                }
                foreach (GMAudioGroup _audioGroup in AudioGroups)
                {
                    resToSort.Add(_audioGroup);
                }
            }

            // Callers that iterate the result see the project too; LoadUpdate's End state skips it
            // by comparing with this.
            resToSort.Add(this);
            return _sort(resToSort);
        }

        #endregion

        #region Patchup

        /// <summary>
        /// Project first, then folders, texture groups, audio groups, included files, emitters,
        /// options and ordinary resources; PatchReferences looks up each one's hosted file in
        /// PatchupReferences.
        /// </summary>
        private IEnumerable<ResourceBase> ResourcesToPatch()
        {
            List<ResourceBase> toPatch = new List<ResourceBase>()
            {
                this
            };

            foreach (GMFolder _folder in Folders)
            {
                toPatch.Add(_folder);
            }
            foreach (GMTextureGroup _texGroup in TextureGroups)
            {
                toPatch.Add(_texGroup);
            }
            foreach (GMAudioGroup _audioGroup in AudioGroups)
            {
                toPatch.Add(_audioGroup);
            }
            foreach (GMIncludedFile _incFile in IncludedFiles)
            {
                toPatch.Add(_incFile);
            }
            toPatch.AddRange(LibraryEmitters);
            toPatch.AddRange(Options);
            foreach (ResourceWeight _resWeight in resources)
            {
                toPatch.Add(_resWeight.id);
            }
            return toPatch;
        }

        #endregion

        #region Containment Checking

        /// <summary>
        /// Linear scan of storage only; folders, groups, included files and emitters are not
        /// checked.
        /// </summary>
        public bool ContainsFile(string _platformSafeFile)
        {
            foreach (ResourceBase _res in storage)
            {
                if (_res.HandlesFile(_platformSafeFile))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the first resource in storage that handles the file, or null.
        /// </summary>
        public ResourceBase GetContainingResource(string _platformSafeFile)
        {
            foreach (ResourceBase _res in storage)
            {
                if (_res.HandlesFile(_platformSafeFile))
                {
                    return _res;
                }
            }
            return null;
        }
        /// <summary>
        /// Picks the list by exact runtime type; options are matched by subclass. Anything else is
        /// looked up in storage, which holds no folders.
        /// </summary>
        public bool StorageContains(ResourceBase _res)
        {
            if (_res.GetType() == typeof(GMAudioGroup))
            {
                return AudioGroups?.Find(x => x == (GMAudioGroup)_res) != null;
            }
            if (_res.GetType() == typeof(GMTextureGroup))
            {
                return TextureGroups?.Find(x => x == (GMTextureGroup)_res) != null;
            }
            if (_res.GetType() == typeof(GMIncludedFile))
            {
                return IncludedFiles?.Find(x => x == (GMIncludedFile)_res) != null;
            }
            if (_res.GetType() == typeof(GMPSEmitter))
            {
                return LibraryEmitters.Find(x => x == (GMPSEmitter)_res) != null;
            }
            if (_res.GetType().IsSubclassOf(typeof(GMOptionsBase)))
            {
                return Options?.Find(x => x == (GMOptionsBase)_res) != null;
            }
            if (storage == null)
            {
                return false;
            }

            return storage.Contains(_res);
        }

        #endregion

        #region Overrides of ResourceBase

        /// <summary>
        /// Returns the file name part of path only, without directory; with no path it asks the
        /// parent, and gives empty with neither. PatchReferences uses this value as its key.
        /// </summary>
        public override string GetHostedFilePath()
        {
            if (!string.IsNullOrWhiteSpace(this.path))
            {
                return FileIO.GetFileName(this.path);
            }

            if (parent != null)
            {
                return parent.GetHostedFilePath();
            }

            return string.Empty;
        }

        #region Upgrading

        /// <summary>
        /// Rewrites the raw JSON before it is deserialised. Each step is gated by loadedVersion, so
        /// a 1.0 file passes through all three.
        /// </summary>
        public override string Upgrade(string _object)
        {
            JObject obj = JObject.Parse(_object);
            if (loadedVersion < "1.1")
            {
                // Project no longer has a configs section
                obj.Remove("configs");
            }
            if (loadedVersion < "1.3")
            {
                // Add a sortOrder for all resources, because that's the new format
                JArray resources = obj["resources"] as JArray;
                // Each old entry becomes the "id" of a new object with an "order" key, the shape
                // ResourceWeight reads.
                JArray newResources = new JArray();
                int order = 0;
                foreach (JObject resource in resources)
                {
                    JObject weight = new JObject();
                    weight["id"] = resource;
                    weight["order"] = JToken.FromObject(order);
                    newResources.Add(weight);
                }
                obj["resources"] = newResources;

            }
            if (loadedVersion < "1.4")
            {
                // Project contains a new system for room ordering, ie stores Rooms and ordering info and folder nodes.
                JArray roomEntries = obj["RoomOrder"] as JArray;
                // Each old RoomOrder entry becomes the roomId of a node object; the old
                // "RoomOrder" key is left in the JSON.
                JArray roomOrderNodes = new JArray();
                foreach (JObject roomEntry in roomEntries)
                {
                    JObject roomNode = new JObject();
                    roomNode["roomId"] = roomEntry;
                    roomOrderNodes.Add(roomNode);
                }
                // NOTE the migration from RoomOrder to RoomOrderNodes happens from PostDeserialise
                obj["RoomOrderNodes"] = roomOrderNodes;
            }

            // Set version up to current
            version = new SerialiseVersion(1, 7);
            obj["resourceVersion"] = resourceVersion.ToString();

            // Serialised back with the default settings so the caller can deserialise the upgraded
            // text.
            return JsonConvert.SerializeObject(obj, JSONSerialiseInfo.DefaultSettings);
        }

        #endregion

        /// <summary>
        /// Nulls and suppressed commands are dropped, and commands are kept only while the
        /// project's State is Active, so nothing is recorded before the project is active.
        /// </summary>
        public override void StoreUndoCommand(IUndoCommand _undo)
        {
            if (_undo == null)
            {
                return;
            }
            if (UndoSuppressed)
            {
                return;
            }

            if (ResourceState.Active == this.State)
            {
                ProjectUndo.StoreUndoCommand(_undo);
            }
        }

        #endregion

        #region Public interface to RoomOrderNodes, which supersedes the RoomOrder dataset as of Studio 1.4

        /// <summary>
        /// Create a group with name ready to contain other groups or rooms
        /// </summary>
        /// <param name="_name">name must not be null or empty</param>
        /// <param name="_parent">is null, or a GroupNode where IsGroupNode is true</param>
        /// <param name="_insertIndex">is optional, defaults to end of the current container node list</param>
        /// <returns>new GMRoomOrderNode if guards allowed execution</returns>
        public GMRoomOrderNode AddRoomOrderGroup(string _name, GMRoomOrderNode _parent = null, int _insertIndex = -1)
        {
            // A room node cannot hold children, so only null (top level) or a group node is
            // accepted as parent.
            if (_parent != null && !_parent.IsGroupNode)
            {
                // not a valid parent node to add a group to
                return null;
            }

            if (!string.IsNullOrEmpty(_name))
            {
                GMRoomOrderNode newRoomGroup = new GMRoomOrderNode(_name);
                // With no parent the group goes in the top-level list, otherwise into the parent's
                // children.
                ResourceList<GMRoomOrderNode> listToAddToo = _parent == null ? mRoomOrderNodes : _parent.children;
                if (_insertIndex < 0)
                {
                    listToAddToo.Add(newRoomGroup);
                }
                else
                {
                    // The index is capped at the list length: with 3 entries and index 10 the
                    // group is placed at 3, the end.
                    _insertIndex = System.Math.Min(_insertIndex, listToAddToo.Count);
                    listToAddToo.Insert(_insertIndex, newRoomGroup);
                }

                newRoomGroup.parent = _parent;

                // Notifies listeners with the "RoomOrder" change name, the name every room order
                // edit in this class raises.
                Throw_Change("RoomOrder", null, true);
                return newRoomGroup;
            }

            return null;
        }

        /// <summary>
        /// Removes this GroupNode and moves its children to the top level of the room order.
        /// </summary>
        /// <param name="_groupNode"></param>
        /// <returns>bool indicating success</returns>
        public bool RemoveRoomOrderGroup(GMRoomOrderNode _groupNode)
        {
            // A null or non-group node is refused.
            if (_groupNode == null || !_groupNode.IsGroupNode)
            {
                return false;
            }

            // Looks in the parent's children, or at the top level when there is no parent.
            ResourceList<GMRoomOrderNode> maybeParent = _groupNode.parent?.children ?? mRoomOrderNodes;

            // Remove fails when the node is not in that list, and nothing else is changed then.
            if (maybeParent.Remove(_groupNode))
            {
                // move child nodes to the top level
                foreach (GMRoomOrderNode _child in _groupNode.children)
                {
                    _child.parent = null;
                    mRoomOrderNodes.Add(_child);
                }
                _groupNode.children.Clear();
                Throw_Change("RoomOrder", null, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Promotes the children of this GroupNode to the containing scope, just after the group.
        /// </summary>
        /// <param name="_group"></param>
        /// <returns>bool indicating success</returns>
        public bool UngroupRoomOrderGroup(GMRoomOrderNode _group)
        {
            if (!_group.IsGroupNode)
            {
                return false;
            }

            // A group with no parent lives in the top-level list.
            ResourceList<GMRoomOrderNode> maybeParent = _group.parent == null ? mRoomOrderNodes : _group.parent.children;
            if (maybeParent != null)
            {
                int groupPos = maybeParent.IndexOf(_group);
                if (groupPos != -1)
                {
                    // promote child nodes for current container node in the parent container's node list
                    for (int i = _group.children.Count - 1; i >= 0; i--)
                    {
                        GMRoomOrderNode child = _group.children[i];
                        maybeParent.Insert(groupPos + 1, child);
                        child.parent = _group.parent;
                    }
                    _group.children.Clear();
                    Throw_Change("RoomOrder", null, true);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces the P/C link of the room node from its parent group to this new one.
        /// </summary>
        /// <param name="_newParent"> valid parent must have a child container {List GroupNodes}, constructed previously - Set null for no parent</param>
        /// <param name="_node">node to move - not null</param>
        /// <param name="_insertIndex">optionally pass the position where cut-copy-paste can locate exact position for paste</param>
        /// <returns>Returns the new insert index (current child list position) on success or -1 on fail.</returns>
        public int MoveRoomOrder(GMRoomOrderNode _node, GMRoomOrderNode _newParent = null, int _insertIndex = -1)
        {
            // Only null (top level) or a group may receive the node.
            if (_newParent != null && !_newParent.IsGroupNode)
            {
                // not a valid open group to move to
                return -1;
            }

            // This check covers only the node itself as target; descendants of a group are not
            // tested.
            if (_newParent == _node)
            {
                //cannot be own parent
                return -1;
            }

            // The node's current list: its parent's children, or the top level.
            ResourceList<GMRoomOrderNode> currContainer = _node.parent == null ? mRoomOrderNodes : _node.parent.children;
            if (currContainer == null)
            {
                return -1;
            }

            // A node not found in the list its parent says it is in is refused, and nothing is
            // moved.
            int fromIndex = currContainer.IndexOf(_node);
            if (fromIndex < 0)
            {
                return -1;
            }
            // REMOVE from currentParent and add new one, e.g. from m_roomEntries to new group m_roomGroupEntries
            currContainer.RemoveAt(fromIndex);

            ResourceList<GMRoomOrderNode> newContainer = _newParent?.children ?? mRoomOrderNodes;
            // adjust insert index because the drag was made downwards
            if (newContainer == currContainer && _insertIndex > 0 && _insertIndex > fromIndex)
            {
                _insertIndex--;
            }

            // add to position or append.
            if (_insertIndex < 0)
            {
                newContainer.Add(_node);
            }
            else
            {
                // The index is capped at the list length, so an index past the end appends.
                _insertIndex = System.Math.Min(_insertIndex, newContainer.Count);
                newContainer.Insert(_insertIndex, _node);
            }

            // parent property style
            _node.parent = _newParent;

            Throw_Change("RoomOrder", null, true);

            // For an append the reported index is the new last position.
            return _insertIndex >= 0 ? _insertIndex : newContainer.Count - 1;
        }

        public bool RenameRoomOrderGroup(GMRoomOrderNode _groupNode, string _newName)
        {
            // Only a group can be renamed, and only to a non-empty name that differs exactly from
            // the current one.
            if (_groupNode.IsGroupNode && !string.IsNullOrEmpty(_newName) && _newName != _groupNode.groupName)
            {
                _groupNode.groupName = _newName;
                Throw_Change("RoomOrder", null, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Used by RemoveResourceFromStorage to only remove them from the ordering tree if the deleted resource was a room
        /// </summary>
        /// <param name="_room">resource to remove</param>
        /// <returns>bool indicating success</returns>
        private bool RemoveFromRoomOrder(GMRoom _room)
        {
            // A null room is refused before searching.
            if (_room == null) return false;
            return RemoveFromRoomOrder(_room, mRoomOrderNodes);
        }

        /// <summary>
        /// Used by RemoveResourceFromStorage to only remove them from the ordering tree if the deleted resource was a room
        /// </summary>
        /// <param name="_room">resource to remove</param>
        /// <param name="_nodes">collection to search in</param>
        /// <returns>bool indicating success</returns>
        private bool RemoveFromRoomOrder(GMRoom _room, IList<GMRoomOrderNode> _nodes)
        {
            // Depth-first: each node is checked, then its children, and the search stops at the
            // first match, so only one node is removed even if the room appears twice.
            for (int i = 0; i < _nodes.Count; i++)
            {
                GMRoomOrderNode node = _nodes[i];
                if (node.roomId == _room)
                {
                    _nodes.RemoveAt(i);
                    return true;
                }
                else
                {
                    //recurse children of this node
                    if (node.children != null && RemoveFromRoomOrder(_room, node.children))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a List of GMRoom, populated by iterating the node list keeping order - but ignoring groups.
        /// </summary>
        /// <remarks>
        /// It will be constructed and returned when called.
        /// </remarks>
        private List<GMRoom> GetFlatRoomOrderList()
        {
            // Build and return a flat GMRoom list
            List<GMRoom> flatRoomOrder = new List<GMRoom>();

            // CollectRoomIds on each top-level node adds its rooms in tree order, skipping groups.
            foreach (GMRoomOrderNode node in mRoomOrderNodes)
            {
                node.CollectRoomIds(flatRoomOrder);
            }

            return flatRoomOrder;
        }


        /// <summary>
        /// Returns the first room in the room order, looking inside groups.
        /// </summary>
        private GMRoom GetFirstRoom()
        {
            // A top-level room node is returned as is; a group is searched for its first room.
            // Empty groups are passed over: [empty group, group{r2}, r1] gives r2.
            foreach (GMRoomOrderNode node in mRoomOrderNodes)
            {
                if (!node.IsGroupNode)
                {
                    return node.roomId;
                }

                // enter this group to check
                List<GMRoom> rooms = new List<GMRoom>();
                node.CollectRoomIds(rooms);
                if (rooms.Any())
                {
                    return rooms.First();
                }
            }

            return null;
        }

        #endregion

        public bool SetConfig(string _config)
        {
            // An unknown name is refused; the current name is accepted without any change.
            if (!HasConfig(configs, _config))
            {
                return false;
            }
            if (_config != config)
            {
                // The undo command is stored before the value changes, and only when the active
                // config actually changes.
                StoreUndoCommand(PropertyUndoCommand<string>.Create(config, _config, this, "config"));
                config = _config;
                Throw_Change("config", null, true);
                OnActiveConfigChanged?.Invoke(config);
            }
            return true;
        }
        public bool HasConfig(string _config)
        {
            return HasConfig(configs, _config);
        }
        public bool DeleteConfig(string _config)
        {
            // The root and unknown names are refused.
            if (_config == configs.name || !HasConfig(configs, _config))
            {
                return false;
            }
            // The parent is found before removal so the subtree can be cut from its children list.
            string parent = ConfigParent(configs, _config);
            GMProjectConfig parentConfig = GetConfig(configs, parent);
            GMProjectConfig target = GetConfig(configs, _config);
            // Names of the deleted config and all its descendants are gathered before removal,
            // since after it GetConfigNames can no longer find them.
            List<string> toRemove = GetConfigNames(_config);
            parentConfig.children.Remove(target);
            // When the active config was inside the deleted subtree it can no longer be found, so
            // the root becomes active.
            if (GetConfig(configs, config) == null)
            {
                SetConfig(configs.name);
            }
            bool clearedOn = false;
            // Scans the top-level project resources (the project among them), options, audio
            // groups and texture groups, but not folders or the contents of containers.
            foreach (ResourceBase res in GetProjectResources(ContainerSorting.None, false).Concat(Options.Concat(AudioGroups.Select(_audioGroup => _audioGroup).Concat(TextureGroups.Select(_texGroup => (ResourceBase)_texGroup)))))
            {
                if (res?.HasConfigValues == true)
                {
                    foreach (string s in toRemove)
                    {
                        clearedOn |= res.ConfigDeleted(s);
                    }
                }
            }
            // A project save is requested only when some resource reported that it dropped values.
            if (clearedOn)
            {
                FileIO.RequestProjectSave(null);
            }
            OnConfigsChanged?.Invoke();
            SetDirty();
            return true;
        }

        public bool RenameConfig(string _configName, string _newName)
        {
            // The root cannot be renamed.
            if (_configName == configs.name)
            {
                return false;
            }
            GMProjectConfig target = GetConfig(configs, _configName);
            if (target == null)
            {
                return false;
            }
            if (String.IsNullOrEmpty(_newName))
            {
                return false;
            }
            List<string> existing = new List<string>();
            GetConfigNames(configs, existing);
            // The new name must be unused anywhere in the tree, a wider check than CreateConfig's.
            if (existing.Contains(_newName))
            {
                return false;
            }
            target.name = _newName;
            // When the renamed config is active, the active name follows it.
            if (_configName == config)
            {
                config = _newName;
            }
            bool clearedOn = false;
            // Same set of resources as DeleteConfig scans, each told the old and new names.
            foreach (ResourceBase res in GetProjectResources(ContainerSorting.None, false).Concat(Options.Concat(AudioGroups.Select(_audioGroup => _audioGroup).Concat(TextureGroups.Select(_texGroup => (ResourceBase)_texGroup)))))
            {
                if (res?.HasConfigValues == true)
                {
                    clearedOn |= res.ConfigRenamed(_configName, _newName);
                }
            }
            if (clearedOn)
            {
                FileIO.RequestProjectSave(null);
            }
            OnConfigsChanged?.Invoke();
            SetDirty();
            return true;
        }

        public List<string> GetAvailableConfigs()
        {
            List<string> result = new List<string>();
            GetConfigNames(configs, result);
            return result;
        }
        /// <summary>
        /// An unknown root name gives an empty list, since GetConfig returns null and the helper
        /// skips null.
        /// </summary>
        public List<string> GetConfigNames(string _rootConfig)
        {
            List<string> result = new List<string>();
            GMProjectConfig startAt = GetConfig(configs, _rootConfig);
            GetConfigNames(startAt, result);
            return result;
        }
        /// <summary>
        /// Pre-order, depth first: Default{A{A1}, B} gives Default, A, A1, B.
        /// </summary>
        private void GetConfigNames(GMProjectConfig _config, List<string> _names)
        {
            if (_config != null)
            {
                _names.Add(_config.name);
                foreach (GMProjectConfig childConfig in _config.children)
                {
                    GetConfigNames(childConfig, _names);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive name match anywhere in the subtree.
        /// </summary>
        private bool HasConfig(GMProjectConfig _stack, string _config)
        {
            if (_stack.name == _config)
            {
                return true;
            }
            foreach (GMProjectConfig child in _stack.children)
            {
                if (HasConfig(child, _config))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Both the root and unknown names produce an empty result from ConfigParent, and both are
        /// mapped to the root name.
        /// </summary>
        public string GetConfigParent(string _config)
        {
            string parent = ConfigParent(configs, _config);
            if (String.IsNullOrEmpty(parent))
            {
                return configs.name;
            }
            return parent;
        }
        /// <summary>
        /// Walks up until the root: for Default{A{A1}}, A1 gives [A, Default]; the root gives an
        /// empty list, and an unknown name gives [Default].
        /// </summary>
        public List<string> GetConfigParents(string _config)
        {
            List<string> parents = new List<string>();
            string working = _config;
            while (!string.IsNullOrEmpty(working) && working != configs.name)
            {
                working = GetConfigParent(working);
                parents.Add(working);
            }
            return parents;
        }

        /// <summary>
        /// Checks all direct children before descending, then returns the first non-empty result
        /// from the subtrees; empty means not found.
        /// </summary>
        private string ConfigParent(GMProjectConfig _stack, string _config)
        {
            string result = string.Empty;
            foreach (GMProjectConfig child in _stack.children)
            {
                if (child.name == _config)
                {
                    return _stack.name;
                }
            }
            foreach (GMProjectConfig child in _stack.children)
            {
                result = ConfigParent(child, _config);
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Fails when the parent is unknown or one of its direct children already has the name; the
        /// same name elsewhere in the tree is not checked here.
        /// </summary>
        public bool CreateConfig(string _config, string _parent)
        {
            GMProjectConfig parent = GetConfig(configs, _parent);
            if (parent == null)
            {
                return false;
            }
            foreach (GMProjectConfig child in parent.children)
            {
                if (child.name == _config)
                {
                    return false;
                }
            }
            GMProjectConfig newConfig = new GMProjectConfig();
            newConfig.name = _config;
            parent.children.Add(newConfig);

            OnConfigsChanged?.Invoke();
            SetDirty();
            return true;
        }

        /// <summary>
        /// Depth-first; returns the first config with the name, or null.
        /// </summary>
        private GMProjectConfig GetConfig(GMProjectConfig _stack, string _toFind)
        {
            GMProjectConfig result = null;
            if (_stack.name == _toFind)
            {
                return _stack;
            }
            foreach (GMProjectConfig child in _stack.children)
            {
                result = GetConfig(child, _toFind);
                if (result != null)
                {
                    return result;
                }
            }
            return result;
        }

        #region Getter Functions

        public bool ContainsChildren()
        {
            //Projects always contain children
            return true;
        }
        public bool ContainsSubResources()
        {
            return false;
        }

        /// <summary>
        /// Starts from the project's references, not from storage or the resources list.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var resToSort = new List<ResourceBase>(references);
            if (_recursive)
            {
                // The loop walks a copy because resToSort grows inside it, and changing a List
                // while enumerating it throws.
                var references = resToSort.ToList();
                foreach (ResourceBase _res in references)
                {
                    if (_res is IResourceContainer)
                    {
                        resToSort.AddRange((_res as IResourceContainer).GetResources(ContainerSorting.None, _recursive));
                    }
                }
            }
            return _sort(resToSort);
        }

        #endregion

        /// <summary>
        /// Returns one more than the highest sortOrder among the parent container's direct
        /// resources: siblings 0, 3, 1 give 4. With no container or no siblings it gives 0.
        /// </summary>
        private int NextOrderIndex(ResourceBase _res)
        {
            int nextOrder = -1;
            IResourceContainer container = _res.parent as IResourceContainer;
            if (container != null && container.ContainsChildren())
            {
                // find biggest sort order in current container
                foreach (ResourceBase c in container.GetResources(ContainerSorting.None, false))
                {
                    nextOrder = System.Math.Max(nextOrder, c.sortOrder);
                }
            }
            return nextOrder + 1;
        }
        /// <summary>
        /// Routes the resource to the list for its kind, then sets up project link, name lookup,
        /// events, room order and watcher. With the serialiser flag set, folders, groups, emitters
        /// and included files are not put in their lists. _isRandom is false while loading, keeping
        /// file order, and true for interactive adds.
        /// </summary>
        public bool AddResourceToStorage(ResourceBase _resource, bool _isRandom = true)
        {
            if (_resource is GMFolder)
            {
                // Add no folder if already added loading from backup/versioning
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    var conFolder = _resource as GMFolder;
                    if (_isRandom)
                    {
                        // Placed after every resource already in the folder's parent container.
                        conFolder.sortOrder = NextOrderIndex(_resource);
                    }
                    if (Folders.Find(x => x.path == _resource.path) == null)
                    {
                        Folders.Add(conFolder);
                    }
                    else
                    {
                        // Failing here also leaves the folder out of the name lookup and events.
                        return false; // don't add duplicate folder nor subsequent resources in it
                    }
                }
            }
            else if (_resource is GMAudioGroup)
            {
                // Add no group if already added loading from backup/versioning
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    if (AudioGroups.Find(x => x.name == _resource.name) == null)
                    {
                        AudioGroups.Add(_resource as GMAudioGroup);
                    }
                    else
                    {
                        return false; // don't add duplicate group nor subsequent resources in it
                    }
                }
            }
            else if (_resource is GMTextureGroup)
            {
                // Add no group if already added loading from backup/versioning
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    if (TextureGroups.Find(x => x.name == _resource.name) == null)
                    {
                        TextureGroups.Add(_resource as GMTextureGroup);
                    }
                    else
                    {
                        return false; // don't add duplicate group nor subsequent resources in it
                    }
                }
            }
            else if (_resource is GMPSEmitter)
            {
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    if (LibraryEmitters.Find(x => x?.name == _resource.name) == null)
                    {
                        LibraryEmitters.Add(_resource as GMPSEmitter);
                    }
                    else
                    {
                        return false; // don't add duplicate emitter
                    }
                }
            }
            else if (_resource is GMIncludedFile)
            {
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    IncludedFiles.Add(_resource as GMIncludedFile);
                    // Kept sorted by fullFilePath with string.CompareTo after every add.
                    IncludedFiles.Sort((GMIncludedFile a, GMIncludedFile b) => { return a.fullFilePath.CompareTo(b.fullFilePath); });
                }
            }
            else if (_resource.GetType().IsSubclassOf(typeof(GMOptionsBase)) || ((_resource is DummyResource) && (_resource as DummyResource).originalType.EndsWith("Options")))
            {
                //Don't add to normal resources, but still need to reference it for hierarchy setting purposes
                storage.Add(_resource);
                if (_resource is GMOptionsBase) Options.Add(_resource as GMOptionsBase);
            }
            else
            {
                storage.Add(_resource);
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    // The default -1 sorts a new resource first; the random branch below replaces
                    // it.
                    _resource.sortOrder = -1; // default to top level of inner hierarchy, so newly created resource becomes top of list

                    // This is to try to preserve start up order while also ensuring that when new resources are created, copied or otherwise populated later, they 'randomly' appear in the list.
                    if (!_isRandom)
                    {
                        // Load appends in file order with weight 0; LoadUpdate sets the real
                        // sortOrder after this returns.
                        var rw = new ResourceWeight(_resource, 0);
                        resources.Add(rw);
                    }
                    else
                    {
                        // Our index is max+1 of the container's known sortOrder, so that resources are pushed down,
                        // but inserted at a random position in the resource list.
                        int insertWhere = NextOrderIndex(_resource);
                        // Next(Count) returns 0 to Count - 1, so the entry lands before an
                        // existing one and never at the very end unless the list was empty.
                        int rand = mRand.Next(resources.Count);

                        ResourceWeight rw = new ResourceWeight(_resource, insertWhere);
                        resources.Insert(rand, rw);
                        _resource.sortOrder = insertWhere;
                    }
                }

                // Only ordinary resources are indexed by type; folders, groups, included files,
                // emitters and options are not.
                AddResourceByType(_resource);
            }
            // Undo is suppressed while the project link and name are set up and restored on both
            // exits below.
            _resource.UndoSuppressed = true;

            // sets a back ref for root resources. MUST NOT ASSIGN AN OWNER of anything to this means there MUST only be one ref to the WHOLE project!!!
            _resource.project = this;

            SetDirty();

            // By this point the resource is already in its list, storage and the type index; a
            // false return here does not remove it from them.
            if (!AddResourceNameLookup(_resource))
            {
                _resource.UndoSuppressed = false;
                return false;
            }

            OnResourceAdded?.Invoke(_resource);

            // add to RoomOrder at end
            if (!ProjectInfo.IsLoading)
            {
                if (_resource is GMRoom)
                {
                    GMRoomOrderNode roomId = new GMRoomOrderNode(_resource as GMRoom);
                    mRoomOrderNodes.Add(roomId);
                    Throw_Change("RoomOrder", null, true);
                }

                // AddedToProject runs only for interactive adds, not for load or imports that pass
                // false.
                if (_isRandom)
                {
                    _resource.AddedToProject(this);
                }
            }

            // Watcher is assigned once at construction; the null test only guards the call.
            Watcher?.AddResource(_resource);
            _resource.UndoSuppressed = false;

            return true;
        }

        public bool RemoveResourceFromStorage(ResourceBase _res, bool _removeNameLookup = false)
        {
            if (_res == null)
            {
                return false;
            }
            bool result = false;
            // Matches exact runtime types, so a subclass of one of these types falls through to
            // storage.
            if (_res.GetType() == typeof(GMFolder))
            {
                result = Folders.Remove(_res as GMFolder);
            }
            else if (_res.GetType() == typeof(GMAudioGroup))
            {
                result = AudioGroups.Remove(_res as GMAudioGroup);
            }
            else if (_res.GetType() == typeof(GMIncludedFile))
            {
                result = IncludedFiles.Remove(_res as GMIncludedFile);
            }
            else if (_res.GetType() == typeof(GMPSEmitter))
            {
                result = LibraryEmitters.Remove(_res as GMPSEmitter);
            }
            else if (_res.GetType() == typeof(GMTextureGroup))
            {
                result = TextureGroups.Remove(_res as GMTextureGroup);
            }
            else if (_res.GetType().IsSubclassOf(typeof(GMOptionsBase)))
            {
                // An options resource is removed from Options only when it was found in storage.
                result = storage.Remove(_res);
                if (result)
                {
                    Options.Remove(_res as GMOptionsBase);
                }
            }
            else
            {
                result = storage.Remove(_res);
                if (result)
                {

                    RemoveResourceByType(_res);
                    // The name entry stays unless asked for; ImportResources passes false when
                    // moving a resource out of its old project.
                    if (_removeNameLookup)
                    {
                        RemoveResourceNameLookup(_res);
                    }
                }
            }
            // Events, watcher, dirty flag and room order pruning happen only when something was
            // removed.
            if (result)
            {
                OnResourceRemoved?.Invoke(_res);
                Watcher.DeleteResource(_res);
                SetDirty();
                if (_res is GMRoom)
                {
                    // A room is also pruned from the room order tree, and a change is raised only
                    // if a node was found.
                    if (RemoveFromRoomOrder(_res as GMRoom))
                    {
                        Throw_Change("RoomOrder", null, true);
                    }
                }
            }
            return result;
        }

        public bool AddResource(ResourceBase _res)
        {
            // Project can't contain itself.
            if (_res == this)
            {
                return false;
            }

            // Nothing to do if already our child!
            if (_res.parent == this)
            {
                return false;
            }

            if (String.IsNullOrWhiteSpace(_res.name))
            {
                return false;
            }

            // if we're loading or converting, we don't want to hold up this process with storing undos, or by validation.
            if (ProjectInfo.IsLoading || ProjectInfo.Converting)
            {
                if (_res.parent == this)
                {
                    return true;
                }
                _res.parent?.RemoveReference(_res);
                _res.parent = this;
                SetDirty();
                return true;
            }

            bool valid = true;
            if (_res is GMFolder)
            {
                // Folders are checked by CoreValidation's folder name rule instead of the unique
                // name lookup.
                valid = CoreValidation.CheckValidFolderName(this, _res.name);
            }
            else if (_res.NameMustBeUnique())
            {
                // FindResourceByName first matches any type exactly, so a clash with a resource of
                // another type also counts.
                ResourceBase other = FindResourceByName(_res.name, _res.GetType());
                valid = other == null;
            }

            if (valid)
            {
                // The resource leaves its old parent before AddReference; if AddReference then
                // fails, it has no parent link to this project.
                _res.parent?.RemoveReference(_res);
                if (AddReference(_res))
                {
                    _res.parent = this;
                    SetDirty();
                    return true;
                }
                return false;
            }
            return false;
        }

        public bool RemoveResource(ResourceBase _res)
        {
            if (_res == null)
            {
                return false;
            }
            // Only resources not in storage lose their resources entry here; stored ones are
            // removed through RemoveResourceFromStorage. Always returns true and clears the
            // parent.
            RemoveReference(_res);
            if (!storage.Contains(_res))
            {
                int index = resources.FindIndex(_resWeight => _resWeight.id == _res);
                if (index != -1)
                {
                    resources.RemoveAt(index);
                }
            }
            _res.parent = null;
            SetDirty();
            return true;
        }
        /// <summary>
        /// Lets other code raise the removal event without going through RemoveResourceFromStorage.
        /// </summary>
        public void Throw_ResourceRemoved(ResourceBase _res)
        {
            OnResourceRemoved?.Invoke(_res);
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            // Includes the project itself in the search, matching it by name and path.
            return GetResource(_resourceName, _resourcePath, _recursive, out _res, true);
        }

        /// <summary>
        /// Gets a list of all resources, for the .resource_order backup fn only, adapted from GetResourcesByType{object}.
        /// Project is excluded because listing that prevents clutter on first save when everything's new - and we dont need to save it.
        /// </summary>
        /// <returns>ResourceBases all in a flat list</returns>
        public List<ResourceBase> GetAllResources()
        {
            // Concatenates the type lists, skipping the project's own type, and gives null when no
            // type was indexed. With a single indexed type the internal list itself is returned;
            // with more, a new list is built.
            List<ResourceBase> result = null;

            foreach (var _keyValuePair in m_resourcesByType)
            {
                if (_keyValuePair.Key == typeof(GMProject))
                {
                    continue;
                }

                if (result == null)
                {
                    result = _keyValuePair.Value;
                }
                else
                {
                    result = result.Concat(_keyValuePair.Value).ToList();
                }
            }

            return result;
        }

        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res, bool _includeProject)
        {
            // Special resources - name as proxy resource
            if (("folders" == _resourceName && _resourcePath == "folders") || ("texturegroups" == _resourceName || "audiogroups" == _resourceName || "datafiles" == _resourceName || (_resourceName == name && _includeProject != false && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == path))))
            {
                _res = this;
                return true;
            }

            List<ResourceBase> hostedResources = new List<ResourceBase>();

            // A folder matches by name and a path prefix; once any folder matches, only folders
            // decide the answer. The hosted path must then equal _resourcePath + ".yy", else false
            // is returned without checking the other lists.
            IEnumerable<ResourceBase> maybe = Folders.Where(c => c?.name == _resourceName && (string.IsNullOrWhiteSpace(_resourcePath) || c.GetHostedFilePath().StartsWith(_resourcePath)));

            if (maybe.Any())
            {
                var exact = maybe.Where(c => c?.GetHostedFilePath() == _resourcePath + ".yy");
                if (exact.Any())
                {
                    _res = exact.First();
                    return true;
                }
                else
                {
                    _res = null;
                    return false;
                }
            }

            // Groups, included files, options and emitters need an exact hosted path unless the
            // path is blank, and the first match wins.
            maybe = TextureGroups.Where(c => c?.name == _resourceName && (string.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath));

            if (maybe.Any())
            {
                _res = maybe.First();
                return true;
            }

            maybe = AudioGroups.Where(c => c?.name == _resourceName && (string.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath));

            if (maybe.Any())
            {
                _res = maybe.First();
                return true;
            }

            maybe = IncludedFiles.Where(c => c?.name == _resourceName && (string.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath));

            if (maybe.Any())
            {
                _res = maybe.First();
                return true;
            }

            maybe = Options.Where(c => c?.name == _resourceName && (string.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath));

            if (maybe.Any())
            {
                _res = maybe.First();
                return true;
            }

            maybe = LibraryEmitters.Where(c => c?.name == _resourceName && (string.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath));

            if (maybe.Any())
            {
                _res = maybe.First();
                return true;
            }

            // Ordinary resources are matched through the resources list by name, and by hosted
            // path when one is given.
            maybe = resources.Where(c =>
            {
                if (c.id?.name == _resourceName)
                {
                    if (string.IsNullOrWhiteSpace(_resourcePath))
                    {
                        return true;
                    }
                    return c.id?.GetHostedFilePath() == _resourcePath;
                }
                return false;
            }).Select(c => c.id);

            if (!maybe.Any())
            {
                if (_recursive)
                {
                    // With recursion the search goes into other projects held as references, and
                    // stops at the first one that finds the resource.
                    maybe = references.Where(c => c.GetType() == typeof(GMProject) && c != this);
                    ResourceBase maybeBase = null;
                    foreach (GMProject _proj in maybe)
                    {
                        if (_proj.GetResource(_resourceName, _resourcePath, _recursive, out maybeBase))
                        {
                            break;  // from foreach
                        }
                    }
                    if (maybeBase != null)
                    {
                        _res = maybeBase;
                        return true;
                    }

                    foreach (ResourceBase cb in hostedResources)
                    {
                        IResourceContainer container = cb as IResourceContainer;
                        if (container?.GetResource(_resourceName, _resourcePath, _recursive, out maybeBase) == true)
                        {
                            break;  // from foreach
                        }
                    }

                    if (maybeBase != null)
                    {
                        _res = maybeBase;
                        return true;
                    }
                }
                _res = null;
                return false;
            }

            _res = maybe.First();
            return true;
        }

        #region Patchup Scheme

        #region Search for Linked Resource

        private void PatchInnerRefs(ResourceBase _res, Dictionary<string, List<ResourceLocator>> _resources)
        {
            // _resources maps names to locators: the key equal to _res.name holds places that
            // should point at _res itself, and any other key names a subresource found through the
            // container.
            Dictionary<string, List<ResourceLocator>> toProcess = _resources;

            IResourceContainer ircThis = _res as IResourceContainer;
            // A resource that is not a container but has subresource keys is logged and skipped
            // whole, including the entries that point at itself.
            if (ircThis == null && toProcess.Keys.Any(_k => _k != _res.name))
            {
                MessageIO.ShowDebugInfo("Subresources found but no container? " + _res.name);
                return;
            }

            foreach (var _kv in toProcess)
            {
                if (_kv.Key != _res.name)
                {
                    ResourceBase resFound = null;
                    // The subresource is looked up by name within _res's hosted file, searching
                    // recursively.
                    if (ircThis.GetResource(_kv.Key, _res.GetHostedFilePath(), true, out resFound))
                    {
                        for (int i = 0; i < _kv.Value.Count(); i++)
                        {
                            #region Property Assignment

                            // Each locator is tried as a property, then a field, then a list slot.
                            // A value is set only when the found resource's type equals or derives
                            // from the declared type, and the first accepted assignment moves on
                            // to the next locator.
                            Tuple<object, PropertyInfo> prop = _kv.Value[i].GetProperty();
                            if (prop != null)
                            {
                                if (resFound.GetType() == prop?.Item2.PropertyType || resFound.GetType().IsSubclassOf(prop?.Item2.PropertyType))
                                {
                                    prop.Item2.SetValue(prop.Item1, resFound);
                                    continue;
                                }
                            }

                            #region Field Assignment

                            Tuple<object, FieldInfo> field = _kv.Value[i].GetField();
                            if (field != null)
                            {
                                if (resFound.GetType() == field?.Item2.FieldType || resFound.GetType().IsSubclassOf(field?.Item2.FieldType))
                                {
                                    field.Item2.SetValue(field.Item1, resFound);
                                    continue;
                                }
                            }

                            #endregion

                            #region List Assignment

                            Tuple<System.Collections.IList, int> list = _kv.Value[i].GetListIndex();
                            if (list != null)
                            {
                                // GenericTypeArguments[0] is the list's element type; an index
                                // past the list's end is skipped but still counts as handled.
                                if (resFound.GetType() == list?.Item1.GetType().GenericTypeArguments[0] || resFound.GetType().IsSubclassOf(list?.Item1.GetType().GenericTypeArguments[0]))
                                {
                                    if (list.Item2 < list.Item1.Count)
                                    {
                                        list.Item1[list.Item2] = resFound;
                                    }
                                    continue;
                                }
                            }

                            #endregion

                            #endregion
                        }
                    }
                    else
                    {
                        // Locators whose subresource was not found are left unassigned.
                        MessageIO.ShowDebugInfo("Subresource not found " + _kv.Key + " on " + _res.name);
                    }
                }
                else
                {

                    for (int i = 0; i < _kv.Value.Count(); i++)
                    {
                        #region Property Assignment

                        Tuple<object, PropertyInfo> prop = _kv.Value[i].GetProperty();
                        if (prop != null)
                        {
                            if (_res.GetType() == prop?.Item2.PropertyType || _res.GetType().IsSubclassOf(prop?.Item2.PropertyType))
                            {
                                prop.Item2.SetValue(prop.Item1, _res);
                                continue;
                            }
                        }

                        #region Field Assignment

                        Tuple<object, FieldInfo> field = _kv.Value[i].GetField();
                        if (field != null)
                        {
                            if (_res.GetType() == field?.Item2.FieldType || _res.GetType().IsSubclassOf(field?.Item2.FieldType))
                            {
                                field.Item2.SetValue(field.Item1, _res);
                                continue;
                            }
                        }

                        #endregion

                        #region List Assignment

                        Tuple<System.Collections.IList, int> list = _kv.Value[i].GetListIndex();
                        if (list != null)
                        {
                            if (_res.GetType() == list?.Item1.GetType().GenericTypeArguments[0] || _res.GetType().IsSubclassOf(list?.Item1.GetType().GenericTypeArguments[0]))
                            {
                                if (list.Item2 < list.Item1.Count)
                                {
                                    list.Item1[list.Item2] = _res;
                                }
                                continue;
                            }
                        }

                        #endregion

                        #endregion
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Each pair is a resource file path relative to the project directory and the sortOrder to
        /// give the loaded resource. AddOptions appends options with order 0, and the End load
        /// state clears it.
        /// </summary>
        internal List<KeyValuePair<string, int>> ResourcePathsToLoad = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// Pending links: hosted file path to resource name to the locators waiting for that
        /// resource. Entries are removed once PatchReferences handles them.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<ResourceLocator>>> PatchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>();
        /// <summary>
        /// Old key to new key, applied at the start of PatchReferences and then cleared.
        /// </summary>
        private Dictionary<string, string> PatchupRedirects = new Dictionary<string, string>();

        /// <summary>
        /// Once true, AddIdReferenceLink ignores new links; LoadUpdate sets it after the patch pass
        /// and PreparePatchup resets it.
        /// </summary>
        private bool m_bPatchingDone = false;

        public void PreparePatchup()
        {
            m_bPatchingDone = false;
        }

        /// <summary>
        /// Returns at once when nothing is pending. The project's own file entries are patched
        /// first, then each listed resource whose hosted file differs, and each handled entry is
        /// removed, so calling again does nothing for them. Resources not in the list keep their
        /// entries.
        /// </summary>
        public void PatchReferences(IEnumerable<ResourceBase> _toPatch = null)
        {
            if (PatchupReferences.Count == 0)
            {
                return;
            }

            IEnumerable<ResourceBase> resPatchList = _toPatch ?? ResourcesToPatch();
            // Renames entries in ProjectInfo.Loading.PatchupReferences from old keys to new keys
            // before any patching.
            foreach (var _kv in PatchupRedirects)
            {
                if (ProjectInfo.Loading.PatchupReferences.TryGetValue(_kv.Key, out Dictionary<string, List<ResourceLocator>> key))
                {
                    ProjectInfo.Loading.PatchupReferences.Add(_kv.Value, key);
                    ProjectInfo.Loading.PatchupReferences.Remove(_kv.Key);
                }
            }

            Dictionary<string, List<ResourceLocator>> extRefs;
            if (PatchupReferences.TryGetValue(path, out extRefs))
            {
                PatchInnerRefs(this, extRefs);
                PatchupReferences.Remove(path);
            }

            foreach (ResourceBase res in resPatchList)
            {
                // The project's own file was handled above, so resources sharing that hosted path
                // are skipped.
                if (res != null && res.GetHostedFilePath() != path)
                {
                    if (PatchupReferences.TryGetValue(res.GetHostedFilePath(), out extRefs))
                    {
                        PatchInnerRefs(res, extRefs);
                        PatchupReferences.Remove(res.GetHostedFilePath());
                    }
                }
            }

            PatchupRedirects.Clear();
        }

        public ResourceBase FindResource(string _name, string _path)
        {
            // ResolveResourceLink is tried first; the full recursive scan below runs only when it
            // finds nothing.
            ResourceBase result = ResolveResourceLink(new ResourceLinkTarget()
            {
                name = _name,
                path = _path
            });

            if (result != null)
            {
                return result;
            }

            // Requires both an exact name and an exact hosted path, over every project resource
            // recursively.
            result = GetProjectResources(
                    _in => _in
                .Where(r => r?.name == _name && r?.GetHostedFilePath() == _path), true)
                    .FirstOrDefault();

            if (result != null)
            {
                return result;
            }

            return null;
        }

        #region Patchup Redirects

        /// <summary>
        /// Records that _source must later be set to the resource named _name in file _path: a call
        /// with path "a.yy" and name "b" appends to PatchupReferences["a.yy"]["b"].
        /// </summary>
        internal void AddIdReferenceLink(ResourceLocator _source, string _name, string _path)
        {
            //we're done with it!!
            if (m_bPatchingDone)
            {
                return;
            }

            // The table is locked because callers may record links from more than one thread.
            lock (PatchupReferences)
            {
                Dictionary<string, List<ResourceLocator>> keyedRes = null;
                if (!PatchupReferences.TryGetValue(_path, out keyedRes))
                {
                    keyedRes = new Dictionary<string, List<ResourceLocator>>();
                }

                List<ResourceLocator> nameKeyedRes = null;
                if (!keyedRes.TryGetValue(_name, out nameKeyedRes))
                {
                    nameKeyedRes = new List<ResourceLocator>();
                }

                nameKeyedRes.Add(_source);
                keyedRes[_name] = nameKeyedRes;
                PatchupReferences[_path] = keyedRes;
            }
        }

        /// <summary>
        /// A later redirect for the same old key replaces the earlier one.
        /// </summary>
        internal void AddIdReferenceRedirect(string _oldKey, string _newKey)
        {
            PatchupRedirects[_oldKey] = _newKey;
        }

        #endregion

        #endregion

        #region Serialisation Management Messages

        /// <summary>
        /// True during any load or save step, not only saving, and also whenever the serialiser
        /// flag is set.
        /// </summary>
        public bool isSaving
        {
            get
            {
                return mLoadSaveState != ProjectLoadSaveState.Stopped || ProjectInfo.UsingGMSCSerialiser;
            }
        }

        /// <summary>
        /// Source of the licensed platform modules, used to decide which options resources to load.
        /// It is the job of the host application to supply this.
        /// </summary>
        public static ILicenseModulesSource LicenseModules { get; set; }

        /// <summary>
        /// Runs the load loop on the calling thread until Stopped. A background task reads files
        /// into readBag while each pass of the loop deserialises at most one of them; the loop
        /// moves on only when every listed path has reported success or failure.
        /// </summary>
        private void LoadUpdate(ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed)
        {
            float lastProgress = 0;

            // Falls back to the project's own path when no project path is registered; only the
            // folder part is kept.
            string directory = ProjectInfo.GetProjectPath(this);
            if (string.IsNullOrWhiteSpace(directory))
            {
                directory = path;
            }
            directory = FileIO.FolderName(directory);
            // Reset error collections
            MissingResources.Clear();
            ErroredResources.Clear();

            // Watch for changes to project directory
            Watcher?.AddResource(this);

            List<KeyValuePair<bool, string>> filesComplete = new List<KeyValuePair<bool, string>>();

            m_bPatchingDone = false;
            // Filled by the reader task and drained one entry per pass of the loop below.
            ConcurrentBag<SResLoad> readBag = new ConcurrentBag<SResLoad>();

            // Makes sure the reader task is started only once, since the Resources case runs on
            // every pass.
            bool bOwnHandled = false;
            bool bReadComplete = false;
            try
            {
                do
                {
                    switch (this.mLoadSaveState)
                    {
                        case ProjectLoadSaveState.Begin:
                            {
                                // ResourceWeight entries are rebuilt as each resource is added;
                                // storage and the lookups are not cleared here.
                                resources.Clear();
                                mLoadSaveState = ProjectLoadSaveState.Resources;
                            }
                            break;

                        #region Load entire resource tree

                        case ProjectLoadSaveState.Resources:
                            {
                                if (!bOwnHandled)
                                {
                                    Task newTask = new Task(() =>
                                    {
                                        // AddOptions appends the options paths before the loop
                                        // reads ResourcePathsToLoad, so options files are read
                                        // first.
                                        AddOptions(directory);
                                        foreach (var _key in ResourcePathsToLoad)
                                        {
                                            string resPath = _key.Key;
                                            string resFile = "";
                                            try
                                            {
                                                string path = FileIO.PathCombine(directory, resPath);
                                                // A missing file still counts as complete (failed),
                                                // so the total can reach ResourcePathsToLoad.Count.
                                                if (!FileIO.CheckFileExists(path))
                                                {
                                                    lock (MissingResources)
                                                        MissingResources.Add(resPath);

                                                    lock (filesComplete)
                                                        filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));

                                                    continue;
                                                }

                                                resFile = FileIO.ReadTextFile(path);
                                                if (resFile == null)
                                                {
                                                    MessageIO.ShowDebugInfo("Could not load file: " + resPath);
                                                    lock (ErroredResources)
                                                        ErroredResources.Add(resPath);
                                                    lock (filesComplete)
                                                        filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));

                                                    continue;
                                                }


                                                lock (readBag)
                                                    readBag.Add(new SResLoad(resFile, resPath, _key.Value));
                                            }
                                            catch (Exception e)
                                            {
                                                System.Diagnostics.Debugger.Break();
                                                MessageIO.ShowDebugInfo($"Exception reading file: {resPath} :{e.Message}");
                                                lock (ErroredResources)
                                                    ErroredResources.Add(resPath);

                                                lock (filesComplete)
                                                    filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                            }
                                        }
                                        // Set only after every path is read or recorded; the loop
                                        // then waits for the bag to empty and the counts to match.
                                        bReadComplete = true;
                                    });
                                    newTask.Start();
                                    // only add options and start thread once...
                                    bOwnHandled = true;
                                }

                                // When the bag is empty on this pass the loop simply comes round
                                // again.
                                SResLoad entry = null;
                                lock (readBag)
                                    readBag.TryTake(out entry);
                                if (entry != null)
                                {

                                    string res = entry.json;
                                    string resPath = entry.resPath;
                                    int sortOrder = entry.sortOrder;

                                    try
                                    {
                                        // The default settings decide which concrete resource type
                                        // the JSON becomes.
                                        ResourceBase resBase = JsonConvert.DeserializeObject<ResourceBase>(res, JSONSerialiseInfo.DefaultSettings);

                                        //Load returns immediately in JSON load case
                                        resBase.Load(resPath,
                                            _result =>
                                            {
                                                // AddResourceToStorage is passed false, so the
                                                // resource is appended with weight 0 and no random
                                                // placement; the sortOrder from the load list is set
                                                // afterwards.
                                                lock (resources)
                                                {
                                                    if (!AddResourceToStorage(resBase, false))
                                                    {
                                                        System.Diagnostics.Debugger.Break();
                                                        MessageIO.ShowDebugInfo("Project already has this resource: " + resBase.name);
                                                    }

                                                    // set sort post add event
                                                    resBase.sortOrder = sortOrder;
                                                }

                                                lock (filesComplete)
                                                    filesComplete.Add(new KeyValuePair<bool, string>(true, resPath));


                                            },
                                            (_result, _progress) =>
                                            {
                                                return;
                                            },
                                            _result =>
                                            {
                                                lock (filesComplete)
                                                    filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                            }
                                        );
                                    }
                                    catch (Exception e)
                                    {
                                        System.Diagnostics.Debugger.Break();
                                        MessageIO.ShowDebugInfo("Exception loading json: " + res + e.Message);
                                        lock (ErroredResources)
                                            ErroredResources.Add(resPath);
                                        lock (filesComplete)
                                            filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                    }

                                    // Loading fills 0 to 0.85, patchup reports 0.9 and End 1.0; 40
                                    // of 100 files gives 0.34. Only increases are reported.
                                    float progress = (float)filesComplete.Count / (float)ResourcePathsToLoad.Count * (0.85f);
                                    if (lastProgress < progress)
                                    {
                                        lastProgress = progress;
                                        _onUpdate?.Invoke(this, progress);
                                    }
                                }
                            }

                            //Done threading, everything loaded?
                            if (bReadComplete && readBag.IsEmpty)
                            {
                                lock (filesComplete)
                                {
                                    if (filesComplete.Count == ResourcePathsToLoad.Count)
                                    {
                                        mLoadSaveState = ProjectLoadSaveState.Patchup;
                                    }
                                }
                            }

                            break;

                        #endregion

                        case ProjectLoadSaveState.Patchup:
                            {
                                Dictionary<string, Dictionary<string, List<ResourceLocator>>> bakedReferences = null;
                                // For an import load the table is copied first, because
                                // PatchReferences removes the entries it handles, and the copy is
                                // put back afterwards.
                                if (ProjectInfo.ImportLoad)
                                {
                                    bakedReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>(PatchupReferences);
                                }

                                PatchReferences(null);
                                m_bPatchingDone = true;

                                if (_onUpdate != null)
                                {
                                    _onUpdate(this, 0.9f);
                                }

                                // The resources hold refIds of other resources that need hooking up on load.
                                // This pass does this, but is separate because the resources have to all be available first.

                                // At this point the project is loaded, but not marked as clean.  so we invoke PostDeserialise to reset this flag,
                                // and also to do extra tasks like create child resources.
                                isDirty = false;
                                PostDeserialise(this);

                                if (ProjectInfo.ImportLoad)
                                {
                                    PatchupReferences = bakedReferences;
                                }

                                mLoadSaveState = ProjectLoadSaveState.End;
                            }
                            break;

                        case ProjectLoadSaveState.End:
                            // making sure the parents got setup
                            ResourcePathsToLoad.Clear();
                            foreach (ResourceBase res in GetProjectResources(ContainerSorting.None, false))
                            {
                                if (res.parent == null && res != this)
                                {
                                    res.parent = this;
                                    MessageIO.ShowDebugInfo("No parent for " + res.name);
                                }
                            }

                            // At this point the project has been filled in and set as clean (in PostDeserialise)
                            // so loading is complete, give the GUI a chance to update itself.
                            if (_onUpdate != null)
                            {
                                _onUpdate(this, 1.0f);
                            }
                            if (_onSuccess != null)
                            {
                                _onSuccess(this);
                            }
                            mLoadSaveState = ProjectLoadSaveState.Stopped;
                            break;
                    }
                } while (this.mLoadSaveState != ProjectLoadSaveState.Stopped);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debugger.Break();
                MessageIO.ShowDebugInfo("Project Load Exception, " + e.Message + e.StackTrace + e.InnerException?.StackTrace);
                // On any exception progress is closed at 1.0, _onFailed runs, the state stops and
                // any save task token is cancelled.
                _onUpdate?.Invoke(this, 1.0f);
                _onFailed?.Invoke(this);
                mLoadSaveState = ProjectLoadSaveState.Stopped;
                mCancelTask?.Cancel();
            }
        }

        /// <summary>
        /// Adds options file paths to ResourcePathsToLoad and returns them. A type is chosen when
        /// its name equals "GM" + module + "Options" ignoring case: modules ["X"] on Linux become
        /// ["X", "Linux"] and pick GMXOptions and GMLinuxOptions if metadata holds them.
        /// GMMainOptions is always added, and only files that exist are queued, each with order 0.
        /// </summary>
        public List<String> AddOptions(String projectPath)
        {
            // The running OS becomes "Linux", "Windows", "Mac" or "Unknown".
            string platform = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "Linux" : RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows" : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "Mac" : "Unknown";
            List<String> licensed = LicenseModules.Modules?.ToList() ?? new List<string>();
            // When none of the three desktop platforms is licensed, the current one is added so
            // its options still load.
            if (!licensed.Contains("Windows") && !licensed.Contains("Mac") && !licensed.Contains("Linux"))
            {
                licensed.Add(platform);
            }

            // Look for additional options resources from metadata
            SerialiseInfo.MetaData();
            List<System.Type> optionsToAdd = SerialiseInfo.MetaData().Where(_meta => licensed.Find(_x => _meta.type.Name.ToLower() == ("GM" + _x + "Options").ToLower()) != null).Select(metaData => metaData.type).ToList();

            if (!optionsToAdd.Contains(typeof(GMMainOptions)))
            {
                optionsToAdd.Add(typeof(GMMainOptions));
            }

            IList<string> thingsProviders = new OptionsListPathFinder().FindOptionsPathsFor(optionsToAdd);

            // Add option locations to load list
            List<string> result = new List<string>();
            foreach (string opt in thingsProviders)
            {
                //Due to a YYP bug where at least GMMainOptions is incorrectly specified, double-check the file exists
                if (FileIO.CheckFileExists(FileIO.PathCombine(projectPath, opt)))
                {
                    ResourcePathsToLoad.Add(new KeyValuePair<string, int>(opt, 0));
                    result.Add(opt);
                }
            }
            return result;
        }
        public override void Load(string _path, ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed)
        {
            // Sets Begin and runs the whole load synchronously; the callbacks run on this thread
            // before Load returns.
            mLoadSaveState = ProjectLoadSaveState.Begin;
            LoadUpdate(_project =>
            {
                _onSuccess(_project);
            },
            _onUpdate,
            _onFailed);
            return;
        }

        /// <summary>
        /// Runs on the task Save starts. The project file is written first if needed, then dirty
        /// options, emitters and resources in parallel and extensions one by one; the state moves
        /// on only when every resource has reported success or failure.
        /// </summary>
        private void SaveUpdate(ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed)
        {
            float lastProgress = 0;

            JsonSerializer serialiser = JSONSerialiseInfo.DefaultSerialiser;
            string fileName = ProjectInfo.GetProjectPath(this);
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = path;
            }
            // Resource paths are combined with this directory when writing.
            string projectDir = FileIO.FolderName(fileName);

            List<ResourceBase> toSave = null;
            List<ResourceBase> extensions = null;

            // create copy of list - we need this so the order we save in is set, so reload of project order is right
            List<ResourceWeight> saveResources = resources.ToList();

            List<KeyValuePair<bool, string>> filesComplete = new List<KeyValuePair<bool, string>>();
            try
            {
                do
                {
                    switch (this.mLoadSaveState)
                    {
                        case ProjectLoadSaveState.Begin:
                            {
                                // The project file and its .resource_order file are written only
                                // when the project is dirty or a full save is forced; any
                                // exception here goes to the outer catch and fails the save.
                                if (isDirty || mForceSave)
                                {
                                    SaveProjectFileWithoutExceptionHandling(projectDir);
                                }

                                if (!string.IsNullOrWhiteSpace(mSaveFrom))
                                {
                                    // The data files folder is copied only when the project has
                                    // included files.
                                    if (0 < IncludedFiles.Count)
                                    {
                                        string dataDir = FileIO.PathCombine(projectDir, DataFilesDir);
                                        FileIO.CopyFolder(FileIO.PathCombine(mSaveFrom, DataFilesDir), dataDir, null);
                                    }
                                    // put back post-build script if one is in the source folder
                                    try
                                    {
                                        // Copies .bat and .sh files at the top of the source
                                        // folder; errors here are only logged and do not fail the
                                        // save.
                                        foreach (string exe in Directory.GetFiles(mSaveFrom))
                                        {
                                            if (exe.EndsWith(".bat", StringComparison.OrdinalIgnoreCase) || exe.EndsWith(".sh", StringComparison.OrdinalIgnoreCase))
                                            {
                                                string destName = FileIO.PathCombine(projectDir, FileIO.GetFileName(exe));
                                                FileIO.CopyFile(exe, destName);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        MessageIO.ShowDebugInfo("Exception copying compile scripts: " + e.Message);
                                    }

                                }

                                mLoadSaveState = GMProject.ProjectLoadSaveState.Resources;
                            }
                            break;

                        #region Load or reload entire resource tree

                        case ProjectLoadSaveState.Resources:
                            {
                                // The lists are built once, since this state runs on every pass of
                                // the loop until all resources report.
                                if (toSave == null)
                                {
                                    toSave = new List<ResourceBase>();
                                    extensions = new List<ResourceBase>();
                                    foreach (GMOptionsBase _res in Options)
                                    {
                                        if (_res?.isDirty == true || this.mForceSave)
                                        {
                                            toSave.Add(_res);
                                        }
                                    }

                                    foreach (GMPSEmitter _res in LibraryEmitters)
                                    {
                                        if (_res?.isDirty == true || this.mForceSave)
                                        {
                                            toSave.Add(_res);
                                        }
                                    }

                                    // Extensions are set apart so that they are written one at a
                                    // time after the parallel batch; folders, groups and included
                                    // files are not written here.
                                    foreach (ResourceWeight _res in saveResources)
                                    {
                                        if (_res?.id?.isDirty == true || mForceSave)
                                        {
                                            if (typeof(GMExtension) == _res.id.GetType())
                                            {
                                                extensions.Add(_res.id);
                                            }
                                            else
                                            {
                                                toSave.Add(_res.id);
                                            }
                                        }
                                    }

                                    // Resources about to be written are put on the watcher's
                                    // ignore list, and each failure or the End state takes them
                                    // off again.
                                    foreach (ResourceBase res in toSave)
                                    {
                                        Watcher.IgnoreResource(res);
                                    }
                                    foreach (ResourceBase ext in extensions)
                                    {
                                        Watcher.IgnoreResource(ext);
                                    }

                                    // Writes one resource: copies its files from mSaveFrom when
                                    // set, serialises it indented, creates its folder and writes
                                    // the text, then calls its own Save. Each outcome adds one
                                    // entry to filesComplete.
                                    SaveResourceDelegate saveResource = new SaveResourceDelegate(resource =>
                                    {
                                        string resPath = FileIO.PathCombine(projectDir, resource.path);
                                        if (!string.IsNullOrWhiteSpace(mSaveFrom))
                                        {
                                            GMProject.CopyResourceFiles(resource, this.mSaveFrom, projectDir, null);
                                        }

                                        StringWriter sw = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);
                                        string outString = "";
                                        ResourceWriter jsonWriter;
                                        // Only the exact GMRoom type gets RoomResourceWriter;
                                        // every other resource gets ResourceWriter.
                                        if (resource.GetType() == typeof(GMRoom))
                                        {
                                            jsonWriter = new RoomResourceWriter(resource, sw);
                                        }
                                        else
                                        {
                                            jsonWriter = new ResourceWriter(resource, sw);
                                        }

                                        try
                                        {
                                            jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                                            serialiser.Serialize(jsonWriter, resource);
                                            outString = sw.ToString();
                                            sw.Close();
                                            sw.Dispose();

                                            FileIO.CreateFolder(FileIO.FolderName(resPath));
                                            // A failed write throws, so the catch below records
                                            // the failure and takes the resource off the ignore
                                            // list.
                                            if (!FileIO.WriteTextFile(resPath, outString)) throw new IOException("Could not write " + resPath);

                                            resource.Save(_result =>
                                            {
                                                lock (filesComplete)
                                                    filesComplete.Add(new KeyValuePair<bool, string>(true, resPath));
                                            },
                                            (_result, _progress) =>
                                            {
                                                // Progress inside one resource's save is added to
                                                // the overall progress reached so far.
                                                float progress = lastProgress + _progress;
                                                _onUpdate?.Invoke(this, progress);
                                            },
                                            _result =>
                                            {
                                                lock (filesComplete)
                                                    filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                            }
                                            );
                                        }
                                        catch (Exception e)
                                        {
                                            System.Diagnostics.Debugger.Break();
                                            Watcher.UnignoreResource(resource);
                                            MessageIO.ShowDebugInfo("Exception saving resource: " + outString + e.Message);
                                            lock (filesComplete)
                                                filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                        }

                                        lock (filesComplete)
                                        {
                                            // Progress is the share reported so far: 3 of 4 gives
                                            // 0.75. With nothing to save, 0/0 is NaN, the
                                            // comparison fails and no update is sent.
                                            float progress = (float)filesComplete.Count / (float)(toSave.Count + extensions.Count);
                                            if (lastProgress < progress)
                                            {
                                                lastProgress = progress;
                                                _onUpdate?.Invoke(this, progress);
                                            }
                                        }
                                    });

                                    // Do an initial progress update
                                    if (toSave.Any())
                                    {
                                        _onUpdate?.Invoke(this, 0);
                                    }

                                    // Finally: Iterate and save resources!
                                    Parallel.ForEach(toSave, (ResourceBase res, ParallelLoopState state) =>
                                    {
                                        saveResource(res);
                                    });

                                    foreach (ResourceBase ext in extensions)
                                    {
                                        saveResource(ext);
                                    }
                                }

                                // Stalled processing where that hasn't finished yet
                                lock (filesComplete)
                                {
                                    // Also checked on later passes, for resources whose Save
                                    // callbacks report after the first pass.
                                    float progress = (float)filesComplete.Count / (float)(toSave.Count + extensions.Count);
                                    if (lastProgress < progress)
                                    {
                                        lastProgress = progress;
                                        _onUpdate?.Invoke(this, progress);
                                    }

                                    // The state advances only when every resource has reported.
                                    // One failure stops the save and calls _onFailed, leaving
                                    // the project dirty.
                                    if (filesComplete.Count == (toSave.Count + extensions.Count))
                                    {
                                        // Any single false entry marks the whole save as failed.
                                        bool failed = false;
                                        foreach (var thing in filesComplete)
                                        {
                                            failed |= !thing.Key;
                                        }

                                        if (failed)
                                        {
                                            mLoadSaveState = ProjectLoadSaveState.Stopped;
                                            Watcher.UnignoreResource(this);
                                            foreach (ResourceBase savedRes in toSave)
                                            {
                                                Watcher.UnignoreResource(savedRes);
                                            }
                                            foreach (ResourceBase savedExt in extensions)
                                            {
                                                Watcher.UnignoreResource(savedExt);
                                            }
                                            _onFailed?.Invoke(this);
                                            this.mCancelTask.Cancel();
                                        }
                                        else
                                        {
                                            mLoadSaveState = ProjectLoadSaveState.Patchup;
                                        }
                                    }
                                }
                            }
                            break;

                        #endregion

                        case ProjectLoadSaveState.Patchup:
                            // Saving has no patch step, so this state only moves on.
                            mLoadSaveState = ProjectLoadSaveState.End;
                            break;

                        case ProjectLoadSaveState.End:
                            mLoadSaveState = ProjectLoadSaveState.Stopped;
                            // The project is marked clean and the copy source cleared only after
                            // every resource saved.
                            isDirty = false;
                            mSaveFrom = string.Empty;
                            needsRefresh = false;

                            // Let the GUI stuff know that the project has been saved, so it can update itself.
                            this.adapter<ResourceAdapter>()?.Save(null);

                            if (_onSuccess != null)
                            {
                                _onSuccess(this);
                            }
                            Watcher.UnignoreResource(this);

                            foreach (ResourceBase res in toSave)
                            {
                                Watcher.UnignoreResource(res);
                            }
                            foreach (ResourceBase ext in extensions)
                            {
                                Watcher.UnignoreResource(ext);
                            }
                            break;
                    }
                } while (this.mLoadSaveState != ProjectLoadSaveState.Stopped);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debugger.Break();
                MessageIO.ShowDebugInfo("Project Save Exception, " + e.Message);
                _onFailed?.Invoke(this);
                needsRefresh = false;
                mCancelTask.Cancel();
                mLoadSaveState = ProjectLoadSaveState.Stopped;
            }
        }

        /// <summary>
        /// Snapshot of the current resource and folder orders, written beside the project file.
        /// </summary>
        private GMResourceOrderFile MakeGMResourceOrderFileData()
        {
            var gmRof = GMResourceOrderFile.FromSortOrderFieldsOf(resources, Folders);
            return gmRof;
        }

        /// <summary>
        /// Applies a saved snapshot to the resources list and the folders.
        /// </summary>
        private void RestoreYYPOrderStateFrom(GMResourceOrderFile snapshot)
        {
            resources.SetResourceOrderFromConfig(snapshot);
            Folders.SetFolderOrderFromConfig(snapshot);
        }

        /// <summary>
        /// A file that cannot be read or parsed is logged and the orders already set are kept.
        /// </summary>
        private void ApplyResourceOrderFileIfPresent()
        {
            string resourceOrderPath = ResourceOrderPathFromYYPPath(ProjectInfo.GetProjectPath(this));
            if (FileIO.CheckFileExists(resourceOrderPath))
            {
                try
                {
                    var snapshot = JsonConvert.DeserializeObject<GMResourceOrderFile>(FileIO.ReadTextFile(resourceOrderPath), JSONSerialiseInfo.DefaultSettings);
                    RestoreYYPOrderStateFrom(snapshot);
                }
                catch (Exception e)
                {
                    MessageIO.ShowDebugInfo("Exception while trying to obtain Resource or Folder ordering from file '" + resourceOrderPath + "': " + e.Message);
                }
            }
        }

        private static string ResourceOrderPathFromYYPPath(string yypPathAndFileName)
        {
            // Swaps the extension: "a/b.yyp" becomes "a/b.resource_order".
            return FileIO.ChangeExtension(yypPathAndFileName, "resource_order");
        }

        private static void SaveObjectToPath(string savePath, object objectToSave)
        {
            JsonSerializer serialiser = JSONSerialiseInfo.DefaultSerialiser;

            StringWriter sw = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);

            string outString;
            // The writer is disposed before the buffer is read, so all written text is in sw.
            using (GMFormattedJsonTextWriter jsonWriter = new GMFormattedJsonTextWriter(sw))
            {
                jsonWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                serialiser.Serialize(jsonWriter, objectToSave);
            }

            outString = sw.ToString();

            // A bare file name has no folder, so no folder is created for it.
            string folder = FileIO.FolderName(savePath);
            if (!string.IsNullOrWhiteSpace(folder))
            {
                FileIO.CreateFolder(folder);
            }

            if (!FileIO.WriteTextFile(savePath, outString)) throw new IOException("Could not write " + savePath);
        }

        /// <summary>
        /// Forces every resource to be written; the flag is cleared in both callbacks, which also
        /// run when Save refuses or the project is read-only. Both callbacks are called without a
        /// null check.
        /// </summary>
        public void FullSave(ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed)
        {
            mForceSave = true;
            Save(
                delegate (ResourceBase _sender)
                {
                    mForceSave = false;
                    _onSuccess(_sender);
                },
                _onUpdate,
                delegate (ResourceBase _sender)
                {
                    mForceSave = false;
                    _onFailed(_sender);
                }
            );
        }

        /// <summary>
        /// Set before a save that should copy files from another project directory; the End save
        /// state resets it.
        /// </summary>
        public void SetSaveFrom(string _saveFrom)
        {
            mSaveFrom = _saveFrom;
        }

        /// <summary>
        /// Returns at once; the save runs on a new task, and the callbacks run on that task's
        /// thread.
        /// </summary>
        public override void Save(ResourceBase.OnLoadSaveSuccess _onSuccess, ResourceBase.OnLoadSaveUpdate _onUpdate, ResourceBase.OnLoadSaveFailed _onFailed)
        {
            if (ProjectLoadSaveState.Stopped != mLoadSaveState)
            {
                // A second save while one is running is refused through _onFailed.
                _onFailed?.Invoke(this);
                return;
            }

            // A read-only project reports success without writing anything.
            if (this.isReadOnly)
            {
                _onSuccess?.Invoke(this);
                return;
            }

            OnSaveBegin?.Invoke();

            mLoadSaveState = ProjectLoadSaveState.Begin;

            // The token only stops the task if cancelled before it starts; SaveUpdate cancels it
            // on failure.
            this.mCancelTask = new CancellationTokenSource();
            CancellationToken ct = this.mCancelTask.Token;

            mLoadSaveTask = new Task(delegate
            {
                Watcher.IgnoreResource(this);

                SaveUpdate(_onSuccess, _onUpdate, _onFailed);
            }, ct);

            mLoadSaveTask.Start();
            return;
        }

        /// <summary>
        /// The project is never entered in the unique name lookup.
        /// </summary>
        public override bool NameMustBeUnique()
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Clears the event handlers after the base deletion so subscribers are no longer held or
        /// called.
        /// </summary>
        public override void Delete()
        {
            base.Delete();

            OnActiveConfigChanged = null;
            OnConfigsChanged = null;
            OnResourceAdded = null;
            OnResourceRemoved = null;

            OnSaveBegin = null;
        }

        #region ID Link Processing

        public ResourceBase ResolveResourceLink(ResourceLinkTarget _target)
        {
            // A path starting with "folders" is first matched against folder paths exactly.
            string[] pathSplit = _target.path.Split('/');
            ResourceBase resFound = null;

            if (pathSplit.Length != 0)
            {
                if ("folders" == pathSplit[0])
                {
                    resFound = Folders.Find(folder => folder.path == _target.path);
                }
            }

            if (resFound != null)
            {
                return resFound;
            }

            ResourceBase resource = this;

            (resource as IResourceContainer)?.GetResource(_target.name, _target.path, false, out resFound);

            if (resFound != null)
            {
                return resFound;
            }

            // Last resort: a target naming the project itself resolves to the project.
            if (_target.name == resource.name)
            {
                return resource;
            }
            return null;
        }

        #endregion


        protected override bool Rename(string _newName)
        {
            bool successful = true;

            // nothing to do if only the case differs
            if (string.Equals(_newName, name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Active and Pending projects with a name follow the same steps; the Active branch
            // takes the project path from the project link and the Pending branch from this
            // instance. In any other state nothing is done and true is returned.
            if (IsActive && !string.IsNullOrEmpty(name))
            {
                // A validator returning false refuses the rename; no validator means the rename
                // goes ahead.
                ValidateResourceName validator = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.nameValidator;
                if (validator?.Invoke(this, _newName, true) == false)
                {
                    successful = false;
                }
                else
                {
                    if (name != null && !string.IsNullOrEmpty(path) && !this.isReadOnly)
                    {
                        // The actual yyp file
                        string oldPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(name), GetPath(name));
                        string toPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(_newName), GetPath(_newName));
                        if (FileIO.CheckFileExists(oldPath))
                        {
                            // An existing file with the new name is deleted first so the move can
                            // succeed.
                            if (FileIO.CheckFileExists(toPath))
                            {
                                FileIO.DeleteFile(toPath);
                            }
                            if (!FileIO.CheckFolderExists(FileIO.FolderName(toPath)))
                            {
                                FileIO.CreateFolder(FileIO.FolderName(toPath));
                            }
                            FileIO.MoveFile(oldPath, toPath);
                        }
                    }
                }

                if (successful)
                {
                    // The registered project path is updated, and every referenced resource is
                    // marked dirty so the next save writes them again.
                    ProjectInfo.RenameProjectPath(this, _newName);

                    if (!this.isReadOnly)
                    {
                        foreach (ResourceBase res in this.references)
                        {
                            res.SetDirty();
                        }

                        FileIO.RequestProjectSave(null);
                    }
                }
            }
            else if (State == ResourceState.Pending && !string.IsNullOrEmpty(name))
            {
                ValidateResourceName validator = (SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData)?.nameValidator;
                if (validator?.Invoke(this, _newName, true) == false)
                {
                    successful = false;
                }
                else
                {
                    if (name != null && !string.IsNullOrEmpty(path) && !isReadOnly)
                    {
                        // The actual yyp file
                        string oldPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this)), GetDirectory(name), GetPath(name));
                        string toPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this)), GetDirectory(_newName), GetPath(_newName));
                        if (FileIO.CheckFileExists(oldPath))
                        {
                            if (FileIO.CheckFileExists(toPath))
                            {
                                FileIO.DeleteFile(toPath);
                            }
                            if (!FileIO.CheckFolderExists(FileIO.FolderName(toPath)))
                            {
                                FileIO.CreateFolder(FileIO.FolderName(toPath));
                            }
                            FileIO.MoveFile(oldPath, toPath);
                        }
                    }
                }

                if (successful)
                {
                    ProjectInfo.RenameProjectPath(this, _newName);

                    if (!isReadOnly)
                    {
                        foreach (ResourceBase res in references)
                        {
                            res.SetDirty();
                        }
                        FileIO.RequestProjectSave(null);
                    }
                }
            }
            return successful;
        }

        /// <summary>
        /// Builds a detached project holding only the chosen resources. Audio and texture groups
        /// are kept in full, and configs is the same object as this project's. The room order keeps
        /// the group structure but only the chosen rooms.
        /// </summary>
        public GMProject MakeExportProject(HashSet<ResourceBase> _resources)
        {
            GMProject result = new GMProject()
            {
                resources = resources.Where(_res => _resources.Contains(_res.id)).ToResourceList(),
                Folders = Folders.Where(_folder => _resources.Contains(_folder)).ToResourceList(),
                IncludedFiles = IncludedFiles.Where(_incFile => _resources.Contains(_incFile)).ToResourceList(),
                LibraryEmitters = LibraryEmitters.Where(_emitter => _resources.Contains(_emitter)).ToResourceList(),
                mName = name,
                configs = configs,
                MetaData = new ResourceDictionary<string, string>(MetaData),
                AudioGroups = new ResourceList<GMAudioGroup>(AudioGroups),
                TextureGroups = new ResourceList<GMTextureGroup>(TextureGroups),
                Options = Options.Where(_res => _resources.Contains(_res)).ToResourceList(),
                defaultScriptType = defaultScriptType,
                isEcma = isEcma
            };

            var rooms = new HashSet<GMRoom>(_resources.Where(_res => _res is GMRoom).Select(_res => _res as GMRoom));
            var newOrder = new ResourceList<GMRoomOrderNode>();

            // Without chosen rooms the new project gets an empty room order, groups included.
            if (rooms.Count > 0)
            {
                foreach (GMRoomOrderNode node in mRoomOrderNodes)
                {
                    BuildExportRoomOrder(node, newOrder, rooms);
                }
            }

            result.RoomOrderNodes = newOrder;

            return result;
        }

        /// <summary>
        /// A node with null children is taken as a room node and added only if its room is
        /// exported, as the same node object. A group is always recreated with a new node, so empty
        /// groups remain.
        /// </summary>
        private void BuildExportRoomOrder(GMRoomOrderNode _node, IList<GMRoomOrderNode> _parentList, HashSet<GMRoom> _exportRooms)
        {
            if (_node.children == null)
            {
                //Is a room, assume parent is a list of RoomOrderNodes
                if (_exportRooms.Contains(_node.roomId))
                {
                    _parentList.Add(_node);
                }
            }
            else
            {
                //It's a group
                GMRoomOrderNode group = new GMRoomOrderNode(_node.groupName);
                _parentList.Add(group);

                foreach (GMRoomOrderNode child in _node.children)
                {
                    BuildExportRoomOrder(child, group.children, _exportRooms);
                }
            }
        }

        /// <summary>
        /// Returns false and logs the message instead of throwing.
        /// </summary>
        private bool SaveProjectFile(string projectDir)
        {
            try
            {
                SaveProjectFileWithoutExceptionHandling(projectDir);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowDebugInfo("SaveProjectFile Exception:" + e.Message);
                return false;
            }
        }
        private void SaveProjectFileWithoutExceptionHandling(string projectDir)
        {
            // The order fields are refreshed from sortOrder first so the file holds the current
            // order.
            foreach (ResourceWeight item in resources)
            {
                item.order = item.id.sortOrder;
            }
            foreach (GMFolder folder in Folders)
            {
                folder.order = folder.sortOrder;
            }

            // path is the project file name, so the file lands directly in projectDir.
            string projPath = FileIO.PathCombine(projectDir, path);

            GMResourceOrderFile vivaResourceFolder = MakeGMResourceOrderFileData();
            string vivaResourcePath = ResourceOrderPathFromYYPPath(projPath);

            // The project file is written before the .resource_order file; if the first write
            // throws, the second is not made.
            SaveObjectToPath(projPath, this);
            SaveObjectToPath(vivaResourcePath, vivaResourceFolder);
        }


        /// <summary>
        /// Details of one resource whose files ImportResources failed to copy, enough to retry the
        /// copy.
        /// </summary>
        public class CopyInfo
        {
            public ResourceBase Resource;
            public string SrcProjectDir;
            public string DestProjectDir;
            public string OrigName;
            public CopyInfo(ResourceBase _res, string _srcProjDir, string _destProjDir, string _origName)
            {
                Resource = _res;
                SrcProjectDir = _srcProjDir;
                DestProjectDir = _destProjDir;
                OrigName = _origName;
            }
        }

        /// <summary>
        /// Included files copy their single file, and a missing source leaves the result true.
        /// Other resources copy their whole directory from the one named by _origName to their
        /// current one. For non-extensions renamed on import, the old-named .yy is then deleted:
        /// origName "a", name "a_1" copies a's folder to a_1's and deletes "a.yy" there.
        /// </summary>
        public static bool CopyResourceFiles(ResourceBase _resource, string _srcProjectDir, string _destProjectDir, string _origName = null)
        {
            bool result = true;

            GMIncludedFile include = _resource as GMIncludedFile;
            GMExtension extension = _resource as GMExtension;

            if (include != null)
            {
                // Copy any included files to save dir
                string included = FileIO.PathCombine(include.filePath, include.name);
                string src = FileIO.PathCombine(_srcProjectDir, included);
                string dest = FileIO.PathCombine(_destProjectDir, included);
                string destDir = FileIO.PathCombine(_destProjectDir, include.filePath);

                if (FileIO.CheckFileExists(src))
                {
                    if (!FileIO.CheckFolderExists(destDir))
                    {
                        FileIO.CreateFolder(destDir);
                    }

                    result = FileIO.CopyFile(src, dest);
                }
            }
            else if (extension != null)
            {
                // GetDirectory with _origName gives the source folder and without it the
                // destination, so a renamed resource changes folder.
                string path = _resource?.GetDirectory(_origName);
                string dest = _resource?.GetDirectory();
                if (!string.IsNullOrEmpty(path))
                {
                    string src = FileIO.PathCombine(_srcProjectDir, path);
                    string toDir = FileIO.PathCombine(_destProjectDir, dest);

                    result = FileIO.CopyFolder(src, toDir, null);
                }
            }
            else
            {
                string path = _resource?.GetDirectory(_origName);
                string dest = _resource?.GetDirectory();

                if (!string.IsNullOrEmpty(path))
                {
                    string src = FileIO.PathCombine(_srcProjectDir, path);
                    string toDir = FileIO.PathCombine(_destProjectDir, dest);

                    result = FileIO.CopyFolder(src, toDir, null);

                    if (!string.IsNullOrEmpty(_origName) && _origName != _resource.name)
                    {
                        FileIO.DeleteFile(FileIO.PathCombine(toDir, _origName + ".yy"));
                    }
                }
            }
            return result;
        }

        public bool SaveAs(string _destPath, GMProject _sourceProj = null)
        {
            // Files are copied from the source project's folder, or this project's when none is
            // given.
            string src = FileIO.FolderName(ProjectInfo.GetProjectPath(_sourceProj ?? this));
            string dst = FileIO.PlatformSafePath(_destPath);

            foreach (ResourceWeight res in resources)
            {
                CopyResourceFiles(res.id, src, dst);
            }
            foreach (GMOptionsBase opt in Options)
            {
                CopyResourceFiles(opt, src, dst);
            }
            foreach (GMIncludedFile inc in IncludedFiles)
            {
                CopyResourceFiles(inc, src, dst);
            }
            foreach (GMPSEmitter em in LibraryEmitters)
            {
                CopyResourceFiles(em, src, dst);
            }

            // The result covers only the project file write; the copies above report nothing.
            return SaveProjectFile(_destPath);
        }

        /// <summary>
        /// if sourceProject passed, patch referencing will ensue with remaining references patched onthe global unified PatchReferences
        /// </summary>
        public List<ResourceBase> ImportResources(List<ResourceBase> _resList, GMProject _sourceProject, IResourceContainer _target = null, List<GMProject.CopyInfo> _failedCopies = null, bool _patchRefs = false)
        {
            // Import flags are set here and cleared at the end of the method.
            ProjectInfo.ImportProjectVersion = _sourceProject.loadedVersion;
            ProjectInfo.Importing = true;

            // Taken before any resource is imported, so the list holds only what this project
            // already had.
            IEnumerable<ResourceBase> toPatch = _patchRefs ? ResourcesToPatch() : null;

            // Folders are not imported themselves; they are recreated from each resource's parent
            // path below.
            List<ResourceBase> resList = _resList.Where(_res => _res != null && !(_res is GMFolder)).ToList();
            string src = FileIO.FolderName(ProjectInfo.GetProjectPath(_sourceProject));
            string dst = FileIO.FolderName(ProjectInfo.GetProjectPath(this));

            List<ResourceBase> imported = new List<ResourceBase>();

            foreach (ResourceBase res in resList)
            {
                #region Check for name duplicates

                // A clashing name gets a numeric suffix: with "a" and "a_1" taken, "a" becomes
                // "a_2". Only this project's lookup is checked, and only for names that must be
                // unique.
                int nameValidateId = 1;

                string nameSafe = res.name;
                string adjustedName = nameSafe;

                if (res.NameMustBeUnique())
                {
                    while (m_resourceNameLookup.ContainsKey(adjustedName))
                    {
                        adjustedName = nameSafe + "_" + nameValidateId++;
                    }
                }
                if (adjustedName != res.name)
                {
                    res.name = adjustedName;
                }

                // The original name is kept for locating the resource's files in the source
                // project.
                string oldName = nameSafe;

                #endregion

                #region Folder Management

                IResourceContainer target = this;

                // A parent path "folders/X/Y.yy" loses ".yy" and splits into "folders", "X", "Y".
                // "folders" is kept in the path but skipped, so "folders/X.yy" then
                // "folders/X/Y.yy" are looked up, each missing one created under the previous
                // target.
                if (_target == null)
                {
                    if (res.parent is GMFolder)
                    {
                        // Folders
                        string path = (res.parent as GMFolder).GetPath();
                        if (path.EndsWith(".yy"))
                        {
                            path = path.Remove(path.Length - 3);
                        }
                        string[] folders = path.Split('/');
                        string currentPath = string.Empty;
                        for (int i = 0; i < folders.Length; i++)
                        {
                            string folderComponent = folders[i];

                            currentPath += folderComponent;
                            if ("folders" != folderComponent)
                            {
                                GMFolder folder = FindFolder(currentPath + ".yy");
                                if (folder == null)
                                {
                                    MessageIO.ShowDebugInfo("Creating folder: " + currentPath);
                                    folder = new GMFolder();
                                    folder.name = folderComponent;
                                    bool success = false;
                                    if (target.AddResource(folder))
                                    {
                                        // sort order and inner hierarchy is established here in this call
                                        success = AddResourceToStorage(folder);
                                    }
                                    if (!success)
                                    {
                                        MessageIO.ShowDebugInfo("Failed to add folder: " + currentPath);
                                    }
                                }
                                target = folder;
                            }
                            currentPath += "/";

                        }
                    }
                }
                else
                {
                    target = _target;
                }
                #endregion

                bool success2 = false;

                MessageIO.ShowDebugInfo("Adding resource: " + res.name + " to " + (target as ResourceBase)?.name);
                // Actually move resource between projects
                GMProject oldParent = res.project;
                IResourceContainer oldContainer = res.parent as IResourceContainer;
                if (oldParent != null)
                {
                    oldParent.RemoveResourceFromStorage(res, false);
                    oldParent.RemoveResource(res);
                    if (oldContainer != null)
                    {
                        oldContainer.RemoveResource(res);
                    }
                    res.project = null;
                }

                if (!StorageContains(res))
                {
                    // AddResource returns false when the resource already has this parent; that
                    // case is accepted too.
                    if (target.AddResource(res) || res.parent == target)
                    {
                        IResourceContainer irc = res as IResourceContainer;
                        // Subresources of a container are pointed at this project as well.
                        if (irc != null && irc.ContainsSubResources())
                        {
                            foreach (ResourceBase child in irc.GetResources(ContainerSorting.None, true))
                            {
                                child.project = this;
                            }
                        }

                        Watcher.IgnoreResource(res);

                        if (!CopyResourceFiles(res, src, dst, oldName))
                        {
                            MessageIO.ShowDebugInfo("WARNING:failed to copy resource files for:" + oldName);
                            _failedCopies?.Add(new CopyInfo(res, src, dst, oldName));
                        }
                        Watcher.UnignoreResource(res);

                        // Passes the default true, so the resource is placed randomly and
                        // AddedToProject runs.
                        success2 = AddResourceToStorage(res);
                    }
                }

                if (success2)
                {
                    imported.Add(res);
                }
                else
                {
                    MessageIO.ShowDebugInfo("Failed to add: " + res.name);
                }

            }

            if (_patchRefs == true)
            {
                // take over the source project's pending references, dropping parent links and links anchored outside this project
                PatchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>(_sourceProject.PatchupReferences);
                foreach (var _singleFileReferences in PatchupReferences)
                {
                    foreach (var _thisResourceInFileIndex in _singleFileReferences.Value)
                    {
                        var list = _thisResourceInFileIndex.Value;
                        for (int _idx = 0; _idx < list.Count; _idx++)
                        {
                            var _refLocator = list[_idx];
                            var _propertyName = _refLocator.GetPropertyName();
                            var _refLocatorResContainer = _refLocator.GetAnchor();

                            bool process = false;
                            if (_propertyName == "parent")
                            {
                                process = true;
                            }
                            else if (_refLocatorResContainer?.project != this)
                            {
                                process = true;
                            }

                            if (process == true)
                            {
                                // After RemoveAt the next item shifts into this index, so the
                                // index steps back to check it.
                                list.RemoveAt(_idx);
                                _idx--;
                            }
                        }
                    }
                }

                // Only resources that were in this project before the import are patched.
                PatchReferences(toPatch);

                for (int i = 0; i < imported.Count; i++)
                {
                    var _resource = imported[i];
                    // this loop removes bad subref links - because we want ref'ers to refer to refs present in project, links to things missing on import need to be removed
                    RemoveBadRefProps(_resource, _sourceProject);

                    // now iterate any subs
                    var subcontainer = _resource as IResourceContainer;
                    if (subcontainer != null)
                    {
                        if (subcontainer.ContainsSubResources())
                        {
                            var refs = subcontainer.GetResources(ContainerSorting.None, true);
                            for (int j = 0; j < refs.Count(); j++)
                            {
                                var subres = refs.ElementAt(j);
                                RemoveBadRefProps(subres, _sourceProject);
                            }
                        }
                    }
                }
            }

            foreach (ResourceBase res in imported)
            {
                // PostImport runs on each imported resource after all are added and patched.
                res.PostImport(this);
            }
            // Cleared for every import, including those made without patching.
            PatchupReferences.Clear();

            ProjectInfo.Importing = false;
            Throw_Change("PostImportResources", this, false);

            return imported;
        }

        #region resource clearing on import
        // properties still referring to resources of the source project are nulled, and their patch entries dropped
        private void RemoveBadRefProps(ResourceBase _res, GMProject _sourceProject)
        {
            // Each matching property name is gathered first and nulled afterwards.
            // GetProperty(string) finds only public properties, so other names are skipped.
            List<ResourceBase.SIdRefProp> list = _res?.m_refPatchList;
            List<PropertyInfo> bads = null;

            if (list?.Any() == true)
            {
                foreach (var refer in list)
                {
                    if (refer?.resource?.project == _sourceProject)
                    {
                        try
                        {
                            PropertyInfo propertyInfo = _res.GetType().GetProperty(refer.propertyName);
                            if ((PropertyInfo)null != propertyInfo)
                            {
                                if (bads == null)
                                {
                                    bads = new List<PropertyInfo>();
                                }
                                bads.Add(propertyInfo);
                            }
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("ImportResources:CollectBadRefs exception: {0}", e.Message);
                        }
                    }
                }

                if (bads != null)
                {
                    foreach (var _propertyInfo in bads)
                    {
                        try
                        {
                            _propertyInfo.SetValue(_res, null);
                        }
                        catch (Exception e)
                        {
                            System.Console.WriteLine("ImportResources: exception nulling bad ref: {0}", e.Message);
                        }
                    }
                }

                // mop broken refs
                for (int _idx = 0; _idx < list.Count; _idx++)
                {
                    // Entries pointing to the source project are removed; stepping the index back
                    // keeps shifted items from being skipped.
                    if (list[_idx]?.resource?.project == _sourceProject)
                    {
                        list.RemoveAt(_idx);
                        _idx--;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Compares each folder's GetPath with the given path ignoring case; returns the first
        /// match or null.
        /// </summary>
        private GMFolder FindFolder(string _folderPath)
        {
            foreach (GMFolder folder in Folders)
            {
                if (folder.GetPath().Equals(_folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    return folder;
                }
            }
            return null;
        }

        #region SResLoad
        /// <summary>
        /// One file read by the loader task and waiting for the load loop to deserialise it, with
        /// the sortOrder it should get.
        /// </summary>
        private class SResLoad
        {
            public string json;
            public string resPath;
            public int sortOrder;
            public SResLoad(string _json, string _resPath, int _sortOrder)
            {
                json = _json;
                resPath = _resPath;
                sortOrder = _sortOrder;
            }
        }
        #endregion
    }
}
