/*
 * Imports a local asset package either into the open project or into a newly created project.
 * ImportPackage builds a JobQueue whose jobs run in order: a progress-bar step, a ProjectTool pass
 * that saves the package as a .yyp in a temp extract folder, then either opening that project as a
 * new project or loading it, showing a resource selector and copying the chosen resources into the
 * current project. ImportComplete receives the queue result, closes the loaded package project,
 * reports success or failure and deletes the temp folders. Shared fields carry state between jobs,
 * and m_bImportInProgress blocks a second import until ImportComplete clears it.
 */
namespace SolbeTec.Plugins.LocalPackage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using global::Core.CoreOS.FileAPI;
    using FileAPI;
    using GUI;
    using Resources;
    using Core.Utils;
    using static SolbeTec.Resources.ProjectInfo;
    using static SolbeTec.Resources.YYPSerialiser.Service;

    /// <summary>
    /// Managed the importing of packages.  This will prompt the user for a target YYP filename if required, and then open that YYP with just the import resources, using the
    /// ProjectManager.OpenNewProjectFromPackage() function.  If a blank filename is supplied, it will import the resources directly in the CURRENTLY OPENED PROJECT...
    /// </summary>
    internal class PackageImporter
    {
        // Private vars
        // ===================
        private ResourceSelector m_resSelector;
        /// <summary>
        /// Package being imported; set at the start of ImportPackage and read by later jobs.
        /// </summary>
        private PackageInfo m_asset;
        private string m_packageName;
        private AssetPackage m_assetPackage;
        /// <summary>
        /// Id of the progress bar currently shown, or null when none is active; the progress
        /// helpers check it before updating.
        /// </summary>
        private string m_progressType;

        /// <summary>
        /// Queue for the current import; ImportComplete reads its FailedJob to tell a cancelled
        /// selector apart from a real error.
        /// </summary>
        private JobQueue m_jobQueue;
        /// <summary>
        /// Unique per-import temp root; its subfolders hold the extracted package.
        /// </summary>
        private string m_tempRootDir;
        private string m_tempExtractDir;
        private string m_tempMVCDir;
        private string m_tempConvertedDir;

        private string m_tmpMVCProjPath;
        /// <summary>
        /// Package project loaded into memory by LoadPackageProject; ImportComplete closes and
        /// deletes it.
        /// </summary>
        private GMProject m_packageProject;
        /// <summary>
        /// Invoked only when the import succeeds.
        /// </summary>
        private Action m_completionCallback;

        // Internal functions
        // ===================

        /// <summary>
        /// Constructor of the PackageImporter class
        /// </summary>
        public PackageImporter(IWindowInterface _windowInterface)
        {
            m_windowMan = _windowInterface;
        }

        /// <summary>
        /// Function creates temp directories for this package process, deleting the old ones if they exist.
        /// </summary>
        void CreateTempDirectories(string _packageName)
        {
            // The first 8 GUID characters keep concurrent or repeated imports of the same package
            // apart, e.g. package "Pack" gives "${temp_directory}/Pack_1a2b3c4d" before macro
            // expansion.
            m_tempRootDir = FileAPIPath.Combine("${temp_directory}", _packageName) + "_" + Guid.NewGuid().ToString().Substring(0, 8);
            m_tempRootDir = MacroExpansion.Expand(m_tempRootDir);
            // Each call is waited on so the folders exist before any job writes into them.
            FileSystem.DeleteDirectory(m_tempRootDir).wait();
            FileSystem.CreateDirectory(m_tempRootDir).wait();

            m_tempExtractDir = FileAPIPath.Combine(m_tempRootDir, "extract");
            FileSystem.CreateDirectory(m_tempExtractDir).wait();

            m_tempMVCDir = FileAPIPath.Combine(m_tempRootDir, "mvc");
            FileSystem.CreateDirectory(m_tempMVCDir).wait();

            m_tempConvertedDir = FileAPIPath.Combine(m_tempRootDir, "converted");
            FileSystem.CreateDirectory(m_tempConvertedDir).wait();
        }
        /// <summary>
        /// Does nothing if no temp root was created, so it is harmless before the first import.
        /// </summary>
        private void DeleteTempDirectories()
        {
            if (!string.IsNullOrEmpty(m_tempRootDir))
                FileSystem.DeleteDirectory(m_tempRootDir);
        }

        /// <summary>
        /// Re-entry guard: true from the start of ImportPackage until ImportComplete finishes.
        /// </summary>
        private bool m_bImportInProgress;
        /// <summary>
        /// Window shown during the import, currently the resource selector; a repeated
        /// ImportPackage call brings it to the front.
        /// </summary>
        private GUI.Window m_activeWindow;
        private GUI.Window ActiveWindow
        {
            get { return m_activeWindow; }
            set { m_activeWindow = value; }
        }
        internal void ImportPackage(PackageInfo _asset, bool _bImportAllAssets, System.Action _onComplete = null, string _newProjectFilepath = null, bool _sendProjectOpenAnalytic = true)
        {
            // Focus runs before the guard so that a second request during an import surfaces the
            // open dialog instead of starting again.
            ShowActiveWindow();
            if (m_bImportInProgress)
            {
                return;
            }

            // These options are stored in fields because later jobs and ImportComplete run in
            // callbacks after this method returns.
            m_bSendProjectOpenAnalytic = _sendProjectOpenAnalytic;
            m_bImportAllAssets = _bImportAllAssets;
            m_destProjectFilepath = _newProjectFilepath;

            // we are about to start importing...
            m_bImportInProgress = true;

            m_asset = _asset;
            m_packageName = _asset.DisplayName;
            m_completionCallback = _onComplete;
            // Temp folders use the internal package name, while m_packageName holds the display
            // name shown in the selector and log.
            CreateTempDirectories(_asset.PackageName);

            StartProgressIndicator("Extract");

            m_jobQueue = new JobQueue();

            // Sets the Extract bar to half-way so the user sees activity while ProjectTool runs.
            m_jobQueue.AddJob("Start Spinner", delegate (JobResultCallback _cb) {
                UpdateProgressIndicator(0.5f);
                _cb(true, null);
            });
            m_jobQueue.AddJob("ProjectTool", (JobResultCallback _cb) => {
                // The extracted project takes the package file's base name with a .yyp extension,
                // e.g. "pack.ext" becomes "pack.yyp" inside the extract folder.
                string projectFilename = Path.ChangeExtension(Path.GetFileName(_asset.LocalFilename), ".yyp");
                ProjectTool.Run("PROJECT SAVE SOURCE=\"" + MacroExpansion.Expand(_asset.LocalFilename) + "\" DESTINATION=\"" + Path.Combine(MacroExpansion.Expand(m_tempExtractDir), projectFilename) + "\"", (bool _result) => {
                    _cb(_result);
                });
            });
            // A destination path means the package becomes a new project in one step; otherwise it
            // is loaded, filtered by the user and merged into the current project.
            if (_newProjectFilepath != null)
            {
                m_jobQueue.AddJob("OpenPackageProject", (JobResultCallback _cb) => {
                    var projectFile = FindProjectFile(m_tempExtractDir);
                    OpenPackageProject(projectFile, _newProjectFilepath, _cb);
                });
            }
            else
            {
                m_jobQueue.AddJob("LoadProject", (JobResultCallback _cb) => {
                    LoadPackageProject(m_tempExtractDir, _cb);
                });
                // Jobs run in the order added, so the selector sees the project loaded by the
                // previous job.
                m_jobQueue.AddJob("SelectResources", ShowResourceSelector2);
                m_jobQueue.AddJob("ImportSelected", (JobResultCallback _cb) => {
                    ImportSelectedAssets(m_tempExtractDir, _cb);
                });
            }
            // ImportComplete runs once the queue finishes or a job reports failure.
            m_jobQueue.Run(ImportComplete);
        }

        /// <summary>
        /// Searches only the top level of the folder, waits for the listing and returns the first
        /// .yyp found, or null if there is none.
        /// </summary>
        private static string FindProjectFile(string _directory)
        {
            string projectFile = null;
            FileSystem.GetDirectoryEntries(_directory, "*.yyp", SearchOption.TopDirectoryOnly, (object _result, object _userData) => {
                var files = _result as string[];
                if (files.Length > 0)
                {
                    projectFile = files[0];
                }
            }).wait();
            return projectFile;
        }

        private void OpenPackageProject(string _packageProjectFilePath, string _destProjectFilePath, JobResultCallback _cb)
        {
            // Ends the Extract bar before the new project opens; success is reported when a
            // non-null project comes back.
            m_windowMan.CompleteProgressBar("Extract");
            ProjectManager.OpenNewProjectFromPackage(_packageProjectFilePath, _destProjectFilePath, (GMProject _project) => {
                var bSuccess = _project != null;
                _cb(bSuccess);
            }, m_bSendProjectOpenAnalytic);
        }

        /// <summary>
        /// Loads the extracted package as an in-memory project so its resources can be selected and
        /// copied.
        /// </summary>
        private void LoadPackageProject(string _packageProjectDir, JobResultCallback _cb)
        {
            string projectFile = FindProjectFile(_packageProjectDir);

            // make sure we found a project file, if not error.
            if (projectFile == null)
            {
                m_windowMan.CompleteProgressBar("Extract");
                // The queue fails here and ImportComplete shows the error dialog.
                Console.WriteLine("FAIL - no .yyp file");
                _cb(false);
                return;
            }

            // Convert project with headless studio so it matches the target version
            ProjectTool.Run("PROJECT SAVE SOURCE=\"" + projectFile + "\"",
                (bool _success) => {
                    if (!_success)
                    {
                        // conversion failed.
                        GUI.WindowManager.OnPostLayout.DoOnce(delegate {
                            m_windowMan.CompleteProgressBar("Extract");
                            // ImportLoad is set only just before loading, so clearing it here
                            // keeps the flag consistent on every exit path.
                            ProjectInfo.ImportLoad = false;
                            Console.WriteLine("FAIL#2 - project load failed");
                            _cb(false);
                        });
                        return;
                    }

                    // load package
                    ProjectInfo.SerialiserDeveloperLeniencyMode = Core.Utils.Preferences.PreferencesManager.GetSetting<bool>("cloud.General Settings.Debug.DeveloperLeniencyMode");

                    ProjectInfo.ImportLoad = true;
                    // Wait blocks the ProjectTool callback until loading finishes; both the
                    // success and failure handlers defer their work to after layout and clear
                    // ImportLoad.
                    ProjectInfo.LoadProjectOnTask(projectFile, false,
                        (ResourceBaseLoadSuccess loadSuccess) => {
                            // complete
                            GUI.WindowManager.OnPostLayout.DoOnce(new PostLayoutEvent(() => {
                                m_windowMan.CompleteProgressBar("Extract");
                                ProjectInfo.ImportLoad = false;
                                // Kept for the selector, ImportSelectedAssets and ImportComplete's
                                // cleanup.
                                m_packageProject = loadSuccess.Resource as GMProject;
                                _cb(true);
                            }));
                        }, null, (ResourceBaseLoadFailed loadFailure) => {
                            GUI.WindowManager.OnPostLayout.DoOnce(delegate {
                                m_windowMan.CompleteProgressBar("Extract");
                                ProjectInfo.ImportLoad = false;
                                Console.WriteLine("FAIL#2 - project load failed");
                                _cb(false);
                            });
                        }, true, VersionChangePermissionDenied, NoVersionChangingWithProjectTool).Wait();
                });
        }
        private IWindowInterface m_windowMan;

        private const string kResourceSelectorImportLayout = "ResourceSelectorImport";
        /// <summary>
        /// Lets the user pick resources to import, or does nothing when every asset is imported.
        /// </summary>
        private void ShowResourceSelector2(JobResultCallback _result)
        {
            if (m_bImportAllAssets)
            {
                _result(true);
                return;
            }
            // Input is unblocked while the dialog is open so the user can work in it, and blocked
            // again once it closes.
            InputBlocked = false;
            m_resSelector = new ResourceSelector(kResourceSelectorImportLayout, m_windowMan, m_packageName);
            m_resSelector.SetSourceProject(m_packageProject);
            m_resSelector.Window.WindowTitleBar.LocalisationArguments = new string[]{m_packageName};
            // A false result from the dialog fails the SelectResources job, which ImportComplete
            // treats as a cancel and shows no error for.
            ActiveWindow = m_resSelector.Show((bool _bOK) => {
                InputBlocked = true;
                _result(_bOK);
            });
        }

        private bool m_bImportAllAssets;
        private string m_destProjectFilepath;

        /// <summary>
        /// Receives the extract folder, not a file path, from ImportPackage.
        /// </summary>
        private void ImportSelectedAssets(string _packageProjectFilePath, JobResultCallback _cb)
        {
            // if we have a new project path as the result, then we need to open the project again (it will have changed now)
            if (m_resSelector?.NewProjectPath != null)
            {
                // When given a folder, the file check fails and the .yyp inside it is looked up
                // instead.
                if (FileSystem.FileExists(_packageProjectFilePath).wait() != FileError.NoError)
                {
                    var projectFile = FindProjectFile(_packageProjectFilePath);

                    // make sure we found a project file, if not error.
                    if (projectFile == null)
                    {
                        Console.WriteLine("FAIL - no .yyp file");
                        _cb(false);
                        return;
                    }
                    _packageProjectFilePath = projectFile;
                }

                OpenPackageProject(_packageProjectFilePath, m_resSelector?.NewProjectPath, _cb);
                return;
            }

            List<ResourceBase> resourcesToCopy;
            if (m_bImportAllAssets)
            {
                // Import-all takes every resource except audio groups, texture groups, folders and
                // the package project itself.
                resourcesToCopy = m_packageProject.GetProjectResources((IEnumerable<ResourceBase> _in) => { return _in.Where(_resId => !(_resId is GMAudioGroup) && !(_resId is GMTextureGroup) && !(_resId is GMFolder) && _resId != m_packageProject); }).ToList();
            }
            else
            {
                resourcesToCopy = m_resSelector.SelectedResources;
            }

            // Import resources to current project, required for the dependencies to work.
            bool bSuccess = true;
            string errorMessage = null;
            // Whether the file watcher was on is recorded first so the finally block can restore
            // it.
            bool bWatcherEnabled = ProjectInfo.Current?.Watcher?.Enabled ?? false;
            try
            {
                var copies = new List<GMProject.CopyInfo>();
                // Code publishing stays suspended until the finally block, including when an
                // exception is thrown.
                CodePublisher.Suspend(true);

                // Resources whose files failed to copy are added to copies so they can be retried.
                var resources = ProjectManager.Current.ImportResources(resourcesToCopy, m_packageProject, null, copies);

                // sometimes resource files fail to copy, let's retry...
                if (copies.Any())
                {
                    if (bWatcherEnabled)
                    {
                        ProjectInfo.PauseFileWatcher(true);
                    }
                    Log.WriteLine(SolbeTec.Core.Utils.eLog.Default, "PackageImporter: retrying failed resource file copies...");
                    // The pre-decrement allows three retry passes (counter values 2, 1 and 0),
                    // each after a 100 ms pause, and stops early once the list is empty.
                    int nRetryCount = 3;
                    while( copies.Any() && --nRetryCount >= 0 )
                    {
                        Thread.Sleep(100);
                        // Iterates over a snapshot because successful entries are removed from
                        // copies inside the loop.
                        foreach(var copyInfo in copies.ToList() )
                        {
                            var bRetryCopySuccess = copyInfo.Resource.CopyResourceFiles(copyInfo.SrcProjectDir, copyInfo.DestProjectDir, copyInfo.OrigName);
                            Log.WriteLine(SolbeTec.Core.Utils.eLog.Default, "Retry result:{0} for: {1}", bRetryCopySuccess, copyInfo.Resource.GetHostedFilePath());
                            if( bRetryCopySuccess )
                            {
                                copies.Remove(copyInfo);
                            }
                        }
                    }
                    // Entries still left after every pass are listed in the console as a warning;
                    // the import still counts as successful.
                    if( copies.Count > 0 )
                    {
                        StudioConsole.WriteLine("WARNING: Some resources failed to copy resource files:");
                        foreach (var copyInfo in copies)
                        {
                            StudioConsole.WriteLine("\t" + copyInfo.Resource.GetHostedFilePath());
                        }
                    }
                }

                // For tutorial packages, included files under the two tutorial datafiles folders
                // get one path in the extract folder (with "datafiles/" removed) and one in the
                // current project directory, and both are passed to FileIO.CopyFile.
                if (m_packageProject.MetaData.ContainsKey("TutorialProject"))
                {
                    var includedFiles = resources.Where(_i => _i.GetType() == typeof(GMIncludedFile)).ToList();
                    foreach (var includedFile in includedFiles)
                    {
                        var gmIncludedFile = includedFile as GMIncludedFile;
                        if (gmIncludedFile.filePath.StartsWith("datafiles/TutorialResources") || gmIncludedFile.filePath.StartsWith("datafiles/TutorialContent"))
                        {
                            string destFile = FileAPIPath.Combine(_packageProjectFilePath, gmIncludedFile.filePath.Replace("datafiles/", ""), gmIncludedFile.name);
                            string srcFile = FileAPIPath.Combine(MacroExpansion.Expand("${project_dir}"), gmIncludedFile.filePath, gmIncludedFile.name);
                            FileIO.CopyFile(destFile, srcFile);
                        }
                    }
                }

                // Sprites that are replaced by the user need to be refreshed so that the resources
                // that swapped a foreground sprite for texture preparations create a new foreground
                // sprite that uses the correct texture.
                var replacementResources = m_resSelector?.ReplacementResources;
                // Runs only when a selector was shown and returned replacements; with import-all,
                // m_resSelector is null and this is skipped.
                var sprites = replacementResources?.Where(_res => _res is GMSprite);
                if (sprites != null)
                {
                    foreach (var sprite in sprites)
                    {
                        sprite.adapter<GMSpriteAdapter>().Refresh();
                    }
                }
            }
            catch( Exception e )
            {
                // Any exception fails the job, and its message goes to the error dialog through
                // the callback data.
                bSuccess = false;
                errorMessage = e.Message;
            }
            finally
            {
                // The watcher is resumed whenever it was enabled at the start, even if the retry
                // branch never paused it.
                if (bWatcherEnabled)
                {
                    ProjectInfo.PauseFileWatcher(false);
                }
                CodePublisher.Suspend(false);
            }

            _cb(bSuccess, errorMessage);
        }

        /// <summary>
        /// Returns true whenever a window is recorded, even a destroyed one, but sets focus only if
        /// it is still alive.
        /// </summary>
        private bool ShowActiveWindow()
        {
            if (ActiveWindow != null)
            {
                if( !ActiveWindow.Destroyed )
                {
                    m_windowMan.SetFocus(ActiveWindow);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Closes any earlier bar first so only one import progress bar is shown at a time.
        /// </summary>
        private void StartProgressIndicator(string _id)
        {
            if (m_progressType != null)
            {
                m_windowMan.CompleteProgressBar(m_progressType);
            }
            m_windowMan.UpdateProgressBar(_id, 0.0f, true);
            m_progressType = _id;
        }

        private void UpdateProgressIndicator(float _progress)
        {
            // Updates the bar directly on the main thread; from other threads the update is
            // deferred to after layout.
            if (IDE.IsMainThread)
            {
                if (m_progressType == null)
                    return;
                m_windowMan.UpdateProgressBar(m_progressType, _progress, true);
            }
            else
            {
                GUI.WindowManager.OnPostLayout.DoOnce(delegate {
                    // The check runs again when deferred, since the bar may have been completed
                    // before this runs.
                    if (m_progressType == null)
                        return;
                    m_windowMan.UpdateProgressBar(m_progressType, _progress, true);
                });
            }
        }

        /// <summary>
        /// Completion is deferred, and m_progressType is cleared in the same step so later updates
        /// are ignored.
        /// </summary>
        private void CompleteProgressIndicator()
        {
            if (m_progressType != null)
            {
                GUI.WindowManager.OnPostLayout.DoOnce(delegate {
                    m_windowMan.CompleteProgressBar(m_progressType);
                    m_progressType = null;
                });
            }
        }

        private void ImportComplete(bool _bSuccess, object _data)
        {
            // Also restores input if the queue ended after the selector had blocked it.
            InputBlocked = false;

            // Closes and deletes the loaded package project in all outcomes; for the new-project
            // path none was loaded.
            if( m_packageProject != null )
            {
                ProjectInfo.CloseProject(m_packageProject);
                m_packageProject.Delete();
                m_packageProject = null;
            }

            if (_bSuccess)
            {
                string gitDefaultsPath = FileAPIPath.Combine( MacroExpansion.Expand( "${exe_path}" ), "ProjectTemplates", "git_defaults");

                // A project path is set only when the selector chose to create a new project.
                string projPath = m_resSelector?.NewProjectPath;

                // When the preference is on, default .gitignore and .gitattributes files that
                // exist in the install's templates are copied next to the new project file.
                if (Core.Utils.Preferences.PreferencesManager.GetSetting<bool>("machine.Plugins.Source Control (Git).AddGitDefaultsImported") && !string.IsNullOrEmpty(projPath ))
                {
                    if (FileIO.CheckFileExists(FileAPIPath.Combine(gitDefaultsPath, ".gitignore")))
                    {
                        string source = FileAPIPath.Combine( gitDefaultsPath, ".gitignore");
                        string target = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(projPath), ".gitignore");
                        FileIO.CopyFile(source, target);
                    }

                    if (FileIO.CheckFileExists(FileAPIPath.Combine(gitDefaultsPath, ".gitattributes")))
                    {
                        string source = FileAPIPath.Combine( gitDefaultsPath, ".gitattributes");
                        string target = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(projPath), ".gitattributes");
                        FileIO.CopyFile(source, target);
                    }
                }

                // Saves the project that now holds the imported resources before the caller's
                // callback runs.
                IDE.SaveProjectIncremental();

                Log.WriteLine(eLog.Default, "Import Completed successfully '{0}'", m_packageName);
                m_completionCallback?.Invoke();
            }
            else
            {
                // If no project is open after a failure, the start page is shown so the IDE is not
                // left empty.
                if(ProjectInfo.Current == null)
                {
                    Command.execute("show_start_page");
                }
                // A cancelled selection ends the queue without an error dialog.
                if (m_jobQueue.FailedJob != "SelectResources")
                {
                    JobQueue.ShowErrorDialog("Marketplace_Package_ImportError", _data);
                }
            }
            CompleteProgressIndicator();

            // Reset is done after both outcomes so the next ImportPackage starts from a clean
            // state.
            m_resSelector = null;

            DeleteTempDirectories();

            ActiveWindow = null;
            // Cleared last, so a new import can start only after cleanup is done.
            m_bImportInProgress = false;

            Command.execute("import_complete");
        }

        private bool m_bInputBlocked;
        private bool m_bSendProjectOpenAnalytic;

        /// <summary>
        /// Calls the IDE only when the value changes, so repeated sets never block or unblock input
        /// twice.
        /// </summary>
        private bool InputBlocked
        {
            get
            {
                return m_bInputBlocked;
            }
            set
            {
                if (value != m_bInputBlocked)
                {
                    m_bInputBlocked = value;
                    if (value)
                    {
                        IDE.BlockInput();
                    }
                    else
                    {
                        IDE.UnblockInput();
                    }
                    Console.WriteLine("InputBlocked=>{0}", value);
                }
            }
        }
    }
}
