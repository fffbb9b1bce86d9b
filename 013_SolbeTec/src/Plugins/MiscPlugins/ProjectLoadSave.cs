/*
 * Loads a project file and its resources asynchronously, tracking every outstanding file as a path
 * in a load-request list. LoadProject_FromPath checks that the file exists and clears state.
 * ReadProject then resolves the path, deserialises the project JSON, loads any parent project and
 * issues a read for each resource and each of its config deltas. Every read path ends in
 * CompleteResourceLoad, which records failures; once no requests remain, it fires the
 * LoadRequestsClear listeners and processes licensed options. CloseLoadProgressDialog ends the
 * timing started by OnLoadProjectBegin and runs PostLoad, which registers sub-models, finalises
 * resources and then applies queued config deltas, in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using Newtonsoft.Json;
using SolbeTec.Core;

namespace SolbeTec.Plugins.MiscPlugins
{
    public class ProjectLoadSave
    {
        public const string LoadProjectBegin = "load_project_begin";
        public const string LoadProjectProgress = "load_project_progress";
        public const string LoadProjectEnd = "load_project_end";

        /// <summary>
        /// Every controller that ReadResource deserialises successfully collects here until
        /// PostLoad processes and clears the list.
        /// </summary>
        List<ControllerBase> ModelPatchList = new List<ControllerBase>();

        /// <summary>
        /// Paths still awaiting completion. This list is also the lock object for all of the load
        /// bookkeeping below.
        /// </summary>
        private List<string> LoadRequests = new List<string>();
        private List<string> CompletedLoadRequests = new List<string>();
        /// <summary>
        /// Project files that could not be found, read or deserialised, as opposed to individual
        /// resource failures in LoadFailures.
        /// </summary>
        private List<string> CriticalLoadFailures = new List<string>();
        private List<LoadFailure> LoadFailures = new List<LoadFailure>();


        private static ConfirmDialog m_cantOpenProjectDialog;

        /// <summary>
        /// Set when a project file fails new-format deserialisation but its JSON has a top-level
        /// "resourceVersion" key.
        /// </summary>
        bool ProjectTooNew = false;
        ConfirmDialog CriticalLoadFailureDialog;
        ConfirmDialog LoadFailureDialog;
        bool mIsConverting = false;

        private class LoadFailure
        {
            public string ResourcePath;
            public string ErrorMsg;
        }

        public void OnLoadProjectBegin(string _projectPath)
        {
            // ProjectLoading holds the macro-expanded path, while the default macros below receive
            // the raw path.
            ProjectLoading = MacroExpansion.Expand(_projectPath);
            ProjectTooNew = false;

            DefaultMacros.ProjectFullFilePath = _projectPath;
            // ProjectDir comes from the unexpanded path, so it may contain macros; later
            // comparisons therefore expand it first.
            DefaultMacros.ProjectDir = FileAPIPath.GetDirectoryName(DefaultMacros.ProjectFullFilePath);

            LoadTimer.Reset();
            LoadTimer.Start();
        }

        public void CloseLoadProgressDialog()
        {
            LoadTimer.Stop();
            Log.WriteLine(eLog.Developer, "Load project took " + LoadTimer.Elapsed.ToString());
            PostLoad();
            ProjectLoading = string.Empty;
        }

        public void LoadProject_FromPath(string _projectPath)
        {
            // The existence check is waited on synchronously. A non-OK result and the error
            // callback both record the path as a critical failure; because the path was never
            // added as a request, removing it does nothing, but the empty request list still
            // triggers completion handling.
            FileSystem.FileExists(_projectPath, (_result, _data) =>
            {
                if ((FileError)_result == FileError.OK)
                {
                    Log.WriteLine(eLog.Developer, "Loading project '" + _projectPath + "'");

                    // State from any previous load is cleared only once the file is known to
                    // exist, and before any new request is added.
                    PrepareProjectLoad();
                    ReadProject(_projectPath);
                }
                else
                {
                    // Project doesn't exist, consider the app closed
                    CompleteResourceLoad(_projectPath, _projectPath);
                }
            },
            (_result, _msg, _data) =>
            {
                // Project doesn't exist, consider the app closed
                CompleteResourceLoad(_projectPath, _projectPath);
            }).wait();
        }

        private void PrepareProjectLoad()
        {
            ModelPatchList.Clear();

            LoadRequests.Clear();
            CompletedLoadRequests.Clear();
            CriticalLoadFailures.Clear();
            LoadFailures.Clear();

            ConfigDeltasLoaded.Clear();
        }

        bool mIsNewFormat = false;
        private void ReadProject(string _projectPath)
        {
            // Assume we're not new format unless we find a sign to the contrary
            mIsNewFormat = false;

            // Registering the project file itself as a request keeps the list from emptying before
            // the project's resources are requested.
            AddLoadRequest(_projectPath);

            ResolveProjectPath(_projectPath, _resolvedPath =>
                {
                    FileSystem.ReadText(_resolvedPath, (a, _data) =>
                    {
                        StudioConsole.WriteLine("Loading project '" + _resolvedPath + "'");

                        // On success, DeserialiseProject has already added all resource and delta
                        // requests before the CompleteResourceLoad below removes the project's own
                        // request.
                        bool deserialised = DeserialiseProject((string)a, _resolvedPath);

                        if (!deserialised)
                        {
                            try
                            {
                                var jsonData = JsonConvert.DeserializeObject<Dictionary<string, object>>((string)a);
                                if (jsonData != null)
                                {
                                    // A parse failure here is swallowed, leaving ProjectTooNew
                                    // false.
                                    ProjectTooNew = jsonData.ContainsKey("resourceVersion");
                                }
                            }
                            catch (JsonException)
                            {
                            }
                        }

                        // A null critical-failure argument means a successful deserialisation
                        // records nothing; otherwise the resolved path is recorded as critical.
                        CompleteResourceLoad(_projectPath, !deserialised ? _resolvedPath : null);
                    },
                    (a, _msg, _data) =>
                    {
                        // Doesn't exist or couldn't load, consider load failed.
                        CompleteResourceLoad(_projectPath, _resolvedPath);
                    }).wait();
                },
                () =>
                {
                    // No candidate path existed, so the original path is recorded as a critical
                    // failure.
                    CompleteResourceLoad(_projectPath, _projectPath);
                });
        }

        /// <summary>
        /// Tries the path as given, then its macro-expanded form if that differs, then the path
        /// joined to the current ProjectDir, unless the path equals the expanded current project
        /// file. Example: a missing "sub/p.yyp" is retried as ProjectDir/sub/p.yyp. The first
        /// candidate that exists goes to `_oncomplete`; running out of candidates, or an error
        /// callback, calls `_onError`.
        /// </summary>
        void ResolveProjectPath(string _projectPath, Action<string> _oncomplete, Action _onError)
        {
            Queue<string> additionalPaths = new Queue<string>();

            // Check if there are macros in the path
            string macroPath = MacroExpansion.Expand(_projectPath);
            if (!macroPath.Equals(_projectPath))
            {
                additionalPaths.Enqueue(macroPath);
            }

            // Check for a local reference
            if (!_projectPath.Equals(MacroExpansion.Expand(DefaultMacros.ProjectFullFilePath)))
            {
                string localPath = FileAPIPath.Combine(DefaultMacros.ProjectDir, _projectPath);
                additionalPaths.Enqueue(localPath);
            }

            // Declaring the delegate as null first lets the lambda call itself for the next
            // candidate.
            Action<string> AttemptPath = null;
            AttemptPath = _filePath =>
            {
                FileSystem.FileExists(_filePath, (a, b) =>
                {
                    if ((FileError)a == FileError.OK)
                    {
                        _oncomplete(_filePath);
                    }
                    else
                    {
                        if (additionalPaths.Count != 0)
                        {
                            string nextPath = additionalPaths.Dequeue();
                            AttemptPath(nextPath);
                        }
                        else
                        {
                            _onError();
                        }
                    }
                },
                (a, b, c) =>
                {
                    _onError();
                }).wait();
            };

            AttemptPath(_projectPath);
        }

        private bool DeserialiseProject(string _projectJson, string _projectPath)
        {
            // Resource paths are resolved against the folder of the expanded project path.
            string projectDirectory = FileAPIPath.GetDirectoryName(MacroExpansion.Expand(_projectPath));

            GMProject_Controller projectController = null;
            try
            {
                var fullDict = JsonHelper.DeserializeObject(_projectJson);
                // A top-level "resourceVersion" key means the old format. The method returns false
                // without requesting any resources, and ReadProject then sets ProjectTooNew.
                if (fullDict.ContainsKey("resourceVersion"))
                {
                    // It's the old format project!
                    return false;
                }

                projectController = ResourceManager.DeserialiseProject(_projectJson, _projectPath);
                if (projectController == null)
                    return false;

                // The parent project's resource handlers are registered and its read is started
                // before this project's own resources are requested.
                LoadParentProject(projectController, projectDirectory);

            }
            catch (Exception ex)
            {
                Log.WriteLine(eLog.Userlevel, "ERROR: Project load failed, " + ex.ToString());
                return false;
            }

            // Read the rest
            bool loadConfigDeltas = false;
            // A snapshot list so that both loops below walk the same resources in the same order.
            var resources = projectController.resources.Values.ToList();
            foreach (var resourceInfo in resources)
            {
                // Every character returned by GetInvalidPathChars is replaced by "_" in the stored
                // resourcePath, so the request key and the file read below use the sanitised path.
                char[] InvalidPathChars = System.IO.Path.GetInvalidPathChars();
                for (int I = 0; I < InvalidPathChars.Length; ++I)
                {
                    char CurrentChar = InvalidPathChars[I];
                    resourceInfo.resourcePath = resourceInfo.resourcePath.Replace(CurrentChar.ToString(), "_");
                }
                // All resource and delta requests are registered in this first loop, before any
                // read starts in the second, so a fast read cannot empty the request list early.
                AddLoadRequest(resourceInfo.resourcePath);

                if (MacroExpansion.Expand(DefaultMacros.ProjectDir).Equals(projectDirectory))
                //If the project has been loaded from the current directory, then we need to load all the deltas for the resources
                {
                    loadConfigDeltas = true;

                    // Delta request keys are the resourcePath combined with the config name; the
                    // completion calls and LoadConfigDeltas build the same key.
                    string resourceDirectory = FileAPIPath.GetDirectoryName(resourceInfo.resourcePath);
                    foreach (string config in resourceInfo.configDeltas)
                    {
                        // Add each delta file to the load requests.
                        AddLoadRequest(FileAPIPath.Combine(resourceInfo.resourcePath, config));
                    }
                }
            }

            foreach (var resourceInfo in resources)
            {                    
                // The file is read relative to the project directory, but its request key stays
                // the relative resourcePath.
                string resourceFilePath = FileAPIPath.Combine(projectDirectory, resourceInfo.resourcePath);

                FileSystem.ReadText(resourceFilePath, (a, b) =>
                {
                    string errMsg = string.Empty;
                    var controller = ReadResource((string)a, resourceInfo, out errMsg);

                    LoadFailure failure = null;
                    // A deserialisation error is recorded as a non-critical LoadFailure; the
                    // resource request is still completed.
                    if (errMsg != string.Empty)
                    {
                        failure = new LoadFailure() { ErrorMsg = errMsg, ResourcePath = resourceFilePath };
                    }
                    CompleteResourceLoad(resourceInfo.resourcePath, null, failure);

                    // When deserialisation produced no controller, the delta requests are
                    // completed without reading, so the request count can still reach zero.
                    if (controller != null && loadConfigDeltas)
                    {
                        LoadConfigDeltas(controller, resourceInfo, resourceInfo.configDeltas, projectDirectory);
                    }
                    else if (loadConfigDeltas)
                    {
                        // Make sure we still clear the config delta load requests
                        foreach (string config in resourceInfo.configDeltas)
                        {
                            CompleteResourceLoad(FileAPIPath.Combine(resourceInfo.resourcePath, config), null);
                        }
                    }
                },
                (a, msg, b) =>
                {
                    LoadFailure failure = null;
                    // Read failures for resource types whose name ends in "Options" are completed
                    // without being reported as failures.
                    if (!resourceInfo.resourceType.EndsWith("Options"))
                    {
                        string errMsg = "Failed to load resource '" + resourceInfo.resourcePath + "'";
                        failure = new LoadFailure() { ErrorMsg = errMsg, ResourcePath = resourceFilePath };
                    }

                    CompleteResourceLoad(resourceInfo.resourcePath, null, failure);
                    if (loadConfigDeltas)
                    {
                        // Make sure we still clear the config delta load requests
                        foreach (string config in resourceInfo.configDeltas)
                        {
                            string deltaPath = FileAPIPath.Combine(resourceInfo.resourcePath, config);
                            CompleteResourceLoad(deltaPath, null);
                        }
                    }
                }).wait();
            }

            return true;
        }

        /// <summary>
        /// Forwards to ResourceManager only while mIsNewFormat is false, the value that ReadProject
        /// assigns at the start of each read.
        /// </summary>
        public void ProcessLicensedOptions()
        {
            if ( !mIsNewFormat )
            {
                ResourceManager.ProcessLicensedOptions();
            }
        }

        private void LoadParentProject(GMProject_Controller _project, string _projectDir)
        {
            GMProjectParent_Controller parent = _project.parentProject;

            // Hmm. There's a problem here - some of the porject macros only get set when a project is loaded, and we can end up with a base project of $${base_project} being default before we load the project we want
            // So have to manually check manually replace $${base_project} with the base set for the currently loading project
            parent.projectPath = parent.projectPath.Replace("${base_project}", DefaultMacros.BaseProject);

            // An empty parent path after the replacement means there is no parent, so no handlers
            // are registered and no read happens.
            if (!string.IsNullOrEmpty(parent.projectPath))
            {
                // For each altered parent resource, a handler waits for the resource with that
                // Guid to be added. It then unsubscribes itself, requests the matching deltas and
                // loads them into the existing controller.
                foreach (KeyValuePair<Guid, GMResourceInfo_Controller> kvp in parent.alteredResources)
                {
                    GMResourceInfo_Controller resInfo = kvp.Value;

                    // All parent resources MUST be listed as load requests before any of them are loaded
                    // This is because any config changes also check for load requests
                    // If we add some loading and then do the parent behaviour stuff, that can kick off some REALLY quick jobs
                    // This leaves some options not registered as having had their deltas applied
                    // Wait for the parent resource we're waiting for
                    NewResourceDelegate onResourceAdd = null;
                    onResourceAdd = (_c) =>
                    {
                        // Check this is the right resource
                        if (_c.id.Equals(kvp.Key))
                        {
                            ResourceManager.OnAdd.Remove(onResourceAdd);

                            // Load all the deltas we should load for this resource, now it exists

                            List<string> newConfigDeltas = new List<string>();

                            foreach (string config in resInfo.configDeltas)
                            {
                                // Any config that is inhereted will have a delta, so we need to load it
                                if (ResourceManager.ProjectController == _project || ConfigTree.IsInheritedWrapper(config))
                                {
                                    newConfigDeltas.Add(config);

                                    // Add each delta file to the load requests.
                                    AddLoadRequest(FileAPIPath.Combine(resInfo.resourcePath, config));
                                }
                            }

                            ControllerBase controller = ResourceManager.RetrieveResourceController<ControllerBase>(kvp.Key);
                            LoadConfigDeltas(controller, resInfo, newConfigDeltas, _projectDir);
                        }
                    };
                    // DoEveryTime keeps the handler until the matching resource appears; if all
                    // requests finish first, the DoOnce listener removes it instead. The parent is
                    // then read through ReadProject, which adds its own request and resets
                    // mIsNewFormat.
                    ResourceManager.OnAdd.DoEveryTime(onResourceAdd);

                    // if we clear, unregister our delegate
                    LoadRequestsClear.DoOnce(() => ResourceManager.OnAdd.Remove(onResourceAdd));
                }

                // Load project
                ReadProject(parent.projectPath);
            }
        }

        /// <summary>
        /// Joins the project folder, the directory of the resource path and ResourceManager's
        /// config path. Example: folder "P" and resource "objects/o/o.yy" give "P/objects/o/"
        /// followed by that config path.
        /// </summary>
        private string GetConfigSavePath(string _configName, GMResourceInfo_Controller _resInfo, string _projectFolder )
        {
            string resourceDirectory = FileAPIPath.GetDirectoryName(_resInfo.resourcePath);

            string configResourcePath = ResourceManager.GetConfigResourcePath(_resInfo, _configName);

            string savePath = FileAPIPath.Combine(_projectFolder, resourceDirectory, configResourcePath );
            return savePath;
        }

        private void LoadConfigDeltas(ControllerBase _resource, GMResourceInfo_Controller _resourceInfo, List<string> _configDeltas, string _projectFolder)
        {
            foreach (string config in _configDeltas)
            {
                string loadRequestPath = FileAPIPath.Combine(_resourceInfo.resourcePath, config);
                string savePath = GetConfigSavePath(config, _resourceInfo, _projectFolder);

                // Each delta read is waited on in list order, so deltas are queued for the
                // resource in the order given.
                ReadConfigDelta(_resource, config, savePath, loadRequestPath).wait();
            }
        }

        private IFileRequest ReadConfigDelta(ControllerBase _resource, string _config, string _configfile, string _loadrequest)
        {
            return FileSystem.ReadText(_configfile, (a, b) =>
            {
                // Locking on the resource serialises delta handling for one resource; the
                // completion also happens inside the lock.
                lock (_resource)
                {
                    ReadConfigDelta(_config, (string)a, _resource);

                    // An empty request key means there is no tracked request to complete.
                    if (!string.IsNullOrEmpty(_loadrequest))
                    {
                        CompleteResourceLoad(_loadrequest);
                    }
                }
            },
            (m, msg, c) =>
            {
                // A missing delta file is only logged, not added to LoadFailures, and its request
                // is still completed.
                Log.WriteLine(eLog.Userlevel, "Failed to load resource '" + _configfile + "'");
                if (!string.IsNullOrEmpty(_loadrequest))
                {
                    CompleteResourceLoad(_loadrequest);
                }
            });
        }

        private void AddLoadRequest(string _path)
        {
            lock (LoadRequests)
            {
                // Duplicates are kept. List.Remove removes only the first occurrence, so a path
                // added twice needs two completions.
                LoadRequests.Add(_path);
            }
        }

        /// <summary>
        /// Listeners fire each time the request list empties; LoadParentProject uses this to drop
        /// handlers that never matched.
        /// </summary>
        WeakEvent<Action> LoadRequestsClear = new WeakEvent<Action>();

        /// <summary>
        /// Runs entirely under the LoadRequests lock. The path is treated as completed even if it
        /// was not in the list, and every call that leaves the list empty fires the listeners and
        /// processes licensed options again, so this can happen more than once per load.
        /// </summary>
        private void CompleteResourceLoad(string _resourcePath, string _criticalResourceFailure = null, LoadFailure _loadFailure = null)
        {
            lock (LoadRequests)
            {
                if (!string.IsNullOrEmpty(_criticalResourceFailure))
                {
                    CriticalLoadFailures.Add(_criticalResourceFailure);
                }
                if (_loadFailure != null)
                {
                    Log.WriteLine(eLog.Userlevel, _loadFailure.ErrorMsg);
                    LoadFailures.Add(_loadFailure);
                }

                LoadRequests.Remove(_resourcePath);
                // Every completion is appended, including repeats and paths that were never
                // requested.
                CompletedLoadRequests.Add(_resourcePath);

                if (LoadRequests.Count == 0)
                {
                    if (LoadRequestsClear.HasListeners)
                    {
                        LoadRequestsClear.Throw();
                    }
                    ResourceManager.ProcessLicensedOptions();
                }
            }
        }

        /// <summary>
        /// All sub-models are registered before any resource is finalised, and config deltas are
        /// applied only after all resources are finalised. A failing item is printed and the loop
        /// continues; the lists are cleared only when no exception reaches the outer catch.
        /// </summary>
        private void PostLoad()
        {
            try
            {
                // First call RegisterSubMVCModels on all of them - this builds up the sub models containing the shared token containers.
                foreach (GMResource_Controller item in ModelPatchList)
                {
                    try
                    {
                        item.RegisterSubMVCModels();
                    }
                    catch (Exception e)
                    {
                        NorraVio.PrintException(string.Format("Failed to register sub models: {0}", item == null ? "null" : item.id.ToString()), e);
                    }
                }

                // Some code parses can be dependant on one another - and the other two code parses have the model patching dependancies
                // dealt with by the model patch calling code.  Handling the parsing dependancies in here as there is only a few models
                // dependancies in this way.
                foreach (GMResource_Controller item in ModelPatchList)
                {
                    try
                    {
                        item.Finalise();
                    }
                    catch (Exception e)
                    {
                        NorraVio.PrintException(string.Format("Failed to finalise resource: {0}", item == null ? "null" : item.id.ToString()), e);
                    }
                }
                foreach (ConfigData config in ConfigDeltasLoaded)
                {
                    try
                    {
                        ConfigDelta.Deserialize(config.Name, config.Data, config.TargetResource);
                    }
                    catch (Exception e)
                    {
                        NorraVio.PrintException(string.Format("Failed to load config deltas: {0}", config.Name), e);
                    }
                }              
                ModelPatchList.Clear();
                ConfigDeltasLoaded.Clear();
            }
            catch (Exception e)
            {
                NorraVio.PrintException("Outer catch clause in PostLoad", e);
            }
        }

        // Controller base is not the most precise type, but the error code panicked on IModel2
        private ControllerBase ReadResource(string _resourceJson, GMResourceInfo_Controller _resInfo, out string _errMsg, bool _addResource = true)
        {
            // An empty `_errMsg` means success, which the caller checks by comparing against
            // string.Empty. Each exception type produces its own user message from ex.Message. The
            // log gets the full ToString for serialisation and general failures, but only the
            // message for ResourceManagerException.
            _errMsg = string.Empty;

            ControllerBase baseModel = null;

            try
            {
                baseModel = ResourceManager.DeserialiseResource(_resourceJson, _resInfo, _addResource);
                // Only a deserialisation that does not throw adds its controller to the patch
                // list.
                ModelPatchList.Add(baseModel);
            }
            catch (ResourceManagerException ex)
            {
                _errMsg = "Resource Manager rejected model '" + _resInfo.resourcePath + "', " + ex.Message;
                Log.WriteLine(eLog.Userlevel, "Resource Manager rejected model '" + _resInfo.resourcePath + "' " + ex.Message);
            }
            catch (System.Runtime.Serialization.SerializationException exc)
            {
                _errMsg = "Deserialization of '" + _resInfo.resourcePath + "' failed, " + exc.Message;
                Log.WriteLine(eLog.Userlevel, "Deserialization of '" + _resInfo.resourcePath + "' failed " + exc.ToString());
            }
            catch( Exception exc)
            {
                _errMsg = "Resource file is malformed '" + _resInfo.resourcePath + "' " + exc.Message;
                Log.WriteLine(eLog.Userlevel, "Resource file is malformed '" + _resInfo.resourcePath + "' " + exc.ToString());
            }
            return baseModel;
        }

        /// <summary>
        /// Holds the raw delta JSON and its target; it is deserialised only in PostLoad, after
        /// resources are finalised.
        /// </summary>
        private struct ConfigData
        {
            internal string Name;
            internal string Data;
            internal ControllerBase TargetResource;
        }

        private System.Diagnostics.Stopwatch LoadTimer = new Stopwatch();
        private List<ConfigData> ConfigDeltasLoaded = new List<ConfigData>();

        /// <summary>
        /// Queues the delta rather than applying it, so deltas can be read before their resource
        /// has finished loading.
        /// </summary>
        private void ReadConfigDelta(string _configName, string _deltaResourceJson, ControllerBase _resource)
        {
            ConfigData cd = new ConfigData();
            cd.Name = _configName;
            cd.Data = _deltaResourceJson;
            cd.TargetResource = _resource;
            ConfigDeltasLoaded.Add(cd);
        }

        /// <summary>
        /// Holds the expanded path while a load is in progress and is emptied by
        /// CloseLoadProgressDialog.
        /// </summary>
        private string ProjectLoading = string.Empty;
    }
}
