/*
 * Converts the project currently loaded through IDE.ms_ModelManager and ResourceManager into a new
 * GMProject saved at a given path, and copies each resource's files into the new layout. Begin
 * builds a resource order and the empty project, then Update runs a fixed sequence of stages:
 * convert resources, name root folders, apply parent links, post-deserialise and save.
 * ConvertResource builds one new resource per old model id and recurses through
 * CheckAndFindReference. The static InProgress stack hands back half-built resources when
 * references loop, and ResourceLinks hands back finished ones. All state is static, so one
 * conversion runs at a time and the shared collections are emptied after each run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SolbeTec.Core;
using SolbeTec.MVC;
using SolbeTec.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using SolbeTec.MVCFormat;
using SolbeTec.GMLParserLibrary;


namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// Has no instance state; every collection below is shared across calls. Update empties most of
    /// them at the end of a run through ClearLinks and OrderedResources.Clear. ResourceOrderMap and
    /// SWFAndSpineSprites are emptied inside the PostDeserialise stage instead.
    /// </summary>
    public static class ProjectConversion
    {
        /// <summary>
        /// Update invokes it at most once per run: with the new project and true after the Saving
        /// stage, or with null and false when a stage threw.
        /// </summary>
        public delegate void ConversionCallback(GMProject _project, bool _wasSuccessful);

        #region Support Structs

        /// <summary>
        /// One InProgress entry pairs the old model id with the new resource being built for it. A
        /// lookup by id during recursion can then return the unfinished object instead of
        /// converting the same model a second time.
        /// </summary>
        private class Guid2Resource
        {
            public Guid2Resource(Guid _guid, ResourceBase _res)
            {
                guid = _guid;
                res = _res;
            }

            public ResourceBase     res;
            public Guid             guid;
        }

        /// <summary>
        /// Update walks these stages in declared order, one stage per pass of its loop, and End
        /// stops the loop. Begin resets CurrentState to Begin, so each run starts from the first
        /// stage even if the last run threw midway.
        /// </summary>
        private enum State
        {
            Begin,
            Resources,
            FixFolders,
            FixParents,
            PostDeserialise,
            Saving,
            End
        }

        #endregion

        #region Members

        /// <summary>
        /// Keeps a second run from starting while one is in progress. Begin sets it, and Update
        /// clears it before returning on both the success path and the exception path.
        /// </summary>
        public static bool                                                                  isConverting { get; private set; } = false;
        /// <summary>
        /// Only the Saving stage sets this to true, and the catch block in Update sets it to false.
        /// After the loop, Update reads it to choose which arguments the callback receives.
        /// </summary>
        private static bool                                                                 mIsSuccess = false;

        /// <summary>
        /// When true, the Resources stage skips converting the old project's options. Begin instead
        /// stores one default-constructed instance of each GMOptionsBase subclass on the new
        /// project.
        /// </summary>
        private static bool                                                                 mIsPackageConversion = false;
        /// <summary>
        /// The project being built in this run. ConvertDnDApplyTos, ConvertOptions and
        /// SetupResourceConfigs read it directly, while the ConvertResource branches take it as a
        /// parameter.
        /// </summary>
        private static GMProject                                                            mProject;
        /// <summary>
        /// Tracks which Update stage runs next. It is left at the failing stage after an exception
        /// until Begin resets it.
        /// </summary>
        private static State                                                                CurrentState = State.Begin;
        /// <summary>
        /// Maps each old model id to its finished new resource. AddLink fills it, and the Object
        /// branch also writes property entries directly. ConvertResource returns null for any id
        /// already present, so each model is converted at most once per run.
        /// </summary>
        private static Dictionary<Guid, ResourceBase>                                       ResourceLinks = new Dictionary<Guid, ResourceBase>();
        /// <summary>
        /// Holds child-to-parent pairs gathered during conversion and applied in FixParents, once
        /// every resource exists. Dictionary.Add throws on a repeated key, so each child can be
        /// recorded under one parent only, and a null child also makes Add throw.
        /// </summary>
        private static Dictionary<ResourceBase, ResourceBase>                               ParentLinks = new Dictionary<ResourceBase, ResourceBase>();
        /// <summary>
        /// Events whose collisionObjectId is set in FixParents from the event's own parent, after
        /// the ParentLinks loop has assigned that parent.
        /// </summary>
        private static List<ResourceBase>                                                   SelfCollisionEvents = new List<ResourceBase>();
        /// <summary>
        /// Holds resources that ConvertResource has pushed and AddLink has not yet popped. Nested
        /// conversions push and pop above their caller, so the entries lie in nesting order with
        /// the innermost resource under construction on top.
        /// </summary>
        private static Stack<Guid2Resource>                                                 InProgress = new Stack<Guid2Resource>();
        /// <summary>
        /// Old ids in the order the Resources stage converts them. FlattenResources fills it, and
        /// it can hold duplicates, which Distinct removes before use. Update empties it as its last
        /// step.
        /// </summary>
        private static List<Guid>                                                           OrderedResources = new List<Guid>();
        /// <summary>
        /// Position of each resource in the tree walk that ParentResource performs during
        /// FixFolders. ResourceOrderSort reads it, and PostDeserialise empties it once
        /// BuildResourceOrder has used it.
        /// </summary>
        private static Dictionary<ResourceBase, int>                                        ResourceOrderMap = new Dictionary<ResourceBase, int>();
        /// <summary>
        /// SWF and Spine sprites whose origin is computed in the PostDeserialise stage rather than
        /// when the sprite is converted.
        /// </summary>
        private static List<GMSprite>                                                       SWFAndSpineSprites = new List<GMSprite>();
        /// <summary>
        /// Maps, per new resource type, a config-delta property name on the old model to the
        /// property name on the new resource. For example, a GMSound delta named audioGroupGuid is
        /// written to audioGroupId. Types without an entry use names unchanged.
        /// </summary>
        private static Dictionary<Type, Dictionary<string, string>>                         PropertyRemaps = new Dictionary<Type, Dictionary<string, string>>()
        {
            { typeof(GMSound),                   new Dictionary<string, string>() { { "audioGroupGuid", "audioGroupId" } }},
            { typeof(GMTextureGroup),            new Dictionary<string, string>() { { "scaled",         "isScaled"    } }},
        };
        /// <summary>
        /// Batches the file copies made by the individual ConvertResource branches. The Resources
        /// stage creates it before its main loop and ends it after the loop, so every branch that
        /// calls globalAction.CopyFile depends on it having been created first.
        /// </summary>
        private static SourceControlAction                                                  globalAction = null;

        #endregion

        #region Helpers

        /// <summary>
        /// Returns the remap table registered for exactly this Type, or a new empty dictionary, so
        /// callers never receive null. The lookup does not follow inheritance: a subclass of
        /// GMSound would get no remaps.
        /// </summary>
        private static Dictionary<string, string> GetPropertyRemaps(Type _type)
        {
            Dictionary<string, string> remaps;
            if (!PropertyRemaps.TryGetValue(_type, out remaps))
                remaps = new Dictionary<string, string>();
            return remaps;
        }

        /// <summary>
        /// Depth-first walk of the old resource tree that appends ids to OrderedResources. Folders
        /// are recursed into but never appended. A room is appended and then followed by the
        /// contents of its '&lt;roomId&gt;-room' folder. Anything else is appended where it is met.
        /// Example: a folder holding room R (whose room folder holds item L), then script S, yields
        /// R, L, S.
        /// </summary>
        private static void FlattenResources(Guid _id)
        {
            var model = IDE.ms_ModelManager.FindObject<ModelBase>(_id);
            // An id with no model is dropped together with everything below it.
            if (null == model)
                return;

            var folder = model.controller as GMFolder_Controller;
            var room = model.controller as GMRoom_Controller;

            if (null != folder)
            {
                foreach (var child in folder.children)
                    FlattenResources(child);
            }
            else if (null != room)
            {
                // A room's contents live in a separate folder located by name: the room's id as a
                // string followed by '-room'.
                var roomFolder = ResourceManager.RetrieveResourceByName(room.id.ToString() + "-room") as GMFolder_Controller;

                OrderedResources.Add(_id);

                if (null != roomFolder)
                    FlattenResources(roomFolder.id);
            }
            else
                OrderedResources.Add(_id);
        }

        #endregion

        #region Conversion Process

        /// <summary>
        /// Starts a conversion and runs it to completion synchronously through Update, so the
        /// callback has already fired by the time Begin returns. A call made while isConverting is
        /// set returns at once and never invokes the callback.
        /// </summary>
        public static void Begin(string _savePath, bool _openProject = true, bool _packageConversion = false, ConversionCallback _cb = null)
        {
            if (isConverting)
                return;
            isConverting = true;

            // Build the resource order.
            var defaultFolder = ResourceManager.GetRootFolderByViewName("Default");
            // Only the tree of the view named 'Default' seeds the order. If that view is missing
            // or yields no ids, every key of the project controller's resources dictionary is
            // used, in the order the dictionary enumerates them.
            if (null != defaultFolder)
                FlattenResources(defaultFolder.id);
            if (0 == OrderedResources.Count)
                OrderedResources = ResourceManager.ProjectController.resources.Keys.ToList();

            mProject                                   = new GMProject();
            // The project is named after the save file without its extension: a save path of
            // 'out/Demo.proj' gives the name 'Demo'.
            mProject.name                              = FileAPIPath.GetFileNameWithoutExtension(_savePath);
            // DnD projects default new scripts to DragAndDrop, and all others default to GML.
            mProject.defaultScriptType                 = ResourceManager.ProjectController.IsDnDProject ? eDefaultScriptType.DragAndDrop : eDefaultScriptType.GML;
            mProject.AddOptions(_savePath);

            // Process the project configs
            CreateConfigs(mProject, ResourceManager.ProjectModel);

            // If this is a package conversion, we first need to build a valid list of options to remap to.
            mIsPackageConversion = _packageConversion;
            // The existing comment refers to a list of remap targets: each options subclass
            // registered with SerialiseInfo gets one default instance, stored through
            // AddResourceToStorage rather than AddResourceToProject.
            if (mIsPackageConversion)
            {
                foreach (var meta in SerialiseInfo.MetaData().Where(_meta => _meta.type.IsSubclassOf(typeof(GMOptionsBase))))
                {
                    var res = EvdaRenActivator.CreateInstance(meta.type) as GMOptionsBase;
                    mProject.AddResourceToStorage(res, false);
                }
            }

            // Ensure the project tree is created with the correct paths, so files can be moved to the right place
            ProjectInfo.AddProjectPath(mProject, _savePath);

            // Reset explicitly because a run that threw leaves CurrentState at the stage where it
            // failed. ProjectInfo.Converting stays true until the PostDeserialise or Saving stage,
            // or the catch block, changes it.
            CurrentState = State.Begin;
            ProjectInfo.Converting = true;
            
            // Runs synchronously. By the time it returns, isConverting has been cleared and the
            // callback has been called.
            Update(_openProject, _cb);
        }

        /// <summary>
        /// Drives the stage loop until End, then cleans up and reports the result. An exception in
        /// any stage leaves the loop for the catch block, which marks the run as failed. The
        /// ClearLinks call, the callback and the final clean-up after the try block run on both
        /// paths.
        /// </summary>
        private static void Update(bool _openProject, ConversionCallback _cb)
        {
            try
            {
                // Each pass runs the stage in CurrentState, and that stage sets the next one. Only
                // the Saving stage moves to End.
                while (State.End != CurrentState)
                {
                    switch (CurrentState)
                    {
                        case State.Begin:
                        {
                            CurrentState = State.Resources;
                            break;
                        }

                        case State.Resources:
                        {
                            // Options are converted before any other resource because later
                            // branches read them from the project. For example, the sprite graphic
                            // branch reads GMMainOptions.option_game_speed.
                            if (!mIsPackageConversion)
                            {
                                // Options may have cross dependencies, so create them all before checking references
                                foreach (var controller in ResourceManager.RetrieveResourceListByType<GMOptionsBase_Controller>())
                                {
                                    // ConvertResource returns null for options that are already
                                    // linked or of an unknown type. Those are skipped with nothing
                                    // pushed onto InProgress.
                                    var resourceTarget = ConvertResource(controller.id, mProject);
                                    if (null == resourceTarget)
                                        continue;

                                    if (ProjectManager.AddResourceToProject(mProject, resourceTarget, null, false))
                                    {
                                        AddLink(resourceTarget, controller.id);
                                        // Config deltas are applied only once the add succeeds,
                                        // using the remap table for the new resource's exact type.
                                        SetupResourceConfigs(resourceTarget, controller.id, GetPropertyRemaps(resourceTarget.GetType()));
                                    }
                                }
                            }

                            // Distinct keeps the first occurrence of each id in sequence order. An
                            // id that FlattenResources reached twice is therefore converted at its
                            // earlier position.
                            var keys = OrderedResources.Distinct();

                            var resCount = keys.Count();

                            // One action collects every copy made by the branches below, and it is
                            // ended once after the loop.
                            globalAction = new SourceControlAction("ProjectConversion : CopyFiles");
                            // Grab every resource and convert
                            foreach (var key in keys)
                            {
                                // Ids already converted as a child of an earlier resource are in
                                // ResourceLinks, so they come back null and are skipped. Such
                                // children reach the project only if their parent's lookup passed
                                // _addToProject as true.
                                var resourceTarget = ConvertResource(key, mProject);

                                if (null == resourceTarget)
                                    continue;

                                // If AddResourceToProject reports failure, the resource is passed
                                // to RemoveResourceFromProject and is not linked.
                                if (ProjectManager.AddResourceToProject(mProject, resourceTarget, null, false))
                                {
                                    AddLink(resourceTarget, key);
                                    SetupResourceConfigs(resourceTarget, key, GetPropertyRemaps(resourceTarget.GetType()));
                                }
                                else
                                {
                                    ProjectManager.RemoveResourceFromProject(resourceTarget);
                                }
                            }

                            globalAction.End(true);  

                            CurrentState = State.FixFolders;
                            break;
                        }

                        // Gives the top-level folders under each 'root' folder localised names
                        // based on their filterType. The ParentResource call also walks the whole
                        // tree below each child, setting parents, folder names and order indexes
                        // for every resource reached.
                        case State.FixFolders:
                        {
                            // Now grab all the special case folders and rename them
                            var allFolders                                  = ResourceManager.RetrieveResourceListByType<GMFolder_Controller>();
                            // The GMFolder name validator is cleared for the duration of the
                            // renames and put back after the loop. Names taken from Language
                            // strings are therefore assigned without being checked by it.
                            var validateFunc                                = (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator;
                            (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = null;
                            foreach (var folder in allFolders)
                            {
                                // Only folders whose filterType is 'root' are handled. Their
                                // children are parented directly to the project object.
                                if ("root" == folder.filterType)
                                {
                                    // Root folders need fake names to parent and new translated name
                                    foreach (var child in folder.children)
                                    {
                                        var folderModel                     = ResourceManager.RetrieveResource(child) as GMFolder_Model;
                                        // ParentResource returns null for options, included files,
                                        // skipped folder types and ids without a model. Those
                                        // children get no localised name.
                                        var resTarget                       = ParentResource(child, mProject, mProject);
                                        if (null == resTarget)
                                            continue;

                                        // Maps the child folder's filterType to a language key.
                                        // Any filterType not listed keeps the name that
                                        // ParentResource already assigned.
                                        var langKey                         = "";
                                        switch (folderModel.filterType)
                                        {
                                            case "GMScript":
                                                langKey                     = "ResourceTree_Scripts";
                                                break;
                                            case "GMSound":
                                                langKey                     = "ResourceTree_Sounds";
                                                break;
                                            case "GMTileSet":
                                                langKey                     = "ResourceTree_Tilesets";
                                                break;
                                            case "GMSprite":
                                                langKey                     = "ResourceTree_Sprites";
                                                break;
                                            case "GMObject":
                                                langKey                     = "ResourceTree_Objects";
                                                break;
                                            case "GMRoom":
                                                langKey                     = "ResourceTree_Rooms";
                                                break;
                                            case "GMShader":
                                                langKey                     = "ResourceTree_Shaders";
                                                break;
                                            case "GMExtension":
                                                langKey                     = "ResourceTree_Extensions";
                                                break;
                                            case "GMPath":
                                                langKey                     = "ResourceTree_Paths";
                                                break;
                                            case "GMFont":
                                                langKey                     = "ResourceTree_Fonts";
                                                break;
                                            case "GMTimeline":
                                                langKey                     = "ResourceTree_Timelines";
                                                break;
                                            case "GMNotes":
                                                langKey                     = "ResourceTree_Notes";
                                                break;
                                            case "GMIncludedFile":
                                                langKey                     = "ResourceTree_IncludedFiles";
                                                break;
                                            case "GMConfig":
                                                langKey                     = "ResourceTree_Configs";
                                                break;
                                            case "GMOptions":
                                                langKey                     = "ResourceTree_Options";
                                                break;
                                            default:
                                                langKey = "";
                                                break;
                                        }

                                        // The name is set only when a key was chosen, so an
                                        // unmatched filterType leaves the folder name untouched.
                                        if (!string.IsNullOrWhiteSpace(langKey))
                                        {
                                            var localisedName                   = Language.GetString(langKey);
                                            resTarget.name                      = localisedName;
                                        }
                                    }
                                }
                            }
                            (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = validateFunc;

                            CurrentState = State.FixParents;
                            break;
                        }

                        // Parents are applied here rather than during conversion so that every
                        // parent and child already exists. Each link both sets the child's parent
                        // and registers the child as a reference of the parent.
                        case State.FixParents:
                        {
                            // Build the parenting here
                            foreach (var kv in ParentLinks)
                            {
                                var res = kv.Key;
                                var par = kv.Value;
                                res.parent = par;
                                par.AddReference(res);
                            }

                            // Must run after the ParentLinks loop, because each listed event takes
                            // its collision object from its own parent, which that loop has just
                            // set. An event whose parent is not a GMObject gets null.
                            Parallel.ForEach(SelfCollisionEvents, (evnt, state) =>
                            {
                                (evnt as GMEvent).collisionObjectId     = evnt.parent as GMObject;
                            });

                            // Points the project path macros at the new project before the
                            // PostDeserialise stage runs.
                            DefaultMacros.ProjectFullFilePath = ProjectInfo.GetProjectPath(mProject);
                            DefaultMacros.ProjectDir = FileAPIPath.GetDirectoryName(DefaultMacros.ProjectFullFilePath);

                            CurrentState = State.PostDeserialise;
                            break;
                        }

                        case State.PostDeserialise:
                        {
                            // When the project is to be opened, ProjectInfo.Converting stays true
                            // through PostDeserialise and the save. The Saving stage clears it in
                            // both cases.
                            ProjectInfo.Converting = _openProject;

                            // The new project is post-deserialised on itself only after all
                            // parents are set in FixParents.
                            mProject.PostDeserialise(mProject);

                            // SWF and Spine sprite origins are computed here, after
                            // PostDeserialise, instead of in the sprite branch. The list is then
                            // emptied so the next run starts with none.
                            foreach (var sprite in SWFAndSpineSprites)
                                UpdateSpriteOrigin(sprite);
                            SWFAndSpineSprites.Clear();

                            // Only when default folders are off: a folder that holds no resources
                            // at all is removed from the project. The ToList copy lets the loop
                            // remove folders while iterating.
                            if (!CoreResourcesSupport.UseDefaultFolders)
                            {
                                // Strip out any folders that ended up empty
                                foreach (GMFolder folder in mProject.GetResources(ContainerSorting.FoldersOnly, false).ToList())
                                {
                                    if (!folder.GetResources(ContainerSorting.None, false).Any())
                                    {
                                        Console.WriteLine("Removing empty folder:{0}", folder.name);
                                        ProjectManager.RemoveResourceFromProject(folder);
                                    }
                                }
                            }

                            // The order that ParentResource recorded becomes the project's
                            // resource order, through ResourceOrderSort, and the map is emptied
                            // once it has been used.
                            mProject.BuildResourceOrder(mProject, ResourceOrderSort);
                            ResourceOrderMap.Clear();

                            // The state moves to Saving before SaveProject runs. If SaveProject
                            // throws, the loop still exits through the catch block with the run
                            // marked failed.
                            CurrentState = State.Saving;
                            CoreResourcesSupport.SaveProject(mProject);
                            break;
                        }

                        case State.Saving:
                        {
                            // Reached on the pass after the save, so success is marked only if
                            // SaveProject returned normally.
                            ProjectInfo.Converting = false;
                            CurrentState = State.End;
                            mIsSuccess = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the exception goes to NorraVio.PrintException and the run flags are
                // reset. CurrentState stays at the failing stage until the next Begin.
                NorraVio.PrintException("Project Conversion Exception", e);
                isConverting = false;
                mIsSuccess = false;
                ProjectInfo.Converting = false;
            }

            // The link tables are cleared on both paths, so the next run starts with no ids marked
            // as converted or in progress.
            ClearLinks();

            // On failure the callback receives null, not the partially built project.
            if (mIsSuccess)
            {
                if (null != _cb)
                    _cb(mProject, true);
            }
            else if (null != _cb)
                _cb(null, false);

            isConverting = false;

            // Clean up the array
            OrderedResources.Clear();
        }

        /// <summary>
        /// Sorts by the index that ParentResource stored, with any resource missing from the map
        /// counting as 0. OrderBy is stable, so ties keep their input order. With A=0, B=1, C=2 and
        /// X unmapped, the input C, X, A, B becomes X, A, B, C.
        /// </summary>
        private static IEnumerable<ResourceBase> ResourceOrderSort(IEnumerable<ResourceBase> _in)
        {
            return _in.OrderBy(
                _resId =>
                {
                    int index = 0;
                    ResourceOrderMap.TryGetValue(_resId, out index);
                    return index;
                }
            );
        }

        /// <summary>
        /// Clears the per-run link state: finished links, pending parent links, the in-progress
        /// stack and self-collision events. It leaves OrderedResources, ResourceOrderMap and
        /// SWFAndSpineSprites alone, since Update clears those at other points.
        /// </summary>
        public static void ClearLinks()
        {
            ResourceLinks.Clear();
            ParentLinks.Clear();
            InProgress.Clear();
            SelfCollisionEvents.Clear();
        }

        /// <summary>
        /// Records the finished resource under its old id and pops InProgress. The pop takes the
        /// top entry without checking its id, so calls must mirror the pushes in reverse order.
        /// CheckAndFindReference and the Resources loop call it right after ConvertResource
        /// returns. A null resource is reported to the debugger, but the pop still happens.
        /// </summary>
        public static void AddLink(ResourceBase idRef, Guid id)
        {
            if (null == idRef)
                NorraVio.BreakDebugger("should not be adding null idRefs");
            else
                ResourceLinks[id] = idRef;

            InProgress.Pop();
        }

        #endregion

        #region Per Resource Type Conversion

        /// <summary>
        /// Builds the new resource for one old model id. It returns null for unknown ids, for ids
        /// already linked, and for folder types that are skipped. Every non-null branch, including
        /// the fallback default, pushes onto InProgress, so it must be matched by an AddLink.
        /// </summary>
        public static ResourceBase ConvertResource(Guid id, GMProject _project)
        {
            var model           = IDE.ms_ModelManager.FindObject<ModelBase>(id);
            var resourceModel   = model as GMResource_Model;
            var info            = ResourceManager.GetResourceInfo(id);
            var optionsModel    = resourceModel as GMOptionsBase_Model;

            var modelpath       = null != info ? info.resourcePath : "";

            if (null == model)
            {
                 StudioConsole.WriteLine("ConvertResource: there is no model for the following id: " + id.ToString());
                return null;
            }

            // A repeated request for an already linked id returns null. Callers that need the
            // existing object go through CheckAndFindReference, which checks ResourceLinks first.
            if (ResourceLinks.ContainsKey(id))
                return null;

            // Every options model goes to ConvertOptions, whatever its concrete type, before the
            // type-name switch is reached.
            if (null != optionsModel)
                return ConvertOptions(optionsModel, info as GMResourceInfo_Model);

            // Dispatch uses the runtime type's simple name. A model type whose name is not listed
            // falls through to the default branch and becomes a DummyResource.
            switch (model.GetType().Name)
            {
                case "GMAnimCurve_Model":
                {
                    var anim    = model as GMAnimCurve_Model;
                    var @return = new GMAnimCurve();
                    // The resource is pushed before its fields are filled. Any nested lookup that
                    // leads back to this id then receives this same object from InProgress instead
                    // of starting a second conversion. Every branch below follows this pattern.
                    InProgress.Push(new Guid2Resource(id, @return));
                    @return.name        = anim.resourceName();
                    @return.function    = (eAnimCurveType)anim.function;

                    string[] names      = new string[2] { "x", "y" };
                    Colour[] colours    = new Colour[2] { Colour.Red, Colour.Blue };

                    // Precondition: channelCount is at most 2, the length of both arrays. Channel
                    // 0 becomes 'x' in red, and channel 1 becomes 'y' in blue.
                    for (int i = 0; i < anim.channelCount; ++i)
                    {
                        var channel         = new GMAnimCurveChannel();
                        channel.points      = new ResourceList<CurvePoint>();

                        channel.name        = names[i];
                        channel.colour      = colours[i].Value;

                        foreach (var cp in anim.channels[i].points)
                            channel.points.Add(new CurvePoint(cp.x, cp.value));

                        @return.channels.Add(channel);
                    }

                    return @return;
                }

                case "GMAudioGroup_Model":
                {
                    var groupModel      = model as GMAudioGroup_Model;
                    var @return         = new GMAudioGroup();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = groupModel.groupName;
                    @return.targets     = groupModel.targets;
                    return @return;
                }

                case "GMAutoTileSet_Model":
                {
                    var autoTileModel   = model as GMAutoTileSet_Model;
                    var @return         = new GMAutoTileSet();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = autoTileModel.name;
                    @return.closed_edge = autoTileModel.closed_edge;
                    @return.tiles       = autoTileModel.tiles;
                    return @return;
                }

                case "GMEvent_Model":
                {
                    var eventModel      = model as GMEvent_Model;
                    var @return         = new GMEvent();
                    // Reads the top InProgress entry before this event is pushed. The event is
                    // treated as a self collision only when that entry's guid equals the event's
                    // own id.
                    bool isSelfCollision = InProgress.Peek().guid == id;
                    InProgress.Push(new Guid2Resource(id, @return));

                    // Self collisions get their object once the parents are linked up
                    if (isSelfCollision)
                        SelfCollisionEvents.Add(@return);
                    else
                        @return.collisionObjectId = CheckAndFindReference(eventModel.collisionObjectId, _project, true) as GMObject;

                    @return.eventNum    = eventModel.enumb;
                    @return.eventType   = eventModel.eventtype;
                    @return.isDnD       = eventModel.IsDnD;
                    return @return;
                }

                case "GMExtensionConstant_Model":
                {
                    var constant        = model as GMExtensionConstant_Model;
                    var @return         = new GMExtensionConstant();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = constant.constantName;
                    @return.hidden      = constant.hidden;
                    @return.value       = constant.value;
                    return @return;
                }

                case "GMExtensionFile_Model":
                {
                    var file            = model as GMExtensionFile_Model;
                    var @return         = new GMExtensionFile();
                    InProgress.Push(new Guid2Resource(id, @return));

                    // Constants, functions and proxy files are converted without being added to
                    // the project. Each is recorded in ParentLinks, so FixParents attaches it to
                    // this file.
                    @return.constants   = new ResourceList<GMExtensionConstant>();
                    foreach (var constant in file.constants)
                    {
                        var res = CheckAndFindReference(constant.id, _project, false) as GMExtensionConstant;
                        ParentLinks.Add(res, @return);
                        @return.constants.Add(res);
                    }

                    @return.copyToTargets   = file.copyToTargets;
                    @return.filename        = file.filename;
                    @return.final           = file.final;

                    @return.functions       = new ResourceList<GMExtensionFunction>();
                    foreach (var func in file.functions)
                    {
                        var res             = CheckAndFindReference(func.id, _project, false)as GMExtensionFunction;
                        ParentLinks.Add(res, @return);
                        @return.functions.Add(res);
                    }
                    
                    @return.init            = file.init;
                    @return.kind            = file.kind;

                    // The order list is resolved with adding enabled. When an order id is one of
                    // the functions converted just above, the lookup returns it from
                    // ResourceLinks, and it is neither converted nor added again.
                    @return.order           = new ResourceList<GMExtensionFunction>();
                    foreach (var item in file.order)
                    {
                        @return.order.Add(CheckAndFindReference(item, _project) as GMExtensionFunction);
                    }
                    
                    @return.origname        = file.origname;

                    @return.ProxyFiles      = new ResourceList<GMProxyFile>();
                    foreach (var proxy in file.ProxyFiles)
                    {
                        var res             = CheckAndFindReference(proxy.id, _project, false) as GMProxyFile;
                        ParentLinks.Add(res, @return);
                        @return.ProxyFiles.Add(res);
                    }

                    @return.uncompress      = file.uncompress;

                    return @return;
                }

                case "GMExtensionFrameworkEntry_Model":
                {
                    var framework       = model as GMExtensionFrameworkEntry_Model;
                    var @return         = new GMExtensionFrameworkEntry();
                    InProgress.Push(new Guid2Resource(id, @return));
                    
                    @return.name        = framework.frameworkName;
                    @return.weakReference = framework.weakReference;
                    return @return;
                }

                case "GMExtensionFunction_Model":
                {
                    var function        = model as GMExtensionFunction_Model;
                    var @return         = new GMExtensionFunction();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = function.name;
                    @return.argCount    = function.argCount;
                    @return.args        = function.args.ToResourceList<int>();
                    @return.externalName = function.externalName;
                    @return.help        = function.help;
                    @return.hidden      = function.hidden;
                    @return.kind        = function.kind;
                    @return.returnType  = function.returnType;
                    return @return;
                }

                case "GMExtensionOption_Model":
                {
                    var option          = model as GMExtensionOption_Model;
                    var @return         = new GMExtensionOption();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.defaultValue= option.default_value;
                    @return.description = option.description;
                    @return.displayName = option.displayName;
                    @return.name        = option.name;
                    @return.value       = option.value;
                    return @return;
                }

                case "GMExtension_Model":
                {
                    var extension       = model as GMExtension_Model;
                    var @return         = new GMExtension();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = extension.resourceName();
                    @return.androidactivityinject = extension.androidactivityinject;
                    @return.androidclassname = extension.androidclassname;
                    @return.androidinject = extension.androidinject;
                    @return.androidmanifestinject = extension.androidmanifestinject;
                    @return.androidPermissions = extension.androidPermissions.ToResourceList<string>();
                    @return.androidProps= extension.androidProps;
                    @return.androidsourcedir = extension.androidsourcedir;
                    @return.author      = extension.author;
                    @return.classname   = extension.classname;
                    @return.copyToTargets = extension.copyToTargets;
                    @return.date        = extension.date;
                    @return.description = extension.description;
                    @return.exportToGame = extension.exportToGame;
                    @return.extensionVersion = extension.version;

                    // Extension files are converted without being added to the project and are
                    // parented to the extension through ParentLinks.
                    @return.files       = new ResourceList<GMExtensionFile>();
                    foreach (var file in extension.files)
                    {
                        var res         = CheckAndFindReference(file.id, _project, false) as GMExtensionFile;
                        ParentLinks.Add(res, @return);
                        @return.files.Add(res);
                    }

                    // Copy all the extension files to correct location
                    var expanded    = Core.Utils.MacroExpansion.Expand(ResourceManager.GetExtensionPath(extension.id));
                    // The old extension directory is macro-expanded and copied into the new
                    // extension's directory beside the project file, but only if it exists. This
                    // copy uses its own source control action, which is ended straight away.
                    var outPath     = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory());
                    if (FileIO.CheckFolderExists(expanded))
                    {
                        var files   = new SourceControlAction("ProjectConversion::CopyExtensionFiles");
                        files.CopyDirectory(expanded, outPath);
                        files.End(true);
                    }

                    @return.gradleinject    = extension.gradleinject;
                    @return.helpfile    = extension.helpfile;
                    @return.IncludedResources = extension.IncludedResources.ToResourceList<string>();
                    @return.installdir  = extension.installdir;
                    @return.iosdelegatename = extension.iosdelegatename;
                    @return.iosplistinject = extension.iosplistinject;
                    @return.iosProps    = extension.iosProps;

                    // The four framework-entry lists are converted the same way. Entries are not
                    // added to the project, and ParentLinks records the extension as their parent.
                    @return.iosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (var entry in extension.iosSystemFrameworkEntries)
                    {
                        var res         = CheckAndFindReference(entry.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(res, @return);
                        @return.iosSystemFrameworkEntries.Add(res);
                    }

                    @return.iosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (var entry in extension.iosThirdPartyFrameworkEntries)
                    {
                        var res         = CheckAndFindReference(entry.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(res, @return);
                        @return.iosThirdPartyFrameworkEntries.Add(res);
                    }

                    @return.license     = extension.license;
                    @return.maccompilerflags = extension.maccompilerflags;
                    @return.maclinkerflags = extension.maclinkerflags;
                    @return.macsourcedir = extension.macsourcedir;
                    @return.options     = new ResourceList<GMExtensionOption>();
                    @return.optionsFile = extension.optionsFile;
                    @return.packageId   = extension.packageID;
                    @return.productId   = extension.productID;
                    @return.sourcedir   = extension.sourcedir;
                    @return.supportedTargets = extension.supportedTargets;
                    @return.tvosclassname   = extension.tvosclassname;
                    @return.tvosdelegatename    = extension.tvosdelegatename;
                    @return.tvosmaccompilerflags    = extension.tvosmaccompilerflags;
                    @return.tvosmaclinkerflags  = extension.tvosmaclinkerflags;
                    @return.tvosplistinject     = extension.tvosplistinject;
                    @return.tvosProps   = extension.tvosProps;

                    @return.tvosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (var entry in extension.tvosSystemFrameworkEntries)
                    {
                        var res         = CheckAndFindReference(entry.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(res, @return);
                        @return.tvosSystemFrameworkEntries.Add(res);
                    }

                    @return.tvosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (var entry in extension.tvosThirdPartyFrameworkEntries)
                    {
                        var res = CheckAndFindReference(entry.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(res, @return);
                        @return.tvosThirdPartyFrameworkEntries.Add(res);
                    }

                    return @return;
                }

                case "GMProxyFile_Model":
                {
                    var file            = model as GMProxyFile_Model;
                    var @return         = new GMProxyFile();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = file.proxyName;
                    @return.TargetMask  = file.TargetMask;
                    return @return;
                }

                case "GMFolder_Model":
                {
                    // These filter types produce no folder and push nothing onto InProgress.
                    // Callers that get this null must not call AddLink for it.
                    var folderModel                     = model as GMFolder_Model;
                    if ("root" == folderModel.filterType || "GMNineSlice" == folderModel.filterType ||
                        "GMAudioEmitter" == folderModel.filterType || "GMParticleSystem" == folderModel.filterType ||
                        "GMAnimCurve" == folderModel.filterType || "GMIncludedFile" == folderModel.filterType)
                        return null;     // no folders for root items

                    // The folder is created without a name. ParentResource names it during
                    // FixFolders from the old folder's localised or plain name.
                    var @return                         = new GMFolder();
                    InProgress.Push(new Guid2Resource(id, @return));
                    return @return;
                }

                case "GMFont_Model":
                {
                    var font            = model as GMFont_Model;
                    var @return         = new GMFont();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name            = font.resourceName();
                    @return.AntiAlias       = (eAntiAliasMode)font.AntiAlias;
                    @return.ascenderOffset  = font.ascenderOffset;
                    @return.bold            = font.bold;
                    @return.canGenerateBitmap = font.canGenerateBitmap;
                    @return.charset         = font.charset;
                    @return.first           = font.first;
                    @return.fontName        = font.fontName;
                    @return.glyphOperations = (eGlyphOperations)font.glyphOperations;
                    // Glyphs, kerning pairs and ranges are rebuilt field by field into new
                    // objects. A null collection on the model yields an empty one rather than
                    // null.
                    @return.glyphs          = new ResourceDictionary<int, Glyph>();
                    if (null != font.glyphs)
                    {
                        foreach (var g in font.glyphs)
                        {
                            var glyph           = new Glyph();
                            glyph.character     = g.Value.character;
                            glyph.h             = g.Value.h;
                            glyph.offset        = g.Value.offset;
                            glyph.shift         = g.Value.shift;
                            glyph.w             = g.Value.w;
                            glyph.x             = g.Value.x;
                            glyph.y             = g.Value.y;

                            @return.glyphs.Add(g.Key, glyph);
                        }
                    }
                    @return.hinting         = (eFontHinting)font.hinting;
                    @return.includeTTF      = font.includeTTF;
                    @return.interpreter     = (eFontInterpreter)font.interpreter;
                    @return.isImporting     = font.isImporting;
                    @return.italic          = font.italic;
                    @return.kerningPairs    = new ResourceList<KerningPair>();
                    if (null != font.kerningPairs)
                    {
                        foreach (var k in font.kerningPairs)
                        {
                            var kerning         = new KerningPair();

                            kerning.amount      = k.amount;
                            kerning.first       = k.first;
                            kerning.second      = k.second;

                            @return.kerningPairs.Add(kerning);
                        }
                    }
                    @return.last                = font.last;
                    @return.maintainGms1Font    = font.maintainGms1Font;
                    @return.pointRounding       = (eFixedPointRounding)font.pointRounding;
                    @return.ranges              = new ResourceList<FontRange>();
                    if (null != font.ranges)
                    {
                        foreach (var r in font.ranges)
                            @return.ranges.Add(new FontRange(r.x, r.y));
                    }
                    @return.regenerateBitmap    = font.regenerateBitmap;
                    @return.sampleText          = font.sampleText;
                    @return.size                = font.size;
                    @return.styleName           = font.styleName;
                    // The texture group is resolved with adding enabled, so a group not yet
                    // converted is added to the project here. CheckAndFindReference reuses a
                    // project group with the same name when one exists.
                    @return.textureGroupId      = CheckAndFindReference(font.textureGroupId, _project, true) as GMTextureGroup;
                    @return.TTFName             = font.TTFName;

                    // The bitmap goes to fonts/<name>/<name>.png beside the project file. A font
                    // named fnt_ui is therefore written to fonts/fnt_ui/fnt_ui.png.
                    var outPath         = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "fonts", @return.name, @return.name + ".png");
                    globalAction.CopyFile(ResourceManager.GetFontBitmapPath(font.id), outPath);

                    return @return;
                }

                case "GMIncludedFile_Model":
                {
                    var file            = model as GMIncludedFile_Model;
                    var @return         = new GMIncludedFile();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name         = file.fileName;
                    @return.CopyToMask  = file.CopyToMask;
                    @return.filePath    = file.filePath;

                    // The included file is copied into its filePath folder under the project
                    // directory, keeping the old file name.
                    var outPath         = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.filePath, @return.name);
                    globalAction.CopyFile(ResourceManager.GetDatafilePath(file.id), outPath);

                    return @return;
                }

                case "GMImageFolderLayer_Model":
                {
                    var layer           = model as GMImageFolderLayer_Model;
                    var @return         = new GMImageFolderLayer();
                    InProgress.Push(new Guid2Resource(id, @return));

                    // An image layer keeps the old layer name only as its display name. Its
                    // resource name becomes the old id's string form.
                    @return.displayName = layer.name;
                    @return.name        = layer.id.ToString();
                    @return.blendMode   = (eLayerBlendType)layer.blendMode;
                    @return.isLocked    = layer.isLocked;
                    @return.opacity     = layer.opacity;
                    @return.visible     = layer.visible;
                    if (null != layer.layers)
                    {
                        // Child layers are only added to this folder's list. Their parent links
                        // are set by the owning sprite through GetFlatLayerListModel.
                        foreach (var child in layer.layers)
                        {
                            var childLayer      = CheckAndFindReference(child.id, _project, false) as GMImageLayer;
                            @return.layers.Add(childLayer);
                        }
                    }

                    return @return;
                }

                case "GMImageLayer_Model":
                {
                    var layer           = model as GMImageLayer_Model;
                    var @return         = new GMImageLayer();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.displayName = layer.name;
                    @return.name        = layer.id.ToString();
                    @return.blendMode   = (eLayerBlendType)layer.blendMode;
                    @return.isLocked    = layer.isLocked;
                    @return.opacity     = layer.opacity;
                    @return.visible     = layer.visible;
                    return @return;
                }

                case "GMNotes_Model":
                {
                    var notesModel      = model as GMNotes_Model;
                    var @return         = new GMNotes();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = notesModel.resourceName();

                    // The notes text file is copied into the notes resource's directory, at the
                    // path that GetNotesPath returns.
                    var outPath         = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory(), @return.GetNotesPath());
                    globalAction.CopyFile(ResourceManager.GetNotesPath(notesModel.id), outPath);
                    return @return;
                }

                case "GMObject_Model":
                {
                    var objectModel     = model as GMObject_Model;
                    var @return         = new GMObject();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = objectModel.resourceName();
                    // Object properties are built inline rather than through ConvertResource, so
                    // they never pass through InProgress or AddLink.
                    @return.properties  = new ResourceList<GMObjectProperty>();
                    if (null != objectModel.properties)
                    {
                        foreach (var prop in objectModel.properties)
                        {
                            var flag            = new GMObjectProperty();
                            flag.varName        = prop.varName;
                            flag.varType        = (eObjectPropertyType)prop.varType;
                            flag.listItems      = prop.listItems.ToResourceList<string>();
                            flag.multiselect    = prop.multiselect;
                            flag.rangeMin       = prop.rangeMin;
                            flag.rangeMax       = prop.rangeMax;
                            flag.rangeEnabled   = prop.rangeEnabled;
                            flag.value          = prop.value;
                            flag.parent         = @return;
                            // Each eResource flag set in resourceFilter, except Mixed, becomes a
                            // filter named 'GM' plus the flag's name, so a flag named Sprite gives
                            // 'GMSprite'. A zero-valued member never passes the bit test.
                            foreach (var r in (eResource[])Enum.GetValues(typeof(eResource)))
                            {
                                if (0 != (r & prop.resourceFilter) && eResource.Mixed != r)
                                    flag.filters.Add("GM" + r.ToString());
                            }

                            @return.properties.Add(flag);

                            // Need to make sure the links are added now, because overridden may be found first
                            ResourceLinks[prop.id] = flag;
                        }
                    }
                    @return.eventList               = new ResourceList<GMEvent>();
                    // Events are converted without being added to the project. Each event's code
                    // is rewritten into the object's directory, and the event is parented to the
                    // object through ParentLinks.
                    foreach (var ev in objectModel.eventList)
                    {
                        var childEv                 = CheckAndFindReference(ev.id, _project, false) as GMEvent;

                        // Copy the gml file
                        string outPathRel           = ResourceManager.GetEventCodePath(objectModel.controller as ControllerBase, ev.view, null, false);
                        // The new code file keeps the old file name, except for collision events.
                        string outFile              = FileAPIPath.GetFileName(outPathRel);

                        // For a collision event (eventtype 4), the file is named after the simple
                        // event name built with the other object's name. If that object is not
                        // found, the old file name is kept.
                        if (4 == ev.eventtype)      // collision event
                        {
                            var obj                 = IDE.ms_ModelManager.FindObject<ModelBase>(ev.collisionObjectId) as GMObject_Model;
                            if (null != obj)
                            {
                                var eventComment    = EventToString.GetEventName_Simple(ev.eventtype, ev.enumb, obj.name);
                                outFile             = eventComment + ".gml";
                            }
                        }
                        var outPath                 = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory(), outFile);

                        string shortComment;
                        string eventheader;
                        // Only the returned value is used, as the name passed to the parse in
                        // ConvertDnDApplyTos. For a self-collision event, collisionObjectId is
                        // still null at this point, so a null name is passed.
                        string dndApplyValue = EventNames.GetShortName(childEv.eventType, childEv.eventNum, childEv.collisionObjectId?.name, out shortComment, out eventheader);
                        // Every event's code goes through the apply-to rewrite, whether DnD or
                        // not. That rewrite is also what writes the file to outPath.
                        ConvertDnDApplyTos(dndApplyValue, outPathRel, outPath);

                        ParentLinks.Add(childEv, @return);
                        @return.eventList.Add(childEv);
                    }
                    @return.overriddenProperties    = new ResourceList<GMOverriddenProperty>();
                    if (null != objectModel.overriddenProperties)
                    {
                        // objectId is resolved before propertyId. Converting the owning object
                        // registers its properties in ResourceLinks, so the property lookup that
                        // follows can find them.
                        foreach (var prop in objectModel.overriddenProperties)
                        {
                            var overriddenProp      = new GMOverriddenProperty();
                            overriddenProp.objectId = CheckAndFindReference(prop.objectId, _project, true) as GMObject;
                            overriddenProp.propertyId = CheckAndFindReference(prop.propertyId, _project, false) as GMObjectProperty;
                            overriddenProp.value    = prop.value;
                            overriddenProp.parent   = @return;

                            // An override whose property cannot be resolved is dropped. The
                            // debugger break fires only when a model with that property id does
                            // exist.
                            if (null != overriddenProp.propertyId)
                            {
                                @return.overriddenProperties.Add(overriddenProp);
                            }
                            else
                            {
                                // This should be a break, it means we found a property that we hadn't come across, and this is out of order.
                                var existModel = IDE.ms_ModelManager.FindObject<ModelBase>(prop.propertyId);
                                if (null != existModel)
                                    NorraVio.BreakDebugger("ProjectConversion: Out of order creation of property id failed");
                            }
                        }
                    }
                    // The parent object and both sprite references are resolved with adding
                    // enabled, so they reach the project even if the tree walk had not reached
                    // them yet.
                    @return.parentObjectId          = CheckAndFindReference(objectModel.parentObjectId, _project, true) as GMObject;
                    @return.persistent              = objectModel.persistent;
                    @return.physicsAngularDamping   = objectModel.physicsAngularDamping;
                    @return.physicsDensity          = objectModel.physicsDensity;
                    @return.physicsFriction         = objectModel.physicsFriction;
                    @return.physicsGroup            = objectModel.physicsGroup;
                    @return.physicsKinematic        = objectModel.physicsKinematic;
                    @return.physicsLinearDamping    = objectModel.physicsLinearDamping;
                    @return.physicsObject           = objectModel.physicsObject;
                    @return.physicsRestitution      = objectModel.physicsRestitution;
                    @return.physicsSensor           = objectModel.physicsSensor;
                    @return.physicsShape            = objectModel.physicsShape;
                    @return.physicsShapePoints      = new ResourceList<Point>();
                    if (null != objectModel.physicsShapePoints)
                    {
                        foreach (var point in objectModel.physicsShapePoints)
                        {
                            var newPoint            = new Point(point.x, point.y);
                            @return.physicsShapePoints.Add(newPoint);
                        }
                    }
                    @return.physicsStartAwake       = objectModel.physicsStartAwake;
                    @return.solid                   = objectModel.solid;
                    @return.spriteId                = CheckAndFindReference(objectModel.spriteId, _project, true) as GMSprite;
                    @return.spriteMaskId            = CheckAndFindReference(objectModel.maskSpriteId, _project, true) as GMSprite;
                    @return.visible                 = objectModel.visible;

                    return @return;
                }

                case "GMPath_Model":
                {
                    var pathModel       = model as GMPath_Model;
                    var @return         = new GMPath();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = pathModel.resourceName();
                    @return.closed      = pathModel.closed;
                    @return.kind        = pathModel.kind;
                    @return.points      = new ResourceList<PathPoint>();
                    foreach (var pt in pathModel.points)
                    {
                        var newPoint    = new PathPoint(pt.x, pt.y, pt.speed);
                        @return.points.Add(newPoint);
                    }
                    @return.precision   = pathModel.precision;
                    return @return;
                }

                case "GMRAssetLayer_Model":
                {
                    var layer           = model as GMRAssetLayer_Model;
                    var @return         = new GMRAssetLayer();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = layer.name;
                    @return.depth       = layer.depth;
                    @return.gridX       = layer.grid_x;
                    @return.gridY       = layer.grid_y;
                    @return.hierarchyFrozen = layer.hierarchyFrozen;
                    @return.inheritLayerDepth   = layer.inheritLayerDepth;
                    @return.inheritLayerSettings    = layer.inheritLayerSettings;
                    @return.assets      = new ResourceList<GMRItem>();
                    // Asset items that cannot be resolved are skipped. The others are parented to
                    // this layer through ParentLinks.
                    foreach (var item in layer.assets)
                    {
                        var rItem       = CheckAndFindReference(item.id, _project, false) as GMRItem;
                        if (null != rItem)
                        {
                            ParentLinks.Add(rItem, @return);
                            @return.assets.Add(rItem);
                        }
                    }
                    @return.layers      = new ResourceList<GMRLayer>();
                    foreach (var child in layer.layers)
                    {
                        var childLayer  = CheckAndFindReference(child.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childLayer, @return);
                        @return.layers.Add(childLayer);
                    }
                    @return.userdefinedDepth    = layer.userdefined_depth;
                    @return.visible     = layer.visible;
                    return @return;
                }

                case "GMRBackgroundLayer_Model":
                {
                    var layer           = model as GMRBackgroundLayer_Model;
                    var @return         = new GMRBackgroundLayer();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = layer.name;
                    @return.animationFPS = layer.animationFPS;
                    @return.animationSpeedType = (eAnimSpeedType)layer.animationSpeedType;
                    @return.depth       = layer.depth;
                    @return.gridX       = layer.grid_x;
                    @return.gridY       = layer.grid_y;
                    @return.hierarchyFrozen = layer.hierarchyFrozen;
                    @return.hspeed      = layer.hspeed;
                    @return.htiled      = layer.htiled;
                    @return.inheritLayerDepth = layer.inheritLayerDepth;
                    @return.inheritLayerSettings = layer.inheritLayerSettings;

                    @return.layers      = new ResourceList<GMRLayer>();
                    foreach (var child in layer.layers)
                    {
                        var childLayer  = CheckAndFindReference(child.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childLayer, @return);
                        @return.layers.Add(childLayer);
                    }

                    @return.spriteId    = CheckAndFindReference(layer.spriteId, _project, true) as GMSprite;        // sprite not guaranteed to exist
                    // A missing colour becomes 0.
                    @return.colour      = null != layer.colour ? layer.colour.Value : 0;
                    @return.stretch     = layer.stretch;
                    @return.userdefinedAnimFPS = layer.userdefined_animFPS;
                    @return.userdefinedDepth = layer.userdefined_depth;
                    @return.visible     = layer.visible;
                    @return.vspeed      = layer.vspeed;
                    @return.vtiled      = layer.vtiled;
                    @return.x           = layer.x;
                    @return.y           = layer.y;
                    return @return;
                }

                case "GMRGraphic_Model":
                {
                    var graphic         = model as GMRGraphic_Model;
                    var @return         = new GMRGraphic();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = graphic.name;
                    // The colour is cast through int to uint, which keeps the bit pattern: an int
                    // of -1 becomes 0xFFFFFFFF, or 4294967295.
                    @return.colour      = (uint)(null != graphic.colour ? (int)graphic.colour.Value : 0);
                    @return.frozen      = graphic.frozen;
                    @return.h           = graphic.h;
                    @return.ignore      = graphic.ignore;
                    @return.inheritItemSettings = graphic.inheritItemSettings;
                    if (null != graphic.parentItem)
                        @return.inheritedItemId = CheckAndFindReference(graphic.parentItem.id, _project, true) as GMRItem;
                    @return.spriteId    = CheckAndFindReference(graphic.spriteId, _project, true) as GMSprite;
                    @return.u0          = graphic.u0;
                    @return.u1          = graphic.u1;
                    @return.v0          = graphic.v0;
                    @return.v1          = graphic.v1;
                    @return.w           = graphic.w;
                    @return.x           = graphic.x;
                    @return.y           = graphic.y;
                    return @return;
                }

                case "GMRInstance_Model":
                {
                    var instance        = model as GMRInstance_Model;
                    var @return         = new GMRInstance();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = instance.name;
                    @return.colour      = (uint)(null != instance.colour ? (int)instance.colour.Value : 0);
                    // The instance counts as having creation code whenever the old
                    // creationCodeFile is non-empty, even when the file itself is not copied
                    // below.
                    @return.hasCreationCode = !string.IsNullOrEmpty(instance.creationCodeFile);
                    @return.frozen      = instance.frozen;
                    @return.ignore      = instance.ignore;
                    @return.imageIndex  = instance.imageIndex;
                    @return.imageSpeed  = instance.imageSpeed;
                    @return.inheritCode = instance.inheritCode;
                    @return.inheritItemSettings = instance.inheritItemSettings;
                    if (null != instance.parentItem)
                        @return.inheritedItemId = CheckAndFindReference(instance.parentItem.id, _project, true) as GMRItem;
                    @return.isDnd       = instance.IsDnD;
                    @return.objectId    = CheckAndFindReference(instance.objId, _project, true) as GMObject;
                    @return.properties  = new ResourceList<GMOverriddenProperty>();
                    if (null != instance.properties)
                    {
                        // Every instance override is kept, whatever propertyId resolves to, and
                        // the instance is recorded as its parent in ParentLinks.
                        foreach (var prop in instance.properties)
                        {
                            var property        = new GMOverriddenProperty();
                            property.objectId   = CheckAndFindReference(prop.objectId, _project, true) as GMObject;
                            property.propertyId = CheckAndFindReference(prop.propertyId, _project, false) as GMObjectProperty;
                            property.value      = prop.value;
                            ParentLinks.Add(property, @return);
                            @return.properties.Add(property);
                        }
                    }
                    @return.rotation    = instance.rotation;
                    @return.scaleX      = instance.scaleX;
                    @return.scaleY      = instance.scaleY;
                    @return.x           = instance.x;
                    @return.y           = instance.y;

                    // Create the creation code file based on old path and new name
                    if (!instance.inheritCode && !string.IsNullOrEmpty(instance.creationCodeFile))
                    {
                        // The copy happens only when the FileExists result for the old creation
                        // code path is 0. The file goes to rooms/<owner room name>/ under the
                        // project directory with its old file name, and DnD instances are
                        // rewritten through ConvertDnDApplyTos.
                        if ((int)FileSystem.FileExists(ResourceManager.GetInstanceCreationCodePath(instance.m_ownerRoom.id, instance.id)).wait() == 0)
                        {
                            var outPath     = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "rooms", instance.m_ownerRoom.name, FileAPIPath.GetFileName(ResourceManager.GetInstanceCreationCodePath(instance.m_ownerRoom.id, instance.id)));
                            var srcCC           = ResourceManager.GetInstanceCreationCodePath(instance.m_ownerRoom.id, instance.id);
                            if (@return.isDnd)
                                ConvertDnDApplyTos("InstanceCC", srcCC, outPath);
                            else
                                globalAction.CopyFile(srcCC, outPath);
                        }
                    }
                    return @return;
                }

                case "GMRInstanceLayer_Model":
                {
                    var layer           = model as GMRInstanceLayer_Model;
                    var @return         = new GMRInstanceLayer();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = layer.name;
                    @return.depth       = layer.depth;
                    @return.gridX       = layer.grid_x;
                    @return.gridY       = layer.grid_y;
                    @return.hierarchyFrozen = layer.hierarchyFrozen;
                    @return.inheritLayerDepth = layer.inheritLayerDepth;
                    @return.inheritLayerSettings = layer.inheritLayerSettings;

                    @return.instances   = new ResourceList<GMRInstance>();
                    foreach (var inst in layer.instances)
                    {
                        var childInstance = CheckAndFindReference(inst.id, _project, false) as GMRInstance;
                        ParentLinks.Add(childInstance, @return);
                        @return.instances.Add(childInstance);
                    }

                    @return.layers      = new ResourceList<GMRLayer>();
                    foreach (var child in layer.layers)
                    {
                        var childLayer  = CheckAndFindReference(child.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childLayer, @return);
                        @return.layers.Add(childLayer);
                    }

                    @return.userdefinedDepth = layer.userdefined_depth;
                    @return.visible     = layer.visible;
                    return @return;
                }

                case "GMRLayer_Model":
                {
                    var layer           = model as GMRLayer_Model;
                    var @return         = new GMRLayer();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = layer.name;
                    @return.depth       = layer.depth;
                    @return.gridX       = layer.grid_x;
                    @return.gridY       = layer.grid_y;
                    @return.hierarchyFrozen = layer.hierarchyFrozen;
                    @return.inheritLayerDepth = layer.inheritLayerDepth;
                    @return.inheritLayerSettings = layer.inheritLayerSettings;
                    @return.inheritVisibility = layer.inheritVisibility;
                    @return.inheritSubLayers = layer.inheritSubLayers;

                    @return.layers   = new ResourceList<GMRLayer>();
                    foreach (var child in layer.layers)
                    {
                        var childLayer = CheckAndFindReference(child.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childLayer, @return);
                        @return.layers.Add(childLayer);
                    }

                    @return.userdefinedDepth = layer.userdefined_depth;
                    @return.visible     = layer.visible;

                    return @return;
                }

                case "GMRoom_Model":
                {
                    var roomModel       = model as GMRoom_Model;
                    var @return         = new GMRoom();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = roomModel.resourceName();
                    @return.creationCodeFile    = roomModel.creationCodeFile;
                    @return.inheritCode = roomModel.inheritCode;
                    @return.inheritCreationOrder    = roomModel.inheritCreationOrder;
                    @return.inheritLayers   = roomModel.inheritLayers;
                    @return.isDnd       = roomModel.IsDnD;

                    // The room's sequence is linked but not added to the project.
                    var sequence        = CheckAndFindReference(roomModel.sequenceId, _project, false);

                    // DSD deferred load
                    @return.sequenceId  = sequence as GMSequence;

                    @return.layers      = new ResourceList<GMRLayer>();
                    // Layers are converted before instanceCreationOrder. Instances reached through
                    // instance layers are then already in ResourceLinks when the order list looks
                    // them up, so they are not converted twice.
                    foreach (var item in roomModel.layers)
                    {
                        var layer       = CheckAndFindReference(item.id, _project, false) as GMRLayer;
                        ParentLinks.Add(layer, @return);
                        @return.layers.Add(layer);
                    }

                    @return.instanceCreationOrder = new ResourceList<GMRInstance>();
                    foreach (var id2 in roomModel.instanceCreationOrderIDs)
                    {
                        @return.instanceCreationOrder.Add(CheckAndFindReference(id2, _project) as GMRInstance);
                    }

                    @return.parentRoom  = CheckAndFindReference(roomModel.parentId, _project, true) as GMRoom;

                    // Physics settings
                    @return.physicsSettings = new GMRoomPhysicsSettings();
                    @return.physicsSettings.inheritPhysicsSettings  = roomModel.inheritPhysicsSettings;
                    @return.physicsSettings.PhysicsWorld            = roomModel.PhysicsWorld;
                    @return.physicsSettings.PhysicsWorldGravityX    = roomModel.PhysicsWorldGravityX;
                    @return.physicsSettings.PhysicsWorldGravityY    = roomModel.PhysicsWorldGravityY;
                    @return.physicsSettings.PhysicsWorldPixToMetres = roomModel.PhysicsWorldPixToMeters;

                    // Room settings
                    @return.roomSettings    = new GMRoomSettings();
                    @return.roomSettings.Height = roomModel.Height;
                    @return.roomSettings.inheritRoomSettings = roomModel.inheritRoomSettings;
                    @return.roomSettings.persistent  = roomModel.persistent;
                    @return.roomSettings.Width  = roomModel.Width;

                    // Views
                    @return.views           = new ResourceList<GMRView>();
                    // Each view is rebuilt as a plain value object. Only its follow object is
                    // resolved, with adding enabled.
                    foreach (var v in roomModel.views)
                    {
                        var newView             = new GMRView();

                        newView.hborder         = v.hborder;
                        newView.hport           = v.hport;
                        newView.hspeed          = v.hspeed;
                        newView.hview           = v.hview;
                        newView.inherit         = v.inherit;
                        newView.objectId        = CheckAndFindReference(v.objId, _project, true) as GMObject;
                        newView.vborder         = v.vborder;
                        newView.visible         = v.visible;
                        newView.vspeed          = v.vspeed;
                        newView.wport           = v.wport;
                        newView.wview           = v.wview;
                        newView.xport           = v.xport;
                        newView.xview           = v.xview;
                        newView.yport           = v.yport;
                        newView.yview           = v.yview;

                        @return.views.Add(newView);
                    }

                    @return.viewSettings        = new GMRoomViewSettings();
                    @return.viewSettings.clearDisplayBuffer = roomModel.clearDisplayBuffer;
                    @return.viewSettings.clearViewBackground = roomModel.clearViewBackground;
                    @return.viewSettings.enableViews = roomModel.enableViews;
                    @return.viewSettings.inheritViewSettings = roomModel.inheritViewSettings;

                    // Copy the creation code file
                    if (!string.IsNullOrWhiteSpace(@return.creationCodeFile))
                    {
                        // Same rule as instance creation code: the copy happens only when the
                        // FileExists result is 0. The file is written into the room's directory
                        // under the name creationCodeFile, and DnD rooms are rewritten through
                        // ConvertDnDApplyTos.
                        if ((int)FileSystem.FileExists(ResourceManager.GetRoomCreationCodePath(roomModel.id)).wait() == 0)
                        {
                            var outPath         = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory(), @return.creationCodeFile);
                            var inPath          = ResourceManager.GetRoomCreationCodePath(roomModel.id);
                            if (@return.isDnd)
                                ConvertDnDApplyTos("RoomCC", inPath, outPath);
                            else
                                globalAction.CopyFile(inPath, outPath);
                        }
                    }
                    return @return;
                }

                case "GMRPathLayer_Model":
                {
                    var layer           = model as GMRPathLayer_Model;
                    var @return         = new GMRPathLayer();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = layer.name;
                    // A missing colour defaults to Colour.White.
                    @return.colour      = null != layer.colour ? layer.colour.Value : Colour.White.Value;
                    @return.depth       = layer.depth;
                    @return.gridX       = layer.grid_x;
                    @return.gridY       = layer.grid_y;
                    @return.hierarchyFrozen = layer.hierarchyFrozen;
                    @return.inheritLayerDepth = layer.inheritLayerDepth;
                    @return.inheritLayerSettings = layer.inheritLayerSettings;
                    @return.layers      = new ResourceList<GMRLayer>();
                    foreach (var child in layer.layers)
                    {
                        var childLayer  = CheckAndFindReference(child.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childLayer, @return);
                        @return.layers.Add(childLayer);
                    }
                    @return.pathId      = CheckAndFindReference(layer.pathId, _project, true) as GMPath;    // deferred loading
                    @return.userdefinedDepth    = layer.userdefined_depth;
                    @return.visible     = layer.visible;
                    return @return;
                }

                case "GMRSequenceGraphic_Model":
                {
                    var graphic         = model as GMRSequenceGraphic_Model;
                    var @return         = new GMRSequenceGraphic();
                    InProgress.Push(new Guid2Resource(id, @return));
                    @return.name        = graphic.name;
                    @return.colour      = graphic.colour.Value;
                    @return.frozen      = graphic.frozen;
                    @return.headPosition = graphic.headPosition;
                    @return.ignore      = graphic.ignore;
                    @return.inheritItemSettings = graphic.inheritItemSettings;
                    if (null != graphic.parentItem)
                        @return.inheritedItemId = CheckAndFindReference(graphic.parentItem.id, _project, true) as GMRItem;
                    @return.rotation    = graphic.rotation;
                    @return.scaleX      = graphic.scaleX;
                    @return.scaleY      = graphic.scaleY;
                    @return.sequenceId  = CheckAndFindReference(graphic.sequenceId, _project, false) as GMSequence;
                    @return.x           = graphic.x;
                    @return.y           = graphic.y;

                    // If we have a defined anim speed, turn it into a speed modifier of the sequence's own speed
                    var animSpeed       = graphic.animationFPS;
                    // A user-defined FPS becomes a multiplier of the sequence's own speed, but
                    // only when the sequence runs in frames per second at a positive speed. For
                    // example, 30 FPS over a 60 FPS sequence gives 0.5. Otherwise animationSpeed
                    // keeps its default.
                    if (graphic.userdefined_animFPS)
                    {
                        var sequence    = @return.sequenceId;
                        if (null != sequence && 0 < sequence.playbackSpeed && eAnimSpeedType.FramesPerSecond == sequence.playbackSpeedType)
                            @return.animationSpeed = animSpeed / sequence.playbackSpeed;
                    }
                    return @return;
                }

                case "GMRSpriteGraphic_Model":
                {
                    var graphic         = model as GMRSpriteGraphic_Model;
                    var @return         = new GMRSpriteGraphic();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = graphic.name;
                    @return.colour      = (uint)(null != graphic.colour ? (int)graphic.colour.Value : 0);
                    @return.frozen      = graphic.frozen;
                    @return.ignore      = graphic.ignore;
                    @return.inheritItemSettings = graphic.inheritItemSettings;
                    if (null != graphic.parentItem)
                        @return.inheritedItemId = CheckAndFindReference(graphic.parentItem.id, _project, true) as GMRItem;
                    @return.rotation    = graphic.rotation;
                    @return.scaleX      = graphic.scaleX;
                    @return.scaleY      = graphic.scaleY;
                    @return.spriteId    = CheckAndFindReference(graphic.spriteId, _project, true) as GMSprite;
                    @return.x           = graphic.x;
                    @return.y           = graphic.y;
                    @return.headPosition = graphic.headPosition;

                    var animSpeed       = graphic.animationFPS;
                    var animSpeedType   = (eAnimSpeedType)graphic.animationSpeedType;

                    if (graphic.userdefined_animFPS)
                    {
                        // Work out the speed difference, because it's now speed modifier instead of correct FPS in the conversion data.
                        var sprite      = @return.spriteId;
                        if (null != sprite && null != sprite.sequence)
                        {
                            var mainOptions = _project.GetOptions<GMMainOptions>();
                            if (null != mainOptions)
                            {
                                var gameSpeed = mainOptions.option_game_speed;
                                var sequence = sprite.sequence;
                                // Both speeds are converted to frames per second before dividing.
                                // With game speed 60, a sequence at 1 frame per game frame runs at
                                // 60, so a graphic at 15 FPS gets animationSpeed 0.25. The zero
                                // check leaves animationSpeed unchanged for a sequence speed of 0
                                // or below.
                                float seqSpeed = sequence.playbackSpeedType == eAnimSpeedType.FramesPerGameFrame ? sequence.playbackSpeed * gameSpeed : sequence.playbackSpeed;
                                float currAnim = animSpeedType == eAnimSpeedType.FramesPerGameFrame ? animSpeed * gameSpeed : animSpeed;

                                // Division by zero bad!
                                if (0 < seqSpeed)
                                    @return.animationSpeed = currAnim / seqSpeed;
                            }
                        }
                    }
                    return @return;
                }

                case "GMRTileLayer_Model":
                {
                    var layer           = model as GMRTileLayer_Model;
                    var @return         = new GMRTileLayer();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = layer.name;
                    @return.depth       = layer.depth;
                    @return.gridX       = layer.grid_x;
                    @return.gridY       = layer.grid_y;
                    @return.hierarchyFrozen = layer.hierarchyFrozen;
                    @return.inheritLayerDepth = layer.inheritLayerDepth;
                    @return.inheritLayerSettings = layer.inheritLayerSettings;
                    @return.layers      = new ResourceList<GMRLayer>();
                    foreach (var child in layer.layers)
                    {
                        var childLayer  = CheckAndFindReference(child.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childLayer, @return);
                        @return.layers.Add(childLayer);
                    }
                    // The tile layer's tiles are passed to a new TileMap built from the old
                    // model's Tiles.
                    @return.tiles       = new TileMap(layer.tiles.Tiles);
                    @return.tilesetId   = CheckAndFindReference(layer.tilesetId, _project, true) as GMTileSet;
                    @return.userdefinedDepth = layer.userdefined_depth;
                    @return.visible     = layer.visible;
                    @return.x           = layer.x;
                    @return.y           = layer.y;
                    return @return;
                }

                case "GMScript_Model":
                {
                    var scriptModel     = model as GMScript_Model;
                    var @return         = new GMScript();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = scriptModel.resourceName();
                    @return.isCompatibility  = scriptModel.IsCompatibility;
                    @return.isDnD       = scriptModel.IsDnD;
                    string outPath              = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory(), @return.name + ".gml");
                    
                    string scrModelPath         = ResourceManager.GetScriptPath(scriptModel.id);

                    // Run the conversion on Scripts as well as DnD only, they'll both be valid
                    if (@return.isDnD)
                    {
                        // DnD scripts are processed in two passes on the same output file.
                        // Apply-to guids are replaced first, then ConvertScript reads that result
                        // back and wraps it in a function. Plain scripts skip the first pass, and
                        // ConvertScript reads them from the old path.
                        ConvertDnDApplyTos(@return.name, scrModelPath, outPath);
                        ConvertScript(@return.name, outPath, outPath);
                    }
                    else
                        ConvertScript(@return.name, scrModelPath, outPath);

                    return @return;
                }

                case "GMShader_Model":
                {
                    var shaderModel     = model as GMShader_Model;
                    var @return         = new GMShader();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = shaderModel.resourceName();
                    // Each listed old shader type maps to the new type of the same name. Any other
                    // value falls back to GLSLES.
                    switch (shaderModel.type)
                    {
                        case MVCFormat.eShaderType.None:
                            @return.type = SolbeTec.Resources.eShaderType.None;
                            break;
                        case MVCFormat.eShaderType.GLSL:
                            @return.type = SolbeTec.Resources.eShaderType.GLSL;
                            break;
                        case MVCFormat.eShaderType.GLSLES:
                            @return.type = SolbeTec.Resources.eShaderType.GLSLES;
                            break;
                        case MVCFormat.eShaderType.HLSL11:
                            @return.type = SolbeTec.Resources.eShaderType.HLSL11;
                            break;
                        case MVCFormat.eShaderType.PSSL:
                            @return.type = SolbeTec.Resources.eShaderType.PSSL;
                            break;
                        default:
                            @return.type = SolbeTec.Resources.eShaderType.GLSLES;
                            break;
                    }

                    // The fragment and vertex sources get '.fsh' and '.vsh' appended to the shader
                    // name, so shader sh_blur writes sh_blur.fsh and sh_blur.vsh.
                    string outPath              = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory(), @return.name);
                    globalAction.CopyFile(ResourceManager.GetFragmentPath(shaderModel.id), outPath + ".fsh");
                    globalAction.CopyFile(ResourceManager.GetVertexPath(shaderModel.id), outPath + ".vsh");
                    return @return;
                }

                case "GMSound_Model":
                {
                    var soundModel      = model as GMSound_Model;
                    var @return         = new GMSound();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = soundModel.resourceName();
                    @return.audioGroupId = CheckAndFindReference(soundModel.audioGroupGuid, _project, true) as GMAudioGroup;
                    @return.bitDepth    = (eGMSoundBitDepth)soundModel.bitDepth;
                    @return.bitRate     = soundModel.bitRate;
                    @return.compression = (eGMSoundCompression)soundModel.kind;
                    @return.preload     = soundModel.preload;
                    @return.sampleRate  = soundModel.sampleRate;
                    @return.type        = (eGMSoundType)soundModel.type;
                    @return.volume      = soundModel.volume;
                    @return.project     = _project;
                    @return.soundFile   = @return.name;

                    // Copy out the sound file as well
                    var outPath         = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory(), @return.name);
                    // The sound file is copied into the sound's directory under the resource name,
                    // with no extension added, which matches soundFile above.
                    globalAction.CopyFile(ResourceManager.GetSoundPath(soundModel.id), outPath);
                    return @return;
                }

                case "GMSprite_Model":
                {
                    var spriteModel     = model as GMSprite_Model;
                    var @return         = new GMSprite();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = spriteModel.resourceName();
                    @return.bboxMode    = (eBboxMode)spriteModel.bboxmode;
                    @return.bbox_bottom = spriteModel.bbox_bottom;
                    @return.bbox_left   = spriteModel.bbox_left;
                    @return.bbox_right  = spriteModel.bbox_right;
                    @return.bbox_top    = spriteModel.bbox_top;
                    @return.collisionKind = (eSpriteColKind)spriteModel.colkind;
                    // Precise collision becomes PrecisePerFrame when the old sprite used separate
                    // masks. Other kinds are cast across unchanged.
                    if (eSpriteColKind.Precise == @return.collisionKind)
                    {
                        if (spriteModel.sepmasks)
                            @return.collisionKind = eSpriteColKind.PrecisePerFrame;
                    }
                    @return.collisionTolerance = spriteModel.coltolerance;
                    @return.edgeFiltering = spriteModel.edgeFiltering;
                    @return.For3D = spriteModel.For3D;
                    @return.DynamicTexturePage = spriteModel.DynamicTexturePage;
                    @return.layers      = new ResourceList<GMImageLayer>();

                    @return.type        = (eGMSpriteType)spriteModel.type;

                    // Layers are converted before frames. Each frame image's LayerId lookup then
                    // finds its layer already linked instead of converting it again.
                    foreach (var layer in spriteModel.layers)
                    {
                        var childLayer      = CheckAndFindReference(layer.id, _project, false) as GMImageLayer;
                        childLayer.parent   = @return;
                        @return.layers.Add(childLayer);
                    }

                    // Ensure all the parents link up
                    foreach (var layer in GetFlatLayerListModel(@return))
                    {
                        // Only leaf layers are recorded with the sprite as their parent. Top-level
                        // layers were also given the sprite as parent directly in the loop above.
                        ParentLinks.Add(layer, @return);
                    }

                    // The sprite's sequence is linked but not added to the project, and it is
                    // parented to the sprite.
                    @return.sequence    = CheckAndFindReference(spriteModel.sequence.id, _project, false) as GMSequence;
                    ParentLinks.Add(@return.sequence, @return);

                    @return.frameCountIsLength = spriteModel.frameCountIsLength;
                    @return.frames      = new ResourceList<GMSpriteFrame>();
                    if (null != spriteModel.frames)
                    {
                        switch (@return.type)
                        {
                            // Bitmap sprites copy one composite image per frame, named
                            // <frameId>.png. Each layer image goes into layers/<frameId>/ under
                            // the sprite directory, keeping its old file name.
                            case eGMSpriteType.Bitmap:
                                foreach (var frame in spriteModel.frames)
                                {
                                    var frameRes        = CheckAndFindReference(frame.id, _project, false) as GMSpriteFrame;

                                    var newFrameFile        = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory(), frame.compositeImage.FrameId + ".png");
                                    globalAction.CopyFile(ResourceManager.GetImagePath(spriteModel.id, frame.compositeImage.LayerId, frame.compositeImage.FrameId), newFrameFile);

                                    foreach (var layer in frame.images)
                                    {
                                        var newLayerFile    = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory(), "layers", layer.FrameId.ToString(), FileAPIPath.GetFileName(ResourceManager.GetImagePath(spriteModel.id, layer.LayerId, layer.FrameId)));
                                        globalAction.CopyFile(ResourceManager.GetImagePath(spriteModel.id, layer.LayerId, layer.FrameId), newLayerFile);
                                    }
                                    
                                    ParentLinks.Add(frameRes, @return);
                                    @return.frames.Add(frameRes);
                                }
                                break;
                            // SWF and Spine sprites read only frames[0], so the model must have at
                            // least one frame. Further frames are not converted.
                            case eGMSpriteType.SWF:
                                {
                                    var frameModel  = spriteModel.frames[0];

                                    var frameRes        = CheckAndFindReference(frameModel.id, _project, false) as GMSpriteFrame;
                                    frameRes.parent     = @return;
                                    var outPath         = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", @return.name, frameModel.compositeImage.FrameId + ".swf");
                                    globalAction.CopyFile(ResourceManager.GetImagePath(spriteModel.id, frameModel.compositeImage.LayerId, frameModel.compositeImage.FrameId), outPath);
                                    ParentLinks.Add(frameRes, @return);
                                    @return.frames.Add(frameRes);
                                    break;
                                }
                            case eGMSpriteType.Spine:
                                {
                                    var frameModel  = spriteModel.frames[0];

                                    var frameRes        = CheckAndFindReference(frameModel.id, _project, false) as GMSpriteFrame;
                                    frameRes.parent     = @return;
                                    // The main file is copied as <frameId>.json, the first
                                    // associated atlas as <frameId>.atlas, and every associated
                                    // texture under its own file name, all into sprites/<name>/.
                                    var jsonPath        = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", @return.name, frameModel.compositeImage.FrameId + ".json");
                                    var atlasPath       = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", @return.name, frameModel.compositeImage.FrameId + ".atlas");
                                    var textures        = ResourceManager.GetAssociatedImagePath(MVCFormat.eSpriteAssociatedFile.SpineTexture, spriteModel, frameModel.id);
                                    
                                    globalAction.CopyFile(ResourceManager.GetImagePath(spriteModel.id, frameModel.compositeImage.LayerId, frameModel.compositeImage.FrameId), jsonPath);
                                    globalAction.CopyFile(ResourceManager.GetAssociatedImagePath(MVCFormat.eSpriteAssociatedFile.Atlas, spriteModel, frameModel.id)[0], atlasPath);
                                    foreach (var texture in textures)
                                        globalAction.CopyFile(texture, FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", @return.name, FileAPIPath.GetFileName(texture)));
                                    ParentLinks.Add(frameRes, @return);
                                    @return.frames.Add(frameRes);

                                    break;
                                }
                        }
                    }

                    @return.gridX       = spriteModel.gridX;
                    @return.gridY       = spriteModel.gridY;
                    @return.height      = spriteModel.height;
                    @return.HTile       = spriteModel.HTile;
                    @return.preMultiplyAlpha = spriteModel.premultiplyAlpha;
                    // A null swatch list stays null rather than becoming empty.
                    @return.swatchColours   = null != spriteModel.swatchColours ? spriteModel.swatchColours.ToResourceList<uint>() : null;
                    @return.swfPrecision = spriteModel.swfPrecision;
                    @return.textureGroupId      = CheckAndFindReference(spriteModel.textureGroupId, _project, true) as GMTextureGroup;
                    @return.userSetLength = spriteModel.userSetLength;
                    @return.VTile       = spriteModel.VTile;
                    @return.width       = spriteModel.width;

                    // Need to defer the setting of origin for special cases
                    if (eGMSpriteType.Spine == @return.type || eGMSpriteType.SWF == @return.type)
                        SWFAndSpineSprites.Add(@return);
                    else
                        UpdateSpriteOrigin(@return);
                    
                    return @return;
                }

                case "GMSpriteFrame_Model":
                {
                    var frameModel  = model as GMSpriteFrame_Model;
                    var @return     = new GMSpriteFrame();
                    InProgress.Push(new Guid2Resource(id, @return));

                    // A frame owns one composite bitmap and its layer images. Both have FrameId
                    // pointed back at this frame, and the composite is named 'imported' with no
                    // layer.
                    @return.name            = frameModel.id.ToString();
                    @return.compositeImage  = CheckAndFindReference(frameModel.compositeImage.id, _project, false) as GMSpriteBitmap;
                    @return.compositeImage.name = "imported";
                    @return.compositeImage.FrameId = @return;
                    @return.compositeImage.LayerId = null;
                    ParentLinks.Add(@return.compositeImage, @return);
                    @return.images          = new ResourceList<GMSpriteImage>();
                    foreach (var image in frameModel.images)
                    {
                        var childImage      = CheckAndFindReference(image.id, _project, false) as GMSpriteImage;
                        childImage.FrameId  = @return;
                        // The layer id is resolved without adding. When the sprite has already
                        // converted its layers, this returns the linked layer.
                        childImage.LayerId  = CheckAndFindReference(image.LayerId, _project, false) as GMImageLayer;

                        ParentLinks.Add(childImage, @return);
                        @return.images.Add(childImage);
                    }
                    return @return;
                }

                case "GMSpriteImage_Model":
                {
                    // Images and bitmaps are created empty. The frame that references them fills
                    // in FrameId, LayerId and, for the composite, the name.
                    var image           = new GMSpriteImage();
                    InProgress.Push(new Guid2Resource(id, image));
                    return image;
                }

                case "GMSpriteBitmap_Model":
                {
                    var bitmap          = new GMSpriteBitmap();
                    InProgress.Push(new Guid2Resource(id, bitmap));
                    return bitmap;
                }

                case "GMSequence_Model":
                {
                    var sequenceModel   = model as GMSequence_Model;
                    var @return         = new GMSequence();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name            = sequenceModel.resourceName();
                    @return.playback        = (eSequencePlayback)sequenceModel.playback;
                    @return.playbackSpeed   = sequenceModel.playbackSpeed;
                    @return.playbackSpeedType = (eAnimSpeedType)sequenceModel.playbackSpeedType;
                    @return.backdropHeight  = sequenceModel.backdropHeight;
                    @return.backdropWidth   = sequenceModel.backdropWidth;
                    @return.headPosition    = sequenceModel.headPosition;
                    @return.length          = sequenceModel.length;
                    @return.lockOrigin      = sequenceModel.lockOrigin;
                    @return.showBackdrop    = sequenceModel.showBackdrop;
                    if (null != sequenceModel.visibleRange)
                        @return.visibleRange = new Point(sequenceModel.visibleRange.x, sequenceModel.visibleRange.y);
                    @return.volume          = sequenceModel.volume;
                    @return.xorigin         = sequenceModel.xorigin;
                    @return.yorigin         = sequenceModel.yorigin;

                    // Sequence events start as an empty store, and no event keyframes are carried
                    // over from the model.
                    @return.events          = new KeyframeStore<MessageEventKeyframe>();

                    @return.tracks          = new ResourceList<GMBaseTrack>();
                    if (null != sequenceModel.tracks)
                    {
                        foreach (var track in sequenceModel.tracks)
                        {
                            var gmTrack         = CheckAndFindReference(track.id, _project, false) as GMBaseTrack;
                            ParentLinks.Add(gmTrack, @return);
                            @return.tracks.Add(gmTrack);
                        }
                    }
                    return @return;
                }

                case "GMSpriteFramesTrack_Model":
                {
                    var model2  = model as GMSpriteFramesTrack_Model;
                    var @return = new GMSpriteFramesTrack();
                    InProgress.Push(new Guid2Resource(id, @return));
                    FillBaseTrack(@return, model2, _project);

                    @return.keyframes           = new KeyframeStore<SpriteFrameKeyframe>();

                    // Each keyframe is rebuilt with the same key, stretch and length, and only its
                    // per-channel data is converted. Here each channel's FrameId becomes the
                    // converted sprite frame.
                    foreach (var keyframe in model2.keyframes.Keyframes)
                    {
                        var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                        foreach (var channel in keyframe.Channels)
                        {
                            var frame = CheckAndFindReference(channel.Value.FrameId, _project, false) as GMSpriteFrame;

                            channels.Add(channel.Key, new SpriteFrameKeyframe(frame));
                        }

                        @return.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
                    }

                    return @return;
                }

                case "GMColorTrack_Model":
                {
                    var model2  = model as GMColorTrack_Model;
                    var @return = new GMColourTrack();
                    InProgress.Push(new Guid2Resource(id, @return));
                    FillBaseTrack(@return, model2, _project);

                    @return.keyframes           = new KeyframeStore<ColourKeyframe>();

                    foreach (var keyframe in model2.keyframes.Keyframes)
                    {
                        var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                        foreach (var channel in keyframe.Channels)
                        {
                            // Colour channels store the plain Value of the old colour.
                            channels.Add(channel.Key, new ColourKeyframe() { Colour = channel.Value.Color.Value });
                        }

                        @return.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
                    }

                    return @return;
                }

                case "GMRealTrack_Model":
                {
                    var model2  = model as GMRealTrack_Model;
                    var @return = new GMRealTrack();
                    InProgress.Push(new Guid2Resource(id, @return));
                    FillBaseTrack(@return, model2, _project);

                    @return.keyframes           = new KeyframeStore<RealKeyframe>();

                    foreach (var keyframe in model2.keyframes.Keyframes)
                    {
                        var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                        foreach (var channel in keyframe.Channels)
                        {
                            var value           = channel.Value.RealValue;
                            // IsCurveEmbedded decides whether the curve is added to the project.
                            // A shared curve is added, and an embedded one is only linked.
                            var curveArg        = CheckAndFindReference(channel.Value.AnimCurveId, _project, !channel.Value.IsCurveEmbedded) as GMAnimCurve;
                            RealKeyframe toAdd;
                            if (null != curveArg)
                            {
                                // A channel with a resolvable curve becomes a curve keyframe tied
                                // to this track. Otherwise the keyframe stores the plain real
                                // value.
                                toAdd           = new RealKeyframe(curveArg, false, @return);
                            }
                            else
                            {
                                toAdd           = new RealKeyframe(value);
                            }

                            channels.Add(channel.Key, toAdd);
                        }

                        @return.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
                    }

                    return @return;
                }

                case "GMAudioTrack_Model":
                {
                    var model2  = model as GMAudioTrack_Model;
                    var @return = new GMAudioTrack();
                    InProgress.Push(new Guid2Resource(id, @return));
                    FillBaseTrack(@return, model2, _project);

                    @return.keyframes           = new KeyframeStore<AudioKeyframe>();

                    foreach (var keyframe in model2.keyframes.Keyframes)
                    {
                        var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                        foreach (var channel in keyframe.Channels)
                        {
                            var gmChannel = new AudioKeyframe();

                            // The sound referenced by an audio keyframe is linked without being
                            // added to the project.
                            var sound   = CheckAndFindReference(channel.Value.SoundId, _project, false);
                            gmChannel.Id     = sound;

                            gmChannel.Mode   = (eSoundMode)channel.Value.Mode;

                            channels.Add(channel.Key, gmChannel);
                        }

                        @return.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
                    }

                    return @return;
                }

                case "GMClipMaskTrack_Model":
                {
                    var model2  = model as GMClipMaskTrack_Model;
                    var @return = new GMClipMaskTrack();
                    InProgress.Push(new Guid2Resource(id, @return));
                    FillBaseTrack(@return, model2, _project);
                    return @return;
                }

                case "GMClipMask_Mask_Model":
                {
                    var model2  = model as GMClipMask_Mask_Model;
                    var @return = new GMClipMask_Mask();
                    InProgress.Push(new Guid2Resource(id, @return));
                    FillBaseTrack(@return, model2, _project);
                    return @return;
                }
                case "GMClipMask_Subject_Model":
                    {
                        var model2  = model as GMClipMask_Subject_Model;
                        var @return = new GMClipMask_Subject();
                        InProgress.Push(new Guid2Resource(id, @return));
                        FillBaseTrack(@return, model2, _project);
                        return @return;
                    }

                case "GMSequenceTrack_Model":
                {
                    var model2  = model as GMSequenceTrack_Model;
                    var @return = new GMSequenceTrack();
                    InProgress.Push(new Guid2Resource(id, @return));
                    FillBaseTrack(@return, model2, _project);

                    @return.keyframes           = new KeyframeStore<AssetSequenceKeyframe>();

                    foreach (var keyframe in model2.keyframes.Keyframes)
                    {
                        var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                        foreach (var channel in keyframe.Channels)
                        {
                            // Referenced sequences are resolved with adding enabled, so a sequence
                            // reached only through this track is added to the project here.
                            var sequence = CheckAndFindReference(channel.Value.Guid, _project, true) as GMSequence;

                            channels.Add(channel.Key, new AssetSequenceKeyframe(sequence));
                        }

                        @return.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
                    }

                    return @return;
                }

                case "GMGraphicTrack_Model":
                {
                    var model2  = model as GMGraphicTrack_Model;
                    var @return = new GMGraphicTrack();
                    InProgress.Push(new Guid2Resource(id, @return));
                    FillBaseTrack(@return, model2, _project);

                    @return.keyframes           = new KeyframeStore<AssetSpriteKeyframe>();

                    foreach (var keyframe in model2.keyframes.Keyframes)
                    {
                        var channels = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                        foreach (var channel in keyframe.Channels)
                        {
                            // Graphic-track sprites are resolved without adding.
                            var sprite = CheckAndFindReference(channel.Value.Guid, _project, false) as GMSprite;

                            channels.Add(channel.Key, new AssetSpriteKeyframe(sprite));
                        }

                        @return.keyframes.Add(keyframe.Key, channels, keyframe.Stretch, keyframe.Length);
                    }

                    return @return;
                }

                case "GMGroupTrack_Model":
                {
                    var model2  = model as GMGroupTrack_Model;
                    var @return = new GMGroupTrack();
                    InProgress.Push(new Guid2Resource(id, @return));
                    FillBaseTrack(@return, model2, _project);

                    return @return;
                }

                case "GMTextureGroup_Model":
                {
                    var texModel        = model as GMTextureGroup_Model;
                    var @return         = new GMTextureGroup();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = texModel.groupName;
                    @return.autocrop    = texModel.autocrop;
                    @return.border      = texModel.border;
                    @return.isScaled    = texModel.scaled;
                    @return.mipsToGenerate  = texModel.mipsToGenerate;
                    @return.targets     = texModel.targets;
                    // The parent texture group is resolved without adding it to the project.
                    @return.groupParent = CheckAndFindReference(texModel.groupParent, _project, false) as GMTextureGroup;
                    return @return;
                }

                case "GMTileAnimation_Model":
                {
                    var animModel       = model as GMTileAnimation_Model;
                    var @return         = new GMTileAnimation();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = animModel.name;
                    @return.frames      = animModel.frames;
                    return @return;
                }

                case "GMTileSet_Model":
                {
                    var tileModel       = model as GMTileSet_Model;
                    var @return         = new GMTileSet();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = tileModel.resourceName();

                    @return.autoTileSets = new ResourceList<GMAutoTileSet>();
                    foreach (var atile in tileModel.auto_tile_sets)
                    {
                        var childTile   = CheckAndFindReference(atile.id, _project, false) as GMAutoTileSet;
                        ParentLinks.Add(childTile, @return);
                        @return.autoTileSets.Add(childTile);
                    }

                    @return.macroPageTiles = new TileMap(tileModel.macroPageTiles.Tiles);
                    @return.out_tilehborder = tileModel.out_tilehborder;
                    @return.out_tilevborder = tileModel.out_tilevborder;
                    @return.out_columns     = tileModel.out_columns;
                    @return.spriteId        = CheckAndFindReference(tileModel.spriteId, _project, true) as GMSprite;
                    @return.spriteNoExport  = tileModel.sprite_no_export;
                    @return.textureGroupId  = CheckAndFindReference(tileModel.textureGroupId, _project, true) as GMTextureGroup;
                    // The tile animation is rebuilt from the old animation's frame data.
                    @return.tileAnimation   = new TileAnimation(tileModel.tile_animation.GetFrameData());

                    @return.tileAnimationFrames = new ResourceList<GMTileAnimation>();
                    foreach (var frame in tileModel.tile_animation_frames)
                    {
                        var childFrame  = CheckAndFindReference(frame.id, _project, false) as GMTileAnimation;
                        ParentLinks.Add(childFrame, @return);
                        @return.tileAnimationFrames.Add(childFrame);
                    }

                    @return.tileAnimationSpeed = tileModel.tile_animation_speed;
                    @return.tileHeight      = tileModel.tileheight;
                    @return.tilehsep        = tileModel.tilehsep;
                    @return.tilevsep        = tileModel.tilevsep;
                    @return.tileWidth       = tileModel.tilewidth;
                    @return.tilexoff        = tileModel.tilexoff;
                    @return.tileyoff        = tileModel.tileyoff;
                    @return.tile_count      = tileModel.tile_count;
                
                    // Copy the Tileset
                    {
                        // The tileset image is written as output_tileset.png in the tileset's
                        // directory.
                        var outPath         = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory(), "output_tileset.png");
                        // Copies only when the result of the FileExists check at the source path
                        // is 0.
                        if ((int)FileSystem.FileExists(ResourceManager.GetTileMapPath(tileModel.id)).wait() == 0)
                        {
                            globalAction.CopyFile(ResourceManager.GetTileMapPath(tileModel.id), outPath);
                        }
                    }

                    return @return;
                }

                case "GMTimeline_Model":
                {
                    var model2          = model as GMTimeline_Model;
                    var @return         = new GMTimeline();
                    InProgress.Push(new Guid2Resource(id, @return));

                    @return.name        = model2.resourceName();
                    // Each moment's event is converted without being added, then detached from its
                    // parent. Its code is written to moment_<n>.gml in the timeline directory, so
                    // moment 30 goes to moment_30.gml. ParentLinks records the moment, not the
                    // event, under the timeline.
                    foreach (var mmt in model2.momentList)
                    {
                        var newMoment       = new GMMoment();
                        newMoment.moment    = mmt.moment;

                        newMoment.evnt      = CheckAndFindReference(mmt.evnt.id, _project, false) as GMEvent;
                        newMoment.evnt.parent = null;       // parent to timeline below, not to object.

                        var outPath         = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), @return.GetDirectory(), "moment_" + mmt.moment.ToString() + ".gml");
                        string inPath       = ResourceManager.GetTimelineCodePath(model2.id, mmt.evnt.id);
                        if (newMoment.evnt.isDnD)
                            ConvertDnDApplyTos("moment", inPath, outPath);
                        else
                            globalAction.CopyFile(inPath, outPath);

                        ParentLinks.Add(newMoment, @return);
                        @return.momentList.Add(newMoment);
                    }

                    return @return;
                }

                default:
                {
                    // Fallback for model types with no converter. Like the other branches,
                    // it pushes onto InProgress.
                    var unknown = new DummyResource();
                    InProgress.Push(new Guid2Resource(id, unknown));
                    // When the model is not a resource model, the name falls back to a new random
                    // guid string. When the model name is known, it is also added as a tag.
                    if (null != resourceModel)
                        unknown.name = resourceModel.resourceName();
                    else
                        unknown.name = Guid.NewGuid().ToString();
                        
                    if (null != resourceModel)
                        unknown.AddTag(resourceModel.modelName);

                    StudioConsole.WriteLine("Dummy Resource for "+ unknown.name + " of type " + ((null != resourceModel) ? resourceModel.modelName : "Unknown"));
                    return unknown;
                }
            }
        }

        /// <summary>
        /// Copies a code file to _destPath, replacing each guid used in a DnD apply-to entry with
        /// the name of the converted resource it refers to. Reading, directory creation and writing
        /// are all waited on, so the file exists when this returns. A read error leaves srcFile as
        /// string.Empty, and that text is what gets written.
        /// </summary>
        private static void ConvertDnDApplyTos(string _funcName, string _srcFile, string _destPath)
        {
            string srcFile = string.Empty;
            FileSystem.ReadText(_srcFile, (_result, _userData) =>
            {
                srcFile = _result as string;
            }, (_error, _message, _userData) => { }, 0, null, null).wait();

            // The parse only collects doc entries. The output is built by plain text replacement
            // on the raw source.
            GMLInfo info = TextEditor.GMLParserFactory.New().Parse(srcFile, _srcFile, _funcName, false, false, false);

            Dictionary<string, string> replacements = new Dictionary<string, string>();

            // Find and grab every instance of
            foreach (var dndEntry in info.m_docEntries)
            {
                if (GMLLexer.EDocTypes.DnDApplyTo == dndEntry.Type)
                {
                    Guid guid = Guid.Empty;
                    // 'self' and 'other' are left as written. Any other value that Guid's
                    // constructor cannot parse throws, is caught, and leaves guid empty, so that
                    // entry is ignored.
                    if (dndEntry.Value != "other" && dndEntry.Value != "self")
                    {
                        try
                        {
                            guid = new Guid(dndEntry.Value);
                        }
                        catch (Exception)
                        {
                            // Not an error, we just don't need to deal with the non-guid cases
                        }
                    }

                    // Resolving a guid may convert the referenced resource and add it to the
                    // project if the conversion has not reached it yet.
                    if (Guid.Empty != guid)
                    {
                        // Find & Grab the guid's resource
                        ResourceBase resFromGuid = CheckAndFindReference(guid, mProject);
                        string nameToReplace = resFromGuid?.name;

                        // Do the mapping
                        string currReplaceName;
                        // The key is the guid text exactly as written in the file, so each
                        // spelling is mapped once. A later entry resolving to a different name is
                        // only logged, and the first name is kept.
                        if (replacements.TryGetValue(dndEntry.Value, out currReplaceName))
                        {
                            if (currReplaceName != nameToReplace)
                            {
                                StudioConsole.WriteLine("DnDApplyTo: found a resource with two different names. GUID: " + dndEntry.Value.ToString() + ", Existing: " + currReplaceName + ", Expected: " + nameToReplace);
                            }
                        }
                        else
                        {
                            replacements.Add(dndEntry.Value, nameToReplace);
                        }
                    }
                }
            }

            // Replace all instances of the guids in the file
            foreach (var kv in replacements)
            {
                // The replacement covers the whole file, not just the apply-to lines. A guid that
                // resolved to no resource has a null replacement, and string.Replace with a null
                // new value removes every occurrence.
                srcFile = srcFile.Replace(kv.Key, kv.Value);
            }
            
            // Creates the destination folder first, so nested output paths such as rooms/<room>/
            // can be written.
            FileSystem.CreateDirectory(Path.GetDirectoryName(_destPath)).wait();
            FileSystem.WriteText(_destPath, srcFile, eFileMode.Create).wait();
        }

        /// <summary>
        /// Phases of the line copy in ConvertScript: leading doc comments, then the generated
        /// function header, then the body. The loop does nothing in InsertFunctionEpilog; the
        /// closing brace is written afterwards by AddPostFunctionComment.
        /// </summary>
        private enum eCopyState
        {
            JSDocComments,
            InsertFunctionProlog,
            Body,
            InsertFunctionEpilog
        }
        /// <summary>
        /// Wraps a script's code in a function named _funcName, with one argumentN parameter per
        /// old argument. Scripts with DnD info also get a DnD header for the wrapper. Source and
        /// destination may be the same file, because the whole source is read into memory before
        /// anything is written.
        /// </summary>
        private static void ConvertScript(string _funcName, string _srcName, string _destName)
        {
            string srcFile = string.Empty;
            FileSystem.ReadText(_srcName, (_result, _userData) =>
            {
                srcFile = _result as string;
            }, (_error, _message, _userData) => { }, 0, null, null).wait();

            // Convert the info from oldInfo
            var info = TextEditor.GMLParserFactory.New().Parse(srcFile, _srcName, _funcName, false, false, false);
            // '\r\n' is listed before '\r', so a CRLF pair counts as one line break and not two.
            // Split matches separators in array order at each position.
            string[] lines = srcFile.Split(new string[] { "\r\n", "\n\r", "\r", "\n" }, System.StringSplitOptions.None);

            bool hasDnDInfo = false;
            int argCount = 0;
            List<int> finalHashLine = new List<int>();
            bool hadParentLastLine = false;
            int lastHashEndLine = -1;

            // First fetch the number of DnD functions in the script and the parent line ids
            foreach (var dndEntry in info.m_docEntries)
            {
                switch (dndEntry.Type)
                {
                    case GMLLexer.EDocTypes.DnDAction:
                        argCount++;
                        // lastHashEndLine is not reset after being recorded. Several actions in a
                        // row with no new hash can add the same line more than once.
                        if (lastHashEndLine != -1)
                        {
                            if (!hadParentLastLine)
                            {
                                finalHashLine.Add(lastHashEndLine);
                            }
                        }
                        hadParentLastLine = false;

                        break;
                    case GMLLexer.EDocTypes.DnDParent:
                        hadParentLastLine = true;
                        break;
                    case GMLLexer.EDocTypes.DnDHash:
                        lastHashEndLine = dndEntry.RI.start.m_line;
                        break;
                    case GMLLexer.EDocTypes.DnDBreakpoint:
                    // Only these entry types set hasDnDInfo. A script whose entries are all
                    // DnDAction, DnDParent or DnDHash gets no DnD header.
                    case GMLLexer.EDocTypes.DnDDisabled:
                    case GMLLexer.EDocTypes.DnDGroup:
                    case GMLLexer.EDocTypes.DnDArgument:
                    case GMLLexer.EDocTypes.DnDSaveInfo:
                    case GMLLexer.EDocTypes.DnDApplyTo:
                    case GMLLexer.EDocTypes.DnDVersion:
                    case GMLLexer.EDocTypes.DnDInput:
                    case GMLLexer.EDocTypes.DnDComment:
                    case GMLLexer.EDocTypes.DnDMaxEntry:
                    {
                        hasDnDInfo = true;
                        break;
                    }
                }
            }

            // Don't forget about the last line, if it didn't end with a parent field
            if (lastHashEndLine != -1)
            {
                if (!hadParentLastLine)
                {
                    finalHashLine.Add(lastHashEndLine);
                }
            }

            // Random.Next returns a non-negative int, written as 8 upper-case hex digits:
            // 305419896 gives '12345678'. The same value goes into the header and into every
            // DnDParent line written below, which ties those lines to the new header.
            System.Random rnd = new System.Random();
            string hash = string.Format("{0:X8}", rnd.Next());

            bool hasAddedFunction = false;
            eCopyState state = eCopyState.JSDocComments;
            StringBuilder output = new StringBuilder();

            for (int l = 0; l < lines.Length; ++l)
            {
                // Trimming only the start lets the '///', '#' and empty checks ignore indentation,
                // while lines[l] is still written out untrimmed.
                string currTrimLine = lines[l].TrimStart();

                switch (state)
                {
                    case eCopyState.JSDocComments:
                    {
                        // strip out every line until we get to one that is closing a function
                        if (currTrimLine.StartsWith("///") && !currTrimLine.Contains("@DnD"))
                        {
                            // Leading '///' lines without '@DnD' are copied unchanged ahead of the
                            // function header. The first other line, including a blank one, ends
                            // this phase.
                            output.AppendLine(lines[l]);
                            continue;
                        }

                        // goto case sends the line that ended the doc block through the header and
                        // on into the body, so that line is still copied.
                        state = eCopyState.InsertFunctionProlog;
                        goto case eCopyState.InsertFunctionProlog;
                    }
                    
                    case eCopyState.InsertFunctionProlog:
                    {
                        // This count sets both the DnD input count and the number of argumentN
                        // parameters in the header.
                        int funcArgCount = info.GetOldNumArgumentsForScript();

                        if (hasDnDInfo)
                        {
                            output.AppendFormat("///@DnDAction : EvdaRen Games.Common.Function");
                            output.AppendLine();
                            output.AppendFormat("///@DnDVersion : 1");
                            output.AppendLine();
                            output.AppendFormat("///@DnDHash : {0}", hash);
                            output.AppendLine();
                            output.AppendFormat("///@DnDInput : {0}", funcArgCount);
                            output.AppendLine();
                            output.AppendFormat("///@DnDArgument : \"funcName\" \"{0}\"", _funcName);
                            output.AppendLine();
                            // Argument entries are named arg, arg_1, arg_2 and so on, with values
                            // argument0, argument1 and so on. Three arguments give "arg"
                            // "argument0", "arg_1" "argument1" and "arg_2" "argument2".
                            for (int i = 0; i < funcArgCount; ++i)
                            {
                                output.AppendFormat("///@DnDArgument : \"arg{0}\" \"argument{1}\"", i == 0 ? "" : string.Format("_{0}", i), i);
                                output.AppendLine();
                            }
                        }
                        // With two arguments and the name scr_move, the header line reads
                        // 'function scr_move(argument0, argument1) {'.
                        output.AppendFormat("function {0}(", _funcName);
                        hasAddedFunction = true;
                        for (int i = 0; i < funcArgCount; ++i)
                        {
                            if (i != 0)
                                output.Append(", ");

                            output.AppendFormat("argument{0}", i);
                        }
                        output.AppendLine(") {");

                        state = eCopyState.Body;
                        goto case eCopyState.Body;
                    }

                    case eCopyState.Body:
                    {
                        // Do any conversion new->old here
                        if (!currTrimLine.StartsWith("#") && !string.IsNullOrEmpty(currTrimLine))
                        {
                            // Body lines get one leading tab unless they are empty after trimming
                            // or start with '#'. Those are copied without indentation.
                            output.Append("\t");
                        }

                        output.AppendLine(lines[l]);

                        // l + 1 turns the zero-based index into the one-based line number that
                        // finalHashLine is compared against. After such a line, a DnDParent entry
                        // carrying the new hash is written.
                        if (finalHashLine.Contains(l + 1))
                        {
                            output.Append("\t");
                            // The text before the old '///' on that line is reused as a prefix,
                            // minus the character just before the '///'. Nothing is added when the
                            // line starts with '///'.
                            int startOfComment = lines[l].IndexOf("///");
                            if (startOfComment > 0)
                                output.Append(lines[l].Substring(0, startOfComment-1));
                            output.AppendFormat("/// @DnDParent : {0}", hash);
                            output.AppendLine();
                        }

                        continue;
                    }

                    // No line ever enters this state, because Body continues the loop on every
                    // line.
                    case eCopyState.InsertFunctionEpilog:
                        break;
                }
            }

            // Local function run once after the loop. It appends a blank line, then an end marker
            // when needed, then the closing brace if the header was written. A source made only of
            // plain '///' lines never reaches the header, so it gets no brace.
            void AddPostFunctionComment()
            {
                output.AppendLine();
                int oldNumComments = info.m_comments.Count;
                if (oldNumComments > 0)
                {
                    var comment = info.m_comments[oldNumComments - 1];
                    int end = srcFile.Length;
                    if (comment.end_index > end && srcFile[comment.start_index] == '/' && srcFile[comment.start_index + 1] == '*')
                    // it appears to have been dirrupted
                    output.AppendFormat("/* end {0} */", _funcName);
                }
                if (hasAddedFunction)
                {
                    output.AppendLine();
                    output.AppendLine("}");
                }
            }
            AddPostFunctionComment();
            
            // The whole output replaces the destination file in one write, which is why the DnD
            // path can read and write the same file.
            FileSystem.CreateDirectory(Path.GetDirectoryName(_destName)).wait();
            FileSystem.WriteText(_destName, output.ToString(), eFileMode.Create).wait();
        }

        /// <summary>
        /// Creates the new options object for a known modelName and copies every matching public
        /// property onto it by reflection. It then copies the old options folder and, for main
        /// options, pulls in audio and texture groups. Unknown types, including 'GMLicence', return
        /// null before anything is pushed, so no AddLink is owed for them.
        /// </summary>
        private static ResourceBase ConvertOptions(GMOptionsBase_Model _model, GMResourceInfo_Model _info)
        {
            ResourceBase outputModel = null;

            switch (_model.modelName)
            {
                case "GMAmazonFireOptions":
                    outputModel = new GMAmazonFireOptions();
                    break;
                case "GMAndroidOptions":
                    outputModel = new GMAndroidOptions();
                    break;
                case "GMHtml5Options":
                    outputModel = new GMHtml5Options();
                    break;
                case "GMiOSOptions":
                    outputModel = new GMiOSOptions();
                    break;
                case "GMLinuxOptions":
                    outputModel = new GMLinuxOptions();
                    break;
                case "GMMacOptions":
                    outputModel = new GMMacOptions();
                    break;
                case "GMMainOptions":
                    outputModel = new GMMainOptions();
                    break;
                case "GMPS4Options":
                    outputModel = new GMPS4Options();
                    break;
                case "GMPS5Options":
                    outputModel = new GMPS5Options();
                    break;
                case "GMSwitchOptions":
                    outputModel = new GMSwitchOptions();
                    break;
                case "GMtvOSOptions":
                    outputModel = new GMtvOSOptions();
                    break;
                case "GMWindowsOptions":
                    outputModel = new GMWindowsOptions();
                    break;
                case "GMXboxSeriesXSOptions":
                    outputModel = new GMXboxSeriesXSOptions();
                    break;
                case "GMWasmOptions":
                    outputModel = new GMWasmOptions();
                    break;
                case "GMOperaGXOptions":
                    outputModel = new GMOperaGXOptions();
                    break;
                case "GMLicence":
                default:
                    NorraVio.BreakDebugger("Unknown options type: " + _model.modelName);
                    return null;
            }
            InProgress.Push(new Guid2Resource(_model.id, outputModel));

            // Convert the proporties
            foreach (var modelProp in _model.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                // Only properties declared directly on each concrete type are compared, not
                // inherited ones, and names must match exactly. A model property with no
                // same-named counterpart is skipped.
                var modelMethod = modelProp.GetMethod;
                foreach (var resourceProp in outputModel.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    if (resourceProp.Name == modelProp.Name)
                    {
                        var resourceMethod = resourceProp.SetMethod;

                        var obj = modelMethod.Invoke(_model, null);
                        // BuildVersion values are stored as their string form and Colour values as
                        // their Value. Everything else is passed through as the same object.
                        if (obj is BuildVersion)
                            resourceMethod.Invoke(outputModel, new object[] { (obj as BuildVersion).ToString() });
                        else if (obj is Colour)
                            resourceMethod.Invoke(outputModel, new object[] { (obj as Colour).Value });
                        else
                            resourceMethod.Invoke(outputModel, new object[] { obj });

                        // Stops at the first same-named property, since names are unique within
                        // one type's declared properties.
                        break;
                    }
                }
            }

            // Set the local name correctly, to match the folder
            outputModel.name = _model.name;

            // PROJECT CONVERSION: Copy files for each options type...
            // Copy out each directory for options
            string modelName = _model.modelName.Replace("GM", "");
            // The folder name is the model name with 'GM' and 'Options' removed wherever they
            // occur, then lower-cased. 'GMAndroidOptions' becomes 'android', and 'GMMainOptions'
            // becomes 'main'.
            modelName = modelName.Replace("Options", "");
            modelName = modelName.ToLower();
            // The new options folder is options/<name> beside the new project file. Its source is
            // the same relative folder beside the old project file.
            string destPath         = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(mProject)), "options", modelName);

            // We need to determine the relative to the importer and original project
            string srcPath              = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ResourceManager.GetFullProjectPath(ResourceManager.ProjectController)), "options", modelName);
            
            // Check if the directory exists
            if (FileIO.CheckFolderExists(srcPath))
            {
                // Copied only if the old folder exists, using its own source control action, which
                // is ended straight away.
                var pathAction  = new SourceControlAction("ProjectConversion::Copy " + _model.name + " Options");
                pathAction.CopyDirectory(srcPath, destPath);
                pathAction.End(true);
            }

            // Handle Audio Group imports
            var mainOption                      = _model as GMMainOptions_Model;
            // Audio groups are resolved without adding and then added explicitly. Texture groups
            // are resolved with adding enabled. In both loops, config deltas are applied only when
            // the explicit AddResourceToProject call reports success.
            if (null != mainOption)
            {
                foreach (var group in mainOption.audio_options.audioGroups)
                {
                    var mRe                 = CheckAndFindReference(group.id, mProject, false);
                    if (ProjectManager.AddResourceToProject(mProject, mRe, null, false))
                        SetupResourceConfigs(mRe, group.id, GetPropertyRemaps(mRe.GetType()));
                }

                foreach (var group in mainOption.graphics_options.textureGroups)
                {
                    var mRe                 = CheckAndFindReference(group.id, mProject, true);
                    if (ProjectManager.AddResourceToProject(mProject, mRe, null, false))
                        SetupResourceConfigs(mRe, group.id, GetPropertyRemaps(mRe.GetType()));
                }
            }

            return outputModel;
        }

        /// <summary>
        /// During FixFolders, sets the parent of one converted resource and gives it the next order
        /// index. It also names folders and recurses into folder children and into a room's '-room'
        /// folder. It returns the resource, or null when nothing is parented.
        /// </summary>
        private static ResourceBase ParentResource(Guid _child, ResourceBase _parent, GMProject _project, string _withTag = null)
        {
            var childModel              = ResourceManager.RetrieveResource(_child);
            var childFolderModel        = childModel as GMFolder_Model;
            if (null == childModel)
            {
                StudioConsole.WriteLine("ResourceConversion.ParentResource: child with id '" + _child.ToString() + "' on parent folder with name: '" + _parent.name + "' has no model");
                return null;
            }
            // Resolved with adding enabled, so a tree entry not yet converted is converted and
            // added here.
            var childRes                = CheckAndFindReference(_child, _project);

            if (null != childRes)
            {
                // Options and included files are left unparented, and null is returned for them.
                if (typeof(GMOptionsBase).IsAssignableFrom(childRes.GetType()) || childRes.GetType() == typeof(GMIncludedFile))
                {
                    // Don't parent options, we've created custom folders for their directories
                    return null;
                }

                var childRoom           = childModel.controller as GMRoom_Controller;

                childRes.parent         = _parent;

                if (null != _withTag)
                    childRes.AddTag(_withTag);

                // The index equals the number of entries so far, so the first three resources
                // visited get 0, 1 and 2. A resource visited again leaves the count unchanged and
                // takes that count as its new index.
                ResourceOrderMap[childRes] = ResourceOrderMap.Count<KeyValuePair<ResourceBase, int>>();     // use existing count in case some of the resources can't be added

                if (null != childFolderModel)
                {
                    string name;
                    // A localised name is used only when its key exists in Language. Otherwise
                    // each '/' in the folder name becomes '_', so 'Sprites/UI' becomes
                    // 'Sprites_UI'.
                    if (!string.IsNullOrEmpty(childFolderModel.localisedFolderName) && Language.HasString(childFolderModel.localisedFolderName))
                        name = Language.GetString(childFolderModel.localisedFolderName);
                    else
                        name                = childFolderModel.folderName.Replace('/', '_');

                    childRes.name           = name;

                    // Children are parented to this folder with the same tag, depth first, so
                    // their order indexes follow this folder's.
                    foreach (var kid in childFolderModel.children)
                        ParentResource(kid, childRes, _project, _withTag);
                }

                // Catch the rooms
                if (null != childRoom)
                {
                    // The room's '<roomId>-room' folder is parented beside the room, under the
                    // same parent, and renamed to the room's name.
                    var roomFolder          = ResourceManager.RetrieveResourceByName(childRoom.id.ToString() + "-room") as GMFolder_Controller;
                    if (null != roomFolder)
                    {
                        var folderRes       = ParentResource(roomFolder.id, _parent, _project, _withTag);
                        // Name the room's folder after the room
                        folderRes.name      = childRoom.name;
                    }
                }
            }
            // Ignore the special cases
            else if (null != childFolderModel &&
                     ("GMNineSlice" == childFolderModel.filterType || "GMAudioEmitter" == childFolderModel.filterType ||
                      "GMParticleSystem" == childFolderModel.filterType || "GMAnimCurve" == childFolderModel.filterType ||
                      "GMIncludedFile" == childFolderModel.filterType))
            {
                // SKIP
            }
            else
            {
                // Any other child that could not be converted triggers NorraVio.BreakDebugger, and
                // null is returned.
                NorraVio.BreakDebugger("Cannot find " + childModel.modelName);
            }
            return childRes;
        }

        /// <summary>
        /// Resolves an old id to its new resource. An empty guid gives null. An id still under
        /// construction returns its InProgress object, which is what stops reference cycles. A
        /// linked id returns its resource. A texture or audio group matching an existing project
        /// group by name reuses that group. Otherwise the id is converted, optionally added, and
        /// linked.
        /// </summary>
        private static ResourceBase CheckAndFindReference(Guid _id, GMProject _project, bool _addToProject = true)
        {
            if (Guid.Empty == _id)
                return null;

            // ToList lists the stack from top to bottom, so Find returns the innermost in-progress
            // entry for this id.
            var imp                 = InProgress.ToList().Find(x => x.guid == _id);
            if (null != imp)
                return imp.res;

            ResourceBase res        = null;
            if (ResourceLinks.TryGetValue(_id, out res) && null != res)
                return res;

            // Special cases for nullable references, and default groups
            var model               = IDE.ms_ModelManager.FindObject<ModelBase>(_id);
            // Groups are matched by groupName against groups already on the project, such as those
            // brought in by ConvertOptions, before any new conversion is tried.
            var group               = model as GMBaseGroup_Model;
            if (null != group)
            {
                if (group is GMTextureGroup_Model)
                {
                    res             = _project.TextureGroups.Find(x => x.name == group.groupName);
                }
                else if (group is GMAudioGroup_Model)
                {
                    res             = _project.AudioGroups.Find(x => x.name == group.groupName);
                }
            }
            if (null != res)
                return res;

            // Create the resource that we don't have a link for.
            var converted            = ConvertResource(_id, _project);
            // A group that cannot be converted falls back to the project's first group of that
            // kind, or null when there is none. Any other id that cannot be converted gives null.
            if (null == converted)
            {
                // Some settings are null by design, like parentIds
                if (null != group)
                {
                    if (group is GMTextureGroup_Model)
                        return _project.TextureGroups.FirstOrDefault();
                    else if (group is GMAudioGroup_Model)
                        return _project.AudioGroups.FirstOrDefault();
                }
                return null;
            }

            // Callers pass false for children they keep in their own lists and record in
            // ParentLinks. Such results are linked but never passed to AddResourceToProject.
            if (_addToProject)
            {
                if (ProjectManager.AddResourceToProject(_project, converted, null, false))
                    SetupResourceConfigs(converted, _id, GetPropertyRemaps(converted.GetType()));
                else
                    NorraVio.BreakDebugger("Already have this resource on the project?");
            }

            // This must be last, because we validate this against already added links
            AddLink(converted, _id);
            return converted;
        }

        /// <summary>
        /// Copies the fields every track type shares, then converts child tracks and events without
        /// adding them and records the track as their parent. A null child list on the model leaves
        /// the matching list on the track unset. Modifiers are replaced with a new empty dictionary
        /// on every call.
        /// </summary>
        private static GMBaseTrack FillBaseTrack(GMBaseTrack _track, GMBaseTrack_Model _model, GMProject _project)
        {
            _track.name             = _model.name;
            _track.builtinName      = (eBuiltinTrack)_model.builtinName;
            _track.traits           = (eTrackTraits)_model.traits;
            _track.interpolation    = (eInterpolationMode)_model.interpolation;

            if (null != _model.tracks)
            {
                _track.tracks       = new ResourceList<GMBaseTrack>();
                foreach (var track in _model.tracks)
                {
                    var childTrack  = CheckAndFindReference(track.id, _project, false) as GMBaseTrack;
                    ParentLinks.Add(childTrack, _track);
                    _track.tracks.Add(childTrack);
                }
            }

            if (null != _model.events)
            {
                _track.events   = new ResourceList<GMEvent>();
                foreach (var ev in _model.events)
                {
                    var childEvent = CheckAndFindReference(ev.id, _project, false) as GMEvent;
                    ParentLinks.Add(childEvent, _track);
                    _track.events.Add(childEvent);
                }
            }

            _track.modifiers        = new ResourceDictionary<Type, IModifier>();

            return _track;
        }

        /// <summary>
        /// Creates the configurations, based on the old projects layout, so they can be added to GMProj correctly
        /// </summary>
        /// <param name="_project"></param>
        /// <param name="_oldProject"></param>
        private static void CreateConfigs(GMProject _project, GMProject_Model _oldProject)
        {
            // First create all the config heirarchies
            foreach (string config in _oldProject.configs)
            {
                // Each entry is a ';'-separated chain from the root down to the config, such as
                // 'Base;Release;Steam'. Entries with fewer than two parts, such as the root entry
                // itself, are skipped.
                string[] bits = config.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                if (2 > bits.Length)
                    continue;

                string name = bits[bits.Length - 1];
                string parent = bits[bits.Length - 2];
                // A parent equal to the first configs entry is replaced by 'Default', so the old
                // root's children hang off the new project's Default config.
                if (parent == _oldProject.configs[0])
                    parent = "Default";     // hard typed

                // Make sure we have an unbroken chain of parents to add
                while (!_project.HasConfig(parent))
                {
                    // Missing ancestors are created top down, starting from the nearest one that
                    // exists. For 'Base;Release;Steam' with only Default present, bits[0] maps to
                    // Default, Release is created under it, and the while test then passes.
                    for (int i = bits.Length - 3; i >= 0; i--)
                    {
                        string parent2 = bits[i];
                        if (0 == i && parent2 == _oldProject.configs[0])
                            parent2 = "Default";     // hard typed

                        if (!_project.HasConfig(parent2))
                            continue;

                        while (parent2 != parent)
                        {
                            string above = parent2;
                            parent2 = bits[++i];
                            _project.CreateConfig(parent2, above);
                        }
                        break;
                    }
                }

                // Reached once the parent exists, so each config is created under its immediate
                // parent from the chain.
                _project.CreateConfig(name, parent);
            }
        }

        /// <summary>
        /// Applies each non-inherited config delta of the old model to the new resource. It
        /// switches the project's active config, sets matching properties by reflection, and
        /// switches back to 'Default' at the end. Properties with no match on the new type, after
        /// remapping, are ignored.
        /// </summary>
        private static void SetupResourceConfigs(ResourceBase _res, Guid _id, Dictionary<string, string> _remaps)
        {
            var m = IDE.ms_ModelManager.FindObject<ModelBase>(_id);
            if (null == m)
                return;

            foreach (var configKvp in m.ConfigDeltas)
            {
                // The 'inherited' entry is skipped and never becomes a config switch.
                if ("inherited" == configKvp.Key)
                    continue;
                mProject.SetConfig(configKvp.Key);
                foreach (var kv in configKvp.Value.AsDictionary())
                {
                    var key = kv.Key;
                    // A remapped name replaces the old key before the property lookup. For
                    // example, a GMTextureGroup delta 'scaled' sets isScaled.
                    if (_remaps?.ContainsKey(kv.Key) == true)
                        key = _remaps[kv.Key];

                    var dst = _res.GetType().GetProperty(key);
                    if (null != dst)
                    {
                        // Guid values become the converted resource, which is converted and added
                        // if needed. BuildVersion becomes its string form, and Colour becomes its
                        // Value.
                        if (kv.Value is BuildVersion)
                            dst.SetValue(_res, kv.Value.ToString());
                        else if (kv.Value is Guid)      // guids cause clone issues, as the resources are not cloned
                            dst.SetValue(_res, CheckAndFindReference((Guid)kv.Value, mProject));
                        else if (kv.Value is Colour)
                            dst.SetValue(_res, (kv.Value as Colour).Value);
                        else
                            dst.SetValue(_res, kv.Value);
                    }
                }
            }
            // Restores Default as the active config after each call, so later property writes
            // outside this method go to Default.
            mProject.SetConfig("Default");
        }

        /// <summary>
        /// Flattens a sprite's layer tree to its non-folder layers in depth-first order: [A, F{B,
        /// G{C}}, D] gives [A, B, C, D]. Folder layers are left out, and empty folders contribute
        /// nothing.
        /// </summary>
        private static List<GMImageLayer> GetFlatLayerListModel(GMSprite _res)
        {
            var sprite  = _res as GMSprite;

            // Build a flat layer list
            var layers  = new List<GMImageLayer>();

            if (null == sprite.layers || !sprite.layers.Any())
                return layers;

            foreach (var layer in sprite.layers)
            {
                if (layer is GMImageFolderLayer)
                {
                    var childLayers = GetLayersRecursive(layer as GMImageFolderLayer);
                    if (null != childLayers)
                        layers.AddRange(childLayers);
                }
                else
                    layers.Add(layer);
            }

            return layers;
        }

        /// <summary>
        /// Returns a list of layers under a specific folder layer recursively.
        /// </summary>
        /// <returns>The layers recursive.</returns>
        /// <param name="_res">Res.</param>
        private static List<GMImageLayer> GetLayersRecursive(GMImageFolderLayer _res)
        {
            var layer   = _res as GMImageFolderLayer;
            // Returns null, not an empty list, for a folder with no children, and both callers
            // check for that.
            if (null == layer.layers || 0 == layer.layers.Count)
                return null;

            var layers  = new List<GMImageLayer>();
            foreach (var child in layer.layers)
            {
                if (child is GMImageFolderLayer)
                {
                    var childLayers = GetLayersRecursive(child as GMImageFolderLayer);
                    if (null != childLayers)
                        foreach (var childChild in childLayers)
                            layers.Add(childChild);
                }
                else
                    layers.Add(child);
            }

            return layers;
        }

        /// <summary>
        /// Picks the origin preset whose point matches the sequence origin, among the four corners,
        /// four edge midpoints and the centre, and uses Custom otherwise. Halves use integer
        /// division, so a 33 px width has its centre at x 16. For a 64x32 sprite, (32,16) gives
        /// MiddleCentre, (32,0) gives TopCentre and (10,10) gives Custom.
        /// </summary>
        private static void UpdateSpriteOrigin(GMSprite _res)
        {
            var sprite = _res as GMSprite;
            var sequence = sprite.sequence;

            // Sprites without a sequence keep whatever origin they already have.
            if (null == sequence)
                return;

            int seqX = sequence.xorigin;
            int seqY = sequence.yorigin;
            int width = sprite.width;
            int height = sprite.height;
            int halfWidth = width / 2;
            int halfHeight = height / 2;

            eOrigin newOrigin;

            // Check known points
            if (seqX == 0 && seqY == 0)
            {
                // The checks run in order, so when width or height is 0 the first matching preset
                // wins. For example, with width 0 an origin x of 0 is taken as a Left preset.
                newOrigin = eOrigin.TopLeft;
            }
            else if (seqX == halfWidth && seqY == 0)
            {
                newOrigin = eOrigin.TopCentre;
            }
            else if (seqX == width && seqY == 0)
            {
                newOrigin = eOrigin.TopRight;
            }
            else if (seqX == 0 && seqY == halfHeight)
            {
                newOrigin = eOrigin.MiddleLeft;
            }
            else if (seqX == halfWidth && seqY == halfHeight)
            {
                newOrigin = eOrigin.MiddleCentre;
            }
            else if (seqX == width && seqY == halfHeight)
            {
                newOrigin = eOrigin.MiddleRight;
            }
            else if (seqX == 0 && seqY == height)
            {
                newOrigin = eOrigin.BottomLeft;
            }
            else if (seqX == halfWidth && seqY == height)
            {
                newOrigin = eOrigin.BottomCentre;
            }
            else if (seqX == width && seqY == height)
            {
                newOrigin = eOrigin.BottomRight;
            }
            else
            {
                // Any point off the nine presets, including one outside the sprite bounds, becomes
                // Custom.
                newOrigin = eOrigin.Custom;
            }

            // The origin is written only when it differs from the current value.
            if (sprite.origin != newOrigin)
                sprite.origin = newOrigin;
        }

        #endregion
    }
}
