using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.GMLParserLibrary;

using SolbeTec.FileAPI;
using SolbeTec.GMLParserLibrary.GMLLexer;
using SolbeTec.TextEditor;

namespace SolbeTec.Resources
{

	public static class ProjectConversion
	{
		/// <summary>
		/// Set only when the Saving state completes. The callback relies on it to decide between
		/// passing the project and passing null.
		/// </summary>
		static bool mIsSuccess = false;
		#region states
		/// <summary>
		/// Guards against re-entry: while true, Begin returns without doing anything. It is cleared
		/// at the end of Update, whether the run succeeded or failed.
		/// </summary>
		public static bool isConverting { get; private set; } = false;
		static GMProject mProject;
		static bool mIsPackageConversion = false;
		enum State
		{
			Begin,
			Resources,
			FixFolders,
			FixParents,
			PostDeserialise,
			Saving,
			End

		}

		enum eCopyState
		{
			JSDocComments,
			InsertFunctionProlog,
			Body,
			InsertFunctionEpilog
		}
		#endregion
		#region Conversion
		static State CurrentState = State.Begin;
		//maps every new resource to their old confignames/guid pairing for later conversion into folders
		//becuase we create them out of order we need to track as their parents are created. This allows us to convert the old folder directory layout into the new one.
		//Entries share a guid with the orignal models
		static Dictionary<Guid, ResourceBase> ResourceLinks = new Dictionary<Guid, ResourceBase>();
		//Maps every new resource to the new parent resource.
		static Dictionary<ResourceBase, ResourceBase> ParentLinks = new Dictionary<ResourceBase, ResourceBase>();
		//need to eventually know the object that this is an event of. but we can't have a reference to ourself at object creation.
		static List<ResourceBase> SelfCollisionEvents = new List<ResourceBase>();
		//stores all resources that are being created up that have not finished creating. used for recursion.
		static Stack<Guid2Resource> InProgress = new Stack<Guid2Resource>();
		//stores all resources in an ordered linear sequence. Is necessary for ensuring name validity.
		static List<Guid> OrderedResources = new List<Guid>();
		/// <summary>
		/// Filled by ParentResource with increasing numbers in tree order, and read by
		/// ResourceOrderSort when the project order is built.
		/// </summary>
		static Dictionary<ResourceBase, int> ResourceOrderMap = new Dictionary<ResourceBase, int>();
		//tracks sprites with swf data. important for setting correct image origin offsets. must be done after all resources are loaded.
		static List<GMSprite> SWFAndSpineSprites = new List<GMSprite>();

		/// <summary>
		/// Maps old config-delta property names to their new names, by resource type. Types that
		/// are not listed use an empty map.
		/// </summary>
		static Dictionary<Type, Dictionary<string, string>> PropertyRemaps = new Dictionary<Type, Dictionary<string, string>>()
		{
			{ typeof(GMSound), new Dictionary<string, string> { { "audioGroupGuid", "audioGroupId" } } },
			{ typeof(GMTextureGroup), new Dictionary<string, string> { { "scaled", "isScaled" } } }
		};

		static Dictionary<string, string> GetPropertyRemaps(Type _type)
		{
			if (!PropertyRemaps.TryGetValue(_type, out var value))
				value = new Dictionary<string, string>();
			return value;
		}

		/// <summary>
		/// Walks the old tree depth-first and records leaves and rooms in display order. Folders
		/// themselves are never recorded, since they are rebuilt separately. A guid with no model
		/// is skipped silently.
		/// </summary>
		static void FlattenResources(Guid _id)
		{
			ModelBase model = IDE.ms_ModelManager.FindObject<ModelBase>(_id);
			if (model == null)
				return;

			MVCFormat.GMFolder_Controller folder = model.controller as MVCFormat.GMFolder_Controller;
			MVCFormat.GMRoom_Controller room = model.controller as MVCFormat.GMRoom_Controller;
			if (folder != null)
			{
				foreach (var child in folder.children)
				{
					FlattenResources(child);
				}
			}
			//rooms own a folder whose contents follow the room
			else if (room != null)
			{
				// A room's contents sit in a folder named after the room id with the suffix
				// "-room". That folder is flattened straight after the room so its contents follow
				// the room in the order.
				MVCFormat.GMFolder_Controller roomFolder = ResourceManager.RetrieveResourceByName(room.id.ToString() + "-room") as MVCFormat.GMFolder_Controller;

				OrderedResources.Add(_id);
				if (roomFolder != null)
					FlattenResources(roomFolder.id);
			}
			else
			{
				OrderedResources.Add(_id);
			}
		}

		public delegate void ConversionCallback(GMProject _project, bool _wasSuccessful);
		//should only ever be called through command, but its been left public for web API access
		public static void Begin(string _savePath, bool _openProject = true, bool _packageConversion = false, ConversionCallback _cb = null)
		{
			//Only one conversion should be handled at once.
			if (isConverting)
				return;	
			isConverting = true;

			//important to preserve ordering. Since the use of nameValidators is necessary and we reuse resource names from the old format, the ordering is important for name resolution.
			MVCFormat.GMFolder_Controller defaultFolder = ResourceManager.GetRootFolderByViewName("Default");
			if (defaultFolder != null)
				FlattenResources(defaultFolder.id);
			//if we have a project without a resource root folder it won't be serialised, but we still need to add its contents for the global name validator
			//we only need to do this in cases where there are conversions of versions that don't have a root
			if (OrderedResources.Count == 0)
				OrderedResources = ResourceManager.ProjectController.resources.Keys.ToList();

			//create new gmproject and configure
			mProject = new GMProject();
			mProject.name = FileAPIPath.GetFileNameWithoutExtension(_savePath);

			//We need to inform the GMProject instance the path to it before we set any resources in it. Ideally this wouldn't be necessary
			//would be resolved if we added bounded path awareness to resources and made the serialisation context known to the resource
			//currently constructor and serialiasing methods are disconnected
			mProject.SerialiserSetpathToYYP(_savePath);

			// Drag-and-drop projects keep visual scripting as the default script type. Every other
			// project defaults to GML.
			mProject.defaultScriptType = ResourceManager.ProjectController.IsDnDProject ?
						eDefaultScriptType.DragAndDrop : eDefaultScriptType.GML;
			//clone over any options files already found at the save path
			foreach (var session in GMProject.GetVerifiedOptionsRelPaths(_savePath, null))
			{
				var newOptionsFile = GMOptionsBase.CreateFromFile(_savePath, session);

				if (newOptionsFile != null)
				{
					mProject.AddResourceToStorage(newOptionsFile, true, true);
				}
				else
				{
					Log.WriteLine(eLog.Userlevel, "Failed to load options file '" + session + "'.");
				}
			}

			//create configs before we have loaded resources
			CreateConfigs(mProject, ResourceManager.ProjectModel);
			
			mIsPackageConversion = _packageConversion;
			//we always create new options, unless we are packaging from an old project (in which case we need to upgrade minimally)
			if (mIsPackageConversion) {
				var optionsTypes = SerialiseInfo.MetaData().Where(_meta => _meta.type.IsSubclassOf(typeof(GMOptionsBase)));
				foreach (var optionsType in optionsTypes) {
					GMOptionsBase newOptions = Core.Utils.EvdaRenActivator.CreateInstance(optionsType.type) as GMOptionsBase;
					mProject.AddResourceToStorage(newOptions, false, true);
				}
			}


			ProjectInfo.AddProject(mProject);


			CurrentState = State.Begin;
			// Converting stays true for the whole run. It is lowered only in PostDeserialise and
			// Saving, so post-load work elsewhere sees a conversion in progress.
			ProjectInfo.Converting = true;	
			Update(_openProject, _cb);
		}

		/// <summary>
		/// Runs the whole conversion synchronously as a state machine: Begin, Resources,
		/// FixFolders, FixParents, PostDeserialise, Saving, End. Any exception jumps straight to
		/// the failure path, and the callback then receives a null project.
		/// </summary>
		static void Update(bool _openProject, ConversionCallback _cb)
		{
			try {
				while (State.End != CurrentState)
				{
					switch (CurrentState)
					{
						case State.Begin:
							CurrentState = State.Resources;
							break;

						case State.Resources:
							//create options first. Currently stored as resources.
							if (!mIsPackageConversion) {
								foreach (var optionsController in ResourceManager.RetrieveResourceListByType<GMOptionsBase_Controller>()) {
									var options = ConvertResource(optionsController.id, mProject);
									// A resource that converts but cannot be added to the project
									// is not linked. Its InProgress entry is still on the stack in
									// that case, because AddLink does the pop.
									if (options != null && ProjectManager.AddResourceToProject(mProject, options)) {
										AddLink(options, optionsController.id);
										SetupResourceConfigs(options, optionsController.id, GetPropertyRemaps(options.GetType()));
									}
								}
							}

							//create all resources
							var allResources = OrderedResources.Distinct();
							var allCount = allResources.Count();

							// A single action collects every file copy made while resources are
							// created, and is ended once after the loop. Conversions triggered
							// before this point through options would find globalAction unset.
							globalAction = new SourceControlAction("ProjectConversion : CopyFiles");
							foreach (var resource in allResources)
							{
								var res = ConvertResource(resource, mProject);
								if (res != null)
								{
									//just because the resource creation worked, doesn't mean the resource is actually added to a project. hierarchy could be wrong etc
									if (ProjectManager.AddResourceToProject(mProject, res))
									{
										AddLink(res, resource);
										SetupResourceConfigs(res, resource, GetPropertyRemaps(res.GetType()));
									}
									else
										ProjectManager.RemoveResourceFromProject(res);
								}
							}
							globalAction.End(true);
							CurrentState = State.FixFolders;
							break;
						case State.FixFolders:
							//root is a special group, which causes the jsons to get mangled if it is not ignored. also it may not exist, so we need to select multiple folders
							List<MVCFormat.GMFolder_Controller> allFolders = ResourceManager.RetrieveResourceListByType<MVCFormat.GMFolder_Controller>();

							//none of the new folders have any name constraints so we need to ensure we get an appropriate name from the localisation file to replace
							//the mangled quack away name.  technically this is optional but it is very useful to have 'Sprites' instead of '$a2352SFASDFIJNBVC'
							var validator = (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator;
							(SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = null;

							foreach (var folder in allFolders)
							{
								//filter type root is how old format identified project root. Only its children are renamed.
								if (folder.filterType != "root")
									continue;

								foreach (Guid child in folder.children)
								{
									MVCFormat.GMFolder_Model model = ResourceManager.RetrieveResource(child) as MVCFormat.GMFolder_Model;
                                    // ParentResource here also builds the whole new tree under the
                                    // project. It reparents each child recursively and records the
                                    // order map, so it returns the folder that is renamed below.
                                    ResourceBase parent = ParentResource(child, mProject, mProject);
									if (parent != null)
									{
										string name = "";
										// A filter type with no entry leaves the name empty, and
										// the folder keeps the name it was given when it was
										// parented.
										switch (model.filterType)
										{
											case "GMScript":
												name = "ResourceTree_Scripts";
												break;
											case "GMSound":
												name = "ResourceTree_Sounds";
												break;
											case "GMTileSet":
												name = "ResourceTree_Tilesets";
												break;
											case "GMSprite":
												name = "ResourceTree_Sprites";
												break;
											case "GMObject":
												name = "ResourceTree_Objects";
												break;
											case "GMRoom":
												name = "ResourceTree_Rooms";
												break;
											case "GMShader":
												name = "ResourceTree_Shaders";
												break;
											case "GMExtension":
												name = "ResourceTree_Extensions";
												break;
											case "GMPath":
												name = "ResourceTree_Paths";
												break;
											case "GMFont":
												name = "ResourceTree_Fonts";
												break;
											case "GMTimeline":
												name = "ResourceTree_Timelines";
												break;
											case "GMNotes":
												name = "ResourceTree_Notes";
												break;
											case "GMIncludedFile":
												name = "ResourceTree_IncludedFiles";
												break;
											case "GMConfig":
												name = "ResourceTree_Configs";
												break;
											case "GMOptions":
												name = "ResourceTree_Options";
												break;
											default:
												name = "";
												break;
										}
										if (!String.IsNullOrWhiteSpace(name))
										{
											string localisedFolderName = Language.GetString(name);
											//the validator is off here, getting old verison names may exceed the punctuation limit
											parent.name = localisedFolderName;
										}

									}
								}
							}
							//restore validator
							(SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = validator;

							CurrentState = State.FixParents;

							break;

						case State.FixParents:
							//because on conversion we create resources out of order, we need to fix up their hierarchy.
							foreach (var kvp in ParentLinks)
							{
								ResourceBase child = kvp.Key;
								ResourceBase parent = kvp.Value;
								child.parent = parent;
								parent.AddReference(child);
								
							}
							//we couldn't add self references at creation.
							Parallel.ForEach(SelfCollisionEvents, (evnt, state) =>
							{
								(evnt as GMEvent).collisionObjectId = evnt.parent as GMObject;
							});

							// The project path macros are set before PostDeserialise, which may
							// expand them.
							DefaultMacros.ProjectFullFilePath = mProject.pathToYYP;
							DefaultMacros.ProjectDir = FileAPIPath.GetDirectoryName(DefaultMacros.ProjectFullFilePath);

							CurrentState = State.PostDeserialise;
							break;

						case State.PostDeserialise:
							//mark as not convert for a moment so that GMProject wil run post deserialise, open the load we will close this after
							ProjectInfo.Converting = _openProject;
							//project is a bit special, because it has to do some 'post deserialisation' stuff, which can be seriaslisation independent
							mProject.PostDeserialise(mProject);

							// SWF and Spine sprites were held back until all resources exist.
							// Their origin depends on the sequence, and that sequence may be
							// created later than the sprite.
							foreach (GMSprite sprite in SWFAndSpineSprites)
							{
								UpdateSpriteOrigin(sprite);
							}
							SWFAndSpineSprites.Clear();

							//now remove all empty folders when default folders are not in use
							if (!CoreResourcesSupport.UseDefaultFolders)
							{
								// ToList takes a snapshot, so removing folders does not change the
								// collection being looped over. Only top-level folders are
								// checked, and a folder that is emptied by this pass is not
								// revisited.
								foreach (GMFolder folder in mProject.GetResources(ContainerSorting.FoldersOnly, false).ToList())
								{
									if (!folder.GetResources(ContainerSorting.None, false).Any())
									{
										Console.WriteLine("Removing empty folder:{0}", folder.name);
										ProjectManager.RemoveResourceFromProject(folder);
									}
								}

							}
							//build the initial order of resources from the project
							//fixup for name validation on the too. it uses this to know the ordering (since default ordering is alphabetical)
							mProject.BuildResourceOrder(mProject, ResourceOrderSort);
							ResourceOrderMap.Clear();
							// The state moves to Saving before the save call. If saving throws,
							// the catch still reports failure and the loop does not repeat the
							// save.
							CurrentState = State.Saving;
							CoreResourcesSupport.SaveProject(mProject);
							break;
						case State.Saving:
							ProjectInfo.Converting = false;
							CurrentState = State.End;
							mIsSuccess = true;
							break;
					}
				}
			}
			catch (Exception e)
			{
				NorraVio.PrintException("Project Conversion Exception", e);
				isConverting = false;
				mIsSuccess = false;
				ProjectInfo.Converting = false;
			}

			// Links, stacks and the flat order are cleared after success and after failure alike,
			// so the next conversion starts from empty tables.
			ClearLinks();
			if (mIsSuccess)
			{
				if (_cb != null)
					_cb(mProject, true);
			}
			else
			{
				if (_cb != null)
					_cb(null, false);
			}

			isConverting = false;
			OrderedResources.Clear();
		}

		static IEnumerable<ResourceBase> ResourceOrderSort(IEnumerable<ResourceBase> _in)
		{
			// Resources missing from the order map get a key of 0, so they sort alongside the
			// first-parented resource. OrderBy is stable, so ties keep their incoming order.
			return _in.OrderBy(_resId =>
			{
				int? ret = null;
				ResourceOrderMap.TryGetValue(_resId, out var value);
				ret = value;
				return ret;
			}
			);
		}
		#endregion
		#region Linking System
		public static void ClearLinks()
		{
			ResourceLinks.Clear();
			ParentLinks.Clear();
			InProgress.Clear();
			SelfCollisionEvents.Clear();
		}

		/// <summary>
		/// AddLink has to be called exactly once for each non-null result of ConvertResource. Every
		/// successful branch pushes exactly one InProgress entry, and this method pops one entry. A
		/// missed or extra call leaves the stack out of step, so later self-collision checks and
		/// cycle lookups would match the wrong resource.
		/// </summary>
		public static void AddLink(ResourceBase idRef, Guid id)
		{
			if (idRef == null)
				NorraVio.BreakDebugger("should not be adding null idRefs");
			else
				ResourceLinks[id] = idRef;

			//when done, Pop off the set of elements (which should be recursively completed)
			//Even though their references may not be fulfilled yet, it needs to be fulfilled in the hierarchy tree logic pass
			var element = InProgress.Pop();
		}
		#endregion

		#region Resource Creation
		public static ResourceBase ConvertResource(Guid id, GMProject _project)
		{
			ModelBase model = IDE.ms_ModelManager.FindObject<ModelBase>(id);
			GMResource_Model resource = model as GMResource_Model;
			GMResourceInfo_Model Info = ResourceManager.GetResourceInfo(id);
			//needs special parsing.
			GMOptionsBase_Model opts = resource as GMOptionsBase_Model;
			// The path is read but not used further.
			if (Info != null)
            {
				string path = Info.resourcePath;
			}
			if (model == null)
			{
				StudioConsole.WriteLine("ConvertResource: there is no model for the following id: " + id.ToString());
				return null;
			}
			//ignore
			if (ResourceLinks.ContainsKey(id))
				return null;
			// Options models bypass the per-type switch. Their properties are copied by name
			// through reflection in ConvertOptions.
			if (opts != null)
				return ConvertOptions(opts, Info);

			//each type is converted manually
			//a benefit to this is that when versions diverge we can do complex conversions with relative ease here
			switch (model.GetType().Name)
			{
				case ("GMAnimCurve_Model"):
				{

					//per type conversion
					var curve = model as MVCFormat.GMAnimCurve_Model;
					var newCurve = new GMAnimCurve();
					InProgress.Push(new Guid2Resource(id, newCurve));

					newCurve.name = curve.resourceName();

					newCurve.function = curve.function;		
					
					// Channel names and colours come from fixed two-entry tables. A curve with
					// more than two channels throws IndexOutOfRangeException at the third.
					for (int i = 0; i < curve.channelCount; i++)
					{
						GMAnimCurveChannel channel = new GMAnimCurveChannel();
						channel.points = new ResourceList<CurvePoint>();
						channel.name = (new[] { "x", "y" })[i];
						channel.colour = (new[] { Colour.Red, Colour.Blue })[i].Value;
						//per field conversion
						foreach (var point in curve.channels[i].points)
						{
							CurvePoint newPoint = new CurvePoint(point.x, point.value);
							channel.points.Add(newPoint);
						}
						newCurve.channels.Add(channel);
					}
					return newCurve;
				}

				case "GMAudioGroup_Model":
				{
					var group = model as MVCFormat.GMAudioGroup_Model;
					var newGroup = new GMAudioGroup();
					InProgress.Push(new Guid2Resource(id, newGroup));
					newGroup.name = group.groupName;
					//per field conversion
					typeof(GMAudioGroup).GetProperty("targets").SetValue(newGroup, group.targets);
					return newGroup;
				}

				case ("GMAutoTileSet_Model"):
				{
					var tileSet = model as MVCFormat.GMAutoTileSet_Model;
					var newTileSet = new GMAutoTileSet();
					InProgress.Push(new Guid2Resource(id, newTileSet));

					newTileSet.name = tileSet.name;

					newTileSet.closed_edge = tileSet.closed_edge;

					newTileSet.tiles = tileSet.tiles;

					return newTileSet;
				}
				case "GMEvent_Model":
				{
					var evnt = model as MVCFormat.GMEvent_Model;
					var newEvent = new GMEvent();

					// An event counts as a self-collision when the entry on top of the in-progress
					// stack carries this event's own guid. Its object cannot be referenced yet, so
					// it is queued and filled in during FixParents. Peek throws on an empty stack,
					// so this branch relies on being reached while some resource is in progress.
					bool isSelfCollision = (InProgress.Peek().guid == id);

					InProgress.Push(new Guid2Resource(id, newEvent));
					if (isSelfCollision)
						SelfCollisionEvents.Add(newEvent);
					else
						newEvent.collisionObjectId = CheckAndFindReference(evnt.collisionObjectId, _project) as GMObject;
					newEvent.eventNum = evnt.enumb;
					newEvent.eventType = evnt.eventtype;
					newEvent.isDnD = evnt.IsDnD;
					return newEvent;
				}
				case "GMExtension_Model":
				{
					var extension = model as MVCFormat.GMExtension_Model;
					var newExtension = new GMExtension();

					//fill out all the fields
					InProgress.Push(new Guid2Resource(id, newExtension));
					newExtension.name = extension.resourceName();
					//per field conversion
					newExtension.androidactivityinject = extension.androidactivityinject;
					//per field conversion
					newExtension.androidclassname = extension.androidclassname;
					//per field conversion
					newExtension.androidinject = extension.androidinject;
					//per field conversion
					newExtension.androidmanifestinject = extension.androidmanifestinject;
					//per field conversion
					newExtension.androidPermissions = extension.androidPermissions.ToResourceList();
					//per field conversion
					newExtension.androidProps = extension.androidProps;
					//per field conversion
					newExtension.androidsourcedir = extension.androidsourcedir;
					//per field conversion
					newExtension.author = extension.author;
					//per field conversion
					newExtension.classname = extension.classname;
					//per field conversion
					newExtension.copyToTargets = extension.copyToTargets;
					//per field conversion
					newExtension.description = extension.description;
					//per field conversion
					newExtension.exportToGame = extension.exportToGame;
					//per field conversion
					newExtension.extensionVersion = extension.version;
					//per field conversion
					newExtension.files = new ResourceList<GMExtensionFile>();
					foreach (MVCFormat.GMExtensionFile_Model value in extension.files)
					{
						GMExtensionFile newValue = CheckAndFindReference(value.id, _project, false) as GMExtensionFile;
						// Dictionary.Add throws on a duplicate key. Each converted child may
						// appear under only one parent across the whole conversion, and a null
						// child throws as well.
						ParentLinks.Add(newValue, newExtension);
						newExtension.files.Add(newValue);
					}

					//copy the extension over
					if (FileIO.CheckFolderExists(MacroExpansion.Expand(ResourceManager.GetExtensionPath(extension.id))))
					{
						SourceControlAction action = new SourceControlAction("ProjectConversion::CopyExtensionFiles");
						string destPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newExtension.GetDirectory());
						action.CopyDirectory(MacroExpansion.Expand(ResourceManager.GetExtensionPath(extension.id)), destPath);
						action.End(true);
					}
					//per field conversion
					newExtension.gradleinject = extension.gradleinject;
					//per field conversion
					newExtension.helpfile = extension.helpfile;
					//per field conversion
					newExtension.IncludedResources = extension.IncludedResources.ToResourceList();
					//per field conversion
					newExtension.installdir = extension.installdir;
					//per field conversion
					newExtension.iosdelegatename = extension.iosdelegatename;
					//per field conversion
					newExtension.iosplistinject = extension.iosplistinject;
					//per field conversion
					newExtension.iosProps = extension.iosProps;
					//per field conversion
					newExtension.iosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
					foreach (MVCFormat.GMExtensionFrameworkEntry_Model value in extension.iosSystemFrameworkEntries)
					{
						GMExtensionFrameworkEntry newValue = CheckAndFindReference(value.id, _project, false) as GMExtensionFrameworkEntry;
						ParentLinks.Add(newValue, newExtension);
						newExtension.iosSystemFrameworkEntries.Add(newValue);
					}
					//per field conversion
					newExtension.iosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
					foreach (MVCFormat.GMExtensionFrameworkEntry_Model value in extension.iosThirdPartyFrameworkEntries)
					{
						GMExtensionFrameworkEntry newValue = CheckAndFindReference(value.id, _project, false) as GMExtensionFrameworkEntry;
						ParentLinks.Add(newValue, newExtension);
						newExtension.iosThirdPartyFrameworkEntries.Add(newValue);
					}
					//per field conversion
					newExtension.license = extension.license;
					//per field conversion
					newExtension.maccompilerflags = extension.maccompilerflags;
					//per field conversion
					newExtension.maclinkerflags = extension.maclinkerflags;
					//per field conversion
					newExtension.macsourcedir = extension.macsourcedir;
					//per field conversion
					newExtension.options = new ResourceList<GMExtensionOption>();
					newExtension.optionsFile = extension.optionsFile;
					//per field conversion
					newExtension.packageId = extension.packageID;
					//per field conversion
					newExtension.productId = extension.productID;
					//per field conversion
					newExtension.sourcedir = extension.sourcedir;
					//per field conversion
					newExtension.supportedTargets = extension.supportedTargets;
					//per field conversion
					newExtension.tvosclassname = extension.tvosclassname;
					//per field conversion
					newExtension.tvosdelegatename = extension.tvosdelegatename;
					//per field conversion
					newExtension.tvosmaccompilerflags = extension.tvosmaccompilerflags;
					//per field conversion
					newExtension.tvosmaclinkerflags = extension.tvosmaclinkerflags;
					//per field conversion
					newExtension.tvosplistinject = extension.tvosplistinject;
					//per field conversion
					newExtension.tvosProps = extension.tvosProps;
					//per field conversion
					newExtension.tvosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
					foreach (MVCFormat.GMExtensionFrameworkEntry_Model value in extension.tvosSystemFrameworkEntries)
					{
						GMExtensionFrameworkEntry newValue = CheckAndFindReference(value.id, _project, false) as GMExtensionFrameworkEntry;
						ParentLinks.Add(newValue, newExtension);
						newExtension.tvosSystemFrameworkEntries.Add(newValue);
					}
					//per field conversion
					newExtension.tvosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
					foreach (MVCFormat.GMExtensionFrameworkEntry_Model value in extension.tvosThirdPartyFrameworkEntries)
					{
						GMExtensionFrameworkEntry newValue = CheckAndFindReference(value.id, _project, false) as GMExtensionFrameworkEntry;
						ParentLinks.Add(newValue, newExtension);
						newExtension.tvosThirdPartyFrameworkEntries.Add(newValue);
					}
					return newExtension;
					}
				case "GMExtensionFrameworkEntry_Model":
				{
					var fw = model as MVCFormat.GMExtensionFrameworkEntry_Model;
					var newFw = new GMExtensionFrameworkEntry();

					//fill out all the fields
					InProgress.Push(new Guid2Resource(id, newFw));
					newFw.name = fw.frameworkName;

					//per field conversion
					newFw.weakReference = fw.weakReference;
					return newFw;
				}
				case "GMExtensionOption_Model":
				{
					var opt = model as MVCFormat.GMExtensionOption_Model;
					var newOpt = new GMExtensionOption();

					//fill out all the fields
					InProgress.Push(new Guid2Resource(id, newOpt));
					//per field conversion
					newOpt.defaultValue = opt.default_value;
					//per field conversion
					newOpt.description = opt.description;
					//per field conversion
					newOpt.displayName = opt.displayName;
					//per field conversion
					newOpt.name = opt.name;
					//per field conversion
					newOpt.value = opt.value;
					return newOpt;
				}
				case ("GMExtensionConstant_Model"):
				{
					var constant = model as MVCFormat.GMExtensionConstant_Model;
					var newConst = new GMExtensionConstant();

					InProgress.Push(new Guid2Resource(id, newConst));
					newConst.name = constant.constantName;
					newConst.hidden = constant.hidden;
					newConst.value = constant.value;
					return newConst;
				}
				case ("GMExtensionFunction_Model"):
				{
					var function = model as MVCFormat.GMExtensionFunction_Model;
					var newFunc = new GMExtensionFunction();

					InProgress.Push(new Guid2Resource(id, newFunc));

					newFunc.name = function.name;
					newFunc.argCount = function.argCount;
					newFunc.args = function.args.ToResourceList();
					newFunc.externalName = function.externalName;
					newFunc.help = function.help;
					//per field conversion
					newFunc.hidden = function.hidden;
					newFunc.kind = function.kind;
					newFunc.returnType = function.returnType;
					return newFunc;
				}
				case ("GMExtensionFile_Model"):
				{
					var file = model as MVCFormat.GMExtensionFile_Model;
					var newFile = new GMExtensionFile();

					//fill out all the fields
					InProgress.Push(new Guid2Resource(id, newFile));
					//per field conversion
					newFile.constants = new ResourceList<GMExtensionConstant>();
					foreach (MVCFormat.GMExtensionConstant_Model value in file.constants)
					{
						GMExtensionConstant newValue = CheckAndFindReference(value.id, _project, false) as GMExtensionConstant;
						ParentLinks.Add(newValue, newFile);
						newFile.constants.Add(newValue);
					}

					//per field conversion
					newFile.copyToTargets = file.copyToTargets;
					//per field conversion
					newFile.filename = file.filename;
					//per field conversion
					newFile.final = file.final;
					//per field conversion
					newFile.functions = new ResourceList<GMExtensionFunction>();
					foreach (MVCFormat.GMExtensionFunction_Model value in file.functions)
					{
						GMExtensionFunction newValue = CheckAndFindReference(value.id, _project, false) as GMExtensionFunction;
						ParentLinks.Add(newValue, newFile);
						newFile.functions.Add(newValue);
					}
					//per field conversion
					newFile.init = file.init;
					//per field conversion
					newFile.kind = file.kind;
					//per field conversion
					newFile.origname = file.origname;
					//per field conversion
					newFile.ProxyFiles = new ResourceList<GMProxyFile>();
					foreach (MVCFormat.GMProxyFile_Model value in file.ProxyFiles)
					{
						GMProxyFile newValue = CheckAndFindReference(value.id, _project, false) as GMProxyFile;
						ParentLinks.Add(newValue, newFile);
						newFile.ProxyFiles.Add(newValue);
					}
					//per field conversion
					newFile.uncompress = file.uncompress;
					return newFile;
				}
				case "GMProxyFile_Model":
				{
					var proxy = model as MVCFormat.GMProxyFile_Model;
					var newProxy = new GMProxyFile();


					InProgress.Push(new Guid2Resource(id, newProxy));

					newProxy.name = proxy.proxyName;
					//per field conversion
					newProxy.TargetMask = proxy.TargetMask;
					return newProxy;
				}
				case "GMFolder_Model":
				{
					// Folders of these filter types are not recreated here, and "root" is rebuilt
					// from the new project root. They return before any push, so no InProgress
					// entry needs popping.
					var folder = model as MVCFormat.GMFolder_Model;
					//we have changed how folders organise. so we need to recreate them
					if ("root" == folder.filterType ||
						"GMNineSlice" == folder.filterType ||
						"GMAudioEmitter" == folder.filterType ||
						"GMParticleSystem" == folder.filterType ||
						"GMAnimCurve" == folder.filterType ||
						"GMIncludedFile" == folder.filterType)
						return null;

					var newFolder = new GMFolder();

					//use localised name if we have one. the default existing name is typically a quack away name
					var folderName = folder.folderName;
					// When an old folder has a localisation key, the localised text replaces the
					// stored name, which is usually a generated placeholder.
					if (!String.IsNullOrWhiteSpace(folder.localisedFolderName))
					{
						folderName = Language.GetString(folder.localisedFolderName);
					}

					newFolder.name = folderName;
					InProgress.Push(new Guid2Resource(id, newFolder));

					return newFolder;
				}
				case ("GMFont_Model"):
				{
					var font = model as MVCFormat.GMFont_Model;
					var newFont = new GMFont();

					InProgress.Push(new Guid2Resource(id, newFont));
					newFont.name = font.resourceName();
					//per field conversion
					newFont.AntiAlias = font.AntiAlias;
					//per field conversion
					newFont.ascenderOffset = font.ascenderOffset;
					//per field conversion
					newFont.bold = font.bold;
					//per field conversion
					newFont.canGenerateBitmap = font.canGenerateBitmap;
					//per field conversion
					newFont.charset = font.charset;
					//per field conversion
					newFont.first = font.first;
					//per field conversion
					newFont.fontName = font.fontName;
					//per field conversion
					newFont.glyphOperations = font.glyphOperations;
					//per field conversion
					newFont.glyphs = new ResourceDictionary<int, Glyph>();
					if (font.glyphs != null)
						foreach (var keyValue in font.glyphs)
						{
							Glyph newValue = new Glyph();
							GMGlyph_Model value = keyValue.Value;
							//per field conversion
							newValue.character = value.character;


							//per field conversion
							newValue.h = value.h;

							//per field conversion
							newValue.offset = value.offset;

							//per field conversion
							newValue.shift = value.shift;

							//per field conversion
							newValue.w = value.w;

							//per field conversion
							newValue.x = value.x;

							//per field conversion
							newValue.y = value.y;

							//its a value and doesn't have a parent class
							newFont.glyphs.Add(keyValue.Key, newValue);
						}

					//per field conversion
					newFont.hinting = font.hinting;
					//per field conversion
					newFont.includeTTF = font.includeTTF;
					//per field conversion
					newFont.interpreter = font.interpreter;
					//per field conversion
					newFont.isImporting = font.isImporting;
					//per field conversion
					newFont.italic = font.italic;
					//per field conversion
					newFont.kerningPairs = new ResourceList<KerningPair>();
					if (font.kerningPairs != null)
						foreach (GMKerningPair_Model value in font.kerningPairs)
						{
							KerningPair newValue = new KerningPair();

							//per field conversion
							newValue.amount = value.amount;

							//per field conversion
							newValue.first = value.first;

							//per field conversion
							newValue.second = value.second;

							//its a value and doesn't have a parent class
							newFont.kerningPairs.Add(newValue);
						}

					//per field conversion
					newFont.last = font.last;
					//per field conversion
					newFont.maintainGms1Font = font.maintainGms1Font;
					//per field conversion
					newFont.pointRounding = font.pointRounding;
					//per field conversion
					newFont.ranges = new ResourceList<FontRange>();
					if (font.ranges != null)
						foreach (ipoint value in font.ranges)
						{
							FontRange newValue = new FontRange(value.x, value.y);
							newFont.ranges.Add(newValue);
						}

					//per field conversion
					newFont.regenerateBitmap = font.regenerateBitmap;
					//per field conversion
					newFont.sampleText = font.sampleText;
					//per field conversion
					newFont.size = font.size;
					//per field conversion
					newFont.styleName = font.styleName;
					//per field conversion
					newFont.textureGroupId = CheckAndFindReference(font.textureGroupId, _project, true) as GMTextureGroup;
					//per field conversion
					newFont.TTFName = font.TTFName;

					//bitmap copying
					string destpath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), "fonts", newFont.name, newFont.name + ".png");
					globalAction.CopyFile(ResourceManager.GetFontBitmapPath(font.id), destpath);
					return newFont;
					}
				case ("GMImageLayer_Model"):
				{
					var layer = model as MVCFormat.GMImageLayer_Model;
					var newLayer = new GMImageLayer();

					InProgress.Push(new Guid2Resource(id, newLayer));

					newLayer.displayName = layer.name;

					// Image layers are named after their old guid, and the user-visible name moves
					// to displayName.
					newLayer.name = layer.id.ToString();
					//per field conversion
					newLayer.blendMode = layer.blendMode;
					//per field conversion
					newLayer.isLocked = layer.isLocked;
					//per field conversion
					newLayer.opacity = layer.opacity;
					//per field conversion
					newLayer.visible = layer.visible;
					return newLayer;
				}
				case ("GMImageFolderLayer_Model"):
				{
					var layer = model as MVCFormat.GMImageFolderLayer_Model;
					var newLayer = new GMImageFolderLayer();

					InProgress.Push(new Guid2Resource(id, newLayer));
					//per field conversion
					newLayer.displayName = layer.name;

					newLayer.name = layer.id.ToString();
					//per field conversion
					newLayer.blendMode = layer.blendMode;
					//per field conversion
					newLayer.isLocked = layer.isLocked;
					//per field conversion
					newLayer.opacity = layer.opacity;
					//per field conversion
					newLayer.visible = layer.visible;

					if (layer.layers != null)
						foreach (MVCFormat.GMImageLayer_Model value in layer.layers)
						{
							GMImageLayer newValue = CheckAndFindReference(value.id, _project, false) as GMImageLayer;
							//don't set any parent info yet, this will happen when the actual layer object is created
							//with GMImageFolderLayer this is actually very important, since it is a GMModelitem we will serialise with the object,
							//but for the others the resource must exist at the point of export, because we don't serialise that way
							newLayer.layers.Add(newValue);
						}

					return newLayer;
				}
				case ("GMIncludedFile_Model"):
				{
					var file = model as MVCFormat.GMIncludedFile_Model;
					var newFile = new GMIncludedFile();

					InProgress.Push(new Guid2Resource(id, newFile));

					newFile.name = file.fileName;
					//per field conversion
					newFile.CopyToMask = file.CopyToMask;
					//per field conversion
					newFile.filePath = file.filePath;

					//copy the file over
					string destpath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newFile.filePath, newFile.name);
					globalAction.CopyFile(ResourceManager.GetDatafilePath(file.id), destpath);

					return newFile;
				}
				case "GMNotes_Model":
				{
					var notes = model as MVCFormat.GMNotes_Model;
					var newNotes = new GMNotes();

					InProgress.Push(new Guid2Resource(id, newNotes));

					newNotes.name = notes.resourceName();

					string destFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newNotes.GetDirectory(), newNotes.GetNotesPath());
					globalAction.CopyFile(ResourceManager.GetNotesPath(notes.id), destFile);

					return newNotes;
				}
				case "GMObject_Model":
				{
					var obj = model as MVCFormat.GMObject_Model;
					var newObj = new GMObject();

					InProgress.Push(new Guid2Resource(id, newObj));

					newObj.name = obj.resourceName();
					//per field conversion
					newObj.properties = new ResourceList<GMObjectProperty>();
					if (obj.properties != null)
						foreach (GMObjectProperty_Model value in obj.properties)
						{
							GMObjectProperty newValue = new GMObjectProperty();

							//per field conversion
							newValue.varName = value.varName;

							//per field conversion
							newValue.varType = value.varType;

							//per field conversion
							newValue.listItems = value.listItems.ToResourceList();

							//per field conversion
							newValue.multiselect = value.multiselect;

							//per field conversion
							newValue.rangeMin = value.rangeMin;

							//per field conversion
							newValue.rangeMax = value.rangeMax;

							//per field conversion
							newValue.rangeEnabled = value.rangeEnabled;

							//per field conversion
							newValue.value = value.value;

							//assign parent so it can become serialisable
							newValue.parent = newObj;

							//filters actually have a distinct form between old and new versions
							foreach (MVC.eResource filterValue in (MVC.eResource[])Enum.GetValues(typeof(MVC.eResource)))
							{
								// Each old resource-type bit becomes a filter name with a "GM"
								// prefix. For example, a Sprite flag gives "GMSprite". Mixed is a
								// combination rather than a single type, so it is skipped.
								if ((filterValue & value.resourceFilter) == 0)
									continue;
								if (MVC.eResource.Mixed == filterValue)
									continue;
								newValue.filters.Add("GM" + filterValue);
							}

							//finally complete the add
							newObj.properties.Add(newValue);

							//this is a special case because the property ids are serialised as well, so have to retain the id here
							ResourceLinks[value.id] = newValue;
						}

					//per field conversion
					newObj.eventList = new ResourceList<GMEvent>();
					foreach (GMEvent_Model value in obj.eventList)
					{
						GMEvent newValue = CheckAndFindReference(value.id, _project, false) as GMEvent;

						//too many variations to make this work with macro products, just change macros for a raw path
						var destCodePath = ResourceManager.GetEventCodePath(obj.controller, value.view);
						var destFileName = FileAPIPath.GetFileName(destCodePath);

						//collision events are named after the object they collide with
						if (4 == value.eventtype)
						{
							GMObject_Model obj_collision = IDE.ms_ModelManager.FindObject<ModelBase>(value.collisionObjectId) as GMObject_Model;
							if (obj_collision != null)
								destFileName = EventToString.GetEventName_Simple(value.eventtype, value.enumb, obj_collision.name) + ".gml";
						}

						string destFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newObj.GetDirectory(), destFileName);

						string oldName = null, newName = null;
						// Each event's code passes through ConvertDnDApplyTos, which writes the
						// destination file whether or not the event is drag-and-drop.
						ConvertDnDApplyTos(EventNames.GetShortName(newValue.eventType, newValue.eventNum,
							newValue.collisionObjectId?.name, out oldName, out newName), destCodePath, destFile);

						//handle atomic resource creation.
						ParentLinks.Add(newValue, newObj);
						newObj.eventList.Add(newValue);
					}

					//per field conversion
					newObj.overriddenProperties = new ResourceList<GMOverriddenProperty>();
					//HTML5 projects don't have an overridden property
					if (obj.overriddenProperties != null)
					{

						foreach (GMOverriddenProperty_Model value in obj.overriddenProperties)
						{
							GMOverriddenProperty newValue = new GMOverriddenProperty();

							//per field conversion
							newValue.objectId = CheckAndFindReference(value.objectId, _project, true) as GMObject;

							//per field conversion
							newValue.propertyId = CheckAndFindReference(value.propertyId, _project, false) as GMObjectProperty;

							//per field conversion
							newValue.value = value.value;

							//its a value and doesn't have a parent class
							newValue.parent = newObj;

							//we aren't loosely parsing this, if we are its an invalid reference
							//(we can't always convert all references if they aren't in place at creation)
							if (newValue.propertyId != null)
							{
								newObj.overriddenProperties.Add(newValue);
							}
							else
							{
								ModelBase model_with = IDE.ms_ModelManager.FindObject<ModelBase>(value.propertyId);
								if (model_with != null)
									NorraVio.BreakDebugger("ProjectConversion: Out of order creation of property id failed");
							}
						}
					}

					//per field conversion
					newObj.parentObjectId = CheckAndFindReference(obj.parentObjectId, _project, true) as GMObject;
					//per field conversion
					newObj.persistent = obj.persistent;
					//per field conversion
					newObj.physicsAngularDamping = obj.physicsAngularDamping;
					//per field conversion
					newObj.physicsDensity = obj.physicsDensity;
					//per field conversion
					newObj.physicsFriction = obj.physicsFriction;
					//per field conversion
					newObj.physicsGroup = obj.physicsGroup;
					//per field conversion
					newObj.physicsKinematic = obj.physicsKinematic;
					//per field conversion
					newObj.physicsLinearDamping = obj.physicsLinearDamping;
					//per field conversion
					newObj.physicsObject = obj.physicsObject;
					//per field conversion
					newObj.physicsRestitution = obj.physicsRestitution;
					//per field conversion
					newObj.physicsSensor = obj.physicsSensor;
					//per field conversion
					newObj.physicsShape = obj.physicsShape;
					//per field conversion
					newObj.physicsShapePoints = new ResourceList<Point>();
					if (obj.physicsShapePoints != null)
						foreach (GMPoint_Model value in obj.physicsShapePoints)
						{
							Point newValue = new Point(value.x, value.y);

							//its a value and doesn't have a parent class
							newObj.physicsShapePoints.Add(newValue);
						}

					//per field conversion
					newObj.physicsStartAwake = obj.physicsStartAwake;
					//per field conversion
					newObj.solid = obj.solid;
					//per field conversion
					newObj.spriteId = CheckAndFindReference(obj.spriteId, _project, true) as GMSprite;
					//per field conversion
					newObj.spriteMaskId = CheckAndFindReference(obj.maskSpriteId, _project, true) as GMSprite;
					//per field conversion
					newObj.visible = obj.visible;
					return newObj;
				}
				case ("GMPath_Model"):
				{
					var path = model as MVCFormat.GMPath_Model;
					var newPath = new GMPath();

					InProgress.Push(new Guid2Resource(id, newPath));

					newPath.name = path.resourceName();
					//per field conversion
					newPath.closed = path.closed;
					//per field conversion
					newPath.kind = path.kind;
					//per field conversion
					newPath.points = new ResourceList<PathPoint>();
					foreach (GMPathPoint_Model value in path.points)
					{
						PathPoint newValue = new PathPoint(value.x, value.y, value.speed);
						//its a value and doesn't have a parent class
						newPath.points.Add(newValue);
					}

					//per field conversion
					newPath.precision = path.precision;
					return newPath;
				}
				case "GMRAssetLayer_Model":
				{
					var assetLayer = model as MVCFormat.GMRAssetLayer_Model;
					var newAssetLayer = new GMRAssetLayer();

					InProgress.Push(new Guid2Resource(id, newAssetLayer));
					//per field conversion
					newAssetLayer.name = assetLayer.name;
					//per field conversion
					newAssetLayer.assets = new ResourceList<GMRItem>();
					foreach (GMRItem_Model value in assetLayer.assets)
					{
						GMRItem asset = CheckAndFindReference(value.id, _project, false) as GMRItem;

						if (asset != null)
						{
							//handle atomic resource creation.
							ParentLinks.Add(asset, newAssetLayer);
							newAssetLayer.assets.Add(asset);
						}
					}

					//per field conversion
					newAssetLayer.depth = assetLayer.depth;
					//per field conversion
					newAssetLayer.gridX = assetLayer.grid_x;
					//per field conversion
					newAssetLayer.gridY = assetLayer.grid_y;
					//per field conversion
					newAssetLayer.hierarchyFrozen = assetLayer.hierarchyFrozen;
					//per field conversion
					newAssetLayer.inheritLayerDepth = assetLayer.inheritLayerDepth;
					//per field conversion
					newAssetLayer.inheritLayerSettings = assetLayer.inheritLayerSettings;
					//per field conversion
					newAssetLayer.layers = new ResourceList<GMRLayer>();
					foreach (MVCFormat.GMRLayer_Model value in assetLayer.layers)
					{
						GMRLayer newValue = CheckAndFindReference(value.id, _project, false) as GMRLayer;
						ParentLinks.Add(newValue, newAssetLayer);
						newAssetLayer.layers.Add(newValue);
					}

					//per field conversion
					newAssetLayer.userdefinedDepth = assetLayer.userdefined_depth;
					//per field conversion
					newAssetLayer.visible = assetLayer.visible;
					return newAssetLayer;
				}
				case ("GMRBackgroundLayer_Model"):
				{
					var layer = model as MVCFormat.GMRBackgroundLayer_Model;
					var newLayer = new GMRBackgroundLayer();

					InProgress.Push(new Guid2Resource(id, newLayer));
					//per field conversion
					newLayer.name = layer.name;
					//per field conversion
					newLayer.animationFPS = layer.animationFPS;
					//per field conversion
					newLayer.animationSpeedType = layer.animationSpeedType;
					//per field conversion
					newLayer.depth = layer.depth;
					//per field conversion
					newLayer.gridX = layer.grid_x;
					//per field conversion
					newLayer.gridY = layer.grid_y;
					//per field conversion
					newLayer.hierarchyFrozen = layer.hierarchyFrozen;
					//per field conversion
					newLayer.hspeed = layer.hspeed;
					//per field conversion
					newLayer.htiled = layer.htiled;
					//per field conversion
					newLayer.inheritLayerDepth = layer.inheritLayerDepth;
					//per field conversion
					newLayer.inheritLayerSettings = layer.inheritLayerSettings;
					//per field conversion
					newLayer.layers = new ResourceList<GMRLayer>();
					foreach (MVCFormat.GMRLayer_Model value in layer.layers)
					{
						GMRLayer newValue = CheckAndFindReference(value.id, _project, false) as GMRLayer;
						ParentLinks.Add(newValue, newLayer);
						newLayer.layers.Add(newValue);
					}


					//per field conversion
					newLayer.spriteId = CheckAndFindReference(layer.spriteId, _project, true) as GMSprite;

					//per field conversion
					newLayer.colour = (null != layer.colour) ? layer.colour.Value : 0;
					//per field conversion
					newLayer.stretch = layer.stretch;
					//per field conversion
					newLayer.userdefinedAnimFPS = layer.userdefined_animFPS;
					//per field conversion
					newLayer.userdefinedDepth = layer.userdefined_depth;
					//per field conversion
					newLayer.visible = layer.visible;
					//per field conversion
					newLayer.vspeed = layer.vspeed;
					//per field conversion
					newLayer.vtiled = layer.vtiled;
					//per field conversion
					newLayer.x = layer.x;
					//per field conversion
					newLayer.y = layer.y;
					return newLayer;
				}
				case ("GMRGraphic_Model"):
				{
					var graphic = model as MVCFormat.GMRGraphic_Model;
					var newGraphic = new GMRGraphic();

					InProgress.Push(new Guid2Resource(id, newGraphic));
					//per field conversion
					newGraphic.name = graphic.name;
					//per field conversion
					newGraphic.colour = (null != graphic.colour) ? graphic.colour.Value : 0;
					//per field conversion
					newGraphic.frozen = graphic.frozen;
					//per field conversion
					newGraphic.h = graphic.h;
					//per field conversion
					newGraphic.ignore = graphic.ignore;
					//per field conversion
					newGraphic.inheritItemSettings = graphic.inheritItemSettings;

					//This can be null do to the incorrect inheritance.
					if (graphic.parentItem != null)
						newGraphic.inheritedItemId = CheckAndFindReference(graphic.parentItem.id, _project, true) as GMRItem;

					//per field conversion
					newGraphic.spriteId = CheckAndFindReference(graphic.spriteId, _project, true) as GMSprite;

					//per field conversion
					newGraphic.u0 = graphic.u0;
					//per field conversion
					newGraphic.u1 = graphic.u1;
					//per field conversion
					newGraphic.v0 = graphic.v0;
					//per field conversion
					newGraphic.v1 = graphic.v1;
					//per field conversion
					newGraphic.w = graphic.w;
					//per field conversion
					newGraphic.x = graphic.x;
					//per field conversion
					newGraphic.y = graphic.y;
					return newGraphic;
				}
				case "GMRInstance_Model":
				{
					var instance = model as MVCFormat.GMRInstance_Model;
					var newInstance = new GMRInstance();

					InProgress.Push(new Guid2Resource(id, newInstance));
					//per field conversion
					newInstance.name = instance.name;
					//per field conversion
					newInstance.colour = (null != instance.colour) ? instance.colour.Value : 0;
					// Creation code counts as present whenever the old model named a file, even if
					// that file no longer exists.
					newInstance.hasCreationCode = !String.IsNullOrEmpty(instance.creationCodeFile);
					//per field conversion
					newInstance.frozen = instance.frozen;
					//per field conversion
					newInstance.ignore = instance.ignore;
					//per field conversion
					newInstance.imageIndex = instance.imageIndex;
					//per field conversion
					newInstance.imageSpeed = instance.imageSpeed;
					//per field conversion
					newInstance.inheritCode = instance.inheritCode;
					//per field conversion
					newInstance.inheritItemSettings = instance.inheritItemSettings;

					//This can be null do to the incorrect inheritance.
					if (instance.parentItem != null)
						newInstance.inheritedItemId = CheckAndFindReference(instance.parentItem.id, _project, true) as GMRItem;

					//per field conversion
					newInstance.isDnd = instance.IsDnD;
					//per field conversion
					newInstance.objectId = CheckAndFindReference(instance.objId, _project, true) as GMObject;
					//per field conversion
					newInstance.properties = new ResourceList<GMOverriddenProperty>();
					if (instance.properties != null)
						foreach (GMOverriddenProperty_Model value in instance.properties)
						{
							GMOverriddenProperty newValue = new GMOverriddenProperty();

							//per field conversion
							newValue.value = value.value;

							newValue.objectId = CheckAndFindReference(value.objectId, _project, true) as GMObject;
							newValue.propertyId = CheckAndFindReference(value.propertyId, _project, false) as GMObjectProperty;


							//handle atomic resource creation.
							ParentLinks.Add(newValue, newInstance);
							newInstance.properties.Add(newValue);

						}

					//per field conversion
					newInstance.rotation = instance.rotation;
					//per field conversion
					newInstance.scaleX = instance.scaleX;
					//per field conversion
					newInstance.scaleY = instance.scaleY;
					//per field conversion
					newInstance.x = instance.x;
					//per field conversion
					newInstance.y = instance.y;

					//copy over the instance file
					if (!instance.inheritCode && !string.IsNullOrEmpty(instance.creationCodeFile) && FileAPI.FileSystem.FileExists(ResourceManager.GetInstanceCreationCodePath(instance.m_ownerRoom.id, instance.id)).wait() == FileAPI.FileError.Success)
					{

						MVCFormat.GMRoom_Model parentRoom = instance.m_ownerRoom;

						string destCCFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), "rooms", parentRoom.name, FileAPIPath.GetFileName(ResourceManager.GetInstanceCreationCodePath(instance.m_ownerRoom.id, instance.id)));
						string sourceCCFile = ResourceManager.GetInstanceCreationCodePath(instance.m_ownerRoom.id, instance.id);
						if (newInstance.isDnd)
							ConvertDnDApplyTos("InstanceCC", sourceCCFile, destCCFile);
						else
							globalAction.CopyFile(sourceCCFile, destCCFile);
					}
					return newInstance;
				}
				case "GMRInstanceLayer_Model":
				{
					var instanceLayer = model as MVCFormat.GMRInstanceLayer_Model;
					var newInstanceLayer = new GMRInstanceLayer();

					InProgress.Push(new Guid2Resource(id, newInstanceLayer));
					//per field conversion
					newInstanceLayer.name = instanceLayer.name;
					//per field conversion
					newInstanceLayer.depth = instanceLayer.depth;
					//per field conversion
					newInstanceLayer.gridX = instanceLayer.grid_x;
					//per field conversion
					newInstanceLayer.gridY = instanceLayer.grid_y;
					//per field conversion
					newInstanceLayer.hierarchyFrozen = instanceLayer.hierarchyFrozen;
					//per field conversion
					newInstanceLayer.inheritLayerDepth = instanceLayer.inheritLayerDepth;
					//per field conversion
					newInstanceLayer.inheritLayerSettings = instanceLayer.inheritLayerSettings;
					//per field conversion
					newInstanceLayer.instances = new ResourceList<GMRInstance>();
					foreach (MVCFormat.GMRInstance_Model value in instanceLayer.instances)
					{
						GMRInstance newValue = CheckAndFindReference(value.id, _project, false) as GMRInstance;
						ParentLinks.Add(newValue, newInstanceLayer);
						newInstanceLayer.instances.Add(newValue);
					}


					//per field conversion
					newInstanceLayer.layers = new ResourceList<GMRLayer>();
					foreach (MVCFormat.GMRLayer_Model value in instanceLayer.layers)
					{
						GMRLayer newValue = CheckAndFindReference(value.id, _project, false) as GMRLayer;
						ParentLinks.Add(newValue, newInstanceLayer);
						newInstanceLayer.layers.Add(newValue);
					}


					//per field conversion
					newInstanceLayer.userdefinedDepth = instanceLayer.userdefined_depth;
					//per field conversion
					newInstanceLayer.visible = instanceLayer.visible;
					return newInstanceLayer;
				}
				case "GMRLayer_Model":
				{
					var layer = model as MVCFormat.GMRLayer_Model;
					var newLayer = new GMRLayer();

					InProgress.Push(new Guid2Resource(id, newLayer));
					//per field conversion
					newLayer.name = layer.name;
					//per field conversion
					newLayer.depth = layer.depth;
					//per field conversion
					newLayer.gridX = layer.grid_x;
					//per field conversion
					newLayer.gridY = layer.grid_y;
					//per field conversion
					newLayer.hierarchyFrozen = layer.hierarchyFrozen;
					//per field conversion
					newLayer.inheritLayerDepth = layer.inheritLayerDepth;
					//per field conversion
					newLayer.inheritLayerSettings = layer.inheritLayerSettings;
					//per field conversion
					newLayer.inheritVisibility = layer.inheritVisibility;
					newLayer.inheritSubLayers = layer.inheritSubLayers;
					//per field conversion
					newLayer.layers = new ResourceList<GMRLayer>();
					foreach (MVCFormat.GMRLayer_Model value in layer.layers)
					{
						GMRLayer newValue = CheckAndFindReference(value.id, _project, false) as GMRLayer;
						ParentLinks.Add(newValue, newLayer);
						newLayer.layers.Add(newValue);
					}


					//per field conversion
					newLayer.userdefinedDepth = layer.userdefined_depth;
					//per field conversion
					newLayer.visible = layer.visible;
					return newLayer;
				}
				case ("GMRPathLayer_Model"):
				{
					var layer = model as MVCFormat.GMRPathLayer_Model;
					var newLayer = new GMRPathLayer();

					InProgress.Push(new Guid2Resource(id, newLayer));
					//per field conversion
					newLayer.name = layer.name;
					//per field conversion
					newLayer.colour = (null != layer.colour) ? layer.colour.Value : Colour.White.Value;
					//per field conversion
					newLayer.depth = layer.depth;
					//per field conversion
					newLayer.gridX = layer.grid_x;
					//per field conversion
					newLayer.gridY = layer.grid_y;
					//per field conversion
					newLayer.hierarchyFrozen = layer.hierarchyFrozen;
					//per field conversion
					newLayer.inheritLayerDepth = layer.inheritLayerDepth;
					//per field conversion
					newLayer.inheritLayerSettings = layer.inheritLayerSettings;
					//per field conversion
					newLayer.layers = new ResourceList<GMRLayer>();
					foreach (MVCFormat.GMRLayer_Model value in layer.layers)
					{
						GMRLayer newValue = CheckAndFindReference(value.id, _project, false) as GMRLayer;
						ParentLinks.Add(newValue, newLayer);
						newLayer.layers.Add(newValue);
					}


					//per field conversion
					newLayer.pathId = CheckAndFindReference(layer.pathId, _project, true) as GMPath;
					//per field conversion
					newLayer.userdefinedDepth = layer.userdefined_depth;
					//per field conversion
					newLayer.visible = layer.visible;
					return newLayer;
				}
				case ("GMRSequenceGraphic_Model"):
				{
					var graphic = model as MVCFormat.GMRSequenceGraphic_Model;
					var newGraphic = new GMRSequenceGraphic();

					InProgress.Push(new Guid2Resource(id, newGraphic));
					//per field conversion
					newGraphic.name = graphic.name;
					//per field conversion
					newGraphic.colour = (null != graphic.colour) ? graphic.colour.Value : 0;

					//per field conversion
					newGraphic.frozen = graphic.frozen;

					//per field conversion
					newGraphic.headPosition = (float)graphic.headPosition;
					//per field conversion
					newGraphic.ignore = graphic.ignore;
					//per field conversion
					newGraphic.inheritItemSettings = graphic.inheritItemSettings;

					//This can be null do to the incorrect inheritance.
					if (graphic.parentItem != null)
						newGraphic.inheritedItemId = CheckAndFindReference(graphic.parentItem.id, _project, true) as GMRItem;

					//per field conversion
					newGraphic.rotation = graphic.rotation;
					//per field conversion
					newGraphic.scaleX = graphic.scaleX;
					//per field conversion
					newGraphic.scaleY = graphic.scaleY;



					//per field conversion
					newGraphic.sequenceId = CheckAndFindReference(graphic.sequenceId, _project, false) as GMSequence;

					//per field conversion
					newGraphic.x = graphic.x;
					//per field conversion
					newGraphic.y = graphic.y;

					var newAnimSpeed = graphic.animationFPS;
					// A user-defined rate becomes a multiplier over the sequence's own FPS. For
					// example, 30 over a 60 FPS sequence gives 0.5. Sequences counted in game
					// frames, or with a zero speed, leave the speed unset.
					if (graphic.userdefined_animFPS)
					{
						//can be calculated based on fps settings of the underlying sequence
						var seq = newGraphic.sequenceId;

						//only valid is the animationSpeedType is type fps and not frames per game frame
						if(seq?.playbackSpeed > 0f && seq?.playbackSpeedType == eAnimSpeedType.FPS)
							newGraphic.animationSpeed = newAnimSpeed / seq.playbackSpeed;
					}


					return newGraphic;
				}
				case ("GMRSpriteGraphic_Model"):
				{
					var graphic = model as MVCFormat.GMRSpriteGraphic_Model;
					var newGraphic = new GMRSpriteGraphic();

					InProgress.Push(new Guid2Resource(id, newGraphic));
					//per field conversion
					newGraphic.name = graphic.name;
					//per field conversion
					newGraphic.colour = (null != graphic.colour) ? graphic.colour.Value : 0;

					//per field conversion
					newGraphic.frozen = graphic.frozen;

					//per field conversion
					newGraphic.ignore = graphic.ignore;
					//per field conversion
					newGraphic.inheritItemSettings = graphic.inheritItemSettings;

					//This can be null do to the incorrect inheritance.
					if (graphic.parentItem != null)
						newGraphic.inheritedItemId = CheckAndFindReference(graphic.parentItem.id, _project, true) as GMRItem;

					//per field conversion
					newGraphic.rotation = graphic.rotation;
					//per field conversion
					newGraphic.scaleX = graphic.scaleX;
					//per field conversion
					newGraphic.scaleY = graphic.scaleY;



					//per field conversion
					newGraphic.spriteId = CheckAndFindReference(graphic.spriteId, _project, true) as GMSprite;

					//per field conversion
					newGraphic.x = graphic.x;
					//per field conversion
					newGraphic.y = graphic.y;

					newGraphic.headPosition = graphic.headPosition;

					var newHeadPos = graphic.animationFPS;
					var hasUserDefinedAnimFps = graphic.userdefined_animFPS;
					var trackAnimFps = graphic.animationSpeedType;
					//if we have user defined animation fps (and not defualt from the source sprite), we need to set an animation speed modifier. These are all dynamic properties that imply a static state.
					//basically we just work out someone of the correct animation speed modifier, which causes the origina user defined animFps to be recreated
					if (hasUserDefinedAnimFps)
					{
						//can be calculated based on fps settings of the underlying sprite
						//if we have given a graphicinstance an explicit type of animation speed this will override the actual speed type of the sprite for that instance
						var spr = newGraphic.spriteId as GMSprite;
						if (spr?.sequence != null)
						{
							//get the game speed scaling factor
							var options = _project.GetOptions<GMMainOptions>();
							if (options != null)
							{
								var globalScale = options.option_game_speed;

								var curSeq = spr.sequence;

								// Both rates are brought to frames per second before they are
								// divided. For example, a sprite sequence at 1 per game frame at
								// game speed 60 is 60 FPS. An instance rate of 30 FPS then gives
								// an animationSpeed of 0.5.
								float seqAnimFps = curSeq.playbackSpeedType == eAnimSpeedType.GameFrames ? 
									curSeq.playbackSpeed * globalScale : curSeq.playbackSpeed;
								float insAnimFps = trackAnimFps == eAnimSpeedType.GameFrames ?
									newHeadPos * globalScale : newHeadPos;

								//before 2.2.6 anim dividesy by 0 though, so we need to handle
								if (seqAnimFps > 0f)
									newGraphic.animationSpeed = insAnimFps / seqAnimFps;
							}
						}
					}
					return newGraphic;
				}
				case "GMRTileLayer_Model":
				{
					var tileLayer = model as MVCFormat.GMRTileLayer_Model;
					var newTileLayer = new GMRTileLayer();

					InProgress.Push(new Guid2Resource(id, newTileLayer));
					//per field conversion
					newTileLayer.name = tileLayer.name;
					//per field conversion
					newTileLayer.depth = tileLayer.depth;
					//per field conversion
					newTileLayer.gridX = tileLayer.grid_x;
					//per field conversion
					newTileLayer.gridY = tileLayer.grid_y;
					//per field conversion
					newTileLayer.hierarchyFrozen = tileLayer.hierarchyFrozen;
					//per field conversion
					newTileLayer.inheritLayerDepth = tileLayer.inheritLayerDepth;
					//per field conversion
					newTileLayer.inheritLayerSettings = tileLayer.inheritLayerSettings;
					//per field conversion
					newTileLayer.layers = new ResourceList<GMRLayer>();
					foreach (MVCFormat.GMRLayer_Model value in tileLayer.layers)
					{
						GMRLayer newValue = CheckAndFindReference(value.id, _project, false) as GMRLayer;
						ParentLinks.Add(newValue, newTileLayer);
						newTileLayer.layers.Add(newValue);
					}


					//per field conversion
					newTileLayer.tiles = new TileMap(tileLayer.tiles.Tiles);

					//per field conversion
					newTileLayer.tilesetId = CheckAndFindReference(tileLayer.tilesetId, _project, true) as GMTileSet;

					//per field conversion
					newTileLayer.userdefinedDepth = tileLayer.userdefined_depth;
					//per field conversion
					newTileLayer.visible = tileLayer.visible;
					//per field conversion
					newTileLayer.x = tileLayer.x;
					//per field conversion
					newTileLayer.y = tileLayer.y;
					return newTileLayer;
				}
				case ("GMRoom_Model"):
				{
					var room = model as MVCFormat.GMRoom_Model;
					var newRoom = new GMRoom();

					InProgress.Push(new Guid2Resource(id, newRoom));
					//per field conversion
					newRoom.name = room.resourceName();
					//per field conversion
					newRoom.creationCodeFile = room.creationCodeFile;
					//per field conversion
					newRoom.inheritCode = room.inheritCode;
					//per field conversion
					newRoom.inheritCreationOrder = room.inheritCreationOrder;
					//per field conversion
					newRoom.inheritLayers = room.inheritLayers;
					//per field conversion
					newRoom.isDnd = room.IsDnD;

					//per field conversion
					newRoom.sequenceId = CheckAndFindReference(room.sequenceId, _project, false) as GMSequence;

					//per field conversion
					newRoom.layers = new ResourceList<GMRLayer>();
					foreach (MVCFormat.GMRLayer_Model value in room.layers)
					{
						GMRLayer newValue = CheckAndFindReference(value.id, _project, false) as GMRLayer;
						ParentLinks.Add(newValue, newRoom);
						newRoom.layers.Add(newValue);
					}

					//we can have destroyed instances in the instance order list, which no longer resolve. This shouldn't cause a crash, but be fixed up eventually
					newRoom.instanceCreationOrder = new ResourceList<GMRInstance>();
					// The creation order may contain instances that no longer resolve. They are
					// added as null entries rather than removed.
					foreach (Guid instanceId in room.instanceCreationOrderIDs)
					{
						newRoom.instanceCreationOrder.Add(CheckAndFindReference(instanceId, _project, true) as GMRInstance);
					}

					//per field conversion
					newRoom.parentRoom = CheckAndFindReference(room.parentId, _project, true) as GMRoom;
					newRoom.physicsSettings = new GMRoomPhysicsSettings();
					newRoom.physicsSettings.inheritPhysicsSettings = room.inheritPhysicsSettings;
					newRoom.physicsSettings.PhysicsWorld = room.PhysicsWorld;
					newRoom.physicsSettings.PhysicsWorldGravityX = room.PhysicsWorldGravityX;
					newRoom.physicsSettings.PhysicsWorldGravityY = room.PhysicsWorldGravityY;
					newRoom.physicsSettings.PhysicsWorldPixToMetres = room.PhysicsWorldPixToMeters;

					newRoom.roomSettings = new GMRoomSettings();
					//per field conversion
					newRoom.roomSettings.Height = room.Height;
					newRoom.roomSettings.inheritRoomSettings = room.inheritRoomSettings;
					newRoom.roomSettings.persistent = room.persistent;
					newRoom.roomSettings.Width = room.Width;
					newRoom.views = new ResourceList<GMRView>();

					foreach (MVCFormat.GMRView_Model value in room.views)
					{
						GMRView newValue = new GMRView();

						//per field conversion
						newValue.hborder = value.hborder;

						//per field conversion
						newValue.hport = value.hport;

						//per field conversion
						newValue.hspeed = value.hspeed;

						//per field conversion
						newValue.hview = value.hview;

						//per field conversion
						newValue.inherit = value.inherit;


						//per field conversion
						newValue.objectId = CheckAndFindReference(value.objId, _project, true) as GMObject;

						//per field conversion
						newValue.vborder = value.vborder;

						//per field conversion
						newValue.visible = value.visible;

						//per field conversion
						newValue.vspeed = value.vspeed;

						//per field conversion
						newValue.wport = value.wport;

						//per field conversion
						newValue.wview = value.wview;

						//per field conversion
						newValue.xport = value.xport;

						//per field conversion
						newValue.xview = value.xview;

						//per field conversion
						newValue.yport = value.yport;

						//per field conversion
						newValue.yview = value.yview;


						//its a value and doesn't have a parent class
						newRoom.views.Add(newValue);
					}

					newRoom.viewSettings = new GMRoomViewSettings();
					//per field conversion
					newRoom.viewSettings.clearDisplayBuffer = room.clearDisplayBuffer;
					//per field conversion
					newRoom.viewSettings.clearViewBackground = room.clearViewBackground;
					//per field conversion
					newRoom.viewSettings.enableViews = room.enableViews;
					//per field conversion
					newRoom.viewSettings.inheritViewSettings = room.inheritViewSettings;

					//copy room cc
					if (!String.IsNullOrWhiteSpace(newRoom.creationCodeFile) && FileAPI.FileSystem.FileExists(ResourceManager.GetRoomCreationCodePath(room.id)).wait() == FileAPI.FileError.Success)
					{
						string destCCFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newRoom.GetDirectory(), newRoom.creationCodeFile);
						string sourceCCFile = ResourceManager.GetRoomCreationCodePath(room.id);
						if (newRoom.isDnd)
							ConvertDnDApplyTos("RoomCC", sourceCCFile, destCCFile);
						else
							globalAction.CopyFile(sourceCCFile, destCCFile);
					}

					return newRoom;
				}
				case "GMSequence_Model":
				{
					var sequence = model as MVCFormat.GMSequence_Model;
					var newSequence = new GMSequence();

					InProgress.Push(new Guid2Resource(id, newSequence));

					newSequence.name = sequence.resourceName();
					newSequence.playback = sequence.playback;
					newSequence.playbackSpeed = sequence.playbackSpeed;
					newSequence.playbackSpeedType = sequence.playbackSpeedType;
					newSequence.backdropHeight = sequence.backdropHeight;
					newSequence.backdropWidth = sequence.backdropWidth;
					newSequence.headPosition = sequence.headPosition;
					newSequence.length = sequence.length;
					newSequence.lockOrigin = sequence.lockOrigin;
					newSequence.showBackdrop = sequence.showBackdrop;
					if (sequence.visibleRange != null)
						newSequence.visibleRange = new Point(sequence.visibleRange.x, sequence.visibleRange.y);
					newSequence.volume = sequence.volume;
					newSequence.xorigin = sequence.xorigin;
					newSequence.yorigin = sequence.yorigin;
					newSequence.events = new KeyframeStore<MessageEventKeyframe>();

					newSequence.tracks = new ResourceList<GMBaseTrack>();
					if (sequence.tracks != null)
					{
						foreach (MVCFormat.GMBaseTrack_Model value in sequence.tracks)
						{
							GMBaseTrack newValue = CheckAndFindReference(value.id, _project, false) as GMBaseTrack;
							ParentLinks.Add(newValue, newSequence);
							newSequence.tracks.Add(newValue);
						}
					}
					return newSequence;
				}
				case "GMGroupTrack_Model":
				{
					var track = model as MVCFormat.GMGroupTrack_Model;
					var newTrack = new GMGroupTrack();

					InProgress.Push(new Guid2Resource(id, newTrack));
					FillBaseTrack(newTrack, track, _project);
					return newTrack;
				}
				case "GMClipMask_Mask_Model":
				{
					var track = model as MVCFormat.GMClipMask_Mask_Model;
					var newTrack = new GMClipMask_Mask();

					InProgress.Push(new Guid2Resource(id, newTrack));
					FillBaseTrack(newTrack, track, _project);
					return newTrack;
				}
				case "GMClipMask_Subject_Model":
				{
					var track = model as MVCFormat.GMClipMask_Subject_Model;
					var newTrack = new GMClipMask_Subject();

					InProgress.Push(new Guid2Resource(id, newTrack));
					FillBaseTrack(newTrack, track, _project);
					return newTrack;
				}
				case "GMClipMaskTrack_Model":
				{
					var track = model as MVCFormat.GMClipMaskTrack_Model;
					var newTrack = new GMClipMaskTrack();

					InProgress.Push(new Guid2Resource(id, newTrack));
					FillBaseTrack(newTrack, track, _project);
					return newTrack;
				}
				case "GMGraphicTrack_Model":
				{
					var track = model as MVCFormat.GMGraphicTrack_Model;
					var newTrack = new GMGraphicTrack();

					InProgress.Push(new Guid2Resource(id, newTrack));
					FillBaseTrack(newTrack, track, _project);
					newTrack.keyframes = new KeyframeStore<AssetSpriteKeyframe>();
					foreach (var keyframe in track.keyframes.Keyframes)
					{
						var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
						foreach (var channel in keyframe.Channels)
						{
							GMSprite sprite = CheckAndFindReference(channel.Value.Guid, _project, false) as GMSprite;
							channels.Add(channel.Key, new AssetSpriteKeyframe(sprite));
						}
						newTrack.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
					}
					return newTrack;
				}
				case "GMAudioTrack_Model":
				{
					var track = model as MVCFormat.GMAudioTrack_Model;
					var newTrack = new GMAudioTrack();

					InProgress.Push(new Guid2Resource(id, newTrack));
					FillBaseTrack(newTrack, track, _project);
					newTrack.keyframes = new KeyframeStore<AudioKeyframe>();
					foreach (var keyframe in track.keyframes.Keyframes)
					{
						var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
						foreach (var channel in keyframe.Channels)
						{
							AudioKeyframe newKeyframe = new AudioKeyframe();
							newKeyframe.Id = CheckAndFindReference(channel.Value.SoundId, _project, false);
							newKeyframe.Mode = channel.Value.Mode;
							channels.Add(channel.Key, newKeyframe);
						}
						newTrack.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
					}
					return newTrack;
				}
				case "GMColorTrack_Model":
				{
					var track = model as MVCFormat.GMColorTrack_Model;
					var newTrack = new GMColourTrack();

					InProgress.Push(new Guid2Resource(id, newTrack));
					FillBaseTrack(newTrack, track, _project);
					newTrack.keyframes = new KeyframeStore<ColourKeyframe>();
					foreach (var keyframe in track.keyframes.Keyframes)
					{
						var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
						foreach (var channel in keyframe.Channels)
						{
							ColourKeyframe newKeyframe = new ColourKeyframe();
							newKeyframe.Colour = channel.Value.Color.Value;
							channels.Add(channel.Key, newKeyframe);
						}
						newTrack.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
					}
					return newTrack;
				}
				case "GMRealTrack_Model":
				{
					var track = model as MVCFormat.GMRealTrack_Model;
					var newTrack = new GMRealTrack();

					InProgress.Push(new Guid2Resource(id, newTrack));
					FillBaseTrack(newTrack, track, _project);
					newTrack.keyframes = new KeyframeStore<RealKeyframe>();
					foreach (var keyframe in track.keyframes.Keyframes)
					{
						var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
						foreach (var channel in keyframe.Channels)
						{
							float realValue = channel.Value.RealValue;
							// The embedded flag decides whether the referenced curve is also added
							// to the project. Channels without a curve keep just the real value.
							GMAnimCurve curve = CheckAndFindReference(channel.Value.AnimCurveId, _project, channel.Value.IsCurveEmbedded) as GMAnimCurve;
							RealKeyframe newKeyframe;
							//keyframes either follow a curve or hold a plain value
							if (curve != null)
								newKeyframe = new RealKeyframe(curve, false, newTrack);
							else
								newKeyframe = new RealKeyframe(realValue);
							channels.Add(channel.Key, newKeyframe);
						}
						newTrack.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
					}
					return newTrack;
				}
				case "GMSequenceTrack_Model":
				{
					var track = model as MVCFormat.GMSequenceTrack_Model;
					var newTrack = new GMSequenceTrack();

					InProgress.Push(new Guid2Resource(id, newTrack));
					FillBaseTrack(newTrack, track, _project);
					newTrack.keyframes = new KeyframeStore<AssetSequenceKeyframe>();
					foreach (var keyframe in track.keyframes.Keyframes)
					{
						var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
						foreach (var channel in keyframe.Channels)
						{
							GMSequence sequence = CheckAndFindReference(channel.Value.Guid, _project, true) as GMSequence;
							channels.Add(channel.Key, new AssetSequenceKeyframe(sequence));
						}
						newTrack.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
					}
					return newTrack;
				}
				case "GMSpriteFramesTrack_Model":
				{
					var track = model as MVCFormat.GMSpriteFramesTrack_Model;
					var newTrack = new GMSpriteFramesTrack();

					InProgress.Push(new Guid2Resource(id, newTrack));
					FillBaseTrack(newTrack, track, _project);
					newTrack.keyframes = new KeyframeStore<SpriteFrameKeyframe>();
					foreach (var keyframe in track.keyframes.Keyframes)
					{
						var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
						foreach (var channel in keyframe.Channels)
						{
							GMSpriteFrame frame = CheckAndFindReference(channel.Value.FrameId, _project, false) as GMSpriteFrame;
							channels.Add(channel.Key, new SpriteFrameKeyframe(frame));
						}
						newTrack.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
					}
					return newTrack;
				}
				case ("GMScript_Model"):
				{
					var script = model as MVCFormat.GMScript_Model;
					var newScript = new GMScript();

					InProgress.Push(new Guid2Resource(id, newScript));

					newScript.name = script.resourceName();
					//per field conversion
					newScript.isCompatibility = script.IsCompatibility;
					//per field conversion
					newScript.isDnD = script.IsDnD;

					string destCodePath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newScript.GetDirectory(), newScript.name + ".gml");
					string sourceCodePath = ResourceManager.GetScriptPath(script.id);
					//loose parse for dnd apply to
					if (newScript.isDnD)
					{
						ConvertDnDApplyTos(newScript.name, sourceCodePath, destCodePath);
						// For drag-and-drop scripts the GUID rewrite writes to the destination
						// first, and the wrapping pass then reads that rewritten file back in
						// place.
						ConvertScript(newScript.name, destCodePath, destCodePath);
					}

					else
						ConvertScript(newScript.name, sourceCodePath, destCodePath);

					return newScript;
				}
				case ("GMShader_Model"):
				{
					var shader = model as MVCFormat.GMShader_Model;
					var newShader = new GMShader();

					InProgress.Push(new Guid2Resource(id, newShader));

					newShader.name = shader.resourceName();

					switch (shader.type)
					{
						case MVCFormat.eShaderType.None:
							newShader.type = eShaderType.None;
							break;
						case MVCFormat.eShaderType.GLSLES:
							newShader.type = eShaderType.GLSL_ES;
							break;
						case MVCFormat.eShaderType.GLSL:
							newShader.type = eShaderType.GLSL;
							break;
						case MVCFormat.eShaderType.HLSL11:
							newShader.type = eShaderType.HLSL11;
							break;
						case MVCFormat.eShaderType.PSSL:
							newShader.type = eShaderType.PSSL;
							break;
						// Any unlisted old shader type falls back to GLSL ES.
						default:
							newShader.type = eShaderType.GLSL_ES;
							break;
					}

					//copy the shaders over
					string baseDir = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newShader.GetDirectory(), newShader.name);
					// The fragment and vertex sources are written beside each other with .fsh and
					// .vsh extensions.
					globalAction.CopyFile(ResourceManager.GetFragmentPath(shader.id), baseDir + ".fsh");
					globalAction.CopyFile(ResourceManager.GetVertexPath(shader.id), baseDir + ".vsh");


					return newShader;
				}
				case ("GMSprite_Model"):
				{
					//huge function. not sure what we can split up so we will tolerate it

					var sprite = model as MVCFormat.GMSprite_Model;
					var newSprite = new GMSprite();

					InProgress.Push(new Guid2Resource(id, newSprite));
					//per field conversion
					newSprite.name = sprite.resourceName();
					newSprite.bboxMode = (eBboxMode)sprite.bboxmode;
					//per field conversion
					newSprite.bbox_bottom = sprite.bbox_bottom;
					//per field conversion
					newSprite.bbox_left = sprite.bbox_left;
					//per field conversion
					newSprite.bbox_right = sprite.bbox_right;
					//per field conversion
					newSprite.bbox_top = sprite.bbox_top;
					//per field conversion
					newSprite.collisionKind = (eSpriteColKind)sprite.colkind;
					//this is an old concept that needs mapping over
					if (newSprite.collisionKind == eSpriteColKind.Precise && sprite.sepmasks == true)
					{
						newSprite.collisionKind = eSpriteColKind.PreciseForSpecifiedFrame;
					}
					//per field conversion
					newSprite.collisionTolerance = sprite.coltolerance;

					newSprite.edgeFiltering = sprite.edgeFiltering;
					newSprite.For3D = sprite.For3D;
					newSprite.DynamicTexturePage = sprite.DynamicTexturePage;
					//per field conversion
					newSprite.layers = new ResourceList<GMImageLayer>();

					newSprite.type = sprite.type;

					foreach (MVCFormat.GMImageLayer_Model value in sprite.layers)
					{
						// This line throws if a layer guid fails to convert, because of the null
						// dereference on parent.
						GMImageLayer newValue = CheckAndFindReference(value.id, _project, false) as GMImageLayer;
						newValue.parent = newSprite;
						newSprite.layers.Add(newValue);
					}

					//we only precreate the flattened list, but because of the way its serialised we need to restablish the parent of all layers prior to
					//serialising
					foreach (var layer in GetFlatLayerListModel(newSprite))
					{
						ParentLinks.Add(layer, newSprite);
					}
					// The sprite's sequence is required here. A sprite model without one throws on
					// sequence.id, even though UpdateSpriteOrigin tolerates a null sequence.
					newSprite.sequence = CheckAndFindReference(sprite.sequence.id, _project, false) as GMSequence;
					ParentLinks.Add(newSprite.sequence, newSprite);
					//per field conversion
					newSprite.frameCountIsLength = sprite.frameCountIsLength;
					//per field conversion
					newSprite.frames = new ResourceList<GMSpriteFrame>();

					if (sprite.frames != null)
					{
						switch (newSprite.type)
						{
							case eGMSpriteType.Normal:
							{
								foreach (GMSpriteFrame_Model value in sprite.frames)
								{
									GMSpriteFrame newValue = CheckAndFindReference(value.id, _project, false) as GMSpriteFrame;

									// Each frame's composite image is stored as "<frame guid>.png"
									// in the sprite folder. The per-layer images go under
									// layers/<frame guid>/.
									string destFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newSprite.GetDirectory(), value.compositeImage.FrameId + ".png");
									globalAction.CopyFile(ResourceManager.GetImagePath(sprite.id, value.compositeImage.LayerId, value.compositeImage.FrameId), destFile);
									//now copy the images again, but with layer id preserved
									foreach (var srcImage in value.images)
									{
										var destLayerFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newSprite.GetDirectory(), "layers", srcImage.FrameId.ToString(), FileAPIPath.GetFileName(ResourceManager.GetImagePath(sprite.id, srcImage.LayerId, srcImage.FrameId)));
										globalAction.CopyFile(ResourceManager.GetImagePath(sprite.id, srcImage.LayerId, srcImage.FrameId), destLayerFile);
									}

									//handle atomic resource creation.
									ParentLinks.Add(newValue, newSprite);
									newSprite.frames.Add(newValue);
								}
								break;
							}
							case eGMSpriteType.SWF:
							{
								// SWF and Spine sprites carry only their first frame. An empty
								// frame list throws here.
								GMSpriteFrame_Model src = sprite.frames[0];
								GMSpriteFrame dest = CheckAndFindReference(src.id, _project, false) as GMSpriteFrame;

								dest.parent = newSprite;
								
								//save the swf out as sprite/destname.swf
								var destSwfFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), "sprites", newSprite.name, src.compositeImage.FrameId + ".swf");
								var sourceSwfFile = ResourceManager.GetImagePath(sprite.id, src.compositeImage.LayerId, src.compositeImage.FrameId);

								globalAction.CopyFile(sourceSwfFile, destSwfFile);
								//handle atomic resource creation.
								ParentLinks.Add(dest, newSprite);
								newSprite.frames.Add(dest);
								break;
							}
							case eGMSpriteType.Spine:
							{
								GMSpriteFrame_Model src = sprite.frames[0];
								GMSpriteFrame dest = CheckAndFindReference(src.id, _project, false) as GMSpriteFrame;

								dest.parent = newSprite;

                                //save the spine json and atlas out as sprite/destname
                                var destSpriteFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), "sprites", newSprite.name, src.compositeImage.FrameId + ".json");
                                var destAtlasFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), "sprites", newSprite.name, src.compositeImage.FrameId + ".atlas");
								var textures = MVC.ResourceManager.GetAssociatedImagePath(MVCFormat.eSpriteAssociatedFile.SpineTexture, sprite, src.id);

								var sourceSpriteFile = ResourceManager.GetImagePath(sprite.id, src.compositeImage.LayerId, src.compositeImage.FrameId);
								// Only the first associated atlas path is used, and all associated
								// textures are copied next to it.
								var sourceAtlasFile = ResourceManager.GetAssociatedImagePath(MVCFormat.eSpriteAssociatedFile.Atlas, sprite, src.id)[0];


								globalAction.CopyFile(sourceSpriteFile, destSpriteFile);
								globalAction.CopyFile(sourceAtlasFile, destAtlasFile);

								foreach (var texture in textures)
                                {
									globalAction.CopyFile(texture, FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), "sprites", newSprite.name, FileAPIPath.GetFileName(texture)));
                                }
         
                                //handle atomic resource creation.
                                ParentLinks.Add(dest, newSprite);
								newSprite.frames.Add(dest);
								break;
							}
						}
					}

					//per field conversion
					newSprite.gridX = sprite.gridX;
					//per field conversion
					newSprite.gridY = sprite.gridY;
					//per field conversion
					newSprite.height = sprite.height;
					//per field conversion
					newSprite.HTile = sprite.HTile;
					//per field conversion
					newSprite.preMultiplyAlpha = sprite.premultiplyAlpha;
					//per field conversion
					newSprite.swatchColours = (sprite.swatchColours != null) ? sprite.swatchColours.ToResourceList() : null;

					//per field conversion
					newSprite.swfPrecision = sprite.swfPrecision;

					//per field conversion
					newSprite.textureGroupId = CheckAndFindReference(sprite.textureGroupId, _project, true) as GMTextureGroup;

					//per field conversion
					newSprite.userSetLength = sprite.userSetLength;
					//per field conversion
					newSprite.VTile = sprite.VTile;
					//per field conversion
					newSprite.width = sprite.width;
					//swf and spine sprites get their origin updated once all resources are loaded
					if (newSprite.type == eGMSpriteType.SWF || newSprite.type == eGMSpriteType.Spine)
					{
						SWFAndSpineSprites.Add(newSprite);

					}
					else
						UpdateSpriteOrigin(newSprite);
					return newSprite;
				}
				case "GMSpriteFrame_Model":
				{
					var frame = model as MVCFormat.GMSpriteFrame_Model;
					var newFrame = new GMSpriteFrame();

					InProgress.Push(new Guid2Resource(id, newFrame));

					newFrame.name = frame.id.ToString();
					newFrame.compositeImage = CheckAndFindReference(frame.compositeImage.id, _project, false) as GMSpriteBitmap;
					// The composite image has no layer. It is the flattened image that the
					// per-layer images are copied from.
					newFrame.compositeImage.name = "imported";
					newFrame.compositeImage.FrameId = newFrame;
					//imageid can be null. this is the composite image which all other images will copy from
					newFrame.compositeImage.LayerId = null;

					ParentLinks.Add(newFrame.compositeImage, newFrame);
					//per field conversion
					newFrame.images = new ResourceList<GMSpriteImage>();

					foreach (MVCFormat.GMSpriteImage_Model value in frame.images)
					{
						GMSpriteImage newValue = CheckAndFindReference(value.id, _project, false) as GMSpriteImage;
						newValue.FrameId = newFrame;
						//we can't actually convert the layerid to an imagelayer, because someone could delete this layer, but keep the data
						//so we will need to go full.
						newValue.LayerId = CheckAndFindReference(value.LayerId, _project, false) as GMImageLayer;
						//handle atomic resource creation.
						ParentLinks.Add(newValue, newFrame);
						newFrame.images.Add(newValue);
					}
					return newFrame;
				}
				case ("GMSpriteImage_Model"):
				{
					var image = new GMSpriteImage();
					InProgress.Push(new Guid2Resource(id, image));
					return image;
				}
				case ("GMSpriteBitmap_Model"):
				{
					var bitmap = new GMSpriteBitmap();
					InProgress.Push(new Guid2Resource(id, bitmap));
					return bitmap;
				}
				case "GMSound_Model":
				{
					var sound = model as MVCFormat.GMSound_Model;
					var newSound = new GMSound();

					InProgress.Push(new Guid2Resource(id, newSound));

					newSound.name = sound.resourceName();

					newSound.audioGroupId = CheckAndFindReference(sound.audioGroupGuid, _project, true) as GMAudioGroup;

					newSound.bitDepth = sound.bitDepth;

					// The old bit rate is turned into a quality step of 64 per step, capped at 6.
					// For example, 128 gives 2, 192 gives 3, and 512 would give 8 but is capped to
					// 6. Integer division truncates, so 100 gives 1.
					newSound.compressionQuality = Math.Min(sound.bitRate / 64, 6);

					newSound.compression = sound.kind;

					newSound.preload = sound.preload;

					newSound.sampleRate = sound.sampleRate;

					newSound.volume = sound.volume;

					//changed during here, so we need to keep track of project
					newSound.project = _project;

					//target the expected output
					newSound.soundFile = newSound.name;
					// The sound file is named after the resource. The copy below uses the same
					// name, so the two must stay in step.
					newSound.channelFormat = sound.type;

					//copy sound file
					string destpath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newSound.GetDirectory(), newSound.name);
					// Copies go through the shared source-control action opened in the Resources
					// state. globalAction must be non-null before any conversion that copies files
					// runs.
					globalAction.CopyFile(ResourceManager.GetSoundPath(sound.id), destpath);

					return newSound;
				}
				case ("GMTextureGroup_Model"):
				{
					var group = model as MVCFormat.GMTextureGroup_Model;
					var newGroup = new GMTextureGroup();

					InProgress.Push(new Guid2Resource(id, newGroup));
					//per field conversion
					newGroup.name = group.groupName;

					//per field conversion
					newGroup.autocrop = group.autocrop;

					//per field conversion
					newGroup.border = group.border;

					//per field conversion
					newGroup.isScaled = group.scaled;

					//per field conversion
					newGroup.mipsToGenerate = group.mipsToGenerate;

					//per field conversion
					typeof(GMTextureGroup).GetProperty("targets").SetValue(newGroup, group.targets);

					//per field conversion
					newGroup.groupParent = CheckAndFindReference(group.groupParent, _project, false) as GMTextureGroup;

					return newGroup;
				}
				case ("GMTileAnimation_Model"):
				{
					var tile = model as MVCFormat.GMTileAnimation_Model;
					var newTile = new GMTileAnimation();

					InProgress.Push(new Guid2Resource(id, newTile));

					newTile.name = tile.name;

					newTile.frames = tile.frames;

					return newTile;
				}
				case ("GMTileSet_Model"):
				{
					//kind of hefty but still fine.

					var tileset = model as MVCFormat.GMTileSet_Model;
					var newTileSet = new GMTileSet();

					InProgress.Push(new Guid2Resource(id, newTileSet));
					//per field conversion
					newTileSet.name = tileset.resourceName();
					//per field conversion
					newTileSet.autoTileSets = new ResourceList<GMAutoTileSet>();
					foreach (MVCFormat.GMAutoTileSet_Model value in tileset.auto_tile_sets)
					{
						GMAutoTileSet newValue = CheckAndFindReference(value.id, _project, false) as GMAutoTileSet;
						ParentLinks.Add(newValue, newTileSet);
						newTileSet.autoTileSets.Add(newValue);
					}


					//per field conversion
					newTileSet.macroPageTiles = new TileMap(tileset.macroPageTiles.Tiles);

					//per field conversion
					newTileSet.out_tilehborder = tileset.out_tilehborder;

					//per field conversion
					newTileSet.out_tilevborder = tileset.out_tilevborder;

					//per field conversion
					newTileSet.out_columns = tileset.out_columns;

					//per field conversion
					newTileSet.spriteId = CheckAndFindReference(tileset.spriteId, _project, true) as GMSprite;

					//per field conversion
					newTileSet.spriteNoExport = tileset.sprite_no_export;

					//per field conversion
					newTileSet.textureGroupId = CheckAndFindReference(tileset.textureGroupId, _project, true) as GMTextureGroup;

					//per field conversion
					newTileSet.tileAnimation = new TileAnimation(tileset.tile_animation.GetFrameData());
					newTileSet.tileAnimationFrames = new ResourceList<GMTileAnimation>();
					foreach (MVCFormat.GMTileAnimation_Model value in tileset.tile_animation_frames)
					{
						GMTileAnimation newValue = CheckAndFindReference(value.id, _project, false) as GMTileAnimation;
						ParentLinks.Add(newValue, newTileSet);
						newTileSet.tileAnimationFrames.Add(newValue);
					}

					//per field conversion
					newTileSet.tileAnimationSpeed = tileset.tile_animation_speed;

					//per field conversion
					newTileSet.tileHeight = tileset.tileheight;

					//per field conversion
					newTileSet.tilehsep = tileset.tilehsep;

					//per field conversion
					newTileSet.tilevsep = tileset.tilevsep;

					//per field conversion
					newTileSet.tileWidth = tileset.tilewidth;

					//per field conversion
					newTileSet.tilexoff = tileset.tilexoff;

					//per field conversion
					newTileSet.tileyoff = tileset.tileyoff;

					//per field conversion
					newTileSet.tile_count = tileset.tile_count;

					{
						string destpath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newTileSet.GetDirectory(), "output_tileset.png");
						if (FileAPI.FileSystem.FileExists(ResourceManager.GetTileMapPath(tileset.id)).wait() == FileAPI.FileError.Success)
						{
							globalAction.CopyFile(ResourceManager.GetTileMapPath(tileset.id), destpath);
						}
					}
					return newTileSet;
				}
				case ("GMTimeline_Model"):
				{
					var timeline = model as MVCFormat.GMTimeline_Model;
					var newTimeline = new GMTimeline();

					InProgress.Push(new Guid2Resource(id, newTimeline));
					newTimeline.name = timeline.resourceName();

					foreach (GMMoment_Model value in timeline.momentList)
					{
						var newMoment = new GMMoment();

						//per field conversion
						newMoment.moment = value.moment;

						//per field conversion
						newMoment.evnt = CheckAndFindReference(value.evnt.id, _project, false) as GMEvent;
						// The moment owns its event, so the event's parent is cleared. The moment
						// itself is parented to the timeline through ParentLinks.
						newMoment.evnt.parent = null;

						//copy the code
						//too many variations to make this work with macro products, just change macros for a raw path
						string destCodePath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(_project.pathToYYP), newTimeline.GetDirectory(), "moment_" + value.moment + ".gml");
						//needs upgrade path to project
						string sourceCodePath = ResourceManager.GetTimelineCodePath(timeline.id, value.evnt.id);
						if (newMoment.evnt.isDnD)
							ConvertDnDApplyTos("moment", sourceCodePath, destCodePath);
						else
							globalAction.CopyFile(sourceCodePath, destCodePath);

						ParentLinks.Add(newMoment, newTimeline);
						newTimeline.momentList.Add(newMoment);
					}
					return newTimeline;
				}
			}

			// This point is reached only when no case matched the model's type name. Such a model
			// is reported and dropped, and it gets no InProgress entry.
			string resName = resource?.resourceName();
			StudioConsole.WriteLine("Unknown Resource for " + resName + " of type " + (resource != null ? resource.modelName : "Unknown"));
			return null;
		}

		/// <summary>
		/// Rewrites each DnD apply-to GUID in the source to the name of the resource it resolves
		/// to, then writes the result to _destPath. A read failure leaves the text empty, and an
		/// empty file is still written.
		/// </summary>
		static void ConvertDnDApplyTos(string _funcName, string _srcFile, string _destPath)
		{
			//Do regex string replace on the matching function name. Needs to be with regex
			//and _only_ on the function name. This is done with GMLParser
			string srcFile = string.Empty;
			global::Core.CoreOS.FileAPI.FileOpCompleteCallback SrcFileRead = (_result, _userData) =>
			{
				srcFile = _result as string;
			};
			global::Core.CoreOS.FileAPI.FileOpErrorCallback SrcFileReadError = (_result, _message, _userData) =>
			{
			};
			FileAPI.FileSystem.ReadText(_srcFile, SrcFileRead, SrcFileReadError).wait();

			GMLInfo Result = GMLParserFactory.New().Parse(srcFile, _srcFile, _funcName, false, false, false);
			Dictionary<string, string> guidNameMap = new Dictionary<string, string>();
			foreach (YYDocEntry docEntry in Result.m_docEntries)
			{
				if (docEntry.Type == EDocTypes.DnDApplyTo)
				{
					//this could be self or other. 
					Guid lookupResource = Guid.Empty;
					// "self" and "other" are keywords, not references. Any other value that does
					// not parse as a guid is left as text.
					if (docEntry.Value != "other" && docEntry.Value != "self")
					{
						try {
							lookupResource = new Guid(docEntry.Value);
						} catch (Exception ) {}
					}
					if (Guid.Empty != lookupResource)
					{
						string name = CheckAndFindReference(lookupResource, mProject)?.name;
						//although it should. resolving the reference should have created the resource already
						//if it didn't. well
						string val = null;
						if (guidNameMap.TryGetValue(docEntry.Value, out val))
						{
							if (val != name)
							{
								StudioConsole.WriteLine("DnDApplyTo: found a resource with two different names. GUID: " + docEntry.Value.ToString() + ", Existing: " + val + ", Expected: " + name );
							}
						}
						else
						{
							// The first name found for a GUID is the one kept. A later mismatch is
							// only logged.
							guidNameMap.Add(docEntry.Value, name);
						}

					}
				}
			}

			//resolve them.
			foreach (var guid in guidNameMap)
			{ 
				// The replacement is plain text across the whole file, not limited to apply-to
				// entries. Any other occurrence of the same GUID string is renamed as well.
				srcFile = srcFile.Replace(guid.Key, guid.Value);
			}

			//write it back out.
			FileAPI.FileSystem.CreateDirectory(Path.GetDirectoryName(_destPath)).wait();
			FileAPI.FileSystem.WriteText(_destPath, srcFile, eFileMode.Create).wait();
		}

		/// <summary>
		/// Wraps an old script body in "function &lt;name&gt;(argument0, ...) { ... }". Leading ///
		/// comments that are not DnD are kept above the function. If the script carries DnD data, a
		/// Function action header is emitted as well.
		/// </summary>
		static void ConvertScript(string _funcName, string _srcName, string _destName)
		{

			//wrap the old script body in a function declaration of the script's name
			string srcFile = string.Empty; 
			global::Core.CoreOS.FileAPI.FileOpCompleteCallback SrcFileRead = (_result, _userData) =>
			{
				srcFile = _result as string;
			};
			global::Core.CoreOS.FileAPI.FileOpErrorCallback SrcFileReadError = (_result, _message, _userData) =>
			{
			};
			FileAPI.FileSystem.ReadText(_srcName, SrcFileRead, SrcFileReadError).wait();

			GMLInfo Result = GMLParserFactory.New().Parse(srcFile, _srcName, _funcName, false, false, false);

			string[] lines = srcFile.Split(new string[] {"\r\n", "\n\r", "\r", "\n"}, StringSplitOptions.None);  
			bool hasDnDInfo = false;
			int numActions = 0;
			List<int> parentInfo = new List<int>();
			bool hasParent = false;
			int line_hash = -1;

			foreach (var docEntry in Result.m_docEntries)
			{
				switch (docEntry.Type)
				{
					case EDocTypes.DnDAction:
						numActions += 1;
						// A DnD action whose block had no DnDParent entry gets its hash line
						// recorded. The body pass then adds a parent tag pointing at the new
						// wrapping Function action.
						if (line_hash != -1 && !hasParent) {
							parentInfo.Add(line_hash);
						}
						hasParent = false;
						break;
					case EDocTypes.DnDParent:
						hasParent = true;
						break;
					case EDocTypes.DnDHash:
						// The recorded line is compared with i + 1 in the body loop, which treats
						// parser lines as 1-based. For example, a hash on parser line 5 matches
						// lines[4].
						line_hash = docEntry.RI.start.m_line;
						break;
					//these types mean that the script carries DnD data, so we export the function action for it
					case EDocTypes.DnDBreakpoint:
					case EDocTypes.DnDDisabled:
					case EDocTypes.DnDGroup:
					case EDocTypes.DnDArgument:
					case EDocTypes.DnDSaveInfo:
					case EDocTypes.DnDApplyTo:
					case EDocTypes.DnDVersion:
					case EDocTypes.DnDInput:
					case EDocTypes.DnDComment:
					case EDocTypes.DnDMaxEntry:
						hasDnDInfo = true;
						break;
				}
			}

			// The last action in the file has no following action to trigger the check in the
			// loop, so it is handled here.
			if (line_hash != -1 && !hasParent)
			{
				parentInfo.Add(line_hash);  
			}

			Random rand = new Random();

			// The new action hash is eight uppercase hex digits from a non-negative random int.
			// For example, 255 gives "000000FF". Every tagged child refers back to this value.
			string hashStr = string.Format("{0:X8}", rand.Next());
			bool hasContent = false;

			eCopyState state = eCopyState.JSDocComments;

			StringBuilder newSource = new StringBuilder();

			for (int i = 0; i < lines.Length; i++)
			{
				string stripped = lines[i].TrimStart();

				switch (state)
				{
					case eCopyState.JSDocComments:
					{
						// if this isn't a comment, then move on....
						if (stripped.StartsWith("///") && !stripped.Contains("@DnD"))
						{
							newSource.AppendLine(lines[i]);
							continue;
						}

						// Okay, we've left the comments
						state = eCopyState.InsertFunctionProlog;
						// The first line that is not a comment falls straight into the prolog, so
						// that line is copied by the body case rather than lost.
						goto case eCopyState.InsertFunctionProlog;
					}
					case eCopyState.InsertFunctionProlog:
					{
						int numArguments = Result.GetOldNumArgumentsForScript();

						if (hasDnDInfo)
						{
							newSource.AppendFormat("///@DnDAction : EvdaRen Games.Common.Function"); newSource.AppendLine();
							// Version 1 marks this as the backwards-compatible form of the
							// Function action.
							newSource.AppendFormat("///@DnDVersion : 1"); newSource.AppendLine(); // This is the backwards compatible code, so we are version 1
							newSource.AppendFormat("///@DnDHash : {0}", hashStr); newSource.AppendLine();
							newSource.AppendFormat("///@DnDInput : {0}", numArguments); newSource.AppendLine();

							newSource.AppendFormat("///@DnDArgument : \"funcName\" \"{0}\"", _funcName); newSource.AppendLine();

							for (int arg = 0; arg < numArguments; arg++)
							{
								// Argument keys follow the action's naming. Argument 0 is "arg",
								// argument 1 is "arg_1", argument 2 is "arg_2", and each maps to
								// argumentN.
								newSource.AppendFormat("///@DnDArgument : \"arg{0}\" \"argument{1}\"", (arg == 0) ? "" : string.Format("_{0}", arg), arg); newSource.AppendLine();
							}
						}

						newSource.AppendFormat("function {0}(", _funcName);

						hasContent = true;

						for (int arg = 0; arg < numArguments; arg++)
						{
							if (arg != 0)
								newSource.Append(", ");
							newSource.AppendFormat("argument{0}", arg);
						}

						newSource.AppendLine(") {");

						state = eCopyState.Body;
						goto case eCopyState.Body;
					}
					case eCopyState.Body:
					{
						// Lines starting with '#', such as regions and macros, and blank lines are
						// not indented. Every other line gets one tab inside the function.
						if (!stripped.StartsWith("#") && !string.IsNullOrEmpty(stripped))
							newSource.Append("\t");
						newSource.AppendLine(lines[i]);

						//needs parent info
						if (parentInfo.Contains(i+1)) {
							newSource.Append("\t");
								
							int indexOfComment = lines[i].IndexOf("///");
							// The text before the /// is copied less one character, and that copy
							// only happens when the comment does not start the line.
							if (indexOfComment > 0)
								newSource.Append(lines[i].Substring(0, indexOfComment-1));

							newSource.AppendFormat("/// @DnDParent : {0}", hashStr); newSource.AppendLine();
						}
						break;
					}
				}
			}

			newSource.AppendLine();

			if (Result.m_comments.Count > 0)
			{
				var lastComment = Result.m_comments[Result.m_comments.Count - 1];
				if (lastComment.end_index > srcFile.Length)
				{
					if (srcFile[lastComment.start_index] == '/' && srcFile[lastComment.start_index + 1] == '*')
					{
						newSource.AppendFormat("/* end {0} */", _funcName);
					}
				}
			}


			// A file with only leading comment lines never reaches the prolog. In that case no
			// function is opened and no closing brace is written.
			if (hasContent)
			{
				newSource.AppendLine();
				newSource.AppendLine("}");
			}

			//write it back out.
			FileAPI.FileSystem.CreateDirectory(Path.GetDirectoryName(_destName)).wait();
			FileAPI.FileSystem.WriteText(_destName, newSource.ToString(), eFileMode.Create).wait();
		}
		#endregion
		#region Options

		static ResourceBase ConvertOptions(GMOptionsBase_Model _model, GMResourceInfo_Model _info)
		{
			ResourceBase newOpts = null;
			switch (_model.modelName)
			{
				case "GMAmazonFireOptions":
					newOpts = new GMAmazonFireOptions();
					break;
				case "GMAndroidOptions":
					newOpts = new GMAndroidOptions();
					break;
				case "GMHtml5Options":
					newOpts = new GMHtml5Options();
					break;
				case "GMiOSOptions":
					newOpts = new GMiOSOptions();
					break;
				case "GMLinuxOptions":
					newOpts = new GMLinuxOptions();
					break;
				case "GMMacOptions":
					newOpts = new GMMacOptions();
					break;
				case "GMMainOptions":
					newOpts = new GMMainOptions();
					break;
				case "GMPS4Options":
					newOpts = new GMPS4Options();
					break;
				case "GMPS5Options":
					newOpts = new GMPS5Options();
					break;
				case "GMSwitchOptions":
					newOpts = new GMSwitchOptions();
					break;
				case "GMtvOSOptions":
					newOpts = new GMtvOSOptions();
					break;
				case "GMWindowsOptions":
					newOpts = new GMWindowsOptions();
					break;
				case "GMXboxSeriesXSOptions":
					newOpts = new GMXboxSeriesXSOptions();
					break;
				case "GMWasmOptions":
					newOpts = new GMWasmOptions();
					break;
				case "GMOperaGXOptions":
					newOpts = new GMOperaGXOptions();
					break;
				default:
					NorraVio.BreakDebugger("Unknown options type: " + _model.modelName);
					return null;
			}

			InProgress.Push(new Guid2Resource(_model.id, newOpts));
			//copy every declared property that shares its name with one on the model
			var modelProperties = _model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			var optProperties = newOpts.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			foreach (var moP in modelProperties) {
				var moPGet = moP.GetMethod;
				foreach (var optProp in optProperties) {
					if (optProp.Name == moP.Name) {
						var optPropSet = optProp.SetMethod;
						var value = moPGet.Invoke(_model, null);
						if (value is BuildVersion) {
							optPropSet.Invoke(newOpts, new object[] { (value as BuildVersion).ToString() });
						} else if (value is Colour) {
							optPropSet.Invoke(newOpts, new object[] { (value as Colour).Value});
						} else { 
							optPropSet.Invoke(newOpts, new object[] { value });
						}
						break;
					}	
				}
			}

			newOpts.name = _model.name;

			// The options folder name is the model name with "GM" and "Options" removed and then
			// lowercased. For example, "GMAndroidOptions" becomes "android". Every "GM" in the
			// name is removed, not only a leading one.
			string optModelName = _model.modelName.Replace("GM", "");
			optModelName = optModelName.Replace("Options", "");
			optModelName = optModelName.ToLower();

			var pathOptions = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(mProject.pathToYYP), "options", optModelName);
			var oldPathOptions = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ResourceManager.GetFullProjectPath(ResourceManager.ProjectController)),"options",optModelName);
			if (FileIO.CheckFolderExists(oldPathOptions))
			{
				SourceControlAction action = new SourceControlAction("ProjectConversion::Copy " + _model.name + " Options");
				action.CopyDirectory(oldPathOptions, pathOptions);
				action.End(true);
			}

			//even though we cloned the main options manually, we still need to clone their audio group refs
			var gmm = _model as MVCFormat.GMMainOptions_Model;
			if (gmm != null)
			{
				// The main options own the audio and texture groups, so they are converted and
				// added here. Because they are then linked, the main resource loop skips them.
				foreach (var value in gmm.audio_options.audioGroups)
				{
					var newValue = CheckAndFindReference(value.id, mProject, false);
					if (ProjectManager.AddResourceToProject(mProject, newValue))
					{
						SetupResourceConfigs(newValue, value.id, GetPropertyRemaps(newValue.GetType()));
					}
				}

				foreach (var value in gmm.graphics_options.textureGroups)
				{
					var newValue = CheckAndFindReference(value.id, mProject);
					if (ProjectManager.AddResourceToProject(mProject, newValue))
					{
						SetupResourceConfigs(newValue, value.id, GetPropertyRemaps(newValue.GetType()));
					}
				}
			}


			return newOpts;
		}
	#endregion

		/// <summary>
		/// Parents the new counterpart of _child under _parent and gives it the next number in the
		/// order map, recursing into old folders. Options and included files return null because
		/// the new format creates their placement itself.
		/// </summary>
		static ResourceBase ParentResource(Guid _child, ResourceBase _parent, GMProject _project, string _withTag = null)
		{
			ModelBase model_child = ResourceManager.RetrieveResource(_child);
			GMFolder_Model child_folder = model_child as GMFolder_Model;
			if (model_child == null)
			{
				StudioConsole.WriteLine("ResourceConversion.ParentResource: child with id '" + _child.ToString() + "' on parent folder with name: '" + _parent.name + "' has no model");
				return null;
			}
			//We preserve the names of resources, so as long as we parent them all the names are validated in the new regime
			ResourceBase child = CheckAndFindReference(_child, _project);
			if (null != child)
			{
				if (typeof(GMOptionsBase).IsAssignableFrom(child.GetType()) || child.GetType() == typeof(GMIncludedFile))
				{
					return null;// because we create this automatically in the _new_ format. We don't need to do anything here.
				}
				else
				{
					MVCFormat.GMRoom_Controller controller = model_child.controller as MVCFormat.GMRoom_Controller;

					child.parent = _parent;
					if (_withTag != null)
						child.AddTag(_withTag);

					// Order numbers are handed out as each resource is parented. With a
					// depth-first walk this gives tree order: for example, a folder gets 0, its
					// first child 1, and the next sibling folder 2.
					ResourceOrderMap[child] = ResourceOrderMap.Count();

					if (null != child_folder)
					{
						string displayedName = null;

						if (!String.IsNullOrEmpty(child_folder.localisedFolderName) && Language.HasString(child_folder.localisedFolderName))
						{
							displayedName = Language.GetString(child_folder.localisedFolderName);
						}
						else
						{
							// A slash in an old folder name is replaced with an underscore. For
							// example, "Enemies/Boss" becomes "Enemies_Boss".
							displayedName = child_folder.folderName.Replace('/', '_');
						}

						child.name = displayedName;

						foreach (Guid childId in child_folder.children)
						{
							ParentResource(childId, child, _project, _withTag);
						}
					}
					if (null != controller)
					{
						// The hidden "-room" folder is parented beside the room, not inside it,
						// and renamed to the room's name. If that folder was one of the skipped
						// filter types, ParentResource returns null and the rename throws.
						MVCFormat.GMFolder_Controller roomFolder = ResourceManager.RetrieveResourceByName(controller.id.ToString() + "-room") as MVCFormat.GMFolder_Controller;
						if (roomFolder != null)
						{
							ResourceBase roomFolderResource = ParentResource(roomFolder.id, _parent, _project, _withTag);
							roomFolderResource.name = controller.name;
						}
					}
				}					
			}
			else
			{
				//folder
				if (child_folder != null && ("GMNineSlice" == child_folder.filterType ||
					"GMAudioEmitter" == child_folder.filterType ||
					"GMParticleSystem" == child_folder.filterType ||
					"GMAnimCurve" == child_folder.filterType ||
					"GMIncludedFile" == child_folder.filterType))
					return null;
				NorraVio.BreakDebugger("Cannot find " + model_child.modelName);
			}
			return child;
		}

		static ResourceBase CheckAndFindReference(Guid _id, GMProject _project, bool _addToProject = true)
		{
			// An empty guid means "no reference" in the old format. It maps to null and never
			// triggers a conversion.
			if (Guid.Empty == _id)
				return null;

			//Allows us to create all reference objects in order we do need to be careful of cyclic references (not allowed in GMS SDK)
			Guid2Resource ret = InProgress.ToList().Find(x => x.guid == _id);
			// Looking in the in-progress stack first is what lets cyclic or backward references
			// resolve. A resource that is still being built is handed out half-filled instead of
			// being converted a second time. Without this step, two resources that point at each
			// other would recurse until the stack overflows.
			if (ret != null)
			{
				return ret.res;
			}

			//if its resolved we need not convert it again. we don't need to worry about null references, those are real null refernce
			ResourceBase res = null;
			// A link stored as null is not treated as resolved. The lookup goes on to try a
			// by-name group match or a fresh conversion.
			if (ResourceLinks.TryGetValue(_id, out res) && res != null)
				return res;

			ModelBase model = IDE.ms_ModelManager.FindObject<ModelBase>(_id);
			var group = model as GMBaseGroup_Model;


			if (group != null)
			{
				if (group is GMTextureGroup_Model)
				{
					// Texture and audio groups are matched by name against groups already on the
					// project. An existing group is reused rather than duplicated, which matters
					// when options files cloned from the save path already define them.
					res = _project.TextureGroups.Find((x) => x.name == group.groupName);
				}
				else if (group is GMAudioGroup_Model)
				{
					res = _project.AudioGroups.Find((x) => x.name == group.groupName);
				}

			}

			//an existing group of the same name is reused
			if (res != null)
				return res;
			//We need to be able to resolve references on the fly so custom orderings from global resource spaces 
			//are able to workout weird situations (i.e. room instances referring to objects with a later guid, which ise bad)
			var createdResource = ConvertResource(_id, _project);
			//we can fail and create a null resource, this can happen if references don't exist. i.e. incomplete project resources
			if (createdResource == null)
			{
				//We should try to get a non-null one, otherwise it will just be null
				if (group != null)
				{
					// When a group reference cannot be converted, the first group on the project
					// is substituted, so sounds and sprites still end up with a usable group. If
					// the project has no groups, FirstOrDefault gives null.
					if (group is GMTextureGroup_Model )
					{
						return _project.TextureGroups.FirstOrDefault();
					}
					else if (group is GMAudioGroup_Model)
					{
						return _project.AudioGroups.FirstOrDefault();
					}
				}
				return null;
			}


			//because we can actually convert in a backwards way because of casual resource references we need to 
			//check before we have added it
			if (_addToProject)
			{
				if (!ProjectManager.AddResourceToProject(_project, createdResource))
				{
					NorraVio.BreakDebugger("Already have this resource on the project?");
				}
				else
				{
					//its now fully resolved, so we can now try to parse configs for the resource, which is yucky.
					SetupResourceConfigs(createdResource, _id, GetPropertyRemaps(createdResource.GetType()));
				}
			}

			// The link is recorded even when _addToProject is false. Later lookups for the same
			// guid then return this instance instead of converting it again.
			AddLink(createdResource, _id);

			return createdResource;
		}

		static GMBaseTrack FillBaseTrack(GMBaseTrack _track, MVCFormat.GMBaseTrack_Model _model, GMProject _project)
		{
			_track.name = _model.name;
			_track.builtinName = _model.builtinName;
			_track.traits = _model.traits;
			_track.interpolation = _model.interpolation;
			//track's have both sub tracks and modifiers/actions. the model sytem discriminates between the data
			//so we need to fix that up manually
			if (_model.tracks != null)
			{
				_track.tracks = new ResourceList<GMBaseTrack>();
				foreach (GMBaseTrack_Model value in _model.tracks)
				{
					GMBaseTrack newValue = CheckAndFindReference(value.id, _project, false) as GMBaseTrack;
					ParentLinks.Add(newValue, _track);
					_track.tracks.Add(newValue);
				}
			}
			if (_model.events != null)
			{
				_track.events = new ResourceList<GMEvent>();
				foreach (MVCFormat.GMEvent_Model value in _model.events)
				{
					GMEvent newValue = CheckAndFindReference(value.id, _project, false) as GMEvent;
					ParentLinks.Add(newValue, _track);
					_track.events.Add(newValue);
				}
			}

			_track.modifiers = new ResourceDictionary<Type, IModifier>();

			return _track;
		}

		static void CreateConfigs(GMProject _project, MVCFormat.GMProject_Model _oldProject)
		{
			foreach (string config in _oldProject.configs)
			{
				// Config names may be encoded as a path (they are for targets)
				string[] names = config.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
				if (names.Length >= 2)
				{
					var name = names[names.Length - 1];
					var parentName = names[names.Length - 2];

					// first child of the root config goes under Default
					if (parentName == _oldProject.configs[0])
					{
						parentName = "Default";
					}

					// Create all new parent configs (if necessary)
					while (!_project.HasConfig(parentName))
					{
						// search back up the path for a parent that already exists
						for (int i = names.Length - 3; i >= 0; --i)
						{
							var parent = names[i];
							if (i == 0)
							{
								parent = "Default";
							}
							if (_project.HasConfig(parent))
							{
								// walk back down the path creating configs until we reach our parent
								while (parent != parentName)
								{
									_project.CreateConfig(names[++i], parent);
									parent = names[i];
								}
								parentName = parent;
								break;
							}
						}
					}

					// Create this config as a child of its parent. All are done now
					_project.CreateConfig(name, parentName);
				}
			}
		}

		static void SetupResourceConfigs(ResourceBase _res, Guid _id, Dictionary<string, string> _remaps)
		{
			//GMS1 compatibility doesn't have configs
			ModelBase model = IDE.ms_ModelManager.FindObject<ModelBase>(_id);
			if (model == null)
				return;
			// Each config delta is applied while that config is active, so property sets land in
			// the config instead of in the base values.
			foreach (KeyValuePair<string, ConfigDelta> kvp in model.ConfigDeltas)
			{
				//inherited deltas are not needed anymore, configs do this implicitly
				if (kvp.Key != "inherited")
				{

					mProject.SetConfig(kvp.Key);

					foreach (KeyValuePair<string, object> pair in kvp.Value.AsDictionary())
					{
						string propName = pair.Key;

						// Renamed properties are translated through PropertyRemaps. For example, a
						// sound's "audioGroupGuid" delta is written to "audioGroupId".
						if (_remaps != null && _remaps.ContainsKey(pair.Key))
							propName = _remaps[pair.Key];

						// Delta keys with no matching property on the new type are dropped without
						// notice.
						PropertyInfo prop = _res.GetType().GetProperty(propName);

						if (null != prop)
						{
							if (pair.Value is BuildVersion)
							{
								//we don't store versions, we store strings
								prop.SetValue(_res, (pair.Value as BuildVersion).ToString());
							}
							else if (pair.Value is Guid)
							{
								// A guid delta is a reference. It is resolved, and converted if
								// necessary, before it is assigned.
								prop.SetValue(_res, CheckAndFindReference((Guid)pair.Value, mProject));
							}
							else if (pair.Value is Colour)
							{
								prop.SetValue(_res, (pair.Value as Colour).Value);
							}
							else
							{
								prop.SetValue(_res, pair.Value);
							}
						}
						
					}

				}
			}
			//restore to a sane default to prevent config leak
			mProject.SetConfig("Default");
		}

		#region Sprite helpers
		/// <summary>
		/// Returns the leaf image layers of a sprite in order, with folder layers expanded
		/// depth-first and left out themselves. For example, [A, Folder[B, C], D] gives [A, B, C,
		/// D].
		/// </summary>
		static List<GMImageLayer> GetFlatLayerListModel(GMSprite _res)
		{
			GMSprite pThis = _res;
			List<GMImageLayer> list = new List<GMImageLayer>();
			if (pThis.layers != null && pThis.layers.Any<GMImageLayer>())
			{
				foreach (GMImageLayer layer in pThis.layers)
				{
					GMImageFolderLayer asFolder = layer as GMImageFolderLayer;
					if (null != asFolder)
					{
						List<GMImageLayer> cur = GetLayersRecursive(asFolder);
						if (null != cur)
							list.AddRange(cur);
					}
					else
					{
						list.Add(layer);
					}
				}
			}

			return list;
		}

		static List<GMImageLayer> GetLayersRecursive(GMImageFolderLayer _res)
		{
			GMImageFolderLayer pThis = _res;
			// An empty or missing folder yields null. Callers skip null instead of treating it as
			// an empty list.
			if (null == pThis.layers || !pThis.layers.Any())
				return null;
			List<GMImageLayer> list = new List<GMImageLayer>();
			foreach (GMImageLayer layer in pThis.layers)
			{
				GMImageFolderLayer asFolder = layer as GMImageFolderLayer;
				if (null != asFolder)
				{
					List<GMImageLayer> cur = GetLayersRecursive(asFolder);
					if (null != cur)
					{
						foreach (GMImageLayer l in cur)
							list.Add(l);
					}
				}
				else
				{
					list.Add(layer);
				}
			}

			return list;
		}

		/// <summary>
		/// Maps the sequence origin onto one of nine anchor points, or UserDefined. Half sizes use
		/// integer division: for example, a 33x33 sprite has centre (16,16), so an origin of
		/// (16,16) is MiddleCenter and (17,17) is UserDefined.
		/// </summary>
		static void UpdateSpriteOrigin(GMSprite _res)
		{
			GMSprite pThis = _res;
			//gms1 projects, or incorrectly save project might miss sequence
			if (null == pThis.sequence)
				return;

			int xorigin = pThis.sequence.xorigin;
			int yorigin = pThis.sequence.yorigin;
			int width = pThis.width;
			int height = pThis.height;
			int hw = pThis.width / 2;
			int hh = pThis.height / 2;

			eOrigin origin;
			if (xorigin == 0 && yorigin == 0)
				origin = eOrigin.TopLeft;
			else if (xorigin == hw && yorigin == 0)
				origin = eOrigin.TopCenter;
			else if (xorigin == width && yorigin == 0)
				origin = eOrigin.TopRight;
			else if (xorigin == 0 && yorigin == hh)
				origin = eOrigin.MiddleLeft;
			else if (xorigin == hw && yorigin == hh)
				origin = eOrigin.MiddleCenter;
			else if (xorigin == width && yorigin == hh)
				origin = eOrigin.MiddleRight;
			else if (xorigin == 0 && yorigin == height)
				origin = eOrigin.BottomLeft;
			else if (xorigin == hw && yorigin == height)
				origin = eOrigin.BottomCenter;
			else if (xorigin == width && yorigin == height)
				origin = eOrigin.BottomRight;
			else
				origin = eOrigin.UserDefined;

			//only set the origin when it changed
			if (pThis.origin != origin)
				pThis.origin = origin;
		}
		#endregion

		#region Helper types
		/// <summary>
		/// Pairs an old guid with the new resource being built for it. It is used on the
		/// in-progress stack for cycle lookups and for the self-collision check.
		/// </summary>
		class Guid2Resource
		{
			public Guid2Resource(Guid _guid, ResourceBase _res)
			{
				guid = _guid;
				res = _res;
			}
			public ResourceBase res;
			public Guid guid;
		}
     
        #endregion

        static SourceControlAction globalAction = null;

    }
}
