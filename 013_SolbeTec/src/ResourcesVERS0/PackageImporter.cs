/*
 * Imports a packaged archive into the current project, or opens it as a new project, by queuing
 * steps on a job queue that runs them in order and ends in ImportComplete. ImportPackage creates
 * per-import temp folders (extract, mvc, converted), queues extraction, then either queues the
 * type's jobs at once or queues IdentifyPackageType, which inspects the extracted files and
 * appends them while the queue runs. A package holding a .yyp is loaded or opened directly, while
 * assetpackage.yy and .extension.gmx packages are first imported into an empty intermediate
 * project under mvc, converted, and then opened or merged. Jobs pass results through instance
 * fields set by earlier jobs and read by later ones, so they only work in the queued order, and
 * one instance runs one import at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using Core.CoreOS.FileAPI;
using System.Xml;
using System.Text.RegularExpressions;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Holds the state of one import across its queued jobs; the in-progress flag makes a second
    /// ImportPackage call return early until ImportComplete clears it.
    /// </summary>
    class PackageImporter
    {
        /// <summary>
        /// Package description passed to ImportPackage; IdentifyPackageType writes the detected
        /// PackageType back into it.
        /// </summary>
        PackageInfo m_asset;
        /// <summary>
        /// Name used in the success log; ReadPackageFile fills it from assetpackage.yy when the
        /// display name was empty.
        /// </summary>
        string m_packageName;
        /// <summary>
        /// Parsed assetpackage.yy; ImportAllMVCAssets reads its resources, so ReadPackageFile must
        /// run before it.
        /// </summary>
        AssetPackage m_assetPackage;

        string m_progressType;

        /// <summary>
        /// Created fresh for each import; jobs may append further jobs to it while it runs, and
        /// ImportComplete reads its FailedJob name.
        /// </summary>
        SolbeTec.Plugins.MiscPlugins.MarketplacePackage.JobQueue m_jobQueue = null;

        /// <summary>
        /// Root temp folder, made unique per import by a GUID prefix; the extract, mvc and
        /// converted subfolders below sit inside it.
        /// </summary>
        string   m_tempRootDir;
        string   m_tempExtractDir;
        string   m_tempMVCDir;
        string   m_tempConvertedDir;

        /// <summary>
        /// Intermediate empty project that YYMP and GMEZ imports fill before conversion.
        /// </summary>
        string   m_tmpMVCProjPath = null;
        /// <summary>
        /// Project loaded from the package or produced by conversion; ImportSelectedAssets reads
        /// resources from it, and ImportComplete closes and deletes it if still set.
        /// </summary>
        GMProject m_packageProject;

        /// <summary>
        /// Invoked only when the whole queue succeeds.
        /// </summary>
        System.Action m_completionCallback;

        bool m_bImportInProgress = false;

        private const string kResourceSelectorImportLayout = "ResourceSelectorImport";

        /// <summary>
        /// When true, every asset in the package project is merged; otherwise SelectedResources is
        /// used.
        /// </summary>
        bool m_bImportAllAssets = false;
        /// <summary>
        /// When not blank, ImportSelectedAssets opens the package as a new project at this path
        /// instead of merging resources.
        /// </summary>
        public string NewProjectPath = "";
        /// <summary>
        /// Destination passed to ImportPackage; non-null makes YYMPS open as a new project and
        /// makes YYMP/GMEZ conversion write there and open the result.
        /// </summary>
        string m_destProjectFilepath = null;
        bool m_bSendProjectOpenAnalytic = false;

        /// <summary>
        /// Caller's selection, used by ImportSelectedAssets when m_bImportAllAssets is false.
        /// </summary>
        public List<ResourceBase> SelectedResources = null;

        /// <summary>
        /// Full path of the first *.extension.gmx found; GMXExtensionName is derived from it.
        /// </summary>
        string m_extensionGmxFile;
        /// <summary>
        /// Resource entries listed under IncludedResources; null means the file could not be read
        /// or parsed.
        /// </summary>
        List<string> m_extensionResourceList;
        /// <summary>
        /// Loader created in ImportGMEZ and shared by LoadExtensionGMX and
        /// ImportExtensionResources.
        /// </summary>
        GMX.GMXFile m_gmxFile;
        /// <summary>
        /// Set by the LoadExtensionGMX callback and read later by ImportExtensionGMXResources.
        /// </summary>
        bool m_bAddCompatibilityScripts;

        public PackageImporter()
        {
        }

        /// <summary>
        /// Builds a fresh folder tree: the root is the package name, an underscore and the first 8
        /// characters of a new GUID, e.g. Foo_1a2b3c4d, so repeated imports of one package do not
        /// share folders. Every call is waited on so the folders exist before any job runs.
        /// </summary>
        private void CreateTempDirectories(string _packageName)
        {
            m_tempRootDir = FileAPIPath.Combine(DefaultMacros.TempConversionPath, _packageName) + "_" + (System.Guid.NewGuid().ToString().Substring(0, 8));
            // Expanded after combining because the temp base path is a macro.
            m_tempRootDir = MacroExpansion.Expand(m_tempRootDir);
            // Removes any leftover folder of the same name so the tree starts empty.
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
        /// Removes the whole temp tree only when running as a one-shot tool with the cleanup global
        /// argument equal to true in any letter case; otherwise the folders are kept. This delete
        /// is not waited on.
        /// </summary>
        private void DeleteTempDirectories()
        {
            if (!string.IsNullOrWhiteSpace(m_tempRootDir) && GMTool.GMTool.IsOneShot &&
                GMTool.GMTool.GlobalArguments[global::ProjectTool.Commands.GlobalArgs.CLEANUP].Value.ToUpper() == "TRUE")
            {
                FileSystem.DeleteDirectory(m_tempRootDir);
            }
        }

        /// <summary>
        /// Entry point. Stores the options, creates temp folders named after PackageName, queues
        /// extraction followed by either type detection or the type's import jobs, and starts the
        /// queue with ImportComplete as its final callback. A null _newProjectFilepath means merge
        /// into the current project; a path means open the result as a new project there.
        /// </summary>
        internal void ImportPackage(PackageInfo _asset, bool _bImportAllAssets, System.Action _onComplete = null, string _newProjectFilepath = null, bool _sendProjectOpenAnalytic = true)
        {
            if (m_bImportInProgress)
            {
                // Returns without calling _onComplete.
                return;
            }

            m_bSendProjectOpenAnalytic = _sendProjectOpenAnalytic;
            m_bImportAllAssets = _bImportAllAssets;
            m_destProjectFilepath = _newProjectFilepath;

            // Set before any job is queued and cleared only in ImportComplete.
            m_bImportInProgress = true;
            m_asset = _asset;
            m_packageName = _asset.DisplayName;
            m_completionCallback = _onComplete;

            CreateTempDirectories(_asset.PackageName);

            m_jobQueue      = new JobQueue();

            // LocalFilename may hold macros; ExtractPackage expands them.
            m_jobQueue.AddJob("ExtractPackage", (JobResultCallback _result) => { ExtractPackage(_asset.LocalFilename, m_tempExtractDir, _result); });
            // With an unknown type the remaining jobs cannot be chosen until files are extracted,
            // so only detection is queued here and it appends the rest later.
            if(_asset.PackageType == PackageInfo.ePackageType.Unknown)
            {
                m_jobQueue.AddJob("IdentifyPackageType", (JobResultCallback _cb) => { IdentifyPackageType(_cb); });
            }
            else
                AddImportJobs(m_asset, m_destProjectFilepath);

            // ImportComplete receives the overall success flag and the failing job's data.
            m_jobQueue.Run(ImportComplete, null);
        }

        /// <summary>
        /// Appends verification followed by the type-specific jobs; called before the queue runs or
        /// from IdentifyPackageType while it runs. An unknown type only logs, leaving verification
        /// as the last job.
        /// </summary>
        private void AddImportJobs(PackageInfo _asset, string _newProjectFilepath)
        {
            m_jobQueue.AddJob("VerifyPackage", (JobResultCallback _cb) => { VerifyPackage(m_tempExtractDir, _cb); });

            if (_asset.PackageType == PackageInfo.ePackageType.YYMPS)
            {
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
        /// Chooses the type from top-level file names in the extract folder in priority order: any
        /// .yyp beats assetpackage.yy, which beats .extension.gmx, all compared case-insensitively.
        /// For example, an archive holding both Game.yyp and assetpackage.yy is treated as YYMPS.
        /// </summary>
        private void IdentifyPackageType(JobResultCallback _jobResult)
        {
            // Appends the follow-up jobs before reporting this job's success.
            System.Action<PackageInfo.ePackageType> setPackageType = (PackageInfo.ePackageType _ptype) =>
            {
                m_asset.PackageType = _ptype;
                AddImportJobs(m_asset, m_destProjectFilepath);
                _jobResult(true);
            };

            FileSystem.GetFiles(m_tempExtractDir, "*.*", System.IO.SearchOption.TopDirectoryOnly, (object _result, object _userData) =>
            {
                // Reduces full paths to bare names so the checks compare names only.
                List<string> fileNames = (_result as string[]).Select((_f) => { return FileAPIPath.GetFileName(_f); }).ToList();

                // check for .yyp file
                if (null != fileNames.Find(_fname => _fname.EndsWith(".yyp", StringComparison.OrdinalIgnoreCase)))
                {
                    setPackageType(PackageInfo.ePackageType.YYMPS);
                    return;
                }

                // check for assetpackage.yy
                if (null != fileNames.Find(_fname => _fname.Equals("assetpackage.yy", StringComparison.OrdinalIgnoreCase)))
                {
                    setPackageType(PackageInfo.ePackageType.YYMP);
                    return;
                }

                // check for .extension.gmx file
                if (null != fileNames.Find(_fname => _fname.EndsWith(".extension.gmx", StringComparison.OrdinalIgnoreCase)))
                {
                    setPackageType(PackageInfo.ePackageType.GMEZ);
                    return;
                }

                // None of the three markers was found.
                _jobResult(false, new ErrorResult("Marketplace_Package_UnknownPackageType"));

            }, (FileError _result, string _message, object _userData) =>
            {
                // A failed listing fails the job with the generic key plus the listing's message.
                _jobResult(false, new ErrorResult("Marketplace_Package_GenericError", _message ));
            }).wait();

        }

        /// <summary>
        /// For a package that already is a project: with a destination path, it is opened as a new
        /// project there; otherwise it is loaded and its resources merged into the current project.
        /// </summary>
        private void ImportYYMPS( PackageInfo _asset, string _newProjectFilepath)
        {
            if (null != _newProjectFilepath)
            {
                m_jobQueue.AddJob("OpenPackageProject", (JobResultCallback _cb) => {
                    // The .yyp is searched when the job runs, after extraction has filled the
                    // folder.
                    OpenPackageProject(FindProjectFile(m_tempExtractDir), _newProjectFilepath, _cb);
                });
            }
            else
            {

                // LoadProject must precede ImportSelected, which reads m_packageProject.
                m_jobQueue.AddJob("LoadProject", (JobResultCallback _cb) => { LoadPackageProject(m_tempExtractDir, _cb); });
                m_jobQueue.AddJob("ImportSelected", (JobResultCallback _cb) => { ImportSelectedAssets(m_tempExtractDir, _cb); });
            }
        }

        /// <summary>
        /// Creates an empty intermediate project, reads assetpackage.yy, imports all listed assets
        /// into it and converts it. With a destination path the conversion is written there and
        /// opened; otherwise it goes to converted/converted.yyp and the chosen resources are merged
        /// into the current project.
        /// </summary>
        private void ImportYYMP( PackageInfo _asset, string _newProjectFilepath)
        {
            m_tmpMVCProjPath = FileAPIPath.Combine(m_tempMVCDir, "mvc.yyp");
            // Created right away while jobs are being queued, not as a job.
            MVC.ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);
            bool bConvertMVC = (null != _newProjectFilepath);

            // Must precede ImportAllAssets, which reads m_assetPackage.
            m_jobQueue.AddJob("ReadPackageFile", ReadPackageFile);

            m_jobQueue.AddJob("ImportAllAssets", ImportAllMVCAssets);

            if (bConvertMVC)
            {
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => { ConvertMVCProject(_newProjectFilepath, true, _cb); });
            }
            else
            {
                string outputProjectPath = System.IO.Path.Combine(m_tempConvertedDir, "converted.yyp");

                // Conversion sets m_packageProject, which the following ImportSelected job reads.
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => { ConvertMVCProject(outputProjectPath, false, _cb); });
                m_jobQueue.AddJob("ImportSelected", (JobResultCallback _cb) => { ImportSelectedAssets(outputProjectPath, _cb); });
            }
        }

        /// <summary>
        /// Same shape as ImportYYMP for an extension package: find and parse the .extension.gmx,
        /// load the extension into the intermediate project, import the resources it lists, then
        /// convert and either open or merge.
        /// </summary>
        private void ImportGMEZ( PackageInfo _asset, string _newProjectFilepath)
        {
            // Fresh loader per import; its events are subscribed in ImportExtensionGMXResources.
            m_gmxFile = new GMX.GMXFile();

            m_tmpMVCProjPath = FileAPIPath.Combine(m_tempMVCDir, "mvc.yyp");
            MVC.ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);
            bool bConvertMVC = (null != _newProjectFilepath);

            m_jobQueue.AddJob("ReadExtensionGMX", (JobResultCallback _cb) => { ReadExtensionGMX(m_tempExtractDir, _cb); });

            m_jobQueue.AddJob("ImportExtensionGMX", ImportExtensionGMX);

            m_jobQueue.AddJob("ImportGMXResources", (JobResultCallback _cb) => { ImportExtensionGMXResources(m_tempExtractDir, _cb); });

            if (bConvertMVC)
            {
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => { ConvertMVCProject(_newProjectFilepath, true, _cb); });
            }
            else
            {
                string outputProjectPath = System.IO.Path.Combine(m_tempConvertedDir, "converted.yyp");

                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => { ConvertMVCProject(outputProjectPath, false, _cb); });
                m_jobQueue.AddJob("ImportSelected", (JobResultCallback _cb) => { ImportSelectedAssets(outputProjectPath, _cb); });
            }
        }

        /// <summary>
        /// Converts the open intermediate project into _outputProjectPath and closes the
        /// intermediate project whatever the outcome. On success the result goes to
        /// m_packageProject; when bOpenConvertedProject is set, the project is loaded from its path
        /// as the working project, then the object is deleted and the field cleared so
        /// ImportComplete does not close it again.
        /// </summary>
        void ConvertMVCProject(string _outputProjectPath, bool bOpenConvertedProject, JobResultCallback _cb)
        {
            ProjectConversion.Begin(_outputProjectPath, false, true, (GMProject _project, bool _success) =>
            {
                IDE.CloseMVCProject();
                if (false == _success)
                {
                    _cb(false);
                }
                else
                {
                    m_packageProject = _project;
                    if (bOpenConvertedProject)
                    {
                        CoreResourcesSupport.LoadProjectVERS0(ProjectInfo.GetProjectPath(m_packageProject));
                        m_packageProject.Delete();
                        m_packageProject = null;
                    }
                    _cb(true);
                }
            });
        }
        
        /// <summary>
        /// Returns the first top-level .yyp entry in _directory, or null when there is none; the
        /// listing is waited on so the local is set before returning. With several .yyp files, the
        /// listing order decides.
        /// </summary>
        static private string FindProjectFile(string _directory)
        {
            string projectFile = null;
            FileSystem.GetDirectoryEntries(_directory, "*.yyp", System.IO.SearchOption.TopDirectoryOnly, (object _result, object _userData) =>
            {
                string[] entries = _result as string[];
                if (entries.Length > 0)
                {
                    projectFile = entries[0];
                }
            }, null).wait();

            return projectFile;
        }

        /// <summary>
        /// Asks ProjectManager to create and open a new project from the package at the
        /// destination; the job succeeds when a project object comes back.
        /// </summary>
        void OpenPackageProject(string _packageProjectFilePath, string _destProjectFilePath, JobResultCallback _cb)
        {
            ProjectManager.OpenNewProjectFromPackage(_packageProjectFilePath, _destProjectFilePath, (GMProject _project) => 
            {
                bool bSuccess = (null != _project);
                _cb(bSuccess);
            }, m_bSendProjectOpenAnalytic);
        }

        /// <summary>
        /// Loads the .yyp found in the extract folder into m_packageProject, with ImportLoad raised
        /// only for the duration of the load call.
        /// </summary>
        void LoadPackageProject(string _packageProjectDir, JobResultCallback _cb)
        {
            string projectFile = FindProjectFile(_packageProjectDir);
            if (projectFile == null)
            {
                Console.WriteLine("FAIL - no .yyp file");
                _cb(false);
                return;
            }

            ProjectInfo.ImportLoad = true;
            m_packageProject = CoreResourcesSupport.LoadProjectVERS0(projectFile);
            ProjectInfo.ImportLoad = false;
            _cb(null != m_packageProject);
        }

        /// <summary>
        /// When NewProjectPath is set, the package is opened as a new project there and nothing is
        /// merged. Otherwise resources from m_packageProject are copied into the current project,
        /// failed file copies are retried, tutorial data files are copied, and the job reports
        /// success or the exception's message.
        /// </summary>
        void ImportSelectedAssets(string _packageProjectFilePath, JobResultCallback _cb)
        {
            if (!string.IsNullOrWhiteSpace(NewProjectPath))
            {
                // A path that is not an existing file is treated as a folder and searched for a
                // .yyp.
                if (FileSystem.FileExists(_packageProjectFilePath).wait() != FileError.OK)
                {
                    string projectFile = FindProjectFile(_packageProjectFilePath);
                    if (projectFile == null)
                    {
                        Console.WriteLine("FAIL - no .yyp file");
                        _cb(false);
                        return;
                    }
                    _packageProjectFilePath = projectFile;
                }


                OpenPackageProject(_packageProjectFilePath, NewProjectPath, _cb);
                return;
            }

            List<ResourceBase> resources;

            if (m_bImportAllAssets)
            {
                // Drops audio groups, texture groups, folders and the project node itself, keeping
                // only the assets to copy.
                resources = m_packageProject.GetProjectResources((IEnumerable<ResourceBase> _in) =>
                {
                    return _in.Where((ResourceBase _resId) => 
                    { ResourceBase r = _resId;
                        return !(r is GMAudioGroup) && !(r is GMTextureGroup) && !(r is GMFolder) && r != m_packageProject;
                    });
                }, false).ToList();
            }
            else
            {
                resources = SelectedResources;
            }

            bool bSuccess = true;
            string message = null;

            // The watcher is paused for the retries and resumed in finally only if it was enabled
            // at this point; with no current project or watcher this is false.
            bool bPauseWatcher = ProjectInfo.Current?.Watcher?.Enabled ?? false;

            try
            {
                List<GMProject.CopyInfo> failedResourceCopyList = new List<GMProject.CopyInfo>();
                List<ResourceBase> emitterList = null;
                // File copies that fail are collected in the list instead of failing the call; the
                // returned list is searched below for included files.
                emitterList = ProjectInfo.Current.ImportResources(resources, m_packageProject, null, failedResourceCopyList, true);

                if (failedResourceCopyList.Any())
                {
                    if (bPauseWatcher)
                        ProjectInfo.PauseFileWatcher(true);

                    Log.WriteLine(eLog.Default, "PackageImporter: retrying failed resource file copies...");

                    // Gives up to three more passes 100 ms apart: the pre-decrement makes the
                    // condition true for counts 2, 1 and 0 and stops at -1. Each pass loops over a
                    // snapshot so successful copies can be removed from the live list.
                    int retryCount = 3;
                    while (failedResourceCopyList.Any() && --retryCount >= 0)
                    {
                        System.Threading.Thread.Sleep(100);
                        foreach (var copyInfo in failedResourceCopyList.ToList())
                        {
                            bool copyResult = GMProject.CopyResourceFiles(copyInfo.Resource, copyInfo.SrcProjectDir, copyInfo.DestProjectDir, copyInfo.OrigName);

                            Log.WriteLine(eLog.Default, "Retry result:{0} for: {1}", copyResult, copyInfo.Resource.GetHostedFilePath());

                            if (copyResult == true)
                                failedResourceCopyList.Remove(copyInfo);
                        }
                    }
                    // Files still failing are reported as a warning only; the job does not fail.
                    if (failedResourceCopyList.Count > 0)
                    {
                        StudioConsole.WriteLine("WARNING: Some resources failed to copy resource files:");
                        foreach (var copyInfo in failedResourceCopyList)
                        {
                            StudioConsole.WriteLine("\t" + copyInfo.Resource.GetHostedFilePath());
                        }
                    }
                }

                // For packages marked TutorialProject, included files under the two tutorial
                // prefixes are copied: the source drops datafiles/ and the destination keeps it.
                // For example, filePath datafiles/TutorialContent/img and name a.png copy
                // package/TutorialContent/img/a.png to
                // projectDir/datafiles/TutorialContent/img/a.png.
                if (m_packageProject.MetaData.ContainsKey("TutorialProject"))
                {
                    foreach (var i in emitterList.Where<ResourceBase>(_i => { return _i.GetType() == typeof(GMIncludedFile); }).ToList())
                    {
                        GMIncludedFile incfile = i as GMIncludedFile;
                        if ( incfile.filePath.StartsWith("datafiles/Tutoria.Resources")  || incfile.filePath.StartsWith("datafiles/TutorialContent"))
                        {
                            string projectDir = SolbeTec.Core.Utils.MacroExpansion.Expand(DefaultMacros.ProjectDir);
                            string srcPath = FileAPIPath.Combine(_packageProjectFilePath, incfile.filePath.Replace("datafiles/", ""), incfile.name);
                            string destPath = FileAPIPath.Combine(projectDir, incfile.filePath, incfile.name);
                            // A path resolving outside its base, e.g. through .. segments in
                            // filePath or name, skips that file with a log entry.
                            if (!IsPathInsideDirectory(_packageProjectFilePath, srcPath) || !IsPathInsideDirectory(projectDir, destPath))
                            {
                                Log.WriteLine(eLog.Default, "PackageImporter: skipping included file outside of project directory: {0}", incfile.filePath);
                                continue;
                            }
                            FileIO.CopyFile(srcPath, destPath);
                        }
                    }
                }
            }
            catch (Exception _e)
            {
                // Any exception fails the job with its message; the finally still resumes the
                // watcher.
                bSuccess = false;
                message = _e.Message;
            }
            finally
            {
                // Runs whenever the watcher was enabled at the start, even if no retry pass paused
                // it.
                if (bPauseWatcher)
                    ProjectInfo.PauseFileWatcher(false);
            }

            _cb(bSuccess, message);
        }

        /// <summary>
        /// Makes both paths absolute and checks a case-insensitive prefix match against the base
        /// plus one trailing separator, so C:\proj\a is inside C:\proj but C:\project2\a is not. An
        /// empty base stands for the current directory.
        /// </summary>
        private static bool IsPathInsideDirectory(string _baseDir, string _path)
        {
            string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(_baseDir) ? "." : _baseDir);
            baseFull = baseFull.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(_path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Turns job result data into text: an ErrorResult's Message is looked up as a localisation
        /// key and formatted with its arguments when any exist; any other object yields itself if
        /// it is a string, else null.
        /// </summary>
        static string GetErrorMessage(object _obj)
        {
            ErrorResult ret;
            if (null != (ret = (_obj as ErrorResult)))
            {
                string message = Language.GetString(ret.Message);
                if(null != ret.MessageArgs && ret.MessageArgs.Length > 0)
                {
                    message = string.Format(message, ret.MessageArgs);
                }

                return message;
            }

            return (_obj as string);
        }

        /// <summary>
        /// Expands macros in the archive path and extracts into _destDir, using the zip extractor
        /// when ZipUtil recognises a zip file and the 7z extractor otherwise. A failure reports an
        /// ErrorResult carrying the extractor's error text; success reports null data.
        /// </summary>
        void ExtractPackage(string _zipFile, string _destDir, JobResultCallback _result)
        {
            _zipFile = MacroExpansion.Expand(_zipFile);

            Log.WriteLine(eLog.Default, "Extracting package: {0} to: {1}", _zipFile, _destDir);

            ZipUtil.ArchiveType archiveType = ZipUtil.ArchiveType.Seven7;
            if (ZipUtil.IsZipFile(_zipFile))
            {
                archiveType = ZipUtil.ArchiveType.Zip;
            }

            string errorMessage = string.Empty;
            bool bExtractSuccess = false;
            if (archiveType == ZipUtil.ArchiveType.Seven7)
            {
                bExtractSuccess = ZipUtil.Extract7zArchive(_zipFile, _destDir, ref errorMessage);
            }
            else if (archiveType == ZipUtil.ArchiveType.Zip)
            {
                bExtractSuccess = ZipUtil.ExtractZipArchive(_zipFile, _destDir, ref errorMessage);
            }

            Log.WriteLine(eLog.Default, "Extract Complete:success={0}", bExtractSuccess);

            ErrorResult errorResult = null;
            if (!bExtractSuccess)
            {
                errorResult = new ErrorResult("Marketplace_Package_ExtractFailed", errorMessage);
            }

            _result(bExtractSuccess, errorResult);
        }

        /// <summary>
        /// Checks yymanifest.xml in the extract folder. The signature check is skipped only for a
        /// known asset whose FromMarketplace is false. Failure reports a plain string key rather
        /// than an ErrorResult, and progress is ignored.
        /// </summary>
        void VerifyPackage(string _packageExtractDir, JobResultCallback _result)
        {
            bool skipSigCheck = m_asset != null && m_asset.FromMarketplace == false;
            PackageManifest manifest = new PackageManifest();
            manifest.VerifyManifest("yymanifest.xml", _packageExtractDir, skipSigCheck,
                (bool _success, object _str) =>
                {
                    string key = _success ? null : "Marketplace_Package_VerifyError";
                    _result(_success, key);

                }, (float _progressPercent) =>
                {
                });
        }

        /// <summary>
        /// Parses assetpackage.yy from the extract root as JSON into m_assetPackage; a null parse
        /// result or a read error fails the job with only a log entry and no error data.
        /// </summary>
        void ReadPackageFile(JobResultCallback _result)
        {
            string path = SolbeTec.Core.Utils.FileAPIPath.Combine(m_tempExtractDir, "assetpackage.yy");
            FileSystem.ReadText(path, (object _res, object _userData) =>
            {
                string errorMessage;
                AssetPackage package = (AssetPackage)SolbeTec.Core.Utils.FileAPI.JsonHelper.DeserializeType(_res as string, typeof(AssetPackage), out errorMessage);
                if (package != null)
                {
                    m_assetPackage = package;
                    // Use package name as fallback if we don't supply it externally
                    if (string.IsNullOrEmpty(m_packageName))
                    {
                        m_packageName = m_assetPackage.name;
                    }

                    _result(true);
                }
                else
                {
                    Log.WriteLine(eLog.Default, "Failed to parse assetpackage.yy");
                    _result(false);
                }
            }, (FileError _res, string _message, object _userData) =>
            {
                Log.WriteLine(eLog.Default, "Failed to find assetpackage.yy :{0}", _message);
                _result(false);
            }).wait();
        }

        /// <summary>
        /// Builds one import entry per resource listed in assetpackage.yy, from its path, type and
        /// view path, and imports the batch from the extract folder into the intermediate project.
        /// The job reports success once the batch completes, whatever the imported count.
        /// </summary>
        void ImportAllMVCAssets(JobResultCallback _result)
        {
            List<SolbeTec.MVC.ResourceManager.ResourceImportInfo> importList = new List<SolbeTec.MVC.ResourceManager.ResourceImportInfo>();
            foreach (var resource in m_assetPackage.resources)
            {
                var assetInfo = new SolbeTec.MVC.ResourceManager.ResourceImportInfo(resource.resourcePath, resource.resourceType, resource.viewPath);
                importList.Add(assetInfo);
            }

            SolbeTec.MVC.ResourceManager.ImportResourceBatch(m_tempExtractDir, importList,
                (float _progress) =>
                {
                }, (int _importedCount) =>
                {
                    Log.WriteLine(eLog.Default, "Imported {0} resources successfully", _importedCount);
                    _result(true);
                });
        }

        /// <summary>
        /// Final queue callback: closes the intermediate project and any package project still
        /// held; on success it saves the current project and calls the completion callback. On
        /// failure an error dialog is shown unless the failed job is named SelectResources. Temp
        /// cleanup and clearing the in-progress flag run on both paths, so the importer can be
        /// reused.
        /// </summary>
        void ImportComplete(bool _bSuccess, object _data)
        {
            IDE.CloseMVCProject();
            if (null != m_packageProject)
            {
                ProjectInfo.CloseProject(m_packageProject);
                m_packageProject.Delete();
                m_packageProject = null;
            }

            if (_bSuccess)
            {
                CoreResourcesSupport.SaveProject(ProjectInfo.Current);
                Log.WriteLine(eLog.Default, "Import Completed successfully '{0}'", m_packageName);

                if (null != m_completionCallback)
                {
                    m_completionCallback();
                }

            }
            else
            {
                if (m_jobQueue.FailedJob != "SelectResources")
                {
                    JobQueue.ShowErrorDialog("Marketplace_Package_ImportError", _data);
                }
            }

            DeleteTempDirectories();
            m_bImportInProgress = false;
        }

        /// <summary>
        /// Strips two extensions from the found file, so Foo.extension.gmx gives Foo; empty when no
        /// file has been found.
        /// </summary>
        string GMXExtensionName
        {
            get
            {
                string ret = string.Empty;
                if (!string.IsNullOrEmpty(m_extensionGmxFile))
                {
                    ret = FileAPIPath.GetFileNameWithoutExtension(FileAPIPath.GetFileNameWithoutExtension(m_extensionGmxFile));
                }
                return ret;
            }
        }

        /// <summary>
        /// Takes the first top-level *.extension.gmx and parses its resource list; a missing file
        /// or failed parse fails the job with a string key, a listing error with an ErrorResult.
        /// </summary>
        void ReadExtensionGMX(string _directory, JobResultCallback _jobResult)
        {
            FileSystem.GetFiles(_directory, "*.extension.gmx", System.IO.SearchOption.TopDirectoryOnly, (object _result, object _userData) =>
            {
                string[] entries = (string[])_result;
                if (entries.Length > 0)
                {
                    m_extensionGmxFile = entries[0];
                    m_extensionResourceList = ParseExtensionGMXFile(m_extensionGmxFile);
                    if (m_extensionResourceList != null)
                    {
                        _jobResult(true);
                    }
                    else
                    {
                        _jobResult(false, "Extension_Import_GMEZ_Missing");
                    }
                    return;
                }

                _jobResult(false, "Extension_Import_GMEZ_Missing" );

            }, (FileError _result, string _message, object _userData) =>
            {
                _jobResult(false, new ErrorResult("Extension_Import_Error", _message));
            }).wait();
        }

        /// <summary>
        /// Collects the inner text of each Resource element under IncludedResources below the root
        /// extension element. Returns null when the text is empty or LoadXml throws; a document
        /// listing nothing gives an empty list, which makes ImportExtensionGMXResources skip
        /// resource import.
        /// </summary>
        List<string> ParseExtensionGMXFile(string _gmxFile)
        {
            string fileText = null;
            FileSystem.ReadText(_gmxFile, (object _result, object _userData) =>
            {
                fileText = _result as string;
            }, null).wait();

            if (string.IsNullOrEmpty(fileText))
                return null;

            List<string> result = null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null; // This should block external resolution of any XML
                doc.LoadXml(fileText);

                result = new List<string>();

                foreach (XmlNode node in doc.SelectNodes("/extension/*"))
                {
                    if (node.Name == "IncludedResources")
                    {
                        foreach (XmlNode resNode in node.ChildNodes)
                        {
                            if (resNode.Name == "Resource")
                            {
                                result.Add(resNode.InnerText);
                            }
                        }
                    }
                }
            }
            catch (System.Exception _e)
            {
                Log.WriteLine(eLog.Default, "ParseExtensionGMXFile exception: " + _e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Sanitises the extension name into an identifier and loads the extension into m_gmxFile
        /// under it. For example, 3D Tools-v2 becomes 3D_Tools_v2 through the regex, then
        /// _3D_Tools_v2 because it starts with a digit.
        /// </summary>
        void ImportExtensionGMX(JobResultCallback _jobResult)
        {
            string sanitizedGmxName = GMXExtensionName;

            // Replace each run of non alphanumeric characters (underscores included) with a single underscore
            Regex rgx = new Regex("[\\W_]+");
            sanitizedGmxName = rgx.Replace(sanitizedGmxName, "_");

            // If we start with a number, prepend an underscore. This is so identifiers are easily parsed by the compiler.
            if (sanitizedGmxName[0] >= '0' && sanitizedGmxName[0] <= '9')
            {
                sanitizedGmxName = "_" + sanitizedGmxName;
            }

            GMX.GMXFile.LoadExtensionGMX(m_gmxFile, m_extensionGmxFile, sanitizedGmxName, (bool _success, MVCFormat.GMExtension_Controller _extension, bool _bAddCompat) =>
            {
                // Stored whatever the success result, for use by ImportExtensionGMXResources.
                m_bAddCompatibilityScripts = _bAddCompat;
                if (_success == true && _extension != null)
                {
                    _jobResult(true);
                }
                else
                {
                    _jobResult(false, "Extension_Import_GMEZ_InvalidData");
                }
            });
        }

        /// <summary>
        /// When the extension lists resources, handlers are attached to m_gmxFile and the import
        /// starts from source/name/Assets, e.g. extract/Foo/Assets; the completion handler ends the
        /// job with success even if files failed. With no listed resources, compatibility scripts
        /// are added when requested and the job succeeds at once.
        /// </summary>
        void ImportExtensionGMXResources(string _sourceDirectory, JobResultCallback _jobResult)
        {
            if (m_extensionResourceList != null && m_extensionResourceList.Count > 0)
            {
                EventHandler<GMX.GMXFile.LoadProgressArgs> progressFunc = (object _sender, GMX.GMXFile.LoadProgressArgs _args) =>
                {
                    float normalizedProgress = (float)_args.FilesLoaded / _args.FilesTotal;
                    Log.WriteLine(eLog.PluginDev, "Importing GMX: {0}/{1}", _args.FilesLoaded, _args.FilesTotal);
                };

                EventHandler<GMX.GMXFile.LoadCompleteArgs> loadCompleteFunc = (object _sender, GMX.GMXFile.LoadCompleteArgs _args) =>
                {
                    Log.WriteLine(eLog.Default, "GMX Import Succeeded:{0} loaded:{1} failed:{2}", _args.Success, _args.FilesLoaded, _args.FilesFailed);
                    _jobResult(true);
                };

                // Attached before the import starts, so a completion raised during the call still
                // reaches the handler.
                m_gmxFile.OnLoadProgress += progressFunc;
                m_gmxFile.OnLoadComplete += loadCompleteFunc;

                string assetDirectory = FileAPIPath.Combine(FileAPIPath.Combine(_sourceDirectory, GMXExtensionName), "Assets");
                m_gmxFile.ImportExtensionResources(m_extensionResourceList, assetDirectory);
            }
            else

            {
                if (m_bAddCompatibilityScripts == true)
                {
                    GMX.GMXFile.AddCompatibilityScripts(DefaultMacros.CompatibilityLibPath);
                }
               

                _jobResult(true);
            }
        }

    }
}
