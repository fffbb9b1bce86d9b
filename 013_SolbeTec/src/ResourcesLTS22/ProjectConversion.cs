/*
 * Converts the project currently loaded through ResourceManager and the model manager into a new
 * GMProject, then saves it to a given path. Begin flattens the old resource tree into an ordered
 * list of ids and then drives Update. Update is a synchronous state machine: it converts options
 * and resources, rebuilds the folder tree, applies deferred parent links, runs post-deserialise
 * fix-ups, saves, and reports through an optional callback. ConvertResource builds each new
 * resource from its old model and copies its files, while CheckAndFindReference resolves
 * referenced ids and converts them on demand. The bookkeeping lives in static collections shared
 * by these methods, most of them emptied at the end of each run, so only one conversion can run at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
using System.Threading.Tasks;

using Core.CoreOS.FileAPI;
using Core.Collections;

using SolbeTec;
using SolbeTec.Core.Audio;
using SolbeTec.Core.ErrorHandling;
using SolbeTec.Core.Graphics;
using SolbeTec.Core.Initialisers;
using SolbeTec.Core.Serialisation;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GMLParserLibrary;
using SolbeTec.GMLParserLibrary.GMLLexer;
using SolbeTec.MVC;
using SolbeTec.MVC.Sequences;
using SolbeTec.MVCFormat;
using SolbeTec.Resources;
using SolbeTec.ResourcesLTS22;
using SolbeTec.TextEditor;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// Static, so every field below is shared process-wide. Begin refuses to start while
    /// isConverting is set, which keeps a second run from mixing its links into the first.
    /// </summary>
    public static class ProjectConversion
    {
        /// <summary>
        /// Pairs an old model id with the new resource built for it. An instance sits on the
        /// InProgress stack from the moment ConvertResource creates the resource until AddLink pops
        /// it. While it is there, CheckAndFindReference can hand back the partly filled resource
        /// when one of its own children refers back to it.
        /// </summary>
        class Guid2Resource
        {
            public ResourceBase res;
            public System.Guid guid;

            public Guid2Resource(System.Guid _guid, ResourceBase _res)
            {
                this.guid = _guid;
                this.res = _res;
            }
        }

        //--------------------------------------------------------------------------------
        public delegate void ConversionCallback(GMProject _project, bool _wasSuccessful);

        //--------------------------------------------------------------------------------
        enum State
        {
            /// <summary>
            /// Update runs these states in declaration order, and each case sets the next one. The
            /// loop therefore passes Resources, FixFolders, FixParents, PostDeserialise and Saving
            /// in that sequence, unless an exception ends it early.
            /// </summary>
            Begin = 0,
            Resources,
            FixFolders,
            FixParents,
            PostDeserialise,
            Saving,
            End
        }

        //--------------------------------------------------------------------------------
        static public bool             isConverting { get; private set; } = false;
        /// <summary>
        /// Set true only by the Saving state and false only by the exception handler in Update.
        /// After the loop, Update reads it to decide whether the callback receives the project or
        /// null.
        /// </summary>
        static private bool            mIsSuccess = false;
        /// <summary>
        /// Copied from Begin's _packageConversion argument. When true, Begin adds a fresh instance
        /// of every options type to storage, and the Resources state skips converting the old
        /// project's options.
        /// </summary>
        static private bool            mIsPackageConversion = false;
        /// <summary>
        /// Current step of the Update state machine; Begin resets it to State.Begin before each
        /// run.
        /// </summary>
        static private State           CurrentState = State.Begin;
        /// <summary>
        /// The project under construction. ConvertOptions, ConvertDnDApplyTos and
        /// SetupResourceConfigs read it directly instead of taking a project parameter, so Begin
        /// must set it before any of them runs.
        /// </summary>
        static private GMProject       mProject;

        /// <summary>
        /// Maps an old model id to the resource already converted for it, and AddLink fills it.
        /// ConvertResource returns null for any id already present, so nothing is converted twice,
        /// and CheckAndFindReference returns the stored resource instead. The GMObject_Model case
        /// also writes object properties here directly, because those are built inline rather than
        /// through ConvertResource.
        /// </summary>
        static private Dictionary<System.Guid, ResourceBase>   ResourceLinks = new Dictionary<System.Guid, ResourceBase>();
        /// <summary>
        /// Child-to-parent pairs collected while converting, applied together by the FixParents
        /// state. Dictionary.Add throws on a null or repeated key, so each converted child may be
        /// registered with only one parent.
        /// </summary>
        static private Dictionary<ResourceBase, ResourceBase>  ParentLinks = new Dictionary<ResourceBase, ResourceBase>();
        /// <summary>
        /// Events whose collision object must be their own owning object. FixParents sets
        /// collisionObjectId from each event's parent once all parents have been applied.
        /// </summary>
        static private List<ResourceBase>                      SelfCollisionEvents = new List<ResourceBase>(); // GM2022.11 adds support for collision events on the same instance as the event with the object set instead of other.
        
        /// <summary>
        /// Resources whose conversion has started but whose AddLink has not yet run. Most
        /// ConvertResource branches push an entry as soon as the new object exists, and AddLink
        /// pops the top one, so entries leave in reverse order of arrival. CheckAndFindReference
        /// searches the whole stack by id.
        /// </summary>
        static private Stack<Guid2Resource>                    InProgress = new Stack<Guid2Resource>();

        /// <summary>
        /// Old ids in depth-first tree order, filled by FlattenResources or, as a fallback, by
        /// every project key. The Resources state consumes them, and the list is emptied at the end
        /// of Update.
        /// </summary>
        static private List<System.Guid>                       OrderedResources = new List<System.Guid>();

        /// <summary>
        /// Order number per converted resource, assigned by ParentResource as it walks the folders.
        /// ResourceOrderSort reads it when BuildResourceOrder runs, after which the map is emptied.
        /// </summary>
        static private Dictionary<ResourceBase, int>           ResourceOrderMap = new Dictionary<ResourceBase,int>();
        
        /// <summary>
        /// SWF and Spine sprites whose origin update has to wait until after PostDeserialise. The
        /// PostDeserialise state processes this list and then empties it.
        /// </summary>
        static private List<GMSprite>                          SWFAndSpineSprites = new List<GMSprite>();

        //Contains type->map of node to property 
        //Use this to remap yyp property names to their new names (e.g audioGroupGuid to audioGroupId on Sound)
        static private Dictionary<System.Type, Dictionary<string, string>> PropertyRemaps = new Dictionary<Type, Dictionary<string, string>>()
        {
            {
                typeof(GMSound) ,    new Dictionary<string, string>
                                    {
                                        {
                                            "audioGroupGuid", 
                                            "audioGroupId"
                                        }
                                    }
            },
            {
                typeof(GMTextureGroup) , new Dictionary<string, string>
                                    {
                                        {
                                            "scaled", 
                                            "isScaled"
                                        }
                                    }
            }
        };

        /// <summary>
        /// Shared source-control action that batches the file copies made during conversion. The
        /// Resources state creates it at the start of the ordered-resource loop and ends it when
        /// that loop finishes.
        /// </summary>
        static private SourceControlAction globalAction = null;

        /// <summary>
        /// Returns the property-name remap table for a resource type, or a new empty dictionary for
        /// types without one. Callers can therefore pass the result to SetupResourceConfigs without
        /// a null check. Only GMSound and GMTextureGroup have entries.
        /// </summary>
        private static Dictionary<string, string> GetPropertyRemaps(Type _type)
        {
            Dictionary<string, string> lReturn;
            if (PropertyRemaps.TryGetValue(_type, out lReturn) == false)
            {
                lReturn = new Dictionary<string, string>();
            }

            return lReturn;
        }

        /// <summary>
        /// Walks the old resource tree depth first and appends ids to OrderedResources. Folders are
        /// descended but not added themselves, and ids with no model are skipped. A room is added
        /// before the contents of its hidden '&lt;room id&gt;-room' folder. For a folder holding
        /// [roomA, spriteB], where roomA's hidden folder holds layerC, the list gains roomA,
        /// layerC, spriteB.
        /// </summary>
        private static void FlattenResources(Guid _id)
        {
            var           model     = IDE.ms_ModelManager.FindObject<MVC.ModelBase>(_id);

            if (model == null)
            {
                return;
            }

            var folder_controller = model.controller as GMFolder_Controller;
            var room_controller = model.controller as GMRoom_Controller;

            if (folder_controller != null)
            {
                foreach (var childId in folder_controller.children)
                {
                    FlattenResources(childId);
                }
            }
            else if ((room_controller != null))
            {
                // A room keeps its contents in a separate folder found by name. The room id is
                // added first so that the room comes before what is inside it.
                GMFolder_Controller nested_room_folder = ResourceManager.RetrieveResourceByName(room_controller.id.ToString() + "-room") as GMFolder_Controller;

                OrderedResources.Add(_id);

                if (nested_room_folder != null)
                {
                    FlattenResources(nested_room_folder.id);
                }
            }
            else
            {
                OrderedResources.Add(_id);
            }
        }

        /// <summary>
        /// Starts converting the loaded project into a new project saved at _savePath. The whole
        /// conversion runs synchronously inside this call through Update, so the callback has
        /// already fired when Begin returns. A call made while a conversion is running returns at
        /// once without invoking the callback.
        /// </summary>
        public static void Begin(string _savePath, bool _openProject = true, bool _packageConversion = false, ConversionCallback _cb = null)
        {
            if (isConverting == true)
            {
                return;
            }


            isConverting = true;

            // Ordering comes from the 'Default' view of the resource tree. If that root is missing
            // or flattening yields nothing, every project resource key is used instead, in
            // dictionary order.
            var root_folder = ResourceManager.GetRootFolderByViewName("Default");

            if (root_folder != null)
            {
                FlattenResources(root_folder.id);
            }

            if (OrderedResources.Count == 0)
            {
                OrderedResources = ResourceManager.ProjectController.resources.Keys.ToList<Guid>();
            }

            mProject = new GMProject();
            // The project name is the save file name without its extension, so a save path ending
            // in MyGame.yyp gives the name MyGame.
            mProject.name = FileAPIPath.GetFileNameWithoutExtension(_savePath);
            // Scripts default to DragAndDrop when the old project is a DnD project, and to GML
            // otherwise.
            mProject.defaultScriptType = ResourceManager.ProjectController.IsDnDProject == true ? eDefaultScriptType.DragAndDrop : eDefaultScriptType.GML;

            // Configurations must exist before any resource is converted, because
            // SetupResourceConfigs switches the project to each configuration named in a model's
            // deltas.
            CreateConfigs(mProject, ResourceManager.ProjectModel);

            mIsPackageConversion = _packageConversion;

            //Baked in packages need to add all of their storage options
            if(mIsPackageConversion == true)
            {
                // For a package conversion, every serialisation metadata type deriving from
                // GMOptionsBase is instantiated with default values and added to storage. This
                // takes the place of the old options that the Resources state would otherwise
                // convert.
                foreach (var options_meta in SerialiseInfo.MetaData().Where(_meta => (_meta.type.IsSubclassOf(typeof(GMOptionsBase)))))
                {
                    GMOptionsBase opts = EvdaRenActivator.CreateInstance(options_meta.type) as GMOptionsBase;
                    mProject.AddResourceToStorage(opts);
                }
            }

            // The project path must be registered before Update runs. The file copies in
            // ConvertResource build their destination paths from
            // ProjectInfo.GetProjectPath(_project).
            ProjectInfo.AddProjectPath(mProject, _savePath);

            CurrentState = State.Begin;
            // Marks the project info as converting while Update runs. The PostDeserialise state
            // changes it to _openProject, and the Saving state or the exception handler clears it.
            ProjectInfo.Converting = true;

            Update(_openProject, _cb);
        }

        //--------------------------------------------------------------------------------
        static private void Update(bool _openProject, ConversionCallback _cb)
        {
            // Runs the conversion states until State.End. Afterwards it always clears the link
            // tables, reports through the callback and resets the running flag. An exception in
            // any state is logged and ends the loop with a failed result, so the callback receives
            // null and false.
            try
            {
                while (State.End != CurrentState)
                {
                    switch (CurrentState)
                    {
                        case State.Begin:
                            {
                                CurrentState = State.Resources;
                            }
                            break;

                        case State.Resources:
                            {
                                // Options are converted before the ordered resources. Converting
                                // the main options also pulls in the audio and texture groups they
                                // list. Later code that looks up GMMainOptions, such as the sprite
                                // graphic speed conversion, then finds them on the project.
                                if (mIsPackageConversion == false)
                                {
                                    foreach (var options in ResourceManager.RetrieveResourceListByType<GMOptionsBase_Controller>(null))
                                    {
                                        ResourceBase res = ConvertResource(options.id, mProject);

                                        if (res != null)
                                        {
                                            if (ProjectManager.AddResourceToProject(mProject, res, null, false) == true)
                                            {
                                                AddLink(res, options.id);

                                                SetupResourceConfigs(res, options.id, GetPropertyRemaps(res.GetType()));
                                            }
                                        }
                                    }
                                }

                                // Duplicate ids are dropped here. Resources already converted as
                                // references from earlier ones are still in the list, but
                                // ConvertResource returns null for them and the loop skips them.
                                var all_keys = OrderedResources.Distinct();
                                var total_resources = all_keys.Count();

                                globalAction = new SourceControlAction("ProjectConversion : CopyFiles");

                                foreach (var idRef in all_keys)
                                {
                                    // ConvertResource pushes the new resource onto InProgress;
                                    // AddLink below records the link and pops it again.
                                    ResourceBase res = ConvertResource(idRef, mProject);

                                    if (res == null)
                                    {
                                        continue;
                                    }

                                    // A resource is linked and given its per-configuration values
                                    // only when the project accepts it; otherwise it is removed
                                    // again.
                                    if (ProjectManager.AddResourceToProject(mProject, res, null, false) == true)
                                    {
                                        AddLink(res, idRef);

                                        SetupResourceConfigs(res, idRef, GetPropertyRemaps(res.GetType()));
                                    }
                                    else
                                    {
                                        ProjectManager.RemoveResourceFromProject(res);
                                    }
                                }

                                // Ends the batched copy action once every file copy queued during
                                // the loop has been issued.
                                globalAction.End();

                                CurrentState = State.FixFolders;
                            }
                            break;

                        case State.FixFolders:
                            {
                                // Rebuilds the folder tree. Root folders are not converted
                                // themselves. ParentResource places each of their direct children
                                // under the project, recurses through the subfolders and assigns
                                // the order numbers used later for sorting.
                                List<GMFolder_Controller> folder_controllers = ResourceManager.RetrieveResourceListByType<GMFolder_Controller>(null);

                                // The folder name validator is switched off while the localised
                                // names are assigned and restored afterwards. Names produced by
                                // Language.GetString are therefore accepted as they are.
                                ValidateResourceName oldValidator = (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator;
                                (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = null;

                                foreach (var folder_controller in folder_controllers)
                                {
                                    if(folder_controller.filterType == "root")
                                    {
                                        //reparent all of these root folders and their children
                                        foreach (var folderId in folder_controller.children)
                                        {
                                            GMFolder_Model folderModel = ResourceManager.RetrieveResource(folderId) as GMFolder_Model;

                                            ResourceBase folderRes = ParentResource(folderId, mProject, mProject);

                                            if(folderRes != null)
                                            {
                                                string newName = "";

                                                // Top-level folders are renamed by filter type to a
                                                // localisation key, such as ResourceTree_Sprites for
                                                // GMSprite. Unknown filter types map to an empty
                                                // string and keep the name ParentResource gave them.
                                                switch (folderModel.filterType)
                                                {
                                                    case "GMScript":
                                                        newName = "ResourceTree_Scripts";
                                                        break;

                                                    case "GMSound":
                                                        newName = "ResourceTree_Sounds";
                                                        break;

                                                    case "GMTileSet":
                                                        newName = "ResourceTree_Tilesets";
                                                        break;

                                                    case "GMSprite":
                                                        newName = "ResourceTree_Sprites";
                                                        break;

                                                    case "GMObject":
                                                        newName = "ResourceTree_Objects";
                                                        break;

                                                    case "GMRoom":
                                                        newName = "ResourceTree_Rooms";
                                                        break;

                                                    case "GMShader":
                                                        newName = "ResourceTree_Shaders";
                                                        break;

                                                    case "GMExtension":
                                                        newName = "ResourceTree_Extensions";
                                                        break;

                                                    case "GMPath":
                                                        newName = "ResourceTree_Paths";
                                                        break;
                                                    case "GMFont":
                                                        newName = "ResourceTree_Fonts";
                                                        break;
                                                    case "GMTimeline":
                                                        newName = "ResourceTree_Timelines";
                                                        break;

                                                    case "GMNotes":
                                                        newName = "ResourceTree_Notes";
                                                        break;

                                                    case "GMIncludedFile":
                                                        newName = "ResourceTree_IncludedFiles";
                                                        break;

                                                    case "GMConfig":
                                                        newName = "ResourceTree_Configs";
                                                        break;

                                                    case "GMOptions":
                                                        newName = "ResourceTree_Options";
                                                        break;

                                                    default:
                                                        newName = "";
                                                        break;

                                                }

                                                if (!string.IsNullOrWhiteSpace(newName))
                                                {
                                                    string localisedName = Language.GetString(newName);
                                                    folderRes.name = localisedName;
                                                }
                                            }
                                        }
                                    }
                                }

                                (SerialiseInfo.GetMetaData<GMFolder>() as ResourceMetaData).nameValidator = oldValidator;

                                CurrentState = State.FixParents;
                            }
                            break;

                        case State.FixParents:
                            {
                                // Parent links are applied only now, after every resource exists.
                                // Each child gets its parent set and is registered as a reference
                                // of that parent.
                                foreach (KeyValuePair<ResourceBase, ResourceBase> kvp in ParentLinks)
                                {
                                    ResourceBase child = kvp.Key;
                                    ResourceBase parent = kvp.Value;

                                    child.parent = parent;

                                    parent.AddReference(child);
                                }

                                // Each queued self-collision event takes its parent, its owning
                                // object, as its collision object. The iterations run in parallel,
                                // but each one writes a different event.
                                Parallel.ForEach(SelfCollisionEvents, delegate (ResourceBase evnt, ParallelLoopState state)
                                {
                                    (evnt as GMEvent).collisionObjectId = evnt.parent as GMObject;
                                });

                                // The default macros are pointed at the new project file and its
                                // folder before post-deserialisation.
                                DefaultMacros.ProjectFullFilePath   = ProjectInfo.GetProjectPath(mProject);
                                DefaultMacros.ProjectDir            = FileAPIPath.GetDirectoryName(DefaultMacros.ProjectFullFilePath);

                                CurrentState = State.PostDeserialise;
                            }
                            break;

                        case State.PostDeserialise:
                            {
                                // During PostDeserialise the converting flag equals _openProject,
                                // so it stays set when the project is to be opened and is cleared
                                // otherwise.
                                ProjectInfo.Converting = _openProject;
                                mProject.PostDeserialise(mProject);

                                // SWF and Spine sprite origins are updated only now, after
                                // PostDeserialise, and the list is then emptied for the next run.
                                foreach (GMSprite res in SWFAndSpineSprites)
                                {
                                    UpdateSpriteOrigin(res);
                                }

                                SWFAndSpineSprites.Clear();

                                // Unless default folders are in use, top-level folders that ended
                                // up holding no resources are removed from the project.
                                if (CoreResourcesSupport.UseDefaultFolders == false)
                                {
                                    List<ResourceBase> child_folders = mProject.GetResources(ContainerSorting.FoldersOnly, false).ToList();

                                    foreach (GMFolder child_folder in child_folders)
                                    {
                                        // Remove the built-in folder if it has no resources in it.
                                        var children = child_folder.GetResources(ContainerSorting.None, false);

                                        // Note, GMRooms have a hidden folder inside of the GMRoom, and is part of this list
                                        if (!children.Any())
                                        {
                                            Console.WriteLine("Removing empty folder:{0}", child_folder.name);
                                            ProjectManager.RemoveResourceFromProject(child_folder);
                                        }
                                    }
                                }
                                // Orders the project's resources by the numbers ParentResource
                                // recorded, then discards those numbers.
                                mProject.BuildResourceOrder(mProject, ResourceOrderSort);
                                ResourceOrderMap.Clear();

                                // The state is advanced before SaveProject so that, once saving
                                // returns, the next loop pass runs the Saving case and finishes.
                                CurrentState = State.Saving;

                                CoreResourcesSupport.SaveProject(mProject);
                            }

                            break;

                        case State.Saving:
                            {
                                // Reached only after a save that did not throw; this is the one
                                // place a run is marked successful.
                                ProjectInfo.Converting = false;
                                CurrentState = State.End;

                                mIsSuccess = true;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception and resets the flags. The while loop ends here because the
                // exception is caught outside it.
                NorraVio.PrintException("Project Conversion Exception", ex);

                isConverting = false;
                mIsSuccess = false;

                ProjectInfo.Converting = false;
            }

            // The link tables are cleared on both success and failure, so the next run starts
            // empty.
            ClearLinks();

            // On success the callback receives the new project and true; on failure it receives
            // null and false. A null callback is skipped.
            if (mIsSuccess == true)
            {
                if (_cb != null)
                {
                    _cb(mProject, true);
                }
            }
            else
            {
                if (_cb != null)
                {
                    _cb(null, false);
                }
            }

            isConverting = false;

            // The ordered id list is emptied so that the next Begin flattens the tree afresh
            // instead of appending to this run's ids.
            OrderedResources.Clear();
        }

        //--------------------------------------------------------------------------------
        static private IEnumerable<ResourceBase> ResourceOrderSort(IEnumerable<ResourceBase> _in)
        {
            // Sorts by the order number ParentResource stored for each resource. A resource
            // without a number gets 0 from TryGetValue, and OrderBy is a stable sort. So an
            // unnumbered resource and the one numbered 0 keep their input order relative to each
            // other, and both come before the one numbered 1.
            return _in.OrderBy(_resId => 
            { 
                int position = 0;
                ResourceOrderMap.TryGetValue(_resId, out position);
                return position;
            });
        } 

        //--------------------------------------------------------------------------------
        public static void ClearLinks()
        {
            // Empties the id links, parent links, in-progress stack and queued self-collision
            // events. It leaves OrderedResources, ResourceOrderMap and SWFAndSpineSprites
            // untouched.
            ResourceLinks.Clear();
            ParentLinks.Clear();
           
            InProgress.Clear();

            SelfCollisionEvents.Clear();
        }

        //--------------------------------------------------------------------------------
        public static void AddLink(ResourceBase idRef, Guid id)
        {
            // A null resource is reported to the debugger and not stored, but the stack is still
            // popped below.
            if (idRef == null)
            {
                NorraVio.BreakDebugger("should not be adding null idRefs");
            }
            else
            {
                ResourceLinks[id] = idRef;
            }

            // Pops the top in-progress entry. That entry belongs to this resource when every
            // ConvertResource push is matched by exactly one AddLink.
            InProgress.Pop();
        }

        //--------------------------------------------------------------------------------
        public static ResourceBase ConvertResource(Guid id, GMProject _project)
        {
            // Builds a new resource from the old model with the given id, copying its files into
            // the new project's folders along the way. Returns null when the id has no model, when
            // it was already converted, or when a folder type is not a real folder. Types without
            // a case below get a named DummyResource. Callers pass a non-null result to AddLink,
            // which pops the entry most branches push here.
            var model = IDE.ms_ModelManager.FindObject<ModelBase>(id);

            var mvcModel = model as GMResource_Model;
            var resInfo = ResourceManager.GetResourceInfo(id);

            var optsModel = mvcModel as GMOptionsBase_Model;

            string lPath = resInfo != null ? resInfo.resourcePath : "";

            // A missing model is logged and skipped.
            if (model == null)
            {
                StudioConsole.WriteLine("ConvertResource: there is no model for the following id: " + id.ToString());
                return null;
            }

            // An already linked id returns null, which callers treat as nothing to add. The
            // existing resource is reached through CheckAndFindReference instead.
            if(ResourceLinks.ContainsKey(id) == true)
            {
                return null;
            }

            // Options models are handled by ConvertOptions, which does its own InProgress push.
            if (optsModel != null)
            {
                return ConvertOptions(optsModel, resInfo);
            }
            else
            {
                // Custom convert for models that are not full inherit
                switch (model.GetType().Name)
                {
                    // Cases match the model's exact runtime type name, so a model whose type is
                    // not listed by name falls through to the DummyResource below. The animation
                    // curve takes channel names and colours from two-entry arrays: channel 0
                    // becomes x in red and channel 1 becomes y in blue, so at most two channels
                    // are supported.
                    case "GMAnimCurve_Model":
                    {
                        var animCurve_model = model as GMAnimCurve_Model;
                        var animCurve = new GMAnimCurve();
                        InProgress.Push(new Guid2Resource(id, animCurve));

                        animCurve.name         = animCurve_model.resourceName();
                        animCurve.function     = (eAnimCurveType)animCurve_model.function;

                        string[] chanNames     = { "x", "y" };
                        Colour[] chanColours   = { Colour.Red, Colour.Blue };

                        for (int i = 0; i < animCurve_model.channelCount; ++i)
                        {
                            GMAnimCurveChannel channel = new GMAnimCurveChannel();

                            channel.points      = new ResourceList<CurvePoint>();
                            channel.name        = chanNames[i];
                            channel.colour      = chanColours[i].Value;

                            foreach ( var pnt in animCurve_model.channels[i].points )
                            {
                                channel.points.Add(new CurvePoint(pnt.x, pnt.value));
                            }

                            animCurve.channels.Add(channel);
                        }

                        return animCurve;
                    }
                    
                    case "GMAudioGroup_Model":
                    {
                        var audioGroup_model = model as GMAudioGroup_Model;
                        var audioGroup = new GMAudioGroup();
                        InProgress.Push(new Guid2Resource(id, audioGroup));

                        // The name comes from the model's group name, which is also what
                        // CheckAndFindReference compares when it matches an existing audio group
                        // by name.
                        audioGroup.name = audioGroup_model.groupName;
                        audioGroup.targets = audioGroup_model.targets;
                        return audioGroup;
                    }
                    
                    case "GMAudioTrack_Model":
                    {
                        var audioTrack_model = model as GMAudioTrack_Model;
                        var audioTrack = new GMAudioTrack();
                        InProgress.Push(new Guid2Resource(id, audioTrack));

                        // FillBaseTrack copies the shared track fields and converts child tracks
                        // and events; the keyframes are then rebuilt channel by channel.
                        FillBaseTrack(audioTrack, audioTrack_model, _project);

                        audioTrack.keyframes = new KeyframeStore<AudioKeyframe>();

                        foreach (var keyframe in audioTrack_model.keyframes.Keyframes)
                        {
                            var cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                            foreach (var channel in keyframe.Channels)
                            {
                                var audio_key = new AudioKeyframe();
                                // Sound references are resolved and linked here, but this call
                                // does not add them to the project.
                                audio_key.Id    = CheckAndFindReference(channel.Value.SoundId, _project, false);
                                audio_key.Mode  = (eSoundMode)channel.Value.Mode;

                                cvc.Add(channel.Key, audio_key);
                            }

                            audioTrack.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                        }

                        return audioTrack;
                    }

                    case "GMRealTrack_Model":
                    {
                        var realTrack_model = model as GMRealTrack_Model;
                        var realTrack = new GMRealTrack();
                        InProgress.Push(new Guid2Resource(id, realTrack));

                        FillBaseTrack(realTrack, realTrack_model, _project);

                        realTrack.keyframes = new KeyframeStore<RealKeyframe>();

                        foreach (var keyframe in realTrack_model.keyframes.Keyframes)
                        {
                            var cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                            foreach (var channel in keyframe.Channels)
                            {
                                float realValue = channel.Value.RealValue;
                                // The curve is added to the project only when the keyframe marks
                                // it as embedded. A resolved curve becomes the keyframe's value;
                                // otherwise the keyframe stores the plain real value.
                                var animCurve = CheckAndFindReference(channel.Value.AnimCurveId, _project, channel.Value.IsCurveEmbedded) as GMAnimCurve;

                                RealKeyframe real_key;
                                if (animCurve != null)
                                {
                                    real_key = new RealKeyframe(animCurve, false, realTrack);
                                }
                                else
                                {
                                    real_key = new RealKeyframe(realValue);
                                }

                                cvc.Add(channel.Key, real_key);
                            }

                            realTrack.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                        }

                        return realTrack;
                    }
                    
                    case "GMImageLayer_Model":
                    {
                        var imageLayer_model = model as GMImageLayer_Model;
                        var layer = new GMImageLayer();
                        InProgress.Push(new Guid2Resource(id, layer));

                        layer.displayName = imageLayer_model.name;
                        // The layer's name is its old id as a string, while the user-visible model
                        // name goes to displayName.
                        layer.name = imageLayer_model.id.ToString();

                        layer.blendMode = (eLayerBlendType)imageLayer_model.blendMode;
                        layer.isLocked = imageLayer_model.isLocked;
                        layer.opacity = imageLayer_model.opacity;
                        layer.visible = imageLayer_model.visible;

                        return layer;
                    }

                    case "GMRPathLayer_Model":
                    {
                        var pathLayer_model = model as GMRPathLayer_Model;
                        var layer = new GMRPathLayer();
                        InProgress.Push(new Guid2Resource(id, layer));

                        layer.name = pathLayer_model.name;
                        // A missing colour falls back to white here, whereas the background,
                        // graphic, instance and sprite graphic cases below fall back to 0.
                        layer.colour = (uint)(null != pathLayer_model.colour ? pathLayer_model.colour.Value : Colour.White.Value);
                        layer.depth = pathLayer_model.depth;
                        layer.gridX = pathLayer_model.grid_x;
                        layer.gridY = pathLayer_model.grid_y;
                        layer.hierarchyFrozen = pathLayer_model.hierarchyFrozen;
                        layer.inheritLayerDepth = pathLayer_model.inheritLayerDepth;
                        layer.inheritLayerSettings = pathLayer_model.inheritLayerSettings;

                        layer.layers = new ResourceList<GMRLayer>();

                        foreach (var model_layer in pathLayer_model.layers)
                        {
                            // Sublayers are resolved without being added to the project. They are
                            // attached to this layer's list and, through ParentLinks, get this
                            // layer as parent in FixParents.
                            var new_layer = CheckAndFindReference(model_layer.id, _project, false) as GMRLayer;
                            ParentLinks.Add(new_layer, layer);

                            layer.layers.Add(new_layer);
                        }

                        layer.pathId = CheckAndFindReference(pathLayer_model.pathId, _project) as GMPath;
                        layer.userdefinedDepth = pathLayer_model.userdefined_depth;
                        layer.visible = pathLayer_model.visible;

                        return layer;
                    }

                    case "GMRTileLayer_Model":
                    {
                        var tileLayer_model = model as GMRTileLayer_Model;
                        var tileLayer = new GMRTileLayer();
                        InProgress.Push(new Guid2Resource(id, tileLayer));

                        tileLayer.name = tileLayer_model.name;
                        tileLayer.depth = tileLayer_model.depth;
                        tileLayer.gridX = tileLayer_model.grid_x;
                        tileLayer.gridY = tileLayer_model.grid_y;
                        tileLayer.hierarchyFrozen = tileLayer_model.hierarchyFrozen;
                        tileLayer.inheritLayerDepth = tileLayer_model.inheritLayerDepth;
                        tileLayer.inheritLayerSettings = tileLayer_model.inheritLayerSettings;

                        tileLayer.layers = new ResourceList<GMRLayer>();

                        foreach (var model_layer in tileLayer_model.layers)
                        {
                            var new_layer = CheckAndFindReference(model_layer.id, _project, false) as GMRLayer;
                            ParentLinks.Add(new_layer, tileLayer);

                            tileLayer.layers.Add(new_layer);
                        }

                        // The tile data is wrapped in a new TileMap built from the model's tile
                        // array.
                        tileLayer.tiles = new TileMap(tileLayer_model.tiles.Tiles);
                        tileLayer.tilesetId = CheckAndFindReference(tileLayer_model.tilesetId, _project) as GMTileSet;
                        tileLayer.userdefinedDepth = tileLayer_model.userdefined_depth;
                        tileLayer.visible = tileLayer_model.visible;
                        tileLayer.x = tileLayer_model.x;
                        tileLayer.y = tileLayer_model.y;

                        return tileLayer;
                    }

                    case "GMRLayer_Model":
                    {
                        var layer_model = model as GMRLayer_Model;
                        var rlayer = new GMRLayer();
                        InProgress.Push(new Guid2Resource(id, rlayer));

                        rlayer.name = layer_model.name;
                        rlayer.depth = layer_model.depth;
                        rlayer.gridX = layer_model.grid_x;
                        rlayer.gridY = layer_model.grid_y;
                        rlayer.hierarchyFrozen = layer_model.hierarchyFrozen;
                        rlayer.inheritLayerDepth = layer_model.inheritLayerDepth;
                        rlayer.inheritLayerSettings = layer_model.inheritLayerSettings;
                        rlayer.inheritVisibility = layer_model.inheritVisibility;
                        rlayer.inheritSubLayers = layer_model.inheritSubLayers;

                        rlayer.layers = new ResourceList<GMRLayer>();

                        foreach (var model_layer in layer_model.layers)
                        {
                            var new_layer = CheckAndFindReference(model_layer.id, _project, false) as GMRLayer;
                            ParentLinks.Add(new_layer, rlayer);

                            rlayer.layers.Add(new_layer);
                        }

                        rlayer.userdefinedDepth = layer_model.userdefined_depth;
                        rlayer.visible = layer_model.visible;

                        return rlayer;
                    }
                    case "GMGroupTrack_Model":
                    {
                        var trackGroup_model = model as GMGroupTrack_Model;
                        var trackGroup = new GMGroupTrack();
                        InProgress.Push(new Guid2Resource(id, trackGroup));

                        FillBaseTrack(trackGroup, trackGroup_model, _project);

                        return trackGroup;
                    }
                    case "GMColorTrack_Model":
                    {
                        var colourTrack_model = model as GMColorTrack_Model;
                        var colourTrack = new GMColourTrack();
                        InProgress.Push(new Guid2Resource(id, colourTrack));

                        FillBaseTrack(colourTrack, colourTrack_model, _project);

                        colourTrack.keyframes = new KeyframeStore<ColourKeyframe>();

                        foreach (var keyframe in colourTrack_model.keyframes.Keyframes)
                        {
                            var cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                            foreach (var channel in keyframe.Channels)
                            {
                                var colour_key = new ColourKeyframe();

                                colour_key.Colour = channel.Value.Color.Value;

                                cvc.Add(channel.Key, colour_key);
                            }

                            colourTrack.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                        }

                        return colourTrack;
                    }

                    case "GMSequenceTrack_Model":
                    {
                        var seqTrack_model = model as GMSequenceTrack_Model;
                        var seqTrack = new GMSequenceTrack();
                        InProgress.Push(new Guid2Resource(id, seqTrack));

                        FillBaseTrack(seqTrack, seqTrack_model, _project);

                        seqTrack.keyframes = new KeyframeStore<AssetSequenceKeyframe>();

                        foreach (var keyframe in seqTrack_model.keyframes.Keyframes)
                        {
                            var cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                            foreach (var channel in keyframe.Channels)
                            {
                                var seq_key = new AssetSequenceKeyframe(CheckAndFindReference(channel.Value.Guid, _project) as GMSequence);

                                cvc.Add(channel.Key, seq_key);
                            }

                            seqTrack.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                        }

                        return seqTrack;
                    }
                                       
                    case "GMAutoTileSet_Model":
                    {
                        var autoTileSet_model = model as GMAutoTileSet_Model;
                        var autoTileSet = new GMAutoTileSet();
                        InProgress.Push(new Guid2Resource(id, autoTileSet));

                        autoTileSet.name = autoTileSet_model.name;
                        autoTileSet.closed_edge = autoTileSet_model.closed_edge;
                        autoTileSet.tiles = autoTileSet_model.tiles;

                        return autoTileSet;
                    }
                    
                    case "GMRAssetLayer_Model":
                    {
                        var assetLayer_model = model as GMRAssetLayer_Model;
                        var assetLayer = new GMRAssetLayer();
                        InProgress.Push(new Guid2Resource(id, assetLayer));

                        assetLayer.name = assetLayer_model.name;
                        
                        assetLayer.assets = new ResourceList<GMRItem>();

                        foreach (var modelAsset in assetLayer_model.assets)
                        {
                            // Assets that fail to resolve are left out here. The sublayer loops,
                            // by contrast, add whatever the lookup returns.
                            var asset = CheckAndFindReference(modelAsset.id, _project, false) as GMRItem;

                            if (asset != null)
                            {
                                ParentLinks.Add(asset, assetLayer);
                                assetLayer.assets.Add(asset);
                            }
                        }

                        assetLayer.depth = assetLayer_model.depth;
                        assetLayer.gridX = assetLayer_model.grid_x;
                        assetLayer.gridY = assetLayer_model.grid_y;
                        assetLayer.hierarchyFrozen = assetLayer_model.hierarchyFrozen;
                        assetLayer.inheritLayerDepth = assetLayer_model.inheritLayerDepth;
                        assetLayer.inheritLayerSettings = assetLayer_model.inheritLayerSettings;

                        assetLayer.layers = new ResourceList<GMRLayer>();

                        foreach (var model_layer in assetLayer_model.layers)
                        {
                            var new_layer = CheckAndFindReference(model_layer.id, _project, false) as GMRLayer;
                            ParentLinks.Add(new_layer, assetLayer);

                            assetLayer.layers.Add(new_layer);
                        }

                        assetLayer.userdefinedDepth = assetLayer_model.userdefined_depth;
                        assetLayer.visible = assetLayer_model.visible;

                        return assetLayer;
                    }
                    
                    case "GMSpriteFrame_Model":
                    {
                        var spriteFrame_model = model as GMSpriteFrame_Model;
                        var spriteFrame = new GMSpriteFrame();
                        InProgress.Push(new Guid2Resource(id, spriteFrame));

                        // Frames are named by their old id. The composite image is renamed
                        // 'imported', tied to this frame and given a null LayerId. The per-layer
                        // images below get both their frame and their layer set.
                        spriteFrame.name = spriteFrame_model.id.ToString();
                        spriteFrame.compositeImage = CheckAndFindReference(spriteFrame_model.compositeImage.id, _project, false) as GMSpriteBitmap;
                        spriteFrame.compositeImage.name = "imported";
                        spriteFrame.compositeImage.FrameId = spriteFrame;
                        spriteFrame.compositeImage.LayerId = null;

                        ParentLinks.Add(spriteFrame.compositeImage, spriteFrame);

                        spriteFrame.images = new ResourceList<GMSpriteImage>();

                        foreach (var model_img in spriteFrame_model.images)
                        {
                            var img = CheckAndFindReference(model_img.id, _project, false) as GMSpriteImage;
                            img.FrameId = spriteFrame;
                            img.LayerId = CheckAndFindReference(model_img.LayerId, _project, false) as GMImageLayer;

                            ParentLinks.Add(img, spriteFrame);
                            spriteFrame.images.Add(img);
                        }
                        
                        return spriteFrame;
                    }
                    case "GMSpriteImage_Model":
                    {
                        // Sprite images, like sprite bitmaps, are created empty; the frame that
                        // owns them fills in their frame and layer references.
                        var imageSprite = new GMSpriteImage();
                        InProgress.Push(new Guid2Resource(id, imageSprite));

                        return imageSprite;
                    }
                    case "GMEvent_Model":
                    {
                        var event_model = model as GMEvent_Model;
                        var evnt = new GMEvent();
                        // Compares the id on top of the InProgress stack with this event's own id
                        // before pushing the event. Stack.Peek throws on an empty stack, so
                        // converting an event needs at least one entry already on the stack. When
                        // the ids match, the collision object is filled in later from the event's
                        // parent.
                        bool self_event = InProgress.Peek().guid == id;
                        InProgress.Push(new Guid2Resource(id, evnt));

                        //gm removed support for collisions on itself, should never get this anymore, but leave this, doesn't hurt
                        if (self_event == true)
                        {
                            //queue this for restoration later as we can't set it up now, as parent is setup after this process so we'd get errors
                            SelfCollisionEvents.Add(evnt);
                        }
                        else
                        {
                            // The collision object is resolved and, if converted by this call,
                            // added to the project.
                            evnt.collisionObjectId = CheckAndFindReference(event_model.collisionObjectId, _project, true) as GMObject;
                        }


                        evnt.eventNum = event_model.enumb;
                        evnt.eventType = event_model.eventtype;
                        evnt.isDnD = event_model.IsDnD;

                        return evnt;
                    }

                    case "GMNotes_Model":
                    {
                        var notes_model = model as GMNotes_Model;
                        var notes = new GMNotes();
                        InProgress.Push(new Guid2Resource(id, notes));

                        notes.name = notes_model.resourceName();

                        //Copy the notes text
                        string notesPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), notes.GetDirectory(null), notes.GetNotesPath(null));
                        // The notes text file is copied from the old notes path into the new
                        // project's notes directory.
                        globalAction.CopyFile(ResourceManager.GetNotesPath(notes_model.id, null, false), notesPath);

                        return notes;
                    }
                    
                    case "GMExtension_Model":
                    {
                        var ext_model = model as GMExtension_Model;
                        var ext = new GMExtension();
                        InProgress.Push(new Guid2Resource(id, ext));

                        ext.name = ext_model.resourceName();
                        ext.androidactivityinject = ext_model.androidactivityinject;
                        ext.androidclassname = ext_model.androidclassname;
                        ext.androidinject = ext_model.androidinject;
                        ext.androidmanifestinject = ext_model.androidmanifestinject;
                        ext.androidPermissions = ext_model.androidPermissions.ToResourceList<string>();
                        ext.androidProps = ext_model.androidProps;
                        ext.androidsourcedir = ext_model.androidsourcedir;
                        ext.author = ext_model.author;
                        ext.classname = ext_model.classname;
                        ext.copyToTargets = ext_model.copyToTargets;
                        ext.date = ext_model.date;
                        ext.description = ext_model.description;
                        ext.exportToGame = ext_model.exportToGame;
                        ext.extensionVersion = ext_model.version;
                        ext.files = new ResourceList<GMExtensionFile>();
                        foreach (var mf in ext_model.files)
                        {
                            var nf = CheckAndFindReference(mf.id, _project, false) as GMExtensionFile;
                            ParentLinks.Add(nf, ext);
                            ext.files.Add(nf);
                        }


                        //Copy the underlying extension folder too
                        string extConvertPath = MacroExpansion.Expand(ResourceManager.GetExtensionPath(ext_model.id));
                        // The old extension folder, after macro expansion, is copied as a whole
                        // into the new extension directory. The copy uses its own source-control
                        // action, ended at once, and is skipped when the old folder does not
                        // exist.
                        string extNewPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), ext.GetDirectory());

                        if (FileIO.CheckFolderExists(extConvertPath))
                        {
                            SourceControlAction ext_copy_action = new SourceControlAction("ProjectConversion::CopyExtensionFiles");
                            ext_copy_action.CopyDirectory(extConvertPath, extNewPath);
                            ext_copy_action.End(true);
                        }


                        ext.gradleinject = ext_model.gradleinject;
                        ext.helpfile = ext_model.helpfile;
                        ext.IncludedResources = ext_model.IncludedResources.ToResourceList<string>(); ;
                        ext.installdir = ext_model.installdir;
                        ext.iosdelegatename = ext_model.iosdelegatename;
                        ext.iosplistinject = ext_model.iosplistinject;
                        ext.iosProps = ext_model.iosProps;
                        ext.iosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                        foreach (var mf in ext_model.iosSystemFrameworkEntries)
                        {
                            var nf = CheckAndFindReference(mf.id, _project, false) as GMExtensionFrameworkEntry;
                            ParentLinks.Add(nf, ext);
                            ext.iosSystemFrameworkEntries.Add(nf);
                        }
                        ext.iosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                        foreach (var mf in ext_model.iosThirdPartyFrameworkEntries)
                        {
                            var nf = CheckAndFindReference(mf.id, _project, false) as GMExtensionFrameworkEntry;
                            ParentLinks.Add(nf, ext);
                            ext.iosThirdPartyFrameworkEntries.Add(nf);
                        }
                        ext.license = ext_model.license;
                        ext.maccompilerflags = ext_model.maccompilerflags;
                        ext.maclinkerflags = ext_model.maclinkerflags;
                        ext.macsourcedir = ext_model.macsourcedir;
                        // The extension's option list starts empty; no option entries are carried
                        // over in this case.
                        ext.options = new ResourceList<GMExtensionOption>();

                        ext.optionsFile = ext_model.optionsFile;
                        ext.packageId = ext_model.packageID;
                        ext.productId = ext_model.productID;
                        ext.sourcedir = ext_model.sourcedir;
                        ext.supportedTargets = ext_model.supportedTargets;
                        ext.tvosclassname = ext_model.tvosclassname;
                        ext.tvosdelegatename = ext_model.tvosdelegatename;
                        ext.tvosmaccompilerflags = ext_model.tvosmaccompilerflags;
                        ext.tvosmaclinkerflags = ext_model.tvosmaclinkerflags;
                        ext.tvosplistinject = ext_model.tvosplistinject;
                        ext.tvosProps = ext_model.tvosProps;
                        ext.tvosSystemFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                        foreach (var mf in ext_model.tvosSystemFrameworkEntries)
                        {
                            var nf = CheckAndFindReference(mf.id, _project, false) as GMExtensionFrameworkEntry;
                            ParentLinks.Add(nf, ext);
                            ext.tvosSystemFrameworkEntries.Add(nf);
                        }
                        ext.tvosThirdPartyFrameworkEntries = new ResourceList<GMExtensionFrameworkEntry>();
                        foreach (var mf in ext_model.tvosThirdPartyFrameworkEntries)
                        {
                            var nf = CheckAndFindReference(mf.id, _project, false) as GMExtensionFrameworkEntry;
                            ParentLinks.Add(nf, ext);
                            ext.tvosThirdPartyFrameworkEntries.Add(nf);
                        }

                        return ext;
                    }
                                        
                    case "GMExtensionConstant_Model":
                    {
                        var const_model = model as GMExtensionConstant_Model;
                        var constant = new GMExtensionConstant();
                        InProgress.Push(new Guid2Resource(id, constant));

                        constant.name = const_model.constantName;
                        constant.hidden = const_model.hidden;
                        constant.value = const_model.value;

                        return constant;
                    }
                    
                    case "GMExtensionFrameworkEntry_Model":
                    {
                        var fre_model = model as GMExtensionFrameworkEntry_Model;
                        var framework_entry = new GMExtensionFrameworkEntry();
                        InProgress.Push(new Guid2Resource(id, framework_entry));

                        framework_entry.name = fre_model.frameworkName;
                        framework_entry.weakReference = fre_model.weakReference;

                        return framework_entry;
                    }
                    
                    case "GMExtensionFunction_Model":
                    {
                        var func_model = model as GMExtensionFunction_Model;
                        var func = new GMExtensionFunction();
                        InProgress.Push(new Guid2Resource(id, func));

                        func.name = func_model.name;
                        func.argCount = func_model.argCount;
                        func.args = func_model.args.ToResourceList<int>();
                        func.externalName = func_model.externalName;
                        func.help = func_model.help;
                        func.hidden = func_model.hidden;
                        func.kind = func_model.kind;
                        func.returnType = func_model.returnType;

                        return func;
                    }
                    
                    case "GMExtensionFile_Model":
                    {
                        var file_model = model as GMExtensionFile_Model;
                        var file = new GMExtensionFile();
                        InProgress.Push(new Guid2Resource(id, file));

                        file.constants = new ResourceList<GMExtensionConstant>();
                        foreach (var mf in file_model.constants)
                        {
                            var nf = CheckAndFindReference(mf.id, _project, false) as GMExtensionConstant;
                            ParentLinks.Add(nf, file);
                            file.constants.Add(nf);
                        }
                        file.copyToTargets = file_model.copyToTargets;
                        file.filename = file_model.filename;
                        file.final = file_model.final;
                        file.functions = new ResourceList<GMExtensionFunction>();
                        foreach (var mf in file_model.functions)
                        {
                            var nf = CheckAndFindReference(mf.id, _project, false) as GMExtensionFunction;
                            ParentLinks.Add(nf, file);
                            file.functions.Add(nf);
                        }
                        file.init = file_model.init;
                        file.kind = file_model.kind;
                        file.order = new ResourceList<GMExtensionFunction>();
                        foreach (var of in file_model.order)
                        {
                            // The function order list resolves each old function id with adding to
                            // the project, separately from the functions list above, which
                            // attaches through ParentLinks. Ids already converted by that loop
                            // return the same resource from ResourceLinks.
                            file.order.Add(CheckAndFindReference(of, _project, true) as GMExtensionFunction);
                        }
                        file.origname = file_model.origname;
                        file.ProxyFiles = new ResourceList<GMProxyFile>();
                        foreach (var mf in file_model.ProxyFiles)
                        {
                            var nf = CheckAndFindReference(mf.id, _project, false) as GMProxyFile;
                            ParentLinks.Add(nf, file);
                            file.ProxyFiles.Add(nf);
                        }
                        file.uncompress = file_model.uncompress;

                        return file;
                    }
                    
                    case "GMExtensionOption_Model":
                    {
                        var opt_model = model as GMExtensionOption_Model;
                        var opt = new GMExtensionOption();
                        InProgress.Push(new Guid2Resource(id, opt));

                        opt.defaultValue = opt_model.default_value;
                        opt.description = opt_model.description;
                        opt.displayName = opt_model.displayName;
                        opt.name = opt_model.name;
                        opt.value = opt_model.value;

                        return opt;
                    }
                    
                    case "GMProxyFile_Model":
                    {
                        var file_model = model as GMProxyFile_Model;
                        var file = new GMProxyFile();
                        InProgress.Push(new Guid2Resource(id, file));

                        file.name = file_model.proxyName;
                        file.TargetMask = file_model.TargetMask;

                        return file;
                    }
                    
                    case "GMFolder_Model":
                    {
                        var folder_model = model as GMFolder_Model;

                        //HACK: prevent these custom folders from being created as they aren't actually folders
                        if (folder_model.filterType == "root" || folder_model.filterType == "GMNineSlice" ||
                            folder_model.filterType == "GMAudioEmitter" || folder_model.filterType == "GMParticleSystem" ||
                            folder_model.filterType == "GMAnimCurve" || folder_model.filterType == "GMIncludedFile")
                        {
                            // No InProgress entry is pushed here. Update and CheckAndFindReference
                            // call AddLink only for a non-null result, so the stack stays
                            // balanced. ParentResource skips the same filter types when they fail
                            // to resolve.
                            return null;
                        }

                        // Real folders are created empty. ParentResource sets their name, parent
                        // and children later, during FixFolders.
                        var folder = new GMFolder();
                        InProgress.Push(new Guid2Resource(id, folder));

                        return folder;
                    }     
                
                    case "GMFont_Model":
                    {
                        var modelFont = model as GMFont_Model;
                        var font = new GMFont();
                        InProgress.Push(new Guid2Resource(id, font));

                        font.name = modelFont.resourceName();
                        font.AntiAlias = (eAntiAliasMode)modelFont.AntiAlias;
                        font.ascenderOffset = modelFont.ascenderOffset;
                        font.bold = modelFont.bold;
                        font.canGenerateBitmap = modelFont.canGenerateBitmap;
                        font.charset = modelFont.charset;
                        font.first = modelFont.first;
                        font.fontName = modelFont.fontName;
                        font.glyphOperations = (eGlyphOperations)modelFont.glyphOperations;
                        // The glyph, kerning pair and range lists start empty and are filled only
                        // when the model's lists are not null.
                        font.glyphs = new ResourceDictionary<int, Glyph>();
                        if (modelFont.glyphs != null)
                        {
                            foreach (var item in modelFont.glyphs)
                            {
                                var g = new Glyph();
                                g.character = item.Value.character;
                                g.h = item.Value.h;
                                g.offset = item.Value.offset;
                                g.shift = item.Value.shift;
                                g.w = item.Value.w;
                                g.x = item.Value.x;
                                g.y = item.Value.y;
                                font.glyphs.Add(item.Key, g);
                            }
                        }

                        font.hinting = (eFontHinting)modelFont.hinting;
                        font.includeTTF = modelFont.includeTTF;
                        font.interpreter = (eFontInterpreter)modelFont.interpreter;
                        font.isImporting = modelFont.isImporting;
                        font.italic = modelFont.italic;
                        font.kerningPairs = new ResourceList<KerningPair>();
                        if (modelFont.kerningPairs != null)
                        {
                            foreach (var kp in modelFont.kerningPairs)
                            {
                                var g = new KerningPair();
                                g.amount = kp.amount;
                                g.first = kp.first;
                                g.second = kp.second;
                                font.kerningPairs.Add(g);
                            }
                        }

                        font.last = modelFont.last;
                        font.maintainGms1Font = modelFont.maintainGms1Font;
                        font.pointRounding = (eFixedPointRounding)modelFont.pointRounding;
                        font.ranges = new ResourceList<FontRange>();
                        if (modelFont.ranges != null)
                        {
                            foreach (var r in modelFont.ranges)
                            {
                                font.ranges.Add(new FontRange(r.x, r.y));
                            }
                        }

                        font.regenerateBitmap = modelFont.regenerateBitmap;
                        font.sampleText = modelFont.sampleText;
                        // The size is cast to int, so a fractional size such as 12.5 becomes 12.
                        font.size = (int)modelFont.size;
                        font.styleName = modelFont.styleName;
                        font.textureGroupId = CheckAndFindReference(modelFont.textureGroupId, _project) as GMTextureGroup;
                        font.TTFName = modelFont.TTFName;


                        //Copy the texture page

                        string texConvertPath = ResourceManager.GetFontBitmapPath(modelFont.id, null, false);
                        // The font texture page is copied to fonts/<font name>/<font name>.png in
                        // the new project, so a font named fnt_ui gets fonts/fnt_ui/fnt_ui.png.
                        string texNewPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "fonts", font.name, font.name + ".png");

                        globalAction.CopyFile(texConvertPath, texNewPath);

                        return font;
                    }                                 
                    
                    case "GMIncludedFile_Model":
                    {
                        var modelIncludedFile = model as GMIncludedFile_Model;
                        var includedFile = new GMIncludedFile();
                        InProgress.Push(new Guid2Resource(id, includedFile));

                        includedFile.name = modelIncludedFile.fileName;
                        includedFile.CopyToMask = modelIncludedFile.CopyToMask;
                        includedFile.filePath = modelIncludedFile.filePath;
                        
                        //Copy the included file
                        string incConvertPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), includedFile.filePath, includedFile.name);
                        // The file is copied from the old data file path (incNewPath) to
                        // filePath/name under the new project folder (incConvertPath).
                        string incNewPath = ResourceManager.GetDatafilePath(modelIncludedFile.id, null);

                        globalAction.CopyFile(incNewPath, incConvertPath);

                        return includedFile;
                    }
                                        
                    case "GMGraphicTrack_Model":
                    {
                        var modelGraphicTrack = model as GMGraphicTrack_Model;
                        var graphicTrack = new GMGraphicTrack();
                        InProgress.Push(new Guid2Resource(id, graphicTrack));

                        FillBaseTrack(graphicTrack, modelGraphicTrack, _project);

                        graphicTrack.keyframes = new KeyframeStore<AssetSpriteKeyframe>();

                        foreach (var keyframe in modelGraphicTrack.keyframes.Keyframes)
                        {
                            var cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                            foreach (var channel in keyframe.Channels)
                            {
                                var spriteKey = new AssetSpriteKeyframe(CheckAndFindReference(channel.Value.Guid, _project, false) as GMSprite);

                                cvc.Add(channel.Key, spriteKey);
                            }

                            graphicTrack.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                        }

                        return graphicTrack;
                    }
                    case "GMSpriteBitmap_Model":
                    {
                        var spriteBitmap = new GMSpriteBitmap();
                        InProgress.Push(new Guid2Resource(id, spriteBitmap));

                        return spriteBitmap;
                    }

                    case "GMTextureGroup_Model":
                    {
                        var modelTextureGroup = model as GMTextureGroup_Model;
                        var textureGroup = new GMTextureGroup();
                        InProgress.Push(new Guid2Resource(id, textureGroup));


                        // As with audio groups, the name comes from the model's group name, which
                        // CheckAndFindReference compares when matching an existing texture group.
                        textureGroup.name = modelTextureGroup.groupName;
                        textureGroup.autocrop = modelTextureGroup.autocrop;
                        textureGroup.border = modelTextureGroup.border;
                        textureGroup.isScaled = modelTextureGroup.scaled;
                        textureGroup.mipsToGenerate = modelTextureGroup.mipsToGenerate;
                        textureGroup.targets = modelTextureGroup.targets;

                        // The parent texture group is resolved, but this call does not add it to
                        // the project.
                        textureGroup.groupParent = CheckAndFindReference(modelTextureGroup.groupParent, _project, false) as GMTextureGroup;

                        return textureGroup;
                    }                    
                    case "GMImageFolderLayer_Model":
                    {
                        var modelLayer = model as GMImageFolderLayer_Model;
                        var folderLayer = new GMImageFolderLayer();
                        InProgress.Push(new Guid2Resource(id, folderLayer));

                        folderLayer.displayName = modelLayer.name;
                        folderLayer.name = modelLayer.id.ToString();

                        folderLayer.blendMode = (eLayerBlendType)modelLayer.blendMode;
                        folderLayer.isLocked = modelLayer.isLocked;
                        folderLayer.opacity = modelLayer.opacity;
                        folderLayer.visible = modelLayer.visible;

                        // Sublayers are appended to the list the new folder layer already holds; a
                        // null model list leaves that list unchanged.
                        if (modelLayer.layers != null)
                        {
                            foreach (var modelSubLayer in modelLayer.layers)
                            {
                                var imageLayer = CheckAndFindReference(modelSubLayer.id, _project, false) as GMImageLayer;

                                folderLayer.layers.Add(imageLayer);
                            }
                        }

                        return folderLayer;
                    }

                    case "GMRBackgroundLayer_Model":
                    {
                        var modelBackgroundLayer = model as GMRBackgroundLayer_Model;
                        var backgroundLayer = new GMRBackgroundLayer();
                        InProgress.Push(new Guid2Resource(id, backgroundLayer));

                        backgroundLayer.name = modelBackgroundLayer.name;
                        backgroundLayer.animationFPS = modelBackgroundLayer.animationFPS;
                        backgroundLayer.animationSpeedType = (eAnimSpeedType)modelBackgroundLayer.animationSpeedType;
                        backgroundLayer.depth = modelBackgroundLayer.depth;
                        backgroundLayer.gridX = modelBackgroundLayer.grid_x;
                        backgroundLayer.gridY = modelBackgroundLayer.grid_y;
                        backgroundLayer.hierarchyFrozen = modelBackgroundLayer.hierarchyFrozen;
                        backgroundLayer.hspeed = modelBackgroundLayer.hspeed;
                        backgroundLayer.htiled = modelBackgroundLayer.htiled;
                        backgroundLayer.inheritLayerDepth = modelBackgroundLayer.inheritLayerDepth;
                        backgroundLayer.inheritLayerSettings = modelBackgroundLayer.inheritLayerSettings;

                        backgroundLayer.layers = new ResourceList<GMRLayer>();

                        foreach (var model_layer in modelBackgroundLayer.layers)
                        {
                            var new_layer = CheckAndFindReference(model_layer.id, _project, false) as GMRLayer;
                            ParentLinks.Add(new_layer, backgroundLayer);

                            backgroundLayer.layers.Add(new_layer);
                        }

                        backgroundLayer.colour = (uint)(null != modelBackgroundLayer.colour ? modelBackgroundLayer.colour.Value : 0);
                        backgroundLayer.spriteId = CheckAndFindReference(modelBackgroundLayer.spriteId, _project) as GMSprite;
                        backgroundLayer.stretch = modelBackgroundLayer.stretch;
                        backgroundLayer.userdefinedAnimFPS = modelBackgroundLayer.userdefined_animFPS;
                        backgroundLayer.userdefinedDepth = modelBackgroundLayer.userdefined_depth;
                        backgroundLayer.visible = modelBackgroundLayer.visible;
                        backgroundLayer.vspeed = modelBackgroundLayer.vspeed;
                        backgroundLayer.vtiled = modelBackgroundLayer.vtiled;
                        backgroundLayer.x = modelBackgroundLayer.x;
                        backgroundLayer.y = modelBackgroundLayer.y;

                        return backgroundLayer;
                    }

                    case "GMRSequenceGraphic_Model":
                    {
                        var modelSequenceGraphic = model as GMRSequenceGraphic_Model;
                        var sequenceGraphic = new GMRSequenceGraphic();
                        InProgress.Push(new Guid2Resource(id, sequenceGraphic));

                        sequenceGraphic.name = modelSequenceGraphic.name;
                        sequenceGraphic.colour = modelSequenceGraphic.colour.Value;
                        sequenceGraphic.frozen = modelSequenceGraphic.frozen;
                        sequenceGraphic.headPosition = modelSequenceGraphic.headPosition;
                        sequenceGraphic.ignore = modelSequenceGraphic.ignore;
                        sequenceGraphic.inheritItemSettings = modelSequenceGraphic.inheritItemSettings;

                        if (modelSequenceGraphic.parentItem != null)
                        {
                            sequenceGraphic.inheritedItemId = CheckAndFindReference(modelSequenceGraphic.parentItem.id, _project) as GMRItem;
                        }

                        sequenceGraphic.rotation = modelSequenceGraphic.rotation;
                        sequenceGraphic.scaleX = modelSequenceGraphic.scaleX;
                        sequenceGraphic.scaleY = modelSequenceGraphic.scaleY;
                        sequenceGraphic.sequenceId = CheckAndFindReference(modelSequenceGraphic.sequenceId, _project, false) as GMSequence;
                        sequenceGraphic.x = modelSequenceGraphic.x;
                        sequenceGraphic.y = modelSequenceGraphic.y;

                        //Replicate HandleUserdefinedFPS behaviour of taking the GMSequence's values and calculating animSpeed from it.
                        float userFPS = modelSequenceGraphic.animationFPS;
                        // With a user-defined speed, animationSpeed becomes the user FPS divided
                        // by the sequence's playback speed. This applies only to sequences
                        // measured in frames per second with a positive speed. For example, a user
                        // FPS of 30 over a sequence playing at 60 gives 0.5; in other cases
                        // animationSpeed keeps its default.
                        if (modelSequenceGraphic.userdefined_animFPS == true)
                        {
                            var seq = sequenceGraphic.sequenceId;

                            if (seq != null && seq.playbackSpeed > 0 && seq.playbackSpeedType == eAnimSpeedType.FramesPerSecond)
                            {
                                sequenceGraphic.animationSpeed = (userFPS / seq.playbackSpeed);
                            }
                        }

                        return sequenceGraphic;
                    }

                    case "GMClipMask_Mask_Model":
                    {
                        var model_mask = model as GMClipMask_Mask_Model;
                        var mask = new GMClipMask_Mask();
                        InProgress.Push(new Guid2Resource(id, mask));

                        FillBaseTrack(mask, model_mask, _project);

                        return mask;
                    }

                    case "GMClipMask_Subject_Model":
                    {
                        var model_subject = model as GMClipMask_Subject_Model;
                        var subject = new GMClipMask_Subject();
                        InProgress.Push(new Guid2Resource(id, subject));

                        FillBaseTrack(subject, model_subject, _project);

                        return subject;
                    }

                    case "GMClipMaskTrack_Model":
                    {
                        var model_mtrack = model as GMClipMaskTrack_Model;
                        var track = new GMClipMaskTrack();
                        InProgress.Push(new Guid2Resource(id, track));

                        FillBaseTrack(track, model_mtrack, _project);

                        return track;
                    }
                    
                    case "GMRGraphic_Model":
                    {
                        var modelRGraphic = model as GMRGraphic_Model;
                        var rgraphic = new GMRGraphic();
                        InProgress.Push(new Guid2Resource(id, rgraphic));

                        rgraphic.name = modelRGraphic.name;
                        rgraphic.colour = (uint)(null != modelRGraphic.colour ? modelRGraphic.colour.Value : 0);
                        rgraphic.frozen = modelRGraphic.frozen;
                        rgraphic.h = modelRGraphic.h;
                        rgraphic.ignore = modelRGraphic.ignore;
                        rgraphic.inheritItemSettings = modelRGraphic.inheritItemSettings;

                        if (modelRGraphic.parentItem != null)
                        {
                            rgraphic.inheritedItemId = CheckAndFindReference(modelRGraphic.parentItem.id, _project) as GMRItem;
                        }

                        rgraphic.spriteId = CheckAndFindReference(modelRGraphic.spriteId, _project) as GMSprite;
                        rgraphic.u0 = modelRGraphic.u0;
                        rgraphic.u1 = modelRGraphic.u1;
                        rgraphic.v0 = modelRGraphic.v0;
                        rgraphic.v1 = modelRGraphic.v1;
                        rgraphic.w = modelRGraphic.w;
                        rgraphic.x = modelRGraphic.x;
                        rgraphic.y = modelRGraphic.y;
                        
                        return rgraphic;
                    }
                    
                    case "GMRInstance_Model":
                    {
                        var modelRInstance = model as GMRInstance_Model;
                        var rinstance = new GMRInstance();
                        InProgress.Push(new Guid2Resource(id, rinstance));


                        rinstance.name = modelRInstance.name;
                        rinstance.colour = (uint)(null != modelRInstance.colour ? modelRInstance.colour.Value : 0);
                        // Creation code is flagged whenever the old instance names a creation-code
                        // file, even if the file itself is missing.
                        rinstance.hasCreationCode = !string.IsNullOrEmpty(modelRInstance.creationCodeFile);
                        rinstance.frozen = modelRInstance.frozen;
                        rinstance.ignore = modelRInstance.ignore;
                        rinstance.imageIndex = modelRInstance.imageIndex;
                        rinstance.imageSpeed = modelRInstance.imageSpeed;
                        rinstance.inheritCode = modelRInstance.inheritCode;
                        rinstance.inheritItemSettings = modelRInstance.inheritItemSettings;

                        if (modelRInstance.parentItem != null)
                        {
                            rinstance.inheritedItemId = CheckAndFindReference(modelRInstance.parentItem.id, _project) as GMRItem;
                        }
                        
                        rinstance.isDnd = modelRInstance.IsDnD;
                        rinstance.objectId = CheckAndFindReference(modelRInstance.objId, _project) as GMObject;
                        rinstance.properties = new ResourceList<GMOverriddenProperty>();
                        if (modelRInstance.properties != null)
                        {
                            foreach (var modelProperty in modelRInstance.properties)
                            {
                                var overriddenProperty = new GMOverriddenProperty();

                                overriddenProperty.objectId = CheckAndFindReference(modelProperty.objectId, _project) as GMObject;
                                overriddenProperty.propertyId = CheckAndFindReference(modelProperty.propertyId, _project, false) as GMObjectProperty;
                                overriddenProperty.value = modelProperty.value;

                                ParentLinks.Add(overriddenProperty, rinstance);

                                rinstance.properties.Add(overriddenProperty);
                            }
                        }

                        rinstance.rotation = modelRInstance.rotation;
                        rinstance.scaleX = modelRInstance.scaleX;
                        rinstance.scaleY = modelRInstance.scaleY;
                        rinstance.x = modelRInstance.x;
                        rinstance.y = modelRInstance.y;

                        //Special check for inherited creation code (Console error when not inheriting CC but the path is empty or isn't valid anymore)
                        if (!modelRInstance.inheritCode && !string.IsNullOrEmpty(modelRInstance.creationCodeFile) && FileSystem.FileExists(ResourceManager.GetInstanceCreationCodePath(modelRInstance.m_ownerRoom.id, modelRInstance.id), null, null).wait() == FileError.OK /* has been set as string.Empty for [no file] */)
                        {
                            // The code is copied from the old instance creation-code path
                            // (destCCPath) to rooms/<room name>/<same file name> in the new
                            // project (srcCCPath). DnD code passes through ConvertDnDApplyTos;
                            // other code is copied as is.
                            string srcCCPath  = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "rooms", modelRInstance.m_ownerRoom.name, FileAPIPath.GetFileName(ResourceManager.GetInstanceCreationCodePath(modelRInstance.m_ownerRoom.id, modelRInstance.id)));
                            string destCCPath = ResourceManager.GetInstanceCreationCodePath(modelRInstance.m_ownerRoom.id, modelRInstance.id);

                            if (rinstance.isDnd == true)
                            {
                                ConvertDnDApplyTos("InstanceCC" /* Shouldn't be used on this type! */, destCCPath, srcCCPath);
                            }
                            else
                            {
                                globalAction.CopyFile(destCCPath, srcCCPath);
                            }
                        }
                        
                        return rinstance;
                    }
                    
                    case "GMRInstanceLayer_Model":
                    {
                        var modelRInstanceLayer = model as GMRInstanceLayer_Model;
                        var rinstanceLayer = new GMRInstanceLayer();
                        InProgress.Push(new Guid2Resource(id, rinstanceLayer));

                        rinstanceLayer.name = modelRInstanceLayer.name;
                        rinstanceLayer.depth = modelRInstanceLayer.depth;
                        rinstanceLayer.gridX = modelRInstanceLayer.grid_x;
                        rinstanceLayer.gridY = modelRInstanceLayer.grid_y;
                        rinstanceLayer.hierarchyFrozen = modelRInstanceLayer.hierarchyFrozen;
                        rinstanceLayer.inheritLayerDepth = modelRInstanceLayer.inheritLayerDepth;
                        rinstanceLayer.inheritLayerSettings = modelRInstanceLayer.inheritLayerSettings;

                        rinstanceLayer.instances = new ResourceList<GMRInstance>();
                        foreach (var modelInstance in modelRInstanceLayer.instances)
                        {
                            var instance = CheckAndFindReference(modelInstance.id, _project, false) as GMRInstance;
                            ParentLinks.Add(instance, rinstanceLayer);
                            rinstanceLayer.instances.Add(instance);
                        }

                        rinstanceLayer.layers = new ResourceList<GMRLayer>();

                        foreach (var model_layer in modelRInstanceLayer.layers)
                        {
                            var new_layer = CheckAndFindReference(model_layer.id, _project, false) as GMRLayer;
                            ParentLinks.Add(new_layer, rinstanceLayer);

                            rinstanceLayer.layers.Add(new_layer);
                        }

                        rinstanceLayer.userdefinedDepth = modelRInstanceLayer.userdefined_depth;
                        rinstanceLayer.visible = modelRInstanceLayer.visible;

                        return rinstanceLayer;
                    }
                    
                    case "GMRoom_Model":
                    {
                        var modelRoom = model as GMRoom_Model;
                        var room = new GMRoom();
                        InProgress.Push(new Guid2Resource(id, room));

                        room.name = modelRoom.resourceName();
                        room.creationCodeFile = modelRoom.creationCodeFile;
                        room.inheritCode = modelRoom.inheritCode;
                        room.inheritCreationOrder = modelRoom.inheritCreationOrder;
                        room.inheritLayers = modelRoom.inheritLayers;
                        room.isDnd = modelRoom.IsDnD;
                        room.sequenceId = CheckAndFindReference(modelRoom.sequenceId, _project, false) as GMSequence;

                        room.layers = new ResourceList<GMRLayer>();
                        foreach (var model_layer in modelRoom.layers)
                        {
                            var new_layer = CheckAndFindReference(model_layer.id, _project, false) as GMRLayer;
                            ParentLinks.Add(new_layer, room);

                            room.layers.Add(new_layer);
                        }

                        room.instanceCreationOrder = new ResourceList<GMRInstance>();
                        foreach (var id_model_instance in modelRoom.instanceCreationOrderIDs)
                        {
                            // Creation order entries are resolved with adding to the project,
                            // unlike the layer loop above.
                            room.instanceCreationOrder.Add(CheckAndFindReference(id_model_instance, _project) as GMRInstance);
                        }

                        // A room with no parent has an empty parent id, which
                        // CheckAndFindReference turns into null.
                        room.parentRoom = CheckAndFindReference(modelRoom.parentId, _project) as GMRoom;

                        room.physicsSettings = new GMRoomPhysicsSettings();
                        room.physicsSettings.inheritPhysicsSettings = modelRoom.inheritPhysicsSettings;
                        room.physicsSettings.PhysicsWorld = modelRoom.PhysicsWorld;
                        room.physicsSettings.PhysicsWorldGravityX = modelRoom.PhysicsWorldGravityX;
                        room.physicsSettings.PhysicsWorldGravityY = modelRoom.PhysicsWorldGravityY;
                        room.physicsSettings.PhysicsWorldPixToMetres = modelRoom.PhysicsWorldPixToMeters;

                        room.roomSettings = new GMRoomSettings();
                        room.roomSettings.Height = modelRoom.Height;
                        room.roomSettings.inheritRoomSettings = modelRoom.inheritRoomSettings;
                        room.roomSettings.persistent = modelRoom.persistent;
                        room.roomSettings.Width = modelRoom.Width;

                        // Views are built inline as plain GMRView values; only their follow object
                        // is resolved as a reference.
                        room.views = new ResourceList<GMRView>();
                        foreach (var modelView in modelRoom.views)
                        {
                            var view = new GMRView();
                            view.hborder = modelView.hborder;
                            view.hport = modelView.hport;
                            view.hspeed = modelView.hspeed;
                            view.hview = modelView.hview;
                            view.inherit = modelView.inherit;
                            view.objectId = CheckAndFindReference(modelView.objId, _project) as GMObject;
                            view.vborder = modelView.vborder;
                            view.visible = modelView.visible;
                            view.vspeed = modelView.vspeed;
                            view.wport = modelView.wport;
                            view.wview = modelView.wview;
                            view.xport = modelView.xport;
                            view.xview = modelView.xview;
                            view.yport = modelView.yport;
                            view.yview = modelView.yview;

                            room.views.Add(view);
                        }

                        room.viewSettings = new GMRoomViewSettings();
                        room.viewSettings.clearDisplayBuffer = modelRoom.clearDisplayBuffer;
                        room.viewSettings.clearViewBackground = modelRoom.clearViewBackground;
                        room.viewSettings.enableViews = modelRoom.enableViews;
                        room.viewSettings.inheritViewSettings = modelRoom.inheritViewSettings;

                        //Copy custom creation code

                        if (!string.IsNullOrWhiteSpace(room.creationCodeFile) && FileSystem.FileExists(ResourceManager.GetRoomCreationCodePath(modelRoom.id), null, null).wait() == FileError.OK /* has been set as string.Empty for [no file] */)
                        {
                            // Room creation code is copied only when the room names a file and
                            // that file exists. It goes into the room's directory under the same
                            // file name, and DnD code is rewritten by ConvertDnDApplyTos.
                            string destPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), room.GetDirectory(null), room.creationCodeFile);
                            string srcPath = ResourceManager.GetRoomCreationCodePath(modelRoom.id);

                            if (room.isDnd)
                            {
                                ConvertDnDApplyTos("RoomCC", srcPath, destPath);
                            }
                            else
                            {
                                globalAction.CopyFile(srcPath, destPath);
                            }
                        }

                        return room;
                    }

                    case "GMRSpriteGraphic_Model":
                    {
                        var modelRSpriteGraphic = model as GMRSpriteGraphic_Model;
                        var rspriteGraphic = new GMRSpriteGraphic();
                        InProgress.Push(new Guid2Resource(id, rspriteGraphic));

                        rspriteGraphic.name = modelRSpriteGraphic.name;
                        rspriteGraphic.colour = (uint)(null != modelRSpriteGraphic.colour ? modelRSpriteGraphic.colour.Value : 0);
                        rspriteGraphic.frozen = modelRSpriteGraphic.frozen;
                        rspriteGraphic.ignore = modelRSpriteGraphic.ignore;
                        rspriteGraphic.inheritItemSettings = modelRSpriteGraphic.inheritItemSettings;

                        if (modelRSpriteGraphic.parentItem != null)
                        {
                            rspriteGraphic.inheritedItemId = CheckAndFindReference(modelRSpriteGraphic.parentItem.id, _project) as GMRItem;
                        }

                        rspriteGraphic.rotation = modelRSpriteGraphic.rotation;
                        rspriteGraphic.scaleX = modelRSpriteGraphic.scaleX;
                        rspriteGraphic.scaleY = modelRSpriteGraphic.scaleY;
                        rspriteGraphic.spriteId = CheckAndFindReference(modelRSpriteGraphic.spriteId, _project) as GMSprite;
                        rspriteGraphic.x = modelRSpriteGraphic.x;
                        rspriteGraphic.y = modelRSpriteGraphic.y;

                        // Replicate HandleUserdefinedFPS behaviour 
                        //takes the GMSequence's values (whatever the mode) and calculates animSpeed from it taking the current FPS into consideration.
                        
                        rspriteGraphic.headPosition = modelRSpriteGraphic.headPosition;

                        bool bUserSpeed                 = modelRSpriteGraphic.userdefined_animFPS;
                        float animFPS                   = modelRSpriteGraphic.animationFPS;
                        eAnimSpeedType animSpeedType    = (eAnimSpeedType)modelRSpriteGraphic.animationSpeedType;
                        var lSprite                     = rspriteGraphic.spriteId;

                        // We need to convert the current speed of the sprite now, which depends on the current fps and the sprite speedmode
                        if (bUserSpeed && (lSprite != null) && (lSprite.sequence != null))
                        {
                            // Both speeds are brought to frames per second, using the game speed
                            // from the main options, before dividing. With a game speed of 60, a
                            // sequence playing 1 frame per game frame runs at 60, an instance set
                            // to 30 frames per second stays at 30, and animationSpeed becomes 0.5.
                            // This needs a user-defined speed, a sprite with a sequence, and main
                            // options on the project.
                            var proj = _project;
                            var opts = proj.GetOptions<GMMainOptions>();

                            if (opts != null)
                            {
                                float fgameSpeed = opts.option_game_speed;
                                var seqResource = lSprite.sequence;


                                float origSpriteSpeed = (seqResource.playbackSpeedType == eAnimSpeedType.FramesPerGameFrame) ? seqResource.playbackSpeed * fgameSpeed : seqResource.playbackSpeed;
                                float origInstSpeed   = (animSpeedType == eAnimSpeedType.FramesPerGameFrame) ? animFPS * fgameSpeed : animFPS;

                                if (origSpriteSpeed > 0) // for the case when empty everything is 0
                                {
                                    rspriteGraphic.animationSpeed = (origInstSpeed / (origSpriteSpeed));
                                }
                            }
                        }
                        
                        return rspriteGraphic;
                    }
                    
                    case "GMScript_Model":
                    {
                        var script_model = model as GMScript_Model;

                        var script = new GMScript();
                        InProgress.Push(new Guid2Resource(id, script));

                        script.name = script_model.resourceName();
                        script.isCompatibility = script_model.IsCompatibility;
                        script.isDnD = script_model.IsDnD;

                        //Copy the underlying gml file

                        string destFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), script.GetDirectory(null), script.name + ".gml");
                        // Script code goes to <script directory>/<name>.gml. A DnD script is first
                        // written there with its apply-to names resolved, then ConvertScript reads
                        // that destination and overwrites it in place. A GML script goes straight
                        // through ConvertScript from the old file.
                        string srcFile = ResourceManager.GetScriptPath(script_model.id);

                        if (script.isDnD == true)
                        {
                            ConvertDnDApplyTos( script.name, srcFile, destFile);
                            ConvertScript(script.name, destFile, destFile);
                        }
                        else
                        {
                            ConvertScript(script.name, srcFile, destFile);
                        }

                        return script;
                    }
                    
                    case "GMSequence_Model":
                    {
                        var seq_model = model as GMSequence_Model;
                        var seq = new GMSequence();
                        InProgress.Push(new Guid2Resource(id, seq));

                        seq.name = seq_model.resourceName();
                        seq.playback = (eSequencePlayback)seq_model.playback;
                        seq.playbackSpeed = seq_model.playbackSpeed;
                        seq.playbackSpeedType = (eAnimSpeedType)seq_model.playbackSpeedType;
                        seq.backdropHeight = seq_model.backdropHeight;
                        seq.backdropWidth = seq_model.backdropWidth;
                        seq.headPosition = seq_model.headPosition;
                        seq.length = seq_model.length;
                        seq.lockOrigin = seq_model.lockOrigin;
                        seq.showBackdrop = seq_model.showBackdrop;
                        // A missing visible range keeps the sequence's default.
                        if (null != seq_model.visibleRange)
                        {
                            seq.visibleRange = new Point(seq_model.visibleRange.x, seq_model.visibleRange.y);
                        }
                        seq.volume = seq_model.volume;
                        seq.xorigin = seq_model.xorigin;
                        seq.yorigin = seq_model.yorigin;

                        seq.events = new KeyframeStore<MessageEventKeyframe>();
                        seq.tracks = new ResourceList<GMBaseTrack>();

                        // Tracks are attached to the sequence through ParentLinks rather than
                        // added to the project directly.
                        if (seq_model.tracks != null)
                        {
                            foreach (var trackMeta in seq_model.tracks)
                            {
                                var track = CheckAndFindReference(trackMeta.id, _project, false) as GMBaseTrack;
                                ParentLinks.Add(track, seq);
                                seq.tracks.Add(track);
                            }
                        }

                        return seq;
                    }
                    
                    case "GMShader_Model":
                    {
                        var shader_model = model as GMShader_Model;

                        var shader = new GMShader();
                        InProgress.Push(new Guid2Resource(id, shader));

                        shader.name = shader_model.resourceName();

                        // Shader types map one to one; any value not listed becomes GLSLES.
                        switch (shader_model.type)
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
                        }

                        //Copy the underlying glsl file(s)

                        string shaderFile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), shader.GetDirectory(null), shader.name);
                        // The fragment and vertex sources are copied side by side as <name>.fsh
                        // and <name>.vsh in the shader directory.
                        globalAction.CopyFile( ResourceManager.GetFragmentPath(shader_model.id) , shaderFile + ".fsh");
                        globalAction.CopyFile( ResourceManager.GetVertexPath(shader_model.id)   , shaderFile + ".vsh");

                        return shader;
                    }
                    
                    case "GMSprite_Model":
                    {
                        var spriteModel = model as GMSprite_Model;
                        var sprite = new GMSprite();
                        InProgress.Push(new Guid2Resource(id, sprite));

                        sprite.name = spriteModel.resourceName();
                        sprite.bboxMode = (eBboxMode)spriteModel.bboxmode;
                        sprite.bbox_bottom = spriteModel.bbox_bottom;
                        sprite.bbox_left = spriteModel.bbox_left;
                        sprite.bbox_right = spriteModel.bbox_right;
                        sprite.bbox_top = spriteModel.bbox_top;
                        sprite.collisionKind = (eSpriteColKind)spriteModel.colkind;

                        // GM2022.11 no longer support for sepmasks, but it used to be an option to have complex shapes, so convert this off to be the precise mode
                        if (sprite.collisionKind == eSpriteColKind.RectangularCollision && spriteModel.sepmasks == true)
                        {
                            sprite.collisionKind = eSpriteColKind.PrecisePerFrame;
                        }

                        sprite.collisionTolerance = spriteModel.coltolerance;
                        sprite.edgeFiltering = spriteModel.edgeFiltering;
                        sprite.For3D = spriteModel.For3D;
                        sprite.DynamicTexturePage = spriteModel.DynamicTexturePage;

                        sprite.layers = new ResourceList<GMImageLayer>();
                        sprite.type = (eGMSpriteType)spriteModel.type;

                        foreach (var modelLayer in spriteModel.layers)
                        {
                            // Top-level image layers get the sprite as parent directly. The
                            // flattened list below also registers the leaf layers, including those
                            // inside folder layers, in ParentLinks.
                            var layer = CheckAndFindReference(modelLayer.id, _project, false) as GMImageLayer;
                            layer.parent = sprite;
                            sprite.layers.Add(layer);
                        }

                        //Add all flat layer References
                        foreach (var layer in GetFlatLayerListModel(sprite))
                        {
                            ParentLinks.Add(layer, sprite);
                        }

                        // The sprite's sequence is resolved without adding it to the project and
                        // gets the sprite as parent through ParentLinks.
                        sprite.sequence = CheckAndFindReference(spriteModel.sequence.id, _project, false) as GMSequence;
                        ParentLinks.Add(sprite.sequence, sprite);

                        sprite.frameCountIsLength = spriteModel.frameCountIsLength;
                        sprite.frames = new ResourceList<GMSpriteFrame>();

                        if (spriteModel.frames != null)
                        {
                            // Frames are handled by sprite type; a type without a case here gets
                            // an empty frame list.
                            switch(sprite.type)
                            {
                                case eGMSpriteType.Bitmap:
                                {
                                    foreach (var modelFrame in spriteModel.frames)
                                    {
                                        var spriteFrame = CheckAndFindReference(modelFrame.id, _project, false) as GMSpriteFrame;

                                        //Copy the png
                                        string destPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), sprite.GetDirectory(null), modelFrame.compositeImage.FrameId.ToString() + ".png");
                                        // Each bitmap frame copies its composite image to <frame
                                        // id>.png in the sprite directory, and each layer image to
                                        // layers/<frame id>/<old file name> beneath it.
                                        string srcPath = ResourceManager.GetImagePath(spriteModel.id, modelFrame.compositeImage.LayerId, modelFrame.compositeImage.FrameId);
                                        globalAction.CopyFile(srcPath, destPath);

                                        //Copy all layers too
                                        foreach (var img in modelFrame.images)
                                        {
                                            destPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), sprite.GetDirectory(null), "layers", img.FrameId.ToString(), FileAPIPath.GetFileName(ResourceManager.GetImagePath(spriteModel.id, img.LayerId, img.FrameId)));
                                            srcPath = ResourceManager.GetImagePath(spriteModel.id, img.LayerId, img.FrameId);
                                            globalAction.CopyFile(srcPath, destPath);
                                        }

                                        ParentLinks.Add(spriteFrame, sprite);
                                        sprite.frames.Add(spriteFrame);
                                    }

                                    break;
                                }
                                
                                case eGMSpriteType.SWF:
                                {
                                    //swf's only have 1 frame
                                    var modelFrame = spriteModel.frames[0];

                                    // SWF and Spine sprites use only frames[0], so their frame
                                    // list must hold at least one frame. The frame's parent is set
                                    // directly here as well as through ParentLinks.
                                    var spriteFrame = CheckAndFindReference(modelFrame.id, _project, false) as GMSpriteFrame;
                                    spriteFrame.parent = sprite;

                                    //Copy the swf
                                    string destPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", sprite.name, modelFrame.compositeImage.FrameId.ToString() + ".swf");
                                    // The SWF file is copied to sprites/<sprite name>/<frame
                                    // id>.swf.
                                    string srcPath = ResourceManager.GetImagePath(spriteModel.id, modelFrame.compositeImage.LayerId, modelFrame.compositeImage.FrameId);
                                    globalAction.CopyFile(srcPath, destPath);

                                    ParentLinks.Add(spriteFrame, sprite);
                                    sprite.frames.Add(spriteFrame);

                                    break;
                                }

                                case eGMSpriteType.Spine:
                                {
                                    //spine has 1 frame
                                    var modelFrame = spriteModel.frames[0];

                                    var spriteFrame = CheckAndFindReference(modelFrame.id, _project, false) as GMSpriteFrame;
                                    spriteFrame.parent = sprite;

                                    //Copy the json
                                    string destPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", sprite.name, modelFrame.compositeImage.FrameId.ToString() + ".json");
                                    // The Spine JSON goes to <frame id>.json, the first atlas path
                                    // to <frame id>.atlas, and each texture sheet keeps its own
                                    // file name, all inside sprites/<sprite name>.
                                    string srcPath = ResourceManager.GetImagePath(spriteModel.id, modelFrame.compositeImage.LayerId, modelFrame.compositeImage.FrameId);
                                    globalAction.CopyFile(srcPath, destPath);

                                    //...and the atlas
                                    string atlasDestPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", sprite.name, modelFrame.compositeImage.FrameId.ToString() + ".atlas");

                                    //...the sheets
                                    List<string> sheets = ResourceManager.GetAssociatedImagePath(MVCFormat.eSpriteAssociatedFile.SpineTexture, spriteModel, modelFrame.id);


                                    globalAction.CopyFile(ResourceManager.GetAssociatedImagePath(MVCFormat.eSpriteAssociatedFile.Atlas, spriteModel, modelFrame.id)[0], atlasDestPath);

                                    foreach (var sheet in sheets)
                                    {
                                        globalAction.CopyFile(sheet, FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), "sprites", sprite.name, FileAPIPath.GetFileName(sheet)));
                                    }

                                    ParentLinks.Add(spriteFrame, sprite);
                                    sprite.frames.Add(spriteFrame);

                                    break;
                                }
                            }
                        }

                        //other
                        sprite.gridX = spriteModel.gridX;
                        sprite.gridY = spriteModel.gridY;
                        
                        sprite.height = (spriteModel.height);
                        sprite.HTile = (spriteModel.HTile);
                        sprite.preMultiplyAlpha = (spriteModel.premultiplyAlpha);
                        // A null swatch list stays null rather than becoming an empty list.
                        sprite.swatchColours = spriteModel.swatchColours != null ? spriteModel.swatchColours.ToResourceList<uint>() : null;
                        sprite.swfPrecision = (spriteModel.swfPrecision);

                        sprite.textureGroupId = CheckAndFindReference(spriteModel.textureGroupId, _project) as GMTextureGroup;

                        sprite.
                            userSetLength = spriteModel.userSetLength;
                        
                        sprite.
                            VTile = spriteModel.VTile;
                        
                        sprite.
                            width = spriteModel.width;

                        // Spine/Swf sprites have to wait to be processed in PostDeserialise or else they will have the wrong origin (taken from its frame image, not the sequence and it might be empty)
                        if (eGMSpriteType.Spine == sprite.type || eGMSpriteType.SWF == sprite.type)
                        {
                            SWFAndSpineSprites.Add(sprite);
                        }
                        else
                        {
                            // Sprites of every other type get their origin preset now, from the
                            // sequence resolved above.
                            UpdateSpriteOrigin(sprite);
                        }



                        return sprite;
                    }
                    
                    case "GMSpriteFramesTrack_Model":
                    {
                        var model_mtrack = model as GMSpriteFramesTrack_Model;
                        var track = new GMSpriteFramesTrack();
                        InProgress.Push(new Guid2Resource(id, track));

                        FillBaseTrack(track, model_mtrack, _project);

                        track.keyframes = new KeyframeStore<SpriteFrameKeyframe>();

                        foreach (var keyframe in model_mtrack.keyframes.Keyframes)
                        {
                            var cvc = new ChannelValueCollection<IKeyframeData>(keyframe.ChannelCount);

                            foreach (var channel in keyframe.Channels)
                            {
                                var frame_key   = new SpriteFrameKeyframe(CheckAndFindReference(channel.Value.FrameId, _project, false) as GMSpriteFrame);

                                cvc.Add(channel.Key, frame_key);
                            }

                            track.keyframes.Add(keyframe.Key, cvc, keyframe.Stretch, keyframe.Length);
                        }

                        return track;
                    }

                    case "GMSound_Model":
                    {
                        var modelSound = model as GMSound_Model;
                        var sound = new GMSound();
                        InProgress.Push(new Guid2Resource(id, sound));


                        sound.name = modelSound.resourceName();

                        // The audio group is resolved by id. CheckAndFindReference also matches an
                        // existing group by name and, when conversion yields nothing, falls back
                        // to the project's first audio group.
                        sound.audioGroupId = CheckAndFindReference(modelSound.audioGroupGuid, _project) as GMAudioGroup;
                        sound.bitDepth = (eGMSoundBitDepth)modelSound.bitDepth;
                        sound.bitRate = modelSound.bitRate;
                        sound.compression = (eGMSoundCompression)modelSound.kind;
                        sound.preload = modelSound.preload;
                        sound.sampleRate = modelSound.sampleRate;
                        sound.type = (eGMSoundType)modelSound.type;
                        sound.volume = modelSound.volume;
                        sound.project = _project;
                        // The sound file name is the resource name, and the audio data is copied
                        // to a file of that name in the sound directory.
                        sound.soundFile = sound.name;

                        string destPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), sound.GetDirectory(null), sound.name);
                        globalAction.CopyFile(ResourceManager.GetSoundPath(modelSound.id), destPath);

                        return sound;
                    }
                                        
                    case "GMTileAnimation_Model":
                    {
                        var tileAnim = model as GMTileAnimation_Model;
                        var animation = new GMTileAnimation();
                        InProgress.Push(new Guid2Resource(id, animation));

                        animation.name = tileAnim.name;
                        animation.frames = tileAnim.frames;

                        return animation;
                    }
                    
                    case "GMTileSet_Model":
                    {
                        var tsModel = model as GMTileSet_Model;
                        var ts = new GMTileSet();
                        InProgress.Push(new Guid2Resource(id, ts));

                        ts.name = tsModel.resourceName();

                        ts.autoTileSets = new ResourceList<GMAutoTileSet>();

                        // Auto tile sets and tile animation frames are resolved without adding
                        // them to the project and get the tileset as parent through ParentLinks.
                        foreach (var auto_model in tsModel.auto_tile_sets)
                        {
                            var auto_tileset = CheckAndFindReference(auto_model.id, _project, false) as GMAutoTileSet;
                            ParentLinks.Add(auto_tileset, ts);
                            ts.autoTileSets.Add(auto_tileset);
                        }

                        ts.macroPageTiles = new TileMap(tsModel.macroPageTiles.Tiles);
                        ts.out_tilehborder = tsModel.out_tilehborder;
                        ts.out_tilevborder = tsModel.out_tilevborder;
                        ts.out_columns = tsModel.out_columns;
                        ts.spriteId = CheckAndFindReference(tsModel.spriteId, _project) as GMSprite;
                        ts.spriteNoExport = tsModel.sprite_no_export;
                        ts.textureGroupId = CheckAndFindReference(tsModel.textureGroupId, _project) as GMTextureGroup;

                        ts.tileAnimation = new TileAnimation(tsModel.tile_animation.GetFrameData());
                        ts.tileAnimationFrames = new ResourceList<GMTileAnimation>();

                        foreach (var tile_model in tsModel.tile_animation_frames)
                        {
                            var tile_frame = CheckAndFindReference(tile_model.id, _project, false) as GMTileAnimation;
                            ParentLinks.Add(tile_frame, ts);
                            ts.tileAnimationFrames.Add(tile_frame);
                        }

                        ts.tileAnimationSpeed = tsModel.tile_animation_speed;
                        ts.tileHeight = tsModel.tileheight;
                        ts.tilehsep = tsModel.tilehsep;
                        ts.tilevsep = tsModel.tilevsep;
                        ts.tileWidth = tsModel.tilewidth;
                        ts.tilexoff = tsModel.tilexoff;
                        ts.tileyoff = tsModel.tileyoff;
                        ts.tile_count = tsModel.tile_count;

                        //Copy over the tileset image, has been seen some project contain no associated tilesets texture, so ensure it exists first

                        string destPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), ts.GetDirectory(), "output_tileset.png");
                        // The tileset image is copied to output_tileset.png in the tileset
                        // directory, but only when the old tile map file exists.
                        string srcPath = ResourceManager.GetTileMapPath(tsModel.id);

                        if ((FileSystem.FileExists(srcPath, null, null)).wait() == FileError.OK)
                        {
                            globalAction.CopyFile(srcPath, destPath);
                        }

                        return ts;
                    }
                    
                    case "GMTimeline_Model":
                    {
                        var modelTimeline = model as GMTimeline_Model;
                        var timeline = new GMTimeline();
                        InProgress.Push(new Guid2Resource(id, timeline));

                        timeline.name = modelTimeline.resourceName();

                        foreach (var moment_model in modelTimeline.momentList)
                        {
                            var moment = new GMMoment();

                            moment.moment = moment_model.moment;
                            // Each moment's event is resolved without adding it to the project,
                            // and its parent is cleared. The moment itself gets the timeline as
                            // parent through ParentLinks.
                            moment.evnt = CheckAndFindReference(moment_model.evnt.id, _project, false) as GMEvent;
                            moment.evnt.parent = null;

                            //Copy over the script too
                            string destCodePath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), timeline.GetDirectory(null), "moment_" + moment_model.moment + ".gml");
                            // Moment code goes to moment_<n>.gml in the timeline directory, so
                            // moment 30 gives moment_30.gml. DnD code is rewritten by
                            // ConvertDnDApplyTos instead of being copied.
                            string srcCodePath = ResourceManager.GetTimelineCodePath(modelTimeline.id, moment_model.evnt.id, null);

                            if (moment.evnt.isDnD)
                            {
                                ConvertDnDApplyTos( "moment", srcCodePath, destCodePath);
                            }
                            else
                            {
                                globalAction.CopyFile(srcCodePath, destCodePath);
                            }

                            ParentLinks.Add(moment, timeline);
                            timeline.momentList.Add(moment);
                        }
                        
                        return timeline;
                    }

                    case "GMObject_Model":
                    {
                        var modelObj = model as GMObject_Model;
                        var obj = new GMObject();
                        InProgress.Push(new Guid2Resource(id, obj));

                        obj.name = modelObj.resourceName();

                        //Properties
                        obj.properties = new ResourceList<GMObjectProperty>();
                        // Object properties are built inline, so each one is linked under its old
                        // id in ResourceLinks here. Overridden properties in objects and room
                        // instances can then find it through CheckAndFindReference.
                        if (modelObj.properties != null)
                        {
                            foreach (var mP in modelObj.properties)
                            {
                                var prop = new GMObjectProperty();

                                prop.varName = mP.varName;
                                prop.varType = (eObjectPropertyType)mP.varType;
                                prop.listItems = mP.listItems.ToResourceList<string>();
                                prop.multiselect = mP.multiselect;
                                prop.rangeMin = mP.rangeMin;
                                prop.rangeMax = mP.rangeMax;
                                prop.rangeEnabled = mP.rangeEnabled;
                                prop.value = mP.value;

                                prop.parent = obj;

                                //make a best guess effort on the resources that the user wants to appear in this menu
                                foreach (eResource resEnum in (eResource[])Enum.GetValues(typeof(eResource)))
                                {
                                    // Each eResource flag present in the old filter, other than
                                    // Mixed, adds a filter named 'GM' plus the flag's name. A
                                    // filter containing Sprite and Sound therefore adds GMSprite
                                    // and GMSound. The test is a bitwise AND, so any enum value
                                    // sharing a bit with the filter is added too.
                                    if ((resEnum & mP.resourceFilter) != 0 &&
                                        resEnum != eResource.Mixed)
                                    {
                                        prop.filters.Add("GM" + resEnum.ToString());
                                    }
                                }

                                obj.properties.Add(prop);

                                ResourceLinks[mP.id] = prop;
                            }
                        }

                        //Events
                        obj.eventList = new ResourceList<GMEvent>();
                        // Events are resolved without adding them to the project and get the
                        // object as parent through ParentLinks.
                        foreach (var mE in modelObj.eventList)
                        {
                            var evnt = CheckAndFindReference(mE.id, _project, false) as GMEvent;

                            //Copy the underlying event code file

                            string srcName = ResourceManager.GetEventCodePath(modelObj.controller, mE.view, null);
                            // The destination keeps the old event code file name. The exception is
                            // a collision event whose collision object still has a model: it is
                            // renamed from the event name and that object's name.
                            string srcFile = FileAPIPath.GetFileName(srcName);

                            //collision events are named after the collision object
                            if ((int)eEventType.EvCollision == mE.eventtype)
                            {
                                var lCollisionObject = IDE.ms_ModelManager.FindObject<ModelBase>(mE.collisionObjectId) as GMObject_Model;

                                if (lCollisionObject != null)
                                {
                                    srcFile = EventToString.GetEventName_Simple(mE.eventtype, mE.enumb, lCollisionObject.name) + ".gml";
                                }

                            }

                            string destName = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(_project)), obj.GetDirectory(), srcFile);

                            string dummyName;
                            string dummySubgroup;
                            // Every event's code, DnD or not, passes through ConvertDnDApplyTos.
                            // It reads the old file, replaces apply-to ids with resource names and
                            // writes the result to the new location. The short event name serves
                            // as the function name for parsing, and the out values are not read.
                            ConvertDnDApplyTos(EventNames.GetShortName(evnt.eventType, evnt.eventNum, evnt.collisionObjectId?.name, out dummyName, out dummySubgroup), srcName, destName);

                            ParentLinks.Add(evnt, obj);
                            obj.eventList.Add(evnt);
                        }

                        //Overrides
                        obj.overriddenProperties = new ResourceList<GMOverriddenProperty>();
                        if (modelObj.overriddenProperties != null)
                        {
                            foreach (var mOP in modelObj.overriddenProperties)
                            {
                                var prop = new GMOverriddenProperty();

                                prop.objectId = CheckAndFindReference(mOP.objectId, _project) as GMObject;
                                prop.propertyId = CheckAndFindReference(mOP.propertyId, _project, false) as GMObjectProperty;
                                prop.value = mOP.value;

                                prop.parent = obj;

                                //Sanity check property id, this can come up as (unassigned) if the resource
                                //is not setup prior to other resources that use that resource being setup first
                                if (prop.propertyId != null)
                                {
                                    // An overridden property whose property could not be resolved
                                    // is dropped. If that property's model does exist, the drop is
                                    // reported to the debugger.
                                    obj.overriddenProperties.Add(prop);
                                }
                                else
                                {
                                    var model_obj_prop = IDE.ms_ModelManager.FindObject<ModelBase>(mOP.propertyId);

                                    if (model_obj_prop != null)
                                    {
                                        NorraVio.BreakDebugger("ProjectConversion: Out of order creation of property id failed");
                                    }
                                }
                            }
                        }

                        //Finish
                        obj.parentObjectId = CheckAndFindReference(modelObj.parentObjectId, _project) as GMObject;
                        obj.persistent = modelObj.persistent;
                        obj.physicsAngularDamping = modelObj.physicsAngularDamping;
                        obj.physicsDensity = modelObj.physicsDensity;
                        obj.physicsFriction = modelObj.physicsFriction;
                        obj.physicsGroup = modelObj.physicsGroup;
                        obj.physicsKinematic = modelObj.physicsKinematic;
                        obj.physicsLinearDamping = modelObj.physicsLinearDamping;
                        obj.physicsObject = modelObj.physicsObject;
                        obj.physicsRestitution = modelObj.physicsRestitution;
                        obj.physicsSensor = modelObj.physicsSensor;
                        obj.physicsShape = modelObj.physicsShape;
                        obj.physicsShapePoints = new ResourceList<Point>();
                        if (modelObj.physicsShapePoints != null)
                        {
                            foreach (var mPoint in modelObj.physicsShapePoints)
                            {
                                var point = new Point(mPoint.x, mPoint.y);

                                obj.physicsShapePoints.Add(point);
                            }
                        }
                        obj.physicsStartAwake = modelObj.physicsStartAwake;
                        obj.solid = modelObj.solid;
                        // Sprite and mask references resolve with adding to the project; an empty
                        // id yields null.
                        obj.spriteId = CheckAndFindReference(modelObj.spriteId, _project) as GMSprite;
                        obj.spriteMaskId = CheckAndFindReference(modelObj.maskSpriteId, _project) as GMSprite;
                        obj.visible = modelObj.visible;

                        return obj;
                    }

                    case "GMPath_Model":
                    {
                        var modelPath = model as GMPath_Model;
                        var path = new GMPath();
                        InProgress.Push(new Guid2Resource(id, path));

                        path.name = modelPath.resourceName();

                        path.closed = modelPath.closed;
                        path.kind = modelPath.kind;
                        path.points = new ResourceList<PathPoint>();
                        
                        foreach (var p in modelPath.points)
                        {
                            path.points.Add(new PathPoint(p.x, p.y, p.speed));
                        }
                        
                        path.precision = modelPath.precision;
                        
                        return path;
                    }
                }
            }

            // Fallback for model types without a case. The DummyResource is named after the
            // model's resource name, or after a new random GUID string when the model is not a
            // resource model, and is tagged with the model name when known. No InProgress entry is
            // pushed for it.
            DummyResource res = new DummyResource();

            if (mvcModel != null)
            {
                res.name = mvcModel.resourceName();
            }
            else
            {
                res.name = System.Guid.NewGuid().ToString();
            }

            if (mvcModel != null)
            {
                res.AddTag(mvcModel.modelName);
            }

            StudioConsole.WriteLine("Dummy Resource for " + res.name + " of type " + (mvcModel != null ? mvcModel.modelName : "Unknown"));
            return res;
        }

        /// <summary>
        /// Phases of ConvertScript's line copy, entered in order through fall-through gotos.
        /// </summary>
        private enum eCopyState
        {
            JSDocComments,
            InsertFunctionProlog,
            Body,
            InsertFunctionEpilog
        };

        //--------------------------------------------------------------------------------
        private static void ConvertDnDApplyTos(string _funcName, string _srcFile, string _destPath)
        {
            // Reads a GML file, replaces each DnD apply-to id in it with the name of the resource
            // that id converts to, and writes the result to _destPath. Ids are resolved through
            // CheckAndFindReference against mProject, so a referenced resource not yet converted
            // is converted and added here.
            string srcFile = string.Empty;

            // ReadText is asynchronous, and wait() blocks until it completes. The error callback
            // does nothing, so the text stays empty unless the success callback runs.
            FileSystem.ReadText(_srcFile, (_result, _userData) => { srcFile = _result as string; }, delegate { }).wait();

            GMLInfo gmlInfo = GMLParserFactory.New().Parse(srcFile, _srcFile, _funcName, false, false, false);

            // Convert the dnd apply to tags with the new correct resource names
            Dictionary<string, string> cachedNames = new Dictionary<string, string>();
            foreach (var element in gmlInfo.m_docEntries)
            {
                if (element.Type == EDocTypes.DnDApplyTo)
                {
                    Guid new_guid = Guid.Empty;

                    // 'other' and 'self' are keywords, not ids. Any other value that does not
                    // parse as a Guid is swallowed by the empty catch and leaves new_guid empty.
                    if (element.Value != "other" && element.Value != "self")
                    {
                        try
                        {
                            new_guid = new Guid(element.Value);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    
                    if(Guid.Empty != new_guid)
                    {
                        var applytoRef   = CheckAndFindReference(new_guid, mProject);
                        string newName  = applytoRef != null ? applytoRef.name : null;

                        string cachedName = null;
                        // Names are cached per id string. If the same id later resolves to a
                        // different name, only a console message is written, and the first name is
                        // kept.
                        if(cachedNames.TryGetValue(element.Value, out cachedName) == true)
                        {
                            //Check we havn't cached a different result (i.e two event names on different events)
                            if(cachedName != newName)
                            {
                                StudioConsole.WriteLine("DnDApplyTo: found a resource with two different names. GUID: " + element.Value.ToString() + ", Existing: "+cachedName+", Expected: "+newName);
                            }
                        }
                        else
                        {
                            cachedNames.Add(element.Value, newName);
                        }
                    }
                }
            }

            // Every occurrence of each id string in the file is replaced, not only the ones inside
            // apply-to tags. An id whose resource was not found maps to null, and String.Replace
            // with a null new value removes the id text.
            foreach (KeyValuePair<string, string> kp in cachedNames)
            {
                srcFile = srcFile.Replace(kp.Key, kp.Value);
            }

            // The destination directory is created first, and the file is then written in create
            // mode.
            FileSystem.CreateDirectory(Path.GetDirectoryName( _destPath), null ,null).wait();
            FileSystem.WriteText(_destPath, srcFile, eFileMode.Create).wait();
        }

        //--------------------------------------------------------------------------------
        private static void ConvertScript(string _funcName, string _srcName, string _destName)
        {
            // Rewrites a script file as a function named _funcName taking argument0 to
            // argumentN-1, where N is the parser's old argument count, and writes it to _destName.
            // Leading plain doc comments stay above the function, and every other line becomes the
            // indented body. Scripts with DnD tags also get a generated DnD header, plus DnDParent
            // tags after hash lines that lead into a parented action.
            string srcFile = string.Empty;

            FileSystem.ReadText(_srcName, (_result, _userData) => { srcFile = _result as string; }, delegate { }).wait();

            GMLInfo gmlInfo = GMLParserFactory.New().Parse(srcFile, _srcName, _funcName, false, false, false);

            // Splits on every common line ending, with the two-character pairs listed first, so
            // '\r\n' is not split into two lines.
            string[] delimiter = { "\r\n", "\n\r", "\r", "\n" };

            //First, we need to see if there is even dnd code to convert, and if so get a list of the lines that need @DnDParents added.
            string[] lSrcCode = srcFile.Split(delimiter, System.StringSplitOptions.None);
            // lHasDnD is set only by the plain DnD tag types listed below. DnDAction, DnDParent
            // and DnDHash entries alone leave it false, and then no header is generated.
            bool lHasDnD = false;
            int numDnDAction = 0;
            List<int> indexToAddDnDParent = new List<int>();
            bool isInDnDParent = false;
            int dnDHashLine = -1;
            // Scans the doc entries once, remembering the line of the last DnDHash. That line is
            // queued for a DnDParent tag whenever a DnDAction follows with no DnDParent since the
            // previous action. The same line can be queued more than once.
            foreach (var element in gmlInfo.m_docEntries)
            {
                switch (element.Type)
                {
                    case EDocTypes.DnDAction:
                    {
                        ++numDnDAction;
                        if (dnDHashLine != -1 && !isInDnDParent)  // add a parent at a action following a hash, as it is an action that is executed with a parent
                        {
                            indexToAddDnDParent.Add(dnDHashLine);
                        }
                        isInDnDParent = false; // set false, so each action counts as the last hash
                    }
                        break;
                    case EDocTypes.DnDParent:
                    {
                        isInDnDParent = true;
                    }
                        break;
                    case EDocTypes.DnDHash:
                    {
                        // we want to store the position of the last hash in the script, incase the next action uses it as a "parent"
                        dnDHashLine = element.RI.start.m_line;
                    }
                        break;
                    // if regular DnD doc entries are encountered, just skip to avoid constantly updated switch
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
                        lHasDnD = true;
                    }
                        break;
                }
            }
            if (dnDHashLine != -1 && !isInDnDParent)  // if no action handled this the code, to add a parent, because it was the last DnD comment in the file
            {
                indexToAddDnDParent.Add(dnDHashLine);
            }

            // create a hash for use for all dnd actions which is a parent to another
            System.Random rand = new System.Random();
            // A single random eight-digit upper-case hex hash is shared by the generated header
            // and every DnDParent tag in this file. For example, Next() returning 305419896 gives
            // 12345678.
            string hash = String.Format("{0:X8}", rand.Next());

            bool convertScript = false;
            eCopyState copyState = eCopyState.JSDocComments;
            System.Text.StringBuilder convertedSrc = new System.Text.StringBuilder();
            // first add any jsdocs to the file
            for (int i = 0; i < lSrcCode.Length; ++i)
            {
                // The state machine tests the trimmed line, but the lines it appends are always
                // the untrimmed originals.
                string line = lSrcCode[i].TrimStart();
                switch (copyState)
                {
                    case eCopyState.JSDocComments:
                    {
                        // Leading '///' lines without @DnD are copied verbatim above the function.
                        // The first other line moves to the prolog and, through the goto, is then
                        // copied as the first body line in the same iteration.
                        if (line.StartsWith("///") && line.Contains("@DnD") == false)
                        {
                            convertedSrc.AppendLine(lSrcCode[i]);
                            break;
                        }
                        // when not a plain doc comment line, move onto next
                        copyState = eCopyState.InsertFunctionProlog;
                    }
                    goto case eCopyState.InsertFunctionProlog;
                    case eCopyState.InsertFunctionProlog:
                    {
                        // Writes the generated header once. With DnD tags and two old arguments,
                        // it emits fixed action, version, hash and input lines, then a funcName
                        // argument. Argument lines named arg and arg_1 follow for argument0 and
                        // argument1, and finally 'function name(argument0, argument1) {'.
                        int oldNumOfArgs = gmlInfo.GetOldNumArgumentsForScript();

                    // create new dnd definition
                        if (lHasDnD)
                        {
                            convertedSrc.AppendFormat("///@DnDAction : EvdaRen Games.Common.Function", Array.Empty<object>()); convertedSrc.AppendLine();
                            convertedSrc.AppendFormat("///@DnDVersion : 1", Array.Empty<object>()); convertedSrc.AppendLine();
                            convertedSrc.AppendFormat("///@DnDHash : {0}", hash); convertedSrc.AppendLine();
                            convertedSrc.AppendFormat("///@DnDInput : {0}", oldNumOfArgs); convertedSrc.AppendLine();
                            convertedSrc.AppendFormat("///@DnDArgument : \"funcName\" \"{0}\"", _funcName); convertedSrc.AppendLine();
                            for (int j = 0; j < oldNumOfArgs; ++j)
                            {
                                convertedSrc.AppendFormat("///@DnDArgument : \"arg{0}\" \"argument{1}\"", j == 0 ? "" : $"_{j}", j); convertedSrc.AppendLine();
                            }
                        }

                        // create the function stub of the func
                        convertedSrc.AppendFormat("function {0}(", _funcName);

                        // Records that an opening brace was written, so a closing brace is
                        // appended after the last line.
                        convertScript = true;
                        for (int j = 0; j < oldNumOfArgs; ++j)
                        {
                            if (j != 0) convertedSrc.Append(", ");
                            convertedSrc.AppendFormat("argument{0}", j);
                        }
                        convertedSrc.AppendLine(") {");

                        copyState = eCopyState.Body;
                    }
                    goto case eCopyState.Body;
                    case eCopyState.Body:
                    {

                    // copy body of function
                        if (!line.StartsWith("#") && !string.IsNullOrEmpty(line))
                        {
                            // Body lines are indented with one tab, unless they are empty after
                            // trimming or start with '#'.
                            convertedSrc.Append("\t");
                        }
                        convertedSrc.AppendLine(lSrcCode[i]);

                    // end of script stuff
                        if (indexToAddDnDParent.Contains(i + 1))
                        {
                            convertedSrc.Append("\t");
                            // take over white space from previous comment
                            int startWhiteSpace = lSrcCode[i].IndexOf("///");
                            if (startWhiteSpace > 0)
                            {
                                convertedSrc.Append(lSrcCode[i].Substring(0, startWhiteSpace - 1));
                            }
                            convertedSrc.AppendFormat("/// @DnDParent : {0}", hash);
                            convertedSrc.AppendLine();
                        }
                    }
                break;
                }
            }

            // A blank line separates the body from anything appended after it.
            convertedSrc.AppendLine();
            // check if there is a comment at the end of the file (after the end of the function
            int numComments = gmlInfo.m_comments.Count;
            if (numComments > 0)
            {
                var lastComment = gmlInfo.m_comments[numComments - 1];
                if ((lastComment.end_index > srcFile.Length) && srcFile[lastComment.start_index] == '/' && srcFile[lastComment.start_index + 1] == '*')
                {
                  convertedSrc.AppendFormat("/* end {0} */", _funcName);
                }
            }

            if (convertScript)
            {
                convertedSrc.AppendLine();
                convertedSrc.AppendLine("}");
            }

            FileSystem.CreateDirectory(Path.GetDirectoryName( _destName), null ,null).wait();
            FileSystem.WriteText(_destName, convertedSrc.ToString(), eFileMode.Create).wait();
        }

        //--------------------------------------------------------------------------------
        static private GMOptionsBase ConvertOptions(GMOptionsBase_Model _model, MVCFormat.GMResourceInfo_Model _info)
        {
            // Creates the options class named by the model, copies matching property values onto
            // it by reflection, and copies the old options/<platform> folder into the new project.
            // Unknown model names are reported to the debugger and yield null without an
            // InProgress push. For the main options, it also converts and adds the audio and
            // texture groups they list.
            GMOptionsBase lReturn = null;

            switch(_model.modelName)
            {
                case "GMAmazonFireOptions":  { lReturn = new GMAmazonFireOptions();  } break;
                case "GMAndroidOptions":     { lReturn = new GMAndroidOptions();     } break;
                case "GMHtml5Options":       { lReturn = new GMHtml5Options();       } break;
                case "GMiOSOptions":         { lReturn = new GMiOSOptions();         } break;
                case "GMLinuxOptions":       { lReturn = new GMLinuxOptions();       } break;
                case "GMMacOptions":         { lReturn = new GMMacOptions();         } break;
                case "GMMainOptions":        { lReturn = new GMMainOptions();        } break;
                case "GMPS4Options":         { lReturn = new GMPS4Options();         } break;
                case "GMPS5Options":         { lReturn = new GMPS5Options();         } break;
                case "GMSwitchOptions":      { lReturn = new GMSwitchOptions();      } break;
                case "GMtvOSOptions":        { lReturn = new GMtvOSOptions();        } break;
                case "GMWindowsOptions":     { lReturn = new GMWindowsOptions();     } break;
                case "GMXboxSeriesXSOptions":{ lReturn = new GMXboxSeriesXSOptions();} break;
                case "GMOperaGXOptions":     { lReturn = new GMOperaGXOptions();     } break;
                default:
                {
                    NorraVio.BreakDebugger( "Unknown options type: " + _model.modelName );
                    return null;
                }
            }

            // Pushed here and popped by the caller's AddLink.
            InProgress.Push(new Guid2Resource(_model.id, lReturn));

            //Copy Values manually into derived class
            var model_props = _model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            // Only public instance properties declared directly on each class are compared, so
            // inherited properties are not copied. Properties are matched by exact name.
            // BuildVersion values are stored as their string form and Colour values as their
            // numeric Value; other values are set unchanged.
            var data_props  = lReturn.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

            foreach (var model_prop in model_props)
            {
                MethodInfo model_getter = model_prop.GetMethod;

                foreach (var data_prop in data_props)
                {
                    //find matching property
                    if (data_prop.Name == model_prop.Name)
                    {   
                        MethodInfo data_setter = data_prop.SetMethod;

                        var data = model_getter.Invoke(_model, null);

                        if (data is BuildVersion)
                        {
                            data_setter.Invoke(lReturn, new object[]{ (data as BuildVersion).ToString() });
                        }
                        else if (data is Colour)
                        {
                            data_setter.Invoke(lReturn, new object[]{ (data as Colour).Value });
                        }
                        else
                        {
                            //generic set
                            data_setter.Invoke(lReturn, new[]{data});
                        }
                    
                        // Stops at the first property with the same name; model properties with no
                        // match are skipped.
                        break;
                    }
                }
            }

            lReturn.name         = _model.name;

            //copy options folder 
            string name = _model.modelName.Replace("GM", "");
            // Derives the folder name from the model name, so GMAndroidOptions gives android and
            // GMiOSOptions gives ios.
            name = name.Replace("Options", "");
            name = name.ToLower();

            // srcPath lies in the new project and destPath in the old project's folder. The copy
            // runs from the old folder (destPath) to the new one (srcPath), and only when the old
            // folder exists.
            string srcPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ProjectInfo.GetProjectPath(mProject)), "options", name);
            string destPath = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(ResourceManager.GetFullProjectPath(ResourceManager.ProjectController)), "options", name);

            if (FileIO.CheckFolderExists(destPath))
            {
                SourceControlAction options_copy_action = new SourceControlAction("ProjectConversion::Copy " + _model.name + " Options");
                options_copy_action.CopyDirectory(destPath, srcPath);
                options_copy_action.End(true);
            }

            //after converting, we need to ensure any found audiogroup/texturegroups are added to the project (as they may not have a tree entry now)
            if (_model is GMMainOptions_Model)
            {
                var main = _model as GMMainOptions_Model;
                
                // Audio groups are resolved without adding them to the project, then added just
                // below. Their configuration values are applied when the add succeeds.
                foreach (var audioGroup in main.audio_options.audioGroups)
                {
                    var resource   = CheckAndFindReference(audioGroup.id, mProject, false);

                    if (ProjectManager.AddResourceToProject(mProject, resource, null, false) == true)
                    {
                        SetupResourceConfigs(resource, audioGroup.id, GetPropertyRemaps(resource.GetType()));
                    }
                }
                
                foreach (var textureGroup in main.graphics_options.textureGroups)
                {
                    // Texture groups are resolved with the default add-to-project flag, unlike the
                    // audio groups above. Their configuration values are applied only when the
                    // following AddResourceToProject call returns true.
                    var resource   = CheckAndFindReference(textureGroup.id, mProject);

                    if (ProjectManager.AddResourceToProject(mProject, resource, null, false) == true)
                    {
                        SetupResourceConfigs(resource, textureGroup.id, GetPropertyRemaps(resource.GetType()));
                    }
                }
            }

            return lReturn;
        }

        //--------------------------------------------------------------------------------
        static private ResourceBase ParentResource(Guid _child, ResourceBase _parent, GMProject _project, string _withTag = null)
        {
            // Places the resource with id _child under _parent, converting it if needed, records
            // its order number and recurses into folders. Returns the child, or null for options
            // and included files, for folder types that are not real folders, and for ids with no
            // model.
            var model = ResourceManager.RetrieveResource(_child);
            var folderModel = model as MVCFormat.GMFolder_Model;

            if (model == null)
            {
                StudioConsole.WriteLine("ResourceConversion.ParentResource: child with id '" + _child.ToString() + "' on parent folder with name: '" + _parent.name + "' has no model");
                return null;
            }

            // The child is resolved and, if not yet converted, added to the project. Folders
            // returned here are the empty GMFolder objects ConvertResource creates.
            ResourceBase child = CheckAndFindReference(_child, _project);

            if (child != null)
            {
                // Options and included files are converted but never placed in the folder tree.
                if (typeof(GMOptionsBase).IsAssignableFrom( child.GetType()) || 
                    child.GetType() == typeof(GMIncludedFile) )
                {
                    return null;
                }

                var roomModel = model.controller as MVCFormat.GMRoom_Controller;

                child.parent = _parent;

                if (_withTag != null)
                {
                    child.AddTag(_withTag);
                }

                // Order numbers follow the walk: the first resource placed gets 0, the next 1, and
                // so on. A resource placed again is given the current count.
                ResourceOrderMap[child] = ResourceOrderMap.Count();

                if (folderModel != null)
                {
					// In GM2022_8 localisedFolderName will only be populated when there is actually a localisation token. 
					// However under certain circumstances this token might no longer be valid in the project
					string folderName = null;
					// When the token is unusable, the raw folder name is used with '/' replaced by
					// '_', so a folder named Sprites/UI becomes Sprites_UI.
					if (!String.IsNullOrEmpty(folderModel.localisedFolderName) && Language.HasString(folderModel.localisedFolderName))
					{
						folderName = Language.GetString(folderModel.localisedFolderName);
					}
                    else
					    folderName = folderModel.folderName.Replace('/', '_');

                    child.name = folderName;

                    // Children are placed under the new folder depth first, so the order numbers
                    // follow the tree.
                    foreach (var childId in folderModel.children)
                    {
                        ParentResource(childId, child, _project, _withTag);
                    }
                }

                //when parenting a room node, we need to set the parent to be the result of the child's folder (room room rather than room folder)
                if (roomModel != null)
                {
                    // The room's hidden '<room id>-room' folder is placed under the room's own
                    // parent and given the room's name.
                    GMFolder_Controller nested_room_folder = ResourceManager.RetrieveResourceByName(roomModel.id.ToString() + "-room") as GMFolder_Controller;
                    if (nested_room_folder != null)
                    {
                        var room_res = ParentResource(nested_room_folder.id, _parent, _project, _withTag);
                        room_res.name = roomModel.name;
                    }
                }
            }
            else
            {
                // A resource that does not resolve is reported to the debugger unless it is one of
                // the pseudo-folder types; either way, null is returned.
                if(folderModel != null)
                {
                    if (folderModel.filterType == "GMNineSlice" || folderModel.filterType == "GMAudioEmitter" ||
                        folderModel.filterType == "GMParticleSystem" || folderModel.filterType == "GMAnimCurve" ||
                        folderModel.filterType == "GMIncludedFile")
                    {
                        return null;
                    }
                }

                NorraVio.BreakDebugger("Cannot find " + model.modelName);
            }

            return child;
        }

        //--------------------------------------------------------------------------------
        static private ResourceBase CheckAndFindReference(Guid _id, GMProject _project, bool _addToProject = true)
        {
            // Resolves an old id to its new resource, converting it on first use. An empty id
            // gives null, and an entry still on InProgress is returned as is, which handles
            // references back to a resource being built. Next come ResourceLinks and, for texture
            // and audio groups, an existing project group with the same name. ConvertResource is
            // called only after all of these fail.
            if (Guid.Empty == _id)
            {
                return null;
            }

            // The stack is copied to a list from its top down, so the most recently pushed entry
            // with this id is found first.
            var inprogress = InProgress.ToList().Find(x => (x.guid == _id));

            if(inprogress != null)
            {
                return inprogress.res;
            }

            //Check if any ID is actually an existing resource (Script, WaveFile etc)
            ResourceBase existingRes = null;
            // A link stored with a null resource is treated as absent.
            if ( ResourceLinks.TryGetValue(_id, out existingRes) && (null != existingRes) )
            {
                return existingRes;
            }


            var model = IDE.ms_ModelManager.FindObject<ModelBase>(_id);

            //Explicit checks for group models that may already exist on the project by name
            if (model is MVCFormat.GMBaseGroup_Model)
            {
                // Groups are matched by name, so a group the project already holds is returned
                // instead of being converted a second time.
                var group = model as MVCFormat.GMBaseGroup_Model;
            
                if (model is MVCFormat.GMTextureGroup_Model)
                {
                    existingRes = _project.TextureGroups.Find(x => (x.name == group.groupName));
                }
                else if (model is MVCFormat.GMAudioGroup_Model)
                {
                    existingRes = _project.AudioGroups.Find(x => (x.name == group.groupName));
                }
            }

            if (existingRes != null)
            {
                return existingRes;
            }


            var res = ConvertResource(_id, _project);

            if (res == null)
            {
                // When conversion gives null for a group model, the project's first texture or
                // audio group is returned instead, or null if the project has none.
                if (model is MVCFormat.GMBaseGroup_Model)
                {
                    if (model is MVCFormat.GMTextureGroup_Model)
                    {
                        return _project.TextureGroups.FirstOrDefault();
                    }
                    else if (model is MVCFormat.GMAudioGroup_Model)
                    {
                        return _project.AudioGroups.FirstOrDefault();
                    }
                }

                return null;
            }

            // Callers in ConvertResource pass false for parts owned by another resource. When the
            // flag is true, the resource is added and its per-configuration values are applied. If
            // the add fails, the failure is reported to the debugger and the resource is still
            // linked.
            if (_addToProject)
            {
                if (ProjectManager.AddResourceToProject(_project, res, null, false) == false)
                {
                    NorraVio.BreakDebugger("Already have this resource on the project?");
                }
                else
                {
                    SetupResourceConfigs(res, _id, GetPropertyRemaps(res.GetType()));
                }
            }
            
            // Linking also pops the InProgress entry that ConvertResource pushed.
            AddLink(res, _id);

            return res;
        }

        //--------------------------------------------------------------------------------
        static private GMBaseTrack FillBaseTrack(GMBaseTrack _track, GMBaseTrack_Model _model, GMProject _project)
        {
            // Copies the fields every track type shares and converts child tracks and events
            // without adding them to the project, registering each with the track in ParentLinks.
            // The child lists are replaced only when the model has them. The modifiers are always
            // reset to an empty dictionary.
            _track.name            = _model.name;
            _track.builtinName     = (eBuiltinTrack)_model.builtinName;
            _track.traits          = (eTrackTraits)_model.traits;
            _track.interpolation   = (eInterpolationMode)_model.interpolation;

            if (_model.tracks != null)
            {
                _track.tracks      = new ResourceList<GMBaseTrack>();

                foreach (var trackModel in _model.tracks)
                {
                    var childTrack = CheckAndFindReference(trackModel.id, _project, false) as GMBaseTrack;
                    ParentLinks.Add(childTrack, _track);
                    _track.tracks.Add(childTrack);
                }
            }

            if (_model.events != null)
            {
                _track.events      = new ResourceList<GMEvent>();

                foreach (var _evnt in _model.events)
                {
                    var evnt = CheckAndFindReference(_evnt.id, _project, false) as GMEvent;
                    ParentLinks.Add(evnt, _track);
                    _track.events.Add(evnt);
                }
            }

            _track.modifiers       = new ResourceDictionary<Type, IModifier>();

            return _track;
        }

        //--------------------------------------------------------------------------------
        static private void CreateConfigs(GMProject _project, GMProject_Model _oldProject)
        {
            //Input format is 'configname;configparent;configparent'
            foreach ( string data in _oldProject.configs)
            {
                // Each entry is split on ';' with empty parts dropped, and entries with fewer than
                // two parts are skipped. The last part is the configuration to create and the part
                // before it is its direct parent. Earlier parts are its ancestors, with the first
                // one treated as Default.
                string[] str = data.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                //Some input was empty
                if (2 > str.Length)
                {
                    continue;
                }

                //the last one we wish to create
                string desiredConfig = str[str.Length - 1];

                //iterator for how "nested" we want to create things
                string currentparent = str[str.Length - 2];

                // A parent equal to the first configuration entry is looked up and used under the
                // name Default instead.
                if(currentparent == _oldProject.configs[0])
                {
                    currentparent = "Default";
                }

                // Until the parent exists, searches backwards from the grandparent for the nearest
                // ancestor the project already has, counting index 0 as Default. It then creates
                // each missing ancestor down to the parent. With parts Default;A;B;C and only
                // Default present, it creates A under Default and B under A, and C is then created
                // under B.
                while (false == _project.HasConfig(currentparent))
                {
                    for (int i = str.Length - 3; i >= 0; --i )
                    {
                        string lconfigname = str[i];

                        if (0 == i)
                        {
                            lconfigname = "Default";
                        }

                        if (_project.HasConfig(lconfigname) == false)
                        {
                            continue;
                        }

                        while (lconfigname != currentparent)
                        {
                            string lparentname = lconfigname;
                            lconfigname = str[++i];

                            _project.CreateConfig(lconfigname, lparentname);
                        }

                        currentparent = lconfigname;
                        break;
                    }
                }

                _project.CreateConfig(desiredConfig, currentparent);
            }
        }

        //--------------------------------------------------------------------------------
        static private void SetupResourceConfigs(ResourceBase _res, Guid _id, Dictionary<string,string> _remaps)
        {
            // Copies per-configuration overrides from the old model onto the new resource by
            // reflection. For each configuration in the model's deltas other than 'inherited', the
            // project is switched to that configuration. Every delta whose property name, after
            // remapping, exists on the resource type is then set; unknown names are skipped. A
            // model that cannot be found leaves the resource unchanged.
            ModelBase model = IDE.ms_ModelManager.FindObject<ModelBase>(_id);

            if (model == null)
                return;

            foreach (var kvp in model.ConfigDeltas)
            {
                if ("inherited" == kvp.Key)
                {
                    continue;
                }

                mProject.SetConfig(kvp.Key);

                foreach (var kvp2 in kvp.Value.AsDictionary())
                {
                    string propertyName = kvp2.Key;
                    // Remapping covers renamed properties; for example, a GMSound delta for
                    // audioGroupGuid is written to audioGroupId.
                    if (_remaps?.ContainsKey(kvp2.Key) == true)
                    {
                        propertyName = _remaps[kvp2.Key];
                    }

                    PropertyInfo information = _res.GetType().GetProperty(propertyName);

                    if (null != information)
                    {
                        // BuildVersion values are stored as strings and Colour values as their
                        // numeric Value. Guid values are references: they are resolved to the new
                        // resource, which is converted and added to the project if needed. A
                        // sound's audio group id thereby becomes the GMAudioGroup itself.
                        if (kvp2.Value is BuildVersion)
                        {
                            information.SetValue(_res, kvp2.Value.ToString());
                        }
                        else if (kvp2.Value is System.Guid)
                        {
                            information.SetValue(_res, CheckAndFindReference((System.Guid)kvp2.Value, mProject,  true));
                        }
                        else if(kvp2.Value is Colour)
                        {
                            information.SetValue(_res, (kvp2.Value as Colour).Value);
                        }
                        else
                        {
                            information.SetValue(_res, kvp2.Value);
                        }
                    }
                }
            }

            //don't leave it in the custom config, this breaks default behaviour else where in 
            //the conversion process as its saved with the custom config on save.
            mProject.SetConfig("Default");
        }

        //--------------------------------------------------------------------------------
        static private List<GMImageLayer> GetFlatLayerListModel(GMSprite _res)
        {
            // Returns the sprite's image layers with folder layers expanded, keeping leaf layers
            // in tree order and leaving out the folder layers themselves. For layers [A, folder{B,
            // folder{C}}] it returns [A, B, C]. A sprite with no layers gives an empty list.
            GMSprite sprite = _res;

            List<GMImageLayer> flatListOfLayers = new List<GMImageLayer>();

            if (sprite.layers == null || !sprite.layers.Any())
            {
                return flatListOfLayers;
            }

            foreach (var layer in sprite.layers)
            {
                var folderLayer = layer as GMImageFolderLayer;

                if (folderLayer != null)
                {
                    var childLayers = GetLayersRecursive(folderLayer);

                    if (childLayers != null)
                    {
                        flatListOfLayers.AddRange(childLayers);
                    }
                }
                else
                {
                    flatListOfLayers.Add(layer);
                }
            }

            return flatListOfLayers;
        }

        //--------------------------------------------------------------------------------
        static private List<GMImageLayer> GetLayersRecursive(GMImageFolderLayer _res)
        {
            // Recursive helper for GetFlatLayerListModel. An empty or missing layer list returns
            // null, which callers skip, so empty folders contribute nothing.
            GMImageFolderLayer folder = _res;

            if (folder.layers == null || !folder.layers.Any())
            {
                return null;
            }

            //gather layers here
            List<GMImageLayer> layers = new List<GMImageLayer>();

            foreach (var layer in folder.layers)
            {
                var imageFolderLayer = layer as GMImageFolderLayer;

                if (imageFolderLayer != null)
                {
                    var childLayers = GetLayersRecursive(imageFolderLayer);

                    if (childLayers != null)
                    {
                        foreach (var childLayer in childLayers)
                        {
                            layers.Add(childLayer);
                        }
                    }
                }
                else
                {
                    layers.Add(layer);
                }
            }

            return layers;
        }

        //--------------------------------------------------------------------------------
        static private void UpdateSpriteOrigin(GMSprite _res)
        {
            // Sets the sprite's origin preset from its sequence origin, comparing it with the
            // corners, edge midpoints and centre computed with integer halves. A 33 by 20 sprite
            // has halves 16 and 10, so an origin of (16, 10) gives MiddleCentre while (17, 10)
            // gives Custom. Sprites without a sequence are left as they are.
            GMSprite sprite = _res as GMSprite;

            //old sprites had no sequences, so things are actually fine
            if (sprite.sequence == null)
            {
                return;
            }

            int xorigin = sprite.sequence.xorigin;
            int yorigin = sprite.sequence.yorigin;

            int width = sprite.width;
            int height = sprite.height;

            int halfWidth = sprite.width / 2;
            int halfHeight = sprite.height / 2;

            eOrigin origin;

            if (xorigin == 0 && yorigin == 0)
            {
                origin = eOrigin.TopLeft;
            }
            else if (xorigin == halfWidth && yorigin == 0)
            {
                origin = eOrigin.TopCentre;
            }
            else if (xorigin == width && yorigin == 0)
            {
                origin = eOrigin.TopRight;
            }

            else if (xorigin == 0 && yorigin == halfHeight)
            {
                origin = eOrigin.MiddleLeft;
            }
            else if (xorigin == halfWidth && yorigin == halfHeight)
            {
                origin = eOrigin.MiddleCentre;
            }
            else if (xorigin == width && yorigin == halfHeight)
            {
                origin = eOrigin.MiddleRight;
            }

            else if (xorigin == 0 && yorigin == height)
            {
                origin = eOrigin.BottomLeft;
            }
            else if (xorigin == halfWidth && yorigin == height)
            {
                origin = eOrigin.BottomCentre;
            }
            else if (xorigin == width && yorigin == height)
            {
                origin = eOrigin.BottomRight;
            }

            else
            {
                origin = eOrigin.Custom;
            }

            // The origin is assigned only when it differs from the current value.
            if (sprite.origin != origin)
            {
                sprite.origin = origin;
            }
        }

    }
}
