/*
 * Imports a downloaded asset package into the IDE by adding a chain of named jobs to a job queue
 * and running it, with ImportComplete as the callback when the queue ends. ImportPackage creates a
 * uniquely named temp tree and queues extraction. It then either queues the type-specific jobs at
 * once or queues IdentifyPackageType, which looks at the extracted files and adds those jobs while
 * the queue is already running. Each path verifies the manifest and then either loads the
 * package's own project, or fills a temporary MVC project from the package contents and converts
 * it. The result is either opened as a new project or its resources are imported into the current
 * project. Later jobs read fields that earlier jobs set, so the jobs depend on the order they were
 * queued, and ImportComplete releases the package project and clears the in-progress flag.
 */
using Core.CoreOS.FileAPI;
using GMTool;
using GMXImporter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.FileAPI;
using SolbeTec.GMX;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.MVCFormat.Versioning;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace SolbeTec.ResourcesAUG23
{
    /// <summary>
    /// Holds the state of one import at a time; a new import can only start after ImportComplete
    /// has cleared m_bImportInProgress.
    /// </summary>
    class PackageImporter
    {
        private PackageInfo m_asset;
        private string m_packageName;
        /// <summary>
        /// Set by ReadPackageFile from assetpackage.yy and read by ImportAllMVCAssets, so it is
        /// only valid for the YYMP path.
        /// </summary>
        private AssetPackage m_assetPackage;

        private string m_progressType;

        private SolbeTec.Plugins.MiscPlugins.MarketplacePackage.JobQueue m_jobQueue;
        /// <summary>
        /// Root of the per-import temp tree; extract, mvc and converted are subdirectories of it,
        /// and DeleteTempDirectories removes the whole tree.
        /// </summary>
        private string m_tempRootDir;
        private string m_tempExtractDir;
        private string m_tempMVCDir;
        private string m_tempConvertedDir;
        /// <summary>
        /// Path of the empty MVC project created under the mvc directory for the YYMP and GMEZ
        /// paths.
        /// </summary>
        private string m_tmpMVCProjPath;
        /// <summary>
        /// Project loaded from or converted out of the package; ImportSelectedAssets reads its
        /// resources, and ImportComplete closes and deletes it if it is still set.
        /// </summary>
        private GMProject m_packageProject;
        private System.Action m_completionCallback;
        /// <summary>
        /// Re-entry guard: set in ImportPackage and cleared only at the end of ImportComplete.
        /// </summary>
        private bool m_bImportInProgress = false;
        private const string kResourceSelectorImportLayout = "ResourceSelectorImport";
        private bool m_bImportAllAssets;

        private string m_destProjectFilepath;
        private bool m_bSendProjectOpenAnalytic;
        /// <summary>
        /// When not blank, ImportSelectedAssets opens the package as a new project at this path
        /// instead of importing resources into the current one.
        /// </summary>
        public string NewProjectPath = "";
        /// <summary>
        /// Used as the resource list when m_bImportAllAssets is false.
        /// </summary>
        public List<ResourceBase> SelectedResources;

        private string m_extensionGmxFile;
        /// <summary>
        /// Resource names read from the IncludedResources element of the extension .gmx; it stays
        /// null if the file could not be read or parsed.
        /// </summary>
        private List<string> m_extensionResourceList;
        private GMXFile m_gmxFile;
        /// <summary>
        /// Set by the LoadExtensionGMX callback and read only when the extension lists no
        /// resources.
        /// </summary>
        private bool m_bAddCompatibilityScripts;

        public PackageImporter() { }

        private void CreateTempDirectories(string _packageName)
        {
            // Adds "_" plus the first eight characters of a new GUID to the package name, so
            // repeated imports of the same package get separate temp roots.
            m_tempRootDir = FileAPIPath.Combine(DefaultMacros.TempConversionPath, _packageName) + "_" + Guid.NewGuid().ToString().Substring(0, 8);
            m_tempRootDir = MacroExpansion.Expand(m_tempRootDir);

            // Deletes and then recreates the root, so leftover content from an earlier run under
            // the same path cannot mix with this extraction; each .wait() blocks until the file
            // operation has finished.
            SolbeTec.FileAPI.FileSystem.DeleteDirectory(m_tempRootDir).wait();
            SolbeTec.FileAPI.FileSystem.CreateDirectory(m_tempRootDir).wait();

            m_tempExtractDir = FileAPIPath.Combine(m_tempRootDir, "extract");
            SolbeTec.FileAPI.FileSystem.CreateDirectory(m_tempExtractDir).wait();
            m_tempMVCDir = FileAPIPath.Combine(m_tempRootDir, "mvc");
            SolbeTec.FileAPI.FileSystem.CreateDirectory(m_tempMVCDir).wait();
            m_tempConvertedDir = FileAPIPath.Combine(m_tempRootDir, "converted");
            SolbeTec.FileAPI.FileSystem.CreateDirectory(m_tempConvertedDir).wait();
        }

        private void DeleteTempDirectories()
        {
            // Removes the temp tree only in one-shot mode and only when the CLEANUP global
            // argument is "true", compared case-insensitively; in every other case the temp
            // directories are left on disk.
            if (!string.IsNullOrWhiteSpace(m_tempRootDir) &&
                GMTool.GMTool.IsOneShot &&
                "TRUE" == GMTool.GMTool.GlobalArguments[ProjectTool.Commands.GlobalArgs.CLEANUP].Value.ToUpper())
            {
                SolbeTec.FileAPI.FileSystem.DeleteDirectory(m_tempRootDir);
            }
        }

        /// <summary>
        /// Starts an import, but returns at once and does nothing if another import is still
        /// running; in that case _onComplete is never invoked.
        /// </summary>
        internal void ImportPackage(PackageInfo _asset, bool _bImportAllAssets, System.Action _onComplete = null, string _newProjectFilepath = null, bool _sendProjectOpenAnalytic = true)
        {
            if (m_bImportInProgress)
                return;

            m_bSendProjectOpenAnalytic = _sendProjectOpenAnalytic;
            m_bImportAllAssets = _bImportAllAssets;
            m_destProjectFilepath = _newProjectFilepath;
            m_bImportInProgress = true;
            m_asset = _asset;
            m_packageName = _asset.DisplayName;
            m_completionCallback = _onComplete;

            // The temp directories are named after PackageName, while m_packageName holds
            // DisplayName for log output.
            CreateTempDirectories(_asset.PackageName);

            m_jobQueue = new SolbeTec.Plugins.MiscPlugins.MarketplacePackage.JobQueue();

            // Extraction is always the first job, because identification and every import path
            // read the files in m_tempExtractDir.
            m_jobQueue.AddJob("ExtractPackage", (JobResultCallback _result) => {
                ExtractPackage(_asset.LocalFilename, m_tempExtractDir, _result);
            });

            // When the type is not known, it is worked out from the extracted files, so the
            // type-specific jobs can only be queued after the extraction job has finished.
            if (_asset.PackageType == PackageInfo.ePackageType.Unknown)
            {
                // Need to know package type then perform one operation or another
                m_jobQueue.AddJob("IdentifyPackageType", (JobResultCallback _cb) => IdentifyPackageType(_cb));
            }
            else
            {
                this.AddImportJobs(m_asset, m_destProjectFilepath);
            }

            // ImportComplete is passed as the completion handler and receives the overall success
            // flag and the failure data.
            m_jobQueue.Run(this.ImportComplete, null);
        }

        /// <summary>
        /// Queues manifest verification followed by the jobs for the package type. For any type
        /// other than the three handled here, only the verification job is added and a verbose log
        /// line is written.
        /// </summary>
        private void AddImportJobs(PackageInfo _asset, string _newProjectFilepath)
        {
            m_jobQueue.AddJob("VerifyPackage", (JobResultCallback _cb) => {
                VerifyPackage(m_tempExtractDir, _cb);
            });

            // MARKETPLACE -
            // There are three types of packages that we can import
            // 1. Marketplace Package (.yymps, .yymp) - these are the new, preferred formats
            // 2. GameMaker Marketplace Files (.gmez) - extension packages, in the GMS1 format

            if (_asset.PackageType == PackageInfo.ePackageType.YYMPS)
            {
                // A non-null _newProjectFilepath means the package is opened as a new project; a
                // null path means its resources are imported into the current project.
                ImportYYMPS(_asset, _newProjectFilepath);
            }
            else if (_asset.PackageType == PackageInfo.ePackageType.YYMP)
            {
                ImportYYMP(_asset, _newProjectFilepath);
            }
            else if (_asset.PackageType == PackageInfo.ePackageType.GMEZ)
            {
                ImportGMEZ(_asset, _newProjectFilepath);
            }
            else
            {
                Log.WriteLine(eLog.Verbose, "Import package of unknown type:", _asset.LocalFilename);
            }
        }

        /// <summary>
        /// Sets m_asset.PackageType from the names of the files at the top level of the extraction
        /// directory, then queues the matching import jobs before reporting success. The checks run
        /// in a fixed order and the first match wins. For example, a folder that holds both a .yyp
        /// file and assetpackage.yy is treated as YYMPS.
        /// </summary>
        private void IdentifyPackageType(JobResultCallback _jobResult)
        {
            Action<PackageInfo.ePackageType> setPackageType = (PackageInfo.ePackageType _ptype) =>
            {
                // Writes the detected type back into the shared PackageInfo, so the caller's
                // object also carries the detected type.
                m_asset.PackageType = _ptype;

                // Queue the jobs required to import the given type of package
                this.AddImportJobs(m_asset, m_destProjectFilepath);

                // This job succeeded, start the next one
                _jobResult.Invoke(true, null);
            };

            // Open and look into the extracted directory to identify what type of archive we are dealing with
            SolbeTec.FileAPI.FileSystem.GetFiles(m_tempExtractDir, "*.*", System.IO.SearchOption.TopDirectoryOnly, (object _result, object _userData) => {
                // Convert string[] to List of filenames only
                List<string> filenames = (_result as string[]).Select(_f => FileAPIPath.GetFileName(_f)).ToList();

                // A YYMP with code/assets - eg YYMPS
                if (filenames.Find(_fname => _fname.EndsWith(".yyp", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.YYMPS);
                    return;
                }

                // YYMP with just assets
                if (filenames.Find(_fname => _fname.Equals("assetpackage.yy", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.YYMP);
                    return;
                }

                // GM Extension Package (old gamemaker style) - Search extension.gmx
                if (filenames.Find(_fname => _fname.EndsWith(".extension.gmx", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.GMEZ);
                    return;
                }

                // No known marker file was found; the job fails with a localisation key and no
                // import jobs are queued.
                _jobResult(false, new ErrorResult("Marketplace_Package_UnknownPackageType", null));
            }, (FileError _result, string _message, object _userData) => {
                _jobResult.Invoke(false, new ErrorResult("Marketplace_Package_GenericError", _message));
            }).wait();
        }

        /// <summary>
        /// Either opens the first .yyp found in the extraction directory as a new project, or loads
        /// that project and then imports resources from it. The .yyp lookup for the new-project
        /// case runs when the job runs, not when it is queued.
        /// </summary>
        private void ImportYYMPS(PackageInfo _asset, string _newProjectFilepath)
        {
            if (_newProjectFilepath != null)
            {
                m_jobQueue.AddJob("OpenPackageProject", (JobResultCallback _cb) => OpenPackageProject(FindProjectFile(m_tempExtractDir), _newProjectFilepath, _cb));
            }
            else
            {
                m_jobQueue.AddJob("LoadProject", (JobResultCallback _cb) => LoadPackageProject(m_tempExtractDir, _cb));
                m_jobQueue.AddJob("ImportSelected", (JobResultCallback _cb) => ImportSelectedAssets(m_tempExtractDir, _cb));
            }
        }

        private void ImportYYMP(PackageInfo _asset, string _newProjectFilepath)
        {
            // The empty MVC project is created here, while jobs are being queued, rather than
            // inside a job, so it already exists before ReadPackageFile and ImportAllMVCAssets
            // run.
            m_tmpMVCProjPath = FileAPIPath.Combine(m_tempMVCDir, "mvc.yyp");
            SolbeTec.MVC.ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);
            bool bIsMigratedProject = _newProjectFilepath != null;

            m_jobQueue.AddJob("ReadPackageFile", ReadPackageFile);
            m_jobQueue.AddJob("ImportAllAssets", ImportAllMVCAssets);
            if (bIsMigratedProject)
            {
                // Converts straight to the caller's project path and opens the result.
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => ConvertMVCProject(_newProjectFilepath, true, _cb));
            }
            else
            {
                // Without a new-project path, the conversion goes to converted/converted.yyp, and
                // the resources are then imported from that converted project.
                string outputProjectPath = System.IO.Path.Combine(m_tempConvertedDir, "converted.yyp");

                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => ConvertMVCProject(outputProjectPath, false, _cb));
                m_jobQueue.AddJob("ImportSelected", (JobResultCallback _cb) => ImportSelectedAssets(outputProjectPath, _cb));
            }
        }

        private void ImportGMEZ(PackageInfo _asset, string _newProjectFilepath)
        {
            // MARKETPLACE
            // What this needs to do is :
            // 1) Load and parse the GMEZ file to double-check what resources we want to import (we know already from the UI selection
            // 2) Iterate over those selected resources, parse each one into a .framework file and write that somewhere for the conversion
            // 3) Load the resource files in the subdirectories under the Assets directory - in the same way as the YYMP import works
            // 4) Parse and convert those into a .framework file and write that somewhere for conversion
            // 5) Create a new MVC project include all files in the directory we've just conversion
            // 6) Convert the new MVC project(s) to a GameMaker style project
            // 7) Import resources from that directory matching those we are interested in from the GMEZ

            m_gmxFile = new GMXFile();
            // Reads the resource list from the extension .gmx, loads the extension definition into
            // m_gmxFile, and then imports the listed asset files; each of these three jobs depends
            // on state set by the job before it.
            m_jobQueue.AddJob("ReadExtensionGMX", (JobResultCallback _cb) => ReadExtensionGMX(m_tempExtractDir, _cb));
            m_jobQueue.AddJob("ImportExtensionGMX", ImportExtensionGMX);
            m_jobQueue.AddJob("ImportGMXResources", (JobResultCallback _cb) => ImportExtensionGMXResources(m_tempExtractDir, _cb));

            // Create an MVC project we can open into
            m_tmpMVCProjPath = FileAPIPath.Combine(m_tempMVCDir, "mvc.yyp");
            // Same MVC conversion step as the YYMP path, so GMEZ content goes through the same
            // conversion and import jobs.
            SolbeTec.MVC.ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);
            bool bIsMigratedProject = _newProjectFilepath != null;

            if (bIsMigratedProject)
            {
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => ConvertMVCProject(_newProjectFilepath, true, _cb));
            }
            else
            {
                string outputProjectPath = System.IO.Path.Combine(m_tempConvertedDir, "converted.yyp");

                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => ConvertMVCProject(outputProjectPath, false, _cb));
                m_jobQueue.AddJob("ImportSelected", (JobResultCallback _cb) => ImportSelectedAssets(outputProjectPath, _cb));
            }
        }

        /// <summary>
        /// Converts to _outputProjectPath and reports the result through _cb. The MVC project is
        /// closed in the callback whether or not the conversion succeeded, and a failed conversion
        /// reports no message.
        /// </summary>
        private void ConvertMVCProject(string _outputProjectPath, bool bOpenConvertedProject, JobResultCallback _cb)
        {
            ProjectConversion.Begin(_outputProjectPath, false, true, (project, success) =>
            {
                // Close the MVC project
                IDE.CloseMVCProject();

                if (!success)
                {
                    _cb(false, null);
                    return;
                }

                // Keep the project
                m_packageProject = project;

                // Open the output project in the UI?
                if (bOpenConvertedProject)
                {
                    // Opens the converted project from its path, so the in-memory converted
                    // project is no longer needed.
                    CoreResourcesSupport.LoadProjectAUG23(ProjectInfo.GetProjectPath(m_packageProject));

                    // Remove the temp converted project from the studio since we won't be using it
                    m_packageProject.Delete();
                    // Clearing the field stops ImportComplete from closing and deleting the same
                    // project a second time.
                    m_packageProject = null;
                }

                _cb(true, null);
            });
        }

        /// <summary>
        /// Returns the first .yyp entry at the top level of _directory, or null if there is none;
        /// .wait() makes sure the callback has set projectFile before the method returns. Only the
        /// success callback is passed, so a listing error also gives null.
        /// </summary>
        private static string FindProjectFile(string _directory)
        {
            // Find and load the first .yyp file we find in this directory
            string projectFile = null;
            FileSystem.GetDirectoryEntries(_directory, "*.yyp", System.IO.SearchOption.TopDirectoryOnly, (object _result, object _userData) =>
            {
                string[] files = _result as string[];
                if (files.Length > 0)
                {
                    projectFile = files[0];
                }
            }).wait();

            return projectFile;
        }

        /// <summary>
        /// Success is judged only by whether a project object came back; no error message is passed
        /// on.
        /// </summary>
        private void OpenPackageProject(string _packageProjectFilePath, string _destProjectFilePath, JobResultCallback _cb)
        {
            ProjectManager.OpenNewProjectFromPackage(_packageProjectFilePath, _destProjectFilePath, (_project) => {
                bool bSuccess = _project != null;
                _cb(bSuccess, null);
            }, m_bSendProjectOpenAnalytic);
        }

        /// <summary>
        /// Fails with no message when the directory holds no .yyp file; otherwise success depends
        /// on the load returning a project.
        /// </summary>
        private void LoadPackageProject(string _packageProjectDir, JobResultCallback _cb)
        {
            string projectFile = FindProjectFile(_packageProjectDir);
            if (projectFile == null)
            {
                Console.WriteLine("FAIL - no .yyp file");
                _cb(false, null);
                return;
            }

            // Load the project
            ProjectInfo.ImportLoad = true;
            m_packageProject = CoreResourcesSupport.LoadProjectAUG23(projectFile);
            ProjectInfo.ImportLoad = false;

            _cb(m_packageProject != null, null);
        }

        private void ImportSelectedAssets(string _packageProjectFilePath, JobResultCallback _cb)
        {
            // When NewProjectPath is set, the package is opened as a separate new project and the
            // rest of this method is skipped.
            if (!string.IsNullOrWhiteSpace(NewProjectPath))
            {
                // Convert the converted/package .yyp path into a file if required
                FileError result = SolbeTec.FileAPI.FileSystem.FileExists(_packageProjectFilePath).wait();
                // Any result other than FileError.None is treated as "not a file", and the path is
                // searched as a directory for a .yyp. For example, the extraction directory passed
                // by the YYMPS path becomes its first .yyp file.
                if (result != FileError.None)
                {
                    string projectFile = FindProjectFile(_packageProjectFilePath);
                    if (projectFile == null)
                    {
                        Console.WriteLine("FAIL - no .yyp file");
                        _cb(false, null);
                        return;
                    }

                    _packageProjectFilePath = projectFile;
                }

                OpenPackageProject(_packageProjectFilePath, NewProjectPath, _cb);
                return;
            }

            List<ResourceBase> resourcesToImport;
            if (m_bImportAllAssets)
            {
                // Import-all keeps every project resource except audio groups, texture groups,
                // folders and the package project object itself.
                ContainerSortDelegate predicate = _in => _in.Where(_resId => _resId is GMAudioGroup == false && _resId is GMTextureGroup == false && _resId is GMFolder == false && (object)_resId != (object)m_packageProject);
                resourcesToImport = m_packageProject.GetProjectResources(predicate, false).ToList();
            }
            else
            {
                resourcesToImport = SelectedResources;
            }

            bool success = true;
            string message = null;
            // Records whether the current project's file watcher was enabled; a missing project or
            // watcher counts as disabled.
            bool watcherEnabled = (ProjectInfo.Current?.Watcher?.Enabled).GetValueOrDefault();

            try
            {
                // Failed copies list - these get processed after the import completes
                List<GMProject.CopyInfo> failedCopies = new List<GMProject.CopyInfo>();

                // Import into the current project and handle resource copying
                List<ResourceBase> importedResources = ProjectInfo.Current.ImportResources(resourcesToImport, m_packageProject, null, failedCopies, true);

                // Retry any failed copies as required
                if (failedCopies.Any())
                {
                    // The watcher is paused during retries so the files being written are not
                    // picked up while they are still being copied.
                    if (watcherEnabled)
                    {
                        ProjectInfo.PauseFileWatcher(true);
                    }

                    Log.WriteLine(eLog.Default, "PackageImporter: retrying failed resource file copies...");
                    const int maxRetry = 3;
                    int retryCount = maxRetry;

                    // The pre-decrement allows three retry passes: retryCount goes 3→2, 3→… 2, 1,
                    // 0, and the fourth check gives -1 and stops the loop. It also stops as soon
                    // as the list is empty.
                    while (failedCopies.Any() && (--retryCount) >= 0)
                    {
                        System.Threading.Thread.Sleep(100);

                        // Loops over a snapshot, so successful copies can be removed from
                        // failedCopies without changing the collection being enumerated.
                        List<GMProject.CopyInfo> _failedCopiesCopy = failedCopies.ToList();
                        foreach (GMProject.CopyInfo copyKVP in _failedCopiesCopy)
                        {
                            bool bSuccess = GMProject.CopyResourceFiles(copyKVP.Resource, copyKVP.SrcProjectDir, copyKVP.DestProjectDir, copyKVP.OrigName);
                            Log.WriteLine(eLog.Default, "Retry result:{0} for: {1}", bSuccess, copyKVP.Resource.GetHostedFilePath());
                            if (bSuccess)
                            {
                                failedCopies.Remove(copyKVP);
                            }
                        }
                    }

                    // Copies that still fail after all retries are only listed on the studio
                    // console; they do not set success to false.
                    if (failedCopies.Count > 0)
                    {
                        StudioConsole.WriteLine("WARNING: Some resources failed to copy resource files:");
                        foreach (GMProject.CopyInfo copyKVP in failedCopies)
                        {
                            StudioConsole.WriteLine("\t" + copyKVP.Resource.GetHostedFilePath());
                        }
                    }
                }

                // Process tutorial extras
                if (m_packageProject.MetaData.ContainsKey("TutorialProject"))
                {
                    foreach (GMIncludedFile file in importedResources.Where(_i => _i.GetType() == typeof(GMIncludedFile)).ToList())
                    {
                        // isimport: TutorialResources isn't an actual folder, this was copied into the project for all projects using the 'Tutorial' project metadata
                        if (((GMIncludedFile)file).filePath.StartsWith("datafiles/TutorialResources") ||
                            ((GMIncludedFile)file).filePath.StartsWith("datafiles/TutorialContent"))
                        {
                            string projectDir = MacroExpansion.Expand(DefaultMacros.ProjectDir);
                            string destPath = FileAPIPath.Combine(projectDir, ((GMIncludedFile)file).filePath, ((GMIncludedFile)file).name);
                            // The destination is built from the included file's path and name, so
                            // it is checked against the project directory first and skipped if it
                            // resolves outside it.
                            if (!IsPathInsideDirectory(destPath, projectDir))
                            {
                                Log.WriteLine(eLog.Default, "PackageImporter: skipping included file outside project directory: {0}", destPath);
                                continue;
                            }

                            // The source is looked up under the package path with the "datafiles/"
                            // prefix removed from the file path.
                            FileIO.CopyFile(FileAPIPath.Combine(_packageProjectFilePath, ((GMIncludedFile)file).filePath.Replace("datafiles/", ""), ((GMIncludedFile)file).name),
                                            destPath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the import, the retries or the tutorial copy fails the job,
                // and the exception message becomes the error data.
                success = false;
                message = e.Message;
            }
            finally
            {
                // Resumes the watcher whenever it was enabled at the start, including when no
                // retry pass paused it.
                if (watcherEnabled)
                {
                    ProjectInfo.PauseFileWatcher(false);
                }
            }

            _cb(success, message);
        }

        /// <summary>
        /// Compares full paths case-insensitively after adding a trailing separator to the base.
        /// For example, with base "C:\proj", "C:\proj\a.txt" matches "C:\proj\", but
        /// "C:\project2\a.txt" does not. An empty base means the current directory.
        /// </summary>
        private static bool IsPathInsideDirectory(string _path, string _baseDir)
        {
            string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(_baseDir) ? "." : _baseDir);
            if (!baseFull.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
                baseFull += System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(_path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Turns an ErrorResult into localised text, filling in its arguments if there are any; any
        /// other object is returned as a string, which is null when it is not a string.
        /// </summary>
        private static string GetErrorMessage(object _obj)
        {
            ErrorResult errorResult = _obj as ErrorResult;
            if (errorResult != null)
            {
                string message = Language.GetString(errorResult.Message);
                if (errorResult.MessageArgs != null && errorResult.MessageArgs.Length > 0)
                    message = string.Format(message, errorResult.MessageArgs);

                return message;
            }
            else
            {
                return _obj as string;
            }
        }

        /// <summary>
        /// Extracts the archive to _destDir, reporting any extraction error text wrapped in an
        /// ErrorResult.
        /// </summary>
        void ExtractPackage(string _zipFile, string _destDir, JobResultCallback _result)
        {
            _zipFile = MacroExpansion.Expand(_zipFile);

            Log.WriteLine(eLog.Default,
                "Extracting package: {0} to: {1}", _zipFile, _destDir);

            // Any file that IsZipFile does not recognise is treated as a 7z archive, and the
            // default case also falls through to 7z.
            ZipUtil.ArchiveType archiveType = ZipUtil.ArchiveType.Seven7;
            if (ZipUtil.IsZipFile(_zipFile))
                archiveType = ZipUtil.ArchiveType.Zip;

            string errorText = string.Empty;
            bool extractSuccess = false;

            switch (archiveType)
            {
                default:
                case ZipUtil.ArchiveType.Seven7:
                    extractSuccess = ZipUtil.Extract7zArchive(_zipFile, _destDir, ref errorText);
                    break;
                case ZipUtil.ArchiveType.Zip:
                    extractSuccess = ZipUtil.ExtractZipArchive(_zipFile, _destDir, ref errorText);
                    break;
            }

            Log.WriteLine(eLog.Default, "Extract Complete:success={0}", extractSuccess);

            ErrorResult errorResult = null;
            if (!extractSuccess)
            {
                errorResult = new ErrorResult("Marketplace_Package_ExtractFailed", errorText);
            }

            _result(extractSuccess, errorResult);
        }

        /// <summary>
        /// Checks yymanifest.xml in the extraction directory; the signature is checked only for
        /// packages that did not come from the marketplace. A null m_asset turns signature checking
        /// off, and progress updates are ignored.
        /// </summary>
        void VerifyPackage(string _packageExtractDir, JobResultCallback _result)
        {
            bool verifySignature = m_asset != null && !m_asset.FromMarketplace;
            PackageManifest packageManifest = new PackageManifest();
            packageManifest.VerifyManifest("yymanifest.xml", _packageExtractDir, verifySignature,
                (bool _success, object _str) =>
                {
                    // On failure the message is a localisation key string rather than an
                    // ErrorResult.
                    string msg = _success ? null : "Marketplace_Package_VerifyError";
                    _result(_success, msg);
                },
                (float _progressPercent) =>
                {
                });
        }

        /// <summary>
        /// Parses assetpackage.yy into m_assetPackage, which ImportAllMVCAssets reads next. A
        /// missing file and a parse failure both fail the job with no message.
        /// </summary>
        void ReadPackageFile(JobResultCallback _result)
        {
            FileSystem.ReadText(FileAPIPath.Combine(m_tempExtractDir, "assetpackage.yy"), (_res, _userData) =>
            {
                string errMsg;
                AssetPackage assetPackage = JsonHelper.Deserialize<AssetPackage>(_res as string, out errMsg);
                if (assetPackage != null)
                {
                    m_assetPackage = assetPackage;
                    // The display name set in ImportPackage takes priority; the name inside the
                    // package is used only when that is empty.
                    if (String.IsNullOrEmpty(m_packageName))
                        m_packageName = m_assetPackage.name;

                    _result(true, null);
                }
                else
                {
                    Log.WriteLine(eLog.Default, "Failed to parse assetpackage.yy");
                    _result(false, null);
                }
            },
            (_res, _message, _userData) =>
            {
                Log.WriteLine(eLog.Default,
                    "Failed to find assetpackage.yy :{0}", _message);
                _result(false, null);
            }).wait();
        }

        /// <summary>
        /// Turns every entry listed in the package into an import request with its path, type and
        /// view path, and imports them as one batch relative to the extraction directory. The job
        /// reports success once the batch finishes, whatever count was imported.
        /// </summary>
        void ImportAllMVCAssets(JobResultCallback _result)
        {
            List<ResourceManager.ResourceImportInfo> resources = new List<ResourceManager.ResourceImportInfo>();
            foreach (var resAsset in m_assetPackage.resources)
            {
                var resourceInfo = new ResourceManager.ResourceImportInfo(resAsset.resourcePath, resAsset.resourceType, resAsset.viewPath);
                resources.Add(resourceInfo);
            }

            ResourceManager.ImportResourceBatch(m_tempExtractDir, resources, _progress =>
            {
            }, _importedCount =>
            {
                Log.WriteLine(eLog.Default,
                    "Imported {0} resources successfully", _importedCount);
                _result(true, null);
            });
        }

        /// <summary>
        /// Runs once the queue finishes, whether it succeeded or failed. It closes the MVC project,
        /// disposes of any package project still held, saves the current project on success, and
        /// always removes the temp tree and clears the in-progress flag.
        /// </summary>
        void ImportComplete(bool _bSuccess, object _data)
        {
            // Close the MVC project
            IDE.CloseMVCProject();

            if (m_packageProject != null)
            {
                ProjectInfo.CloseProject(m_packageProject);

                // Remove the temp converted project from the studio since we won't be using it
                m_packageProject.Delete();
                m_packageProject = null;
            }

            if (_bSuccess)
            {
                CoreResourcesSupport.SaveProject(ProjectInfo.Current);
                Log.WriteLine(eLog.Default, "Import Completed successfully '{0}'", m_packageName);

                // The caller's completion callback runs only on success; on failure it is never
                // called.
                m_completionCallback?.Invoke();
            }
            else
            {
                // A failure in the job named "SelectResources" gets no error dialog.
                if (m_jobQueue.FailedJob != "SelectResources") // <- user was prompted to confirm existing resources be overwritten, we dont want new error messages
                {
                    SolbeTec.Plugins.MiscPlugins.MarketplacePackage.JobQueue.ShowErrorDialog("Marketplace_Package_ImportError", _data);
                }
            }

            DeleteTempDirectories();
            m_bImportInProgress = false;
        }

        /// <summary>
        /// Strips two extensions from the .gmx file name. For example, "MyExt.extension.gmx"
        /// becomes "MyExt".
        /// </summary>
        string GMXExtensionName
        {
            get
            {
                if (!string.IsNullOrEmpty(m_extensionGmxFile))
                {
                    return FileAPIPath.GetFileNameWithoutExtension(FileAPIPath.GetFileNameWithoutExtension(m_extensionGmxFile));
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Picks the first *.extension.gmx file at the top level of the directory and stores its
        /// resource list. A missing file and an unreadable file both fail the job with the same
        /// localisation key.
        /// </summary>
        void ReadExtensionGMX(string _directory, JobResultCallback _jobResult)
        {
            // Read and parse the extension GMX data
            FileSystem.GetFiles(_directory, "*.extension.gmx", System.IO.SearchOption.TopDirectoryOnly, (object _result, object _userData) =>
            {
                string[] files = (string[])_result;
                if (files.Length > 0)
                {
                    // Load the .gmx files
                    m_extensionGmxFile = files[0];

                    m_extensionResourceList = ParseExtensionGMXFile(m_extensionGmxFile);

                    if (m_extensionResourceList != null)
                    {
                        _jobResult(true, null);
                    }
                    else
                    {
                        _jobResult(false, "Extension_Import_GMEZ_Missing");
                    }
                }
                else
                {
                    _jobResult(false, "Extension_Import_GMEZ_Missing");
                }
            }, (FileError _result, string _message, object _userData) =>
            {
                _jobResult(false, new ErrorResult("Extension_Import_Error", _message));

            }).wait();
        }

        /// <summary>
        /// Returns the text of each Resource element under /extension/IncludedResources. It returns
        /// null for empty text or when LoadXml throws, and an empty list when no such element
        /// exists.
        /// </summary>
        List<string> ParseExtensionGMXFile(string _gmxFile)
        {
            string fileText = null;
            // ReadText is waited on, so fileText is set before it is checked; no error callback is
            // passed.
            SolbeTec.FileAPI.FileSystem.ReadText(_gmxFile, (object _result, object _userData) =>
            {
                fileText = _result as string;
            }).wait();

            if (string.IsNullOrEmpty(fileText))
            {
                return null;
            }

            List<string> gmxExtensionResourceList = null;
            try
            {
                // Parse the extension.gmx file
                XmlDocument doc = new XmlDocument();
                // With no resolver set, external DTDs and entities are not loaded while the file
                // is parsed.
                doc.XmlResolver = null;
                doc.LoadXml(fileText);

                gmxExtensionResourceList = new List<string>();

                // Extract objects we're interested in importing
                System.Xml.XmlNodeList rootNodeList = doc.SelectNodes("/extension/*");
                foreach (System.Xml.XmlNode node in rootNodeList)
                {
                    if (node.Name == "IncludedResources")
                    {
                        foreach (System.Xml.XmlNode child in node.ChildNodes)
                        {
                            if (child.Name == "Resource")
                            {
                                gmxExtensionResourceList.Add(child.InnerText);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Default, "ParseExtensionGMXFile exception: " + e.ToString());
            }

            return gmxExtensionResourceList;
        }

        void ImportExtensionGMX(JobResultCallback _jobResult)
        {
            // Builds an identifier from the extension name. Each run of non-word characters or
            // underscores becomes a single "_", and a leading digit gets a "_" prefix. For
            // example, "3D Tools-v2" becomes "3D_Tools_v2" and then "_3D_Tools_v2".
            string _gmxExtensionName = GMXExtensionName;
            Regex reg = new Regex("[\\W_]+");
            _gmxExtensionName = reg.Replace(_gmxExtensionName, "_");
            if (_gmxExtensionName[0] >= '0' && _gmxExtensionName[0] <= '9')
                _gmxExtensionName = "_" + _gmxExtensionName;

            GMXFile.LoadExtensionGMX(m_gmxFile, m_extensionGmxFile, _gmxExtensionName, (bool _success, GMExtension_Controller _extension, bool _bAddCompat) =>
            {
                // The compatibility flag is stored even when loading fails;
                // ImportExtensionGMXResources reads it later.
                m_bAddCompatibilityScripts = _bAddCompat;
                if (_success && _extension != null)
                {
                    _jobResult(true, null);
                }
                else
                {
                    _jobResult(false, "Extension_Import_GMEZ_InvalidData");
                }
            });
        }

        /// <summary>
        /// With a resource list, it looks for asset files under &lt;extension name&gt;/Assets in
        /// the source directory and completes the job from the OnLoadComplete event. Without a
        /// list, it only adds compatibility scripts when needed.
        /// </summary>
        void ImportExtensionGMXResources(string _sourceDirectory, JobResultCallback _jobResult)
        {
            if (m_extensionResourceList != null && m_extensionResourceList.Count > 0)
            {
                EventHandler<GMXFile.LoadProgressArgs> progresseventhandler = (_sender, _args) =>
                {
                    float progress = (float)_args.FilesLoaded / (float)_args.FilesTotal;
                    Log.WriteLine(eLog.PluginDev, "Importing GMX: {0}/{1}", _args.FilesLoaded, _args.FilesTotal);
                };
                EventHandler<GMXFile.LoadCompleteArgs> completeeventhandler = (_sender, _args) =>
                {
                    Log.WriteLine(eLog.Default, "GMX Import Succeeded:{0} loaded:{1} failed:{2}", _args.Success, _args.FilesLoaded, _args.FilesFailed);
                    // Reports success even when some files failed to load; the failure count only
                    // goes to the log.
                    _jobResult(true, null);
                };

                // The handlers are attached to the GMXFile that ImportGMEZ creates for this
                // import, so they do not build up across imports.
                this.m_gmxFile.OnLoadProgress += progresseventhandler;
                this.m_gmxFile.OnLoadComplete += completeeventhandler;

                string searchDir = FileAPIPath.Combine(_sourceDirectory, this.GMXExtensionName);
                searchDir = FileAPIPath.Combine(searchDir, "Assets");

                m_gmxFile.ImportExtensionResources(m_extensionResourceList, searchDir);
            }
            else
            {
                // Add any compatibility scripts we need, and assume success
                if (m_bAddCompatibilityScripts)
                {
                    // Compatibility scripts are added only on this branch, when the extension
                    // lists no resources.
                    GMXFile.AddCompatibilityScripts(DefaultMacros.CompatibilityLibPath);
                }

                _jobResult(true, null);
            }
        }
    }
}
