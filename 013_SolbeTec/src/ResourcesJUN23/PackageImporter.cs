/*
 * Imports an asset package (an extracted archive of project resources) into the current project,
 * or into a new project, by running a chain of jobs on a JobQueue. ImportPackage creates a
 * per-import temp tree, queues extraction, and then queues type-specific jobs through
 * AddImportJobs, either directly or after IdentifyPackageType has inspected the extracted files.
 * Packages with a .yyp project are loaded or opened as they are. assetpackage.yy and
 * .extension.gmx packages are first unpacked into a temporary MVC project and converted before
 * their resources are imported. The jobs share state through instance fields (m_packageProject,
 * m_assetPackage, the temp paths and the extension list), so each job relies on an earlier job
 * having filled them. ImportComplete always runs last to close and delete the package project,
 * report the result, remove the temp tree and clear the in-progress flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;

using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GMX;
using SolbeTec.MVC;

using SolbeTec.MVCFormat;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using System.Xml;
using SolbeTec.Plugins.MiscPlugins.MarketPlace;
using System.Text.RegularExpressions;

namespace SolbeTec.ResourcesJUN23
{
    class PackageImporter
    {
        /// <summary>
        /// Package being imported; VerifyPackage reads FromMarketplace from it, and
        /// IdentifyPackageType writes the detected PackageType back into it.
        /// </summary>
        private PackageInfo m_asset = null;
        private string m_packageName;
        /// <summary>
        /// Parsed contents of assetpackage.yy, set by ReadPackageFile and read by
        /// ImportAllMVCAssets, so that job must run first.
        /// </summary>
        private AssetPackage m_assetPackage = null;

        private string m_progressType;
        /// <summary>
        /// Queue for the current import; it is rebuilt for every ImportPackage call, and
        /// ImportComplete reads FailedJob from it.
        /// </summary>
        private JobQueue m_jobQueue = null;

        /// <summary>
        /// Root of this import's temp tree, holding the extract, mvc and converted subfolders;
        /// DeleteTempDirectories removes it as a whole.
        /// </summary>
        private string m_tempRootDir = null;
        private string m_tempExtractDir = null;
        private string m_tempMVCDir = null;
        private string m_tempConvertedDir = null;

        /// <summary>
        /// Path of the empty MVC project that YYMP and GMEZ resources are unpacked into before
        /// conversion.
        /// </summary>
        private string m_tmpMVCProjPath = null;

        /// <summary>
        /// Project that assets are copied out of; it is set by LoadPackageProject or
        /// ConvertMVCProject, and ImportComplete closes and deletes it when it is still set.
        /// </summary>
        private GMProject m_packageProject = null;

        /// <summary>
        /// Invoked only after a successful import, once the current project has been saved.
        /// </summary>
        private Action m_completionCallback = null;
        /// <summary>
        /// Guard against overlapping imports, since every job shares this object's fields; it is
        /// cleared only at the end of ImportComplete.
        /// </summary>
        private bool m_bImportInProgress = false;
        private const string kResourceSelectorImportLayout = "ResourceSelectorImport";

        /// <summary>
        /// When true, ImportSelectedAssets takes every resource in the package project; otherwise
        /// it uses SelectedResources.
        /// </summary>
        private bool m_bImportAllAssets = false;

        /// <summary>
        /// Non-null means the package should become a new project at this path instead of being
        /// merged into the current one.
        /// </summary>
        private string m_destProjectFilepath = null;
        private bool m_bSendProjectOpenAnalytic = true;

        /// <summary>
        /// When not blank, ImportSelectedAssets opens the package as a new project at this path and
        /// copies nothing into the active project.
        /// </summary>
        public string NewProjectPath = "";
        /// <summary>
        /// Caller-chosen resources, used only when m_bImportAllAssets is false.
        /// </summary>
        public List<ResourceBase> SelectedResources = null;

        // MVC extension properties used to create launch MVC editor for the imported extension
        private string m_extensionGmxFile = null;
        /// <summary>
        /// Resource paths from the IncludedResources section of the extension file; null means the
        /// file was missing or could not be parsed.
        /// </summary>
        private List<string> m_extensionResourceList = null;
        /// <summary>
        /// Loader for GMX extension data; it is created per GMEZ import, and its load events
        /// complete the ImportGMXResources job.
        /// </summary>
        private GMXFile m_gmxFile = null;
        /// <summary>
        /// Set by the LoadExtensionGMX callback; it decides whether compatibility scripts are added
        /// when the extension has no listed resources.
        /// </summary>
        private bool m_bAddCompatibilityScripts = false;
        // MVC extension properties

        public PackageImporter() { }

        #region ImportPackage Interface

        void CreateTempDirectories(string _packageName)
        {
            // A suffix of eight GUID characters keeps repeated imports of the same package apart,
            // e.g. package "Foo" gives a folder named "Foo_" plus eight hex characters under the
            // temp conversion path.
            m_tempRootDir = DefaultMacros.TempConversionPath.Combine(_packageName) + "_" + System.Guid.NewGuid().ToString().Substring(0, 8);
            m_tempRootDir = MacroExpansion.Expand(m_tempRootDir);

            // Any existing folder at the path is removed first, so every import starts from empty
            // subfolders; each call is waited on, so the folders exist before the jobs run.
            FileSystem.DeleteDirectory(m_tempRootDir).wait();
            FileSystem.CreateDirectory(m_tempRootDir).wait();

            m_tempExtractDir = m_tempRootDir.Combine("extract");
            FileSystem.CreateDirectory(m_tempExtractDir).wait();

            m_tempMVCDir = m_tempRootDir.Combine("mvc");
            FileSystem.CreateDirectory(m_tempMVCDir).wait();

            m_tempConvertedDir = m_tempRootDir.Combine("converted");
            FileSystem.CreateDirectory(m_tempConvertedDir).wait();
        }
        void DeleteTempDirectories()
        {
            // Does nothing when CreateTempDirectories never ran for this instance.
            if (!string.IsNullOrWhiteSpace(m_tempRootDir))
            {
                // skip file deletion if -cleanup 'false'
                if (GMTool.GMTool.IsOneShot && "TRUE" == GMTool.GMTool.GlobalArguments[ProjectTool.Commands.GlobalArgs.CLEANUP].Value.ToUpper())
                {
                    // The temp tree is removed only in a one-shot run whose cleanup argument is
                    // "true" (case-insensitive); in every other case it is left on disk.
                    FileSystem.DeleteDirectory(m_tempRootDir);
                }
            }
        }

        internal void ImportPackage(PackageInfo _asset, bool _bImportAllAssets, Action _onComplete = null, string _newProjectFilepath = null, bool _sendProjectOpenAnalytic = true)
        {
            // A second call made while an import is running is ignored, and its callback is never
            // invoked.
            if (m_bImportInProgress)
            {
                return;
            }
            m_bSendProjectOpenAnalytic = _sendProjectOpenAnalytic;
            m_bImportAllAssets = _bImportAllAssets;
            m_destProjectFilepath = _newProjectFilepath;
            m_bImportInProgress = true;
            m_asset = _asset;
            // The display name is kept for log messages; the temp folder uses PackageName instead,
            // and ReadPackageFile may later fill in an empty display name.
            m_packageName = _asset.DisplayName;
            m_completionCallback = _onComplete;

            CreateTempDirectories(_asset.PackageName);

            m_jobQueue = new JobQueue();
            // Extraction is always the first job, because every later job reads from
            // m_tempExtractDir.
            m_jobQueue.AddJob("ExtractPackage", _result => ExtractPackage(_asset.LocalFilename, m_tempExtractDir, _result));

            if (_asset.PackageType == PackageInfo.ePackageType.unknown)
            {
                // The type can only be found after extraction, so the type-specific jobs are
                // queued from inside this job rather than here.
                m_jobQueue.AddJob("IdentifyPackageType", (_cb) => IdentifyPackageType(_cb));
            }
            else
            {
                AddImportJobs(m_asset, m_destProjectFilepath);
            }

            // ImportComplete receives the queue's overall result whether the jobs succeed or fail.
            m_jobQueue.Run(ImportComplete);
        }

        void AddImportJobs(PackageInfo _asset, string _newProjectFilepath)
        {
            // all common jobs go here
            m_jobQueue.AddJob("VerifyPackage", _cb => VerifyPackage(m_tempExtractDir, _cb));

            // jobs specific to package type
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
                // An unknown type queues no import jobs after verification, so the queue finishes
                // with nothing imported.
                Log.WriteLine(eLog.Verbose, "Import package of unknown type:", _asset.LocalFilename);
            }

        }

        void IdentifyPackageType(JobResultCallback _jobResult)
        {
            // Records the detected type and queues its import jobs before reporting success for
            // this job.
            Action<PackageInfo.ePackageType> setPackageType =
                _ptype =>
                {
                    m_asset.PackageType = _ptype;
                    AddImportJobs(m_asset, m_destProjectFilepath);
                    _jobResult(true, null);
                };

            // Only the top level of the extracted archive is checked, and the tests run in
            // priority order: any .yyp file wins over assetpackage.yy, which in turn wins over a
            // .extension.gmx file.
            FileSystem.GetFiles(m_tempExtractDir, "*.*", System.IO.SearchOption.TopDirectoryOnly, (_result, _userData) =>
            {
                // determine the base names for all the files in our extracted archive
                List<string> fileNames = (_result as string[]).Select(_f => _f.GetFileName()).ToList();

                if (fileNames.Find(_fname => _fname.EndsWith(".yyp", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.YYMPS);
                }
                else if (fileNames.Find(_fname => _fname.Equals("assetpackage.yy", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.YYMP);
                }
                else if (fileNames.Find(_fname => _fname.EndsWith(".extension.gmx", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.GMEZ);
                }
                else
                {
                    _jobResult(false, new ErrorResult("Marketplace_Package_UnknownPackageType"));
                }
            },
            (_result, _message, _userData) =>
            {
                // A listing failure becomes a generic error that carries the file system message
                // as its argument.
                _jobResult(false, new ErrorResult("Marketplace_Package_GenericError", _message));
            }).wait();
        }
        void ImportYYMPS(PackageInfo _asset, string _newProjectFilepath)
        {

            // With a destination path, the extracted project is opened as a new project there;
            // without one, it is loaded as the source project and its assets are copied into the
            // current project.
            if (_newProjectFilepath != null)
            {
                // a new project is being created in another location
                m_jobQueue.AddJob("OpenPackageProject", (_cb) => OpenPackageProject(FindProjectFile(m_tempExtractDir), _newProjectFilepath, _cb));
            }
            else
            {
                m_jobQueue.AddJob("LoadProject", (_cb) => LoadPackageProject(m_tempExtractDir, _cb));
                // Receives the extract directory rather than a .yyp path; ImportSelectedAssets
                // resolves it to a project file only on its NewProjectPath branch.
                m_jobQueue.AddJob("ImportSelected", (_cb) => ImportSelectedAssets(m_tempExtractDir, _cb));
            }
        }
        void ImportYYMP(PackageInfo _asset, string _newProjectFilepath)
        {
            // create a temp mvc project to unpack resources into
            m_tmpMVCProjPath = m_tempMVCDir.Combine("mvc.yyp");
            // The empty project is created immediately, while jobs are being queued, so it already
            // exists when ImportAllAssets runs.
            ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);

            bool bProjectCreationReqd = _newProjectFilepath != null;

            // Parsing assetpackage.yy has to precede ImportAllAssets, which iterates the parsed
            // resource list.
            m_jobQueue.AddJob("ReadPackageFile", ReadPackageFile);
            m_jobQueue.AddJob("ImportAllAssets", ImportAllMVCAssets);

            if (bProjectCreationReqd)
            {
                // create the new project being asked for
                m_jobQueue.AddJob("ConvertMVCProject", (_cb) => ConvertMVCProject(_newProjectFilepath, true, _cb));
            }
            else
            {
                // Otherwise the converted project is written into the temp tree and used as the
                // source for ImportSelected.
                string outputProjectPath = System.IO.Path.Combine(m_tempConvertedDir, "converted.yyp");
                m_jobQueue.AddJob("ConvertMVCProject", (_cb) => ConvertMVCProject(outputProjectPath, false, _cb));
                m_jobQueue.AddJob("ImportSelected", (_cb) => ImportSelectedAssets(outputProjectPath, _cb));
            }
        }
        void ImportGMEZ(PackageInfo _asset, string _newProjectFilepath)
        {
            // A fresh loader per import, because ImportExtensionGMX and ImportGMXResources both
            // use it and its event handlers are attached to this instance.
            m_gmxFile = new GMXFile();

            // create a temp mvc project to unpack resources into
            m_tmpMVCProjPath = m_tempMVCDir.Combine("mvc.yyp");
            ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);

            bool bProjectCreationReqd = _newProjectFilepath != null;

            // add in all of the extension-specific jobs
            m_jobQueue.AddJob("ReadExtensionGMX", (_cb) => ReadExtensionGMX(m_tempExtractDir, _cb));
            // Depends on ReadExtensionGMX having set m_extensionGmxFile, from which the extension
            // name is derived.
            m_jobQueue.AddJob("ImportExtensionGMX", ImportExtensionGMX);
            // Runs after ImportExtensionGMX, which sets the compatibility-script flag this job
            // checks when there are no resources.
            m_jobQueue.AddJob("ImportGMXResources", (_cb) => ImportExtensionGMXResources(m_tempExtractDir, _cb));

            if (bProjectCreationReqd)
            {
                // create the new project being asked for
                m_jobQueue.AddJob("ConvertMVCProject", (_cb) => ConvertMVCProject(_newProjectFilepath, true, _cb));
            }
            else
            {
                string outputProjectPath = System.IO.Path.Combine(m_tempConvertedDir, "converted.yyp");
                m_jobQueue.AddJob("ConvertMVCProject", (_cb) => ConvertMVCProject(outputProjectPath, false, _cb));
                m_jobQueue.AddJob("ImportSelected", (_cb) => ImportSelectedAssets(outputProjectPath, _cb));
            }
        }
        void ConvertMVCProject(string _outputProjectPath, bool bOpenConvertedProject, JobResultCallback _cb)
        {
            // write this project to the temp converted directory
            ProjectConversion.Begin(_outputProjectPath, false, true, (_project, _success) =>
            {
                // The temporary MVC project is closed in both the success and the failure case,
                // before the result is examined.
                IDE.CloseMVCProject();

                if (!_success)
                {
                    _cb(false, null);
                    return;
                }

                // Kept so that ImportSelectedAssets can copy from it when the converted project is
                // not being opened.
                m_packageProject = _project;

                if (bOpenConvertedProject)
                {
                    // load converted project into an IDE instance
                    CoreResourcesSupport.LoadProjectJUN23(ProjectInfo.GetProjectPath(m_packageProject));

                    // delete the shell package project but don't remove filesystem content
                    m_packageProject.Delete();
                    // Cleared so that ImportComplete does not close or delete the project a second
                    // time.
                    m_packageProject = null;
                }

                _cb(true, null);
            });
        }
        /// <summary>
        /// Looks for .yyp file in a directory, returns null if not found.
        /// </summary>
        /// <param name="_directory">Directory to look in.</param>
        /// <returns>Path to found .yyp file, or null if not found</returns>
        static string FindProjectFile(string _directory)
        {
            string projectFile = null;

            FileSystem.GetDirectoryEntries(_directory, "*.yyp", System.IO.SearchOption.TopDirectoryOnly, (_result, _userData) =>
            {
                string[] files = _result as string[];
                // Takes the first match in the order the listing returns, so a folder holding
                // several .yyp files yields just one of them; the listing is waited on, so the
                // result is filled in before it is returned.
                if (files.Length > 0)
                {
                    projectFile = files[0];
                }
            }, null, null).wait();

            return projectFile;
        }
        void OpenPackageProject(string _packageProjectFilePath, string _destProjectFilePath, JobResultCallback _cb)
        {
            ProjectManager.OpenNewProjectFromPackage(_packageProjectFilePath, _destProjectFilePath, (_project) =>
            {
                // A null project is the only failure signal, and no error message is passed on.
                bool bSuccess = _project != null;
                _cb(bSuccess, null);
            }, m_bSendProjectOpenAnalytic);
        }
        void LoadPackageProject(string _packageProjectDir, JobResultCallback _cb)
        {
            // Loading is synchronous, so this job reports its result before returning.
            string projFile = FindProjectFile(_packageProjectDir);

            if (projFile == null)
            {
                Console.WriteLine("FAIL - no .yyp file");
                _cb(false, null);
                return;
            }

            // in the one-shot case this no-ops
            ProjectInfo.ImportLoad = true;

            // The returned project becomes the source that ImportSelectedAssets copies resources
            // out of.
            m_packageProject = CoreResourcesSupport.LoadProjectJUN23(projFile);

            // in the one-shot case this no-ops
            ProjectInfo.ImportLoad = false;

            _cb(m_packageProject != null, null);
        }
        void ImportSelectedAssets(string _packageProjectFilePath, JobResultCallback _cb)
        {
            // if a new project path has been set copy to that location and don't copy to active project folder
            if (!string.IsNullOrWhiteSpace(NewProjectPath))
            {
                // The YYMPS branch passes a directory and the conversion branches pass a .yyp
                // path, so a path that is not an existing file is searched for a project file.
                if (FileSystem.FileExists(_packageProjectFilePath).wait() != BravoRa.FileExists_Disposition.eFileExists)
                {
                    string projFile = FindProjectFile(_packageProjectFilePath);
                    if (projFile == null)
                    {
                        Console.WriteLine("FAIL - no .yyp file");
                        _cb(false, null);
                        return;
                    }

                    _packageProjectFilePath = projFile;
                }

                // The new-project branch hands the job's callback on to OpenPackageProject, which
                // reports the result.
                OpenPackageProject(_packageProjectFilePath, NewProjectPath, _cb);
                return;
            }

            // import all the assets
            List<ResourceBase> assets;

            if (m_bImportAllAssets)
            {
                // Folders, audio groups, texture groups and the project node itself are excluded,
                // so only ordinary resources are copied.
                assets = m_packageProject.GetProjectResources((IEnumerable<ResourceBase> _in) =>
                {
                    return _in.Where((ResourceBase _resId) =>
                        {
                            ResourceBase resource = _resId as ResourceBase;
                            // _resId is GMAudioGroup GMTextureGroup GMFolder, or m_packageProject return false, all other cases on the list return true
                            return !(resource is GMAudioGroup || resource is GMTextureGroup || resource is GMFolder || resource == m_packageProject);
                        }
                    );
                }).ToList();
            }
            else
            {
                assets = SelectedResources;
            }

            bool success = true;
            string errMsg = null;
            // Records whether the file watcher was enabled at the start; it is paused only if
            // copies fail, but the finally block resumes it whenever this is true.
            bool pauseFileWatcher = (ProjectInfo.Current?.Watcher?.Enabled ?? false);

            try
            {
                var copyFailures = new List<GMProject.CopyInfo>();
                // Copies that fail are collected into copyFailures instead of throwing, so they
                // can be retried below.
                var importedResources = (ProjectInfo.Current).ImportResources(assets, m_packageProject, _results: copyFailures);

                // at this point we should have ~everything copied (timing issues can delay some of the large atlases
                if (copyFailures.Any())
                {
                    if (pauseFileWatcher)
                    {
                        ProjectInfo.PauseFileWatcher(true);
                    }

                    Log.WriteLine(eLog.Default, "PackageImporter: retrying failed resource file copies...");

                    // With --retries checked against zero, the loop runs at most three passes
                    // (retries 2, 1, 0), each after a 100 ms wait, and stops early once the list
                    // is empty.
                    int retries = 3;

                    while (copyFailures.Any() && --retries >= 0)
                    {
                        System.Threading.Thread.Sleep(100);

                        // Iterates over a snapshot so that entries which succeed can be removed
                        // from the live list during the pass.
                        foreach(var ciCurr in copyFailures.ToList())
                        {
                            var result = GMProject.CopyResourceFiles(ciCurr.Resource, ciCurr.SrcProjectDir, ciCurr.DestProjectDir, ciCurr.OrigName);
                            Log.WriteLine(eLog.Default, "Retry result:{0} for: {1}", result, ciCurr.Resource.GetHostedFilePath());
                            if (result)
                            {
                                copyFailures.Remove(ciCurr);
                            }
                        }
                    }

                    if (copyFailures.Count > 0)
                    {
                        // Resources still failing after the retries only produce a warning; the
                        // job still reports success.
                        StudioConsole.WriteLine("WARNING: Some resources failed to copy resource files:");

                        foreach(var ciCurr in copyFailures)
                        {
                            StudioConsole.WriteLine("\t" + ciCurr.Resource.GetHostedFilePath());
                        }
                    }
                }

                // Tutorial packages also get their included files under the two tutorial folders
                // copied into the open project directory.
                if (m_packageProject.MetaData.ContainsKey("TutorialProject"))
                {
                    foreach (ResourceBase r in importedResources.Where
                        (_i => _i.GetType() == typeof(GMIncludedFile)).ToList())//we copy the tutorial resources (Filters/Includes) to the expanded project dir
                    {

                        var inclRes = r as GMIncludedFile;
                        if (inclRes.filePath.StartsWith("datafiles/TutorialResources") || inclRes.filePath.StartsWith("datafiles/TutorialContent"))
                        {
                            // The source drops "datafiles/" from the path but the destination
                            // keeps it: filePath "datafiles/TutorialContent" with name "a.png"
                            // copies <package path>/TutorialContent/a.png to <project
                            // dir>/datafiles/TutorialContent/a.png.
                            FileIO.CopyFile(
                                _packageProjectFilePath.Combine(inclRes.filePath.Replace("datafiles/", ""), inclRes.name),
                                (DefaultMacros.ProjectDir.Expand()).Combine(inclRes.filePath, inclRes.name));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from a retry or a tutorial copy, turns the whole
                // job into a failure that carries the exception message.
                success = false;
                errMsg = e.Message;
            }
            finally
            {
                if (pauseFileWatcher)
                {
                    ProjectInfo.PauseFileWatcher(false);
                }
            }

            _cb(success, errMsg);
        }
        #endregion ImportPackage Interface


        #region job callback implementations
        static string GetErrorMessage(object _obj)
        {
            // An ErrorResult holds a language key, and its arguments are substituted only when
            // there are any; for example, a key whose text is "Failed: {0}" with argument "x"
            // gives "Failed: x".
            ErrorResult errorResult = _obj as ErrorResult;
            if (errorResult != null)
            {
                string error = Language.GetString(errorResult.Message);
                if ((errorResult.MessageArgs != null) && (errorResult.MessageArgs.Length > 0))
                {
                    error = string.Format(error, errorResult.MessageArgs);
                }
                return error;
            }

            // Non-ErrorResult data is returned only if it is a string, and otherwise as null.
            return _obj as string;
        }
        void ExtractPackage(string _zipFile, string _destDir, JobResultCallback _result)
        {
            _zipFile = MacroExpansion.Expand(_zipFile);

            Log.WriteLine(eLog.Default, "Extracting package: {0} to: {1}", _zipFile, _destDir);

            // we can possibly identify package type from the file extension, (but maybe not for marketplace packages...
            ZipUtil.ArchiveType archiveType = ZipUtil.ArchiveType.Seven7;
            // Anything not recognised as a zip file is treated as a 7z archive, so there is no
            // "unknown archive" result.
            if (ZipUtil.IsZipFile(_zipFile))
            {
                archiveType = ZipUtil.ArchiveType.Zip;
            }

            string errorMsg = string.Empty;
            bool extractSuccess = false;

            if (archiveType == ZipUtil.ArchiveType.Seven7)
            {
                extractSuccess = ZipUtil.Extract7zArchive(_zipFile, _destDir, ref errorMsg);
            }
            else if (archiveType == ZipUtil.ArchiveType.Zip)
            {
                extractSuccess = ZipUtil.ExtractZipArchive(_zipFile, _destDir, ref errorMsg);
            }

            Log.WriteLine(eLog.Default, "Extract Complete:success={0}", extractSuccess);

            ErrorResult errorResult = null;
            if (!extractSuccess)
            {
                // The extractor's error text becomes the argument of the localized failure
                // message.
                errorResult = new ErrorResult("Marketplace_Package_ExtractFailed", errorMsg);
            }

            _result(extractSuccess, errorResult);
        }
        void VerifyPackage(string _packageExtractDir, JobResultCallback _result)
        {
            // True only for a known package that did not come from the marketplace; this flag
            // changes how the manifest is verified.
            var solo = m_asset != null && (!m_asset.FromMarketplace);

            PackageManifest m = new PackageManifest();
            m.VerifyManifest("yymanifest.xml", _packageExtractDir, solo,
                (bool bSuccess, object _str) =>
                {
                    string errorResult = null;
                    if (!bSuccess)
                    {
                        // Failure is reported as a bare language key string rather than an
                        // ErrorResult, and progress reports are ignored.
                        errorResult = "Marketplace_Package_VerifyError";
                    }

                    _result(bSuccess, errorResult);
                },
                (float _progressPercent) =>
                {
                });
        }
        void ReadPackageFile(JobResultCallback _result)
        {
            FileSystem.ReadText(m_tempExtractDir.Combine("assetpackage.yy"), (_res, _userData) =>
            {
                string jserr;
                // A null result (unparsable JSON) fails the job; the deserializer's error text is
                // not logged.
                AssetPackage assetPackage = SolbeTec.Core.Utils.FileAPI.JsonHelper.Deserialize<AssetPackage>(_res as string, out jserr);

                if (assetPackage != null)
                {
                    m_assetPackage = assetPackage;

                    // The package file's own name is used only when the caller's display name was
                    // empty.
                    if (string.IsNullOrEmpty(m_packageName))
                    {
                        m_packageName = m_assetPackage.name;
                    }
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
                Log.WriteLine(eLog.Default, "Failed to find assetpackage.yy :{0}", _message);
                _result(false, null);
            },
            0).wait();
        }
        void ImportAllMVCAssets(JobResultCallback _result)
        {
            List<ResourceManager.ResourceImportInfo> importList = new List<ResourceManager.ResourceImportInfo>();
            // Each entry's path, type and view path map directly onto an import request against
            // the extracted files.
            foreach (ResourceItem r in m_assetPackage.resources)
            {
                ResourceManager.ResourceImportInfo importInfo = new ResourceManager.ResourceImportInfo(r.resourcePath, r.resourceType, r.viewPath);
                importList.Add(importInfo);
            }

            ResourceManager.ImportResourceBatch(m_tempExtractDir, importList, (float _progress) => { }, (int _importedCount) =>
            {
                // The job succeeds no matter how many resources the batch actually imported.
                Log.WriteLine(eLog.Default, "Imported {0} resources successfully", _importedCount);

                _result(true, null);
            });
        }

        void ImportComplete(bool _bSuccess, object _data)
        {
            // Closes any temporary MVC project that is still open, since a failed job may leave it
            // open.
            IDE.CloseMVCProject();

            if (m_packageProject != null)
            {
                ProjectInfo.CloseProject(m_packageProject);
                m_packageProject.Delete();
                m_packageProject = null;
            }

            if (_bSuccess)
            {
                // On success the current project is saved before the caller's callback runs.
                CoreResourcesSupport.SaveProject(ProjectInfo.Current);
                Log.WriteLine(eLog.Default, "Import Completed successfully '{0}'", m_packageName);
                m_completionCallback?.Invoke();
            }
            else if (m_jobQueue.FailedJob != "SelectResources")  // Might be a bit delicate...
            {
                // A failure shows the error dialog unless the failed job is named
                // "SelectResources", in which case it is silent.
                JobQueue.ShowErrorDialog("Marketplace_Package_ImportError", _data);
            }

            DeleteTempDirectories();

            // Cleared last, so a new ImportPackage call is accepted only after cleanup has
            // finished.
            m_bImportInProgress = false;

        }

        // MVC extension launch helpers
        private string GMXExtensionName
        {
            get
            {
                if (!string.IsNullOrEmpty(m_extensionGmxFile))
                {
                    // Strips two extensions, so "Foo.extension.gmx" becomes "Foo.extension" and
                    // then "Foo".
                    string name = (m_extensionGmxFile.GetFileNameWithoutExtension()).GetFileNameWithoutExtension();
                    return name;
                }
                return string.Empty;
            }
        }

        void ReadExtensionGMX(string _directory, JobResultCallback _jobResult)
        {
            // Only the top level is searched, and the first matching file is used.
            FileSystem.GetFiles(_directory, "*.extension.gmx", System.IO.SearchOption.TopDirectoryOnly, (_result, _userData) =>
            {
                string[] files = _result as string[];
                if (files.Length > 0)
                {
                    m_extensionGmxFile = files[0];
                    // A null list from parsing, whether from a missing, empty or malformed file,
                    // is reported the same way as a missing file.
                    m_extensionResourceList = ParseExtensionGMXFile(m_extensionGmxFile);
                    if (m_extensionResourceList != null)
                    {
                        _jobResult(true, null);
                    }
                    else // bad or missing GMX file
                    {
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
                // Listing errors are wrapped in an ErrorResult so that the file system message can
                // be shown.
                _jobResult(false, new ErrorResult("Extension_Import_Error", _message));
            }).wait();
        }

        List<string> ParseExtensionGMXFile(string _gmxFile)
        {
            string fileText = null;

            // The read is waited on, so fileText is set, or left null when the read fails, before
            // it is checked.
            FileSystem.ReadText(_gmxFile, (_result, _userData) =>
            {
                fileText = _result as string;
            },
            null, 0).wait();

            if (string.IsNullOrEmpty(fileText))
                return null;

            List<string> resourceList = null;

            try
            {
                // Read the included files from the extension.gmx file
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.LoadXml(fileText);

                // The list is created only after LoadXml succeeds, so malformed XML returns null,
                // while a later exception returns whatever was gathered up to that point.
                resourceList = new List<string>();

                XmlNodeList extensionNodes = doc.SelectNodes("/extension/*");

                foreach (XmlNode node in extensionNodes)
                {
                    // Only Resource children of an IncludedResources element directly under the
                    // extension root are collected, each as its inner text.
                    if (node.Name == "IncludedResources")
                    {
                        XmlNodeList pathNodes = node.ChildNodes;

                        foreach (XmlNode pathNode in pathNodes)
                        {
                            if (pathNode.Name == "Resource")
                            {
                                resourceList.Add(pathNode.InnerText);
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

        void ImportExtensionGMX(JobResultCallback _jobResult)
        {
            string safeExtName = GMXExtensionName;

            // Replace invalid characters with underscores.
            Regex safeRegex = new Regex(@"[\W_]+");
            // Each run of non-word characters or underscores becomes a single underscore, e.g.
            // "my-ext name" becomes "my_ext_name".
            safeExtName = safeRegex.Replace(safeExtName, "_");

            // Make sure the first character is not a digit.
            if (safeExtName[0] >= '0' && safeExtName[0] <= '9')
            {
                // A leading digit gets an underscore prefix, e.g. "3d.tools" becomes "3d_tools"
                // and then "_3d_tools".
                safeExtName = "_" + safeExtName;
            }

            GMXFile.LoadExtensionGMX(m_gmxFile, m_extensionGmxFile, safeExtName, (bool _success, GMExtension_Controller _extension, bool _bAddCompat) =>
            {
                // The compatibility flag is stored before the result is checked, so it is recorded
                // even when loading fails.
                m_bAddCompatibilityScripts = _bAddCompat;

                if (_success && (_extension != null))
                {
                    _jobResult(true, null);
                }
                else
                {
                    _jobResult(false, "Extension_Import_GMEZ_InvalidData");
                }
            });
        }

        void ImportExtensionGMXResources(string _sourceDirectory, JobResultCallback _jobResult)
        {
            if (m_extensionResourceList != null && m_extensionResourceList.Count > 0)
            {
                // This handler only logs progress; it does not complete the job.
                EventHandler<GMXFile.LoadProgressArgs> onLoadProgress = (object _sender, GMXFile.LoadProgressArgs _args) =>
                {
                    // Get the % loaded
                    var percent = (float)_args.FilesLoaded / (float)_args.FilesTotal;

                    Log.WriteLine(eLog.PluginDev, "Importing GMX: {0}/{1}", _args.FilesLoaded, _args.FilesTotal);
                };

                EventHandler<GMXFile.LoadCompleteArgs> onLoadComplete = (object _sender, GMXFile.LoadCompleteArgs _args) =>
                {
                    Log.WriteLine(eLog.Default, "GMX Import Succeeded:{0} loaded:{1} failed:{2}", _args.Success, _args.FilesLoaded, _args.FilesFailed);

                    // The job reports success even when the completion arguments show that some
                    // files failed.
                    _jobResult(true, null);
                };

                m_gmxFile.OnLoadProgress += onLoadProgress;
                m_gmxFile.OnLoadComplete += onLoadComplete;


                // Resources are loaded from an Assets folder named after the extension, e.g.
                // <extract dir>/Foo/Assets for "Foo.extension.gmx".
                string directory = _sourceDirectory.Combine(GMXExtensionName, "Assets");
                // The job finishes only through onLoadComplete, so completion depends on that
                // event being raised.
                m_gmxFile.ImportExtensionResources(m_extensionResourceList, directory);
            }
            else
            {
                if (m_bAddCompatibilityScripts)
                {
                    // Compatibility scripts are added only on this branch, when the extension
                    // lists no resources.
                    GMXFile.AddCompatibilityScripts(DefaultMacros.CompatibilityLibPath);
                }
                _jobResult(true, null);
            }
        }

        #endregion job callback implementations

    }
}
