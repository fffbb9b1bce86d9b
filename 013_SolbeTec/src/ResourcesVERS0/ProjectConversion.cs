/*
 * Builds a new GMProject from the project held in the editor's MVC models, and copies or rewrites
 * each resource's files into the folder of the given save path. Begin walks the resource tree into
 * OrderedResources, sets up the project, its configs and its options, and then calls Update.
 * Update runs a state machine in one pass: convert resources (options first), name the top-level
 * folders, apply the recorded parent links, post-deserialise, order and save. ConvertResource
 * turns one model into its new resource type and resolves each reference through
 * CheckAndFindReference, which converts on demand. The InProgress stack and the ResourceLinks map
 * stop a linked GUID from being converted again, and let circular references return the object
 * still being built. All state is static and is cleared at the end of Update, so conversions run
 * one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SolbeTec.Core;
using SolbeTec.Core.Utils;

using FileError = Core.CoreOS.FileAPI.FileError;
using FileOpCompleteCallback = Core.CoreOS.FileAPI.FileOpCompleteCallback;
using FileOpErrorCallback = Core.CoreOS.FileAPI.FileOpErrorCallback;
using GMLInfo = SolbeTec.GMLParserLibrary.GMLInfo;
using YYDocEntry = SolbeTec.GMLParserLibrary.GMLLexer.YYDocEntry;
using EDocTypes = SolbeTec.GMLParserLibrary.GMLLexer.EDocTypes;
using RangeInfo = SolbeTec.GMLParserLibrary.GMLLexer.RangeInfo;
using System.IO;
using SolbeTec.FileAPI;
using SolbeTec.MVCFormat;
using SolbeTec.MVC.Sequences;
using SolbeTec.GMX;

/*
    * This class takes the project currently loaded in the editor and converts it to a ProjectVERS0 GMProject object.
    * Each resource model is converted to its new resource type, the files belonging to it are copied into the new
    * project folder, folders and parents are fixed up, and the converted project is then saved to disk.
*/
namespace SolbeTec.Resources
{
    using Utils = SolbeTec.Core.Utils;

    /// <summary>
    /// Every member is static, so all calls share one set of maps, lists and stacks. Begin returns
    /// early while isConverting is set, which keeps a second run from adding its entries to a run
    /// in progress. Update resets the shared collections when it finishes.
    /// </summary>
    public static class ProjectConversion
    {
        /// <summary>
        /// Invoked once at the end of Update, after the link collections are cleared. It receives
        /// the converted project and true when the Saving step was reached, and null and false
        /// otherwise.
        /// </summary>
        public delegate void ConversionCallback(GMProject _project, bool _wasSuccessful);

        /// <summary>
        /// Steps of Update's loop, always taken in declared order. Begin moves straight on to
        /// Resources, and reaching End stops the loop. PostDeserialise saves the project and then
        /// hands over to Saving, which only records success and clears the converting flag.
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
        };

        /// <summary>
        /// Phases of ConvertScript's line loop. Plain doc lines at the top are copied in
        /// JSDocComments, the function header is written once in InsertFunctionProlog, and every
        /// later line is copied in Body.
        /// </summary>
        private enum eCopyState
        {
            JSDocComments,
            InsertFunctionProlog,
            Body,
            InsertFunctionEpilog
        };

        /// <summary>
        /// Step that Update will run next. Begin resets it to State.Begin before each run, and a
        /// successful run leaves it at End.
        /// </summary>
        private static State CurrentState = State.Begin;

        /// <summary>
        /// True from Begin until Update returns, whether the run succeeds or throws. While it is
        /// set, further calls to Begin do nothing and never call their callback.
        /// </summary>
        public static bool isConverting { get; private set; } = false;

        /// <summary>
        /// Set to true only when the Saving step runs, and to false in Update's catch block. Update
        /// reads it to choose the callback arguments.
        /// </summary>
        private static bool mIsSuccess = false;
        /// <summary>
        /// When true, Begin stores a default instance of every options type, and Update skips
        /// converting the editor's own options.
        /// </summary>
        private static bool mIsPackageConversion = false;
        /// <summary>
        /// Project under construction. ConvertDnDApplyTos, ConvertOptions and SetupResourceConfigs
        /// take no project argument and read this field, so Begin must set it before any conversion
        /// runs.
        /// </summary>
        private static GMProject mProject;

        /// <summary>
        /// Maps the GUID of each old model to the resource made from it. AddLink fills it, and
        /// object properties are stored directly. ConvertResource returns null for a GUID that is
        /// already present, and CheckAndFindReference returns the stored resource, so a linked
        /// model is never converted again in the same run.
        /// </summary>
        private static Dictionary<Guid, ResourceBase> ResourceLinks = new Dictionary<Guid, ResourceBase>();
        /// <summary>
        /// Child-to-parent pairs recorded while resources are converted, and applied only in the
        /// FixParents step once every resource exists. Dictionary.Add throws on a key that is
        /// already present, and that exception ends the run through Update's catch block.
        /// </summary>
        private static Dictionary<ResourceBase, ResourceBase> ParentLinks = new Dictionary<ResourceBase, ResourceBase>();
        /// <summary>
        /// Events gathered in ConvertResource whose collision object is later assigned from their
        /// own parent, in the FixParents step.
        /// </summary>
        private static List<ResourceBase> SelfCollisionEvents = new List<ResourceBase>();

        /// <summary>
        /// Pairs an old model's GUID with the new resource created for it. The pair is kept on
        /// InProgress while that resource's references are resolved.
        /// </summary>
        private class Guid2Resource
        {
            public Guid2Resource(Guid _guid, ResourceBase _res)
            {
                guid = _guid;
                res = _res;
            }

            public ResourceBase res;
            public Guid guid;
        }

        /// <summary>
        /// Stack of conversions still under way. Each ConvertResource branch pushes its pair before
        /// it resolves references, and AddLink pops the top entry. A reference to a GUID already on
        /// the stack gets the partly built resource, so a chain that leads back to a resource being
        /// converted stops there instead of recursing without end.
        /// </summary>
        private static Stack<Guid2Resource> InProgress = new Stack<Guid2Resource>();

        /// <summary>
        /// Model GUIDs in resource-tree order as FlattenResources produces them, duplicates
        /// included. Update drops the duplicates before converting and clears the list when it
        /// finishes.
        /// </summary>
        private static List<Guid> OrderedResources = new List<Guid>();
        /// <summary>
        /// Position at which ParentResource visited each converted resource, starting at 0.
        /// ResourceOrderSort sorts by it when the project builds its resource order, and the map is
        /// cleared right after that.
        /// </summary>
        private static Dictionary<ResourceBase, int> ResourceOrderMap = new Dictionary<ResourceBase, int>();

        /// <summary>
        /// Sprites of type eGMSpriteType.SWF or eGMSpriteType.Spine whose origin is worked out
        /// after mProject.PostDeserialise, not straight after conversion. The list is emptied once
        /// they are processed.
        /// </summary>
        private static List<GMSprite> SWFAndSpineSprites = new List<GMSprite>();

        /// <summary>
        /// Shared copy action, created at the start of the main resource loop and ended after it.
        /// File copies made by ConvertResource go through it, so that method depends on this field
        /// having been created.
        /// </summary>
        private static SourceControlAction globalAction = null;

        // Certain resource properties needed to be renamed between versions, for these resource types, we
        // need to tell the system which version should map to which
        private static Dictionary<Type, Dictionary<string, string>> PropertyRemaps = new Dictionary<Type, Dictionary<string, string>>()
        {
            { typeof(GMSound), new Dictionary<string,string>()
                {
                    { "audioGroupGuid", "audioGroupId" }
                }
            },
            { typeof(GMTextureGroup), new Dictionary<string,string>()
                {
                    { "scaled", "isScaled" }
                }
            }
        };

        /// <summary>
        /// Looks up remaps by the exact runtime type, with no fallback to base types. A type
        /// without an entry gets a new empty dictionary, so callers never receive null. For
        /// example, GMSound yields audioGroupGuid mapped to audioGroupId, while GMSprite yields an
        /// empty map.
        /// </summary>
        private static Dictionary<string, string> GetPropertyRemaps(Type _type)
        {
            if (!PropertyRemaps.TryGetValue(_type, out Dictionary<string, string> remaps))
                remaps = new Dictionary<string, string>();
            return remaps;
        }
        
        /// <summary>
        /// Depth-first walk that appends GUIDs to OrderedResources. Folders add only their
        /// children, rooms add themselves followed by the contents of their companion folder, and
        /// every other model adds itself. GUIDs with no model are skipped. For a root holding
        /// folder Sprites with spr1 and folder Rooms with rm1, the list becomes spr1, rm1, then
        /// whatever rm1's companion folder holds.
        /// </summary>
        private static void FlattenResources(Guid _id)
        {
            MVC.ModelBase model = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(_id);
            if (model == null)
                return;

            MVCFormat.GMFolder_Controller folderController = model.controller as MVCFormat.GMFolder_Controller;
            MVCFormat.GMRoom_Controller roomController = model.controller as MVCFormat.GMRoom_Controller;
            if (folderController != null)
            {
                foreach (Guid child in folderController.children)
                    FlattenResources(child);
            }
            else if (roomController != null)
            {
                // The companion folder is found by name: the room controller's id followed by
                // "-room". Its contents are listed straight after the room.
                MVCFormat.GMFolder_Controller roomViews = MVC.ResourceManager.RetrieveResourceByName(roomController.id.ToString() + "-room") as MVCFormat.GMFolder_Controller;
                OrderedResources.Add(_id);
                if (roomViews != null)
                    FlattenResources(roomViews.id);

            }
            else
                OrderedResources.Add(_id);
        }

        /// <summary>
        /// Starts a conversion and runs it to completion. Update is called directly, so the whole
        /// run and the callback finish before Begin returns. A call made while a conversion is
        /// running returns at once without calling the callback.
        /// </summary>
        public static void Begin(string _savePath, bool _openProject = true, bool _packageConversion = false, ConversionCallback _cb = null)
        {
            if (isConverting)
                return;

            isConverting = true;

            // When there is no root folder for the Default view, OrderedResources stays empty and
            // the fallback below lists every resource in the project controller instead.
            MVCFormat.GMFolder_Controller root = MVC.ResourceManager.GetRootFolderByViewName("Default");
            if (null != root)
                FlattenResources(root.id);
            
            // The fallback order is simply the key order of the controller's resource dictionary,
            // with no folder or room grouping.
            if (OrderedResources.Count == 0)
                OrderedResources = MVC.ResourceManager.ProjectController.resources.Keys.ToList();

            mProject = new GMProject();
            mProject.name = Utils.FileAPIPath.GetFileNameWithoutExtension(_savePath);
            // Projects flagged as DnD make GMLVisual the default script type; all other projects
            // use GML.
            mProject.defaultScriptType = MVC.ResourceManager.ProjectController.IsDnDProject ? eDefaultScriptType.GMLVisual : eDefaultScriptType.GML;

            mProject.AddOptions(_savePath);

            // Configs are built before any resource is converted, because SetupResourceConfigs
            // switches mProject to the old configs' names while it copies per-config values.
            CreateConfigs(mProject, MVC.ResourceManager.ProjectModel);

            mIsPackageConversion = _packageConversion;
            // Assets in package projects are assumed to be editor implementation details
            // instead of part of the actual project, so don't convert those assets.
            if (mIsPackageConversion)
            {
                // Selects the serialisation metadata of every type that derives from
                // GMOptionsBase. One default instance of each type is created and stored on the
                // project in place of the editor's options.
                IEnumerable<SerialiseMetaData> optionsMeta = SerialiseInfo.MetaData().Where((SerialiseMetaData _meta) => { return _meta.type.IsSubclassOf(typeof(GMOptionsBase)); });
                foreach (SerialiseMetaData meta in optionsMeta)
                {
                    GMOptionsBase defaultOption = EvdaRenActivator.CreateInstance(meta.type) as GMOptionsBase;
                    mProject.AddResourceToStorage(defaultOption, false);
                }
            }

            // The save path is registered first, because every destination path in the conversion
            // is computed from the directory of ProjectInfo.GetProjectPath(mProject).
            ProjectInfo.AddProjectPath(mProject, _savePath);

            CurrentState = State.Begin;
            // ProjectInfo.Converting stays true while resources are converted. PostDeserialise
            // sets it to _openProject, and the Saving step or the catch block sets it back to
            // false.
            ProjectInfo.Converting = true;

            Update(_openProject, _cb);
        }

        /// <summary>
        /// Drives the state machine until End in a single call. An exception from any step is
        /// logged, clears isConverting, mIsSuccess and ProjectInfo.Converting, and leaves the loop.
        /// On either path the links are then cleared, the callback runs, and the conversion flag
        /// and OrderedResources are reset.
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
                            CurrentState = State.Resources;
                            break;

                        case State.Resources:
                            // Options are converted before everything else unless this is a
                            // package conversion. ConvertOptions also adds the audio and texture
                            // groups listed in the main options, so later lookups by group name
                            // find them, and converted sprite graphics can read GMMainOptions for
                            // the game speed.
                            if (!mIsPackageConversion)
                            {
                                List<MVCFormat.GMOptionsBase_Controller> options = MVC.ResourceManager.RetrieveResourceListByType<MVCFormat.GMOptionsBase_Controller>(null);
                                foreach (MVCFormat.GMOptionsBase_Controller option in options)
                                {
                                    // Null comes back when the options were already converted or
                                    // their type is unknown; those entries are skipped.
                                    ResourceBase res = ConvertResource(option.id, mProject);
                                    if (res != null)
                                    {
                                        if (ProjectManager.AddResourceToProject(mProject, res, null, false))
                                        {
                                            AddLink(res, option.id);
                                            SetupResourceConfigs(res, option.id, GetPropertyRemaps(res.GetType()));
                                        }
                                    }
                                }
                            }
                            // The tree walk can list a GUID more than once, so duplicates are
                            // dropped before converting.
                            IEnumerable<Guid> validResources = OrderedResources.Distinct(); // Deal with the excessive resources
                            int resCount = validResources.Count();

                            globalAction = new SourceControlAction("ProjectConversion : CopyFiles", null);

                            // Resources already produced as references of an earlier resource are
                            // in ResourceLinks, so ConvertResource returns null for them and they
                            // are skipped here.
                            foreach (Guid id in validResources)
                            {
                                ResourceBase res = ConvertResource(id, mProject);
                                if (res != null)
                                {
                                    // A resource that the project refuses is removed again and is
                                    // never linked. A successful add records the link and applies
                                    // the old model's per-config values.
                                    if (ProjectManager.AddResourceToProject(mProject, res, null, false))
                                    {
                                        AddLink(res, id);
                                        SetupResourceConfigs(res, id, GetPropertyRemaps(res.GetType()));
                                    }
                                    else
                                        ProjectManager.RemoveResourceFromProject(res);
                                }
                            }
                            // Ends the shared copy action once every resource in the loop has been
                            // converted.
                            globalAction.End(true);

                            CurrentState = State.FixFolders;
                            break;

                        // Places the converted resources into the folder tree and names the
                        // top-level folders. The folder name validator is cleared first and put
                        // back afterwards, so the localised names assigned here are not validated.
                        case State.FixFolders:
                        {
                            List<MVCFormat.GMFolder_Controller> folders = MVC.ResourceManager.RetrieveResourceListByType<MVCFormat.GMFolder_Controller>(null);
                            ValidateResourceName verifyFunc = (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator;
                            (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = null;
                            foreach (MVCFormat.GMFolder_Controller folder in folders)
                            {
                                // Only folders whose filter type is root are processed; their
                                // children are the top-level folders of the old tree.
                                if (folder.filterType == "root")
                                {
                                    // iterate over all the children and fix up the folder names
                                    foreach (Guid child in folder.children)
                                    {
                                        MVCFormat.GMFolder_Model folderModel = MVC.ResourceManager.RetrieveResource(child) as MVCFormat.GMFolder_Model;
                                        // ParentResource parents the whole subtree under the
                                        // project and returns the converted child. It returns null
                                        // for options, included files and folders that produce no
                                        // resource, and those are left as they are.
                                        ResourceBase res = ParentResource(child, mProject, mProject);
                                        if (res != null)
                                        {
                                            string desiredName = "";
                                            // Top-level folders are named by filter type through a
                                            // localised string key. A filter type not listed gives
                                            // an empty key, so the folder keeps the name that
                                            // ParentResource gave it.
                                            switch (folderModel.filterType)
                                            {
                                                case "GMScript":
                                                    desiredName = "ResourceTree_Scripts";
                                                    break;
                                                case "GMSound":
                                                    desiredName = "ResourceTree_Sounds";
                                                    break;                                                
                                                case "GMTileSet":
                                                    desiredName = "ResourceTree_Tilesets";
                                                    break;
                                                case "GMSprite":
                                                    desiredName = "ResourceTree_Sprites";
                                                    break;
                                                case "GMObject":
                                                    desiredName = "ResourceTree_Objects";
                                                    break;
                                                case "GMRoom":
                                                    desiredName = "ResourceTree_Rooms";
                                                    break;
                                                case "GMShader":
                                                    desiredName = "ResourceTree_Shaders";
                                                    break;
                                                case "GMExtension":
                                                    desiredName = "ResourceTree_Extensions";
                                                    break;
                                                case "GMPath":
                                                    desiredName = "ResourceTree_Paths";
                                                    break;
                                                case "GMFont":
                                                    desiredName = "ResourceTree_Fonts";
                                                    break;
                                                case "GMTimeline":
                                                    desiredName = "ResourceTree_Timelines";
                                                    break;
                                                case "GMNotes":
                                                    desiredName = "ResourceTree_Notes";
                                                    break;
                                                case "GMIncludedFile":
                                                    desiredName = "ResourceTree_IncludedFiles";
                                                    break;
                                                case "GMConfig":
                                                    desiredName = "ResourceTree_Configs";
                                                    break;
                                                case "GMOptions":
                                                    desiredName = "ResourceTree_Options";
                                                    break;
                                                default:
                                                    desiredName = "";
                                                    break;
                                            }

                                            if (!string.IsNullOrWhiteSpace(desiredName))
                                            {
                                                string localisedString = Language.GetString(desiredName);
                                                res.name = localisedString;
                                            }

                                        }
                                    }
                                }
                            }
                            (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = verifyFunc;
                            CurrentState = State.FixParents;
                            break;
                        }
                        case State.FixParents:
                            // Applies each recorded pair in both directions: the child's parent is
                            // set, and the parent registers the child through AddReference. This
                            // runs only after every resource has been converted and linked.
                            foreach (var link in ParentLinks)
                            {
                                ResourceBase child = link.Key;
                                ResourceBase parent = link.Value;

                                child.parent = parent;
                                parent.AddReference(child);
                            }

                            // Fix the parents for events - i.e the collisionObject
                            Parallel.ForEach(SelfCollisionEvents, (ResourceBase evnt, ParallelLoopState state) =>
                            {
                                (evnt as GMEvent).collisionObjectId = evnt.parent as GMObject;
                            });

                            // From here on the macros point at the converted project's file and at
                            // its directory.
                            DefaultMacros.ProjectFullFilePath = ProjectInfo.GetProjectPath(mProject);
                            DefaultMacros.ProjectDir = Utils.FileAPIPath.GetDirectoryName(DefaultMacros.ProjectFullFilePath);
                            CurrentState = State.PostDeserialise;
                            break;

                        case State.PostDeserialise:
                            // ProjectInfo.Converting takes the value of _openProject while the
                            // project runs PostDeserialise and is saved.
                            ProjectInfo.Converting = _openProject;
                            mProject.PostDeserialise(mProject);

                            // Deferred sprites get their origin now, after PostDeserialise has run
                            // on the whole project.
                            foreach (GMSprite spr in SWFAndSpineSprites)
                                UpdateSpriteOrigin(spr);
                            SWFAndSpineSprites.Clear();

                            if (!CoreResourcesSupport.UseDefaultFolders)
                            {
                                // Removal happens only when default folders are not in use. The
                                // folder list is copied with ToList before the loop, so folders
                                // can be removed from the project during it.
                                foreach (GMFolder folder in mProject.GetResources(ContainerSorting.FoldersOnly, false).ToList())
                                {
                                    if (!folder.GetResources(ContainerSorting.None, false).Any())
                                    {
                                        Console.WriteLine("Removing empty folder:{0}", folder.name);
                                        ProjectManager.RemoveResourceFromProject(folder);
                                    }
                                }
                            }

                            // Sorts resources by the order in which ParentResource visited them.
                            // The visit map is then cleared so that the next run starts empty.
                            mProject.BuildResourceOrder(mProject, ResourceOrderSort);
                            ResourceOrderMap.Clear();

                            // The state moves to Saving before SaveProject is called, so the next
                            // loop pass records success. If SaveProject throws, the catch block
                            // runs instead and the callback reports failure.
                            CurrentState = State.Saving;

                            CoreResourcesSupport.SaveProject(mProject);
                            break;

                        case State.Saving:
                            ProjectInfo.Converting = false;
                            CurrentState = State.End;
                            mIsSuccess = true;
                            break;
                    };
                }
            }
            catch (Exception e)
            {                
                // Logs the exception. The flags reset here mean the callback below receives null
                // and false.
                Utils.NorraVio.PrintException("Project Conversion Exception", e);
                isConverting = false;
                mIsSuccess = false;
                ProjectInfo.Converting = false;
            }

            // Links, parent pairs, the InProgress stack and self-collision events are cleared on
            // success and on failure alike.
            ClearLinks();

            if (mIsSuccess)
            {
                if (null != _cb)
                    _cb(mProject, true);
            }
            else if (null != _cb)
                _cb(null, false);

            isConverting = false;
            // OrderedResources is cleared here and not in ClearLinks, so the next Begin starts
            // from an empty walk.
            OrderedResources.Clear();
        }

        /// <summary>
        /// The sort key is the visit index from ResourceOrderMap, and a resource that is not in the
        /// map gets 0. OrderBy is stable, so resources A, B and C with indices 2, 0 and none come
        /// out as B, C, A.
        /// </summary>
        private static IEnumerable<ResourceBase> ResourceOrderSort(IEnumerable<ResourceBase> _in)
        {
            return _in.OrderBy((ResourceBase _resId) => {
                int val = 0;
                ResourceOrderMap.TryGetValue(_resId, out val);
                return val;
            });
        }

        /// <summary>
        /// Empties the four link collections. OrderedResources, ResourceOrderMap and
        /// SWFAndSpineSprites are emptied elsewhere in Update.
        /// </summary>
        public static void ClearLinks()
        {
            ResourceLinks.Clear();
            ParentLinks.Clear();
            InProgress.Clear();
            SelfCollisionEvents.Clear();
        }

        /// <summary>
        /// Records the mapping, replacing any earlier one for the GUID, then pops InProgress. The
        /// pop removes whichever entry is on top, so the call must come right after the
        /// ConvertResource call whose push is topmost. A null resource is not stored but still
        /// pops, and popping an empty stack throws InvalidOperationException.
        /// </summary>
        public static void AddLink(ResourceBase idRef, Guid id)
        {
            if (null == idRef)
                Utils.NorraVio.BreakDebugger("should not be adding null idRefs");
            else
                ResourceLinks[id] = idRef;

            InProgress.Pop();
        }

        /// <summary>
        /// Creates the new resource for one old model and returns it without adding it to the
        /// project. Callers add it and then call AddLink to pop the InProgress entry pushed here.
        /// Returns null when the GUID has no model or is already linked. Options go to
        /// ConvertOptions; other models are matched by runtime type name, and any name not listed
        /// becomes a DummyResource.
        /// </summary>
        public static ResourceBase ConvertResource(Guid id, GMProject _project)
        {
            MVC.ModelBase model = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(id);
            MVCFormat.GMResource_Model baseResModel = model as MVCFormat.GMResource_Model;
            MVCFormat.GMResourceInfo_Model rInfoModel = MVC.ResourceManager.GetResourceInfo(id);
            MVCFormat.GMOptionsBase_Model opModel = baseResModel as MVCFormat.GMOptionsBase_Model;

            string resourceType = "";
            if (rInfoModel != null)
                resourceType = rInfoModel.resourcePath;
            if (model == null)
            {
                StudioConsole.WriteLine("ConvertResource: there is no model for the following id: " + id.ToString());
                return null;
            }

            // An already converted GUID yields null, which both callers treat as nothing to add.
            if (ResourceLinks.ContainsKey(id))
                return null;

            // ConvertOptions pushes its own InProgress entry, except for unknown option types, for
            // which it returns null.
            if (opModel != null)
            {
                return ConvertOptions(opModel, rInfoModel);
            }

            // Dispatch is by type name string, so a model subclass with a different name falls
            // through to the DummyResource at the end.
            string modelType = model.GetType().Name;
            switch (modelType)
            {
                case "GMSound_Model":
                {
                    MVCFormat.GMSound_Model snd = model as MVCFormat.GMSound_Model;
                    GMSound sound = new GMSound();
                    // Pushed before any reference is resolved (here the audio group), so a
                    // reference back to this GUID gets this object.
                    InProgress.Push(new Guid2Resource(id, sound));
                        
                    sound.name = snd.resourceName();
                    // The audio group is resolved and added to the project. A group found by name
                    // among the project's audio groups is reused, and a group that cannot be
                    // converted falls back to the project's first one.
                    sound.audioGroupId = CheckAndFindReference(snd.audioGroupGuid, _project) as GMAudioGroup;
                    sound.bitDepth = snd.bitDepth;
                    sound.bitRate = snd.bitRate;
                    sound.compression = snd.kind;
                    sound.preload = snd.preload;
                    sound.sampleRate = snd.sampleRate;
                    sound.type = snd.type;
                    sound.volume = snd.volume;
                    sound.project = _project;

                    // soundFile holds the resource name, and the copy below uses that same name as
                    // the file name inside the sound's directory under the new project directory.
                    sound.soundFile = sound.name;

                    string soundpath = Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project));
                    soundpath = Utils.FileAPIPath.Combine(soundpath, sound.GetDirectory(), sound.name);
                    globalAction.CopyFile(MVC.ResourceManager.GetSoundPath(snd.id), soundpath);

                    return sound;
                }
                case "GMScript_Model":
                {
                    MVCFormat.GMScript_Model scr = model as MVCFormat.GMScript_Model;
                    GMScript script = new GMScript();
                    InProgress.Push(new Guid2Resource(id, script));
   
                    script.name = scr.resourceName();
                
                    script.isCompatibility = scr.IsCompatibility;
                    script.isDnD = scr.IsDnD;

                    // The destination is <name>.gml in the script's directory under the new
                    // project directory.
                    string saveLocation = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), script.GetDirectory(), script.name + ".gml");
                    string srcLocation = MVC.ResourceManager.GetScriptPath(scr.id);
                    // DnD scripts take two passes: ConvertDnDApplyTos writes the file with
                    // apply-to GUIDs replaced by names, then ConvertScript reads that output back
                    // and rewrites it in place as a function. Other scripts go through
                    // ConvertScript only.
                    if (script.isDnD)
                    {
                        ConvertDnDApplyTos(script.name, srcLocation, saveLocation);
                        ConvertScript(script.name, saveLocation, saveLocation);
                    }
                    else
                        ConvertScript(script.name, srcLocation, saveLocation);
                    return script;
                }
                case "GMShader_Model":
                {
                    MVCFormat.GMShader_Model shd = model as MVCFormat.GMShader_Model;
                    GMShader shader = new GMShader();
                    InProgress.Push(new Guid2Resource(id, shader));

                    shader.name = shd.resourceName();

                    // Shader types map one to one, and any other value becomes GLSLES.
                    switch (shd.type)
                    {
                        case MVCFormat.eShaderType.None:
                            shader.type = eShaderType.None;
                            break;
                        case MVCFormat.eShaderType.GLSL:
                            shader.type = eShaderType.GLSL;
                            break;
                        case MVCFormat.eShaderType.GLSLES:
                            shader.type = eShaderType.GLSLES;
                            break;
                        case MVCFormat.eShaderType.HLSL11:
                            shader.type = eShaderType.HLSL11;
                            break;
                        case MVCFormat.eShaderType.PSSL:
                            shader.type = eShaderType.PSSL;
                            break;
                        default:
                            shader.type = eShaderType.GLSLES;
                            break;
                    };

                    string saveLocation = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), shader.GetDirectory(), shader.name);
                    // Fragment and vertex sources are copied side by side as <name>.fsh and
                    // <name>.vsh in the shader's directory.
                    globalAction.CopyFile(MVC.ResourceManager.GetFragmentPath(shd.id), saveLocation + ".fsh" );
                    globalAction.CopyFile(MVC.ResourceManager.GetVertexPath(shd.id), saveLocation + ".vsh" );

                    return shader;
                }
                
                case "GMSprite_Model":
                {
                    MVCFormat.GMSprite_Model spr = model as MVCFormat.GMSprite_Model;
                    GMSprite sprite = new GMSprite();
                    InProgress.Push(new Guid2Resource(id, sprite));

                    sprite.name = spr.resourceName();

                    sprite.bboxMode = (eBboxMode)spr.bboxmode;
                    sprite.bbox_bottom = spr.bbox_bottom;
                    sprite.bbox_left = spr.bbox_left;
                    sprite.bbox_right = spr.bbox_right;
                    sprite.bbox_top = spr.bbox_top;
                    sprite.collisionKind = (eSpriteColKind)spr.colkind;
                    // A precise mask with separate masks per frame becomes PrecisePerFrame; every
                    // other kind is cast directly.
                    if (sprite.collisionKind == eSpriteColKind.Precise && spr.sepmasks)
                    {
                        sprite.collisionKind = eSpriteColKind.PrecisePerFrame;
                    }
                    sprite.collisionTolerance = spr.coltolerance;
                    sprite.edgeFiltering = spr.edgeFiltering;
                    sprite.For3D = spr.For3D;
                    sprite.DynamicTexturePage = spr.DynamicTexturePage;
                    sprite.layers = new ResourceList<GMImageLayer>();
                    sprite.type = spr.type;

                    // Layers are converted without being added to the project, and each is
                    // parented to the sprite directly here.
                    foreach (MVCFormat.GMImageLayer_Model layer in spr.layers)
                    {
                        GMImageLayer res = CheckAndFindReference(layer.id, _project, false) as GMImageLayer;
                        res.parent = sprite;
                        sprite.layers.Add(res);
                    }

                    // Cache off the layer parents so we can verify the sprites that have parents but not actually parented in the project tree
                    {
                        // Only leaf layers are returned, with nested folder layers expanded, so
                        // each image layer is also recorded in ParentLinks under the sprite.
                        // Folder layers themselves get no entry.
                        var allLayerModels = GetFlatLayerListModel(sprite);

                        foreach (var layer in allLayerModels)
                            ParentLinks.Add(layer, sprite);
                    }

                    // The sequence is converted as a child and not as a project resource. The old
                    // sprite must have a sequence, since its id is read directly, and the sequence
                    // is needed later by UpdateSpriteOrigin and by sprite graphics.
                    sprite.sequence = CheckAndFindReference(spr.sequence.id, _project, false) as GMSequence;
                    // Parent the sequence, WE NEED THIS TO EXIST, as a lot of the conversions use it to extract information.
                    ParentLinks.Add(sprite.sequence, sprite);

                    sprite.frameCountIsLength = spr.frameCountIsLength;
                    sprite.frames = new ResourceList<GMSpriteFrame>();
                    if (spr.frames != null)
                    {
                        switch (sprite.type)
                        {
                            // For bitmap sprites, the composite image of each frame is copied to
                            // <frameId>.png in the sprite's directory. Every layer image is copied
                            // to layers/<frameId>/ under its source file name.
                            case eGMSpriteType.Bitmap:
                            {
                                foreach (MVCFormat.GMSpriteFrame_Model frame in spr.frames)
                                {
                                    GMSpriteFrame res = CheckAndFindReference(frame.id, _project, false) as GMSpriteFrame;

                                    string baseSavePath = Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project));
                                    string imageSavePath = Utils.FileAPIPath.Combine(baseSavePath, sprite.GetDirectory(), frame.compositeImage.FrameId + ".png");
                                    globalAction.CopyFile(MVC.ResourceManager.GetImagePath(spr.id, frame.compositeImage.LayerId, frame.compositeImage.FrameId), imageSavePath);

                                    foreach (MVCFormat.GMSpriteImage_Model img in frame.images)
                                    {
                                        string adjustedSavePath = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), sprite.GetDirectory(), "layers", img.FrameId.ToString(), Utils.FileAPIPath.GetFileName(MVC.ResourceManager.GetImagePath(spr.id, img.LayerId, img.FrameId)));
                                        globalAction.CopyFile(MVC.ResourceManager.GetImagePath(spr.id, img.LayerId, img.FrameId), adjustedSavePath);
                                    }

                                    // Frames are linked to the sprite for the FixParents step and
                                    // kept in model order.
                                    ParentLinks.Add(res, sprite);
                                    sprite.frames.Add(res);
                                }
                            }break;
                            // SWF sprites use only the first frame. Its file is copied as
                            // <frameId>.swf under sprites/<sprite name>, a path built from the
                            // literal folder name rather than from GetDirectory.
                            case eGMSpriteType.SWF:
                            {
                                MVCFormat.GMSpriteFrame_Model frame = spr.frames[0];
                                GMSpriteFrame spineObject = CheckAndFindReference(frame.id, _project, false) as GMSpriteFrame;
                                spineObject.parent = sprite;

                                string baseSavePath = Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project));
                                string spinePath = Utils.FileAPIPath.Combine(baseSavePath, "sprites", sprite.name, frame.compositeImage.FrameId + ".swf");
                                globalAction.CopyFile(MVC.ResourceManager.GetImagePath(spr.id, frame.compositeImage.LayerId, frame.compositeImage.FrameId), spinePath);
            
                                ParentLinks.Add(spineObject, sprite);
                                sprite.frames.Add(spineObject);
                            }break;
                            // eGMSpriteType.Spine sprites also use only the first frame. The
                            // skeleton is copied as <frameId>.json, the first associated atlas as
                            // <frameId>.atlas, and every associated texture under its own file
                            // name, all into sprites/<sprite name>.
                            case eGMSpriteType.Spine:
                            {
                                MVCFormat.GMSpriteFrame_Model frame = spr.frames[0];
                                GMSpriteFrame spineObject = CheckAndFindReference(frame.id, _project, false) as GMSpriteFrame;
                                spineObject.parent = sprite;

                                string baseSavePath = Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project));
                                string spinePath = Utils.FileAPIPath.Combine(baseSavePath, "sprites", sprite.name, frame.compositeImage.FrameId + ".json");
                                string atlasPath = Utils.FileAPIPath.Combine(baseSavePath, "sprites", sprite.name, frame.compositeImage.FrameId + ".atlas");

                                List<string> spinefiles = MVC.ResourceManager.GetAssociatedImagePath(MVCFormat.eSpriteAssociatedFile.SpineTexture, spr, frame.id);
                                    
                                globalAction.CopyFile(MVC.ResourceManager.GetImagePath(spr.id, frame.compositeImage.LayerId, frame.compositeImage.FrameId), spinePath);
                                globalAction.CopyFile(MVC.ResourceManager.GetAssociatedImagePath(MVCFormat.eSpriteAssociatedFile.Atlas, spr, frame.id)[0], atlasPath);
                                foreach (string spinefile in spinefiles)
                                    globalAction.CopyFile(spinefile, Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", sprite.name, Utils.FileAPIPath.GetFileName(spinefile)));
                                ParentLinks.Add(spineObject, sprite);
                                sprite.frames.Add(spineObject);
                            }break;
                        }
                    }
                    sprite.gridX = spr.gridX;
                    sprite.gridY = spr.gridY;
                    sprite.height = spr.height;
                    sprite.HTile = spr.HTile;
                    sprite.preMultiplyAlpha = spr.premultiplyAlpha;
                    // A null swatch list stays null rather than becoming an empty list.
                    sprite.swatchColours = spr.swatchColours != null ? spr.swatchColours.ToResourceList() : null;
                    sprite.swfPrecision = spr.swfPrecision;
                    sprite.textureGroupId = CheckAndFindReference(spr.textureGroupId, _project) as GMTextureGroup;
                    sprite.userSetLength = spr.userSetLength;
                    sprite.VTile = spr.VTile;
                    sprite.width = spr.width;
                    // SWF and Spine origins wait for PostDeserialise. Bitmap sprites are
                    // classified now, from the sequence converted above.
                    if (eGMSpriteType.Spine == sprite.type || eGMSpriteType.SWF == sprite.type)
                        SWFAndSpineSprites.Add(sprite);
                    else
                        UpdateSpriteOrigin(sprite);
                    return sprite;

                }
                case "GMImageLayer_Model":
                {
                    MVCFormat.GMImageLayer_Model layer = model as MVCFormat.GMImageLayer_Model;
                    GMImageLayer res = new GMImageLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    // The new layer's name is the old layer's GUID as text, and the old name
                    // becomes the display name.
                    res.displayName = layer.name;
                    res.name = layer.id.ToString();
                    res.blendMode = layer.blendMode;
                    res.isLocked = layer.isLocked;
                    res.opacity = layer.opacity;
                    res.visible = layer.visible;
                    return res;
                }
                case "GMImageFolderLayer_Model":
                {
                    MVCFormat.GMImageFolderLayer_Model layer = model as MVCFormat.GMImageFolderLayer_Model;
                    GMImageFolderLayer res = new GMImageFolderLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.displayName = layer.name;
                    res.name = layer.id.ToString();
                    res.blendMode = layer.blendMode;
                    res.isLocked = layer.isLocked;
                    res.opacity = layer.opacity;
                    res.visible = layer.visible;
                    // Child layers are converted without being added to the project. Their leaf
                    // layers are later linked to the owning sprite through GetFlatLayerListModel.
                    if (layer.layers != null)
                    {
                        foreach (MVCFormat.GMImageLayer_Model childLayer in layer.layers)
                        {
                            GMImageLayer childRes = CheckAndFindReference(childLayer.id, _project, false) as GMImageLayer;
                            res.layers.Add(childRes);
                        }
                    }
                    return res;
                }
                case "GMAnimCurve_Model":
                {
                    MVCFormat.GMAnimCurve_Model anim = model as MVCFormat.GMAnimCurve_Model;

                    GMAnimCurve result = new GMAnimCurve();
                    InProgress.Push(new Guid2Resource(id, result));

                    result.name = anim.resourceName();
                    result.function = anim.function;
                    // Channels take their names and colours by index from these two-entry arrays:
                    // channel 0 is x in red and channel 1 is y in blue. anim.channelCount is
                    // therefore expected to be at most 2.
                    string[] channelNames = new string[] { "x", "y" };
                    Colour[] channelDefaultColours = new Colour[] { Colour.Red, Colour.Blue };
                    for (int i = 0; i < anim.channelCount; ++i)
                    {
                        GMAnimCurveChannel newChannel = new GMAnimCurveChannel();
                        newChannel.points = new ResourceList<CurvePoint>();

                        newChannel.name = channelNames[i];
                        newChannel.colour = channelDefaultColours[i].Value;
                        foreach (MVCFormat.GMCurvePoint_Model point in anim.channels[i].points)
                            newChannel.points.Add(new CurvePoint(point.x, point.value));

                        result.channels.Add(newChannel);
                    }

                    return result;
                }
                case "GMPath_Model":
                {
                    MVCFormat.GMPath_Model path = model as MVCFormat.GMPath_Model;
                    GMPath result = new GMPath();
                    InProgress.Push(new Guid2Resource(id, result));

                    result.name = path.resourceName();
                    result.closed = path.closed;
                    result.kind = path.kind;
                    result.points = new ResourceList<PathPoint>();

                    foreach (MVCFormat.GMPathPoint_Model pt in path.points)
                        result.points.Add(new PathPoint(pt.x, pt.y, pt.speed));

                    result.precision = path.precision;

                    return result;
                }
                case "GMTileSet_Model":
                {
                    MVCFormat.GMTileSet_Model tile = model as MVCFormat.GMTileSet_Model;

                    GMTileSet tileSet = new GMTileSet();
                    InProgress.Push(new Guid2Resource(id, tileSet));

                    tileSet.name = tile.resourceName();

                    tileSet.autoTileSets = new ResourceList<GMAutoTileSet>();
                    // Auto tile sets and animation frames are converted as children of the
                    // tileset, linked to it, and not added as project resources.
                    foreach(MVCFormat.GMAutoTileSet_Model autotile in tile.auto_tile_sets)
                    {
                        GMAutoTileSet autoTileRes = CheckAndFindReference(autotile.id, _project, false) as GMAutoTileSet;
                        ParentLinks.Add(autoTileRes, tileSet);
                        tileSet.autoTileSets.Add(autoTileRes);
                    }

                    // The tile maps are rebuilt from the old tile arrays, and tile_animation's
                    // frame data seeds the TileAnimation.
                    tileSet.macroPageTiles = new TileMap(tile.macroPageTiles.Tiles);
                    tileSet.out_tilehborder = tile.out_tilehborder;
                    tileSet.out_tilevborder = tile.out_tilevborder;
                    tileSet.out_columns = tile.out_columns;
                    tileSet.spriteId = CheckAndFindReference(tile.spriteId, _project) as GMSprite;
                    tileSet.spriteNoExport = tile.sprite_no_export;
                    tileSet.textureGroupId = CheckAndFindReference(tile.textureGroupId, _project) as GMTextureGroup;
                    tileSet.tileAnimation = new TileAnimation(tile.tile_animation.GetFrameData());
                    tileSet.tileAnimationFrames = new ResourceList<GMTileAnimation>();
                    foreach(MVCFormat.GMTileAnimation_Model tileAnim in tile.tile_animation_frames)
                    {
                        GMTileAnimation anim = CheckAndFindReference(tileAnim.id, _project, false) as GMTileAnimation;
                        ParentLinks.Add(anim, tileSet);
                        tileSet.tileAnimationFrames.Add(anim);
                    }
                    tileSet.tileAnimationSpeed = tile.tile_animation_speed;
                    tileSet.tileHeight = tile.tileheight;
                    tileSet.tilehsep = tile.tilehsep;
                    tileSet.tilevsep = tile.tilevsep;
                    tileSet.tileWidth = tile.tilewidth;
                    tileSet.tilexoff = tile.tilexoff;
                    tileSet.tileyoff = tile.tileyoff;
                    tileSet.tile_count = tile.tile_count;

                    // The destination is output_tileset.png inside the tileset's directory.
                    string saveLocation = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), tileSet.GetDirectory(), "output_tileset.png");
                    // The tileset image is copied only when the source file exists.
                    if (FileError.OK == FileSystem.FileExists(MVC.ResourceManager.GetTileMapPath(tile.id)).wait())
                        globalAction.CopyFile(MVC.ResourceManager.GetTileMapPath(tile.id), saveLocation);
    
                    return tileSet;
                }
                case "GMAutoTileSet_Model":
                {
                    MVCFormat.GMAutoTileSet_Model tile = model as MVCFormat.GMAutoTileSet_Model;

                    GMAutoTileSet autoTileSet = new GMAutoTileSet();
                    InProgress.Push(new Guid2Resource(id, autoTileSet));

                    autoTileSet.name = tile.name;
                    autoTileSet.closed_edge = tile.closed_edge;
                    autoTileSet.tiles = tile.tiles;

                    return autoTileSet;
                }
                case "GMEvent_Model":
                {
                    MVCFormat.GMEvent_Model evnt = model as MVCFormat.GMEvent_Model;
                    GMEvent resEvent = new GMEvent();
                    // Peek runs before this event's own push, so it sees the resource that asked
                    // for the event. isSelf is true only when that entry's GUID equals the event's
                    // own GUID. Otherwise the collision object is resolved now, and a collision
                    // with the object currently being converted is answered from the InProgress
                    // stack.
                    bool isSelf = InProgress.Peek().guid == id;
                    InProgress.Push(new Guid2Resource(id, resEvent));

                    if (isSelf)
                        // This is a SelfEvent: and the collision object we have is ourselves: save this off to be added after all resources are loaded
                        SelfCollisionEvents.Add(resEvent);
                    else
                        resEvent.collisionObjectId = CheckAndFindReference(evnt.collisionObjectId, _project, true) as GMObject;

                    resEvent.eventNum = evnt.enumb;
                    resEvent.eventType = evnt.eventtype;
                    resEvent.isDnD = evnt.IsDnD;
                    return resEvent;
                }
                case "GMExtensionFrameworkEntry_Model":
                {
                    MVCFormat.GMExtensionFrameworkEntry_Model frame = model as MVCFormat.GMExtensionFrameworkEntry_Model;
                    GMExtensionFrameworkEntry newEntry = new GMExtensionFrameworkEntry();
                    InProgress.Push(new Guid2Resource(id, newEntry));

                    newEntry.name = frame.frameworkName;
                    newEntry.weakReference = frame.weakReference;

                    return newEntry;
                }
                case "GMExtensionOption_Model":
                {
                    MVCFormat.GMExtensionOption_Model op = model as MVCFormat.GMExtensionOption_Model;
                    GMExtensionOption option = new GMExtensionOption();
                    InProgress.Push(new Guid2Resource(id, option));

                    option.defaultValue = op.default_value;
                    option.description = op.description;
                    option.displayName = op.displayName;
                    option.name = op.name;
                    option.value = op.value;

                    return option;
                }
                case "GMTileAnimation_Model":
                {
                    MVCFormat.GMTileAnimation_Model tileAnimation = model as MVCFormat.GMTileAnimation_Model;

                    GMTileAnimation anim = new GMTileAnimation();
                    InProgress.Push(new Guid2Resource(id, anim));

                    anim.name = tileAnimation.name;
                    anim.frames = tileAnimation.frames;

                    return anim;
                }
                case "GMExtension_Model":
                {
                    MVCFormat.GMExtension_Model extension = model as MVCFormat.GMExtension_Model;

                    GMExtension newExtension = new GMExtension();
                    InProgress.Push(new Guid2Resource(id, newExtension));

                    newExtension.name = extension.resourceName();

                    // Android options
                    newExtension.androidactivityinject = extension.androidactivityinject;
                    newExtension.androidclassname = extension.androidclassname;
                    newExtension.androidinject = extension.androidinject;
                    newExtension.androidmanifestinject = extension.androidmanifestinject;
                    newExtension.androidPermissions = extension.androidPermissions.ToResourceList();
                    newExtension.androidProps = extension.androidProps;
                    newExtension.androidsourcedir = extension.androidsourcedir;
                    // Author
                    newExtension.author = extension.author;
                    // Class name
                    newExtension.classname = extension.classname;
                    newExtension.copyToTargets = extension.copyToTargets;
                    // Description
                    newExtension.description = extension.description;
                    // Export to game
                    newExtension.exportToGame = extension.exportToGame;
                    // Version
                    newExtension.extensionVersion = extension.version;

                    // Files
                    newExtension.files = new ResourceList<GMExtensionFile>();
                    // Files and framework entries are converted as children of the extension and
                    // linked to it for FixParents; none of them are added to the project.
                    foreach (MVCFormat.GMExtensionFile_Model file in extension.files)
                    {
                        GMExtensionFile res = CheckAndFindReference(file.id, _project, false) as GMExtensionFile;
                        ParentLinks.Add(res, newExtension);
                        newExtension.files.Add(res);
                    }

                    // Extension and File association has been fixed up, we now need to copy the extension folder to the project.
                    string source = Utils.MacroExpansion.Expand(MVC.ResourceManager.GetExtensionPath(extension.id));

                    // The whole extension folder, with macros expanded in its source path, is
                    // copied by its own action into the extension's directory, and only if the
                    // folder exists.
                    string dest = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), newExtension.GetDirectory());
                    if (FileIO.CheckFolderExists(source))
                    {
                        SourceControlAction action = new SourceControlAction("ProjectConversion::CopyExtensionFiles", null);
                        action.CopyDirectory(source, dest);
                        action.End(true);
                    }

                    newExtension.gradleinject = extension.gradleinject;
                    newExtension.helpfile = extension.helpfile;
                    newExtension.IncludedResources = extension.IncludedResources.ToResourceList();
                    newExtension.installdir = extension.installdir;
                    newExtension.iosdelegatename = extension.iosdelegatename;
                    newExtension.iosplistinject = extension.iosplistinject;
                    newExtension.iosProps = extension.iosProps;

                    newExtension.iosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (MVCFormat.GMExtensionFrameworkEntry_Model ios in extension.iosSystemFrameworkEntries)
                    {
                        GMExtensionFrameworkEntry res = CheckAndFindReference(ios.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(res, newExtension);
                        newExtension.iosSystemFrameworkEntries.Add(res);
                    }

                    newExtension.iosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (MVCFormat.GMExtensionFrameworkEntry_Model ios in extension.iosThirdPartyFrameworkEntries)
                    {
                        GMExtensionFrameworkEntry res = CheckAndFindReference(ios.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(res, newExtension);
                        newExtension.iosThirdPartyFrameworkEntries.Add(res);
                    }

                    newExtension.license = extension.license;
                    newExtension.maccompilerflags = extension.maccompilerflags;
                    newExtension.maclinkerflags = extension.maclinkerflags;
                    newExtension.macsourcedir = extension.macsourcedir;
                    // The options list starts empty; no extension options are converted here.
                    newExtension.options = new ResourceList<GMExtensionOption>();

                    newExtension.optionsFile = extension.optionsFile;
                    newExtension.packageId = extension.packageID;
                    newExtension.productId = extension.productID;
                    newExtension.sourcedir = extension.sourcedir;
                    newExtension.supportedTargets = extension.supportedTargets;
                    newExtension.tvosclassname = extension.tvosclassname;
                    newExtension.tvosdelegatename = extension.tvosdelegatename;
                    newExtension.tvosmaccompilerflags = extension.tvosmaccompilerflags;
                    newExtension.tvosmaclinkerflags = extension.tvosmaclinkerflags;
                    newExtension.tvosplistinject = extension.tvosplistinject;
                    newExtension.tvosProps = extension.tvosProps;

                    newExtension.tvosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (MVCFormat.GMExtensionFrameworkEntry_Model tvos in extension.tvosSystemFrameworkEntries)
                    {
                        GMExtensionFrameworkEntry res = CheckAndFindReference(tvos.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(res, newExtension);
                        newExtension.tvosSystemFrameworkEntries.Add(res);
                    }

                    newExtension.tvosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                    foreach (MVCFormat.GMExtensionFrameworkEntry_Model tvos in extension.tvosThirdPartyFrameworkEntries)
                    {
                        GMExtensionFrameworkEntry res = CheckAndFindReference(tvos.id, _project, false) as GMExtensionFrameworkEntry;
                        ParentLinks.Add(res, newExtension);
                        newExtension.tvosThirdPartyFrameworkEntries.Add(res);
                    }

                    return newExtension;
                }
                case "GMExtensionConstant_Model":
                {
                    MVCFormat.GMExtensionConstant_Model constantModel = model as MVCFormat.GMExtensionConstant_Model;

                    GMExtensionConstant constant = new GMExtensionConstant();
                    InProgress.Push(new Guid2Resource(id, constant));

                    constant.name = constantModel.constantName;
                    constant.hidden = constantModel.hidden;
                    constant.value = constantModel.value;

                    return constant;
                }
                case "GMExtensionFile_Model":
                {
                    MVCFormat.GMExtensionFile_Model fileModel = model as MVCFormat.GMExtensionFile_Model;

                    GMExtensionFile file = new GMExtensionFile();
                    InProgress.Push(new Guid2Resource(id, file));

                    file.constants = new ResourceList<GMExtensionConstant>();
                    foreach(MVCFormat.GMExtensionConstant_Model constant in fileModel.constants)
                    {
                        GMExtensionConstant res = CheckAndFindReference(constant.id, _project, false) as GMExtensionConstant;
                        ParentLinks.Add(res, file);
                        file.constants.Add(res);
                    }

                    file.copyToTargets = fileModel.copyToTargets;
                    file.filename = fileModel.filename;
                    file.final = fileModel.final;
                    file.functions = new ResourceList<GMExtensionFunction>();
                    foreach (MVCFormat.GMExtensionFunction_Model function in fileModel.functions)
                    {
                        GMExtensionFunction res = CheckAndFindReference(function.id, _project, false) as GMExtensionFunction;
                        ParentLinks.Add(res, file);
                        file.functions.Add(res);
                    }
                    file.init = fileModel.init;
                    file.kind = fileModel.kind;
                    file.order = new ResourceList<GMExtensionFunction>();
                    // Functions named in the order list were converted as children just above, so
                    // the lookups find them in ResourceLinks. Only a GUID not yet converted would
                    // be added to the project.
                    foreach (Guid guid in fileModel.order)
                    {
                        file.order.Add(CheckAndFindReference(guid, _project, true) as GMExtensionFunction);
                    }
                    file.origname = fileModel.origname;
                    file.ProxyFiles = new ResourceList<GMProxyFile>();
                    foreach(MVCFormat.GMProxyFile_Model proxy in fileModel.ProxyFiles)
                    {
                        GMProxyFile res = CheckAndFindReference(proxy.id, _project, false) as GMProxyFile;
                        ParentLinks.Add(res, file);
                        file.ProxyFiles.Add(res);
                    }
                    file.uncompress = fileModel.uncompress;

                    return file;
                }
                case "GMExtensionFunction_Model":
                {
                    MVCFormat.GMExtensionFunction_Model func = model as MVCFormat.GMExtensionFunction_Model;

                    GMExtensionFunction function = new GMExtensionFunction();
                    InProgress.Push(new Guid2Resource(id, function));

                    function.name = func.name;
                    function.argCount = func.argCount;
                    function.args = func.args.ToResourceList();
                    function.externalName = func.externalName;
                    function.help = func.help;
                    function.hidden = func.hidden;
                    function.kind = func.kind;
                    function.returnType = func.returnType;

                    return function;
                }
                case "GMProxyFile_Model":
                {
                    MVCFormat.GMProxyFile_Model proxyModel = model as MVCFormat.GMProxyFile_Model;

                    GMProxyFile proxy = new GMProxyFile();
                    InProgress.Push(new Guid2Resource(id, proxy));

                    proxy.name = proxyModel.proxyName;
                    proxy.TargetMask = proxyModel.TargetMask;

                    return proxy;
                }
                case "GMFolder_Model":
                {
                    MVCFormat.GMFolder_Model folder = model as MVCFormat.GMFolder_Model;

                    // Root folders and folders of these filter types produce no resource, and
                    // callers skip the null.
                    if (folder.filterType == "root"
                        || folder.filterType == "GMNineSlice"
                        || folder.filterType == "GMAudioEmitter"
                        || folder.filterType == "GMParticleSystem"
                        || folder.filterType == "GMAnimCurve"
                        || folder.filterType == "GMIncludedFile")
                        return null;


                    // Only an empty folder is made here; ParentResource later gives it a name, a
                    // parent and its children.
                    GMFolder res = new GMFolder();
                    InProgress.Push(new Guid2Resource(id, res));

                    return res;
                }
                case "GMFont_Model":
                {
                    MVCFormat.GMFont_Model fnt = model as MVCFormat.GMFont_Model;

                    GMFont font = new GMFont();
                    InProgress.Push(new Guid2Resource(id, font));

                    font.name = fnt.resourceName();

                    font.AntiAlias = fnt.AntiAlias;
                    font.ascenderOffset = fnt.ascenderOffset;
                    font.bold = fnt.bold;
                    font.canGenerateBitmap = fnt.canGenerateBitmap;
                    font.charset = fnt.charset;
                    font.first = fnt.first;
                    font.fontName = fnt.fontName;
                    font.glyphOperations = fnt.glyphOperations;
                    // Glyphs, kerning pairs and ranges are copied field by field into new
                    // collections, and a null source collection leaves an empty one.
                    font.glyphs = new ResourceDictionary<int, Glyph>();
                    if (fnt.glyphs != null)
                    {
                        foreach (var glyph in fnt.glyphs)
                        {
                            Glyph g = new Glyph();
                            g.character = glyph.Value.character;
                            g.h = glyph.Value.h;
                            g.offset = glyph.Value.offset;
                            g.shift = glyph.Value.shift;
                            g.w = glyph.Value.w;
                            g.x = glyph.Value.x;
                            g.y = glyph.Value.y;

                            font.glyphs.Add(glyph.Key, g);
                        }
                    }
                    font.hinting = fnt.hinting;
                    font.includeTTF = fnt.includeTTF;
                    font.interpreter = fnt.interpreter;
                    font.isImporting = fnt.isImporting;
                    font.italic = fnt.italic;
                    font.kerningPairs = new ResourceList<KerningPair>();
                    if (fnt.kerningPairs != null)
                    {
                        foreach (var pair in fnt.kerningPairs)
                        {
                            KerningPair kp = new KerningPair();
                            kp.amount = pair.amount;
                            kp.first = pair.first;
                            kp.second = pair.second;

                            font.kerningPairs.Add(kp);
                        }
                    }
                    font.last = fnt.last;
                    font.maintainGms1Font = fnt.maintainGms1Font;
                    font.pointRounding = fnt.pointRounding;

                    font.ranges = new ResourceList<FontRange>();
                    if (fnt.ranges != null)
                    {
                        foreach (var range in fnt.ranges)
                            font.ranges.Add(new FontRange(range.x, range.y));
                    }
                    font.regenerateBitmap = fnt.regenerateBitmap;
                    font.sampleText = fnt.sampleText;
                    font.size = fnt.size;
                    font.styleName = fnt.styleName;
                    font.textureGroupId = CheckAndFindReference(fnt.textureGroupId, _project) as GMTextureGroup;
                    font.TTFName = fnt.TTFName;

                    // Do the actual copy of the bitmap now that we have the final font name.
                    string saveLocation = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "fonts", font.name, font.name + ".png");
                    // The destination is fonts/<name>/<name>.png, built from the literal folder
                    // name.
                    globalAction.CopyFile(MVC.ResourceManager.GetFontBitmapPath(fnt.id), saveLocation);

                    return font;
                }
                case "GMIncludedFile_Model":
                {
                    MVCFormat.GMIncludedFile_Model file = model as MVCFormat.GMIncludedFile_Model;

                    GMIncludedFile included = new GMIncludedFile();
                    InProgress.Push(new Guid2Resource(id, included));

                    included.name = file.fileName;
                    included.CopyToMask = file.CopyToMask;
                    included.filePath = file.filePath;

                    // Included files keep their relative filePath: the file goes to
                    // <filePath>/<name> under the new project directory.
                    string savepath = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), included.filePath, included.name);
                    globalAction.CopyFile(MVC.ResourceManager.GetDatafilePath(file.id), savepath);

                    return included;
                }
                case "GMNotes_Model":
                {
                    MVCFormat.GMNotes_Model notes = model as MVCFormat.GMNotes_Model;

                    GMNotes gmnotes = new GMNotes();
                    InProgress.Push(new Guid2Resource(id, gmnotes));

                    gmnotes.name = notes.resourceName();

                    // Notes are copied to the path that GetNotesPath gives, inside the notes'
                    // directory.
                    string savepath = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), gmnotes.GetDirectory(), gmnotes.GetNotesPath());
                    globalAction.CopyFile(MVC.ResourceManager.GetNotesPath(notes.id), savepath);
                    return gmnotes;
                }

                case "GMRPathLayer_Model":
                {
                    MVCFormat.GMRPathLayer_Model layer = model as MVCFormat.GMRPathLayer_Model;
                    GMRPathLayer res = new GMRPathLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = layer.name;
                    // A missing colour becomes white here, while background layers, instances and
                    // graphics below use 0.
                    res.colour = layer.colour != null ? layer.colour.Value : Colour.White.Value;
                    res.depth = layer.depth;
                    res.gridX = layer.grid_x;
                    res.gridY = layer.grid_y;
                    res.hierarchyFrozen = layer.hierarchyFrozen;
                    res.inheritLayerDepth = layer.inheritLayerDepth;
                    res.inheritLayerSettings = layer.inheritLayerSettings;
                    res.layers = new ResourceList<GMRLayer>();
                    // Room layers of every kind convert their child layers without adding them to
                    // the project, and record them in ParentLinks under the layer.
                    foreach (MVCFormat.GMRLayer_Model childLayer in layer.layers)
                    {
                        GMRLayer childRes = CheckAndFindReference(childLayer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childRes, res);
                        res.layers.Add(childRes);
                    }
                    // The path is resolved and added to the project if it has not been converted
                    // yet; Guid.Empty gives null.
                    res.pathId = CheckAndFindReference(layer.pathId, _project) as GMPath;
                    res.userdefinedDepth = layer.userdefined_depth;
                    res.visible = layer.visible;
                    return res;
                }

                case "GMRTileLayer_Model":
                {
                    MVCFormat.GMRTileLayer_Model layer = model as MVCFormat.GMRTileLayer_Model;

                    GMRTileLayer res = new GMRTileLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = layer.name;
                    res.depth = layer.depth;
                    res.gridX = layer.grid_x;
                    res.gridY = layer.grid_y;
                    res.hierarchyFrozen = layer.hierarchyFrozen;
                    res.inheritLayerDepth = layer.inheritLayerDepth;
                    res.inheritLayerSettings = layer.inheritLayerSettings;
                    res.layers = new ResourceList<GMRLayer>();
                    foreach (MVCFormat.GMRLayer_Model childLayer in layer.layers)
                    {
                        GMRLayer childRes = CheckAndFindReference(childLayer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childRes, res);
                        res.layers.Add(childRes);
                    }
                    res.tiles = new TileMap(layer.tiles.Tiles);
                    // The tileset is resolved and added to the project if it has not been
                    // converted yet.
                    res.tilesetId = CheckAndFindReference(layer.tilesetId, _project) as GMTileSet;
                    res.userdefinedDepth = layer.userdefined_depth;
                    res.visible = layer.visible;
                    res.x = layer.x;
                    res.y = layer.y;
                    return res;
                }

                case "GMRAssetLayer_Model":
                {
                    MVCFormat.GMRAssetLayer_Model layer = model as MVCFormat.GMRAssetLayer_Model;

                    GMRAssetLayer res = new GMRAssetLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = layer.name;
                    res.assets = new ResourceList<GMRItem>();
                    foreach (MVCFormat.GMRItem_Model childLayer in layer.assets)
                    {
                        GMRItem childRes = CheckAndFindReference(childLayer.id, _project, false) as GMRItem;
                        // Assets that fail to convert are skipped here; the other child lists in
                        // this method add whatever comes back.
                        if (childRes == null)
                            continue;
                        ParentLinks.Add(childRes, res);
                        res.assets.Add(childRes);
                    }
                    res.depth = layer.depth;
                    res.gridX = layer.grid_x;
                    res.gridY = layer.grid_y;
                    res.hierarchyFrozen = layer.hierarchyFrozen;
                    res.inheritLayerDepth = layer.inheritLayerDepth;
                    res.inheritLayerSettings = layer.inheritLayerSettings;
                    res.layers = new ResourceList<GMRLayer>();
                    foreach (MVCFormat.GMRLayer_Model childLayer in layer.layers)
                    {
                        GMRLayer childRes = CheckAndFindReference(childLayer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childRes, res);
                        res.layers.Add(childRes);
                    }
                    res.userdefinedDepth = layer.userdefined_depth;
                    res.visible = layer.visible;
                    return res;
                }

                case "GMRBackgroundLayer_Model":
                {
                    MVCFormat.GMRBackgroundLayer_Model layer = model as MVCFormat.GMRBackgroundLayer_Model;

                    GMRBackgroundLayer res = new GMRBackgroundLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = layer.name;

                    res.animationFPS = layer.animationFPS;
                    res.animationSpeedType = layer.animationSpeedType;
                    res.depth = layer.depth;
                    res.gridX = layer.grid_x;
                    res.gridY = layer.grid_y;
                    res.hierarchyFrozen = layer.hierarchyFrozen;
                    res.hspeed = layer.hspeed;
                    res.htiled = layer.htiled;
                    res.inheritLayerDepth = layer.inheritLayerDepth;
                    res.inheritLayerSettings = layer.inheritLayerSettings;
                    res.layers = new ResourceList<GMRLayer>();
                    foreach (MVCFormat.GMRLayer_Model childLayer in layer.layers)
                    {
                        GMRLayer childRes = CheckAndFindReference(childLayer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childRes, res);
                        res.layers.Add(childRes);
                    }
                    res.spriteId = CheckAndFindReference(layer.spriteId, _project) as GMSprite;
                    res.colour = (layer.colour != null ? layer.colour.Value : 0u);
                    res.stretch = layer.stretch;
                    res.userdefinedAnimFPS = layer.userdefined_animFPS;
                    res.userdefinedDepth = layer.userdefined_depth;
                    res.visible = layer.visible;
                    res.vspeed = layer.vspeed;
                    res.vtiled = layer.vtiled;
                    res.x = layer.x;
                    res.y = layer.y;
                    return res;
                }
                
                case "GMSequence_Model":
                {
                    MVCFormat.GMSequence_Model sequence = model as MVCFormat.GMSequence_Model;

                    GMSequence res = new GMSequence();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = sequence.resourceName();

                    res.playback = sequence.playback;
                    res.playbackSpeed = sequence.playbackSpeed;
                    res.playbackSpeedType = sequence.playbackSpeedType;
                    res.backdropHeight = sequence.backdropHeight;
                    res.backdropWidth = sequence.backdropWidth;
                    res.headPosition = sequence.headPosition;
                    res.length = sequence.length;
                    res.lockOrigin = sequence.lockOrigin;
                    res.showBackdrop = sequence.showBackdrop;
                    // visibleRange is set only when the old sequence has one.
                    if (sequence.visibleRange != null)
                        res.visibleRange = new Point(sequence.visibleRange.x, sequence.visibleRange.y);
                    res.volume = sequence.volume;
                    res.xorigin = sequence.xorigin;
                    res.yorigin = sequence.yorigin;
                    // Message events start empty. Only tracks are converted, as children linked to
                    // the sequence.
                    res.events = new KeyframeStore<MessageEventKeyframe>();
                    res.tracks = new ResourceList<GMBaseTrack>();

                    if (sequence.tracks != null)
                    {
                        foreach (var track in sequence.tracks)
                        {
                            GMBaseTrack converted = CheckAndFindReference(track.id, _project, false) as GMBaseTrack;
                            ParentLinks.Add(converted, res);
                            res.tracks.Add(converted);
                        }
                    }

                    return res;
                }
                case "GMRLayer_Model":
                {
                    MVCFormat.GMRLayer_Model layer = model as MVCFormat.GMRLayer_Model;

                    GMRLayer res = new GMRLayer();
                    InProgress.Push(new Guid2Resource(id, res));

                    res.name = layer.name;
                    res.depth = layer.depth;
                    res.gridX = layer.grid_x;
                    res.gridY = layer.grid_y;
                    res.hierarchyFrozen = layer.hierarchyFrozen;
                    res.inheritLayerDepth = layer.inheritLayerDepth;
                    res.inheritLayerSettings = layer.inheritLayerSettings;
                    res.inheritVisibility = layer.inheritVisibility;
                    res.inheritSubLayers = layer.inheritSubLayers;
                    res.layers = new ResourceList<GMRLayer>();
                    foreach (MVCFormat.GMRLayer_Model childLayer in layer.layers)
                    {
                        GMRLayer childRes = CheckAndFindReference(childLayer.id, _project, false) as GMRLayer;
                        ParentLinks.Add(childRes, res);
                        res.layers.Add(childRes);
                    }
                    res.userdefinedDepth = layer.userdefined_depth;
                    res.visible = layer.visible;
                    return res;
                }
                
                case "GMRoom_Model":
                    {
                        MVCFormat.GMRoom_Model rm = model as MVCFormat.GMRoom_Model;
                        GMRoom room = new GMRoom();
                        InProgress.Push(new Guid2Resource(id, room));

                        room.name = rm.resourceName();
                        room.creationCodeFile = rm.creationCodeFile;
                        room.inheritCode = rm.inheritCode;
                        room.inheritCreationOrder = rm.inheritCreationOrder;
                        room.inheritLayers = rm.inheritLayers;
                        room.isDnd = rm.IsDnD;
                        // The room's sequence is converted as a child and not added to the
                        // project.
                        room.sequenceId = CheckAndFindReference(rm.sequenceId, _project, false) as GMSequence;
                        room.layers = new ResourceList<GMRLayer>();
                        // Layers are converted before the creation order below. Instances in
                        // instance layers are therefore already linked as layer children, and the
                        // creation-order lookups, which do add to the project, find them in
                        // ResourceLinks instead of adding them.
                        foreach (MVCFormat.GMRLayer_Model layerChild in rm.layers)
                        {
                            GMRLayer child = CheckAndFindReference(layerChild.id, _project, false) as GMRLayer;
                            ParentLinks.Add(child, room);
                            room.layers.Add(child);
                        }
                        room.instanceCreationOrder = new ResourceList<GMRInstance>();
                        
                        foreach (Guid resource in rm.instanceCreationOrderIDs)
                        {
                            room.instanceCreationOrder.Add(CheckAndFindReference(resource, _project) as GMRInstance);
                        }
                        // A parent room is converted and added to the project if that has not
                        // happened yet; Guid.Empty gives null.
                        room.parentRoom = CheckAndFindReference(rm.parentId, _project) as GMRoom;
                        room.physicsSettings = new GMRoomPhysicsSettings();
                        room.physicsSettings.inheritPhysicsSettings = rm.inheritPhysicsSettings;
                        room.physicsSettings.PhysicsWorld = rm.PhysicsWorld;
                        room.physicsSettings.PhysicsWorldGravityX = rm.PhysicsWorldGravityX;
                        room.physicsSettings.PhysicsWorldGravityY = rm.PhysicsWorldGravityY;
                        room.physicsSettings.PhysicsWorldPixToMetres = rm.PhysicsWorldPixToMeters;
                        room.roomSettings = new GMRoomSettings();
                        room.roomSettings.Height = rm.Height;
                        room.roomSettings.inheritRoomSettings = rm.inheritRoomSettings;
                        room.roomSettings.persistent = rm.persistent;
                        room.roomSettings.Width = rm.Width;

                        room.views = new ResourceList<GMRView>();

                        // Views are plain values built inline; only the object a view follows is
                        // resolved as a reference.
                        foreach (MVCFormat.GMRView_Model view in rm.views)
                        {
                            GMRView v = new GMRView();
                            v.hborder = view.hborder;
                            v.hport = view.hport;
                            v.hspeed = view.hspeed;
                            v.hview = view.hview;
                            v.inherit = view.inherit;
                            v.objectId = CheckAndFindReference(view.objId, _project) as GMObject;
                            v.vborder = view.vborder;
                            v.visible = view.visible;
                            v.vspeed = view.vspeed;
                            v.wport = view.wport;
                            v.wview = view.wview;
                            v.xport = view.xport;
                            v.xview = view.xview;
                            v.yport = view.yport;
                            v.yview = view.yview;
                            room.views.Add(v);
                        }

                        room.viewSettings = new GMRoomViewSettings();
                        room.viewSettings.clearDisplayBuffer = rm.clearDisplayBuffer;
                        room.viewSettings.clearViewBackground = rm.clearViewBackground;
                        room.viewSettings.enableViews = rm.enableViews;
                        room.viewSettings.inheritViewSettings = rm.inheritViewSettings;

                        // Creation code is written only when a file is named and exists. DnD rooms
                        // go through ConvertDnDApplyTos so apply-to GUIDs become names; other
                        // rooms have the file copied as it is.
                        if (!string.IsNullOrWhiteSpace(room.creationCodeFile))
                        {
                            if (FileError.OK == FileSystem.FileExists(MVC.ResourceManager.GetRoomCreationCodePath(rm.id)).wait())
                            {
                                string savePath = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), room.GetDirectory(), room.creationCodeFile);
                                string ccPath = MVC.ResourceManager.GetRoomCreationCodePath(rm.id);
                                if (room.isDnd)
                                    ConvertDnDApplyTos("RoomCC", ccPath, savePath);
                                else
                                    globalAction.CopyFile(ccPath, savePath);
                            }
                        }

                        return room;
                    }
                    
                    case "GMAudioGroup_Model":
                    {
                        MVCFormat.GMAudioGroup_Model group = model as MVCFormat.GMAudioGroup_Model;
                        GMAudioGroup resContainer = new GMAudioGroup();
                        InProgress.Push(new Guid2Resource(id, resContainer));

                        resContainer.name = group.groupName;
                        resContainer.targets = group.targets;
                        return resContainer;
                    }

                    case "GMTextureGroup_Model":
                    {
                        MVCFormat.GMTextureGroup_Model group = model as MVCFormat.GMTextureGroup_Model;
                        GMTextureGroup resContainer = new GMTextureGroup();
                        InProgress.Push(new Guid2Resource(id, resContainer));

                        resContainer.name = group.groupName;
                        resContainer.autocrop = group.autocrop;
                        resContainer.border = group.border;
                        resContainer.isScaled = group.scaled;
                        resContainer.mipsToGenerate = group.mipsToGenerate;
                        resContainer.targets = group.targets;
                        // A parent group is matched by name among the project's texture groups
                        // first, and otherwise converted without being added to the project.
                        resContainer.groupParent =  CheckAndFindReference(group.groupParent, _project, false) as GMTextureGroup;
                        return resContainer;
                    }

                    case "GMObject_Model":
                    {
                        MVCFormat.GMObject_Model obj = model as MVCFormat.GMObject_Model;

                        GMObject object2 = new GMObject();
                        InProgress.Push(new Guid2Resource(id, object2));
                        object2.name = obj.resourceName();

                        // Properties are registered in ResourceLinks straight away, without an
                        // InProgress entry or AddLink, so overridden properties in this object or
                        // in other objects can resolve them by the old property GUID.
                        object2.properties = new ResourceList<GMObjectProperty>();
                        if (obj.properties != null)
                        {
                            foreach (MVCFormat.GMObjectProperty_Model objProp in obj.properties)
                            {
                                GMObjectProperty prop = new GMObjectProperty();
                                prop.varName = objProp.varName;
                                prop.varType = objProp.varType;
                                prop.listItems = objProp.listItems.ToResourceList();
                                prop.multiselect = objProp.multiselect;
                                prop.rangeMin = objProp.rangeMin;
                                prop.rangeMax = objProp.rangeMax;
                                prop.rangeEnabled = objProp.rangeEnabled;
                                prop.value = objProp.value;
                                prop.parent = object2;

                                // Every eResource flag set in resourceFilter, except Mixed, adds
                                // its enum name with a GM prefix as a filter. A flag whose value
                                // is 0 never matches.
                                var vals = (MVC.eResource[])Enum.GetValues(typeof(MVC.eResource));
                                foreach (var flag in vals)
                                {
                                    if ((flag & objProp.resourceFilter) != 0 && flag != MVC.eResource.Mixed)
                                        prop.filters.Add("GM"+flag.ToString());
                                }

                                object2.properties.Add(prop);
                                ResourceLinks[objProp.id] = prop;
                            }
                        }

                        object2.eventList = new ResourceList<GMEvent>();
                        // Events are converted as children. Each event's code then passes through
                        // ConvertDnDApplyTos whether or not it is DnD, which writes it into the
                        // object's directory with apply-to GUIDs replaced.
                        foreach (MVCFormat.GMEvent_Model evnt in obj.eventList)
                        {
                            GMEvent linked = CheckAndFindReference(evnt.id, _project, false) as GMEvent;

                            // The destination file name is the old code file's name, except for
                            // collision events as described below.
                            string oldFilePath = MVC.ResourceManager.GetEventCodePath(obj.controller, evnt.view);
                            string eventName = Utils.FileAPIPath.GetFileName(oldFilePath);

                            // CollisionEvents are the name of the object, and not the name of the file as per settings
                            if (4 == evnt.eventtype)
                            {
                                MVCFormat.GMObject_Model collisionObj = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(evnt.collisionObjectId) as MVCFormat.GMObject_Model;
                                if (collisionObj != null)
                                    eventName = EventToString.GetEventName_Simple(evnt.eventtype, evnt.enumb, collisionObj.name) + ".gml";
                            }
                            string saveLocation = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), object2.GetDirectory(), eventName);
                            string srcLocation = oldFilePath;
                            // The function name given to the parser is the event's short name,
                            // built from its type, its number and the collision object's name.
                            ConvertDnDApplyTos(MVC.EventNames.GetShortName(linked.eventType, linked.eventNum, linked.collisionObjectId?.name, out _, out _), srcLocation, saveLocation);

                            ParentLinks.Add(linked, object2);

                            object2.eventList.Add(linked);
                        }

                        object2.overriddenProperties = new ResourceList<GMOverriddenProperty>();

                        if (obj.overriddenProperties != null)
                        {
                            foreach (MVCFormat.GMOverriddenProperty_Model overriddenProp in obj.overriddenProperties)
                            {
                                GMOverriddenProperty property = new GMOverriddenProperty();
                                // The object that owns the property is resolved and added to the
                                // project. The property itself is resolved without being added,
                                // normally from ResourceLinks once that object has been converted.
                                property.objectId = CheckAndFindReference(overriddenProp.objectId, _project) as GMObject;
                                property.propertyId = CheckAndFindReference(overriddenProp.propertyId, _project, false) as GMObjectProperty;
                                property.value = overriddenProp.value;
                                property.parent = object2;

                                // An overridden property whose property cannot be resolved is
                                // dropped. The debugger break fires only when a model for that
                                // property GUID exists.
                                if (property.propertyId != null)
                                {
                                    object2.overriddenProperties.Add(property);
                                }
                                else
                                {
                                    MVC.ModelBase modelObj = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(overriddenProp.propertyId);
                                    if (null != modelObj)
                                        Utils.NorraVio.BreakDebugger("ProjectConversion: Out of order creation of property id failed");
                                }
                            }
                        }

                        // The parent object is resolved and added to the project; Guid.Empty gives
                        // null.
                        object2.parentObjectId = CheckAndFindReference(obj.parentObjectId, _project) as GMObject;
                        object2.persistent = obj.persistent;
                        object2.physicsAngularDamping = obj.physicsAngularDamping;
                        object2.physicsDensity = obj.physicsDensity;
                        object2.physicsFriction = obj.physicsFriction;
                        object2.physicsGroup = obj.physicsGroup;
                        object2.physicsKinematic = obj.physicsKinematic;
                        object2.physicsLinearDamping = obj.physicsLinearDamping;
                        object2.physicsObject = obj.physicsObject;
                        object2.physicsRestitution = obj.physicsRestitution;
                        object2.physicsSensor = obj.physicsSensor;
                        object2.physicsShape = obj.physicsShape;
                        object2.physicsShapePoints = new ResourceList<Point>();

                        if (obj.physicsShapePoints != null)
                        {
                            foreach (MVCFormat.GMPoint_Model pt in obj.physicsShapePoints)
                            {
                                Point point = new Point(pt.x, pt.y);
                                object2.physicsShapePoints.Add(point);
                            }
                        }

                        object2.physicsStartAwake = obj.physicsStartAwake;
                        object2.solid = obj.solid;
                        // The sprite and the mask sprite are resolved and added to the project;
                        // Guid.Empty gives null for either.
                        object2.spriteId = CheckAndFindReference(obj.spriteId, _project) as GMSprite;
                        object2.spriteMaskId = CheckAndFindReference(obj.maskSpriteId, _project) as GMSprite;
                        object2.visible = obj.visible;

                        return object2;
                    }
                    case "GMSpriteFrame_Model":
                    {
                        MVCFormat.GMSpriteFrame_Model frame = model as MVCFormat.GMSpriteFrame_Model;
                        GMSpriteFrame res = new GMSpriteFrame();
                        InProgress.Push(new Guid2Resource(id, res));

                        // A frame is named after its own GUID. Its composite bitmap is renamed
                        // imported, tied to this frame with no layer, and linked to it.
                        res.name = frame.id.ToString();
                        res.compositeImage = CheckAndFindReference(frame.compositeImage.id, _project, false) as GMSpriteBitmap;
                        res.compositeImage.name = "imported";
                        res.compositeImage.FrameId = res;
                        res.compositeImage.LayerId = null;
                        ParentLinks.Add(res.compositeImage, res);
                        res.images = new ResourceList<GMSpriteImage>();
                        // Each image records its frame and its layer, the layer being resolved
                        // without project addition, and is linked to the frame.
                        foreach (MVCFormat.GMSpriteImage_Model image in frame.images)
                        {
                            GMSpriteImage img = CheckAndFindReference(image.id, _project, false) as GMSpriteImage;
                            img.FrameId = res;
                            img.LayerId = CheckAndFindReference(image.LayerId, _project, false) as GMImageLayer;
                            ParentLinks.Add(img, res);
                            res.images.Add(img);
                        }
                        return res;
                    }

                    case "GMSpriteImage_Model":
                    {
                        GMSpriteImage res = new GMSpriteImage();
                        InProgress.Push(new Guid2Resource(id, res));
                        return res;
                    }

                    case "GMSpriteBitmap_Model":
                    {
                        GMSpriteBitmap res = new GMSpriteBitmap();
                        InProgress.Push(new Guid2Resource(id, res));
                        return res;
                    }

                    case "GMSequenceTrack_Model":
                    {
                        MVCFormat.GMSequenceTrack_Model track = model as MVCFormat.GMSequenceTrack_Model;

                        GMSequenceTrack converted = new GMSequenceTrack();
                        InProgress.Push(new Guid2Resource(id, converted));
                        FillBaseTrack(converted, track, _project);

                        converted.keyframes = new KeyframeStore<AssetSequenceKeyframe>();
                        foreach (var keyframe in track.keyframes.Keyframes)
                        {
                            ChannelValueCollection<IKeyframeData> cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                            foreach (var channel in keyframe.Channels)
                            {
                                // Sequence keyframes reference other sequences, which are added to
                                // the project. One keyframe is rebuilt for each old keyframe, with
                                // the same key, stretch and length.
                                var r = CheckAndFindReference(channel.Value.Guid, _project) as GMSequence;
                                cvc.Add(channel.Key, new AssetSequenceKeyframe(r));
                            }

                            converted.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                        }

                        return converted;
                    }

                    case "GMSpriteFramesTrack_Model":
                    {
                        MVCFormat.GMSpriteFramesTrack_Model track = model as MVCFormat.GMSpriteFramesTrack_Model;

                        GMSpriteFramesTrack converted = new GMSpriteFramesTrack();
                        InProgress.Push(new Guid2Resource(id, converted));
                        FillBaseTrack(converted, track, _project);

                        converted.keyframes = new KeyframeStore<SpriteFrameKeyframe>();
                        foreach (var keyframe in track.keyframes.Keyframes)
                        {
                            ChannelValueCollection<IKeyframeData> cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                            foreach (var channel in keyframe.Channels)
                            {
                                // Frame references are converted without project addition, so
                                // sprite frames stay children of their sprites.
                                GMSpriteFrame res = CheckAndFindReference(channel.Value.FrameId, _project, false) as GMSpriteFrame;
                                cvc.Add(channel.Key, new SpriteFrameKeyframe(res));
                            }

                            converted.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                        }

                        return converted;
                    }
                    case "GMRInstanceLayer_Model":
                    {
                        MVCFormat.GMRInstanceLayer_Model layer = model as MVCFormat.GMRInstanceLayer_Model;
                        GMRInstanceLayer result = new GMRInstanceLayer();
                        InProgress.Push(new Guid2Resource(id, result));

                        result.name = layer.name;

                        result.depth = layer.depth;
                        result.gridX = layer.grid_x;
                        result.gridY = layer.grid_y;
                        result.hierarchyFrozen = layer.hierarchyFrozen;
                        result.inheritLayerDepth = layer.inheritLayerDepth;
                        result.inheritLayerSettings = layer.inheritLayerSettings;
                        result.instances = new ResourceList<GMRInstance>();

                        // Instances and sub-layers are converted as children and linked to this
                        // layer.
                        foreach (MVCFormat.GMRInstance_Model childInst in layer.instances)
                        {
                            GMRInstance childRes = CheckAndFindReference(childInst.id, _project, false) as GMRInstance;
                            ParentLinks.Add(childRes, result);
                            result.instances.Add(childRes);
                        }
                        result.layers = new ResourceList<GMRLayer>();
                        foreach (MVCFormat.GMRLayer_Model childLayer in layer.layers)
                        {
                            GMRLayer childRes = CheckAndFindReference(childLayer.id, _project, false) as GMRLayer;
                            ParentLinks.Add(childRes, result);
                            result.layers.Add(childRes);
                        }
                        result.userdefinedDepth = layer.userdefined_depth;
                        result.visible = layer.visible;
                        return result;
                    }
                    case "GMRInstance_Model":
                    {
                        MVCFormat.GMRInstance_Model instance = model as MVCFormat.GMRInstance_Model;
                        GMRInstance result = new GMRInstance();
                        InProgress.Push(new Guid2Resource(id, result));

                        result.name = instance.name;

                        result.colour = (instance.colour != null ? instance.colour.Value : 0u);
                        // hasCreationCode only reflects whether a file name is set, not whether
                        // the file exists.
                        result.hasCreationCode = !string.IsNullOrEmpty(instance.creationCodeFile);
                        result.frozen = instance.frozen;
                        result.ignore = instance.ignore;
                        result.imageIndex = instance.imageIndex;
                        result.imageSpeed = instance.imageSpeed;
                        result.inheritCode = instance.inheritCode;
                        result.inheritItemSettings = instance.inheritItemSettings;
                        // With no parent item, Guid.Empty is passed and the reference comes back
                        // null.
                        result.inheritedItemId = CheckAndFindReference(instance.parentItem == null ? Guid.Empty : instance.parentItem.id, _project) as GMRItem;
                        result.isDnd = instance.IsDnD;
                        result.objectId = CheckAndFindReference(instance.objId, _project) as GMObject;
                        result.properties = new ResourceList<GMOverriddenProperty>();

                        if (instance.properties != null)
                        {
                            foreach (MVCFormat.GMOverriddenProperty_Model p in instance.properties)
                            {
                                GMOverriddenProperty prop = new GMOverriddenProperty();
                                prop.objectId = CheckAndFindReference(p.objectId, _project) as GMObject;
                                prop.propertyId = CheckAndFindReference(p.propertyId, _project, false) as GMObjectProperty;
                                prop.value = p.value;
                                // Each overridden property is linked to the instance for
                                // FixParents.
                                ParentLinks.Add(prop, result);
                                result.properties.Add(prop);
                            }
                        }
                        result.rotation = instance.rotation;
                        result.scaleX = instance.scaleX;
                        result.scaleY = instance.scaleY;
                        result.x = instance.x;
                        result.y = instance.y;

                        // Code is written only for instances that do not inherit it and whose file
                        // exists. It goes to rooms/<owning room name>/ under the source file name,
                        // rewritten for DnD instances and copied otherwise.
                        if (!instance.inheritCode && !string.IsNullOrEmpty(instance.creationCodeFile))
                        {
                            if (FileError.OK == FileSystem.FileExists(MVC.ResourceManager.GetInstanceCreationCodePath(instance.m_ownerRoom.id, instance.id)).wait()) // If exists, save off
                            {
                                string savePath = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "rooms", instance.m_ownerRoom.name ,Utils.FileAPIPath.GetFileName(MVC.ResourceManager.GetInstanceCreationCodePath(instance.m_ownerRoom.id, instance.id)));
                                string cciPath = MVC.ResourceManager.GetInstanceCreationCodePath(instance.m_ownerRoom.id, instance.id);
                                if (result.isDnd)
                                    ConvertDnDApplyTos("InstanceCC", cciPath, savePath);
                                else
                                    globalAction.CopyFile(cciPath, savePath);
                            }
                        }

                        return result;
                    }
                case "GMRGraphic_Model":
                    {
                        MVCFormat.GMRGraphic_Model graphic = model as MVCFormat.GMRGraphic_Model;
                        GMRGraphic result = new GMRGraphic();
                        InProgress.Push(new Guid2Resource(id, result));

                        result.name = graphic.name;

                        result.colour = (graphic.colour != null ? graphic.colour.Value : 0u);
                        result.frozen = graphic.frozen;
                        result.h = graphic.h;
                        result.ignore = graphic.ignore;
                        result.inheritItemSettings = graphic.inheritItemSettings;
                        result.inheritedItemId = CheckAndFindReference(graphic.parentItem == null ? Guid.Empty : graphic.parentItem.id, _project) as GMRItem;
                        result.spriteId = CheckAndFindReference(graphic.spriteId, _project) as GMSprite;
                        result.u0 = graphic.u0;
                        result.u1 = graphic.u1;
                        result.v0 = graphic.v0;
                        result.v1 = graphic.v1;
                        result.w = graphic.w;
                        result.x = graphic.x;
                        result.y = graphic.y;
                        return result;
                    }
                case "GMRSpriteGraphic_Model":
                    {
                        MVCFormat.GMRSpriteGraphic_Model sprite = model as MVCFormat.GMRSpriteGraphic_Model;
                        GMRSpriteGraphic result = new GMRSpriteGraphic();
                        InProgress.Push(new Guid2Resource(id, result));

                        result.name = sprite.name;

                        result.colour = (sprite.colour != null ? sprite.colour.Value : 0u);
                        result.frozen = sprite.frozen;
                        result.ignore = sprite.ignore;
                        result.inheritItemSettings = sprite.inheritItemSettings;
                        result.inheritedItemId = CheckAndFindReference(sprite.parentItem == null ? Guid.Empty : sprite.parentItem.id, _project) as GMRItem;
                        result.rotation = sprite.rotation;
                        result.scaleX = sprite.scaleX;
                        result.scaleY = sprite.scaleY;
                        result.spriteId = CheckAndFindReference(sprite.spriteId, _project) as GMSprite;
                        result.x = sprite.x;
                        result.y = sprite.y;

                        result.headPosition = sprite.headPosition;

                        // Handle animation speeds. If the sprite should have it's FPS overridden, then ensure
                        // we divide/multiply so that it has it's relative speed irrespective of the sequence speed.
                        bool userDefinedFPS = sprite.userdefined_animFPS;
                        float fps = sprite.animationFPS;
                        eAnimSpeedType spriteSpeedType = sprite.animationSpeedType;
                        // Worked example for the ratio below: game speed 60 and a sequence playing
                        // 1 frame per game frame give fpsa 60. A sprite set to 30 frames per
                        // second gives fpsb 30, so animationSpeed is 0.5. When fpsa is 0 or less,
                        // animationSpeed keeps its default.
                        if (userDefinedFPS)
                        {
                            GMSprite spriteResource = result.spriteId;
                            if (spriteResource != null && spriteResource.sequence != null)
                            {
                                // Options were converted before the resource loop, or stored as
                                // defaults by Begin, so they are already on the project. Without
                                // main options the speed is left alone.
                                GMMainOptions mainOptions = _project.GetOptions<GMMainOptions>();
                                if (mainOptions != null)
                                {
                                    float gameSpeed = mainOptions.option_game_speed;
                                    GMSequence sequence = spriteResource.sequence;

                                    float fpsa = (sequence.playbackSpeedType == eAnimSpeedType.FramesPerGameFrame) ? (sequence.playbackSpeed * gameSpeed) : sequence.playbackSpeed;
                                    float fpsb = (spriteSpeedType == eAnimSpeedType.FramesPerGameFrame) ? (fps * gameSpeed) : fps;
                                    if (fpsa > 0.0f)
                                        result.animationSpeed = fpsb / fpsa;
                                }
                            }
                        }
                        return result;
                    }
                case "GMRSequenceGraphic_Model":
                    {
                        MVCFormat.GMRSequenceGraphic_Model sequence = model as MVCFormat.GMRSequenceGraphic_Model;
                        GMRSequenceGraphic result = new GMRSequenceGraphic();
                        InProgress.Push(new Guid2Resource(id, result));

                        result.name = sequence.name;

                        result.colour = (sequence.colour != null ? sequence.colour.Value : 0u);
                        result.frozen = sequence.frozen;
                        result.headPosition = sequence.headPosition;
                        result.ignore = sequence.ignore;
                        result.inheritItemSettings = sequence.inheritItemSettings;
                        // An inherited item is resolved only when a parent item exists, and it is
                        // added to the project.
                        if (sequence.parentItem != null)
                            result.inheritedItemId = CheckAndFindReference(sequence.parentItem.id, _project, true) as GMRItem; 
                        result.rotation = sequence.rotation;
                        result.scaleX = sequence.scaleX;
                        result.scaleY = sequence.scaleY;
                        result.sequenceId = CheckAndFindReference(sequence.sequenceId, _project, false) as GMSequence;
                        result.x = sequence.x;
                        result.y = sequence.y;

                        // Handle animation speeds. If the sprite should have it's FPS overridden, then ensure
                        // we divide/multiply so that it has it's relative speed irrespective of the sequence speed.
                        float fps = sequence.animationFPS;
                        // Only sequences played in frames per second are rescaled: 15 FPS against
                        // a playback speed of 30 gives animationSpeed 0.5. Other playback types
                        // keep the default speed.
                        if (sequence.userdefined_animFPS)
                        {
                            GMSequence seq = result.sequenceId;
                            if (seq != null && seq.playbackSpeed > 0.0f && seq.playbackSpeedType == eAnimSpeedType.FramesPerSecond)
                                result.animationSpeed = fps / seq.playbackSpeed;
                        }
                        return result;
                    }
                #region Timeline
                case "GMTimeline_Model":
                {
                    MVCFormat.GMTimeline_Model time = model as MVCFormat.GMTimeline_Model;
                    GMTimeline timeline = new GMTimeline();
                    InProgress.Push(new Guid2Resource(id, timeline));

                    timeline.name = time.resourceName();
                    foreach(MVCFormat.GMMoment_Model moment in time.momentList)
                    {
                        GMMoment newMoment = new GMMoment();
                        newMoment.moment = moment.moment;
                        // Each moment's event is converted as a child, its parent is cleared, and
                        // the moment itself is linked to the timeline.
                        newMoment.evnt = CheckAndFindReference(moment.evnt.id, _project, false) as GMEvent;
                        newMoment.evnt.parent = null;

                        // Moment code goes to moment_<n>.gml in the timeline's directory, so
                        // moment 30 becomes moment_30.gml. DnD code is rewritten by
                        // ConvertDnDApplyTos; other code is copied.
                        string saveLocation = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), timeline.GetDirectory(), "moment_" + moment.moment.ToString() + ".gml");
                        string srcLocation = MVC.ResourceManager.GetTimelineCodePath(time.id, moment.evnt.id);
                        if (newMoment.evnt.isDnD)
                            ConvertDnDApplyTos("moment", srcLocation, saveLocation);
                        else
                            globalAction.CopyFile(srcLocation, saveLocation);
                        ParentLinks.Add(newMoment, timeline);
                        timeline.momentList.Add(newMoment);
                    }
                    return timeline;
                }
                    #endregion
                    #region Channel Tracks
                case "GMAudioTrack_Model":
                {
                    MVCFormat.GMAudioTrack_Model track = model as MVCFormat.GMAudioTrack_Model;

                    GMAudioTrack converted = new GMAudioTrack();
                    InProgress.Push(new Guid2Resource(id, converted));
                    FillBaseTrack(converted, track, _project);

                    converted.keyframes = new KeyframeStore<AudioKeyframe>();
                    foreach (var keyframe in track.keyframes.Keyframes)
                    {
                        ChannelValueCollection<IKeyframeData> cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                        foreach (var channel in keyframe.Channels)
                        {
                            var r = new AudioKeyframe();
                            // Sound references are resolved without project addition and stored as
                            // plain resources.
                            r.Id = CheckAndFindReference(channel.Value.SoundId, _project, false);
                            r.Mode = channel.Value.Mode;
                            cvc.Add(channel.Key, r);
                        }

                        converted.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                    }

                    return converted;
                }
                
                case "GMColorTrack_Model":
                {
                    MVCFormat.GMColorTrack_Model track = model as MVCFormat.GMColorTrack_Model;

                    GMColourTrack converted = new GMColourTrack();
                    InProgress.Push(new Guid2Resource(id, converted));
                    FillBaseTrack(converted, track, _project);

                    converted.keyframes = new KeyframeStore<ColourKeyframe>();
                    foreach (var keyframe in track.keyframes.Keyframes)
                    {
                        ChannelValueCollection<IKeyframeData> cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                        foreach (var channel in keyframe.Channels)
                        {
                            var r = new ColourKeyframe();
                            // Colours are stored as their raw value.
                            r.Colour = channel.Value.Color.Value;
                            cvc.Add(channel.Key, r);
                        }

                        converted.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                    }

                    return converted;
                }

                case "GMGraphicTrack_Model":
                {
                    MVCFormat.GMGraphicTrack_Model track = model as MVCFormat.GMGraphicTrack_Model;

                    GMGraphicTrack converted = new GMGraphicTrack();
                    InProgress.Push(new Guid2Resource(id, converted));
                    FillBaseTrack(converted, track, _project);

                    converted.keyframes = new KeyframeStore<AssetSpriteKeyframe>();
                    foreach (var keyframe in track.keyframes.Keyframes)
                    {
                        ChannelValueCollection<IKeyframeData> cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                        foreach (var channel in keyframe.Channels)
                        {
                            var r = CheckAndFindReference(channel.Value.Guid, _project, false) as GMSprite;
                            cvc.Add(channel.Key, new AssetSpriteKeyframe(r));
                        }

                        converted.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                    }

                    return converted;
                }

                case "GMRealTrack_Model":
                {
                    MVCFormat.GMRealTrack_Model track = model as MVCFormat.GMRealTrack_Model;

                    GMRealTrack converted = new GMRealTrack();
                    InProgress.Push(new Guid2Resource(id, converted));
                    FillBaseTrack(converted, track, _project);

                    converted.keyframes = new KeyframeStore<RealKeyframe>();
                    foreach (var keyframe in track.keyframes.Keyframes)
                    {
                        ChannelValueCollection<IKeyframeData> cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);
                        foreach (var channel in keyframe.Channels)
                        {
                            float value = channel.Value.RealValue;
                            // A shared curve is added to the project, an embedded one is not. A
                            // keyframe with a curve uses the curve and ignores its real value.
                            GMAnimCurve curve = CheckAndFindReference(channel.Value.AnimCurveId, _project, !channel.Value.IsCurveEmbedded) as GMAnimCurve;
                            RealKeyframe r;
                            if (curve != null)
                                r = new RealKeyframe(curve, false, converted);
                            else
                                r = new RealKeyframe(value);

                            cvc.Add(channel.Key, r);
                        }

                        converted.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                    }

                    return converted;
                }
                #endregion

                case "GMGroupTrack_Model":
                {
                    MVCFormat.GMGroupTrack_Model track = model as MVCFormat.GMGroupTrack_Model;

                    GMGroupTrack converted = new GMGroupTrack();
                    InProgress.Push(new Guid2Resource(id, converted));
                    FillBaseTrack(converted, track, _project);

                    return converted;
                }

                #region ClipMask
                // Clip mask tracks carry no data beyond the fields common to every track.
                case "GMClipMask_Mask_Model":
                {
                    MVCFormat.GMClipMask_Mask_Model track = model as MVCFormat.GMClipMask_Mask_Model;

                    GMClipMask_Mask converted = new GMClipMask_Mask();
                    InProgress.Push(new Guid2Resource(id, converted));
                    FillBaseTrack(converted, track, _project);

                    return converted;
                }

                case "GMClipMask_Subject_Model":
                {
                    MVCFormat.GMClipMask_Subject_Model track = model as MVCFormat.GMClipMask_Subject_Model;

                    GMClipMask_Subject converted = new GMClipMask_Subject();
                    InProgress.Push(new Guid2Resource(id, converted));
                    FillBaseTrack(converted, track, _project);

                    return converted;
                }

                case "GMClipMaskTrack_Model":
                {
                    MVCFormat.GMClipMaskTrack_Model track = model as MVCFormat.GMClipMaskTrack_Model;

                    GMClipMaskTrack converted = new GMClipMaskTrack();
                    InProgress.Push(new Guid2Resource(id, converted));
                    FillBaseTrack(converted, track, _project);

                    return converted;
                }
                #endregion
            }

            // We failed to convert, so let's make a dummy with the correct type
            {
                // Fallback for model types with no case: a DummyResource named after the resource,
                // or after a fresh random GUID when the model is not a resource, and tagged with
                // the model name when there is one.
                DummyResource res = new DummyResource();
                InProgress.Push(new Guid2Resource(id, res));
                if (baseResModel != null)
                    res.name = baseResModel.resourceName();
                else
                    res.name = Guid.NewGuid().ToString();

                if (null != baseResModel)
                    res.AddTag(baseResModel.modelName);

                StudioConsole.WriteLine("Dummy Resource for " + res.name + " of type " + (baseResModel != null ? baseResModel.modelName : "Unknown"));
                return res;
            }
        }

    /// <summary>
    /// Rewrites apply-to references in a code file. The file is read synchronously, the parser
    /// collects doc entries, and each DnDApplyTo value that parses as a GUID is mapped to the name
    /// of its converted resource, which is added to the project. Each mapped GUID string is then
    /// replaced throughout the text, and the result is written to the destination. The error
    /// callback ignores read failures, so the text then stays empty.
    /// </summary>
    private static void ConvertDnDApplyTos(string _funcName, string _srcFile, string _destPath )
    {
        // Load source file
        string srcFile = string.Empty;
        FileSystem.ReadText( _srcFile, delegate ( object _result, object _userData )
        {
            srcFile = _result as string;
        },
        delegate ( FileError _result, string _message, object _userData )
        {
        }).wait();
        // Parse for doc entries
        GMLInfo parser = SolbeTec.TextEditor.GMLParserFactory.New().Parse(srcFile, _srcFile, _funcName, false, false, false );
        // Resource GUID string mapped to the resource name that replaces it
        Dictionary<string, string>  replaceMap = new Dictionary<string, string>();
        foreach (YYDocEntry entry in parser.m_docEntries )
        {
            if( entry.Type == EDocTypes.DnDApplyTo )
            {
                // entry.Value contains the GUID that we want to convert.
                Guid guid = Guid.Empty;
                // The keywords self and other are left as they are.
                if( entry.Value != "other" && entry.Value != "self" )
                {
                    try
                    {
                        // Text that is not a valid GUID throws; the exception is swallowed and
                        // guid stays empty, so the entry is ignored.
                        guid = new Guid(entry.Value);
                    }
                    catch(Exception)
                    {
                        // We weren't able to convert the guid, just ignore it.
                    }
                }
                if (Guid.Empty != guid)
                {
                    // An unresolved GUID gives a null name, and String.Replace with a null
                    // replacement removes every occurrence of the GUID text.
                    string assetName = CheckAndFindReference(guid, mProject, true)?.name;
                    string existing = null;
                    // The first name found for a GUID string wins; a different name on a later
                    // entry is only logged.
                    if (replaceMap.TryGetValue(entry.Value, out existing))
                    {
                        if (existing != assetName)
                        {
                            // This is a curious case where we have two resource GUIDs that are the same yet result in a different resource name...
                            StudioConsole.WriteLine("DnDApplyTo: found a resource with two different names. GUID: " + entry.Value.ToString() + ", Existing: " + existing + ", Expected: " + assetName);
                        }
                    }
                    else
                    {
                        replaceMap.Add(entry.Value, assetName);
                    }
                }
            }
        }

        foreach (KeyValuePair<string, string> kvp in replaceMap)
        {
            // Replacement is plain text over the whole file, not limited to the doc entries, so
            // the GUID text is replaced wherever it appears.
            srcFile = srcFile.Replace(kvp.Key, kvp.Value);
        }

        // The destination directory is created before the file is written.
        FileSystem.CreateDirectory(Path.GetDirectoryName(_destPath)).wait();
        FileSystem.WriteText(_destPath, srcFile, eFileMode.Create).wait();
    }

    /// <summary>
    /// Wraps a script's body in a function named _funcName, with parameters argument0 up to one
    /// less than the argument count. Leading plain /// lines stay above the header, and when the
    /// file has DnD content a DnD Function action block is written before the header. Body lines
    /// are indented, DnDParent lines are added after ungrouped action hashes, and a closing brace
    /// is appended. Source and destination may be the same path, because the whole file is read
    /// before anything is written.
    /// </summary>
    private static void ConvertScript( string _funcName, string _srcName, string _destName )
    {
        // Load source file
        string srcFile = string.Empty;
        FileSystem.ReadText(_srcName, delegate (object _result, object _userData)
        {
            srcFile = _result as string;
        },
        delegate (FileError _result, string _message, object _userData)
        {
        }).wait();
        // Parse for doc entries
        GMLInfo parser = SolbeTec.TextEditor.GMLParserFactory.New().Parse(srcFile, _srcName, _funcName, false, false, false);

        // Split source file into lines
        string[] srcFileLines = srcFile.Split(new string[] { "\r\n", "\n\r", "\r", "\n" }, StringSplitOptions.None);

        // Set by any DnD entry other than Action, Parent and Hash; it decides whether the DnD
        // Function block is written.
        bool hasDnDContent = false;
        int numActionRequired = 0;
		// Lexer line numbers (1-based) after which a DnDParent line is inserted.
		List<int> nonGroupedAdditions = new List<int>();
		bool isInGroup = false;
		// Line of the most recent DnDHash entry, or -1 until one is seen.
		int nextLineNumberAfterActionGroup = -1;
		foreach (YYDocEntry entry in parser.m_docEntries)
        {
            switch (entry.Type)
            {
                case EDocTypes.DnDAction:
                {
					++numActionRequired;
					if (nextLineNumberAfterActionGroup != -1 && !isInGroup)
					{
						nonGroupedAdditions.Add(nextLineNumberAfterActionGroup);
					}
					isInGroup = false;
                    break;
                }
                case EDocTypes.DnDParent:
                {
					isInGroup = true;
                    break;
                }
				case EDocTypes.DnDHash:
				{
					nextLineNumberAfterActionGroup = entry.RI.start.m_line;
					break;
				}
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
                    hasDnDContent = true;
                    break;
                }
            }
        }
		// Covers the last action, which no later DnDAction would check.
		if (nextLineNumberAfterActionGroup != -1 && !isInGroup)
		{
			nonGroupedAdditions.Add(nextLineNumberAfterActionGroup);
		}
        Random random = new Random( );
        // The hash is a random non-negative int written as 8 upper-case hex digits, so 255 gives
        // 000000FF. The header and every inserted DnDParent line share it.
        string funcHash = string.Format("{0:X8}", random.Next());
        bool hasInserted = false;

        // Work out current output file content
        eCopyState currentState = eCopyState.JSDocComments;
        StringBuilder sbFileContent = new StringBuilder();
        for( int i=0; i<srcFileLines.Length; ++i )
        {
            // The trimmed text is used only for the tests; the untrimmed line is what gets
            // written.
            string line = srcFileLines[i].TrimStart();
            if ( currentState == eCopyState.JSDocComments )
            {
                // Plain /// lines at the top are copied before the header. The first other line,
                // including a blank line or a /// @DnD line, moves to the prolog and is copied as
                // the first body line in the same pass.
                if ( line.StartsWith("///") && !line.Contains("@DnD") )
                {
                    sbFileContent.AppendLine(srcFileLines[i]);
                    continue;
                }
                currentState = eCopyState.InsertFunctionProlog;
            }
            if ( currentState == eCopyState.InsertFunctionProlog )
            {
                // The argument count comes from the parser's count of old-style arguments in the
                // script.
                int numArgs = parser.GetOldNumArgumentsForScript( );
                // With 2 arguments the block ends with arg bound to argument0 and arg_1 bound to
                // argument1; the first argument gets no suffix.
                if( hasDnDContent )
                {
                    sbFileContent.AppendFormat("///@DnDAction : EvdaRen Games.Common.Function");
                    sbFileContent.AppendLine();
                    sbFileContent.AppendFormat("///@DnDVersion : 1");
                    sbFileContent.AppendLine();
                    sbFileContent.AppendFormat("///@DnDHash : {0}", funcHash );
                    sbFileContent.AppendLine();
                    sbFileContent.AppendFormat("///@DnDInput : {0}", numArgs );
                    sbFileContent.AppendLine();
                    sbFileContent.AppendFormat("///@DnDArgument : \"funcName\" \"{0}\"", _funcName );
                    sbFileContent.AppendLine();
                    for ( int j=0; j<numArgs; ++j )
                    {
                        string suffix = (j == 0) ? "" : string.Format("_{0}", j);
                        sbFileContent.AppendFormat("///@DnDArgument : \"arg{0}\" \"argument{1}\"", suffix, j );
                        sbFileContent.AppendLine();
                    }
                }

                // With funcName scr_move and 2 arguments, the header reads function
                // scr_move(argument0, argument1) {.
                sbFileContent.AppendFormat("function {0}(", _funcName );
                hasInserted = true;
                for( int j=0; j<numArgs; ++j )
                {
                    if (j != 0)
                    {
                        sbFileContent.Append(", ");
                    }
                    sbFileContent.AppendFormat("argument{0}", j);
                }
                sbFileContent.AppendLine(") {");

                currentState = eCopyState.Body;
            }
            if ( currentState == eCopyState.Body )
            {
                // Body lines get one tab of indent unless they are blank or start with # after
                // trimming.
                if( !line.StartsWith("#") && !string.IsNullOrEmpty( line ) )
                {
                    sbFileContent.Append("\t");
                }

                sbFileContent.AppendLine( srcFileLines[i] );
                if (nonGroupedAdditions.Contains(i+1)) // NB line indices are zero based in our caches, but 1 based in the lexer.
                {
                    // We add a Start / End Group around any actions not covered by one already, in order to get the multi-select to work after conversion
                    // Find the tab level on the previous line (or two lines previously if we're dealing with a brace at the start of the line)
                    sbFileContent.Append("\t");
                    // The indent is one tab plus the text before the line's ///, minus its last
                    // character. For a line of two tabs followed by ///, the index is 2, one tab
                    // is kept, and the DnDParent line gets two tabs. At index 0 only the single
                    // tab is added.
                    int previousCommentIdx = srcFileLines[i].IndexOf("///");
                    if (previousCommentIdx > 0)
                    {
                        sbFileContent.Append(srcFileLines[i].Substring(0, previousCommentIdx - 1));
                    }
                    sbFileContent.AppendFormat("/// @DnDParent : {0}", funcHash);
                    sbFileContent.AppendLine();
                }
            }
        }

        sbFileContent.AppendLine();

        int numComments = parser.m_comments.Count;
        if ( numComments > 0 )
        {
            RangeInfo lastComment = parser.m_comments.ElementAt( numComments - 1 );
            if ( lastComment.end_index > srcFile.Length )
            {
                if ( ( ( srcFile[ lastComment.start_index ] == '/' ) && ( srcFile[ lastComment.start_index + 1 ] == '*' ) ) )
                {
                    sbFileContent.AppendFormat("/* end {0} */", _funcName );
                }
            }

        }

        // hasInserted stays false only when every line is a plain /// doc line, since the split
        // always yields at least one line. In that case no closing brace is written.
        if(hasInserted)
        {
            sbFileContent.AppendLine();
            sbFileContent.AppendLine( "}" );
        }

        // The destination directory is created before the rewritten text is written.
        FileSystem.CreateDirectory(Path.GetDirectoryName(_destName)).wait();
        FileSystem.WriteText(_destName, sbFileContent.ToString(), eFileMode.Create).wait();
    }
    
    /// <summary>
    /// Creates the options resource that matches the model's name, copies same-named public
    /// properties by reflection, and copies the platform's options folder. For main options it also
    /// converts and adds every audio and texture group. Unknown names break into the debugger and
    /// return null before anything is pushed, so they need no AddLink.
    /// </summary>
    private static ResourceBase ConvertOptions(MVCFormat.GMOptionsBase_Model _model, MVCFormat.GMResourceInfo_Model _info)
    {
        // Convert the options files.
        ResourceBase res;

        switch (_model.modelName)
        {
            case "GMAmazonFireOptions": res = new GMAmazonFireOptions(); break;
            case "GMAndroidOptions": res = new GMAndroidOptions(); break;
            case "GMHtml5Options": res = new GMHtml5Options(); break;
            case "GMiOSOptions": res = new GMiOSOptions(); break;
            case "GMLinuxOptions": res = new GMLinuxOptions(); break;
            case "GMMacOptions": res = new GMMacOptions(); break;
            case "GMMainOptions": res = new GMMainOptions(); break;
            case "GMPS4Options": res = new GMPS4Options(); break;
            case "GMPS5Options": res = new GMPS5Options(); break;
            case "GMSwitchOptions": res = new GMSwitchOptions(); break;
            case "GMtvOSOptions": res = new GMtvOSOptions(); break;
            case "GMWindowsOptions": res = new GMWindowsOptions(); break;
            case "GMXboxSeriesXSOptions": res = new GMXboxSeriesXSOptions(); break;
            case "GMWasmOptions": res = new GMWasmOptions(); break;
            case "GMOperaGXOptions": res = new GMOperaGXOptions(); break;
            default:
                Utils.NorraVio.BreakDebugger("Unknown options type: " + _model.modelName);
                return null;
        };

        // Handle copying across any generic options in the resource structures
        InProgress.Push(new Guid2Resource(_model.id, res));

        // DeclaredOnly limits both lists to properties declared on the concrete types, so
        // inherited properties are not copied. A model property with no same-named counterpart is
        // skipped.
        var modelProps = _model.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
        var resOptionsProps = res.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
        foreach(var mProp in modelProps)
        {
            var getMethod = mProp.GetMethod;
            foreach(var rProp in resOptionsProps)
            {
                if (rProp.Name != mProp.Name)
                    continue;
                var setMethod = rProp.SetMethod;
                Object m = getMethod.Invoke(_model, null);
                // BuildVersion values become strings and Colour values their raw value. A value of
                // any other type whose type does not match the setter makes Invoke throw, which
                // ends the run through Update's catch.
                if (m is Utils.BuildVersion)
                    setMethod.Invoke(res, new Object[] { (m as Utils.BuildVersion).ToString() });
                else if (m is Utils.Colour)
                    setMethod.Invoke(res, new Object[] { (m as Utils.Colour).Value });
                else
                    setMethod.Invoke(res, new Object[] { m });
                // Stops at the first resource property with a matching name.
                break;
            }
        }        

        // Copy the platform options folder belonging to these options into the new project.
        res.name = _model.name;

        // GM and Options are removed and the rest is lower-cased, so GMAndroidOptions becomes
        // android and GMMainOptions becomes main. Replace removes every occurrence, not only a
        // prefix.
        string optionsName = _model.modelName.Replace("GM", "");
        optionsName = optionsName.Replace("Options", "");
        optionsName = optionsName.ToLower();

        // The destination is options/<name> under the new project directory; the source is the
        // same relative folder under the old project's directory.
        string adjustedFolderPath = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(mProject)), "options", optionsName);

        // Ensure that the user configurable options are also copied over here, WE OVERWRITE!
        string internalFolder = Utils.FileAPIPath.Combine(Utils.FileAPIPath.GetDirectoryName(MVC.ResourceManager.GetFullProjectPath(MVC.ResourceManager.ProjectController)), "options", optionsName);
        // The folder is copied by its own action, and only when the old folder exists.
        if (FileIO.CheckFolderExists(internalFolder))
        {
            SourceControlAction action = new SourceControlAction("ProjectConversion::Copy " + _model.name + " Options", null);
            action.CopyDirectory(internalFolder, adjustedFolderPath);
            action.End(true);
        }

        MVCFormat.GMMainOptions_Model mMainOption = _model as MVCFormat.GMMainOptions_Model;
        if (mMainOption != null)
        {
            // Audio groups are converted without automatic addition and then added here. Configs
            // are applied only when the add succeeds.
            foreach (var audioGroup in mMainOption.audio_options.audioGroups)
            {
                ResourceBase targetRes = CheckAndFindReference(audioGroup.id, mProject, false);
                if (ProjectManager.AddResourceToProject(mProject, targetRes, null, false))
                    SetupResourceConfigs(targetRes, audioGroup.id, GetPropertyRemaps(targetRes.GetType()));
            }
            foreach (var textureGroup in mMainOption.graphics_options.textureGroups)
            {
                // Texture groups go through CheckAndFindReference's default path, which adds a
                // newly converted group to the project and applies its configs.
                ResourceBase targetRes = CheckAndFindReference(textureGroup.id, mProject);
                if (ProjectManager.AddResourceToProject(mProject, targetRes, null, false))
                    SetupResourceConfigs(targetRes, textureGroup.id, GetPropertyRemaps(targetRes.GetType()));
            }
        }
        return res;
    }

    /// <summary>
    /// Recursively places converted resources into the tree. It converts the child if needed, skips
    /// options and included files, sets the parent and the optional tag, and records the visit
    /// index. It names folders and recurses into their children, and moves a room's companion
    /// folder beside the room. Returns the converted child, or null.
    /// </summary>
    private static ResourceBase ParentResource(Guid _child, ResourceBase _parent, GMProject _project, string _withTag = null)
    {
        // Recursively apply the parent relationship from the old resource tree to the converted resources.
        MVC.ModelBase model = MVC.ResourceManager.RetrieveResource(_child);
        MVCFormat.GMFolder_Model folderModel = model as MVCFormat.GMFolder_Model;
        if (model == null)
        {
            StudioConsole.WriteLine("ResourceConversion.ParentResource: child with id '" + _child.ToString() + "' on parent folder with name: '" + _parent.name + "' has no model");
            return null;
        }

        // CheckAndFindReference adds a child that has not been converted yet to the project, so
        // the tree walk also converts anything the main loop did not reach.
        ResourceBase child = CheckAndFindReference(_child, _project);

        if (child != null)
        {
            // Options and included files are not placed in the folder tree; for them the method
            // returns null.
            if (typeof(GMOptionsBase).IsAssignableFrom(child.GetType()) || child.GetType() == typeof(GMIncludedFile))
                return null;
            MVCFormat.GMRoom_Controller rmc = model.controller as MVCFormat.GMRoom_Controller;

            child.parent = _parent;
            if (_withTag != null)
                child.AddTag(_withTag);

            // The visit index equals the map size before insertion, so the first resource visited
            // gets 0, the next gets 1, and so on.
            ResourceOrderMap[child] = ResourceOrderMap.Count();

            if (folderModel != null)
            {
                string folderName;
                // A folder takes its localised name when the key is set and known to Language.
                // Otherwise slashes in its folder name become underscores, so Enemies/Boss becomes
                // Enemies_Boss.
                if (!string.IsNullOrEmpty(folderModel.localisedFolderName) && Language.HasString(folderModel.localisedFolderName))
                    folderName = Language.GetString(folderModel.localisedFolderName);
                else
                    folderName = folderModel.folderName.Replace('/', '_');

                child.name = folderName;

                foreach (Guid sub in folderModel.children)
                    ParentResource(sub, child, _project, _withTag);
            }

            if (rmc != null)
            {
                // The companion folder is parented to the room's parent, so it sits beside the
                // room, and it then takes the room's name.
                MVCFormat.GMFolder_Controller roomViews = MVC.ResourceManager.RetrieveResourceByName(rmc.id.ToString() + "-room") as MVCFormat.GMFolder_Controller;
                if (roomViews != null)
                {
                    // Parent the 'Views' folder to the room parent, and then set it's name
                    ResourceBase viewFolder = ParentResource(roomViews.id, _parent, _project, _withTag);
                    viewFolder.name = rmc.name;
                }
            }
            
        }
        else
        { 
            // If things have come through here with a null child: it implies that the tree is in some way corrupt,
            // in this case there is little sane we can do
            if (folderModel != null)
            {
                // Folders of these filter types produce no resource in ConvertResource, so a null
                // child is expected for them and the method returns quietly. Anything else breaks
                // into the debugger.
                if (folderModel.filterType == "GMNineSlice"
                    || folderModel.filterType == "GMAudioEmitter"
                    || folderModel.filterType == "GMParticleSystem"
                    || folderModel.filterType == "GMAnimCurve"
                    || folderModel.filterType == "GMIncludedFile")
                    return null;
            }
            Utils.NorraVio.BreakDebugger("Cannot find " + model.modelName);
        }

        return child;
    }
    
    /// <summary>
    /// Resolves an old GUID to its new resource, in this order. Guid.Empty gives null, a GUID on
    /// InProgress gives the partly built resource, and a linked GUID gives the stored resource. A
    /// texture or audio group is matched by name among the project's groups. Otherwise the model is
    /// converted, optionally added to the project with its configs, and linked.
    /// </summary>
    private static ResourceBase CheckAndFindReference(Guid _id, GMProject _project, bool _addToProject = true)
    {
        if (Guid.Empty == _id)
        {
            // Nothing to do
            return null;
        }
        // Are we in progress, e.g are we an active circular reference
        Guid2Resource inProgress = InProgress.ToList().Find(x => x.guid == _id);
        if (inProgress != null)
        {
            return inProgress.res;
        }

        // Have we already converted id, e.g are we a reference for something alrady in the tree
        {
            ResourceBase res = null;
            if (ResourceLinks.TryGetValue(_id, out res))
            {
                if (res != null)
                    return res;
            }
        }

        // We haven't converted the reference, and this is the first time we are processing it: so
        // we need to convert it
        {
            MVC.ModelBase model = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(_id);
            MVCFormat.GMBaseGroup_Model group = model as MVCFormat.GMBaseGroup_Model;
            ResourceBase newObject = null;

            if (group != null)
            {
                if (group is MVCFormat.GMTextureGroup_Model)
                {
                    newObject = _project.TextureGroups.Find(x => x.name == group.groupName);
                }
                else if (group is MVCFormat.GMAudioGroup_Model)
                {
                    newObject = _project.AudioGroups.Find(x => x.name == group.groupName);
                }
            }

            // If we have found a texture group that is already on the project (this can happen with 'Texture Group Pages'),
            // then just return it
            if (newObject != null)
                return newObject;

            // A null result means nothing was pushed, so returning without AddLink keeps the stack
            // balanced. For a group, the project's first texture or audio group stands in, or null
            // when the project has none.
            newObject = ConvertResource(_id, _project);
            if (newObject == null)
            {
                if (group != null)
                {
                    if (group is MVCFormat.GMTextureGroup_Model)
                        return _project.TextureGroups.FirstOrDefault();
                    else if (group is MVCFormat.GMAudioGroup_Model)
                        return _project.AudioGroups.FirstOrDefault();
                }

                return null;
            }
            
            // When the project refuses the resource, its configs are skipped but the link is still
            // recorded below.
            if (_addToProject)
            {
                var addRes = ProjectManager.AddResourceToProject(_project, newObject, null, false);
                if (!addRes)
                {
                    // This should not happen, we should have a proper shell of a tree structure that should be correctly
                    // mapped before we even reach here: if we get here, somewhere we have not registered the resource as
                    // being converted, and we have two versions.
                    Utils.NorraVio.BreakDebugger("Already have this resource on the project?");
                }
                else
                    SetupResourceConfigs(newObject, _id, GetPropertyRemaps(newObject.GetType()));
            }

            AddLink(newObject, _id);
            return newObject;
        }
    }

    /// <summary>
    /// Copies the fields common to all tracks. Sub-tracks and events are converted as children and
    /// linked to the track. Each list is replaced only when the model has one, and modifiers always
    /// start empty.
    /// </summary>
    private static GMBaseTrack FillBaseTrack(GMBaseTrack _track, MVCFormat.GMBaseTrack_Model _model, GMProject _project)
    {
        _track.name = _model.name;
        _track.builtinName = _model.builtinName;
        _track.traits = _model.traits;
        _track.interpolation = _model.interpolation;
        if (_model.tracks != null)
        {
            _track.tracks = new ResourceList<GMBaseTrack>();
            foreach (var subTrack in _model.tracks)
            {
                GMBaseTrack converted = CheckAndFindReference(subTrack.id, _project, false) as GMBaseTrack;
                ParentLinks.Add(converted, _track);
                _track.tracks.Add(converted);
            }
        }
        if (_model.events != null)
        {
            _track.events = new ResourceList<GMEvent>();
            foreach (var evnt in _model.events)
            {
                GMEvent converted = CheckAndFindReference(evnt.id, _project, false) as GMEvent;
                ParentLinks.Add(converted, _track);
                _track.events.Add(converted);
            }
        }

        _track.modifiers = new ResourceDictionary<Type, IModifier>();
        return _track;
    }

    /// <summary>
    /// Recreates the old configs. Each entry is a ;-separated path from the root, and its last two
    /// parts give the name and the parent. A parent equal to the first config entry becomes
    /// Default, and single-part entries are skipped.
    /// </summary>
    private static void CreateConfigs(GMProject _project, MVCFormat.GMProject_Model _oldProject)
    {
        foreach (string config in _oldProject.configs)
        {
            string[] tree = config.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (tree.Length >= 2)
            {
                string name = tree[tree.Length - 1];
                string parent = tree[tree.Length - 2];

                if (parent == _oldProject.configs[0])
                    parent = "Default";

                // A missing parent is built by walking up to the nearest existing ancestor, with
                // index 0 standing for Default, and then creating each level below it. For
                // Default;A;B before A exists: parent A is missing, i=0 gives Default, A is
                // created under Default, and then B is created under A.
                while (!_project.HasConfig(parent))
                {
                    for (int i = tree.Length - 3; i >= 0; i--)
                    {
                        string ancestor = tree[i];
                        if (i == 0)
                            ancestor = "Default";
                        if (_project.HasConfig(ancestor))
                        {
                            while (ancestor != parent)
                            {
                                _project.CreateConfig(tree[++i], ancestor);
                                ancestor = tree[i];
                            }

                            parent = ancestor;
                            break;
                        }
                    }
                }

                _project.CreateConfig(name, parent);
            }
        }
    }

    /// <summary>
    /// Copies per-config overrides from the old model. For each config other than inherited,
    /// mProject switches to that config, and each value is set on the property of the same name, or
    /// of its remapped name, when the new type has one. Names with no property are skipped.
    /// mProject is switched back to Default at the end, so later conversions write to Default.
    /// </summary>
    private static void SetupResourceConfigs(ResourceBase _res, Guid _id, Dictionary<string, string> _remaps)
    {
        var modelObject = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(_id);
        if (modelObject == null)
            return;

        foreach (var kvp in modelObject.ConfigDeltas)
        {
            if ( "inherited" == kvp.Key )
                continue;
            mProject.SetConfig(kvp.Key);
            foreach (var valKVP in kvp.Value.AsDictionary())
            {
                string name = valKVP.Key;
                if (_remaps != null && _remaps.ContainsKey(valKVP.Key))
                    name = _remaps[valKVP.Key];
                var propInfo = _res.GetType().GetProperty( name );
                if( null != propInfo )
                {
                    // BuildVersion becomes a string, Colour its raw value, and a Guid the
                    // converted resource it names, added to the project. For example, a GMSound's
                    // audioGroupGuid delta lands on audioGroupId as the converted GMAudioGroup.
                    if (valKVP.Value is Utils.BuildVersion)
                        propInfo.SetValue(_res, valKVP.Value.ToString());
                    else if (valKVP.Value is Guid)
                        propInfo.SetValue(_res, CheckAndFindReference((Guid)valKVP.Value, mProject, true));
                    else if (valKVP.Value is Utils.Colour)
                        propInfo.SetValue(_res, (valKVP.Value as Utils.Colour).Value);
                    else
                        propInfo.SetValue(_res, valKVP.Value);
                }
            }
        }
        mProject.SetConfig("Default");
    }

    /// <summary>
    /// Returns the sprite's leaf layers in order, with folder layers expanded depth-first and left
    /// out. A sprite with no layers gives an empty list.
    /// </summary>
    private static List<GMImageLayer> GetFlatLayerListModel(GMSprite _res)
    {
        var res = _res;
        List<GMImageLayer> output = new List<GMImageLayer>();

        if (res.layers == null || !res.layers.Any())
        {
            return output;
        }

        foreach (var layer in res.layers)
        {
            var folderLayer = layer as GMImageFolderLayer;
            if ( folderLayer != null )
            {
                var r = GetLayersRecursive(folderLayer);
                if (r != null)
                    output.AddRange(r);
            }
            else
                output.Add(layer);
        }
        return output;
    }

    /// <summary>
    /// Returns null for a folder layer with no children, which callers skip, and otherwise its leaf
    /// layers depth-first.
    /// </summary>
    private static List<GMImageLayer> GetLayersRecursive(GMImageFolderLayer _res )
    {
        var folderLayer = _res;

        if (folderLayer.layers == null || !folderLayer.layers.Any())
        {
            return null;
        }

        List<GMImageLayer> output = new List<GMImageLayer>();

        foreach (var layer in folderLayer.layers)
        {
            var tempFolderLayer = layer as GMImageFolderLayer;
            if (tempFolderLayer != null)
            {
                var r = GetLayersRecursive(tempFolderLayer);
                if (r != null)
                {
                    foreach (GMImageLayer each in r)
                    {
                        output.Add(each);
                    }
                }
            }
            else
                output.Add(layer);
        }
        return output;
    }

    /// <summary>
    /// Sets the sprite's origin by matching its sequence origin against nine anchor points. Left
    /// and top are 0, centre is half the size by integer division, and right and bottom are the
    /// full width and height. For a 33×20 sprite, (16, 10) is MiddleCentre and (17, 10) is Custom.
    /// A sprite without a sequence is left unchanged.
    /// </summary>
    private static void UpdateSpriteOrigin(GMSprite _res)
    {
        var res = _res;

        var seq = res.sequence;

        if (seq == null)
            return;

        int xo = seq.xorigin;
        int yo = seq.yorigin;

        int width = res.width;
        int height = res.height;

        int halfWidth = res.width / 2;
        int halfHeight = res.height / 2;

        eOrigin origin;
        if (xo == 0 && yo == 0)
            origin = eOrigin.TopLeft;
        else if (xo == halfWidth && yo == 0)
            origin = eOrigin.TopCentre;
        else if (xo == width && yo == 0)
            origin = eOrigin.TopRight;
        else if (xo == 0 && yo == halfHeight)
            origin = eOrigin.MiddleLeft;
        else if (xo == halfWidth && yo == halfHeight)
            origin = eOrigin.MiddleCentre;
        else if (xo == width && yo == halfHeight)
            origin = eOrigin.MiddleRight;
        else if (xo == 0 && yo == height)
            origin = eOrigin.BottomLeft;
        else if (xo == halfWidth && yo == height)
            origin = eOrigin.BottomCentre;
        else if (xo == width && yo == height)
            origin = eOrigin.BottomRight;
        else
            origin = eOrigin.Custom;

        // The origin is assigned only when it differs from the current value.
        if (res.origin != origin)
            res.origin = origin;
    }
}
}
