/*
 * Holds a project's resource tree in memory and keeps several indexes in step through its add and
 * remove methods: a storage list, an ordered weight list, per-type lists and a name lookup, plus
 * separate lists for folders, audio and texture groups, included files and options. It also
 * manages a nested room order tree and a tree of build configs, raising change events when either
 * changes. Loading runs a state machine on the caller's thread: a background task reads files into
 * a bag, the loop deserialises them, then reference patch-up resolves links collected through
 * AddIdReferenceLink and PostDeserialise repairs state. Saving walks the same states on a task,
 * writing dirty resources in parallel and extensions one at a time. Export, SaveAs and import copy
 * resource files between project directories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.ResourcesLTS22;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Threading;
using System.Collections;
using System.Reflection;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// Project root resource, and also the container for top-level resources. Only members marked
    /// DataMember go into its serialised form, and that form is the project file whose name GetPath
    /// builds.
    /// </summary>
    [DataContract]
    public class GMProject : ResourceBase, IResourceContainer
    {
        /// <summary>
        /// Name of the sub-folder that holds included data files. SaveUpdate copies this folder
        /// when saving from another directory, and GetResource resolves this name to the project
        /// itself.
        /// </summary>
        public const string DataFilesDir = "datafiles";
        public const string DefaultConfigName = "Default";

        /// <summary>
        /// Pairs a resource with its position for the serialised resources list. id is written
        /// through ResourceLinkConverter, so the project file holds a link rather than the whole
        /// resource. order is refreshed from the resource's sortOrder before each save.
        /// </summary>
        private class ResourceWeight
        {
            [DataMember]
            [JsonConverter(typeof(ResourceLinkConverter))]
            public ResourceBase id;
            [DataMember]
            public int order;

            public ResourceWeight(ResourceBase _resource, int _weight)
            {
                id = _resource;
                order = _weight;
            }
        }

        /// <summary>
        /// One file's text, handed from the background reader in LoadUpdate to the deserialising
        /// loop, together with its relative path and the order value that came with it in
        /// ResourcePathsToLoad.
        /// </summary>
        private class SResLoad
        {
            public SResLoad(string _json, string _resPath, int _sortOrder)
            {
                json = _json;
                resPath = _resPath;
                sortOrder = _sortOrder;
            }
            public string json;
            public string resPath;
            public int sortOrder;
        }

        // Can not use IContainer here as it will cause serialiser to dump all resources to file for some reason.
        public readonly ProjectFileWatcher Watcher = new ProjectFileWatcher();

        #region SerializedMembers

        /// <summary>
        /// Ordered entries for ordinary resources; folders, groups, included files and options are
        /// not kept here. It is cleared at the Begin step of a load and rebuilt by
        /// AddResourceToStorage as each file finishes loading.
        /// </summary>
        [DataMember, UndoDisable]
        private ResourceList<ResourceWeight> resources = new ResourceList<ResourceWeight>();
        /// <summary>
        /// The setter is private because LoadUpdate replaces the whole list with a
        /// path-deduplicated copy before loading.
        /// </summary>
        [DataMember] public ResourceList<GMFolder> Folders { get; private set; } = new ResourceList<GMFolder>();
        [DataMember] public ResourceList<GMAudioGroup> AudioGroups { get; private set; } = new ResourceList<GMAudioGroup>();
        [DataMember] public ResourceList<GMTextureGroup> TextureGroups { get; private set; } = new ResourceList<GMTextureGroup>();
        [DataMember] public ResourceList<GMIncludedFile> IncludedFiles { get; private set; } = new ResourceList<GMIncludedFile>();
        /// <summary>
        /// Root of the config tree. The root's name is the config that DeleteConfig and
        /// RenameConfig refuse to touch, and it is the fallback GetConfigParent returns.
        /// </summary>
        private GMProjectConfig mConfigs = new GMProjectConfig();
        public event Action OnConfigsChanged;
        public event ActiveConfigCallback OnActiveConfigChanged;
        /// <summary>
        /// Serialised as a list of links, so the project file records which options exist. The
        /// option objects themselves are read from their own files, which AddOptions queues for
        /// loading.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(ResourceLinkListConverter<GMOptionsBase>))]
        public ResourceList<GMOptionsBase> Options = new ResourceList<GMOptionsBase>();
        /// <summary>
        /// Top level of the room order tree. A group node carries groupName and children; a room
        /// node carries roomId.
        /// </summary>
        private ResourceList<GMRoomOrderNode> mRoomOrderNodes = new ResourceList<GMRoomOrderNode>();

        public bool isReadOnly { get; set; }

        /// <summary>
        /// Json.NET calls a ShouldSerialize method named after a member to decide whether to write
        /// it. Returning false keeps isDnDProject out of written JSON, while an incoming value is
        /// still accepted on read.
        /// </summary>
        public bool ShouldSerializeisDnDProject()
        {
            return false;
        }
        /// <summary>
        /// Derived from defaultScriptType. The private setter lets a file that carries only this
        /// flag set the script type: true gives GMLVisual and false gives GML. It writes the
        /// backing field directly rather than through SetValueAndThrowChange.
        /// </summary>
        [DataMember]
        public bool isDnDProject
        {
            get
            {
                return defaultScriptType == eDefaultScriptType.GMLVisual;
            }
            private set
            {
                mDefaultScriptType = value ? eDefaultScriptType.GMLVisual : eDefaultScriptType.GML;
            }
        }
        private eDefaultScriptType mDefaultScriptType;
        [DataMember]
        public eDefaultScriptType defaultScriptType
        {
            get => GetValue(mDefaultScriptType);
            set => SetValueAndThrowChange(value, ref mDefaultScriptType);
        }
        private bool mIsEcma;
        [DataMember]
        public bool isEcma
        {
            get => GetValue(mIsEcma);
            set => SetValueAndThrowChange(value, ref mIsEcma);
        }

        [DataMember]
        public GMProjectConfig configs
        {
            get => GetValue(mConfigs);
            set => SetValueAndThrowChange(value, ref mConfigs);
        }
        public List<GMRoom> RoomOrder => GetFlatRoomOrderList();
        public GMRoom FirstRoom => GetFirstRoom();
        [DataMember]
        public ResourceList<GMRoomOrderNode> RoomOrderNodes
        {
            get => mRoomOrderNodes;
            private set => mRoomOrderNodes = value;
        }

        private ResourceDictionary<string, string> mMetaData = new ResourceDictionary<string, string>();
        /// <summary>
        /// Assigning a new dictionary marks the project dirty. Edits made to the dictionary's
        /// contents do not pass through this setter.
        /// </summary>
        [DataMember]
        public ResourceDictionary<string, string> MetaData
        {
            get => mMetaData;
            set
            {
                mMetaData = value;
                isDirty = true;
            }
        }

        /// <summary>
        /// TryGetValue sets val to null when the key is missing, so the default is returned
        /// explicitly rather than through val.
        /// </summary>
        public string MetaDataValue(string _key, string _defaultValue = null)
        {
            string val = _defaultValue;
            if (MetaData.TryGetValue(_key, out val))
            {
                return val;
            }
            return _defaultValue;
        }
        #endregion

        /// <summary>
        /// Holds every resource registered through AddResourceToStorage except folders, audio and
        /// texture groups and included files. Options live here as well as in Options. ContainsFile
        /// and GetContainingResource scan this list.
        /// </summary>
        private readonly List<ResourceBase> storage = new List<ResourceBase>();

        /// <summary>
        /// Maps a name to its resource, but only for resources whose NameMustBeUnique is true. A
        /// Dictionary with string keys and the default comparer matches case-sensitively, which is
        /// why FindResourceByName adds a case-insensitive fallback.
        /// </summary>
        private readonly Dictionary<string, ResourceBase> m_resourceNameLookup = new Dictionary<string, ResourceBase>();
        /// <summary>
        /// Keyed by exact runtime type. A subclass is listed under its own type, so asking for a
        /// base type does not return its subclasses.
        /// </summary>
        private readonly Dictionary<Type, List<ResourceBase>> m_resourcesByType = new Dictionary<Type, List<ResourceBase>>();

        public UndoStack ProjectUndo = new UndoStack();
        /// <summary>
        /// Pairs each file path (relative to the project folder) with an order value. It is filled
        /// before Load and by AddOptions, and cleared at the End step of a load.
        /// </summary>
        internal List<KeyValuePair<string, int>> ResourcePathsToLoad = new List<KeyValuePair<string, int>>();
        /// <summary>
        /// Hosted file path, then resource name, then the locators (property, field or list slot)
        /// that must point at that resource once it exists. AddIdReferenceLink fills it and
        /// PatchReferences drains it.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<ResourceLocator>>> PatchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>();
        /// <summary>
        /// Maps an old patch key to a new one. PatchReferences applies each pair to
        /// ProjectInfo.Loading's table and then clears this dictionary.
        /// </summary>
        private Dictionary<string, string> PatchupRedirects = new Dictionary<string, string>();

        public delegate void ResourceCallback(ResourceBase _res);
        public event ResourceCallback OnResourceAdded;
        public event ResourceCallback OnResourceRemoved;
        public event Action OnSaveBegin;

        /// <summary>
        /// Matches the version that Upgrade stamps after converting older JSON.
        /// </summary>
        public GMProject()
        {
            version = new SerialiseVersion(1, 6);
        }

        /// <summary>
        /// Returns the live internal list, not a copy, or null when no resource of exactly type T
        /// has been added. Callers must check for null and must not change the list.
        /// </summary>
        public List<ResourceBase> GetResourcesByType<T>()
        {
            List<ResourceBase> resList;
            m_resourcesByType.TryGetValue(typeof(T), out resList);
            return resList;
        }

        public List<ResourceBase> GetResourcesByType(Type _resType)
        {
            List<ResourceBase> resList;
            m_resourcesByType.TryGetValue(_resType, out resList);
            return resList;
        }

        /// <summary>
        /// Creates the list for a type on first use, so every key in m_resourcesByType has a list.
        /// </summary>
        private void AddResourceByType(ResourceBase _resource)
        {
            var forType = _resource.GetType();
            List<ResourceBase> resList;
            if(!m_resourcesByType.TryGetValue(forType, out resList))
            {
                resList = new List<ResourceBase>();
                m_resourcesByType[forType] = resList;
            }
            resList.Add(_resource);
        }

        /// <summary>
        /// An emptied list stays in the dictionary, so its type is still reported by
        /// GetKnownResourceTypes.
        /// </summary>
        private void RemoveResourceByType(ResourceBase _resource)
        {
            List<ResourceBase> resList;
            if(m_resourcesByType.TryGetValue(_resource.GetType(), out resList))
            {
                resList.Remove(_resource);
            }
        }

        /// <summary>
        /// A snapshot of the keys. It can include types whose lists are now empty.
        /// </summary>
        public List<Type> GetKnownResourceTypes()
        {
            return m_resourcesByType.Keys.ToList();
        }

        /// <summary>
        /// Returns the live lookup itself, so changes made by callers affect the project's name
        /// checks.
        /// </summary>
        public Dictionary<string, ResourceBase> GetNamedResources()
        {
            return m_resourceNameLookup;
        }

        /// <summary>
        /// First tries an exact, case-sensitive lookup by name. If that fails and a type is given,
        /// it scans that type's list ignoring case. Example: with "spr_A" stored, "SPR_a" finds it
        /// only when _resType is its exact type; with no type it returns null. A null name always
        /// gives null.
        /// </summary>
        public ResourceBase FindResourceByName(string _resName, Type _resType = null)
        {
            ResourceBase res = null;
            if (_resName != null)
            {
                m_resourceNameLookup.TryGetValue(_resName, out res);
            }
            if (res == null && _resName != null && (_resType != null))
            {
                //try looking via types by name
                res = GetResourcesByType(_resType)?.Find(_res => _resName.Equals(_res.name, StringComparison.OrdinalIgnoreCase));
            }
            return res;
        }

        /// <summary>
        /// Used on rename. The old key is removed first, then the new one is added. If the new name
        /// is already taken, Add throws; the exception is caught and logged and the existing entry
        /// for that name is kept.
        /// </summary>
        internal void UpdateResourceNameLookup(ResourceBase _resource, string _oldname, string _newname)
        {
            if (_resource.NameMustBeUnique())
            {
                if (!string.IsNullOrWhiteSpace(_oldname))
                {
                    m_resourceNameLookup.Remove(_oldname);
                }
                try
                {
                    m_resourceNameLookup.Add(_newname, _resource);
                }
                catch(Exception e)
                {
                    MessageIO.ShowDebugInfo("UpdateResourceName duplicate name exception..." + e.Message);
                }
            }
        }

        /// <summary>
        /// Returns false only when a non-group resource's name is already held by another non-group
        /// resource. When the new resource is a group and clashes, the existing entry is kept and
        /// true is returned. When the existing holder is a group, the real resource replaces it.
        /// Room items overwrite any entry without a check. Unnamed resources, and those with
        /// non-unique names, are skipped and return true.
        /// </summary>
        internal bool AddResourceNameLookup(ResourceBase _resource, bool _isRoomItem = false)
        {
            if (_resource.NameMustBeUnique() && !string.IsNullOrEmpty(_resource.name))
            {
                if (_isRoomItem)
                {
                    // this is horrible, but items can get added to the name lookup by deserialise (which makes it appear they already exist)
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
                        if (_resource is GMBaseGroup)
                        {
                            return true;
                        }
                        
                        ResourceBase extantRes;
                        if (m_resourceNameLookup.TryGetValue(_resource.name, out extantRes) && extantRes is GMBaseGroup)
                        {
                            //Prefer real resources over groups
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
        /// Mirrors AddResourceNameLookup's filter, so resources that were never entered are not
        /// looked up.
        /// </summary>
        internal void RemoveResourceNameLookup(ResourceBase _resource)
        {
            if (_resource.NameMustBeUnique() && !string.IsNullOrEmpty(_resource.name))
            {
                m_resourceNameLookup.Remove(_resource.name);
            }
        }

        /// <summary>
        /// The project reacts to external changes only when its own project file is among
        /// modifiedFiles, compared by file name and ignoring case.
        /// </summary>
        protected override bool isInterestedInModifications()
        {
            return modifiedFiles.Contains(GetHostedFilePath(), StringComparer.OrdinalIgnoreCase);
        }
        protected override bool isInterestedInDeletions()
        {
            return modifiedFiles.Contains(GetHostedFilePath(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs PostDeserialise on folders, groups and included files, then on storage resources.
        /// Included files also get the project as their parent. It then drops option objects from
        /// references, because they are reached through Options. The room order is repaired before
        /// the nodes' own PostDeserialise, so removed nodes are never processed.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            ProjectUndo.Owner = this;
            for (int i = 0, cnt = Folders.Count; i < cnt; ++i)
            {
                Folders[i].PostDeserialise(_project);
            }
            foreach (var audioGroup in AudioGroups)
            {
                audioGroup.PostDeserialise(_project);
            }
            foreach (var texGroup in TextureGroups)
            {
                texGroup.PostDeserialise(_project);
            }
            foreach (var incFile in IncludedFiles)
            {
                incFile.PostDeserialise(_project);
                incFile.parent = this;
            }
            for(int i = 0; i < storage.Count; ++i)
            {
                storage[i].PostDeserialise(_project);
            }
            // _project can be null, due to the way serialisation works, we need to find the options object if it was from an exported project
            foreach (var opt in references.Where(c => c is GMOptionsBase).Select(c => c as GMOptionsBase).ToList())
            {
                // The query is materialised with ToList first, because RemoveReference changes
                // references while the loop is running.
                RemoveReference(opt);
            }
            RepairRoomOrderNodes();
            foreach (var node in RoomOrderNodes)
            {
                node.PostDeserialise(null);
            }

            // Order corrections
            if (loadedVersion != null)
            {
                // Projects saved before 1.3 have no order values, so every container's sortOrder
                // is rebuilt from 0, A to Z with folders first, recursing into folders.
                if (loadedVersion < "1.3")
                {
                    // This version didn't have order values, so sort alphabetically with folders first
                    BuildResourceOrder(this, ContainerSorting.AtoZFoldersFirst);
                }
            }
        }

        /// <summary>
        /// Points each serialised list back at the project as its owner. Each list is null-checked
        /// before use.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            ProjectUndo.Owner = this;
            if (RoomOrderNodes != null)
            {
                RoomOrderNodes.Owner = this;
            }
            if (AudioGroups != null)
            {
                AudioGroups.Owner = this;
            }
            if (TextureGroups != null)
            {
                TextureGroups.Owner = this;
            }
            if (IncludedFiles != null)
            {
                IncludedFiles.Owner = this;
            }
            if (Options != null)
            {
                Options.Owner = this;
            }
            if (Folders != null)
            {
                Folders.Owner = this;
            }
        }

        /// <summary>
        /// Runs in two passes. First it removes top-level room nodes that have no room; group nodes
        /// are kept. Then, if the number of rooms differs from the number in the flattened order,
        /// it appends each room missing from the order to the root level and marks the project
        /// dirty. Example: 5 rooms but 4 in the order, so the fifth gets a new root node.
        /// </summary>
        private void RepairRoomOrderNodes()
        {
            var invalidNodes = RoomOrderNodes.Where(_id => (_id.roomId == null && !_id.IsGroupNode)).ToList();
            if (invalidNodes.Count > 0)
            {
                foreach (var list in invalidNodes)
                {
                    RoomOrderNodes.Remove(list);
                }
            }

            var rooms = GetResourcesByType<GMRoom>();
            if (rooms != null)
            {
                var order = GetFlatRoomOrderList();
                if (rooms.Count != order.Count)
                {
                    // The identity Select only adapts the list for Except, which compares by
                    // reference. Rooms already present anywhere in the tree are excluded.
                    var idList = order.Select(_id => _id);
                    var missingRooms = rooms.Except(idList);
                    foreach (var missRoom in missingRooms)
                    {
                        RoomOrderNodes.Add(new GMRoomOrderNode(missRoom as GMRoom)); // will be added at this level regardless of where it was
                    }
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Numbers items 0, 1, 2 and so on in the order the sort delegate returns them, and
        /// recurses into each folder, so every folder's children are numbered from 0 on their own.
        /// Example: a folder holding [b, a] sorted A to Z gives a=0 and b=1.
        /// </summary>
        public void BuildResourceOrder(IResourceContainer _container, ContainerSortDelegate _sort)
        {
            var sortList = _container.GetResources(_sort, false);
            int counter = 0;
            foreach (var res in sortList)
            {
                res.sortOrder = counter++;

                var folder = res as GMFolder;
                if(folder != null)
                {
                    BuildResourceOrder(folder, _sort);
                }
            }
        }

        /// <summary>
        /// Builds the project file name from the given name, then the current name, then an empty
        /// string. With both names null the result is ".yyp".
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return (_name ?? name ?? string.Empty) + ".yyp";
        }

        /// <summary>
        /// An empty directory puts the project file at the root of the project folder.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            return string.Empty;
        }

        /// <summary>
        /// Matches the runtime type exactly, so a subclass of T is not returned. Returns null when
        /// no option of that type exists.
        /// </summary>
        public T GetOptions<T>() where T : GMOptionsBase
        {
            foreach (var opt in Options)
            {
                if (typeof(T) == opt.GetType())
                {
                    return opt as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects ordinary resources in list order, then included files. With _recursive it adds
        /// the contents of any container among them, then folders, texture groups and audio groups.
        /// The project itself is always appended last, and then the sort delegate runs. Options are
        /// not included, which is why the config methods concatenate them separately.
        /// </summary>
        public IEnumerable<ResourceBase> GetProjectResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var sortList = new List<ResourceBase>();
            foreach (var res in resources)
            {
                sortList.Add(res.id);
            }
            foreach (var incFile in IncludedFiles)
            {
                sortList.Add(incFile);
            }

            if (_recursive)
            {
                foreach (var res in resources)
                {
                    ResourceBase resBase = res.id;
                    if (resBase is IResourceContainer)
                    {
                        sortList.AddRange((resBase as IResourceContainer).GetResources(ContainerSorting.None, _recursive));
                    }
                }
                foreach (var folder in Folders)
                {
                    sortList.Add(folder);
                }
                foreach (var group in TextureGroups)
                {
                    sortList.Add(group);
                }
                foreach (var group in AudioGroups)
                {
                    sortList.Add(group);
                }
            }
            sortList.Add(this);

            return _sort(sortList);
        }

        /// <summary>
        /// Lists the project first, then folders, groups, included files, options and ordinary
        /// resources. It does not recurse: sub-resources are patched by their host's
        /// PatchInnerRefs.
        /// </summary>
        private IEnumerable<ResourceBase> ResourcesToPatch()
        {
            var sortList = new List<ResourceBase> { this };
            foreach (var folder in Folders)
            {
                sortList.Add(folder);
            }
            foreach (var group in TextureGroups)
            {
                sortList.Add(group);
            }
            foreach (var group in AudioGroups)
            {
                sortList.Add(group);
            }
            foreach (var incFile in IncludedFiles)
            {
                sortList.Add(incFile);
            }
            sortList.AddRange(Options); //Not all options are in storage hense adding them here
            foreach (var res in resources)
            {
                sortList.Add(res.id);
            }
            return sortList;
        }

        /// <summary>
        /// A linear scan over storage only; folders, groups and included files are not checked.
        /// </summary>
        public bool ContainsFile(string _platformSafeFile)
        {
            foreach (var res in storage)
            {
                if (res.HandlesFile(_platformSafeFile))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first storage resource that handles the file, or null if none does.
        /// </summary>
        public ResourceBase GetContainingResource(string _platformSafeFile)
        {
            foreach (var res in storage)
            {
                if (res.HandlesFile(_platformSafeFile))
                {
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Routes by exact runtime type to the list AddResourceToStorage uses for that kind: audio
        /// groups, texture groups, included files, or Options for any options subclass. Anything
        /// else is looked for in storage. Each check is by reference.
        /// </summary>
        public bool StorageContains(ResourceBase _res)
        {
            if (_res.GetType() == typeof(GMAudioGroup))
            {
                return AudioGroups?.Find(x => x == _res as GMAudioGroup) != null;
            }
            else if (_res.GetType() == typeof(GMTextureGroup))
            {
                return TextureGroups?.Find(x => x == _res as GMTextureGroup) != null;
            }
            else if (_res.GetType() == typeof(GMIncludedFile))
            {
                return IncludedFiles?.Find(x => x == _res as GMIncludedFile) != null;
            }
            else if (_res.GetType().IsSubclassOf(typeof(GMOptionsBase)))
            {
                return Options?.Find(x => x == _res as GMOptionsBase) != null;
            }
            else if (storage == null)
            {
                return false;
            }

            return storage.Contains(_res);
        }

        /// <summary>
        /// Returns only the file-name part of path. With no path it asks the parent, and with
        /// neither it returns an empty string.
        /// </summary>
        public override string GetHostedFilePath()
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                return FileIO.GetFileName(path);
            }
            else if (parent != null)
            {
                return parent.GetHostedFilePath();
            }
            return string.Empty;
        }

        /// <summary>
        /// Rewrites the raw JSON to match the current layout before deserialisation, based on
        /// loadedVersion. Before 1.1 the configs block is removed. Before 1.3 each entry in
        /// resources is wrapped as an object with id and order. Before 1.4 the RoomOrder array is
        /// turned into RoomOrderNodes, each element becoming an object whose roomId is the old
        /// entry. The checks are cumulative, so a 1.0 file goes through all three.
        /// </summary>
        public override string Upgrade(string _object)
        {
            JObject _jsonObject = JObject.Parse(_object);

            if (loadedVersion < "1.1")
            {
                // Remove project configs
                // Before 1.1 config information was not stored on a per project basis
                _jsonObject.Remove("configs");
            }

            if (loadedVersion < "1.3")
            {
                // Convert to lists for order support
                var oldOrder = _jsonObject["resources"] as JArray;
                var newOrder = new JArray();
                int counter = 0;
                foreach (JObject token in oldOrder)
                {
                    var newToken = new JObject();
                    newToken["id"] = token;
                    newToken["order"] = JToken.FromObject(counter);
                    newOrder.Add(newToken);
                }
                _jsonObject["resources"] = newOrder;
            }

            if (loadedVersion < "1.4")
            {
                JArray oldRoomOrder = _jsonObject["RoomOrder"] as JArray;
                JArray outArr = new JArray();
                foreach (JObject token in oldRoomOrder)
                {
                    var newToken = new JObject(); // need to create a new object and match the format for the roomorder nodes
                    newToken["roomId"] = token;
                    outArr.Add(newToken);
                }
                _jsonObject["RoomOrderNodes"] = outArr;
            }
            
            // Set version after all upgrades checks are done
            version = new SerialiseVersion(1, 6);
            // The version is set first so that resourceVersion, which is written into the JSON
            // here, reflects the upgraded layout.
            _jsonObject["resourceVersion"] = resourceVersion.ToString();

            return JsonConvert.SerializeObject(_jsonObject, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Null commands are ignored. Commands are stored only while the project is Active, so
        /// changes made during load or while pending are not recorded on the undo stack.
        /// </summary>
        public override void StoreUndoCommand(IUndoCommand _undo)
        {
            if (_undo == null)
            {
                return;
            }

            if (ResourceState.Active == State)
            {
                ProjectUndo.StoreUndoCommand(_undo);
            }
        }

        /// <summary>
        /// The parent must be a group node, and the name must be non-empty; otherwise null is
        /// returned. An index of -1 appends. A larger index is clamped to the list length: index 10
        /// with 3 children inserts at 3.
        /// </summary>
        public GMRoomOrderNode AddRoomOrderGroup(string _name, GMRoomOrderNode _parent = null, int _insertIndex = -1)
        {
            if (_parent != null && !_parent.IsGroupNode)
                return null;

            if (!string.IsNullOrEmpty(_name))
            {
                var newGroup = new GMRoomOrderNode(_name);
                var childList = _parent == null ? mRoomOrderNodes : _parent.children;
                if (_insertIndex < 0)
                {
                    childList.Add(newGroup);
                }
                else
                {
                    _insertIndex = Math.Min(_insertIndex, childList.Count);
                    childList.Insert(_insertIndex, newGroup);
                }
                newGroup.parent = _parent;
                Throw_Change("RoomOrder");
                return newGroup;
            }
            return null;
        }

        /// <summary>
        /// Non-group nodes and null give false. A removed group's children go to the end of the
        /// root list, not to the group's own parent. false is also returned when the group was not
        /// found in its parent's list.
        /// </summary>
        public bool RemoveRoomOrderGroup(GMRoomOrderNode _groupNode)
        {
            if (_groupNode == null || !_groupNode.IsGroupNode)
                return false;

            var parentList = (_groupNode.parent?.children ?? mRoomOrderNodes);
            if (parentList.Remove(_groupNode))
            {
                //Move its children to the base level
                foreach (var child in _groupNode.children)
                {
                    child.parent = null;
                    mRoomOrderNodes.Add(child);
                }
                _groupNode.children.Clear();
                Throw_Change("RoomOrder");
                return true;
            }
            return false;
        }

        /// <summary>
        /// The children are inserted just after the group, in reverse, each at groupIndex + 1,
        /// which keeps their original order. Example: parent [X, G, Y] with G holding [a, b]
        /// becomes [X, G, a, b, Y]. The emptied group stays in the list.
        /// </summary>
        public bool UngroupRoomOrderGroup(GMRoomOrderNode _group)
        {
            if (!_group.IsGroupNode)
                return false;

            var parentList = _group.parent == null ? mRoomOrderNodes : _group.parent.children;
            if (parentList != null)
            {
                var groupIndex = parentList.IndexOf(_group);
                if (groupIndex != -1)
                {
                    for (int i = _group.children.Count - 1; i >= 0; i--)
                    {
                        var child = _group.children[i];

                        //Move up to parent level
                        parentList.Insert(groupIndex + 1, child);
                        child.parent = _group.parent;
                    }
                    _group.children.Clear();
                    Throw_Change("RoomOrder");
                    return true;
                }
            }
            return false;
        }

        /// <param name="_newParent">The new parent group, or null for root level</param>
        /// <param name="_insertIndex">Where in the list to put the node, -1 to put at the end</param>
        public int MoveRoomOrder(GMRoomOrderNode _node, GMRoomOrderNode _newParent = null, int _insertIndex = -1)
        {
            // Returns the node's new index, or -1 when the move is refused. A non-group target
            // parent and moving a node into itself are both refused.
            if (_newParent != null && !_newParent.IsGroupNode)
                return -1;
            
            if (_newParent == _node) // shouldn't happen
                return -1;
            
            var oldParentList = _node.parent == null ? mRoomOrderNodes : _node.parent.children;
            if (oldParentList == null)
            {
                Debug.Assert(false); // shouldn't happen
                return -1;
            }

            // A node not found in the list its parent implies means the tree is inconsistent, so
            // the move is abandoned before anything has changed.
            var removeIndex = oldParentList.IndexOf(_node);
            if (removeIndex < 0)
            {
                Debug.Assert(false); // shouldn't happen
                return -1;
            }

            //Remove it
            oldParentList.RemoveAt(removeIndex);

            //Add it back to the new parent
            var newParentList = _newParent?.children ?? mRoomOrderNodes;
            // Removing the node first shifts later positions down by one. Example: moving A from
            // [A, B, C, D] to index 3 gives [B, C, D], the index becomes 2, and the result is [B,
            // C, A, D], which lands before D as asked.
            if (newParentList == oldParentList && _insertIndex > 0 && _insertIndex > removeIndex)
            {
                //Adjust for the removed item
                --_insertIndex;
            }
            if (_insertIndex < 0)
            {
                newParentList.Add(_node);
            }
            else
            {
                _insertIndex = Math.Min(_insertIndex, newParentList.Count);
                newParentList.Insert(_insertIndex, _node);
            }
            _node.parent = _newParent;

            Throw_Change("RoomOrder");
            //The index of the added node in newParentList
            if (_insertIndex >= 0)
                return _insertIndex;
            return newParentList.Count - 1;
        }

        /// <summary>
        /// Non-group nodes, empty names and unchanged names return false without raising a change.
        /// </summary>
        public bool RenameRoomOrderGroup(GMRoomOrderNode _groupNode, string _newName)
        {
            if (_groupNode.IsGroupNode && !string.IsNullOrEmpty(_newName) && _newName != _groupNode.groupName)
            {
                _groupNode.groupName = _newName;
                Throw_Change("RoomOrder");
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null room returns false without searching.
        /// </summary>
        private bool RemoveFromRoomOrder(GMRoom _room)
        {
            if (_room == null)
                return false;
            return RemoveFromRoomOrder(_room, mRoomOrderNodes);
        }

        /// <summary>
        /// Searches depth first and removes only the first node that refers to the room, so any
        /// later duplicate stays in place.
        /// </summary>
        private bool RemoveFromRoomOrder(GMRoom _room, IList<GMRoomOrderNode> _nodes)
        {
            for (int i = 0; i < _nodes.Count; ++i)
            {
                var roomID = _nodes[i];
                if (roomID.roomId == _room)
                {
                    _nodes.RemoveAt(i);
                    return true;
                }
                else if (roomID.children != null)
                {
                    if (RemoveFromRoomOrder(_room, roomID.children))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a new list on every call by visiting root nodes in order and letting each collect
        /// its rooms, groups included.
        /// </summary>
        private List<GMRoom> GetFlatRoomOrderList()
        {
            List<GMRoom> flatList = new List<GMRoom>();
            foreach (var id in mRoomOrderNodes)
            {
                id.CollectRoomIds(flatList);
            }
            return flatList;
        }

        /// <summary>
        /// Returns the first top-level room, or the first room inside the first group that holds
        /// any. Empty groups are skipped, and null is returned when no room exists.
        /// </summary>
        private GMRoom GetFirstRoom()
        {
            foreach (var id in mRoomOrderNodes)
            {
                if (!id.IsGroupNode)
                    return id.roomId;
                var tmpList = new List<GMRoom>();
                id.CollectRoomIds(tmpList);
                if (tmpList.Any())
                    return tmpList.First();
            }
            return null;
        }

        /// <summary>
        /// An unknown config returns false. Selecting the config that is already active returns
        /// true without any undo entry or event. Otherwise an undo entry is stored before the value
        /// changes, and then the change and active-config events fire.
        /// </summary>
        public bool SetConfig(string _config)
        {
            if (!HasConfig(configs, _config))
            {
                return false;
            }
            if (_config != config)
            {
                StoreUndoCommand(PropertyUndoCommand<string>.Create(config, _config, this, "config"));

                config = _config;
                Throw_Change("config");
                OnActiveConfigChanged?.Invoke(config);
            }
            return true;
        }

        public bool HasConfig(string _config)
        {
            return HasConfig(configs, _config);
        }

        /// <summary>
        /// Refuses the root and unknown names. Names in the deleted subtree are gathered before it
        /// is detached, because after removal GetConfig can no longer reach them. If the active
        /// config was in that subtree, the project switches to the root. Example: deleting "Mobile"
        /// that has a child "Android" gives removedNames ["Mobile", "Android"].
        /// </summary>
        public bool DeleteConfig(string _config)
        {
            // can't delete the root config and don't try to delete one that doesn't exist
            if (_config == configs.name || !HasConfig(configs, _config)) 
            {
                return false;
            }

            // ConfigParent returns the root's name for a direct child of the root, so parentConfig
            // is found for every config that HasConfig accepted.
            string parent = ConfigParent(configs, _config);

            GMProjectConfig parentConfig = GetConfig(configs, parent);
            GMProjectConfig child = GetConfig(configs, _config);
            var removedNames = GetConfigNames(_config);
            // Remove the config from the parent children
            parentConfig.children.Remove(child);

            // The active config no longer resolves when it was the deleted one or one of its
            // descendants.
            if (GetConfig(configs, config) == null)
            {
                // We need to update the current config if the current config is deleted
                SetConfig(configs.name);
            }

            // Remove child config values - this should always be done last so that rollback of the above config doesn't leave the config in a broken state
            bool needsSave = false;
            // Each resource with config values is told about every removed name. If any of them
            // reports a change, one project save is requested after the loop.
            foreach (ResourceBase res in 
                GetProjectResources(ContainerSorting.None, false)
                              .Concat(Options)
                              .Concat(AudioGroups.Select(_audioGroup => _audioGroup))
                              .Concat(TextureGroups.Select(_texGroup => _texGroup))
                              )
            {
                if (res?.HasConfigValues == true)
                {
                    foreach (string name in removedNames)
                    {
                        needsSave |= res.ConfigDeleted(name);
                    }
                }
            }

            if (needsSave)
            {
                FileIO.RequestProjectSave();
            }
            OnConfigsChanged?.Invoke();
            SetDirty();
            return true;
        }

        /// <summary>
        /// Refuses the root, unknown configs, empty new names, and any new name already used
        /// anywhere in the tree, compared case-sensitively. The active config follows the rename,
        /// and resources holding values for the old name are told the new one.
        /// </summary>
        public bool RenameConfig(string _configName, string _newName)
        {
            // Cant rename the root, we also need to fail on empty strings
            if (_configName == configs.name)
            {
                return false;
            }

            // Check if config exists
            GMProjectConfig currConfig = GetConfig(configs, _configName);
            
            if(currConfig == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(_newName))
            {
                return false;
            }

            // check for name dupes
            var configNames = new List<string>();
            GetConfigNames(configs, configNames);
            if (configNames.Contains(_newName))
            {
                return false;
            }

            // perform rename
            currConfig.name = _newName;

            if (_configName == config)
            {
                config = _newName;
            }

            bool needsSave = false;
            foreach (ResourceBase res in
                GetProjectResources(ContainerSorting.None, false)
                              .Concat(Options)
                              .Concat(AudioGroups.Select(_audioGroup => _audioGroup))
                              .Concat(TextureGroups.Select(_texGroup => _texGroup))
                              )
            {
                if (res?.HasConfigValues == true)
                {
                    needsSave |= res.ConfigRenamed(_configName, _newName);
                }
            }
            if (needsSave)
            {
                FileIO.RequestProjectSave();
            }
            OnConfigsChanged?.Invoke();
            SetDirty();
            return true;
        }

        /// <summary>
        /// Names come out depth first with each parent before its children, so the root is first.
        /// </summary>
        public List<string> GetAvailableConfigs()
        {
            var list = new List<string>();
            GetConfigNames(configs, list);
            return list;
        }

        /// <summary>
        /// Returns the named config and all its descendants. An unknown name gives an empty list,
        /// because GetConfigNames skips null.
        /// </summary>
        public List<string> GetConfigNames(string _rootConfig)
        {
            var list = new List<string>();
            var config = GetConfig(configs, _rootConfig);
            GetConfigNames(config, list);
            return list;
        }

        /// <summary>
        /// Pre-order walk: a config's name is added before its children's.
        /// </summary>
        private void GetConfigNames(GMProjectConfig _config, List<string> _names)
        {
            if (_config != null)
            {
                _names.Add(_config.name);
                foreach (var child in _config.children)
                {
                    GetConfigNames(child, _names);
                }
            }
        }

        /// <summary>
        /// Depth-first, case-sensitive name search through the whole tree, including the root.
        /// </summary>
        private bool HasConfig(GMProjectConfig _stack, string _config)
        {
            if (_stack.name == _config)
            {
                return true;
            }
            foreach (var child in _stack.children)
            {
                if (HasConfig(child, _config))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// ConfigParent returns an empty string both for the root and for unknown names, and both
        /// cases fall back to the root's name.
        /// </summary>
        public string GetConfigParent(string _config)
        {
            var parent = ConfigParent(configs, _config);
            if (string.IsNullOrEmpty(parent))
            {
                return configs.name;
            }
            return parent;
        }

        /// <summary>
        /// Walks upward until the root. Example: with Default &gt; Mobile &gt; Android, "Android"
        /// gives ["Mobile", "Default"]. The root gives an empty list, and an unknown name gives
        /// just the root, through the fallback in GetConfigParent.
        /// </summary>
        public List<string> GetConfigParents(string _config)
        {
            var list = new List<string>();
            var thisConfig = _config;
            while (!string.IsNullOrEmpty(thisConfig) && thisConfig != configs.name)
            {
                thisConfig = GetConfigParent(thisConfig);
                list.Add(thisConfig);
            }
            return list;
        }

        /// <summary>
        /// Checks all direct children before going deeper, and returns the name of the config that
        /// holds the match. An empty string means nothing was found below _stack.
        /// </summary>
        private string ConfigParent(GMProjectConfig _stack, string _config)
        {
            string result = string.Empty;
            foreach (var child in _stack.children)
            {
                if (child.name == _config)
                {
                    return _stack.name;
                }
            }
            foreach (var child in _stack.children)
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
        /// Duplicates are checked only among the parent's direct children, so a name used elsewhere
        /// in the tree is accepted. An unknown parent returns false. No undo entry is stored.
        /// </summary>
        public bool CreateConfig(string _config, string _parent)
        {
            GMProjectConfig parent = GetConfig(configs, _parent);
            if(parent == null)
            {
                return false;
            }

            //fail if this config name already exists
            foreach (var child in parent.children)
            {
                if(child.name == _config)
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
        /// Depth-first; returns the first config whose name matches exactly, or null.
        /// </summary>
        private GMProjectConfig GetConfig(GMProjectConfig _stack, string _toFind)
        {
            GMProjectConfig found = null;
            if (_stack.name == _toFind)
            {
                return _stack;
            }
            foreach (var child in _stack.children)
            {
                found = GetConfig(child, _toFind);
                if(found != null)
                {
                    return found;
                }
            }
            return found;
        }


        #region IResourceContainer implementation
        /// <summary>
        /// Returning true lets NextOrderIndex treat the project as a parent whose children carry
        /// sort orders.
        /// </summary>
        public bool ContainsChildren() { return true; }
        public bool ContainsSubResources() { return false; }

        /// <summary>
        /// Starts from references, the project's direct children in the parent tree, not from
        /// storage. The recursive pass iterates a ToList copy, because sortList grows while the
        /// loop runs.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
        {
            var sortList = new List<ResourceBase>(references);
            if (_recursive)
            {
                foreach (var res in sortList.ToList())
                {
                    if (res is IResourceContainer)
                    {
                        sortList.AddRange((res as IResourceContainer).GetResources(ContainerSorting.None, _recursive));
                    }
                }
            }

            return _sort(sortList);
        }
        #endregion

        /// <summary>
        /// Returns one more than the largest sortOrder among the resource's siblings, or 0 when
        /// there is no container parent or no siblings. Example: siblings with 0, 3 and 1 give 4.
        /// If the resource is already listed under its parent, its own value counts as well.
        /// </summary>
        private int NextOrderIndex(ResourceBase _res)
        {
            int order = -1;
            IResourceContainer parent = _res.parent as IResourceContainer;
            if (parent != null && parent.ContainsChildren())
            {
                IEnumerable<ResourceBase> sortList = parent.GetResources(ContainerSorting.None, false);
                foreach (var res in sortList)
                {
                    order = Math.Max(order, res.sortOrder);
                }
            }
            return order + 1;
        }

        /// <summary>
        /// Files the resource in the list for its kind. A folder whose path already exists, or a
        /// group whose name already exists, returns false. Included files are always added.
        /// Options, and placeholder resources whose original type name ends in "Options", go to
        /// storage, and real options also go to Options. Everything else goes to storage, the
        /// weight list and the type index. _isRandom false is the loader's path.
        /// </summary>
        public bool AddResourceToStorage(ResourceBase _resource, bool _isRandom = true)
        {
            if (_resource is GMFolder)
            {
                GMFolder resAsFolder = _resource as GMFolder;
                if (_isRandom)
                {
                    resAsFolder.sortOrder = NextOrderIndex(_resource);
                }
                if (Folders.Find(x => x.path == _resource.path) == null)
                {
                    Folders.Add(resAsFolder);
                }
                else
                {
                    return false;
                }
            }
            else if (_resource is GMAudioGroup)
            {
                if (AudioGroups.Find(x => x.name == _resource.name) == null)
                {
                    AudioGroups.Add(_resource as GMAudioGroup);
                }
                else
                {
                    return false;
                }
            }
            else if (_resource is GMTextureGroup)
            {
                if (TextureGroups.Find(x => x.name == _resource.name) == null)
                {
                    TextureGroups.Add(_resource as GMTextureGroup);
                }
                else
                {
                    return false;
                }
            }
            else if (_resource is GMIncludedFile)
            {
                IncludedFiles.Add(_resource as GMIncludedFile);
            }
            else if (_resource.GetType().IsSubclassOf(typeof(GMOptionsBase)) || (_resource is DummyResource && (_resource as DummyResource).originalType.EndsWith("Options")))
            {
                storage.Add(_resource);
                if (_resource is GMOptionsBase) Options.Add(_resource as GMOptionsBase);
            }
            else
            {
                storage.Add(_resource);
                // A placeholder value is set here; the branches below, or the loader after this
                // call, replace it.
                _resource.sortOrder = -1; // have to set this as something else under the same project... this will be overwritten later
                if (!_isRandom)
                {
                    // this can only happen on an external import, where the storage doesn't know the order in the resource list yet, will be fixed later before save
                    ResourceWeight newOrder = new ResourceWeight(_resource, 0);
                    // During load the weight list's order value is irrelevant, because Begin
                    // cleared the list and order values are rewritten from sortOrder before every
                    // save.
                    resources.Add(newOrder);
                }
                else
                {
                    int newOrderVal = NextOrderIndex(_resource);
                    // Random.Next(n) returns 0 to n-1, and Next(0) returns 0, so the first
                    // resource goes in at index 0 and later ones at a random position in the
                    // weight list. The sort position itself comes from NextOrderIndex.
                    int rand = mRand.Next(resources.Count);
                    ResourceWeight newOrder = new ResourceWeight(_resource, newOrderVal);
                    resources.Insert(rand, newOrder);
                    _resource.sortOrder = newOrderVal;
                }
                AddResourceByType(_resource);
            }

            // Undo recording is suppressed while the project is assigned and events fire, and it
            // is restored on both the failing and the succeeding exit.
            _resource.UndoSuppressed = true;
            _resource.project = this;

            SetDirty();

            // When the name clashes with an existing non-group resource, the method returns false
            // before the added event, room order update or watcher registration.
            if (!AddResourceNameLookup(_resource))
            {
                _resource.UndoSuppressed = false;
                return false;
            }

            // Registering an event on an object maintains a strong reference to the children
            // We need to fire an add and remove event on the editors so they can unregister from events
            OnResourceAdded?.Invoke(_resource);

            // ProjectInfo.Loading is non-null while a project loads. Outside loading, a new room
            // is appended to the root of the room order. AddedToProject is called only for the
            // random-order path, not for loader adds.
            if (ProjectInfo.Loading == null)
            {
                if (_resource is GMRoom)
                {
                    // Ensure this new room is in our order list
                    var newNode = new GMRoomOrderNode(_resource as GMRoom);
                    mRoomOrderNodes.Add(newNode);
                    Throw_Change("RoomOrder");
                }

                if (_isRandom)
                {
                    // Notify resource if it's not being added by loader or adder ( e.g new or import );
                    _resource.AddedToProject(this);
                }
            }

            // Registers the resource with the file watcher so that external edits to its files are
            // noticed.
            Watcher?.AddResource(_resource);

            _resource.UndoSuppressed = false;
            return true;
        }

        /// <summary>
        /// Dispatches on exact runtime type, so subclasses of the folder, group and included-file
        /// types fall through to the storage branch. An options object is removed from Options only
        /// if it was found in storage. On success the removed event fires, the watcher forgets the
        /// resource, the project is marked dirty, and a room is dropped from the room order.
        /// </summary>
        public bool RemoveResourceFromStorage(ResourceBase _res)
        {
            if (_res == null)
            {
                return false;
            }

            bool rv = false;
            if (_res.GetType() == typeof(GMFolder))
            {
                rv = Folders.Remove(_res as GMFolder);
            }
            else if (_res.GetType() == typeof(GMAudioGroup))
            {
                rv = AudioGroups.Remove(_res as GMAudioGroup);
            }
            else if (_res.GetType() == typeof(GMIncludedFile))
            {
                rv = IncludedFiles.Remove(_res as GMIncludedFile);
            }
            else if (_res.GetType() == typeof(GMTextureGroup))
            {
                rv = TextureGroups.Remove(_res as GMTextureGroup);
            }
            else if (_res.GetType().IsSubclassOf(typeof(GMOptionsBase)))
            {
                rv = storage.Remove(_res);
                if (rv)
                {
                    Options.Remove(_res as GMOptionsBase);
                }
            }
            else
            {
                rv = storage.Remove(_res);
                if (rv)
                {
                    RemoveResourceByType(_res);
                }
            }
            if (rv)
            {
                //see note in AddResourceToStorage
                OnResourceRemoved?.Invoke(_res);
                Watcher.DeleteResource(_res);

                SetDirty();

                if (_res is GMRoom && RemoveFromRoomOrder(_res as GMRoom))
                {
                    Throw_Change("RoomOrder");
                }
            }
            return rv;
        }

        /// <summary>
        /// Attaches a resource to the project in the parent-child tree, which is separate from
        /// storage. The project itself, a resource already parented here, and a blank name are all
        /// rejected. While loading or converting it only re-parents, without name checks. Otherwise
        /// folders are validated by CoreValidation, and unique-name resources must not match any
        /// existing name.
        /// </summary>
        public bool AddResource(ResourceBase _res)
        {
            if (_res == this)
            {
                // We should never do this, it breaks the serialise and dependancy checks as we end up in a reference loop with ourselves
                return false;
            }

            if (_res.parent == this)
            {
                // already added, this can happen if we re-order resources after dragging and dropping onto project root
                return false;
            }

            if (string.IsNullOrWhiteSpace(_res.name))
            {
                return false;
            }

            // During load or conversion the tree already has its links, so the resource is only
            // moved under the project and no reference is added.
            if (ProjectInfo.Loading != null || ProjectInfo.Converting)
            {
                // we should not add resources to project while loading or converting or it will build a complete parent/child tree over the associations already there
                // where possible objects should only be added via import etc		
                // note that ComponentModel refreshes the ExpandableObjectConverter constantly we need to filter it out here for now
                if (_res.parent == this)
                {
                    // already in this project :)
                    return true;
                }
                if (_res.parent != null)
                {
                    _res.parent.RemoveReference(_res);
                }
                _res.parent = this;
                SetDirty();
                return true;
            }

            //Validate exists before addition or dupes will be returned
            bool nameValidation = true;
            if (_res is GMFolder)
            {
                // Folder names go through their own validator instead of the unique-name lookup.
                nameValidation = CoreValidation.CheckValidFolderName(this, _res.name);
            }
            else if (_res.NameMustBeUnique())
            {
                //check for dupe name
                ResourceBase existRes = FindResourceByName(_res.name, _res.GetType());
                // FindResourceByName also tries a case-insensitive match within the same type, so
                // "Foo" is refused when "foo" of that type exists.
                nameValidation = existRes == null;
            }

            if (nameValidation)
            {
                // Detaching from the old parent first keeps the resource under a single parent.
                if (_res.parent != null)
                {
                    _res.parent.RemoveReference(_res);
                }
                if (AddReference(_res))
                {
                    _res.parent = this;
                    // check for missing project prop in child resources, shouldn't happen with new workflow != null check should be redundant
                    foreach (var child in _res.references)
                    {
                        // Children take the moved resource's project value, so the whole branch
                        // points at the same project.
                        child.project = _res.project;
                    }
                    SetDirty();
                    return true;
                }
                return false; // couldn't add...
            }
            return false; // exists
        }

        /// <summary>
        /// Removes the resource from the project's children and, when it is not in storage, also
        /// from the weight list. A resource still in storage keeps its weight entry. Returns true
        /// for any non-null argument.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            if (_res == null)
            {
                return false;
            }
            RemoveReference(_res);
            if (!storage.Contains(_res))
            {
                // if not in storage then we need it from the resources list for patching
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
        /// Raises the removed event on its own, without touching storage or the lists.
        /// </summary>
        public void Throw_ResourceRemoved(ResourceBase _res)
        {
            OnResourceRemoved?.Invoke(_res); // auto fire the event for undo remove command that routes via the UI ( the undo shouldn't strictly have to know about the UI )
        }

        /// <summary>
        /// Delegates with _includeProject true, so the project's own name can match.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            return GetResource(_resourceName, _resourcePath, _recursive, out _res, true);
        }

        /// <summary>
        /// Some fixed names, and the project's own name when the path is blank or equals the
        /// project's path, resolve to the project itself. Otherwise it searches folders, texture
        /// groups, audio groups, included files, options and then ordinary resources, taking the
        /// first match by name and hosted path. With _recursive it also asks any child projects.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res, bool _includeProject)
        {
            if (("folders" == _resourceName && _resourcePath == "folders") ||
                ("texturegroups" == _resourceName) ||
                ("audiogroups" == _resourceName) ||
                (DataFilesDir == _resourceName) || (_resourceName == name && _includeProject != false && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == path)))
            {
                _res = this;
                return true;
            }

            List<ResourceBase> children = new List<ResourceBase>();

            IEnumerable<ResourceBase> resources = Folders.Where(c => c?.name == _resourceName &&
                (string.IsNullOrWhiteSpace(_resourcePath) || c.GetHostedFilePath().StartsWith(_resourcePath)));

            // When any folder matches by name and path prefix, the search ends here: only a folder
            // whose hosted path equals the given path plus ".yy" is accepted, and otherwise false
            // is returned without trying the other lists.
            if (resources.Any())
            {
                var items = resources.Where(c => c?.GetHostedFilePath() == (_resourcePath + ".yy"));
                if (items.Any())
                {
                    _res = items.First();
                    return true;
                }
                _res = null;
                return false;
            }

            resources = TextureGroups.Where(c => c?.name == _resourceName &&
                            (string.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath));

            if (resources.Any())
            {
                _res = resources.First();
                return true;
            }

            resources = AudioGroups.Where(c => c?.name == _resourceName &&
                            (string.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath));

            if (resources.Any())
            {
                _res = resources.First();
                return true;
            }

            resources = IncludedFiles.Where(c => c?.name == _resourceName &&
                            (string.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath));

            if (resources.Any())
            {
                _res = resources.First();
                return true;
            }

            resources = Options.Where(c => c?.name == _resourceName &&
                            (string.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath));

            if (resources.Any())
            {
                _res = resources.First();
                return true;
            }

            resources = this.resources.Where(c => c.id?.name == _resourceName && (string.IsNullOrWhiteSpace(_resourcePath) || c.id?.GetHostedFilePath() == _resourcePath)).Select(c => c.id);

            // Only when no ordinary resource matches does the recursive search run; a direct match
            // always takes priority.
            if (!resources.Any())
            {
                if (_recursive)
                {
                    // Only children whose exact type is GMProject are searched, and the project is
                    // excluded so it cannot recurse into itself.
                    var projects = references.Where(c => c.GetType() == typeof(GMProject) && c != this);
                    ResourceBase res = null;
                    foreach (var project in projects)
                    {
                        if ((project as GMProject).GetResource(_resourceName, _resourcePath, _recursive, out res))
                        {
                            break;
                        }
                    }
                    if (res != null)
                    {
                        _res = res;
                        return true;
                    }
                    foreach (var child in children)
                    {
                        if (child is IResourceContainer && (child as IResourceContainer).GetResource(_resourceName, _resourcePath, _recursive, out res))
                        {
                            break;
                        }
                    }
                    if (res != null)
                    {
                        _res = res;
                        return true;
                    }
                }

                _res = null;
                return false;
            }

            _res = resources.First();
            return true;
        }

        /// <summary>
        /// Each key names a resource: the host's own name patches the host itself, and any other
        /// key is looked up as a sub-resource through the host's GetResource, using the host's
        /// hosted path. Each locator is tried as a property, then a field, then a list slot. A
        /// value is written only when the resource's type equals the target type or derives from
        /// it; mismatches are skipped without a message.
        /// </summary>
        private void PatchInnerRefs(ResourceBase _res, Dictionary<string, List<ResourceLocator>> _resources)
        {
            IResourceContainer asContainer = _res as IResourceContainer;
            // A non-container with more than one key cannot resolve sub-resources, so all its keys
            // are skipped, including the one for its own name.
            if (asContainer == null && 1 < _resources.Count)
            {
                MessageIO.ShowDebugInfo("Subresources found but no container? " + _res.name);
                return;
            }

            foreach (var key in _resources)
            {
                if(key.Key != _res.name) //is a subresource
                {
                    ResourceBase resource = null;
                    // The search is recursive, so a sub-resource nested inside another
                    // sub-resource can still be found.
                    if (asContainer != null && asContainer.GetResource(key.Key, _res.GetHostedFilePath(), true, out resource))
                    {
                        for (int i = 0; i < key.Value.Count(); i++)
                        {
                            var prop = key.Value[i].GetProperty();
                            if (prop != null)
                            {
                                if (resource.GetType() == prop?.Item2.PropertyType ||
                                    resource.GetType().IsSubclassOf(prop?.Item2.PropertyType))
                                {
                                    prop.Item2.SetValue(prop.Item1, resource);
                                    continue;
                                }
                            }
                            var field = key.Value[i].GetField();
                            if (field != null)
                            {
                                if (resource.GetType() == field?.Item2.FieldType ||
                                    resource.GetType().IsSubclassOf(field?.Item2.FieldType))
                                {
                                    field.Item2.SetValue(field.Item1, resource);
                                    continue;
                                }
                            }
                            var list = key.Value[i].GetListIndex();
                            if (list != null)
                            {
                                // For a list slot the element type is read from the list's first
                                // generic argument. Example: a slot in a list of rooms accepts a
                                // GMRoom or a subclass of it.
                                if (resource.GetType() == list?.Item1.GetType().GenericTypeArguments[0] ||
                                    resource.GetType().IsSubclassOf(list?.Item1.GetType().GenericTypeArguments[0]))
                                {
                                    list.Item1[list.Item2] = resource;
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageIO.ShowDebugInfo("Subresource not found " + key.Key + " on " + _res.name);
                    }
                }
                else //is item on resource
                {
                    for (int i = 0; i < key.Value.Count(); i++)
                    {
                        var prop = key.Value[i].GetProperty();
                        if (prop != null)
                        {
                            if (_res.GetType() == prop?.Item2.PropertyType ||
                                _res.GetType().IsSubclassOf(prop?.Item2.PropertyType))
                            {
                                prop.Item2.SetValue(prop.Item1, _res);
                                continue;
                            }
                        }
                        var field = key.Value[i].GetField();
                        if (field != null)
                        {
                            if (_res.GetType() == field?.Item2.FieldType ||
                                _res.GetType().IsSubclassOf(field?.Item2.FieldType))
                            {
                                field.Item2.SetValue(field.Item1, _res);
                                continue;
                            }
                        }
                        var list = key.Value[i].GetListIndex();
                        if (list != null)
                        {
                            if (_res.GetType() == list?.Item1.GetType().GenericTypeArguments[0] ||
                                _res.GetType().IsSubclassOf(list?.Item1.GetType().GenericTypeArguments[0]))
                            {
                                list.Item1[list.Item2] = _res;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once set, AddIdReferenceLink ignores new links, so nothing created after patch-up is
        /// queued. LoadUpdate and PreparePatchup reset it, and the Patchup step sets it.
        /// </summary>
        bool m_bPatchingDone = false;

        public void PreparePatchup()
        {
            m_bPatchingDone = false;
        }

        /// <summary>
        /// With nothing queued it returns at once, leaving any redirects in place. Otherwise
        /// redirects are applied to ProjectInfo.Loading's table, then the project's own entry is
        /// patched, then each resource whose hosted path has an entry. Each entry used is removed,
        /// and entries with no matching resource stay in the table.
        /// </summary>
        public void PatchReferences()
        {
            if (PatchupReferences.Count == 0)
            {
                return;
            }
            var resToPatch = ResourcesToPatch();

            foreach(var redirect in PatchupRedirects)
            {
                Dictionary<string, List<ResourceLocator>> refs;
                // This reads ProjectInfo.Loading directly, so PatchReferences may run only while a
                // load is in progress, not on a project at rest.
                if (ProjectInfo.Loading.PatchupReferences.TryGetValue(redirect.Key, out refs))
                {
                    ProjectInfo.Loading.PatchupReferences.Add(redirect.Value, refs);
                    ProjectInfo.Loading.PatchupReferences.Remove(redirect.Key);
                }
            }

            Dictionary<string, List<ResourceLocator>> _references;
            // Option files are no longer stored in storage, these resources get updated when the parent project is being updated, so we can just ignore it here.
            if (PatchupReferences.TryGetValue(path, out _references))
            {
                PatchInnerRefs(this, _references);
                PatchupReferences.Remove(path);
            }

            foreach (var _res in resToPatch)
            {
                // Resources hosted in the project file were patched just above as part of the
                // project's entry, so they are skipped here.
                if(_res == null || _res.GetHostedFilePath() == path)
                {
                    continue;
                }

                if (PatchupReferences.TryGetValue(_res.GetHostedFilePath(), out _references))
                {
                    PatchInnerRefs(_res, _references);
                    PatchupReferences.Remove(_res.GetHostedFilePath());
                }
            }

            PatchupRedirects.Clear();
        }

        /// <summary>
        /// Tries link resolution first, then a recursive scan of all project resources for an exact
        /// name and hosted-path match. Returns null if neither finds it.
        /// </summary>
        public ResourceBase FindResource(string _name, string _path)
        {
            ResourceLinkTarget target = new ResourceLinkTarget();
            target.name = _name;
            target.path = _path;
            ResourceBase res = ResolveResourceLink(target);
            if (res != null)
            {
                return res;
            }

            res = GetProjectResources((_in) =>
                                      {
                                          return _in.Where(r => r?.name == _name && r?.GetHostedFilePath() == _path);
                                      }, true)
                    .FirstOrDefault();
            if (res != null)
            {
                return res;
            }

            return null;
        }

        /// <summary>
        /// Queues a locator under path, then name. Example: adding L1 and L2 for name "a" at path
        /// "p" gives PatchupReferences["p"]["a"] = [L1, L2]. The lock guards the shared table
        /// against concurrent callers, and nothing is queued once patching is done.
        /// </summary>
        internal void AddIdReferenceLink(ResourceLocator _source, string _name, string _path)
        {
            if (m_bPatchingDone)
                return;

            lock (PatchupReferences)
            {
                Dictionary<string, List<ResourceLocator>> entities = null;
                if (!PatchupReferences.TryGetValue(_path, out entities))
                {
                    entities = new Dictionary<string, List<ResourceLocator>>();
                }

                List<ResourceLocator> resources = null;
                if (!entities.TryGetValue(_name, out resources))
                {
                    resources = new List<ResourceLocator>();
                }

                resources.Add(_source);
                entities[_name] = resources;
                PatchupReferences[_path] = entities;
            }
        }

        /// <summary>
        /// Last write wins for a given old key.
        /// </summary>
        internal void AddIdReferenceRedirect(string _oldKey, string _newKey)
        {
            PatchupRedirects[_oldKey] = _newKey;
        }
        #region FileLoadSave

        /// <summary>
        /// True for any load or save in progress, since both use the same state field. Save refuses
        /// to start while this is true.
        /// </summary>
        public bool isSaving
        {
            get
            {
                return (mLoadSaveState != ProjectLoadSaveState.Stopped);
            }
        }
        /*  this would be beter in the loadsave, but because this class doesn't use ResourceBase::Impl we need shared variables in this class to execute our model
			because of the complexity of keeping track of load / save / progress I'm not trying to make it thread safe
			this code assumes a single thread coordinator and many child threads that are appending finished nodes to a concurrent bag
		*/
        private enum ProjectLoadSaveState
        {
            Begin,
            Resources,
            Patchup,
            End,
            Stopped
        }

        // static because is called should only be referenced by a single project in one IDE instance.
        private static Random mRand = new Random();

        /// <summary>
        /// Starts as Stopped. Load and Save set Begin and then drive Begin, Resources, Patchup, End
        /// and back to Stopped; any exception in either loop also lands on Stopped.
        /// </summary>
        private ProjectLoadSaveState mLoadSaveState = ProjectLoadSaveState.Stopped;
        /// <summary>
        /// Paths that were listed for loading but had no file on disk. Cleared at the start of each
        /// load.
        /// </summary>
        public List<String/*path*/> MissingResources = new List<string>();
        /// <summary>
        /// Paths whose read failed, threw, or whose JSON failed to deserialise. Cleared at the
        /// start of each load.
        /// </summary>
        public List<String/*path*/> ErroredResources = new List<string>();
        // used after load so we know which resources we couldn't add to the list
        public List<String/*path*/> LostResources = new List<string>();

        /// <summary>
        /// AddOptions reads Modules from this without a null check, so it needs a value before any
        /// project loads.
        /// </summary>
        public static ILicenseModulesSource LicenseModules { get; set; }

        /// <summary>
        /// Created by Save. The token is only passed to the Task constructor, and cancelling a
        /// token after the task has started does not stop a delegate that is already running.
        /// </summary>
        private CancellationTokenSource mCancelTask;
        private Task mLoadSaveTask;

        // mostly to repair broken projects
        // even though it tries to copy all datafiles there is no easy way around this... we overwrite config files if in use also
        private string mSaveFrom = "";
        /// <summary>
        /// Set by FullSave so that the project file and every option and resource are written,
        /// dirty or not.
        /// </summary>
        private bool mForceSave = false;

        /// <summary>
        /// Runs synchronously on the caller's thread until the state reaches Stopped, so the caller
        /// must set Begin first, as Load does. The project folder comes from ProjectInfo or,
        /// failing that, from path.
        /// </summary>
        private void LoadUpdate(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            float lastProgress = 0f;
            string directory = ProjectInfo.GetProjectPath(this);
            if (string.IsNullOrWhiteSpace(directory))
            {
                directory = path;
            }
            directory = FileIO.FolderName(directory);
            MissingResources.Clear();
            ErroredResources.Clear();

            // Register our watcher to monitor modification of the project file itself
            Watcher?.AddResource(this);
            
            // One entry per finished path, true for success and false for failure. Comparing its
            // count with ResourcePathsToLoad decides when loading is finished.
            List<KeyValuePair<bool, string>> filesComplete = new List<KeyValuePair<bool, string>>();
            m_bPatchingDone = false;

            ConcurrentBag<SResLoad> readBag = new ConcurrentBag<SResLoad>();
            bool fileReaderStarted = false;
            bool bReadComplete = false;

            // Dedupe folders by path
            var ordered = Folders.ToList();
            // After sorting by path, DistinctBy keeps the first folder for each path, so a path
            // that appears twice in the project file yields one folder. Sorting uses string
            // CompareTo, which is culture-sensitive.
            ordered.Sort((GMFolder a, GMFolder b) => { return a.path.CompareTo(b.path); });
            Folders = new ResourceList<GMFolder>(ordered.ToList().DistinctBy(f => f.path));

            try
            {
                while (ProjectLoadSaveState.Stopped != mLoadSaveState)
                {
                    switch (mLoadSaveState)
                    {
                        case ProjectLoadSaveState.Begin:
                            // The weight list is rebuilt from the files that actually load, so
                            // entries from the project file are dropped here.
                            resources.Clear();
                            mLoadSaveState = ProjectLoadSaveState.Resources;
                            break;

                        case ProjectLoadSaveState.Resources:
                            {
                                if (!fileReaderStarted)
                                {
                                    // Runs on a separate task so that disk reads overlap with
                                    // deserialisation on this thread. AddOptions runs inside the
                                    // task and appends option files to ResourcePathsToLoad before
                                    // the loop starts, so the total grows after loading has begun.
                                    Task spawnFileReaderBackground = new Task(() =>
                                    {
                                        AddOptions(directory);

                                        foreach (var resPath in ResourcePathsToLoad)
                                        {
                                            string resPathRelative = resPath.Key;
                                            string resJson = "";
                                            try
                                            {
                                                var readPath = FileIO.PathCombine(new string[] { directory, resPathRelative });
                                                // A missing file counts as a completed failure, so
                                                // the completion check can still reach the total.
                                                if (!FileIO.CheckFileExists(readPath))
                                                {
                                                    lock (MissingResources)
                                                    {
                                                        MissingResources.Add(resPathRelative);
                                                    }

                                                    lock (filesComplete)
                                                    {
                                                        filesComplete.Add(new KeyValuePair<bool, string>(false, resPathRelative));
                                                    }
                                                    continue;
                                                }
                                                resJson = FileIO.ReadTextFile(readPath);
                                                if (resJson == null)
                                                {
                                                    MessageIO.ShowDebugInfo("Could not load file: " + resPathRelative);
                                                    lock (ErroredResources)
                                                    {
                                                        ErroredResources.Add(resPathRelative);
                                                    }

                                                    lock (filesComplete)
                                                    {
                                                        filesComplete.Add(new KeyValuePair<bool, string>(false, resPathRelative));
                                                    }
                                                    continue;
                                                }
                                                // The bag is already thread-safe; the lock pairs
                                                // with the lock around TryTake in the consuming
                                                // loop.
                                                lock (readBag)
                                                {
                                                    readBag.Add(new SResLoad(resJson, resPathRelative, resPath.Value));
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Debugger.Break();
                                                MessageIO.ShowDebugInfo(string.Format("Exception reading file: {0} :{1}",resPathRelative,e.Message));
                                                lock (ErroredResources)
                                                {
                                                    ErroredResources.Add(resPathRelative);
                                                }

                                                lock (filesComplete)
                                                {
                                                    filesComplete.Add(new KeyValuePair<bool, string>(false, resPathRelative));
                                                }
                                            }
                                        }

                                        // Tells the consuming loop that no more items will be
                                        // added, so it can stop once the bag is empty.
                                        bReadComplete = true;
                                    }
                                    );
                                    spawnFileReaderBackground.Start();
                                    fileReaderStarted = true;
                                }

                                // Keeps draining until the reader has finished and the bag is
                                // empty. While the bag is empty but reading continues, the loop
                                // spins without waiting.
                                while (!bReadComplete || !readBag.IsEmpty)
                                {
                                    SResLoad sLoad = null;
                                    lock (readBag)
                                    {
                                        readBag.TryTake(out sLoad);
                                    }
                                    if (sLoad != null)
                                    {
                                        string resJson = sLoad.json;
                                        string resPathRelative = sLoad.resPath;
                                        int sortOrder = sLoad.sortOrder;

                                        try
                                        {
                                            // The concrete type is chosen by the default
                                            // serialiser settings. The resource's own Load then
                                            // reports success or failure through the callbacks
                                            // below.
                                            ResourceBase resBase = JsonConvert.DeserializeObject<ResourceBase>(resJson, JSONSerialiseInfo.DefaultSettings);
                                            resBase.Load(resPathRelative,
                                                delegate (ResourceBase _resource)
                                                {
                                                    lock (resources)
                                                    {
                                                        // Placeholder resources are not stored, but they are
                                                        // still counted as completed.
                                                        if (!(resBase is DummyResource))
                                                        {
                                                            // The false flag takes the loader's path in
                                                            // AddResourceToStorage, which sets sortOrder to -1
                                                            // and does not randomise. That is why the order
                                                            // value from ResourcePathsToLoad is written back
                                                            // right after this call.
                                                            if (!AddResourceToStorage(resBase, false))
                                                            {
                                                                Debugger.Break();
                                                                MessageIO.ShowDebugInfo("Project already has this resource: " + resBase.name);
                                                            }

                                                            // can't set this during the loadResource, will be overwritten by the loader
                                                            resBase.sortOrder = sortOrder;
                                                        }
                                                    }

                                                    lock (filesComplete)
                                                    {
                                                        filesComplete.Add(new KeyValuePair<bool, string>(true, resPathRelative));
                                                    }
                                                },
                                                delegate (ResourceBase _resource, float _prog)
                                                {
                                                    // nothing
                                                },
                                                delegate (ResourceBase _resource)
                                                {
                                                    lock (filesComplete)
                                                    {
                                                        filesComplete.Add(new KeyValuePair<bool, string>(false, resPathRelative));
                                                    }
                                                }
                                            );
                                        }
                                        catch (Exception e)
                                        {
                                            Debugger.Break();
                                            MessageIO.ShowDebugInfo("Exception loading json: " + resJson + e.Message);
                                            lock (ErroredResources)
                                            {
                                                ErroredResources.Add(resPathRelative);
                                            }

                                            lock (filesComplete)
                                            {
                                                filesComplete.Add(new KeyValuePair<bool, string>(false, resPathRelative));
                                            }
                                        }

                                        // Loading takes up to 85% of the progress bar, leaving
                                        // room for patch-up at 0.9 and the end at 1.0. Example: 34
                                        // of 40 files done gives 0.85 × 0.85 = 0.7225. An update
                                        // is sent only when the value rises.
                                        float loadProgress = ((float)filesComplete.Count / (float)ResourcePathsToLoad.Count) * 0.85f;
                                        if (lastProgress < loadProgress)
                                        {
                                            lastProgress = loadProgress;
                                            _onUpdate?.Invoke(this, loadProgress);
                                        }
                                    }
                                }

                                lock (filesComplete)
                                {
                                    // Until every path has a completion entry the state stays
                                    // Resources, and the outer loop comes back here to drain again
                                    // without starting another reader.
                                    if (filesComplete.Count == ResourcePathsToLoad.Count)
                                    {
                                        mLoadSaveState = ProjectLoadSaveState.Patchup;
                                    }
                                }
                            }
                            break;

                        // References are patched before PostDeserialise so that it sees linked
                        // objects. The dirty flag is cleared because AddResourceToStorage marked
                        // the project dirty for every loaded resource.
                        case ProjectLoadSaveState.Patchup:
                            {
                                PatchReferences();
                                m_bPatchingDone = true;
                                _onUpdate?.Invoke(this, 0.9f);

                                isDirty = false;

                                PostDeserialise(this);

                                mLoadSaveState = ProjectLoadSaveState.End;
                            }
                            break;

                        case ProjectLoadSaveState.End:
                            {
                                ResourcePathsToLoad.Clear();
                                // Any top-level resource left without a parent is attached to the
                                // project and logged.
                                foreach (ResourceBase res in GetProjectResources(ContainerSorting.None, false))
                                {
                                    if (res.parent == null && res != this)
                                    {
                                        res.parent = this;
                                        MessageIO.ShowDebugInfo("No parent for " + res.name);
                                    }
                                }

                                _onUpdate?.Invoke(this, 1.0f);
                                _onSuccess?.Invoke(this);
                                mLoadSaveState = ProjectLoadSaveState.Stopped;
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the load as a failure: progress is completed, _onFailed fires
                // and the state returns to Stopped.
                Debugger.Break();
                MessageIO.ShowDebugInfo("Project Load Exception, " + e.Message + e.StackTrace + e.InnerException?.StackTrace);
                _onUpdate?.Invoke(this, 1.0f);
                _onFailed?.Invoke(this);
                mLoadSaveState = ProjectLoadSaveState.Stopped;
                mCancelTask?.Cancel();
            }
        }

        /// <summary>
        /// Works out which platform options files to queue. When the licence list names none of the
        /// three desktop platforms, the current OS is added. Option types are chosen by class name
        /// "GM" + module + "Options", ignoring case, and main options are always included. Example:
        /// modules ["Android"] on Windows give Android and Windows options plus main options. Only
        /// files that exist are queued, with order 0.
        /// </summary>
        public List<string> AddOptions(string projectPath)
        {
            var locOS = "";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                locOS = "Linux";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                locOS = "Mac";
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                locOS = "Windows";
            }
            else
            {
                locOS = "Unknown";
            }

            var licensed = LicenseModules.Modules?.ToList() ?? new List<string>();
            if (!licensed.Contains("Windows") && !licensed.Contains("Mac") && !licensed.Contains("Linux"))
            {
                licensed.Add(locOS);
            }

            SerialiseInfo.MetaData(); // make sure metadata is up to date;
            var optionsTypes = SerialiseInfo.MetaData().Where(_meta => licensed.Find(_x => _meta.type.Name.ToLower() == ("GM" + _x + "Options").ToLower()) != null).Select(metaData => metaData.type).ToList();
            if (!optionsTypes.Contains(typeof(GMMainOptions))) // main options contains just the build target
            {
                optionsTypes.Add(typeof(GMMainOptions));
            }

            // The path finder maps each options type to its file path relative to the project
            // folder; the existence check below uses those paths.
            var optionsList = new OptionsListPathFinder().FindOptionsPathsFor(optionsTypes);
            var addedOptions = new List<string>();
            foreach (var opt in optionsList)
            {
                if (FileIO.CheckFileExists(FileIO.PathCombine(projectPath, opt)))
                {
                    ResourcePathsToLoad.Add(new KeyValuePair<string, int>(opt, 0));
                    addedOptions.Add(opt);
                }
            }

            return addedOptions;
        }

        /// <summary>
        /// Loads synchronously through LoadUpdate. On success the watcher starts on the folder of
        /// _path and handles any resources queued while loading, then the caller's success callback
        /// runs. The resource files themselves are read from ProjectInfo's path or this project's
        /// path.
        /// </summary>
        public override void Load(string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            mLoadSaveState = ProjectLoadSaveState.Begin;
            LoadUpdate(delegate (ResourceBase _project)
            {
                Watcher.StartWatching(this, FileIO.FolderName(_path));
                Watcher.ProcessPendingResources();
                _onSuccess(_project);
            }, _onUpdate, _onFailed);
        }

        private delegate void SaveResourceDelegate(ResourceBase _id);

        /// <summary>
        /// Runs on the task that Save starts. resources and Folders are copied up front so that the
        /// writes below do not iterate live lists. The project file is written in Begin, the dirty
        /// options and resources in Resources, and End clears state and reports success.
        /// </summary>
        private void SaveUpdate(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            float lastProgress = 0f;
            var serialiser = JSONSerialiseInfo.DefaultSerialiser;
            string projectPath = ProjectInfo.GetProjectPath(this);
            if (string.IsNullOrWhiteSpace(projectPath))
            {
                projectPath = path;
            }
            string projectDir = FileIO.FolderName(projectPath);
            List<ResourceBase> toSave = null;
            List<ResourceBase> extensions = null;
            var saveResources = resources.ToList();// Shallow copy to avoid modification-while-iterating exceptions
            var saveFolders = Folders.ToList();
            List<KeyValuePair<bool, string>> filesComplete = new List<KeyValuePair<bool, string>>();

            try
            {
                while (ProjectLoadSaveState.Stopped != mLoadSaveState)
                {
                    switch (mLoadSaveState)
                    {
                        case ProjectLoadSaveState.Begin:
                            // Skipped when nothing has changed, unless a full save is forced.
                            // Order fields are refreshed from sortOrder first, so the file records
                            // the current order. A failed write throws and lands in the catch
                            // below.
                            if (isDirty || mForceSave)
                            {
                                // we need to re-number the order so that everything lines up again
                                foreach (var pair in saveResources)
                                {
                                    pair.order = pair.id.sortOrder;
                                }
                                foreach (var folder in saveFolders)
                                {
                                    folder.order = folder.sortOrder;
                                }
                                var sb = new StringBuilder(256);
                                var sw = new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture);
                                string resJson = "";
                                using (ResourceWriter resWriter = new ResourceWriter(this, sw))
                                {
                                    resWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                                    serialiser.Serialize(resWriter, this);
                                }
                                resJson = sw.ToString();
                                FileIO.CreateFolder(projectDir);
                                if (!FileIO.WriteTextFile(FileIO.PathCombine(new string[] { projectDir, path }), resJson)) throw new IOException("Could not write " + path);
                            }

                            if (!string.IsNullOrWhiteSpace(mSaveFrom))
                            {
                                if (IncludedFiles.Count > 0)
                                {
                                    // save copy all data files ( only the ones we are referencing not all the ones in the folder )
                                    var destDatafilesPath = FileIO.PathCombine(new string[] { projectDir, DataFilesDir });
                                    // Copies the whole datafiles folder from the source location,
                                    // and only when the project has included files.
                                    FileIO.CopyFolder(FileIO.PathCombine(new string[] { mSaveFrom, DataFilesDir }), destDatafilesPath);
                                }
                            }

                            mLoadSaveState = ProjectLoadSaveState.Resources;
                            break;

                        case ProjectLoadSaveState.Resources:
                            {
                                if (toSave == null)
                                {
                                    // Global resources
                                    toSave = new List<ResourceBase>();
                                    // Extensions are kept apart from the other resources so they
                                    // can be saved one at a time after the parallel pass.
                                    extensions = new List<ResourceBase>();
                                    // Add global options
                                    foreach (var opt in Options)
                                    {
                                        if (opt?.isDirty == true || mForceSave)
                                        {
                                            toSave.Add(opt);
                                        }
                                    }
                                    // Add resources - we can safely copy the list as changing order is done at load/undo/redo/initial load
                                    // none of which should be happening during save time
                                    foreach (var pair in saveResources) // Copied shallow list above
                                    {
                                        if (pair?.id?.isDirty == true || mForceSave)
                                        {
                                            if (typeof(GMExtension) == pair.id.GetType())
                                            {
                                                extensions.Add(pair.id);
                                            }
                                            else
                                            {
                                                toSave.Add(pair.id);
                                            }
                                        }
                                    }
                                    // Remove refereces from several sources
                                    toSave = toSave.Distinct().ToList();
                                    // Prevent the save from causing a resource reload later
                                    foreach (var save in toSave)
                                    {
                                        // Ignored resources are not reported by the watcher while
                                        // their files are rewritten. They are unignored at End, on
                                        // failure, or in the per-resource catch.
                                        Watcher.IgnoreResource(save);
                                    }
                                    foreach (var save in extensions)
                                    {
                                        Watcher.IgnoreResource(save);
                                    }

                                    // Writes one resource as indented JSON, then lets the resource
                                    // save its own extra data. That Save call records completion
                                    // through its callbacks, and a thrown exception records a
                                    // failure. Rooms use a dedicated writer.
                                    SaveResourceDelegate saveResource = delegate (ResourceBase resource)
                                    {
                                        string resPath = FileIO.PathCombine(new string[] { projectDir, resource.path });
                                        if (!string.IsNullOrWhiteSpace(mSaveFrom))
                                        {
                                            CopyResourceFiles(resource, mSaveFrom, projectDir);
                                        }
                                        var sb = new StringBuilder(256);
                                        var sw = new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture);
                                        string resJson = "";

                                        ResourceWriter resWriter;
                                        if (resource.GetType() == typeof(GMRoom))
                                        {
                                            resWriter = new RoomResourceWriter(resource, sw);
                                        }
                                        else
                                        {
                                            resWriter = new ResourceWriter(resource, sw);
                                        }

                                        try
                                        {
                                            resWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                                            serialiser.Serialize(resWriter, resource);
                                            resJson = sw.ToString();
                                            sw.Close();
                                            sw.Dispose();
                                            FileIO.CreateFolder(FileIO.FolderName(resPath));
                                            if (!FileIO.WriteTextFile(resPath, resJson)) throw new IOException("Could not write " + resPath);
                                            resource.Save(delegate (ResourceBase _resource)
                                                          {
                                                              lock (filesComplete)
                                                              {
                                                                  filesComplete.Add(new KeyValuePair<bool, string>(true, resPath));
                                                              }
                                                          },
                                                          delegate (ResourceBase _resource, float _prog)
                                                          {
                                                              float curProg = lastProgress + _prog;
                                                              _onUpdate?.Invoke(this, curProg);
                                                          },
                                                          delegate (ResourceBase _resource)
                                                          {
                                                              lock (filesComplete)
                                                              {
                                                                  filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                                              }
                                                          }
                                            );
                                        }
                                        catch (Exception e)
                                        {
                                            Debugger.Break();
                                            Watcher.UnignoreResource(resource);
                                            MessageIO.ShowDebugInfo("Exception saving resource: " + resJson + e.Message);
                                            lock (filesComplete)
                                            {
                                                filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                            }
                                        }

                                        lock (filesComplete)
                                        {
                                            // Computed under the lock because the parallel saves
                                            // add to filesComplete at the same time.
                                            float resourceProgress = ((float)filesComplete.Count / (float)(toSave.Count + extensions.Count));
                                            if (lastProgress < resourceProgress)
                                            {
                                                lastProgress = resourceProgress;
                                                _onUpdate?.Invoke(this, resourceProgress);
                                            }
                                        }
                                    };

                                    // Fire our first progress update ( if writing a file that will trigger a read and break the current file lock?)
                                    if (toSave.Any())
                                    {
                                        // A starting progress of 0 is sent only when there is
                                        // something to save.
                                        _onUpdate?.Invoke(this, 0.0f);
                                    }

                                    // save all to file.
                                    Parallel.ForEach(toSave,
                                        delegate (ResourceBase res, ParallelLoopState state)
                                        {
                                            // Runs the non-extension resources in parallel.
                                            // ForEach returns only after every delegate has
                                            // finished.
                                            saveResource(res);
                                        }
                                    );

                                    foreach (var save in extensions)
                                    {
                                        saveResource(save); // Don't multi-thread saving GMExtension resources to stop linker/loader errors when importing extensions.
                                    }
                                }

                                lock (filesComplete)
                                {
                                    // With nothing to save this is 0f/0f, which is NaN;
                                    // lastProgress < NaN is false, so no update is sent. The count
                                    // check below still passes (0 == 0) and the save moves on to
                                    // Patchup.
                                    float resourceProgress = ((float)filesComplete.Count / (float)(toSave.Count + extensions.Count));
                                    if (lastProgress < resourceProgress)
                                    {
                                        lastProgress = resourceProgress;
                                        _onUpdate?.Invoke(this, resourceProgress);
                                    }

                                    // A single failed resource fails the whole save. The state
                                    // then goes straight to Stopped, leaving the dirty flag set,
                                    // and only _onFailed is raised.
                                    if (filesComplete.Count == toSave.Count + extensions.Count)
                                    {
                                        // Until every save has reported, the state stays Resources
                                        // and the loop returns here without saving again, because
                                        // toSave is already set.
                                        bool failed = false;
                                        foreach (var complete in filesComplete)
                                        {
                                            failed |= !complete.Key;
                                        }
                                        if (failed)
                                        {
                                            mLoadSaveState = ProjectLoadSaveState.Stopped;
                                            Watcher.UnignoreResource(this);
                                            foreach (var save in toSave)
                                            {
                                                Watcher.UnignoreResource(save);
                                            }
                                            foreach (var save in extensions)
                                            {
                                                Watcher.UnignoreResource(save);
                                            }
                                            _onFailed?.Invoke(this);
                                            mCancelTask.Cancel();
                                        }
                                        else
                                        {
                                            mLoadSaveState = ProjectLoadSaveState.Patchup;
                                        }
                                    }
                                }
                            }
                            break;

                        // Saving has no references to patch, so this step only advances the state.
                        case ProjectLoadSaveState.Patchup:
                            {
                                mLoadSaveState = ProjectLoadSaveState.End;
                            }
                            break;

                        case ProjectLoadSaveState.End:
                            {
                                // The state is set to Stopped before the callbacks run, so a Save
                                // started from _onSuccess is not refused as busy.
                                mLoadSaveState = ProjectLoadSaveState.Stopped;
                                isDirty = false;
                                mSaveFrom = string.Empty;
                                needsRefresh = false;

                                //Save project file itself
                                this.adapter<ResourceAdapter>()?.Save(null);

                                // Watched files are unignored only after success is reported, so
                                // writes made by the save are not seen as external changes before
                                // then.
                                _onSuccess?.Invoke(this);

                                Watcher.UnignoreResource(this);
                                foreach (var save in toSave)
                                {
                                    Watcher.UnignoreResource(save);
                                }
                                foreach (var save in extensions)
                                {
                                    Watcher.UnignoreResource(save);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception fails the whole save and returns the state to Stopped. The dirty
                // flag is left set.
                Debugger.Break();
                MessageIO.ShowDebugInfo("Project Save Exception, " + e.Message);
                _onFailed?.Invoke(this);
                needsRefresh = false;
                mCancelTask.Cancel();
                mLoadSaveState = ProjectLoadSaveState.Stopped;
            }
        }

        /// <summary>
        /// The force flag is cleared in both callbacks, including when Save answers at once because
        /// it is busy or read-only. The wrappers call both callbacks without a null check, so both
        /// must be supplied.
        /// </summary>
        public void FullSave(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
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
        /// The next save copies files from this folder; a successful save resets it.
        /// </summary>
        public void SetSaveFrom(string _saveFrom)
        {
            mSaveFrom = _saveFrom;
        }

        /// <summary>
        /// A save or load already in progress fails the call at once. A read-only project reports
        /// success without writing anything. Otherwise the state machine starts on a new task and
        /// this method returns without waiting.
        /// </summary>
        public override void Save(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            if (ProjectLoadSaveState.Stopped != mLoadSaveState)
            {
                _onFailed?.Invoke(this);
                return;
            }
            if (isReadOnly)
            {
                _onSuccess?.Invoke(this);
                return;
            }

            OnSaveBegin?.Invoke();

            mLoadSaveState = ProjectLoadSaveState.Begin;
            mCancelTask = new CancellationTokenSource();
            CancellationToken cancelToken = mCancelTask.Token;
            mLoadSaveTask = new Task(delegate ()
            {
                // The project file is ignored by the watcher for the whole save, and unignored at
                // End or on failure.
                Watcher.IgnoreResource(this); // suppress refresh popups during save so the user doesn't see the prompt
                SaveUpdate(_onSuccess, _onUpdate, _onFailed);
            }, cancelToken);
            mLoadSaveTask.Start();
        }
        #endregion

        /// <summary>
        /// The project is never entered in its own name lookup, so its name cannot clash with a
        /// resource's.
        /// </summary>
        public override bool NameMustBeUnique()
        {
            return false;
        }

        /// <summary>
        /// Clearing the events drops all subscribers, so the project no longer holds references to
        /// them.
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

        /// <summary>
        /// A path whose first '/'-separated part is "folders" is matched exactly against folder
        /// paths. Otherwise the project's non-recursive GetResource is used. Last of all, the
        /// project is returned when the target's name is its own.
        /// </summary>
        public ResourceBase ResolveResourceLink(ResourceLinkTarget _target)
        {
            var pieces = _target.path.Split('/');
            ResourceBase resource = null;
            ResourceBase currentFolder = this;
            // Root level resources ( sprites, sounds ) are directly accessable, folders are not.
            if (0 < pieces.Length && "folders" == pieces[0])
            {
                resource = Folders.Find(x => x.path == _target.path);
            }

            // found ( or not ) at root level
            if (resource != null)
            {
                return resource;
            }

            (currentFolder as IResourceContainer)?.GetResource(_target.name, _target.path, false, out resource);
            // found ( or not ) on some other folder
            if (resource != null)
            {
                return resource;
            }
            else if (_target.name == currentFolder.name)
            {
                return currentFolder;
            }

            return null;
        }

        /// <summary>
        /// A rename that only changes letter case returns true at once, without touching disk. For
        /// an Active or Pending project with a name, the validator runs, and the project file is
        /// moved, for example from Game.yyp to Game2.yyp in the same folder, because GetDirectory
        /// is empty. Any other state returns true without doing anything.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            bool validation = true;
            if (string.Equals(_newName, name, StringComparison.OrdinalIgnoreCase))
            {
                // Case change only should allow this function to exit early, set validation to true
                return true;
            }
            if (this.IsActive && !string.IsNullOrEmpty(name))
            {
                var metaData = SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData;

                var nameValidateCB = metaData?.nameValidator;
                if (nameValidateCB?.Invoke(this, _newName, true) == false)
                {
                    validation = false;
                }
                else if (name != null && !string.IsNullOrEmpty(path) && !isReadOnly)
                {
                    // we need to rename me on disk if I've been added and i'm renaming (will be invalid if nothing matches)
                    string currentPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(name), GetPath(name));
                    string newPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(_newName), GetPath(_newName));

                    // Any file already at the new name is deleted before the move, and a missing
                    // target folder is created.
                    if (FileIO.CheckFileExists(currentPath))
                    {
                        if (FileIO.CheckFileExists(newPath))
                        {
                            FileIO.DeleteFile(newPath); // stop accidental overwrite...
                        }
                        if (!FileIO.CheckFolderExists(FileIO.FolderName(newPath)))
                        {
                            FileIO.CreateFolder(FileIO.FolderName(newPath));
                        }
                        FileIO.MoveFile(currentPath, newPath);
                    }
                }

                if (validation)
                {
                    // After a valid rename ProjectInfo's path is updated and, unless read-only,
                    // every child is marked dirty and a project save is requested.
                    ProjectInfo.RenameProjectPath(this, _newName);
                    if (!isReadOnly)
                    {
                        foreach (var refs in references)
                        {
                            refs.SetDirty();
                        }
                        FileIO.RequestProjectSave();
                    }
                }
            }
            else if (State == ResourceState.Pending && !string.IsNullOrEmpty(name))
            {
                var metaData = SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData;

                // pending will need to have the import renamed also...
                var nameValidateCB = metaData?.nameValidator;
                if (nameValidateCB?.Invoke(this, _newName, true) == false)
                {
                    validation = false;
                }
                else if (name != null && !string.IsNullOrEmpty(path) && !isReadOnly)
                {
                    // we need to rename me on disk if I've been added and i'm renaming (will be invalid if nothing matches)
                    string currentPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this)), GetDirectory(name), GetPath(name));
                    string newPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this)), GetDirectory(_newName), GetPath(_newName));

                    if (FileIO.CheckFileExists(currentPath))
                    {
                        if (FileIO.CheckFileExists(newPath))
                        {
                            FileIO.DeleteFile(newPath); // stop accidental overwrite...
                        }
                        if (!FileIO.CheckFolderExists(FileIO.FolderName(newPath)))
                        {
                            FileIO.CreateFolder(FileIO.FolderName(newPath));
                        }
                        FileIO.MoveFile(currentPath, newPath);
                    }
                }

                if (validation)
                {
                    ProjectInfo.RenameProjectPath(this, _newName);
                    if (!isReadOnly)
                    {
                        foreach (var refs in references)
                        {
                            refs.SetDirty();
                        }
                        FileIO.RequestProjectSave();
                    }
                }
            }
            return validation;
        }

        #region Export project
        /// <summary>
        /// Builds a new project holding only the chosen resources, folders, included files and
        /// options. Audio and texture groups are all copied into new lists that hold the same
        /// objects. The config tree object is shared rather than copied. The room order is rebuilt
        /// to hold only the exported rooms.
        /// </summary>
        public GMProject MakeExportProject(HashSet<ResourceBase> _resources)
        {
            var newProj = new GMProject()
            {
                // roomorder is managed separately below
                resources = resources.Where(_res => _resources.Contains(_res.id)).ToList().ToResourceList(),
                Folders = Folders.Where(_folder => _resources.Contains(_folder)).ToList().ToResourceList(),
                IncludedFiles = IncludedFiles.Where(_incFile => _resources.Contains(_incFile)).ToList().ToResourceList(),
                mName = name,
                configs = configs
                ,
                MetaData = new ResourceDictionary<string, string>(MetaData)
                ,
                AudioGroups = new ResourceList<GMAudioGroup>(AudioGroups)
                ,
                TextureGroups = new ResourceList<GMTextureGroup>(TextureGroups)
                ,
                Options = Options.Where(_res => _resources.Contains(_res)).ToList().ToResourceList()
                ,
                defaultScriptType = defaultScriptType
                ,
                isEcma = isEcma
            };
            var rooms = new HashSet<GMRoom>(_resources.Where(_res => _res is GMRoom).Select(_res => _res as GMRoom));
            ResourceList<GMRoomOrderNode> roomOrder = new ResourceList<GMRoomOrderNode>();
            if (rooms.Count > 0)
            {
                foreach (var node in mRoomOrderNodes)
                {
                    BuildExportRoomOrder(node, roomOrder, rooms);
                }
            }
            newProj.RoomOrderNodes = roomOrder;
            return newProj;
        }

        /// <summary>
        /// A node with null children is a room node and is added, as the same instance, only if its
        /// room is exported. Group nodes are recreated by name and kept even when none of their
        /// rooms are exported. Example: group "Levels" holding r1 and r2, exporting r2, gives a new
        /// "Levels" that holds r2's node.
        /// </summary>
        private void BuildExportRoomOrder(GMRoomOrderNode _node, IList<GMRoomOrderNode> _parentList, HashSet<GMRoom> _exportRooms)
        {
            if (_node.children == null)
            {
                // Add room nodes if in our list
                if (_exportRooms.Contains(_node.roomId))
                {
                    var newNode = _node;
                    _parentList.Add(newNode);
                }
            }
            else
            {
                //Recreate groups
                var newGroup = new GMRoomOrderNode(_node.groupName);
                _parentList.Add(newGroup);
                //Recursively add the children
                foreach (var child in _node.children)
                {
                    BuildExportRoomOrder(child, newGroup.children, _exportRooms);
                }
            }
        }

        // Filter and save our project file only
        private bool SaveProjectFile(string _destPath)
        {
            // Refreshes order values and serialises like the Begin step of a save, but writes
            // under _destPath and does not create that folder. Any exception is logged and returns
            // false.
            try
            {
                // we need to re-number the order so that everything lines up again
                foreach (var pair in resources)
                {
                    pair.order = pair.id.sortOrder;
                }
                foreach (var folder in Folders)
                {
                    folder.order = folder.sortOrder;
                }

                var serialiser = Newtonsoft.Json.JsonSerializer.CreateDefault(JSONSerialiseInfo.DefaultSettings);
                var sb = new StringBuilder(256);
                var sw = new StringWriter(sb, System.Globalization.CultureInfo.InvariantCulture);
                string resJson = "";
                using (ResourceWriter resWriter = new ResourceWriter(this, sw))
                {
                    resWriter.Formatting = Newtonsoft.Json.Formatting.Indented;
                    serialiser.Serialize(resWriter, this);
                }
                resJson = sw.ToString();
                if (!FileIO.WriteTextFile(FileIO.PathCombine(new string[] { _destPath, path }), resJson)) throw new IOException("Could not write " + path);
                return true;
            }
            catch (Exception ex)
            {
                MessageIO.ShowDebugInfo("SaveProjectFile Exception:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// An included file is copied as one file at filePath/name, and only when the source
        /// exists; a missing source still returns true. Other resources copy the folder
        /// GetDirectory gives for the original name to the folder for the current name. An empty
        /// source folder copies nothing and returns true.
        /// </summary>
        public static bool CopyResourceFiles(ResourceBase _resource, string _srcProjectDir, string _destProjectDir, string _origName = null)
        {
            bool success = true;
            if (_resource is GMIncludedFile incFile)
            {
                string fullFileName = FileIO.PathCombine(new string[] { incFile.filePath, incFile.name });
                var srcFullFileName = FileIO.PathCombine(new string[] { _srcProjectDir, fullFileName });
                var dstFullFileName = FileIO.PathCombine(new string[] { _destProjectDir, fullFileName });
                var dstFullPath = FileIO.PathCombine(new string[] { _destProjectDir, incFile.filePath });
                if (FileIO.CheckFileExists(srcFullFileName))
                {
                    if (!FileIO.CheckFolderExists(dstFullPath))
                    {
                        FileIO.CreateFolder(dstFullPath);
                    }
                    success = FileIO.CopyFile(srcFullFileName, dstFullFileName);
                }
            }
            else if (_resource is GMExtension extension)
            {
                string resDir = _resource?.GetDirectory(_origName);
                string destDir = _resource?.GetDirectory();
                if (!string.IsNullOrEmpty(resDir))
                {
                    var srcProjDir = FileIO.PathCombine(new string[] { _srcProjectDir, resDir });
                    var destProjDir = FileIO.PathCombine(new string[] { _destProjectDir, destDir });
                    success = FileIO.CopyFolder(srcProjDir, destProjDir);
                }
            }
            else
            {
                string resDir = _resource?.GetDirectory(_origName);
                string destDir = _resource?.GetDirectory();
                if (!string.IsNullOrEmpty(resDir))
                {
                    var srcProjDir = FileIO.PathCombine(new string[] { _srcProjectDir, resDir });
                    var destProjDir = FileIO.PathCombine(new string[] { _destProjectDir, destDir });
                    success = FileIO.CopyFolder(srcProjDir, destProjDir);
                    // If a single file was renamed delete the original
                    if (!string.IsNullOrEmpty(_origName) && (_origName != _resource.name))
                    {
                        // For a renamed resource, the copied folder still holds the file named
                        // after the original. Example: spr_a imported as spr_a_1 has spr_a.yy
                        // deleted from the new folder.
                        FileIO.DeleteFile(FileIO.PathCombine(destProjDir, _origName + ".yy"));
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Copies the files for every ordinary resource, every option and every included file from
        /// the source project's folder (or this project's), then writes the project file. The
        /// result reflects only the project file write.
        /// </summary>
        public bool SaveAs(string _destPath, GMProject _sourceProj = null)
        {
            // Copy resources to _destPath
            string projectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(_sourceProj ?? this));
            string saveDirectory = FileIO.PlatformSafePath(_destPath);

            foreach (var res in resources)
            {
                CopyResourceFiles(res.id, projectDir, saveDirectory);
            }
            foreach (var opt in Options)
            {
                CopyResourceFiles(opt, projectDir, saveDirectory);
            }
            foreach (var file in IncludedFiles)
            {
                CopyResourceFiles(file, projectDir, saveDirectory);
            }
            return SaveProjectFile(_destPath);
        }
        #endregion

        #region Import Resources
        /// <summary>
        /// Holds the arguments of a CopyResourceFiles call that returned false, collected by
        /// ImportResources for its caller.
        /// </summary>
        public class CopyInfo
        {
            public CopyInfo(ResourceBase _res, string _srcProjDir, string _destProjDir, string _origName)
            {
                Resource = _res;
                SrcProjectDir = _srcProjDir;
                DestProjectDir = _destProjDir;
                OrigName = _origName;
            }
            public ResourceBase Resource;
            public string SrcProjectDir;
            public string DestProjectDir;
            public string OrigName;
        }
        /// <summary>
        /// Moves resources from another project into this one and returns those actually added.
        /// Nulls and folders are skipped; folders are created below as they are needed. Each
        /// resource is renamed if needed, placed in _target or in a mirror of its source folder
        /// path, removed from its old project, added here, and has its files copied.
        /// </summary>
        public List<ResourceBase> ImportResources(List<ResourceBase> _resList, GMProject _sourceProject, IResourceContainer _target = null, List<CopyInfo> _failedCopies = null)
        {
            var splitList = _resList.Where(_res => (_res != null) && !(_res is GMFolder)).ToList();
            string srcProjectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(_sourceProject));
            string projectDir = FileIO.FolderName(ProjectInfo.GetProjectPath(this));
            //Fix names and copy files
            var processedResources = new List<ResourceBase>();
            foreach (var res in splitList)
            {
                int nameCounter = 1;
                string origName = res.name;
                string newName = origName;
                if (res.NameMustBeUnique())
                {
                    //Get a copy if name already used
                    while (m_resourceNameLookup.ContainsKey(newName))
                    {
                        // Suffixes are tried from _1 upward until the name is free. Example: with
                        // "obj" and "obj_1" taken, the result is "obj_2". The check is
                        // case-sensitive.
                        newName = origName + "_" + (nameCounter++).ToString();
                    }
                }
                if (newName != res.name)
                {
                    res.name = newName;
                }
                IResourceContainer targetContainer = this;
                if (_target == null)
                {
                    var parentFolder = res.parent as GMFolder;
                    if (parentFolder != null)
                    {
                        // The ".yy" ending is stripped and the path split on '/'. Example:
                        // "folders/Sprites/Enemies.yy" gives "folders", then "Sprites" looked up
                        // as "folders/Sprites.yy", then "Enemies" as "folders/Sprites/Enemies.yy".
                        // Each missing folder is created inside the one before.
                        string subPath = parentFolder.GetPath();
                        if (subPath.EndsWith(".yy"))
                        {
                            subPath = subPath.Remove(subPath.Length - 3);
                        }
                        var subFolders = subPath.Split('/');
                        string pathBuild = string.Empty;
                        for (int i = 0; i < subFolders.Length; i++)
                        {
                            string folderName = subFolders[i];
                            pathBuild += folderName;
                            if ("folders" != folderName)
                            {
                                // descend ( creating project folders as we go ) until we are at the root
                                var newFolder = FindFolder(pathBuild + ".yy");
                                // A created folder becomes the next container even when adding it
                                // failed, so the descent still continues.
                                if (newFolder == null)
                                {
                                    MessageIO.ShowDebugInfo("Creating folder: " + pathBuild);
                                    newFolder = new GMFolder();
                                    newFolder.name = folderName;
                                    bool rootAdd = false;
                                    if (targetContainer.AddResource(newFolder))
                                    {
                                        rootAdd = AddResourceToStorage(newFolder);
                                    }
                                    if (!rootAdd)
                                    {
                                        MessageIO.ShowDebugInfo("Failed to add folder: " + pathBuild);
                                    }
                                }
                                targetContainer = newFolder;
                            }
                            pathBuild += "/";
                        }
                    }
                }
                else
                {
                    //If we have a target hosting container use that
                    targetContainer = _target;
                }

                var added = false;
                MessageIO.ShowDebugInfo("Adding resource: " + res.name + " to " + (targetContainer as ResourceBase)?.name);
                var prevProj = res.project;
                var prevParent = res.parent as IResourceContainer;
                if (prevProj != null)
                {
                    // The resource is detached from its old project's storage and tree, and from
                    // its old parent, before being added here.
                    prevProj.RemoveResourceFromStorage(res); //Remove from old project
                    prevProj.RemoveResource(res); //Remove from old project

                    if (prevParent != null)
                    {
                        prevParent.RemoveResource(res);
                    }
                    res.project = null;
                }

                if (!StorageContains(res))
                {
                    // A resource already parented to the target counts as placed, even though
                    // AddResource refuses it.
                    if (targetContainer.AddResource(res) || (res.parent == targetContainer))
                    {
                        added = AddResourceToStorage(res);
                    }
                }

                if (added)
                {
                    // The watcher ignores the resource while its files are copied in, and
                    // unignores it right after.
                    Watcher.IgnoreResource(res);
                    //Only move file if it's copied
                    if (!CopyResourceFiles(res, srcProjectDir, projectDir, origName))
                    {
                        // A failed copy does not undo the import; the resource is still returned
                        // and the copy is recorded for the caller.
                        MessageIO.ShowDebugInfo("WARNING:failed to copy resource files for:" + origName);
                        _failedCopies?.Add(new CopyInfo(res, srcProjectDir, projectDir, origName));
                    }
                    processedResources.Add(res);
                    Watcher.UnignoreResource(res);
                }
                else
                {
                    MessageIO.ShowDebugInfo("Failed to add: " + res.name);
                }
            }
            return processedResources;
        }

        /// <summary>
        /// Compares GetPath results ignoring case, and returns the first match or null.
        /// </summary>
        private GMFolder FindFolder(string _folderPath)
        {
            foreach (var folder in Folders)
            {
                if (folder.GetPath().Equals(_folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    return folder;
                }
            }

            return null;

        }
        #endregion
    }
}
