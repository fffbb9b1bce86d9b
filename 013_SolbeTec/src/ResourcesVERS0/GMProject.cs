/*
 * Holds a whole project as one resource: it owns the project's resources, keeps indexes of them by
 * name and by exact runtime type, and manages the room order tree, the build config tree, loading,
 * saving, importing and reference patch-up. Loading runs a Begin, Resources, Patchup, End state
 * loop on the caller's thread while a background task reads resource files. Each resource that is
 * read is registered through AddResourceToStorage, and PatchReferences then turns the recorded
 * name/path links into live objects. Saving runs the same states inside a task started by Save: it
 * writes the yyp and a .resource_order file, then the dirty resources in parallel and extensions
 * one at a time. Importing moves resources from another project, renames clashes, rebuilds
 * folders, copies files and re-runs patch-up against a copy of the source's link table.
 * AddResourceToStorage and RemoveResourceFromStorage are the methods that update storage, the
 * typed lists and the type index together.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources;
using SolbeTec.Resources.FastSerialisation;
using System.Linq.Expressions;
using GMSCLibrary23;

namespace SolbeTec.Resources
{
	[DataContract]
	public partial class GMProject : ResourceBase, IResourceContainer
	{
        /// <summary>
        /// Folder under the project directory that holds included-file data; SaveUpdate copies it
        /// from mSaveFrom, and GetResource treats a lookup of this name as the project itself.
        /// </summary>
        public const string DataFilesDir = "datafiles";
        public const string DefaultConfigName = "Default";
        /// <summary>
        /// Raised after CreateConfig, DeleteConfig or RenameConfig has changed the config tree and
        /// before the project is marked dirty.
        /// </summary>
        public event System.Action OnConfigsChanged;
        /// <summary>
        /// Raised by SetConfig with the new active config name, and only when that name actually
        /// changes.
        /// </summary>
        public event ActiveConfigCallback OnActiveConfigChanged;
        /// <summary>
        /// Raised by Save just before the save state is set to Begin; it is not raised when Save is
        /// refused or the project is read-only.
        /// </summary>
        public event System.Action OnSaveBegin;
        private eDefaultScriptType mDefaultScriptType;
        private string mTemplateType;

        /// <summary>
        /// Weighted list of the project's ordinary resources; folders, groups, included files,
        /// emitters and options are kept in their own lists instead. Each entry pairs a resource
        /// with an order value, and undo tracking is disabled for the list.
        /// </summary>
        [UndoDisable]
        [DataMember]
        public ResourceList<ResourceWeight> resources = new ResourceList<ResourceWeight>();

        /// <summary>
        /// File watcher that is told about each added, deleted and saved resource; saving and
        /// importing ignore a resource while its files are written and unignore it afterwards.
        /// </summary>
        public readonly ProjectFileWatcher Watcher = new ProjectFileWatcher();

        /// <summary>
        /// A new project starts at serialise version 1.7 when JSONSerialiseInfo.Downgrade is set
        /// and 2.0 otherwise; Upgrade stamps versions by the same rule.
        /// </summary>
        public GMProject()
        {
            version = JSONSerialiseInfo.Downgrade ? new SerialiseVersion(1, 7) : new SerialiseVersion(2, 0);
        }

        /// <summary>
        /// When set, Save reports success without writing anything, and Rename neither moves the
        /// yyp file nor requests a save.
        /// </summary>
        public bool isReadOnly
        {
            get; set;
        }

        /// <summary>
        /// Newtonsoft calls ShouldSerialize&lt;Name&gt; methods by convention, so returning false
        /// keeps isDnDProject out of written JSON while a stored value can still be read.
        /// </summary>
        public bool ShouldSerializeisDnDProject()
        {
            return false;
        }

        [DataMember]
        public bool isDnDProject
        {
            get
            {
                // Derived from defaultScriptType: true only when it is GMLVisual.
                return (defaultScriptType == eDefaultScriptType.GMLVisual);
            }
            // Writes the backing field directly, so unlike the defaultScriptType setter it does
            // not go through SetValueAndThrowChange.
            set
            {
                // When visual scripting is turned off, the default script type has to fall back to something else.
                mDefaultScriptType = value ? eDefaultScriptType.GMLVisual : eDefaultScriptType.GML;
            }
        }

        /// <summary>
        /// The project's default script type; isDnDProject is only a view over this value.
        /// </summary>
        [DataMember]
        public eDefaultScriptType defaultScriptType
        {
            get { return GetValue<eDefaultScriptType>(mDefaultScriptType); }
            set { SetValueAndThrowChange<eDefaultScriptType>(value, ref mDefaultScriptType); }
        }

        [DataMember]
        public string templateType
        {
            get { return GetValue<string>(mTemplateType); }
            set { SetValueAndThrowChange<string>(value, ref mTemplateType); }
        }

        private bool mIsEcma;
        [DataMember]
        public bool isEcma
        {
            get { return GetValue<bool>(mIsEcma); }
            set { SetValueAndThrowChange<bool>(value, ref mIsEcma); }
        }

        /// <summary>
        /// Root of the build config tree. Every config method below walks it recursively by name,
        /// and the root itself can be neither deleted nor renamed.
        /// </summary>
        private GMProjectConfig mConfigs = new GMProjectConfig();
        [DataMember]
        public GMProjectConfig configs
        {
            get { return GetValue<GMProjectConfig>(mConfigs); }
            set { SetValueAndThrowChange<GMProjectConfig>(value, ref mConfigs); }
        }

        /// <summary>
        /// Folder resources live here rather than in resources; AddResourceToStorage rejects a
        /// folder whose path is already listed, and PostDeserialise drops folders with duplicate
        /// paths.
        /// </summary>
        [DataMember]
        public ResourceList<GMFolder> Folders { get; set; } = new ResourceList<GMFolder>();

        /// <summary>
        /// Audio groups are unique by name within this list; a clash makes AddResourceToStorage
        /// return false.
        /// </summary>
        [DataMember]
        public ResourceList<GMAudioGroup> AudioGroups { get; set; } = new ResourceList<GMAudioGroup>();

        /// <summary>
        /// Texture groups follow the same unique-name rule as audio groups.
        /// </summary>
        [DataMember]
        public ResourceList<GMTextureGroup> TextureGroups { get; set; } = new ResourceList<GMTextureGroup>();

        /// <summary>
        /// Included files are re-sorted by fullFilePath each time one is added, so list position
        /// does not reflect the order of addition.
        /// </summary>
        [DataMember]
        public ResourceList<GMIncludedFile> IncludedFiles { get; set; } = new ResourceList<GMIncludedFile>();

        /// <summary>
        /// Options have no DataMember, so they are not part of the yyp; they are loaded from their
        /// own files queued by AddOptions and also sit in storage.
        /// </summary>
        public ResourceList<GMOptionsBase> Options = new ResourceList<GMOptionsBase>();

        /// <summary>
        /// Written as a list of resource links through ResourceLinkListConverter rather than as
        /// inline objects.
        /// </summary>
        [DataMember]
        [JsonConverter(typeof(ResourceLinkListConverter<GMPSEmitter>))]
        [GMSCSymbolicLink(typeof(List<ResourceSymbolicLink>))]
        public ResourceList<GMPSEmitter> LibraryEmitters { get; set; } = new ResourceList<GMPSEmitter>();

        /// <summary>
        /// Undo stack for the whole project; StoreUndoCommand pushes to it only while the project
        /// is Active.
        /// </summary>
        public UndoStack ProjectUndo = new UndoStack();

        /// <summary>
        /// Pairs of project-relative file path and sort order queued for loading; LoadUpdate reads
        /// each one, uses the count for progress and for the completion check, and clears the list
        /// at End.
        /// </summary>
        internal List<KeyValuePair<string, int>> ResourcePathsToLoad = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// Top level of the room order tree; group nodes hold children, while the other nodes point
        /// at a room through roomId.
        /// </summary>
        private ResourceList<GMRoomOrderNode> mRoomOrderNodes = new ResourceList<GMRoomOrderNode>();
        /// <summary>
        /// Built fresh on each read by flattening the tree, so changing the returned list does not
        /// change the room order.
        /// </summary>
        public List<GMRoom> RoomOrder
        {
            get { return GetFlatRoomOrderList(); }
        }

        /// <summary>
        /// Resolved through GetFirstRoom, so a leading group counts only if it contains a room.
        /// </summary>
        public GMRoom FirstRoom
        {
            get { return GetFirstRoom(); }
        }

        [DataMember]
        public ResourceList<GMRoomOrderNode> RoomOrderNodes
        {
            get
            {
                return mRoomOrderNodes;
            }
            set
            {
                mRoomOrderNodes = value;
            }
        }

        /// <summary>
        /// Only replacing the whole dictionary marks the project dirty; editing entries in place
        /// does not go through this setter.
        /// </summary>
        private ResourceDictionary<string, string> mMetaData = new ResourceDictionary<string, string>();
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
        /// Returns _defaultValue, which is null unless given, when the key is missing.
        /// </summary>
        public string MetaDataValue(string _key, string _defaultValue = null)
        {
            string value;
            if (MetaData.TryGetValue(_key, out value))
                return value;
            return _defaultValue;
        }

        /// <summary>
        /// Flat list of ordinary resources plus options and option placeholders; ContainsFile,
        /// GetContainingResource and PostDeserialise walk it, and folders and groups are never in
        /// it.
        /// </summary>
        private List<ResourceBase> storage = new List<ResourceBase>();
        /// <summary>
        /// Name index for resources whose names must be unique; keys are compared exactly, and
        /// FindResourceByName adds a case-insensitive fallback.
        /// </summary>
        private Dictionary<string, ResourceBase> m_resourceNameLookup = new Dictionary<string, ResourceBase>();
        /// <summary>
        /// Index from exact runtime type to resources. It is filled only for resources that reach
        /// the last branch of AddResourceToStorage, so folders, groups, emitters, included files
        /// and options are not in it.
        /// </summary>
        private Dictionary<Type, List<ResourceBase>> m_resourcesByType = new Dictionary<Type, List<ResourceBase>>();

        public delegate void ResourceCallback(ResourceBase _res);
        /// <summary>
        /// Signature of the per-resource save routine that SaveUpdate builds.
        /// </summary>
        private delegate void SaveResourceDelegate(ResourceBase _id);

        public event ResourceCallback OnResourceAdded;
        public event ResourceCallback OnResourceRemoved;

        /// <summary>
        /// Keyed by exact runtime type, so subclasses of T are not returned. The stored list itself
        /// is returned, so changing it changes the index; an unknown type gives a fresh empty list.
        /// </summary>
        public List<ResourceBase> GetResourcesByType<T>()
        {
            List<ResourceBase> list;
            m_resourcesByType.TryGetValue(typeof(T), out list);

            return list ?? new List<ResourceBase>();
        }

        /// <summary>
        /// Unlike the generic overload, this returns null for a type that was never added.
        /// </summary>
        public List<ResourceBase> GetResourcesByType(Type _resType)
        {
            List<ResourceBase> list;
            m_resourcesByType.TryGetValue(_resType, out list);

            return list;
        }

        /// <summary>
        /// Creates the bucket for a type on first use; List.Add does not check for duplicates, so a
        /// resource added twice appears twice.
        /// </summary>
        void AddResourceByType(ResourceBase _resource)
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
        /// An emptied bucket is left in place, so GetKnownResourceTypes can still list a type that
        /// has no resources.
        /// </summary>
        void RemoveResourceByType(ResourceBase _resource)
        {
            List<ResourceBase> list;

            if (m_resourcesByType.TryGetValue(_resource.GetType(), out list))
            {
                list.Remove(_resource);
            }
        }

        /// <summary>
        /// Lists every type that has ever had a bucket, including types whose bucket is now empty.
        /// </summary>
        public List<Type> GetKnownResourceTypes()
        {
            return m_resourcesByType.Keys.ToList();
        }

        /// <summary>
        /// Returns the live index dictionary, not a copy.
        /// </summary>
        public Dictionary<string, ResourceBase> GetNamedResources()
        {
            return m_resourceNameLookup;
        }

        /// <summary>
        /// Tries the exact lookup first. Only when that misses and a type is given does it scan
        /// that type's bucket ignoring case, so "spr_Player" finds a resource stored as
        /// "spr_player". A null name or no match gives null.
        /// </summary>
        public ResourceBase FindResourceByName(string _resName, Type _resType = null)
        {
            ResourceBase res = null;

            if (_resName != null)
            {
                m_resourceNameLookup.TryGetValue(_resName, out res);
            }

            // Fall back to a case-insensitive search among the resources of the given type.
            if (res == null && _resName != null && _resType != null)
            {
                res = GetResourcesByType(_resType)?.Find((ResourceBase _res) => _resName.Equals(_res.name, StringComparison.OrdinalIgnoreCase));
            }

            return res;
        }

        /// <summary>
        /// The old name is removed before the new one is added, so when the new name is already
        /// taken the resource ends up under neither name and the clash is only logged.
        /// </summary>
        internal void UpdateResourceNameLookup(ResourceBase _resource, string _oldname, string _newname)
        {
            if (_resource.NameMustBeUnique())
            {
                if (!string.IsNullOrWhiteSpace(_oldname))
                    m_resourceNameLookup.Remove(_oldname);
                try
                {
                    m_resourceNameLookup.Add(_newname, _resource);
                }
                catch (System.Exception _e)
                {
                    MessageIO.ShowDebugInfo("UpdateResourceName duplicate name exception..." + _e.Message);
                }
            }
        }

        /// <summary>
        /// Returns false only when an ordinary resource collides with a non-group resource of the
        /// same name. Resources that need no unique name, or that have an empty name, are accepted
        /// without being indexed.
        /// </summary>
        internal bool AddResourceNameLookup(ResourceBase _resource, bool _isRoomItem = false)
        {
            if (_resource.NameMustBeUnique())
            {
                if (!string.IsNullOrEmpty(_resource.name))
                {
                    if (_isRoomItem) // Rooms can override default instances... which is a bit odd.
                    {
                        // Room items overwrite any entry with the same name instead of failing.
                        m_resourceNameLookup[_resource.name] = _resource;
                    }
                    else
                    {
                        try
                        {
                            m_resourceNameLookup.Add(_resource.name, _resource);
                        }
                        catch (System.Exception _e)
                        {
                            MessageIO.ShowDebugInfo("AddResourceName duplicate name " + _resource.name + " ... " + _e.Message);
                            // A group that clashes is reported as added but is not put in the
                            // index, so the existing entry keeps the name.
                            if (_resource is GMBaseGroup)
                            {
                                // this can conflict with each other, e.g. audio group and texture group with a name clash, so we'd like to
                                // allow messing with things in the groups eg via import.
                                return true;
                            }
                            else if (m_resourceNameLookup.TryGetValue(_resource.name, out ResourceBase _existingRes) && _existingRes is GMBaseGroup)
                            {
                                // allow replacing
                                m_resourceNameLookup[_resource.name] = _resource;
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes the entry keyed by the resource's current name, and only for resources that need
        /// a unique name.
        /// </summary>
        internal void RemoveResourceNameLookup(ResourceBase _resource)
        {
            if (_resource.NameMustBeUnique() && !string.IsNullOrEmpty(_resource.name))
            {
                m_resourceNameLookup.Remove(_resource.name);
            }
        }

        /// <summary>
        /// The project reacts to outside file changes only when its own hosted yyp file name is
        /// among modifiedFiles, compared ignoring case.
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
        /// While false, AddIdReferenceLink records links for patch-up. Once it is set, after
        /// PatchReferences during loading or by SetPatchingDone, new links are dropped.
        /// PreparePatchup and LoadUpdate clear it.
        /// </summary>
        private bool m_bPatchingDone = false;
        public void SetPatchingDone()
        {
            m_bPatchingDone = true;
        }

        /// <summary>
        /// Copies each weight's order value onto its resource's sortOrder;
        /// SaveProjectFileWithoutExceptionHandling does the reverse just before writing.
        /// </summary>
        public void CopyOrderToInnerSortOrder()
        {
            foreach(var r in resources)
            {
                r.id.sortOrder = r.order;
            }
        }

        /// <summary>
        /// Marks resources, options and the project dirty, so the next ordinary save writes the
        /// yyp, every option and every non-link resource; library emitters keep their own dirty
        /// flags.
        /// </summary>
        public void SetDirtyOnEverything()
        {
            foreach(var r in resources)
            {
                r.id.SetDirty();
            }
            foreach(var o in Options)
            {
                o.SetDirty();
            }
            this.SetDirty();
        }
        /// <summary>
        /// Clears the flags on resources and on the project only; options and library emitters keep
        /// theirs.
        /// </summary>
        public void ClearDirtyOnEverything()
        {
            foreach(var r in resources)
            {
                r.id.ClearDirty();
            }
            this.ClearDirty();
        }

        /// <summary>
        /// Runs once all files have been read. It wires parents and owners and repairs the room
        /// order, then sets sort orders: first from the version rule, last from the .resource_order
        /// file, which wins when present.
        /// </summary>
        public override void PostDeserialise(GMProject _project)
        {
            base.PostDeserialise(_project);
            ProjectUndo.Owner = this;

            // Sorting paths with string.CompareTo puts a prefix first, so "folders/A" comes before
            // "folders/A/B".
            List<GMFolder> folders = this.Folders.ToList();
            
            // Sort folders path so parent folders are loaded before children.
            folders.Sort((a, b) => a.path.CompareTo(b.path));

            // Remove folders with the same path.
            this.Folders = new ResourceList<GMFolder>(folders.DistinctBy(f => f.path).ToList());

            int numFolders = this.Folders.Count;
            for (int i = 0; i < numFolders; ++i)
            {
                this.Folders[i].PostDeserialise(_project);
            }
            
            // Unlike storage resources, these four lists get the project as their parent here.
            foreach (GMAudioGroup audioGroup in this.AudioGroups)
            {
                audioGroup.PostDeserialise(_project);
                audioGroup.parent = this;
            }
            foreach (GMTextureGroup textureGroup in this.TextureGroups)
            {
                textureGroup.PostDeserialise(_project);
                textureGroup.parent = this;
            }
            foreach (GMIncludedFile incFile in IncludedFiles)
            {
                incFile.PostDeserialise(_project);
                incFile.parent = this;
            }
            foreach (GMPSEmitter libEmitter in this.LibraryEmitters)
            {
                libEmitter.PostDeserialise(_project);
                libEmitter.parent = this;
            }

            // The count is taken before the loop, so storage items added by a PostDeserialise call
            // are not visited.
            int rCount = storage.Count;
            for (int i = 0; i < rCount; ++i)
            {
                storage[i].PostDeserialise(_project);
            }

            // Any options found among references are removed from it, so GetResources does not
            // return them; they stay in Options and storage.
            foreach (GMOptionsBase option in references.Where(c => c is GMOptionsBase).Select(c => c as GMOptionsBase).ToList())
            {
                this.RemoveReference(option);
            }

            // The repair reads the GMRoom bucket, which is filled as each room reaches
            // AddResourceToStorage, so it runs after loading has stored the rooms.
            RepairRoomOrderNodes();
            foreach (GMRoomOrderNode rm in RoomOrderNodes)
                rm.PostDeserialise(null);

            // Up till 1.3 we stored a copy of what GM uses for .resource_order in the yyp
            // As of 1.3 the yyp we write only contains real yyp stuff. 
            // If we have a known older than 1.3 then use AtoZFoldersFirst
            // If we're loading a yyp that's 1.3 or later we'll overwrite the sort order 
            // afterwards with the .resource_order file.
            // If we can't find the resource_order file we'll stick with AtoZFoldersFirst
            // to ensure we have something that makes sense.
            if (loadedVersion is not null && loadedVersion < "1.3")
            {
                BuildResourceOrder(this, ContainerSorting.AtoZFoldersFirst);
            }

            // Called on _project, which LoadUpdate passes as this. An order file read here
            // overrides the sort orders set above; without one, the version rule or the stored
            // order stands.
            _project.ApplyResourceOrderFileIfPresent();
        }

        /// <summary>
        /// Points each owned list back at the project; the null checks allow for lists that have
        /// not been created.
        /// </summary>
        protected override void SetIChangeableOwners()
        {
            ProjectUndo.Owner = this;
            if (RoomOrderNodes != null)
                RoomOrderNodes.Owner = this;
            if (AudioGroups != null)
                AudioGroups.Owner = this;
            if (TextureGroups != null)
                TextureGroups.Owner = this;
            if (IncludedFiles != null)
                IncludedFiles.Owner = this;
            if (Options != null)
                Options.Owner = this;
            if (Folders != null)
                Folders.Owner = this;
            if (LibraryEmitters != null)
                LibraryEmitters.Owner = this;
        }

        /// <summary>
        /// Drops non-group nodes whose room is gone, then appends a top-level node for each stored
        /// room that the tree lacks and marks the project dirty. Only a count mismatch triggers the
        /// append: with 5 rooms and 3 in the tree, the 2 missing rooms are added at the end.
        /// </summary>
        private void RepairRoomOrderNodes()
        {
            List<GMRoomOrderNode> nulls = RoomOrderNodes.Where(_id => (_id.roomId == null && !_id.IsGroupNode)).ToList();
            if (nulls.Count != 0)
            {
                foreach (var n in nulls)
                {
                    RoomOrderNodes.Remove(n);
                }
            }
            // GetResourcesByType<T> returns an empty list rather than null, so a project without
            // rooms just compares 0 with the tree's count.
            List<ResourceBase> rooms = this.GetResourcesByType<GMRoom>();
            if (rooms != null)
            {
                List<GMRoom> roomOrder = GetFlatRoomOrderList();
                if (rooms.Count != roomOrder.Count)
                {
                    IEnumerable<GMRoom> nodeRooms = roomOrder.Select((_id) => _id);
                    // Except also removes duplicates, so each missing room gets exactly one node.
                    foreach (ResourceBase r in rooms.Except(nodeRooms))
                    {
                        RoomOrderNodes.Add(new GMRoomOrderNode(r as GMRoom));
                    }
                    SetDirty();
                }
            }
        }

        /// <summary>
        /// Numbers children 0, 1, 2 and so on in the order the sort delegate yields them, and
        /// recurses into each folder, so each folder's contents are numbered from 0 again.
        /// </summary>
        public void BuildResourceOrder(IResourceContainer _container, ContainerSortDelegate _sort)
        {
            IEnumerable<ResourceBase> content = _container.GetResources(_sort, false);
            int idx = 0;
            foreach(var c in content)
            {
                c.sortOrder = idx;
                idx += 1;
                GMFolder f = c as GMFolder;
                if (f != null)
                    BuildResourceOrder(f, _sort);
            }
        }

        /// <summary>
        /// A name of "Game" gives "Game.yyp"; with no name at all the result is ".yyp".
        /// </summary>
        public override string GetPath(string _name = null)
        {
            return (_name ?? name ?? string.Empty) + ".yyp";
        }

        /// <summary>
        /// The yyp sits at the root of the project directory, so the directory part is empty.
        /// </summary>
        public override string GetDirectory(string _name = null)
        {
            return string.Empty;
        }

        public GMMainOptions GetMainOptions() => GetOptions<GMMainOptions>();

        /// <summary>
        /// Matches the exact type, so asking for a base options type does not return a subclass;
        /// the result is null when no such options are loaded.
        /// </summary>
        public T GetOptions<T>() where T : GMOptionsBase
        {
            foreach (GMOptionsBase option in Options)
            {
                if (typeof(T) == option.GetType())
                {
                    return option as T;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects resources, included files and library emitters. When recursive it also adds the
        /// contents of container resources, then folders, texture groups and audio groups. The
        /// project is appended last and the whole list goes through _sort; options are never
        /// included.
        /// </summary>
        public IEnumerable<ResourceBase> GetProjectResources(ContainerSortDelegate _sort, bool _recursive)
        {
            List<ResourceBase> res = new List<ResourceBase>();

            foreach(var r in resources)
            {
                res.Add(r.id);
            }

            foreach (GMIncludedFile incFile in IncludedFiles)
            {
                res.Add(incFile);
            }

            foreach (GMPSEmitter emitter in this.LibraryEmitters)
            {
                res.Add(emitter);
            }
            if (_recursive)
            {
                foreach (var r in resources)
                {
                    ResourceBase rb = r.id;
                    if (rb is IResourceContainer irc)
                        res.AddRange(irc.GetResources(ContainerSorting.None, _recursive));
                }

                // Add groups to the list.
                foreach (GMFolder folder in Folders)
                {
                    res.Add(folder);
                }
                foreach (GMTextureGroup texGroup in TextureGroups)
                {
                    res.Add(texGroup);
                }
                foreach (GMAudioGroup audioGroup in AudioGroups)
                {
                    res.Add(audioGroup);
                }
            }

            // Include project in list so references to it can be fixed.
            res.Add(this);

            return _sort(res);
        }

        /// <summary>
        /// Lists everything whose hosted file may have pending patch-up entries: the project,
        /// folders, groups, included files, emitters, options and resources, without recursing into
        /// containers.
        /// </summary>
        private IEnumerable<ResourceBase> ResourcesToPatch()
        {
            List<ResourceBase> res = new List<ResourceBase>();
            // Add project in list so references to it can be fixed.
            res.Add(this);
            // Add groups to the list.
            foreach (GMFolder folder in Folders)
            {
                res.Add(folder);
            }
            foreach (GMTextureGroup texGroup in TextureGroups)
            {
                res.Add(texGroup);
            }
            foreach (GMAudioGroup audioGroup in AudioGroups)
            {
                res.Add(audioGroup);
            }
            foreach (GMIncludedFile incFile in IncludedFiles)
            {
                res.Add(incFile);
            }
            res.AddRange(LibraryEmitters);
            res.AddRange(Options);

            foreach (var r in resources)
            {
                res.Add(r.id);
            }
            return res;
        }

        /// <summary>
        /// A linear scan over storage, so folders, groups, included files and emitters are not
        /// checked.
        /// </summary>
        public bool ContainsFile(string _platformSafeFile)
        {
            foreach (ResourceBase res in storage)
            {
                if (res.HandlesFile(_platformSafeFile))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first storage resource whose HandlesFile accepts the path, or null.
        /// </summary>
        public ResourceBase GetContainingResource(string _platformSafeFile)
        {
            foreach(ResourceBase res in storage)
            {
                if (res.HandlesFile(_platformSafeFile))
                    return res;
            }
            return null;
        }

        /// <summary>
        /// Dispatches on exact runtime type to the list that type lives in; anything else falls
        /// through to storage, so a folder gives false.
        /// </summary>
        public bool StorageContains(ResourceBase _res)
        {
            if (_res.GetType() == typeof(GMAudioGroup))
            {
                return this.AudioGroups?.Find(_ => _ == _res) != null;
            }
            else if (_res.GetType() == typeof(GMTextureGroup))
            {
                return this.TextureGroups?.Find(_ => _ == _res) != null;
            }
            else if (_res.GetType() == typeof(GMIncludedFile))
            {
                return this.IncludedFiles?.Find(_ => _ == _res) != null;
            }
            else if (_res.GetType() == typeof(GMPSEmitter))
            {
                return this.LibraryEmitters.Find(_ => _ == _res) != null;
            }
            else if (_res.GetType().IsSubclassOf(typeof(GMOptionsBase)))
            {
                return this.Options?.Find(_ => _ == _res) != null;
            }

            if (storage == null)
                return false;

            return storage.Contains(_res);
        }

        /// <summary>
        /// Uses only the file-name part of path, falling back to the parent's hosted path and then
        /// to an empty string.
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
        /// Rewrites the raw JSON of an older yyp one step at a time according to loadedVersion,
        /// then stamps the current version; each step touches only the keys it names.
        /// </summary>
        public override string Upgrade(string _object)
        {
            JObject result = JObject.Parse(_object);

            // The project then keeps the empty config tree created by the field initialiser.
            if (loadedVersion < "1.1")
            {
                result.Remove("configs");
            }

            // Below 1.3, resources was a plain array of links, and each link is wrapped as {id,
            // order}. weight stays 0, so every entry gets order 0, and PostDeserialise then
            // renumbers by AtoZFoldersFirst for these versions.
            if (loadedVersion < "1.3")
            {
                JArray resourcesArray = result["resources"] as JArray;
                JArray newRes = new JArray();
                int weight = 0;
                foreach (JObject curResource in resourcesArray)
                {
                    JObject newResource = new JObject();
                    newResource["id"] = curResource;
                    newResource["order"] = JToken.FromObject(weight);
                    newRes.Add(newResource);
                }
                result["resources"] = newRes;
            }

            // Below 1.4, RoomOrder was a flat array of room links. Each becomes a node {roomId} in
            // RoomOrderNodes, and the old RoomOrder key is left in the object.
            if (loadedVersion < "1.4")
            {
                JArray roomOrder = result["RoomOrder"] as JArray;
                JArray newArray = new JArray();
                foreach (JObject roomId in roomOrder)
                {
                    JObject newNode = new JObject();
                    newNode["roomId"] = roomId;
                    newArray.Add(newNode);
                }
                result["RoomOrderNodes"] = newArray;
            }

            version = JSONSerialiseInfo.Downgrade ? new SerialiseVersion(1, 7) : new SerialiseVersion(2, 0);
            result["resourceVersion"] = resourceVersion.ToString();

            return JsonConvert.SerializeObject(result, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Null commands are ignored, as are commands while undo is suppressed or the project is
        /// not Active.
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

            if (ResourceState.Active == State)
            {
                ProjectUndo.StoreUndoCommand(_undo);
            }
        }

        /// <summary>
        /// Returns null when _parent is not a group or the name is empty. A negative index appends
        /// and a larger one is clamped: index 10 in a list of 3 inserts at 3.
        /// </summary>
        public GMRoomOrderNode AddRoomOrderGroup(string _name, GMRoomOrderNode _parent = null, int _insertIndex = -1)
        {
            if ((_parent != null && !_parent.IsGroupNode))
                return null;

            if (!string.IsNullOrEmpty(_name))
            {
                GMRoomOrderNode newNode = new GMRoomOrderNode(_name);
                ResourceList<GMRoomOrderNode> nodes = _parent == null ? mRoomOrderNodes : _parent.children;
                if (_insertIndex < 0)
                {
                    nodes.Add(newNode);
                }
                else
                {
                    _insertIndex = Math.Min(_insertIndex, nodes.Count);
                    nodes.Insert(_insertIndex, newNode);
                }
                newNode.parent = _parent;

                Throw_Change("RoomOrder", null, true);
                return newNode;
            }
            return null;
        }

        /// <summary>
        /// Removes the group from its parent's children, or from the top level when it has no
        /// parent. Its children are moved to the end of the top level, not to the group's former
        /// parent.
        /// </summary>
        public bool RemoveRoomOrderGroup(GMRoomOrderNode _groupNode)
        {
            if (_groupNode == null || !_groupNode.IsGroupNode)
                return false;

            // When parent or its children is null, the ?. chain yields null and ?? falls back to
            // removing the group from the top level.
            if (_groupNode.parent?.children?.Remove(_groupNode) ?? mRoomOrderNodes.Remove(_groupNode))
            {
                // Move children to default list.
                foreach (GMRoomOrderNode r in _groupNode.children)
                {
                    r.parent = null;
                    mRoomOrderNodes.Add(r);
                }
                _groupNode.children.Clear();

                Throw_Change("RoomOrder", null, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike RemoveRoomOrderGroup, the children go right after the group in its own list and
        /// keep their order, and the empty group stays in place.
        /// </summary>
        public bool UngroupRoomOrderGroup(GMRoomOrderNode _group)
        {
            if (!_group.IsGroupNode)
                return false;

            ResourceList<GMRoomOrderNode> nodes = _group.parent == null ? mRoomOrderNodes : _group.parent.children;
            if (nodes != null)
            {
                int idx = nodes.IndexOf(_group);
                if (idx != -1)
                {
                    // Walking backwards while always inserting at idx + 1 keeps the order: for
                    // children [a, b, c], c goes in first, then b before it, then a, giving group,
                    // a, b, c.
                    for (int i = _group.children.Count - 1; i >= 0; i--)
                    {
                        GMRoomOrderNode n = _group.children[i];
                        nodes.Insert(idx + 1, n);
                        n.parent = _group.parent;
                    }
                    _group.children.Clear();
                    Throw_Change("RoomOrder", null, true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves a node in the rooms array, or between groups.  If no parent is provided (or it's null), the item will go to the base level array.
        /// If insertindex is a valid index, the node will be inserted at that position.  If -1, it will be put at the end of the array.
        /// (note: the index is the index in the group array, NOT the index of the node in the RoomIndices array
        /// </summary>
        /// <param name="_node"></param>
        /// <param name="_newParent"></param>
        /// <param name="_insertIndex"></param>
        /// <returns>the actual index the node was placed in </returns>
        public int MoveRoomOrder(GMRoomOrderNode _node, GMRoomOrderNode _newParent = null, int _insertIndex = -1)
        {
            // Returns -1 without any change when the target is not a group, is the node itself, or
            // the node is not in its recorded parent's list.
            if ((_newParent != null && !_newParent.IsGroupNode) || _newParent == _node)
                return -1;

            // Remove node from old structure.
            ResourceList<GMRoomOrderNode> oldNodes = _node.parent == null ? mRoomOrderNodes : _node.parent.children;
            if (oldNodes == null)
                return -1;
            int oldIdx = oldNodes.IndexOf(_node);
            if (oldIdx < 0)
                return -1;

            oldNodes.RemoveAt(oldIdx);

            // Put node into new structure.
            ResourceList<GMRoomOrderNode> newNodes = _newParent?.children ?? mRoomOrderNodes;
            // If old and new are the same, and we are moving down the list, account for old index when inserting.
            if (newNodes == oldNodes && _insertIndex > 0 && _insertIndex > oldIdx)
                _insertIndex--;
            if (_insertIndex < 0)
            {
                newNodes.Add(_node);
            }
            else
            {
                _insertIndex = Math.Min(_insertIndex, newNodes.Count);
                newNodes.Insert(_insertIndex, _node);
            }
            _node.parent = _newParent;

            Throw_Change("RoomOrder", null, true);
            // Returns the clamped insert index, or the last index when the node was appended.
            return _insertIndex >= 0 ? _insertIndex : (newNodes.Count - 1);
        }

        /// <summary>
        /// Non-group nodes, empty names and unchanged names return false without a notification.
        /// </summary>
        public bool RenameRoomOrderGroup(GMRoomOrderNode _groupNode, string _newName)
        {
            if (_groupNode.IsGroupNode && !string.IsNullOrEmpty(_newName) && _newName != _groupNode.groupName)
            {
                _groupNode.groupName = _newName;
                Throw_Change("RoomOrder", null, true);
                return true;
            }
            return false;
        }

        private bool RemoveFromRoomOrder(GMRoom _room)
        {
            if (_room == null)
                return false;

            return RemoveFromRoomOrder(_room, mRoomOrderNodes);
        }

        /// <summary>
        /// Depth-first, and removes only the first node found for the room.
        /// </summary>
        private bool RemoveFromRoomOrder(GMRoom _room, IList<GMRoomOrderNode> _nodes)
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                GMRoomOrderNode n = _nodes[i];
                if (n.roomId == _room)
                {
                    _nodes.RemoveAt(i);
                    return true;
                }
                else if (n.children != null && RemoveFromRoomOrder(_room, n.children))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives tree order with groups expanded by CollectRoomIds; RepairRoomOrderNodes compares
        /// its count with the stored rooms.
        /// </summary>
        private List<GMRoom> GetFlatRoomOrderList()
        {
            List<GMRoom> rooms = new List<GMRoom>();
            foreach (GMRoomOrderNode n in mRoomOrderNodes)
                n.CollectRoomIds(rooms);
            return rooms;
        }

        /// <summary>
        /// The first top-level non-group node decides even when its roomId is null; groups before
        /// it count only if they contain a room.
        /// </summary>
        private GMRoom GetFirstRoom()
        {
            foreach (GMRoomOrderNode n in mRoomOrderNodes)
            {
                if (!n.IsGroupNode)
                {
                    return n.roomId;
                }
                List<GMRoom> rooms = new List<GMRoom>();
                n.CollectRoomIds(rooms);
                if (rooms.Any())
                {
                    return rooms.First();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns false for an unknown name. A real change stores an undo command with the old and
        /// new names before the assignment, then raises the property change and
        /// OnActiveConfigChanged; setting the current config returns true and does nothing.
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
                this.Throw_Change("config");

                OnActiveConfigChanged?.Invoke(config);
            }
            return true;
        }

        public bool HasConfig(string _config)
        {
            return HasConfig(configs, _config);
        }

        /// <summary>
        /// The root and unknown names return false. The config and all of its descendants are
        /// removed, so deleting A with child A1 clears both names from every resource's config
        /// values.
        /// </summary>
        public bool DeleteConfig(string _config)
        {
            if (_config == configs.name || !HasConfig(configs, _config))
            {
                return false;
            }

            // Remove config from parents children list.
            string parent = ConfigParent(configs, _config);
            GMProjectConfig parentConfig = GetConfig(configs, parent);
            GMProjectConfig toDel = GetConfig(configs, _config);

            // Names are gathered before the node is detached, because GetConfigNames finds the
            // config by searching from the root.
            List<string> names = GetConfigNames(_config);

            parentConfig.children.Remove(toDel);

            // If the active config was inside the removed subtree it can no longer be found, and
            // the root becomes active through SetConfig.
            if (GetConfig(configs, config) == null)
            {
                SetConfig(configs.name);
            }

            bool saveNeeded = false;

            // Remove config data from all resources.
            foreach (ResourceBase res in GetProjectResources(ContainerSorting.None, false).Concat(Options).Concat(AudioGroups.Select(_audioGroup => _audioGroup as ResourceBase)).Concat(TextureGroups.Select(_texGroup => _texGroup as ResourceBase)))
            {
                // Config data is cleared on project resources, options and both group lists; if
                // any of them reports a change, one project save is requested at the end.
                if (res?.HasConfigValues == true)
                {
                    foreach (string name in names)
                    {
                        saveNeeded |= res.ConfigDeleted(name);
                    }
                }
            }

            if (saveNeeded)
                FileIO.RequestProjectSave(null);

            OnConfigsChanged?.Invoke();
            SetDirty();

            return true;
        }

        /// <summary>
        /// The new name must be free across the whole tree, not only among siblings. Renaming the
        /// active config moves the active name with it by direct assignment, so no undo command or
        /// active-config event is raised.
        /// </summary>
        public bool RenameConfig(string _configName, string _newName)
        {
            if (_configName == configs.name)
            {
                return false;
            }

            GMProjectConfig config = GetConfig(configs, _configName);
            if (config == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(_newName))
            {
                return false;
            }

            // Check if name is taken.
            List<string> configNames = new List<string>();
            GetConfigNames(configs, configNames);
            
            if (configNames.Contains(_newName))
            {
                return false;
            }

            // Rename config.
            config.name = _newName;

            // Update the active config if it was the renamed one.
            if (_configName == this.config)
            {
                this.config = _newName;
            }

            bool saveNeeded = false;

            // Rename config data in all resources.
            foreach (ResourceBase res in GetProjectResources(ContainerSorting.None, false).Concat(Options).Concat(AudioGroups.Select(_audioGroup => _audioGroup as ResourceBase)).Concat(TextureGroups.Select(_texGroup => _texGroup as ResourceBase)))
            {
                if (res?.HasConfigValues == true)
                {
                    saveNeeded |= res.ConfigRenamed(_configName, _newName);
                }
            }

            if (saveNeeded)
                FileIO.RequestProjectSave(null);

            OnConfigsChanged?.Invoke();
            SetDirty();

            return true;
        }

        /// <summary>
        /// Depth-first with the root first: root R with children A (child A1) and B gives R, A, A1,
        /// B.
        /// </summary>
        public List<string> GetAvailableConfigs()
        {
            List<string> names = new List<string>();
            GetConfigNames(configs, names);

            return names;
        }

        /// <summary>
        /// An unknown root name gives an empty list, since GetConfig returns null and the helper
        /// skips null.
        /// </summary>
        public List<string> GetConfigNames(string _rootConfig)
        {
            List<string> names = new List<string>();
            GMProjectConfig configStack = GetConfig(configs, _rootConfig);
            GetConfigNames(configStack, names);
            return names;
        }

        private void GetConfigNames(GMProjectConfig _config, List<string> _names)
        {
            if (_config != null)
            {
                _names.Add(_config.name);
                foreach (GMProjectConfig child in _config.children)
                {
                    GetConfigNames(child, _names);
                }
            }
        }
        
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
        /// Returns the root name both for top-level children and for names that are not in the
        /// tree.
        /// </summary>
        public string GetConfigParent(string _config)
        {
            string parent = ConfigParent(configs, _config);
            if (string.IsNullOrEmpty(parent))
            {
                return configs.name;
            }
            return parent;
        }

        /// <summary>
        /// Walks up to the root: for R &gt; A &gt; B, asking for B gives [A, R]; the root gives an
        /// empty list, and an unknown name gives [R].
        /// </summary>
        public List<string> GetConfigParents(string _config)
        {
            List<string> parents = new List<string>();
            string current = _config;
            while (!string.IsNullOrEmpty(current) && current != configs.name)
            {
                current = GetConfigParent(current);
                parents.Add(current);
            }
            return parents;
        }

        /// <summary>
        /// Checks the direct children of _stack before descending, and returns an empty string when
        /// the name is not below _stack, which includes the root itself.
        /// </summary>
        private string ConfigParent(GMProjectConfig _stack, string _config)
        {
            string parent = string.Empty;
            foreach (GMProjectConfig child in _stack.children)
            {
                if (child.name == _config)
                {
                    return _stack.name;
                }
            }
            foreach (GMProjectConfig child in _stack.children)
            {
                parent = ConfigParent(child, _config);
                if (!string.IsNullOrEmpty(parent))
                {
                    return parent;
                }
            }
            return parent;
        }

        /// <summary>
        /// Only the parent's direct children are checked for the name, so the same name may exist
        /// elsewhere in the tree; an unknown parent returns false.
        /// </summary>
        public bool CreateConfig(string _config, string _parent)
        {
            GMProjectConfig parentConfig = GetConfig(configs, _parent);
            if (parentConfig == null)
            {
                return false;
            }

            foreach (GMProjectConfig child in parentConfig.children)
            {
                if (child.name == _config)
                {
                    return false;
                }
            }

            GMProjectConfig newConfig = new GMProjectConfig();
            newConfig.name = _config;

            parentConfig.children.Add(newConfig);

            OnConfigsChanged?.Invoke();
            SetDirty();

            return true;
        }

        /// <summary>
        /// Depth-first, so with duplicate names the first match in pre-order wins; the result is
        /// null when nothing matches.
        /// </summary>
        private GMProjectConfig GetConfig(GMProjectConfig _stack, string _toFind)
        {
            GMProjectConfig config = null;
            if (_stack.name == _toFind)
            {
                return _stack;
            }
            foreach (GMProjectConfig child in _stack.children)
            {
                config = GetConfig(child, _toFind);
                if (config != null)
                {
                    return config;
                }
            }
            return config;
        }

        /// <summary>
        /// The project always reports children, so NextOrderIndex scans its references for
        /// resources whose parent is the project.
        /// </summary>
        public bool ContainsChildren()
        {
            return true;
        }
        public bool ContainsSubResources()
        {
            return false;
        }

        /// <summary>
        /// Starts from a copy of references. When recursive, it iterates a snapshot of that top
        /// level and appends each container's own recursive contents.
        /// </summary>
        public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive = false)
        {
            var allMembers = new List<ResourceBase>(references);

            if (_recursive)
            {
                foreach (var mem in allMembers.ToList())
                {
                    if (mem is IResourceContainer irc)
                        allMembers.AddRange(irc.GetResources(ContainerSorting.None, _recursive));
                }
            }
            return _sort(allMembers);
        }

        /// <summary>
        /// Returns one past the largest sortOrder among the resource's siblings: siblings at 0, 3
        /// and 1 give 4, while no container parent or no siblings give 0. A sibling at -1 does not
        /// raise the result.
        /// </summary>
        private int NextOrderIndex(ResourceBase _res)
        {
            int maxIndex = -1;
            IResourceContainer c = _res.parent as IResourceContainer;
            if (c != null)
            {
                if (c.ContainsChildren())
                {
                    foreach (var i in c.GetResources(ContainerSorting.None, false))
                    {
                        maxIndex = Math.Max(maxIndex, i.sortOrder);
                    }
                }
            }
            return maxIndex + 1;
        }

        /// <summary>
        /// Registers a resource with the project's lists and indexes. _isRandom is false while
        /// loading and true for interactive additions. Returns false on a duplicate folder path, a
        /// duplicate group or emitter name, or a clash in the name index.
        /// </summary>
        public bool AddResourceToStorage(ResourceBase _resource, bool _isRandom = true)
        {
            if (_resource is GMFolder)
            {
                // When the GMSC serialiser is in use the typed lists are not touched, but the
                // project, dirty flag and name index steps below still run.
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    GMFolder folder = _resource as GMFolder;

                    if (_isRandom)
                    {
                        // Interactive folders are numbered after their siblings; loaded folders
                        // keep whatever sortOrder is set later.
                        folder.sortOrder = NextOrderIndex(_resource);
                    }

                    if (Folders.Find(_ => _.path == _resource.path) == null)
                    {
                        this.Folders.Add(folder);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if (_resource is GMAudioGroup)
            {
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    if (AudioGroups.Find(_ => _.name == _resource.name) == null)
                    {
                        this.AudioGroups.Add(_resource as GMAudioGroup);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if (_resource is GMTextureGroup)
            {
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    if (TextureGroups.Find(_ => _.name == _resource.name) == null)
                    {
                        this.TextureGroups.Add(_resource as GMTextureGroup);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if (_resource is GMPSEmitter)
            {
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    if (LibraryEmitters.Find(_ => _?.name == _resource.name) == null)
                    {
                        this.LibraryEmitters.Add(_resource as GMPSEmitter);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else if (_resource is GMIncludedFile)
            {
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    this.IncludedFiles.Add(_resource as GMIncludedFile);

                    // Sorted by fullFilePath after every addition.
                    this.IncludedFiles.Sort((a, b) => a.fullFilePath.CompareTo(b.fullFilePath));
                }
            }
            else if (_resource.GetType().IsSubclassOf(typeof(GMOptionsBase))
                || _resource is DummyResource && (_resource as DummyResource).originalType.EndsWith("Options"))
            {
                // options need to go into Resources list as 'storage'
                storage.Add(_resource);

                // They also go in GMProject.Options
                if (_resource is GMOptionsBase) this.Options.Add(_resource as GMOptionsBase);
            }
            else
            {
                storage.Add(_resource);
                if (!ProjectInfo.UsingGMSCSerialiser)
                {
                    // Setting -1 first keeps this resource from counting in NextOrderIndex when
                    // its parent already lists it.
                    _resource.sortOrder = -1;

                    if (!_isRandom)
                    {
                        ResourceWeight resWeight = new ResourceWeight(_resource, 0);

                        // Loading appends with order 0, and LoadUpdate then writes the queued sort
                        // order onto sortOrder.
                        resources.Add(resWeight);
                    }
                    else
                    {
                        int uiIndex = NextOrderIndex(_resource);
                        // Interactive additions go to a random position in resources (0 to
                        // Count-1, or 0 when the list is empty), while sortOrder gets the next
                        // sibling index, so the weight list order is independent of sortOrder.
                        int uiOrder = mRand.Next(resources.Count);
                        ResourceWeight resWeight = new ResourceWeight(_resource, uiIndex);

                        resources.Insert(uiOrder, resWeight);
                        _resource.sortOrder = uiIndex;
                    }
                }

                AddResourceByType(_resource);
            }

            // UndoSuppressed stays set for the rest of the setup and is cleared on both return
            // paths below.
            _resource.UndoSuppressed = true;

            _resource.project = this;
            SetDirty();

            // On a name clash the resource stays in whichever lists it was added to above;
            // LoadUpdate only logs the false result.
            if (!AddResourceNameLookup(_resource, false))
            {
                 // Additions of similar Rooms, etc, come through here if the names are identical. 
                _resource.UndoSuppressed = false;
                return false;
            }

            OnResourceAdded?.Invoke(_resource);

            // While loading, rooms get no node here; RepairRoomOrderNodes adds any room that the
            // stored tree lacks.
            if (!ProjectInfo.IsLoading)
            {
                if (_resource is GMRoom)
                {
                    GMRoomOrderNode newOrder = new GMRoomOrderNode(_resource as GMRoom);
                    mRoomOrderNodes.Add(newOrder);

                    Throw_Change("RoomOrder", null, true);
                }

                // AddedToProject runs only for interactive additions outside loading.
                if (_isRandom)
                    _resource.AddedToProject(this);
            }

            Watcher?.AddResource(_resource);
            _resource.UndoSuppressed = false;
            return true;
        }

        /// <summary>
        /// Dispatches on exact runtime type like StorageContains, with folders handled too. The
        /// name index entry is removed only for ordinary resources and only when _removeNameLookup
        /// is set.
        /// </summary>
        public bool RemoveResourceFromStorage(ResourceBase _res, bool _removeNameLookup = false)
        {
            if (_res == null)
                return false;

            bool removed;
            if (_res.GetType() == typeof(GMFolder))
            {
                removed = this.Folders.Remove(_res as GMFolder);
            }
            else if (_res.GetType() == typeof(GMAudioGroup))
            {
                removed = this.AudioGroups.Remove(_res as GMAudioGroup);
            }
            else if (_res.GetType() == typeof(GMIncludedFile))
            {
                removed = this.IncludedFiles.Remove(_res as GMIncludedFile);
            }
            else if (_res.GetType() == typeof(GMPSEmitter))
            {
                removed = this.LibraryEmitters.Remove(_res as GMPSEmitter);
            }
            else if (_res.GetType() == typeof(GMTextureGroup))
            {
                removed = this.TextureGroups.Remove(_res as GMTextureGroup);
            }
            else if (_res.GetType().IsSubclassOf(typeof(GMOptionsBase)))
            {
                removed = storage.Remove(_res);
                if (removed)
                {
                    this.Options.Remove(_res as GMOptionsBase);
                }
            }
            else
            {
                removed = storage.Remove(_res);

                if (removed)
                {
                    RemoveResourceByType(_res);
                    
                    if (_removeNameLookup) // additions shouldn't set this.
                        RemoveResourceNameLookup(_res);
                }

            }

            if (removed)
            {
                OnResourceRemoved?.Invoke(_res);

                // The watcher, the OnResourceRemoved event and dirty marking run only when
                // something was actually removed.
                Watcher.DeleteResource(_res);
                SetDirty();

                // A removed room is also taken out of the room order tree, with a RoomOrder change
                // only if a node was found.
                if (_res is GMRoom && RemoveFromRoomOrder(_res as GMRoom))
                {
                    Throw_Change("RoomOrder", null, true);
                }
            }
            return removed;
        }

        /// <summary>
        /// Makes the project the resource's parent. It rejects the project itself, a resource
        /// already parented here and blank names; otherwise the name must pass folder validation,
        /// or must not already exist (case-insensitively within its type), before the old parent
        /// lets go and AddReference runs.
        /// </summary>
        public bool AddResource(ResourceBase _res)
        {
            // Something like a sprite could be dropped onto the project node.
            if (_res == this)
                return false;

            if (_res.parent == this)
                return false;

            if (string.IsNullOrWhiteSpace(_res.name))
                return false;

            // During loading or conversion the parent is set without name checks or AddReference;
            // the End state of LoadUpdate adds the missing references later.
            if (ProjectInfo.IsLoading || ProjectInfo.Converting)
            {
                // Being added from project deserialisation.
                if (_res.parent == this)
                    return true;

                if (_res.parent != null)
                    _res.parent.RemoveReference(_res);
                _res.parent = this;
                SetDirty();

                return true;
            }

            // Check the name is legal.
            bool okayName = true;
            if (_res is GMFolder)
                okayName = CoreValidation.CheckValidFolderName(this, _res.name);
            else if (_res.NameMustBeUnique())
            {
                ResourceBase existing = this.FindResourceByName(_res.name, _res.GetType());
                okayName = (existing == null);
            }
            if (okayName)
            {
                if (_res.parent != null)
                    _res.parent.RemoveReference(_res);

                if (AddReference(_res))
                {
                    _res.parent = this;
                    SetDirty();

                    return true;
                }
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Detaches the resource from references and clears its parent; the weight entry is removed
        /// only if the resource has already left storage. Always returns true for a non-null
        /// resource.
        /// </summary>
        public bool RemoveResource(ResourceBase _res)
        {
            if (_res == null)
                return false;

            RemoveReference(_res);
            if (!storage.Contains(_res))
            {
                int idx = resources.FindIndex((_resWeight)=>_resWeight.id == _res);

                if (idx != -1)
                {
                    resources.RemoveAt(idx);
                }
            }
            _res.parent = null;
            SetDirty();

            return true;
        }

        /// <summary>
        /// Lets other code raise OnResourceRemoved without any change to storage.
        /// </summary>
        public void Throw_ResourceRemoved(ResourceBase _res)
        {
            OnResourceRemoved?.Invoke(_res);
        }

        /// <summary>
        /// Overload that allows the project itself to match by name.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
        {
            return this.GetResource(_resourceName, _resourcePath, _recursive, out _res, true);
        }

        /// <summary>
        /// Searches the project's own lists in a fixed order and stops at the first list with a
        /// name match: folders, texture groups, audio groups, included files, options, library
        /// emitters, then resources. An empty _resourcePath matches any path; otherwise folders are
        /// filtered by path prefix and the other lists by exact hosted path.
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res, bool _includeProject)
        {
            // Any of these are the project.
            if (("folders" == _resourceName && _resourcePath == "folders")
                || ("texturegroups" == _resourceName)
                || ("audiogroups" == _resourceName)
                || (DataFilesDir == _resourceName)
                || (_resourceName == this.name && _includeProject != false && (string.IsNullOrWhiteSpace(_resourcePath) || _resourcePath == path)))
            {
                _res = this;
                return true;
            }

            List<ResourceBase> subresources = new List<ResourceBase>();

            IEnumerable<ResourceBase> matching;

            // A folder name match commits the search to folders: the result is true only if a
            // hosted path equals _resourcePath + ".yy", so "folders/A" matches "folders/A.yy";
            // otherwise false is returned without trying the other lists.
            matching = Folders.Where(c => c?.name == _resourceName)
                .Where(c => { if (string.IsNullOrWhiteSpace(_resourcePath)) return true; else return c.GetHostedFilePath().StartsWith(_resourcePath); });
            if (matching.Any())
            {
                var samePath = matching.Where(c => c?.GetHostedFilePath() == _resourcePath + ".yy");
                if (samePath.Any())
                {
                    _res = samePath.First();
                    return true;
                }
                else
                {
                    _res = null;
                    return false;
                }
            }

            matching = TextureGroups.Where(c => c?.name == _resourceName).Where(c => { if (string.IsNullOrWhiteSpace(_resourcePath)) return true; else return c?.GetHostedFilePath() == _resourcePath; });
            if (matching.Any())
            {
                _res = matching.First();
                return true;
            }

            matching = AudioGroups.Where(c => c?.name == _resourceName).Where(c => { if (string.IsNullOrWhiteSpace(_resourcePath)) return true; else return c?.GetHostedFilePath() == _resourcePath; });
            if (matching.Any())
            {
                _res = matching.First();
                return true;
            }

            matching = IncludedFiles.Where(c => c?.name == _resourceName).Where(c => { if (string.IsNullOrWhiteSpace(_resourcePath)) return true; else return c?.GetHostedFilePath() == _resourcePath; });
            if (matching.Any())
            {
                _res = matching.First();
                return true;
            }

            matching = Options.Where(c => c?.name == _resourceName).Where(c => { if (string.IsNullOrWhiteSpace(_resourcePath)) return true; else return c?.GetHostedFilePath() == _resourcePath; });
            if (matching.Any())
            {
                _res = matching.First();
                return true;
            }

            matching = LibraryEmitters.Where(c => c?.name == _resourceName).Where(c => { if (string.IsNullOrWhiteSpace(_resourcePath)) return true; else return c?.GetHostedFilePath() == _resourcePath; });
            if (matching.Any())
            {
                _res = matching.First();
                return true;
            }

            // Resources match on name first, then on hosted path when a path is given.
            matching = resources.Where(c =>
            {
                if (c.id?.name == _resourceName)
                {
                    if (string.IsNullOrWhiteSpace(_resourcePath))
                        return true;
                    return c.id?.GetHostedFilePath() == _resourcePath;
                }
                return false;
            }).Select(c => c.id);
            if (!matching.Any())
            {
                // When recursive, nested GMProject references are asked in turn with the same
                // arguments, and the first hit is returned.
                if (_recursive)
                {
                    var projects = references.Where(c => c.GetType() == typeof(GMProject) && c != this);
                    ResourceBase resource = null;

                    foreach (GMProject p in projects)
                    {
                        if (p.GetResource(_resourceName, _resourcePath, _recursive, out resource))
                            break;
                    }

                    if (resource != null)
                    {
                        _res = resource;
                        return true;
                    }

                    foreach (ResourceBase r in subresources)
                    {
                        if (r is IResourceContainer irc)
                        {
                            if (irc.GetResource(_resourceName, _resourcePath, _recursive, out resource)) break;
                        }
                    }
                    if (resource != null)
                    {
                        _res = resource;
                        return true;
                    }

                }
                _res = null;
                return false;
            }
            else
            {
                _res = matching.First();
                return true;
            }
        }

        /// <summary>
        /// Resolves the recorded links of one hosted file. Each key is a resource name and each
        /// locator a place (property, field or list slot) that should hold that resource. A key
        /// equal to _res's own name is filled with _res; any other key is looked up through _res as
        /// a container, using _res's hosted path.
        /// </summary>
        private void PatchInnerRefs(ResourceBase _res, Dictionary<string, List<ResourceLocator>> _resources)
        {
            IResourceContainer rc = _res as IResourceContainer;
            // Without a container only _res's own name can be resolved, so a file with several
            // names is skipped with a debug message.
            if (rc == null && 1 < _resources.Count)
            {
                MessageIO.ShowDebugInfo("Subresources found but no container? " + _res.name);
                return;
            }

            foreach (KeyValuePair<string, List<ResourceLocator>> pair in _resources)
            {
                if (pair.Key != _res.name)
                {
                    ResourceBase resource;
                    if (rc != null && rc.GetResource(pair.Key, _res.GetHostedFilePath(), true, out resource))
                    {
                        // set property as that version
                        for (int i = 0; i < pair.Value.Count; i += 1)
                        {
                            // Each locator is tried as a property, then a field, then a list slot.
                            // A target is written only when its declared type is the resource's
                            // type or a base of it, and the first success moves on to the next
                            // locator.
                            Tuple<object, PropertyInfo> pi = pair.Value[i].GetProperty();
                            if (pi != null)
                            {
                                if (resource.GetType() == pi.Item2.PropertyType || resource.GetType().IsSubclassOf(pi.Item2.PropertyType))
                                {
                                    pi.Item2.SetValue(pi.Item1, resource);
                                    continue;
                                }
                            }
                            Tuple<object, FieldInfo> f = pair.Value[i].GetField();
                            if (f != null)
                            {
                                if (resource.GetType() == f.Item2.FieldType || resource.GetType().IsSubclassOf(f.Item2.FieldType))
                                {
                                    f.Item2.SetValue(f.Item1, resource);
                                    continue;
                                }
                            }
                            Tuple<IList, int> li = pair.Value[i].GetListIndex();
                            if (li != null)
                            {
                                if (resource.GetType() != li.Item1.GetType().GenericTypeArguments[0] && !resource.GetType().IsSubclassOf(li.Item1.GetType().GenericTypeArguments[0]))
                                {
                                    continue;
                                }
                                // Slots past the end of the list are left alone rather than
                                // growing the list.
                                if (li.Item2 < li.Item1.Count)
                                {
                                    li.Item1[li.Item2] = resource;
                                }
                            }
                        }
                    }
                    else MessageIO.ShowDebugInfo("Subresource not found " + pair.Key + " on " + _res.name);
                }
                else
                {
                    // set property as the resource itself
                    for (int i = 0; i < pair.Value.Count; i += 1)
                    {
                        Tuple<object, PropertyInfo> pi = pair.Value[i].GetProperty();
                        if (pi != null)
                        {
                            if (_res.GetType() == pi.Item2.PropertyType || _res.GetType().IsSubclassOf(pi.Item2.PropertyType))
                            {
                                pi.Item2.SetValue(pi.Item1, _res);
                                continue;
                            }
                        }
                        Tuple<object, FieldInfo> f = pair.Value[i].GetField();
                        if (f != null)
                        {
                            if (_res.GetType() == f.Item2.FieldType || _res.GetType().IsSubclassOf(f.Item2.FieldType))
                            {
                                f.Item2.SetValue(f.Item1, _res);
                                continue;
                            }
                        }
                        Tuple<IList, int> li = pair.Value[i].GetListIndex();
                        if (li != null)
                        {
                            if (_res.GetType() != li.Item1.GetType().GenericTypeArguments[0] && !_res.GetType().IsSubclassOf(li.Item1.GetType().GenericTypeArguments[0]))
                            {
                                continue;
                            }
                            if (li.Item2 < li.Item1.Count)
                            {
                                li.Item1[li.Item2] = _res;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reopens link recording, so AddIdReferenceLink accepts links again.
        /// </summary>
        public void PreparePatchup()
        {
            m_bPatchingDone = false;
        }

        /// <summary>
        /// Consumes PatchupReferences: each hosted-path entry that matches a resource in the patch
        /// set is applied by PatchInnerRefs and removed, so the entries left afterwards had no
        /// matching resource. The project's own entry is applied first.
        /// </summary>
        public void PatchReferences(IEnumerable<ResourceBase> _toPatch = null)
        {
            if (PatchupReferences.Count == 0)
            {
                return;
            }


            IEnumerable<ResourceBase> patchGen = _toPatch ?? ResourcesToPatch();

            // Each redirect moves a pending entry from its old key to its new key in
            // ProjectInfo.Loading.PatchupReferences before matching begins.
            foreach (KeyValuePair<string, string> pair in PatchupRedirects)
            {
                if (ProjectInfo.Loading.PatchupReferences.TryGetValue(pair.Key, out Dictionary<string, List<ResourceLocator>> _v))
                {
                    ProjectInfo.Loading.PatchupReferences.Add(pair.Value, _v);
                    ProjectInfo.Loading.PatchupReferences.Remove(pair.Key);
                }
            }

            if (PatchupReferences.TryGetValue(this.path, out Dictionary<string, List<ResourceLocator>> refList))
            {
                PatchInnerRefs(this, refList);
                PatchupReferences.Remove(this.path);
            }

            foreach (ResourceBase res in patchGen)
            {
                if (res == null) { continue; }
                // Resources hosted in the project's own file are skipped here, because that entry
                // was handled above.
                if (res.GetHostedFilePath() != this.path && PatchupReferences.TryGetValue(res.GetHostedFilePath(), out refList))
                {
                    PatchInnerRefs(res, refList);
                    PatchupReferences.Remove(res.GetHostedFilePath());
                }
            }

            // Redirects are cleared only when there was something to patch; the early return
            // leaves them for a later call.
            PatchupRedirects.Clear();
        }

        /// <summary>
        /// Tries ResolveResourceLink first, then a recursive linear scan of GetProjectResources for
        /// the same name and hosted path; returns null when neither finds it.
        /// </summary>
        public ResourceBase FindResource(string _name, string _path)
        {
            // New resource link method.
            ResourceBase findnew = ResolveResourceLink(new ResourceLinkTarget() { name = _name, path = _path });
            if (null != findnew)
            {
                return findnew;
            }

            // This is linear search. :(
            var em_matching = GetProjectResources(_r => _r.Where(r => r?.name == _name).Where(r => r?.GetHostedFilePath() == _path), true);
            ResourceBase find = em_matching.FirstOrDefault();
            if (null != find)
            {
                return find;
            }

            return null;
        }

        /// <summary>
        /// Pending links keyed by hosted file path, then by target resource name, each holding the
        /// locators to fill. AddIdReferenceLink fills the table and PatchReferences drains it.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<ResourceLocator>>> PatchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>();
        private Dictionary<string, string> PatchupRedirects = new Dictionary<string, string>();

        /// <summary>
        /// Calls are serialised by a lock on PatchupReferences. Adding two locators for name N in
        /// file P gives PatchupReferences[P][N] holding both, in arrival order.
        /// </summary>
        internal void AddIdReferenceLink(ResourceLocator _source, string _name, string _path)
        {
            if(m_bPatchingDone == true)
            {
                return;
            }

            lock (PatchupReferences)
            {
                RecordLink(_source, _name, _path);
                Dictionary<string, List<ResourceLocator>> nameList = null;
                if (!PatchupReferences.TryGetValue(_path, out nameList))
                {
                    nameList = new Dictionary<string, List<ResourceLocator>>();
                }
                List<ResourceLocator> refList = null;
                if (!nameList.TryGetValue(_name, out refList))
                {
                    refList = new List<ResourceLocator>();
                }
                refList.Add(_source);
                nameList[_name] = refList;
                PatchupReferences[_path] = nameList;
            }
        }

        /// <summary>
        /// A later redirect for the same old key replaces the earlier one.
        /// </summary>
        internal void AddIdReferenceRedirect(string _oldKey, string _newKey)
        {
            PatchupRedirects[_oldKey] = _newKey;
        }
        
        /// <summary>
        /// Shared by load and save: Begin, Resources, Patchup, End, then Stopped, which both loops
        /// treat as finished and Save treats as idle.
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
        /// One file read by the background task: its JSON text, its project-relative path and the
        /// sort order queued with it.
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

        /// <summary>
        /// Static and shared by all projects; it picks only the random insert position in
        /// AddResourceToStorage.
        /// </summary>
        private static Random mRand = new Random();

        /// <summary>
        /// Filled during loading with paths whose files do not exist; ErroredResources gets the
        /// paths that could not be read or parsed. Both lists are cleared at the start of each
        /// load.
        /// </summary>
        public List<string> MissingResources = new List<string>();
        public List<string> ErroredResources = new List<string>();
        public List<string> LostResources = new List<string>();

        /// <summary>
        /// Stopped means idle, and Save refuses to start in any other state.
        /// </summary>
        private ProjectLoadSaveState mLoadSaveState = ProjectLoadSaveState.Stopped;

        /// <summary>
        /// Also true during loading, since it only checks the shared state, and at any time while
        /// the GMSC serialiser is in use.
        /// </summary>
        public bool isSaving
        {
            get
            {
                return (ProjectLoadSaveState.Stopped != mLoadSaveState) || ProjectInfo.UsingGMSCSerialiser;
            }
        }

        public static ILicenseModulesSource LicenseModules{ get; set; }

        /// <summary>
        /// Drives loading on the caller's thread. The Resources state starts one background task
        /// that reads files into readBag while this thread deserialises and stores them. The state
        /// repeats until every queued path has reported completion, good or bad; then Patchup
        /// resolves links and End fixes parents.
        /// </summary>
        private void LoadUpdate(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            float lastProgress = 0.0f;

            string projectDir = ProjectInfo.GetProjectPath(this);

            if (string.IsNullOrWhiteSpace(projectDir))
                projectDir = this.path;

            projectDir = FileIO.FolderName(projectDir);

            MissingResources.Clear();
            ErroredResources.Clear();

            Watcher?.AddResource(this);

            List<KeyValuePair<bool, string>> filesComplete = new List<KeyValuePair<bool, string>>();

            // Reset so that links recorded while deserialising are kept for the Patchup state.
            m_bPatchingDone = false;


            ConcurrentBag<SResLoad> readBag = new ConcurrentBag<SResLoad>();
            bool bReadingStarted = false;
            bool bReadComplete = false;
            try
            {
                while (ProjectLoadSaveState.Stopped != mLoadSaveState)
                {
                    switch (mLoadSaveState)
                    {
                        case ProjectLoadSaveState.Begin:
                            // Only resources is emptied here; storage and the indexes are not
                            // reset.
                            resources.Clear();
                            mLoadSaveState = ProjectLoadSaveState.Resources;
                            break;
                        case ProjectLoadSaveState.Resources:
                            // begin asynchronous read of all resource files.
                            if (!bReadingStarted)
                            {
                                Task asyncFileRead = new Task(() =>
                                {
                                    //add our option files
                                    AddOptions(projectDir);
                                    // AddOptions has already appended the option files to
                                    // ResourcePathsToLoad inside this task, so they are read like
                                    // the others and counted toward completion.
                                    foreach (KeyValuePair<string, int> kv in ResourcePathsToLoad)
                                    {
                                        string resPath = kv.Key;
                                        string json = "";
                                        try
                                        {
                                            string fullPath = FileIO.PathCombine(projectDir, resPath);
                                            // A missing file still counts as a completed, failed
                                            // entry, so the completion count can reach the total.
                                            if (!FileIO.CheckFileExists(fullPath))
                                            {
                                                lock (MissingResources)
                                                {
                                                    MissingResources.Add(resPath);
                                                }

                                                lock (filesComplete)
                                                {
                                                    filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                                }
                                                continue;
                                            }

                                            json = FileIO.ReadTextFile(fullPath);

                                            // A null read is treated like a missing file: it is
                                            // logged, listed as errored and counted as a failed
                                            // completion.
                                            if (json == null)
                                            {
                                                MessageIO.ShowDebugInfo("Could not load file: " + resPath);
                                                lock(ErroredResources)
                                                {
                                                    ErroredResources.Add(resPath);
                                                }
                                                lock (filesComplete)
                                                {
                                                    filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                                }
                                                continue;
                                            }
                                            lock (readBag)
                                            {
                                                readBag.Add(new SResLoad(json, resPath, kv.Value));
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Debugger.Break();
                                            MessageIO.ShowDebugInfo(string.Format("Exception reading file: {0} :{1}", resPath, e.Message));

                                            lock (ErroredResources)
                                            {
                                                ErroredResources.Add(resPath);
                                            }

                                            lock (filesComplete)
                                            {
                                                filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                            }
                                        }
                                    }

                                    // Set after every path has been handled, so the loop below
                                    // ends only when the task is done and the bag has been
                                    // drained.
                                    bReadComplete = true;
                                });
                                asyncFileRead.Start();
                                bReadingStarted = true;
                            }

                            // as file content available, queue up summit to create the resource and add it.
                            // this work all happens on the main thread.
                            while (bReadComplete == false || false == readBag.IsEmpty)
                            {
                                // The loop polls without waiting: when TryTake finds nothing, the
                                // loop simply repeats until more files arrive.
                                SResLoad toFin = null;
                                lock (readBag)
                                    readBag.TryTake(out toFin);
                                if (toFin != null)
                                {
                                    string json = toFin.json;
                                    string resPath = toFin.resPath;
                                    int sortOrder = toFin.sortOrder;
                                    try
                                    {
                                        ResourceBase resBase = JsonConvert.DeserializeObject<ResourceBase>(json, JSONSerialiseInfo.DefaultSettings);
                                        // Completion is reported through Load's callbacks; the
                                        // sortOrder from the queue overrides the one
                                        // AddResourceToStorage set.
                                        resBase.Load(resPath, (_resource) =>
                                        {
                                            // Need the only access to project.Resources thread safe.
                                            // This could be improved to make it only the critical access to project.Resources.
                                            lock (this.resources)
                                            {
                                                // With _isRandom false the resource is appended with
                                                // weight 0, gets no room node and skips
                                                // AddedToProject.
                                                if (!AddResourceToStorage(resBase, false))
                                                {
                                                    Debugger.Break();
                                                    MessageIO.ShowDebugInfo("Project already has this resource: " + resBase.name);
                                                }

                                                resBase.sortOrder = sortOrder;
                                            }
                                            lock (filesComplete)
                                            {
                                                filesComplete.Add(new KeyValuePair<bool, string>(true, resPath));
                                            }
                                        }, (_res, _prog) => { }, (_res) =>
                                        {
                                            lock (filesComplete)
                                            {
                                                filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                            }
                                        });
                                    }
                                    catch (Exception e)
                                    {
                                        Debugger.Break();
                                        MessageIO.ShowDebugInfo("Exception loading json: " + json + e.Message);
                                        lock (ErroredResources)
                                        {
                                            ErroredResources.Add(resPath);
                                        }

                                        lock (filesComplete)
                                        {
                                            filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                        }
                                    }

                                    // File progress fills the first 85% of the bar, so 4 of 10
                                    // files done reports 0.34; Patchup later reports 0.9 and End
                                    // 1.0. An update is sent only when the value rises.
                                    float progress = (float)filesComplete.Count / ResourcePathsToLoad.Count;

                                    progress *= 0.85f;

                                    if (lastProgress < progress)
                                    {
                                        lastProgress = progress;

                                        _onUpdate?.Invoke(this, progress);
                                    }
                                }
                            }
                            lock (filesComplete)
                            {
                                // While completion callbacks are still pending the state stays
                                // Resources and the outer loop returns here; the read task is not
                                // restarted because bReadingStarted is set.
                                if (filesComplete.Count == ResourcePathsToLoad.Count)
                                {
                                    // This is the last step of resource loading (i.e. fully populating the resources array)
                                    // When that's done, we can set all references.
                                    mLoadSaveState = ProjectLoadSaveState.Patchup;
                                }
                            }

                            break;
                        case ProjectLoadSaveState.Patchup:
                            {
                                Dictionary<string, Dictionary<string, List<ResourceLocator>>> back = null;
                                // On an import load the pending links are copied first and
                                // restored after PatchReferences has consumed them, so the table
                                // is still available afterwards.
                                if (ProjectInfo.ImportLoad)
                                {
                                    back = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>(this.PatchupReferences);
                                }

                                this.PatchReferences();

                                m_bPatchingDone = true;

                                _onUpdate?.Invoke(this, 0.9f);

                                // isDirty is cleared before PostDeserialise, so repairs made
                                // there, such as appended room nodes, leave the project dirty.
                                this.isDirty = false;
                                this.PostDeserialise(this);

                                if (ProjectInfo.ImportLoad)
                                {
                                    this.PatchupReferences = back;
                                }

                                mLoadSaveState = ProjectLoadSaveState.End;
                            }
                            break;
                        case ProjectLoadSaveState.End:
                            // Set the parent for any newly created resource.
                            ResourcePathsToLoad.Clear();
                            // Any top-level resource still without a parent is given the project,
                            // and the fact is logged.
                            foreach (ResourceBase res in this.GetProjectResources(ContainerSorting.None, false))
                            {
                                if (res.parent == null && res != this)
                                {
                                    res.parent = this;
                                    MessageIO.ShowDebugInfo("No parent for " + res.name);
                                }
                            }
                            // A parent set while loading (its child not active yet) does not list the child: it does
                            // now, so the project's folders hold their resources.
                            foreach (ResourceBase res in this.GetProjectResources(ContainerSorting.None, false).Concat(Folders))
                                if (res.parent != null && !res.parent.references.Contains(res))
                                    res.parent.AddReference(res);
                            _onUpdate?.Invoke(this, 1.0f);
                            // Stopped before the callback, which may begin a save at once; this loop then ends.
                            mLoadSaveState = ProjectLoadSaveState.Stopped;
                            _onSuccess?.Invoke(this);
                            return;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the load: progress is forced to 1.0, _onFailed runs, the
                // state returns to Stopped, and the save token is cancelled if one exists.
                System.Diagnostics.Debugger.Break();
                MessageIO.ShowDebugInfo("Project Load Exception, " + e.Message + e.StackTrace + e.InnerException?.StackTrace);
                _onUpdate?.Invoke(this, 1.0f);
                _onFailed?.Invoke(this);
                mLoadSaveState = ProjectLoadSaveState.Stopped;
                mCancelTask?.Cancel();
            }
        }

        /// <summary>
        /// Chooses which options files to load: one per licensed module whose metadata type is
        /// named GM&lt;module&gt;Options (ignoring case), plus GMMainOptions always. If none of the
        /// Windows, Mac or Linux modules is licensed, the running OS name is added, so on Windows
        /// GMWindowsOptions is picked. Only files that exist under projectPath are queued, with
        /// sort order 0, and their paths are returned.
        /// </summary>
        public List<string> AddOptions(string projectPath)
        {
            //determine our platform
            string platform = "";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                platform = "Linux";
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                platform = "Windows";
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                platform = "Mac";
            else
                platform = "Unknown";

            // Find all meta data types for all resource which have valid licenses
            List<string> licensed = LicenseModules.Modules?.ToList() ?? new List<string>();
            if (!licensed.Contains("Windows") && !licensed.Contains("Mac") && !licensed.Contains("Linux"))
                licensed.Add(platform);

            SerialiseInfo.MetaData();
            List<Type> optionsGathered = SerialiseInfo.MetaData().Where(_meta => licensed.Find(_x => _meta.type.Name.ToLower() == ("GM" + _x + "Options").ToLower()) != null).Select(metaData => metaData.type).ToList();

            if (!optionsGathered.Contains(typeof(GMMainOptions)))
            {
                optionsGathered.Add(typeof(GMMainOptions));
            }

            // list of all options to create
            IList<string> optionsPaths = new OptionsListPathFinder().FindOptionsPathsFor(optionsGathered);


            // Get the list of options from the project
            List<string> optionsParsed = new List<string>();

            // Add anything in the project options directory which is one of the known/license controlled list

            foreach (string p in optionsPaths)
            {
                if (FileIO.CheckFileExists(FileIO.PathCombine(projectPath, p)))
                {
                    ResourcePathsToLoad.Add(new KeyValuePair<string, int>(p, 0)); // new Minimum file (aka Options) with unspecified sort order
                    optionsParsed.Add(p);
                }
            }
            return optionsParsed;
        }

        /// <summary>
        /// Runs the whole load synchronously, so the callbacks fire before Load returns.
        /// </summary>
        public override void Load(string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            mLoadSaveState = ProjectLoadSaveState.Begin;

            LoadUpdate(_project => _onSuccess(_project), _onUpdate, _onFailed);
        }

        /// <summary>
        /// Runs on the task started by Save. Begin writes the yyp when it is dirty or forced and
        /// copies data files and .bat/.sh files from mSaveFrom. Resources writes dirty options,
        /// emitters and resources, with extensions last and one at a time. End clears state and
        /// runs the success callback.
        /// </summary>
        private void SaveUpdate(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            float lastProgress = 0.0f;

            Newtonsoft.Json.JsonSerializer serialiser = JSONSerialiseInfo.DefaultSerialiser;

            string projPath = ProjectInfo.GetProjectPath(this);

            if (string.IsNullOrWhiteSpace(projPath))
                projPath = this.path;

            string projectDir = FileIO.FolderName(projPath);

            List<ResourceBase> toSave = null;
            List<ResourceBase> extensions = null;

            // pull out anything which is a simple reference to somewhere else and doesn't need to be either written or tracked.
            List<ResourceWeight> resourcesToSave = (from x in resources where x.id.link == null && !(x.id is DummyResource) select x).ToList();

            List<KeyValuePair<bool, string>> filesComplete = new List<KeyValuePair<bool, string>>();
            bool saveFailed = false;

            try
            {
                while (ProjectLoadSaveState.Stopped != mLoadSaveState)
                {
                    switch (mLoadSaveState)
                    {
                        case ProjectLoadSaveState.Begin:
                            // Save the project file, including copying in any files needed
                            if (isDirty || mForceSave)
                            {
                                // Written before any resource, so the yyp and .resource_order
                                // reflect the current lists even if a resource write fails later.
                                SaveProjectFileWithoutExceptionHandling(projectDir);
                            }

                            // mSaveFrom is set through SetSaveFrom when saving into a different
                            // folder, and it is cleared at End.
                            if (!string.IsNullOrWhiteSpace(mSaveFrom))
                            {
                                if (IncludedFiles.Count > 0)
                                {
                                    string datafilesDir = FileIO.PathCombine(projectDir, DataFilesDir);

                                    FileIO.CopyFolder(FileIO.PathCombine(mSaveFrom, DataFilesDir), datafilesDir);
                                }

                                try
                                {
                                    var batFiles = System.IO.Directory.GetFiles(mSaveFrom);

                                    // Copy files used for live compiling back into this project.
                                    foreach (var f in batFiles)
                                    {
                                        if (f.EndsWith(".bat", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".sh", StringComparison.OrdinalIgnoreCase))
                                        {
                                            string destPath = FileIO.PathCombine(projectDir, FileIO.GetFileName(f));
                                            FileIO.CopyFile(f, destPath);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    MessageIO.ShowDebugInfo("Exception copying compile scripts: " + e.Message);
                                }
                            }

                            mLoadSaveState = ProjectLoadSaveState.Resources;
                            break;
                        case ProjectLoadSaveState.Resources:
                            // Set up only on the first pass; later passes of the outer loop just
                            // check completion.
                            if (toSave == null)
                            {
                                #region setup resources to save
                                toSave = new List<ResourceBase>();
                                extensions = new List<ResourceBase>();

                                foreach (GMOptionsBase option in this.Options)
                                {
                                    if (option?.isDirty == true || mForceSave)
                                    {
                                        toSave.Add(option);
                                    }
                                }

                                foreach (GMPSEmitter emitter in LibraryEmitters)
                                {
                                    if (emitter?.isDirty == true || mForceSave)
                                    {
                                        toSave.Add(emitter);
                                    }
                                }

                                // GMExtension resources are split off and saved after the parallel
                                // batch, one at a time on this thread.
                                foreach (ResourceWeight resWeight in resourcesToSave)
                                {
                                    if (resWeight?.id?.isDirty == true || mForceSave)
                                    {
                                        if (typeof(GMExtension) == resWeight.id.GetType())
                                            extensions.Add(resWeight.id);
                                        else
                                            toSave.Add(resWeight.id);
                                    }
                                }

                                // The watcher ignores every resource about to be written, and End
                                // unignores them again.
                                foreach (ResourceBase res in toSave)
                                {
                                    Watcher.IgnoreResource(res);
                                }
                                foreach (ResourceBase res in extensions)
                                {
                                    Watcher.IgnoreResource(res);
                                }

                                SaveResourceDelegate saveResource = (resource) =>
                                {
                                    string resPath = FileIO.PathCombine(projectDir, resource.path);

                                    // If we're saving to a different location, copy everything and save there.
                                    if (!string.IsNullOrWhiteSpace(mSaveFrom))
                                    {
                                        CopyResourceFiles(resource, mSaveFrom, projectDir);
                                    }

                                    StringWriter sw = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);
                                    string json = "";
                                    // Rooms use RoomResourceWriter; every other type uses
                                    // ResourceWriter.
                                    ResourceWriter jw = resource.GetType() == typeof(GMRoom) ? new RoomResourceWriter(resource, sw) : new ResourceWriter(resource, sw);
                                    try
                                    {
                                        jw.Formatting = Newtonsoft.Json.Formatting.Indented;
                                        serialiser.Serialize(jw, resource);

                                        json = sw.ToString();
                                        sw.Close();
                                        sw.Dispose();

                                        FileIO.CreateFolder(FileIO.FolderName(resPath));
                                        // A failed write throws, and the catch below turns that
                                        // into a failed completion entry and unignores the
                                        // resource.
                                        if (!FileIO.WriteTextFile(resPath, json)) throw new IOException("Could not write " + resPath);

                                        // resource.Save adds the real completion entry through its
                                        // callbacks; the JSON file has already been written at
                                        // this point.
                                        resource.Save((_resource) => {
                                            lock (filesComplete)
                                            {
                                                filesComplete.Add(new KeyValuePair<bool, string>(true, resPath));
                                            }
                                        }, (_resource, prog) =>
                                        {
                                            float progress = lastProgress + prog;
                                            _onUpdate?.Invoke(this, progress);
                                        }, (_resource) =>
                                        {
                                            lock (filesComplete)
                                            {
                                                filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                            }
                                        });
                                    }
                                    catch (Exception e)
                                    {
                                        Debugger.Break();
                                        Watcher.UnignoreResource(resource);
                                        MessageIO.ShowDebugInfo("Exception saving resource: " + json + e.Message);
                                        lock (filesComplete)
                                        {
                                            filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
                                        }
                                    }

                                    lock (filesComplete)
                                    {
                                        // Progress is the share of completed entries over all
                                        // items to save. With nothing to save this is 0/0, a NaN
                                        // that fails the rising check, and the completion test 0
                                        // == 0 then moves straight on.
                                        float progress = (float)filesComplete.Count / (toSave.Count + extensions.Count);
                                        if (lastProgress < progress)
                                        {
                                            lastProgress = progress;

                                            _onUpdate?.Invoke(this, progress);
                                        }
                                    }
                                };

                                if (toSave.Any())
                                {
                                    _onUpdate?.Invoke(this, 0.0f);
                                }

                                // Parallel.ForEach returns once every saveResource call has
                                // returned, though completion callbacks may arrive later.
                                Parallel.ForEach(toSave, (ResourceBase res, ParallelLoopState state) =>
                                {
                                    saveResource(res);
                                });


                                foreach (ResourceBase res in extensions)
                                {
                                    saveResource(res);
                                }
                                #endregion
                            }

                            lock (filesComplete)
                            {
                                float progress = (float)filesComplete.Count / (toSave.Count + extensions.Count);
                                if (lastProgress < progress)
                                {
                                    lastProgress = progress;

                                    _onUpdate?.Invoke(this, progress);
                                }

                                // Completion needs an entry for every item; any false entry fails
                                // the whole save, moves to End and cancels the task token.
                                if (filesComplete.Count == toSave.Count + extensions.Count)
                                {
                                    bool failed = false;
                                    foreach (KeyValuePair<bool, string> result in filesComplete)
                                    {
                                        failed |= !result.Key;
                                    }

                                    saveFailed = failed;
                                    if (failed)
                                    {
                                        mLoadSaveState = ProjectLoadSaveState.End;
                                        _onFailed?.Invoke(this);

                                        mCancelTask.Cancel();
                                    }
                                    else
                                    {
                                        mLoadSaveState = ProjectLoadSaveState.Patchup;
                                    }
                                }
                            }
                            break;
                        case ProjectLoadSaveState.Patchup:
                            // Nothing?
                            mLoadSaveState = ProjectLoadSaveState.End;
                            break;
                        case ProjectLoadSaveState.End:
                            mLoadSaveState = ProjectLoadSaveState.Stopped;
                            // A failed save leaves isDirty set, and _onSuccess runs only when the
                            // save did not fail.
                            if (!saveFailed) isDirty = false;
                            mSaveFrom = string.Empty;
                            this.needsRefresh = false;

                            // update resource references.
                            ResourceAdapter resourceAdapter = this.adapter<ResourceAdapter>();
                            resourceAdapter?.Save(null);
                            
                            if (!saveFailed) _onSuccess?.Invoke(this);
                            Watcher.UnignoreResource(this);
                            foreach (ResourceBase res in toSave)
                            {
                                Watcher.UnignoreResource(res);
                            }
                            foreach (ResourceBase res in extensions)
                            {
                                Watcher.UnignoreResource(res);
                            }
                            // This save is over: once the state is Stopped and the callback has run, the caller may
                            // have begun the next save, whose state this loop must not go on to run (with this save's
                            // callbacks, leaving the next save's task with nothing to do and its callers waiting).
                            return;
                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Debugger.Break();
                MessageIO.ShowDebugInfo("Project Save Exception, " + e.Message);
                _onFailed?.Invoke(this);
                this.needsRefresh = false;
                mCancelTask.Cancel();

                // Big stop here when exceptions are thrown.
                mLoadSaveState = ProjectLoadSaveState.Stopped;
            }
        }

        /// <summary>
        /// Snapshot of the sortOrder values of resources and folders, written next to the yyp.
        /// </summary>
        private GMResourceOrderFile MakeGMResourceOrderFileData()
        {
            return GMResourceOrderFile.FromSortOrderFieldsOf(resources, Folders);
        }

        /// <summary>
        /// Applies a loaded snapshot back onto resources and folders.
        /// </summary>
        private void RestoreYYPOrderStateFrom(GMResourceOrderFile snapshot)
        {
            resources.SetResourceOrderFromConfig(snapshot);
            Folders.SetFolderOrderFromConfig(snapshot);
        }

        /// <summary>
        /// Reads the .resource_order file beside the project's yyp if one exists; a parse failure
        /// is logged and the current order is kept.
        /// </summary>
        private void ApplyResourceOrderFileIfPresent()
        {
            string pathToDotResourceOrderFile = ResourceOrderPathFromYYPPath(ProjectInfo.GetProjectPath(this));
            if (FileIO.CheckFileExists(pathToDotResourceOrderFile))
            {
                try
                {
                    GMResourceOrderFile orderFileData = JsonConvert.DeserializeObject<GMResourceOrderFile>(FileIO.ReadTextFile(pathToDotResourceOrderFile), JSONSerialiseInfo.DefaultSettings);
                    RestoreYYPOrderStateFrom(orderFileData);
                }
                catch (Exception e)
                {
                    // Carry on; the ordering file is optional.
                    MessageIO.ShowDebugInfo("Exception while trying to obtain Resource or Folder ordering from file '" + pathToDotResourceOrderFile + "': " + e.Message);
                }
            }
        }

        /// <summary>
        /// Asks FileIO for the yyp path with its extension changed to resource_order, so both files
        /// share the same folder and base name.
        /// </summary>
        private static string ResourceOrderPathFromYYPPath(string yypPathAndFileName)
        {
            return FileIO.ChangeExtension(yypPathAndFileName, "resource_order");
        }

        /// <summary>
        /// Serialises indented JSON through GMFormattedJsonTextWriter with the invariant culture,
        /// creates the folder when the path has one, and throws IOException if the write fails.
        /// </summary>
        private static void SaveObjectToPath(string savePath, object objectToSave)
        {
            Newtonsoft.Json.JsonSerializer serialiser = JSONSerialiseInfo.DefaultSerialiser;

            StringWriter strWtr = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);
            using (var jtw = new GMFormattedJsonTextWriter(strWtr))
            {
                jtw.Formatting = Newtonsoft.Json.Formatting.Indented;
                serialiser.Serialize(jtw, objectToSave);
            }

            string json = strWtr.ToString();

            string folderName = FileIO.FolderName(savePath);
            if (!string.IsNullOrWhiteSpace(folderName))
            {
                FileIO.CreateFolder(folderName);
            }
            if (!FileIO.WriteTextFile(savePath, json)) throw new IOException("Could not write " + savePath);
        }

        /// <summary>
        /// Puts every option, emitter and non-link resource into the save by setting mForceSave,
        /// which both callbacks reset. If Save refuses because a load or save is running, _onFailed
        /// runs and resets it too.
        /// </summary>
        public void FullSave(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            mForceSave = true;
            Save((_sender) => { mForceSave = false; _onSuccess(_sender); }, _onUpdate, (_sender) => { mForceSave = false; _onFailed(_sender); });
        }

        bool mForceSave = false;
        private string mSaveFrom = string.Empty;

        /// <summary>
        /// Source folder for a save into a new location: SaveUpdate copies each saved resource's
        /// files, the data files and the compile scripts from it.
        /// </summary>
        public void SetSaveFrom(string _saveFrom)
        {
            mSaveFrom = _saveFrom;
        }

        /// <summary>
        /// Refuses with _onFailed while a load or save is in progress, and reports success without
        /// writing for a read-only project. Otherwise it returns at once, and SaveUpdate runs on a
        /// new task and reports through the callbacks from there.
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
            CancellationToken token = mCancelTask.Token;
            // The project's own file stays ignored by the watcher for the whole save and is
            // unignored at End.
            mLoadSaveTask = new Task(() =>
            {
                Watcher.IgnoreResource(this);
                SaveUpdate(_onSuccess, _onUpdate, _onFailed);

            }, token);

            mLoadSaveTask.Start();
        }

        /// <summary>
        /// Projects are kept out of the name index, so a resource may share the project's name.
        /// </summary>
        public override bool NameMustBeUnique()
        {
            return false;
        }

        /// <summary>
        /// Drops all subscribers of the five project events after the base delete.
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
        /// A path whose first segment is "folders" is matched exactly against folder paths.
        /// Otherwise, or when no folder matches, GetResource is asked non-recursively with the
        /// project allowed; last, a bare match on the project's name returns the project. Returns
        /// null when nothing matches.
        /// </summary>
        public ResourceBase ResolveResourceLink(ResourceLinkTarget _target)
        {
            string[] parts = _target.path.Split('/', StringSplitOptions.None);
            ResourceBase containerResource = null;
            ResourceBase found = this;
            if (parts.Length != 0 && "folders" == parts[0])
            {
                containerResource = Folders.Find(_ => _.path == _target.path);
            }
            if (containerResource != null)
                return containerResource;
            ((IResourceContainer)found)?.GetResource(_target.name, _target.path, false, out containerResource);
            if (containerResource != null)
                return containerResource;
            else if (_target.name == found.name)
                return found;
            return null;
        }

        /// <summary>
        /// Changes of letter case only are accepted without doing anything. For an active or new
        /// project with a name, the metadata name validator can veto the rename. If it does not,
        /// and the project has a path and is writable, the yyp moves from &lt;old&gt;.yyp to
        /// &lt;new&gt;.yyp in the project folder, replacing any file already there; other states
        /// return true unchanged.
        /// </summary>
        protected override bool Rename(string _newName)
        {
            bool renameResource = true;

            if (string.Equals(_newName, name, StringComparison.OrdinalIgnoreCase))
                return true;

            // The active and new branches do the same work, except that the active one finds the
            // project folder through this.project.
            if (IsActive && !string.IsNullOrEmpty(name))
            {
                if (((SerialiseInfo.GetMetaData(this.GetType().Name) as ResourceMetaData)?.nameValidator
                                        ?.Invoke(this, _newName, true)) == false)
                {
                    renameResource = false;
                }
                else if (name != null && !string.IsNullOrEmpty(this.path) && !isReadOnly)
                {
                    string myPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this.project)), GetDirectory(this.name), GetPath(this.name));
                    string newPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this.project)), GetDirectory(_newName), GetPath(_newName));

                    if (FileIO.CheckFileExists(myPath))
                    {
                        if (FileIO.CheckFileExists(newPath))
                        {
                            FileIO.DeleteFile(newPath);
                        }
                        if (!FileIO.CheckFolderExists(FileIO.FolderName(newPath)))
                        {
                            FileIO.CreateFolder(FileIO.FolderName(newPath));
                        }
                        FileIO.MoveFile(myPath, newPath);
                    }
                }

                if (renameResource)
                {
                    // ProjectInfo is updated even when no file was moved because the project is
                    // read-only or has no path.
                    ProjectInfo.RenameProjectPath(this, _newName);

                    // If Room name has changed the start up room path will change.
                    // Save it to set new path.
                    if (!isReadOnly)
                    {
                        foreach (var r in references)
                        {
                            r.SetDirty();
                        }

                        FileIO.RequestProjectSave(null);
                    }
                }
            }
            else if (State == ResourceState.New && !string.IsNullOrEmpty(name))
            {
                if (((SerialiseInfo.GetMetaData(this.GetType().Name) as ResourceMetaData)?.nameValidator
                                        ?.Invoke(this, _newName, true)) == false)
                {
                    renameResource = false;
                }
                else if (name != null && !string.IsNullOrEmpty(this.path) && !isReadOnly)
                {
                    string myPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this)), GetDirectory(this.name), GetPath(this.name));
                    string newPath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this)), GetDirectory(_newName), GetPath(_newName));

                    if (FileIO.CheckFileExists(myPath))
                    {
                        if (FileIO.CheckFileExists(newPath))
                        {
                            FileIO.DeleteFile(newPath);
                        }
                        if (!FileIO.CheckFolderExists(FileIO.FolderName(newPath)))
                        {
                            FileIO.CreateFolder(FileIO.FolderName(newPath));
                        }
                        FileIO.MoveFile(myPath, newPath);
                    }
                }

                if (renameResource)
                {
                    ProjectInfo.RenameProjectPath(this, _newName);

                    // If Room name has changed the start up room path will change.
                    // Save it to set new path.
                    if (!isReadOnly)
                    {
                        foreach (var r in references)
                        {
                            r.SetDirty();
                        }

                        FileIO.RequestProjectSave(null);
                    }
                }
            }
            return renameResource;
        }
        #region Export
        /// <summary>
        /// Builds a detached project that holds only the chosen resources. Folders, included files,
        /// emitters and options are filtered by membership in _resources, and all audio and texture
        /// groups are kept. configs is the same object as this project's, while MetaData is copied.
        /// </summary>
        public GMProject MakeExportProject(HashSet<ResourceBase> _resources)
        {
            GMProject export = new GMProject()
            {
                resources = new ResourceList<ResourceWeight>(this.resources.Where(_res => _resources.Contains(_res.id))),
                Folders = new ResourceList<GMFolder>(Folders.Where(_folder => _resources.Contains(_folder))),
                IncludedFiles = new ResourceList<GMIncludedFile>(IncludedFiles.Where(_incFile => _resources.Contains(_incFile))),
                LibraryEmitters = new ResourceList<GMPSEmitter>(LibraryEmitters.Where(_emitter => _resources.Contains(_emitter))),
                mName = this.name,
                configs = this.configs,
                MetaData = new ResourceDictionary<string, string>(this.MetaData),
                AudioGroups = new ResourceList<GMAudioGroup>(AudioGroups),
                TextureGroups = new ResourceList<GMTextureGroup>(TextureGroups),
                Options = new ResourceList<GMOptionsBase>(Options.Where(_res => _resources.Contains(_res))),
                defaultScriptType = this.defaultScriptType,
                isEcma = this.isEcma
            };

            // With no chosen rooms the export gets an empty room order.
            HashSet<GMRoom> rooms = new HashSet<GMRoom>(_resources.Where(_res => _res is GMRoom).Select(_res => _res as GMRoom));
            ResourceList<GMRoomOrderNode> order = new ResourceList<GMRoomOrderNode>();
            if (rooms.Count > 0)
            {
                foreach (GMRoomOrderNode n in mRoomOrderNodes)
                {
                    BuildExportRoomOrder(n, order, rooms);
                }
            }
            export.RoomOrderNodes = order;
            return export;
        }

        /// <summary>
        /// Leaf nodes (children null) for chosen rooms are added as the same node instances. Every
        /// group is recreated by name and filled recursively, so a group holding none of the chosen
        /// rooms still appears, empty.
        /// </summary>
        private void BuildExportRoomOrder(GMRoomOrderNode _node, IList<GMRoomOrderNode> _parentList, HashSet<GMRoom> _exportRooms)
        {
            if (_node.children == null)
            {
                if (_exportRooms.Contains(_node.roomId))
                {
                    GMRoomOrderNode dupe = _node; // assuming don't need to clone it(?)
                    _parentList.Add(dupe);
                }
            }
            else
            {
                GMRoomOrderNode dupe = new GMRoomOrderNode(_node.groupName);
                _parentList.Add(dupe);
                foreach (GMRoomOrderNode n in _node.children)
                {
                    BuildExportRoomOrder(n, dupe.children, _exportRooms);
                }
            }
        }
        #endregion

        #region Save and Load functions
        /// <summary>
        /// Logs and returns false instead of throwing; SaveAs uses its result.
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

        /// <summary>
        /// Temporarily swaps resources for a filtered copy without links and DummyResource entries,
        /// and copies each sortOrder into the order written to the yyp. It then writes the yyp and
        /// .resource_order and puts the full list back.
        /// </summary>
        private void SaveProjectFileWithoutExceptionHandling(string projectDir)
        {
            ResourceList<ResourceWeight> orig = new ResourceList<ResourceWeight>(resources);
            resources = new ResourceList<ResourceWeight>(from x in resources where x.id.link == null && !(x.id is DummyResource) select x);

            foreach (ResourceWeight w in resources)
            {
                w.order = w.id.sortOrder;
            }
            foreach (GMFolder f in this.Folders)
            {
                f.order = f.sortOrder;
            }

            string path = FileIO.PathCombine(projectDir, this.path);

            GMResourceOrderFile orderFileData = MakeGMResourceOrderFileData();
            string orderFilePathFromYYPName = ResourceOrderPathFromYYPPath(path);

            SaveObjectToPath(path, this);
            SaveObjectToPath(orderFilePathFromYYPName, orderFileData);

            resources = orig;
        }

        /// <summary>
        /// Copies a resource's files between project folders. An included file copies the single
        /// file at filePath/name; other resources copy their whole directory from its _origName
        /// location to its current one. Returns true when there is nothing to copy.
        /// </summary>
        public static bool CopyResourceFiles(ResourceBase _resource, string _srcProjectDir, string _destProjectDir, string _origName = null)
        {
            bool success = true;
            GMIncludedFile incFile = _resource as GMIncludedFile;
            GMExtension extFile = _resource as GMExtension;
            if (incFile != null)
            {
                string datafile = FileIO.PathCombine(incFile.filePath, incFile.name);
                string srcFile = FileIO.PathCombine(_srcProjectDir, datafile);
                string destFile = FileIO.PathCombine(_destProjectDir, datafile);
                string destDir = FileIO.PathCombine(_destProjectDir, incFile.filePath);

                if (FileIO.CheckFileExists(srcFile))
                {
                    // Copy included file.
                    if (!FileIO.CheckFolderExists(destDir))
                    {
                        FileIO.CreateFolder(destDir);
                    }
                    success = FileIO.CopyFile(srcFile, destFile);
                }
            }
            else if (extFile != null)
            {
                string srcDir = _resource?.GetDirectory(_origName);
                string destDir = _resource?.GetDirectory(null);

                if (!string.IsNullOrEmpty(srcDir))
                {
                    string resFolder = FileIO.PathCombine(_srcProjectDir, srcDir);
                    string destFolder = FileIO.PathCombine(_destProjectDir, destDir);

                    // Copy resource folder
                    success = FileIO.CopyFolder(resFolder, destFolder);
                }
            }
            else
            {
                string srcDir = _resource?.GetDirectory(_origName);
                string destDir = _resource?.GetDirectory(null);

                if (!string.IsNullOrEmpty(srcDir))
                {
                    string resFolder = FileIO.PathCombine(_srcProjectDir, srcDir);
                    string destFolder = FileIO.PathCombine(_destProjectDir, destDir);

                    // Copy resource folder
                    success = FileIO.CopyFolder(resFolder, destFolder);

                    // If there was an original name we need to remove the old yy
                    if (!string.IsNullOrEmpty(_origName) && _origName != _resource.name)
                    {
                        // Importing "a" as "a_1" copies the old folder to the new one and then
                        // deletes the copied a.yy there.
                        FileIO.DeleteFile(FileIO.PathCombine(destFolder, _origName + ".yy"));
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Copies the files of non-link resources, options, included files and emitters from the
        /// source project's folder to _destPath, then writes the yyp there; the result is that of
        /// the yyp write alone.
        /// </summary>
        public bool SaveAs(string _destPath, GMProject _sourceProj = null)
        {
            string projDir = FileIO.FolderName(ProjectInfo.GetProjectPath(_sourceProj ?? this));
            string pathDir = FileIO.PlatformSafePath(_destPath);

            // Copy resources
            foreach (ResourceWeight w in resources.Where(x => x.id.link == null))
            {
                CopyResourceFiles(w.id, projDir, pathDir);
            }

            // Copy options
            foreach (GMOptionsBase option in Options)
            {
                CopyResourceFiles(option, projDir, pathDir);
            }

            // Copy datafiles
            foreach (GMIncludedFile incFile in IncludedFiles)
            {
                CopyResourceFiles(incFile, projDir, pathDir);
            }

            // Copy emitters
            foreach (GMPSEmitter emitter in LibraryEmitters)
            {
                CopyResourceFiles(emitter, projDir, pathDir);
            }

            // Save project file.
            return SaveProjectFile(_destPath);
        }

        /// <summary>
        /// Records a file copy that failed during import, with what is needed to attempt it again.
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
        /// Moves resources from _sourceProject into this one. Each gets a unique name and a target
        /// folder, rebuilt from its source folder path unless _target is given; its files are
        /// copied and it is stored here. With _patchRefs the source's pending links are filtered
        /// and applied. Returns the resources actually added.
        /// </summary>
        public List<ResourceBase> ImportResources(List<ResourceBase> _resList, GMProject _sourceProject, IResourceContainer _target = null, List<CopyInfo> _failedCopies = null, bool _patchRefs = false)
        {
            ProjectInfo.ImportProjectVersion = _sourceProject.loadedVersion;
            ProjectInfo.Importing = true;

            // Taken before any import, so it lists only what this project already held.
            IEnumerable<ResourceBase> toPatch = (_patchRefs ? ResourcesToPatch() : null);

            // remove special resources that are being added via the folder names

            List<ResourceBase> _resources = _resList.Where(_res => _res != null).Where(_res => !(_res is GMFolder)).ToList();

            string sourceProjDir = FileIO.FolderName(ProjectInfo.GetProjectPath(_sourceProject));
            string destProjDir = FileIO.FolderName(ProjectInfo.GetProjectPath(this));

            // Keep track of what we have added.
            List<ResourceBase> added = new List<ResourceBase>();
            foreach (ResourceBase res in _resources)
            {
                // Ensure unique name in target project.
                int i = 1;
                string orgName = res.name;
                string name = orgName;

                if (res.NameMustBeUnique())
                {
                    // Suffixes count up until a name is free: with "a" and "a_1" taken, "a"
                    // becomes "a_2".
                    while (m_resourceNameLookup.ContainsKey(name))
                    {
                        name = orgName + "_" + (i++);
                    }
                }

                if (name != res.name)
                {
                    res.name = name;
                }

                IResourceContainer target = this;
                if (_target == null)
                {
                    // Work out the folder that the resource will go into.
                    // E.g. "sprites/New folder/"
                    if ((res.parent as GMFolder) is GMFolder fResParent)
                    {
                        // A source folder at "folders/Sprites/Enemies.yy" becomes
                        // "folders/Sprites/Enemies"; the "folders" segment is skipped, then
                        // "folders/Sprites.yy" and "folders/Sprites/Enemies.yy" are looked up in
                        // turn, and each missing one is created under the previous.
                        string path = fResParent.GetPath(null);

                        if (path.EndsWith(".yy"))
                            path = path.Remove(path.Length - 3);

                        string[] parts = path.Split('/');
                        string currentPath = string.Empty;

                        for (int j = 0; j < parts.Length; j++)
                        {
                            string p = parts[j];
                            currentPath += p;
                            if ("folders" != p)
                            {
                                GMFolder existingFolder = FindFolder(currentPath + ".yy");
                                if (existingFolder == null)
                                {
                                    MessageIO.ShowDebugInfo("Creating folder: " + currentPath);
                                    existingFolder = new GMFolder();
                                    existingFolder.name = p;

                                    bool success = false;

                                    if (target.AddResource(existingFolder))
                                    {
                                        success = AddResourceToStorage(existingFolder);
                                    }

                                    if (!success)
                                    {
                                        MessageIO.ShowDebugInfo("Failed to add folder: " + currentPath);
                                    }
                                }
                                target = existingFolder;
                            }

                            currentPath += "/";
                        }
                    }
                }
                else
                {
                    target = _target;
                }

                // Do add.
                bool importSuccess = false;
                MessageIO.ShowDebugInfo("Adding resource: " + res.name + " to " + (target as ResourceBase)?.name);

                GMProject sourceProj = res.project;
                IResourceContainer oldParent = res.parent as IResourceContainer;

                // The resource leaves its source project's storage, weights, references and old
                // parent before it joins this project.
                if (sourceProj != null)
                {
                    // changing project (Importing), so detach the resource from its original project first.
                    sourceProj.RemoveResourceFromStorage(res);
                    sourceProj.RemoveResource(res);
                    if (oldParent != null)
                        oldParent.RemoveResource(res);
                    res.project = null;
                }

                if (!StorageContains(res))
                {
                    // A resource that target already parents counts as accepted.
                    if (target.AddResource(res) || res.parent == target)
                    {
                        // If the resource has children, their reference to the top level project must point at this project too.
                        var rIrc = res as IResourceContainer;
                        // Sub-resources are pointed at this project as well.
                        if (rIrc != null && rIrc.ContainsSubResources())
                        {
                            foreach (var sr in rIrc.GetResources(ContainerSorting.None, true))
                                sr.project = this;
                        }

                        Watcher.IgnoreResource(res);
                        if (!CopyResourceFiles(res, sourceProjDir, destProjDir, orgName))
                        {
                            MessageIO.ShowDebugInfo("WARNING:failed to copy resource files for:" + orgName);
                            _failedCopies?.Add(new CopyInfo(res, sourceProjDir, destProjDir, orgName));
                        }
                        Watcher.UnignoreResource(res);

                        importSuccess = AddResourceToStorage(res);
                    }
                }

                if (importSuccess)
                {
                    added.Add(res);
                }
                else
                {
                    MessageIO.ShowDebugInfo("Failed to add: " + res.name);
                }
            }

            // Fixup references.
            if (_patchRefs)
            {
                // The Dictionary copy constructor copies only the outer level, so the inner
                // dictionaries and locator lists belong to the source project and the removals
                // below change them there too.
                this.PatchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>(_sourceProject.PatchupReferences);

                // Drop references to parents and references anchored outside this project.
                foreach (var n in PatchupReferences)
                {
                    foreach (var m in n.Value)
                    {
                        var l = m.Value;
                        for (int i = 0; i < l.Count; i++)
                        {
                            var k = l[i];
                            var propName = k.GetPropertyName();
                            var targetObj = k.GetAnchor();
                            var removeRef = false;
                            // Links for parent properties, and links anchored to objects outside
                            // this project, are dropped; the index steps back after each removal.
                            if (propName == "parent")
                                removeRef = true;
                            else if (targetObj?.project != this)
                                removeRef = true;

                            if (removeRef)
                            {
                                l.RemoveAt(i);
                                i -= 1;
                            }
                        }
                    }
                }

                PatchReferences(toPatch);
                foreach (var r in added)
                {
                    RemoveBadRefProps(r, _sourceProject);
                    var rIrc = r as IResourceContainer;
                    if (rIrc != null && rIrc.ContainsSubResources())
                    {
                        foreach (var sr in rIrc.GetResources(ContainerSorting.None, true))
                            RemoveBadRefProps(sr, _sourceProject);
                    }
                }
            }

            foreach (ResourceBase res in added)
            {
                res.PostImport(this);
            }

            // The pending table is emptied whether or not patching ran.
            this.PatchupReferences.Clear();


            ProjectInfo.Importing = false;

            Throw_Change("PostImportResources", this);

            return added;
        }

        /// <summary>
        /// After patch-up, any property of _res whose recorded patch entry still points at a
        /// resource of the source project is set to null, and those entries are removed from
        /// m_refPatchList. Exceptions are written to the console and skipped.
        /// </summary>
        private void RemoveBadRefProps(ResourceBase _res, GMProject _sourceProject)
        {
            if (_res?.m_refPatchList?.Any() ?? false)
            {
                List<PropertyInfo> remoteRefs = null;
                foreach (var i in _res.m_refPatchList)
                {
                    if (i?.resource?.project == _sourceProject)
                    {
                        try
                        {
                            PropertyInfo pi = _res.GetType().GetProperty(i.propertyName);
                            if (null != pi)
                            {
                                if (null == remoteRefs)
                                    remoteRefs = new List<PropertyInfo>();
                                remoteRefs.Add(pi);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("ImportResources:CollectBadRefs exception: {0}", e.Message);
                        }
                    }
                }

                if (null != remoteRefs)
                {
                    foreach (var i in remoteRefs)
                    {
                        try
                        {
                            i.SetValue(_res, null);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("ImportResources: exception nulling bad ref: {0}", e.Message);
                        }
                    }
                }

                // This shouldn't be required, and may be a bit simplistic/greedy,
                // but if there are other paths referring to us, we don't want to clear
                // the refereance them... I don't think
                for (int i = 0; i < _res.m_refPatchList.Count; i++)
                {
                    if (_res.m_refPatchList[i]?.resource?.project == _sourceProject)
                    {
                        _res.m_refPatchList.RemoveAt(i);
                        --i;
                    }
                }
            }
        }

        /// <summary>
        /// Compares each folder's GetPath(null) with the given path, ignoring case.
        /// </summary>
        private GMFolder FindFolder(string _folderPath)
        {
            foreach (GMFolder f in Folders)
            {
                if (f.GetPath(null).Equals(_folderPath, StringComparison.OrdinalIgnoreCase))
                {
                    return f;
                }
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Pairs a resource with the order value written to the yyp; id is written as a link
        /// through ResourceLinkConverter.
        /// </summary>
        [DataContract]
        [DebuggerDisplay("{DebugBrowserSummary,nq}")]
        public class ResourceWeight
        {
            [DataMember]
            [JsonConverter(typeof(ResourceLinkConverter))]
            public ResourceBase id;
            /// <summary>
            /// Set from the resource's sortOrder just before the yyp is written.
            /// </summary>
            public int order;

            public ResourceWeight(ResourceBase _resource, int _weight)
            {
                id = _resource;
                order = _weight;
            }

            [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
            internal string DebugBrowserSummary => $"ResourceWeight {id?.DebugBrowserSummary} order {order}";
        }

        /// <summary>
        /// Created by each Save. A failed load cancels it only if a save has created one, while
        /// save failures call Cancel on it directly.
        /// </summary>
        private CancellationTokenSource mCancelTask;
        private Task mLoadSaveTask;
    }
}
