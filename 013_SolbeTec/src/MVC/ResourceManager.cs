/*
 * Keeps the open projects and their resources in one static registry. Projects sit in a queue. The
 * head is the project being edited, and each later entry is treated as an inherited project with
 * its own "inherited…" config name. Registering a resource fills lookup tables by id, type and
 * name, while room items, audio groups and texture groups are indexed by name for uniqueness
 * checks and the name list. ConfigTree events are mirrored into every loaded resource and into the
 * per-config delta files on disk. The same registry creates new resources with default settings
 * and runs batch imports from an external directory: read JSON, copy files, pull in dependants,
 * register, then patch GUID references. It also builds the on-disk path of every resource file,
 * choosing a config-specific delta path for inherited resources. Initialise must run before any
 * project is queued, and AddResource needs a queued project.
 */
using SolbeTec.DnD;
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Core.CoreOS;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.MVCFormat;
using FileError = global::Core.CoreOS.FileAPI.FileError;

namespace SolbeTec.MVC
{
    /// <summary>
    /// Singleton typed resources manager
    /// </summary>
    public static class ResourceManager
    {
        #region Constants

        /// <summary>
        /// Joins two names in a single string. configDeltaFiles entries use "config;filename", and
        /// entries of ProjectModel.configs use "default;child;grandchild" chains, root first.
        /// </summary>
        internal const char ConfigSeparatorChar = ';';

        /// <summary>
        /// Appended to a shader's name to form its vertex and fragment source files, for example
        /// "sh_a" gives "sh_a.vsh" and "sh_a.fsh". GetDocumentPath also matches file extensions
        /// against these.
        /// </summary>
        public const string kVertexShaderExtension = ".vsh";
        public const string kFragmentShaderExtension = ".fsh";

        /// <summary>
        /// Name of the root view folder that new projects create, and the view into which imported
        /// and newly created resources are placed.
        /// </summary>
        public const string DefaultViewName = "Default";
        /// <summary>
        /// Filter types that mark a folder as a view root. AddView creates roots with "user", the
        /// default view is then switched to "root", and every view lookup accepts both.
        /// </summary>
        public const string RootViewFilterType = "root";
        public const string UserViewFilterType = "user";

        /// <summary>
        /// ImportResourceBatch resets this to false at the start of each batch, and
        /// ImportUpdateRoomLayers checks it before importing sprite, tileset and path dependants of
        /// room layers.
        /// </summary>
        static private bool m_bImportDependantResources; // global flag, easier than passing a variable up many levels into older parts of the code

        /// <summary>
        /// Maps an id read from imported data to the fresh id given to a room layer, instance or
        /// graphic asset. It is created per batch, read by PatchResourceGuid and dropped when the
        /// batch ends. While it is null no remaps are recorded.
        /// </summary>
        static private Dictionary<Guid, Guid> m_guidRemap;

        /// <summary>
        /// The caller's list for the running batch. Its entries receive ResourceModel as files are
        /// read, and EndImportResourceBatch walks it in order before releasing it.
        /// </summary>
        static private System.Collections.Generic.List<ResourceImportInfo> m_importList;
        /// <summary>
        /// Models imported in the current batch, whether from the list or as dependants. Entries
        /// are removed again if registration fails, and the remaining ones are reference-patched
        /// and finalised.
        /// </summary>
        static private System.Collections.Generic.List<GMResource_Model>   m_importedResources;
        /// <summary>
        /// Maps an imported model to an existing controller that should be overwritten with it
        /// instead of registering a second resource. Created empty at the start of each batch.
        /// </summary>
        static private Dictionary<GMResource_Model, GMResource_Controller> m_reloadResources;
        /// <summary>
        /// Total entries in the running batch. It is the denominator of the progress fraction and
        /// the base of the imported count.
        /// </summary>
        static private int m_importCount;
        /// <summary>
        /// Entries whose file could not be read or deserialised. It is subtracted from
        /// m_importCount when reporting results.
        /// </summary>
        static private int m_failCount;

        /// <summary>
        /// Progress and result callbacks stored for the running batch. Both may be null, and both
        /// are cleared at the end of the batch.
        /// </summary>
        static private ImportProgressDelegate  m_importProgressCallback;
        static private ImportResultDelegate    m_importResultCallback;

        /// <summary>
        /// One entry of a batch import. It records where to read the resource's JSON, which model
        /// type to deserialise into, and which folder of the default view should receive it.
        /// </summary>
        public class ResourceImportInfo
        {
            /// <summary>
            /// Path of the resource's JSON file relative to the external project directory passed
            /// to ImportResourceBatch.
            /// </summary>
            public string ResourcePath;
            /// <summary>
            /// Model type name without the "_Model" suffix, for example "GMSprite", resolved to
            /// "&lt;model namespace&gt;.GMSprite_Model" through reflection.
            /// </summary>
            public string ResType;
            /// <summary>
            /// Folder path under the default view, separated by either slash. Missing folders along
            /// it are created when the batch ends.
            /// </summary>
            public string ViewPath;
            /// <summary>
            /// Set only after the resource has been deserialised and passed ImportResourceModel.
            /// Entries left null are skipped by EndImportResourceBatch.
            /// </summary>
            public GMResource_Model ResourceModel;

            /// <summary>
            /// ResourceModel starts null, so an entry whose import fails or is skipped stays out of
            /// registration.
            /// </summary>
            public ResourceImportInfo(string _resPath, string _resType, string _viewPath)
            {
                this.ResourcePath = _resPath;
                this.ResType      = _resType;
                this.ViewPath     = _viewPath;
                this.ResourceModel = null;
            }
        }
        #endregion // Constants

        #region Project Configurations

        /// <summary>
        /// Raised with the list from ConfigTree.GetAvailableConfigs after the project's config list
        /// has been rebuilt. SetupConfigs also raises it when it added nothing.
        /// </summary>
        public static WeakEvent<System.Action<List<string>>> OnConfigsChanged = new WeakEvent<System.Action<List<string>>>();

        /// <summary>
        /// Raised with no arguments once PushInheritedConfigs has pushed the inherited config names
        /// onto every loaded inherited resource.
        /// </summary>
        internal static WeakEvent<InheritedConfigPushedCallback> OnInheritedConfigPushed = new WeakEvent<InheritedConfigPushedCallback>();

        /// <summary>
        /// Groups a resource's configDeltaFiles by config name. For example, ["debug;a.gml",
        /// "debug;b.gml", "release;a.gml"] gives debug → [a.gml, b.gml] and release → [a.gml].
        /// Every entry must contain the separator, otherwise reading index 1 throws.
        /// </summary>
        static private Dictionary<string, List<string>> GetConfigFilesDictionary(GMResourceInfo_Model _resourceInfo)
        {
            Dictionary<string, List<string>> configFilesDictionary = new Dictionary<string, List<string>>();

            foreach (var configDeltaFile in _resourceInfo.configDeltaFiles)
            {
                // Only the first separator matters for the two parts read below. Any further ';'
                // splits the file name, and the text after it is dropped.
                string[] splitString = configDeltaFile.Split(ConfigSeparatorChar);

                List<string> configFiles;
                var configName = splitString[0];
                if (!configFilesDictionary.TryGetValue(configName, out configFiles))
                {
                    configFiles = new List<string>();
                    configFilesDictionary.Add(configName, configFiles);
                }

                var filename = splitString[1];
                configFiles.Add(filename);
            }

            return configFilesDictionary;
        }

        /// <summary>
        /// Null until Initialise runs. The head (Peek) is the project being edited, and later
        /// entries are inherited projects in the order they were queued. Many members read it
        /// without a null check, so Initialise must come first.
        /// </summary>
        static private Queue<GMProject_Model> ProjectQueue = null;
        /// <summary>
        /// Rebuilt by PushInheritedConfigs with one name per inherited project, in queue order.
        /// GetAllAvailableConfigs appends these to the locally defined configs.
        /// </summary>
        internal static List<string> InheritedConfigs = new List<string>();

        /// <summary>
        /// Directory of each queued project, keyed by model. QueueProject fills both maps and
        /// CloseProject clears them. GetProjectPath(Guid) and the path builders read the directory
        /// map to root file paths.
        /// </summary>
        static private Dictionary<GMProject_Model, string> ProjectPaths = new Dictionary<GMProject_Model, string>();
        /// <summary>
        /// Full project file path of each queued project, returned by GetFullProjectPath.
        /// </summary>
        static private Dictionary<GMProject_Model, string> ProjectFullPaths = new Dictionary<GMProject_Model, string>();

        /// <summary>
        /// Builds the config tree from stored chains such as "default;debug;debug_mobile". Each
        /// element after the first is added as a child of the element before it, and only once per
        /// call. For example, ["default;debug", "default;debug;debug_mobile"] adds debug under
        /// default, then debug_mobile under debug, and skips the repeated debug. The first element
        /// of a chain is never added. A null list does nothing.
        /// </summary>
        public static void SetupConfigs(List<string> _configList)
        {
            if (_configList == null)
                return;

            bool configListChanged = false;
            List<string> createdConfigs = new List<string>();

            for (int i = 0; i < _configList.Count; i++)
            {
                // Each chain is ordered root first, so index j−1 is always the parent of index j.
                string[] inheritedConfigs = _configList[i].Split(ConfigSeparatorChar);

                // We need to ensure that each config is the child of the one before (we can't assume repeated config entries)
                for (int j = 1; j < inheritedConfigs.Length; j++)
                {
                    // createdConfigs guards against adding the same config twice when it appears
                    // in several chains, as every chain repeats its ancestors.
                    if (!createdConfigs.Contains(inheritedConfigs[j]))
                    {
                        createdConfigs.Add(inheritedConfigs[j]);
                        eConfigTreeResult result = ConfigTree.AddConfigInternal(inheritedConfigs[j], inheritedConfigs[j-1], true);
                        if (result == eConfigTreeResult.ConfigNameInvalid)
                        {
                            StudioConsole.WriteLine("*************************");
                            StudioConsole.WriteLine("WARNING: Config '" + inheritedConfigs[j] + "' name is no longer valid. Please rename...");
                            StudioConsole.WriteLine("*************************");
                        }
                        else if (result == eConfigTreeResult.ConfigDoesNotExist)
                        {
                            // When the named parent is missing, the config is added again with
                            // "default" as its parent, so it still takes part in the tree.
                            StudioConsole.WriteLine("WARNING: Parent config '" + inheritedConfigs[j-1] + "' for '" + inheritedConfigs[j] + "' does not exist. Reparenting to default");
                            ConfigTree.AddConfigInternal(inheritedConfigs[j], "default", true);
                        }
                        configListChanged = true;
                    }
                }
            }

            // Raised only when this call added no configs.
            if (!configListChanged && OnConfigsChanged.HasListeners)
            {
                OnConfigsChanged.Throw(new object[]{ConfigTree.GetAvailableConfigs()});
            }
        }

        /// <summary>
        /// Handler for ConfigTree.OnConfigPushed. It pushes the config onto every loaded resource,
        /// of every queued project, whose model supports configs.
        /// </summary>
        static private void PushConfig(string _configName)
        {
            foreach (var project in ProjectQueue)
            {
                foreach (var resource in project.resources)
                {
                    // A resource info whose model has not been loaded has a null resource and is
                    // skipped.
                    ModelBase res = resource.Value.resource;
                    if (res != null)
                    {
                        if (res.SupportsConfigs())
                            res.PushConfig(_configName, true);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for ConfigTree.OnConfigPopped. It mirrors PushConfig by popping one config layer
        /// from every loaded resource that supports configs.
        /// </summary>
        static private void PopConfig(string _configName)
        {
            foreach (var project in ProjectQueue)
            {
                foreach (var resource in project.resources)
                {
                    ModelBase res = resource.Value.resource;
                    if (res != null)
                    {
                        if (res.SupportsConfigs())
                            res.PopConfig(true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the most specific config that has a delta file named _filename for the resource,
        /// or "default" if none has. For example, with the stack [debug, default] from the top and
        /// the entry "debug;x.gml", asking for x.gml returns "debug".
        /// </summary>
        static private string GetHighestFileConfig(Guid _resourceId, GMResourceInfo_Model _resInfo, string _configName, string _filename)
        {
            Stack<string> configStack;
            // Resources of the edited project use the plain config stack. Resources owned by
            // inherited projects use GetResourceConfigStack, which splices the inherited config
            // names into the stack.
            if (ResourceManager.ProjectModel.resources.ContainsKey(_resourceId))
            {
                configStack = ConfigTree.GetConfigStack(_configName);
            }
            else
            {
                configStack = GetResourceConfigStack(_resourceId, _configName);
            }

            // A Stack enumerates from its top, so the first match found is the most specific
            // config.
            foreach (var config in configStack)
            {
                foreach (var file in _resInfo.configDeltaFiles)
                {
                    string[] splitString = file.Split(ResourceManager.ConfigSeparatorChar);
                    if (splitString[0].Equals(config) && splitString[1].Equals(_filename))
                        return config;
                }
            }
            return "default";
        }

        /// <summary>
        /// Handler for ConfigTree.OnActiveConfigChanged, called with the new and the previous
        /// active config. For each code file of loaded notes, objects, scripts, rooms and
        /// timelines, it computes the path under both configs and hands each pair to
        /// UpdateDocumentPath.
        /// </summary>
        static private void UpdateDocumentConfigs(string _configName, string _lastConfigName)
        {
            Action<string,string> UpdateDocumentPath = delegate(string _newFilePath, string _prevFilePath)
            {
                if (!_newFilePath.Equals(_prevFilePath))
                {
                }
            };

            // Used for resource types with a single code file. The path function takes (id,
            // config, returnPotential) and is called once per config.
            Action<Guid,Func<Guid,string,bool,string>> ProcessResourceFile = delegate (Guid _id, Func<Guid,string,bool,string> _func)
            {
                string newFilePath  = _func.Invoke(_id, _configName, false);
                string prevFilePath = _func.Invoke(_id, _lastConfigName, false);
                UpdateDocumentPath(newFilePath, prevFilePath);
            };

            // Every queued project is visited, so inherited resources are covered as well as those
            // of the edited project.
            foreach (var project in ProjectQueue)
            {
                foreach (var resource in project.resources)
                {
                    var res = resource.Value.resource;
                    if (res != null)
                    {
                        switch (resource.Value.resourceType)
                        {
                            case "GMNotes":
                                {
                                    ProcessResourceFile(res.id, GetNotesPath);
                                    break;
                                }
                            case "GMObject":
                                {
                                    var objModel = res as GMObject_Model;
                                    foreach (var evnt in objModel.eventList)
                                    {
                                        string newFilePath = GetObjectCodePath(res.id, evnt.view, _configName, false);
                                        string prevFilePath = GetObjectCodePath(res.id, evnt.view, _lastConfigName, false);
                                        UpdateDocumentPath(newFilePath, prevFilePath);
                                    }

                                    break;
                                }
                            case "GMScript":
                                {
                                    ProcessResourceFile(res.id, GetScriptPath);
                                    break;
                                }
                            case "GMRoom":
                                {
                                    var roomModel = res as GMRoom_Model;
                                    // Rooms resolve their creation code per config through the
                                    // model itself, not through GetRoomCreationCodePath.
                                    string newFilePath = roomModel.CreationCode(_configName);
                                    string prevFilePath = roomModel.CreationCode(_lastConfigName);
                                    UpdateDocumentPath(newFilePath, prevFilePath);

                                    //room instances...
                                    foreach (var layer in roomModel.layers)
                                    {
                                        // Only instance layers with an instance list carry
                                        // per-instance creation code. Other layer types are
                                        // skipped.
                                        var instanceLayer = layer as GMRInstanceLayer_Model;
                                        if (instanceLayer != null && instanceLayer.instances != null)
                                        {
                                            foreach (var instance in instanceLayer.instances)
                                            {
                                                string newInstanceFilePath = instance.InstanceCreationCode(_configName);
                                                string prevInstanceFilePath = instance.InstanceCreationCode(_lastConfigName);
                                                UpdateDocumentPath(newInstanceFilePath, prevInstanceFilePath);
                                            }
                                        }
                                    }
                                    break;
                                }
                            case "GMTimeline":
                                {
                                    var timelineModel = res as GMTimeline_Model;
                                    foreach (var mmnt in timelineModel.momentList)
                                    {
                                        // Timeline moment files are keyed by step number, so a
                                        // moment's path depends on its step and not on its event
                                        // id.
                                        string newFilePath = GetTimelineCodePath(res.id, mmnt.evnt.enumb, _configName, false);
                                        string prevFilePath = GetTimelineCodePath(res.id, mmnt.evnt.enumb, _lastConfigName, false);
                                        UpdateDocumentPath(newFilePath, prevFilePath);
                                    }
                                    break;
                                }

                            // note: Animation Curves and Sequences aren't handled because they don't have a config system so no need for document updates

                            default:
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds ProjectModel.configs in the chain format that SetupConfigs reads, then raises
        /// OnConfigsChanged. For example, for "debug" under "default" the stack holds debug on top,
        /// and reversing it gives "default;debug".
        /// </summary>
        static private void UpdateProjectConfigs()
        {
            Log.WriteLine(eLog.Developer, "ResourceManager: UpdateProjectConfigs()");

            List<string> configs = new List<string>();
            // One chain is written per available config, so each config's full ancestry is stored,
            // even though ancestors repeat across chains.
            foreach (var config in ConfigTree.GetAvailableConfigs())
            {
                string configString = string.Empty;
                Stack<string> configStack = ConfigTree.GetConfigStack(config);
                // LINQ Reverse on a Stack yields the bottom first, so each chain is written root
                // first.
                foreach (var parent in configStack.Reverse())
                {
                    if (string.IsNullOrEmpty(configString))
                        configString = parent;
                    else
                        configString = configString + ConfigSeparatorChar + parent;
                }
                configs.Add(configString);
            }

            // Assigned as a new list so the project model receives the change through its
            // property.
            ResourceManager.ProjectModel.configs = configs;
            if (OnConfigsChanged.HasListeners)
            {
                OnConfigsChanged.Throw(new object[]{ConfigTree.GetAvailableConfigs()});
            }
        }

        /// <summary>
        /// Handler for ConfigTree.OnConfigAdded. The new name and parent are not used, because the
        /// whole list is rebuilt.
        /// </summary>
        static private void ConfigAdded(string _c, string _parent)
        {
            UpdateProjectConfigs();
        }

        /// <summary>
        /// Handler for ConfigTree.OnConfigRemoved. It removes the config's in-memory deltas from
        /// every loaded resource, then its configDeltas entry and delta directory for every
        /// resource of the edited project and every altered inherited resource, and finally
        /// rebuilds the config list.
        /// </summary>
        internal static void DeleteConfig(string _configName)
        {
            Log.WriteLine(eLog.Developer, "ResourceManager: DeleteConfig '" + _configName + "'");

            // destroy immediate deltas in project
            foreach (var project in ProjectQueue)
            {
                foreach (var resource in project.resources)
                {
                    ModelBase res = resource.Value.resource;
                    if (res != null)
                    {
                        res.DeleteConfig(_configName);
                    }
                }
            }

            // destroy config file entries for deltas...
            foreach (var resource in ResourceManager.ProjectModel.resources)
            {
                GMResourceInfo_Model resInfo = resource.Value;
                // Contains followed by Remove removes a single occurrence of the name.
                if (resInfo.configDeltas.Contains(_configName))
                {
                    resInfo.configDeltas.Remove(_configName);
                }

                // Runs for every resource. It does nothing when the resource has no delta files
                // for this config.
                DeleteConfigFiles(resInfo, _configName);
            }

            // Altered copies of inherited resources keep their own delta lists, so they are
            // cleaned in the same way.
            foreach (var resource in ResourceManager.ProjectModel.parentProject.alteredResources)
            {
                GMResourceInfo_Model resInfo = resource.Value;
                if (resInfo.configDeltas.Contains(_configName))
                {
                    resInfo.configDeltas.Remove(_configName);
                }

                DeleteConfigFiles(resInfo, _configName);
            }

            UpdateProjectConfigs();
        }

        /// <summary>
        /// Deletes the resource's delta directory for one config, "&lt;ProjectDir&gt;/&lt;resource
        /// dir&gt;/&lt;config&gt;/", and prunes the matching "config;file" entries. Nothing happens
        /// when the resource has no delta files for that config.
        /// </summary>
        static private void DeleteConfigFiles(GMResourceInfo_Model _resInfo, string _configName)
        {
            List<string> configFiles;
            var filesDict = GetConfigFilesDictionary(_resInfo);
            if (filesDict.TryGetValue(_configName, out configFiles))
            {
                // An empty file name makes GetConfigFilePath return the config's directory instead
                // of a file.
                string configPath = GetConfigFilePath(_resInfo, DefaultMacros.ProjectDir, "", _configName);

                var action = new SolbeTec.FileAPI.SourceControlAction("ConfigDeleted:DeleteDirectory");
                // The entries are pruned in the completion callback, so they remain in
                // configDeltaFiles until the source control action completes. The list is written
                // back through the property afterwards.
                action.OnCompleted.DoEveryTime(delegate{
                    List<string> configDeltaList = _resInfo.configDeltaFiles;
                    foreach (var file in configFiles)
                    {
                        configDeltaList.Remove(_configName + ConfigSeparatorChar + file);                    
                    }
                    _resInfo.configDeltaFiles = configDeltaList;
                });

                // The directory delete is queued on the action and run when the action ends.
                action.DeleteDirectory(configPath);
                action.End(false);
            }
        }

        /// <summary>
        /// Handler for ConfigTree.OnConfigRenamed. It renames the config inside each loaded
        /// resource's in-memory deltas, then rebuilds the stored config list.
        /// </summary>
        internal static void RenameConfig(string _sourceName, string _destName)
        {
            Log.WriteLine(eLog.Developer, "ResourceManager: RenameConfig '" + _sourceName + "' => '" + _destName + "'");

            // rename immediate deltas in project
            foreach (var project in ProjectQueue)
            {
                foreach (var resource in project.resources)
                {
                    ModelBase res = resource.Value.resource;
                    if (res != null)
                    {
                        res.RenameConfig(_sourceName, _destName);
                    }
                }
            }

            // note: we don't have to rename files as the files are named in a folder
            //       structure derived from the config, which we will have done...

            UpdateProjectConfigs();
        }

        /// <summary>
        /// Handler for ConfigTree.OnConfigOrderChanged. Only the stored chains depend on order, so
        /// they are rebuilt.
        /// </summary>
        static void ConfigOrderChanged(List<string> _configs)
        {
            UpdateProjectConfigs();
        }

        /// <summary>
        /// Handler for ConfigTree.OnConfigReparented. _destConfig absorbs the deltas of _oldParent:
        /// in memory through MergeConfigs on every loaded resource, and on disk by copying delta
        /// files for the edited project's resources and the altered inherited ones.
        /// </summary>
        static void ConfigReparented(string _destConfig, string _newParent, string _oldParent)
        {
            Log.WriteLine(eLog.Developer, "ResourceManager: MergeConfig '" + _destConfig + "' absorbing '" + _oldParent + "' delta changes");

            // apply immediate changes to project
            foreach (var project in ProjectQueue)
            {
                foreach (var resource in project.resources)
                {
                    ModelBase res = resource.Value.resource;
                    if (res != null)
                    {
                        // Argument order matters: the first config receives the changes from the
                        // second.
                        res.MergeConfigs(_destConfig, _oldParent);
                    }
                }
            }

            // move deltas in config files
            foreach (var resource in ResourceManager.ProjectModel.resources)
            {
                GMResourceInfo_Model resInfo = resource.Value;
                // Only files missing from the destination config are copied, so its own overrides
                // win.
                TransferConfigFiles(resInfo, _destConfig, _oldParent);
            }

            foreach (var resource in ResourceManager.ProjectModel.parentProject.alteredResources)
            {
                GMResourceInfo_Model resInfo = resource.Value;
                // Altered inherited resources keep separate delta lists, so they are transferred
                // in the same way.
                TransferConfigFiles(resInfo, _destConfig, _oldParent);
            }

            UpdateProjectConfigs();
        }

        /// <summary>
        /// Copies each delta file of _sourceConfig that _destConfig lacks and records "dest;file"
        /// once the copy completes. For example, source [a, b] and dest [b] copies only a. Source
        /// files and source entries are left in place.
        /// </summary>
        static private void TransferConfigFiles(GMResourceInfo_Model _resInfo, string _destConfig, string _sourceConfig)
        {
            List<string> destFiles;
            Dictionary<string, List<string>> filesDict = GetConfigFilesDictionary(_resInfo);

            List<string> sourceFiles;
            // Nothing happens when the source config has no delta files for this resource.
            if (filesDict.TryGetValue(_sourceConfig, out sourceFiles))
            {
                // A destination with no files yet starts from an empty list, so every source file
                // counts as missing.
                if (!filesDict.TryGetValue(_destConfig, out destFiles))
                    destFiles = new List<string>();

                // Each file is compared against the destination's existing list, so an override
                // already present in the destination is never overwritten.
                foreach (string file in sourceFiles.Where(f => !destFiles.Contains(f)))
                {
                    string sourcePath = GetConfigFilePath(_resInfo, DefaultMacros.ProjectDir, file, _sourceConfig);
                    string destPath = GetConfigFilePath(_resInfo, DefaultMacros.ProjectDir, file, _destConfig);
                    
                    var action = new SolbeTec.FileAPI.SourceControlAction("ConfigReparented:MoveFile");
                    // The entry is added in the completion callback, so configDeltaFiles only
                    // gains the destination entry after the copy action completes.
                    action.OnCompleted.DoEveryTime(delegate{
                        List<string> configDeltaList = _resInfo.configDeltaFiles;
                        configDeltaList.Add(_destConfig + ConfigSeparatorChar + file);
                        _resInfo.configDeltaFiles = configDeltaList;
                    });

                    action.CopyFile(sourcePath, destPath);
                    action.End(false);
                }
            }
        }
        #endregion // Project Configurations

        #region Project Inheritance Functionality

        /// <summary>
        /// Rebuilds InheritedConfigs and pushes inherited config names onto the resources of
        /// inherited projects. Does nothing when no project is queued.
        /// </summary>
        internal static void PushInheritedConfigs()
        {
            if (ProjectModel == null)
                return;

            // Index 0 of the list is the edited project, so both loops start at 1.
            List<GMProject_Model> projectModelList = ProjectQueue.ToList();

            // Iterate over all inherited configs
            InheritedConfigs.Clear();

            // One inherited name per inherited project, in queue order.
            for (int c = 1; c < projectModelList.Count; c++)
            {
                InheritedConfigs.Add(GetProjectInheritedConfigName(projectModelList[c]));
            }

            // Iterate over all resources, pushing all project's configs onto it
            List<string> inheritedConfigs = new List<string>();
            // For the queue [edited, A, B], A's resources receive A's name and B's resources
            // receive B's name then A's. The name of a nearer project therefore ends up on top of
            // a deeper project's stack.
            for (int p = 1; p < projectModelList.Count; p++)
            {
                // Inserting at the front keeps the names of deeper projects pushed first, so they
                // sit lower in each resource's config stack.
                inheritedConfigs.Insert(0, GetProjectInheritedConfigName(projectModelList[p]));
                for (int i = 0; i < projectModelList[p].resources.Count; i++)
                {
                    GMResourceInfo_Model resInfo = projectModelList[p].resources.ElementAt(i).Value;
                    // Resources whose model is not loaded cannot take configs. They are only
                    // logged, together with whether they are hidden in the edited project.
                    if (resInfo.resource != null)
                    {
                        // Pushed with the same flag that PushConfig uses for config-tree pushes.
                        foreach (var config in inheritedConfigs)
                        {
                            resInfo.resource.PushConfig(config, true);
                        }
                    }
                    else
                    {
                        Guid id = projectModelList[p].resources.ElementAt(i).Key;
                        Log.WriteLine(eLog.Developer, "Failed to push inherited configs for resource '" + id.ToString() + "', resource hidden='" + ProjectModel.parentProject.hiddenResources.Contains(id).ToString() + "'");
                    }
                }
            }

            // Raised after every inherited project has been processed.
            if (OnInheritedConfigPushed.HasListeners)
            {
                OnInheritedConfigPushed.Throw();
            }
        }

        /// <summary>
        /// Local configs followed by inherited config names, the full set a config picker can
        /// offer.
        /// </summary>
        internal static List<string> GetAllAvailableConfigs()
        {
            var result = ConfigTree.GetAvailableConfigs();
            result.AddRange(InheritedConfigs);
            return result;
        }

        /// <summary>
        /// Maps a project controller to its queue entry and delegates to the model overload. Throws
        /// ArgumentException when the controller belongs to no queued project.
        /// </summary>
        internal static string GetProjectInheritedConfigName(GMProject_Controller _project)
        {
            foreach (GMProject_Model project in ProjectQueue)
            {
                if (project.controller == _project)
                    return GetProjectInheritedConfigName(project);
            }
            
            throw new ArgumentException("Project controller does not match any known loaded project");
        }

        /// <summary>
        /// Names an inherited project's config. The last queue entry is "inherited", and any other
        /// entry is "inherited_" followed by the parentProject id of the entry before it. The
        /// edited project has no such name and throws. A project not in the queue yields null.
        /// </summary>
        static private string GetProjectInheritedConfigName(GMProject_Model _project)
        {
            List<GMProject_Model> projectModelList = ProjectQueue.ToList();
            // Index 0 is the edited project, which nothing inherits through.
            if (projectModelList[0] == _project)
                throw new ArgumentException("It is meaningless to call GetProjectInheritedConfigName() for a project not being inherited from");

            for (int i = 1; i < projectModelList.Count; i++)
            {
                if (_project == projectModelList[i])
                {
                    // For a queue of three, index 2 gets "inherited" and index 1 gets "inherited_"
                    // plus the edited project's parentProject id.
                    if (i == projectModelList.Count - 1)
                        return "inherited";
                    else
                        return "inherited_" + projectModelList[i-1].parentProject.id.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up the queue entry for an inherited config name. "inherited" maps to the entry at
        /// Count − 2. Any other name has the 10 characters of "inherited_" stripped, and the rest
        /// is matched against each project's parentProject id. Returns null when nothing matches.
        /// </summary>
        static private GMProject_Model ProjectFromInheritedConfigName(string _configName)
        {
            // ElementAt on a Queue counts from the head, so Count − 2 is the second-to-last entry.
            if (_configName.Equals("inherited"))
                return ProjectQueue.ElementAt(ProjectQueue.Count - 2);

            // Remove(0, 10) assumes the name starts with "inherited_". Shorter names throw.
            string projectId = _configName.Remove(0, "inherited".Length + 1);
            foreach(GMProject_Model project in ProjectQueue)
            {
                if (project.parentProject.id.ToString().Equals(projectId))
                    return project;
            }
            return null;
        }

        /// <summary>
        /// Builds the config stack used for a resource owned by an inherited project. The plain
        /// stack is reversed to bottom-first, and inherited names are inserted above "default" from
        /// the deepest project inwards. For the queue [edited, A, B], config "debug" and a resource
        /// owned by A, the steps are [default, debug], then [default, inherited, debug], then
        /// [default, inherited, inherited_X, debug], and the loop stops at A. The result is
        /// re-pushed so "debug" is on top.
        /// </summary>
        internal static Stack<string> GetResourceConfigStack(Guid _resourceId, string _configName)
        {
            // get project stack
            List<GMProject_Model> projectModelList = ProjectQueue.ToList();

            // get config, reversing it so the default is at the bottom of the stack.
            List<string> configPath = ConfigTree.GetConfigStack(_configName).Reverse().ToList();

            // which project does this resource belong to? - insert the inherited config at this project's inheritance level, and stop iterating
            if (!ResourceManager.ProjectModel.resources.ContainsKey(_resourceId))
            {
                // Walks from the last queue entry towards the front. Position i keeps each
                // inserted name above the one inserted before it.
                for (int i = 1; i < projectModelList.Count; i++)
                {
                    GMProject_Model projectInCheck = projectModelList[projectModelList.Count - i];
                    string inherited = GetProjectInheritedConfigName(projectInCheck);
                    configPath.Insert(i, inherited);
                    // Stops at the project owning the resource, because configs of projects nearer
                    // the edited one do not apply to it. It also stops when the requested config
                    // is itself this inherited name.
                    if (inherited.Equals(_configName) || projectInCheck.resources.ContainsKey(_resourceId))
                        break;
                }
            }

            // Pushing bottom-first restores the Stack orientation, with the most specific config
            // on top.
            Stack<string> result = new Stack<string>();
            foreach (var p in configPath)
            {
                result.Push(p);
            }
            
            return result;
        }

        /// <summary>
        /// True only when _configName is an inherited wrapper config and equals the inherited name
        /// of the queue entry right after _project.
        /// </summary>
        public static bool ConfigWrapsParent(GMProject_Controller _project, string _configName)
        {
            // Names that ConfigTree does not report as inherited wrappers return false without
            // searching.
            if (ConfigTree.IsInheritedWrapper(_configName))
            {
                // Stops one short of the end, because the last project has no following entry
                // whose name it could wrap.
                for (int i = 0; i < ProjectQueue.Count - 1; ++i)
                {
                    if (ProjectQueue.ElementAt(i).id.Equals(_project.id))
                    {
                        // Once _project is found the answer is decided, so the loop breaks whether
                        // or not the names match.
                        if (_configName.Equals(GetProjectInheritedConfigName(ProjectQueue.ElementAt(i+1))))
                        {
                            return true;
                        }
                        
                        break;
                    }
                }
            }

            return false;
        }
        #endregion
        
        #region Resource Config Functionality

        /// <summary>
        /// Finds the first queued project holding the resource and applies the config rules for it.
        /// An id held by no project is treated as invalid.
        /// </summary>
        public static bool ResourceIsValidForConfig(Guid _res, string _config)
        {
            foreach (var project in ProjectQueue)
            {
                GMResourceInfo_Model resInfo;
                if (project.resources.TryGetValue(_res, out resInfo))
                {
                    return ResourceIsValidForConfig(project, resInfo, _config);
                }
            }

            return false;
        }

        /// <summary>
        /// Decides whether a resource exists under a config. For the edited project, any creation
        /// config that appears in the requested config's ancestry qualifies. A resource created in
        /// "debug" is valid in "debug" and in its children, but not in a sibling such as "release".
        /// Resources created in "default" are valid everywhere.
        /// </summary>
        static private bool ResourceIsValidForConfig(GMProject_Model _projectModel, GMResourceInfo_Model _resInfo, string _configName)
        {
            // Reference comparison: only the edited project's own resources are checked against
            // the local config tree.
            if (_projectModel == ProjectModel)
            {
                // The stack holds the config and all its ancestors down to the root.
                Stack<string> configStack = ConfigTree.GetConfigStack(_configName);

                bool resourceValidForConfig = false;
                foreach (var resourceConfig in _resInfo.resourceCreationConfigs)
                {
                    if (configStack.Contains(resourceConfig))
                    {
                        resourceValidForConfig = true;
                        break;
                    }
                }

                return resourceValidForConfig;
            }
            else
            {
                // An inherited resource is rejected only when it lists creation configs and none
                // of them is "default". An empty list counts as available.
                if (_resInfo.resourceCreationConfigs.Count != 0 && !_resInfo.resourceCreationConfigs.Contains("default"))
                 return false; // inherited project may not use this resource if created in a specific config

                return true; // from an inherited project - available in ALL configs, because the resource is already configged 
            }
        }

        #endregion

        #region Project Queue

        /// <summary>
        /// Caches each model type's LatestMVCVersion, so reflection runs once per type.
        /// </summary>
        static private readonly Dictionary<Type, MVCVersion> m_modelVersions = new Dictionary<Type, MVCVersion>();

        /// <summary>
        /// Raised with the new resource's controller after registration, unless the caller
        /// suppressed the event.
        /// </summary>
        public static WeakEvent<NewResourceDelegate> OnAdd = new WeakEvent<NewResourceDelegate>();
        public static WeakEvent<RemoveResourceDelegate> OnRemove = new WeakEvent<RemoveResourceDelegate>();

        /// <summary>
        /// Model name → resource infos of that type, case-insensitive. Options models are also
        /// listed under "GMOptionsBase". CloseProject empties the lists but keeps the keys.
        /// </summary>
        static private Dictionary<string, List<GMResourceInfo_Model>> s_resourceByType = new Dictionary<string, List<GMResourceInfo_Model>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Resource name → model, case-sensitive. The first registered resource keeps a name and
        /// duplicates are only logged. Feeds uniqueness checks and RetrieveResourceByName.
        /// </summary>
        static private Dictionary<string, GMResource_Model> s_resourceByName = new Dictionary<string, GMResource_Model>();
        /// <summary>
        /// Every registered room item → the name it had when last seen. RoomItemChange reads the
        /// old name here before storing the new one.
        /// </summary>
        static private Dictionary<GMRItem_Model, string> s_allRoomItems = new Dictionary<GMRItem_Model, string>();
        /// <summary>
        /// The one room item that currently owns each name, case-insensitive. Items sharing a name
        /// with the owner stay unlisted until they claim it through a rename, restore or
        /// registration while it is free.
        /// </summary>
        static private Dictionary<string, GMRItem_Model> s_resourceRoomItemsByNameActive = new Dictionary<string, GMRItem_Model>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Same as the item table, but limited to instances. Used by the instance-name uniqueness
        /// checks and ActiveInstances.
        /// </summary>
        static private Dictionary<string, GMRInstance_Model> s_resourceRoomInstanceByNameActive = new Dictionary<string, GMRInstance_Model>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Room items whose names appear in the resource name list: items registered with a name
        /// not starting "inst_", and any item that has been renamed.
        /// </summary>
        static private Dictionary<GMRItem_Model, string> s_namedRoomItems = new Dictionary<GMRItem_Model, string>();
        /// <summary>
        /// Group → group name at the time it was added or last renamed. Read by the group
        /// uniqueness checks and the name list.
        /// </summary>
        static private Dictionary<GMAudioGroup_Model, string> s_audioGroups = new Dictionary<GMAudioGroup_Model, string>();
        static private Dictionary<GMTextureGroup_Model, string> s_textureGroups = new Dictionary<GMTextureGroup_Model, string>();
        /// <summary>
        /// Cached result of GetResourceNameList. Null means stale. Every change to the tables
        /// feeding it resets it to null.
        /// </summary>
        static private List<KeyValuePair<string, string>> s_resourceNameTypeList = null;

        static private Dictionary<Guid, int> m_ResourceImportIndices = new Dictionary<Guid, int>();

        /// <summary>
        /// The head of the queue, or null when nothing is queued. Requires Initialise to have
        /// created the queue.
        /// </summary>
        internal static GMProject_Model ProjectModel
        {
            get { return (ProjectQueue.Count > 0) ? (ProjectQueue.Peek()) : (null); }
        }

        /// <summary>
        /// Controller of the head project, or null when nothing is queued.
        /// </summary>
        public static GMProject_Controller ProjectController
        {
            get { return (ProjectQueue.Count > 0) ? (ProjectQueue.Peek().controller) : (null); }
        }

        public static bool IsProjectLoaded()
        {
            return ProjectQueue.Count > 0;
        }

        public static IEnumerable<GMProject_Controller> AllProjects
        {
            get { return ProjectQueue.Select(p => p.controller); }
        }

        /// <summary>
        /// Returns a LINQ projection rather than the Queue itself, so callers get an enumerable
        /// that reflects the queue at enumeration time.
        /// </summary>
        internal static IEnumerable<GMProject_Model> AllProjectModels_FastAccess
        {
            get { return ProjectQueue.Select(p => p); }
        }

        /// <summary>
        /// Returns the stored directory of a queued project's controller. The result is null if the
        /// project has no recorded path. Throws ArgumentException for a controller not in the
        /// queue.
        /// </summary>
        public static string GetProjectPath(GMProject_Controller _projectController)
        {
            foreach (var project in ProjectQueue)
            {
                if (project.controller == _projectController)
                {
                    string path;
                    // TryGetValue leaves path null when no entry exists, and that null is returned
                    // as is.
                    ProjectPaths.TryGetValue(project, out path);
                    return path;
                }
            }
            
            throw new ArgumentException("Project controller does not correspond to a known project");
        }

        /// <summary>
        /// Same lookup as GetProjectPath, but returns the full project file path.
        /// </summary>
        public static string GetFullProjectPath(GMProject_Controller _projectController)
        {
            foreach (var project in ProjectQueue)
            {
                if (project.controller == _projectController)
                {
                    string fullPath;
                    ProjectFullPaths.TryGetValue(project, out fullPath);
                    return fullPath;
                }
            }
            
            throw new ArgumentException("Project controller does not correspond to a known project");
        }

        /// <summary>
        /// Configs visible from _project: the local configs without "default", plus the inherited
        /// name of each queued project from the front up to and including _project. For the queue
        /// [edited, A, B], asking for A adds A's name only, and asking for the edited project adds
        /// none.
        /// </summary>
        public static List<string> GetProjectConfigs(GMProject_Controller _project)
        {
            var result = new List<string>();
            result.AddRange(ConfigTree.GetAvailableConfigs());

            // The implicit default config is not a real config for project purposes
            result.Remove("default");

            // Queue order matters: the loop stops at _project, so the names of deeper projects are
            // left out.
            foreach (var p in ProjectQueue)
            {
                if (p != ResourceManager.ProjectModel)
                {
                    result.Add(ResourceManager.GetProjectInheritedConfigName(p));
                }

                // A controller not in the queue never breaks the loop, so every inherited name is
                // added.
                if (p.controller == _project)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Must run before any project is queued. It creates the queue, resets the config tree and
        /// subscribes the config handlers that keep resources and delta files in step with the
        /// tree.
        /// </summary>
        public static void Initialise()
        {
            ProjectQueue = new Queue<GMProject_Model>();

            // The tree is initialised before the handlers are attached.
            ConfigTree.Initialise();
            // DoEveryTime keeps each handler attached for every future event until Shutdown
            // removes it.
            ConfigTree.OnConfigAdded.DoEveryTime(ConfigAdded);
            ConfigTree.OnConfigRemoved.DoEveryTime(DeleteConfig);
            ConfigTree.OnConfigRenamed.DoEveryTime(RenameConfig);
            ConfigTree.OnConfigOrderChanged.DoEveryTime(ConfigOrderChanged);
            ConfigTree.OnConfigReparented.DoEveryTime(ConfigReparented);
            ConfigTree.OnConfigPopped.DoEveryTime(PopConfig);
            ConfigTree.OnConfigPushed.DoEveryTime(PushConfig);
            ConfigTree.OnActiveConfigChanged.DoEveryTime(UpdateDocumentConfigs);
        }

        /// <summary>
        /// Detaches exactly the handlers attached in Initialise. The queue and resource tables are
        /// left untouched.
        /// </summary>
        public static void Shutdown()
        {
            ConfigTree.OnConfigAdded.Remove(ConfigAdded);
            ConfigTree.OnConfigRemoved.Remove(DeleteConfig);
            ConfigTree.OnConfigRenamed.Remove(RenameConfig);
            ConfigTree.OnConfigOrderChanged.Remove(ConfigOrderChanged);
            ConfigTree.OnConfigReparented.Remove(ConfigReparented);
            ConfigTree.OnConfigPopped.Remove(PopConfig);
            ConfigTree.OnConfigPushed.Remove(PushConfig);
            ConfigTree.OnActiveConfigChanged.Remove(UpdateDocumentConfigs);
        }

        /// <summary>
        /// Appends a project to the queue. The first project queued becomes ProjectModel, and later
        /// ones are inherited. It records the project's directory and full path and fills in
        /// missing creation configs. Throws for a null model. Queuing the same model twice throws
        /// on Dictionary.Add.
        /// </summary>
        public static GMProject_Controller QueueProject(GMProject_Model _projectModel, string _projectPath = "")
        {
            if (_projectModel == null)
                throw new ArgumentException("QueueProject did not receive a valid project model");

            _projectModel.SetDirty(false, false);

            // Enqueued before paths are stored, so the project is already visible to queue
            // lookups.
            ProjectQueue.Enqueue(_projectModel);

            string pathToExpand = MacroExpansion.Expand(DefaultMacros.ProjectFullFilePath);
            string platformSafePath = FileAPI.FileSystem.PlatformSafePath(_projectPath);

            // An empty path, or one contained in the expanded current project file path
            // (case-insensitive), is taken as the current project, and the DefaultMacros values
            // are stored for it.
            if (string.IsNullOrEmpty(_projectPath) || pathToExpand.ToLower().Contains(platformSafePath.ToLower()))
            {
                // Stores the macro values for the current project.
                ProjectPaths.Add(_projectModel, DefaultMacros.ProjectDir);
                ProjectFullPaths.Add(_projectModel, DefaultMacros.ProjectFullFilePath);

                // verify all the resource directories are set up correctly for the configs we have
                VerifyProjectModel(_projectModel);
            }
            else
            {
                // Other projects get their path macro-expanded, and the directory is derived from
                // the expanded file path.
                platformSafePath = MacroExpansion.Expand(_projectPath);
                string projectDir = FileAPIPath.GetDirectoryName(platformSafePath);               
               
                ProjectPaths.Add(_projectModel, projectDir);
                ProjectFullPaths.Add(_projectModel, platformSafePath);

                // verify all the resource directories are set up correctly for the configs we have
                VerifyProjectModel(_projectModel);
            }

            // The model's controller is returned so callers can work through the controller API.
            return _projectModel.controller;
        }

        /// <summary>
        /// Walks every loaded resource of the edited project and all its sub-models, calling
        /// UpdateMVCVersion on each. Resources of inherited projects are not visited.
        /// </summary>
        internal static void CheckMVCVersions()
        {
            if (ProjectModel != null)
            {
                foreach (var kvp in ProjectModel.resources)
                {
                    if (kvp.Value.resource != null)
                        CheckMVCVersionsResource(kvp.Value.resource);
                }
            }
        }

        /// <summary>
        /// Depth-first: a model is updated before its sub-models.
        /// </summary>
        static void CheckMVCVersionsResource(ModelBase _model)
        {
            _model.UpdateMVCVersion();

            // Recursion follows whatever AllSubMVCModels returns at each level.
            foreach (var model in _model.AllSubMVCModels())
            {
                CheckMVCVersionsResource(model);
            }
        }

        /// <summary>
        /// Runs on every queued project. It normalises each resource info and gives resources
        /// without creation configs the "default" config, so ResourceIsValidForConfig treats them
        /// as available everywhere.
        /// </summary>
        static void VerifyProjectModel(GMProject_Model _projectModel)
        {
            foreach (var resource in _projectModel.resources)
            {
                GMResourceInfo_Model resInfo = resource.Value;

                resInfo.FixDeprecatedValues();

                // Null and empty lists are both replaced.
                if (resInfo.resourceCreationConfigs == null || resInfo.resourceCreationConfigs.Count == 0)
                {
                    resInfo.resourceCreationConfigs = new List<string>(){"default"};
                }
            }
        }

        /// <summary>
        /// Lazily yields the controllers of resources from every queued project except the edited
        /// one.
        /// </summary>
        public static IEnumerator<GMResourceInfo_Controller> InheritedResources()
        {
            foreach(var project in ProjectQueue)
            {
                if (project != ResourceManager.ProjectModel)
                {
                    // ToList copies the values before yielding, so callers may add or remove
                    // resources while iterating.
                    var resInfoModelList = project.resources.Values.ToList();

                    foreach (var resInfo in resInfoModelList)
                        yield return resInfo.controller;
                }
            }
        }


        // Make ResourceManager aware of the resource, even if it's not in the default View folder
        // may be called explicitly by NewResourceDialog, or via import
        // this calls the internal function with an extra parameter to define whether it should throw the MVC event
        // in some cases where we are registering resources imported from other places, we want to patch in additional + verification code before finishing off registration and re-throwing the event
        internal static bool AddResource(ModelBase _model, bool _throwEvent = true)
        {
            return AddResource_Internal(_model, _throwEvent);
        }

        /// <summary>
        /// Registers a model in the resource tables. Returns false when registration is rejected:
        /// the id already has a model, or the resource is hidden and removed. Throws when no
        /// project is queued.
        /// </summary>
        internal static bool AddResource_Internal(ModelBase _model, bool _throwEvent)
        {
            // disallow registering resources if there is no project
            if (ProjectModel == null)
                throw new NullReferenceException("Must call CreateProjectModel() before adding resources to resource manager");

            // Links the model to its resource info, creating the info in the edited project when
            // needed. A null result means rejected.
            GMResourceInfo_Model resInfo = RegisterResourceInfoModel(_model);
            if (resInfo == null)
            {
                string msg = string.Format("Attempting to add controller of type {0} with id {2} but there is already a controller of type {1} registered with that id", _model.modelName, _model.modelName, _model.id);
                Log.WriteLine(eLog.Default, msg);
                return false; // we've already registered this resource...weird...
            }

            // Get resource type container
            List<GMResourceInfo_Model> resourceList;

            // Register resource wrt type
            if (!s_resourceByType.TryGetValue(_model.modelName, out resourceList))
            {
                // The first resource of a type creates that type's list.
                resourceList = new List<GMResourceInfo_Model>();

                s_resourceByType.Add(_model.modelName, resourceList);
            }
            resourceList.Add(resInfo);

            // options models are also registered under the common options type
            if (_model is GMOptionsBase_Model)
            {
                // Options models of every platform are also collected under one shared key, so
                // they can be listed together.
                if (!s_resourceByType.TryGetValue("GMOptionsBase", out resourceList))
                {
                    resourceList = new List<GMResourceInfo_Model>();
                    s_resourceByType.Add("GMOptionsBase", resourceList);
                }
                resourceList.Add(resInfo);
            }


            GMResource_Model resource = _model as GMResource_Model;

            // Register resource name, to make finding Guids by name much easier, fixing shader links and object references on resource load
            // This speeds up the loading times of big projects
            if (resource != null)
            {
                // Dictionary.Add throws ArgumentException for a duplicate name, which is caught.
                // The earlier resource keeps the name.
                try
                {
                    // resourceName() is used as the key, not the name property, so lookups by name
                    // must use the same form.
                    s_resourceByName.Add(resource.resourceName(), resource);
                    s_resourceNameTypeList = null;
                }
                catch (ArgumentException)
                {
                    // The resource stays registered by id and type even when its name clashes.
                    Log.WriteLine(eLog.Default, "ERROR!!! Duplicate resource name: {0}", resource.name);
                }
            }

            // The event is raised last, so listeners see the resource already indexed by type and
            // name.
            if (_throwEvent)
                Throw_ResourceAdded(_model);

            return true;
        }

        /// <summary>
        /// Raises OnAdd with the model's controller, only when there are listeners.
        /// </summary>
        static void Throw_ResourceAdded(ModelBase _model)
        {
            if (OnAdd.HasListeners)
            {
                OnAdd.Throw(new object[]{_model.controller});
            }
        }

        // Register a resource file in a centralised resource file we have in memory
        static private GMResourceInfo_Model RegisterResourceInfoModel(ModelBase _resource)
        {
            // Only resource models can be registered, and anything else throws. Finds or creates
            // the model's resource info. Returns null for a duplicate model, or for a hidden
            // resource, which is dropped from its owning project.
            if (!(_resource is GMResource_Model))
                throw new ArgumentException("ERROR: Resource registration requires a model to be a valid resource");

            GMResourceInfo_Model overrideResourceInfo;
            // If the edited project holds an altered copy of an inherited resource's info, the
            // copy is also pointed at the loaded model.
            if (ResourceManager.ProjectModel.parentProject.alteredResources.TryGetValue(_resource.id, out overrideResourceInfo))
            {
                overrideResourceInfo.resource = _resource;
            }

            // The search covers every queued project in queue order, so an info already held by an
            // inherited project is reused.
            GMResourceInfo_Model resInfo = GetResourceInfo(_resource.id);
            if (resInfo == null)
            {
                // A new info goes into the edited project only.
                resInfo = CreateResourceInfo(_resource);
                SortedDictionary<Guid, GMResourceInfo_Model> projectResources = ResourceManager.ProjectModel.resources;
                projectResources.Add(_resource.id, resInfo);
                // The sorted dictionary is assigned back through the property after the Add.
                ResourceManager.ProjectModel.resources = projectResources;
            }
            else if (resInfo.resource == null)
            {
                // A hidden inherited resource is removed from its owning project and rejected, so
                // it never becomes visible.
                if (ResourceManager.ProjectModel.parentProject.hiddenResources.Contains(_resource.id))
                {
                    // Ownership is looked up separately, since the info may belong to any queued
                    // project.
                    GMProject_Model owner = GetResourceProjectModel(_resource.id);
                    if (owner != null)
                    {
                        owner.resources.Remove(_resource.id);
                        return null;
                    }
                }
                else
                {
                    // Loaded model for an info that was known but not yet loaded.
                    resInfo.resource = _resource;
                }
            }
            else
            {
                // An info that already holds a model means this id was registered before.
                System.Console.WriteLine("WARNING: Resource with id " + _resource.id.ToString() + " already registered");
                return null;
            }

            return resInfo;
        }
        #endregion

        #region Project Loading + Clearing
        
        /// <summary>
        /// Disposes every loaded model of every queued project, empties all lookup tables, the
        /// queue, the project paths and the cached view roots, then resets the config tree. The
        /// handlers from Initialise stay attached.
        /// </summary>
        internal static void CloseProject()
        {
            // Tell all resource details to free themselves 
            foreach (var project in ProjectQueue)
            {
                foreach (var resource in project.resources.Values)
                {
                    ModelBase resourceModel = resource != null ? resource.resource : null;
                    if (resourceModel != null)
                    {
                        // Disposal runs before the tables are cleared, so models are still
                        // reachable while they release themselves.
                        resourceModel.Dispose();
                    }
                }
            }


            // Clear project path
            s_resourceByName.Clear();
            // The room item and group tables are cleared together with the name table, because the
            // name list draws on all of them.
            s_allRoomItems.Clear();
            s_resourceRoomItemsByNameActive.Clear();
            s_resourceRoomInstanceByNameActive.Clear();
            s_audioGroups.Clear();
            s_textureGroups.Clear();
            s_namedRoomItems.Clear();

            // Tell all resource details to free themselves 
            foreach (var resource in s_resourceByType)
            {
                // Only the per-type lists are emptied. Their keys stay in the dictionary.
                resource.Value.Clear();
            }

            foreach (var project in ProjectQueue)
            {
                string projectPath = GetProjectPath(project.controller);
            }

            // The queue is cleared after the disposal loops, which enumerate it.
            ProjectQueue.Clear();
            ProjectPaths.Clear();
            ProjectFullPaths.Clear();

            // Import indices and the view root cache belong to the closed project and are dropped
            // with it.
            m_ResourceImportIndices.Clear();
            m_rootViewFolders.Clear();

            // Leaves an empty config tree ready for the next project.
            ConfigTree.Initialise();

            Log.WriteLine(eLog.Developer, "ResourceManager resources have been cleared");
        }

        #region Project Import and Relocate

        /// <summary>
        /// True only while Relocate runs.
        /// </summary>
        public static bool Relocating { get; private set; }

        internal static void Relocate()
        {
            Relocating = true;

            if (ProjectModel != null)
            {
                foreach (var resource in ProjectModel.resources)
                {
                    GMResourceInfo_Model resInfo = resource.Value;
                    if (resInfo != null)
                    {
                    }
                }
            }

            Relocating = false;
        }

        #endregion

        #endregion // Project Loading + Clearing

        #region Project Resource Management - Add/Modify/Destroy/Query
        /// <summary>
        /// Exposes the live instance-name table itself, not a copy, so readers see later changes.
        /// </summary>
        internal static Dictionary<string, GMRInstance_Model> ActiveInstances { get { return s_resourceRoomInstanceByNameActive; }}

        // User requested the 'create' [Object, Room, etc.] operation from Main Menu
        // Do the work - find a default folder (or make one), add the resource to the folder, add resource to resource manager, return the resource

        // This function does *not* create a physical file
        // The user must ensure the file is created, based on the settings returned

        public static GMRoom_Model CreateRoom(GMRoom_Controller _parentRoom, string _roomName, bool _throwEvent = true)
        {
            // Room defaults: 8 views, 1366 × 768, an "Instances" layer above a black "Background"
            // layer at depth 100, and a linked sequence.
            GMRoom_Model room = IDE.ModelManager.CreateObject<GMRoom_Model>("GMRoom");
            // A null name gets a generated one. With two rooms registered, the candidates are
            // "room2", then "room3", and so on until one is unused.
            room.name = _roomName ?? GetUniqueName("room", GetResourceCount("GMRoom"), "GMRoom");
            room.layers = new List<GMRLayer_Model>();
            room.views = new List<GMRView_Model>();

            // force all rooms to have exactly 8 views - it greatly simplifies messing around with deltas and things
            for (int i = 0; i < 8; ++i)
            {
                room.views.Add(IDE.ModelManager.CreateObject<GMRView_Model>("GMRView", room.view));
            }

            // Default room size in pixels. New sequence backdrops use the same numbers.
            const int kWidth = 1366;
            const int kHeight = 768;

            room.Width = kWidth;
            room.Height = kHeight;

            // Both layers are created against the room's view.
            var backgroundLayer = IDE.ModelManager.CreateObject<GMRBackgroundLayer_Model>("GMRBackgroundLayer", room.view);
            var instanceLayer  = IDE.ModelManager.CreateObject<GMRInstanceLayer_Model>("GMRInstanceLayer", room.view);
            
            backgroundLayer.name = "Background";
            instanceLayer .name = "Instances";
            
            // Only the background depth is set here. GMRoomHelper.UpdateLayerDepths then sets
            // depths from the layer list.
            backgroundLayer.depth = 100;

            backgroundLayer.colour = new Colour(Colour.Black);

            // The instance layer is added first, ahead of the background.
            room.layers.Add(instanceLayer);
            room.layers.Add(backgroundLayer);

            // Depths are recalculated after both layers are in the list.
            GMRoomHelper.UpdateLayerDepths(room.controller);

            // The room is registered before its sequence is created, so the name it got is the one
            // the sequence name is built from.
            AddResource_Internal(room, _throwEvent);

            // The sequence is named from the room. For "room0" with no sequences registered,
            // GetUniqueName starts from "room0_sequence0". CreateResource also places it in the
            // default view and raises OnAdd.
            GMResource_Model resource = CreateResource(eResource.Sequence, true, GetUniqueName(string.Format("{0}_{1}", room.name, "sequence"), GetResourceCount(eResource.Sequence), "GMSequence"), -1);
            if (resource != null)
            {
                // A failed sequence creation leaves the room without a sequence link.
                room.sequenceId = resource.id;
            }

            return room; // new
        }

        /// <summary>
        /// Creates a resource of the given type with default settings, optionally links it into the
        /// matching folder of the default view, and raises OnAdd. Returns null for
        /// eResource.Unknown or when creation fails.
        /// </summary>
        public static GMResource_Model CreateResource(eResource _resType, bool _addToDefaultView = true, string _defaultName = null, int _defaultSuffix = -1)
        {
            if (_resType == eResource.Unknown)
                return null;

            // A null or empty name falls back to the type's standard prefix from ResourceHelper.
            if (string.IsNullOrEmpty(_defaultName))
                _defaultName = ResourceHelper.GetNamePrefix(_resType);

            GMResource_Model model;

            // A suffix of −1 lets GetUniqueName start counting from the number of existing
            // resources of that type.
            model = DoCreateResource(_resType, _defaultName, _defaultSuffix);

            if (model != null)
            {
                // Types without a root folder in the default view are created but not linked into
                // any folder.
                if (_addToDefaultView)
                {
                    // The folder is the default view's child whose filterType equals the type's
                    // model name.
                    GMFolder_Controller folder = GetRootResourceFolder(_resType, ResourceManager.DefaultViewName);
                    if (folder != null)
                    {
                        // The children list is written back through the property after adding the
                        // id.
                        List<Guid> childrenIds = folder.children;
                        childrenIds.Add(model.id);
                        folder.children = childrenIds;
                    }
                }

                // Most types are registered with their own event suppressed, so this single OnAdd
                // follows the folder link.
                if (OnAdd.HasListeners)
                {
                    OnAdd.Throw(new object[]{model.controller});
                }
            }

            return model;
        }

        /// <summary>
        /// Builds the model for one resource type with its defaults. The data file, notes, script
        /// and shader branches also end a source control action, which for data files and shaders
        /// first adds initial files. Returns null for unlisted types or when registration is
        /// rejected.
        /// </summary>
        static private GMResource_Model DoCreateResource(eResource _resType, string _defaultName, int _defaultSuffix)
        {
            GMResource_Model result = null;

            // One action is created per call. Branches that end it commit whatever they queued on
            // it.
            var action = new SolbeTec.FileAPI.SourceControlAction("SourceCodeAction:CreateResource");
            switch (_resType)
            {
                case eResource.DataFile:
                    {
                        // Registered with the event suppressed, as CreateResource raises OnAdd
                        // itself.
                        GMIncludedFile_Model model = RegisterNewResource<GMIncludedFile_Model>(_defaultName, _defaultSuffix, false);
                        if (model != null)
                        {
                            // A new data file takes its own name as file name and lives under
                            // "datafiles". An empty text file is created at that path.
                            model.fileName = model.name;
                            model.filePath = "datafiles";
                            // GetDatafilePath yields "<project dir>/datafiles/<name>".
                            action.AddNewTextFile(GetDatafilePath(model.id), "");
                            action.End(true);
                            result = model;
                        }
                    }
                    break;

                case eResource.Notes:
                    {
                        GMNotes_Model model = RegisterNewResource<GMNotes_Model>(_defaultName, _defaultSuffix, false);
                        if (model != null)
                        {
                            action.End(true);
                            result = model;
                        }
                    }
                    break;

                case eResource.Sprite:
                    {
                        GMSprite_Model model = RegisterNewResource<GMSprite_Model>(_defaultName, _defaultSuffix, false);
                        if (model != null)
                        {
                            // New sprites are 64 × 64 with one layer and one frame, so they have
                            // an image to edit straight away.
                            model.width = 64;
                            model.height = 64;

                            // The layer is added before the frame.
                            model.AddLayer();
                            model.AddFrame();

                            result = model;

                            // Assumes a main options resource with at least one texture group
                            // exists. CreateEmptyMVCProject creates exactly one of each, and an
                            // empty list makes [0] throw.
                            List<GMMainOptions_Controller> mainOptions = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
                            GMGraphicsOptions_Controller graphicsOptions = mainOptions[0].graphics_options;
                            // The first texture group is used as the default for new sprites.
                            model.textureGroupId = graphicsOptions.textureGroups[0].id;
                        }
                        break;
                    }
                case eResource.Script:
                    {
                        // Scripts are registered only. No source file is written in this branch.
                        GMScript_Model model = RegisterNewResource<GMScript_Model>(_defaultName, _defaultSuffix, false);
                        if (model != null)
                        {
                            string scriptPath = GetScriptPath(model.id, null, false);
                            if (FileAPIPath.GetExtension(scriptPath) == ".js")
                            {
                                string functionName = FileAPIPath.GetFileNameWithoutExtension(scriptPath);
                                string initialScript = "function " + functionName + "(){\n\n}\n";
                            }

                            action.End(true);
                            result = model;
                        }
                        break;
                    }
                case eResource.Shader:
                    {
                        // A shader starts from the default vertex and fragment texts. If either
                        // file cannot be read, a one-line comment is written in its place, so both
                        // files are always created.
                        GMShader_Model model = RegisterNewResource<GMShader_Model>(_defaultName, _defaultSuffix, false);
                        if (model != null)
                        {
                            string VShader = "";
                            string FShader = "";

                            // wait() makes the read synchronous, so VShader is set before the
                            // files are added.
                            FileAPI.FileSystem.ReadText("defaults/vshader.txt", 
                                delegate(object _result, object _userData)
                            {
                                VShader = _result as String;
                            },
                                delegate(FileError _result, string _message, object _userData)
                            {
                                VShader = "// Error: Can't find default vertex shader";
                            }).wait();

                            FileAPI.FileSystem.ReadText("defaults/fshader.txt", 
                                delegate(object _result, object _userData)
                            {
                                FShader = _result as String;
                            },
                                delegate(FileError _result, string _message, object _userData)
                            {
                                FShader = "// Error: Can't find default fragment shader";
                            }).wait();

                            // Both paths are resolved through the shader's view id.
                            string vertexPath = GetVertexPath(model.view.id, null, false);
                            string fragmentPath = GetFragmentPath(model.view.id, null, false);

                            // Both shader files go into the same action and are committed
                            // together.
                            action.AddNewTextFile(vertexPath, VShader);
                            action.AddNewTextFile(fragmentPath, FShader);

                            action.End(true);
                            result = model;
                        }
                        break;
                    }
                case eResource.Font:
                    {
                        // Fonts get a default font name, size 12, and the character ranges 32–127
                        // plus the single code 9647.
                        GMFont_Model model = RegisterNewResource<GMFont_Model>(_defaultName, _defaultSuffix, false);
                        if (model != null)
                        {
                            model.fontName = "Arial";
                            model.size = 12.0f;

                            // Each ipoint is an inclusive (first, last) pair, so (9647, 9647)
                            // covers one character.
                            List<ipoint> rangeList = new List<ipoint>();
				            rangeList.Add(new ipoint(32, 127));
				            rangeList.Add(new ipoint(9647, 9647));
				            model.ranges = rangeList;

                            result = model;

                            List<GMMainOptions_Controller> mainOptions = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
                            GMGraphicsOptions_Controller graphicsOptions = mainOptions[0].graphics_options;
                            model.textureGroupId = graphicsOptions.textureGroups[0].id;
                        }
                        break;
                    }
                case eResource.Object:
                    {
                        // Objects and timelines start with empty event or moment lists rather than
                        // null, so code iterating them needs no null check.
                        GMObject_Model model = RegisterNewResource<GMObject_Model>(_defaultName, _defaultSuffix, false);
                        if (model != null)
                        {
                            model.eventList = new List<GMEvent_Model>();

                            result = model;
                        }

                        break;
                    }

                case eResource.TimeLine:
                    {
                        GMTimeline_Model model = RegisterNewResource<GMTimeline_Model>(_defaultName, _defaultSuffix, false);
                        if (model != null)
                        {
                            model.momentList = new List<GMMoment_Model>();

                            result = model;
                        }
                        break;
                    }
                
                case eResource.TileSet:
                    {
                        // Tilesets and sounds take the first texture group or the first audio
                        // group of the main options, with the same precondition as sprites.
                        GMTileSet_Model model = RegisterNewResource<GMTileSet_Model>(_defaultName, _defaultSuffix, false);
                        result = model;
                        if (model != null)
                        {
                            List<GMMainOptions_Controller> mainOptions = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
                            GMGraphicsOptions_Controller graphicsOptions = mainOptions[0].graphics_options;
                            model.textureGroupId = graphicsOptions.textureGroups[0].id;
                        }
                        break;
                    }
                
                case eResource.Sound:
                    {
                        GMSound_Model model = RegisterNewResource<GMSound_Model>(_defaultName, _defaultSuffix, false);
                        result = model;
                        if (model != null)
                        {
                            // The first audio group becomes the default for new sounds.
                            List<GMMainOptions_Controller> mainOptions = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
                            GMAudioOptions_Controller audioOptions = mainOptions[0].audio_options;
                            model.audioGroupGuid = audioOptions.audioGroups[0].id;
                        }
                        break;
                    }
                case eResource.Path:
                    // Paths, extensions and folders need no defaults beyond registration.
                    result = RegisterNewResource<GMPath_Model>(_defaultName, _defaultSuffix, false);
                    break;

                case eResource.Extension:
                    result = RegisterNewResource<GMExtension_Model>(_defaultName, _defaultSuffix, false);
                    break;

                case eResource.Folder:
                    result = RegisterNewResource<GMFolder_Model>(_defaultName, _defaultSuffix, false);
                    break;

                case eResource.Room:
                    {
                        // Rooms use their own naming, so _defaultName and _defaultSuffix are
                        // ignored. The room is registered with its event suppressed.
                        result = CreateRoom(null, null, false);

                        break;
                    }

                case eResource.Sequence:
                    {
                        // Sequences, animation curves and audio emitters are registered with the
                        // event enabled.
                        GMSequence_Model sequence = RegisterNewResource<GMSequence_Model>(_defaultName, _defaultSuffix);

                        sequence.showBackdrop = true;
                        // The backdrop matches the default room size of 1366 × 768.
                        sequence.backdropWidth = 1366;
                        sequence.backdropHeight = 768;

                        result = sequence;
                        break;
                    }

                case eResource.AnimationCurve:
                    result = RegisterNewResource<GMAnimCurve_Model>(_defaultName, _defaultSuffix);
                    break;

                case eResource.AudioEmitter:
                    result = RegisterNewResource<GMAudioEmitter_Model>(_defaultName, _defaultSuffix);
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Creates, names and registers a model of type T. Any directory already on disk at the
        /// resource's location is removed first, so the new resource starts without leftover files.
        /// Returns null when registration is rejected.
        /// </summary>
        static private T RegisterNewResource<T>(string _defaultName, int _defaultSuffix, bool _throwEvent = true) where T : GMResource_Model
        {
            // The model name is the type name without "_Model", for example GMSprite_Model gives
            // "GMSprite".
            string _modelName = typeof(T).Name.Replace("_Model", "");

            string _folderName = ResourceHelper.GetFolderNameFromModelName(_modelName);

            T model = IDE.ModelManager.CreateObject<T>(_modelName);
            // With _defaultSuffix −1 the name starts from the count of existing resources of this
            // model name.
            model.name = GetUniqueName(_defaultName, _defaultSuffix, _modelName);
            // Included files, notes and folders share directories, so nothing is deleted for them.
            if (HasOwnDirectory(model.controller))
            {
                string _dirPath = FileAPIPath.Combine(DefaultMacros.ProjectDir, model.resourceDirectory());
                // Deletes unless the check reports DirectoryNotFound. Both calls are awaited.
                if (FileAPI.FileSystem.DirectoryExists(_dirPath).wait() != FileError.DirectoryNotFound)
                    FileAPI.FileSystem.DeleteDirectory(_dirPath).wait();
            }

            // Registration happens after the disk cleanup, so listeners of OnAdd see an empty
            // resource directory.
            if (!ResourceManager.AddResource(model, _throwEvent))
                return null;

            return model;
        }

        /// <summary>
        /// Creates the resource info that wraps a model, recording its .yy path and model name.
        /// </summary>
        static private GMResourceInfo_Model CreateResourceInfo(ModelBase _resource)
        {
            GMResourceInfo_Model resInfo = IDE.ModelManager.CreateObject<GMResourceInfo_Model>("GMResourceInfo");

            resInfo.resource = _resource;
            // For a sprite "spr_a" this is "<sprites folder>/spr_a/spr_a.yy", following the rules
            // in GetDestPath.
            resInfo.resourcePath = GetDestPath(_resource as GMResource_Model);

            resInfo.resourceType = _resource.modelName;

            return resInfo;
        }

        /// <summary>
        /// Creates a folder resource, optionally under _parent, registers it and links it into the
        /// parent's children.
        /// </summary>
        public static GMFolder_Controller AddFolderResource(GMFolder_Controller _parent, string _folderName, string _filterType)
        {
            // Only an exactly empty filter inherits the parent's filter, and only when the parent
            // is not a view root. A null filter is kept as null.
            if (_filterType == string.Empty)
            {
                if (_parent != null)
                 {
                    if (_parent.filterType != RootViewFilterType && _parent.filterType != UserViewFilterType)
                    {
                        _filterType = _parent.filterType;
                    }
                }
            }

            // The display text is folderName. The resource name is set to the id below.
            GMFolder_Model folder = IDE.ModelManager.CreateObject<GMFolder_Model>("GMFolder");
            folder.folderName = _folderName;
            folder.filterType = _filterType;

            folder.children = new List<Guid>();

            folder.name = folder.id.ToString(); // set the folders name so it gets unique ids on paths etc. (console bug)

            if (_parent != null)
            {
                // Under a view root, a typed folder gets a localised display name derived from its
                // filter type.
                if (_parent.filterType == RootViewFilterType || _parent.filterType == UserViewFilterType)
                { // we are parented under a user view, so we need to remap the filter type to something sensible for the sub-folder (user can rename it)
                    if (_filterType != string.Empty)
                    {
                        folder.localisedFolderName = ResourceHelper.GetLocalisedFolderNameFromModelName(_filterType);
                    }
                    // no need to remap if filter type is empty
                }
            }

            // Registered with the event enabled, so OnAdd fires before the folder is linked to its
            // parent.
            AddResource(folder);

            if (_parent != null)
            {
                // Children and parents must be kept in sync
                if (!_parent.children.Contains(folder.id))
                {
                    // The id is appended only if absent, and the list is written back through the
                    // property.
                    List<Guid> childList = _parent.children;
                    childList.Add(folder.id);
                    _parent.children = childList;
                }
            }

            return folder.controller;
        }
        #endregion // project management

        #region Model Loading
        /// <summary>
        /// Returns a model type's LatestMVCVersion from the cache, or reads it once through
        /// reflection. Unknown types are logged and return null, and that null is not cached.
        /// </summary>
        public static MVCVersion GetLatestModelVersion(Type _type)
        {
            MVCVersion version;
            // Cache hit: no reflection.
            if (m_modelVersions.TryGetValue(_type, out version))
            {
                return version;
            }
            // The property may be static or instance, public or not.
            PropertyInfo property = _type.GetProperty("LatestMVCVersion", BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (property != null)
            {
                // The type object is passed as target, which reflection ignores for a static
                // property.
                version = property.GetValue(_type) as MVCVersion;
                m_modelVersions.Add(_type, version);
                return version;
            }
            // No entry is cached on failure, so the lookup is retried on each call.
            Log.WriteLine(eLog.Developer, "Unknown model type '{0}' in GetLatestModelVersion", _type.FullName);
            return null;
        }

        // New Project - root folder etc., but also do the things NewProject does internally - hook up callbacks, init early resources, etc.
        // NOTE: this function both creates AND Queues the project. Do not call QueueProject AFTER this.
        public static void CreateEmptyMVCProject(string _projectFilePath)
        {
            // make sure macros are set
            DefaultMacros.ProjectFullFilePath = _projectFilePath;
            // The macros are set first, because QueueProject and the folder creation below read
            // DefaultMacros.ProjectDir.
            DefaultMacros.ProjectDir = Path.GetDirectoryName(_projectFilePath);

            // create the project model
            GMProject_Model projectModel = IDE.ModelManager.CreateObject<GMProject_Model>("GMProject");
            // An empty project is never a DnD project.
            projectModel.IsDnDProject = false;
            // Collections are created before queuing, so registration has somewhere to add
            // resources.
            projectModel.resources = new SortedDictionary<Guid, GMResourceInfo_Model>();

            projectModel.configs = new List<string>();

            // setup up scripting order
            projectModel.script_order = new List<Guid>();
            // Hidden and altered resource lists start empty, so the inherited-resource checks find
            // nothing.
            projectModel.parentProject.hiddenResources = new List<Guid>();
            projectModel.parentProject.alteredResources = new Dictionary<Guid, GMResourceInfo_Model>();

            // Queue the project so all deserialisation calls use it correctly
            QueueProject(projectModel);

            // create the views folder if it doesn't already exist
            string pathToMake = FileAPIPath.Combine(DefaultMacros.ProjectDir, "views");
            // Computed alongside the views path. Only the views directory is created here.
            string newFilesDir = FileAPIPath.Combine(pathToMake, ResourceManager.DefaultViewName);

            // force creation of the views folder and default views folder so we can import files to it
            FileAPI.FileSystem.CreateDirectory(pathToMake).wait();

            // Add Root Folder folder
            GMFolder_Controller viewsFolder = ResourceManager.AddView(ResourceManager.DefaultViewName);
            // AddView creates the root with the "user" filter, and it is then switched to "root"
            // to mark it as the default view.
            viewsFolder.isDefaultView = true;
            // The root filter marks this as the default view.
            viewsFolder.filterType = RootViewFilterType;

            // Add standard folders for a new project
            foreach (var folderType in ResourceHelper.defaultFolders)
            {
                // Each standard folder gets its display name and a filter equal to its model name,
                // which GetRootResourceFolder later matches on.
                string name = ResourceHelper.GetFolderName(folderType);
                string model = ResourceHelper.GetModelName(folderType);
                AddFolderResource(viewsFolder, name, model);
            }

            // Add options model to a default CMP
            GMMainOptions_Model mainOptions = IDE.ModelManager.CreateObject<GMMainOptions_Model>("GMMainOptions");
            // One texture group and one audio group are created, because resource creation and
            // import take group [0] as the default.
            mainOptions.graphics_options = IDE.ModelManager.CreateObject<GMGraphicsOptions_Model>("GMGraphicsOptions");
            mainOptions.audio_options    = IDE.ModelManager.CreateObject<GMAudioOptions_Model>("GMAudioOptions");

            // The single texture group becomes the default for sprites, fonts and tilesets.
            GMTextureGroup_Model textureGroup = IDE.ModelManager.CreateObject<GMTextureGroup_Model>("GMTextureGroup");
            mainOptions.graphics_options.textureGroups = new List<GMTextureGroup_Model>(){textureGroup};

            // The single audio group becomes the default for sounds.
            GMAudioGroup_Model audioGroup = IDE.ModelManager.CreateObject<GMAudioGroup_Model>("GMAudioGroup");
            mainOptions.audio_options.audioGroups = new List<GMAudioGroup_Model>(){audioGroup};

            // Registered without raising OnAdd.
            AddResource(mainOptions, false);
        
            // Note that we don't actually write the CMP at this point, because without a physical script file we could end up in an uncompilable state
        }
        
        // New Project - root folder etc., but also do the things NewProject does internally - hook up callbacks, init early resources, etc.
        // NOTE: this function both creates AND Queues the project. Do not call QueueProject AFTER this.

        internal static void CreateNewProject(eNewProjectFlags _projectFlags, string _parentProjectPath = "", string _defaultRoomName = "")
        {
            // create the project model
            GMProject_Model projectModel = IDE.ModelManager.CreateObject<GMProject_Model>("GMProject");
            // Creates and queues a new project, then opens its base project through
            // IDE.OpenProject, which is the parent path or DefaultMacros.BaseProject.
            projectModel.resources = new SortedDictionary<Guid, GMResourceInfo_Model>();
            projectModel.configs = new List<string>();

            // The DnD and JavaScript flags apply only to standalone projects, meaning those with
            // no parent path and no Inherit flag.
            if (string.IsNullOrEmpty(_parentProjectPath) && !_projectFlags.HasFlag(eNewProjectFlags.Inherit))
            {
                projectModel.IsDnDProject = _projectFlags.HasFlag(eNewProjectFlags.DragAndDrop); 
                projectModel.option_ecma = _projectFlags.HasFlag(eNewProjectFlags.JavaScript);
            }

            // setup up scripting order
            projectModel.script_order = new List<Guid>();
            // Hidden and altered lists start empty.
            projectModel.parentProject.hiddenResources = new List<Guid>();
            projectModel.parentProject.alteredResources = new Dictionary<Guid, GMResourceInfo_Model>();

            // Queued before any resource is created, because AddResource requires a queued
            // project.
            QueueProject(projectModel);

            // The optional room is created through CreateRoom with its event enabled, before the
            // views exist.
            if (!string.IsNullOrEmpty(_defaultRoomName))
            {
                CreateRoom(null, _defaultRoomName);
            }

            // Relies on DefaultMacros.ProjectDir having been set by the caller, since this method
            // does not set it.
            string pathToMake = FileAPIPath.Combine(DefaultMacros.ProjectDir, "views");
            string newFilesDir = FileAPIPath.Combine(pathToMake, ResourceManager.DefaultViewName);

            // force creation of the views folder and default views folder so we can import files to it
            Directory.CreateDirectory(pathToMake);

            // Add Root Folder folder
            GMFolder_Controller viewsFolder = ResourceManager.AddView(ResourceManager.DefaultViewName);
            // Same root-view setup as CreateEmptyMVCProject.
            viewsFolder.isDefaultView = true;
            viewsFolder.filterType = RootViewFilterType;

            // Add standard folders for a new project
            foreach (var folderType in ResourceHelper.defaultFolders)
            {
                string name = ResourceHelper.GetFolderName(folderType);
                string model = ResourceHelper.GetModelName(folderType);
                AddFolderResource(viewsFolder, name, model);
            }
        
            // Note that we don't actually write the CMP at this point, because without a physical script file we could end up in an uncompilable state

            string baseProjectPath = _parentProjectPath;
            // An empty parent path means the project inherits from the default base project.
            if (string.IsNullOrEmpty(baseProjectPath))
                baseProjectPath = DefaultMacros.BaseProject; // patch in the base project settings

            // Stored on the project model before opening, so the link is recorded.
            projectModel.parentProject.projectPath = baseProjectPath;

            System.Console.WriteLine("Opening BaseProject at: " + baseProjectPath);
            // Opening the base project is left to the IDE.
            IDE.OpenProject(baseProjectPath);
            
        }

        #endregion // Model Loading

        #region Search 

        // attempt to retrieve a resource using the registered string key
        public static GMResource_Controller RetrieveResourceController(Guid _id)
        {
            // Returns null when the id is unknown, the model has no controller, or the controller
            // is not a resource controller. Config validity is not checked.
            ModelBase model = RetrieveResource(_id);
            if (model == null || model.controller == null) return null;

            return model.controller as GMResource_Controller;
        }

        /// <summary>
        /// Counts the resource infos registered under a model name, case-insensitive. Returns 0 for
        /// types never registered.
        /// </summary>
        public static int GetResourceCount(string _type)
        {
            List<GMResourceInfo_Model> resourceList;
            if (s_resourceByType.TryGetValue(_type, out resourceList))
            {
                return resourceList.Count;
            }
            return 0;
        }

        /// <summary>
        /// Maps the enum to its model name first, so both overloads count the same list.
        /// </summary>
        public static int GetResourceCount(eResource _resourceType)
        {
            return GetResourceCount(ResourceHelper.GetModelName(_resourceType));
        }

        /// <summary>
        /// Produces a resource name not yet registered. With suffix −1 the bare prefix is tried
        /// first, then prefix plus the count of that model type and upwards. For example, "obj"
        /// with three objects tries "obj", then "obj3", "obj4", and so on. With a suffix n it tries
        /// prefix+n, prefix+(n+1), and so on.
        /// </summary>
        public static string GetUniqueName(string prefix, int suffixId, string _modelName)
        {
            //add a prefix if none is set
            if (string.IsNullOrEmpty(prefix))
            {
                // An empty prefix becomes "_" counting from 1, so the first candidate is "_1".
                suffixId = 1;
                prefix = "_";
            }
            // Without a suffix the candidate is the bare prefix.
            var resourceName = prefix;

            //set the suffix if needed (when suffixId is -1 we start from the number of existing resources)
            if (suffixId != -1)
            {
                // After using n, suffixId is n+1 for the next attempt.
                resourceName += suffixId.ToString();
                suffixId++;
            }
            else
            {
                // Counting restarts from the number of registered resources of that type. Clashes
                // are resolved by the loop.
                suffixId = GetResourceCount(_modelName);
            }

            //loop until there are no resources with the same name
            while (RetrieveResourceByName(resourceName) != null)
            {
                // Only registered resource names are checked. Room item and group names are not.
                resourceName = prefix + suffixId.ToString();
                suffixId++;
            }

            return resourceName;
        }

        /// <summary>
        /// Returns (name, model name) pairs for resources, named room items, texture groups and
        /// audio groups. The same cached list is returned to every caller until a change
        /// invalidates it.
        /// </summary>
        public static IList<KeyValuePair<string, string>> GetResourceNameList()
        {
            // Rebuilt only after one of the feeding tables has changed.
            if (s_resourceNameTypeList == null)
            {
                s_resourceNameTypeList = new List<KeyValuePair<string, string>>(s_resourceByName.Count);

                foreach (var pair in s_resourceByName)
                {
                    s_resourceNameTypeList.Add(new KeyValuePair<string, string>(pair.Key, pair.Value.modelName));
                }

                // Room items and groups use their model as key and their name as value, so the
                // pair order is swapped.
                foreach (var pair in s_namedRoomItems)
                {
                    s_resourceNameTypeList.Add(new KeyValuePair<string, string>(pair.Value, pair.Key.modelName));
                }

                foreach (var pair in s_textureGroups)
                {
                    s_resourceNameTypeList.Add(new KeyValuePair<string, string>(pair.Value, pair.Key.modelName));
                }

                foreach (var pair in s_audioGroups)
                {
                    s_resourceNameTypeList.Add(new KeyValuePair<string, string>(pair.Value, pair.Key.modelName));
                }
            }

            return s_resourceNameTypeList;
        }
        #endregion // resources

		#region drag and drop flag manager
        /// <summary>
        /// Sets the DnD flag on a resource or one of its parts. Unknown ids and unsupported types
        /// change nothing.
        /// </summary>
        public static void SetDnD(Guid _resourceId, Guid _subResourceId, bool _dnd)
        {
            // Lookup ignores config validity.
            GMResource_Controller resource = RetrieveResourceController<GMResource_Controller>(_resourceId);
            if (resource == null)
                return;

            // Objects flag a single event, matched by event id.
            if (resource is GMObject_Controller)
            {
                // Missing events are ignored.
                GMEvent_Controller gmEvent = (resource as GMObject_Controller).eventList.FirstOrDefault(_ev => _ev.id == _subResourceId);
                if (gmEvent != null)
                {
                    gmEvent.IsDnD = _dnd;
                }
            }
            else if (resource is GMScript_Controller)
            {
                (resource as GMScript_Controller).IsDnD = _dnd;
            }
            else if (resource is GMTimeline_Controller)
            {
                // Timelines flag a single moment, matched by the id of its event.
                GMMoment_Controller moment = (resource as GMTimeline_Controller).momentList.FirstOrDefault(_m => _m.evnt.id == _subResourceId);
                if (moment != null && moment.evnt != null)
                {
                    moment.evnt.IsDnD = _dnd;
                }
            }
            else if (resource is GMRoom_Controller)
            {
                GMRoom_Controller room = resource as GMRoom_Controller;
                if (room == null)
                    return;

                // For rooms an empty sub id flags the room itself, and any other id flags the
                // matching instance.
                if (_subResourceId == Guid.Empty)
                {
                    room.IsDnD = _dnd;
                }
                else
                {
                    // Unknown instance ids are ignored.
                    var instance = room.RetrieveInstance(_subResourceId);
                    if (instance != null)
                        instance.IsDnD = _dnd;
                }
            }
        }
		#endregion // drag and drop flag manager

        #region Project Dirty Checking

        /// <summary>
        /// True as soon as anything unsaved is found: the project model, an info of the edited
        /// project, or any loaded resource model of any queued project.
        /// </summary>
        public static bool NeedsSave()
        {
            if (ProjectQueue == null || ProjectQueue.Count == 0)
            {
                return false;
            }
            // The project model is checked before any resource.
            if (ProjectModel.CheckDirty())
            {
                return true;
            }

            // Only the edited project's infos are checked. Inherited projects contribute only
            // through their loaded models.
            GMProject_Model baseProject = ProjectModel;
            foreach (GMProject_Model project in ProjectQueue)
            {
                foreach (KeyValuePair<Guid, GMResourceInfo_Model> kvp in project.resources)
                {
                    GMResourceInfo_Model resInfo = kvp.Value;
                    // Both the info and its model can be dirty independently.
                    if (project == baseProject && resInfo.CheckDirty())
                        return true;

                    // Unloaded resources are skipped, since their model is null.
                    if (resInfo.resource != null && resInfo.resource.CheckDirty())
                        return true;
                }
            }
            return false;
        }
        #endregion

        #region Audio and Texture Group Management
        /// <summary>
        /// Indexes a new audio group by its current name. Groups already known are ignored, so the
        /// stored name does not change here.
        /// </summary>
        internal static void AudioGroupAdd(GMAudioGroup_Model _group)
        {
            if (!s_audioGroups.ContainsKey(_group))
            {
                s_audioGroups.Add(_group, _group.groupName);
                s_resourceNameTypeList = null;
            }
        }

        /// <summary>
        /// Change handler for audio groups. Only "groupName" changes matter, and they replace the
        /// stored name read by IsAudioGroupUnique and the name list.
        /// </summary>
        internal static void AudioGroupChange(object _o, string _pref)
        {
            GMAudioGroup_Model group = (GMAudioGroup_Model)_o;
            if (group != null)
            {
                // Other property changes leave the tables untouched.
                if (_pref == "groupName") // only the name change matters here
                {
                    if (s_audioGroups.TryGetValue(group, out _))
                    {
                        s_audioGroups.Remove(group);
                    }

                    // Groups not indexed before are added here, so a rename also registers them.
                    s_audioGroups.Add(group, group.groupName);
                    s_resourceNameTypeList = null;
                }
            }
        }

        /// <summary>
        /// Removes a destroyed audio group from the name tables. Unknown groups are ignored by
        /// Remove.
        /// </summary>
        internal static void AudioGroupDestroy(object _o)
        {
            GMAudioGroup_Model group = (GMAudioGroup_Model)_o;
            if (group != null)
            {
                s_audioGroups.Remove(group);
                s_resourceNameTypeList = null;
            }
        }

        /// <summary>
        /// Texture group counterpart of AudioGroupAdd.
        /// </summary>
        internal static void TextureGroupAdd(GMTextureGroup_Model _group)
        {
            if (!s_textureGroups.ContainsKey(_group))
            {
                s_textureGroups.Add(_group, _group.groupName);
                s_resourceNameTypeList = null;
            }
        }

        /// <summary>
        /// Texture group counterpart of AudioGroupChange.
        /// </summary>
        internal static void TextureGroupChange(object _o, string _pref)
        {
            GMTextureGroup_Model group = (GMTextureGroup_Model)_o;
            if (group != null)
            {
                if (_pref == "groupName") // only the name change matters here
                {
                    if (s_textureGroups.TryGetValue(group, out _))
                    {
                        s_textureGroups.Remove(group);
                    }

                    s_textureGroups.Add(group, group.groupName);
                    s_resourceNameTypeList = null;
                }
            }
        }

        /// <summary>
        /// Removes a destroyed texture group and detaches the two handlers ResourceManager holds on
        /// it.
        /// </summary>
        internal static void TextureGroupDestroy(object _o)
        {
            GMTextureGroup_Model group = (GMTextureGroup_Model)_o;

            if (group != null)
            {
                s_textureGroups.Remove(group);
                s_resourceNameTypeList = null;

                // cleanup
                group.OnDestroy.Remove(ResourceManager.TextureGroupDestroy);
                // Detaching means the group no longer calls into ResourceManager.
                group.OnChange.Remove(ResourceManager.TextureGroupChange);
            }
        }

        #endregion

        #region Room Item Management

        /// <summary>
        /// Delete handler for room items. It frees the item's name in the active tables only if
        /// this item holds it, so a same-named live item keeps its slot. The all-items and named
        /// tables are kept, which lets a restore bring the item back.
        /// </summary>
        internal static void RoomItemDelete(object o)
        {
            GMRItem_Model model = o as GMRItem_Model;
            if (model != null)
            {
                // determine if model is an instance first
                GMRInstance_Model model_as_instance = model as GMRInstance_Model;

                //deleted items should only remove active instances if the current active instance is *this*
                string name = model.name;
                lock(s_resourceRoomItemsByNameActive)
	            {
                    SolbeTec.MVCFormat.GMRItem_Model activeModel;
                    // Comparison by reference: a different item with the same name is never
                    // evicted.
                    if (s_resourceRoomItemsByNameActive.TryGetValue(name, out activeModel) && activeModel == model)
                        s_resourceRoomItemsByNameActive.Remove(name);
                }

                if (model_as_instance != null)
                {
                    lock(s_resourceRoomInstanceByNameActive)
                    {
                        SolbeTec.MVCFormat.GMRInstance_Model activeInstance;
                        if (s_resourceRoomInstanceByNameActive.TryGetValue(name, out activeInstance) && activeInstance == model_as_instance)
                            s_resourceRoomInstanceByNameActive.Remove(name);
                    }
                }
            }
        }

        /// <summary>
        /// Destroy handler. It detaches all four handlers, frees the item's active slots if it
        /// holds them, and removes it from the all-items and named tables. The name list is
        /// invalidated only when the item was named.
        /// </summary>
        internal static void RoomItemDestroy(object o)
        {
            GMRItem_Model model = o as GMRItem_Model;
            if (model != null)
            {
                // determine if model is an instance first
                GMRInstance_Model model_as_instance = model as GMRInstance_Model;

                // decouple
                model.OnDelete.Remove(ResourceManager.RoomItemDelete);
                // All four handlers are detached, so no later event reaches ResourceManager.
                model.OnDestroy.Remove(ResourceManager.RoomItemDestroy);
                model.OnRestore.Remove(ResourceManager.RoomItemRestore);
                model.OnChange.Remove(ResourceManager.RoomItemChange);

                //deleted items should only remove active instances if the current active instance is *this*
                string name = model.name;
                // Each table is locked separately while it is changed.
                lock(s_resourceRoomItemsByNameActive)
                {
                    SolbeTec.MVCFormat.GMRItem_Model activeModel;
                    if (s_resourceRoomItemsByNameActive.TryGetValue(name, out activeModel) && activeModel == model)
                        s_resourceRoomItemsByNameActive.Remove(name);
                }
                if (model_as_instance != null)
                {
                    lock(s_resourceRoomInstanceByNameActive)
                    {
                        SolbeTec.MVCFormat.GMRInstance_Model activeInstance;
                        if (s_resourceRoomInstanceByNameActive.TryGetValue(name, out activeInstance) && activeInstance == model_as_instance)
                            s_resourceRoomInstanceByNameActive.Remove(name);
                    }
                }

                // The item disappears from every name table.
                lock(s_allRoomItems)
                {
                    s_allRoomItems.Remove(model);
                }
                // Only items present in the named table affect the name list, so others leave the
                // cache intact.
                lock(s_namedRoomItems)
                {
                    string oldName = null;
                    if (s_namedRoomItems.TryGetValue(model, out oldName))
                    {
                        s_namedRoomItems.Remove(model);
                        s_resourceNameTypeList = null;
                    }
                }
            }
        }

        /// <summary>
        /// Restore handler. The item reclaims its name only if no other item took it while it was
        /// deleted. Otherwise it stays out of the active tables.
        /// </summary>
        internal static void RoomItemRestore(object o, object d)
        {
            GMRItem_Model model = o as GMRItem_Model;
            if (model != null)
            {
                // determine if model is an instance first
                GMRInstance_Model model_as_instance = model as GMRInstance_Model;

                //unzombify active instances
                string name = model.name;
                // A name claimed meanwhile by another item wins.
                lock(s_resourceRoomItemsByNameActive)
                {
                    if (!s_resourceRoomItemsByNameActive.ContainsKey(name))
                        s_resourceRoomItemsByNameActive[name] = model;
                }
                // Instances also try to reclaim the instance-name slot under the same rule.
                if (model_as_instance != null)
                {
                    lock(s_resourceRoomInstanceByNameActive)
                    {
                        if (!s_resourceRoomInstanceByNameActive.ContainsKey(name))
                            s_resourceRoomInstanceByNameActive[name] = model_as_instance;
                    }
                }
            }
        }

        /// <summary>
        /// Change handler for room items. Only "name" changes matter. The old name comes from
        /// s_allRoomItems. The active slot for the old name is released if this item held it, and
        /// the new name is claimed only if free. For example, if A is renamed "wall" → "floor"
        /// while B holds "floor", A frees "wall" and B keeps "floor".
        /// </summary>
        internal static void RoomItemChange(object o, string p)
        {
            if (p == "name")
            {
                GMRItem_Model model = o as GMRItem_Model;
                if (model != null)
                {
                    GMRInstance_Model model_as_instance = model as GMRInstance_Model;

                    string oldName = null;
                    string newName = model.name;
                    // oldName stays null for items never registered, and then no old slot is
                    // released.
                    lock(s_allRoomItems)
                    {
                        s_allRoomItems.TryGetValue(model, out oldName);
                        s_allRoomItems[model] = model.name;
                    }
                    // After any rename the item is listed in the named table, even if its new name
                    // starts "inst_".
                    lock(s_namedRoomItems)
                    {
                        string prevName = null;
                        if (s_namedRoomItems.TryGetValue(model, out prevName))
                            s_namedRoomItems.Remove(model); // remove old name, but only if one was registered (this stops junk names being kept in the name list)

                        s_namedRoomItems.Add(model, newName);
                    }
                    // The name list is rebuilt lazily on the next request.
                    s_resourceNameTypeList = null;
                    
                    //zombify items
                    
                    lock(s_resourceRoomItemsByNameActive)
                    {
                        SolbeTec.MVCFormat.GMRItem_Model itemModel;
                        // Only the slot this item actually holds is released.
                        if (oldName != null && s_resourceRoomItemsByNameActive.TryGetValue(oldName, out itemModel) && itemModel == model)
                        {
                            s_resourceRoomItemsByNameActive.Remove(oldName);
                        }
                        //...possibly an instance wants to give itself the name of a zombie instance
                        if (!s_resourceRoomItemsByNameActive.ContainsKey(newName))
                            s_resourceRoomItemsByNameActive[newName] = model;
                    }

                    // Instances repeat the same release and claim on the instance-name table.
                    if (model_as_instance != null)
                    {
                        lock(s_resourceRoomInstanceByNameActive)
                        {
                            SolbeTec.MVCFormat.GMRInstance_Model instanceModel;
                            if (oldName != null && s_resourceRoomInstanceByNameActive.TryGetValue(oldName, out instanceModel) && instanceModel == model_as_instance)
                            {
                                s_resourceRoomInstanceByNameActive.Remove(oldName);
                            }

                            if (!s_resourceRoomInstanceByNameActive.ContainsKey(newName))
                                s_resourceRoomInstanceByNameActive[newName] = model_as_instance;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indexes a room item once. Items already present are ignored, so a second call does not
        /// change the stored name. Names starting "inst_" are kept out of the named table, so
        /// generated instance names do not appear in GetResourceNameList.
        /// </summary>
        internal static void RegisterRoomItem(GMRItem_Model _model)
        {
            if (!s_allRoomItems.ContainsKey(_model))
            {
                // determine if model is an instance first
                GMRInstance_Model model_as_instance = _model as GMRInstance_Model;

                string name = _model.name;

                // The registration name is stored as the item's old name for a later rename.
                s_allRoomItems.Add(_model, name);
                // The "inst_" test is a prefix match on the exact text.
                if (!name.StartsWith("inst_"))
                {
                    s_namedRoomItems.Add(_model, name);
                }

                //zombification here too
                if (!s_resourceRoomItemsByNameActive.ContainsKey(name))
                    s_resourceRoomItemsByNameActive[name] = _model;

                // Instances also claim the instance-name slot if it is free.
                if (model_as_instance != null)
                {
                    if (!s_resourceRoomInstanceByNameActive.ContainsKey(name))
                        s_resourceRoomInstanceByNameActive[name] = model_as_instance;
                }
            }
        }


        /// <summary>
        /// A name is unique when no active instance holds it (case-insensitive) or the holder is
        /// _controller itself, so keeping one's own name passes. Instances not holding an active
        /// slot do not block a name.
        /// </summary>
        internal static bool IsInstanceNameUnique(string _name, ControllerBase _controller = null)
        {
            GMRInstance_Model internalResource;
            // With the default null controller, the holder's controller is compared against null.
            return !s_resourceRoomInstanceByNameActive.TryGetValue(_name, out internalResource) || internalResource.controller == _controller;
        }

        /// <summary>
        /// Same rule as IsInstanceNameUnique, applied to all room items.
        /// </summary>
        internal static bool IsRoomItemNameUnique(string _name, ControllerBase _controller = null)
        {
            GMRItem_Model internalResource;
            return !s_resourceRoomItemsByNameActive.TryGetValue(_name, out internalResource) || internalResource.controller == _controller;
        }
        #endregion

        /// <summary>
        /// Case-sensitive linear scan of the stored group names.
        /// </summary>
        internal static bool IsTextureGroupUnique(string _name)
        {
            return !s_textureGroups.Values.Contains(_name);
        }

        /// <summary>
        /// Case-sensitive linear scan of the stored audio group names.
        /// </summary>
        internal static bool IsAudioGroupUnique(string _name)
        {
            return !s_audioGroups.Values.Contains(_name);
        }

        /// <summary>
        /// True when an instance currently holds the name, case-insensitive.
        /// </summary>
        internal static bool IsActiveInstanceName(string _name)
        {
            return s_resourceRoomInstanceByNameActive.ContainsKey(_name);
        }

        #region Resource Tree Management

        // Break a folder path at '/' or '\' into multiple folders where necessary, returning the first folder in the tree
        // >> How to call this function: We never want to call with a filter type (not root, obviously), because subfolders are always fully specified with a filter when added to the tree
        // >> How to call this function: folder paths may be prefixed with the 'views' marker by the user, so we need to manually strip that off as we do
        static private GMFolder_Controller TraverseFolders(GMFolder_Controller _targetFolder, string _filterType, string _resourcePath, bool _allowAdd) // _filterType param shouldn't donate to root folders - only used when building tree
        {
            // Walks the path component by component from _targetFolder. It returns the last folder
            // reached, null when a component is missing and adding is off, or _targetFolder itself
            // for an empty path. For example, "Sprites/Enemies" with Sprites present and Enemies
            // missing creates Enemies under Sprites and returns it.
            if (_targetFolder != null)
            {
                // split string on either slash
                string[] folders = _resourcePath.Replace('\\', FileAPIPath.DirectorySeparatorChar).Replace('/', FileAPIPath.DirectorySeparatorChar).Split(new char[]{FileAPIPath.DirectorySeparatorChar}, StringSplitOptions.RemoveEmptyEntries);
                // Both slash kinds are normalised and empty pieces dropped, so "a//b/" yields two
                // components.
                int folderCount = folders.Length;
                if (folderCount > 0)
                {
                    for (int i = 0; i < folderCount; i++)
                    {
                        bool foundMatch = false;

                        // Matching is on folderName, exact and case-sensitive. Child ids that are
                        // not folders are skipped.
                        foreach (Guid childId in _targetFolder.children)
                        {
                            GMFolder_Controller childFolder = RetrieveResourceController<GMFolder_Controller>(childId);
                            if (childFolder != null)
                            {
                                // Only the first matching child is followed.
                                if (childFolder.folderName == folders[i])
                                {
                                    _targetFolder = childFolder;
                                    foundMatch = true;//match found for the current component of the path, move onto the next!
                                    break;
                                }
                            }
                        }
                        
                        // New folders are created with _filterType, and each new folder becomes
                        // the parent of the next component.
                        if (!foundMatch)
                        {
                            // A lookup without adding stops at the first missing component.
                            if (!_allowAdd)
                                return null;
                            // AddFolderResource registers the folder and raises OnAdd.
                            _targetFolder = AddFolderResource(_targetFolder, folders[i], _filterType);
                        }
                    }
                }
            }
            // A null start folder is returned unchanged as null.
            return _targetFolder; // folder found (or added)
        }

       /// <summary>
       /// In the default view, the filter for created folders comes from the folder path. In other
       /// views it is empty, so created folders inherit from their parent.
       /// </summary>
       static private GMFolder_Controller GetContainingFolder(string _view, string _folderPath, bool _allowAdd = false)
        {
            // ResourceHelper maps the path to a model name.
            string _filterType = (_view == DefaultViewName ? ResourceHelper.GetModelNameFromFolderName(_folderPath) : string.Empty);
            return TraverseFolders(GetRootFolderByViewName(_view), _filterType, _folderPath, _allowAdd);
        }

        /// <summary>
        /// Finds or creates the folder chain under a view's root.
        /// </summary>
        public static GMFolder_Controller AddFolderResource(string _view, string _folderPath)
        {            
            return GetContainingFolder(_view, _folderPath, true);
        }

        /// <summary>
        /// Finds or creates the folder chain under an explicit parent with the given filter.
        /// </summary>
        public static GMFolder_Controller AddChildFolderResource(GMFolder_Controller _parent, string _folderPath, string _filterType)
        {            
            return TraverseFolders(_parent, _filterType, _folderPath, true);
        }

        /// <summary>
        /// Merges the contents of each inherited project's default root view into the edited
        /// project's default view tree.
        /// </summary>
        public static void ConnectUpFolderResources()
        {
            // The using block disposes the iterator even if setup throws.
            using (IEnumerator<GMResourceInfo_Controller> inheritedResources = ResourceManager.InheritedResources())
            {
                while (inheritedResources.MoveNext())
                {
                    GMFolder_Controller inheritedFolder = inheritedResources.Current.resource as GMFolder_Controller;
                    // Only inherited root folders named like the default view with the "root"
                    // filter start a merge.
                    if (inheritedFolder != null && inheritedFolder.filterType == RootViewFilterType && inheritedFolder.folderName == DefaultViewName)
                    {
                        SetupInheritedFolder(inheritedFolder);
                    }
                }
            }
        }

        /// <summary>
        /// Finds or creates the local folder matching an inherited folder, recurses into its child
        /// folders, then appends its other children to the local folder. For the inherited root
        /// itself, the cached default view root is used.
        /// </summary>
        static void SetupInheritedFolder(GMFolder_Controller _inheritedFolder, GMFolder_Controller _parentFolder = null)
        {
            // All the folder models should exist in order to perform an easier search
            GMFolder_Controller folder = GetContainingFolder(DefaultViewName, _inheritedFolder.folderName);

            // The lookup searches only the default view's top-level folders by name.
            if (folder == null)
            {
                // Nested folders missing locally are created under the local parent with the
                // inherited folder's filter.
                if (_parentFolder != null)
                {
                    folder = AddFolderResource(_parentFolder, _inheritedFolder.folderName, _inheritedFolder.filterType);
                }
                else
                {
                    //Special case for root folder
                    m_rootViewFolders.TryGetValue(DefaultViewName, out folder);
                }
            }
            
            // Non-folder children are collected and appended after recursion.
            List<Guid> childList = new List<Guid>();
            foreach (Guid childId in _inheritedFolder.children)
            {
                // Children not registered in any project are skipped.
                var resourceInfo = RetrieveResource(childId);
                if (resourceInfo != null)
                {
                    GMFolder_Model childFolder = resourceInfo as GMFolder_Model;
                    if (childFolder != null)
                    {
                        // Go down the tree and search its own children folders
                        SetupInheritedFolder(childFolder.controller, folder);
                    }
                    else
                    {
                        // Save all normal resources into a list
                        childList.Add(childId);
                    }
                }
            }

            // Migrate all resources into the new folder
            List<Guid> children = folder.children;
            // The children list is written back through the property.
            children.AddRange(childList);
            folder.children = children;

            // Skip the folder adding step
            Log.WriteLine(eLog.Developer, "Hiding inherited folder '" + _inheritedFolder.id.ToString() + "'");
        }
        
        /// <summary>
        /// View name → root folder. Filled by InitialiseViews and AddView, and cleared by
        /// CloseProject. AddView throws on a duplicate view name.
        /// </summary>
        static private Dictionary<string, GMFolder_Controller> m_rootViewFolders = new Dictionary<string, GMFolder_Controller>();

        /// <summary>
        /// A snapshot list of the cached root folders.
        /// </summary>
        public static List<GMFolder_Controller> GetRootFolders()
        {
            return m_rootViewFolders.Values.ToList();
        }

        /// <summary>
        /// Returns a view's root folder from the cache. Otherwise it scans the registered folders
        /// valid for the active config for a "root" or "user" folder with that name. A scan result
        /// is not cached. Returns null when no folder matches.
        /// </summary>
        public static GMFolder_Controller GetRootFolderByViewName(string _viewName)
        {
            GMFolder_Controller folder;
            // A cache miss falls back to the scan.
            if (!m_rootViewFolders.TryGetValue(_viewName, out folder))
            {
                // The scan uses RetrieveResourceListByType, so only folders valid for the active
                // config are considered.
                var folders = RetrieveResourceListByType<GMFolder_Controller>();
                if (folders.Count == 0)
                    return null;

                // scan all view folders
                return folders.Find(x => ((x.filterType == RootViewFilterType || x.filterType == UserViewFilterType) && x.folderName == _viewName));
            }

            return folder;
        }

        /// <summary>
        /// Only folders in the cache count as view roots.
        /// </summary>
        public static bool IsRootViewFolder(GMFolder_Controller _folder)
        {
            return m_rootViewFolders.Values.Contains(_folder);
        }

        /// <summary>
        /// Returns the direct child of a view root that holds a resource type, found by its
        /// filterType. Null when ResourceHelper knows no folder for the type or the view is
        /// missing.
        /// </summary>
        static public GMFolder_Controller GetRootResourceFolder(eResource _resourceType, string _view)
        {
            // Types without a standard folder return null straight away.
            string folderName = ResourceHelper.GetFolderName(_resourceType);
            if (folderName != null)
            {
                GMFolder_Controller views = GetRootFolderByViewName(_view);
                if (views != null)
                {
                    // Typed folders carry the type's model name as filterType, which is what is
                    // matched here.
                    string modelName = ResourceHelper.GetModelName(_resourceType);
                    foreach (Guid childId in views.children)
                    {
                        GMFolder_Controller childFolder = RetrieveResourceController<GMFolder_Controller>(childId);
                        // The first matching child wins.
                        if (childFolder != null && childFolder.filterType == modelName)
                            return childFolder;
                    }
                }
            }
            return null;
        }

        // All this needs to do is to search through the folder tree looking for the resources
        // - No file system interaction or anything like that
        public static string MakePath(string _view, GMResource_Controller _resource)
        {
            // The root folder's own name is not part of the result, so a sprite inside "Sprites"
            // yields "Sprites/spr_a".
            return MakePath(ResourceManager.GetRootFolderByViewName(_view), _resource);
        }

        /// <summary>
        /// Depth-first search for _resource below _folder. Returns its path relative to _folder
        /// using folderName for folders and name for other resources, or null. Child ids no longer
        /// registered are removed from the folder as it goes.
        /// </summary>
        static private string MakePath(GMFolder_Controller _folder, GMResource_Controller _resource)
        {
            GMFolder_Controller resourceFolder = _resource as GMFolder_Controller;
            // Called on the folder itself, the path is just its own display name.
            if (_folder.id == _resource.id)
            {
                if (resourceFolder == null)// we found the 'root' folder
                    return _resource.name;
                return resourceFolder.folderName;
            }

            // otherwise, we need to check this folder for the underlying resource
            foreach (Guid id in _folder.children)
            {
                ModelBase resourceModel = RetrieveResource(id);
                if (resourceModel == null) // resource legitimately may not exist, this means we can't connect it to the view
                {
                    // Dead child ids are pruned from the folder's list, so later searches skip
                    // them.
                    List<Guid> children = _folder.children;
                    children.Remove(id);
                    _folder.children = children; // update children - we don't actually have this resource to hook up
                }
                else
                {
                    // found the resource?
                    if (resourceModel.id == _resource.id)
                    {
                        // Folders use folderName, because their resource name is their id.
                        return (resourceFolder != null ? resourceFolder.folderName : _resource.name);
                    }

                    // Non-folder children are not searched further.
                    GMFolder_Model childFolder = resourceModel as GMFolder_Model;
                    if (childFolder != null)
                    {
                        // have to create a new string for every resource due to recursion
                        string childPath = MakePath(childFolder.controller, _resource);
                        if (childPath != null)
                        {
                            // found the resource in the next search
                            return FileAPIPath.Combine(childFolder.folderName, childPath);
                        }
                    }
                }
            }
            // Null tells the caller to continue with its next child.
            return null; // not here, try the next folder
        }
        #endregion

        #region View Management

        /// <summary>
        /// Listener signature receiving a view's new and original name.
        /// </summary>
        public delegate void ViewRenamed(string _newName, string _originalName);

        /// <summary>
        /// Parameterless listener signature for view list changes.
        /// </summary>
        public delegate void ViewsUpdated();

        /// <summary>
        /// Event typed with the ViewRenamed signature.
        /// </summary>
        public static WeakEvent<ViewRenamed> OnViewRenamed = new WeakEvent<ViewRenamed>();

        /// <summary>
        /// Event typed with the ViewsUpdated signature.
        /// </summary>
        public static WeakEvent<ViewsUpdated> OnViewsUpdated = new WeakEvent<ViewsUpdated>();

        // this function never touches model folders, so they will never be returned to the list of views
        // it caches the result for efficiency
        public static void InitialiseViews()
        {
            // should be called 'root folders'
            var rootFolders = RetrieveResourceListByType<GMFolder_Controller>().FindAll(folder => ((folder.filterType == RootViewFilterType || folder.filterType == UserViewFilterType) && !string.IsNullOrWhiteSpace(folder.folderName)));

            // The cache is rebuilt from scratch. Among folders sharing a view name, the first in
            // the list wins.
            m_rootViewFolders.Clear();
            foreach (var rootFolder in rootFolders)
            {
                // Folders with blank names were excluded above, so every key is a real view name.
                if (!m_rootViewFolders.ContainsKey(rootFolder.folderName))
                {
                    m_rootViewFolders.Add(rootFolder.folderName, rootFolder);
                }
            }
        }

        /// <summary>
        /// Creates a root folder with the "user" filter and no parent, registers it and caches it
        /// under its name. A duplicate view name makes Dictionary.Add throw.
        /// </summary>
        static public GMFolder_Controller AddView(string _viewName)
        {
            //add a View folder to the root
            GMFolder_Controller newView = AddFolderResource(null, _viewName, UserViewFilterType);
            // The cache entry is added after registration.
            m_rootViewFolders.Add(_viewName, newView);
            return newView;
        }

        internal static void FolderNameChanging(GMFolder_Controller _controller, string _newName, string _oldName)
        {
        }

        /// <summary>
        /// True when the resource is a direct child of _folder or lies anywhere below one of its
        /// child folders.
        /// </summary>
        static private bool FolderContainsResource(Guid _resourceId, GMFolder_Controller _folder)
        {
            if (_folder.children.Contains(_resourceId))
            {
                return true;
            }

            // Direct children are checked first, then each child folder recursively.
            foreach (Guid childId in _folder.children)
            {
                GMFolder_Model childFolder = GetResourceByID<GMFolder_Model>(childId);
                if (childFolder != null)
                {
                    if (FolderContainsResource(_resourceId, childFolder.controller))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion // view management

		#region IO + Loading
        #region Generic
        
        /// <summary>
        /// Returns the controller of the first queued project holding the id, or null.
        /// </summary>
        public static GMProject_Controller GetResourceProject(ControllerBase _controller)
        {
            GMProject_Model project = GetResourceProjectModel(_controller.id);
            if (project != null)
                return project.controller;
            
            return null;
        }

        /// <summary>
        /// Exact, case-sensitive name lookup. A name whose resource is no longer held by any
        /// project returns null, even if the name table still lists it.
        /// </summary>
        public static GMResource_Controller RetrieveResourceByName(string _resName)
        {
            // look up the name in the resources view, return the Guid without requiring a search
            GMResource_Model resource;
            // The info check rejects stale name entries.
            if (s_resourceByName.TryGetValue(_resName, out resource) && ResourceManager.GetResourceInfo(resource.id) != null)
                return resource.controller;

            return null; // we couldn't find the resource
        }

        /// <summary>
        /// Returns null when the id is unknown or its controller is not a T. Config validity is not
        /// checked.
        /// </summary>
        public static T RetrieveResourceController<T>(Guid _id) where T : ControllerBase
        {
            ModelBase model = RetrieveResource(_id);
            return model != null ? model.controller as T : null;
        }

        /// <summary>
        /// Same as the controller lookup, but returns the model's view.
        /// </summary>
        public static T RetrieveResourceView<T>(Guid _id) where T : ViewBase
        {
            ModelBase model = RetrieveResource(_id);
            return model != null ? model.view as T : null;
        }

        /// <summary>
        /// Lists controllers of type T registered under a model name and valid for the active
        /// config. The name comes from _searchType, or from T when it is null, without
        /// "_Controller". For example, GMFolder_Controller gives "GMFolder". Returns a new list on
        /// every call, and an empty one for unknown types.
        /// </summary>
        public static List<T> RetrieveResourceListByType<T>(Type _searchType = null) where T : ControllerBase
        {
            if (_searchType == null)
                _searchType = typeof(T);

            // Passing _searchType lets a caller list resources under another type's model name
            // while still filtering for T.
            string modelName = _searchType.Name.Replace("_Controller", "");

            // get the set of resources appropriate for the type we're asking about
            // If the type doesn't exist by this point, bail early - this happens a lot when we're asking for 'options' for runtimes we aren't licensed to use
            List<GMResourceInfo_Model> resourceList;
            // Only the list for that model name is scanned, not every resource.
            if (s_resourceByType.TryGetValue(modelName, out resourceList))
            {
                // brute force search for the type specified - no cache required as we're doing this on top of a limited search field
                return resourceList.Where(x => x.resource.controller is T && GetResourceInfoConfigSafe(x.resource.id) != null).Select(x => x.resource.controller as T).ToList();
            }

            // Callers always get a list, never null.
            return new List<T>();
        }

        /// <summary>
        /// Fixed list of platform codes. RemoveInvalidPlatformOptions turns each into
        /// "GM&lt;code&gt;Options", for example "Main" → "GMMainOptions".
        /// </summary>
        static internal List<string> GetLicensedModuleOptions()
        {
            return new List<string>() {"Main", "Android", "Html5", "Linux", "Mac", "iOS", "tvOS", "PS4", "XBoxOne", "XboxSeriesXS", "Windows", "WindowsUAP", "Switch", "AmazonFire"};
        }
        /// <summary>
        /// Returns the model for an id from any queued project, ignoring config validity. Null when
        /// unknown or not loaded.
        /// </summary>
        internal static ModelBase RetrieveResource(Guid _id)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_id);
            return resInfo != null ? resInfo.resource : null;
        }

        /// <summary>
        /// Same as RetrieveResource, but null when the resource is not valid for the active config.
        /// </summary>
        internal static ModelBase RetrieveResourceConfigSafe(Guid _id)
        {
            GMResourceInfo_Model resInfo = GetResourceInfoConfigSafe(_id);
            return resInfo != null ? resInfo.resource : null;
        }

        /// <summary>
        /// Returns the first queued project holding the id. In queue order the edited project is
        /// checked before inherited ones.
        /// </summary>
        static GMProject_Model GetResourceProjectModel(Guid _id)
        {
            foreach (var project in ProjectQueue)
            {
                if (project.resources.TryGetValue(_id, out _))
                    return project;
            }
            return null;
        }

        #endregion // manage resources

        // Retrieve the resource info object, which wraps up a resource and information on how to write it to disk, given it's Guid
        internal static GMResourceInfo_Model GetResourceInfo(Guid _id)
        {
            // Guid.Empty returns null without searching. Projects are searched in queue order, so
            // the edited project's info shadows an inherited one with the same id.
            if (_id != Guid.Empty)
            {
                GMResourceInfo_Model resInfo;
                foreach (var project in ProjectQueue)
                {
                    // The first project holding the id wins.
                    if (project.resources.TryGetValue(_id, out resInfo))
                        return resInfo;
                }
            }
            return null;
        }
        
        // version of GetResourceInfo for use when we do NOT want to know the resource, unless it is valid for the current config
        private static GMResourceInfo_Model GetResourceInfoConfigSafe(Guid _id)
        {
            // Guid.Empty returns null without searching.
            if (_id != Guid.Empty)
            {
                GMResourceInfo_Model resInfo;
                foreach (var project in ProjectQueue)
                {
                    if (project.resources.TryGetValue(_id, out resInfo))
                    {
                        // The first project holding the id decides. If the resource is invalid
                        // there, null is returned without looking in later projects.
                        if (ResourceIsValidForConfig(project, resInfo, ConfigTree.ActiveConfigName()))
                        {
                            return resInfo;
                        }
                        else
                        {
                            // An invalid resource is hidden from callers.
                            return null;
                        }
                    }
                }
            }
            return null;
        }

        // Retrieve the resource, in a type safe way for resource classes
        private static T GetResourceByID<T>(Guid _resourceId) where T : GMResource_Model
        {
            // Returns null when no project holds the id or the model is not a T.
            GMResourceInfo_Model resInfo;
            foreach (var project in ProjectQueue)
            {
                if (project.resources.TryGetValue(_resourceId, out resInfo))
                    return resInfo.resource as T;
            }

            return null;
        }
        #endregion // consolidated IO + Loading

		#region On Save
        
        #region Controller Relocation
                
        /// <summary>
        /// Depth-first search for the folder or room whose children include _resourceId. Returns
        /// the first container found, or null.
        /// </summary>
        public static SolbeTec.MVCFormat.GMResource_Controller RetrieveParentContainer(GMResource_Controller _Node, Guid _resourceId)
        {
            List<Guid> childrenList = null;

            GMFolder_Controller folderController = _Node as GMFolder_Controller;
            if (folderController != null)
            {
                // Folders list their children directly.
                childrenList = folderController.children;
            }
            else
            {
                // Rooms keep their child list in a folder registered under the name "<room
                // id>-room".
                GMRoom_Controller roomController = _Node as GMRoom_Controller;
                if (roomController != null)
                {
                    // A room needs to lookup folder based on its name, since the folderName is not stored
                    GMFolder_Controller roomFolder = RetrieveResourceByName(roomController.id.ToString() + "-room") as GMFolder_Controller;
                    if (roomFolder != null)
                    {
                        childrenList = roomFolder.children;
                    }
                }
            }

            if (childrenList != null)
            {
                // Each child is tested before the search descends into it.
                foreach (Guid childId in childrenList)
                {
                    if (childId == _resourceId)
                        return _Node;

                    var childResource = RetrieveResourceController<GMResource_Controller>(childId);
                    // Only folders and rooms are searched further. Other resources cannot contain
                    // children.
                    if (childResource is GMFolder_Controller || childResource is GMRoom_Controller)
                    {
                        // Go down the tree and search its own children folders
                        SolbeTec.MVCFormat.GMResource_Controller result = RetrieveParentContainer(childResource, _resourceId);
                        if (result != null)
                            return result;
                    }
                }
            }

            return null;
        }
        
        #endregion // on save
        #endregion // IO/Loading

        #region Batch Import

        /// <summary>
        /// Receives the completed fraction, from 0 to 1.
        /// </summary>
        public delegate void ImportProgressDelegate(float _progress);
        /// <summary>
        /// Receives the number of entries reported as imported.
        /// </summary>
        public delegate void ImportResultDelegate(int _imported);

        /// <summary>
        /// Root directory of the running import. Source paths are built under it, and paths are
        /// checked to stay inside it.
        /// </summary>
        static private string m_ExternalProjectPath = null;
        /// <summary>
        /// Lookup list for dependants, read as dictionaries with "Key" (an id string) and "Value"
        /// (a dictionary with "resourceType" and "resourcePath"). ImportResourceBatch sets it to a
        /// new empty list. While non-null, ImportResourceModel builds per-resource source
        /// directories and objects keep their references for import.
        /// </summary>
        static private ArrayList m_ExternalResources = null;
        /// <summary>
        /// Ids already imported or queued as dependants in this batch, so no resource is imported
        /// twice and reference cycles terminate.
        /// </summary>
        static private HashSet<Guid> m_ImportedDependantResources = null;
        /// <summary>
        /// Reflection handles: ResourceManager's type finds ImportDependantResource, and the model
        /// namespace and assembly resolve "&lt;namespace&gt;.&lt;type&gt;_Model".
        /// </summary>
        static private Type m_ClassInstance = typeof(ResourceManager);
        /// <summary>
        /// Namespace prepended to "&lt;type&gt;_Model" when a model type is resolved by name.
        /// </summary>
        static private string m_NameSpace = typeof(GMResource_Model).Namespace;
        /// <summary>
        /// Assembly searched for those model types.
        /// </summary>
        static private Assembly m_Assembly = typeof(GMResource_Model).Assembly;
        /// <summary>
        /// ImportResourceModel stores its _fromPackage argument here.
        /// </summary>
        static private bool m_bReplaceConflicts = false;
        /// <summary>
        /// Guards against starting a second batch while one is running.
        /// </summary>
        static private bool m_bBatchImportInProgress = false;

        #region Batch Import - Utilities

        /// <summary>
        /// Links an imported model into the default view at _resourcePath, creating missing
        /// folders, and registers it, which raises OnAdd.
        /// </summary>
        static internal void ResourceImported(ModelBase _model, string _resourcePath, int _resourceIndex)
        {
            // Add resource to active view
            GMFolder_Controller folder = AddFolderResource(DefaultViewName, _resourcePath);
                
            // once we've got the resource and display folder, hook up the resource to the folder
            if (!folder.children.Contains(_model.id))
            {
                // The id is added only once, and the list is written back through the property.
                List<Guid> childList = folder.children;
                childList.Add(_model.id);
                folder.children = childList;
            }

            // Registration happens after the folder link.
            AddResource(_model);            
        }

        /// <summary>
        /// True for tilesets, objects and rooms, the types whose references
        /// ImportHandleDependantResources resolves.
        /// </summary>
        private static bool ResourceTypeHasDependencies(string _modelName)
        {
            eResource resType = ResourceHelper.GetTypeFromModelName(_modelName);
            return (resType == eResource.TileSet || resType == eResource.Object || resType == eResource.Room);
        }

        /// <summary>
        /// Reads a resource JSON file once to find "modelName", resolves
        /// "&lt;namespace&gt;.&lt;modelName&gt;_Model", then reopens the file and deserialises it
        /// into that type. For example, "GMSprite" gives GMSprite_Model. Returns null on a read
        /// failure, a missing "modelName" or a SerializationException.
        /// </summary>
        static private GMResource_Model ImportDeserialiseResource(string _filename)
        {
            // initialise to a temp so that ref and out params, are allowed
            GMResource_Model resource = null;

            // wait() makes the read and its callbacks complete before resource is returned.
            FileAPI.FileSystem.ReadJSON(_filename,
                delegate(object _result, object b)
            {
                Dictionary<string, object> json = _result as Dictionary<string, object>;
                if (json != null && json.ContainsKey("modelName"))
                {
                    object obj = json["modelName"];
                    // The type comes from data in the file, so the JSON decides which model class
                    // is built.
                    DataContractJsonSerializer js = new DataContractJsonSerializer(m_Assembly.GetType(m_NameSpace + "." + obj + "_Model"), JsonHelper.GetCommonSerializerSettings());
                    // FileShare.Read lets other readers keep the file open meanwhile.
                    FileStream stream = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                    try
                    {
                        resource = js.ReadObject(stream) as GMResource_Model;
                    }
                    catch (SerializationException exception)
                    {
                        Log.WriteLine(eLog.Default, "ImportHandler: SerializationException: " + exception.ToString());
                    }
                    stream.Close();
                }
                else
                {
                    System.Console.WriteLine("Failed to load json");
                }
            },
                delegate(FileError _res, string _msg, object _ud)
            {
                System.Console.WriteLine("Failed to load json");
            }).wait();
            
            // Null unless deserialisation produced a GMResource_Model.
            return resource;
        }

        /// <summary>
        /// Imports one deserialised resource. It checks paths, clears the destination resource
        /// directory, copies the type's files from the external directory into the project, and
        /// assigns fresh sub-ids when the model's id differs from the id read on entry. Returns the
        /// resource, or null when the import is skipped.
        /// </summary>
        static private GMResource_Model ImportResourceModel(GMResource_Model _resource, bool _fromPackage)
        {
            // Records the package flag for this import.
            m_bReplaceConflicts = _fromPackage;
            // Every file operation for this resource is queued on one action, ended at the end of
            // the method.
            SolbeTec.FileAPI.SourceControlAction action = new SolbeTec.FileAPI.SourceControlAction("ResourceManager:ImportResourceModel");
            
            // Note - this function imports ONE resource, not a whole folder - multi-folder imports are processed elsewhere
            eResource type = ResourceHelper.GetTypeFromModelName(_resource.modelName);
            string folderName = ResourceHelper.GetFolderName(type);
            string resourceName = _resource.name;

            // The id captured here is compared later. Sub-ids are regenerated only when the
            // model's id differs from it.
            Guid resourceGuid = _resource.id;
            string srcResourceDir = m_ExternalProjectPath;
            // With an external resource list present, files are read from "<external>/<type
            // folder>/<name>". Otherwise from the external root itself.
            if (m_ExternalResources != null)
            {
                srcResourceDir = FileAPIPath.Combine(m_ExternalProjectPath, folderName, _resource.name);
            }

            // Skips resources whose source or destination directory would resolve outside its
            // root. For example, external "/src", folder "sprites" and name "../../etc" give
            // "/etc", which is not inside "/src".
            if (!IsPathInsideDirectory(m_ExternalProjectPath, srcResourceDir) ||
                !IsPathInsideDirectory(DefaultMacros.ProjectDir, FileAPIPath.Combine(DefaultMacros.ProjectDir, _resource.resourceDirectory())))
            {
                Log.WriteLine(eLog.Default, "Skipping import of resource with a path outside its folder: {0}", resourceName);
                return null;
            }

            // Each case reaches its files through ImportUpdateResourceDetails, which first deletes
            // the resource's existing directory.
            switch(type)
            {
                case eResource.Sprite:
                    {
                        // The sprite is placed in the edited project's first texture group. The
                        // source project's groups do not exist here.
                        GMSprite_Model sprite_model = ImportUpdateResourceDetails<GMSprite_Model>(_resource);

                        // assign a texture group in the current project
                        List<GMMainOptions_Controller> mainOptions = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
                        GMGraphicsOptions_Controller graphicsOptions = mainOptions[0].graphics_options;
                        // Same [0] precondition as in DoCreateResource.
                        sprite_model.textureGroupId = graphicsOptions.textureGroups[0].id;

                        // new map of old frame/layer guids to new ids, to patch spritemaps and associated image files later in CopySpriteResources, without altering the sprite frame model
                        Dictionary<Guid, Guid> importGuidMap = null;

                        // sprite will have been allocated a new id, so the resource ID is no good, we regenerate frame and layer ids here and remap the spritemaps etc. later
                        if (sprite_model.id != resourceGuid)
                        {
                            // Old frame and layer ids map to new ones. CopySpriteResources uses
                            // the map to rename image files and then to rewrite the ids.
                            importGuidMap = new Dictionary<Guid, Guid>();
                            // layers and frames in the model need new ids too, then we can copy and remap them
                            if (sprite_model.frames != null)
                            {
                                foreach (var frame in sprite_model.frames)
                                {
                                    // Frame ids in the model are left as they are here.
                                    // CopySpriteResources still needs the old ids to find the
                                    // source images.
                                    importGuidMap.Add(frame.id, Guid.NewGuid());
                                    frame.compositeImage.id = Guid.NewGuid();
                                    frame.compositeImage.FrameId = importGuidMap[frame.id];
                                    
                                    // We no longer use the saved file at all - it was leading to a high probability of corruption
                                    frame.images = null; // kill any active image files, as we are importing the resource directly
                                }
                            }

                            if (sprite_model.layers != null)
                            {
                                // Layer ids from the flat list, including layers inside folder
                                // layers.
                                var layerList = sprite_model.GetFlatLayerList(true);
                                foreach (var layer in layerList)
                                {
                                    importGuidMap.Add(layer.id, Guid.NewGuid());
                                }
                            }
                        }
                        // src and dest are the same model, so paths and ids are rewritten in
                        // place.
                        CopySpriteResources(srcResourceDir, sprite_model, sprite_model, action, _fromPackage, importGuidMap);
                    }
                    break;

                case eResource.Sound:
                    {
                        // The sound file is named after the resource and copied into the resource
                        // directory.
                        GMSound_Model sound_model = ImportUpdateResourceDetails<GMSound_Model>(_resource);
                        // Source: "<source dir>/<name>".
                        string soundFile = FileAPIPath.Combine(srcResourceDir, resourceName);
                        string destSoundFile = FileAPIPath.Combine(FileAPIPath.Combine(DefaultMacros.ProjectDir, sound_model.resourceDirectory()), sound_model.name);

                        // assign an audio group in the current project
                        List<GMMainOptions_Controller> _mainOptions = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
                        GMAudioOptions_Controller audioOptions = _mainOptions[0].audio_options;
                        // The edited project's first audio group replaces the source project's
                        // group.
                        sound_model.audioGroupGuid = audioOptions.audioGroups[0].id;

                        action.CopyFile(soundFile, destSoundFile);
                    }
                    break;

                case eResource.Script:
                    {
                        // Without extension. ImportCopyScript tries ".gml" and then ".js".
                        string srcScript = FileAPIPath.Combine(srcResourceDir, resourceName);

                        // Clears the destination directory before any copy is queued.
                        GMScript_Model script_model = ImportUpdateResourceDetails<GMScript_Model>(_resource);
                        string destScript = FileAPIPath.Combine(FileAPIPath.Combine(DefaultMacros.ProjectDir, script_model.resourceDirectory()), script_model.name);

                        // try loading from the 'root' scripts folder - will only work where we've imported a folder of scripts from a .zip or folder
                        if (!String.IsNullOrEmpty(ImportCopyScript(srcScript, destScript, action)))
                            break;

                        // we might also have a GML2.1 IDE 'compatibility' script, which we should copy over anyway...
                        srcResourceDir = FileAPIPath.Combine(m_ExternalProjectPath, folderName, "@" + _resource.name);
                        // A name prefixed with "@" matches the directory GetDestDirectory uses for
                        // compatibility scripts.
                        ImportCopyScript(FileAPIPath.Combine(srcResourceDir, resourceName), destScript, action);
                        break;
                    }

                case eResource.Shader:
                    {
                        // Shaders copy both source files, named after the resource plus the shader
                        // extension.
                        GMShader_Model shaderModel = ImportUpdateResourceDetails<GMShader_Model>(_resource);
                        string srcFilename = FileAPIPath.Combine(srcResourceDir, resourceName);
                        string destPath = FileAPIPath.Combine(FileAPIPath.Combine(DefaultMacros.ProjectDir, shaderModel.resourceDirectory()), shaderModel.name);
                        // The fragment file is copied before the vertex file, both to the same
                        // base path.
                        action.CopyFile(srcFilename + kFragmentShaderExtension, destPath + kFragmentShaderExtension);
                        action.CopyFile(srcFilename + kVertexShaderExtension, destPath + kVertexShaderExtension);
                        break;
                    }

                case eResource.Font:
                    {
                        // Fonts copy "<name>.png" and, when a TTF is included, the TTF file, which
                        // is copied by file name from the source directory.
                        GMFont_Model fontModel = ImportUpdateResourceDetails<GMFont_Model>(_resource);

                        // Bitmap Font
                        string srcFilename = FileAPIPath.Combine(srcResourceDir, resourceName);
                        string projectDir = FileAPIPath.Combine(DefaultMacros.ProjectDir, fontModel.resourceDirectory());

                        // Destination image: "<project>/<resource dir>/<name>.png".
                        string destPath = FileAPIPath.Combine(projectDir, fontModel.name + ".png");

                        action.CopyFile(srcFilename + ".png", destPath);

                        // sort font into loaded sprite texture group
                        List<GMMainOptions_Controller> _mainOptions = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
                        GMGraphicsOptions_Controller graphicsOptions = _mainOptions[0].graphics_options;
                        fontModel.textureGroupId = graphicsOptions.textureGroups[0].id;

                        // TTF Font
                        if (fontModel.includeTTF && !string.IsNullOrEmpty(fontModel.TTFName))
                        {
                            // Only the file name of the stored TTF path is kept. TTFName is
                            // rewritten to the copy's location in the project.
                            string ttfName = FileAPIPath.GetFileName(fontModel.TTFName);
                            fontModel.TTFName = FileAPIPath.Combine(projectDir, ttfName);
                            action.CopyFile(FileAPIPath.Combine(srcResourceDir, ttfName), fontModel.TTFName);
                        }

                        // ensure that we have new guids for the font and kerning pair models, if the font is a new guid...
                        if (fontModel.id != resourceGuid)
                        {
                            // Glyph ids are renewed only when a TTF is included, while kerning
                            // pair ids are renewed regardless.
                            foreach (var glyphPair in fontModel.glyphs)
                            {
                                if (fontModel.includeTTF && !string.IsNullOrEmpty(fontModel.TTFName))
                                {
                                    glyphPair.Value.id = Guid.NewGuid();
                                }
                            }
                            // Each kerning pair gets a new id.
                            foreach (var kerningPair in fontModel.kerningPairs)
                            {
                                kerningPair.id = Guid.NewGuid();
                            }
                        }

                        break;
                    }

                case eResource.Notes:
                    {
                        // Notes are a single file next to the resource's source directory,
                        // "<source dir>.txt", copied to "<project>/<resource dir>/<name>.txt".
                        GMNotes_Model notesModel = ImportUpdateResourceDetails<GMNotes_Model>(_resource);
                        string destPath = FileAPIPath.Combine(FileAPIPath.Combine(DefaultMacros.ProjectDir, notesModel.resourceDirectory()), notesModel.name + ".txt");
                        // The source appends ".txt" to the directory path itself.
                        action.CopyFile(srcResourceDir + ".txt", destPath);
                    }
                    break;

                case eResource.Room:
                    {
                        // Rooms renew their settings, view, layer, instance and asset ids when the
                        // room id changed, and copy room and instance creation code with any
                        // associated DnD files.
                        GMRoom_Model roomModel = ImportUpdateResourceDetails<GMRoom_Model>(_resource);

                        // we've already checked the parent has been imported from the batch-import callback

                        bool bAssignNewGuids = (roomModel.id != resourceGuid);
                        if (bAssignNewGuids)
                        {
                            // New ids for the three settings sub-models.
                            roomModel.physicsSettings.id = Guid.NewGuid();
                            roomModel.roomSettings.id = Guid.NewGuid();
                            roomModel.viewSettings.id = Guid.NewGuid();

                            foreach (var view in roomModel.views)
                            {
                                view.id = Guid.NewGuid();
                            }
                        }

                        // Layers are walked flat, so ImportUpdateRoomLayers also records layer,
                        // instance and asset id remaps in m_guidRemap.
                        ImportUpdateRoomLayers(GMRoomHelper.RetrieveAllSubLayers(roomModel.layers), bAssignNewGuids);

                        // copy the creation code
                        string srcFilename = FileAPIPath.Combine(srcResourceDir, "RoomCreationCode");
                        string destFilename = FileAPIPath.Combine(DefaultMacros.ProjectDir, roomModel.resourceDirectory(), "RoomCreationCode");
                        // ImportCopyScript returns "" when no script exists, which leaves the file
                        // name empty.
                        roomModel.creationCodeFile = FileAPIPath.GetFileName(ImportCopyScript(srcFilename, destFilename, action));

                        // now instance creation code and the user notes file - if they exist (older files are missing some or all of this content)

                        // guard RetrieveAllSubLayers with a null-check because the earliest attempts at making rooms didn't bother creating any layers at all
                        if (roomModel.layers != null)
                        {
                            var combinedLayerList = GMRoomHelper.RetrieveAllSubLayers(roomModel.layers);
                            foreach (var layer in combinedLayerList)
                            {
                                var layerAsInstanceLayer = layer as GMRInstanceLayer_Model;
                                if (layerAsInstanceLayer != null)
                                {
                                    if (layerAsInstanceLayer.instances != null)
                                    {
                                        foreach (var instance in layerAsInstanceLayer.instances)
                                        {
                                            // Instance code files are named after the instance,
                                            // for example "InstanceCreationCode_inst_A".
                                            string instanceCreationCodeFile = "InstanceCreationCode_" + instance.name;
                                            srcFilename = FileAPIPath.Combine(srcResourceDir, instanceCreationCodeFile);
                                            destFilename = FileAPIPath.Combine(DefaultMacros.ProjectDir, roomModel.resourceDirectory(), instanceCreationCodeFile);

                                            // Instance names come from the imported data, so each
                                            // instance's source and destination paths are checked
                                            // to stay inside the room directories.
                                            if (!IsPathInsideDirectory(srcResourceDir, srcFilename) ||
                                                !IsPathInsideDirectory(FileAPIPath.Combine(DefaultMacros.ProjectDir, roomModel.resourceDirectory()), destFilename))
                                            {
                                                Log.WriteLine(eLog.Default, "Skipping instance creation code with a path outside its folder: {0}", instance.name);
                                                continue;
                                            }

                                            // The stored creation code file name is that of the
                                            // copied script.
                                            instance.creationCodeFile = FileAPIPath.GetFileName(ImportCopyScript(srcFilename, destFilename, action));

                                            // DnD files associated with the source are copied to
                                            // matching destinations.
                                            var assignedPaths = DnDManager.GetAssociatedFiles(srcFilename, destFilename);
                                            foreach (KeyValuePair<string, string> path in assignedPaths)
                                            {
                                                action.CopyFile(path.Key, path.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                case eResource.Object:
                    {
                        // Objects copy one code file per event, plus any associated DnD files.
                        // Events without a source file are skipped.
                        GMObject_Model obj = ImportUpdateResourceDetails<GMObject_Model>(_resource);
                        List<GMEvent_Model> eventList = obj.eventList;
                        if (eventList != null)
                        {
                            for (int i = 0; i < eventList.Count; i++)
                            {
                                GMEvent_Model gmod_evt = eventList[i];
                                // The old id is kept because the source file name embeds it.
                                Guid eventGuid = gmod_evt.id;

                                // brand new guid
                                if (obj.id != resourceGuid)
                                {
                                   gmod_evt.id = Guid.NewGuid();
                                }

                                // The source name is built from the old event id and the
                                // destination from the current one, so a renewed id renames the
                                // file.
                                string eventFile = FileAPIPath.Combine(srcResourceDir, SolbeTec.GMX.EventToString.GetEventName_Simple(gmod_evt.eventtype, gmod_evt.enumb, eventGuid.ToString()) + ResourceHelper.GetDefaultScriptExtension());
                                // Destination: "<project>/<resource dir>/<event name><default
                                // extension>".
                                string eventFileDest = FileAPIPath.Combine(DefaultMacros.ProjectDir, obj.resourceDirectory(), SolbeTec.GMX.EventToString.GetEventName_Simple(gmod_evt.eventtype, gmod_evt.enumb, gmod_evt.id.ToString()) + ResourceHelper.GetDefaultScriptExtension());
                                // Existence is checked first, so a missing event file is skipped
                                // rather than queued.
                                if (FileAPI.FileSystem.FileExists(eventFile).wait() == FileError.NoError)
                                {
                                    action.CopyFile(eventFile, eventFileDest);

                                    var assignedPaths = DnDManager.GetAssociatedFiles(eventFile, eventFileDest);
                                    foreach (KeyValuePair<string, string> path in assignedPaths)
                                    {
                                        action.CopyFile(path.Key, path.Value);
                                    }
                                }
                            }
                        }

                        // if we generated a new id for the object, then we will need new ids for points...
                        if (obj.id != resourceGuid && obj.physicsShapePoints != null)
                        {
                            // Physics shape points get new ids when the object id changed.
                            foreach (GMPoint_Model point in obj.physicsShapePoints)
                            {
                                point.id = Guid.NewGuid();
                            }
                        }
                    }
                    break;

                case eResource.TileSet:
                    {
                        // Tilesets take the edited project's first texture group, renew animation
                        // and auto-tile ids when the id changed, and copy "output_tileset.png".
                        GMTileSet_Model tileset = ImportUpdateResourceDetails<GMTileSet_Model>(_resource);

                        // assign a texture group in the current project
                        List<GMMainOptions_Controller> _mainOptions = ResourceManager.RetrieveResourceListByType<GMMainOptions_Controller>();
                        GMGraphicsOptions_Controller graphicsOptions = _mainOptions[0].graphics_options;
                        tileset.textureGroupId = graphicsOptions.textureGroups[0].id;

                        // brand new guid
                        if (tileset.id != resourceGuid)
                        {
                            // Null lists are skipped.
                            List<GMTileAnimation_Model> animations = tileset.tile_animation_frames;
                            List<GMAutoTileSet_Model> autoTileSets = tileset.auto_tile_sets;

                            if (animations != null)
                            {
                                foreach (GMTileAnimation_Model anim in animations)
                                {
                                    anim.id = Guid.NewGuid();
                                }
                            }

                            if (autoTileSets != null)
                            {
                                foreach (GMAutoTileSet_Model autoTileSet in autoTileSets)
                                {
                                    autoTileSet.id = Guid.NewGuid();
                                }
                            }
                        }

                        // import the texture separately
                        string src_path = FileAPIPath.Combine(srcResourceDir, "output_tileset.png");
                        // The image keeps its fixed file name in the destination resource
                        // directory.
                        string dest_path = FileAPIPath.Combine(FileAPIPath.Combine(DefaultMacros.ProjectDir, tileset.resourceDirectory()), "output_tileset.png");

                        action.CopyFile(src_path, dest_path);
                    }
                    break;

                case eResource.Path:
                    {
                        // Path points get new ids when the path id changed.
                        GMPath_Model path = ImportUpdateResourceDetails<GMPath_Model>(_resource);

                        // brand new guid
                        if (path.id != resourceGuid && path.points != null)
                        {
                            // Paths contain a non-standard point type, for some reason
                            foreach (GMPathPoint_Model point in path.points)
                            {
                                point.id = Guid.NewGuid();
                            }
                        }
                    }
                    break;

                case eResource.Sequence:
                    {
                        // Sequences, animation curves and audio emitters have no files to copy
                        // beyond their model. Only their directory is cleared.
                        GMSequence_Model sequence = ImportUpdateResourceDetails<GMSequence_Model>(_resource);
                    }
                    break;

                case eResource.AnimationCurve:
                    {
                        GMAnimCurve_Model animCurve = ImportUpdateResourceDetails<GMAnimCurve_Model>(_resource);
                    }
                    break;

                case eResource.AudioEmitter:
                    {
                        GMAudioEmitter_Model audioEmitter = ImportUpdateResourceDetails<GMAudioEmitter_Model>(_resource);
                    }
                    break;

                case eResource.TimeLine:
                    {
                        // Timelines copy one code file per moment, named by step. For example,
                        // step 30 gives "moment_30" plus the default script extension.
                        GMTimeline_Model timeline = ImportUpdateResourceDetails<GMTimeline_Model>(_resource);
                        if (timeline.momentList != null)
                        {
                            foreach (var moment in timeline.momentList)
                            {
                                // brand new guid
                                if (timeline.id != resourceGuid)
                                {
                                    moment.id = Guid.NewGuid();
                                    moment.evnt.id = Guid.NewGuid();
                                }

                                // The file name depends on the step number only, not on the
                                // renewed ids.
                                int moment_step = moment.moment;
                                // Built once and used for both the source and the destination.
                                string moment_file = "moment_" + moment_step.ToString() + ResourceHelper.GetDefaultScriptExtension();

                                string srcFilename = FileAPIPath.Combine(srcResourceDir, moment_file);
                                // The destination uses GetDestDirectory rather than
                                // resourceDirectory.
                                string destFilename = FileAPIPath.Combine(DefaultMacros.ProjectDir, GetDestDirectory(timeline), moment_file);

                                // Moments without a source file are skipped.
                                if (FileAPI.FileSystem.FileExists(srcFilename).wait() == FileError.NoError)
                                {
                                    action.CopyFile(srcFilename, destFilename);

                                    var assignedPaths = DnDManager.GetAssociatedFiles(srcFilename, destFilename);
                                    foreach (KeyValuePair<string, string> path in assignedPaths)
                                    {
                                        action.CopyFile(path.Key, path.Value);
                                    }
                                }
                            }
                        }
                    }
                    break;

                case eResource.Extension:
                    {
                        // Extensions copy their whole source directory to their destination
                        // directory.
                        GMExtension_Model extension = ImportUpdateResourceDetails<GMExtension_Model>(_resource);

                        // Extension directory import
                        string destDirectory = FileAPIPath.Combine(DefaultMacros.ProjectDir, GetDestDirectory(extension));
                        // All files of the extension are copied, whatever they are.
                        action.CopyDirectory(srcResourceDir, destDirectory);
                    }
                    break;

                case eResource.DataFile:
                    {
                        // Included files skip ImportUpdateResourceDetails, so no directory is
                        // deleted for them.
                        GMIncludedFile_Model includedFile = _resource as GMIncludedFile_Model;
                        
                        string resourceFilename = FileAPIPath.Combine(includedFile.filePath, includedFile.name);
                        // A registered resource with the same "<filePath>/<name>" name blocks the
                        // import.
                        if (RetrieveResourceByName(resourceFilename) != null)
                        {
                            //this resource clashes with one already in the project, skip import of it
                            Log.WriteLine(eLog.Default, "Skipping import of existing included file: {0}", resourceFilename);
                            return null;
                        }

                        // Every imported data file gets a new id, regardless of the id read.
                        includedFile.id = Guid.NewGuid();
                        // Source "<external>/<filePath>/<fileName>", destination "<project>/<dest
                        // dir>/<fileName>". Both are checked below, since filePath and fileName
                        // come from the data.
                        string srcFilename = FileAPIPath.Combine(m_ExternalProjectPath, includedFile.filePath, includedFile.fileName);
                        string destFilename = FileAPIPath.Combine(DefaultMacros.ProjectDir, GetDestDirectory(includedFile), includedFile.fileName);
                        // Either path resolving outside its root skips the file.
                        if (!IsPathInsideDirectory(m_ExternalProjectPath, srcFilename) || !IsPathInsideDirectory(DefaultMacros.ProjectDir, destFilename))
                        {
                            Log.WriteLine(eLog.Default, "Skipping import of included file with a path outside its folder: {0}", resourceFilename);
                            return null;
                        }
                        action.CopyFile(srcFilename, destFilename);

                        var assignedPaths = DnDManager.GetAssociatedFiles(srcFilename, destFilename);
                        foreach (KeyValuePair<string, string> path in assignedPaths)
                        {
                            action.CopyFile(path.Key, path.Value);
                        }
                        break;
                    }
                // Options models pass through unchanged.
                case eResource.Options:
                    break; // no import function for options

                default: // this should never trigger, unless we have forgotten to add a new resource type to these checks
                    Log.WriteLine(eLog.Default, "Unknown resource type: {0}", _resource.modelName);
                    break;
            }

            // Ends the action holding every copy queued for this resource.
            action.End(true);
            // The same model instance is returned, now patched.
            return _resource;
        }

        // this function handles importing a resource and additionally it's dependencies, which in this case are those pointed to by a 'project' resource such as an object's dependency on sprites + extensions, and rooms instances listing object dependencies
        // This function allows us to import the single resource and its dependencies to create a runtime.
        private static SolbeTec.MVCFormat.GMResource_Model ImportPatchResource(GMResource_Model _resource, bool _isDependantResource)
        {
            // load up each resource and its dependencies
            _resource = ResourceManager.ImportResourceModel(_resource, false);
            // Imports a dependant resource and registers it. The id is recorded, dependants are
            // resolved, the resource is registered, finalised, post-imported and marked dirty.
            // Null when ImportResourceModel skipped it.
            if (_resource != null)
            {
                m_ImportedDependantResources.Add(_resource.id); // these don't always get added in worker function (it's a ref), so need to add it 100% of the time, here

                // handle finding and attaching resources our desired resource is dependent on
                ResourceManager.ImportHandleDependantResources(_resource); // This may modify the resource we processed if its dependants need a new Guid

                // register the resource in the system, patching up issues with element mis-matches between the imported resource and the active project
                ResourceManager.ImportPostRegistration(_resource, _isDependantResource);

                // These run after registration, as in EndImportResourceBatch for batch entries.
                _resource.Finalise();
                _resource.PostImport();
                _resource.SetDirty();
            }

            return _resource;
        }
        
        #endregion  // batch import - utilities

        #region Batch Import - Sprites

        // this is necessary to properly regen sprite frame guids so we don't get into terrible messes reading (possibly mutated) composite JSON
        private static void GetAllSpriteImageLayers(List<GMImageLayer_Model> _srcList, List<GMImageLayer_Model> _flatList)
        {
            // Flattens an image layer tree depth-first into _flatList, each folder layer before
            // its children.
            foreach (GMImageLayer_Model layer in _srcList)
            {
                GMImageFolderLayer_Model folderLayer = layer as GMImageFolderLayer_Model;
                _flatList.Add(layer);

                if (folderLayer != null)
                    GetAllSpriteImageLayers(folderLayer.layers, _flatList);
            }
        }

        /// <summary>
        /// Copies a sprite's per-frame files (associated source files, composite image and
        /// per-layer images) from srcResourceDir into the sprite's project directory. It renames
        /// frame and layer ids through _importGuidMap when one is given.
        /// </summary>
        private static void CopySpriteResources(string srcResourceDir, GMSprite_Model dest, GMSprite_Model src, SolbeTec.FileAPI.SourceControlAction action, bool _fromPackage, Dictionary<Guid, Guid> _importGuidMap = null)
        {
            // generate image files for all frames
            string destResourceDir = FileAPIPath.Combine(DefaultMacros.ProjectDir, dest.resourceDirectory());
            // The project path of the sprite. Source paths are produced for the project and then
            // redirected by replacing this prefix with srcResourceDir.
            string origResourceDir = destResourceDir;
            // Sprites without frames copy nothing.
            if (src.hasFrames)
            {
                // A map means new ids are being assigned, and destination names use the mapped
                // ids.
                bool generateNewFrameGuids = _importGuidMap != null;

                // Source and destination flat layer lists line up by index, which gives each
                // layer's destination id when there is no map.
                var srcAllLayerList = src.GetFlatLayerListModel(false);
                var destAllLayerList = dest.GetFlatLayerListModel(false);

                // Frames are handled by index. dest.frames[i] pairs with src.frames[i].
                for (int i = 0; i < src.frames.Count; ++i)
                {
                    GMSpriteFrame_Model frame = src.frames[i];

                    List<string> filenames = new List<string>();
                    // Bitmap and vector sprites carry only images, so no associated file is
                    // copied.
                    if (src.type == eGMSpriteType.Vector || src.type == eGMSpriteType.Bitmap)
                    {
                        // bitmap and vector sprites have no associated source files to copy
                    }
                    else if (src.type == eGMSpriteType.SWF) 
                    {
                        // SWF sprites carry one "<frame>.swf" per frame.
                        filenames.Add(GetAssociatedImagePath(eSpriteAssociatedFile.SWF, src, frame.id)[0]);
                    }
                    else if (src.type == eGMSpriteType.Spine) 
                    {
                        // eGMSpriteType.Spine sprites carry the frame's ".json" and ".atlas", plus
                        // every texture the atlas lists.
                        filenames.Add(GetAssociatedImagePath(eSpriteAssociatedFile.Json, src, frame.id)[0]);
                        filenames.Add(GetAssociatedImagePath(eSpriteAssociatedFile.Atlas, src, frame.id)[0]);

                        // The atlas is read from the source directory, so its texture list
                        // reflects the imported files.
                        List<string> texturenames = GetAssociatedImagePath(eSpriteAssociatedFile.SpineTexture, src, frame.id, srcResourceDir);
                        foreach(string texturepath in texturenames)
                        {
                            filenames.Add(texturepath);
                        }
                    } 
                    else
                    {
                        // Any other sprite type stops the frame loop, so no further frame is
                        // copied.
                        break;
                    }

                    // get new frame id now if we need to remap guids
                    Guid dest_frameID = generateNewFrameGuids ? _importGuidMap[frame.id] : dest.frames[i].id;

                    // copy over any source spine and swf files associated with this sprite
                    foreach(string file in filenames)
                    {
                        // Only the file name is kept, and it is re-rooted under the source and
                        // destination directories.
                        string filename      = FileAPIPath.Combine(srcResourceDir, FileAPIPath.GetFileName(file));
                        string destFilename  = FileAPIPath.Combine(destResourceDir, FileAPIPath.GetFileName(file));
                        // A file named with the old frame id is renamed to the destination frame
                        // id.
                        destFilename = destFilename.Replace(frame.id.ToString(), dest_frameID.ToString ());
                        action.CopyFile(filename, destFilename);
                    }
                    
                    // make sure the per-frame layer directory exists, then copy over invariant composite
                    string destFrameDirectory = FileAPIPath.GetDirectoryName(GetImagePath(dest, dest_frameID, dest_frameID));
                    // The per-frame layer directory "layers/<frame>" is created first, and the
                    // wait makes the copies below land in an existing directory.
                    action.AddDirectory(destFrameDirectory);
                    // Blocks until the directory operation has finished.
                    action.WaitForPrevious();
                    
                    // The composite image is the frame file without a layer, for example
                    // "<frame>.png" for bitmaps.
                    string srcComp                    = GetImagePath(src , Guid.Empty, frame.id);
                    // The source path is redirected from the project directory to the external
                    // one.
                    srcComp                           = srcComp.Replace(origResourceDir, srcResourceDir); // look in the external dir instead of the local project
                    // Destination composite under the new frame id.
                    string dstComp                    = GetImagePath(dest, Guid.Empty, dest_frameID);
                    action.CopyFile(srcComp, dstComp);
					
                    // copy over any per-layer images associated with each frame too (must be the flat variant of the layer stack, for compatibility)
                    for (int j = 0; j < srcAllLayerList.Count; ++j)
                    {
                        // Per-layer images are "layers/<frame>/<layer>.<ext>" for every layer of
                        // the flat list.
                        GMImageLayer_Model layer = srcAllLayerList[j];
                        string srcLayer = GetImagePath(src, layer.id, frame.id);
                        srcLayer = srcLayer.Replace(origResourceDir, srcResourceDir);
                        // The destination layer id comes from the map, or from the destination
                        // layer at the same index.
                        string dstLayer                   = GetImagePath(dest, generateNewFrameGuids ? _importGuidMap[layer.id] : destAllLayerList[j].id, dest_frameID);
                        action.CopyFile(srcLayer, dstLayer);
                    }

                    // The frame id is rewritten only after all of its paths have been built from
                    // the old id.
                    if (generateNewFrameGuids)
                        frame.id = _importGuidMap[frame.id];
                }

                // Layer ids are rewritten once, after every frame has been copied using the old
                // ids.
                if (generateNewFrameGuids)
                {
                    // remap guids to new values
                    var flatLayerList = dest.GetFlatLayerListModel(true);
                    // Each layer of the destination's flat list takes its mapped id.
                    for (int i = 0; i < flatLayerList.Count; ++i)
                    {
                        GMImageLayer_Model layer = flatLayerList[i];
                        layer.id = _importGuidMap[layer.id];
                    }
                }
            }
        }
        
        /// <summary>
        /// True when _path is _baseDir or lies below it, after macro expansion and full-path
        /// resolution, compared case-insensitively. For example, base "/p/a" accepts "/p/a/x" but
        /// not "/p/ab/x", because the prefix must end with a separator.
        /// </summary>
        private static bool IsPathInsideDirectory(string _baseDir, string _path)
        {
            // An empty base resolves against the current directory.
            string baseDir = string.IsNullOrEmpty(_baseDir) ? "." : MacroExpansion.Expand(_baseDir);
            // Trailing separators are trimmed, so "/p/a/" and "/p/a" compare equal.
            string baseFull = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string pathFull = Path.GetFullPath(string.IsNullOrEmpty(_path) ? "." : MacroExpansion.Expand(_path)).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // The separator appended to the base stops sibling names that share a prefix from
            // passing.
            return pathFull.Equals(baseFull, StringComparison.OrdinalIgnoreCase) ||
                   pathFull.StartsWith(baseFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies "&lt;src&gt;.gml" to "&lt;dest&gt;.gml", or failing that "&lt;src&gt;.js" to
        /// "&lt;dest&gt;.js", with any associated DnD files. Returns the destination path, or ""
        /// when neither exists.
        /// </summary>
        private static string ImportCopyScript(string src_name, string dest_name, SolbeTec.FileAPI.SourceControlAction _action)
        {
            // ".gml" is preferred. ".js" is tried only when no ".gml" exists.
            string srcFilename = src_name + ".gml";
            if (FileAPI.FileSystem.FileExists(srcFilename).wait() == FileError.NoError)
            {
                string destFilename = dest_name + ".gml";

                // update: Dnd support
                var assignedPaths = DnDManager.GetAssociatedFiles(srcFilename, destFilename);
                foreach (KeyValuePair<string, string> path in assignedPaths)
                {
                    _action.CopyFile(path.Key, path.Value);
                }

                _action.CopyFile(srcFilename, destFilename);
                return destFilename;
            }

            // Second attempt with the ".js" extension.
            srcFilename = src_name + ".js";
            if (FileAPI.FileSystem.FileExists(srcFilename).wait() == FileError.NoError)
            {
                string destFilename = dest_name + ".js";

                // update: Dnd support
                var assignedPaths = DnDManager.GetAssociatedFiles(srcFilename, destFilename);
                foreach (KeyValuePair<string, string> path in assignedPaths)
                {
                    _action.CopyFile(path.Key, path.Value);
                }

                _action.CopyFile(srcFilename, destFilename);
                return destFilename;
            }

            // The empty result lets callers detect that nothing was copied.
            return "";
        }
        #endregion

        #region Batch Import - Rooms

        /// <summary>
        /// Assigns new ids to every image layer, recursing into folder layers.
        /// </summary>
        private static void ImportUpdateSpriteLayers(List<GMImageLayer_Model> _imageLayers)
        {
            foreach (GMImageLayer_Model imageLayer in _imageLayers)
            {
                imageLayer.id = Guid.NewGuid();
                GMImageFolderLayer_Model imageFolderLayer = imageLayer as GMImageFolderLayer_Model;
                if (imageFolderLayer != null)
                {
                    ImportUpdateSpriteLayers(imageFolderLayer.layers);
                }
            }
        }

        /// <summary>
        /// Walks room layers. When ids are renewed, layers, instances and graphic assets get new
        /// ids, recorded in m_guidRemap for later patching. Dependant sprites, tilesets and paths
        /// are imported only when m_bImportDependantResources is set. Sub-layers are handled
        /// recursively.
        /// </summary>
        private static void ImportUpdateRoomLayers(List<GMRLayer_Model> _layerModelList, bool _bAssignNewGuids)
        {
            foreach (GMRLayer_Model roomLayerModel in _layerModelList)
            {
                // The old layer id is remapped before anything else happens to this layer.
                if (_bAssignNewGuids)
                {
                    Guid oldLayerGuid = roomLayerModel.id;
                    roomLayerModel.id = Guid.NewGuid();
                    // Outside a batch the map is null and no remaps are recorded.
                    if (m_guidRemap != null)
                    {
                        m_guidRemap.Add(oldLayerGuid, roomLayerModel.id);
                    }
                }

                // Instance layers remap their instances only when ids are renewed.
                if (roomLayerModel is GMRInstanceLayer_Model)
                {
                    if (_bAssignNewGuids)
                    {
                        // Each instance's old id is recorded against its new one.
                        foreach (GMRInstance_Model instanceModel in (roomLayerModel as GMRInstanceLayer_Model).instances)
                        {
                            Guid oldInstanceGuid = instanceModel.id;
                            instanceModel.id = Guid.NewGuid();
                            if (m_guidRemap != null)
                            {
                                m_guidRemap.Add(oldInstanceGuid, instanceModel.id);
                            }
                        }
                    }
                }
                else if (roomLayerModel is GMRAssetLayer_Model)
                {
                    // import dependant sprite + sequence etc.
                    GMRAssetLayer_Model assetLayerModel = roomLayerModel as GMRAssetLayer_Model;

                    // import our graphic assets
                    foreach (GMRGraphic_Model graphicAsset in assetLayerModel.assets.OfType<GMRGraphic_Model>())
                    {
                        if (_bAssignNewGuids)
                        {
                            Guid oldInstanceGuid = graphicAsset.id;
                            graphicAsset.id = Guid.NewGuid();
                            if (m_guidRemap != null)
                            {
                                m_guidRemap.Add(oldInstanceGuid, graphicAsset.id);
                            }
                        }

                        // The imported sprite's id replaces the stored one, which may differ when
                        // the sprite was given a new id.
                        if (m_bImportDependantResources)
                        {
                            GMSprite_Model spriteModel = ImportDependantResource<GMSprite_Model>(graphicAsset.spriteId);
                            graphicAsset.spriteId = spriteModel.id;
                        }
                    }

                    // import our sprite assets
                    foreach (GMRSpriteGraphic_Model graphicAsset in assetLayerModel.assets.OfType<GMRSpriteGraphic_Model>())
                    {
                        if (_bAssignNewGuids)
                        {
                            Guid oldInstanceGuid = graphicAsset.id;
                            graphicAsset.id = Guid.NewGuid();
                            if (m_guidRemap != null)
                            {
                                m_guidRemap.Add(oldInstanceGuid, graphicAsset.id);
                            }
                        }

                        if (m_bImportDependantResources)
                        {
                            GMSprite_Model spriteModel = ImportDependantResource<GMSprite_Model>(graphicAsset.spriteId);
                            graphicAsset.spriteId = spriteModel.id;
                        }
                    }
                }
                else if (roomLayerModel is GMRTileLayer_Model)
                {
                    GMRTileLayer_Model tileLayerModel = roomLayerModel as GMRTileLayer_Model;

                    // Empty tileset ids are skipped.
                    if (tileLayerModel.tilesetId != Guid.Empty && m_bImportDependantResources)
                    {
                        GMTileSet_Model tilesetModel = ImportDependantResource<GMTileSet_Model>(tileLayerModel.tilesetId);
                        tileLayerModel.tilesetId = tilesetModel.id;
                    }
                }
                else if (roomLayerModel is GMRPathLayer_Model)
                {
                    GMRPathLayer_Model pathLayerModel = roomLayerModel as GMRPathLayer_Model;

                    // Empty path ids are skipped.
                    if (pathLayerModel.pathId != Guid.Empty && m_bImportDependantResources)
                    {
                        GMPath_Model pathModel = ImportDependantResource<GMPath_Model>(pathLayerModel.pathId);
                        pathLayerModel.pathId = pathModel.id;
                    }
                }

                // Child layers go through the same rules.
                if (roomLayerModel.layers.Count > 0)
                {
                    ImportUpdateRoomLayers(roomLayerModel.layers, _bAssignNewGuids);
                }
            }
        }
        #endregion // batch import - room dependencies

        #region Batch Import - Misc

        /// <summary>
        /// Deletes the resource's existing project directory, if it has its own, and marks the
        /// model dirty. Returns the same object cast to T, or null for a mismatched type.
        /// </summary>
        private static T ImportUpdateResourceDetails<T>(GMResource_Model _resource) where T : ModelBase
        {
            // This brute force solution is needed to clean out resource files that don't have entries in the deserialised model
            if (HasOwnDirectory(_resource.controller))
            {
                // The directory is "<project>/<resource directory>".
                string _dirPath = FileAPIPath.Combine(DefaultMacros.ProjectDir, _resource.resourceDirectory());
                if (FileAPI.FileSystem.DirectoryExists(_dirPath).wait() != FileError.DirectoryNotFound)
                    FileAPI.FileSystem.DeleteDirectory(_dirPath).wait();
            }
            // Marked dirty so the imported resource is written out on the next save.
            _resource.SetDirty();
            // The cast does not copy. Callers patch the model they passed in.
            return _resource as T;            
        }
        #endregion // batch import

        #region Batch Import - Batch Import - POST Stage
        
        /// <summary>
        /// Registers an imported resource with the model manager, registers its sub-models and adds
        /// it to the resource tables, which raises OnAdd. Returns false only when one of these
        /// calls throws. The model is then released from the model manager.
        /// </summary>
        static bool ImportPostRegistration(GMResource_Model _resource, bool _isDependantResource)
        {
            bool result = true;

            {
                // Add and throw add event manually
                try
                {
                    // The model manager learns about the object before the resource tables do.
                    IDE.ModelManager.RegisterObject(_resource);
                    _resource.RegisterSubMVCModels();

                    // AddResource raises OnAdd for the imported resource.
                    AddResource(_resource);
                }
                catch (Exception e)
                {
                    // A failed registration is logged and undone in the model manager.
                    result = false;
                    Log.WriteLine(eLog.Default, "Error importing resource '{0}': {1}", _resource, e.Message);
                    IDE.ModelManager.ReleaseObject(_resource.id);
                }
            }

            return result;
        }

        #region Dependants

        // In this function, we perform the processing of all dependants referenced from an imported resource - this includes, but is not limited to
        // TileSet.spriteId - binding tilesets to sprites on the API side
        // rooms - binding room instances to the objects they are based on
        // objects and their events - binding objects to sprites and parents, and associating object events with the objects they wish to collide with
        private static void ImportHandleDependantResources(GMResource_Model _resource)
        {
            // Resolves references of tilesets, objects and rooms to imported or already registered
            // resources. Unresolved references are cleared. The resource is always marked dirty.
            eResource resourceType = ResourceHelper.GetTypeFromModelName(_resource.modelName);
            switch (resourceType)
            {
                case eResource.TileSet:
                    {
                        // A tileset's sprite is imported if missing. Without one, the sprite view
                        // is cleared.
                        GMTileSet_Model tileset = _resource as GMTileSet_Model;

                        // have to import sprite as a full dependant resource (if it's not present) because the bitmap only needs the sprite id to copy since it has no sprite model
                        GMSprite_Model sprite = ImportDependantResource<GMSprite_Model>(tileset.spriteId);
                        // A null sprite leaves the tileset without a sprite view.
                        if (sprite != null)
                        {
                            tileset.spriteView = sprite.view;
                        }
                        else
                        {
                            tileset.spriteView = null;
                        }
                    }
                    break;

                case eResource.Object:
                    {
                        // Objects gather their sprite, mask, parent and collision ids, import what
                        // is missing, then bind each reference or clear it.
                        GMObject_Model obj = (_resource as GMObject_Model);

                        // Ids not yet seen in this batch are collected here for one import pass.
                        HashSet<Guid> dependantResourceSet = new HashSet<Guid>();

                        // import dependencies from the external resources when we have them, otherwise clear the references
                        if (m_ExternalResources != null)
                        {
                            // Ids are collected only while an external resource list exists.
                            AddDependantResource(obj.spriteId, dependantResourceSet);
                            AddDependantResource(obj.maskSpriteId, dependantResourceSet);
                            AddDependantResource(obj.parentObjectId, dependantResourceSet);
                        }
                        else
                        {
                            // Without an external resource list, sprite, mask and parent
                            // references are cleared.
                            obj.maskSpriteId = obj.parentObjectId = obj.spriteId = Guid.Empty;
                        }

                        // Collision ids are cleared the same way when there is no external list.
                        foreach (var eventModel in obj.eventList)
                        {
                            if (m_ExternalResources == null)
                                eventModel.collisionObjectId = Guid.Empty;

                            AddDependantResource(eventModel.collisionObjectId, dependantResourceSet);
                        }
                        // All collected dependants are imported in one pass, and the result maps
                        // id → imported model.
                        Dictionary<Guid, GMResource_Model> importedDependents = ImportDependantResources(dependantResourceSet);

                        GMResource_Model dependant;
                        // Each reference is resolved first from this pass's imports, then from
                        // registered resources.
                        dependant = GetDependentResource<GMSprite_Model>(importedDependents, obj.spriteId);
                        if (dependant != null)
                        {
                            obj.spriteModelView = (dependant as GMSprite_Model).view;
                        }
                        else
                        {
                            // An unresolved reference is cleared so no dangling id remains.
                            obj.spriteId = Guid.Empty;
                            obj.spriteModelView = null;
                        }

                        dependant = GetDependentResource<GMSprite_Model>(importedDependents, obj.maskSpriteId);
                        if (dependant != null)
                        {
                            obj.maskSpriteView = (dependant as GMSprite_Model).view;
                        }
                        else
                        {
                            obj.maskSpriteId = Guid.Empty;
                            obj.maskSpriteView = null;
                        }

                        dependant = GetDependentResource<GMObject_Model>(importedDependents, obj.parentObjectId);
                        if (dependant != null)
                        {
                            obj.parentObjectView = (dependant as GMObject_Model).view;
                        }
                        else
                        {
                            obj.parentObjectId = Guid.Empty;
                            obj.parentObjectView = null;
                        }

                        // An unresolved collision reference keeps its id and only loses its view.
                        foreach (var eventModel in obj.eventList)
                        {
                            dependant = GetDependentResource<GMObject_Model>(importedDependents, eventModel.collisionObjectId);
                            if (dependant != null)
                            {
                                eventModel.collisionObjectView = (dependant as GMObject_Model).view;
                            }
                            else
                            {
                                eventModel.collisionObjectView = null;
                            }
                        }

                        // The temporary map is released.
                        importedDependents.Clear();
                    }
                    break;

                case eResource.Room:
                    // Rooms bind instance objects and background sprites through ImportLayers.
                    ImportLayers((_resource as GMRoom_Model).layers);
                    break;
            }

            // Marked dirty regardless of type.
            _resource.SetDirty();
        }

        /// <summary>
        /// Finds a dependant among this pass's imports or the registered resources. Null when it is
        /// in neither or is not a T.
        /// </summary>
        static private T GetDependentResource<T>(Dictionary<Guid, GMResource_Model> _importedDependents, Guid _resourceIdToFind) where T : GMResource_Model
        {
            GMResource_Model resource;
            if (!_importedDependents.TryGetValue(_resourceIdToFind, out resource))
            {
                resource = RetrieveResource(_resourceIdToFind) as GMResource_Model;
            }
            return resource as T;
        }

        /// <summary>
        /// Queues an id for dependant import unless it is empty or already seen. It is marked seen
        /// immediately, so a cycle such as A parent of B parent of A stops.
        /// </summary>
        private static void AddDependantResource(Guid _resourceId, HashSet<Guid> _dependantResourceSet)
        {
            if (_resourceId != Guid.Empty && !m_ImportedDependantResources.Contains(_resourceId))
            {
                _dependantResourceSet.Add(_resourceId);
                m_ImportedDependantResources.Add(_resourceId);
            }
        }

        /// <summary>
        /// Binds room layers to their dependants: instance layers to object views, background
        /// layers to sprite views. Other layer types are logged. Sub-layers are processed
        /// recursively.
        /// </summary>
        private static void ImportLayers(List<GMRLayer_Model> _layers)
        {
            foreach (GMRLayer_Model roomLayerModel in _layers)
            {
                // Each instance's object is imported if missing, and its view stored on the
                // instance.
                if (roomLayerModel is GMRInstanceLayer_Model)
                {
                    foreach (GMRInstance_Model instanceModel in (roomLayerModel as GMRInstanceLayer_Model).instances)
                    {
                        RetrieveResource(instanceModel.objId);
                        ImportFindExternalResourceById(instanceModel.objId.ToString());

                        // A missing object leaves the instance's view untouched.
                        GMObject_Model objInstance = ImportDependantResource<GMObject_Model>(instanceModel.objId);
                        if (objInstance != null)
                        {
                            instanceModel.objectView = objInstance.view;
                        }
                    }
                }
                else if (roomLayerModel is GMRBackgroundLayer_Model)
                {
                    GMRBackgroundLayer_Model backgroundLayerModel = roomLayerModel as GMRBackgroundLayer_Model;
                    // Backgrounds without a sprite are skipped.
                    if (backgroundLayerModel.spriteId != Guid.Empty)
                    {
                        // Hook up sprites for backgrounds
                        {
                            RetrieveResource(backgroundLayerModel.spriteId);
                            ImportFindExternalResourceById(backgroundLayerModel.spriteId.ToString());

                            GMSprite_Model spriteModel = ImportDependantResource<GMSprite_Model>(backgroundLayerModel.spriteId);
                            if (spriteModel != null)
                            {
                                backgroundLayerModel.spriteView = spriteModel.view;
                            }
                        }
                    }
                }
                else
                {
                    // Layer types with no dependants here are only logged.
                    Log.WriteLine(eLog.Default, "Unhandled layer type: " + roomLayerModel.GetType().ToString());
                }

                // Recursion into child layers.
                if (roomLayerModel.layers.Count > 0)
                {
                    ImportLayers(roomLayerModel.layers);
                }
            }
        }

        #region object/room dependency handling
        
        // Internal dependant resource import - only checks against prepackaged runtime resources
        private static Dictionary<string, object> ImportFindExternalResourceById(string _resourceId)
        {
            // Linear scan of the external list for an entry whose "Key" equals the id string.
            // Guid.ToString() gives lowercase hyphenated text, so keys must use that form. Null
            // without a list or a match.
            if (m_ExternalResources == null)
                return null;

            // Each entry is expected to be a dictionary, otherwise the foreach cast throws.
            foreach(Dictionary<string, object> resInfo in m_ExternalResources)
            {
                // Exact string equality.
                if ((resInfo["Key"] as string) == _resourceId)
                {
                    return resInfo;
                }                
            }
            return null;
        }

        /// <summary>
        /// Imports every id in the set that appears in the external list, in list order, calling
        /// ImportDependantResource&lt;T&gt; through reflection with T from the entry's
        /// "resourceType". Returns id → model. The set is emptied.
        /// </summary>
        private static Dictionary<Guid, GMResource_Model> ImportDependantResources(HashSet<Guid> _dependantResourceSet)
        {
            // Capacity is the set size plus one.
            Dictionary<Guid, GMResource_Model> importedResources = new Dictionary<Guid, GMResource_Model>(_dependantResourceSet.Count + 1); // Initialise with a capacity to reduce memory allocations

            if (m_ExternalResources != null && _dependantResourceSet.Count > 0)
            {
                // The generic import method is found by name and specialised per entry below.
                MethodInfo importMethod = m_ClassInstance.GetMethod("ImportDependantResource", BindingFlags.NonPublic | BindingFlags.Static);
                foreach(Dictionary<string, object> resInfo in m_ExternalResources)
                {
                    // lookup the resource by key name
                    string resourceId = resInfo["Key"] as string;
                    // Keys must be valid Guid text. A malformed key throws FormatException.
                    Guid resourceGuid = new Guid(resourceId);

                    // we've found the resource we're looking for, so pull out the resource data and import it
                    if (_dependantResourceSet.Contains(resourceGuid))
                    {
                        // The entry's declared type decides which model class the file is read
                        // into.
                        string resourceType = (resInfo["Value"] as Dictionary<string, object>)["resourceType"].ToString();

                        GMResource_Model newModel;
                        // Resolved as "<namespace>.<resourceType>_Model".
                        Type modelType = m_Assembly.GetType(m_NameSpace + "." + resourceType + "_Model");
                        MethodInfo modelMethod = importMethod.MakeGenericMethod(new Type[] {modelType});
                        object[] methodParams = new object[] {resourceGuid};
                        // Reflection call with the id as its one argument.
                        newModel = modelMethod.Invoke(null, methodParams) as GMResource_Model;
                        if (newModel != null)
                        {
                            importedResources.Add(resourceGuid, newModel);
                        }

                        // we can stop searching if we've found all the resources we have to import
                        _dependantResourceSet.Remove(resourceGuid);
                        // The scan ends early once every requested id has been handled.
                        if (_dependantResourceSet.Count == 0)
                            break;
                    }
                }
                // The set is cleared here as well.
                _dependantResourceSet.Clear();
            }

            return importedResources;
        }

        // this function is designed to be called by a reflection accessor
        private static T ImportDependantResource<T>(Guid _resourceGuid) where T : GMResource_Model
        {
            // Returns a registered resource with this id if it is a T. Otherwise it loads the
            // resource from the external list, imports it as a dependant and returns it. Null for
            // an empty id, a missing entry, a type clash or a failed import.
            if (_resourceGuid == Guid.Empty)
                return null; // don't process resources with no guid (null check for when our dependent resources are missing)

            T newResource = null;
            // An existing registration wins, so a resource already in the project is neither
            // copied nor imported again.
            ModelBase existing_resource = ResourceManager.RetrieveResource(_resourceGuid); // retrieve the references to the sprite at this point, before we register them upon batch completion
            if (existing_resource != null)
            {
                // if the resource already exists in our system do not process dependants
                if (existing_resource is T)
                    newResource = existing_resource as T;
                else
                    Log.WriteLine(eLog.Default, "Guid collision: resource of incorrect type already using Guid.");
            }
            else // load and return our resource, patching all dependants
            {
                // Looks up the entry for this id in the external list.
                Dictionary<string, object> resInfo = ImportFindExternalResourceById(_resourceGuid.ToString());
                if (resInfo == null)
                    return newResource;

                // The entry's "Value" holds the resource details.
                resInfo = resInfo["Value"] as Dictionary<string, object>;

                // Path of the resource file relative to the external project.
                string resourcePath = resInfo["resourcePath"].ToString();

                // Read from "<external>/<resourcePath>".
                GMResource_Model model = ImportDeserialiseResource(FileAPIPath.Combine(m_ExternalProjectPath, resourcePath));
                // Imported as a dependant, which resolves its own dependants recursively.
                newResource = model != null ? ImportPatchResource(model, true) as T : null;
            }

            return newResource;

        }        
        #endregion // Object/Room dependencies

        #endregion // dependent resource handling
        #endregion // post import function
        
        #region Batch Import - Loading Function

        // All this function does is set up the list of importing files and a callback function to load their json
        internal static bool BatchImportInProgress
        {
            // Set by ImportResourceBatch and cleared by EndImportResourceBatch.
            get { return m_bBatchImportInProgress; }
            set { m_bBatchImportInProgress = value; }
        }

        /// <summary>
        /// Lets callers outside the assembly check for a running batch.
        /// </summary>
        public static bool IsBatchImportInProgress()
        {
            return BatchImportInProgress;
        }

        /// <summary>
        /// Starts a batch import from _srcPath. Each entry's JSON is read and imported in list
        /// order, and the batch is completed once the last entry has been handled. An empty list,
        /// or a batch already running, reports 0 through _resultDel and returns.
        /// </summary>
        public static void ImportResourceBatch(string _srcPath, List<ResourceImportInfo> _importList, ImportProgressDelegate _progressDel, ImportResultDelegate _resultDel)
        {
            // An empty list reports 0 without touching any state.
            if (_importList.Count == 0)
            {
                if (_resultDel != null)
                    _resultDel(0);

                return;
            }
            // should not start a new batch import until we finish the old one...
            if (m_bBatchImportInProgress)
            {
                // A second batch is refused and reports 0. The running batch is unaffected.
                Log.WriteLine(eLog.Default, "ImportResourceBatch: import already in progress...");
                if (_resultDel != null)
                    _resultDel(0);
                return;
            }
            // Raised before any state is reset, so overlapping calls see it.
            BatchImportInProgress = true;

            // Every source path of this batch is resolved under this directory.
            m_ExternalProjectPath = _srcPath;
            // A fresh remap for this batch.
            m_guidRemap = new Dictionary<Guid, Guid>();
            
            m_importProgressCallback = _progressDel;
            m_importResultCallback = _resultDel;

            // Cleared per batch, so dependants seen in an earlier batch can be imported again.
            m_ImportedDependantResources = new HashSet<Guid>();
            // Room layer dependants are not imported within a batch.
            m_bImportDependantResources = false;

            // An empty list that is non-null, which is what ImportResourceModel checks for the
            // per-resource source directory layout.
            m_ExternalResources = new ArrayList();

            // Counts and the result list start from the entry count.
            m_importCount = _importList.Count;
            int resourceImportRemainingCount = m_importCount;
            m_failCount = 0;

            // Capacity equals the entry count.
            m_importedResources = new System.Collections.Generic.List<GMResource_Model>(_importList.Count);
            m_importList = _importList;
            // The reload map starts empty.
            m_reloadResources = new Dictionary<GMResource_Model, GMResource_Controller>();

            Log.WriteLine(eLog.Default, "Begin Import of {0} resources", resourceImportRemainingCount);
            for (int i = 0; i < _importList.Count; ++i)
            {
                ResourceImportInfo info = _importList[i];

                string resourceType = info.ResType;
                // The model type is resolved from the entry's declared type, not from the file's
                // contents.
                Type modelType = m_Assembly.GetType(m_NameSpace + "." + resourceType + "_Model");

                // read the json text so we can deserialise it directly into a model of the right type
                var resourceFile = FileAPIPath.Combine(m_ExternalProjectPath, info.ResourcePath);

                // wait() finishes each read and its callback before the next entry starts, so
                // entries are handled strictly in order.
                FileAPI.FileSystem.ReadText(resourceFile, 
                    delegate(object _result, object _ud)
                    {
                        string error;
                        // Deserialises straight into the declared type. A null model counts as a
                        // failure.
                        GMResource_Model model = JsonHelper.DeserializeType(_result as string, modelType, out error) as GMResource_Model;
                        if (model != null)
                        {
                            // Imported as a package entry.
                            GMResource_Model importedModel = ImportResourceModel(model, true); // patch resources as they come in
                            if (importedModel != null)
                            {
                                // Only imported entries get a model and join the result list.
                                // Skipped ones stay null without counting as failures.
                                info.ResourceModel = importedModel;
                                m_importedResources.Add(importedModel);
                            }
                        }
                        else
                        {
                            // Deserialisation failures are counted and logged with the reported
                            // error.
                            m_failCount++;
                            Log.WriteLine(eLog.Default, "Failed to deserialize imported resource: {0}", resourceFile);
                            Log.WriteLine(eLog.Default, "\t- {0}", error);
                        }
                        
                        // Every outcome counts down, and reaching 0 completes the batch.
                        int t = resourceImportRemainingCount - 1;
                        resourceImportRemainingCount = t;

                        UpdateImportProgress(t);
                    },
                    delegate(FileError _res, string _msg, object _ud)
                    {
                        // A file that cannot be read is also counted as a failure.
                        Log.WriteLine(eLog.Default, "Failed to load import resource file: {0}", resourceFile);
                        m_failCount++;
                        int t = resourceImportRemainingCount - 1;
                        resourceImportRemainingCount = t;
                        UpdateImportProgress(t);
                    }).wait() ;
            }
        }

        /// <summary>
        /// Reports progress as 1 − remaining/total, for example 3 of 10 remaining gives 0.7.
        /// Completes the batch when nothing remains.
        /// </summary>
        static void UpdateImportProgress(int _importRemainingCount)
        {
            if (m_importProgressCallback != null)
            {
                // compute progress from total vs. remaining
                float progress = 1.0f - (_importRemainingCount / (float)m_importCount);
                m_importProgressCallback(progress);
            }
            
            // Completion happens inside the last entry's callback.
            if (_importRemainingCount <= 0)
            {
                EndImportResourceBatch();
            }
        }

        /// <summary>
        /// Completes a batch. In list order, each imported entry either overwrites an existing
        /// controller or has its room parent patched, is placed in its default-view folder and is
        /// registered. Then object, tileset and room references are patched, and every imported
        /// model is finalised and marked dirty. Finally the change events, the result callback, the
        /// state reset and a warning dialog if registration failed.
        /// </summary>
        static void EndImportResourceBatch()
        {
            Log.WriteLine(eLog.Default, "Completed import: {0}/{1} resources imported", m_importCount - m_failCount, m_importCount);

            bool errors = false;

            if (m_importProgressCallback != null)
            {
                // Progress is set to 0.9 before the registration work.
                m_importProgressCallback(0.9f);
            }

            // Collected from overwritten controllers and raised together further down.
            List<ModelPropertyChange> changes = new List<ModelPropertyChange>();
            foreach (var info in m_importList)
            {
                if (info.ResourceModel != null)
                {
                    GMResource_Controller reload;
                    // A reload target takes over the imported model's data, and the imported model
                    // is then dropped from further processing.
                    if (m_reloadResources.TryGetValue(info.ResourceModel, out reload))
                    {
                        // Overwrite returns the property changes it made.
                        var reloadChanges = reload.Overwrite(info.ResourceModel.controller);
                        changes.AddRange(reloadChanges);
                        m_importedResources.Remove(info.ResourceModel);
                        continue;
                    }
         
                    // Rooms may point at a parent that was not imported.
                    GMRoom_Model room = info.ResourceModel as GMRoom_Model;
                    if (room != null)
                    {
                        // the parent room may not have been imported, so clear or patch the parent
                        {
                            Guid newGuid = Guid.Empty;
                            // The parent is remapped, or cleared when it is not registered.
                            if (PatchResourceGuid(room.parentId, out newGuid))
                                room.parentId = newGuid;

                            if (room.parentId != Guid.Empty)
                                RetrieveResourceController(room.parentId);
                        }
                    }

                    // Insert resource into folder tree. It's a merge operation so it will add to the folder tree or find the location in the tree if it exists already
                    GMFolder_Controller folder = AddFolderResource(DefaultViewName, info.ViewPath);

                    // The folder link is added only after registration succeeded.
                    if (ImportPostRegistration(info.ResourceModel, false))
                    {
                        // once we've got the resource and display folder, hook up the resource to the folder
                        if (folder != null)
                        {
                            // The children list is written back through the property.
                            List<Guid> childList = folder.children;
                            childList.Add(info.ResourceModel.id);
                            folder.children = childList;
                        }
                    }
                    else
                    {
                        // A failed entry is removed from the result list, so it is never patched
                        // or finalised.
                        m_importedResources.Remove(info.ResourceModel); // registration can fail if resource already exists - bail out and remove it from the list
                        StudioConsole.WriteLine("Resource '{0}' failed to import", info.ResourceModel.name);
                        errors = true;
                    }
                }
            }
            // The caller's list is not kept after this point.
            m_importList = null; // let it go, so the ref isn't held on longer than is necessary

            // Patch up object parents, object events and object sprites
            List<SolbeTec.MVCFormat.GMRoom_Model> importedRooms = new List<SolbeTec.MVCFormat.GMRoom_Model>();
            List<SolbeTec.MVCFormat.GMObject_Model> importedObjects = new List<SolbeTec.MVCFormat.GMObject_Model>();
            List<SolbeTec.MVCFormat.GMTileSet_Model> importedTileSets = new List<SolbeTec.MVCFormat.GMTileSet_Model>();
          
            // Imported models are sorted by type for the patching passes.
            foreach (var res in m_importedResources)
            {
                GMObject_Model obj = res as GMObject_Model;
                if (obj != null)
                    importedObjects.Add(obj);

                GMRoom_Model room = res as GMRoom_Model;
                if (room != null)
                    importedRooms.Add(room);

                GMTileSet_Model tileset = res as GMTileSet_Model;
                if (tileset != null)
                    importedTileSets.Add(tileset);
            }

            // Objects are patched first, then tilesets, then rooms.
            foreach (var obj in importedObjects)
            {
                // handle patching object guids of different resources
                PatchImportedObject(obj);
            }

            // A tileset's sprite reference is remapped, or cleared when unregistered.
            foreach (var tileset in importedTileSets)
            {
                Guid newGuid;
                if (PatchResourceGuid(tileset.spriteId, out newGuid))
                    tileset.spriteId = newGuid;
            }

            // Room patching may drop instances and assets whose targets are gone.
            foreach (var room in importedRooms)
            {
                // handle patching room guids of different resources
                PatchImportedRoom(room);
            }   

            // Every model that remains, dependants included, is finalised, post-imported and
            // marked dirty.
            foreach (var res in m_importedResources)
            {
                // Set all the resources to dirty here... some of them will have changed due to the imported project's config setup
                res.Finalise();
                res.PostImport();
                res.SetDirty();
            }

            Dictionary<string, string> copyCodeFiles = new Dictionary<string, string>();
            foreach (GMResource_Controller controller in m_reloadResources.Values)
            {
                // Overwritten controllers are finalised and marked dirty as well.
                controller.Finalise();
                controller.SetDirty();
            }

            // throw internal changes event
            if (changes != null)
                ControllerBase.ThrowChangeEvents(changes);

            // throw callback
            if (m_importResultCallback != null)
            {
                // The reported count is m_importCount minus m_failCount. For example, 10 entries
                // with 2 read or deserialise failures report 8.
                int importedOK = m_importCount - m_failCount;
                m_importResultCallback(importedOK);
            }

            // Clear out all variables holding the import state
            m_ExternalProjectPath = null;
            m_importProgressCallback = null;
            m_importResultCallback = null;
            m_importedResources = null;
            m_guidRemap = null;
            m_reloadResources = null;

            // Cleared only after the callbacks have run.
            BatchImportInProgress = false;

            // The warning is shown once for the whole batch.
            if (errors)
                MessageDialog.ShowWarning("Marketplace_Package_ImportError", "Marketplace_Package_ResourceImportError");
        }

        /// <summary>
        /// Maps an imported reference to its current id. True means the caller should store
        /// _newGuid, which may be Guid.Empty meaning drop the reference. For example, X remapped to
        /// a registered Y gives (Y, true), an unmapped registered Z gives (Z, false), and an
        /// unregistered Z gives (Empty, true). An empty input gives (Empty, false).
        /// </summary>
        static bool PatchResourceGuid(Guid _guid, out Guid _newGuid)
         {
            bool rc = false;
            // _newGuid starts as the input, so a false result still leaves a usable id.
            _newGuid = _guid;

            if (_guid != Guid.Empty)
            {
                Guid newGuid;
                // A remap recorded during this batch takes precedence.
                if (m_guidRemap.TryGetValue(_guid, out newGuid))
                {
                    _newGuid = newGuid;
                    rc = true; //yes, we patched
                }
                
                // A target not registered with the model manager is cleared.
                if (!IDE.ms_ModelManager.IsObjectRegistered(_newGuid))
                {
                    _newGuid = Guid.Empty;
                    rc = true; // patched
                }
            }

            return rc;
        }

         /// <summary>
         /// Patches an object's sprite, parent, mask and collision references. Any of them may
         /// become Guid.Empty.
         /// </summary>
         private static void PatchImportedObject(GMObject_Model obj)
         {
             Guid newGuid;
             if (PatchResourceGuid(obj.spriteId, out newGuid))
                 obj.spriteId = newGuid;
             
             if (PatchResourceGuid(obj.parentObjectId, out newGuid))
                 obj.parentObjectId = newGuid;

             if (PatchResourceGuid(obj.maskSpriteId, out newGuid))
                 obj.maskSpriteId = newGuid;

             // Empty collision ids are left as they are.
             foreach (var gmodEvent in obj.eventList)
             {
                 if (gmodEvent.collisionObjectId != Guid.Empty && PatchResourceGuid(gmodEvent.collisionObjectId, out newGuid))
                    gmodEvent.collisionObjectId = newGuid;
             }
         }

         /// <summary>
         /// Patches view follow targets and layers, then rebuilds the instance creation order
         /// without ids whose instances are gone.
         /// </summary>
         private static void PatchImportedRoom(GMRoom_Model room)
         {
             Guid newGuid;
             // Each view's follow object is patched.
             foreach (var viewModel in room.views)
             {
                 if (PatchResourceGuid(viewModel.objId, out newGuid))
                     viewModel.objId = newGuid;
             }

             // Layer patching may remove instances, which the creation order below must match.
             PatchImportedRoomLayers(room.layers);
             
            // Modify instance creation guids
            var instanceCreationOrder = room.instanceCreationOrderIDs;
            // Ids that stay registered are kept unchanged, because _newGuid starts as the input.
            if (instanceCreationOrder != null)
            {
                List<Guid> patchedInstanceCreationOrder = new List<Guid>();
                foreach (var guid in instanceCreationOrder)
                {
                    // The return value is not needed, because an empty _newGuid alone marks a
                    // dropped id.
                    PatchResourceGuid(guid, out newGuid);
                    if (newGuid != Guid.Empty)
                    {
                        patchedInstanceCreationOrder.Add(newGuid);
                    }
                }
                room.instanceCreationOrderIDs = patchedInstanceCreationOrder;
            }
         }

         /// <summary>
         /// Patches every layer's parent and its references. Instances whose object is gone and
         /// assets whose target is gone are removed. Tile and path references are only cleared.
         /// Child layers are handled recursively.
         /// </summary>
         private static void PatchImportedRoomLayers(List<GMRLayer_Model> _layers)
         {
             Guid newGuid;
             foreach (var layer in _layers)
             {
                 // Each layer's parent link is remapped.
                 if (PatchResourceGuid(layer.m_parentID, out newGuid))
                     layer.m_parentID = newGuid;

                 if (layer is GMRInstanceLayer_Model)
                 {
                     GMRInstanceLayer_Model l = layer as GMRInstanceLayer_Model;
                     // Removals go into a copy, so the loop can keep enumerating the original
                     // list.
                     List<GMRInstance_Model> patchedInstances = new List<GMRInstance_Model>(l.instances);
                     bool patched = false;
                     foreach (var instance in l.instances)
                     {
                         // The original parent link of each instance is remapped.
                         if (PatchResourceGuid(instance.m_originalParentID, out newGuid))
                             instance.m_originalParentID = newGuid;
                         
                         // An instance whose object reference clears to empty is removed.
                         if (PatchResourceGuid(instance.objId, out newGuid))
                         {
                             instance.objId = newGuid;
                             // Removed only when the patched id is Guid.Empty.
                             if (newGuid == Guid.Empty)
                             {
                                 patchedInstances.Remove(instance);
                                 patched = true;
                             }
                         }
                     }

                     // The list is replaced only when something was removed.
                     if (patched)
                         l.instances = patchedInstances;
                 }
                 else if (layer is GMRBackgroundLayer_Model)
                 {
                     GMRBackgroundLayer_Model l = layer as GMRBackgroundLayer_Model;

                     // A background sprite may become empty, but the layer stays.
                     if (l.spriteId != Guid.Empty && PatchResourceGuid(l.spriteId, out newGuid))
                         l.spriteId = newGuid;
                 }
                 else if (layer is GMRAssetLayer_Model)
                 {
                     GMRAssetLayer_Model l = layer as GMRAssetLayer_Model;

                     // Assets use the same copy-and-replace approach as instances.
                     List<GMRItem_Model> patchedAssets = new List<GMRItem_Model>(l.assets);
                     bool patched = false;

                     foreach (var asset in l.assets)
                     {
                         if (PatchResourceGuid(asset.m_originalParentID, out newGuid))
                             asset.m_originalParentID = newGuid;

                         GMRGraphic_Model graphicAsset = asset as GMRGraphic_Model;
                         // Each asset kind checks its own reference, and clearing it removes the
                         // asset.
                         if (graphicAsset != null &&  PatchResourceGuid(graphicAsset.spriteId, out newGuid))
                         {
                             graphicAsset.spriteId = newGuid;
                             if (newGuid == Guid.Empty)
                             {
                                 patchedAssets.Remove(asset);
                                 patched = true;
                             }
                         }

                         GMRSpriteGraphic_Model spriteAsset = asset as GMRSpriteGraphic_Model;
                         if (spriteAsset != null && PatchResourceGuid(spriteAsset.spriteId, out newGuid))
                         {
                             spriteAsset.spriteId = newGuid;
                             if (newGuid == Guid.Empty)
                             {
                                 patchedAssets.Remove(asset);
                                 patched = true;
                             }
                         }

                         GMRSequenceGraphic_Model sequenceAsset = asset as GMRSequenceGraphic_Model;
                         if (sequenceAsset != null && PatchResourceGuid(sequenceAsset.sequenceId, out newGuid))
                         {
                             sequenceAsset.sequenceId = newGuid;
                             if (newGuid == Guid.Empty)
                             {
                                 patchedAssets.Remove(asset);
                                 patched = true;
                             }
                         }

                         GMRParticleSystem_Model particleSystemAsset = asset as GMRParticleSystem_Model;
                         if (particleSystemAsset != null && PatchResourceGuid(particleSystemAsset.particleSystemId, out newGuid))
                         {
                             particleSystemAsset.particleSystemId = newGuid;
                             if (newGuid == Guid.Empty)
                             {
                                 patchedAssets.Remove(asset);
                                 patched = true;
                             }
                         }
                     }

                     if (patched)
                         l.assets = patchedAssets;

                 }
                 else if (layer is GMRTileLayer_Model)
                 {
                     GMRTileLayer_Model l = layer as GMRTileLayer_Model;
                     
                     // Tile and path layers keep existing with an empty reference.
                     if (PatchResourceGuid(l.tilesetId, out newGuid))
                         l.tilesetId = newGuid;
                 }
                 else if (layer is GMRPathLayer_Model)
                 {
                     GMRPathLayer_Model l = layer as GMRPathLayer_Model;

                     if (PatchResourceGuid(l.pathId, out newGuid))
                         l.pathId = newGuid;
                 }

                 // Child layers use the same rules.
                 if (layer.layers.Count > 0)
                 {
                     PatchImportedRoomLayers(layer.layers);
                 }
             }
         }

         #endregion // post import
         #endregion // batch import
        #region Project Load and Save Functions

        /// <summary>
        /// Deserialises a project from JSON text, queues it with its path and returns its
        /// controller. Config chains are applied only for the first project queued, so the config
        /// tree comes from the edited project alone.
        /// </summary>
        public static GMProject_Controller DeserialiseProject(string _jsonData, string _projectPath)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The JSON text is written into a memory stream for the serializer, using
                    // StreamWriter's default encoding.
                    StreamWriter writer = new StreamWriter(stream);
                    writer.Write(_jsonData);
                    writer.Flush();

                    // Rewound so the serializer reads from the start.
                    stream.Seek(0, SeekOrigin.Begin);
                    GMProject_Model projectModel = null;

                    // Load settings, which keep unknown members.
                    DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(GMProject_Model), GetSerializerSettings() );
                    projectModel = json.ReadObject(stream) as GMProject_Model;

                    // Queuing also records paths and normalises creation configs.
                    QueueProject(projectModel, _projectPath);

                    // A count of 1 means this is the edited project.
                    if (ProjectQueue.Count == 1)
                        SetupConfigs(projectModel.configs);

                    return projectModel.controller;
                }
            }
            catch (Exception e)
            {
                // Just rethrow
                throw e;
            }
        }

        /// <summary>
        /// Common serializer settings. When loading, _saving is false, so unknown members are
        /// retained as extension data. When saving, extension data is ignored.
        /// </summary>
        private static DataContractJsonSerializerSettings GetSerializerSettings(bool _saving = false)
        {
            DataContractJsonSerializerSettings settings = JsonHelper.GetCommonSerializerSettings();
            // The default is the load case.
            settings.IgnoreExtensionDataObject = _saving; // if we're loading, don't save down fields from future formats
            return settings;
        }

        /// <summary>
        /// Deserialises one resource from JSON, replaces every character from
        /// Path.GetInvalidPathChars in its name with "_", and optionally registers it, which raises
        /// OnAdd.
        /// </summary>
        public static GMResource_Controller DeserialiseResource(string _jsonData, GMResourceInfo_Controller _resInfo, bool _addResource = true)
        {
            // The resource type named by the info picks the model class.
            GMResource_Model resourceModel = DeserialiseIntoResourceModel(_jsonData, _resInfo.resourceType, _addResource);

            // Sanitise resource name NOW, rather than waiting for save
            if (resourceModel != null)
            {
                // Each invalid character is replaced one at a time.
                string invalidChars = new string(Path.GetInvalidPathChars());
                for (int i = 0; i < invalidChars.Length; i++) {
                    string expectedBadChar =  invalidChars[i].ToString ();
                    resourceModel.name = resourceModel.name.Replace (expectedBadChar, "_");
                }
            }

            // Actually register the resource...
            if (_addResource) {
                // Registered only when requested.
                AddResource (resourceModel);
            }

            return resourceModel.controller;
        }

        /// <summary>
        /// Deserialises JSON into "&lt;namespace&gt;.&lt;resource type&gt;_Model", for example
        /// "GMScript" gives GMScript_Model, and validates the model. A valid model is registered
        /// with the model manager when _register is set. An invalid one throws
        /// ResourceManagerException naming the resource.
        /// </summary>
        static private GMResource_Model DeserialiseIntoResourceModel(string _jsonData, string _resourceType, bool _register = true)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    StreamWriter writer = new StreamWriter(stream);
                    writer.Write(_jsonData);
                    writer.Flush();

                    stream.Seek(0, SeekOrigin.Begin);
                    String modelSpace = typeof(GMResource_Model).Namespace;
                    // The type is resolved from the model base class's own assembly and namespace.
                    Type type = typeof(GMResource_Model).Assembly.GetType(modelSpace + "." + _resourceType + "_Model");
                    DataContractJsonSerializer json = new DataContractJsonSerializer(type, GetSerializerSettings() );
                    GMResource_Model resourceModel = json.ReadObject(stream) as GMResource_Model;

                    // validate our model - do any model specific checks
                    if (resourceModel.Validate())
                    {
                        // add our model to the main MVC manager
                        if (_register)
                            IDE.ModelManager.RegisterObject(resourceModel);
                        
                        // Only validated models are returned.
                        return resourceModel;
                    }
                    else
                    {
                        // Validation failure throws rather than returning null.
                        throw new ResourceManagerException("Resource '" + resourceModel.name + "' failed validation");
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion // model loading


        // from runtime tools
        public static void ProcessLicensedOptions()
        {
            // Does nothing when no project is queued.
            if (ProjectModel == null)
                return;

            RemoveInvalidPlatformOptions();

            ProjectModel.SetDirty(false, true);

            List<string> optionsRequests = new List<string>();

            List<string> licensedPlatformCodeList = GetLicensedModuleOptions();
            RetrieveResourceListByType<GMOptionsBase_Controller>();
        }
        
        static private void RemoveInvalidPlatformOptions()
        {
            List<GMOptionsBase_Controller> options = RetrieveResourceListByType<GMOptionsBase_Controller>();
            
            List<string> licensedPlatformCodeList = GetLicensedModuleOptions();
            
            foreach (var option in options)
            {
                bool keep = false;
                foreach (var codeName in licensedPlatformCodeList)
                {
                    string licensedOptionName = "GM" + codeName + "Options";
                    keep |= (option.modelName == licensedOptionName);
                    if (keep) break;
                }
            }
        }

        /// <summary>
        /// Game speed of the first main options valid for the active config, or 30 when there is
        /// none.
        /// </summary>
        public static float GetGameFramesPerSecond()
        {
            List<GMMainOptions_Controller> options = RetrieveResourceListByType<GMMainOptions_Controller>();
            // Only the first options resource is consulted.
            if (options != null && options.Count > 0)
                return options[0].option_game_speed;
            return 30;
        }

        #region Path Functionality

        // Function returns the config specific path for a given file
        public static string GetConfigResourcePath(GMResourceInfo_Controller _resInfo, string _configName)
        {
            // For resourcePath "sprites/spr_a/spr_a.yy" and config "debug" this is
            // "debug/spr_a.debug.yy", relative to the resource directory.
            string _nakedFilename = FileAPIPath.GetFileNameWithoutExtension(_resInfo.resourcePath) + "." + _configName + ".yy";

            return FileAPIPath.Combine(_configName, _nakedFilename);
        }

        /// <summary>
        /// Directory of the first queued project holding the id. Empty string when no project holds
        /// it, and null when that project has no recorded path.
        /// </summary>
        static string GetProjectPath(Guid _id)
        {
            string projectPath = string.Empty;
            GMResourceInfo_Model resInfo;
            foreach (var project in ProjectQueue)
            {
                if (project.resources.TryGetValue(_id, out resInfo))
                {
                    // TryGetValue leaves null when the project has no entry.
                    ProjectPaths.TryGetValue(project, out projectPath);
                    break;
                }
            }
            // The empty string is returned only when no project owns the id.
            return projectPath;
        }

        /// <summary>
        /// Builds "&lt;projectDir&gt;/&lt;resource dir&gt;/&lt;config&gt;/&lt;filename&gt;", or
        /// without the config part when _configName is null. The info's model must be a resource
        /// model.
        /// </summary>
        internal static string GetConfigFilePath(GMResourceInfo_Model _resInfo, string _projectDir, string _filename, string _configName = null)
        {
            // Resource directory of the info's model.
            string resourceDir = (_resInfo.resource as GMResource_Model).resourceDirectory();
            if (_configName != null)
                return FileAPIPath.Combine(_projectDir, resourceDir, _configName, _filename);
            else
                return FileAPIPath.Combine(_projectDir, resourceDir, _filename);
        }

        /// <summary>
        /// Throws ArgumentNullException when the controller's resource is not registered.
        /// </summary>
        public static string GetDestPath(GMResource_Controller _controller)
        {
            ModelBase model = RetrieveResource(_controller.id);
            if (model == null)
            {
                throw new ArgumentNullException("Resource has not been registered with the project");
            }

            return GetDestPath(model as GMResource_Model);
        }

        /// <summary>
        /// Same as the controller overload, keyed by the view's id.
        /// </summary>
        public static string GetDestPath(GMResource_View _view)
        {
            ModelBase model = RetrieveResource(_view.id);
            if (model == null)
            {
                throw new ArgumentNullException("Resource has not been registered with the project");
            }

            return GetDestPath(model as GMResource_Model);
        }

        /// <summary>
        /// Relative .yy path of a resource's own file. Options files: "GMMainOptions" gives
        /// "options/main/options_main.yy". Included files under "datafiles" move to "datafiles_yy",
        /// so "datafiles/sub" with "a.txt" gives "datafiles_yy/sub/a.txt.yy". All other resources:
        /// "&lt;dest dir&gt;/&lt;name&gt;.yy".
        /// </summary>
        public static string GetDestPath(GMResource_Model _model)
        {
            string _resName = _model.name;
            string destDir = GetDestDirectory(_model);

            // handle specifically any custom filenames / prefixes etc.
            if (_model is GMOptionsBase_Model)
            {
                // Use default naming convention
                string _platformName = _model.modelName.Substring(2);
                // Text before "Options" is the platform name, for example "Main".
                _platformName = _platformName.Split(new string[]{"Options"}, StringSplitOptions.None)[0];
                // The whole file name is lowercased.
                return FileAPIPath.Combine(destDir, ("options_" + _platformName + ".yy").ToLower());
            }

            // Included files are named after their file name, not their resource name.
            if (_model is GMIncludedFile_Model)
            {
                GMIncludedFile_Model includedFile = _model as GMIncludedFile_Model;
                // The 9-character "datafiles" prefix is replaced, and a following slash is
                // dropped, so the rest of the path is kept.
                if (destDir.StartsWith("datafiles"))
                {
					//sometimes sub-folders are used, so strip off the start of the path
					destDir = destDir.Substring(9); //strip off datafiles.
					if (destDir.StartsWith("\\") || destDir.StartsWith("/"))
					{
						destDir = destDir.Substring(1); //if it started with a / strip that off too so we dont loose out a directory
					}

					//we need to store .yy extensions to a different folder
					//so that the included folder works with older versions
					destDir = FileAPIPath.Combine("datafiles_yy", destDir);
                }
                // ".yy" is appended to the full file name, extension included.
                return FileAPIPath.Combine(destDir, includedFile.fileName + ".yy");
            }

            // Standard layout for all other resources.
            return FileAPIPath.Combine(destDir, _resName + ".yy");
        }

        /// <summary>
        /// Throws ArgumentNullException when the controller's resource is not registered.
        /// </summary>
        public static string GetDestDirectory(GMResource_Controller _controller)
        {
            ModelBase model = RetrieveResource(_controller.id);
            if (model == null)
            {
                throw new ArgumentNullException("Resource has not been registered with the project");
            }

            return GetDestDirectory(model as GMResource_Model);
        }

        /// <summary>
        /// Relative directory of a resource. The default is "&lt;type folder&gt;/&lt;name&gt;", and
        /// compatibility scripts use "@&lt;name&gt;". Macros go to "macros", notes to "notes",
        /// included files to their stored filePath and folders to "views". Any "GM…Options" model
        /// goes to "options/&lt;platform&gt;", lowercase.
        /// </summary>
        public static string GetDestDirectory(GMResource_Model _model)
        {
            // The type folder comes from ResourceHelper.
            string folderName = ResourceHelper.GetFolderNameFromModelName(_model.modelName);

            string resName = _model.name;
            
            //patch in the @ notation to keep GML2.1 compatibility scripts along with the scripts resource
            if (_model is GMScript_Model && (_model as GMScript_Model).IsCompatibility)
            {
                resName = "@" + resName;
            }

            // Default layout, overridden by the special cases below.
            string destDir = FileAPIPath.Combine(folderName, resName);

            // special cases
            switch (_model.modelName)
            {
                case "GMMacros":
                    destDir = "macros"; // this type always ends up in the root/project directory
                break;

                case "GMNotes":
                    destDir = "notes"; // this type always ends up in the root/project directory
                break;

                case "GMIncludedFile":
                    destDir = (_model as GMIncludedFile_Model).filePath; // when loaded, the file knows where it came from - use the stored filepath
                    break;

                case "GMFolder":
                        destDir = "views"; // force folders to be written in a different location.
                        break;
            }

            // The options rule runs after the switch and overrides it.
            if (_model.modelName.StartsWith("GM") && _model.modelName.EndsWith("Options"))
            {
                string _platformName = _model.modelName.Substring(2);
                _platformName = _platformName.Split(new string[]{"Options"}, StringSplitOptions.RemoveEmptyEntries)[0];
                destDir = FileAPIPath.Combine("options", _platformName.ToLower());
            }

            return destDir;
        }

        /// <summary>
        /// Included files, notes and folders share a directory with others. Every other type,
        /// options included, has its own, which import and creation delete before writing.
        /// </summary>
        public static bool HasOwnDirectory(GMResource_Controller _controller)
        {
            bool hasOwnDirectory;

            switch (_controller.modelName)
            {
                case "GMIncludedFile":
                case "GMNotes":
                case "GMFolder":
                hasOwnDirectory = false;
                break;

                default:
                    hasOwnDirectory = true;
                break;
            }

            // options always have their own directory
            if (_controller.modelName.StartsWith("GM") && _controller.modelName.EndsWith("Options"))
            {
                // Options always count as having their own directory.
                hasOwnDirectory = true;
            }

            return hasOwnDirectory;
        }
        
        /// <summary>
        /// "&lt;owning project dir&gt;/&lt;filePath&gt;/&lt;name&gt;". The resource must be a
        /// registered included file.
        /// </summary>
        public static string GetDatafilePath(Guid _resourceId, string _config = null)
        {
            GMIncludedFile_Model file = GetResourceByID<GMIncludedFile_Model>(_resourceId);

            string name = file.name;
            // Rooted at the owning project's directory, so inherited data files resolve into their
            // own project.
            return FileAPIPath.Combine(GetProjectPath(_resourceId), file.filePath, name);
        }

        /// <summary>
        /// Looks the sprite up in the model manager, not in the resource tables. A missing sprite
        /// breaks into the debugger and returns "".
        /// </summary>
        public static string GetImagePath(Guid _spriteId, Guid _layerId, Guid _frameId, string _config = null, bool _returnPotential = false)
        {
            GMSprite_Model _sprite = IDE.ms_ModelManager.FindObject<GMSprite_Model>(_spriteId);
            if (_sprite == null)
            {
                // Breaks into the debugger.
                NorraVio.BreakDebugger();
                return "";
            }
            return GetImagePath(_sprite, _layerId, _frameId, _config, _returnPotential);
        }

        /// <summary>
        /// Image file of a sprite frame or layer: "&lt;frame&gt;" or
        /// "layers/&lt;frame&gt;/&lt;layer&gt;", plus ".png" for bitmap and vector sprites, ".swf"
        /// for SWF and ".json" for eGMSpriteType.Spine. Unknown types return null.
        /// </summary>
        internal static string GetImagePath(GMSprite_Model _sprite, Guid _layerId, Guid _frameId, string _config = null, bool _returnPotential = false)
        {
            string framename = _frameId.ToString();
            
            // Guid.Empty as layer selects the frame's composite image.
            if (!_layerId.Equals(Guid.Empty))
            {
                framename = FileAPIPath.Combine("layers", framename, _layerId.ToString());
            }
            
            string imgfile;

            // The extension follows the sprite type.
            switch(_sprite.type)
            {
                case (eGMSpriteType.Bitmap):
                case (eGMSpriteType.Vector):
                {
                    imgfile = string.Format("{0}.png", framename);
                    break;
                }
                case (eGMSpriteType.SWF):
                {
                    imgfile = string.Format("{0}.swf", framename);
                    break;
                }
                case (eGMSpriteType.Spine):
                {
                    imgfile = string.Format("{0}.json", framename);
                    break;
                }
                default:
                    Log.WriteLine(eLog.Verbose, "GetImagePath for sprite that's not a known type");
                    NorraVio.BreakDebugger(); // catch unhandled control paths
                    return null;
            }
 
            // A sprite not yet registered, as during import, gets a plain project-local path.
            GMResourceInfo_Model resInfo = GetResourceInfo(_sprite.id);
            if (resInfo == null)
            {
                // we don't have this resource yet, so lookup a local path for the image data
                return FileAPIPath.Combine(DefaultMacros.ProjectDir, _sprite.resourceDirectory(), imgfile);
            }

            // Registered sprites resolve through GetSupplementaryResourcePath, which may redirect
            // to a delta copy.
            return GetSupplementaryResourcePath(resInfo, imgfile, _config, _returnPotential);
        }

        /// <summary>
        /// Associated files of a sprite frame, named by frame id in the sprite's project directory.
        /// For the atlas textures of eGMSpriteType.Spine, the atlas is parsed for image names.
        /// Returns null for an unknown file kind.
        /// </summary>
        internal static List<string> GetAssociatedImagePath(eSpriteAssociatedFile _file, GMSprite_Model _sprite, Guid _frameId, string _imagePath = null) 
        {
            List<string> strings = new List<string>();

            // Fixed to the project directory, whatever _imagePath says.
            string spriteDir = FileAPIPath.Combine(DefaultMacros.ProjectDir, _sprite.resourceDirectory ());

            switch (_file) 
            {
                case(eSpriteAssociatedFile.Json):
                    {
                        strings.Add(FileAPIPath.Combine(spriteDir, String.Format("{0}.json", _frameId)));
                        break;
                    }
                case(eSpriteAssociatedFile.Atlas):
                    {
                        strings.Add(FileAPIPath.Combine(spriteDir, String.Format("{0}.atlas", _frameId)));
                        break;
                    }
                case(eSpriteAssociatedFile.SWF):
                    {
                        strings.Add(FileAPIPath.Combine(spriteDir, String.Format("{0}.swf", _frameId)));
                        break; 
                    }
                case(eSpriteAssociatedFile.SpineTexture):
                    {
                        // Textures are looked up next to the atlas, under _imagePath when given.
                        string atlasdir  = _imagePath != null ? _imagePath : spriteDir;
                        string atlaspath = FileAPIPath.Combine (atlasdir, String.Format("{0}.atlas", _frameId));
                        // A missing atlas falls back to the names stored on the sprite, without
                        // checking that they exist.
                        if(FileAPI.FileSystem.FileExists(atlaspath).wait() == FileError.NoError)
                        {
                            FileAPI.FileSystem.GetStream(atlaspath, 
                                delegate(object _data, object _user)
                            {
                                StreamReader inputFile = _data as StreamReader;
                                
                                String inputLine;
                                
                                bool readimages = false;
                                // Only a line directly after a blank line is taken as an image
                                // name. A first line with no blank before it is not taken.
                                while ( (inputLine = inputFile.ReadLine()) != null )
                                {
                                    // A blank line marks the start of the next entry.
                                    if(String.IsNullOrWhiteSpace(inputLine))
                                    {
                                        readimages = true;
                                    }
                                    else if (readimages)
                                    {
                                        // found an image declaration
                                        string imagepath = FileAPIPath.Combine(atlasdir, inputLine);
                                        // Names from the atlas are accepted only if they stay
                                        // inside the atlas directory and exist.
                                        if(IsPathInsideDirectory(atlasdir, imagepath) && FileAPI.FileSystem.FileExists(imagepath).wait() == FileError.NoError)
                                            strings.Add(imagepath);

                                        // One name per blank line.
                                        readimages = false;
                                    }
                                }
                            },
                                delegate(FileError _res, string _msg, object _ud) 
                            { 
                                Log.WriteLine(eLog.Developer, "Spine atlas '" + MacroExpansion.Expand (atlaspath) + "' error: " + _msg); 
                            }, -999, null).wait();

                            // fall back to the textures stored on the sprite when the atlas lists no filenames
                            if (strings.Count == 0)
                            {
                                // The stored names are used when the atlas yielded no usable
                                // image.
                                if (_sprite.spineAtlasTextures != null)
                                {
                                    for (int n = 0; n < _sprite.spineAtlasTextures.Count; ++n)
                                    {
                                        var name = _sprite.spineAtlasTextures[n];
                                        strings.Add(FileAPIPath.Combine(atlasdir, name));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Same fallback when there is no atlas file.
                            if (_sprite.spineAtlasTextures != null)
                            {
                                for (int n = 0; n < _sprite.spineAtlasTextures.Count; ++n)
                                {
                                    var name = _sprite.spineAtlasTextures[n];
                                    strings.Add(FileAPIPath.Combine(atlasdir, name));
                                }
                            }
                        }
                        break;
                    }
                // Unknown kinds return null.
                default:
                    strings.Add(null);
                    return null;
            }

            return strings;
        }
                
        /// <summary>
        /// "&lt;name&gt;.vsh" in the shader's resource directory. The id must belong to a
        /// registered shader.
        /// </summary>
        public static string GetVertexPath(Guid _resourceId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_resourceId);
            GMShader_Model shaderModel = resInfo.resource as GMShader_Model;
            return GetSupplementaryResourcePath(resInfo, shaderModel.name + kVertexShaderExtension, _config, _returnPotential);
        }

        public static string GetFragmentPath(Guid _resourceId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_resourceId);
            GMShader_Model shaderModel = resInfo.resource as GMShader_Model;
            return GetSupplementaryResourcePath(resInfo, shaderModel.name + kFragmentShaderExtension, _config, _returnPotential);
        }

        /// <summary>
        /// Sounds are stored under their own name without an extension.
        /// </summary>
        public static string GetSoundPath(Guid _resourceId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_resourceId);
            GMSound_Model soundModel = resInfo.resource as GMSound_Model;
            return GetSupplementaryResourcePath(resInfo, soundModel.name, _config, _returnPotential);
        }

        /// <summary>
        /// "&lt;name&gt;.png" for a font's bitmap.
        /// </summary>
        public static string GetFontBitmapPath(Guid _resourceId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_resourceId);
            string imagename  = (resInfo.resource as GMFont_Model).name + ".png";
            return GetSupplementaryResourcePath(resInfo, imagename, _config, _returnPotential);
        }

        //modifies a font path to return a path representing where the backup of it's pre-regen image is stored
        public static string GetFontBackupFilename(string _path)
        {
            // Inserts ".old" before the extension, for example "a/font.png" gives
            // "a/font.old.png". Without an extension it is appended.
            var extension = FileAPIPath.GetExtension(_path);
            // The extension is cut off and re-appended after the marker.
            return _path.Remove(_path.Length - extension.Length) + ".old" + extension;
        }

        //modifies a font path to return a path that shows the baked gamemaker 1 font
        public static string GetGMS1FontBackupFilename(string _path)
        {
            // Same rule with ".gms1", for example "a/font.png" gives "a/font.gms1.png".
            var extension = FileAPIPath.GetExtension(_path);
            return _path.Remove(_path.Length - extension.Length) + ".gms1" + extension;
        }

        /// <summary>
        /// Dispatches to the code file path for the resource's model type, using _subResourceId for
        /// events, moments and instances, and _fileExtension for shaders. Other types give an empty
        /// string.
        /// </summary>
        public static string GetDocumentPath(Guid _resourceId, Guid _subResourceId, string _fileExtension)
        {
            string path = string.Empty;

            // The model manager lookup finds any model by id, not only resources.
            ModelBase model = IDE.ms_ModelManager.FindObject<ModelBase>(_resourceId);
            if (model != null)
            {
                if (model is GMScript_Model)
                {
                    // no sub resource id for actual script files, as scripts are the sub resource
                    path = GetScriptPath(_resourceId);
                }
                else if (model is GMObject_Model)
                {
                    path = GetObjectCodePath(_resourceId, _subResourceId);
                }
                else if (model is GMTimeline_Model)
                {
                    path = GetTimelineCodePath(_resourceId, _subResourceId);
                }
                else if (model is GMRoom_Model)
                {
                    if (_subResourceId != Guid.Empty)
                    {
                        path = GetInstanceCreationCodePath(_resourceId, _subResourceId);
                    }
                    else
                    {
                        path = GetRoomCreationCodePath(_resourceId);
                    }
                }
                else if (model is GMShader_Model)
                {
                    // The shader file is picked by extension, case-insensitive.
                    if (_fileExtension.EndsWith(kFragmentShaderExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        path = GetFragmentPath(_resourceId);
                    }
                    else if (_fileExtension.EndsWith(kVertexShaderExtension, StringComparison.OrdinalIgnoreCase))
                    {
                        path = GetVertexPath(_resourceId);
                    }
                }
                else if (model is GMNotes_Model)
                {
                    path = GetNotesPath(_resourceId);
                }
                else if (model is GMBaseTrack_Model)
                {
                    GMEvent_Model evnt = (model as GMBaseTrack_Model).events.Find(e=> e.id == _subResourceId);
                }
            }
            return path;
        }

        /// <summary>
        /// "embed/&lt;keyframe id&gt;&lt;default script extension&gt;" inside the sequence's
        /// resource directory.
        /// </summary>
        public static string GetSequenceScriptPath(Guid _resourceId, Guid _keyframeId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_resourceId);
            // Built as a relative subpath for GetSupplementaryResourcePath.
            string filename = FileAPIPath.Combine("embed", _keyframeId.ToString() + ResourceHelper.GetDefaultScriptExtension());
            return GetSupplementaryResourcePath(resInfo, filename, _config, _returnPotential);
        }

        /// <summary>
        /// "&lt;name&gt;&lt;default script extension&gt;" in the script's resource directory.
        /// </summary>
        public static string GetScriptPath(Guid _resourceId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_resourceId);
            GMScript_Model scriptModel = resInfo.resource as GMScript_Model;
            string filename = scriptModel.name + ResourceHelper.GetDefaultScriptExtension();
            return GetSupplementaryResourcePath(resInfo, filename, _config, _returnPotential);
        }

        /// <summary>
        /// "&lt;name&gt;.yym" for macros.
        /// </summary>
        public static string GetMacrosPath(Guid _resourceId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_resourceId);
            GMMacros_Model model = resInfo.resource as GMMacros_Model;
            string filename = model.name + ".yym";
            return GetSupplementaryResourcePath(resInfo, filename, _config, _returnPotential);
        }

        /// <summary>
        /// "&lt;name&gt;.txt" for notes.
        /// </summary>
        public static string GetNotesPath(Guid _resourceId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_resourceId);
            GMNotes_Model model = resInfo.resource as GMNotes_Model;
            string filename = model.name + ".txt";
            return GetSupplementaryResourcePath(resInfo, filename, _config, _returnPotential);
        }

        // two versions of 'get event code' exist, one taking the owning model and one taking the owning controller
        public static string GetEventCodePath(ModelBase _owner, GMEvent_View _event, string _config = null, bool _returnPotential = false)
        {
            // Objects key code by event, timelines by the event's number. Other owners give "".
            if (_owner is GMObject_Model)
                return GetObjectCodePath(_owner.id, _event, _config, _returnPotential);

            if (_owner is GMTimeline_Model)
                return GetTimelineCodePath(_owner.id, _event.enumb, _config, _returnPotential );

            return "";
        }

        /// <summary>
        /// Controller variant with the same dispatch.
        /// </summary>
        public static string GetEventCodePath(ControllerBase _owner, GMEvent_View _event, string _config = null, bool _returnPotential = false)
        {
            if (_owner is GMObject_Controller)
                return GetObjectCodePath(_owner.id, _event, _config, _returnPotential );

            if (_owner is GMTimeline_Controller)
                return GetTimelineCodePath(_owner.id, _event.enumb, _config, _returnPotential );

            return "";
        }

        /// <summary>
        /// The event file name embeds the event type, number and id, so each event has its own
        /// file.
        /// </summary>
        public static string GetObjectCodePath(Guid _objectId, GMEvent_View _event, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_objectId);
            // Built by EventToString with the default script extension appended.
            string filename = SolbeTec.GMX.EventToString.GetEventName_Simple(_event.eventtype, _event.enumb, _event.id.ToString()) + ResourceHelper.GetDefaultScriptExtension();
            return GetSupplementaryResourcePath(resInfo, filename, _config, _returnPotential);
        }

        /// <summary>
        /// Null when the object or the event id is not found.
        /// </summary>
        public static string GetObjectCodePath(Guid _objectId, Guid _eventId, string _config = null, bool _returnPotential = false)
        {
            GMObject_Model _object = RetrieveResource(_objectId) as GMObject_Model;
            if (_object == null)
                return null;
            
            GMEvent_Model e = _object.eventList.FirstOrDefault(_e=>_e.id == _eventId);
            if (e == null)
                return null;
            
            return GetObjectCodePath(_objectId, e.view, _config, _returnPotential);
        }

        /// <summary>
        /// "moment_&lt;step&gt;&lt;ext&gt;", for example step 5 gives "moment_5" plus the default
        /// script extension.
        /// </summary>
        public static string GetTimelineCodePath(Guid _timelineId, int _step, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_timelineId);
            string filename = "moment_" +  _step.ToString() + ResourceHelper.GetDefaultScriptExtension();
            return GetSupplementaryResourcePath(resInfo, filename, _config, _returnPotential);
        }

        /// <summary>
        /// Null when the timeline or a moment with that event id is not found.
        /// </summary>
        public static string GetTimelineCodePath(Guid _timelineId, Guid _eventId, string _config = null, bool _returnPotential = false)
        {
            GMTimeline_Model _timeline = RetrieveResource(_timelineId) as GMTimeline_Model;
            if (_timeline == null)
                return null;
            
            // Moments without an event are skipped.
            GMMoment_Model m = _timeline.momentList.FirstOrDefault(_e=>_e.evnt != null && _e.evnt.id == _eventId);
            if (m == null)
                return null;
            
            return GetTimelineCodePath(_timelineId, m.moment, _config, _returnPotential);
        }

        /// <summary>
        /// A fixed name, "RoomCreationCode" plus the default script extension.
        /// </summary>
        public static string GetRoomCreationCodePath(Guid _roomId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_roomId);
            
            GMRoom_Model roomModel = resInfo.resource as GMRoom_Model;
            string filename = "RoomCreationCode";
            filename = filename + ResourceHelper.GetDefaultScriptExtension();
            return GetSupplementaryResourcePath(resInfo, filename, _config, _returnPotential);
        }

        /// <summary>
        /// The instance's name is part of the file name, so renaming an instance changes its code
        /// path.
        /// </summary>
        public static string GetInstanceCreationCodePath(Guid _roomId, GMRInstance_View _rinstance, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_roomId);

            // "InstanceCreationCode_<name><ext>".
            string filename = "InstanceCreationCode_" + _rinstance.name + ResourceHelper.GetDefaultScriptExtension();
            return GetSupplementaryResourcePath(resInfo, filename, _config, _returnPotential);
        }

        /// <summary>
        /// Null when the room or the instance id is not found.
        /// </summary>
        public static string GetInstanceCreationCodePath(Guid _roomId, Guid _instanceId, string _config = null, bool _returnPotential = false)
        {
            GMRoom_Model room = RetrieveResource(_roomId) as GMRoom_Model;
            if (room == null)
                return null;
            
            GMRInstance_Controller instanceController = room.RetrieveInstance(_instanceId);
            if (instanceController == null)
                return null;

            return GetInstanceCreationCodePath(_roomId, instanceController.view, _config, _returnPotential);
        }

        /// <summary>
        /// A fixed file name in the tileset's resource directory.
        /// </summary>
        public static string GetTileMapPath(Guid _tileMapId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_tileMapId);
            
            string filename = "output_tileset.png";
            return GetSupplementaryResourcePath(resInfo, filename, _config, _returnPotential);
        }

        /// <summary>
        /// "&lt;owning project dir&gt;/views/&lt;name&gt;.yy". A folder's name is its id string, as
        /// set in AddFolderResource.
        /// </summary>
        public static string GetFolderPath(Guid _resourceId)
        {
            GMFolder_Model _folder = GetResourceByID<GMFolder_Model>(_resourceId);
            // The folder must be registered, otherwise _folder is null.
            return FileAPIPath.Combine(GetProjectPath(_resourceId), "views", _folder.name + ".yy");
        }

        /// <summary>
        /// "${options_dir}/&lt;platform&gt;/&lt;config&gt;/&lt;_path&gt;", with the macro token
        /// left unexpanded and no config part for "default". For example, GMMainOptions, config
        /// "debug" and "x.png" give "${options_dir}/main/debug/x.png".
        /// </summary>
        public static string GetOptionsPath(Guid _id, string _path, string _config = null)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_id);
            // Inherited options resolve "default" to their project's inherited config name.
            string options_dir = ResolveConfig(_id, _config);
            if (options_dir.Equals("default"))
                options_dir = string.Empty;
        
            // Every "GM" and "Options" is removed, and the rest is lowercased.
            string platformName = resInfo.resourceType.Replace("GM","").Replace ("Options","").ToLower();
            // there are no Resource Config files for options, so don't bother appending ext + out folder...
            return FileAPIPath.Combine("${options_dir}", platformName, options_dir, _path);
        }
        
        #region Harder / Extension / Runtime Paths
        /// <summary>
        /// Base directory of an extension under its owning project.
        /// </summary>
        public static string GetExtensionPath(Guid _resourceId, string _config = null, bool _returnPotential = false)
        {
            GMResourceInfo_Model resInfo = GetResourceInfo(_resourceId);
            string projectPath = GetProjectPath(_resourceId);

            string extensionDir = (resInfo.resource as GMResource_Model).resourceDirectory();
            return FileAPIPath.Combine(projectPath, extensionDir); // base extension path, no platform support
        }
        #endregion // Extension Paths

        // resolve config considering resource scope - in project, in a platform, or in a runtime
        // be careful using this, we do it for options, but for files that need to be written out, this will break
        // because it might return the project directory - in some cases it is OK because we deserialise immediately rather than 'saving late'
        private static string ResolveConfig(Guid _id, string _config)
        {
            // An empty config means the active one.
            string config = (string.IsNullOrEmpty(_config) ? ConfigTree.ActiveConfigName() : _config);
            // The owning project decides whether "default" is translated.
            GMProject_Model project = GetResourceProjectModel(_id);
            // For resources of inherited projects, "default" becomes that project's inherited
            // config name. Resources of the edited project keep it.
            if (project != ResourceManager.ProjectModel && config == "default")
            {
                config = GetProjectInheritedConfigName(project);
            }
            return config;
        }

        internal static string GetSupplementaryResourcePath(GMResourceInfo_Model _resInfo, string _filename, string _config, bool _returnPotential = false)
        {
            Guid _resourceId = _resInfo.resource.id;
            // "default" stays "default" only for resources of the edited project, which skip the
            // delta lookup.
            if (!ResolveConfig(_resourceId, "default").Equals("default"))
            {
                GMResourceInfo_Model originalInfo;
                // Only inherited resources altered in the edited project can have delta files.
                if (ResourceManager.ProjectModel.parentProject.alteredResources.TryGetValue(_resourceId, out originalInfo))
                {
                    // The altered info's delta list is searched against the resource's inherited
                    // config stack.
                    string highestConfig = GetHighestFileConfig(_resourceId, originalInfo, "default", _filename);
                    if (!highestConfig.Equals("default"))
                    {
                        // Delta files live under the edited project's directory, not the inherited
                        // one.
                        return GetConfigFilePath(_resInfo, DefaultMacros.ProjectDir, _filename, highestConfig);
                    }
                }
            }
            // Falls back to the file in the owning project.
            return GetConfigFilePath(_resInfo, GetProjectPath(_resourceId), _filename);
        }

        /// <summary>
        /// Path where a file of a resource should be saved. Edited-project resources keep
        /// _filePath. For inherited resources, the part after the resource directory is re-rooted
        /// under "&lt;ProjectDir&gt;/&lt;resource dir&gt;/&lt;scope config&gt;/", and with
        /// _storeFileSaved the altered info and its "scope;file" entry are recorded.
        /// </summary>
        public static string GetConfigSavePath(Guid _resourceId, string _filePath, bool _storeFileSaved = true, string _configName = null)
        {
            Func<GMResourceInfo_Model,string> ResourcePathSetup = delegate(GMResourceInfo_Model _resInfo)
            {
                GMResource_Model resource = _resInfo.resource as GMResource_Model;
                string resourceDir = resource.resourceDirectory();
                // _filePath must contain the resource directory, otherwise an ArgumentException is
                // thrown.
                int dirIndex = _filePath.IndexOf(resourceDir);

                // The failure is logged before throwing.
                if (dirIndex < 0)
                {
                    string errorString = "Config file path '" + _filePath + "' is malformed for resource '" + resource.name + "'";
                    Log.WriteLine(eLog.Developer, errorString);
                    throw new ArgumentException(errorString);
                }

                // Skips the directory and one separator. For "<p>/scripts/scr_a/scr_a.gml" with
                // directory "scripts/scr_a" this gives "scr_a.gml". The path must extend past the
                // directory.
                return _filePath.Substring(dirIndex + resourceDir.Length + 1);
            };

            // Resolving "default" tells inherited resources apart from those of the edited
            // project.
            string scopeConfig = ResolveConfig(_resourceId, "default");
            if (!scopeConfig.Equals("default")) // applies to both platform and runtime config scopes
            {
                GMProject_Model projectModel = GetResourceProjectModel(_resourceId);
                GMResourceInfo_Model originalInfo;

                // On the first save of an inherited resource, an altered info is created in the
                // edited project's parent project data.
                if (!ResourceManager.ProjectModel.parentProject.alteredResources.TryGetValue(_resourceId, out originalInfo))
                {
                    // The altered info is created and stored only when the save is being recorded.
                    if (_storeFileSaved)
                    {
                        originalInfo = CreateResourceInfo(GetResourceInfo(_resourceId).resource);
                        Dictionary<Guid, GMResourceInfo_Model> alteredResources = ResourceManager.ProjectModel.parentProject.alteredResources;
                        alteredResources.Add(_resourceId, originalInfo);
                        ResourceManager.ProjectModel.parentProject.alteredResources = alteredResources;
                    }
                    else
                    {
                        // A save that is not recorded uses the original info without storing
                        // anything.
                        originalInfo = GetResourceInfo(_resourceId);
                    }
                }

                // return the config path ready to save
                string filename = ResourcePathSetup(originalInfo);

                // Each delta entry is recorded once. Later saves of the same file find it already
                // present.
                if (_storeFileSaved)
                {
                    // For example "inherited;scr_a.gml".
                    string originalFile = scopeConfig + ConfigSeparatorChar + filename;
                    if (!originalInfo.configDeltaFiles.Contains(originalFile))
                    {
                        List<string> configDeltaList = originalInfo.configDeltaFiles;
                        configDeltaList.Add(originalFile);
                        originalInfo.configDeltaFiles = configDeltaList;
                    }
                }

                // For example "<ProjectDir>/scripts/scr_a/inherited/scr_a.gml".
                return GetConfigFilePath(originalInfo, DefaultMacros.ProjectDir, filename, scopeConfig);
            }

            // adjust non config specific path and return it directly
            ResourcePathSetup(GetResourceInfo(_resourceId));

            // Edited-project resources save to the path given, after it has been checked to
            // contain the resource directory.
            return _filePath;
        }
        #endregion // File Path Management
    }
}
