/*
 * Builds a new GMProject from the project models held by MVC.ResourceManager and
 * IDE.ms_ModelManager, rewriting script and event code and copying asset files into the new
 * project's folder before it is saved. Begin puts the resource tree in order in OrderedResources,
 * creates the project shell and its configs, then runs Update. Update is a state machine that
 * converts options and ordered resources, renames top-level folders, applies recorded parent
 * links, post-processes and saves. CheckAndFindReference resolves every reference between
 * resources, reusing half-built or finished conversions before converting on demand. All state is
 * static, so only one conversion runs at a time.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Threading.Tasks;

using Core.CoreOS.FileAPI;

using SolbeTec;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;
using SolbeTec.FileAPI;
using SolbeTec.TextEditor;
using SolbeTec.GMLParserLibrary;
using SolbeTec.GMLParserLibrary.GMLLexer;

namespace SolbeTec.ResourcesNOV23
{
	/// <summary>
	/// Every member is static and works on the shared fields below. Begin refuses to start while
	/// isConverting is true, and Update empties the link tables when it finishes.
	/// </summary>
	public static class ProjectConversion
	{
		// ↓ Whether project conversion is in session
		public static bool	isConverting
		{
			// Set by Begin and cleared at the end of Update on both the success and the exception
			// path.
			get; private set;
		} = false;

		// ↓ Keeps track of whether current project conversion session is a success
		private static bool mIsSuccess	 			= false;

		// ↓ Keeps track of whether conversion is done for package
		private static bool mIsPackageConversion  	= false;

		// ↓ What to do after current project conversion session
		public delegate void ConversionCallback(GMProject _project, bool _wasSuccessful);

		// ↓ Links an old resource Guid with the new resource being converted
		private class Guid2Resource
		{
			/// <summary>
			/// InProgress holds these pairs so that a resource can be found by its old Guid while
			/// its own conversion is still running. This lets cyclic references resolve to the
			/// half-built object instead of recursing forever.
			/// </summary>
			public ResourceBase res;
			public Guid guid;

			public Guid2Resource(Guid _guid, ResourceBase _res)
			{
				guid = _guid;
				res = _res;
			}
		}

		// ↓ Conversion states
		private enum State {
			/// <summary>
			/// Update moves through these states in declaration order, one state per pass of its
			/// loop, until it reaches End.
			/// </summary>
			Begin,							// ↑ Project conversion has just began
			Resources,						// ↑ Convert all resources first
			FixFolders,						// ↑ Fix up folders
			FixParents,						// ↑ Assign parent to resources
			PostDeserialise,				// ↑ Post deserialise process
			Saving,							// ↑ Save all resources
			End								// ↑ Done
		};

		// ↓ Current conversion state
		private static State CurrentState = State.Begin;
		
		// ↓ Keeps track of converted resources by matching old resource Guid with new resource
		private static Dictionary<Guid, ResourceBase> ResourceLinks = new Dictionary<Guid, ResourceBase>();

		// ↓ Keeps track of converted resources linked by parent
		private static Dictionary<ResourceBase, ResourceBase> ParentLinks = new Dictionary<ResourceBase, ResourceBase>();

		// ↓ Special self events to patch with object's Guid later
		private static List<ResourceBase> SelfCollisionEvents = new List<ResourceBase>();

		// ↓ Parent resources that are currently in-progress
		private static Stack<Guid2Resource> InProgress = new Stack<Guid2Resource>();

		// ↓ Ordered resources
		private static List<Guid> OrderedResources = new List<Guid>();

		// ↓ Maps resource id to resource index from OrderedResources list
		private static Dictionary<ResourceBase, int> ResourceOrderMap = new Dictionary<ResourceBase, int>();

		// ↓ Sprites of type SWF and Spine
		private static List<GMSprite> SWFAndSpineSprites = new List<GMSprite>();

		// ↓ Source control action used for copying files during conversion
		private static SourceControlAction globalAction = null;

		// ↓ Handles some renamed properties
		private static Dictionary<Type, Dictionary<string, string>> PropertyRemaps = new Dictionary<Type, Dictionary<string, string>>() {
			{ typeof(GMSound), new Dictionary<string, string>() {
				{ "audioGroupGuid", "audioGroupId" }
			}},
			{ typeof(GMTextureGroup), new Dictionary<string, string>() {
				{ "scaled", "isScaled" }
			}}
		};

		/// <summary>
		/// Never returns null: types without an entry get an empty map, so callers can index into
		/// it directly. For example, GMSound maps a config-delta key "audioGroupGuid" to the
		/// property audioGroupId.
		/// </summary>
		private static Dictionary<string, string> GetPropertyRemaps(Type _type)
		{
			// PropertyRemaps is keyed by exact runtime type, so a subclass of GMSound or
			// GMTextureGroup gets an empty map rather than its base type's entries.
			return PropertyRemaps.ContainsKey( _type ) ? PropertyRemaps[ _type ] : new Dictionary<string, string>();
		}

		// ↓ Collect all root folders
		private static void FlattenResources(Guid _id)
		{
			// Depth-first walk that fills OrderedResources. Folders add only their children; rooms
			// add themselves and are then followed by their companion folder; anything else is
			// added as is. For root {sprite S, room R} where folder "R-room" holds layer L, the
			// order is S, R, L.
			MVC.ModelBase lModel = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(_id);

			// Ids with no model are skipped without a message, so they never enter
			// OrderedResources.
			if (lModel == null)
				return;

			GMFolder_Controller lFolderController = lModel.controller as GMFolder_Controller;
			GMRoom_Controller lRoomController = lModel.controller as GMRoom_Controller;

			// A model whose controller is neither a folder nor a room takes the final else branch,
			// so every non-folder leaf is added exactly where the walk reaches it.
			if (lFolderController != null)
			{
				foreach (Guid lChild in lFolderController.children)
					FlattenResources(lChild);
			}
			else if (lRoomController != null)
			{
				// ↑ Grab room folder
				GMFolder_Controller lRoomFolderController = MVC.ResourceManager.RetrieveResourceByName(lRoomController.id.ToString() + "-room") as GMFolder_Controller;

				// The room is added before its companion folder's contents so that the room is
				// converted ahead of the items stored beside it.
				OrderedResources.Add(_id);

				// The companion folder is found by the name "<room guid>-room". When no such
				// folder exists, only the room itself is recorded.
				if (lRoomFolderController != null)
					FlattenResources(lRoomFolderController.id);
			}
			else
				OrderedResources.Add(_id);
		}

		/// <summary>
		/// Entry point. _savePath names the new project and sets where files are written;
		/// _openProject is handed to ProjectInfo.Converting during post-deserialise;
		/// _packageConversion switches the options handling; _cb receives the result. The whole
		/// conversion runs synchronously inside this call.
		/// </summary>
		public static void Begin(string _savePath, bool _openProject = true, bool _packageConversion = false, ConversionCallback _cb = null)
		{
			// A second call during a running conversion returns without doing anything and without
			// invoking its callback.
			if (isConverting)
				return;

			isConverting = true;
			
			// The "Default" view's root folder defines the conversion order. The fallback below
			// only applies when that walk yields nothing.
			GMFolder_Controller lRootController = MVC.ResourceManager.GetRootFolderByViewName("Default");
			if (lRootController != null)
				FlattenResources(lRootController.id);

			// The fallback uses the keys of the project controller's resource dictionary, so the
			// order follows that dictionary rather than the tree.
			if (OrderedResources.Count == 0)
				OrderedResources = new List<Guid>(MVC.ResourceManager.ProjectController.resources.Keys);

			// mProject is the single target project. ConvertOptions, ConvertDnDApplyTos and
			// SetupResourceConfigs read it directly instead of taking a parameter.
			mProject = new GMProject();
			// The project is named after the save file with its extension removed, e.g.
			// ".../MyGame.yyp" gives "MyGame".
			mProject.name = FileAPIPath.GetFileNameWithoutExtension(_savePath);
			mProject.defaultScriptType = MVC.ResourceManager.ProjectController.IsDnDProject ? eDefaultScriptType.DnD : eDefaultScriptType.GML;

			mProject.AddOptions(_savePath);
			// Configs are rebuilt before any resource is converted, because SetupResourceConfigs
			// switches the project to each config by name while applying overrides.
			CreateConfigs(mProject, MVC.ResourceManager.ProjectModel);

			mIsPackageConversion = _packageConversion;

			if (mIsPackageConversion)
			{
				// Every serialisable type that derives from GMOptionsBase gets a default instance
				// added to storage, so a package has a full set of options without copying the old
				// ones.
				IEnumerable<SerialiseMetaData> lOptions = SerialiseInfo.MetaData().Where(_meta => _meta.type.IsSubclassOf(typeof(GMOptionsBase)));
				foreach (var lMeta in lOptions)
				{
					GMOptionsBase lOptionRes = EvdaRenActivator.CreateInstance(lMeta.type) as GMOptionsBase;
					mProject.AddResourceToStorage(lOptionRes, false);
				}
			}

			// Registering the save path here matters: nearly every converter builds its
			// destination file path from ProjectInfo.GetProjectPath of the new project.
			ProjectInfo.AddProjectPath(mProject, _savePath);

			// CurrentState is reset so Update always starts at Begin, whatever state a previous
			// run left behind.
			CurrentState = State.Begin;
			ProjectInfo.Converting = true;

			Update(_openProject, _cb);
		}

		/// <summary>
		/// Loops until CurrentState reaches End. Any exception thrown by a converter ends the loop,
		/// is printed, and clears the flags; the code after the try block then runs on both paths,
		/// clearing the link tables, invoking the callback and emptying OrderedResources.
		/// </summary>
		private static void Update(bool _openProject, ConversionCallback _cb)
		{
			try
			{
				while (State.End != CurrentState)
				{
					switch (CurrentState)
					{
						case State.Begin:
							{
								// The Begin state has no work of its own; it only moves to
								// Resources.
								CurrentState = State.Resources;
								break;
							}
						case State.Resources:
							{
								#region Convert All Resources To New Project
								// ------------------------------------------------------
								// ↓ 0: Convert all the options in project first, which are going to be most used resources
								if (!mIsPackageConversion)
								{
									// Old options are converted first. ConvertOptions also pulls
									// in the audio and texture groups listed by the main options,
									// so later resources can link to them.
									List<GMOptionsBase_Controller> lOptions = MVC.ResourceManager.RetrieveResourceListByType<GMOptionsBase_Controller>();
									foreach (var lOption in lOptions)
									{
										ResourceBase lRes = ConvertResource(lOption.id, mProject);

										// AddLink runs only when the resource was accepted.
										// AddLink is what pops the InProgress entry the converter
										// pushed.
										if (lRes != null && ProjectManager.AddResourceToProject(mProject, lRes))
										{
											AddLink(lRes, lOption.id);
											// Configs are applied after the resource joins the
											// project, with property names remapped for types
											// listed in PropertyRemaps.
											SetupResourceConfigs(lRes, lOption.id, GetPropertyRemaps(lRes.GetType()));
										}
									}
								}

								// ↓ Remove duplicate resources in case of corrupt projects
								// (This unfortunately occurs in studio 1)
								IEnumerable<Guid> lResources = OrderedResources.Distinct();
									
								int lResourcesCount = lResources.Count();

								// ↓ Disk directory is moved to the project conversion directory, 
								// ↓ we SHOULD NOT do any source control updates, such as add file
								// ↓ and check in file to the repository.
								// -------------------------------------------
								globalAction = new SourceControlAction("ProjectConversion : CopyFiles");

								// Ids converted earlier as dependencies of another resource are
								// already in ResourceLinks, so ConvertResource returns null for
								// them and the loop skips them.
								foreach (Guid lResource in lResources)
								{
									ResourceBase lRes = ConvertResource(lResource, mProject);

									if (lRes != null)
									{
										// A resource that the project refuses is removed again, so
										// a rejected conversion leaves nothing behind in the
										// project.
										if (ProjectManager.AddResourceToProject(mProject, lRes))
										{
											AddLink(lRes, lResource);
											SetupResourceConfigs(lRes, lResource, GetPropertyRemaps(lRes.GetType()));
										}
										else
											ProjectManager.RemoveResourceFromProject(lRes);
									}
								}

								// Converters that copy files call the static globalAction, so they
								// depend on running between its creation above and this End call.
								globalAction.End();
								// -------------------------------------------

								CurrentState = State.FixFolders;
								#endregion
								break;
							}
						case State.FixFolders:
							{
								#region Folder Names fix
								// All folder controllers are fetched, but only those whose
								// filterType is "root" are processed below.
								List<GMFolder_Controller> lResources = MVC.ResourceManager.RetrieveResourceListByType<GMFolder_Controller>();

								// The folder name validator is detached while folders are renamed
								// and restored afterwards, so the name assignments below are not
								// passed through it.
								ValidateResourceName lNameValidator = (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator;
								(SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = null;

								foreach (var lRes in lResources)
								{
									// ↑ Folders are necessary currently aren't generated on below StudioV2.3 version e.g.
									if (lRes.filterType == "root")
									{
										// Each child of a root folder is walked by ParentResource
										// with the project itself as parent. This sets parents,
										// tags, order indices and names for the whole subtree.
										foreach (Guid lChild in lRes.children)
										{
											GMFolder_Model lChildModel = MVC.ResourceManager.RetrieveResource(lChild) as GMFolder_Model;
											// ParentResource returns null for options, included
											// files, unsupported folders and missing models, so
											// those children are left unrenamed.
											ResourceBase lChildRes = ParentResource(lChild, mProject, mProject);
								
											if (lChildRes != null)
											{
												string lFolderName = "";

												// Maps the child folder's filterType to a
												// string-table key. For example, a top-level folder
												// of filterType "GMSprite" is renamed to the
												// localized text for "ResourceTree_Sprites".
												// Unlisted types keep the name ParentResource gave
												// them.
												switch (lChildModel.filterType)
												{
													case "GMScript": lFolderName = "ResourceTree_Scripts"; break;
													case "GMSound": lFolderName = "ResourceTree_Sounds"; break;
													case "GMTileSet": lFolderName = "ResourceTree_Tilesets"; break;
													case "GMSprite": lFolderName = "ResourceTree_Sprites"; break;
													case "GMObject": lFolderName = "ResourceTree_Objects"; break;
													case "GMRoom": lFolderName = "ResourceTree_Rooms"; break;
													case "GMShader": lFolderName = "ResourceTree_Shaders"; break;
													case "GMExtension": lFolderName = "ResourceTree_Extensions"; break;
													case "GMPath": lFolderName = "ResourceTree_Paths"; break;
													case "GMFont": lFolderName = "ResourceTree_Fonts"; break;
													case "GMTimeline": lFolderName = "ResourceTree_Timelines"; break;
													case "GMNotes": lFolderName = "ResourceTree_Notes"; break;
													case "GMIncludedFile": lFolderName = "ResourceTree_IncludedFiles"; break;
													case "GMConfig": lFolderName = "ResourceTree_Configs"; break;
													case "GMOptions": lFolderName = "ResourceTree_Options"; break;
													default: lFolderName = ""; break;
												}

												// An empty key means an unlisted filter type, and
												// the existing name is kept.
												if (!string.IsNullOrWhiteSpace(lFolderName))
												{
													string lFolderNameLocalized = Language.GetString(lFolderName);
													lChildRes.name = lFolderNameLocalized;
												}
											}
										}
									}
								}

								(SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = lNameValidator;

								CurrentState = State.FixParents;
								#endregion
								break;
							}
						case State.FixParents:
							{
								#region Fix Parents
								// Parent links are applied only now, after every resource exists.
								// Each child's parent is set and the parent records a reference to
								// the child.
								foreach (var lPair in ParentLinks)
								{
									ResourceBase lChild = lPair.Key;
									ResourceBase lParent = lPair.Value;

									lChild.parent = lParent;
									lParent.AddReference(lChild);
								}

								// Events marked as self-collision take their parent object as
								// their collision object. This needs the ParentLinks loop above to
								// have set evnt.parent first, which is why it runs second.
								Parallel.ForEach(SelfCollisionEvents, (evnt, state) =>
								{
									(evnt as GMEvent).collisionObjectId = (evnt.parent as GMObject);
								});

								// The macros are set from the new project's path, so later steps
								// that expand macros resolve against the converted project.
								DefaultMacros.ProjectFullFilePath = ProjectInfo.GetProjectPath(mProject);
								DefaultMacros.ProjectDir = FileAPIPath.GetDirectoryName(DefaultMacros.ProjectFullFilePath);

								CurrentState = State.PostDeserialise;
								#endregion
								break;
							}
						case State.PostDeserialise:
							{
								#region Post Deserialise
								// During post-deserialise, ProjectInfo.Converting stays true only
								// when the caller asked for the project to be opened.
								ProjectInfo.Converting = _openProject;
								mProject.PostDeserialise(mProject);

								// eGMSpriteType.SWF and eGMSpriteType.Spine sprites had their
								// origin update deferred to this point, after PostDeserialise has
								// run on the project.
								foreach (GMSprite lSprite in SWFAndSpineSprites)
								{
									UpdateSpriteOrigin(lSprite);
								}

								SWFAndSpineSprites.Clear();

								// remove empty folders
								if (!CoreResourcesSupport.UseDefaultFolders)
								{
									// ToList takes a snapshot, because removing folders while
									// iterating the live collection would change it mid-loop.
									foreach (GMFolder lFolder in mProject.GetResources(ContainerSorting.FoldersOnly).ToList())
									{
										// A folder is removed only when it holds no resources at
										// all, as listed by ContainerSorting.None.
										if (!lFolder.GetResources(ContainerSorting.None).Any())
										{
											System.Console.WriteLine("Removing empty folder:{0}", lFolder.name);
											ProjectManager.RemoveResourceFromProject(lFolder);
										}
									}
								}
								// ResourceOrderSort ranks resources by the indices ParentResource
								// stored in ResourceOrderMap. The map is cleared right after,
								// because nothing else reads it.
								mProject.BuildResourceOrder(mProject, ResourceOrderSort);
								ResourceOrderMap.Clear();
								// The state moves to Saving before SaveProject runs. If saving
								// throws, the catch block still reports failure.
								CurrentState = State.Saving;
								CoreResourcesSupport.SaveProject(mProject);
								#endregion
								break;
							}
						case State.Saving:
							{
								#region Saving in-memory version into disk
								// The files were already written by SaveProject in the previous
								// state; this state only clears the conversion flag and marks
								// success.
								ProjectInfo.Converting = false;
								CurrentState = State.End;
								mIsSuccess = true;
								#endregion
								break;
							}
					}
				}
			}
			catch (Exception e)
			{
				// On an exception, the state machine stops where it was. The flags are reset here,
				// and the callback below receives (null, false).
				NorraVio.PrintException("Project Conversion Exception", e);
				isConverting = false;
				mIsSuccess = false;
				ProjectInfo.Converting = false;
			}

			// The link tables are cleared on both paths, so a new conversion starts without stale
			// Guid-to-resource mappings.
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

			// isConverting is cleared here as well as in the catch block, so a new Begin is
			// allowed once the callback has returned.
			isConverting = false;
			// ↓ Clean up
			OrderedResources.Clear();
		}

		/// <summary>
		/// Sorts by the index ParentResource recorded. Resources missing from the map count as 0,
		/// and OrderBy is stable. For example, map {A:0, B:1, C:2} and input [C, X, A, B] give keys
		/// 2, 0, 0, 1, so the result is X, A, B, C.
		/// </summary>
		private static IEnumerable<ResourceBase> ResourceOrderSort(IEnumerable<ResourceBase> _in)
		{
			return _in.OrderBy(_resId => {
				int index = 0;
				ResourceOrderMap.TryGetValue(_resId, out index);

				return index;
			});
		}
		
		/// <summary>
		/// Empties the four link structures shared by the converters. ResourceOrderMap and
		/// SWFAndSpineSprites are cleared separately in the PostDeserialise state.
		/// </summary>
		public static void ClearLinks()
		{
			ResourceLinks.Clear();
			ParentLinks.Clear();
			InProgress.Clear();
			SelfCollisionEvents.Clear();
		}

		/// <summary>
		/// Finishes a conversion: it records old Guid to new resource and pops InProgress. Each
		/// typed converter pushes one entry, so every converted resource must reach AddLink exactly
		/// once to keep the stack balanced.
		/// </summary>
		public static void AddLink(ResourceBase idRef, Guid id)
		{
			// A null resource only triggers a debugger break and stores no link, but the stack is
			// still popped.
			if (idRef == null)
				NorraVio.BreakDebugger("should not be adding null idRefs");
			else
				ResourceLinks[id] = idRef;

			// Nested conversions finish in reverse order of starting, so the popped entry is the
			// one pushed by the most recent unfinished conversion.
			InProgress.Pop();
		}

		/// <summary>
		/// Creates the new resource for one old model id. It returns null for a missing model, an
		/// id already in ResourceLinks, or a skipped folder. Each typed case pushes its resource
		/// onto InProgress before resolving references, so callers must call AddLink afterwards.
		/// Unknown types get a DummyResource, which pushes nothing.
		/// </summary>
		public static ResourceBase ConvertResource(Guid id, GMProject _project)
		{
			MVC.ModelBase model = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(id);
			GMResource_Model resModel = model as GMResource_Model;
			GMResourceInfo_Model info = MVC.ResourceManager.GetResourceInfo(id);
			GMOptionsBase_Model opts = resModel as GMOptionsBase_Model;

			string resPath = info?.resourcePath;

			// The casts above yield null for a null model, so checking model here is enough.
			if (model == null)
			{
				StudioConsole.WriteLine($"ConvertResource: there is no model for the following id: {id}");
				return null;
			}

			// ↑ ResourceBase already converted to a new one
			if (ResourceLinks.ContainsKey(id))
				return null;
			
			// Options types go through ConvertOptions, which copies their properties by reflection
			// instead of using a case below.
			if (opts != null)
				return ConvertOptions(opts, info);
			
			// Dispatch is on the exact runtime type name. A model subclass with a different name
			// does not match any case and ends up as a DummyResource.
			switch (model.GetType().Name)
			{
				// ↑ AnimCurve
				case nameof(GMAnimCurve_Model):
				{
					GMAnimCurve_Model lAnimCurve = model as GMAnimCurve_Model;
					GMAnimCurve lAnimCurveRes = new GMAnimCurve();
					// Pushing before the fields are filled lets any reference back to this id find
					// the half-built curve.
					InProgress.Push(new Guid2Resource(id, lAnimCurveRes));
					
					lAnimCurveRes.name = lAnimCurve.resourceName();
					lAnimCurveRes.function = (eAnimCurveType)lAnimCurve.function;

					// Channel i takes the i-th entry, so channel 0 is named "x" and drawn red, and
					// channel 1 is named "y" and drawn blue.
					string[] lCurveChannelNames = new[] { "x", "y" };
					Colour[] lCurveChannelColours = new[] { Colour.Red, Colour.Blue };

					for (int ii = 0; ii < lAnimCurve.channelCount; ++ii)
					{
						GMAnimCurveChannel lCurveChannel = new GMAnimCurveChannel();
						lCurveChannel.points = new ResourceList<CurvePoint>();

						lCurveChannel.name = lCurveChannelNames[ii];
						lCurveChannel.colour = lCurveChannelColours[ii].Value;

						foreach (var lPoint in lAnimCurve.channels[ii].points)
						{
							// Each old point keeps its position x and its value as the new
							// CurvePoint's two coordinates.
							lCurveChannel.points.Add(new CurvePoint(lPoint.x, lPoint.value));
						}

						lAnimCurveRes.channels.Add(lCurveChannel);
					}

					return lAnimCurveRes;
				}
				// ↑ Extension
				case nameof(GMExtension_Model):
				{
					GMExtension_Model lExtension = model as GMExtension_Model;
					GMExtension lExtensionRes = new GMExtension();

					// Pushed before its files and framework entries are converted, so references
					// back to the extension resolve to this object.
					InProgress.Push(new Guid2Resource(id, lExtensionRes));

					lExtensionRes.name = lExtension.resourceName();
					lExtensionRes.androidactivityinject = lExtension.androidactivityinject;
					lExtensionRes.androidclassname = lExtension.androidclassname;
					lExtensionRes.androidinject = lExtension.androidinject;
					lExtensionRes.androidmanifestinject = lExtension.androidmanifestinject;
					lExtensionRes.androidPermissions = lExtension.androidPermissions.ToResourceList();
					lExtensionRes.androidProps = lExtension.androidProps;
					lExtensionRes.androidsourcedir = lExtension.androidsourcedir;
					lExtensionRes.author = lExtension.author;
					lExtensionRes.classname = lExtension.classname;
					lExtensionRes.copyToTargets = lExtension.copyToTargets;
					lExtensionRes.date = lExtension.date;
					lExtensionRes.description = lExtension.description;
					lExtensionRes.exportToGame = lExtension.exportToGame;
					lExtensionRes.extensionVersion = lExtension.version;
					
					lExtensionRes.files = new ResourceList<GMExtensionFile>();
					foreach (GMExtensionFile_Model lModelRes in lExtension.files)
					{
						// Extension files are converted without being added to the project. Their
						// parent is recorded in ParentLinks and assigned during FixParents.
						GMExtensionFile lRes = CheckAndFindReference(lModelRes.id, _project, false) as GMExtensionFile;
						ParentLinks.Add(lRes, lExtensionRes);
						lExtensionRes.files.Add(lRes);
					}

					// Source is the old extension folder after macro expansion; destination is the
					// new extension's directory beside the new project file.
					string lSrc = MacroExpansion.Expand(MVC.ResourceManager.GetExtensionPath(lExtension.id));
					string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), lExtensionRes.GetDirectory());

					// ↓ Copy extension folder and files
					if (FileIO.CheckFolderExists(lSrc))
					{
						// This local action shadows the static globalAction and is ended right
						// after the copy, so the folder copy works even when no shared action is
						// open.
						SourceControlAction globalAction = new SourceControlAction("ProjectConversion::CopyExtensionFiles");

						globalAction.CopyDirectory(lSrc, lDest);

						globalAction.End();
					}

					lExtensionRes.gradleinject = lExtension.gradleinject;
					lExtensionRes.helpfile = lExtension.helpfile;
					lExtensionRes.IncludedResources = lExtension.IncludedResources.ToResourceList();
					lExtensionRes.installdir = lExtension.installdir;
					lExtensionRes.iosdelegatename = lExtension.iosdelegatename;
					lExtensionRes.iosplistinject = lExtension.iosplistinject;
					lExtensionRes.iosProps = lExtension.iosProps;
					
					lExtensionRes.iosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
					foreach (GMExtensionFrameworkEntry_Model lModelRes in lExtension.iosSystemFrameworkEntries)
					{
						GMExtensionFrameworkEntry lRes = CheckAndFindReference(lModelRes.id, _project, false) as GMExtensionFrameworkEntry;
						ParentLinks.Add(lRes, lExtensionRes);
						lExtensionRes.iosSystemFrameworkEntries.Add(lRes);
					}
					lExtensionRes.iosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
					foreach (GMExtensionFrameworkEntry_Model lModelRes in lExtension.iosThirdPartyFrameworkEntries)
					{
						GMExtensionFrameworkEntry lRes = CheckAndFindReference(lModelRes.id, _project, false) as GMExtensionFrameworkEntry;
						ParentLinks.Add(lRes, lExtensionRes);
						lExtensionRes.iosThirdPartyFrameworkEntries.Add(lRes);
					}
					
					lExtensionRes.license = lExtension.license;
					lExtensionRes.maccompilerflags = lExtension.maccompilerflags;
					lExtensionRes.maclinkerflags = lExtension.maclinkerflags;
					lExtensionRes.macsourcedir = lExtension.macsourcedir;
					lExtensionRes.options = new ResourceList<GMExtensionOption>();
					lExtensionRes.optionsFile = lExtension.optionsFile;
					lExtensionRes.packageId = lExtension.packageID;
					lExtensionRes.productId = lExtension.productID;
					lExtensionRes.sourcedir = lExtension.sourcedir;
					lExtensionRes.supportedTargets = lExtension.supportedTargets;
					lExtensionRes.tvosclassname = lExtension.tvosclassname;
					lExtensionRes.tvosdelegatename = lExtension.tvosdelegatename;
					lExtensionRes.tvosmaccompilerflags = lExtension.tvosmaccompilerflags;
					lExtensionRes.tvosmaclinkerflags = lExtension.tvosmaclinkerflags;
					lExtensionRes.tvosplistinject = lExtension.tvosplistinject;
					lExtensionRes.tvosProps = lExtension.tvosProps;
					
					lExtensionRes.tvosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
					foreach (GMExtensionFrameworkEntry_Model lModelRes in lExtension.tvosSystemFrameworkEntries)
					{
						GMExtensionFrameworkEntry lRes = CheckAndFindReference(lModelRes.id, _project, false) as GMExtensionFrameworkEntry;
						ParentLinks.Add(lRes, lExtensionRes);
						lExtensionRes.tvosSystemFrameworkEntries.Add(lRes);
					}
					lExtensionRes.tvosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
					foreach (GMExtensionFrameworkEntry_Model lModelRes in lExtension.tvosThirdPartyFrameworkEntries)
					{
						GMExtensionFrameworkEntry lRes = CheckAndFindReference(lModelRes.id, _project, false) as GMExtensionFrameworkEntry;
						ParentLinks.Add(lRes, lExtensionRes);
						lExtensionRes.tvosThirdPartyFrameworkEntries.Add(lRes);
					}
					
					return lExtensionRes;
				}
				

				// ↑ Proxy
				case nameof(GMProxyFile_Model):
					{
						GMProxyFile_Model lModelRes = model as GMProxyFile_Model;
						GMProxyFile lResource = new GMProxyFile();
						InProgress.Push(new Guid2Resource(id, lResource));
						// Proxy files take their name from proxyName, not from resourceName().
						lResource.name = lModelRes.proxyName;
						lResource.TargetMask = lModelRes.TargetMask;
						return lResource;
					}
				// ↑ Object
				case nameof(GMObject_Model):
					{
						GMObject_Model lObject = model as GMObject_Model;
						GMObject lObjectRes = new GMObject();

						// Pushed first, so that events and overridden properties which refer back
						// to this object receive the half-built object.
						InProgress.Push(new Guid2Resource(id, lObjectRes));

						lObjectRes.name = lObject.resourceName();

						lObjectRes.properties = new ResourceList<GMObjectProperty>();
						if (lObject.properties != null)
						{
							foreach (GMObjectProperty_Model lProp in lObject.properties)
							{
								GMObjectProperty lPropRes = new GMObjectProperty();

								lPropRes.varName = lProp.varName;
								lPropRes.varType = (eObjectPropertyType)lProp.varType;
								lPropRes.listItems = lProp.listItems.ToResourceList();
								lPropRes.multiselect = lProp.multiselect;
								lPropRes.rangeMin = lProp.rangeMin;
								lPropRes.rangeMax = lProp.rangeMax;
								lPropRes.rangeEnabled = lProp.rangeEnabled;
								lPropRes.value = lProp.value;
								lPropRes.parent = lObjectRes;

								// Every eResource value whose bits overlap resourceFilter adds
								// "GM" plus its name. For example, bits matching members Sprite
								// and Sound give "GMSprite" and "GMSound". A zero-valued member
								// never matches, and Mixed is skipped.
								foreach (MVC.eResource filter in Enum.GetValues(typeof(MVC.eResource)))
								{
									if ((filter & lProp.resourceFilter) != 0)
									{
										// Skip over the Mixed resource as we don't need it anymore
										if(filter == MVC.eResource.Mixed)
										{
											continue;
										}
										lPropRes.filters.Add("GM" + filter.ToString());
									}
								}

								lObjectRes.properties.Add(lPropRes);
								// Properties are written straight into ResourceLinks without an
								// InProgress push, so overridden properties here and in room
								// instances find them by their old id.
								ResourceLinks[lProp.id] = lPropRes;
							}
						}
						
						lObjectRes.eventList = new ResourceList<GMEvent>();
						// Events are converted without joining the project; they are tied to this
						// object through ParentLinks.
						foreach (GMEvent_Model lModelRes in lObject.eventList)
						{
							// ↑ This is causing World Events to be added with Set Self collision object dependency, which is passed as parent GMObject later
							GMEvent lEvent = CheckAndFindReference(lModelRes.id, _project, false) as GMEvent;
							
							// The old code file path is taken from the object's controller and the
							// event's view.
							string lOldPath = MVC.ResourceManager.GetEventCodePath(lObject.controller, lModelRes.view);

							string lOldName = FileAPIPath.GetFileName(lOldPath);
							// For eventtype 4, when collisionObjectId resolves to an object model,
							// the destination file name is rebuilt from the event name using that
							// object's name instead of reusing the old file name.
							if (lModelRes.eventtype == 4)
							{

								GMObject_Model lModel = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(lModelRes.collisionObjectId) as GMObject_Model;

								if (lModel != null)
								{
									lOldName = EventToString.GetEventName_Simple(lModelRes.eventtype, lModelRes.enumb, lModel.name) + ".gml";
								}
							}
							// The event code goes into the new object's directory under the chosen
							// file name.
							string lDest = FileAPIPath.Combine(
								FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), 
								lObjectRes.GetDirectory(), 
								lOldName
								);

							string lQualifier;
							string lHex;

							// Every event's code passes through ConvertDnDApplyTos, which writes
							// the destination file. The short event name from
							// EventNames.GetShortName is given to the parser as the function name.
							ConvertDnDApplyTos(EventNames.GetShortName(lEvent.eventType, lEvent.eventNum, lEvent.collisionObjectId?.name, out lHex, out lQualifier), lOldPath, lDest);

							ParentLinks.Add(lEvent, lObjectRes);
								
							lObjectRes.eventList.Add(lEvent);
						}
					
						lObjectRes.overriddenProperties = new ResourceList<GMOverriddenProperty>();
						if (lObject.overriddenProperties != null)
						{
							foreach (GMOverriddenProperty_Model lModelRes in lObject.overriddenProperties)
							{
								GMOverriddenProperty lRes = new GMOverriddenProperty();
								lRes.objectId = CheckAndFindReference(lModelRes.objectId, _project, true) as GMObject;
								lRes.propertyId = CheckAndFindReference(lModelRes.propertyId, _project, false) as GMObjectProperty;
								lRes.value = lModelRes.value;
								lRes.parent = lObjectRes;
								// A property that cannot be resolved is dropped. A debugger break
								// fires only when its model does exist, meaning the lookup failed
								// even though the source was present.
								if (lRes.propertyId != null)
								{
									lObjectRes.overriddenProperties.Add(lRes);
								}
								else
								{
									MVC.ModelBase model2 = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(lModelRes.propertyId);
									if (model2 != null)
									{
										NorraVio.BreakDebugger("ProjectConversion: Out of order creation of property id failed");
									}
								}
								
							}
						}
						
						// The parent object joins the project if it was not converted yet; an
						// empty Guid yields null, meaning no parent.
						lObjectRes.parentObjectId = CheckAndFindReference(lObject.parentObjectId, _project, true) as GMObject;
						
						lObjectRes.persistent = lObject.persistent;
						
						lObjectRes.physicsAngularDamping = lObject.physicsAngularDamping;
						lObjectRes.physicsDensity = lObject.physicsDensity;
						lObjectRes.physicsFriction = lObject.physicsFriction;
						lObjectRes.physicsGroup = lObject.physicsGroup;
						lObjectRes.physicsKinematic = lObject.physicsKinematic;
						lObjectRes.physicsLinearDamping = lObject.physicsLinearDamping;
						lObjectRes.physicsObject = lObject.physicsObject;
						lObjectRes.physicsRestitution = lObject.physicsRestitution;
						lObjectRes.physicsSensor = lObject.physicsSensor;
						lObjectRes.physicsShape = lObject.physicsShape;
						
						// The list is always created, so an object without shape points gets an
						// empty list rather than null.
						lObjectRes.physicsShapePoints = new ResourceList<Point>();
						
						if (lObject.physicsShapePoints != null)
						{
							foreach (GMPoint_Model lModelRes in lObject.physicsShapePoints)
							{
								Point lRes = new Point(lModelRes.x, lModelRes.y);
								lObjectRes.physicsShapePoints.Add(lRes);
							}
						}

						lObjectRes.physicsStartAwake = lObject.physicsStartAwake;
						lObjectRes.solid = lObject.solid;
						
						// Sprite and mask references join the project when converted on demand
						// here; an empty Guid leaves the field null.
						lObjectRes.spriteId = CheckAndFindReference(lObject.spriteId, _project, true) as GMSprite;
						lObjectRes.spriteMaskId = CheckAndFindReference(lObject.maskSpriteId, _project, true) as GMSprite;
						lObjectRes.visible = lObject.visible;

						return lObjectRes;
					}
				// ↑ Event
				case nameof(GMEvent_Model):
					{
						GMEvent_Model lModelRes = model as GMEvent_Model;
						GMEvent lResource = new GMEvent();
						// The event counts as self-collision when the top of InProgress already
						// carries the event's own Guid. Such events skip the collision lookup and
						// get their parent object in FixParents.
						bool lIsSelfCollision = InProgress.Peek().guid == id;
						InProgress.Push(new Guid2Resource(id, lResource));

						if (lIsSelfCollision)
							SelfCollisionEvents.Add(lResource);
						else
							lResource.collisionObjectId = CheckAndFindReference(lModelRes.collisionObjectId, _project, true) as GMObject;

						// enumb and eventtype are copied unchanged as event number and event type.
						lResource.eventNum = lModelRes.enumb;
						lResource.eventType = lModelRes.eventtype;
						lResource.isDnD = lModelRes.IsDnD;

						return lResource;
					}
				// ↑ Path
				case nameof(GMPath_Model):
					{
						GMPath_Model lModelRes = model as GMPath_Model;
						GMPath lResource = new GMPath();

						// Pushed before the points are copied, like every other typed case.
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.resourceName();

						lResource.closed = lModelRes.closed;
						lResource.kind = lModelRes.kind;
						lResource.points = new ResourceList<PathPoint>();
						foreach (GMPathPoint_Model lPoint in lModelRes.points)
						{
							// Each path point keeps x, y and speed.
							lResource.points.Add(new PathPoint(lPoint.x, lPoint.y, lPoint.speed));
						}
						lResource.precision = lModelRes.precision;
						return lResource;
					}
				// ↑ Room
				case nameof(GMRoom_Model):
					{
						GMRoom_Model room = model as GMRoom_Model;
						GMRoom roomRes = new GMRoom();
						
						// Pushed first so that layers and instances that point back at the room
						// get this object.
						InProgress.Push(new Guid2Resource(id, roomRes));

						roomRes.name = room.resourceName();

						roomRes.creationCodeFile = room.creationCodeFile;
						roomRes.inheritCode = room.inheritCode;
						roomRes.inheritCreationOrder = room.inheritCreationOrder;
						roomRes.inheritLayers = room.inheritLayers;
						roomRes.isDnd = room.IsDnD;
						// The room's sequence is converted without joining the project.
						roomRes.sequenceId = CheckAndFindReference(room.sequenceId, _project, false) as GMSequence;

						roomRes.layers = new ResourceList<GMRLayer>();
						foreach (GMRLayer_Model roomLayerModel in room.layers)
						{
							// Layers are converted without joining the project and are parented to
							// the room later through ParentLinks.
							GMRLayer layer = CheckAndFindReference(roomLayerModel.id, _project, false) as GMRLayer;
							ParentLinks.Add(layer, roomRes);
							roomRes.layers.Add(layer);
						}

						roomRes.instanceCreationOrder = new ResourceList<GMRInstance>();
						// Instances reached through the layer loop above are already linked in
						// ResourceLinks, so this loop normally only looks them up to fix the
						// creation order.
						foreach (Guid gid in room.instanceCreationOrderIDs)
						{
							roomRes.instanceCreationOrder.Add(CheckAndFindReference(gid, _project, true) as GMRInstance);
						}

						// An empty parentId gives a null parentRoom; otherwise the parent room
						// joins the project.
						roomRes.parentRoom = CheckAndFindReference(room.parentId, _project, true) as GMRoom;

						roomRes.physicsSettings = new GMRoomPhysicsSettings();
						roomRes.physicsSettings.inheritPhysicsSettings = room.inheritPhysicsSettings;
						roomRes.physicsSettings.PhysicsWorld = room.PhysicsWorld;
						roomRes.physicsSettings.PhysicsWorldGravityX = room.PhysicsWorldGravityX;
						roomRes.physicsSettings.PhysicsWorldGravityY = room.PhysicsWorldGravityY;
						roomRes.physicsSettings.PhysicsWorldPixToMetres = room.PhysicsWorldPixToMeters;

						roomRes.roomSettings = new GMRoomSettings();

						roomRes.roomSettings.Height = room.Height;
						roomRes.roomSettings.inheritRoomSettings = room.inheritRoomSettings;
						roomRes.roomSettings.persistent = room.persistent;
						roomRes.roomSettings.Width = room.Width;

						roomRes.views = new ResourceList<GMRView>();
						foreach (GMRView_Model roomViewModel in room.views)
						{
							GMRView view = new GMRView();

							view.hborder = roomViewModel.hborder;
							view.hport = roomViewModel.hport;
							view.hspeed = roomViewModel.hspeed;
							view.hview = roomViewModel.hview;
							view.inherit = roomViewModel.inherit;
							view.objectId = CheckAndFindReference(roomViewModel.objId, _project, true) as GMObject;
							view.vborder = roomViewModel.vborder;
							view.visible = roomViewModel.visible;
							view.vspeed = roomViewModel.vspeed;
							view.wport = roomViewModel.wport;
							view.wview = roomViewModel.wview;
							view.xport = roomViewModel.xport;
							view.xview = roomViewModel.xview;
							view.yport = roomViewModel.yport;
							view.yview = roomViewModel.yview;

							roomRes.views.Add(view);
						}

						roomRes.viewSettings = new GMRoomViewSettings();
						roomRes.viewSettings.clearDisplayBuffer = room.clearDisplayBuffer;
						roomRes.viewSettings.clearViewBackground = room.clearViewBackground;
						roomRes.viewSettings.enableViews = room.enableViews;
						roomRes.viewSettings.inheritViewSettings = room.inheritViewSettings;

						// If there is a creation code, we need to copy it over
						if (!string.IsNullOrWhiteSpace(roomRes.creationCodeFile) && FileSystem.FileExists(MVC.ResourceManager.GetRoomCreationCodePath(room.id)).wait() == PathExistsEnum.File)
						{
							// Creation code is written into the new room's directory under the
							// same file name.
							string lDest = FileAPIPath.Combine(
								FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), 
								roomRes.GetDirectory(), 
								roomRes.creationCodeFile
							);
							string lSrc = MVC.ResourceManager.GetRoomCreationCodePath(room.id);


							// DnD rooms rewrite apply-to Guids into resource names while copying;
							// other rooms copy the file byte for byte.
							if (roomRes.isDnd)
							{
								ConvertDnDApplyTos("RoomCC", lSrc, lDest);
							}
							else
							{
								globalAction.CopyFile(lSrc, lDest);
							}
						}
												
						return roomRes;
					}
				// ↑ Layer
				case nameof(GMRLayer_Model):
					{
						GMRLayer_Model lModelRes = model as GMRLayer_Model;
						GMRLayer lResource = new GMRLayer();

						InProgress.Push(new Guid2Resource(id, lResource));

						// Every layer kind copies the grid, depth and inheritance fields from its
						// model field by field; sub-layers are linked to this layer through
						// ParentLinks.
						lResource.name = lModelRes.name;
						lResource.depth = lModelRes.depth;
						lResource.gridX = lModelRes.grid_x;
						lResource.gridY = lModelRes.grid_y;
						lResource.hierarchyFrozen = lModelRes.hierarchyFrozen;
						lResource.inheritLayerDepth = lModelRes.inheritLayerDepth;
						lResource.inheritLayerSettings = lModelRes.inheritLayerSettings;
						lResource.inheritVisibility = lModelRes.inheritVisibility;
						lResource.inheritSubLayers = lModelRes.inheritSubLayers;

						lResource.layers = new ResourceList<GMRLayer>();
						foreach (GMRLayer_Model lLayerRes in lModelRes.layers)
						{
							GMRLayer lRes = CheckAndFindReference(lLayerRes.id, _project, false) as GMRLayer;
							ParentLinks.Add(lRes, lResource);
							lResource.layers.Add(lRes);
						}

						lResource.userdefinedDepth = lModelRes.userdefined_depth;
						lResource.visible = lModelRes.visible;

						return lResource;
					}

				// ↑ RAssetLayer
				case nameof(GMRAssetLayer_Model):
					{
						GMRAssetLayer_Model lModelRes = model as GMRAssetLayer_Model;
						GMRAssetLayer lResource = new GMRAssetLayer();

						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.name;
						lResource.depth = lModelRes.depth;
						lResource.gridX = lModelRes.grid_x;
						lResource.gridY = lModelRes.grid_y;
						lResource.hierarchyFrozen = lModelRes.hierarchyFrozen;
						lResource.inheritLayerDepth = lModelRes.inheritLayerDepth;
						lResource.inheritLayerSettings = lModelRes.inheritLayerSettings;

						lResource.assets = new ResourceList<GMRItem>();
						foreach (GMRItem_Model lItemRes in lModelRes.assets)
						{
							GMRItem lRes = CheckAndFindReference(lItemRes.id, _project, false) as GMRItem;

							// Items that do not convert to a GMRItem come back null from the cast
							// and are left out of the asset list.
							if (lRes != null)
							{
								ParentLinks.Add(lRes, lResource);
								lResource.assets.Add(lRes);
							}
						}

						lResource.layers = new ResourceList<GMRLayer>();
						foreach (GMRLayer_Model lLayerRes in lModelRes.layers)
						{
							GMRLayer lRes = CheckAndFindReference(lLayerRes.id, _project, false) as GMRLayer;
							ParentLinks.Add(lRes, lResource);
							lResource.layers.Add(lRes);
						}

						lResource.userdefinedDepth = lModelRes.userdefined_depth;
						lResource.visible = lModelRes.visible;

						return lResource;
					}
				// ↑ RBackgroundLayer
				case nameof(GMRBackgroundLayer_Model):
					{
						GMRBackgroundLayer_Model lModelRes = model as GMRBackgroundLayer_Model;
						GMRBackgroundLayer lResource = new GMRBackgroundLayer();

						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.name;
						lResource.animationFPS = lModelRes.animationFPS;
						lResource.animationSpeedType = (eAnimSpeedType)lModelRes.animationSpeedType;
						lResource.depth = lModelRes.depth;
						lResource.gridX = lModelRes.grid_x;
						lResource.gridY = lModelRes.grid_y;
						lResource.hierarchyFrozen = lModelRes.hierarchyFrozen;
						lResource.hspeed = lModelRes.hspeed;
						lResource.htiled = lModelRes.htiled;
						lResource.inheritLayerDepth = lModelRes.inheritLayerDepth;
						lResource.inheritLayerSettings = lModelRes.inheritLayerSettings;

						lResource.layers = new ResourceList<GMRLayer>();
						foreach (GMRLayer_Model lLayerRes in lModelRes.layers)
						{
							GMRLayer lRes = CheckAndFindReference(lLayerRes.id, _project, false) as GMRLayer;
							ParentLinks.Add(lRes, lResource);
							lResource.layers.Add(lRes);
						}

						lResource.spriteId = CheckAndFindReference(lModelRes.spriteId, _project, true) as GMSprite;
						// A missing colour becomes 0.
						lResource.colour = lModelRes.colour != null ? lModelRes.colour.Value : 0;
						lResource.stretch = lModelRes.stretch;
						lResource.userdefinedAnimFPS = lModelRes.userdefined_animFPS;
						lResource.userdefinedDepth = lModelRes.userdefined_depth;
						lResource.visible = lModelRes.visible;
						lResource.vspeed = lModelRes.vspeed;
						lResource.vtiled = lModelRes.vtiled;
						lResource.x = lModelRes.x;
						lResource.y = lModelRes.y;

						return lResource;
					}
				// ↑ RGraphic
				case nameof(GMRGraphic_Model):
					{
						GMRGraphic_Model lModelRes = model as GMRGraphic_Model;
						GMRGraphic lResource = new GMRGraphic();

						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.name;
						lResource.colour = lModelRes.colour != null ? lModelRes.colour.Value : 0;
						lResource.frozen = lModelRes.frozen;
						lResource.h = lModelRes.h;
						lResource.ignore = lModelRes.ignore;
						lResource.inheritItemSettings = lModelRes.inheritItemSettings;

						// inheritedItemId is set only when the model has a parent item, and that
						// item joins the project if not yet converted.
						if (lModelRes.parentItem != null)
							lResource.inheritedItemId = CheckAndFindReference(lModelRes.parentItem.id, _project, true) as GMRItem;

						lResource.spriteId = CheckAndFindReference(lModelRes.spriteId, _project, true) as GMSprite;
						lResource.u0 = lModelRes.u0;
						lResource.u1 = lModelRes.u1;
						lResource.v0 = lModelRes.v0;
						lResource.v1 = lModelRes.v1;
						lResource.w = lModelRes.w;
						lResource.x = lModelRes.x;
						lResource.y = lModelRes.y;

						return lResource;
					}
				// ↑ RInstance
				case nameof(GMRInstance_Model):
					{
						GMRInstance_Model lModelRes = model as GMRInstance_Model;
						GMRInstance lResource = new GMRInstance();
						
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.name;
						lResource.colour = (lModelRes.colour != null) ? lModelRes.colour.Value : 0;

						// hasCreationCode is true exactly when the model names a creation code
						// file.
						if (string.IsNullOrEmpty(lModelRes.creationCodeFile))
							lResource.hasCreationCode = false;
						else
							lResource.hasCreationCode = true;

						lResource.frozen = lModelRes.frozen;
						lResource.ignore = lModelRes.ignore;
						lResource.imageIndex = lModelRes.imageIndex;
						lResource.imageSpeed = lModelRes.imageSpeed;
						lResource.inheritCode = lModelRes.inheritCode;
						lResource.inheritItemSettings = lModelRes.inheritItemSettings;

						if (lModelRes.parentItem != null)
							lResource.inheritedItemId = CheckAndFindReference(lModelRes.parentItem.id, _project, true) as GMRItem;

						lResource.isDnd = lModelRes.IsDnD;
						// The instance's object joins the project if it was not converted yet.
						lResource.objectId = CheckAndFindReference(lModelRes.objId, _project, true) as GMObject;

						lResource.properties = new ResourceList<GMOverriddenProperty>();
						if (lModelRes.properties != null)
						{
							foreach (GMOverriddenProperty_Model lProp in lModelRes.properties)
							{
								GMOverriddenProperty lPropRes = new GMOverriddenProperty();
								lPropRes.objectId = CheckAndFindReference(lProp.objectId, _project, true) as GMObject;
								lPropRes.propertyId = CheckAndFindReference(lProp.propertyId, _project, false) as GMObjectProperty;
								lPropRes.value = lProp.value;
								// Overridden properties are parented to the instance later through
								// ParentLinks.
								ParentLinks.Add(lPropRes, lResource);
								lResource.properties.Add(lPropRes);
							}
						}

						lResource.rotation = lModelRes.rotation;
						lResource.scaleX = lModelRes.scaleX;
						lResource.scaleY = lModelRes.scaleY;
						lResource.x = lModelRes.x;
						lResource.y = lModelRes.y;

						// ↓ Need to consume creation code remained in project conversion initial project folder and move it over converted project folder
						if (!lModelRes.inheritCode && !string.IsNullOrEmpty(lModelRes.creationCodeFile) &&
							FileSystem.FileExists(MVC.ResourceManager.GetInstanceCreationCodePath(lModelRes.m_ownerRoom.id, lModelRes.id)).wait() == PathExistsEnum.File)
						{
							// ↑ This is dubious... might have to give away instance cc on different folder
							string lDest = FileAPIPath.Combine(
								FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), 
								"rooms", 
								lModelRes.m_ownerRoom.name,
								FileAPIPath.GetFileName(MVC.ResourceManager.GetInstanceCreationCodePath(lModelRes.m_ownerRoom.id, lModelRes.id)));
							// Instance code is copied only when the instance does not inherit code
							// and its file exists. It goes to rooms/<owner room name>/<original
							// file name> in the new project.
							string lSrc = MVC.ResourceManager.GetInstanceCreationCodePath(lModelRes.m_ownerRoom.id, lModelRes.id);

							// As with room creation code, DnD instances have their apply-to Guids
							// rewritten, while others are copied unchanged.
							if (lResource.isDnd)
							{
								ConvertDnDApplyTos("InstanceCC", lSrc, lDest);
							}
							else
							{
								globalAction.CopyFile(lSrc, lDest);
							}
						}
						
						return lResource;
					}
				// ↑ RItem
				case nameof(GMRItem_Model):
					// GMRItem_Model has no case body, so it falls out of the switch to the
					// DummyResource fallback.
					break;
				// ↑ RPathLayer
				case nameof(GMRPathLayer_Model):
					{
						GMRPathLayer_Model lModelRes = model as GMRPathLayer_Model;
						GMRPathLayer lResource = new GMRPathLayer();
						
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.name;
						// Path layers default to white when the model has no colour, unlike most
						// other items, which default to 0.
						lResource.colour = lModelRes.colour != null ? lModelRes.colour.Value : Colour.White.Value;
						lResource.depth = lModelRes.depth;
						lResource.gridX = lModelRes.grid_x;
						lResource.gridY = lModelRes.grid_y;
						lResource.hierarchyFrozen = lModelRes.hierarchyFrozen;
						lResource.inheritLayerDepth = lModelRes.inheritLayerDepth;
						lResource.inheritLayerSettings = lModelRes.inheritLayerSettings;

						lResource.layers = new ResourceList<GMRLayer>();
						foreach (GMRLayer_Model lLayerRes in lModelRes.layers)
						{
							GMRLayer lRes = CheckAndFindReference(lLayerRes.id, _project, false) as GMRLayer;
							ParentLinks.Add(lRes, lResource);
							lResource.layers.Add(lRes);
						}

						lResource.pathId = CheckAndFindReference(lModelRes.pathId, _project, true) as GMPath;
						lResource.userdefinedDepth = lModelRes.userdefined_depth;
						lResource.visible = lModelRes.visible;

						return lResource;
					}
				// ↑ RSequenceGraphic
				case nameof(GMRSequenceGraphic_Model):
					{
						GMRSequenceGraphic_Model lModelRes = model as GMRSequenceGraphic_Model;
						GMRSequenceGraphic lResource = new GMRSequenceGraphic();

						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.name;
						lResource.colour = lModelRes.colour.Value;
						lResource.frozen = lModelRes.frozen;
						lResource.headPosition = lModelRes.headPosition;
						lResource.ignore = lModelRes.ignore;
						lResource.inheritItemSettings = lModelRes.inheritItemSettings;

						if (lModelRes.parentItem != null)
							lResource.inheritedItemId = CheckAndFindReference(lModelRes.parentItem.id, _project, true) as GMRItem;

						lResource.rotation = lModelRes.rotation;
						lResource.scaleX = lModelRes.scaleX;
						lResource.scaleY = lModelRes.scaleY;
						// The sequence is converted without joining the project.
						lResource.sequenceId = CheckAndFindReference(lModelRes.sequenceId, _project, false) as GMSequence;
						lResource.x = lModelRes.x;
						lResource.y = lModelRes.y;

						float lAnimationFPS = lModelRes.animationFPS;

						// animationSpeed is filled only for user-defined frame rates on
						// frames-per-second sequences. For example, animationFPS 30 over a
						// sequence playbackSpeed of 15 gives 2.0. Otherwise the default is kept.
						if (lModelRes.userdefined_animFPS)
						{
							GMSequence sequenceId = lResource.sequenceId;

							if (sequenceId != null && sequenceId.playbackSpeed > 0 && sequenceId.playbackSpeedType == eAnimSpeedType.FramesPerSecond)
							{
								lResource.animationSpeed = lAnimationFPS / sequenceId.playbackSpeed;
							}
						}
						return lResource;
					}
				// ↑ RSpriteGraphic
				case nameof(GMRSpriteGraphic_Model):
					{
						GMRSpriteGraphic_Model lModelRes = model as GMRSpriteGraphic_Model;
						GMRSpriteGraphic lResource = new GMRSpriteGraphic();

						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.name;
						lResource.colour = (lModelRes.colour != null) ? lModelRes.colour.Value : 0;
						lResource.frozen = lModelRes.frozen;
						lResource.ignore = lModelRes.ignore;
						lResource.inheritItemSettings = lModelRes.inheritItemSettings;

						if (lModelRes.parentItem != null)
							lResource.inheritedItemId = CheckAndFindReference(lModelRes.parentItem.id, _project, true) as GMRItem;

						lResource.rotation = lModelRes.rotation;
						lResource.scaleX = lModelRes.scaleX;
						lResource.scaleY = lModelRes.scaleY;
						lResource.spriteId = CheckAndFindReference(lModelRes.spriteId, _project, true) as GMSprite;
						lResource.x = lModelRes.x;
						lResource.y = lModelRes.y;
						lResource.headPosition = lModelRes.headPosition;

						bool lUserDefinedFPS = lModelRes.userdefined_animFPS;
						float lAFPS = lModelRes.animationFPS;
						eAnimSpeedType lAType = (eAnimSpeedType)lModelRes.animationSpeedType;

						if (lUserDefinedFPS)
						{
							GMSprite lSpriteId = lResource.spriteId;

							if (lSpriteId != null && lSpriteId.sequence != null)
							{
								GMMainOptions lMainOptions = _project.GetOptions<GMMainOptions>();
								if (lMainOptions != null)
								{
									// Both rates are brought to frames per second using the game
									// speed. For example, with game speed 60, a sprite sequence at
									// 1 frame per game frame runs at 60 fps, and a resource at 30
									// FPS gets animationSpeed 0.5.
									float lSpriteFPS = lSpriteId.sequence.playbackSpeedType == eAnimSpeedType.FramesPerGameFrame
														? lSpriteId.sequence.playbackSpeed * lMainOptions.option_game_speed
														: lSpriteId.sequence.playbackSpeed;
									float lResourceFPS = lAType == eAnimSpeedType.FramesPerGameFrame
														? lAFPS * lMainOptions.option_game_speed
														: lAFPS;

									// A zero or negative sprite rate leaves animationSpeed unset,
									// which avoids dividing by zero.
									if (lSpriteFPS > 0)
									{
										lResource.animationSpeed = lResourceFPS / lSpriteFPS;
									}
								}
							}
						}

						return lResource;
					}
				// ↑ RTileLayer
				case nameof(GMRTileLayer_Model):
					{
						GMRTileLayer_Model lModelRes = model as GMRTileLayer_Model;
						GMRTileLayer lResource = new GMRTileLayer();

						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.name;
						lResource.depth = lModelRes.depth;
						lResource.gridX = lModelRes.grid_x;
						lResource.gridY = lModelRes.grid_y;
						lResource.hierarchyFrozen = lModelRes.hierarchyFrozen;
						lResource.inheritLayerDepth = lModelRes.inheritLayerDepth;
						lResource.inheritLayerSettings = lModelRes.inheritLayerSettings;

						lResource.layers = new ResourceList<GMRLayer>();
						foreach (GMRLayer_Model lLayerRes in lModelRes.layers)
						{
							GMRLayer lRes = CheckAndFindReference(lLayerRes.id, _project, false) as GMRLayer;
							ParentLinks.Add(lRes, lResource);
							lResource.layers.Add(lRes);
						}
						// The tile data is wrapped in a new TileMap built from the model's Tiles.
						lResource.tiles = new TileMap(lModelRes.tiles.Tiles);
						lResource.tilesetId = CheckAndFindReference(lModelRes.tilesetId, _project, true) as GMTileSet;
						lResource.userdefinedDepth = lModelRes.userdefined_depth;
						lResource.visible = lModelRes.visible;
						lResource.x = lModelRes.x;
						lResource.y = lModelRes.y;

						return lResource;
					}
				// ↑ Script
				case nameof(GMScript_Model):
					{
						GMScript_Model lModelRes = model as GMScript_Model;
						GMScript lResource = new GMScript();
						InProgress.Push(new Guid2Resource(id, lResource));
						
						lResource.name = lModelRes.resourceName();
						lResource.isCompatibility = lModelRes.IsCompatibility;
						lResource.isDnD = lModelRes.IsDnD;

						// Scripts are written as <script name>.gml in the new script's directory.
						string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), lResource.GetDirectory(), lResource.name + ".gml");
						string lSrc = MVC.ResourceManager.GetScriptPath(lModelRes.id);
						
						// DnD scripts are first rewritten by ConvertDnDApplyTos into lDest, then
						// ConvertScript reads that output back and overwrites it. Other scripts go
						// straight from source to lDest.
						if (lResource.isDnD)
						{
							ConvertDnDApplyTos(lResource.name, lSrc, lDest);
							ConvertScript(lResource.name, lDest, lDest);
						}
						else
						{
							ConvertScript(lResource.name, lSrc, lDest);
						}
						
						return lResource;
					}
				//  ↑ Shader
				case nameof(GMShader_Model):
					{
						GMShader_Model lModelRes = model as GMShader_Model;
						GMShader lResource = new GMShader();
						InProgress.Push(new Guid2Resource(id, lResource));
						
						lResource.name = lModelRes.resourceName();

						// Shader types map one to one; any other value falls back to GLSLES.
						switch (lModelRes.type)
						{
							case MVCFormat.eShaderType.None: lResource.type = SolbeTec.eShaderType.None; break;
							case MVCFormat.eShaderType.GLSL: lResource.type = SolbeTec.eShaderType.GLSL; break;
							case MVCFormat.eShaderType.GLSLES: lResource.type = SolbeTec.eShaderType.GLSLES; break;
							case MVCFormat.eShaderType.HLSL11: lResource.type = SolbeTec.eShaderType.HLSL11; break;
							case MVCFormat.eShaderType.PSSL: lResource.type = SolbeTec.eShaderType.PSSL; break;
							default: lResource.type = SolbeTec.eShaderType.GLSLES; break; // ← Set default
						}
						
						string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), lResource.GetDirectory(), lResource.name);
						// Fragment and vertex sources become <name>.fsh and <name>.vsh in the
						// shader's directory.
						globalAction.CopyFile(MVC.ResourceManager.GetFragmentPath(lModelRes.id), lDest + ".fsh");
						globalAction.CopyFile(MVC.ResourceManager.GetVertexPath(lModelRes.id), lDest + ".vsh");
						
						return lResource;
					}
				// ↑ Sprite
				case nameof(GMSprite_Model):
					{
						GMSprite_Model lModelRes = model as GMSprite_Model;
						GMSprite lResource = new GMSprite();
						InProgress.Push(new Guid2Resource(id, lResource));
						
						lResource.name = lModelRes.resourceName();
						
						lResource.bboxMode = (eBboxMode)lModelRes.bboxmode;
						
						lResource.bbox_bottom = lModelRes.bbox_bottom;
						lResource.bbox_left = lModelRes.bbox_left;
						lResource.bbox_right = lModelRes.bbox_right;
						lResource.bbox_top = lModelRes.bbox_top;
						lResource.collisionKind = (eSpriteColKind)lModelRes.colkind;

						// A precise collision kind with separate masks becomes PrecisePerFrame;
						// every other kind maps straight through the cast.
						if (lResource.collisionKind == eSpriteColKind.Precise && lModelRes.sepmasks)
							lResource.collisionKind = eSpriteColKind.PrecisePerFrame;

						lResource.collisionTolerance = lModelRes.coltolerance;
						lResource.edgeFiltering = lModelRes.edgeFiltering;
						lResource.For3D = lModelRes.For3D;
						lResource.DynamicTexturePage = lModelRes.DynamicTexturePage;

						lResource.layers = new ResourceList<GMImageLayer>();
						lResource.type = (eGMSpriteType)lModelRes.type;
						
						foreach (GMImageLayer_Model lLayerRes in lModelRes.layers)
						{
							// Image layers get their parent directly here. Only leaf layers are
							// added to ParentLinks below, after flattening.
							GMImageLayer lRes = CheckAndFindReference(lLayerRes.id, _project, false) as GMImageLayer;
							lRes.parent = lResource;
							lResource.layers.Add(lRes);
						}

						// ↑ Need to assign parent for all the leaf children of image-layers
						foreach (GMImageLayer lRes in GetFlatLayerListModel(lResource))
						{
							// Folder layers are expanded to their leaves by GetFlatLayerListModel,
							// so every leaf image layer, however deeply nested, is parented to the
							// sprite.
							ParentLinks.Add(lRes, lResource);
						}
						
						// The sprite's sequence is converted without joining the project and is
						// parented to the sprite.
						lResource.sequence = CheckAndFindReference(lModelRes.sequence.id, _project, false) as GMSequence;
						ParentLinks.Add(lResource.sequence, lResource);

						lResource.frameCountIsLength = lModelRes.frameCountIsLength;

						lResource.frames = new ResourceList<GMSpriteFrame>();
						if (lModelRes.frames != null)
						{
							// Vector sprites copy no frames, bitmap sprites copy every frame, and
							// SWF and Spine sprites use only the first frame.
							switch (lResource.type)
							{
								// ↑ Vector Frames
								case eGMSpriteType.Vector:
									{
										break;
									}
								// ↑ Bitmap Frames
								case eGMSpriteType.Bitmap:
									{
										// For each frame the composite image is copied as
										// <FrameId>.png into the sprite directory. Each layer
										// image goes to layers/<FrameId>/<original file name>.
										foreach (GMSpriteFrame_Model lFrameRes in lModelRes.frames)
										{
											GMSpriteFrame lRes = CheckAndFindReference(lFrameRes.id, _project, false) as GMSpriteFrame;
											
											// ↑ This is the auto-generated composite images
											string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), lResource.GetDirectory(), lFrameRes.compositeImage.FrameId + ".png");
											
											globalAction.CopyFile(
												MVC.ResourceManager.GetImagePath(lModelRes.id, lFrameRes.compositeImage.LayerId, lFrameRes.compositeImage.FrameId), 
												lDest
											);
											
											foreach (GMSpriteImage_Model lImgRes in lFrameRes.images)
											{
												lDest = FileAPIPath.Combine(
												FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), 
												lResource.GetDirectory(), "layers", lImgRes.FrameId.ToString(),
												FileAPIPath.GetFileName(MVC.ResourceManager.GetImagePath(lModelRes.id, lImgRes.LayerId, lImgRes.FrameId))
												);
												globalAction.CopyFile(
													MVC.ResourceManager.GetImagePath(lModelRes.id, lImgRes.LayerId, lImgRes.FrameId),
													lDest
												);
											}
											
											ParentLinks.Add(lRes, lResource);
											lResource.frames.Add(lRes);
										}
										break;
									}
								// ↑ SWF Frames
								case eGMSpriteType.SWF:
									{
										// ↑ SWF sprites have one frame only
										GMSpriteFrame_Model lFrameRes = lModelRes.frames[ 0 ];
										// Only the first frame is read; its file is copied as
										// sprites/<sprite name>/<FrameId>.swf.
										GMSpriteFrame lRes = CheckAndFindReference(lFrameRes.id, _project, false) as GMSpriteFrame;
										lRes.parent = lResource;
										
										// ↑ Need to copy the SWF file itself
										string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", lResource.name, lFrameRes.compositeImage.FrameId + ".swf");
										globalAction.CopyFile( MVC.ResourceManager.GetImagePath(lModelRes.id, lFrameRes.compositeImage.LayerId, lFrameRes.compositeImage.FrameId), lDest);

										ParentLinks.Add(lRes, lResource);
										lResource.frames.Add(lRes);
										break;
									}
								case eGMSpriteType.Spine:
									{
										// ↑ Spine sprites have one frame only
										GMSpriteFrame_Model lFrameRes = lModelRes.frames[0];
										// The JSON and atlas are copied under the frame id with
										// .json and .atlas extensions. Only the first associated
										// atlas path is used, and every texture keeps its own file
										// name in the sprite folder.
										GMSpriteFrame lRes = CheckAndFindReference(lFrameRes.id, _project, false) as GMSpriteFrame;
										lRes.parent = lResource;

										// ↑ Gather all associated files first
										// ↓ Spine JSON
										string lJson = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", lResource.name, lFrameRes.compositeImage.FrameId + ".json");

										// ↓ Spine Atlas
										string lAtlas = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", lResource.name, lFrameRes.compositeImage.FrameId + ".atlas");

										// ↓ Spine Textures
										List<string> lTextures = MVC.ResourceManager.GetAssociatedImagePath(eSpriteAssociatedFile.SpineTexture, lModelRes, lFrameRes.id);

										// ↓ Copy Json file
										globalAction.CopyFile(MVC.ResourceManager.GetImagePath(lModelRes.id, lFrameRes.compositeImage.LayerId, lFrameRes.compositeImage.FrameId), lJson);

										// ↓ Export atlas file
										globalAction.CopyFile(MVC.ResourceManager.GetAssociatedImagePath(eSpriteAssociatedFile.Atlas, lModelRes, lFrameRes.id)[0], lAtlas);

										// Every associated texture is copied; with an empty list
										// the sprite gets just the JSON and atlas.
										foreach (string lTexture in lTextures)
										{
											// ↓ Copy texture file
											globalAction.CopyFile(lTexture, FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", lResource.name, FileAPIPath.GetFileName(lTexture)));
										}

										ParentLinks.Add(lRes, lResource);
										lResource.frames.Add(lRes);
										break;
									}
							}
						}

						lResource.gridX = lModelRes.gridX;
						lResource.gridY = lModelRes.gridY;
						lResource.height = lModelRes.height;
						lResource.HTile = lModelRes.HTile;
						lResource.preMultiplyAlpha = lModelRes.premultiplyAlpha;
						// A null swatch list stays null instead of becoming an empty list.
						lResource.swatchColours = lModelRes.swatchColours != null ? lModelRes.swatchColours.ToResourceList() : null;
						lResource.swfPrecision = lModelRes.swfPrecision;
						// The texture group goes through CheckAndFindReference, which first looks
						// for a project group with the same name.
						lResource.textureGroupId = CheckAndFindReference(lModelRes.textureGroupId, _project, true) as GMTextureGroup;
						lResource.userSetLength = lModelRes.userSetLength;
						lResource.VTile = lModelRes.VTile;
						lResource.width = lModelRes.width;

						// ↓ Need a subsequent fix up to sync model's origin refs to the converted one,
						// ↓ because studio2's ObjectOrigin is being remapped as bitmask-able even though
						// ↓ old studio doesn't support that
						if (eGMSpriteType.Spine ==  lResource.type || eGMSpriteType.SWF == lResource.type)
						{
							// Origins of these two types are fixed after PostDeserialise; all
							// other sprites are fixed immediately from their converted sequence.
							SWFAndSpineSprites.Add(lResource);
						}
						else
						{
							UpdateSpriteOrigin(lResource);
						}
						
						return lResource;
					}
				// ↑ Image Layer
				case nameof(GMImageLayer_Model):
					{
						GMImageLayer_Model lModelRes = model as GMImageLayer_Model;
						GMImageLayer lResource = new GMImageLayer();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.displayName = lModelRes.name;
						// The layer's name becomes its old Guid as text, and the visible name
						// moves to displayName.
						lResource.name = lModelRes.id.ToString();
						lResource.blendMode = (eLayerBlendType)lModelRes.blendMode;
						lResource.isLocked = lModelRes.isLocked;
						lResource.opacity = lModelRes.opacity;
						lResource.visible = lModelRes.visible;

						return lResource;
					}
				// ↑ Image Folder Layer
				case nameof(GMImageFolderLayer_Model):
					{
						GMImageFolderLayer_Model lModelRes = model as GMImageFolderLayer_Model;
						GMImageFolderLayer lResource = new GMImageFolderLayer();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.displayName = lModelRes.name;
						lResource.name = lModelRes.id.ToString();
						lResource.blendMode = (eLayerBlendType)lModelRes.blendMode;
						lResource.isLocked = lModelRes.isLocked;
						lResource.opacity = lModelRes.opacity;
						lResource.visible = lModelRes.visible;

						if (lModelRes.layers != null)
						{
							foreach (GMImageLayer_Model lLayerRes in lModelRes.layers)
							{
								GMImageLayer lRes = CheckAndFindReference(lLayerRes.id, _project, false) as GMImageLayer;
								// Children of a folder layer are linked into its list here; their
								// parent is set through the sprite's flattened ParentLinks pass.
								lResource.layers.Add(lRes);
							}
						}

						return lResource;
					}
				// ↑ Sprite Frame
				case nameof(GMSpriteFrame_Model):
					{
						GMSpriteFrame_Model lModelRes = model as GMSpriteFrame_Model;
						GMSpriteFrame lResource = new GMSpriteFrame();
						InProgress.Push(new Guid2Resource(id, lResource));

						// Frames are named by their old Guid as text.
						lResource.name = lModelRes.id.ToString();

						lResource.compositeImage = CheckAndFindReference(lModelRes.compositeImage.id, _project, false) as GMSpriteBitmap;
						// The composite image is renamed "imported", points back to this frame,
						// and has no layer.
						lResource.compositeImage.name = "imported";
						lResource.compositeImage.FrameId = lResource;
						lResource.compositeImage.LayerId = null;
						ParentLinks.Add(lResource.compositeImage, lResource);

						lResource.images = new ResourceList<GMSpriteImage>();
						foreach (GMSpriteImage_Model lImageRes in lModelRes.images)
						{
							GMSpriteImage lRes = CheckAndFindReference(lImageRes.id, _project, false) as GMSpriteImage;
							// Each layer image points back to this frame and to its image layer,
							// which is converted without joining the project.
							lRes.FrameId = lResource;
							lRes.LayerId = CheckAndFindReference(lImageRes.LayerId, _project, false) as GMImageLayer;
							ParentLinks.Add(lRes, lResource);
							lResource.images.Add(lRes);
						}

						return lResource;
					}
				case nameof(GMSpriteBitmap_Model):
					{
						// Bitmaps and images are created empty; the sprite frame case fills in
						// their frame, layer and name.
						GMSpriteBitmap imageRes = new GMSpriteBitmap();
						InProgress.Push(new Guid2Resource(id, imageRes));
						
						return imageRes;
					}
				case nameof(GMSpriteImage_Model):
					{
						GMSpriteImage imageRes = new GMSpriteImage();
						InProgress.Push(new Guid2Resource(id, imageRes));
						
						return imageRes;
					}
				// ↑ Sequence
				case nameof(GMSequence_Model):
					{
						GMSequence_Model seq = model as GMSequence_Model;
						GMSequence seqRes = new GMSequence();
						
						// Pushed first so that tracks which refer back to this sequence get the
						// half-built object.
						InProgress.Push(new Guid2Resource(id, seqRes));
						
						seqRes.name = seq.resourceName();

						seqRes.playback = (eSequencePlayback)seq.playback;
						seqRes.playbackSpeed = seq.playbackSpeed;
						seqRes.playbackSpeedType = (eAnimSpeedType)seq.playbackSpeedType;

						seqRes.backdropHeight = seq.backdropHeight;
						seqRes.backdropWidth = seq.backdropWidth;
						seqRes.headPosition = seq.headPosition;
						seqRes.length = seq.length;
						seqRes.lockOrigin = seq.lockOrigin;
						seqRes.showBackdrop = seq.showBackdrop;
						if (seq.visibleRange != null)
						{
							seqRes.visibleRange = new Point(seq.visibleRange.x, seq.visibleRange.y);
						}
						seqRes.volume = seq.volume;
						seqRes.xorigin = seq.xorigin;
						seqRes.yorigin = seq.yorigin;

						// The message-event store starts empty; tracks are converted and linked to
						// the sequence through ParentLinks.
						seqRes.events = new KeyframeStore<MessageEventKeyframe>();
						seqRes.tracks = new ResourceList<GMBaseTrack>();

						if (seq.tracks != null)
						{
							foreach (GMBaseTrack_Model lModelRes in seq.tracks)
							{
								GMBaseTrack lResource = CheckAndFindReference(lModelRes.id, _project, false) as GMBaseTrack;
								ParentLinks.Add(lResource, seqRes);
								seqRes.tracks.Add(lResource);
							}
						}

						return seqRes;
					}
				// ↑ Key Frame
				case nameof(GMKeyframe_Model):
					// These three model types have no converter and fall out of the switch to the
					// DummyResource fallback.
					break;
				// ↑ Key Frame Store
				case nameof(GMKeyframeStore_Model):
					break;
				// ↑ Base Track
				case nameof(GMBaseTrack_Model):
					break;
				// ↑ Real Track
				case nameof(GMRealTrack_Model):
					{
						GMRealTrack_Model lModelRes = model as GMRealTrack_Model;
						GMRealTrack lResource = new GMRealTrack();
						InProgress.Push(new Guid2Resource(id, lResource));
						// Name, traits, interpolation, child tracks and events are filled by
						// FillBaseTrack before the keyframes.
						FillBaseTrack(lResource, lModelRes, _project);

						lResource.keyframes = new KeyframeStore<RealKeyframe>();
						foreach (Keyframe<RealKeyframe> _keyframe in lModelRes.keyframes.Keyframes)
						{
							ChannelValueCollection<IKeyframeData> lChannelCollection = new ChannelValueCollection<IKeyframeData>(_keyframe.ChannelCount);

							foreach (var _channel in _keyframe.Channels)
							{
								float lFloatVal = _channel.Value.RealValue;
								// The curve joins the project only when the channel's
								// IsCurveEmbedded flag is true. A resolved curve gives a
								// curve-driven keyframe; otherwise the plain RealValue is kept.
								GMAnimCurve lAnimCurveId = CheckAndFindReference(_channel.Value.AnimCurveId, _project, _channel.Value.IsCurveEmbedded) as GMAnimCurve;
								RealKeyframe lKeyframe;
								
								if (lAnimCurveId != null)
								{
									lKeyframe = new RealKeyframe(lAnimCurveId, false, lResource);
								}
								else
								{
									lKeyframe = new RealKeyframe(lFloatVal);
								}

								lChannelCollection.Add(_channel.Key, lKeyframe);
							}

							// Each keyframe keeps its key, stretch and length, with the converted
							// channel collection.
							lResource.keyframes.Add(_keyframe.Key, lChannelCollection, _keyframe.Stretch, _keyframe.Length);
						}

						return lResource;
					}
				// ↑ Audio Group
				case nameof(GMAudioGroup_Model):
					{
						GMAudioGroup_Model lModelRes = model as GMAudioGroup_Model;
						GMAudioGroup lResource = new GMAudioGroup();
						InProgress.Push(new Guid2Resource(id, lResource));

						// Audio groups take their name from groupName.
						lResource.name = lModelRes.groupName;
						lResource.targets = lModelRes.targets;

						return lResource;
					}
				// ↑ Audio Track
				case nameof(GMAudioTrack_Model):
					{
						GMAudioTrack_Model lModelRes = model as GMAudioTrack_Model;
						GMAudioTrack lResource = new GMAudioTrack();
						InProgress.Push(new Guid2Resource(id, lResource));
						FillBaseTrack(lResource, lModelRes, _project);

						lResource.keyframes = new KeyframeStore<AudioKeyframe>();
						foreach (Keyframe<AudioKeyframe> _keyframe in lModelRes.keyframes.Keyframes)
						{
							ChannelValueCollection<IKeyframeData> lChannelCollection = new ChannelValueCollection<IKeyframeData>(_keyframe.ChannelCount);

							foreach (var _channel in _keyframe.Channels)
							{
								AudioKeyframe lKeyframe = new AudioKeyframe();

								// The sound is converted without joining the project if it was not
								// converted yet.
								lKeyframe.Id = CheckAndFindReference(_channel.Value.SoundId, _project, false);
								lKeyframe.Mode = (eSoundMode)_channel.Value.Mode;

								lChannelCollection.Add(_channel.Key, lKeyframe);
							}

							lResource.keyframes.Add(_keyframe.Key, lChannelCollection, _keyframe.Stretch, _keyframe.Length);
						}

						return lResource;
					}
				// ↑ Color Track
				case nameof(GMColorTrack_Model):
					{
						GMColorTrack_Model lModelRes = model as GMColorTrack_Model;
						GMColourTrack lResource = new GMColourTrack();
						InProgress.Push(new Guid2Resource(id, lResource));
						FillBaseTrack(lResource, lModelRes, _project);

						lResource.keyframes = new KeyframeStore<ColourKeyframe>();
						foreach (Keyframe<ColorKeyframe> _keyframe in lModelRes.keyframes.Keyframes)
						{
							ChannelValueCollection<IKeyframeData> lChannelCollection = new ChannelValueCollection<IKeyframeData>(_keyframe.ChannelCount);

							foreach (var _channel in _keyframe.Channels)
							{
								ColourKeyframe lKeyframe = new ColourKeyframe();

								// The colour is stored as the Colour's raw Value.
								lKeyframe.Colour = _channel.Value.Color.Value;

								lChannelCollection.Add(_channel.Key, lKeyframe);
							}

							lResource.keyframes.Add(_keyframe.Key, lChannelCollection, _keyframe.Stretch, _keyframe.Length);
						}

						return lResource;
					}
				// ↑ Asset Sequence
				case nameof(GMSequenceTrack_Model):
					{
						GMSequenceTrack_Model lModelRes = model as GMSequenceTrack_Model;
						GMSequenceTrack lResource = new GMSequenceTrack();
						InProgress.Push(new Guid2Resource(id, lResource));
						FillBaseTrack(lResource, lModelRes, _project);

						lResource.keyframes = new KeyframeStore<AssetSequenceKeyframe>();
						foreach (Keyframe<GuidKeyframe> _keyframe in lModelRes.keyframes.Keyframes)
						{
							ChannelValueCollection<IKeyframeData> lChannelCollection = new ChannelValueCollection<IKeyframeData>(_keyframe.ChannelCount);

							foreach (var _channel in _keyframe.Channels)
							{
								// Nested sequences use the default of CheckAndFindReference, so a
								// sequence converted here joins the project.
								GMSequence lSeq = CheckAndFindReference(_channel.Value.Guid, _project) as GMSequence;
								lChannelCollection.Add(_channel.Key, new AssetSequenceKeyframe(lSeq));
							}

							lResource.keyframes.Add(_keyframe.Key, lChannelCollection, _keyframe.Stretch, _keyframe.Length);
						}

						return lResource;
					}
				// ↑ Sprite Frames Track
				case nameof(GMSpriteFramesTrack_Model):
					{
						GMSpriteFramesTrack_Model lModelRes = model as GMSpriteFramesTrack_Model;
						GMSpriteFramesTrack lResource = new GMSpriteFramesTrack();
						InProgress.Push(new Guid2Resource(id, lResource));
						FillBaseTrack(lResource, lModelRes, _project);

						lResource.keyframes = new KeyframeStore<SpriteFrameKeyframe>();
						foreach (Keyframe<SpriteFrameKeyframe> _keyframe in lModelRes.keyframes.Keyframes)
						{
							ChannelValueCollection<IKeyframeData> lChannelCollection = new ChannelValueCollection<IKeyframeData>(_keyframe.ChannelCount);

							foreach (var _channel in _keyframe.Channels)
							{
								// Frame references resolve to converted GMSpriteFrame objects and
								// are not added to the project.
								GMSpriteFrame lFrame = CheckAndFindReference(_channel.Value.FrameId, _project, false) as GMSpriteFrame;
								lChannelCollection.Add(_channel.Key, new SpriteFrameKeyframe(lFrame));
							}

							lResource.keyframes.Add(_keyframe.Key, lChannelCollection, _keyframe.Stretch, _keyframe.Length);
						}

						return lResource;
					}
				// ↑ Graphic Track
				case nameof(GMGraphicTrack_Model):
					{
						GMGraphicTrack_Model lModelRes = model as GMGraphicTrack_Model;
						GMGraphicTrack lResource = new GMGraphicTrack();
						InProgress.Push(new Guid2Resource(id, lResource));
						FillBaseTrack(lResource, lModelRes, _project);

						lResource.keyframes = new KeyframeStore<AssetSpriteKeyframe>();
						foreach (Keyframe<GuidKeyframe> _keyframe in lModelRes.keyframes.Keyframes)
						{
							ChannelValueCollection<IKeyframeData> lChannelCollection = new ChannelValueCollection<IKeyframeData>(_keyframe.ChannelCount);

							foreach (var _channel in _keyframe.Channels)
							{
								// Sprite references from graphic keyframes do not join the project
								// here.
								GMSprite lSprite = CheckAndFindReference(_channel.Value.Guid, _project, false) as GMSprite;
								lChannelCollection.Add(_channel.Key, new AssetSpriteKeyframe(lSprite));
							}

							lResource.keyframes.Add(_keyframe.Key, lChannelCollection, _keyframe.Stretch, _keyframe.Length);
						}

						return lResource;
					}
				// ↑ Group Track
				case nameof(GMGroupTrack_Model):
					{
						GMGroupTrack_Model lModelRes = model as GMGroupTrack_Model;
						GMGroupTrack lResource = new GMGroupTrack();
						InProgress.Push(new Guid2Resource(id, lResource));
						// Group and clip-mask tracks carry only the base-track data filled by
						// FillBaseTrack.
						FillBaseTrack(lResource, lModelRes, _project);

						return lResource;
					}
				// ↑ Clip Mask Track
				case nameof(GMClipMaskTrack_Model):
					{
						GMClipMaskTrack_Model lModelRes = model as GMClipMaskTrack_Model;
						GMClipMaskTrack lResource = new GMClipMaskTrack();
						InProgress.Push(new Guid2Resource(id, lResource));
						FillBaseTrack(lResource, lModelRes, _project);
						return lResource;
					}
				// ↑ Clip Mask_Mask
				case nameof(GMClipMask_Mask_Model):
					{
						GMClipMask_Mask_Model lModelRes = model as GMClipMask_Mask_Model;
						GMClipMask_Mask lResource = new GMClipMask_Mask();
						InProgress.Push(new Guid2Resource(id, lResource));
						FillBaseTrack(lResource, lModelRes, _project);
						return lResource;
					}
				// ↑ Clip Mask_Subject
				case nameof(GMClipMask_Subject_Model):
					{
						GMClipMask_Subject_Model lModelRes = model as GMClipMask_Subject_Model;
						GMClipMask_Subject lResource = new GMClipMask_Subject();
						InProgress.Push(new Guid2Resource(id, lResource));
						FillBaseTrack(lResource, lModelRes, _project);
						return lResource;
					}
				// ↑ Sound
				case nameof(GMSound_Model):
					{
						GMSound_Model sound = model as GMSound_Model;
						GMSound soundRes = new GMSound();
						InProgress.Push(new Guid2Resource(id, soundRes));
						
						soundRes.name = sound.resourceName();
						// The audio group joins the project when converted on demand; an empty
						// Guid leaves it null.
						soundRes.audioGroupId = CheckAndFindReference(sound.audioGroupGuid, _project, true) as GMAudioGroup;
						soundRes.bitDepth = (eGMSoundBitDepth)sound.bitDepth;
						soundRes.bitRate = sound.bitRate;
						soundRes.compression = (eGMSoundCompression)sound.kind;
						soundRes.preload = sound.preload;
						soundRes.sampleRate = sound.sampleRate;

						soundRes.type = (eGMSoundType)sound.type;

						soundRes.volume = sound.volume;
						soundRes.project = _project;
						// The sound file name equals the resource name, and the audio is copied to
						// <sound directory>/<name> to match it.
						soundRes.soundFile = soundRes.name;

						{
							string lSoundFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), soundRes.GetDirectory(), soundRes.name);
							
							globalAction.CopyFile(MVC.ResourceManager.GetSoundPath(sound.id), lSoundFile);
						}

						return soundRes;
					}
				// ↑ Extension File
				case nameof(GMExtensionFile_Model):
					{
						GMExtensionFile_Model lModelRes = model as GMExtensionFile_Model;
						GMExtensionFile lResource = new GMExtensionFile();
						InProgress.Push(new Guid2Resource(id, lResource));

						// Constants, functions and proxy files are converted without joining the
						// project and are parented to this file through ParentLinks.
						lResource.constants = new ResourceList<GMExtensionConstant>();
						foreach (GMExtensionConstant_Model lConstModelRes in lModelRes.constants)
						{
							GMExtensionConstant lRes = CheckAndFindReference(lConstModelRes.id, _project, false) as GMExtensionConstant;
							ParentLinks.Add(lRes, lResource);
							lResource.constants.Add(lRes);
						}

						lResource.copyToTargets = lModelRes.copyToTargets;
						lResource.filename = lModelRes.filename;
						lResource.final = lModelRes.final;

						lResource.functions = new ResourceList<GMExtensionFunction>();
						foreach (GMExtensionFunction_Model lFunctionRes in lModelRes.functions)
						{
							GMExtensionFunction lRes = CheckAndFindReference(lFunctionRes.id, _project, false) as GMExtensionFunction;
							ParentLinks.Add(lRes, lResource);
							lResource.functions.Add(lRes);
						}

						lResource.init = lModelRes.init;
						lResource.kind = lModelRes.kind;

						lResource.order = new ResourceList<GMExtensionFunction>();
						foreach (Guid lFunctionId in lModelRes.order)
						{
							// order refers to functions usually already converted by the loop
							// above, so these lookups normally hit ResourceLinks.
							lResource.order.Add(CheckAndFindReference(lFunctionId, _project, true) as GMExtensionFunction);
						}

						lResource.origname = lModelRes.origname;

						lResource.ProxyFiles = new ResourceList<GMProxyFile>();
						foreach (GMProxyFile_Model lProxModel in lModelRes.ProxyFiles)
						{
							GMProxyFile lRes = CheckAndFindReference(lProxModel.id, _project, false) as GMProxyFile;
							ParentLinks.Add(lRes, lResource);
							lResource.ProxyFiles.Add(lRes);
						}

						lResource.uncompress = lModelRes.uncompress;
						return lResource;
					}
				// ↑ Extension Framework Entry
				case nameof(GMExtensionFrameworkEntry_Model):
					{
						GMExtensionFrameworkEntry_Model lResModel = model as GMExtensionFrameworkEntry_Model;
						GMExtensionFrameworkEntry lResource = new GMExtensionFrameworkEntry();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lResModel.frameworkName;
						lResource.weakReference = lResModel.weakReference;

						return lResource;
					}
				// ↑ Extension Constant
				case nameof(GMExtensionConstant_Model):
					{
						GMExtensionConstant_Model lConstModelRes = model as GMExtensionConstant_Model;
						GMExtensionConstant lResource = new GMExtensionConstant();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lConstModelRes.constantName;
						lResource.hidden = lConstModelRes.hidden;
						lResource.value = lConstModelRes.value;

						return lResource;
					}
				// ↑ Extension Function
				case nameof(GMExtensionFunction_Model):
					{
						GMExtensionFunction_Model lFunctionModelRes = model as GMExtensionFunction_Model;
						GMExtensionFunction lResource = new GMExtensionFunction();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lFunctionModelRes.name;
						lResource.argCount = lFunctionModelRes.argCount;
						// Argument lists are copied through ToResourceList.
						lResource.args = lFunctionModelRes.args.ToResourceList();
						lResource.externalName = lFunctionModelRes.externalName;
						lResource.help = lFunctionModelRes.help;
						lResource.hidden = lFunctionModelRes.hidden;
						lResource.kind = lFunctionModelRes.kind;
						lResource.returnType = lFunctionModelRes.returnType;

						return lResource;
					}
				// ↑ Extension Option
				case nameof(GMExtensionOption_Model):
					{
						GMExtensionOption_Model lOptionModelRes = model as GMExtensionOption_Model;
						GMExtensionOption lResource = new GMExtensionOption();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.defaultValue = lOptionModelRes.default_value;
						lResource.description = lOptionModelRes.description;
						lResource.displayName = lOptionModelRes.displayName;
						lResource.name = lOptionModelRes.name;
						lResource.value = lOptionModelRes.value;

						return lResource;
					}
				// ↑ Font
				case nameof(GMFont_Model):
					{
						GMFont_Model lModelRes = model as GMFont_Model;
						GMFont lResource = new GMFont();
						InProgress.Push(new Guid2Resource(id, lResource));
						
						lResource.name = lModelRes.resourceName();

						lResource.AntiAlias = (eAntiAliasMode)lModelRes.AntiAlias;
						lResource.ascenderOffset = lModelRes.ascenderOffset;
						lResource.bold = lModelRes.bold;
						lResource.canGenerateBitmap = lModelRes.canGenerateBitmap;
						lResource.charset = lModelRes.charset;
						lResource.first = lModelRes.first;
						lResource.fontName = lModelRes.fontName;
						lResource.glyphOperations = (eGlyphOperations)lModelRes.glyphOperations;

						// The glyph dictionary keeps each old key, with each Glyph copied field by
						// field.
						lResource.glyphs = new ResourceDictionary<int, Glyph>();
						if (lModelRes.glyphs != null)
						{
							foreach (var lPair in lModelRes.glyphs)
							{
								Glyph lGlyph = new Glyph();
								lGlyph.character = lPair.Value.character;
								lGlyph.h = lPair.Value.h;
								lGlyph.offset = lPair.Value.offset;
								lGlyph.shift = lPair.Value.shift;
								lGlyph.w = lPair.Value.w;
								lGlyph.x = lPair.Value.x;
								lGlyph.y = lPair.Value.y;

								lResource.glyphs.Add(lPair.Key, lGlyph);
							}
						}

						lResource.hinting = (eFontHinting)lModelRes.hinting;
						lResource.includeTTF = lModelRes.includeTTF;
						lResource.interpreter = (eFontInterpreter)lModelRes.interpreter;
						lResource.isImporting = lModelRes.isImporting;
						lResource.italic = lModelRes.italic;

						lResource.kerningPairs = new ResourceList<KerningPair>();
						if (lModelRes.kerningPairs != null)
						{
							foreach (var lKerningPairModel in lModelRes.kerningPairs)
							{
								KerningPair lKerningPair = new KerningPair();
								lKerningPair.amount = lKerningPairModel.amount;
								lKerningPair.first = lKerningPairModel.first;
								lKerningPair.second = lKerningPairModel.second;
								lResource.kerningPairs.Add(lKerningPair);
							}
						}

						lResource.last = lModelRes.last;
						lResource.maintainGms1Font = lModelRes.maintainGms1Font;
						lResource.pointRounding = (eFixedPointRounding)lModelRes.pointRounding;

						lResource.ranges = new ResourceList<FontRange>();
						if (lModelRes.ranges != null)
						{
							foreach (var range in lModelRes.ranges)
							{
								lResource.ranges.Add(new FontRange(range.x, range.y));
							}
						}

						lResource.regenerateBitmap = lModelRes.regenerateBitmap;
						lResource.sampleText = lModelRes.sampleText;
						lResource.size = lModelRes.size;
						lResource.styleName = lModelRes.styleName;
						lResource.textureGroupId = CheckAndFindReference(lModelRes.textureGroupId, _project, true) as GMTextureGroup;
						lResource.TTFName = lModelRes.TTFName;

						// The font bitmap is copied to fonts/<name>/<name>.png.
						string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "fonts", lResource.name, lResource.name + ".png");
						globalAction.CopyFile(MVC.ResourceManager.GetFontBitmapPath(lModelRes.id), lDest);
						
						return lResource;
					}
				// ↑ Texture Group
				case nameof(GMTextureGroup_Model):
					{
						GMTextureGroup_Model lModelRes = model as GMTextureGroup_Model;
						GMTextureGroup lResource = new GMTextureGroup();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.groupName;
						lResource.autocrop = lModelRes.autocrop;
						lResource.border = lModelRes.border;
						// scaled becomes isScaled here, matching the GMTextureGroup entry in
						// PropertyRemaps that config overrides use.
						lResource.isScaled = lModelRes.scaled;
						lResource.mipsToGenerate = lModelRes.mipsToGenerate;
						lResource.targets = lModelRes.targets;
						// The parent group is converted without joining the project.
						lResource.groupParent = CheckAndFindReference(lModelRes.groupParent, _project, false) as GMTextureGroup;

						return lResource;
					}
				// ↑ Tile Animation
				case nameof(GMTileAnimation_Model):
					{
						GMTileAnimation_Model lModelRes = model as GMTileAnimation_Model;
						GMTileAnimation lResource = new GMTileAnimation();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.name;
						lResource.frames = lModelRes.frames;

						return lResource;
					}
				// ↑ Auto-tile Set
				case nameof(GMAutoTileSet_Model):
					{
						GMAutoTileSet_Model tileSet = model as GMAutoTileSet_Model;
						GMAutoTileSet tileSetRes = new GMAutoTileSet();
						InProgress.Push(new Guid2Resource(id, tileSetRes));

						tileSetRes.name = tileSet.name;
						tileSetRes.closed_edge = tileSet.closed_edge;
						tileSetRes.tiles = tileSet.tiles;

						return tileSetRes;
					}
				// ↑ Tile Set
				case nameof(GMTileSet_Model):
					{
						GMTileSet_Model tileSet = model as GMTileSet_Model;
						GMTileSet tileSetRes = new GMTileSet();
						InProgress.Push(new Guid2Resource(id, tileSetRes));
						
						tileSetRes.name = tileSet.resourceName();

						tileSetRes.autoTileSets = new ResourceList<GMAutoTileSet>();
						foreach (GMAutoTileSet_Model lModelRes in tileSet.auto_tile_sets)
						{
							GMAutoTileSet lRes = CheckAndFindReference(lModelRes.id, _project, false) as GMAutoTileSet;
							ParentLinks.Add(lRes, tileSetRes);
							tileSetRes.autoTileSets.Add(lRes);
						}

						tileSetRes.macroPageTiles = new TileMap(tileSet.macroPageTiles.Tiles);
						tileSetRes.out_tilehborder = tileSet.out_tilehborder;
						tileSetRes.out_tilevborder = tileSet.out_tilevborder;
						tileSetRes.out_columns = tileSet.out_columns;

						tileSetRes.spriteId = CheckAndFindReference(tileSet.spriteId, _project, true) as GMSprite;
						tileSetRes.spriteNoExport = tileSet.sprite_no_export;
						tileSetRes.textureGroupId = CheckAndFindReference(tileSet.textureGroupId, _project, true) as GMTextureGroup;
						// Tile animation data is rebuilt from the model's frame data.
						tileSetRes.tileAnimation = new TileAnimation(tileSet.tile_animation.GetFrameData());

						tileSetRes.tileAnimationFrames = new ResourceList<GMTileAnimation>();
						foreach (GMTileAnimation_Model lModelRes in tileSet.tile_animation_frames)
						{
							GMTileAnimation lRes = CheckAndFindReference(lModelRes.id, _project, false) as GMTileAnimation;
							ParentLinks.Add(lRes, tileSetRes);
							tileSetRes.tileAnimationFrames.Add(lRes);
						}

						tileSetRes.tileAnimationSpeed = tileSet.tile_animation_speed;
						tileSetRes.tileHeight = tileSet.tileheight;
						tileSetRes.tilehsep = tileSet.tilehsep;
						tileSetRes.tilevsep = tileSet.tilevsep;
						tileSetRes.tileWidth = tileSet.tilewidth;
						tileSetRes.tilexoff = tileSet.tilexoff;
						tileSetRes.tileyoff = tileSet.tileyoff;
						tileSetRes.tile_count = tileSet.tile_count;

						// ↓ Tilemap bitmap export
						{
							// The tileset image becomes output_tileset.png in the tileset
							// directory, and only when the source file exists.
							string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), tileSetRes.GetDirectory(), "output_tileset.png");

							string lSrc = MVC.ResourceManager.GetTileMapPath(tileSet.id);

							if (FileSystem.FileExists(lSrc).wait() == PathExistsEnum.File)
							{
								globalAction.CopyFile(lSrc, lDest);
							}
						}

						return tileSetRes;
					}
				// ↑ Folder
				case nameof(GMFolder_Model):
					{
						GMFolder_Model lModelRes = model as GMFolder_Model;

						// Root folders and folders of the listed filter types return null without
						// pushing onto InProgress, so no AddLink is needed and callers skip them.
						if ("root" == lModelRes.filterType || 
							"GMNineSlice" == lModelRes.filterType || 
							"GMAudioEmitter" == lModelRes.filterType ||
							"GMParticleSystem" == lModelRes.filterType ||
							"GMAnimCurve" == lModelRes.filterType 	|| 
							"GMIncludedFile" == lModelRes.filterType)
							return null;

						GMFolder lResource = new GMFolder();
						
						InProgress.Push(new Guid2Resource(id, lResource));
						// Name assigned in the next loop
						return lResource;
					}
				// ↑ Import Data File
				case nameof(GMIncludedFile_Model):
					{
						GMIncludedFile_Model lModelRes = model as GMIncludedFile_Model;
						GMIncludedFile lResource = new GMIncludedFile();

						InProgress.Push(new Guid2Resource(id, lResource));

						// Included files keep their file name and relative path, and are copied to
						// <project dir>/<filePath>/<name>.
						lResource.name = lModelRes.fileName;
						lResource.CopyToMask = lModelRes.CopyToMask;
						lResource.filePath = lModelRes.filePath;
						
						string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), lResource.filePath, lResource.name);
						
						globalAction.CopyFile(MVC.ResourceManager.GetDatafilePath(lModelRes.id), lDest);

						return lResource;
					}
				// ↑ Notes
				case nameof(GMNotes_Model):
					{
						GMNotes_Model lModelRes = model as GMNotes_Model;
						GMNotes lResource = new GMNotes();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.resourceName();
						
						// Notes are copied to the path given by GetNotesPath inside the notes
						// directory.
						string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), lResource.GetDirectory(), lResource.GetNotesPath());
						
						globalAction.CopyFile(MVC.ResourceManager.GetNotesPath(lModelRes.id), lDest);

						return lResource;
					}
				// ↑ Timeline
				case nameof(GMTimeline_Model):
					{
						GMTimeline_Model lModelRes = model as GMTimeline_Model;
						GMTimeline lResource = new GMTimeline();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.resourceName();
						
						// Each moment's event is converted without joining the project, and its
						// code is written as moment_<n>.gml.
						foreach (GMMoment_Model lMomentRes in lModelRes.momentList)
						{
							GMMoment lRes = new GMMoment();

							lRes.moment = lMomentRes.moment;

							lRes.evnt = CheckAndFindReference(lMomentRes.evnt.id, _project, false) as GMEvent;
							// The event's parent is cleared; each moment, not its event, is
							// parented to the timeline through ParentLinks.
							lRes.evnt.parent = null;

							string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), lResource.GetDirectory(), "moment_" + lMomentRes.moment + ".gml");
							string lSrc = MVC.ResourceManager.GetTimelineCodePath(lModelRes.id, lMomentRes.evnt.id);

							// DnD moment code has apply-to Guids rewritten; other moment code is
							// copied unchanged.
							if (lRes.evnt.isDnD)
							{
								ConvertDnDApplyTos("moment", lSrc, lDest);
							}
							else
							{
								globalAction.CopyFile(lSrc, lDest);
							}

							ParentLinks.Add(lRes, lResource);
							lResource.momentList.Add(lRes);
						}

						return lResource;
					}
				// ↑ RInstanceLayer
				case nameof(GMRInstanceLayer_Model):
					{
						GMRInstanceLayer_Model lModelRes = model as GMRInstanceLayer_Model;
						GMRInstanceLayer lResource = new GMRInstanceLayer();
						InProgress.Push(new Guid2Resource(id, lResource));

						lResource.name = lModelRes.name;
						lResource.depth = lModelRes.depth;
						lResource.gridX = lModelRes.grid_x;
						lResource.gridY = lModelRes.grid_y;
						lResource.hierarchyFrozen = lModelRes.hierarchyFrozen;
						lResource.inheritLayerDepth = lModelRes.inheritLayerDepth;
						lResource.inheritLayerSettings = lModelRes.inheritLayerSettings;

						// Instances and sub-layers are converted without joining the project and
						// are parented to this layer through ParentLinks.
						lResource.instances = new ResourceList<GMRInstance>();
						foreach (GMRInstance_Model lInstanceRes in lModelRes.instances)
						{
							GMRInstance lRes = CheckAndFindReference(lInstanceRes.id, _project, false) as GMRInstance;
							ParentLinks.Add(lRes, lResource);
							lResource.instances.Add(lRes);
						}

						lResource.layers = new ResourceList<GMRLayer>();
						foreach (GMRLayer_Model lLayerRes in lModelRes.layers)
						{
							GMRLayer lRes = CheckAndFindReference(lLayerRes.id, _project, false) as GMRLayer;
							ParentLinks.Add(lRes, lResource);
							lResource.layers.Add(lRes);
						}

						lResource.userdefinedDepth = lModelRes.userdefined_depth;
						lResource.visible = lModelRes.visible;

						return lResource;
					}
				/** deprecated */
				// ↑ Trigger
				case nameof(GMTrigger_Model):
					// Triggers fall out of the switch to the DummyResource fallback.
					break;
			}
			
			// ↓ Create dummy resource to keep duplicate count in check for warnings
			DummyResource res = new DummyResource();
			
			// The dummy keeps the model's resource name, or a fresh random Guid when the model is
			// not a GMResource_Model. It is tagged with the model name when there is one, and
			// nothing is pushed onto InProgress for it.
			if (resModel != null)
				res.name = resModel.resourceName();
			else
				res.name = Guid.NewGuid().ToString();
			
			if (resModel != null)
				res.AddTag(resModel.modelName);

			StudioConsole.WriteLine("Dummy Resource for " + res.name + " of type " + (resModel != null ? resModel.modelName : "Unknown"));

			return res;
		}

		/// <summary>
		/// Reads _srcFile and parses it as GML. Every DnDApplyTo value that is a Guid is replaced
		/// with the name of its converted resource, and the result is written to _destPath. For
		/// example, every occurrence of an object's Guid text becomes that object's new name. A
		/// failed read leaves the text empty.
		/// </summary>
		private static void ConvertDnDApplyTos(string _funcName, string _srcFile, string _destPath)
		{
			string srcFile = string.Empty;

			// wait() blocks until the read finishes, so srcFile is filled before parsing. The
			// error callback is empty, so a failed read leaves the text as an empty string.
			FileSystem.ReadText(_srcFile, (_result, _userData) =>
			{
				srcFile = _result as string;
			},
			(_result, _message, _userData) =>
			{
			}).wait();

			GMLInfo lInfo = GMLParserFactory.New().Parse(srcFile, _srcFile, _funcName, false, false);
			Dictionary<string, string> dndApplyTos = new Dictionary<string, string>();

			foreach (var entry in lInfo.m_docEntries)
			{
				if (entry.Type == EDocTypes.DnDApplyTo)
				{
					Guid id = Guid.Empty;
					// "self" and "other" are kept as they are. Values that fail Guid parsing are
					// swallowed and leave id empty, so they are skipped too.
					if (entry.Value != "other" && entry.Value != "self")
					{
						try
						{
							id = new Guid(entry.Value);
						}
						catch (Exception)
						{

						}
					}
					if (Guid.Empty != id)
					{
						// Referenced resources join the project. An unresolved Guid gives a null
						// name, and String.Replace with a null new value deletes that Guid text.
						string name = CheckAndFindReference(id, mProject, true)?.name;
						string nameExists = null;
						// The first name found for a Guid is kept; a later, different name is only
						// logged.
						if (dndApplyTos.TryGetValue(entry.Value, out nameExists))
						{
							if (nameExists != name)
							{
								StudioConsole.WriteLine("DnDApplyTo: found a resource with two different names. GUID: " + entry.Value.ToString() + ", Existing: " + nameExists + ", Expected: " + name);
							}
						}
						else
						{
							dndApplyTos.Add(entry.Value, name);
						}
					}
				}

			}
			foreach (var kvp in dndApplyTos)
			{
				// Replace works on the whole text, so a Guid also disappears from places outside
				// the apply-to entries.
				srcFile = srcFile.Replace(kvp.Key, kvp.Value);
			}
			// The destination directory is created first, so the write does not fail for a new
			// folder.
			FileSystem.CreateDirectory(Path.GetDirectoryName(_destPath)).wait();
			FileSystem.WriteText(_destPath, srcFile, eFileMode.Create).wait();
		}

		/// <summary>
		/// ConvertScript's copy loop moves forward through these states, reaching Body on the first
		/// line that is not a plain /// comment.
		/// </summary>
		enum eCopyState {
			JSDocComments,
			InsertFunctionProlog,
			Body,
			InsertFunctionEpilog,
		}

		private static void ConvertScript(string _funcName, string _srcName, string _destName)
		{
			string srcFile = string.Empty;

			FileSystem.ReadText(_srcName, (_result, _userData) =>
			{
				srcFile = _result as string;
			},
			(_result, _message, _userData) =>
			{
			}).wait();

			GMLInfo lInfo = GMLParserFactory.New().Parse(srcFile, _srcName, _funcName, false, false);
			// Every common line ending is split on, with "\r\n" listed first so a Windows line
			// break is not split twice.
			string[] lines = srcFile.Split(new string[] { "\r\n", "\n\r", "\r", "\n"}, StringSplitOptions.None);

			bool bCodeHasDragData = false;
			int iNumDragItems = 0;
			List<int> liddWithParents = new List<int>();
			bool bAwaitingParent = false;
			int iLastParentLine = -1;
			// liddWithParents collects the line of a DnDHash that was not followed by a DnDParent
			// before the next action. For example, Hash at 3, Action, Hash at 7, Parent, Action
			// gives 3 at the second entry and 7 from the check after the loop.
			foreach (var entry in lInfo.m_docEntries)
			{
				switch(entry.Type)
				{
					case EDocTypes.DnDAction:
						{
							iNumDragItems++;
							if (iLastParentLine != -1 && !bAwaitingParent)
							{
								//not attached to a parent so scoop it up with this one
								liddWithParents.Add(iLastParentLine);
							}
							bAwaitingParent = false;
							break;
						}
					case EDocTypes.DnDParent: bAwaitingParent = true; break;
					// Only the latest hash line is remembered; an earlier one is dropped unless an
					// action arrives first.
					case EDocTypes.DnDHash: iLastParentLine = entry.RI.start.m_line; break;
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
						{
							// Any of these markers means the script holds DnD data, which adds the
							// DnD header before the function declaration.
							bCodeHasDragData = true; 
							break;
						}
				}
			}
			// The last hash still has its line queued unless a DnDParent follows it.
			if (iLastParentLine != -1 && !bAwaitingParent)
			{
				//final one didn't have a parent so scoop it up with itself
				liddWithParents.Add(iLastParentLine);
			}

			Random newGuid = new Random();
			// The number comes from Random.Next, formatted as at least eight uppercase hex digits
			// (e.g. 305419896 gives "12345678"). The same text is used for the header's DnDHash
			// and every inserted DnDParent, tying them together.
			string hexString = $"{newGuid.Next():X8}";
			bool bWroteFunctionDeclaration = false;
			eCopyState state = eCopyState.JSDocComments;
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < lines.Length; i++)
			{
				string sfmt = lines[i].TrimStart();

				switch (state)
				{
					case eCopyState.JSDocComments:
						{
							// Leading /// lines without "@DnD" are copied above the declaration.
							// The first other line switches state and, through goto case, is also
							// handled as body.
							if (sfmt.StartsWith("///") && !sfmt.Contains("@DnD"))
							{
								sb.AppendLine(lines[i]);
								break;
							}

							state = eCopyState.InsertFunctionProlog;
							goto case eCopyState.InsertFunctionProlog;
						}
					case eCopyState.InsertFunctionProlog:
						{
							// The argument count comes from the parser's view of how the old
							// script used its arguments.
							int numArgs = lInfo.GetOldNumArgumentsForScript();

							if (bCodeHasDragData)
							{
								sb.AppendFormat("///@DnDAction : EvdaRen Games.Common.Function");
								sb.AppendLine();
								sb.AppendFormat("///@DnDVersion : 1");
								sb.AppendLine();
								sb.AppendFormat("///@DnDHash : {0}", hexString);
								sb.AppendLine();
								sb.AppendFormat("///@DnDInput : {0}", numArgs);
								sb.AppendLine();
								sb.AppendFormat("///@DnDArgument : \"funcName\" \"{0}\"", _funcName);
								sb.AppendLine();
								for (int ii = 0; ii < numArgs; ++ii)
								{
									// Argument keys are "arg" for index 0 and "arg_<i>" after
									// that, e.g. index 1 gives "arg_1" with value "argument1".
									sb.AppendFormat("///@DnDArgument : \"arg{0}\" \"argument{1}\"", ii == 0 ? "" : $"_{ii}", ii);
									sb.AppendLine();
								}
							}
							// For example, scr_move with two arguments gives "function
							// scr_move(argument0, argument1) {".
							sb.AppendFormat("function {0}(", _funcName);
							bWroteFunctionDeclaration = true;
							for (int ii = 0; ii < numArgs; ++ii)
							{
								if (ii != 0)
								{
									sb.Append(", ");
								}
								sb.AppendFormat("argument{0}", ii);
							}
							sb.AppendLine(") {");

							state = eCopyState.Body;
							goto case eCopyState.Body;
						}
					case eCopyState.Body:
						{
							// Non-empty body lines get one extra tab, except lines starting with
							// "#", which stay at column zero.
							if (!sfmt.StartsWith("#") && !string.IsNullOrEmpty(sfmt))
							{
								sb.Append("\t");
							}

							sb.AppendLine(lines[i]);

							// Entries in liddWithParents count lines from one, hence i + 1. After
							// such a line, a tab, the code before its /// comment (minus one
							// character) and a @DnDParent line are added; for "a = 1 /// x",
							// commentIndex is 6 and "a = 1" is kept.
							if (liddWithParents.Contains(i + 1))
							{
								//We need to add a parent here
								sb.Append("\t");
								int commentIndex = lines[i].IndexOf("///");
								if (commentIndex > 0)
								{
									sb.Append(lines[i].Substring(0, commentIndex - 1));
								}
								sb.AppendFormat("/// @DnDParent : {0}", hexString);
								sb.AppendLine();
							}
							break;
						}
				}
			}
			sb.AppendLine();
			int commentsCount = lInfo.m_comments.Count;
			if (commentsCount > 0)
			{
				//CC last pos should be a comment of the form */, on it's own, commented out
				RangeInfo range = lInfo.m_comments[commentsCount - 1];
				if (range.end_index > srcFile.Length)
				{
					if (srcFile[range.start_index] == '/' && srcFile[range.start_index + 1] == '*')
					{
						sb.AppendFormat("/* end {0} */", _funcName);
					}
				}
			}

			// The brace is added only when a declaration was written, which fails to happen when
			// every line is a plain /// comment.
			if (bWroteFunctionDeclaration)
			{
				sb.AppendLine();
				sb.AppendLine("}");
			}
			FileSystem.CreateDirectory(Path.GetDirectoryName(_destName)).wait();
			FileSystem.WriteText(_destName, sb.ToString(), eFileMode.Create).wait();
		}

		/// <summary>
		/// Creates the matching options resource from modelName and copies public properties with
		/// the same name by reflection. It copies the options folder and, for main options, brings
		/// in audio and texture groups. An unknown type breaks the debugger and returns null
		/// without pushing onto InProgress.
		/// </summary>
		private static ResourceBase ConvertOptions(GMOptionsBase_Model _model, GMResourceInfo_Model _info)
		{
			ResourceBase lResource = null;
			
			switch(_model.modelName)
			{
				case nameof(GMAmazonFireOptions):	lResource = new GMAmazonFireOptions(); break;
				case nameof(GMAndroidOptions):		lResource = new GMAndroidOptions(); break;
				case nameof(GMHtml5Options):		lResource = new GMHtml5Options(); break;
				case nameof(GMiOSOptions):			lResource = new GMiOSOptions(); break;
				case nameof(GMLinuxOptions):		lResource = new GMLinuxOptions(); break;
				case nameof(GMMacOptions):			lResource = new GMMacOptions(); break;
				case nameof(GMMainOptions):			lResource = new GMMainOptions(); break;
				case nameof(GMPS4Options):			lResource = new GMPS4Options(); break;
				case nameof(GMPS5Options):			lResource = new GMPS5Options(); break;
				case nameof(GMSwitchOptions):		lResource = new GMSwitchOptions(); break;
				case nameof(GMtvOSOptions):			lResource = new GMtvOSOptions(); break;
				case nameof(GMWindowsOptions):		lResource = new GMWindowsOptions(); break;
				case nameof(GMXboxSeriesXSOptions):	lResource = new GMXboxSeriesXSOptions(); break;
				case nameof(GMWasmOptions):			lResource = new GMWasmOptions(); break;
				case nameof(GMOperaGXOptions):			lResource = new GMOperaGXOptions(); break;
				default:							NorraVio.BreakDebugger("Unknown options type: " + _model.modelName); return null;
			}
			
			// Pushed before the groups below are converted, so the caller's AddLink later pops
			// this entry.
			InProgress.Push(new Guid2Resource(_model.id, lResource));
			
			// ↓ Generic copy
			PropertyInfo[] lModelProps = _model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			// DeclaredOnly limits the copy to properties declared on each concrete type, so
			// inherited properties are not copied.
			PropertyInfo[] lResourceProps = lResource.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

			foreach (PropertyInfo lModelProp in lModelProps)
			{
				MethodInfo lModelGet = lModelProp.GetMethod;

				foreach (PropertyInfo lResProp in lResourceProps)
				{
					// Properties are matched by exact name; model properties without a same-named
					// resource property are ignored.
					if(lResProp.Name == lModelProp.Name)
					{
						MethodInfo lResSet = lResProp.SetMethod;

						object lRes = lModelGet.Invoke(_model, null);

						// BuildVersion values are stored as strings and Colour values as their raw
						// Value; everything else is passed through unchanged.
						if (lRes is BuildVersion)
						{
							lResSet.Invoke(lResource, new object[] { (lRes as BuildVersion).ToString() });
							continue;
						}
						else if (lRes is SolbeTec.Core.Utils.Colour)
						{
							lResSet.Invoke(lResource, new object[] { (lRes as SolbeTec.Core.Utils.Colour).Value });
							continue;
						}

						lResSet.Invoke(lResource, new object[] { lRes });
					}
				}
			}

			lResource.name = _model.name;

			// The folder name removes every "GM" and "Options" and lowercases the rest; for
			// example, "GMWindowsOptions" gives "windows".
			string lOptionsTypeName = _model.modelName.Replace("GM", "");
			lOptionsTypeName = lOptionsTypeName.Replace("Options", "");
			lOptionsTypeName = lOptionsTypeName.ToLower();

			// Options folders are copied from <old project dir>/options/<name> to the same
			// relative place in the new project, only when the source exists.
			string lDest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(mProject)), "options", lOptionsTypeName);
			string lSrc = FileAPIPath.Combine(
				FileAPIPath.GetDirectoryName(MVC.ResourceManager.GetFullProjectPath(MVC.ResourceManager.ProjectController)), 
				"options",
				lOptionsTypeName
				);


			// ↓ NOTE: Opera also has separate directory in the project with Options, so no exceptions handling for Opera here
			if (FileIO.CheckFolderExists(lSrc))
			{
				// A local action shadows the static globalAction, because options are converted
				// before the shared action is created in the Resources state.
				SourceControlAction globalAction = new SourceControlAction("ProjectConversion::Copy " + _model.name + " Options");
				
				globalAction.CopyDirectory(lSrc, lDest);

				globalAction.End();
			}

			// NOTE: Provides backwards compatibility between v1 and v2 for when we just upgraded from v1 to 2, as the 
			// audio groups which come with the default project are used with sounds, where sounds as resources are listed
			// separately in the project yyp, whereas on the old projects, the Audio Group was used to keep the sound assets
			// ↑ Add groups to project

			GMMainOptions_Model lMainOptModel = _model as GMMainOptions_Model;
			// Main options also bring their audio and texture groups, which are added to the
			// project with their configs applied.
			if (lMainOptModel != null)
			{
				foreach (GMAudioGroup_Model lModelRes in lMainOptModel.audio_options.audioGroups)
				{
					// Audio groups are converted without joining the project, then added
					// explicitly on the next line.
					ResourceBase lRes = CheckAndFindReference(lModelRes.id, mProject, false);

					if (ProjectManager.AddResourceToProject(mProject, lRes))
					{
						SetupResourceConfigs(lRes, lModelRes.id, GetPropertyRemaps(lRes.GetType()));
					}
				}

				// ↑ NOTE: Maybe a bug but older studios use to forget these texture groups while computing built in texture group
				// names, which is now being stored in yyp.. no one is using this properly anyway, so this is a low-priority bug
				foreach (GMTextureGroup_Model lModelRes in lMainOptModel.graphics_options.textureGroups)
				{
					// Texture groups use the default of CheckAndFindReference, which checks for an
					// existing project group with the same name first.
					ResourceBase lRes = CheckAndFindReference(lModelRes.id, mProject);
					
					if (ProjectManager.AddResourceToProject(mProject, lRes))
					{
						SetupResourceConfigs(lRes, lModelRes.id, GetPropertyRemaps(lRes.GetType()));
					}
				}
			}

			return lResource;
		}

		/// <summary>
		/// Recursively places one old tree entry under _parent. It sets the parent and optional
		/// tag, records walk order, names folders, and recurses into folder children. A room's
		/// companion folder is placed beside the room and named after it. It returns null for
		/// missing models, options, included files and unsupported folders.
		/// </summary>
		private static ResourceBase ParentResource(Guid _child, ResourceBase _parent, GMProject _project, string _withTag = null)
		{
			MVC.ModelBase lModel = MVC.ResourceManager.RetrieveResource(_child);

			GMFolder_Model lFolder = lModel as GMFolder_Model;

			if (lModel == null)
			{
				StudioConsole.WriteLine("ResourceConversion.ParentResource: child with id '" + _child.ToString() + "' on parent folder with name: '" + _parent.name + "' has no model");
				return null;
			}
			
			// Uses the default of CheckAndFindReference, so a child first reached here joins the
			// project.
			ResourceBase lChild = CheckAndFindReference(_child, _project);
            
			if (lChild != null)
			{
				// Options and included files stay out of the folder tree.
				if (typeof(GMOptionsBase).IsAssignableFrom(lChild.GetType()) || lChild.GetType() == typeof(GMIncludedFile) )
					return null;

				GMRoom_Controller lRoom = lModel.controller as GMRoom_Controller;

				// The next step numbers lChild by the map's current count, so the first child
				// reached gets 0, the next 1, and so on in walk order. Reaching a child again
				// overwrites its index with a larger one.
				lChild.parent = _parent;
				
				if (_withTag != null)
					lChild.AddTag(_withTag);
				
				// ↓ When instance ids are sorted, the project instance order will be effectively kept intact like old studios
				ResourceOrderMap[lChild] = ResourceOrderMap.Count();

				if (lFolder != null)
				{
					string lFolderName = null;
					// A folder whose localisation key is known takes the translated text;
					// otherwise its folderName is used with '/' turned into '_', e.g.
					// "Enemies/Boss" becomes "Enemies_Boss".
					if (!string.IsNullOrEmpty(lFolder.localisedFolderName) && Language.HasString(lFolder.localisedFolderName))
					{
						lFolderName = Language.GetString(lFolder.localisedFolderName);
					}
					else
					{
						lFolderName = lFolder.folderName.Replace('/', '_');
					}
					lChild.name = lFolderName;

					foreach (Guid lGid in lFolder.children)
					{
						// Children inherit the same tag, so a whole subtree is tagged
						// consistently.
						ParentResource(lGid, lChild, _project, _withTag);
					}
				}

				if (lRoom != null)
				{
					GMFolder_Controller lFolderModelRes = MVC.ResourceManager.RetrieveResourceByName(lRoom.id.ToString() + "-room") as GMFolder_Controller;

					if (lFolderModelRes != null)
					{
						// The companion folder gets the room's parent, making it a sibling of the
						// room, and takes the room's name.
						ResourceBase lFolderRes = ParentResource(lFolderModelRes.id, _parent, _project, _withTag);
						lFolderRes.name = lRoom.name;
					}
				}
			}
			else
			{
				if (lFolder != null)
				{
					// Folders of these filter types were skipped on purpose by ConvertResource, so
					// they return null without a debugger break.
					if ("GMNineSlice" == lFolder.filterType || "GMAudioEmitter" == lFolder.filterType || "GMParticleSystem" == lFolder.filterType || "GMAnimCurve" == lFolder.filterType || "GMIncludedFile" == lFolder.filterType)
						return null;
				}
				NorraVio.BreakDebugger("Cannot find " + lModel.modelName);
			}
			return lChild;
		}

		/// <summary>
		/// Resolves an old Guid in this order: an empty Guid gives null; an InProgress entry gives
		/// the half-built resource; ResourceLinks gives the finished one; a group may match an
		/// existing project group by name; otherwise the resource is converted now. For example,
		/// objects A and B naming each other as parent resolve through InProgress instead of
		/// looping.
		/// </summary>
		private static ResourceBase CheckAndFindReference(Guid _id, GMProject _project, bool _addToProject = true)
		{
			// ← Guid reference cleared, no resource available for the reference
			if (Guid.Empty == _id)
				return null;
		
			// The stack is copied and searched from the top, so when an id appears twice, the most
			// recent entry wins.
			Guid2Resource lResult = InProgress.ToList().Find(x => x.guid == _id);
			
			if (lResult != null)
			{
				// ↑ Reference is already among the in-progress queue
				return lResult.res;
			}
			else
			{
				if (ResourceLinks.ContainsKey(_id))
				{
					ResourceBase lResBase = ResourceLinks[_id];
					// ↑ Reference is already converted by the earlier loop
					if (lResBase != null)
						return lResBase;
				}

				// ↑ Could not convert reference immediately, need to find then convert it
				// ↑ Find original resource with provided id first
				MVC.ModelBase lExistingRes = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(_id);

				// ↑ Try getting the group from the project first as they used to be directly in providing project files
				GMBaseGroup_Model lResGroup = lExistingRes as GMBaseGroup_Model;
				// Texture and audio groups are matched by name against groups already in the new
				// project before converting a new one.
				if (lResGroup != null)
				{
					ResourceBase lResFromProject = null;
					if (lExistingRes is GMTextureGroup_Model)
					{
						lResFromProject = _project.TextureGroups.Find(x => x.name == lResGroup.groupName);
					}
					else if (lExistingRes is GMAudioGroup_Model)
					{
						lResFromProject = _project.AudioGroups.Find(x => x.name == lResGroup.groupName);
					}
					if (lResFromProject != null)
					{
						return lResFromProject;
					}
				}
				
				// ↑ Gather resource with found model
				ResourceBase lResource = ConvertResource(_id, _project);

				// When a group cannot be converted, the project's first texture or audio group is
				// returned, or null when it has none.
				if (lResource == null)
				{
					if (lResGroup != null)
					{
						if(lResGroup is GMTextureGroup_Model)
						{
							return _project.TextureGroups.FirstOrDefault();
						}
						else if (lResGroup is GMAudioGroup_Model)
						{
							return _project.AudioGroups.FirstOrDefault();
						}
					}
					return null;
				}
				
				// When asked, the resource joins the project and gets its config overrides. A
				// refused add only breaks the debugger, and the resource is still linked and
				// returned.
				if (_addToProject)
				{
					if (!ProjectManager.AddResourceToProject(_project, lResource))
					{
						NorraVio.BreakDebugger("Already have this resource on the project?");
					}
					else
					{
						SetupResourceConfigs(lResource, _id, GetPropertyRemaps(lResource.GetType()));
					}
				}

				// Linking pops the InProgress entry pushed by the converter, so conversions
				// started here stay balanced on the stack.
				AddLink(lResource, _id);

				return lResource;
			}
		}

		/// <summary>
		/// Fills the fields shared by all track types and returns the same track. Child tracks and
		/// events are converted without joining the project and are parented to the track through
		/// ParentLinks. Modifiers always start as an empty dictionary.
		/// </summary>
		private static GMBaseTrack FillBaseTrack(GMBaseTrack _track, GMBaseTrack_Model _model, GMProject _project)
		{
			_track.name = _model.name;
			_track.builtinName = (eBuiltinTrack)_model.builtinName;
			_track.traits = (eTrackTraits)_model.traits;
			_track.interpolation = (eInterpolationMode)_model.interpolation;

			if (_model.tracks != null)
			{
				_track.tracks = new ResourceList<GMBaseTrack>();
				
				foreach (GMBaseTrack_Model lModelRes in _model.tracks)
				{
					GMBaseTrack lRes = CheckAndFindReference(lModelRes.id, _project, false) as GMBaseTrack;
					ParentLinks.Add(lRes, _track);
					_track.tracks.Add(lRes);
				}
			}

			if (_model.events != null)
			{
				_track.events = new ResourceList<GMEvent>();

				foreach (GMEvent_Model lModelRes in _model.events)
				{
					GMEvent lRes = CheckAndFindReference(lModelRes.id, _project, false) as GMEvent;
					ParentLinks.Add(lRes, _track);
					_track.events.Add(lRes);
				}
			}
			
			_track.modifiers = new ResourceDictionary<Type, IModifier>();

			return _track;
		}

		/// <summary>
		/// Each config string lists its levels from the root, separated by ';'. The last level is
		/// created under the level before it, with missing levels created first. For example,
		/// "Default;A;B", with "Default" present and A missing, creates A under Default and then B
		/// under A. Single-level entries are skipped.
		/// </summary>
		private static void CreateConfigs(GMProject _project, GMProject_Model _oldProject)
		{
			foreach (string config in _oldProject.configs)
			{
				string[] configLevels = config.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

				if (configLevels.Length >= 2)
				{
					string configName = configLevels[configLevels.Length - 1];
					string lastName = configLevels[configLevels.Length - 2];
					
					// A parent that equals the first config entry is renamed "Default", to match
					// the new project's base config.
					if (lastName == _oldProject.configs[0])
						lastName = "Default";

					while (!_project.HasConfig(lastName))
					{
						// Searches from the deepest ancestor up for one that exists, treating
						// level 0 as "Default". It then creates each missing level below it down
						// to lastName.
						for (int i = configLevels.Length - 3; i >= 0; i--)
						{
							string interName = configLevels[i];
							
							// The first level is the default config.
							if (i == 0)
								interName = "Default";

							if (!_project.HasConfig(interName))
								continue;

							while (interName != lastName)
							{
								_project.CreateConfig(configLevels[i + 1], interName);
								interName = configLevels[++i];
							}

							lastName = interName;
							break;
						}
					}

					_project.CreateConfig(configName, lastName);
				}
			}
		}

		/// <summary>
		/// For each config delta except "inherited", switches the project to that config and sets
		/// same-named properties, after remapping. Guids become converted resources that join the
		/// project; BuildVersion becomes text; Colour becomes its Value. Unknown property names are
		/// ignored. For example, a GMSound delta "audioGroupGuid" sets audioGroupId.
		/// </summary>
		private static void SetupResourceConfigs(ResourceBase _res, Guid _id, Dictionary<string, string> _remaps)
		{
			MVC.ModelBase lModel = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(_id);
			if (lModel == null)
				return;

			foreach (KeyValuePair<string, MVC.ConfigDelta> kvp in lModel.ConfigDeltas)
			{
				if (kvp.Key == "inherited")
					continue;
				mProject.SetConfig(kvp.Key);

				foreach (KeyValuePair<string, object> p in kvp.Value.AsDictionary())
				{
					string lPropName = p.Key;
					if (_remaps?.ContainsKey(p.Key) == true)
					{
						lPropName = _remaps[p.Key];
					}

					PropertyInfo lPI = _res.GetType().GetProperty(lPropName);
					if (lPI != null)
					{
						if (p.Value is BuildVersion)
							lPI.SetValue(_res, p.Value.ToString());
						else if (p.Value is Guid)
							lPI.SetValue(_res, CheckAndFindReference((Guid)p.Value, mProject, true));
						else if (p.Value is Colour)
							lPI.SetValue(_res, (p.Value as Colour).Value);
						else
							lPI.SetValue(_res, p.Value);
					}
				}
			}
			// The project is switched back to "Default" so later code does not keep writing into
			// the last delta's config.
			mProject.SetConfig("Default");
		}

		/// <summary>
		/// Returns only leaf image layers, expanding folder layers recursively in order. For
		/// example, [L1, F{L2, F2{L3}}, F3{}] gives [L1, L2, L3]. A sprite with no layers gives an
		/// empty list.
		/// </summary>
		private static List<GMImageLayer> GetFlatLayerListModel(GMSprite _res)
		{
			GMSprite sprite = _res;
            List<GMImageLayer> layerList = new List<GMImageLayer>();
            if (sprite.layers == null || !sprite.layers.Any())
                return layerList;

            foreach (GMImageLayer layer in sprite.layers)
            {
                if (layer is GMImageFolderLayer folderLayer)
                {
                    List<GMImageLayer> folderLayers = GetLayersRecursive(folderLayer);
                    if (folderLayers != null)
                    {
                        layerList.AddRange(folderLayers);
                    }
                }
                else
                {
                    layerList.Add(layer);
                }
            }

            return layerList;
        }

        /// <summary>
        /// Returns null, not an empty list, for a folder with no layers; callers check for null
        /// before adding.
        /// </summary>
        private static List<GMImageLayer> GetLayersRecursive(GMImageFolderLayer _res)
        {
            GMImageFolderLayer layer = _res;
            if (layer.layers == null || !layer.layers.Any())
                return null;

            List<GMImageLayer> layerList = new List<GMImageLayer>();

            foreach (var l in layer.layers)
            {
                if (l is GMImageFolderLayer folderLayer)
                {
                    List<GMImageLayer> folderLayers = GetLayersRecursive(folderLayer);
                    if (folderLayers != null)
                    {
                        foreach (var folderLayerModel in folderLayers)
                            layerList.Add(folderLayerModel);
                    }
                }
                else
                {
                    layerList.Add(l);
                }
            }

            return layerList;
        }

		/// <summary>
		/// Sets the sprite's origin preset from its sequence origin. Width and height are halved
		/// with integer division, and right and bottom compare with the full size. For example, a
		/// 33x16 sprite with origin (16, 8) gets MiddleCentre, while (17, 8) gets Custom. A sprite
		/// with no sequence is left unchanged.
		/// </summary>
		private static void UpdateSpriteOrigin(GMSprite _res)
		{
            GMSprite lSprite = _res;

            GMSequence lSeqId = lSprite.sequence;
            if (lSeqId == null)
                return;

            int lXOrigin = lSeqId.xorigin;
            int lYOrigin = lSeqId.yorigin;
            
			int lW = lSprite.width;
            int lH = lSprite.height;
			
			int lHalfWidth = lSprite.width / 2;
            int lHalfHeight = lSprite.height / 2;


			eOrigin lNewOrigin;

            if (lXOrigin == 0 && lYOrigin == 0)
                lNewOrigin = eOrigin.TopLeft;
            else if (lXOrigin == lHalfWidth && lYOrigin == 0)
                lNewOrigin = eOrigin.TopCentre;
            else if (lXOrigin == lW && lYOrigin == 0)
                lNewOrigin = eOrigin.TopRight;
            else if (lXOrigin == 0 && lYOrigin == lHalfHeight)
                lNewOrigin = eOrigin.MiddleLeft;
            else if (lXOrigin == lHalfWidth && lYOrigin == lHalfHeight)
                lNewOrigin = eOrigin.MiddleCentre;
            else if (lXOrigin == lW && lYOrigin == lHalfHeight)
                lNewOrigin = eOrigin.MiddleRight;
            else if (lXOrigin == 0 && lYOrigin == lH)
                lNewOrigin = eOrigin.BottomLeft;
            else if (lXOrigin == lHalfWidth && lYOrigin == lH)
                lNewOrigin = eOrigin.BottomCentre;
            else if (lXOrigin == lW && lYOrigin == lH)
                lNewOrigin = eOrigin.BottomRight;
            else
                lNewOrigin = eOrigin.Custom;

            // The origin is written only when it differs.
            if (lSprite.origin != lNewOrigin)
                lSprite.origin = lNewOrigin;
        }

        /// <summary>
        /// The project being built. Begin creates it, converters read it, and it is handed to the
        /// callback on success.
        /// </summary>
        private static GMProject mProject;
	}
}
