using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;

namespace SolbeTec.GMX
{
	public partial class GMXFile
	{
		private void PatchReferences() {
			IList<GMObject_Controller> obj_list = m_patchData.ObjList;
			IList<GMSprite_Controller> spr_list = m_patchData.SpriteList;
			IList<GMSound_Controller> snd_list = m_patchData.Sounds;
			Dictionary<string, GMObject_Controller> objLookup = m_patchData.ObjLookup;
			Dictionary<string, GMSprite_Controller> sprLookup = m_patchData.SpriteLookup;

			IList<GMXResource> gmxObjects = GetResourceList(eResourceType.eObject);

			if(obj_list != null) {
				// First we have to create the objLookup - we process these individually because of recursion
				foreach(GMObject_Controller obj in obj_list) {
					objLookup[obj.name] = obj;
				}

				// This loop runs second, after every object is in objLookup, so that a parent or
				// collision target can be found even when it comes later in obj_list.
				foreach(GMObject_Controller obj in obj_list) {
					// Find the associated gmobject
					GMXObject gmxObj = gmxObjects.FirstOrDefault(x => x.Name == obj.name) as GMXObject;
					if(gmxObj != null) {
						GMSprite_Controller spr = null;
						// The same null-or-empty and lookup guard is used for the sprite, parent
						// and mask below. A name that is missing or unknown leaves the existing
						// view as it is.
						if(!string.IsNullOrEmpty(gmxObj.SpriteName) && sprLookup.TryGetValue(gmxObj.SpriteName, out spr)) {
							obj.spriteModelView = spr.view;
						}
						GMObject_Controller parent = null;
						if(!string.IsNullOrEmpty(gmxObj.ParentName) && objLookup.TryGetValue(gmxObj.ParentName, out parent)) {
							obj.parentObjectView = parent.view;
						}
						GMSprite_Controller mask = null;
						if(!string.IsNullOrEmpty(gmxObj.MaskName) && sprLookup.TryGetValue(gmxObj.MaskName, out mask)) {
							obj.maskSpriteView = mask.view;
						}
					}
					//also events with a collision object
					foreach(GMEvent_Controller evt in obj.eventList) {
						if(evt.eventtype == GMEvent._EV_COLLISION) {
							string collisionObjectName;
							GMObject_Controller collisionObjectCtrl;
							// The collision event type is the only one that carries a collision object name
							// in GMXEvent.EventLookup. If that name matches no known object,
							// collisionObjectView stays as it was.
							if(GMXEvent.EventLookup.TryGetValue(evt, out collisionObjectName) && objLookup.TryGetValue(collisionObjectName, out collisionObjectCtrl)) {
								evt.collisionObjectView = collisionObjectCtrl.view;
							}
						}
					}
				}
			}

			IList<GMRoom_Controller> room_list = m_patchData.RoomList;
			IList<GMXResource> gmxRooms = GetResourceList(eResourceType.eRoom);

			//Can assume GMObject_Controller objects are now linked...
			//quick patch for room/instance references
			if(room_list != null) { 
				foreach(GMRoom_Controller room in room_list) {
					//room content store instance<->objcontroller pairs, these need sorting out
					Dictionary<int, List<GMRInstance_Controller>> defunctInstanceGroups = new Dictionary<int, List<GMRInstance_Controller>>();
					GMRInstanceLayer_Controller importedLayer = null;

					GMXRoom gmxRoom = gmxRooms.FirstOrDefault(x => x.Name == room.name) as GMXRoom;

					if(room.layers != null) {
						foreach (GMRLayer_Controller layer in room.layers)
						{
							// Without a matching GMXRoom there are no reference tables, so none of
							// the layers in this room are patched.
							if(gmxRoom == null)
							{
								continue;
							}
							if (layer is GMRInstanceLayer_Controller instanceLayer && instanceLayer.instances != null)
							{
								if (instanceLayer.name == "Compatibility_Instances")
								{
									importedLayer = instanceLayer;
								}
								foreach (GMRInstance_Controller inst in instanceLayer.instances)
								{
									string objectname;
									GMObject_Controller objectCtrl;
									// Instances that have no recorded object name, or whose object
									// is not in objLookup, get no objectView and are left out of
									// the depth groups, so they never move into a new layer.
									if (gmxRoom.InstanceObjectRefs.TryGetValue(inst, out objectname)
										&& objLookup.TryGetValue(objectname, out objectCtrl))
									{
										inst.objectView = objectCtrl.view;
										// Now find that object's depth for defunct layer processing
										GMXObject objectRes = gmxObjects.FirstOrDefault(x => x.Name == objectname) as GMXObject;
										// An object that has no GMXObject resource is grouped at
										// depth 0. Each distinct depth later gets its own
										// compatibility layer.
										int depth = objectRes != null ? objectRes.ImportedDepth : 0;
										if (!defunctInstanceGroups.ContainsKey(depth))
										{
											defunctInstanceGroups[depth] = new List<GMRInstance_Controller>();
										}
										defunctInstanceGroups[depth].Add(inst);
									}
								}
							}
							else
							{
								if (gmxRoom != null)
								{
									// are GMRBackgroundLayer_Controller references
									if (layer is GMRBackgroundLayer_Controller backgroundLayer)
									{
										string backgroundName = "";
										GMSprite_Controller spriteCtrl;
										if (gmxRoom.BackgroundRefs.TryGetValue(backgroundLayer, out backgroundName)
											&& sprLookup.TryGetValue(backgroundName, out spriteCtrl))
										{
											backgroundLayer.spriteView = spriteCtrl.view;
										}
									}
									// also asset layers and their graphics have similiar references
									else if (layer is GMRAssetLayer_Controller assetLayer && assetLayer.assets != null)
									{
										foreach (GMRGraphic_Controller graphic in assetLayer.assets.OfType<GMRGraphic_Controller>())
										{
											string spriteName = "";
											if (gmxRoom.GraphicRefs.TryGetValue(graphic, out spriteName))
											{
												GMSprite_Controller spr = spr_list.FirstOrDefault(x => x.name == spriteName);
												if (spr != null)
												{
													graphic.sprView = spr.view;
												}
											}
										}
									}
								}
							}
						}
					}

					// This reads room.layers only when the null check above was true.
					// firstScriptableLayer keeps its value of 0 when every layer is a background
					// layer or there are no layers.
					int layerCount = room.layers != null ? room.layers.Count : 0;
					int firstScriptableLayer = 0;
					for (int i = 0; i < layerCount; i++){
						if (room.layers[i] is GMRBackgroundLayer_Controller){
							continue;
						}
						firstScriptableLayer = i;
						break;
					}

					if (defunctInstanceGroups.Count > 0)
					{
						// Save a copy since we're going to modify the order and insert additional ids
						List<Guid> instanceCreationOrderIDs = room.instanceCreationOrderIDs;

						// We have instances that are in defunct layers in this room
						// For every depth we're going to create a new layer
						// The imported layer is removed beforehand

						// Remove our imported layer
						// reason: layer will be deleted either way, and we need to add other layers
						List<GMRLayer_Controller> roomLayers = room.layers;
						// Remove runs only when some instance in this room matched an object, so
						// it is skipped in a room with no matches. importedLayer may still be null
						// here, and Remove(null) then removes nothing, yet layerCount is lowered
						// anyway.
						roomLayers.Remove(importedLayer);
						room.layers = roomLayers;
						layerCount--;

						//Sort keys, and make sure we add the layers to the roomview in highest depth (lowest draw priority) first
						List<int> depthKeys = defunctInstanceGroups.Keys.ToList();
						// Sort then Reverse gives descending depth. For keys {0, 100, -50} the
						// layers are made in the order 100, 0, -50.
						depthKeys.Sort();
						depthKeys.Reverse();
						//layers are inserted in depth order...
						foreach (int key in depthKeys)
						{
							GMRInstanceLayer_Model newLayer = IDE.ModelManager.CreateObject<GMRInstanceLayer_Model>("GMRInstanceLayer", room.view);
							newLayer.name = "Compatibility_Instances_Depth_" + key.ToString();
							newLayer.controller.instances = defunctInstanceGroups[key];
							// Depth occurs in two places. Depth is the layer depth - gotta create unique depth for auto-compatibility layers
							newLayer.depth = key;
							// userdefined looks at instance creation order for accuracy
							newLayer.userdefined_depth = true;

							//find appropriate destination. have to account for gametype (_gm81: can be BG, >=_gm2: Asset layers), last iteration processed this inserted layer aswell!
							int destination = layerCount;

							// The scan starts past the leading background layers and stops at the
							// first layer whose depth is at least the key. A new layer therefore
							// lands before deeper layers and behind shallower ones. If nothing
							// qualifies, destination stays at layerCount and the layer is
							// appended.
							for (int insertloc = firstScriptableLayer; insertloc < layerCount; insertloc++){
								//bg layers are not usable otherwise for gmk
								if (room.layers[insertloc] is GMRBackgroundLayer_Controller){
									destination = insertloc;
									break;
								}
								if (room.layers[insertloc].depth < key){
									continue;
								}
								//layers created with one first req the current one to be added
								destination = insertloc;
								//asset layers have to come after the instance layer, so it doesn't break (or simply doesn't spawn) on event frame actions
								if(room.layers[insertloc].depth > key || !(room.layers[insertloc] is GMRAssetLayer_Controller)){
									break;
								}
								destination = insertloc + 1;
								break;
							}
							List<GMRLayer_Controller> roomlaycontroller = room.layers;
							roomlaycontroller.Insert(destination, newLayer.controller);
							room.layers = roomlaycontroller;
							// layerCount has to include the layer just inserted. Otherwise the
							// next, lower-depth key would never scan past it.
							layerCount++; //keep destination order at depth. else the imports get placed after the "imported layer"
						}

						//keep old creation order
						room.instanceCreationOrderIDs = instanceCreationOrderIDs;
						room.UpdateInstanceCreationOrder();
					}

					//quick fix for views
					if (room.views != null && gmxRoom != null)
					{
						// Views are paired with ViewObjectRefs by index. Extra entries on either
						// side are ignored.
						int minViews = Math.Min(gmxRoom.ViewObjectRefs.Count, room.views.Count);
						for (int i = 0; i < minViews; ++i)
						{
							GMObject_Controller obj;
							if (objLookup.TryGetValue(gmxRoom.ViewObjectRefs[i], out obj))
							{
								room.views[i].objView = obj.view;
							}
						}
					}
				}
			}

			//sound processing
			if (snd_list != null) {
				//only the first group is required in order to ensure a reference is made (just in case, else the json spits out a faulty shache)
				GMAudioGroup_Controller defaultAudioGroup = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>(null)[0].audio_options.audioGroups.First();
				foreach (var sound in snd_list)
				{
					// The indexer throws if a sound was never recorded in SoundGroupIndexLookup.
					// The lookup is set to null below, so this loop can only run once per read.
					int index = GMXSound.SoundGroupIndexLookup[sound];
					if (PatchData.AudioGroupLookup.TryGetValue(index, out GMAudioGroup_Controller group))
					{
						sound.audioGroupGuid = group.id;
					}
					else
					{
						WriteLocalisedConversionLog("ConversionLog_MissingAudioGroup", new string[] {sound.name}
						);
						sound.audioGroupGuid = defaultAudioGroup.id;
					}
				}
				//reset out of paranoia
				GMXSound.SoundGroupIndexLookup = null;
			}
			
			// This runs even when room_list is null.
			GMRoomHelper.ImportComplete_CheckRoomLayerDepths(room_list);
		}

		bool ReadGMX(string _xml) {
			XmlDocument doc = new XmlDocument();
			// Setting XmlResolver to null stops the document from fetching external DTDs or
			// entities.
			doc.XmlResolver = null;		//disable DTD processing. this is supposed to be the default in .NET 4.5.2 (currently lowest supported version). but uh. no
			try {
				//reset temporary lookup tables and lists
				GMXMacros.Reset();
				GMXSound.Reset();

				doc.LoadXml(_xml);	//load() tries to access DTD, work around is to call loadxml(data)
									//https://learn.microsoft.com/en-US/dotnet/standard/data/xml/xmldocument-events-and-load-validate-methods#dtd-considerations
				ReadFromXML(doc);
				
				m_ResourceFileCount = 0;
				for(int i=0; i<m_ResourceLists.Count; i++) {
					foreach(GMXResource res in m_ResourceLists[i]) {
						if(res.ResourceFileName != null) {
							++m_ResourceFileCount;
						}
					}
				}
				m_FileLoadCount = 0;
				m_FileErrorCount = 0;

				// The count controls how loading ends. With no resource files, LoadComplete is
				// called right away, because LoadAllResourceFiles would have nothing to report on.
				if(m_ResourceFileCount > 0) {
					LoadAllResourceFiles();
				} else {
					LoadComplete(true);
				}
			} catch (XmlException e) {
				Log.WriteLine(eLog.Critical, "Failed to open GMX project - invalid XML. Exception: " + e);
				LoadComplete(false);
				return false;
			}
			return true;
		}

		void ReadFromXML(XmlDocument _doc) {
			XmlNodeList nodeList = _doc.SelectNodes( "/assets/*" );

			//cache a list of all object names (these are used in QuickGMS)
			List<string> objectNames = new List<string>();
			if (_doc.SelectSingleNode("/assets/objects") != null)
			{
				// ".//object" searches from the document root, not just under /assets/objects, so
				// any object element in the document is counted.
				XmlNodeList objectNameNodes = _doc.SelectNodes(".//object");
				foreach (XmlNode obj in objectNameNodes)
				{
					objectNames.Add(FileAPIPath.GetFileNameWithoutExtension(obj.InnerText));
				}
			}
			ObjectNames = objectNames;

			//cache a list of all script names (these are used in QuickGMS)
			List<string> scriptNames = new List<string>();
			if (_doc.SelectSingleNode("/assets/scripts") != null)
			{
				XmlNodeList scriptNameNodes = _doc.SelectNodes(".//script");
				foreach (XmlNode scr in scriptNameNodes)
				{
					scriptNames.Add(FileAPIPath.GetFileNameWithoutExtension(scr.InnerText));
				}
			}
			ScriptNames = scriptNames;

			foreach (XmlNode node in nodeList) {
				switch(node.Name) {
					case "Configs":			ReadConfigs(node);			break;
					case "help":			ReadHelp(node);				break;
					case "NewExtensions":   ReadResourceList<GMXExtension>(node, "Extensions", "extension", "extensions", eResourceType.eExtension, (res, resNode) => ReadResourceNode(res, resNode));				break;
					case "sounds":          ReadResourceList<GMXSound>(node, "Sounds", "sound", "sounds", eResourceType.eSound, (res, resNode) => ReadResourceNode(res, resNode));				break;
					case "sprites":         ReadResourceList<GMXSprite>(node, "Sprites", "sprite", "sprites", eResourceType.eSprite, (res, resNode) => ReadResourceNode(res, resNode));				break;
					case "backgrounds":     ReadResourceList<GMXBackground>(node, "Backgrounds", "background", "backgrounds", eResourceType.eBackground, (res, resNode) => ReadResourceNode(res, resNode));			    break;
					case "paths":           ReadResourceList<GMXPath>(node, "Paths", "path", "paths", eResourceType.ePath, (res, resNode) => ReadResourceNode(res, resNode));				break;
					case "scripts":         ReadResourceList<GMXScript>(node, "Scripts", "script", "scripts", eResourceType.eScript, (res, resNode) => ReadScriptNode(res, resNode));				break;
					case "shaders":         ReadResourceList<GMXShader>(node, "Shaders", "shader", "shaders", eResourceType.eShader, (res, resNode) => ReadShaderNode(res, resNode));				break;
					case "fonts":           ReadResourceList<GMXFont>(node, "Fonts", "font", "fonts", eResourceType.eFont, (res, resNode) => ReadResourceNode(res, resNode));				break;
					case "timelines":       ReadResourceList<GMXTimeline>(node, "Time Lines", "timeline", "timelines", eResourceType.eTimeline, (res, resNode) => ReadResourceNode(res, resNode));				break;

					case "objects":         ReadResourceList<GMXObject>(node, "Objects", "object", "objects", eResourceType.eObject, (res, resNode) => ReadResourceNode(res, resNode));				break;
					case "rooms":			ReadResourceList<GMXRoom>(node, "Rooms", "room", "rooms", eResourceType.eRoom, (res, resNode) => ReadResourceNode(res, resNode));				break;
					case "constants": ReadConstants(node); break;
					case "datafiles": ReadResourceList<GMXDataFile>(node, "Included Files", "datafile", "datafiles", eResourceType.eDataFile, (res, resNode) => ReadDataFileNode(res, resNode)); break;
					case "audiogroups": ReadAudioGroups(node); break;

					case "options":		   //ignored - automatically created by project system									
					case "TutorialState":  //ignored - deprecated legacy node
					case "triggers":	   //ignored - unsupported by YYP
					case "resourceTree":	//ignored - handled per resourcetype
						break;

					default:				GMXHelper.LogUnknownNode(nameof(GMXFile), node);			break;
				}
			}

		}

		void ReadConfigs(XmlNode _node) {
			IList<GMXResource> resList = GetResourceList(eResourceType.eConfig);
			XmlNodeList cfgNodes = _node.SelectNodes("Config");
			foreach (XmlNode temp in cfgNodes) {
				string cfgname = temp.InnerText;
				string trimmedname = FileAPIPath.GetFileNameWithoutExtension(cfgname);

				GMXConfig cfg = new GMXConfig();
				cfg.ResourceFileName = cfgname;
				cfg.Name = trimmedname;
				resList.Add(cfg);
				// Every config except "default" is registered as a child of "default". The
				// comparison ignores case.
				if (!trimmedname.ToLower().Equals("default".ToLower()))
				{
					ConfigTree.AddConfig(trimmedname, "default");
				}
			}
		}

		void ReadConstants(XmlNode _node) {
			GMXTree.Node constNode = new GMXTree.Node("Macros");
			m_Tree.RootNode.AddChild(constNode);
			GMXMacros.ReadFromXmlNode(_node, "Default", this);
		}

		void ReadAudioGroups(XmlNode _node)
		{
			// The group index is the element's position in the list, starting at 0. Sounds find
			// their group through this same index in PatchData.AudioGroupLookup.
			int index = 0;
			IList<GMXResource> resList = GetResourceList(eResourceType.eAudioGroup);
			XmlNodeList audioNodes = _node.SelectNodes("audiogroup");
			foreach (XmlNode temp in audioNodes)
			{
				var group = new GMXAudioGroup(index);
				group.ReadFromXmlNode(temp);
				PatchData.AudioGroupLookup[index] = group.MvcAudioGroup;
				resList.Add(group);
				index++;
			}
		}

		void ReadResourceList<T>(XmlNode _node, string _treeRootName, string _nodeName, string _folderName, eResourceType eType, NodeReader _readDel) where T:GMXResource, new() {
			// FolderStack has to hold the type folder before ReadXmlList runs, because new
			// resources take the top of the stack as their tree path.
			FolderStack.Push(_folderName);
			ResTypeInfo info = new ResTypeInfo(_nodeName, _folderName, GetResourceList(eType));
			GMXTree.Node listNode = new GMXTree.Node(_treeRootName);
			m_Tree.RootNode.AddChild(listNode);
			ReadXmlList<T>(_node, listNode, info, _readDel);
			FolderStack.Pop();
		}

		void ReadResourceNode(GMXResource res, XmlNode _node) {
			string path = FileSystem.PlatformSafePath(_node.InnerText);
			res.ResourceFileName = path;
			res.Name = FileAPIPath.GetFileName(path);
		}

		void ReadScriptNode(GMXResource res, XmlNode _node) {
			string path = FileSystem.PlatformSafePath(_node.InnerText); //remove .gml extension for the resource name
			// Dropping the extension here makes both the file name and the resource name come
			// without the ".gml".
			path = FileAPIPath.ChangeExtension(path, null);
			res.ResourceFileName = path;
			res.Name = FileAPIPath.GetFileName(path);
		}

		void ReadShaderNode(GMXResource res, XmlNode _node) {
			GMXShader shader = (GMXShader)res;
			string path = FileSystem.PlatformSafePath(_node.InnerText);
			path = FileAPIPath.ChangeExtension(path, null);
			string name = FileAPIPath.GetFileNameWithoutExtension(path);
			// If the node has no type attribute, the shader defaults to "GLSLES".
			string type = "GLSLES"; //default value commonly used
			if (_node.Attributes["type"] != null) {
				type = _node.Attributes["type"].Value;
			}
			shader.ShaderType = type;
			shader.ResourceFileName = path;
			shader.Name = name;
		}

		void ReadDataFileNode(GMXResource res, XmlNode _node)
		{
			((GMXDataFile)res).ReadFromXmlNode(_node, this);
		}

		void ReadHelp(XmlNode _node) {
			GMXNotes help = new GMXNotes();
			help.Name = "Help";
			help.ReadFromXmlNode(_node, this);
			GMXResource r = help;
			GetResourceList(eResourceType.eHelp).Add(r);
		}

		void ReadXmlList<T>(XmlNode _node, GMXTree.Node _parent, ResTypeInfo _info, NodeReader _readDel) where T:GMXResource, new() {
			foreach(XmlNode node in _node.ChildNodes) {
				if(node.Name == _info.FolderName) {
					// A folder element without a "name" attribute throws here. Child elements that
					// match neither name are skipped.
					string folderName = node.Attributes["name"].Value;
					string currentFolder = FolderStack.Peek();
					// Nested folders build up paths, for example "sprites" then
					// "sprites\\enemies".
					FolderStack.Push(Path.Combine(currentFolder, folderName));

					GMXTree.Node n = new GMXTree.Node(FolderStack.Peek());
					_parent.AddChild(n);

					ReadXmlList<T>(node, n, _info, _readDel);

					FolderStack.Pop();
				} else if(node.Name == _info.NodeName) {
					GMXResource res = new T();
					res.ResourceTreePath = FolderStack.Peek();
					_readDel(res, node);

					GMXTree.Node n = new GMXTree.Node(res);
					_parent.AddChild(n);

					_info.ResList.Add(res);
				}
			}
		}

		/// <summary>
		/// Helper function to import a set sorted by their pathname but only sharing the same parent folder (used for extensions)
		/// </summary>
		public void ImportExtensionResources(List<string> _resList, string _assetsPath)
		{
			//details
			ExtensionImport = true;
			m_GMXPath = _assetsPath;
			ProjectBase = DefaultMacros.ProjectDir;

			//reset data to start fresh and fill script and object names with those existing in the project
			m_patchData = new PatchData();

			ObjectNames = new List<string>();
			ScriptNames = new List<string>();

			//get scripts and log in pathstrings
			foreach (string pathstorage in _resList)
			{
				AddExtensionResource(pathstorage);
			}
			
			// The name lists are rebuilt only from the resources added by this import.
			foreach (var script in m_ResourceLists[(int)eResourceType.eScript])
			{
				ScriptNames.Add(script.Name);
			}
			
			foreach (var obj in m_ResourceLists[(int)eResourceType.eObject])
			{
				ObjectNames.Add(obj.Name);
			}

			//get number of filenames to check
			m_ResourceFileCount = 0;
			for (int i = 0; i < m_ResourceLists.Count; i++)
			{
				foreach (GMXResource res in m_ResourceLists[i])
				{
					if (res.ResourceFileName != null)
					{
						++m_ResourceFileCount;
					}
				}
			}
			m_FileLoadCount = 0;
			m_FileErrorCount = 0;

			//so unpatched resources are immediately assigned to the enw tree node
			ResourceManager.OnAdd.DoEveryTime(new NewResourceDelegate(m_patchData.OnResourceAdded));
			if (m_ResourceFileCount > 0)
			{
				LoadAllResourceFiles();
			}
			else
			{
				LoadComplete(true);
			}
		}
		
		/// <summary>
		/// Replacement for the xml based load an add
		/// </summary>
		private void AddExtensionResource(string _pathString)
		{
			// The path splits on backslashes only. The first part picks the type and the last part
			// is the file. A path with a single part is ignored.
			string[] splitpath = _pathString.Split('\\');
			if (splitpath.Length > 1)
			{
				string typename = splitpath[0];
				string filename = splitpath[^1];
				
				GMXResource resourcePointer = null;
				eResourceType resourceType = eResourceType.eNumTypes;

				switch (typename.ToLower())
				{
					case "sounds": resourcePointer = new GMXSound(); resourceType = eResourceType.eSound; break;
					case "sprites": resourcePointer = new GMXSprite(); resourceType = eResourceType.eSprite; break;
					case "backgrounds": resourcePointer = new GMXBackground(); resourceType = eResourceType.eBackground; break;
					case "paths": resourcePointer = new GMXPath(); resourceType = eResourceType.ePath; break;
					// Scripts lose their extension, so the name and file match the form
					// ReadScriptNode produces.
					case "scripts": resourcePointer = new GMXScript(); resourceType = eResourceType.eScript; filename = FileAPIPath.GetFileNameWithoutExtension(filename); break;
					case "shaders": resourcePointer = new GMXShader(); resourceType = eResourceType.eShader; break;
					case "fonts": resourcePointer = new GMXFont(); resourceType = eResourceType.eFont; break;
					case "timelines":
					case "time lines": resourcePointer = new GMXTimeline(); resourceType = eResourceType.eTimeline; break;
					case "objects": resourcePointer = new GMXObject(); resourceType = eResourceType.eObject; break;
					case "rooms": resourcePointer = new GMXRoom(); resourceType = eResourceType.eRoom; break;
					case "datafiles": 
					case "included files": resourcePointer = new GMXDataFile(); resourceType = eResourceType.eDataFile; break;
					
					case "audiogroups":
					case "constants":
						//nothing planned
						break;
					// Unknown types are logged and skipped. resourceType stays at eNumTypes, but
					// it is never used because resourcePointer is still null.
					default: Log.WriteLine(eLog.Default, "unknown resource typename:{0}", typename);
						break;
				}

				if (resourcePointer != null)
				{
					resourcePointer.ResourceFileName = FileAPIPath.Combine(typename, filename);
					resourcePointer.Name = filename;
					// Legacy folder names that contain spaces are mapped to their single-word
					// forms for the tree path.
					string idpath = typename.ToLower();
					if (idpath == "time lines")
					{
						idpath = "timelines";
					} else if (idpath == "included files")
					{
						idpath = "datafiles";
					}
					//add the other part paths - yoyp stores folder names but not the base folders. ide does, when importing
					for (int insertfolder = 1; insertfolder < splitpath.Length - 1; insertfolder++)
					{
						idpath += "\\" + splitpath[insertfolder];
					}
					resourcePointer.ResourceTreePath = idpath;
					//add
					if (resourceType == eResourceType.eDataFile)
					{
						(resourcePointer as GMXDataFile).ReadFromXmlNode(null, this);
					}
					else
					{
						m_ResourceLists[(int)resourceType].Add(resourcePointer);
					}
				}
			}
		}
	}
}
