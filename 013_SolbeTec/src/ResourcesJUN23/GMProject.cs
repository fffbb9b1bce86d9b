using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;

using SolbeTec.ResourcesJUN23.FastSerialisation;
using SolbeTec.Utils;
using SolbeTec.CoreJUN23;
using SolbeTec.Serialiser;
using GMSCLibrary23;

namespace SolbeTec.ResourcesJUN23
{
	/// <summary>
	/// MASTER project file GM Resource Class
	/// </summary>
	[DataContract]
	public class GMProject : ResourceBase, IResourceContainer
	{
		public readonly ProjectFileWatcher Watcher = new ProjectFileWatcher();
		public event Action OnConfigsChanged;
		public event ActiveConfigCallback OnActiveConfigChanged;
		
		public bool isReadOnly { get; set; }

		#region IDs
		[DataMember, UndoDisable]
		public ResourceList<ResourceWeight> resources = new ResourceList<ResourceWeight>();						
		[DataMember] public ResourceList<GMFolder> Folders { get; set; } = new ResourceList<GMFolder>();
		[DataMember] public ResourceList<GMAudioGroup> AudioGroups { get; set; } = new ResourceList<GMAudioGroup>();
		[DataMember] public ResourceList<GMTextureGroup> TextureGroups { get; set; } = new ResourceList<GMTextureGroup>();
		[DataMember] public ResourceList<GMIncludedFile> IncludedFiles { get; set; } = new ResourceList<GMIncludedFile>();		
		[DataMember, JsonConverter(typeof(ResourceLinkListConverter<GMPSEmitter>)), GMSCSymbolicLink(typeof(List<ResourceSymbolicLink>))]
		public ResourceList<GMPSEmitter> LibraryEmitters { get; set; } = new ResourceList<GMPSEmitter>();
		#endregion

		public bool ShouldSerializeisDnDProject()
		{
			return false;
		}

		[DataMember]
		public bool isDnDProject
		{
			get
			{
				return defaultScriptType == eDefaultScriptType.GMLVisual;
			}
			set
			{
				mDefaultScriptType = value ? eDefaultScriptType.GMLVisual : eDefaultScriptType.GML;
			}
		}
						
		[DataMember]
		public eDefaultScriptType defaultScriptType
		{
			get
			{
				return GetValue<eDefaultScriptType>(mDefaultScriptType,"defaultScriptType");
			}
			set
			{
				SetValueAndThrowChange<eDefaultScriptType>( value, ref mDefaultScriptType, "defaultScriptType");
			}
		}

		[DataMember]
		public bool isEcma
		{
			get
			{
				return GetValue<bool>(mIsEcma, "isEcma");
			}
			set
			{
				SetValueAndThrowChange<bool>(value, ref mIsEcma, "isEcma");
			}
		}

		private GMProjectConfig mConfigs = new GMProjectConfig();
		[DataMember]
		public GMProjectConfig configs
		{
			get
			{
				return GetValue<GMProjectConfig>(mConfigs, "configs");
			}
			set
			{
				SetValueAndThrowChange<GMProjectConfig>(value, ref mConfigs, "configs");
			}
		}

		public ResourceList<GMOptionsBase> Options = new ResourceList<GMOptionsBase>();

		private ResourceList<GMRoomOrderNode> mRoomOrderNodes = new ResourceList<GMRoomOrderNode>();


		/// <summary>
		/// Returns the flattened room-order list derived from the hierarchical RoomOrderNodes.
		/// </summary>
		public List<GMRoom> RoomOrder
		{
			get
			{
				return GetFlatRoomOrderList();
			}
		}

		/// <summary>
		/// Returns the first room in the room order, or null if there are no rooms in the project.
		/// NB: First room according to a depth-first traversal
		/// </summary>
		public GMRoom FirstRoom
		{
			get
			{
				return GetFirstRoom();
			}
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

		private readonly List<ResourceBase> storage = new List<ResourceBase>();
		private readonly Dictionary<string, ResourceBase> m_resourceNameLookup = new Dictionary<string, ResourceBase>();
		private readonly Dictionary<Type, List<ResourceBase>> m_resourcesByType = new Dictionary<Type, List<ResourceBase>>();
		private static Random mRand = new Random();
		private ResourceDictionary<string, string> mMetaData = new ResourceDictionary<string, string>();
		
		[DataContract]
		[System.Diagnostics.DebuggerDisplay("{DebugBrowserSummary,nq}")]
		public class ResourceWeight
		{
			[DataMember, JsonConverter(typeof(ResourceLinkConverter))]
			public ResourceBase id;
			public int order;

			public ResourceWeight(ResourceBase _resource, int _weight)
			{
				id = _resource;
				order = _weight;
			}

			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
			internal string DebugBrowserSummary { get => $"ResourceWeight {id?.DebugBrowserSummary} order {order}"; }
		}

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
		/// Describes a resource whose files could not be copied during an import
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
		/// Project metadata. Values are stored as invariant-culture strings.
		/// </summary>
		[DataMember]
		public ResourceDictionary<string, string> MetaData
		{
			get
			{
				return mMetaData;
			}
			set
			{
				mMetaData = value;
				isDirty = true;
			}
		}

		/// <summary>
		/// Retrieve a metadata value.
		/// </summary>
		/// <param name="_key">The metadata key string</param>
		/// <param name="_defaultValue">The default value if no value for the given key is present</param>
		/// <returns>The metadata value or <paramref name="_defaultValue"/></returns>
		public string MetaDataValue(string _key, string _defaultValue = null)
		{
			string value = _defaultValue;
			if (MetaData.TryGetValue(_key, out value))
			{
				return value;
			}
			return _defaultValue;
		}

		public UndoStack ProjectUndo = new UndoStack();
		internal List<KeyValuePair<string, int>> ResourcePathsToLoad = new List<KeyValuePair<string, int>>();
		public Dictionary<string, Dictionary<string, List<ResourceLocator>>> PatchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>();
		private Dictionary<string, string> PatchupRedirects = new Dictionary<string, string>();
		public List<string> MissingResources = new List<string>();
		public List<string> ErroredResources = new List<string>();
		public List<string> LostResources = new List<string>();
		private string mSaveFrom = String.Empty;
		public const string DataFilesDir = "datafiles";
		public const string DefaultConfigName = "Default";

		public delegate void ResourceCallback(ResourceBase _res);
		private delegate void SaveResourceDelegate(ResourceBase _id);

		public event ResourceCallback OnResourceAdded;
		public event ResourceCallback OnResourceRemoved;

		public event Action OnSaveBegin;
		
		private ProjectLoadSaveState mLoadSaveState = ProjectLoadSaveState.Stopped;
		
		private eDefaultScriptType mDefaultScriptType;
		private bool mIsEcma;
		private bool m_bPatchingDone;

		public GMProject()
		{
			version = new SerialiseVersion(1, 7);
		}

		/// <summary>
		/// Creates a project holding only the given resources, keeping the project-wide settings
		/// </summary>
		public GMProject MakeExportProject(HashSet<ResourceBase> _resources)
		{
			GMProject exportProject = new GMProject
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

			HashSet<GMRoom> exportRooms = new HashSet<GMRoom>(_resources.Where(_res => _res is GMRoom).Select(_res => _res as GMRoom));
			ResourceList<GMRoomOrderNode> exportRoomOrder = new ResourceList<GMRoomOrderNode>();
			// Groups are always copied, even when they end up empty, and only exported rooms are
			// kept. With no rooms at all, the order is empty.
			if (exportRooms.Count > 0)
			{
				foreach (var node in mRoomOrderNodes)
				{
					BuildExportRoomOrder(node, exportRoomOrder, exportRooms);
				}
			}

			exportProject.RoomOrderNodes = exportRoomOrder;
			return exportProject;
		}

		/// <summary>
		/// Copies the room-order hierarchy, keeping all groups but only the exported rooms
		/// </summary>
		private void BuildExportRoomOrder(GMRoomOrderNode _node, IList<GMRoomOrderNode> _parentList, HashSet<GMRoom> _exportRooms)
		{
			// A node with no children list is treated as a room leaf. Leaf nodes are shared with
			// the source project, not copied.
			if (_node.children == null)
			{
				if (_exportRooms.Contains(_node.roomId))
				{
					_parentList.Add(_node);
				}
			}
			else
			{
				GMRoomOrderNode groupNode = new GMRoomOrderNode(_node.groupName);
				_parentList.Add(groupNode);
				foreach (var child in _node.children)
				{
					BuildExportRoomOrder(child, groupNode.children, _exportRooms);
				}
			}
		}

		public List<ResourceBase> GetResourcesByType<T>()
		{
			// Returns null, not an empty list, for a type that has no resources.
			List<ResourceBase> value = null;
			m_resourcesByType.TryGetValue(typeof(T), out value);
			return value;
		}

		
		public List<ResourceBase> GetResourcesByType(Type _resType)
		{
			List<ResourceBase> value;
			m_resourcesByType.TryGetValue(_resType, out value);
			return value;
		}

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

		private void RemoveResourceByType(ResourceBase _resource)
		{
			List<ResourceBase> list;
			if (m_resourcesByType.TryGetValue(_resource.GetType(), out list))
			{
				list.Remove(_resource);
			}
		}

		public List<Type> GetKnownResourceTypes()
		{
			return m_resourcesByType.Keys.ToList();
		}

		public Dictionary<string, ResourceBase> GetNamedResources()
		{
			return m_resourceNameLookup;
		}

		public ResourceBase FindResourceByName(string _resName, System.Type _resType = null)
		{
			ResourceBase res = null;
			if (_resName != null)
			{
				m_resourceNameLookup.TryGetValue(_resName, out res);
			}
			
			// A case-insensitive search of the type list is the fallback when the exact-name
			// lookup misses and a type is given.
			if (res == null && _resName != null && _resType != null)
			{
				res = GetResourcesByType(_resType)?.Find(_res => _resName.Equals(_res.name, StringComparison.OrdinalIgnoreCase));
			}
			return res;
		}

		internal void UpdateResourceNameLookup(ResourceBase _resource, string _oldname, string _newname)
		{
			// Only uniquely named resources are tracked. If the new name is already taken, the
			// failed add is logged and the resource stays out of the lookup.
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
				catch (Exception e)
				{
					MessageIO.ShowDebugInfo("UpdateResourceName duplicate name exception..." + e.Message);
				}
			}
		}

		/// <summary>
		/// Add resource to lookup
		/// </summary>
		/// <param name="_isRoomItem">If item is one of the ready in a room resource then overwrite existing lookup items</param>
		internal bool AddResourceNameLookup(ResourceBase _resource, bool _isRoomItem = false)
		{
			// Room items overwrite the existing entry because their names are not unique.
			if (_resource.NameMustBeUnique() && !string.IsNullOrEmpty(_resource.name))
			{
				if (_isRoomItem)
				{
					//override existing as instance name will not be unique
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

						// Normally we don't allow resources with matching names, but there is a scenario we have to support.
						// Background GMObjects create a matching subfolder with the same name. These need to be allowed.
						// Rather than test GMObject, I'm testing GMBaseGroup in case other types do this in future...

						if (_resource is GMBaseGroup)
						{
							return true;
						}

						// A group may be replaced by a non-group of the same name. The reverse
						// case returns true without changing the entry.
						if (m_resourceNameLookup.TryGetValue(_resource.name, out ResourceBase lookupResource) && lookupResource is GMBaseGroup)
						{
							m_resourceNameLookup[_resource.name] = _resource;
							return true;
						}

						return false;							
					}
				}
			}
			return true;
		}

		internal void RemoveResourceNameLookup(ResourceBase _resource)
		{
			if(_resource.NameMustBeUnique() && !string.IsNullOrEmpty(_resource.name))
			{
				m_resourceNameLookup.Remove(_resource.name);
			}
		}

		protected override bool isInterestedInModifications()
		{
			return modifiedFiles.Contains( GetHostedFilePath(), StringComparer.OrdinalIgnoreCase);
		}

		protected override bool isInterestedInDeletions()
		{
			return modifiedFiles.Contains(GetHostedFilePath(), StringComparer.OrdinalIgnoreCase);
		}

		#region Load
		public void SetPatchingDone()
		{
			m_bPatchingDone = true;
		}

		public void CopyOrderToInnerSortOrder()
		{
			foreach (var weight in resources)
			{
				weight.id.sortOrder = weight.order;
			}
		}

		public void SetDirtyOnEverything()
		{
			foreach (var pair in resources)
			{
				pair.id.SetDirty();				
			}

			foreach (var options in Options)
			{
				options.SetDirty();
			}
			
			SetDirty();
		}

		public void ClearDirtyOnEverything()
		{
			foreach (var pair in resources)
			{
				pair.id.ClearDirty();
			}

			ClearDirty();
		}

		/// <summary>
		/// Root object, but passes back itself for correct resolution and patchup stage in load
		/// </summary>
		public override void PostDeserialise(GMProject _project)
		{
			base.PostDeserialise(_project);

			// initialize proj undo with ourselves. all pointers will know where to find it			
			ProjectUndo.Owner = this;

			// Remove duplicate folders
			List<GMFolder> folders = Folders.ToList<GMFolder>();
			// Sorting by path before DistinctBy makes the kept duplicate the first one in path
			// order.
			folders.Sort((GMFolder a, GMFolder b) => { return a.path.CompareTo(b.path); });
			Folders = new ResourceList<GMFolder>(folders.DistinctBy(f => f.path).ToList<GMFolder>());

			// Assign folder parent and unpack children
			for (int i = 0, s = Folders.Count; i < s; ++i)
			{
				Folders[i].PostDeserialise(_project);
			}

			foreach (var group in AudioGroups)
			{
				group.PostDeserialise(_project);
				group.parent = this;
			}

			foreach (var group in TextureGroups)
			{
				group.PostDeserialise(_project);
				group.parent = this;
			}

			foreach (var group in IncludedFiles)
			{
				group.PostDeserialise(_project);
				group.parent = this;
			}

			foreach (var group in LibraryEmitters)
			{
				group.PostDeserialise(_project);
				group.parent = this;
			}

			//unpack generic resources
			for (int i = 0; i < storage.Count; ++i)
			{
				storage[i].PostDeserialise(_project);
			}

			// Options were registered in storage earlier and are removed from the project's
			// references here, so they are not treated as child resources.
			var removeOptions = (from c in references where c is GMOptionsBase select c as GMOptionsBase).ToList();
			foreach (var options in removeOptions)
			{
				RemoveReference(options);
			}

			// Unpack the ordering lists
			RepairRoomOrderNodes();

			foreach (var c in RoomOrderNodes)
			{
				c.PostDeserialise(null);
			}

			// Projects older than 1.3 have no stored order, so it is rebuilt from alphabetical
			// order with folders first.
			if (loadedVersion != null && loadedVersion < "1.3" )
			{
				BuildResourceOrder(this, ContainerSorting.AtoZFoldersFirst);
			}

			// It would be nice to fold this into GMResourceOrderFileConfigurator,
			// but we need to wait until the entire project has been loaded before
			// trying to look up Resource objects (which may exist within a folder,
			// both at the root of the project or within a nested folder)
			_project.ApplyResourceOrderFileIfPresent();
		}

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

			if (LibraryEmitters != null)
			{
				LibraryEmitters.Owner = this;
			}
		}

		private void RepairRoomOrderNodes()
		{
			// Remove any RoomOrderNodes that don't have actual room-ids.
			List<GMRoomOrderNode> removeIds = RoomOrderNodes
				.Where(_id => _id.roomId == null && !_id.IsGroupNode)
				.ToList<GMRoomOrderNode>();

			if(removeIds.Count != 0)
			{
				foreach (var id in removeIds)
				{
					RoomOrderNodes.Remove(id);
				}
			}

			// If not all project rooms can be found in the RoomOrderNodes hierarchy, restore any missing 
			// ones as direct children of the the room-order root. Rooms can be nested in folders within the project.

			List<ResourceBase> rooms = GetResourcesByType<GMRoom>();

			if (rooms != null)
			{
				// Flatten RoomOrderNodes hierarchy into a flat list, ignoring any non-room leaves
				List<GMRoom> roomsInOrder = GetFlatRoomOrderList();

				// Counting is a shortcut: if the totals match, nothing is restored. Restored rooms
				// are appended at the root.
				if (rooms.Count != roomsInOrder.Count)
				{
					// Convert rooms to a flat list of GMRoom objects
					var roomList = from _id in roomsInOrder select _id;

					// Get the rooms that are not already in the RoomOrderNodes hierarchy
					var notFound = from _room in rooms select _room;
					var missing = notFound.Except(roomList);

					// Restore any missing at the root level
					foreach(ResourceBase res in missing)
					{
						RoomOrderNodes.Add(new GMRoomOrderNode(res as GMRoom));
					}

					SetDirty();
				}
			}
		}

		/// <summary>
		/// Recursively walk container tree and assign correct sortOrder to each resource based on tree ordering.
		/// This ordering become the basis for all forward order and inner order
		/// </summary> 
		public void BuildResourceOrder(IResourceContainer _container, ContainerSortDelegate _sort)
		{
			IEnumerable<ResourceBase> Ids = _container.GetResources(_sort, false);
						
			int index = 0;
			foreach (var c in Ids)
			{
				c.sortOrder = index++;
				GMFolder folder = c as GMFolder;
				if (folder != null)
				{
					BuildResourceOrder(folder, _sort);
				}
			}
		}
		#endregion

		#region ResourceBase
		public override string GetPath(string _name = null)
		{
			return (_name ?? name ?? String.Empty) + ".yyp";
		}

		public override string GetDirectory(string _name = null)
		{
			return String.Empty;
		}

		public T GetOptions<T>() where T : GMOptionsBase
		{
			foreach (var o in Options)
			{
				if (typeof(T) == o.GetType())
				{
					return o as T;
				}
			}
			
			return default(T);
		}
	
		/// <summary>
		/// Returns all resources in the project
		/// </summary>
		public IEnumerable<ResourceBase> GetProjectResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> temp = new List<ResourceBase>();

			// add project resources
			foreach (var id in resources)
			{
				temp.Add(id.id);
			}

			foreach (var extension in IncludedFiles)
			{
				temp.Add(extension);
			}
			
			foreach (var emitter in LibraryEmitters)
			{
				temp.Add(emitter);
			}

			if (_recursive)
			{
				// recurse containers within project, if it wasn't already in the project resources list
				foreach (var id in resources)
				{
					ResourceBase res = id.id;
					if (res is IResourceContainer)
					{
						temp.AddRange((res as IResourceContainer).GetResources(ContainerSorting.None, _recursive));
					}
				}

				// add containers
				foreach (var folder in Folders)
				{
					temp.Add(folder);
				}
				
				foreach (var group in TextureGroups)
				{
					temp.Add(group);
				}
				
				foreach (var group in AudioGroups)
				{
					temp.Add(group);
				}
			}

			temp.Add(this);	// add myself

			return _sort(temp);
		}

		private IEnumerable<ResourceBase> ResourcesToPatch()
		{
			List<ResourceBase> resourcesToCheck = new List<ResourceBase> { this };

			// intentionally excluded:
			// ProjectConfig - no types
			// ProjectMetaData - no types

			// Addresses issue where Datafiles directly contained within the Datafiles folder are not the expected reference type
			// resource folder
			foreach (var folder in Folders)
			{
				resourcesToCheck.Add(folder);
			}

			// audio and texture group references
			foreach (var groups in TextureGroups)
			{
				resourcesToCheck.Add(groups);
			}
			foreach (var groups in AudioGroups)
			{
				resourcesToCheck.Add(groups);
			}

			// included files references
			foreach (var files in IncludedFiles)
			{
				resourcesToCheck.Add(files);
			}
			resourcesToCheck.AddRange(LibraryEmitters);

			// options have reference types	
			resourcesToCheck.AddRange(Options);

			foreach (ResourceWeight pair in resources)
			{
				resourcesToCheck.Add(pair.id);
			}

			return resourcesToCheck;
		}

		
		public bool ContainsFile(string _platformSafeFile)
		{
			foreach (ResourceBase res in storage)
			{
				if (res.HandlesFile(_platformSafeFile))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the resource object which references the given file
		/// </summary>
		public ResourceBase GetContainingResource(string _platformSafeFile)
		{
			foreach (ResourceBase res in storage)
			{
				if (res.HandlesFile(_platformSafeFile))
				{
					return res;
				}
			}

			return null;
		}

		public bool StorageContains(ResourceBase _res)
		{
			if (_res.GetType() == typeof(GMAudioGroup))
			{
				return AudioGroups?.Find(x => { return x == _res; }) != null;
			}
			else if (_res.GetType() == typeof(GMTextureGroup))
			{
				return TextureGroups?.Find(x => { return x == _res; }) != null;
			}
			else if (_res.GetType() == typeof(GMIncludedFile))
			{
				return IncludedFiles?.Find(x => { return x == _res; }) != null;
			}
			else if (_res.GetType() == typeof(GMPSEmitter))
			{
				return LibraryEmitters.Find(x => { return x == _res; }) != null;
			}
			else if (_res.GetType().IsSubclassOf(typeof(GMOptionsBase)))
			{
				return Options?.Find(x => { return x == _res; }) != null;
			}
			
			return (storage == null? false: storage.Contains(_res));
		}

		public override string GetHostedFilePath()
		{
			if (!string.IsNullOrWhiteSpace(path))
			{
				return FileIO.GetFileName(path);
			}

			if (parent != null)
			{
				return parent.GetHostedFilePath();
			}
			return string.Empty;
		}

		/// <summary>
		/// This internal function upgrades the given objects json to loaded version
		/// </summary>
		public override string Upgrade(string _object)
		{
			JObject json = JObject.Parse(_object);
			
			// convert up the configs
			if( loadedVersion < "1.1")
			{
				json.Remove("configs");
			}

			// convert at load to optimise for later saves			
			if( loadedVersion < "1.3" )
			{
				JArray oldResources = json["resources"] as JArray;
				JArray newResources = new JArray();

				// count is never incremented, so every upgraded weight gets order 0. Order files
				// or BuildResourceOrder set the real order later.
				int count = 0;
				foreach (JObject item in oldResources)
				{
					JObject obj = new JObject();
					obj["id"] = item;
					obj["order"] = JToken.FromObject(count);
					newResources.Add(obj);
				}

				json["resources"] = newResources;
			}

			if( loadedVersion < "1.4")
			{
				JArray oldRoomOrder = json["RoomOrder"] as JArray;
				JArray newRoomOrderNodes = new JArray();

				foreach (JObject roomIdJObj in oldRoomOrder)
				{
					JObject roomOrderNodeJObj = new JObject();
					roomOrderNodeJObj["roomId"] = roomIdJObj;
					newRoomOrderNodes.Add(roomOrderNodeJObj);
				}

				json["RoomOrderNodes"] = newRoomOrderNodes;
			}

			// The version is reset to the current one, so the upgraded JSON carries the current
			// resourceVersion.
			version = new SerialiseVersion(1, 7);
			json["resourceVersion"] = resourceVersion.ToString();

			return JsonConvert.SerializeObject(json, JSONSerialiseInfo.DefaultSettings);
		}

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
		/// Adds a group in the RoomOrder as a child of the given parentNode.
		/// NB: parentNode of null indicates root of hierarchy
		/// </summary>
		/// <param name="_name"></param>
		/// <param name="_parent">parentNode of null indicates root of hierarchy</param>
		/// <param name="_insertIndex">-1 indices indicate add to end</param>
		/// <returns>Null on failure, new group node otherwise</returns>
		public GMRoomOrderNode AddRoomOrderGroup(string _name, GMRoomOrderNode _parent = null, int _insertIndex = -1)
		{
			// Can only add groups to a parent that also is a Group
			if (_parent != null && !_parent.IsGroupNode)
			{
				return null;
			}

			// Assert a name is given
			if (!string.IsNullOrEmpty(_name))
			{
				GMRoomOrderNode groupNode = new GMRoomOrderNode(_name);
				ResourceList<GMRoomOrderNode> container = (_parent == null ? mRoomOrderNodes : _parent.children);
				if (_insertIndex < 0)
				{
					container.Add(groupNode);
				}
				else
				{
					// The index is clamped to the list length, so an index past the end appends.
					_insertIndex = Math.Min(_insertIndex, container.Count);
					container.Insert(_insertIndex, groupNode);
				}

				groupNode.parent = _parent;

				Throw_Change("RoomOrder", null, true);
				return groupNode;
			}

			return null;
		}

		/// <summary>
		/// Removes the given group from the room-order hierarchy, moving its children to the root.
		/// </summary>
		public bool RemoveRoomOrderGroup(GMRoomOrderNode _groupNode)
		{
			if (_groupNode == null || !_groupNode.IsGroupNode)
			{
				return false;
			}

			// The group is looked up in its parent's list, or in the root when it has no parent.
			// Its children are appended at the root, not put back where the group was.
			if ((_groupNode.parent?.children ?? mRoomOrderNodes).Remove(_groupNode))
			{				
				foreach (var child in _groupNode.children)
				{
					child.parent = null;
					mRoomOrderNodes.Add(child);
				}

				_groupNode.children.Clear();

				Throw_Change("RoomOrder", null, true);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Deletes the given group from the room-order hierarchy, preserving its contents
		/// NB: Elements that are removed will be inserted in the parent group.
		/// </summary>
		public bool UngroupRoomOrderGroup(GMRoomOrderNode _group)
		{
			if (!_group.IsGroupNode)
			{
				return false;
			}

			ResourceList<GMRoomOrderNode> siblingList = _group.parent == null ? mRoomOrderNodes : _group.parent.children;

			if (siblingList != null)
			{
				int groupIndex = siblingList.IndexOf(_group);

				if (groupIndex != -1)
				{
					// Children are inserted right after the group in reverse order, so they keep
					// their original order in the sibling list.
					for (int ci = _group.children.Count - 1; ci >= 0; --ci)
					{
						GMRoomOrderNode node = _group.children[ci];
						siblingList.Insert(groupIndex + 1, node);
						node.parent = _group.parent;
					}

					_group.children.Clear();

					Throw_Change("RoomOrder", null, true);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Moves the supplied node to the list within _newParent specified. If no parent is 
		/// specified the root of the room hierarchy is used.
		/// </summary>
		/// <param name="_node"></param>
		/// <param name="_newParent"></param>
		/// <param name="_insertIndex"></param>
		/// <returns>Returns the resulting insert index for the node</returns>
		public int MoveRoomOrder(GMRoomOrderNode _node, GMRoomOrderNode _newParent = null, int _insertIndex = -1)
		{
			// Can only move things into groups
			if (_newParent != null && !_newParent.IsGroupNode)
			{
				return -1;
			}

			// Can't move node into self.
			if (_newParent == _node)
			{
				return -1;
			}

			// Remove from current location
			ResourceList<GMRoomOrderNode> oldContainer = (_node.parent == null ? mRoomOrderNodes : _node.parent.children);

			if (oldContainer == null)
			{
				return -1;
			}

			int currentIndex = oldContainer.IndexOf(_node);

			if (currentIndex < 0)
			{
				return -1;
			}

			oldContainer.RemoveAt(currentIndex);

			// Insert at new location
			ResourceList<GMRoomOrderNode> container = (_newParent?.children ?? mRoomOrderNodes);

			// After removing a node from the same list, any later index shifts down by one. For
			// example, moving index 1 to 4 inserts at 3. An index of 0 needs no change.
			if (container == oldContainer && _insertIndex > 0 && _insertIndex > currentIndex)
			{
				// adjust insert index to account for the node just removed.
				--_insertIndex;
			}

			if (_insertIndex < 0)
			{
				container.Add(_node);
			}
			else
			{
				_insertIndex = Math.Min(_insertIndex, container.Count);
				container.Insert(_insertIndex, _node);
			}

			_node.parent = _newParent;

			Throw_Change("RoomOrder", null, true);

			// With no index given the node is appended, so its index is the list's last position.
			return _insertIndex >= 0 ? _insertIndex : (container.Count - 1);
		}

		/// <summary>
		/// Renames the given group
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

		/// <summary>
		/// Removes the given room from the hierarchical RoomOrderNodes 
		/// </summary>
		private bool RemoveFromRoomOrder(GMRoom _room)
		{
			if (_room == null)
			{
				return false;
			}

			return RemoveFromRoomOrder(_room, mRoomOrderNodes);
		}

		/// <summary>
		/// Recursively searches the RoomOrderNodes hierarchy for the given room
		/// </summary>
		private bool RemoveFromRoomOrder(GMRoom _room, IList<GMRoomOrderNode> _nodes)
		{
			for(int i = 0; i < _nodes.Count; ++i)
			{
				GMRoomOrderNode node = _nodes[i];

				// Stops at the first match, so a room listed twice is only removed once.
				if (node.roomId == _room)
				{
					// Found the room so remove it and get out.
					_nodes.RemoveAt(i);
					return true;
				}
				else if (node.children != null)
				{
					// Search group nodes for the matching room .
					if (RemoveFromRoomOrder(_room, node.children))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Generates a flat list of GMRoom objects in room-order, i.e. a 
		/// depth first traversal of the RoomOrderNodes hierarchy
		/// </summary>
		private List<GMRoom> GetFlatRoomOrderList()
		{
			List<GMRoom> flattenedList = new List<GMRoom>();

			foreach (var node in mRoomOrderNodes)
			{
				node.CollectRoomIds(flattenedList);
			}

			return flattenedList;
		}

		/// <summary>
		/// Returns the first room in the project, or null if none exist
		/// </summary>
		private GMRoom GetFirstRoom()
		{
			foreach (var node in mRoomOrderNodes)
			{
				// Returns the first root-level leaf, or the first room found inside a group, in
				// depth-first order. An empty group is skipped.
				if (!node.IsGroupNode)
				{
					return node.roomId;
				}

				// If it is a group, return the first room found within it, if any.
				List<GMRoom> rooms = new List<GMRoom>();
				node.CollectRoomIds(rooms);
				if (rooms.Any())
				{
					return rooms.First();
				}
			}
			return null;
		}

		#region Config
		public bool SetConfig(string _config)
		{
			if (!HasConfig(configs, _config))
			{
				return false;
			}
			// If changing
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

		public bool DeleteConfig(string _config)
		{
			// The root config cannot be deleted. Deleting a config also deletes its descendants'
			// values, because every name under it is passed to ConfigDeleted.
			if (_config == configs.name || !HasConfig(configs, _config))
			{
				return false;
			}
			string parent = ConfigParent(configs, _config);
			GMProjectConfig _p = GetConfig(configs, parent);
			GMProjectConfig _c = GetConfig(configs, _config);
			var _names = GetConfigNames(_config);
			_p.children.Remove(_c);
			// If the active config was inside the deleted subtree, the root becomes active.
			if (GetConfig(configs, config) == null)
			{
				SetConfig(configs.name);
			}
			bool fileChanged = false;
			foreach (var _res in GetProjectResources(ContainerSorting.None, false).Concat(Options).Concat(from _audioGroup in AudioGroups select _audioGroup).Concat(from _texGroup in TextureGroups select _texGroup))
			{
				if (_res?.HasConfigValues == true)
				{
					foreach (string s in _names)
					{
						fileChanged |= _res.ConfigDeleted(s);
					}
				}
			}
			if (fileChanged)
			{
				FileIO.RequestProjectSave();
			}
			OnConfigsChanged?.Invoke();
			SetDirty();
			return true;
		}

		public bool RenameConfig(string _configName, string _newName)
		{
			// The root config cannot be renamed. New names must be non-empty and unused anywhere
			// in the tree.
			if (_configName == configs.name)
			{
				return false;
			}
			GMProjectConfig _c = GetConfig(configs, _configName);
			if (_c == null)
			{
				return false;
			}
			if (string.IsNullOrEmpty(_newName))
			{
				return false;
			}
			List<string> _configNames = new List<string>();
			GetConfigNames(configs, _configNames);
			if (_configNames.Contains(_newName))
			{
				return false;
			}
			_c.name = _newName;
			if (_configName == config)
			{
				config = _newName;
			}
			bool fileChanged = false;
			foreach (var _res in GetProjectResources(ContainerSorting.None, false).Concat(Options).Concat(from _audioGroup in AudioGroups select _audioGroup).Concat(from _texGroup in TextureGroups select _texGroup))
			{
				if (_res?.HasConfigValues == true)
				{
					fileChanged |= _res.ConfigRenamed(_configName, _newName);
				}
			}
			if (fileChanged)
			{
				FileIO.RequestProjectSave();
			}
			OnConfigsChanged?.Invoke();
			SetDirty();
			return true;
		}

		/// <summary>
		/// Returns a list of all available configs in the configs block of the project ( syncgroups are NOT configs they are parts of a config! )
		/// </summary>
		/// <returns></returns>
		public List<string> GetAvailableConfigs()
		{
			List<string> _configs = new List<string>();
			GetConfigNames(configs, _configs);
			return _configs;
		}

		/// <summary>
		/// Returns a list of all config names under the given parent configuration
		/// </summary>
		public List<string> GetConfigNames(string _rootConfig)
		{
			List<string> _configs = new List<string>();
			GMProjectConfig _c = GetConfig(configs, _rootConfig);
			GetConfigNames(_c, _configs);
			return _configs;
		}

		private void GetConfigNames(GMProjectConfig _config, List<string> _names)
		{
			if (_config != null)
			{
				_names.Add(_config.name);
				foreach (var n in _config.children)
				{
					GetConfigNames(n, _names);
				}
			}
		}
		private bool HasConfig(GMProjectConfig _stack, string _config)
		{
			if (_stack.name == _config) return true;
			foreach (var c in _stack.children)
			{
				if (HasConfig(c, _config)) return true;
			}
			return false;
		}

		public string GetConfigParent(string _config)
		{
			string _c = ConfigParent(configs, _config);
			// A config with no parent found, including the root or an unknown name, reports the
			// root as its parent.
			if (string.IsNullOrEmpty(_c)) return configs.name;
			else return _c;
		}

		public List<string> GetConfigParents(string _config)
		{
			List<string> _configs = new List<string>();
			string lookup = _config;
			// Climbs from the config to the root, adding each ancestor. The root name is the last
			// entry, and the root itself gives an empty list.
			while (!string.IsNullOrEmpty(lookup) && lookup != configs.name)
			{
				lookup = GetConfigParent(lookup);
				_configs.Add(lookup);
			}
			return _configs;
		}

		private string ConfigParent(GMProjectConfig _stack, string _config)
		{
			string value = string.Empty;
			foreach (var c in _stack.children)
			{
				// Direct children are checked before descending, so the nearest match wins when
				// names repeat at different depths.
				if (c.name == _config) return _stack.name;
			}
			foreach (var c in _stack.children)
			{
				value = ConfigParent(c, _config);
				if (!string.IsNullOrEmpty(value)) return value;
			}
			return value;
		}

		public bool CreateConfig(string _config, string _parent)
		{
			GMProjectConfig _c = GetConfig(configs, _parent);
			if (_c == null) return false;
			// Duplicate names are only checked among the parent's direct children.
			foreach (var c in _c.children)
			{
				if (c.name == _config)
				{
					return false;
				}
			}
			GMProjectConfig _new = new GMProjectConfig();
			_new.name = _config;
			_c.children.Add(_new);

			OnConfigsChanged?.Invoke();
			SetDirty();
			return true;
		}

		private GMProjectConfig GetConfig(GMProjectConfig _stack, string _toFind)
		{
			GMProjectConfig value = null;
			if (_stack.name == _toFind) return _stack;
			foreach (var c in _stack.children)
			{
				value = GetConfig(c, _toFind);
				if (value != null) return value;
			}
			return value;
		}
		#endregion

		public bool ContainsChildren()
		{
			return true;
		}

		public bool ContainsSubResources()
		{
			return false;
		}

		public IEnumerable<ResourceBase> GetResources(ContainerSortDelegate _sort, bool _recursive)
		{
			List<ResourceBase> resources = new List<ResourceBase>(references);

			if (_recursive)
			{
				foreach (var id in resources.ToList())
				{
					if (id is IResourceContainer)
					{
						resources.AddRange((id as IResourceContainer).GetResources(ContainerSorting.None, _recursive));
					}
				}
			}

			return _sort(resources);
		}

		/// <summary>
		/// Finds the next free order index in the given resources parent sibling list
		/// </summary>
		int NextOrderIndex(ResourceBase _res)
		{
			// Starts at -1 so an empty container gives 0. For orders 0, 2 and 5 the next is 6.
			int value = -1;
			IResourceContainer container = _res.parent as IResourceContainer;						
			if (container != null && container.ContainsChildren())
			{
				foreach (var _resource in container.GetResources(ContainerSorting.None, false))
				{
					value = Math.Max(value, _resource.sortOrder);
				}
			}
			return (value + 1);
		}

		/// <summary>
		/// Adds the resource to the project storage
		/// </summary>
		/// <param name="_resource"></param>
		/// <param name="_isRandom">Set to false when loading so project ids list reflects order in file.</param>
		/// <returns>Returns true if successfuly added</returns>
		public bool AddResourceToStorage(ResourceBase _resource, bool _isRandom = true)
		{
			if (_resource is GMFolder)
			{
				// With the alternative serialiser, folders, groups, emitters and included files
				// are not tracked in these lists.
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					GMFolder folder = _resource as GMFolder;
					if (_isRandom)
					{
						folder.sortOrder = NextOrderIndex(_resource);
					}

					// Folders are unique by path, audio groups, texture groups and emitters by
					// name. A duplicate returns false before the resource is registered.
					if (Folders.Find(x => { return x.path == _resource.path; }) == null)
					{
						Folders.Add(folder);
					}
					else return false;
				}
			}
			else if (_resource is GMAudioGroup)
			{
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					if (AudioGroups.Find(x => { return x.name == _resource.name; }) == null)
					{
						AudioGroups.Add((_resource as GMAudioGroup));
					}
					else return false;
				}
			}
			else if (_resource is GMTextureGroup)
			{
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					if (TextureGroups.Find(x => { return x.name == _resource.name; }) == null)
					{
						TextureGroups.Add((_resource as GMTextureGroup));
					}
					else return false;
				}
			}
			else if (_resource is GMPSEmitter)
			{
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					if (LibraryEmitters.Find(x => { return x?.name == _resource.name; }) == null)
					{
						LibraryEmitters.Add((_resource as GMPSEmitter));
					}
					else return false;
				}
			}
			else if (_resource is GMIncludedFile)
			{
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					IncludedFiles.Add((_resource as GMIncludedFile));
					IncludedFiles.Sort((GMIncludedFile a, GMIncludedFile b) => { return a.fullFilePath.CompareTo(b.fullFilePath); });
				}
			}
			else if (_resource.GetType().IsSubclassOf(typeof(GMOptionsBase)) || _resource is DummyResource && (_resource as DummyResource).originalType.EndsWith("Options"))
			{
				storage.Add(_resource);
				if (_resource is GMOptionsBase options)
				{
					Options.Add(options);
				}
			}
			else
			{
				storage.Add(_resource);
				if (!ProjectInfo.UsingGMSCSerialiser)
				{
					_resource.sortOrder = -1;

					// During load the weight order starts at 0 and is replaced later. A new
					// resource gets the next sibling order and is put at a random position in the
					// weight list.
					if (!_isRandom)
					{
						// This will be patched-up by BuildResourceOrder once the entire project has loaded.
						ResourceWeight id = new ResourceWeight(_resource, 0);
						resources.Add(id);
					}
					else
					{
						// this is a new project resource so we set the current sort order of the parent container to the last one in the list.
						int newOrder = NextOrderIndex(_resource);
						// Random.Next(n) returns a value from 0 to n-1. With an empty list n is 0
						// and the index is 0, so the resource ends up first.
						int newId = mRand.Next(resources.Count);
						ResourceWeight id = new ResourceWeight(_resource, newOrder);
						resources.Insert(newId, id);
						_resource.sortOrder = newOrder;
					}
				}

				AddResourceByType(_resource);
			}

			// Undo is suppressed while the resource is wired into the project, so the setup steps
			// are not recorded. It is switched back on at both exits.
			_resource.UndoSuppressed = true;
			_resource.project = this;
			SetDirty();

			// A name clash is reported as failure, but the resource is already in storage and its
			// type list by this point.
			if (!AddResourceNameLookup(_resource, false))
			{
				_resource.UndoSuppressed = false;
				return false;
			}
			
			OnResourceAdded?.Invoke(_resource);

			// Rooms join the room order only outside a load. During a load, RepairRoomOrderNodes
			// restores any rooms that are missing.
			if (!ProjectInfo.IsLoading)
			{
				if (_resource is GMRoom)
				{
					GMRoomOrderNode roomNode = new GMRoomOrderNode(_resource as GMRoom);
					mRoomOrderNodes.Add(roomNode);

					// Tell the UI we've changed the roomOrder
					Throw_Change("RoomOrder", null, true);
				}
				if (_isRandom)
				{
					_resource.AddedToProject(this);
				}
			}
			Watcher?.AddResource(_resource);
			_resource.UndoSuppressed = false;
			return true;
		}

		/// <summary>
		/// Removes the resource from the project storage
		/// </summary>
		/// <param name="_res"></param>
		/// <param name="_removeNameLookup">Must be true when doing a rename</param>
		/// <returns></returns>
		public bool RemoveResourceFromStorage(ResourceBase _res, bool _removeNameLookup = false)
		{
			if (_res == null)
			{
				return false;
			}
			
			// Check that the resource has actually been removed from storage
			bool success = false;

			// The type checks are exact, so subclasses of these types fall through to the general
			// storage branch.
			if (_res.GetType() == typeof(GMFolder))	// Folders can't be named
			{
				success = Folders.Remove(_res as GMFolder);
			}
			else if (_res.GetType() == typeof(GMAudioGroup))
			{
				success = AudioGroups.Remove(_res as GMAudioGroup);
			}
			else if (_res.GetType() == typeof(GMIncludedFile))	// IncludedFiiles can't share names
			{
				success = IncludedFiles.Remove(_res as GMIncludedFile);
			}
			else if (_res.GetType() == typeof(GMPSEmitter))
			{
				success = LibraryEmitters.Remove(_res as GMPSEmitter);
			}
			else if (_res.GetType() == typeof(GMTextureGroup))
			{
				success = TextureGroups.Remove(_res as GMTextureGroup);
			}
			else if (_res.GetType().IsSubclassOf(typeof(GMOptionsBase)))
			{
				success = storage.Remove(_res);
				if (success)
				{
					Options.Remove(_res as GMOptionsBase);
				}						
			}
			else
			{
				// The weight entry is left in place here; it is removed elsewhere.
				success = storage.Remove(_res);                
                if (success)
				{
					// Don't need to remove from res weights list. 
					// As deleting resource iterates resource list removal is handled there.
					RemoveResourceByType(_res);
					if (_removeNameLookup)
					{
						RemoveResourceNameLookup(_res);	// note - the function checks for NameMustBeUnique
					}
				}						
			}

			if (success == true)	// If removed
			{
				OnResourceRemoved?.Invoke(_res);
				Watcher.DeleteResource(_res);

				SetDirty();

				// Is it a room? .. then remove it from the RoomOrder
				if ((_res as GMRoom) != null)
				{
					if (RemoveFromRoomOrder(_res as GMRoom))
					{
						// Tell the UI we've changed the roomOrder
						Throw_Change("RoomOrder", null, true);
					}
				}				
			}
			return success;
		}

		/// <summary>
		/// Adds an existing resource to this resource
		/// </summary>
		public bool AddResource(ResourceBase _res)
		{
			// Attempts to add wrong type to project or do add to existing parent
			if (_res == this || _res.parent == this)
			{
				return false;
			}

			if (String.IsNullOrWhiteSpace(_res.name))
			{
				return false;
			}

			if (ProjectInfo.IsLoading || ProjectInfo.Converting)
			{
				// Adding project root to itself
				if (_res.parent == this)
				{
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

			bool success = true;

			if (_res is GMFolder)
			{
				success = CoreValidation.CheckValidFolderName(this, _res.name);
			}
			else if( _res.NameMustBeUnique())
			{
				ResourceBase existing = FindResourceByName(_res.name, _res.GetType());
				success = (existing == null);				
			}

			if (success)
			{
				// Prepare to move container or set first container for new resource
				if (_res.parent != null)
				{
					_res.parent.RemoveReference(_res);
				}

				// here we use the public references to do the work. The protected variants will take care of storage
				if (AddReference(_res))
				{
					_res.parent = this;
					SetDirty();

					return true;
				}
				else
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes the resource from this container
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
				// check the processed list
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

		public void Throw_ResourceRemoved(ResourceBase _res)
		{
			OnResourceRemoved?.Invoke(_res);
		}
		
		/// <summary>
		/// Helper to locate a resource within the project. Can NOT find containers
		/// </summary>
		public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res)
		{
			return GetResource(_resourceName, _resourcePath, _recursive, out _res, true);
		}

        /// <summary>
        /// Helper to locate a resource within the project. Can NOT find containers
        /// </summary>
        public bool GetResource(string _resourceName, string _resourcePath, bool _recursive, out ResourceBase _res, bool _includeProject)
		{
			// Convention of root project only
			if ((String.Equals("folders", _resourceName, StringComparison.Ordinal) &&
				(String.Equals("folders", _resourcePath, StringComparison.Ordinal))) ||
				(String.Equals("texturegroups", _resourceName, StringComparison.Ordinal) ||
				(String.Equals("audiogroups", _resourceName, StringComparison.Ordinal)) ||
				(String.Equals(DataFilesDir, _resourceName, StringComparison.Ordinal)) ||
				(_resourceName == name && _includeProject && (String.IsNullOrWhiteSpace(_resourcePath) || path == _resourcePath))))			
			{
				_res = this;
				return true;
			}

			List<ResourceBase> containerChildren = new List<ResourceBase>();

			// Find requested folder
			IEnumerable<ResourceBase> Ids = from c in Folders where c?.name == _resourceName && 
						(String.IsNullOrWhiteSpace(_resourcePath) || c.GetHostedFilePath().StartsWith(_resourcePath))
						select c;

			// Once a folder matches by name, only an exact .yy path hit counts. A folder that does
			// not match exactly stops the search here instead of falling through to other lists.
			if (Ids.Any())
			{
				IEnumerable<ResourceBase> exactMatches = from c in Ids where c?.GetHostedFilePath() == _resourcePath + ".yy" select c;
				if( exactMatches.Any())
				{
					_res = exactMatches.First();
                    return true;
				}				
                _res = null;
				return false;
			}						
			
			Ids = from c in TextureGroups where c?.name == _resourceName && 
						(String.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath) select c;
			
			if (Ids.Any())
			{
				_res = Ids.First();
				return true;
			}

			Ids = from c in AudioGroups where c?.name == _resourceName && 
						(String.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath) select c;

			if (Ids.Any())
			{
				_res = Ids.First();
				return true;
			}

			Ids = from c in IncludedFiles where c?.name == _resourceName && 
						(String.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath) select c;

			if (Ids.Any())
			{
				_res = Ids.First();
				return true;
			}

			Ids = from c in Options where c?.name == _resourceName && 
						(String.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath) select c;

			if (Ids.Any())
			{
				_res = Ids.First();
				return true;
			}

			// PSEmitters
			Ids = from c in LibraryEmitters where c?.name == _resourceName && 
						(String.IsNullOrWhiteSpace(_resourcePath) || c?.GetHostedFilePath() == _resourcePath) select c;

			if (Ids.Any())
			{
				_res = Ids.First();
				return true;
			}

			// Find requested resource anywhere in the project
			Ids = from c in resources where c.id?.name == _resourceName && 
						(String.IsNullOrWhiteSpace(_resourcePath) || c.id?.GetHostedFilePath() == _resourcePath) select c.id;

			if (!Ids.Any())
			{
				if (_recursive)
				{
					// search our sub projects
					Ids = from c in references where c.GetType() == typeof(GMProject) && c != this select c as ResourceBase;
					ResourceBase tmp = null;
					foreach (var project in Ids)
					{
						if( (project as GMProject).GetResource(_resourceName, _resourcePath, _recursive, out tmp) )
						{
							break;
						}
					}
					if (tmp != null)
					{
						_res = tmp;
						return true;
					}

					// search containers
					foreach (var c in containerChildren)
					{
						IResourceContainer container = c as IResourceContainer;
						if (container?.GetResource(_resourceName, _resourcePath, _recursive, out tmp) == true )
						{
							break;
						}
					}
					if (tmp != null)
					{
						_res = tmp;
						return true;
					}
				}

				_res = null;
				return false;
			}

			_res = Ids.First();
			return true;
		}

        private void PatchInnerRefs(ResourceBase _res, Dictionary<string, List<ResourceLocator>> _resources)
		{
			IResourceContainer container = _res as IResourceContainer;

			// With more than one name to patch and no container, the sub-resources cannot be
			// looked up, so patching stops here. With a single key that differs from the resource's
			// name, a missing container is skipped below.
			if (container == null && 1 < _resources.Count)
			{
				MessageIO.ShowDebugInfo("Subresources found but no container? " + _res.name);
				return; // Early out: We know this can't be implemented. No container? then we're done
			}

			foreach (var pair in _resources)
			{
				if (pair.Key != _res.name)
				{
                    ResourceBase r = null;

					if (container != null && container.GetResource(pair.Key, _res.GetHostedFilePath(), true, out r))
					{
						int keyCount = pair.Value.Count();
						for (int rf = 0; rf < keyCount; ++rf)
						{
							var property = pair.Value[rf].GetProperty();
							if (property != null)
							{
								// A property, field or list slot is only assigned when the found
								// resource's type matches or derives from the declared type.
								// Otherwise the locator moves on to the next form.
								if (r.GetType() == property.Item2?.PropertyType || r.GetType().IsSubclassOf(property.Item2?.PropertyType))
								{
									property.Item2.SetValue(property.Item1, r);
									continue;
								}
							}

							var field = pair.Value[rf].GetField();
							if (field != null)
							{
								if (r.GetType() == field.Item2?.FieldType || r.GetType().IsSubclassOf(field.Item2?.FieldType))
								{
									field.Item2.SetValue(field.Item1, r);
									continue;
								}
							}

							var listitem = pair.Value[rf].GetListIndex();
							if (listitem != null)
							{
								// For list slots the check is against the list's first generic
								// argument, so the list type must be a constructed generic.
								if (r.GetType() == listitem.Item1?.GetType().GenericTypeArguments[0] ||
									r.GetType().IsSubclassOf(listitem.Item1?.GetType().GenericTypeArguments[0]))
								{
									listitem.Item1[listitem.Item2] = r;
								}
							}
						}
					}
					else
					{
						MessageIO.ShowDebugInfo("Subresource not found " + pair.Key + " on " + _res.name);
					}
				}
				else
				{
					// resource and subresource share the same name
					int keyCount = pair.Value.Count();
					for (int rf = 0; rf < keyCount; ++rf)
					{
						var property = pair.Value[rf].GetProperty();
						if (property != null)
						{
							if (_res.GetType() == property.Item2?.PropertyType || _res.GetType().IsSubclassOf(property.Item2?.PropertyType))
							{
								property.Item2.SetValue(property.Item1, _res);
								continue;
							}
						}

						var field = pair.Value[rf].GetField();
						if (field != null)
						{
							if (_res.GetType() == field.Item2?.FieldType || _res.GetType().IsSubclassOf(field.Item2?.FieldType))
							{
								field.Item2.SetValue(field.Item1, _res);
								continue;
							}
						}

						var listitem = pair.Value[rf].GetListIndex();
						if (listitem != null)
						{
							if (_res.GetType() == listitem.Item1?.GetType().GenericTypeArguments[0] ||
								_res.GetType().IsSubclassOf(listitem.Item1?.GetType().GenericTypeArguments[0]))
							{
								listitem.Item1[listitem.Item2] = _res;
							}
						}
					}
				}
			}
		}

		public void PreparePatchup()
		{
			m_bPatchingDone = false;
		}

		public void PatchReferences(IEnumerable<ResourceBase> _toPatch = null)
		{
			// Early out - nothing to patch
			if (PatchupReferences.Count == 0)
			{
				return;
			}

			// Scan only the object provided, or all the options and resources in this project.
			IEnumerable<ResourceBase> resourcesToCheck = _toPatch ?? ResourcesToPatch();

			Dictionary<string, List<ResourceLocator>> lookups;

			// If the key of the PatchupReferences dictionary was a string that is now stale we are going to fudge
			// the system and replace them just in time while we do the patchup. ( it has to be in the file for patchup to happen so anything 
			// we add to redirect would also have to update it's redirect to the new string, which it won't at the moment. Instead we give
			// the string redirects to cover this corner case.

			foreach (KeyValuePair<string, string> pair in PatchupRedirects)
			{
				// Redirects rename stale patch-table keys just before patching. The rename goes
				// through ProjectInfo.Loading's table, and the redirect list is always cleared at
				// the end of this call.
				if (ProjectInfo.Loading.PatchupReferences.TryGetValue(pair.Key, out lookups))
				{
					ProjectInfo.Loading.PatchupReferences.Add(pair.Value, lookups);
					ProjectInfo.Loading.PatchupReferences.Remove(pair.Key);
				}
			}

			// The project file itself is patched first. That key is then removed so the
			// per-resource loop below does not patch it a second time.
			if (PatchupReferences.TryGetValue(path, out lookups))
			{
				PatchInnerRefs(this, lookups);
				PatchupReferences.Remove(path);
			}

			// Patch up resource project Ids one at a time
			foreach (var res in resourcesToCheck)
			{
				// Resources hosted in the project file were handled above, so they are skipped
				// here.
				if (res == null || res.GetHostedFilePath() == path) // root is handled above
				{
					continue;
				}

				if (PatchupReferences.TryGetValue(res.GetHostedFilePath(), out lookups))
				{
					PatchInnerRefs(res, lookups);
					PatchupReferences.Remove(res.GetHostedFilePath());
				}
			}

			// Clear the key update anomolies we created locally to fix this project
			PatchupRedirects.Clear();
		}

		public ResourceBase FindResource(string _name, string _path)
		{
			// if we can find it by exact match then we don't need to do any further checks
			ResourceBase fast = ResolveResourceLink(
				new ResourceLinkTarget { name = _name, path = _path });
			if (fast != null)
			{
				return fast;
			}

			// let's search ourselves
			var exact = from c in GetProjectResources(_resources => { return from r in _resources where r?.name == _name && r?.GetHostedFilePath() == _path select r; }, true)
						select c;
			if (exact.Any())
			{
				return exact.FirstOrDefault();
			}			
			
			// we can't find it at all!
			return null;
		}

		internal void AddIdReferenceLink(ResourceLocator _source, string _name, string _path)
		{
			// only during project load do we want to check for patching this key
			if (m_bPatchingDone)
			{
				return;
			}

			// Deserialisation runs on worker threads, so the nested dictionaries are updated under
			// this lock.
			lock (PatchupReferences)
			{
				Dictionary<string, List<ResourceLocator>> lookups = null;
				if (!PatchupReferences.TryGetValue(_path, out lookups))
				{
					lookups = new Dictionary<string, List<ResourceLocator>>();
				}

				List<ResourceLocator> locations = null;
				if (!lookups.TryGetValue(_name, out locations))
				{
					locations = new List<ResourceLocator>();
				}

				locations.Add(_source);
				lookups[_name] = locations;
				PatchupReferences[_path] = lookups;
			}
		}

		internal void AddIdReferenceRedirect(string _oldKey, string _newKey)
		{
			PatchupRedirects[_oldKey] = _newKey;
		}

		private void LoadUpdate(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
			float lastProgress = 0f;

			// Get project rootpath - always trust ProjectInfo first - edge case for two resources sharing a name
			string directory = ProjectInfo.GetProjectPath(this);
			// The path that ProjectInfo holds is used first, and the resource's own path is the
			// fallback.
			if (string.IsNullOrWhiteSpace(directory))
			{
				directory = path;
			}
			directory = FileIO.FolderName(directory);

			MissingResources.Clear();
			ErroredResources.Clear();

			Watcher?.AddResource(this);

			List<KeyValuePair<bool, string>> filesComplete = new List<KeyValuePair<bool, string>>();

			m_bPatchingDone = false;

			// We split the project load and all the individual file deserialization into worker tasks
			ConcurrentBag<SResLoad> readBag = new ConcurrentBag<SResLoad>();

			// these need to live outside scope but once set should not be set again
			bool hasTaskStarted = false, bReadComplete = false;

			try
			{
				while (ProjectLoadSaveState.Stopped != mLoadSaveState)
				{
					ProjectLoadSaveState state = mLoadSaveState;

					switch (state)
					{
						case ProjectLoadSaveState.Begin:
							// Clears the weight list so a reload does not duplicate entries.
							// AddResourceToStorage refills it as each file loads.
							resources.Clear();
							mLoadSaveState = ProjectLoadSaveState.Resources;
							break;
						case ProjectLoadSaveState.Resources:
							if (!hasTaskStarted)
							{
								// Producer task: it queues the option files first, then reads
								// every listed file. Missing or unreadable files are counted as
								// failed completions so the completion count can still reach the
								// total.
								Task producerTask = new Task(() =>
								{
									// Create options instances from available licensed modules
									AddOptions(directory);

									foreach (var path in ResourcePathsToLoad)
									{
										string resPath = path.Key;
										string json = "";

										try
										{											
											string file = FileIO.PathCombine(directory, resPath);
											if (!FileIO.CheckFileExists(file))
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
											json = FileIO.ReadTextFile(file);
											if (json == null)
											{
												MessageIO.ShowDebugInfo("Could not load file: " + resPath);
												lock (ErroredResources)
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
												readBag.Add(new SResLoad(json, resPath, path.Value));
											}
										}
										catch (Exception e)
										{
											System.Diagnostics.Debugger.Break();
											MessageIO.ShowDebugInfo(string.Format("Exception reading file: {0} :{1}", resPath, e.Message));
											lock (ErroredResources)
											{
												ErroredResources.Add(resPath);
											}
											lock (filesComplete)
											{
												filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
											}
											continue;
										}
									}
									// Set only after every path has been read or recorded as
									// failed. The consumer loop relies on this flag to know when
									// no more work can arrive.
									bReadComplete = true;
								});

								producerTask.Start();
								hasTaskStarted = true;
							}

							// Consumer loop: it keeps draining until the producer has finished
							// reading and the bag is empty, so no read entry is left
							// undeserialised even if the bag runs dry before reading ends.
							while (!bReadComplete || !readBag.IsEmpty )
							{
								// The tasks unpack all referenced resources and attempt to patch up cross references within those resources
								SResLoad entry = null;
								lock (readBag)
								{
									readBag.TryTake(out entry);
								}
								if (entry != null)
								{
									string json = entry.json;
									string resPath = entry.resPath;
									int sortOrder = entry.sortOrder;

									try
									{
										// this will deserialise and log the resource, with ProjectInfo indicating the current project for generating patch references
										ResourceBase resBase = JsonConvert.DeserializeObject<ResourceBase>(json, JSONSerialiseInfo.DefaultSettings);
										resBase.Load(resPath, _resource =>
										{
											lock (resources)
											{
												// AddResourceToStorage and the weight list are not
												// thread-safe, so every insertion is serialised on
												// the resources list.
												if (!AddResourceToStorage(resBase, false))
												{
													System.Diagnostics.Debugger.Break();
													MessageIO.ShowDebugInfo("Project already has this resource: " + resBase.name);
												}
												// The sort order from the project file overrides the
												// -1 that AddResourceToStorage sets when loading.
												resBase.sortOrder = sortOrder;
											}
											lock (filesComplete)
											{
												filesComplete.Add(new KeyValuePair<bool, string>(true, resPath));
											}
										}, (_resource, _progress) => {
                                            return;
                                        }, _resource =>
										{
											lock (filesComplete)
											{
												filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
											}
										});
									}
									catch (Exception e)
									{
										System.Diagnostics.Debugger.Break();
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

									// Reading fills 0 to 0.85 of the progress bar, Patchup reports
									// 0.9 and End reports 1. For example, 40 of 80 files done
									// gives 0.5 * 0.85 = 0.425.
									float readingProgress = (float)(filesComplete.Count) / (float)(ResourcePathsToLoad.Count) * 0.85f;

									if (lastProgress < readingProgress)
									{
										lastProgress = readingProgress;
										_onUpdate?.Invoke(this, readingProgress);
									}
								}
							}

							lock (filesComplete)
							{
								// The state only advances to Patchup once every path has reported,
								// success or failure. A resource whose Load never calls either
								// callback holds the state in Resources, and the outer loop
								// retries.
								if (filesComplete.Count == ResourcePathsToLoad.Count)
								{
									mLoadSaveState = ProjectLoadSaveState.Patchup;
								}
							}
							break;
						
						case ProjectLoadSaveState.Patchup:
							{
								// An import load takes a shallow copy of the patch table before
								// PatchReferences removes entries from it. The copy is restored
								// afterwards so the original project can still patch when it is
								// reopened.
								Dictionary<string, Dictionary<string, List<ResourceLocator>>> originalPatchupReferences = null;
								if (ProjectInfo.ImportLoad)
								{
									originalPatchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>(PatchupReferences);
								}

								PatchReferences();
								m_bPatchingDone = true;

								if (_onUpdate != null)
								{
									_onUpdate.Invoke(this, 0.9f);
								}

								isDirty = false;
								// PostDeserialise runs after patching because folder, group and
								// room-order unpacking depend on cross-references that have
								// already been resolved.
								PostDeserialise(this);

								// Restore the Patchup Dictionary post-import, for when imported project is closed and original re-opened
								if (ProjectInfo.ImportLoad)
								{
									PatchupReferences = originalPatchupReferences;
								}

								mLoadSaveState = ProjectLoadSaveState.End;
							}
							break;

						case ProjectLoadSaveState.End:
						{
								ResourcePathsToLoad.Clear();

								var resources = GetProjectResources(ContainerSorting.None, false).ToList(); // get all Ids in project
								foreach (var c in resources)
								{
									// Only the project itself may have a null parent. Orphans are
									// attached to the project so later container walks still reach
									// them.
									if (c.parent == null && c != this)
									{ // only project can have no parent
										c.parent = this;
										MessageIO.ShowDebugInfo("No parent for " + c.name);
									}
								}

								_onUpdate?.Invoke(this, 1f);
								_onSuccess?.Invoke(this);
								mLoadSaveState = ProjectLoadSaveState.Stopped;
							}
							break;
					}
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Debugger.Break();
				MessageIO.ShowDebugInfo("Project Load Exception, " + e.Message + e.StackTrace + e.InnerException?.StackTrace);
				_onUpdate?.Invoke(this, 1f);
				_onFailed?.Invoke(this);
				mLoadSaveState = ProjectLoadSaveState.Stopped;
				mCancelTask?.Cancel();
			}
		}

		/// <summary>
		/// Add project options (basic, scripts, settings) to project
		/// </summary>
		public List<string> AddOptions(string projectPath)
		{
			string runtime =
				RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "Linux" :
				RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows" :
				RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "Mac" :
				"Unknown";

			List<string> licensed = LicenseModules.Modules?.ToList() ?? new List<string>();

			// Always include default run target modules
			if (!licensed.Contains("Windows") && !licensed.Contains("Mac") && !licensed.Contains("Linux"))
			{
				licensed.Add(runtime);
			}

			// Scan module option classes to see if they are licensed
			SerialiseInfo.MetaData();

			// Create a list of all the options we know about having the right license
			List<Type> licensedOptions = SerialiseInfo.MetaData()
				.Where(_meta => licensed.Find(_x => _meta.type.Name.ToLower() == ("GM" + _x + "Options").ToLower()) != null)
				.Select(metaData => metaData.type).ToList();

			// Add settings with no license requirements.
			if (!licensedOptions.Contains(typeof(GMMainOptions)))
			{
				licensedOptions.Add(typeof(GMMainOptions));
			}

			// Generate resource paths
			IList<string> listPaths = new OptionsListPathFinder().FindOptionsPathsFor(licensedOptions);

			// Create resource references to options
			List<string> foundOptions = new List<string>();

			foreach (var p in listPaths)
			{
				// Each option exists in its own file now!
				if (FileIO.CheckFileExists(FileIO.PathCombine(projectPath, p)))
				{
					// Options go to the front of the load list with sort order 0.
					ResourcePathsToLoad.Add(new KeyValuePair<string, int>(p, 0));
					foundOptions.Add(p);
				}
			}

			return foundOptions;
		}
#endregion


		/// <summary>
		/// Attempt to load a project from a project file, starting execution at the point of decoding JSON
		/// </summary>
		public override void Load(string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
			// Initial status
			mLoadSaveState = ProjectLoadSaveState.Begin;

			// Load the project, started at the point of being given the json string
			LoadUpdate( (_project) => {
				_onSuccess(_project);
			}, _onUpdate, _onFailed);			
		}

		/// <summary>
		/// Returns whether the project is currently saving or loading.
		/// </summary>
		public bool isSaving
		{
			get
			{
				return mLoadSaveState != ProjectLoadSaveState.Stopped || ProjectInfo.UsingGMSCSerialiser;
			}
		}

		private Task mLoadSaveTask;

		private CancellationTokenSource mCancelTask;

		private bool mForceSave;		

		/// <summary>
		/// Get licensed modules
		/// </summary>
		public static ILicenseModulesSource LicenseModules { get; set; }

		private void SaveUpdate(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
			float lastProgress = 0f;

			JsonSerializer serialiser = JSONSerialiseInfo.DefaultSerialiser;
			string projectPath = ProjectInfo.GetProjectPath(this);
			if (string.IsNullOrWhiteSpace(projectPath))
			{
				projectPath = this.path;
			}
			string projectDir = FileIO.FolderName(projectPath);

			List<ResourceBase> toSave = null;
			List<ResourceBase> extensions = null;

			// The weight list is snapshotted so resources added during the save do not disturb
			// this enumeration.
			List<ResourceWeight> processed = resources.ToList();

			// record files we've considered for saving
			List<KeyValuePair<bool, string>> filesComplete = new List<KeyValuePair<bool, string>>();

			try
			{
				while (ProjectLoadSaveState.Stopped != mLoadSaveState)
				{
					ProjectLoadSaveState state = mLoadSaveState;

					switch (state)
					{
						case ProjectLoadSaveState.Begin:
							// The project file is written only when the project is dirty or a full
							// save is forced.
							if (isDirty || mForceSave)
							{
								SaveProjectFileWithoutExceptionHandling(projectDir);
							}

							// Copy across any new datafiles
							// Support for old project recovery, and project save as followed by project rename(which reverts to a save of the current project rather than a save as)
							if (!String.IsNullOrWhiteSpace(mSaveFrom))
							{
								if (0 < IncludedFiles.Count)
								{
									string destDir = FileIO.PathCombine(projectDir, DataFilesDir);
									FileIO.CopyFolder(FileIO.PathCombine(mSaveFrom, DataFilesDir), destDir);
								}

								// Copy compile batch and script files. Ignore errors due to missing files etc.
								try
								{
									foreach (string file in Directory.GetFiles(mSaveFrom))
									{
										if (file.EndsWith(".bat", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".sh", StringComparison.OrdinalIgnoreCase))
										{
											string src = file;
											string dst = FileIO.PathCombine(projectDir, FileIO.GetFileName(file));
											FileIO.CopyFile(src, dst);
										}
									}
								}
								catch (Exception e)
								{
									MessageIO.ShowDebugInfo("Exception copying compile scripts: " + e.Message);
									// Swallow exception.
									// The compiler needs the batch scripts and they should be in the project root.
								}
							}

							mLoadSaveState = ProjectLoadSaveState.Resources;
							break;

						case ProjectLoadSaveState.Resources:

							// our bag of options
							if (toSave == null)
							{
								// Options can cause resources to change. so we need to save them first.
								toSave = new List<ResourceBase>();
								extensions = new List<ResourceBase>();
								foreach (var opt in Options)
								{
									if (opt?.isDirty == true || mForceSave)
									{
										toSave.Add(opt);
									}
								}

								foreach (var lib in LibraryEmitters)
								{
									if (lib?.isDirty == true || mForceSave)
									{
										toSave.Add(lib);
									}
								}

								// Build the list of resources to be saved, ignoring those not flagged as dirty
								foreach (var id in processed)
								{
									if (id?.id?.isDirty == true || mForceSave)
									{
										if (typeof(GMExtension) == id.id.GetType())
										{
											extensions.Add(id.id);
										}
										else
										{
											toSave.Add(id.id);
										}
									}
								}

								// ignore project root and all changes from our own deserialising
								foreach (ResourceBase res in toSave)
								{
									// Our own writes are ignored by the watcher so they are not
									// seen as outside changes. End unignores them again.
									Watcher.IgnoreResource(res);
								}

								foreach (ResourceBase res in extensions)
								{
									Watcher.IgnoreResource(res);
								}

								SaveResourceDelegate saveResource =
								resource =>
								{									
									string resPath = FileIO.PathCombine(projectDir, resource.path);

									// If we're not saving to the original location then copy the source files.
									if (!String.IsNullOrWhiteSpace(mSaveFrom))
									{
										CopyResourceFiles(resource, mSaveFrom, projectDir);
									}

									StringWriter writer = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);
									string serialised = "";
									ResourceWriter json_writer;
									if (resource.GetType() == typeof(GMRoom))
									{
										json_writer = new RoomResourceWriter(resource, writer);
									}
									else
									{
										json_writer = new ResourceWriter(resource, writer);
									}

									try
									{
										json_writer.Formatting = Formatting.Indented;
										serialiser.Serialize(json_writer, resource);
										serialised = writer.ToString();
										writer.Close();
										writer.Dispose();
										FileIO.CreateFolder(FileIO.FolderName(resPath));
										if (!FileIO.WriteTextFile(resPath, serialised)) throw new IOException("Could not write " + resPath);

										resource.Save(_resource =>
										{
											lock (filesComplete)
											{
												filesComplete.Add(new KeyValuePair<bool, string>(true, resPath));
											}
										}, (_resource, progress) => {
											float resourceProgress = lastProgress + progress;
											_onUpdate?.Invoke(this, resourceProgress);
										}, _resource =>
										{
											lock (filesComplete)
											{
												filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
											}
										});
									}
									catch (Exception e)
									{
										System.Diagnostics.Debugger.Break();
										Watcher.UnignoreResource(resource);
										MessageIO.ShowDebugInfo("Exception saving resource: " + serialised + e.Message);

										lock (filesComplete)
										{
											filesComplete.Add(new KeyValuePair<bool, string>(false, resPath));
										}
									}

									lock (filesComplete)
									{
										// Progress is the fraction of saved files. For example, 3
										// complete out of 4 to save plus 2 extensions gives 0.5.
										float resourceSaveProgress = ((float)filesComplete.Count / (float)(toSave.Count + extensions.Count) );

										if (lastProgress < resourceSaveProgress)
										{
											lastProgress = resourceSaveProgress;
											_onUpdate?.Invoke(this, resourceSaveProgress);
										}
									}
								};

								if ( toSave.Any() )
								{
									_onUpdate?.Invoke(this, 0f);
								}

								// Options and emitters go into toSave ahead of ordinary resources.
								// Parallel.ForEach does not keep that order, however, so saving
								// options first is not guaranteed here.
								Parallel.ForEach(toSave, (res, state) =>
								{
									saveResource(res);
								});

								// extensions are saved one at a time
								foreach (var extension in extensions)
								{
									// Extensions are saved one after another, after the parallel
									// batch has finished.
									saveResource(extension);
								}
							}

							lock (filesComplete)
							{
								float progress = (float)(filesComplete.Count) / (float)(toSave.Count + extensions.Count);

								if (lastProgress < progress)
								{
									lastProgress = progress;
									_onUpdate?.Invoke(this, progress);
								}

								// Any single failed file makes the whole save fail and skips
								// Patchup.
								if (filesComplete.Count == toSave.Count + extensions.Count)
								{
									// early out if saving failed
									bool bFailed = false;
									foreach (KeyValuePair<bool, string> pair in filesComplete)
									{
										bFailed = bFailed || !pair.Key;
									}
									
									// A failed save stops here without going through End, so
									// dirty flags are kept; ignored resources are unignored here.
									if (bFailed)
									{
										mLoadSaveState = ProjectLoadSaveState.Stopped;
										Watcher.UnignoreResource(this);
										foreach (var res in toSave.Concat(extensions))
										{
											Watcher.UnignoreResource(res);
										}
										_onFailed?.Invoke(this);
										mCancelTask.Cancel();
									}
									else
									{
										// Finish saving everything off
										mLoadSaveState = ProjectLoadSaveState.Patchup;
									}
								}
							}
							break;

						case ProjectLoadSaveState.Patchup:
							// Nothing to see here at the moment
							mLoadSaveState = ProjectLoadSaveState.End;
							break;

						case ProjectLoadSaveState.End:	// project file save				
							mLoadSaveState = ProjectLoadSaveState.Stopped;
							// Finally
							isDirty = false;

							mSaveFrom = String.Empty;

							needsRefresh = false;
							
							// update its no longer dirty
							this.adapter<ResourceAdapter>()?.Save(null);
							
							if (_onSuccess != null)
							{
								_onSuccess(this);
							}
							
							// Notify the file watcher to pay attention to the project again
							Watcher.UnignoreResource(this);
							foreach (var res in toSave)
							{
								Watcher.UnignoreResource(res);
							}

							foreach (var res in extensions)
							{
								Watcher.UnignoreResource(res);
							}

							break;
					}
				}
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
		/// Creates a copy of the ordering fields of all resources and folders available in the supplied containers
		/// </summary>
		private GMResourceOrderFile MakeGMResourceOrderFileData()
		{
			return GMResourceOrderFile.FromSortOrderFieldsOf(resources, Folders);
		}

		private void RestoreYYPOrderStateFrom(GMResourceOrderFile snapshot)
		{
			// Sets the resource ordering from the snapshot
			resources.SetResourceOrderFromConfig(snapshot);

			// Sets the folder ordering from the snapshot
			Folders.SetFolderOrderFromConfig(snapshot);
		}

		/// <summary>
		/// The Resource and Folder ordering information lives along side the .yyp, in
		/// another file (.resource_order). This function attempts to read the additional
		/// file and update the resource ordering data.
		/// </summary>
		private void ApplyResourceOrderFileIfPresent()
		{
			// Path and name of the expected .resource_order file:
			string candidateResourceOrderPathAndFileName = ResourceOrderPathFromYYPPath(ProjectInfo.GetProjectPath(this));

			if (FileIO.CheckFileExists(candidateResourceOrderPathAndFileName))
			{
				try
				{
					string serialisedContent = FileIO.ReadTextFile(candidateResourceOrderPathAndFileName);

					// N.B. this can throw (failing to deserialise), the catch clause below
					// should deal with that.

					GMResourceOrderFile fromResourceOrderFile =
						JsonConvert.DeserializeObject<GMResourceOrderFile>(serialisedContent, JSONSerialiseInfo.DefaultSettings);

					RestoreYYPOrderStateFrom(fromResourceOrderFile);
				}
				catch (Exception exResourceOrderRead)
				{
					MessageIO.ShowDebugInfo("Exception while trying to obtain Resource or Folder ordering from file '" +
						candidateResourceOrderPathAndFileName + "': " + exResourceOrderRead.Message);
				}
			}
		}

		/// <summary>
		/// Determines the name of the resource order file that sits beside the given project file.
		/// </summary>
		/// <param name="yypPathAndFileName"></param>
		/// <returns></returns>
		private static string ResourceOrderPathFromYYPPath(string yypPathAndFileName)
		{
			return FileIO.ChangeExtension(yypPathAndFileName, "resource_order");
		}

		private static void SaveObjectToPath(string savePath, object objectToSave)
		{
			JsonSerializer serialiser = JSONSerialiseInfo.DefaultSerialiser;
			StringWriter stringWriter = new StringWriter(new StringBuilder(256), CultureInfo.InvariantCulture);

			using (JsonTextWriter jsonTextWriter = new GMFormattedJsonTextWriter(stringWriter))
			{
				jsonTextWriter.Formatting = Formatting.Indented;
				serialiser.Serialize(jsonTextWriter, objectToSave);
			}

			string serialised = stringWriter.ToString();
			string pathDir = FileIO.FolderName(savePath);
			if (!string.IsNullOrWhiteSpace(pathDir))
			{
				FileIO.CreateFolder(pathDir);
			}

			if (!FileIO.WriteTextFile(savePath, serialised)) throw new IOException("Could not write " + savePath);
		}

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
		/// Writes the project file and its resource order file
		/// </summary>
		private void SaveProjectFileWithoutExceptionHandling(string projectDir)
		{
			// Weights and folder orders are copied from the live sortOrder just before writing.
			// The project file and the .resource_order file must carry the same numbers.
			foreach (var weight in resources)
			{
				weight.order = weight.id.sortOrder;
			}

			foreach (var folder in Folders)
			{
				folder.order = folder.sortOrder;
			}

			string projectFile = FileIO.PathCombine(projectDir, path);
			GMResourceOrderFile orderData = MakeGMResourceOrderFileData();
			string orderFile = ResourceOrderPathFromYYPPath(projectFile);
			// The project file is written before the order file. If writing the order file throws,
			// the project file has already been written.
			SaveObjectToPath(projectFile, this);
			SaveObjectToPath(orderFile, orderData);
		}

		/// <summary>
		/// Forces all resources to be saved and flags all files as updated
		/// </summary>
		public void FullSave(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
			mForceSave = true;
			Save(_sender => {				
				mForceSave = false;
				_onSuccess(_sender);
			}, _onUpdate, _sender => {
				mForceSave = false;
				_onFailed(_sender);
			});
		}

		/// <summary>
		/// Used when saving the project so resources can be copied in a "Save As"
		/// </summary>
		public void SetSaveFrom(string _saveFrom)
		{
			mSaveFrom = _saveFrom;
		}

		/// <summary>
		/// Copies the files belonging to a resource from one project directory to another
		/// </summary>
		public static bool CopyResourceFiles(ResourceBase _resource, string _srcProjectDir, string _destProjectDir, string _origName = null)
		{
			bool success = true;
			GMIncludedFile includedFile = _resource as GMIncludedFile;
			GMExtension extension = _resource as GMExtension;

			if (includedFile != null)
			{
				string relativeFile = FileIO.PathCombine(includedFile.filePath, includedFile.name);
				string srcFile = FileIO.PathCombine(_srcProjectDir, relativeFile);
				string destFile = FileIO.PathCombine(_destProjectDir, relativeFile);
				string destDir = FileIO.PathCombine(_destProjectDir, includedFile.filePath);
				if (FileIO.CheckFileExists(srcFile))
				{
					if (!FileIO.CheckFolderExists(destDir))
					{
						FileIO.CreateFolder(destDir);
					}
					success = FileIO.CopyFile(srcFile, destFile);
				}
			}
			else if (extension != null)
			{
				string srcResDir = _resource?.GetDirectory(_origName);
				string destResDir = _resource?.GetDirectory(null);
				if (!string.IsNullOrEmpty(srcResDir))
				{
					string srcDir = FileIO.PathCombine(_srcProjectDir, srcResDir);
					string destDir = FileIO.PathCombine(_destProjectDir, destResDir);
					success = FileIO.CopyFolder(srcDir, destDir);
				}
			}
			else
			{
				string srcResDir = _resource?.GetDirectory(_origName);
				string destResDir = _resource?.GetDirectory(null);
				if (!string.IsNullOrEmpty(srcResDir))
				{
					string srcDir = FileIO.PathCombine(_srcProjectDir, srcResDir);
					string destDir = FileIO.PathCombine(_destProjectDir, destResDir);
					success = FileIO.CopyFolder(srcDir, destDir);

					// a renamed resource leaves its old file behind in the copied folder
					if (!string.IsNullOrEmpty(_origName) && _origName != _resource.name)
					{
						FileIO.DeleteFile(FileIO.PathCombine(destDir, _origName + ".yy"));
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Copies all resource files to the destination and writes the project file there
		/// </summary>
		public bool SaveAs(string _destPath, GMProject _sourceProj = null)
		{
			string srcDir = FileIO.FolderName(ProjectInfo.GetProjectPath(_sourceProj ?? this));
			string destDir = FileIO.PlatformSafePath(_destPath);

			foreach (var weight in resources)
			{
				CopyResourceFiles(weight.id, srcDir, destDir);
			}

			foreach (var options in Options)
			{
				CopyResourceFiles(options, srcDir, destDir);
			}

			foreach (var file in IncludedFiles)
			{
				CopyResourceFiles(file, srcDir, destDir);
			}

			foreach (var emitter in LibraryEmitters)
			{
				CopyResourceFiles(emitter, srcDir, destDir);
			}

			// The project file goes to the destination directory after all resource folders have
			// been copied there.
			return SaveProjectFile(_destPath);
		}

		/// <summary>
		/// Moves the given resources from another project into this one, renaming them where needed
		/// </summary>
		/// <returns>The resources that were added</returns>
		public List<ResourceBase> ImportResources(List<ResourceBase> _resList, GMProject _sourceProject, IResourceContainer _target = null, List<CopyInfo> _failedCopies = null, bool _patchRefs = false)
		{
			ProjectInfo.ImportProjectVersion = _sourceProject.loadedVersion;
			ProjectInfo.Importing = true;

			IEnumerable<ResourceBase> toPatch = _patchRefs ? ResourcesToPatch() : null;
			List<ResourceBase> toImport = _resList.Where(_res => _res != null && !(_res is GMFolder)).ToList();
			string srcDir = FileIO.FolderName(ProjectInfo.GetProjectPath(_sourceProject));
			string destDir = FileIO.FolderName(ProjectInfo.GetProjectPath(this));
			List<ResourceBase> imported = new List<ResourceBase>();

			foreach (var res in toImport)
			{
				int suffix = 1;
				string origName = res.name;
				string newName = origName;

				// find a free name
				if (res.NameMustBeUnique())
				{
					// Suffixes start at 1. For example, if spr and spr_1 exist, the import becomes
					// spr_2.
					while (m_resourceNameLookup.ContainsKey(newName))
					{
						newName = origName + "_" + (suffix++).ToString();
					}
				}

				if (newName != res.name)
				{
					res.name = newName;
				}

				IResourceContainer container = this;
				if (_target == null)
				{
					// recreate the folder path of the source project
					GMFolder folder = res.parent as GMFolder;
					if (folder != null)
					{
						string folderPath = folder.GetPath(null);
						if (folderPath.EndsWith(".yy"))
						{
							folderPath = folderPath.Remove(folderPath.Length - 3);
						}

						// Each level of the source folder path is recreated under the project,
						// skipping the folders root.
						string[] parts = folderPath.Split('/');
						string currentPath = string.Empty;
						for (int i = 0; i < parts.Length; ++i)
						{
							string part = parts[i];
							currentPath += part;
							if ("folders" != part)
							{
								GMFolder existing = FindFolder(currentPath + ".yy");
								if (existing == null)
								{
									MessageIO.ShowDebugInfo("Creating folder: " + currentPath);
									existing = new GMFolder();
									existing.name = part;
									bool added = false;
									if (container.AddResource(existing))
									{
										added = AddResourceToStorage(existing, true);
									}
									if (!added)
									{
										MessageIO.ShowDebugInfo("Failed to add folder: " + currentPath);
									}
								}
								container = existing;
							}
							currentPath += "/";
						}
					}
				}
				else
				{
					container = _target;
				}

				bool success = false;
				MessageIO.ShowDebugInfo("Adding resource: " + res.name + " to " + (container as ResourceBase)?.name);

				// detach from the source project
				GMProject oldProject = res.project;
				IResourceContainer oldParent = res.parent as IResourceContainer;
				if (oldProject != null)
				{
					// The resource is detached from the source project before being added here, so
					// it never belongs to both.
					oldProject.RemoveResourceFromStorage(res, false);
					oldProject.RemoveResource(res);
					if (oldParent != null)
					{
						oldParent.RemoveResource(res);
					}
					res.project = null;
				}

				if (!StorageContains(res))
				{
					// A resource whose parent is already the target still counts as added.
					if (container.AddResource(res) || ReferenceEquals(res.parent, container))
					{
						IResourceContainer subContainer = res as IResourceContainer;
						if (subContainer != null && subContainer.ContainsSubResources())
						{
							foreach (var sub in subContainer.GetResources(ContainerSorting.None, true))
							{
								sub.project = this;
							}
						}

						// The copy is hidden from the watcher so the copied files are not read as
						// outside changes.
						Watcher.IgnoreResource(res);
						if (!CopyResourceFiles(res, srcDir, destDir, origName))
						{
							MessageIO.ShowDebugInfo("WARNING:failed to copy resource files for:" + origName);
							_failedCopies?.Add(new CopyInfo(res, srcDir, destDir, origName));
						}
						Watcher.UnignoreResource(res);

						success = AddResourceToStorage(res, true);
					}
				}

				if (success)
				{
					imported.Add(res);
				}
				else
				{
					MessageIO.ShowDebugInfo("Failed to add: " + res.name);
				}
			}

			if (_patchRefs)
			{
				// The patch table is copied from the source project. Parent links are dropped, as
				// are links from anchors outside this project.
				PatchupReferences = new Dictionary<string, Dictionary<string, List<ResourceLocator>>>(_sourceProject.PatchupReferences);

				// drop parent links and links from resources that are not part of this project
				foreach (var fileLookups in PatchupReferences)
				{
					foreach (var nameLookups in fileLookups.Value)
					{
						List<ResourceLocator> locators = nameLookups.Value;
						for (int i = 0; i < locators.Count; ++i)
						{
							ResourceLocator locator = locators[i];
							string propertyName = locator.GetPropertyName();
							ResourceBase anchor = locator.GetAnchor();
							bool remove = false;
							if (propertyName == "parent")
							{
								remove = true;
							}
							else if (anchor?.project != this)
							{
								remove = true;
							}

							if (remove)
							{
								locators.RemoveAt(i);
								--i;
							}
						}
					}
				}

				PatchReferences(toPatch);

				foreach (var res in imported)
				{
					// Any references still pointing into the source project are nulled, so the
					// imported resource cannot hold on to the other project.
					RemoveBadRefProps(res, _sourceProject);
					IResourceContainer subContainer = res as IResourceContainer;
					if (subContainer != null && subContainer.ContainsSubResources())
					{
						foreach (var sub in subContainer.GetResources(ContainerSorting.None, true))
						{
							RemoveBadRefProps(sub, _sourceProject);
						}
					}
				}
			}

			foreach (var res in imported)
			{
				res.PostImport(this);
			}

			// The patch table is always cleared afterwards, whether or not patching ran.
			PatchupReferences.Clear();
			ProjectInfo.Importing = false;
			return imported;
		}

		/// <summary>
		/// Clears properties that still reference resources of the source project
		/// </summary>
		private void RemoveBadRefProps(ResourceBase _res, GMProject _sourceProject)
		{
			List<ResourceBase.SIdRefProp> refProps = _res?.m_refPatchList;
			List<PropertyInfo> badProps = null;

			if (refProps?.Any() == true)
			{
				foreach (var refProp in refProps)
				{
					if (refProp?.resource?.project == _sourceProject)
					{
						try
						{
							PropertyInfo property = _res.GetType().GetProperty(refProp.propertyName);
							if (property != null)
							{
								if (badProps == null)
								{
									badProps = new List<PropertyInfo>();
								}
								badProps.Add(property);
							}
						}
						catch (Exception e)
						{
							Console.WriteLine("ImportResources:CollectBadRefs exception: {0}", e.Message);
						}
					}
				}

				if (badProps != null)
				{
					foreach (var property in badProps)
					{
						try
						{
							property.SetValue(_res, null);
						}
						catch (Exception e)
						{
							Console.WriteLine("ImportResources: exception nulling bad ref: {0}", e.Message);
						}
					}
				}

				for (int i = 0; i < refProps.Count; ++i)
				{
					if (refProps[i]?.resource?.project == _sourceProject)
					{
						refProps.RemoveAt(i);
						--i;
					}
				}
			}
		}

		private GMFolder FindFolder(string _folderPath)
		{
			foreach (var folder in Folders)
			{
				if (folder.GetPath(null).Equals(_folderPath, StringComparison.OrdinalIgnoreCase))
				{
					return folder;
				}
			}
			return null;
		}

		private enum ProjectLoadSaveState
		{
			Begin = 0,				// Clear any existing state	
			Resources,				// Serialise or deserialise resources
			Patchup,				// Re-establish inter-resource object references after reading
			End,
			Stopped,
		}

		public override void Save(OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
		{
			// throw a failure if we're in mid load/save
			if (ProjectLoadSaveState.Stopped != mLoadSaveState)
			{
				_onFailed?.Invoke(this);
				return;
			}

			// A read-only project reports success without writing anything.
			if (isReadOnly)
			{
				_onSuccess?.Invoke(this);
				return;
			}

			OnSaveBegin?.Invoke();

			mLoadSaveState = ProjectLoadSaveState.Begin;			
			
			// A new token source is made for each save. Both the failure paths and the task itself
			// use it.
			mCancelTask = new CancellationTokenSource();
			CancellationToken ct = mCancelTask.Token;
			
			mLoadSaveTask = new Task(() => {
				Watcher.IgnoreResource(this);	// stop us checking ourselves after save
				SaveUpdate(_onSuccess, _onUpdate, _onFailed);
			}, ct);

			mLoadSaveTask.Start();
		}

		/// <summary>
		/// No need to check names
		/// </summary>
		public override bool NameMustBeUnique()
		{
			return false;
		}

		/// <summary>
		/// Before the project is deleted the events are cleared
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
		/// Helper function to acquire a resource by symbolic link
		/// </summary>
		public ResourceBase ResolveResourceLink(ResourceLinkTarget _target)
		{
			// Our symbolic link format is directory then object name           
			string[] directories = _target.path.Split( '/');
			ResourceBase res = null;

			ResourceBase containerResult = this;
			// Folder links are matched by full path. Anything else goes through GetResource, which
			// is not recursive.
			if (directories.Length > 0 && "folders" == directories[0])
			{
				res = Folders.Find(x => x.path == _target.path);
			}
			if (res != null)
			{
				return res;
			}

			IResourceContainer container = containerResult as IResourceContainer;
			container?.GetResource(_target.name, _target.path, false, out res);

			if (res != null)
			{
				return res;
			}

			// A link that only names the project resolves to the project.
			if (_target.name == containerResult.name )	// Name only queries are also useful for now
			{
				return containerResult;
			}

			// If we're still here we can't link to that object anymore. Logging at a level above.
			return null;
		}

		/// <summary>
		/// Handles a project rename. This is different from other resources because the project has no parent folder
		/// and folder paths in include files are relative to the project.
		/// </summary>
		protected override bool Rename(string _newName)
		{
			bool performRename = true;

			// Renaming to the same name, ignoring case, succeeds without touching any files.
			if (String.Equals(_newName, name, StringComparison.OrdinalIgnoreCase))
			{
				// This condition is true when we're reverting from a failed rename.
				// If we don't explicitly check for this we will trigger renaming the files
				// associated with the original, causing a project serious to be thrown.
				return true;
			}

			if (IsActive && !string.IsNullOrEmpty(name)) // if not setting up the object the name might not be set yet
			{
				// Renaming while active goes through the name validator, then the file move, then
				// the path update and save request.
				var metadata = SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData;
				if (metadata?.nameValidator?.Invoke(this, _newName, true) == false)
				{
					performRename = false;
				}
				else if (name != null && !string.IsNullOrEmpty(path) && !isReadOnly)
				{
					string oldFilePath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(name), GetPath(name));
					string newFilePath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(project)), GetDirectory(_newName), GetPath(_newName));
					if (FileIO.CheckFileExists(oldFilePath))
					{
						if (FileIO.CheckFileExists(newFilePath))
						{
							// An existing file at the destination is deleted first so the move can
							// succeed.
							FileIO.DeleteFile(newFilePath); // delete existing, because otherwise the rename will fail
						}
						if (!FileIO.CheckFolderExists(FileIO.FolderName(newFilePath)))
						{
							FileIO.CreateFolder(FileIO.FolderName(newFilePath));
						}
						FileIO.MoveFile(oldFilePath, newFilePath);
					}
				}
				if (performRename)
				{
					ProjectInfo.RenameProjectPath(this, _newName);
					if (!isReadOnly)
					{
						// Every referenced child is marked dirty because their paths are written
						// into the files that contain them.
						foreach (var iD in references) // we need to set the folders dirty as their paths are referenced within the containing file!
						{
							iD.SetDirty();	// this adds to the saveQueue which triggers FileIO.RequestProjectSave()
						}
						FileIO.RequestProjectSave();
					}
				}
			}
			else if (State == ResourceState.Silent && !string.IsNullOrEmpty(name)) // if not setting up the object the name might not be set yet
			{
				var metadata = SerialiseInfo.GetMetaData(GetType().Name) as ResourceMetaData;
				if (metadata?.nameValidator?.Invoke(this, _newName, true) == false)
				{
					performRename = false;
				}
				else if (name != null && !string.IsNullOrEmpty(path) && !isReadOnly)
				{
					string oldFilePath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this)), GetDirectory(name), GetPath(name));
					string newFilePath = FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(this)), GetDirectory(_newName), GetPath(_newName));
					if (FileIO.CheckFileExists(oldFilePath))
					{
						if (FileIO.CheckFileExists(newFilePath))
						{
							FileIO.DeleteFile(newFilePath); // delete existing, because otherwise the rename will fail
						}
						if (!FileIO.CheckFolderExists(FileIO.FolderName(newFilePath)))
						{
							FileIO.CreateFolder(FileIO.FolderName(newFilePath));
						}
						FileIO.MoveFile(oldFilePath, newFilePath);
					}
				}
				if (performRename)
				{
					ProjectInfo.RenameProjectPath(this, _newName);
					if (!isReadOnly)
					{
						foreach (var iD in references) // we need to set the folders dirty as their paths are referenced within the containing file!
						{
							iD.SetDirty();	// this adds to the saveQueue which triggers FileIO.RequestProjectSave()
						}
						FileIO.RequestProjectSave();
					}
				}
			}
			return performRename;
		}
	}
}
