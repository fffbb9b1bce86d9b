/*
 * Converts the project that is currently loaded through ResourceManager and IDE.ms_ModelManager
 * into a new GMProject built from ResourceBase objects, then saves it. Begin flattens the
 * "Default" resource tree into OrderedResources, creates the GMProject with its options and
 * configs, and hands control to Update. Update is a state machine that runs once through Begin,
 * Resources, FixFolders, FixParents, PostDeserialise and Saving to End. ConvertResource maps each
 * model type to a new resource, and through CheckAndFindReference it recursively converts whatever
 * that model references. The static InProgress stack, ResourceLinks and ParentLinks ensure each id
 * is converted once and that child-to-parent links are applied only after every resource exists.
 * Script, event, room and instance code files are rewritten by ConvertScript and
 * ConvertDnDApplyTos, other asset files are copied through the shared globalAction, and because
 * all state is static, isConverting allows only one conversion at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.CoreOS.FileAPI;
using SolbeTec;
using SolbeTec.Core;
using SolbeTec.Core.Archive;
using SolbeTec.Core.LanguageManager;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GMLParserLibrary;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.TextEditor;

namespace SolbeTec.ResourcesJUN23
{
    /// <summary>
    /// Every member is static, so the collections outlive a single run; Update empties
    /// ResourceLinks, ParentLinks, InProgress, SelfCollisionEvents and OrderedResources when it
    /// finishes, PostDeserialise empties SWFAndSpineSprites and ResourceOrderMap, and Begin resets
    /// CurrentState, which is what lets a later conversion start from a clean slate.
    /// </summary>
    public static class ProjectConversion
    {
        /// <summary>
        /// Entry of the InProgress stack pairing an old model id with the new resource already
        /// allocated for it, so CheckAndFindReference can hand back a resource whose conversion has
        /// begun but not finished instead of converting the same id a second time.
        /// </summary>
        private class Guid2Resource
        {
            public ResourceBase res;
            public Guid guid;
            public Guid2Resource(Guid _guid, ResourceBase _res)
            {
                guid = _guid;
                res = _res;
            }
        }

        /// <summary>
        /// Invoked once at the end of Update: with the converted project and true when the Saving
        /// state was reached, or with null and false after an exception.
        /// </summary>
        public delegate void ConversionCallback(GMProject _project, bool _wasSuccessful);
        /// <summary>
        /// Set true by Begin and back to false at the end of Update, and also in its catch block;
        /// while it is true a further call to Begin returns at once without touching any state.
        /// </summary>
        public static bool isConverting { get; private set; } = false;
        /// <summary>
        /// Becomes true only in the Saving state and false when Update catches an exception; Update
        /// reads it after the state loop to choose which arguments to pass to the callback.
        /// </summary>
        static bool mIsSuccess = false;

        /// <summary>
        /// When true, Begin hard-adds a default instance of every GMOptionsBase subclass and Update
        /// skips converting the old project's options models.
        /// </summary>
        static bool mIsPackageConversion = false;

        /// <summary>
        /// The current state of the conversion process
        /// </summary>
        static State CurrentState = State.Begin;
        /// <summary>
        /// A dictionary which maps GUIDs to their eventual resource, used for resource exchange
        /// </summary>
        static Dictionary<Guid, ResourceBase> ResourceLinks = new Dictionary<Guid, ResourceBase>();
        /// <summary>
        /// A dictionary which maps resources to their parents, used as GMS2.3 resources do not contain their parent
        /// </summary>
        static Dictionary<ResourceBase, ResourceBase> ParentLinks = new Dictionary<ResourceBase, ResourceBase>();
        /// <summary>
        /// A list of events which need a reference to their collisionObjectId set after being swapped
        /// </summary>
        static List<ResourceBase> SelfCollisionEvents = new List<ResourceBase>();
        /// <summary>
        /// A collection of resources currently being processed. As some resources require the existance of other resources,
        /// (Objects require sprites etc), this collection is used to check for instances of these resources and return them
        /// early without the need to load them separately
        /// </summary>
        static Stack<Guid2Resource> InProgress = new Stack<Guid2Resource>();
        /// <summary>
        /// This project, used for resource lookup
        /// </summary>
        static GMProject mProject;
        /// <summary>
        /// A chronological ordering of the resources in the project before conversion
        /// </summary>
        static List<Guid> OrderedResources = new List<Guid>();
        /// <summary>
        /// A mapping of resources to the order in which they were parented, used to sort the resource tree
        /// </summary>
        static Dictionary<ResourceBase, int> ResourceOrderMap = new Dictionary<ResourceBase, int>();
        /// <summary>
        /// A list of sprites which are spine, or SWF sprites with their origin initialized, which needs to be read from the json file
        /// to be accurately modified to have the right origin
        /// </summary>
        static List<GMSprite> SWFAndSpineSprites = new List<GMSprite>();
        /// <summary>
        /// A list of resource types and their properties that require renaming when converting across the format boundary
        /// </summary>
        static Dictionary<Type, Dictionary<string, string>> PropertyRemaps = new Dictionary<Type, Dictionary<string, string>>() {
            { typeof(GMSound), new Dictionary<string, string>() { { "audioGroupGuid", "audioGroupId" } } },
            { typeof(GMTextureGroup), new Dictionary<string, string>() { { "scaled", "isScaled" } } }
            };

        /// <summary>
        /// Gets the relevant remaps depending on the type of this resource. Will return an empty dictionary
        /// if no resource remaps are necessary
        /// </summary>
        /// <param name="_type">The exact type of the current resource being deserialized</param>
        static Dictionary<string, string> GetPropertyRemaps(Type _type)
        {
            Dictionary<string, string> result;
            // For example, typeof(GMSound) returns the shared map audioGroupGuid to audioGroupId,
            // so SetupResourceConfigs applies a config delta stored under audioGroupGuid to the
            // GMSound property audioGroupId; any unlisted type gets a fresh empty dictionary, so
            // callers never receive null.
            if (PropertyRemaps.TryGetValue(_type, out result) == false)
            {
                result = new Dictionary<string, string>();
            }

            return result;
        }

        /// <summary>
        /// Recurses the current resource tree depth first, adding each resource to <see cref="OrderedResources"/>,
        /// with each room followed by the contents of its room asset folder
        /// </summary>
        /// <param name="_id">Depth first search resource Id to expand the whole project structure</param>
        static void FlattenResources(Guid _id)
        {
            // Ids with no model are skipped silently and add nothing to OrderedResources.
            ModelBase res = IDE.ms_ModelManager.FindObject<ModelBase>(_id);
            if (res == null)
                return;
            // A resource is treated as a folder or a room by the type of its controller; folders
            // contribute only their children, never their own id, so folder resources are first
            // created later by ParentResource during FixFolders.
            GMFolder_Controller folder = res.controller as GMFolder_Controller;
            GMRoom_Controller room = res.controller as GMRoom_Controller;
            if (folder != null)
            {
                foreach (Guid id in folder.children)
                    FlattenResources(id);
            }
            else if (room != null)
            {
                // Each room has a companion folder whose name is the room's GUID followed by
                // "-room"; its contents are flattened directly after the room id, keeping a room
                // and its assets adjacent in the conversion order.
                GMFolder_Controller roomAssets = ResourceManager.RetrieveResourceByName(room.id.ToString() + "-room") as GMFolder_Controller;
                OrderedResources.Add(_id);
                if (roomAssets != null)
                    FlattenResources(roomAssets.id);
            }
            else
                OrderedResources.Add(_id);
        }

        /// <summary>
        /// begins the project conversion process, if there are no ongoing conversions
        /// </summary>
        /// <param name="_savePath">The path to save the project file, for use as a default value for the project path</param>
        /// <param name="_openProject">Whether or not to re-open the project upon completion</param>
        /// <param name="_packageConversion">Whether or not this conversion is intended as a package.
        /// this will disable deserialization functionality for package resources.
    	/// For full description see ProjectManager.ConvertProjectResources</param>
        /// <param name="_cb">Callback on completion or error.</param>
        public static void Begin(string _savePath, bool _openProject = true, bool _packageConversion = false, ConversionCallback _cb = null)
        {
            // Re-entry guard: a conversion already running keeps all shared static state, so a
            // second request is ignored rather than queued.
            if (true == isConverting)
                return;
            isConverting = true;
            // Only the tree shown in the "Default" view is walked; when it has no root folder or
            // yields no ids, the fallback below takes every key of ProjectController.resources in
            // the order that dictionary enumerates them.
            GMFolder_Controller root = ResourceManager.GetRootFolderByViewName("Default");
            if (root != null)
                FlattenResources(root.id);
            if (OrderedResources.Count == 0) //This should only happen if the default tree was empty, in which case FlattenResources was never called
                OrderedResources = new List<Guid>(ResourceManager.ProjectController.resources.Keys);
            // The project name comes from the save path without its directory or extension, so a
            // save path ending in MyGame.yyp yields the name MyGame.
            mProject = new GMProject();
            mProject.name = FileAPIPath.GetFileNameWithoutExtension(_savePath);
            mProject.defaultScriptType = ResourceManager.ProjectController.IsDnDProject ? eDefaultScriptType.DRAG_AND_DROP : eDefaultScriptType.GML;

            mProject.AddOptions(_savePath);
            // Configs are rebuilt on the new project before any resource is converted so that
            // SetupResourceConfigs can select them by name with SetConfig while applying
            // per-config overrides.
            CreateConfigs(mProject, ResourceManager.ProjectModel);

            mIsPackageConversion = _packageConversion;
            // If a traditional project 'Package', create hard config options for all possible configs
            if (mIsPackageConversion)
            {
                // Walks all serialisation metadata and keeps only the types deriving from
                // GMOptionsBase, so a package ends up with a default options object for every
                // platform type known to SerialiseInfo.
                foreach (var serialiseMetaData in SerialiseInfo.MetaData())
	            {
                    if (true == serialiseMetaData.type.IsSubclassOf(typeof(GMOptionsBase)))
                    {
                        GMOptionsBase options = EvdaRenActivator.CreateInstance(serialiseMetaData.type) as GMOptionsBase;
                        // hard add, no overwrite ability for package
                        mProject.AddResourceToStorage(options, false);
                    }
	            }
            }

            // The project path has to be registered before Update, because nearly every
            // ConvertResource case builds its destination file paths from
            // ProjectInfo.GetProjectPath(_project).
            ProjectInfo.AddProjectPath(mProject, _savePath);
            // Resetting to Begin is required because a previous run leaves CurrentState at End,
            // which would make the Update loop exit immediately.
            CurrentState = State.Begin;
            // ProjectInfo.Converting stays true through the conversion and is cleared in
            // PostDeserialise (when the project is not being reopened), in Saving, or in the catch
            // block.
            ProjectInfo.Converting = true;
            Update(_openProject, _cb);
        }

        /// <summary>
        /// Gross looping construct allowing the conversion process to be flow controlled under a single function,
        /// i.e. allows the function to cycle back to potentially swapped over resources
        /// </summary>
        /// <param name="_openProject">Whether or not to reload the project upon completion</param>
        static void Update(bool _openProject, ConversionCallback _cb)
        {
            // The whole state machine sits in one try block; any exception thrown by a converter,
            // a file operation or a dictionary insert lands in the catch, marks the run as failed
            // and then falls through to the shared cleanup and callback below.
            try
            {
                // Each case assigns the next state and breaks, so the loop visits every state
                // exactly once, in order, unless an exception ends it early.
                while (State.End != CurrentState)
                {
                    switch (CurrentState)
                    {
                        case State.Begin:
                            CurrentState = State.Resources;
                            break;
                        case State.Resources:
                            // Options are converted first
                            if (false == mIsPackageConversion)
                            {
                                // Options controllers are converted before anything else so that
                                // GMMainOptions exists on the project, together with the audio and
                                // texture groups that ConvertOptions adds, before sprites, fonts,
                                // sounds and sprite graphics look those up.
                                List<GMOptionsBase_Controller> extensions = ResourceManager.RetrieveResourceListByType<GMOptionsBase_Controller>();

                                foreach (var extension in extensions)
                                {
                                    // ConvertResource recognises the options model and forwards it
                                    // to ConvertOptions, which pushes the new options object onto
                                    // InProgress.
                                    ResourceBase swapIn = ConvertResource((extension).id, mProject);
                                    // Null comes back for an options id that is already linked or
                                    // whose modelName is not in ConvertOptions' list.
                                    if (null != swapIn)
                                    {
                                        // AddLink records the mapping and pops the InProgress
                                        // entry pushed for this options object;
                                        // SetupResourceConfigs then writes its per-config
                                        // overrides.
                                        if (ProjectManager.AddResourceToProject(mProject, swapIn))
                                        {
                                            AddLink(swapIn, extension.id);
                                            SetupResourceConfigs(swapIn, extension.id, GetPropertyRemaps(swapIn.GetType()));
                                        }
                                    }
                                }
                            }
                    


                            // Distinct keeps the first occurrence of each id and preserves the
                            // flattened order, so rooms are still followed by their room asset
                            // folders.
                            IEnumerable<Guid> orderedUnique = OrderedResources.Distinct();
                            ulong count = (ulong)orderedUnique.Count();

                            // One SourceControlAction collects every file copy issued through
                            // globalAction while the ordered resources are converted, and it is
                            // ended once after the loop; the converters that copy files use this
                            // shared instance.
                            globalAction = new SourceControlAction("ProjectConversion : CopyFiles", null);


                            // Swap over remaining assets in ordered list
                            foreach (var resId in orderedUnique)
                            {
                                // ConvertResource returns null for ids already converted as
                                // dependencies of earlier resources, for ids without a model, and
                                // for the folder kinds that no longer exist; those are skipped
                                // here.
                                ResourceBase swapIn = ConvertResource(resId, mProject);
                                if (null != swapIn)
                                {
                                    // A resource the project refuses is removed again and gets no
                                    // ResourceLinks entry.
                                    if (ProjectManager.AddResourceToProject(mProject, swapIn))
                                    {
                                        AddLink(swapIn, resId);
                                        SetupResourceConfigs(swapIn, resId, GetPropertyRemaps(swapIn.GetType()));
                                    }
                                    else
                                    {
                                        ProjectManager.RemoveResourceFromProject(swapIn);
                                    }
                                }
                            }
                            globalAction.End();
                            CurrentState = State.FixFolders;
                            break;
                        case State.FixFolders:
                            // All folder controllers are scanned, but only those with the "root"
                            // filter are acted on; their direct children are the top-level folders
                            // of the old tree.
                            List<GMFolder_Controller> folders = ResourceManager.RetrieveResourceListByType<GMFolder_Controller>();
                            // The validator is saved and nulled because ParentResource assigns
                            // folder names such as localised strings or names with '/' replaced by
                            // '_', which could otherwise be rejected; it is restored after the
                            // loop.
                            ValidateResourceName old = (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator;
                            (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = null; // Prevent general naming validation
                            foreach (var folder in folders)
                            {
                                if (folder.filterType == "root")
                                {
                                    foreach (Guid res in folder.children) // Top level folders that need swapping the name
                                    {
                                        // Read as a folder model so its filterType can pick the
                                        // localised top-level name below.
                                        GMFolder_Model child = ResourceManager.RetrieveResource(res) as GMFolder_Model;
                                        // ParentResource puts this child directly under the
                                        // project and recurses through its whole subtree, creating
                                        // folder resources, assigning parents and tags, and
                                        // numbering ResourceOrderMap in visit order.
                                        ResourceBase childSwapped = ParentResource(res, mProject, mProject);
                                        if(null != childSwapped)
                                        {
                                            // Get the localised value
                                            string renameKey = "";
                                            // The old folder's filter type selects a localisation
                                            // key, so a top-level folder holding scripts, for
                                            // example, is renamed to the current language's string
                                            // for ResourceTree_Scripts.
                                            switch (child.filterType)
                                            {
                                                case "GMScript":
                                                    renameKey = "ResourceTree_Scripts";
                                                    break;
                                                case "GMSound":
                                                    renameKey = "ResourceTree_Sounds";
                                                    break;
                                                case "GMTileSet":
                                                    renameKey = "ResourceTree_Tilesets";
                                                    break;
                                                case "GMSprite":
                                                    renameKey = "ResourceTree_Sprites";
                                                    break;
                                                case "GMObject":
                                                    renameKey = "ResourceTree_Objects";
                                                    break;
                                                case "GMRoom":
                                                    renameKey = "ResourceTree_Rooms";
                                                    break;
                                                case "GMShader":
                                                    renameKey = "ResourceTree_Shaders";
                                                    break;
                                                case "GMExtension":
                                                    renameKey = "ResourceTree_Extensions";
                                                    break;
                                                case "GMPath":
                                                    renameKey = "ResourceTree_Paths";
                                                    break;
                                                case "GMFont":
                                                    renameKey = "ResourceTree_Fonts";
                                                    break;
                                                case "GMTimeline":
                                                    renameKey = "ResourceTree_Timelines";
                                                    break;
                                                case "GMNotes":
                                                    renameKey = "ResourceTree_Notes";
                                                    break;
                                                case "GMIncludedFile":
                                                    renameKey = "ResourceTree_IncludedFiles";
                                                    break;
                                                case "GMConfig":
                                                    renameKey = "ResourceTree_Configs";
                                                    break;
                                                case "GMOptions":
                                                    renameKey = "ResourceTree_Options";
                                                    break;
                                                // Filter types outside the list keep the name
                                                // ParentResource already gave them.
                                                default:
                                                    {
                                                        renameKey = "";
                                                    }
                                                    break;
                                            }

                                            if (!String.IsNullOrWhiteSpace(renameKey))
                                            {
                                                string actualValue = Language.GetString(renameKey);
                                                childSwapped.name = actualValue;
                                            }
                                        }
                                    }
                                }
                            }
                            (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = old; // Restore the original name validation

                            CurrentState = State.FixParents;
                            break;
                        case State.FixParents:
                            // Children were recorded in ParentLinks while their owners were being
                            // converted; only now, with every resource created, is each child's
                            // parent set and the child registered as a reference of that parent.
                            foreach (var parent in ParentLinks)
                            {
                                ResourceBase child = parent.Key;
                                ResourceBase parentSwapped = parent.Value;
                                child.parent = parentSwapped;
                                parentSwapped.AddReference(child);
                            }

                            // Self-collision events were left without a collision object during
                            // conversion; each now takes its parent object as the collision
                            // target, which only works after the loop above has given every event
                            // its parent.
                            Parallel.ForEach(SelfCollisionEvents, (ResourceBase evnt, ParallelLoopState state) => { (evnt as GMEvent).collisionObjectId = (evnt.parent as GMObject); });
                            // The default macros are pointed at the new project file and its
                            // directory.
                            DefaultMacros.ProjectFullFilePath = ProjectInfo.GetProjectPath(mProject);    // Ensure that the project is saved in the correct locations
                            DefaultMacros.ProjectDir = FileAPIPath.GetDirectoryName(DefaultMacros.ProjectFullFilePath);

                            CurrentState = State.PostDeserialise;
                            break;
                        case State.PostDeserialise:
                            // Converting remains set only when the project will be reopened;
                            // Saving clears it in either case.
                            ProjectInfo.Converting = _openProject;
                            mProject.PostDeserialise(mProject);

                            // SWF and Spine sprite origins are computed here, after
                            // PostDeserialise, whereas other sprites have UpdateSpriteOrigin
                            // called during their own conversion.
                            foreach (var sprite in SWFAndSpineSprites)
                            {
                                UpdateSpriteOrigin(sprite);
                            }
                            SWFAndSpineSprites.Clear();

                            if (!CoreResourcesSupport.UseDefaultFolders)
                            { // Remove empty folders
                                // ToList takes a snapshot because folders are removed while
                                // iterating; a folder whose GetResources(ContainerSorting.None)
                                // returns nothing is removed.
                                foreach (GMFolder folder in mProject.GetResources(ContainerSorting.FoldersOnly).ToList())
                                {
                                    if (!folder.GetResources(ContainerSorting.None).Any())
                                    {
                                        Console.WriteLine("Removing empty folder:{0}",folder.name);
                                        ProjectManager.RemoveResourceFromProject(folder);
                                    }
                                }
                            }
                            // ResourceOrderSort orders siblings by the indices ParentResource
                            // recorded, and the map is cleared straight after, since only
                            // BuildResourceOrder needs it.
                            mProject.BuildResourceOrder(mProject, ResourceOrderSort);
                            ResourceOrderMap.Clear();
                            // The state moves to Saving before SaveProject runs, so if SaveProject
                            // throws, the catch handles it and the Saving state never sets
                            // mIsSuccess.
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
            catch(Exception e)
            {
                // Failure path: the exception is reported, isConverting and ProjectInfo.Converting
                // are cleared and mIsSuccess is forced false so the callback receives null.
                NorraVio.PrintException("Project Conversion Exception", e);
                isConverting = false;
                mIsSuccess = false;
                ProjectInfo.Converting = false;
            }

            // Link maps are cleared on both success and failure so a later conversion does not
            // resolve ids to resources from this run.
            ClearLinks();

            if (mIsSuccess)
            {
                if (_cb != null)
                    _cb(mProject, true);
            }
            else
            {                
                if(_cb != null)
                    _cb(null, false);           
            }

            // OrderedResources is cleared separately because ClearLinks does not touch it.
            isConverting = false;
            OrderedResources.Clear();
        }

        static IEnumerable<ResourceBase> ResourceOrderSort(IEnumerable<ResourceBase> _in)
        {
            // OrderBy is a stable sort, and resources missing from ResourceOrderMap get index 0
            // from TryGetValue; with A=0, B=1 and an unmapped D, the order is A and D in their
            // input order, then B.
            return _in.OrderBy(_resId =>
            {
                int index = 0;
                ResourceOrderMap.TryGetValue(_resId, out index);
                return index;
            });
        }

        /// <summary>
        /// Clears all the lists used in conversion to reset everything for a potential next conversion
        /// </summary>
        public static void ClearLinks()
        {
            // OrderedResources, ResourceOrderMap and SWFAndSpineSprites are not cleared here;
            // Update and PostDeserialise empty those themselves.
            ResourceLinks.Clear();
            ParentLinks.Clear();
            InProgress.Clear();
            SelfCollisionEvents.Clear();
        }

        /// <summary>
        /// Adds a GUID to resource map to the <see cref="ResourceLinks"/> dictionary, warning if the added resource is not valid
        /// </summary>
        /// <param name="idRef">The resouce, or null, to be added to the link dictionary</param>
        /// <param name="id">The swapped Id that the resource will map to</param>
        public static void AddLink(ResourceBase idRef, Guid id)
        {
            // A null resource is not stored, but the InProgress pop below still happens.
            if (idRef == null)
                NorraVio.BreakDebugger("should not be adding null idRefs");
            else
                ResourceLinks[id] = idRef;
            // Pops whatever is on top of InProgress regardless of the id passed, so each call must
            // match the most recent Push made by ConvertResource or ConvertOptions for this same
            // resource.
            InProgress.Pop();
        }

        /// <summary>
        /// Converts the model with the given id into its equivalent resource in the new format
        /// </summary>
        /// <param name="id">The id of the resource currently being swapped</param>
        /// <param name="_project">The project being processed</param>
        /// <returns>The swapped GMS2.3 resource file equivalent to the GMS2.2.3 resource file</returns>
        public static ResourceBase ConvertResource(Guid id, GMProject _project)
        {
            // Three views of the same id: the raw model for type dispatch, the resource model for
            // naming in the default case, and the resource info model.
            ModelBase baseModel = IDE.ms_ModelManager.FindObject<ModelBase>(id);
            GMResource_Model resModel = baseModel as GMResource_Model;
            GMResourceInfo_Model resInfoModel = ResourceManager.GetResourceInfo(id);
            GMOptionsBase_Model optionsModel = resModel as GMOptionsBase_Model;
            string resPath = "";
            if (resInfoModel != null)
                resPath = resInfoModel.resourcePath;

            // An id with no model is logged and produces nothing.
            if (null == baseModel)
            {
                StudioConsole.WriteLine("ConvertResource: there is no model for the following id: " + id.ToString());
                return null;
            }
            // Already converted ids return null rather than the existing resource; callers that
            // need the existing instance go through CheckAndFindReference, which checks
            // ResourceLinks first.
            if (ResourceLinks.ContainsKey(id))
                return null;
            // Every options model is handled by ConvertOptions, whatever its concrete type.
            if (null != optionsModel)
                return ConvertOptions(optionsModel, resInfoModel);
            // Dispatch is on the exact runtime type name, so a subclass of a listed model falls
            // into the default case. Each case pushes its new resource onto InProgress before
            // resolving any reference, so a reference chain that leads back to this id finds the
            // partly built resource instead of recursing again.
            switch (baseModel.GetType().Name)
            {
            #region Animation Curve
                case "GMAnimCurve_Model":
                {
                    GMAnimCurve_Model model = baseModel as GMAnimCurve_Model;
                    GMAnimCurve res = new GMAnimCurve();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();
                    res.function = (eAnimCurveType)model.function;
                    // Names and colours are indexed by channel number, so channel 0 becomes x in
                    // red and channel 1 becomes y in blue; this supports at most two channels.
                    string[] namings = new string[2] { "x", "y" };
                    Colour[] colours = new Colour[2] { Colour.Red, Colour.Blue };

                    for (int i = 0; i < model.channelCount; i++)
                    {
                        GMAnimCurveChannel channel = new GMAnimCurveChannel();
                        channel.points = new ResourceList<CurvePoint>(); // Initialise channels properly
                        channel.name = namings[i];
                        channel.colour = colours[i].Value;

                        foreach (var point in model.channels[i].points)
                        {
                            channel.points.Add(new CurvePoint(point.x, point.value));
                        }
                        res.channels.Add(channel);
                    }
                    return res;
                }
            #endregion
            #region GMAudioGroup
                case "GMAudioGroup_Model":
                {
                    GMAudioGroup_Model model = baseModel as GMAudioGroup_Model;
                    GMAudioGroup res = new GMAudioGroup();
                    InProgress.Push(new Guid2Resource(id, res));

                    // The audio group's name comes from groupName, not resourceName(), matching
                    // the name lookup CheckAndFindReference does against _project.AudioGroups.
                    res.name = model.groupName;
                    res.targets = model.targets;
                    return res;
                }
            #endregion
            #region GMEvent
                case "GMEvent_Model":
                {
                    GMEvent_Model model = baseModel as GMEvent_Model;
                    GMEvent res = new GMEvent();
                    // if we are a self collision event, we need a reference to our parent object for Self Collision event handling in GMS2.3
                    bool selfCol = (InProgress.Peek().guid == id);
                    InProgress.Push(new Guid2Resource(id, res));
                    if (selfCol)
                        SelfCollisionEvents.Add(res);
                    else
                        res.collisionObjectId = CheckAndFindReference(model.collisionObjectId, _project) as GMObject;
                    res.eventNum = model.enumb;
                    res.eventType = model.eventtype;
                    res.isDnD = model.IsDnD;
                    return res;
                }
            #endregion
            #region GMExtensionFile_Model
                case "GMExtensionFile_Model":
                {
                    GMExtensionFile_Model model = baseModel as GMExtensionFile_Model;
                    GMExtensionFile res = new GMExtensionFile();
                    InProgress.Push(new Guid2Resource(id, res));

                    // Constants, functions, proxy files and framework entries are converted with
                    // addToProject false, because they live inside their owner's lists; their
                    // parent is applied later through ParentLinks.
                    res.constants = new ResourceList<GMExtensionConstant>();
                    foreach (var constant in model.constants)
                    {
                        GMExtensionConstant realConst = CheckAndFindReference(constant.id, _project, false) as GMExtensionConstant;
                        ParentLinks.Add(realConst, res);
                        res.constants.Add(realConst);
                    }

                    res.copyToTargets = model.copyToTargets;
                    res.filename = model.filename;
                    res.final = model.final;

                    res.functions = new ResourceList<GMExtensionFunction>();
                    foreach (var function in model.functions)
                    {
                        GMExtensionFunction realFunction = CheckAndFindReference(function.id, _project, false) as GMExtensionFunction;
                        ParentLinks.Add(realFunction, res);
                        res.functions.Add(realFunction);
                    }

                    res.init = model.init;
                    res.kind = model.kind;

                    res.order = new ResourceList<GMExtensionFunction>();
                    foreach (Guid guid in model.order)
                    {
                        // Order entries normally resolve to the GMExtensionFunction instances
                        // created just above, because each was linked in ResourceLinks; an id
                        // listed only here would be converted and added to the project as a new
                        // resource.
                        res.order.Add(CheckAndFindReference(guid, _project) as GMExtensionFunction);
                    }

                    res.origname = model.origname;

                    res.ProxyFiles = new ResourceList<GMProxyFile>();
                    foreach (var proxy in model.ProxyFiles)
                    {
                        GMProxyFile realProxy = CheckAndFindReference(proxy.id, _project, false) as GMProxyFile;
                        ParentLinks.Add(realProxy, res);
                        res.ProxyFiles.Add(realProxy);
                    }
                    res.uncompress = model.uncompress;
                    return res;
                }
            #endregion
            #region GMExtensionConstant_Model
                case "GMExtensionConstant_Model":
                {
                    GMExtensionConstant_Model model = baseModel as GMExtensionConstant_Model;
                    GMExtensionConstant res = new GMExtensionConstant();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.constantName;
                    res.hidden = model.hidden;
                    res.value = model.value;
                    return res;
                }
            #endregion
            #region GMExtensionFunction_Model
                case "GMExtensionFunction_Model":
                {
                    GMExtensionFunction_Model model = baseModel as GMExtensionFunction_Model;
                    GMExtensionFunction res = new GMExtensionFunction();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    res.argCount = model.argCount;
                    res.args = model.args.ToResourceList();
                    res.externalName = model.externalName;
                    res.help = model.help;
                    res.hidden = model.hidden;
                    res.kind = model.kind;
                    res.returnType = model.returnType;
                    return res;
                }
            #endregion
            #region GMExtension_Model
                case "GMExtension_Model":
                {
                    GMExtension_Model model = baseModel as GMExtension_Model;
                    GMExtension res = new GMExtension();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();

                    res.androidactivityinject = model.androidactivityinject;
                    res.androidclassname = model.androidclassname;
                    res.androidinject = model.androidinject;
                    res.androidmanifestinject = model.androidmanifestinject;
                    res.androidPermissions = model.androidPermissions.ToResourceList();
                    res.androidProps = model.androidProps;
                    res.androidsourcedir = model.androidsourcedir;
                    res.author = model.author;
                    res.classname = model.classname;
                    res.copyToTargets = model.copyToTargets;
                    res.date = model.date;
                    res.description = model.description;
                    res.exportToGame = model.exportToGame;
                    res.extensionVersion = model.version;

                    res.files = new ResourceList<GMExtensionFile>();
                    foreach (var file in model.files)
                    {
                        GMExtensionFile modFile = CheckAndFindReference(file.id, _project, false) as GMExtensionFile;
                        ParentLinks.Add(modFile, res);
                        res.files.Add(modFile);
                    }
                    
                    // The old extension folder, after macro expansion, is copied into the new
                    // extension's directory beside the project file with its own
                    // SourceControlAction, and only when that folder exists.
                    string path = MacroExpansion.Expand(ResourceManager.GetExtensionPath(model.id, (string)null, false));
                    string dest = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), res.GetDirectory());
                    if (FileIO.CheckFolderExists(path))
                    {
                        SourceControlAction action = new SourceControlAction("ProjectConversion::CopyExtensionFiles", null);
                        action.CopyDirectory(path, dest);
                        action.End();
                    }

                    res.gradleinject = model.gradleinject;
                    res.helpfile = model.helpfile;
                    res.IncludedResources = model.IncludedResources.ToResourceList();
                    res.installdir = model.installdir;
                    res.iosdelegatename = model.iosdelegatename;
                    res.iosplistinject = model.iosplistinject;
                    res.iosProps = model.iosProps;

                    res.iosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (var entry in model.iosSystemFrameworkEntries)
                    {
                        GMExtensionFrameworkEntry modEntry = CheckAndFindReference(entry.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(modEntry, res);
                        res.iosSystemFrameworkEntries.Add(modEntry);
                    }

                    res.iosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (var entry in model.iosThirdPartyFrameworkEntries)
                    {
                        GMExtensionFrameworkEntry modEntry = CheckAndFindReference(entry.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(modEntry, res);
                        res.iosThirdPartyFrameworkEntries.Add(modEntry);
                    }


                    res.license = model.license;
                    res.maccompilerflags = model.maccompilerflags;
                    res.maclinkerflags = model.maclinkerflags;
                    res.macsourcedir = model.macsourcedir;

                    // The options list starts empty here; no option models are converted into it.
                    res.options = new ResourceList<GMExtensionOption>();
                    res.optionsFile = model.optionsFile;
                    res.packageId = model.packageID;
                    res.productId = model.productID;
                    res.sourcedir = model.sourcedir;

                    res.supportedTargets = model.supportedTargets;
                    res.tvosclassname = model.tvosclassname;
                    res.tvosdelegatename = model.tvosdelegatename;
                    res.tvosmaccompilerflags = model.tvosmaccompilerflags;
                    res.tvosmaclinkerflags = model.tvosmaclinkerflags;
                    res.tvosplistinject = model.tvosplistinject;
                    res.tvosProps = model.tvosProps;
                    
                    res.tvosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (var entry in model.tvosSystemFrameworkEntries)
                    {
                        GMExtensionFrameworkEntry modEntry = CheckAndFindReference(entry.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(modEntry, res);
                        res.tvosSystemFrameworkEntries.Add(modEntry);
                    }

                    res.tvosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (var entry in model.tvosThirdPartyFrameworkEntries)
                    {
                        GMExtensionFrameworkEntry modEntry = CheckAndFindReference(entry.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(modEntry, res);
                        res.tvosThirdPartyFrameworkEntries.Add(modEntry);
                    }


                    return res;
                }
            #endregion
            #region GMExtensionFrameworkEntry_Model
                case "GMExtensionFrameworkEntry_Model":
                {
                    GMExtensionFrameworkEntry_Model model = baseModel as GMExtensionFrameworkEntry_Model;
                    GMExtensionFrameworkEntry res = new GMExtensionFrameworkEntry();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.frameworkName;
                    res.weakReference = model.weakReference;
                    return res;
                }
            #endregion
            #region GMExtensionOption_Model
                case "GMExtensionOption_Model":
                {
                    GMExtensionOption_Model model = baseModel as GMExtensionOption_Model;
                    GMExtensionOption res = new GMExtensionOption();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.defaultValue = model.default_value;
                    res.description = model.description;
                    res.displayName = model.displayName;
                    res.name = model.name;
                    res.value = model.value;
                    return res;
                }
            #endregion
            #region GMProxyFile_Model
                case "GMProxyFile_Model":
                {
                    GMProxyFile_Model model = baseModel as GMProxyFile_Model;
                    GMProxyFile res = new GMProxyFile();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.proxyName;
                    res.TargetMask = model.TargetMask;
                    return res;
                }
            #endregion
            #region GMFolder
                case "GMFolder_Model":
                {
                    GMFolder_Model model = baseModel as GMFolder_Model;
                    // These filter types and the root return null without pushing onto InProgress,
                    // so nothing is linked for them; ParentResource also treats the same filter
                    // types as expected gaps rather than errors.
                    if ("root" == model.filterType || "GMNineSlice" == model.filterType || "GMAudioEmitter" == model.filterType || "GMParticleSystem" == model.filterType ||
                        "GMAnimCurve" == model.filterType || "GMIncludedFile" == model.filterType)
                    {
                        return null; // They are not folders any more and their children should be moved to root
                    }
                    GMFolder res = new GMFolder();
                    InProgress.Push(new Guid2Resource(id, res));
                    return res;
                }
            #endregion
            #region GMFont
                case "GMFont_Model":
                {
                    GMFont_Model model = baseModel as GMFont_Model;
                    GMFont res = new GMFont();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();
                    res.AntiAlias = (eAntiAliasMode)model.AntiAlias;
                    res.ascenderOffset = model.ascenderOffset;
                    res.bold = model.bold;
                    res.canGenerateBitmap = model.canGenerateBitmap;
                    res.charset = model.charset;
                    res.first = model.first;
                    res.fontName = model.fontName;
                    res.glyphOperations = (eGlyphOperations)model.glyphOperations;

                    // Each collection that is null on the model becomes an empty list or
                    // dictionary on the font, so later code can iterate them without null checks;
                    // glyphs keep their original keys.
                    res.glyphs = new ResourceDictionary<int, Glyph>();
                    if (model.glyphs != null)
                    {
                        foreach (var glyph in model.glyphs)
                        {
                            Glyph modGlyph = new Glyph();
                            modGlyph.character = glyph.Value.character;
                            modGlyph.h = glyph.Value.h;
                            modGlyph.offset = glyph.Value.offset;
                            modGlyph.shift = glyph.Value.shift;
                            modGlyph.w = glyph.Value.w;
                            modGlyph.x = glyph.Value.x;
                            modGlyph.y = glyph.Value.y;

                            res.glyphs.Add(glyph.Key, modGlyph);
                        }
                    }

                    res.hinting = (eFontHinting)model.hinting;
                    res.includeTTF = model.includeTTF;
                    res.interpreter = (eFontInterpreter)model.interpreter;
                    res.isImporting = model.isImporting;
                    res.italic = model.italic;

                    res.kerningPairs = new ResourceList<KerningPair>();
                    if (model.kerningPairs != null)
                    {
                        foreach (var pair in model.kerningPairs)
                        {
                            KerningPair modPair = new KerningPair();
                            modPair.amount = pair.amount;
                            modPair.first = pair.first;
                            modPair.second = pair.second;

                            res.kerningPairs.Add(modPair);
                        }
                    }

                    res.last = model.last;
                    res.maintainGms1Font = model.maintainGms1Font;
                    res.pointRounding = (eFixedPointRounding)model.pointRounding;

                    res.ranges = new ResourceList<FontRange>();
                    if (model.ranges != null)
                    {
                        foreach (var ipoint in model.ranges)
                        {
                            res.ranges.Add(new FontRange(ipoint.x, ipoint.y));
                        }
                    }

                    res.regenerateBitmap = model.regenerateBitmap;
                    res.sampleText = model.sampleText;
                    res.size = model.size;
                    res.styleName = model.styleName;
                    // The texture group is resolved with addToProject true, so a group not yet on
                    // the project is converted and added here.
                    res.textureGroupId = CheckAndFindReference(model.textureGroupId, _project) as GMTextureGroup;
                    res.TTFName = model.TTFName;

                    // The font's bitmap goes to fonts/<name>/<name>.png beside the project file; a
                    // font named fnt_main ends up at fonts/fnt_main/fnt_main.png.
                    string texturePath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "fonts", res.name, res.name + ".png");
                    globalAction.CopyFile(ResourceManager.GetFontBitmapPath(model.id), texturePath);

                    return res;
                }
            #endregion
            #region GMIncdluedFile_Model
                case "GMIncludedFile_Model":
                {
                    GMIncludedFile_Model model = baseModel as GMIncludedFile_Model;
                    GMIncludedFile res = new GMIncludedFile();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.fileName;
                    res.CopyToMask = model.CopyToMask;
                    res.filePath = model.filePath;

                    // The file keeps its relative filePath from the model, so it is copied to the
                    // project directory joined with that path and the file name.
                    string path = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), res.filePath, res.name);
                    globalAction.CopyFile(ResourceManager.GetDatafilePath(model.id), path);
                    return res;
                }
            #endregion
            #region GMImageFolderLayer_Model
                case "GMImageFolderLayer_Model":
                {
                    GMImageFolderLayer_Model model = baseModel as GMImageFolderLayer_Model;
                    GMImageFolderLayer res = new GMImageFolderLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    // The visible name moves to displayName and the resource name becomes the
                    // model's GUID text, giving each layer an id-based name.
                    res.displayName = model.name;
                    res.name = model.id.ToString();
                    res.blendMode = (eLayerBlendType)model.blendMode;
                    res.isLocked = model.isLocked;
                    res.opacity = model.opacity;
                    res.visible = model.visible;

                    // Child layers are converted without adding them to the project and without
                    // ParentLinks entries; the sprite case registers every non-folder layer
                    // through GetFlatLayerListModel.
                    if (model.layers != null)
                    {
                        foreach (var layerModel in model.layers)
                        {
                            GMImageLayer layer = CheckAndFindReference(layerModel.id, _project, false) as GMImageLayer;
                            res.layers.Add(layer);
                        }
                    }

                    return res;
                }
            #endregion
            #region GMImageLayer_Model
                case "GMImageLayer_Model":
                {
                    GMImageLayer_Model model = baseModel as GMImageLayer_Model;
                    GMImageLayer res = new GMImageLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.displayName = model.name;
                    res.name = model.id.ToString();
                    res.blendMode = (eLayerBlendType)model.blendMode;
                    res.isLocked = model.isLocked;
                    res.opacity = model.opacity;
                    res.visible = model.visible;
                    return res;
                }
            #endregion
            #region GMNotes_Model
                case "GMNotes_Model":
                {
                    GMNotes_Model model = baseModel as GMNotes_Model;
                    GMNotes res = new GMNotes();
                    InProgress.Push(new Guid2Resource(id, res));


                    res.name = model.resourceName();

                    // The notes file is copied to the note's directory under the path GetNotesPath
                    // returns.
                    string notesPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), res.GetDirectory(), res.GetNotesPath());
                    globalAction.CopyFile(ResourceManager.GetNotesPath(model.id), notesPath);
                    return res;
                }
            #endregion
            #region GMObject_Model
                case "GMObject_Model":
                {
                    GMObject_Model model = baseModel as GMObject_Model;
                    GMObject res = new GMObject();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();

                    // Object properties are built inline rather than through ConvertResource, and
                    // each is stored in ResourceLinks under its old id, so overridden properties
                    // on this or later objects and on room instances resolve to the same
                    // GMObjectProperty.
                    res.properties = new ResourceList<GMObjectProperty>();
                    if (model.properties != null)
                    { 
                        foreach (var property in model.properties)
                        {
                            GMObjectProperty realProperty = new GMObjectProperty();

                            realProperty.varName = property.varName;
                            realProperty.varType = (eObjectPropertyType)property.varType;
                            realProperty.listItems = property.listItems.ToResourceList();
                            realProperty.multiselect = property.multiselect;
                            realProperty.rangeMin = property.rangeMin;
                            realProperty.rangeMax = property.rangeMax;
                            realProperty.rangeEnabled = property.rangeEnabled;
                            realProperty.value = property.value;
                            realProperty.parent = res;

                            // Every eResource flag present in resourceFilter except Mixed becomes
                            // a filter string made of "GM" plus the enum member name, so a member
                            // named Sprite yields "GMSprite".
                            foreach (eResource rType in Enum.GetValues(typeof(eResource)))
                            {
                                if (0 != (rType & property.resourceFilter) && eResource.Mixed != rType)
                                    realProperty.filters.Add("GM" + rType.ToString());
                            }

                            res.properties.Add(realProperty);
                            ResourceLinks[property.id] = realProperty;
                        }
                    }

                    res.eventList = new ResourceList<GMEvent>();
                    foreach (var evnt in model.eventList)
                    {
                        // Events are owned by the object and so are not added to the project;
                        // converting an event can detect a self-collision because this object is
                        // still on top of InProgress.
                        GMEvent realEvent = CheckAndFindReference(evnt.id, _project, false) as GMEvent;

                        string eventPath = ResourceManager.GetEventCodePath(model.controller as ControllerBase, evnt.view, (string)null, false);
                        string fileName = FileAPIPath.GetFileName(eventPath);
                        // For event type 4, when the referenced object model exists, the event's
                        // file name is rebuilt from EventToString.GetEventName_Simple using that
                        // object's name plus ".gml" instead of keeping the old file name.
                        if (4 == evnt.eventtype)
                        {
                            GMObject_Model coliedWith = IDE.ms_ModelManager.FindObject<ModelBase>(evnt.collisionObjectId) as GMObject_Model;
                            if (coliedWith != null)
                            {
                                fileName = EventToString.GetEventName_Simple(evnt.eventtype, evnt.enumb, coliedWith.name) + ".gml";
                            }
                        }
                        string newStr = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), res.GetDirectory(), fileName);
                        // Every event file, DnD or not, goes through ConvertDnDApplyTos, which
                        // replaces apply-to GUIDs with resource names while copying the code to
                        // the object's new directory.
                        ConvertDnDApplyTos(EventNames.GetShortName(realEvent.eventType, realEvent.eventNum, realEvent.collisionObjectId?.name, out _, out _), eventPath, newStr);

                        ParentLinks.Add(realEvent, res);
                        res.eventList.Add(realEvent);
                        
                    }

                    res.overriddenProperties = new ResourceList<GMOverriddenProperty>();
                    if (model.overriddenProperties != null)
                    {
                        foreach (var property in model.overriddenProperties)
                        {
                            GMOverriddenProperty realProperty = new GMOverriddenProperty();
                            realProperty.objectId = CheckAndFindReference(property.objectId, _project) as GMObject;
                            realProperty.propertyId = CheckAndFindReference(property.propertyId, _project, false) as GMObjectProperty;
                            realProperty.value = property.value;
                            realProperty.parent = res;

                            // An override is kept only when its property resolves; when it does
                            // not but a model for that property id exists, NorraVio.BreakDebugger
                            // is called and the override is dropped.
                            if (null != realProperty.propertyId)
                                res.overriddenProperties.Add(realProperty);
                            else
                            {
                                ModelBase modBase = IDE.ms_ModelManager.FindObject<ModelBase>(property.propertyId);
                                if (null != modBase)
                                    NorraVio.BreakDebugger("ProjectConversion: Out of order creation of property id failed");
                            }
                        }
                    }

                    // Parent object, sprite and mask resolve with addToProject true, converting
                    // and adding them first when they have not been reached yet.
                    res.parentObjectId = CheckAndFindReference(model.parentObjectId, _project) as GMObject;
                    res.persistent = model.persistent;
                    res.physicsAngularDamping = model.physicsAngularDamping;
                    res.physicsDensity = model.physicsDensity;
                    res.physicsFriction = model.physicsFriction;
                    res.physicsGroup = model.physicsGroup;
                    res.physicsKinematic = model.physicsKinematic;
                    res.physicsLinearDamping = model.physicsLinearDamping;
                    res.physicsObject = model.physicsObject;
                    res.physicsRestitution = model.physicsRestitution;
                    res.physicsSensor = model.physicsSensor;
                    res.physicsShape = model.physicsShape;

                    res.physicsShapePoints = new ResourceList<Point>();
                    if (model.physicsShapePoints != null)
                    {
                        foreach (var point in model.physicsShapePoints)
                        {
                            Point newPoint = new Point(point.x, point.y);
                            res.physicsShapePoints.Add(newPoint);
                        }
                    }

                    res.physicsStartAwake = model.physicsStartAwake;
                    res.solid = model.solid;
                    res.spriteId = CheckAndFindReference(model.spriteId, _project) as GMSprite;
                    res.spriteMaskId = CheckAndFindReference(model.maskSpriteId, _project) as GMSprite;
                    res.visible = model.visible;
                    return res;
                }
            #endregion
            #region GMPath_Model
                case "GMPath_Model":
                {
                    GMPath_Model model = baseModel as GMPath_Model;
                    GMPath res = new GMPath();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();

                    res.closed = model.closed;
                    res.kind = model.kind;
                    res.points = new ResourceList<PathPoint>();
                    // Each old point becomes a PathPoint carrying x, y and speed.
                    foreach (var point in model.points)
                    {
                        res.points.Add(new PathPoint(point.x, point.y, point.speed));
                    }
                    res.precision = model.precision;
                    return res;
                }
            #endregion
            #region GMRAssetLayer_Model
                case "GMRAssetLayer_Model":
                {
                    GMRAssetLayer_Model model = baseModel as GMRAssetLayer_Model;
                    GMRAssetLayer res = new GMRAssetLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;

                    res.assets = new ResourceList<GMRItem>();
                    foreach (var asset in model.assets)
                    {
                        GMRItem realAsset = CheckAndFindReference(asset.id, _project, false) as GMRItem;
                        // Unlike the other layer loops, asset items that fail to resolve are
                        // skipped, so no null ends up in assets or in ParentLinks.
                        if (null != realAsset)
                        {
                            ParentLinks.Add(realAsset, res);
                            res.assets.Add(realAsset);
                        }
                    }
                    res.depth = model.depth;
                    res.gridX = model.grid_x;
                    res.gridY = model.grid_y;
                    res.hierarchyFrozen = model.hierarchyFrozen;
                    res.inheritLayerDepth = model.inheritLayerDepth;
                    res.inheritLayerSettings = model.inheritLayerSettings;

                    res.layers = new ResourceList<GMRLayer>();
                    foreach (var layer in model.layers)
                    {
                        GMRLayer realLayer = CheckAndFindReference(layer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(realLayer, res);
                        res.layers.Add(realLayer);
                    }

                    res.userdefinedDepth = model.userdefined_depth;
                    res.visible = model.visible;
                    return res;
                }
            #endregion
            #region GMRBackgroundLayer_Model
                case "GMRBackgroundLayer_Model":
                {
                    GMRBackgroundLayer_Model model = baseModel as GMRBackgroundLayer_Model;
                    GMRBackgroundLayer res = new GMRBackgroundLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    res.animationFPS = model.animationFPS;
                    res.animationSpeedType = (eAnimSpeedType)model.animationSpeedType;
                    res.depth = model.depth;
                    res.gridX = model.grid_x;
                    res.gridY = model.grid_y;
                    res.hierarchyFrozen = model.hierarchyFrozen;
                    res.hspeed = model.hspeed;
                    res.htiled = model.htiled;
                    res.inheritLayerDepth = model.inheritLayerDepth;
                    res.inheritLayerSettings = model.inheritLayerSettings;

                    res.layers = new ResourceList<GMRLayer>();
                    foreach (var layer in model.layers)
                    {
                        GMRLayer realLayer = CheckAndFindReference(layer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(realLayer, res);
                        res.layers.Add(realLayer);
                    }

                    res.spriteId = CheckAndFindReference(model.spriteId, _project) as GMSprite;
                    // A missing colour becomes 0 here, while the path layer case below falls back
                    // to white.
                    res.colour = null != model.colour ? model.colour.Value : (uint)0;
                    res.stretch = model.stretch;
                    res.userdefinedAnimFPS = model.userdefined_animFPS;
                    res.userdefinedDepth = model.userdefined_depth;
                    res.visible = model.visible;
                    res.vspeed = model.vspeed;
                    res.vtiled = model.vtiled;
                    res.x = model.x;
                    res.y = model.y;
                    return res;
                }
            #endregion
            #region GMRGraphic_Model
                case "GMRGraphic_Model":
                {
                    GMRGraphic_Model model = baseModel as GMRGraphic_Model;
                    GMRGraphic res = new GMRGraphic();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    res.colour = null != model.colour ? model.colour.Value : (uint)0;
                    res.frozen = model.frozen;
                    res.h = model.h;
                    res.ignore = model.ignore;
                    res.inheritItemSettings = model.inheritItemSettings;
                    // The inherited item is resolved only when the model has a parent item.
                    if (model.parentItem != null)
                        res.inheritedItemId = CheckAndFindReference(model.parentItem.id, _project) as GMRItem;
                    res.spriteId = CheckAndFindReference(model.spriteId, _project) as GMSprite;
                    res.u0 = model.u0;
                    res.u1 = model.u1;
                    res.v0 = model.v0;
                    res.v1 = model.v1;
                    res.w = model.w;
                    res.x = model.x;
                    res.y = model.y;
                    return res;
                }
            #endregion
            #region GMRoom_Model
                case "GMRoom_Model":
                {
                    GMRoom_Model model = baseModel as GMRoom_Model;
                    GMRoom res = new GMRoom();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();
                    res.creationCodeFile = model.creationCodeFile;

                    res.inheritCode = model.inheritCode;
                    res.inheritCreationOrder = model.inheritCreationOrder;
                    res.inheritLayers = model.inheritLayers;
                    res.isDnd = model.IsDnD;

                    // The room's sequence is resolved without adding it to the project.
                    res.sequenceId = CheckAndFindReference(model.sequenceId, _project, false) as GMSequence;

                    res.layers = new ResourceList<GMRLayer>();
                    foreach (var layer in model.layers)
                    {
                        GMRLayer realLayer = CheckAndFindReference(layer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(realLayer, res);
                        res.layers.Add(realLayer);
                    }

                    // Instances in the room's instance layers were already converted and linked
                    // through the layers loop above, so these lookups normally return the same
                    // GMRInstance objects rather than creating new ones.
                    res.instanceCreationOrder = new ResourceList<GMRInstance>();
                    foreach (var guid in model.instanceCreationOrderIDs)
                    {
                        res.instanceCreationOrder.Add(CheckAndFindReference(guid, _project) as GMRInstance);
                    }

                    res.parentRoom = CheckAndFindReference(model.parentId, _project) as GMRoom;

                    res.physicsSettings = new GMRoomPhysicsSettings();
                    res.physicsSettings.inheritPhysicsSettings = model.inheritPhysicsSettings;
                    res.physicsSettings.PhysicsWorld = model.PhysicsWorld;
                    res.physicsSettings.PhysicsWorldGravityX = model.PhysicsWorldGravityX;
                    res.physicsSettings.PhysicsWorldGravityY = model.PhysicsWorldGravityY;
                    res.physicsSettings.PhysicsWorldPixToMetres = model.PhysicsWorldPixToMeters;

                    res.roomSettings = new GMRoomSettings();
                    res.roomSettings.Height = model.Height;
                    res.roomSettings.inheritRoomSettings = model.inheritRoomSettings;
                    res.roomSettings.persistent = model.persistent;
                    res.roomSettings.Width = model.Width;

                    res.views = new ResourceList<GMRView>();
                    foreach (var view in model.views)
                    {
                        GMRView realView = new GMRView();
                        realView.hborder = view.hborder;
                        realView.hport = view.hport;
                        realView.hspeed = view.hspeed;
                        realView.hview = view.hview;
                        realView.inherit = view.inherit;
                        realView.objectId = CheckAndFindReference(view.objId, _project) as GMObject;
                        realView.vborder = view.vborder;
                        realView.visible = view.visible;
                        realView.vspeed = view.vspeed;
                        realView.wport = view.wport;
                        realView.wview = view.wview;
                        realView.xport = view.xport;
                        realView.xview = view.xview;
                        realView.yport = view.yport;
                        realView.yview = view.yview;
                        res.views.Add(realView);
                    }

                    res.viewSettings = new GMRoomViewSettings();
                    res.viewSettings.clearDisplayBuffer = model.clearDisplayBuffer;
                    res.viewSettings.clearViewBackground = model.clearViewBackground;
                    res.viewSettings.enableViews = model.enableViews;
                    res.viewSettings.inheritViewSettings = model.inheritViewSettings;

                    // Creation code is carried over only when a file name is set and the old file
                    // exists; DnD rooms are rewritten with their apply-to GUIDs replaced, other
                    // rooms are copied verbatim.
                    if (!string.IsNullOrWhiteSpace(res.creationCodeFile) && FileIO.CheckFileExists(ResourceManager.GetRoomCreationCodePath(model.id, (string)null, false)))
                    {
                        string newPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), res.GetDirectory(), res.creationCodeFile);
                        string oldPath = ResourceManager.GetRoomCreationCodePath(model.id, (string)null, false);

                        if (res.isDnd)
                            ConvertDnDApplyTos("RoomCC", oldPath, newPath);
                        else
                            globalAction.CopyFile(oldPath, newPath);
                    }

                    return res;
                }
            #endregion
            #region GMRPathLayer_Model
                case "GMRPathLayer_Model":
                {
                    GMRPathLayer_Model model = baseModel as GMRPathLayer_Model;
                    GMRPathLayer res = new GMRPathLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    // A missing colour falls back to white rather than the 0 used by the other
                    // layer and item cases.
                    res.colour = null != model.colour ? model.colour.Value : Colour.White.Value;

                    res.depth = model.depth;
                    res.gridX = model.grid_x;
                    res.gridY = model.grid_y;
                    res.hierarchyFrozen = model.hierarchyFrozen;
                    res.inheritLayerDepth = model.inheritLayerDepth;
                    res.inheritLayerSettings = model.inheritLayerSettings;

                    res.layers = new ResourceList<GMRLayer>();
                    foreach (var layer in model.layers)
                    {
                        GMRLayer realLayer = CheckAndFindReference(layer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(realLayer, res);
                        res.layers.Add(realLayer);
                    }
                    res.pathId = CheckAndFindReference(model.pathId, _project) as GMPath;
                    res.userdefinedDepth = model.userdefined_depth;
                    res.visible = model.visible;
                    return res;
                }
            #endregion
            #region GMRSequenceGraphic_Model
                case "GMRSequenceGraphic_Model":
                {
                    GMRSequenceGraphic_Model model = baseModel as GMRSequenceGraphic_Model;
                    GMRSequenceGraphic res = new GMRSequenceGraphic();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    res.colour = model.colour.Value;
                    res.frozen = model.frozen;
                    res.headPosition = model.headPosition;
                    res.ignore = model.ignore;
                    res.inheritItemSettings = model.inheritItemSettings;
                    if (model.parentItem != null)
                        res.inheritedItemId = CheckAndFindReference(model.parentItem.id, _project, true) as GMRItem;
                    res.rotation = model.rotation;
                    res.scaleX = model.scaleX;
                    res.scaleY = model.scaleY;

                    res.sequenceId = CheckAndFindReference(model.sequenceId, _project, false) as GMSequence;
                    res.x = model.x;
                    res.y = model.y;

                    // When the FPS was user-defined, it becomes a multiplier of the sequence's own
                    // speed: an FPS of 30 against a sequence played at 60 frames per second gives
                    // animationSpeed 0.5. Otherwise the value is left unset.
                    float originalAnimFps = model.animationFPS;
                    if (model.userdefined_animFPS)
                    {
                        GMSequence refSeq = res.sequenceId;
                        if (null != refSeq && refSeq.playbackSpeed > 0 && eAnimSpeedType.FramesPerSecond == refSeq.playbackSpeedType)
                            res.animationSpeed = originalAnimFps / refSeq.playbackSpeed;
                    }
                    return res;
                }
            #endregion
            #region GMRSpriteGraphic_Model
                case"GMRSpriteGraphic_Model":
                {
                    GMRSpriteGraphic_Model model = baseModel as GMRSpriteGraphic_Model;
                    GMRSpriteGraphic res = new GMRSpriteGraphic();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    res.colour = null != model.colour ? model.colour.Value : (uint)0;
                    res.frozen = model.frozen;
                    res.ignore = model.ignore;
                    res.inheritItemSettings = model.inheritItemSettings;
                    if (model.parentItem != null)
                        res.inheritedItemId = CheckAndFindReference(model.parentItem.id, _project) as GMRItem;
                    res.rotation = model.rotation;
                    res.scaleX = model.scaleX;
                    res.scaleY = model.scaleY;
                    res.spriteId = CheckAndFindReference(model.spriteId, _project) as GMSprite;
                    res.x = model.x;
                    res.y = model.y;
                    res.headPosition = model.headPosition;
                    bool userDefAnimFPS = model.userdefined_animFPS;

                    float animFPS = model.animationFPS;
                    eAnimSpeedType animSpeedType = (eAnimSpeedType)model.animationSpeedType;
                    if (userDefAnimFPS)
                    {
                        GMSprite realSprite = res.spriteId;
                        if (null != realSprite && null != realSprite.sequence)
                        {
                            // GMMainOptions is expected on the project already, since options are
                            // converted first; without it, or without a sprite sequence,
                            // animationSpeed is left unset.
                            GMMainOptions options = _project.GetOptions<GMMainOptions>();
                            if (null != options)
                            {
                                float gameSpeed = options.option_game_speed;
                                GMSequence sequence = realSprite.sequence;
                                // Both speeds are brought to frames per second using the game
                                // speed: at game speed 60, a sequence at 1 frame per game frame
                                // plays at 60, so an instance FPS of 15 per second gives
                                // animationSpeed 15 / 60 = 0.25. A playback speed of 0 or less
                                // leaves it unset.
                                float playbackSpeed = (eAnimSpeedType.FramesPerGameFrame == sequence.playbackSpeedType) ? sequence.playbackSpeed * gameSpeed : sequence.playbackSpeed;
                                float fixedAnimSpeed = (eAnimSpeedType.FramesPerGameFrame == animSpeedType) ? animFPS * gameSpeed : animFPS;
                                if (playbackSpeed > 0)
                                    res.animationSpeed = fixedAnimSpeed / playbackSpeed;
                            }
                        }
                    }
                    return res;
                }
            #endregion
            #region GMRTileLayer_Model
                case "GMRTileLayer_Model":
                {
                    GMRTileLayer_Model model = baseModel as GMRTileLayer_Model;
                    GMRTileLayer res = new GMRTileLayer();

                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name; 
                    res.depth = model.depth; 
                    res.gridX = model.grid_x;
                    res.gridY = model.grid_y;
                    res.hierarchyFrozen = model.hierarchyFrozen;
                    res.inheritLayerDepth = model.inheritLayerDepth;
                    res.inheritLayerSettings = model.inheritLayerSettings;

                    res.layers = new ResourceList<GMRLayer>();
                    foreach (var layer in model.layers)
                    {
                        GMRLayer realLayer = CheckAndFindReference(layer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(realLayer, res);
                        res.layers.Add(realLayer);
                    }
                    // Tile data is copied into a new TileMap built from the model's Tiles.
                    res.tiles = new TileMap(model.tiles.Tiles);
                    res.tilesetId = CheckAndFindReference(model.tilesetId, _project) as GMTileSet;
                    res.userdefinedDepth = model.userdefined_depth;
                    res.visible = model.visible;
                    res.x = model.x;
                    res.y = model.y;
                    return res;
                }
            #endregion
            #region GMRLayer_Model
                case "GMRLayer_Model":
                {
                    GMRLayer_Model model = baseModel as GMRLayer_Model;
                    GMRLayer res = new GMRLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    res.depth = model.depth;
                    res.gridX = model.grid_x;
                    res.gridY = model.grid_y;
                    res.hierarchyFrozen = model.hierarchyFrozen;
                    res.inheritLayerDepth = model.inheritLayerDepth;
                    res.inheritLayerSettings = model.inheritLayerSettings;
                    res.inheritVisibility = model.inheritVisibility;
                    res.inheritSubLayers = model.inheritSubLayers;

                    res.layers = new ResourceList<GMRLayer>();
                    foreach (var layer in model.layers)
                    {
                        GMRLayer realLayer = CheckAndFindReference(layer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(realLayer, res);
                        res.layers.Add(realLayer);
                    }
                    res.userdefinedDepth = model.userdefined_depth;
                    res.visible = model.visible;
                    return res;
                }
            #endregion
            #region GMRInstance_Model
                case "GMRInstance_Model":
                {
                    GMRInstance_Model model = baseModel as GMRInstance_Model;
                    GMRInstance res = new GMRInstance();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    res.colour = null != model.colour ? model.colour.Value : (uint)0;
                    // The flag is derived from whether the model names a creation code file, not
                    // from whether that file exists.
                    res.hasCreationCode = !string.IsNullOrEmpty(model.creationCodeFile);
                    res.frozen = model.frozen;
                    res.ignore = model.ignore;
                    res.imageIndex = model.imageIndex;
                    res.imageSpeed = model.imageSpeed;
                    res.inheritCode = model.inheritCode;
                    res.inheritItemSettings = model.inheritItemSettings;
                    if (model.parentItem != null)
                        res.inheritedItemId = CheckAndFindReference(model.parentItem.id, _project) as GMRItem;

                    res.isDnd = model.IsDnD;

                    res.objectId = CheckAndFindReference(model.objId, _project) as GMObject;
                    res.properties = new ResourceList<GMOverriddenProperty>();

                    if (null != model.properties)
                    {
                        foreach (var _prop in model.properties)
                        {
                            GMOverriddenProperty prop = new GMOverriddenProperty();
                            prop.objectId = CheckAndFindReference(_prop.objectId, _project) as GMObject;
                            prop.propertyId = CheckAndFindReference(_prop.propertyId, _project, false) as GMObjectProperty;
                            prop.value = _prop.value;

                            // Overridden properties are parented to the instance through
                            // ParentLinks, whereas on objects the parent is set directly.
                            ParentLinks.Add(prop, res);
                            res.properties.Add(prop);
                        }
                    }

                    res.rotation = model.rotation;
                    res.scaleX = model.scaleX;
                    res.scaleY = model.scaleY;
                    res.x = model.x;
                    res.y = model.y;

                    // Instance creation code is carried over only when it is not inherited, a file
                    // name is set and the old file exists; it lands in rooms/<owning room name>/
                    // under the old file name, and DnD code is rewritten, not copied.
                    if (!model.inheritCode && !string.IsNullOrEmpty(model.creationCodeFile) && FileIO.CheckFileExists(ResourceManager.GetInstanceCreationCodePath(model.m_ownerRoom.id, model.id, (string)null, false)))
                    {
                        string newPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "rooms", model.m_ownerRoom.name, FileAPIPath.GetFileName(ResourceManager.GetInstanceCreationCodePath(model.m_ownerRoom.id, model.id, (string)null, false)));
                        string oldPath = ResourceManager.GetInstanceCreationCodePath(model.m_ownerRoom.id, model.id, (string)null, false);
                        if (res.isDnd)
                            ConvertDnDApplyTos("InstanceCC", oldPath, newPath);
                        else
                            globalAction.CopyFile(oldPath, newPath);
                    }

                    return res;
                }
            #endregion
            #region GMRInstanceLayer_Model
                case "GMRInstanceLayer_Model":
                {
                    GMRInstanceLayer_Model model = baseModel as GMRInstanceLayer_Model;
                    GMRInstanceLayer res = new GMRInstanceLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    res.depth = model.depth;
                    res.gridX = model.grid_x;
                    res.gridY = model.grid_y;
                    res.hierarchyFrozen = model.hierarchyFrozen;
                    res.inheritLayerDepth = model.inheritLayerDepth;
                    res.inheritLayerSettings = model.inheritLayerSettings;

                    res.instances = new ResourceList<GMRInstance>();
                    foreach (var instance in model.instances)
                    {
                        GMRInstance realInstance = CheckAndFindReference(instance.id, _project, false) as GMRInstance;
                        ParentLinks.Add(realInstance, res);
                        res.instances.Add(realInstance);
                    }
                    res.userdefinedDepth = model.userdefined_depth;
                    res.visible = model.visible;
                    return res;
                }
            #endregion
            #region GMScript
                case "GMScript_Model":
                {
                    GMScript_Model model = baseModel as GMScript_Model;
                    GMScript res = new GMScript();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();
                    res.isCompatibility = model.IsCompatibility;
                    res.isDnD = model.IsDnD;

                    // Scripts are written as <name>.gml in the script's directory; DnD scripts
                    // first have apply-to GUIDs rewritten into the output path, then ConvertScript
                    // reads that output back and overwrites it with the wrapped function.
                    string outPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), res.GetDirectory(), res.name + ".gml");
                    string sourcePath = ResourceManager.GetScriptPath(model.id, (string)null, false);
                    if (res.isDnD)
                    {
                        ConvertDnDApplyTos(res.name, sourcePath, outPath);
                        ConvertScript(res.name, outPath, outPath);
                    }
                    else
                        ConvertScript(res.name, sourcePath, outPath);

                    return res;
                }
            #endregion
            #region GMSequence_Model
                case "GMSequence_Model":
                {
                    GMSequence_Model model = baseModel as GMSequence_Model;
                    GMSequence res = new GMSequence();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();
                    res.playback = (eSequencePlayback)model.playback;
                    res.playbackSpeed = model.playbackSpeed;
                    res.playbackSpeedType = (eAnimSpeedType)model.playbackSpeedType;
                    res.backdropHeight = model.backdropHeight;
                    res.backdropWidth = model.backdropWidth;
                    res.headPosition = model.headPosition;
                    res.length = model.length;
                    res.lockOrigin = model.lockOrigin;
                    res.showBackdrop = model.showBackdrop;

                    if (null != model.visibleRange)
                        res.visibleRange = new Point(model.visibleRange.x, model.visibleRange.y);

                    res.volume = model.volume;
                    res.xorigin = model.xorigin;
                    res.yorigin = model.yorigin;
                    // The sequence starts with an empty event keyframe store; only tracks are
                    // carried over, each parented through ParentLinks.
                    res.events = new KeyframeStore<MessageEventKeyframe>();
                    res.tracks = new ResourceList<GMBaseTrack>();
                    if (null != model.tracks)
                    {
                        foreach (var track in model.tracks)
                        {
                            GMBaseTrack realTrack = CheckAndFindReference(track.id, _project, false) as GMBaseTrack;
                            ParentLinks.Add(realTrack, res);
                            res.tracks.Add(realTrack);
                        }
                    }
                    return res;
                }
            #endregion
            #region GMSound_Model
                case "GMSound_Model":
                {
                    GMSound_Model model = baseModel as GMSound_Model;
                    GMSound res = new GMSound();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();
                    // If the audio group cannot be converted, CheckAndFindReference falls back to
                    // the project's first audio group.
                    res.audioGroupId = CheckAndFindReference(model.audioGroupGuid, _project, true) as GMAudioGroup;
                    res.bitDepth = (eGMSoundBitDepth)model.bitDepth;
                    res.bitRate = model.bitRate;
                    res.compression = (eGMSoundCompression)model.kind;
                    res.preload = model.preload;
                    res.sampleRate = model.sampleRate;
                    res.type = (eGMSoundType)model.type;
                    res.volume = model.volume;
                    res.project = _project;
                    // The sound file takes the resource name, and the audio is copied into the
                    // sound directory under exactly that name.
                    res.soundFile = res.name;

                    string soundPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), res.GetDirectory(), res.name);
                    globalAction.CopyFile(ResourceManager.GetSoundPath(model.id), soundPath);
                    return res;
                }
            #endregion
            #region GMSprite_Model
                case "GMSprite_Model":
                {
                    GMSprite_Model model = baseModel as GMSprite_Model;
                    GMSprite res = new GMSprite();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();
                    res.bboxMode = (eBboxMode)model.bboxmode;
                    res.bbox_bottom = model.bbox_bottom;
                    res.bbox_left = model.bbox_left;
                    res.bbox_right = model.bbox_right;
                    res.bbox_top = model.bbox_top;
                    res.collisionKind = (eSpriteColKind)model.colkind;
                    // A sprite marked NoCollision but using separate masks is promoted to
                    // PrecisePerFrame.
                    if (eSpriteColKind.NoCollision == res.collisionKind && model.sepmasks == true)
                        res.collisionKind = eSpriteColKind.PrecisePerFrame;
                    res.collisionTolerance = model.coltolerance;
                    res.edgeFiltering = model.edgeFiltering;
                    res.For3D = model.For3D;
                    res.DynamicTexturePage = model.DynamicTexturePage;
                    res.layers = new ResourceList<GMImageLayer>();
                    res.type = (eGMSpriteType)model.type;
                    // Top-level layers get their parent assigned directly; GetFlatLayerListModel
                    // then records every non-folder layer, including those nested inside folder
                    // layers, in ParentLinks.
                    foreach (var layer in model.layers)
                    {
                        GMImageLayer realLayer = CheckAndFindReference((layer).id, _project, false) as GMImageLayer;
                        realLayer.parent = res;
                        res.layers.Add(realLayer);
                    }

                    foreach (var layer in GetFlatLayerListModel(res))
                    {
                        ParentLinks.Add(layer, res);
                    }

                    // The sprite's sequence is converted without adding it to the project and is
                    // owned by the sprite through ParentLinks.
                    res.sequence = CheckAndFindReference(model.sequence.id, _project, false) as GMSequence;
                    ParentLinks.Add(res.sequence, res);
                    res.frameCountIsLength = model.frameCountIsLength;
                    res.frames = new ResourceList<GMSpriteFrame>();
                    if (null != model.frames)
                    {
                        // Vector sprites carry no frames; bitmap sprites copy every frame, SWF and
                        // Spine sprites convert only the first model frame.
                        switch (res.type)
                        {
                            case eGMSpriteType.Vector:
                                break;
                            case eGMSpriteType.Bitmap:
                                // Each bitmap frame's composite image is copied as <frame id>.png
                                // into the sprite directory, and each layer image goes into
                                // layers/<frame id>/ under its old file name.
                                foreach (var frame in model.frames)
                                {
                                    GMSpriteFrame realFrame = CheckAndFindReference(frame.id, _project, false) as GMSpriteFrame;

                                    string imagePath = FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project));
                                    string assetDir = res.GetDirectory();
                                    string compositeFileName = frame.compositeImage.FrameId.ToString() + ".png";
                                    string compositePath = FileAPIPath.Combine(imagePath, assetDir, compositeFileName);

                                    globalAction.CopyFile(ResourceManager.GetImagePath(model.id, frame.compositeImage.LayerId, frame.compositeImage.FrameId, (string)null, false), compositePath);

                                    foreach (var layer in frame.images)
                                    {
                                        string layerPath = FileAPIPath.Combine(imagePath,
                                                                            assetDir,
                                                                            "layers",
                                                                            layer.FrameId.ToString(),
                                                                            FileAPIPath.GetFileName(ResourceManager.GetImagePath(model.id, layer.LayerId, layer.FrameId, (string)null, false))
                                                                           );
                                        globalAction.CopyFile(ResourceManager.GetImagePath(model.id, layer.LayerId, layer.FrameId, (string)null, false), layerPath);
                                    }

                                    ParentLinks.Add(realFrame, res);
                                    res.frames.Add(realFrame);
                                }
                                break;
                            case eGMSpriteType.SWF:
                                // The SWF_Model consist of a single frame which contains the swf.
                                // We then convert the model frame into a real frame and copy the SWF across
                                GMSpriteFrame_Model swfModelFrame = model.frames[0];
                                GMSpriteFrame swfFrame = CheckAndFindReference(swfModelFrame.id, _project, false) as GMSpriteFrame;
                                swfFrame.parent = res;

                                string swfImagePath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", res.name, swfModelFrame.compositeImage.FrameId.ToString() + ".swf");
                                globalAction.CopyFile(ResourceManager.GetImagePath(model.id, swfModelFrame.compositeImage.LayerId, swfModelFrame.compositeImage.FrameId, (string)null, false), swfImagePath);

                                ParentLinks.Add(swfFrame, res);
                                res.frames.Add(swfFrame);
                                break;
                            case eGMSpriteType.Spine:
                                // The spine values are stored in the compositeImage field. We first take the 
                                // modelFrame, convert it to a real frame and copy across the json, the atlas and the texture files
                                GMSpriteFrame_Model spineModelFrame = model.frames[0];
                                GMSpriteFrame spineFrame = CheckAndFindReference(spineModelFrame.id, _project, false) as GMSpriteFrame;
                                spineFrame.parent = res;

                                string spineImagePath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", res.name, spineModelFrame.compositeImage.FrameId.ToString() + ".json");
                                string atlasPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", res.name, spineModelFrame.compositeImage.FrameId.ToString() + ".atlas");
                                List<string> assetPaths = ResourceManager.GetAssociatedImagePath(eSpriteAssociatedFile.SpineTexture, model, spineModelFrame.id, null);

                                globalAction.CopyFile(ResourceManager.GetImagePath(model.id, spineModelFrame.compositeImage.LayerId, spineModelFrame.compositeImage.FrameId, (string)null, false), spineImagePath);
                                globalAction.CopyFile(ResourceManager.GetAssociatedImagePath(eSpriteAssociatedFile.Atlas, model, spineModelFrame.id, null) [0], atlasPath);

                                foreach (var texture in assetPaths)
                                {
                                    globalAction.CopyFile(texture, FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", res.name, FileAPIPath.GetFileName(texture)));
                                }

                                ParentLinks.Add(spineFrame, res);
                                res.frames.Add(spineFrame);
                                break;
                        }
                    }

                    res.gridX = model.gridX;
                    res.gridY = model.gridY;
                    res.height = model.height;
                    res.HTile = model.HTile;
                    res.preMultiplyAlpha = model.premultiplyAlpha;
                    // A null swatch list stays null instead of becoming an empty list.
                    res.swatchColours = null != model.swatchColours ? model.swatchColours.ToResourceList() : null;
                    res.swfPrecision = model.swfPrecision;
                    res.textureGroupId = CheckAndFindReference(model.textureGroupId, _project) as GMTextureGroup;
                    res.userSetLength = model.userSetLength;
                    res.VTile = model.VTile;
                    res.width = model.width;

                    // SWF and Spine origins wait for PostDeserialise; all other sprite types get
                    // their origin enum set immediately from the sequence origin.
                    if (eGMSpriteType.Spine == res.type || eGMSpriteType.SWF == res.type)
                    {
                        SWFAndSpineSprites.Add(res); // These sprites require slightly mystical origins to place them where GM2.2.3 put them.
                    }
                    else
                    {
                        UpdateSpriteOrigin(res);
                    }

                    return res;
                }
            #endregion
            #region GMSpriteBitmap_Model
                case "GMSpriteBitmap_Model":
                {
                    // Bitmap and image shells carry no data of their own; the sprite frame case
                    // fills in their names, frames and layers after creating them.
                    GMSpriteBitmap res = new GMSpriteBitmap();
                    InProgress.Push(new Guid2Resource(id, res));

                    return res;
                }
            #endregion
            #region GMSpriteFrame_Model
                case "GMSpriteFrame_Model":
                {
                    GMSpriteFrame_Model model = baseModel as GMSpriteFrame_Model;
                    GMSpriteFrame res = new GMSpriteFrame();
                    InProgress.Push(new Guid2Resource(id, res));

                    // The composite bitmap is renamed "imported", linked back to this frame and
                    // given no layer, then parented to the frame through ParentLinks.
                    res.name = model.id.ToString();
                    res.compositeImage = CheckAndFindReference(model.compositeImage.id, _project, false) as GMSpriteBitmap;
                    res.compositeImage.name = "imported";
                    res.compositeImage.FrameId = res;
                    res.compositeImage.LayerId = null;
                    ParentLinks.Add(res.compositeImage, res);

                    res.images = new ResourceList<GMSpriteImage>();
                    foreach (var bitmap in model.images)
                    {
                        GMSpriteImage realBitmap = CheckAndFindReference(bitmap.id, _project, false) as GMSpriteImage;
                        realBitmap.FrameId = res;
                        // Layer ids resolve to layers already converted by the sprite case, which
                        // converts its layers before its frames.
                        realBitmap.LayerId = CheckAndFindReference(bitmap.LayerId, _project, false) as GMImageLayer;
                        ParentLinks.Add(realBitmap, res);
                        res.images.Add(realBitmap);
                    }

                    return res;
                }
            #endregion
            #region GMSpriteImage_Model
                case "GMSpriteImage_Model":
                {
                    GMSpriteImage res = new GMSpriteImage();
                    InProgress.Push(new Guid2Resource(id, res));
                    return res;
                }
            #endregion
            #region GMTextureGroup_Model
                case "GMTextureGroup_Model":
                {
                    GMTextureGroup_Model model = baseModel as GMTextureGroup_Model;
                    GMTextureGroup res = new GMTextureGroup();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.groupName;
                    res.autocrop = model.autocrop;
                    res.border = model.border;
                    res.isScaled = model.scaled;
                    res.mipsToGenerate = model.mipsToGenerate;
                    res.targets = model.targets;
                    // The parent texture group is resolved without adding it to the project.
                    res.groupParent = CheckAndFindReference(model.groupParent, _project, false) as GMTextureGroup;
                    return res;
                }
            #endregion
            #region GMTimeline_Model
                case "GMTimeline_Model":
                {
                    GMTimeline_Model model = baseModel as GMTimeline_Model;
                    GMTimeline res = new GMTimeline();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();

                    foreach (var moment in model.momentList)
                    {
                        GMMoment realMoment = new GMMoment();
                        realMoment.moment = moment.moment;
                        realMoment.evnt = CheckAndFindReference(moment.evnt.id, _project, false) as GMEvent;
                        // Each moment's code goes to moment_<moment>.gml in the timeline
                        // directory, so moment 30 becomes moment_30.gml; DnD moments are
                        // rewritten, others copied.
                        realMoment.evnt.parent = null; //This indicates to the event that it is within a timeline, and can set a timeline index

                        string newTimelineMomentPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), res.GetDirectory(), "moment_" + moment.moment.ToString() + ".gml");
                        string oldTimelineMomentPath = ResourceManager.GetTimelineCodePath(model.id, moment.evnt.id, null, false);
                        if (realMoment.evnt.isDnD)
                            ConvertDnDApplyTos("moment", oldTimelineMomentPath, newTimelineMomentPath);
                        else
                            globalAction.CopyFile(oldTimelineMomentPath, newTimelineMomentPath);

                        ParentLinks.Add(realMoment, res);
                        res.momentList.Add(realMoment);
                    }

                    return res;
                }
            #endregion
            #region GMTileAnimation
                case "GMTileAnimation_Model":
                {
                    GMTileAnimation_Model model = baseModel as GMTileAnimation_Model;
                    GMTileAnimation res = new GMTileAnimation();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    res.frames = model.frames;

                    return res;
                }
            #endregion
            #region GMAutoTileSet
                case "GMAutoTileSet_Model":
                {
                    GMAutoTileSet_Model model = baseModel as GMAutoTileSet_Model;
                    GMAutoTileSet res = new GMAutoTileSet();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.name;
                    res.closed_edge = model.closed_edge;
                    res.tiles = model.tiles;
                    return res;
                }
            #endregion
            #region GMTileSet
                case "GMTileSet_Model":
                {
                        GMTileSet_Model model = baseModel as GMTileSet_Model;
                        GMTileSet res = new GMTileSet();
                        InProgress.Push(new Guid2Resource(id, res));

                        res.name = model.resourceName();

                        res.autoTileSets = new ResourceList<GMAutoTileSet>();
                        foreach (var autoTileSet in model.auto_tile_sets)
                        {
                            GMAutoTileSet realSet = CheckAndFindReference(autoTileSet.id, _project, false) as GMAutoTileSet;
                            ParentLinks.Add(realSet, res);
                            res.autoTileSets.Add(realSet);
                        }
                        // The macro page tiles are copied into a new TileMap; each auto tile set
                        // and each tile animation is converted without adding it and is parented
                        // to the tileset.
                        res.macroPageTiles = new TileMap(model.macroPageTiles.Tiles);
                        res.out_tilehborder = model.out_tilehborder;
                        res.out_tilevborder = model.out_tilevborder;
                        res.out_columns = model.out_columns;
                        res.spriteId = CheckAndFindReference(model.spriteId, _project) as GMSprite;
                        res.spriteNoExport = model.sprite_no_export;
                        res.textureGroupId = CheckAndFindReference(model.textureGroupId, _project) as GMTextureGroup;
                        res.tileAnimation = new TileAnimation(model.tile_animation.GetFrameData());

                        res.tileAnimationFrames = new ResourceList<GMTileAnimation>();
                        foreach (var animation in model.tile_animation_frames)
                        {
                            GMTileAnimation realAnimation = CheckAndFindReference(animation.id, _project, false) as GMTileAnimation;
                            ParentLinks.Add(realAnimation, res);
                            res.tileAnimationFrames.Add(realAnimation);
                        }

                        res.tileAnimationSpeed = model.tile_animation_speed;
                        res.tileHeight = model.tileheight;
                        res.tilehsep = model.tilehsep;
                        res.tilevsep = model.tilevsep;
                        res.tileWidth = model.tilewidth;
                        res.tilexoff = model.tilexoff;
                        res.tileyoff = model.tileyoff;
                        res.tile_count = model.tile_count;

                        // The generated output tileset image is copied only when the old tile map
                        // file exists.
                        string texturePath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), res.GetDirectory(), "output_tileset.png");
                        if (FileIO.CheckFileExists(ResourceManager.GetTileMapPath(model.id, (string)null, false)))
                            globalAction.CopyFile(ResourceManager.GetTileMapPath(model.id, (string)null, false), texturePath);

                        return res;
                    }
            #endregion
            #region Shader
                case "GMShader_Model":
                {
                    GMShader_Model model = baseModel as GMShader_Model;
                    GMShader res = new GMShader();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = model.resourceName();

                    // Each old shader type maps to the member with the same name in the new enum;
                    // any other value becomes GLSLES.
                    switch (model.type)
                    {
                        case SolbeTec.MVCFormat.eShaderType.GLSL:
                            res.type = eShaderType.GLSL;
                            break;
                        case SolbeTec.MVCFormat.eShaderType.GLSLES:
                            res.type = eShaderType.GLSLES;
                            break;
                        case SolbeTec.MVCFormat.eShaderType.HLSL11:
                            res.type = eShaderType.HLSL11;
                            break;
                        case SolbeTec.MVCFormat.eShaderType.PSSL:
                            res.type = eShaderType.PSSL;
                            break;
                        case SolbeTec.MVCFormat.eShaderType.None:
                            res.type = eShaderType.None;
                            break;
                        default:
                            res.type = eShaderType.GLSLES;
                            break;
                    }

                    // The fragment and vertex sources are copied as <name>.fsh and <name>.vsh into
                    // the shader directory.
                    string shadPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), res.GetDirectory(), res.name);
                    globalAction.CopyFile(ResourceManager.GetFragmentPath(model.id, null, false), shadPath + ".fsh");
                    globalAction.CopyFile(ResourceManager.GetVertexPath(model.id, null, false), shadPath + ".vsh");

                    return res;
                }
            #endregion
            #region GMAudioTrack
                case "GMAudioTrack_Model":
                {
                    GMAudioTrack_Model model = baseModel as GMAudioTrack_Model;
                    GMAudioTrack res = new GMAudioTrack();
                    InProgress.Push(new Guid2Resource(id, res));

                    FillBaseTrack(res, model, _project);
                    res.keyframes = new KeyframeStore<AudioKeyframe>();
                    // Each old keyframe becomes a channel collection sized to its ChannelCount,
                    // holding one converted value per channel key, and is re-added with its
                    // original key, stretch and length; the other keyframe tracks below follow the
                    // same pattern.
                    foreach (var keyframe in model.keyframes.Keyframes)
                    {
                        ChannelValueCollection<IKeyframeData> channel = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                        foreach (var k in keyframe.Channels)
                        {
                            AudioKeyframe audKeyframe = new AudioKeyframe();
                            // Sounds referenced by keyframes are resolved without adding them to
                            // the project.
                            audKeyframe.Id = CheckAndFindReference(k.Value.SoundId, _project, false);
                            audKeyframe.Mode = (eSoundMode)k.Value.Mode;
                            channel.Add(k.Key, audKeyframe);
                        }

                        res.keyframes.Add(keyframe.Key, channel, keyframe.Stretch, keyframe.Length);
                    }
                    return res;
                }
            #endregion
            #region GMClipMaskTrack
                case "GMClipMaskTrack_Model":
                {
                    GMClipMaskTrack_Model model = baseModel as GMClipMaskTrack_Model;
                    GMClipMaskTrack res = new GMClipMaskTrack();
                    InProgress.Push(new Guid2Resource(id, res));

                    FillBaseTrack(res, model, _project);
                    return res;
                }
            #endregion
            #region GMClipMask_Mask
                case "GMClipMask_Mask_Model":
                {
                    GMClipMask_Mask_Model model = baseModel as GMClipMask_Mask_Model;
                    GMClipMask_Mask res = new GMClipMask_Mask();
                    InProgress.Push(new Guid2Resource(id, res));

                    FillBaseTrack(res, model, _project);
                    return res;
                }

            #endregion

            #region GMClipMask_Subject
                case "GMClipMask_Subject_Model":
                {
                    GMClipMask_Subject_Model model = baseModel as GMClipMask_Subject_Model;
                    GMClipMask_Subject res = new GMClipMask_Subject();
                    InProgress.Push(new Guid2Resource(id, res));
                    FillBaseTrack(res, model, _project);
                    return res;
                }
            #endregion
            #region GMColourTrack
                case "GMColorTrack_Model":
                {
                    GMColorTrack_Model model = baseModel as GMColorTrack_Model;
                    GMColourTrack res = new GMColourTrack();
                    InProgress.Push(new Guid2Resource(id, res));

                    FillBaseTrack(res, model, _project);

                    res.keyframes = new KeyframeStore<ColourKeyframe>();
                    foreach (var keyframe in model.keyframes.Keyframes)
                    {
                        ChannelValueCollection<IKeyframeData> channel = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                        foreach (var color in keyframe.Channels)
                        {
                            ColourKeyframe colKey = new ColourKeyframe();
                            // Only the colour's raw value is stored in the keyframe.
                            colKey.Colour = color.Value.Color.Value;
                            channel.Add(color.Key, colKey);
                        }
                        res.keyframes.Add(keyframe.Key, channel, keyframe.Stretch, keyframe.Length);
                    }
                    return res;
                }
            #endregion
            #region GMGraphicTrack
                case "GMGraphicTrack_Model":
                {
                    GMGraphicTrack_Model model = baseModel as GMGraphicTrack_Model;
                    GMGraphicTrack res = new GMGraphicTrack();
                    InProgress.Push(new Guid2Resource(id, res));

                    FillBaseTrack(res, model, _project);

                    res.keyframes = new KeyframeStore<AssetSpriteKeyframe>();
                    foreach (var keyframe in model.keyframes.Keyframes)
                    {
                        ChannelValueCollection<IKeyframeData> channel = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                        foreach (var guid in keyframe.Channels)
                        {
                            // Sprites referenced by keyframes are resolved without adding them to
                            // the project.
                            GMSprite realSprite = CheckAndFindReference(guid.Value.Guid, _project, false) as GMSprite;
                            channel.Add(guid.Key, new AssetSpriteKeyframe(realSprite));
                        }
                        res.keyframes.Add(keyframe.Key, channel, keyframe.Stretch, keyframe.Length);
                    }
                    return res;
                }
            #endregion
            #region GMGroupTrack
                case "GMGroupTrack_Model":
                {
                    GMGroupTrack_Model model = baseModel as GMGroupTrack_Model;
                    GMGroupTrack res = new GMGroupTrack();
                    InProgress.Push(new Guid2Resource(id, res));

                    FillBaseTrack(res, model, _project);
                    return res;
                }
            #endregion
            #region GMRealTrack
                case "GMRealTrack_Model":
                {
                    GMRealTrack_Model model = baseModel as GMRealTrack_Model;
                    GMRealTrack res = new GMRealTrack();
                    InProgress.Push(new Guid2Resource(id, res));

                    FillBaseTrack(res, model, _project);

                    res.keyframes = new KeyframeStore<RealKeyframe>();
                    foreach (var keyframe in model.keyframes.Keyframes)
                    {
                        ChannelValueCollection<IKeyframeData> channel = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                        foreach (var real in keyframe.Channels)
                        {
                            float realValue = real.Value.RealValue;
                            // The curve is added to the project only when IsCurveEmbedded is true;
                            // when no curve resolves, for example for an empty id, the keyframe
                            // keeps the plain real value.
                            GMAnimCurve realCurve = CheckAndFindReference(real.Value.AnimCurveId, _project, real.Value.IsCurveEmbedded) as GMAnimCurve;
                            RealKeyframe realKeyframe;
                            if (null != realCurve)
                                realKeyframe = new RealKeyframe(realCurve, false, res);
                            else
                                realKeyframe = new RealKeyframe(realValue);
                            channel.Add(real.Key, realKeyframe);
                        }
                        res.keyframes.Add(keyframe.Key, channel, keyframe.Stretch, keyframe.Length);
                    }
                    return res;
                }
            #endregion
            #region GMSequenceTrack
                case "GMSequenceTrack_Model":
                {
                    GMSequenceTrack_Model model = baseModel as GMSequenceTrack_Model;
                    GMSequenceTrack res = new GMSequenceTrack();
                    InProgress.Push(new Guid2Resource(id, res));

                    FillBaseTrack(res, model, _project);

                    res.keyframes = new KeyframeStore<AssetSequenceKeyframe>();
                    foreach (var keyframe in model.keyframes.Keyframes)
                    {
                        ChannelValueCollection<IKeyframeData> channel = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                        foreach (var guid in keyframe.Channels)
                        {
                            // Referenced sequences resolve with the default addToProject true.
                            GMSequence realSequence = CheckAndFindReference(guid.Value.Guid, _project) as GMSequence;
                            channel.Add(guid.Key, new AssetSequenceKeyframe(realSequence));
                        }
                        res.keyframes.Add(keyframe.Key, channel, keyframe.Stretch, keyframe.Length);
                    }
                    return res;
                }
            #endregion
            #region GMSpriteFramesTrack
                case "GMSpriteFramesTrack_Model":
                {
                    GMSpriteFramesTrack_Model model = baseModel as GMSpriteFramesTrack_Model;
                    GMSpriteFramesTrack res = new GMSpriteFramesTrack();
                    InProgress.Push(new Guid2Resource(id, res));

                    FillBaseTrack(res, model, _project);

                    res.keyframes = new KeyframeStore<SpriteFrameKeyframe>();
                    foreach (var keyframe in model.keyframes.Keyframes)
                    {
                        ChannelValueCollection<IKeyframeData> channel = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                        foreach (var guid in keyframe.Channels)
                        {
                            // Frame ids resolve to the GMSpriteFrame objects created by the owning
                            // sprite's conversion.
                            GMSpriteFrame realFrame = CheckAndFindReference(guid.Value.FrameId, _project, false) as GMSpriteFrame;
                            channel.Add(guid.Key, new SpriteFrameKeyframe(realFrame));
                        }
                        res.keyframes.Add(keyframe.Key, channel, keyframe.Stretch, keyframe.Length);
                    }
                    return res;
                }
            #endregion
            #region Default

                default:
            {
                // Unhandled model types become a DummyResource named after the model, or after a
                // new random GUID when there is no resource model, tagged with the model name and
                // logged; nothing is pushed onto InProgress for it.
                DummyResource res = new DummyResource();
                if (null != resModel)
                    res.name = resModel.resourceName();
                else
                    res.name = Guid.NewGuid().ToString();
                if (null != resModel)
                    res.AddTag(resModel.modelName);

                StudioConsole.WriteLine("Dummy Resource for " + res.name + " of type " + (null != resModel ? resModel.modelName : "Unknown"));

                return res;
            }
            #endregion
            }
        }

        static void ConvertDnDApplyTos(string _funcName, string _srcFile, string _destPath)
        {
            // The file is read synchronously through wait(); read errors are ignored, leaving
            // srcFile as initialised.
            string srcFile = string.Empty;
            SolbeTec.FileAPI.FileSystem.ReadText(_srcFile, delegate (object _result, object _userData) { srcFile = _result as string; },
                                                             delegate (Core.CoreOS.FileAPI.FileError _result, string _message, object _userData) { /* Do nothing */ }
                                                  ).wait();

            // Scan for the apply to attributes 
            GMLInfo ret = TextEditor.GMLParserFactory.New().Parse(srcFile, _srcFile, _funcName);

            // Maps each apply-to GUID string found in the file to the name of its converted
            // resource; values "self" and "other", and text that does not parse as a GUID, are
            // left alone.
            Dictionary<string, string> toReplace = new Dictionary<string, string>();
            foreach (var docEntry in ret.m_docEntries)
            {
                if (docEntry.Type == GMLLexer.EDocTypes.DnDApplyTo)
                {
                    Guid realId = Guid.Empty;

                    if (docEntry.Value != "other" && docEntry.Value != "self")
                    {
                        try { realId = new Guid(docEntry.Value); }
                        catch (Exception) { }
                    }

                    if (Guid.Empty != realId)
                    {
                        // Resolving with addToProject true may convert and add the target on the
                        // spot; if nothing resolves the name is null.
                        string newVal = CheckAndFindReference(realId, mProject, true)?.name;
                        string existingValue = null;
                        // A GUID seen twice keeps its first mapping; a differing second name is
                        // only logged.
                        if(toReplace.TryGetValue(docEntry.Value, out existingValue))
                        {
                            if(existingValue != newVal)
                            {
                                StudioConsole.WriteLine("DnDApplyTo: found a resource with two different names. GUID: " + docEntry.Value
                                                                    + ", Existing: " + existingValue
                                                                    + ", Expected: " + newVal);
                            }
                        }
                        else
                        {
                            toReplace.Add(docEntry.Value, newVal);
                        }
                    }
                }
            }

            foreach(var keyVal in toReplace)
            {
                // Replacement is textual over the whole file, so every occurrence of the GUID
                // string is swapped for the name, not only the one in the attribute; a null name
                // removes the GUID text, since string.Replace treats a null replacement as empty.
                srcFile = srcFile.Replace(keyVal.Key, keyVal.Value);
            }

            // The destination directory is created first, and the file is written in Create mode.
            SolbeTec.FileAPI.FileSystem.CreateDirectory(System.IO.Path.GetDirectoryName(_destPath), null, null).wait();
            SolbeTec.FileAPI.FileSystem.WriteText(_destPath, srcFile, SolbeTec.FileAPI.eFileMode.Create).wait();
        }

        /// <summary>
        /// Phases of ConvertScript's line copier, always taken in this order: leading doc comments,
        /// the generated function header, then the body.
        /// </summary>
        enum eCopyState
        {
            JSDocComments = 0,
            InsertFunctionProlog,
            Body,
            InsertFunctionEpilog
        }
        static void ConvertScript(string _funcName, string _srcName, string _destName)
        {
            string srcFile = string.Empty;
            SolbeTec.FileAPI.FileSystem.ReadText(_srcName, delegate (object _result, object _userData) { srcFile = _result as string; },
                                                             delegate (Core.CoreOS.FileAPI.FileError _result, string _message, object _userData) { /* Do nothing */ }
                                                  ).wait();

            // "\r\n" is listed before the single characters so a Windows line break counts as one
            // break and produces no extra empty line.
            string[] lines = srcFile.Split(new string[] { "\r\n", "\n\r", "\r", "\n" }, StringSplitOptions.None);

            GMLInfo ret = TextEditor.GMLParserFactory.New().Parse(srcFile, _srcName, _funcName);
            bool hasDoc = false;
            int numOldArgs = 0;
            List<int> dndParents = new List<int>();
            bool hasDndParent = false;
            int lastDndHash = -1;
            // Scans the parsed DnD attributes to find actions that have no DnDParent entry; the
            // line of each such action's DnDHash is collected so a parent reference to the new
            // wrapping function can be inserted there.
            foreach (var docEntry in ret.m_docEntries)
            {
                switch (docEntry.Type)
                {
                    case GMLLexer.EDocTypes.DnDAction:
                        numOldArgs++;
                        if (lastDndHash != -1 && hasDndParent == false)
                            dndParents.Add(lastDndHash);
                        hasDndParent = false;
                        break;
                    case GMLLexer.EDocTypes.DnDParent:
                        hasDndParent = true;
                        break;
                    case GMLLexer.EDocTypes.DnDHash:
                        lastDndHash = docEntry.RI.start.m_line; // We want the line of the hash
                        break;
                    case GMLLexer.EDocTypes.DnDBreakpoint:
                    case GMLLexer.EDocTypes.DnDDisabled:
                    case GMLLexer.EDocTypes.DnDGroup:
                    case GMLLexer.EDocTypes.DnDArgument:
                    case GMLLexer.EDocTypes.DnDSaveInfo:
                    case GMLLexer.EDocTypes.DnDApplyTo:
                    case GMLLexer.EDocTypes.DnDVersion:
                    case GMLLexer.EDocTypes.DnDInput:
                    case GMLLexer.EDocTypes.DnDComment:
                    case GMLLexer.EDocTypes.DnDMaxEntry:
                        // Any of these attribute types marks the script as DnD-authored, which
                        // decides whether the DnD function header is written.
                        hasDoc = true;
                        break;

                }
            }

            // Always add the last one if not done already
            if (lastDndHash != -1 && hasDndParent == false)
                dndParents.Add(lastDndHash);

            // A random 8-digit hex hash identifies the new wrapping function action, and each
            // parent-less action gets it as its DnDParent; a Next() result of 305419896 prints as
            // 12345678.
            Random hashGenerator = new Random();
            string hashString = string.Format("{0:X8}", hashGenerator.Next());

            bool wrapped = false;

            #region  State Machine 
            // Single-pass copier: leading doc comments are copied untouched, then the function
            // header is emitted once, then every remaining line is copied as body.
            eCopyState state = eCopyState.JSDocComments;
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            for (int i = 0; i < lines.Length; ++i)
            {
                string line = lines[i].TrimStart();

                switch (state)
                {
                    case eCopyState.JSDocComments:
                        // Only "///" lines that carry no @DnD attribute count as leading doc
                        // comments; the first other line moves on to the header and falls through
                        // so that line is still written as body.
                        if (line.StartsWith("///") == true && line.Contains("@DnD") == false)
                        {
                            builder.AppendLine(lines[i]);
                            continue;
                        }
                        // We must have written the last of the JSDoc comments
                        
                        state = eCopyState.InsertFunctionProlog;
                        goto case eCopyState.InsertFunctionProlog; // Intentional Fall through
                    case eCopyState.InsertFunctionProlog:
                        // The number of arguments the old script used sets both the argument
                        // attributes and the parameter list.
                        int nArg = ret.GetOldNumArgumentsForScript();
                        if (hasDoc == true)
                        {
                            builder.AppendFormat("///@DnDAction : EvdaRen Games.Common.Function");
                            builder.AppendLine();
                            builder.AppendFormat("///@DnDVersion : 1");
                            builder.AppendLine();
                            builder.AppendFormat("///@DnDHash : {0}", hashString);
                            builder.AppendLine();
                            builder.AppendFormat("///@DnDInput : {0}", nArg);
                            builder.AppendLine();
                            builder.AppendFormat("///@DnDArgument : \"funcName\" \"{0}\"", _funcName);
                            builder.AppendLine();

                            for (int arg = 0; arg < nArg; arg++)
                            {
                                // Argument attributes are named arg, arg_1, arg_2 and so on, and
                                // their values are argument0, argument1 and so on.
                                builder.AppendFormat("///@DnDArgument : \"arg{0}\" \"argument{1}\"", arg == 0 ? "" : string.Format("_{0}", arg), arg);
                                builder.AppendLine();
                            }
                        }

                        // For a script scr_move with two old arguments, the header is "function
                        // scr_move(argument0, argument1) {"; wrapped records that a closing brace
                        // is owed.
                        builder.AppendFormat("function {0}(", _funcName);
                        wrapped = true;
                        for (int arg = 0; arg < nArg; arg++)
                        {
                            if (0 != arg)
                                builder.Append(", ");
                            builder.AppendFormat("argument{0}", arg);
                        }

                        builder.AppendLine(") {");

                        state = eCopyState.Body;
                        goto case eCopyState.Body; // Intentional Fall through
                    case eCopyState.Body:
                        // All lines but empty ones and # directives are prepended with \t because all function bodies are indented
                        if (line.StartsWith("#") == false && !string.IsNullOrEmpty(line))
                        {
                            builder.Append("\t");
                        }
                        builder.AppendLine(lines[i]);
                        // After a hash line of a parent-less action, a DnDParent line pointing at
                        // the new function's hash is inserted, indented with a tab plus the
                        // original line's text before the "///" minus its last character.
                        if (dndParents.Contains(i + 1)) // collections are 0 based, lines in the GML file are 1 based
                        {
                            builder.Append("\t");

                            int comIndex = lines[i].IndexOf("///");
                            if (comIndex > 0)
                                builder.Append(lines[i].Substring(0, comIndex - 1));
                            
                            builder.AppendFormat("/// @DnDParent : {0}", hashString);
                            builder.AppendLine();
                        }
                        break;
                }
            }

            builder.AppendLine();


            int commentIndex = ret.m_comments.Count;
            // Sometimes, the timestamps are in a file at the lowest point, indicating the last compiled time
            if(commentIndex > 0 && ret.m_comments[commentIndex - 1].end_index > srcFile.Length)
            {
                GMLLexer.RangeInfo commentData = ret.m_comments[commentIndex - 1];
                if (srcFile[commentData.start_index] == '/' && srcFile[commentData.start_index + 1] == '*')
                {
                    builder.AppendFormat("/* end {0} */", _funcName);
                }
            }

            // The closing brace is written only when the header was; a file made only of leading
            // doc comment lines is copied without a function wrapper.
            if(wrapped)
            {
                builder.AppendLine();
                builder.AppendLine("}");
            }

            #endregion

            SolbeTec.FileAPI.FileSystem.CreateDirectory(System.IO.Path.GetDirectoryName(_destName), null, null).wait();
            SolbeTec.FileAPI.FileSystem.WriteText(_destName, builder.ToString(), SolbeTec.FileAPI.eFileMode.Create).wait();
        }

        static ResourceBase ConvertOptions(GMOptionsBase_Model _model, GMResourceInfo_Model _info)
        {
            ResourceBase swappedOptions = null;
            // The old model name selects the new options type; an unknown name reaches
            // NorraVio.BreakDebugger and returns null without pushing onto InProgress, so Update
            // records no link for it.
            switch (_model.modelName)
            {
                case "GMAmazonFireOptions":
                    swappedOptions = new GMAmazonFireOptions();
                    break;
                case "GMAndroidOptions":
                    swappedOptions = new GMAndroidOptions();
                    break;
                case "GMHtml5Options":
                    swappedOptions = new GMHtml5Options();
                    break;
                case "GMiOSOptions":
                    swappedOptions = new GMiOSOptions();
                    break;
                case "GMLinuxOptions":
                    swappedOptions = new GMLinuxOptions();
                    break;
                case "GMMacOptions":
                    swappedOptions = new GMMacOptions();
                    break;
                case "GMMainOptions":
                    swappedOptions = new GMMainOptions();
                    break;
                case "GMPS4Options":
                    swappedOptions = new GMPS4Options();
                    break;
                case "GMPS5Options":
                    swappedOptions = new GMPS5Options();
                    break;
                case "GMSwitchOptions":
                    swappedOptions = new GMSwitchOptions();
                    break;
                case "GMtvOSOptions":
                    swappedOptions = new GMtvOSOptions();
                    break;
                case "GMWindowsOptions":
                    swappedOptions = new GMWindowsOptions();
                    break;
                case "GMXboxSeriesXSOptions":
                    swappedOptions = new GMXboxSeriesXSOptions();
                    break;
                case "GMWasmOptions":
                    swappedOptions = new GMWasmOptions();
                    break;
                case "GMOperaGXOptions":
                    swappedOptions = new GMOperaGXOptions();
                    break;
                default:
                    NorraVio.BreakDebugger("Unknown options type: " + _model.modelName);
                    return null;
            }
            // Pushed before the main options resolve audio and texture groups, so the AddLink call
            // that follows in Update pops this entry.
            InProgress.Push(new Guid2Resource(_model.id, swappedOptions));

            // Copy the properties using reflection, inferring the target properties are named identically to the source properties
            System.Reflection.PropertyInfo[] srcProperties = _model.GetType().GetProperties(
                                                                                            System.Reflection.BindingFlags.Public
                                                                                          | System.Reflection.BindingFlags.Instance
                                                                                          | System.Reflection.BindingFlags.DeclaredOnly);
            System.Reflection.PropertyInfo[] destProperties = swappedOptions.GetType().GetProperties( System.Reflection.BindingFlags.Public
                                                              | System.Reflection.BindingFlags.Instance
                                                              | System.Reflection.BindingFlags.DeclaredOnly);
            // Properties are matched by name, and only those declared directly on each type are
            // considered; BuildVersion values are stored as strings and Colour values as their raw
            // value, while anything else is passed to the setter unchanged, so a type the setter
            // cannot take makes Invoke throw into Update's catch.
            foreach (var srcPropInfo in srcProperties)
            {
                System.Reflection.MethodInfo srcGetMethod = srcPropInfo.GetMethod;
                foreach (var destPropInfo in destProperties)
                {
                    if(destPropInfo.Name == srcPropInfo.Name)
                    {
                        System.Reflection.MethodInfo destSetMethod = destPropInfo.SetMethod;
                        var srcVal = srcGetMethod.Invoke(_model, null);
                        if (srcVal is BuildVersion)
                            destSetMethod.Invoke(swappedOptions, new object[] { (srcVal as BuildVersion).ToString() });
                        else if (srcVal is Colour)
                            destSetMethod.Invoke(swappedOptions, new object[] { (srcVal as Colour).Value });
                        else
                            destSetMethod.Invoke(swappedOptions, new object[] { srcVal });
                        break;
                    }
                }
            }

            swappedOptions.name = _model.name;

            // The options folder name comes from the model name with every "GM" and "Options"
            // removed and lower-cased: GMAndroidOptions gives android and GMOperaGXOptions gives
            // operagx.
            string path = _model.modelName.Replace("GM", "");
            path = path.Replace("Options", "");
            path = path.ToLower();
            string dstPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(mProject)), "options", path);
            string srcPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ResourceManager.GetFullProjectPath(ResourceManager.ProjectController)), "options", path);
            // The options/<name> folder of the old project is copied beside the new project file
            // only when it exists.
            if(FileIO.CheckFolderExists(srcPath))
            {
                SourceControlAction action = new SourceControlAction("ProjectConversion::Copy " + _model.name + " Options", null);
                action.CopyDirectory(srcPath, dstPath);
                action.End();
            }

            // extra based on model
            GMMainOptions_Model casted = _model as GMMainOptions_Model;
            if (casted != null)
            {
                // adding audio groups is fine here, they are defined already as 
                // being part of the project anyway
                foreach (var audGroup in casted.audio_options.audioGroups)
                {
                    // Audio groups are resolved without adding them and then added here, and their
                    // config overrides are applied only when the add succeeds.
                    ResourceBase audioRes = CheckAndFindReference(audGroup.id, mProject, false);
                    if (ProjectManager.AddResourceToProject(mProject, audioRes))
                    {
                        SetupResourceConfigs(audioRes, audGroup.id, GetPropertyRemaps(audioRes.GetType()));
                    }
                }

                foreach (var texGroup in casted.graphics_options.textureGroups)
                {
                    // Texture groups are resolved with addToProject true; configs are set up again
                    // here only when the second AddResourceToProject call reports success.
                    ResourceBase textureRes = CheckAndFindReference(texGroup.id, mProject, true);
                    if (ProjectManager.AddResourceToProject(mProject, textureRes))
                    {
                        SetupResourceConfigs(textureRes, texGroup.id, GetPropertyRemaps(textureRes.GetType()));
                    }
                }
            }
            return swappedOptions;
        }

        static ResourceBase ParentResource(Guid _child, ResourceBase _parent, GMProject _project, string _withTag = null)
        {
            // Places one old tree node and, for folders, its whole subtree under _parent, and
            // returns the converted resource or null.
            ModelBase model = ResourceManager.RetrieveResource(_child);
            GMFolder_Model folder = model as GMFolder_Model;
            if (null == model)
            {
                StudioConsole.WriteLine("ResourceConversion.ParentResource: child with id '" + _child.ToString() + "' on parent folder with name: '"+_parent.name+"' has no model");
                return null;
            }

            // Folders never appear in OrderedResources, so this lookup is where folder resources
            // are first converted and added to the project; other ids usually resolve to resources
            // converted during the Resources pass.
            ResourceBase found = CheckAndFindReference(_child, _project);

            if (null != found)
            {
                // Options and included files are left out of the folder tree.
                if (typeof(GMOptionsBase).IsAssignableFrom(found.GetType()) || found.GetType() == typeof(GMIncludedFile))
                    return null;
                GMRoom_Controller room = model.controller as GMRoom_Controller;
                found.parent = _parent;
                if (null != _withTag)
                    found.AddTag(_withTag);
                // Indices follow depth-first visit order: the first placed resource gets 0, the
                // next 1, and so on; a resource placed twice keeps the later index.
                ResourceOrderMap[found] = ResourceOrderMap.Count();
                if(null != folder)
                {
                    // A localised folder name is used when its key exists in the language tables;
                    // otherwise the old folderName with '/' replaced by '_', so "Sprites/UI"
                    // becomes "Sprites_UI".
                    string wantedName = null;
                    if (!string.IsNullOrEmpty(folder.localisedFolderName) && Language.HasString(folder.localisedFolderName))
                    {
                        wantedName = Language.GetString(folder.localisedFolderName);
                    }
                    else
                    {
                        wantedName = folder.folderName.Replace('/', '_');
                    }
                    found.name = wantedName;
                    foreach (var child in folder.children)
                    {
                        // Children are placed under the converted folder and inherit the same tag.
                        ParentResource(child, found, _project, _withTag);
                    }
                }

                if (null != room)
                {
                    // The room's companion "-room" folder is placed beside the room under the same
                    // parent and renamed to the room's name.
                    GMFolder_Controller roomAssets = ResourceManager.RetrieveResourceByName(room.id.ToString() + "-room") as GMFolder_Controller;
                    if(null != roomAssets)
                    {
                        ResourceBase instanceParent = ParentResource(roomAssets.id, _parent, _project, _withTag);
                        instanceParent.name = room.name;
                    }
                }


            }
            else
            {
                // The folder kinds that ConvertResource drops are expected to have no resource;
                // anything else that cannot be found reaches NorraVio.BreakDebugger.
                if (folder != null)
                {
                    if ("GMNineSlice" == folder.filterType || "GMAudioEmitter" == folder.filterType || "GMParticleSystem" == folder.filterType ||
                        "GMAnimCurve" == folder.filterType || "GMIncludedFile" == folder.filterType)
                    {
                        return null;
                    }
                }
                NorraVio.BreakDebugger("Cannot find " + model.modelName);
            }
            return found;
        }

        static ResourceBase CheckAndFindReference(Guid _id, GMProject _project, bool _addToProject = true)
        {
            // An empty GUID means "no reference" and resolves to null without any lookup.
            if (Guid.Empty == _id)
                return null;
            // ToList copies the stack top-first, and the whole stack is searched; a reference
            // chain such as object, then event, back to the same object returns the object still
            // under construction.
            Guid2Resource found = InProgress.ToList().Find((Guid2Resource x) => { return x.guid == _id; });
            if (null != found)
                return found.res;

            ResourceBase res = null;
            // A link whose stored value is null is ignored and falls through to a fresh lookup.
            if (ResourceLinks.TryGetValue(_id, out res) && null != res)
                return res;
            else
            {
                ModelBase origin = IDE.ms_ModelManager.FindObject<ModelBase>(_id);
                GMBaseGroup_Model group = origin as GMBaseGroup_Model;

                // Texture and audio groups are matched by name against groups already on the
                // project, so an existing group of that name is reused instead of converting a
                // second copy.
                if (null != group)
                {
                    if (group is GMTextureGroup_Model)
                        res = _project.TextureGroups.Find(x => x.name == group.groupName);
                    else if (group is GMAudioGroup_Model)
                        res = _project.AudioGroups.Find(x => x.name == group.groupName);
                }

                if (null != res)
                    return res;

                // Conversion pushes the new resource onto InProgress; the AddLink call below pops
                // it after the add and config steps.
                ResourceBase swapIn = ConvertResource(_id, _project);
                if (null == swapIn)
                {
                    // When a group cannot be converted, the project's first texture or audio group
                    // stands in; other kinds resolve to null.
                    if (null != group)
                    {
                        if (group is GMTextureGroup_Model)
                            return _project.TextureGroups.FirstOrDefault();
                        else if (group is GMAudioGroup_Model)
                            return _project.AudioGroups.FirstOrDefault();
                    }

                    return null;
                }
                // Owned sub-resources such as layers, frames, events and tracks are requested with
                // addToProject false, because they are reached through their owner's lists and
                // parented via ParentLinks; top-level references are added here and get their
                // config overrides.
                if(_addToProject)
                {
                    if (!ProjectManager.AddResourceToProject(_project, swapIn))
                    {
                        NorraVio.BreakDebugger("Already have this resource on the project?");
                    }
                    else
                    {
                        SetupResourceConfigs(swapIn, _id, GetPropertyRemaps(swapIn.GetType()));
                    }
                }
                AddLink(swapIn, _id);

                return swapIn;
            }
        }

        static GMBaseTrack FillBaseTrack(GMBaseTrack _track, GMBaseTrack_Model _model, GMProject _project)
        {
            // Copies the fields shared by every track type, then converts sub-tracks and events
            // without adding them to the project and parents each to this track.
            _track.name = _model.name;
            _track.builtinName = (eBuiltinTrack)_model.builtinName;
            _track.traits = (eTrackTraits)_model.traits;
            _track.interpolation = (eInterpolationMode)_model.interpolation;

            // Sub-track and event lists are replaced only when the model has them; otherwise
            // whatever the new track was constructed with is kept.
            if (null != _model.tracks)
            {
                _track.tracks = new ResourceList<GMBaseTrack>();
                foreach (var track in _model.tracks)
                {
                    GMBaseTrack realTrack = CheckAndFindReference(track.id, _project, false) as GMBaseTrack;
                    ParentLinks.Add(realTrack, _track);
                    _track.tracks.Add(realTrack);
                }
            }

            if (null != _model.events)
            {
                _track.events = new ResourceList<GMEvent>();
                foreach (var evt in _model.events)
                {
                    GMEvent realEvent = CheckAndFindReference(evt.id, _project, false) as GMEvent;
                    ParentLinks.Add(realEvent, _track);
                    _track.events.Add(realEvent);
                }
            }

            // Modifiers always start empty; none are carried over from the model.
            _track.modifiers = new ResourceDictionary<Type, IModifier>();
            return _track;
        }

        static void CreateConfigs(GMProject _project, GMProject_Model _oldProject)
        {
            // Each entry is a ';'-separated chain from the root to one config, for example
            // "Root;Release;Mobile", where the last item is the config to create and the one
            // before it is its parent; single-item entries (the root) are skipped.
            foreach (var configPair in _oldProject.configs)
            {
                string[] configList = configPair.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);
                if (2 <= configList.Length)
                {
                    string key = configList[configList.Length - 1];
                    string value = configList[configList.Length - 2];
                    //check if value is the root config
                    if (value == _oldProject.configs[0])
                        value = "Default";

                    // When the parent does not exist yet, walks back to the nearest ancestor that
                    // does (index 0 counts as Default) and creates each missing config down the
                    // chain. For "Root;A;B;C" on a project with only Default, A is created under
                    // Default, then B under A, and finally C under B.
                    while (false == _project.HasConfig(value))
                    {
                        for (int i = configList.Length - 3; i >= 0; i--)
                        {
                            string temp = configList[i];
                            if (i == 0)
                                temp = "Default";
                            if (_project.HasConfig(temp))
                            {
                                while(temp != value)
                                {
                                    temp = configList[++i];
                                    _project.CreateConfig(temp, i == 1 ? "Default" : configList[i-1]);
                                }
                                value = temp;
                                break;
                            }
                        }
                    }

                    _project.CreateConfig(key, value);
                }
            }
        }

        static void SetupResourceConfigs(ResourceBase _res, Guid _id, Dictionary<string, string> _remaps)
        {
            // Applies the model's per-config property overrides to the new resource; a model that
            // no longer exists leaves the resource untouched.
            ModelBase mBase = IDE.ms_ModelManager.FindObject<ModelBase>(_id);
            if (null == mBase)
                return;

            foreach (var configKVP in mBase.ConfigDeltas)
            {
                if ("inherited" == configKVP.Key)
                    continue; // We want to skip the base class root category
                // Switching the project's active config makes the property writes below land in
                // that config rather than in Default.
                mProject.SetConfig(configKVP.Key);
                foreach (var changed in configKVP.Value.AsDictionary())
                {
                    string remappedName = changed.Key;
                    // Old property names are translated through the remap table, so a GMSound
                    // delta on audioGroupGuid sets audioGroupId; names with no matching property
                    // on the new type are skipped.
                    if (_remaps?.ContainsKey(changed.Key) == true)
                    {
                        remappedName = _remaps[changed.Key];
                    }

                    System.Reflection.PropertyInfo info = _res.GetType().GetProperty(remappedName);
                    if (null != info)
                    {
                        // GUID values are resolved to converted resources, adding them to the
                        // project if needed; BuildVersion values become strings and Colour values
                        // become their raw value.
                        if (changed.Value is BuildVersion)
                            info.SetValue(_res, changed.Value.ToString());
                        else if (changed.Value is Guid)
                            info.SetValue(_res, CheckAndFindReference((Guid)changed.Value, mProject));
                        else if (changed.Value is Colour)
                            info.SetValue(_res, (changed.Value as Colour).Value);
                        else
                            info.SetValue(_res, changed.Value);
                    }
                }
            }
            // Default is selected again so that later edits to the project go to the base config.
            mProject.SetConfig("Default");
        }

        private static List<GMImageLayer> GetFlatLayerListModel(GMSprite _res)
        {
            GMSprite spr = _res;
            List<GMImageLayer> ret = new List<GMImageLayer>();

            // Always returns a list, empty when the sprite has no layers.
            if (spr.layers == null || !spr.layers.Any())
            {
                return ret;
            }

            // Folder layers are replaced by their flattened contents and never appear themselves,
            // so layers [L1, F{L2, F2{L3}}] give [L1, L2, L3].
            foreach (var layer in spr.layers)
            {
                GMImageFolderLayer folderLayer = layer as GMImageFolderLayer;

                //GMImageLayer as a folder
                if (folderLayer != null)
                {
                    List<GMImageLayer> tempLayers = GetLayersRecursive(folderLayer);

                    if (null != tempLayers)
                    {
                        ret.AddRange(tempLayers);
                    }
                }
                else
                {
                    ret.Add(layer);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the flattened list of all non-folder layers within the given folder layer,
        /// or null if the folder has no layers
        /// </summary>
        /// <param name="_res"></param>
        /// <returns></returns>
        private static List<GMImageLayer> GetLayersRecursive(GMImageFolderLayer _res)
        {
            GMImageFolderLayer folder = _res;

            if (folder.layers == null || !folder.layers.Any())
                return null;

            List<GMImageLayer> ret = new List<GMImageLayer>();

            foreach (var layer in folder.layers)
            {
                GMImageFolderLayer folderLayer = layer as GMImageFolderLayer;

                //GMImageLayer as a folder
                if (folderLayer != null)
                {
                    // A nested folder with no layers returns null and contributes nothing.
                    List<GMImageLayer> tempLayers = GetLayersRecursive(folderLayer);

                    if (null != tempLayers)
                    {
                        foreach (var l in tempLayers)
                        {
                            ret.Add(l);
                        }
                    }
                }
                else
                {
                    ret.Add(layer);
                }
            }
            return ret;
        }
        static void UpdateSpriteOrigin(GMSprite _res)
        {
            GMSprite sprite = _res;
            GMSequence seq = sprite.sequence;

            // A sprite without a sequence keeps its current origin.
            if (null == seq)
                return;

            int spriteOriginX = seq.xorigin;
            int spriteOriginY = seq.yorigin;

            int spriteWidth = sprite.width;
            int spriteHeight = sprite.height;

            // Halves use integer division, so for width 33 the centre is 16: an origin x of 16
            // counts as centred, while 17 falls through to Custom.
            int spriteHalfWidth = sprite.width / 2;
            int spriteHalfHeight = sprite.height / 2;

            eOrigin originEnum;

            // The sequence origin is compared with the nine anchor points of the sprite's box,
            // checked top row first; a 0 by 0 sprite with origin 0,0 matches TopLeft first, and
            // anything else becomes Custom.
            if (spriteOriginX == 0 && spriteOriginY == 0)
                originEnum = eOrigin.TopLeft;
            else if (spriteOriginX == spriteHalfWidth && spriteOriginY == 0)
                originEnum = eOrigin.TopCentre;
            else if (spriteOriginX == spriteWidth && spriteOriginY == 0)
                originEnum = eOrigin.TopRight;
            else if (spriteOriginX == 0 && spriteOriginY == spriteHalfHeight)
                originEnum = eOrigin.MiddleLeft;
            else if (spriteOriginX == spriteHalfWidth && spriteOriginY == spriteHalfHeight)
                originEnum = eOrigin.MiddleCentre;
            else if (spriteOriginX == spriteWidth && spriteOriginY == spriteHalfHeight)
                originEnum = eOrigin.MiddleRight;
            else if (spriteOriginX == 0 && spriteOriginY == spriteHeight)
                originEnum = eOrigin.BottomLeft;
            else if (spriteOriginX == spriteHalfWidth && spriteOriginY == spriteHeight)
                originEnum = eOrigin.BottomCentre;
            else if (spriteOriginX == spriteWidth && spriteOriginY == spriteHeight)
                originEnum = eOrigin.BottomRight;
            else
                originEnum = eOrigin.Custom;

            // The origin is written only when it actually differs.
            if (sprite.origin != originEnum)
                sprite.origin = originEnum;
        }

        /// <summary>
        /// Phases of Update in the order they run; End stops the loop.
        /// </summary>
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

        /// <summary>
        /// Shared copy action for the conversion; it is created fresh at the start of each
        /// Resources pass and stays null until the first conversion reaches that pass.
        /// </summary>
        static SourceControlAction globalAction = null;
    }
}
