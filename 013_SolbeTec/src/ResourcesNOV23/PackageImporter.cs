/*
 * Imports a marketplace asset package into the current project, or opens it as a new project, by
 * running a chain of asynchronous jobs on a JobQueue. ImportPackage resets per-import state,
 * creates a unique temp folder tree, and queues extraction; the remaining jobs depend on the
 * package type, which is given or detected from the extracted files. Jobs pass results through
 * shared fields: m_tempExtractDir, m_assetPackage, m_packageProject and the GMX extension fields.
 * ImportComplete always runs last; it releases the temporary package project, saves on success,
 * deletes temp folders and clears the in-progress flag so another import can start.
 */
using Core.CoreOS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.FileAPI;
using SolbeTec.GMX;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using ProjectTool.Commands;
using GMTool;

/* Marketplace Asset imports. */
namespace SolbeTec.ResourcesNOV23
{
    /// <summary>
    /// Holds the state of one import at a time; the fields below are overwritten by each
    /// ImportPackage call.
    /// </summary>
    class PackageImporter
    {
        /// <summary>
        /// Package being imported; VerifyPackage reads its FromMarketplace flag and
        /// IdentifyPackageType writes its detected type back into it.
        /// </summary>
        PackageInfo m_asset = null;
        /// <summary>
        /// Name used in the success log; taken from DisplayName and replaced by the assetpackage.yy
        /// name only when that is null or empty.
        /// </summary>
        string m_packageName = null;
        /// <summary>
        /// Parsed assetpackage.yy, set by ReadPackageFile and read by ImportAllMVCAssets, so those
        /// two jobs must stay in that order.
        /// </summary>
        AssetPackage m_assetPackage = null;
        string m_progressType = null;
        /// <summary>
        /// Recreated on every import; ImportComplete reads FailedJob from it to decide whether to
        /// show an error.
        /// </summary>
        JobQueue m_jobQueue = null;
        string m_tempRootDir;
        string m_tempExtractDir;
        string m_tempMVCDir;
        string m_tempConvertedDir;
        /// <summary>
        /// Path of the empty MVC project that the YYMP and GMEZ routes create before their jobs
        /// run.
        /// </summary>
        string m_tmpMVCProjPath;
        /// <summary>
        /// Project loaded or converted from the package; ImportSelectedAssets copies resources out
        /// of it, and ImportComplete closes and deletes it if it is still set.
        /// </summary>
        GMProject m_packageProject = null;
        Action m_completionCallback = null;
        /// <summary>
        /// Set at the start of ImportPackage and cleared only at the end of ImportComplete; any
        /// call made in between is ignored.
        /// </summary>
        bool m_bImportInProgress = false;
        const string kResourceSelectorImportLayout = "ResourceSelectorImport";
        bool m_bImportAllAssets = false;
        string m_destProjectFilepath = null;
        bool m_bSendProjectOpenAnalytic = true;
        /// <summary>
        /// When non-blank, ImportSelectedAssets opens the package project at this path instead of
        /// copying resources into the current project.
        /// </summary>
        public string NewProjectPath = "";

        /// <summary>
        /// Resources copied when m_bImportAllAssets is false; the caller must set this before the
        /// ImportSelected job runs.
        /// </summary>
        public List<ResourceBase> SelectedResources;
        ////////////////////////////////////////////////////////////////////////////////////////////
        private void CreateTempDirectories(string _packageName)
        {
            // Create temp directories.
            m_tempRootDir = FileAPIPath.Combine(DefaultMacros.TempConversionPath, _packageName) + "_" + Guid.NewGuid().ToString().Substring(0, 8);
            // The root is TempConversionPath/<PackageName>_ plus the first 8 characters of a new
            // GUID, for example "Pack_1a2b3c4d", so repeated imports of one package get separate
            // folders; macros are expanded before any file operation.
            m_tempRootDir = MacroExpansion.Expand(m_tempRootDir);
            // Deleting and then creating the root guarantees that the extraction starts in an
            // empty folder; each wait() blocks until the operation ends.
            FileSystem.DeleteDirectory(m_tempRootDir, null, null, FileOperation.Options.None).wait();
            FileSystem.CreateDirectory(m_tempRootDir, null, null).wait();

            // The extract folder receives the raw archive, mvc holds the temporary MVC project,
            // and converted receives the converted .yyp for the non-new-project routes.
            m_tempExtractDir = FileAPIPath.Combine(m_tempRootDir, "extract");
            FileSystem.CreateDirectory(m_tempExtractDir, null, null).wait();

            m_tempMVCDir = FileAPIPath.Combine(m_tempRootDir, "mvc");
            FileSystem.CreateDirectory(m_tempMVCDir, null, null).wait();

            m_tempConvertedDir = FileAPIPath.Combine(m_tempRootDir, "converted");
            FileSystem.CreateDirectory(m_tempConvertedDir, null, null).wait();
        }
        ////////////////////////////////////////////////////////////////////////////////////////////
        private void DeleteTempDirectories()
        {
            // Temp folders are removed only in one-shot mode when the CLEANUP argument equals
            // "TRUE" in any letter case; otherwise they are left on disk.
            if (
                !string.IsNullOrWhiteSpace(m_tempRootDir) &&
                GMTool.GMTool.IsOneShot &&
                GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper() == "TRUE"
                )
            {
                // Unlike the calls in CreateTempDirectories, this delete is not waited on.
                FileSystem.DeleteDirectory(m_tempRootDir, null, null, FileOperation.Options.None);
            }
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        internal void ImportPackage(PackageInfo _asset, bool _bImportAllAssets, Action _onComplete = null, string _newProjectFilepath = null, bool _sendProjectOpenAnalytic = true)
        {
            // First, check that we are not currently in the process of importing something - we don't want to get ahead of ourselves.
            if (m_bImportInProgress)
            {
                // A second call made while an import is running returns without queuing anything,
                // and its _onComplete is never invoked.
                return;
            }

            // All options are stored in fields because the queued jobs and ImportComplete read
            // them after this method has returned.
            m_bSendProjectOpenAnalytic = _sendProjectOpenAnalytic;
            m_bImportAllAssets = _bImportAllAssets;
            m_destProjectFilepath = _newProjectFilepath;

            // Go!
            m_bImportInProgress = true;
            // The flag is set before any job is queued, so a call made while the queue runs is
            // rejected.
            m_asset = _asset;
            m_packageName = _asset.DisplayName;
            m_completionCallback = _onComplete;

            // Folders are named from PackageName, while m_packageName holds the DisplayName.
            CreateTempDirectories(_asset.PackageName);
            m_jobQueue = new JobQueue();

            // Always add job to extract package
            m_jobQueue.AddJob("ExtractPackage", (_result) =>
            {
                // Extraction is always the first job; every later job reads files from
                // m_tempExtractDir.
                ExtractPackage(_asset.LocalFilename, m_tempExtractDir, _result);
            });

            // For an unknown type the type-specific jobs can only be chosen after extraction, so
            // IdentifyPackageType adds them from inside its own job.
            if (_asset.PackageType == PackageInfo.ePackageType.Unknown)
            {
                // If package type is unknown, try to identify it after extracting.
                m_jobQueue.AddJob("IdentifyPackageType", (_cb) =>
                {
                    IdentifyPackageType(_cb);
                });
            }
            else
            {
                // Otherwise proceed with import tasks.
                AddImportJobs(m_asset, m_destProjectFilepath);
            }

            // ImportComplete runs when the queue finishes or a job fails, so it handles success
            // and failure alike.
            m_jobQueue.Run(ImportComplete, null);
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        void AddImportJobs(PackageInfo _asset, string _newProjectFilepath)
        {
            // First verify the package contents - i.e. check file names and check them against expected checksums.
            m_jobQueue.AddJob("VerifyPackage", (_cb) =>
            {
                // Verification is always queued before any type-specific job, so no content is
                // imported from a package whose manifest check fails.
                VerifyPackage(m_tempExtractDir, _cb);
            });

            // Each branch only appends jobs to m_jobQueue; no import work happens here except
            // creating the MVC project in the YYMP and GMEZ routes.
            if (_asset.PackageType == PackageInfo.ePackageType.YYMPS)
            {
                // YYMPS -packages
                ImportYYMPS(_asset, _newProjectFilepath);
            }
            else if (_asset.PackageType == PackageInfo.ePackageType.YYMP)
            {
                // YYMP - packages.
                ImportYYMP(_asset, _newProjectFilepath);
            }
            else if (_asset.PackageType == PackageInfo.ePackageType.GMEZ)
            {
                // Extension packages.
                ImportGMEZ(_asset, _newProjectFilepath);
            }
            else
            {
                // Should not get here?
                Log.WriteLine(eLog.Verbose, "Import package of unknown type:", _asset.LocalFilename);
            }
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        void IdentifyPackageType(JobResultCallback _jobResult)
        {
            // Records the detected type, appends the verify and import jobs, and only then reports
            // success for this job.
            Action<PackageInfo.ePackageType> setPackageType = (_ptype) => 
            {
                m_asset.PackageType = _ptype;
                AddImportJobs(m_asset, m_destProjectFilepath);
                _jobResult(true, null);
            };

            FileSystem.GetFiles(m_tempExtractDir, "*.*", SearchOption.TopDirectoryOnly,
            (_result, _userData) => {

                // Only top-level file names are compared, without their directories.
                var filenames = ((string[])_result).ToList().Select(_f => { return FileAPIPath.GetFileName(_f); });

                // The checks run in a fixed order: a top-level .yyp makes the package YYMPS even
                // when assetpackage.yy or an .extension.gmx file is present too.
                if (filenames.ToList().Find(_fname => _fname.EndsWith(".yyp", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.YYMPS);
                }
                else if (filenames.ToList().Find(_fname => _fname.Equals("assetpackage.yy", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.YYMP);
                }
                else if (filenames.ToList().Find(_fname => _fname.EndsWith(".extension.gmx", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.GMEZ);
                }
                else
                {
                    // No matching file fails the job with a localisable key, and no import jobs
                    // are added.
                    _jobResult(false, new ErrorResult("Marketplace_Package_UnknownPackageType"));
                }
            },
            (_result, _message, _userData) => {
                // A failed directory listing is reported with the generic key plus the file system
                // message.
                ErrorResult result = new ErrorResult("Marketplace_Package_GenericError", _message);
                _jobResult(false, result);
               
            },
            null).wait();
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        void ImportYYMPS(PackageInfo _asset, string _newProjectFilepath)
        {
            // YYMPS packages already contain a .yyp project, so they skip the MVC conversion used
            // by the other two types.
            JobQueue jq = m_jobQueue;
            if (_newProjectFilepath != null)
            {
                // Open the package project into the new project path
                jq.AddJob("OpenPackageProject", (_cb) =>
                {
                    // For a new project, the first .yyp found in the extract folder is opened
                    // straight into the destination path.
                    OpenPackageProject(FindProjectFile(m_tempExtractDir), _newProjectFilepath, _cb);
                });
            }
            else
            {
                // Load the package project
                jq.AddJob("LoadProject", (_cb) =>
                {
                    // Otherwise the package project is loaded into m_packageProject, which the
                    // ImportSelected job copies from.
                    LoadPackageProject(m_tempExtractDir, _cb);
                });

                // Import assets from the package into the current project.
                jq.AddJob("ImportSelected", (_cb) =>
                {
                    // ImportSelectedAssets receives the extract directory here rather than a .yyp
                    // path; it looks up the .yyp itself if it needs one.
                    ImportSelectedAssets(m_tempExtractDir, _cb);
                });
            }
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        void ImportYYMP(PackageInfo _asset, string _newProjectFilepath)
        {
            // The empty MVC project is created now, while the jobs are being queued, not as a job
            // of its own.
            m_tmpMVCProjPath = FileAPIPath.Combine(m_tempMVCDir, "mvc.yyp");
            ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);

            bool bNewProject = _newProjectFilepath != null;
            JobQueue jq = m_jobQueue;

            // ReadPackageFile fills m_assetPackage, which ImportAllAssets reads, so the two must
            // run in this order.
            jq.AddJob("ReadPackageFile", ReadPackageFile);
            jq.AddJob("ImportAllAssets", ImportAllMVCAssets);
            
            // A new project is converted straight to its final path and opened; otherwise the
            // project is converted into the temp converted folder and the ImportSelected job
            // copies resources from it.
            if (bNewProject)
            {
                jq.AddJob("ConvertMVCProject", (_cb) => ConvertMVCProject(_newProjectFilepath, true, _cb));
            }
            else
            {
                string outputProjectPath = Path.Combine(m_tempConvertedDir, "converted.yyp");
                jq.AddJob("ConvertMVCProject", (_cb) => ConvertMVCProject(outputProjectPath, false, _cb));
                jq.AddJob("ImportSelected", (_cb) => ImportSelectedAssets(outputProjectPath, _cb));
            }
        }

        
        //////////////////////////////////////////////////////////////////////////////////////////////
        void ImportGMEZ(PackageInfo _asset, string _newProjectFilepath)
        {
            // A fresh GMXFile is made for each GMEZ import, so progress and completion handlers
            // from an earlier import are not on it.
            m_gmxFile = new GMXFile();

            m_tmpMVCProjPath = FileAPIPath.Combine(m_tempMVCDir, "mvc.yyp");
            ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);

            bool bNewProject = _newProjectFilepath != null;
            JobQueue jq = m_jobQueue;

            // Load the extension data.
            jq.AddJob("ReadExtensionGMX", (_cb) => ReadExtensionGMX(m_tempExtractDir, _cb));
            // Load the extension resource.
            jq.AddJob("ImportExtensionGMX", ImportExtensionGMX);

            // The resource job runs after ImportExtensionGMX because it uses the compatibility
            // flag that job stores.
            jq.AddJob("ImportGMXResources", (_cb) => ImportExtensionGMXResources(m_tempExtractDir, _cb));

            if (bNewProject)
            {
                // The conversion tail is the same as in ImportYYMP: convert and open for a new
                // project, or convert to a temp .yyp and copy the selection.
                jq.AddJob("ConvertMVCProject", (_cb) => ConvertMVCProject(_newProjectFilepath, true, _cb));
            }
            else
            {
                string outputProjectPath = Path.Combine(m_tempConvertedDir, "converted.yyp");
                jq.AddJob("ConvertMVCProject", (_cb) => ConvertMVCProject(outputProjectPath, false, _cb));
                jq.AddJob("ImportSelected", (_cb) => ImportSelectedAssets(outputProjectPath, _cb));
            }
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        void ConvertMVCProject(string _outputProjectPath, bool bOpenConvertedProject, JobResultCallback _cb)
        {
            // The conversion runs asynchronously, and the job completes only when its callback
            // calls _cb.
            ProjectConversion.Begin(_outputProjectPath, false, true,
                (GMProject _project, bool _success) =>
                {
                    // The MVC project is closed whether or not the conversion succeeded.
                    IDE.CloseMVCProject();

                    if (!_success)
                    {
                        // A failed conversion fails the job, which stops the queue and leads to
                        // the error path in ImportComplete.
                        _cb(false, null);
                        return;
                    }

                    m_packageProject = _project;
                    if (bOpenConvertedProject)
                    {
                        // For a new project the converted project is loaded from its own path, and
                        // the converted project object is then deleted and cleared, so
                        // ImportComplete has nothing left to close.
                        CoreResourcesSupport.LoadProjectNOV23(ProjectInfo.GetProjectPath(m_packageProject));
                        m_packageProject.Delete();
                        m_packageProject = null;
                    }

                    // In the other case m_packageProject stays set for the ImportSelected job that
                    // follows.
                    _cb(true, null);
                });
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        static string FindProjectFile(string _directory)
        {
            string projectFile = null;
            // The lambda writes the captured local, and wait() makes sure it has run before the
            // value is returned.
            FileSystem.GetDirectoryEntries(_directory, "*.yyp", SearchOption.TopDirectoryOnly,
                (_result, _userData) =>
                {
                    string[] files = _result as string[];
                    if (files.Length != 0)
                    {
                        // When there are several .yyp files, the first entry returned is used.
                        projectFile = files[0];
                    }
                }).wait();

            // Returns null when the directory holds no top-level .yyp file.
            return projectFile;
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        void OpenPackageProject(string _packageProjectFilePath, string _destProjectFilePath, JobResultCallback _cb)
        {
            // The job succeeds exactly when the open callback receives a non-null project; the
            // analytics flag passed in ImportPackage is passed through.
            ProjectManager.OpenNewProjectFromPackage(_packageProjectFilePath, _destProjectFilePath, 
                (GMProject _project) =>
                {
                    bool success = _project != null;
                    _cb(success, null);
                }, m_bSendProjectOpenAnalytic);
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        void LoadPackageProject(string _packageProjectDir, JobResultCallback _cb)
        {
            string packageProjectFile = FindProjectFile(_packageProjectDir);
            if (packageProjectFile == null)
            {
                // A missing project file fails the job with no error data.
                Console.WriteLine("FAIL - no .yyp file");
                _cb(false, null);
                return;
            }

            // Avoid marking this project import as wanting to save a backup when loaded.
            ProjectInfo.ImportLoad = true;  

            // The ImportLoad flag is set only for the duration of this load call.
            m_packageProject = CoreResourcesSupport.LoadProjectNOV23(packageProjectFile);

            // Now back to normal, we need to be able to create backups for conversions now we're modifying things again
            ProjectInfo.ImportLoad = false; 

            // A null result from the load fails the job.
            _cb(m_packageProject != null, null);

        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        void ImportSelectedAssets(string _packageProjectFilePath, JobResultCallback _cb)
        {
            // When bNewProjectPath is set the idea is that we open the package project (and don't create another project file)
            if (!string.IsNullOrWhiteSpace(NewProjectPath)) // i.e. defined
            {
                // The path may be a .yyp file or, on the YYMPS route, the extract directory; when
                // no such file exists, it is treated as a directory and searched for a .yyp.
                if (FileSystem.FileExists(_packageProjectFilePath).wait() != eRet.Success)
                {
                    string result = FindProjectFile(_packageProjectFilePath);
                    if (result == null)
                    {
                        Console.WriteLine("FAIL - no .yyp file");
                        _cb(false, null);
                        return;
                    }

                    _packageProjectFilePath = result;
                }
                
                // This route opens the package as a new project and then returns, skipping the
                // resource copy below.
                OpenPackageProject(_packageProjectFilePath, NewProjectPath, _cb);
                return;
            }

            List<ResourceBase> importList;
            // Import-all collects every resource of the package project except audio groups,
            // texture groups, folders and the project object itself.
            if (m_bImportAllAssets)
            {
                // User requested to import all assets
                importList = m_packageProject.GetProjectResources((IEnumerable<ResourceBase> _in) => 
                {
                    return _in.Where((ResourceBase _resId) => 
                    { 
                        return !( _resId is GMAudioGroup ||
                            _resId is GMTextureGroup ||
                            _resId is GMFolder ||
                            _resId == m_packageProject );
                    });
                }, false).ToList();
            }
            else
            {
                // User has selected specific assets to import.
                importList = SelectedResources;
            }

            // Any exception inside the try is turned into a failed result carrying the exception
            // message, so the job always reports back through _cb.
            bool success = true;
            string errorMessage = null;

            // Store file watcher state and disable typically before resource copy
            bool bFileWatcherEnabled = ProjectInfo.Current?.Watcher?.Enabled ?? false;
            try
            {
                List<GMProject.CopyInfo> copyInfo = new List<GMProject.CopyInfo>();
                // The copyInfo list is filled with entries for resource file copies that need
                // another attempt, as the retry log message below shows.
                List<ResourceBase> resources = ProjectInfo.Current.ImportResources(importList, m_packageProject, null, copyInfo, true);
                if (copyInfo.Any())
                {
                    if (bFileWatcherEnabled)
                    {
                        // The watcher is paused only when retries are needed and it was enabled to
                        // begin with.
                        ProjectInfo.PauseFileWatcher(true);
                    }

                    Log.WriteLine(eLog.Default, "PackageImporter: retrying failed resource file copies...");
                    int maxRetries = 3;
                    // The pre-decrement allows three rounds (3 becomes 2, 1, 0, then -1 stops the
                    // loop), each after a 100 ms sleep, and the loop ends early once every copy
                    // has succeeded.
                    while (copyInfo.Any() && --maxRetries >= 0)
                    {
                        // Sleep a short while
                        System.Threading.Thread.Sleep(100);

                        // Retry
                        foreach (var info in copyInfo.ToList())
                        {
                            // The loop walks a copy of the list so that removing a successful
                            // entry does not break the enumeration.
                            bool copyRetryResult = GMProject.CopyResourceFiles(info.Resource, info.SrcProjectDir, info.DestProjectDir, info.OrigName);
                            Log.WriteLine(eLog.Default, $"Retry result:{copyRetryResult} for: {info.Resource.GetHostedFilePath()}");
                            if (copyRetryResult)
                            {
                                copyInfo.Remove(info);
                            }
                        }
                    }

                    // Copies that still fail after the retries are listed on the studio console as
                    // a warning; the import itself is still treated as successful.
                    if(copyInfo.Count>0)
                    {
                        StudioConsole.WriteLine("WARNING: Some resources failed to copy resource files:");
                        foreach(var info in copyInfo)
                        {
                            StudioConsole.WriteLine("\t"+info.Resource.GetHostedFilePath());
                        }
                    }
                }

                // Only packages whose metadata contains the TutorialProject key get this extra
                // copy of included files.
                if (m_packageProject.MetaData.ContainsKey("TutorialProject"))
                {
                    foreach (ResourceBase res in resources.Where((_i)=>_i.GetType()==typeof(GMIncludedFile)).ToList())
                    {
                        GMIncludedFile inclFile = res as GMIncludedFile;
                        // Don't use IDE.CopyFile() here as it leads to the new copy being nested into the existing one
                        if (inclFile.filePath.StartsWith("datafiles/Tutoria.Resources") || inclFile.filePath.StartsWith("datafiles/TutorialContent"))
                        {
                            string projectDir = MacroExpansion.Expand(DefaultMacros.ProjectDir);
                            // The source drops the "datafiles/" prefix but the destination keeps
                            // it; for example, filePath "datafiles/TutorialContent/img" with name
                            // "a.png" copies <package>/TutorialContent/img/a.png to
                            // <project>/datafiles/TutorialContent/img/a.png.
                            string srcPath = FileAPIPath.Combine(_packageProjectFilePath, inclFile.filePath.Replace("datafiles/",""), inclFile.name);
                            string destPath = FileAPIPath.Combine(projectDir, inclFile.filePath, inclFile.name);
                            // Both paths must resolve inside their own base folder; any file whose
                            // path leaves it, for example through "..", is logged and skipped.
                            if (!IsPathWithinDirectory(srcPath, _packageProjectFilePath) || !IsPathWithinDirectory(destPath, projectDir))
                            {
                                Log.WriteLine(eLog.Default, "PackageImporter: skipping included file outside of its folder: {0}", inclFile.name);
                                continue;
                            }
                            FileIO.CopyFile(srcPath, destPath);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                success = false;
                errorMessage = e.Message;
            }
            finally
            {
                // Only re-enable file watcher if it was initially enabled
                if (bFileWatcherEnabled)
                {
                    // This runs whenever the watcher was enabled at the start, even when the retry
                    // branch did not pause it.
                    ProjectInfo.PauseFileWatcher(false);
                }
            }

            _cb(success, errorMessage);
        }

        //////////////////////////////////////////////////////////////////////////////////////////////
        private static bool IsPathWithinDirectory(string _path, string _baseDir)
        {
            // An empty base falls back to the current directory, and both paths are made absolute,
            // so ".." segments are resolved before the comparison.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(_baseDir) ? Directory.GetCurrentDirectory() : _baseDir);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar))
            {
                // The trailing separator stops a sibling folder from matching; for example, base
                // "/a/proj" becomes "/a/proj/", so "/a/project2/x" does not match.
                baseFull += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(_path);
            // Linux file names are compared case-sensitively and other systems ignore case, in
            // line with their usual file systems.
            StringComparison comparison = OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return fullPath.StartsWith(baseFull, comparison);
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        static string GetErrorMessage(object _obj)
        {
            // ErrorResult values become localised text formatted with their arguments; a plain
            // string is returned as it is, and any other object yields null.
            ErrorResult errorResult = _obj as ErrorResult;
            if (errorResult != null)
            {
                string msg = Language.GetString(errorResult.Message);
                if (errorResult.MessageArgs != null && errorResult.MessageArgs.Length > 0)
                {
                    msg = string.Format(msg, errorResult.MessageArgs);
                }
                return msg;
            }

            return _obj as string;
        }
        ////////////////////////////////////////////////////////////////////////////////////////////
        void ExtractPackage(string _zipFile, string _destDir, JobResultCallback _result)
        {
            _zipFile = MacroExpansion.Expand(_zipFile);

            Log.WriteLine(eLog.Default, "Extracting package: {0} to: {1}", _zipFile, _destDir);

            // Anything that ZipUtil does not recognise as a zip file is treated as a 7z archive.
            ZipUtil.ArchiveType archiveType = ZipUtil.ArchiveType.Seven7;

            if (ZipUtil.IsZipFile(_zipFile))
            {
                archiveType = ZipUtil.ArchiveType.Zip;
            }

            string errorMessage = string.Empty;
            bool success = false;

            switch (archiveType)
            {
                case ZipUtil.ArchiveType.Seven7
                    : success = ZipUtil.Extract7zArchive(_zipFile, _destDir, ref errorMessage); break;

                case ZipUtil.ArchiveType.Zip
                    : success = ZipUtil.ExtractZipArchive(_zipFile, _destDir, ref errorMessage); break;

            }
            Log.WriteLine(eLog.Default, "Extract Complete:success={0}", success);

            ErrorResult errorResult = null;
            if (!success)
            {
                // A failed extraction wraps the extractor's message in an ErrorResult with a
                // localisable key, and that failure stops the queue.
                errorResult = new ErrorResult("Marketplace_Package_ExtractFailed", errorMessage);
            }

            _result(success, errorResult);
        }

        /////////////////////////////////////////////////////////////////////////////////////////////
        void VerifyPackage(string _packageExtractDir, JobResultCallback _result)
        {

            // Packages that did not come from the marketplace pass true for the ignore-files
            // argument of the manifest check.
            bool bIgnoreFiles = (m_asset != null && !m_asset.FromMarketplace);

            PackageManifest manifest = new PackageManifest();
            manifest.VerifyManifest("yymanifest.xml", _packageExtractDir, bIgnoreFiles,
                (bool _success, object _str) =>
                {
                    // A failure is reported as a plain message key, not an ErrorResult; progress
                    // updates are ignored.
                    string errorMessage = _success ? null : "Marketplace_Package_VerifyError";
                    _result(_success, errorMessage);
                },
                (float _progressPercent) =>
                {
                });
        }
        ////////////////////////////////////////////////////////////////////////////////////////////
        void ReadPackageFile(JobResultCallback _result)
        {
            // Read the asset package file.
            FileSystem.ReadText(FileAPIPath.Combine(m_tempExtractDir, "assetpackage.yy"),
                    (_res, _userData) => {
                        string errorString;
                        // A file that cannot be parsed fails the job; the parse error text is not
                        // passed on.
                        AssetPackage assetPackage = JsonHelper.Deserialize<AssetPackage>(_res as string, out errorString);
                        if (assetPackage != null) {
                           m_assetPackage = assetPackage;
                            // The display name is kept when it is set, and the package's own name
                            // is only a fallback.
                            if (String.IsNullOrEmpty(m_packageName) ) {
                                m_packageName = m_assetPackage.name;
                            }
                            _result(true, null);
                        } else {
                            Log.WriteLine(eLog.Default, "Failed to parse assetpackage.yy");
                            _result(false, null);
                        }
                    },
                    (_res, _message, _userData) => {
                        // A file that cannot be read, for example a missing assetpackage.yy, fails
                        // the job with no error data.
                        Log.WriteLine(eLog.Default, "Failed to find assetpackage.yy :{0}", _message);
                        _result(false, null);
                    },
                    FileOperation.Options.None
                ).wait();
        }
        //////////////////////////////////////////////////////////////////////////////////////////////
        void ImportAllMVCAssets(JobResultCallback _result)
        {
            // Each package resource becomes one batch entry with its path, type and view path,
            // read from m_assetPackage, which ReadPackageFile must already have filled.
            List<ResourceManager.ResourceImportInfo> resourceInfo = new List<ResourceManager.ResourceImportInfo>();
            foreach (ResourceItem item in m_assetPackage.resources)
            {
                ResourceManager.ResourceImportInfo assetInfo = new ResourceManager.ResourceImportInfo(item.resourcePath, item.resourceType, item.viewPath);
                resourceInfo.Add(assetInfo);
            }

            ResourceManager.ImportResourceBatch(m_tempExtractDir, resourceInfo,
                (float _progress) => 
                {
                },
                (int _importedCount) => 
                {
                    // The batch callback always reports success, whatever count it receives.
                    Log.WriteLine(eLog.Default, "Imported {0} resources successfully", _importedCount);
                    _result(true, null);
                });
        }

        //////////////////////////////////////////////////////////////////////////////////////////////
        void ImportComplete(bool _bSuccess, object _data)
        {
            // The MVC project is closed on every outcome, including failures that happen before
            // conversion.
            IDE.CloseMVCProject();

            if (m_packageProject != null)
            {
                // A package project that is still held, from LoadPackageProject or a non-opening
                // conversion, is closed and deleted here.
                ProjectInfo.CloseProject(m_packageProject);
                m_packageProject.Delete();
                m_packageProject = null;
            }

            // Call the given completion callback.
            if (_bSuccess)
            {
                // Only on success is the current project saved and the caller's callback invoked.
                CoreResourcesSupport.SaveProject(ProjectInfo.Current);
                Log.WriteLine(eLog.Default, $"Import Completed successfully '{m_packageName}'");
                m_completionCallback?.Invoke();
            }
            else if (m_jobQueue.FailedJob != "SelectResources")
            {
                JobQueue.ShowErrorDialog("Marketplace_Package_ImportError", _data);
            }

            DeleteTempDirectories();

            // We've finished.
            m_bImportInProgress = false;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////
        // GMX Resources
        //////////////////////////////////////////////////////////////////////////////////////////////

        GMXFile m_gmxFile;
        /// <summary>
        /// Full path of the first *.extension.gmx found in the extract folder.
        /// </summary>
        string m_extensionGmxFile;
        List<string> m_extensionResourceList;
        /// <summary>
        /// Set by the ImportExtensionGMX callback and read when the extension lists no resources.
        /// </summary>
        bool m_bAddCompatibilityScripts = false;

        private string GMXExtensionName
        {
            get
            {
                if (!string.IsNullOrEmpty(m_extensionGmxFile))
                {
                    // Both extensions are stripped from the file name, for example
                    // ".../MyExt.extension.gmx" gives "MyExt.extension" and then "MyExt"; it is
                    // empty when no file has been found.
                    return FileAPIPath.GetFileNameWithoutExtension(FileAPIPath.GetFileNameWithoutExtension(m_extensionGmxFile));
                }
                return string.Empty;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////
        private void ReadExtensionGMX(string _directory, JobResultCallback _jobResult)
        {
            FileSystem.GetFiles(_directory, "*.extension.gmx", SearchOption.TopDirectoryOnly,
            (_result, _userData) => {
                string[] gmeTemplates = (string[])_result;
                if (gmeTemplates.Length > 0)
                {
                    // Only the first matching file is used.
                    m_extensionGmxFile = gmeTemplates[0];
                    m_extensionResourceList = ParseExtensionGMXFile(m_extensionGmxFile);
                    if (m_extensionResourceList != null)
                    {
                        _jobResult(true, null);
                    }
                    else
                    {
                        // A file that cannot be read or parsed is reported with the same missing
                        // key as when no file exists.
                        _jobResult(false, "Extension_Import_GMEZ_Missing");
                    }
                }
                else
                {
                    _jobResult(false, "Extension_Import_GMEZ_Missing");
                }
            },
            (_result, _message, _userData) =>
            {
                // A failed listing is wrapped in an ErrorResult together with the file system
                // message.
                _jobResult(false, new ErrorResult("Extension_Import_Error", _message));
            }).wait();
        }
        ///////////////////////////////////////////////////////////////////////////////////////
        private List<string> ParseExtensionGMXFile(string _gmxFile)
        {
            string fileText = null;
            FileSystem.ReadText(_gmxFile, 
                (_result, _userData) =>
                {
                    fileText = _result as string;
                },
                null,
                FileOperation.Options.None).wait();

            if (string.IsNullOrEmpty(fileText))
            {
                // An unreadable or empty file returns null, and the caller treats that as a
                // missing extension.
                return null;
            }

            List<string> resourceList = null;

            try
            {
                XmlDocument xml = new XmlDocument();
                // A null resolver stops XmlDocument from fetching external resources, such as
                // DTDs, while parsing.
                xml.XmlResolver = null;
                xml.LoadXml(fileText);
                // Only direct children of the root <extension> element are examined.
                XmlNodeList nodes = xml.SelectNodes("/extension/*");

                // The list is created after LoadXml, so a parse error leaves the result null,
                // while an error during the loop returns whatever had been collected.
                resourceList = new List<string>();
                foreach (XmlNode resources in nodes)
                {
                    if (resources.Name == "IncludedResources")
                    {
                        // Add the names of the resources to the list..
                        foreach (XmlNode r in resources.ChildNodes)
                        {
                            if (r.Name == "Resource")
                            {
                                // Collects the text of each <Resource> child of
                                // <IncludedResources>; for example,
                                // <IncludedResources><Resource>spr_a</Resource></IncludedResources>
                                // yields ["spr_a"].
                                resourceList.Add(r.InnerText);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Default, "ParseExtensionGMXFile exception: " + e.ToString());
            }
            return resourceList;
        }
        ///////////////////////////////////////////////////////////////////////////////////////
        private void ImportExtensionGMX(JobResultCallback _jobResult)
        {
            string extensionName = GMXExtensionName;

            // Convert string to parameter name (https://stackoverflow.com/questions/12091874/does-net-have-an-invalid-significant-characters-for-variable-names-function)
            Regex rgx = new Regex("[\\W_]+");
            // Each run of non-word characters or underscores becomes one underscore, for example
            // "My-Ext  v2" becomes "My_Ext_v2".
            extensionName = rgx.Replace(extensionName, "_");
            // Can't start with a number
            if (extensionName[0] >= '0' && extensionName[0] <= '9')
            {
                // A leading digit gets an underscore prefix, for example "3DTools" becomes
                // "_3DTools".
                extensionName = "_" + extensionName;
            }

            // Load the extension.
            GMXFile.LoadExtensionGMX(m_gmxFile, m_extensionGmxFile, extensionName, 
            (bool _success, GMExtension_Controller _extension, bool _bAddCompat) => 
            {
                // The compatibility flag is stored before success is checked, so it is set even
                // when the load fails.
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
        ///////////////////////////////////////////////////////////////////////////////////////
        private void ImportExtensionGMXResources(string _sourceDirectory, JobResultCallback _jobResult)
        {
            // An empty or null resource list skips the resource load and finishes the job at once.
            if (m_extensionResourceList != null && m_extensionResourceList.Count > 0)
            {
                EventHandler<GMXFile.LoadProgressArgs> ProgressHandler = (object _sender, GMXFile.LoadProgressArgs _args) =>
                {
                    // The computed fraction is not passed on; only the loaded and total counts are
                    // logged.
                    float progress = (float)_args.FilesLoaded / (float)_args.FilesTotal;
                    Log.WriteLine(eLog.PluginDev, "Importing GMX: {0}/{1}", _args.FilesLoaded, _args.FilesTotal);
                };

                EventHandler<GMXFile.LoadCompleteArgs> CompleteHandler = (object _sender, GMXFile.LoadCompleteArgs _args) =>
                {
                    Log.WriteLine(eLog.Default, "GMX Import Succeeded:{0} loaded:{1} failed:{2}", _args.Success, _args.FilesLoaded, _args.FilesFailed);
                    // The job reports success even when some files failed to load; the counts
                    // appear only in the log.
                    _jobResult(true, null);
                };

                m_gmxFile.OnLoadProgress += ProgressHandler;
                m_gmxFile.OnLoadComplete += CompleteHandler;

                // Resources are read from <source>/<ExtensionName>/Assets, for example
                // extract/MyExt/Assets.
                string gmxExtensionPath = FileAPIPath.Combine(FileAPIPath.Combine(_sourceDirectory, GMXExtensionName), "Assets");
                m_gmxFile.ImportExtensionResources(m_extensionResourceList, gmxExtensionPath);
            }
            else
            {
                if (m_bAddCompatibilityScripts)
                {
                    // Compatibility scripts are added only on this no-resources route, when the
                    // extension load asked for them.
                    GMXFile.AddCompatibilityScripts(DefaultMacros.CompatibilityLibPath);
                }
                _jobResult(true, null);
            }
        }
    }
}
