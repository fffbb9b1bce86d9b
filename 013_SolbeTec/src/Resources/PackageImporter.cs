/*
 * Imports an extracted asset package into the IDE, either as a new project or merged into the one
 * already open. ImportPackage records the settings for this import, builds a unique temporary
 * folder tree and fills a JobQueue: extract the archive, work out the package type from its files
 * if it is unknown, verify the manifest, then run a chain for that type. A YYMPS package is loaded
 * as a project. A YYMP or GMEZ package is first imported into an empty MVC project and converted.
 * The jobs share state through the fields, and each reports through a JobResultCallback.
 * ImportComplete runs last: it closes the temporary projects, saves the current project on success
 * and clears the in-progress flag so another import can start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;

using Core.CoreOS.FileAPI;

using ProjectTool;
using ProjectTool.Commands;
using SolbeTec.MVC;
using SolbeTec;
using SolbeTec.Core.Utils;

using SolbeTec.Resources;
using SolbeTec.GMX;

using SolbeTec.MVCFormat;
using SolbeTec.FileAPI;

using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace SolbeTec.Resources
{
    ///@Internal
    internal class PackageImporter
    {
        /// <summary>
        /// Its PackageType may be overwritten by IdentifyPackageType, and its FromMarketplace flag
        /// decides whether VerifyPackage demands a signature.
        /// </summary>
        private PackageInfo m_asset = null;                     // The asset being imported
        private string m_packageName;                           // Asset package name
        /// <summary>
        /// Stays null until ReadPackageFile parses the file; ImportAllMVCAssets reads its resources
        /// list and would fail if that job had not run first.
        /// </summary>
        private AssetPackage m_assetPackage = null;             // YY data from assetpackage.yy
        private string m_progressType = null;                   // Description of progress type being shown in progress bar		
        private JobQueue m_jobQueue;

        /// <summary>
        /// Unique per import and holds the extract, mvc and converted subfolders below;
        /// DeleteTempDirectories removes the whole tree at once.
        /// </summary>
        private string m_tempRootDir;
        private string m_tempExtractDir;
        private string m_tempMVCDir;
        /// <summary>
        /// Receives converted.yyp when a converted package is merged into the current project
        /// instead of being opened.
        /// </summary>
        private string m_tempConvertedDir;
        /// <summary>
        /// Path of the empty mvc.yyp created for YYMP and GMEZ imports; resources are imported into
        /// it before conversion.
        /// </summary>
        private string m_tmpMVCProjPath;

        /// <summary>
        /// The project the assets are read from; ImportComplete closes and deletes it if it is
        /// still set when the queue ends.
        /// </summary>
        private GMProject m_packageProject = null;

        /// <summary>
        /// When not blank, ImportSelectedAssets opens the package as a new project at this path
        /// instead of merging resources.
        /// </summary>
        public string NewProjectPath = "";

        private Action m_completionCallback;
        /// <summary>
        /// Set in ImportPackage and cleared only at the end of ImportComplete; while it is true,
        /// further ImportPackage calls return at once.
        /// </summary>
        private bool m_bImportInProgress = false;

        private const string kResourceSelectorImportLayout = "ResourceSelectorImport";

        private bool m_bImportAllAssets = false;
        /// <summary>
        /// Null means merge into the current project; a path means the package becomes a new
        /// project at that location.
        /// </summary>
        private string m_destProjectFilepath = null;
        private bool m_bSendProjectOpenAnalytic = true;

        /// <summary>
        /// Used as the import list only when m_bImportAllAssets is false.
        /// </summary>
        public List<ResourceBase> SelectedResources;

        // Extension GMEZ specific:

        private string m_extensionGmxFile = null;
        /// <summary>
        /// Inner texts of the Resource elements under IncludedResources; null when the .gmx could
        /// not be read or parsed.
        /// </summary>
        private List<string> m_extensionResourceList = null;
        private GMXFile m_gmxFile = null;
        /// <summary>
        /// Set by the LoadExtensionGMX callback; it is only checked when the extension lists no
        /// included resources.
        /// </summary>
        private bool m_bAddCompatibilityScripts = false;

        public PackageImporter()
        {
        }

        /// <summary>
        /// Builds the temporary tree synchronously by waiting on each call, so the jobs queued
        /// afterwards can rely on every folder existing.
        /// </summary>
        private void CreateTempDirectories(string _packageName)
        {
            // For a package named Foo this gives TempConversionPath/Foo_ followed by the first
            // eight characters of a new GUID, so repeated imports of one package get separate
            // folders.
            m_tempRootDir = FileAPIPath.Combine(DefaultMacros.TempConversionPath, _packageName) + "_" + System.Guid.NewGuid().ToString().Substring(0, 8);
            // Expanded after combining because TempConversionPath is a macro rather than a literal
            // path.
            m_tempRootDir = MacroExpansion.Expand(m_tempRootDir);
            // Any leftover folder with the same name is removed first, so extraction always starts
            // in an empty directory.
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
        /// Removes the temporary tree only when the tool runs one-shot and its cleanup argument
        /// equals TRUE in any letter case; in every other case the files stay on disk. The delete
        /// call is not waited on.
        /// </summary>
        private void DeleteTempDirectories()
        {
            // Added option to retain temp files for debugging purposes
            if (!String.IsNullOrWhiteSpace(m_tempRootDir))
            {
                if (GMTool.GMTool.IsOneShot)
                {
                    if (GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper() == "TRUE")
                    {
                        FileSystem.DeleteDirectory(m_tempRootDir);
                    }
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous import; it returns once the queue has been started, and
        /// _onComplete runs only if every job succeeds. Pass _newProjectFilepath to create a new
        /// project instead of merging into the current one.
        /// </summary>
        internal void ImportPackage(PackageInfo _asset,
                                    bool _bImportAllAssets,
                                    Action _onComplete = null,
                                    string _newProjectFilepath = null,
                                    bool _sendProjectOpenAnalytic = true)
        {
            if (m_bImportInProgress)
            {
                // Only 1 import
                return;
            }

            // Per-import settings are stored in fields because the queued jobs run later and read
            // them from there, not from these parameters.
            m_bSendProjectOpenAnalytic = _sendProjectOpenAnalytic;
            m_bImportAllAssets = _bImportAllAssets;
            m_destProjectFilepath = _newProjectFilepath;

            m_bImportInProgress = true;
            m_asset = _asset;
            // The display name is used in log messages; ReadPackageFile falls back to the
            // package's own name when this is empty.
            m_packageName = _asset.DisplayName;
            m_completionCallback = _onComplete;

            // The folder name comes from PackageName, while log messages use DisplayName.
            CreateTempDirectories(_asset.PackageName);

            m_jobQueue = new JobQueue();
            // Extraction is always the first job, and every later job reads the files it writes to
            // m_tempExtractDir.
            m_jobQueue.AddJob("ExtractPackage", (JobResultCallback _result) => { ExtractPackage(_asset.LocalFilename, m_tempExtractDir, _result); });
            // An unknown type can only be decided once the archive is extracted, so identification
            // is queued as a job, and that job appends the remaining import jobs itself.
            if (_asset.PackageType == PackageInfo.ePackageType.Unknown)
            {
                // Guessing the package type from the package itself rather than from the filename inside.
                // Saves changing the back end storage logic on the back end.
                m_jobQueue.AddJob("IdentifyPackageType", (JobResultCallback _cb) => { IdentifyPackageType(_cb); });
            }
            else
            {
                AddImportJobs(m_asset, m_destProjectFilepath);
            }
            // ImportComplete receives the overall result and, on failure, the data the failing job
            // passed back.
            m_jobQueue.Run(ImportComplete);
        }

        /// <summary>
        /// Verification is always queued before the chain for the package type. An unknown type
        /// only logs, so the queue ends after verification.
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
                Log.WriteLine(eLog.Verbose, "Import package of unknown type:{0}", _asset.LocalFilename);
            }
        }

        /// <summary>
        /// Checks the top-level file names in a fixed order: any .yyp gives YYMPS, then
        /// assetpackage.yy gives YYMP, then any .extension.gmx gives GMEZ. For example, a folder
        /// holding both game.yyp and assetpackage.yy is treated as YYMPS.
        /// </summary>
        private void IdentifyPackageType(JobResultCallback _jobResult)
        {
            // The type is stored and the type-specific jobs are appended before this job reports
            // success, so they run after it in the same queue.
            Action<PackageInfo.ePackageType> setPackageType = (PackageInfo.ePackageType _ptype) =>
            {
                m_asset.PackageType = _ptype;
                AddImportJobs(m_asset, m_destProjectFilepath);
                _jobResult(true, null);
            };

            FileSystem.GetFiles(m_tempExtractDir, "*.*", SearchOption.TopDirectoryOnly, (object _result, object _userData) => {
                
                // Reduced to bare file names so the suffix and name tests ignore the folder part.
                var fileNames = (_result as string[]).Select(_f => FileAPIPath.GetFileName(_f)).ToList();

                if (fileNames.Find((_fname) => { return _fname.EndsWith(".yyp", StringComparison.OrdinalIgnoreCase); }) != null)
                {
                    setPackageType(PackageInfo.ePackageType.YYMPS);
                }
                else if (fileNames.Find((_fname) => { return _fname.Equals("assetpackage.yy", StringComparison.OrdinalIgnoreCase); }) != null)
                {
                    setPackageType(PackageInfo.ePackageType.YYMP);
                }
                else if (fileNames.Find((_fname) => { return _fname.EndsWith(".extension.gmx", StringComparison.OrdinalIgnoreCase); }) != null)
                {
                    setPackageType(PackageInfo.ePackageType.GMEZ);
                }
                else
                {
                    // Failed!
                    _jobResult(false, new ErrorResult("Marketplace_Package_UnknownPackageType", null));
                }
            }, 
            (FileError _result, string _message, object _userData) => 
            {
                // A listing failure is reported as a generic package error carrying the file
                // system message.
                _jobResult(false, new ErrorResult("Marketplace_Package_GenericError", _message));
            }).wait();
        }

        /// <summary>
        /// With a destination path, the package's .yyp is opened directly as a new project.
        /// Otherwise it is loaded into m_packageProject and its resources are merged into the
        /// current project.
        /// </summary>
        private void ImportYYMPS(PackageInfo _asset, string _newProjectFilepath)
        {
            if (_newProjectFilepath != null)
            {
                // FindProjectFile is called inside the lambda, so the search happens when the job
                // runs, after extraction, not at queue time.
                m_jobQueue.AddJob("OpenPackageProject", (JobResultCallback _cb) => { OpenPackageProject(FindProjectFile(m_tempExtractDir), _newProjectFilepath, _cb); });
            }
            else
            {
                m_jobQueue.AddJob("LoadProject", (JobResultCallback _cb) => { LoadPackageProject(m_tempExtractDir, _cb); });
                m_jobQueue.AddJob("ImportSelected", (JobResultCallback _cb) => { ImportSelectedAssets(m_tempExtractDir, _cb); });
            }
        }

        /// <summary>
        /// The empty MVC project is created at once, while jobs are being queued, not as a job of
        /// its own.
        /// </summary>
        private void ImportYYMP(PackageInfo _asset, string _newProjectFilepath)
        {
            m_tmpMVCProjPath = FileAPIPath.Combine(m_tempMVCDir, "mvc.yyp");
            ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);

            bool bConversionNeeded = _newProjectFilepath != null;

            m_jobQueue.AddJob("ReadPackageFile", ReadPackageFile);  // Fills in m_assetPackage
            // Depends on ReadPackageFile, queued just before it, having filled m_assetPackage.
            m_jobQueue.AddJob("ImportAllAssets", ImportAllMVCAssets);
            if (bConversionNeeded)
            {
                // True makes the conversion open the result as the new project.
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => { ConvertMVCProject(_newProjectFilepath, true, _cb); });
            }
            else
            {
                // Without a destination, the converted project goes into the temporary converted
                // folder and its resources are then merged from there.
                string outputProjectPath = Path.Combine(m_tempConvertedDir, "converted.yyp");
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => { ConvertMVCProject(outputProjectPath, false, _cb); });
                m_jobQueue.AddJob("ImportSelected", (JobResultCallback _cb) => { ImportSelectedAssets(outputProjectPath, _cb); });
            }
        }

        private void ImportGMEZ(PackageInfo _asset, string _newProjectFilepath)
        {
            // Start with an empty gmx file:
            m_gmxFile = new GMXFile();

            // Create an empty MVC project and import the GMEZ assets 1 by 1
            // into the new empty project, then convert it to a regular project
            // and open it.

            m_tmpMVCProjPath = FileAPIPath.Combine(m_tempMVCDir, "mvc.yyp");
            ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);

            bool bConversionNeeded = _newProjectFilepath != null;

            // The order matters: ReadExtensionGMX sets m_extensionGmxFile and
            // m_extensionResourceList, ImportExtensionGMX uses the first, and the resource job
            // uses the second.
            m_jobQueue.AddJob("ReadExtensionGMX", (JobResultCallback _cb) => { ReadExtensionGMX(m_tempExtractDir, _cb); });
            m_jobQueue.AddJob("ImportExtensionGMX", ImportExtensionGMX);
            m_jobQueue.AddJob("ImportGMXResources", (JobResultCallback _cb) => { ImportExtensionGMXResources(m_tempExtractDir, _cb); });

            if (bConversionNeeded)
            {
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => { ConvertMVCProject(_newProjectFilepath, true, _cb); });
            }
            else
            {
                string outputProjectPath = Path.Combine(m_tempConvertedDir, "converted.yyp");
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) => { ConvertMVCProject(outputProjectPath, false, _cb); });
                m_jobQueue.AddJob("ImportSelected", (JobResultCallback _cb) => { ImportSelectedAssets(outputProjectPath, _cb); });
            }
        }

        /// <summary>
        /// Converts the open MVC project to a regular project at _outputProjectPath. The MVC
        /// project is closed in the callback whether or not conversion succeeded. On success the
        /// result becomes m_packageProject, unless it is opened, in which case it is loaded as the
        /// IDE project.
        /// </summary>
        private void ConvertMVCProject(string _outputProjectPath, bool bOpenConvertedProject, JobResultCallback _cb)
        {
            ProjectConversion.Begin(_outputProjectPath, false, true, (GMProject _project, bool _success) =>
            {
                IDE.CloseMVCProject();
                if (!_success)
                {
                    _cb(false);
                    return;
                }

                m_packageProject = _project;

                if (bOpenConvertedProject)
                {
                    // Convert and then open the newly created project instead:
                    CoreResourcesSupport.LoadProjectVERSIONED(m_packageProject.pathToYYP);

                    // We don't need the old project any more so we can delete it:
                    m_packageProject.Delete();
                    // Cleared so ImportComplete does not close and delete this project again.
                    m_packageProject = null;
                }

                _cb(true);
            });
        }

        /// <summary>
        /// Runs synchronously by waiting on the listing. It returns the first .yyp in the top level
        /// of the folder, or null if there is none; with several, the listing order decides which
        /// one is returned.
        /// </summary>
        private static string FindProjectFile(string _directory)
        {
            string projectFile = null;
            FileSystem.GetDirectoryEntries(_directory, "*.yyp", SearchOption.TopDirectoryOnly, (object _result, object _userData) =>
            {
                var projects = _result as string[];
                if (projects.Length > 0)
                {
                    projectFile = projects[0];
                }
            }).wait();

            return projectFile;
        }

        /// <summary>
        /// Success is decided only by whether a project object came back; the analytics flag from
        /// ImportPackage is passed through.
        /// </summary>
        private void OpenPackageProject(string _packageProjectFilePath, string _destProjectFilePath, JobResultCallback _cb)
        {
            ProjectManager.OpenNewProjectFromPackage(_packageProjectFilePath, _destProjectFilePath, (GMProject _project) => 
            {
                bool bSuccess = (_project != null);
                _cb(bSuccess);
            }, m_bSendProjectOpenAnalytic);
        }

        /// <summary>
        /// Fails the job without loading anything when the extracted folder holds no .yyp.
        /// </summary>
        private void LoadPackageProject(string _packageProjectDir, JobResultCallback _cb)
        {
            string projectFile = FindProjectFile(_packageProjectDir);
            if (projectFile == null)
            {
                Console.WriteLine("FAIL - no .yyp file");

                _cb(false);
                return;
            }

            // The static ImportLoad flag is set only for the length of this load and reset
            // straight after, so later loads are unaffected.
            ProjectInfo.ImportLoad = true;
            m_packageProject = CoreResourcesSupport.LoadProjectVERSIONED(projectFile);
            ProjectInfo.ImportLoad = false;

            _cb(m_packageProject != null);
        }

        /// <summary>
        /// Either opens the package as a new project at NewProjectPath or copies resources from
        /// m_packageProject into the current project. In the merge branch the callback is invoked
        /// once, after the finally block.
        /// </summary>
        private void ImportSelectedAssets(string _packageProjectFilePath, JobResultCallback _cb)
        {
            if (!string.IsNullOrWhiteSpace(NewProjectPath))
            {
                // YYMPS imports pass the extract folder rather than a file, so when the path is
                // not an existing file the .yyp is searched for inside it.
                if (FileSystem.FileExists(_packageProjectFilePath).wait() != FileError.eOK)
                {
                    string projectFile = FindProjectFile(_packageProjectFilePath);
                    if (projectFile == null)
                    {
                        Console.WriteLine("FAIL - no .yyp file");
                        _cb.Invoke(false);
                        return;
                    }
                    _packageProjectFilePath = projectFile;
                }

                OpenPackageProject(_packageProjectFilePath, NewProjectPath, _cb);
            }
            else
            {
                List<ResourceBase> resources;

                if (m_bImportAllAssets)
                {
                    // Import all assets:
                    resources = m_packageProject.GetProjectResources((IEnumerable<ResourceBase> _in) =>
                    {
                        return _in.Where((ResourceBase _resId) =>
                        {
                            ResourceBase resource = _resId as ResourceBase;
                            return !(resource is GMAudioGroup) &&
                                   !(resource is GMTextureGroup) &&
                                   !(resource is GMFolder) &&
                                   (resource != m_packageProject);
                        });
                    }, false).ToList();
                }
                else
                {
                    resources = SelectedResources;
                }

                bool bResult = true;
                string errorMessage = null;
                // This could take a while so pause watcher and unpause after import:
                bool bWasFileWatcherEnabled = ProjectInfo.Current?.Watcher?.Enabled == true;
                try
                {
                    List<GMProject.CopyInfo> copyInfoList = new List<GMProject.CopyInfo>();
                    // ImportResources adds an entry to copyInfoList for each resource file copy
                    // that did not succeed.
                    List<ResourceBase> importedResources = ProjectInfo.Current.ImportResources(resources,
                                                                                                m_packageProject,
                                                                                                null,
                                                                                                copyInfoList);
                    if (copyInfoList.Any())
                    {
                        if (bWasFileWatcherEnabled)
                        {
                            ProjectInfo.PauseFileWatcher(true);
                        }

                        Log.WriteLine(eLog.Default, "PackageImporter: retrying failed resource file copies...");
                        // Gives at most three retry rounds: --tries yields 2, 1 and 0, which pass,
                        // then -1, which stops the loop; each round waits 100 ms first.
                        int tries = 3;
                        while (copyInfoList.Any() && --tries >= 0)
                        {
                            // Give a bit of time to settle and try again
                            System.Threading.Thread.Sleep(100);
                            // Iterates a snapshot because successful entries are removed from
                            // copyInfoList inside the loop.
                            var failed = copyInfoList.ToList();
                            foreach (var copyInfo in failed)
                            {
                                bool bRetryresult = copyInfo.Resource.CopyResourceFiles(copyInfo.Src, copyInfo.Dst, copyInfo.DestProjectIsPrefab);
                                Log.WriteLine(eLog.Default, "Retry result:{0} for: {1}", bRetryresult, copyInfo.Resource.GetHostedFilePath());
                                if (bRetryresult)
                                {
                                    copyInfoList.Remove(copyInfo);
                                }
                            }
                        }
                        // Copies still failing after the retries are only listed on the console;
                        // they do not make the import fail.
                        if (copyInfoList.Count > 0)
                        {
                            // Drill down on the problem:
                            StudioConsole.WriteLine("WARNING: Some resources failed to copy resource files:");
                            foreach (var copyInfo in copyInfoList)
                            {
                                StudioConsole.WriteLine("\t" + copyInfo.Resource.GetHostedFilePath());
                            }
                        }
                    }

                    // For tutorial projects, included files under the two tutorial prefixes are
                    // also copied directly from the package folder into the project folder.
                    if (m_packageProject.MetaData.ContainsKey("TutorialProject"))
                    {
                        var items = importedResources.Where(_i => _i.GetType() == typeof(GMIncludedFile)).ToList();
                        foreach (ResourceBase resource in items)
                        {
                            GMIncludedFile i = resource as GMIncludedFile;
                            if (i.filePath.StartsWith("datafiles/Tutoria.Resources") || i.filePath.StartsWith("datafiles/TutorialContent"))
                            {
                                string projectDir = MacroExpansion.Expand(DefaultMacros.ProjectDir);
                                // The datafiles/ prefix is dropped on the source side only. For
                                // filePath datafiles/TutorialContent/img and name a.png, the
                                // source is package/TutorialContent/img/a.png and the destination
                                // is projectDir/datafiles/TutorialContent/img/a.png.
                                string srcPath = FileAPIPath.Combine(_packageProjectFilePath, i.filePath.Replace("datafiles/", ""), i.name);
                                string dstPath = FileAPIPath.Combine(projectDir, i.filePath, i.name);
                                // Both paths must resolve inside their base folders, so entries
                                // whose names climb out with .. are skipped and not copied.
                                if (!IsPathInsideDirectory(srcPath, _packageProjectFilePath) || !IsPathInsideDirectory(dstPath, projectDir))
                                {
                                    Log.WriteLine(eLog.Default, "PackageImporter: skipping included file outside of its folder: {0}", i.name);
                                    continue;
                                }
                                FileIO.CopyFile(srcPath, dstPath);
                            }
                        }
                    }
                }
                catch (Exception _ex)
                {
                    // An error occurred while importing the resources!
                    bResult = false;
                    // Any exception ends the merge as a failure; its message is passed to the
                    // callback and reaches the error dialog in ImportComplete.
                    errorMessage = _ex.Message;
                }
                finally
                {
                    if (bWasFileWatcherEnabled)
                    {
                        ProjectInfo.PauseFileWatcher(false);
                    }
                }

                _cb.Invoke(bResult, errorMessage);
            }
        }

        /// <summary>
        /// Resolves both paths in full and compares them case-insensitively. Base C:\pkg becomes
        /// C:\pkg\, so C:\pkg\a\b is inside, C:\pkg\..\x resolves to C:\x and is outside, and
        /// C:\pkgOther is outside thanks to the trailing separator. An empty base means the current
        /// directory.
        /// </summary>
        private static bool IsPathInsideDirectory(string _path, string _baseDir)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(_baseDir) ? "." : _baseDir)
                                  .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(_path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An ErrorResult has its message key looked up as a localized string and formatted with
        /// its arguments; any other object is returned as a string, or null.
        /// </summary>
        private static string GetErrorMessage(object _obj)
        {
            var errResult = _obj as ErrorResult;
            if (errResult != null)
            {
                string msg = Core.Utils.Language.GetString(errResult.Message);
                if (errResult.MessageArgs != null && errResult.MessageArgs.Length > 0)
                {
                    msg = string.Format(msg, errResult.MessageArgs);
                }
                return msg;
            }
            return _obj as string;
        }

        /// <summary>
        /// Extracts synchronously and reports success or failure to the job callback.
        /// </summary>
        private void ExtractPackage(string _zipFile, string _destDir, JobResultCallback _result)
        {
            _zipFile = MacroExpansion.Expand(_zipFile);

            Log.WriteLine(eLog.Default, "Extracting package: {0} to: {1}", _zipFile, _destDir);

            // determine the archive type from the filename.
            System.String archiveFile = _zipFile;
            // Any archive that ZipUtil does not recognise as zip is handed to the 7z extractor.
            ZipUtil.ArchiveType archiveType = ZipUtil.ArchiveType.Seven7;
            
            if ( ZipUtil.IsZipFile (archiveFile) )
            {
                archiveType = ZipUtil.ArchiveType.Zip;
            }

            string extractError = string.Empty;
            bool bSuccess = false;
            switch ( archiveType )
            {
                case ZipUtil.ArchiveType.Seven7:
                    {
                        bSuccess = ZipUtil.Extract7zArchive(archiveFile, _destDir, ref extractError);
                        break;
                    }

                case ZipUtil.ArchiveType.Zip:
                    {
                        bSuccess = ZipUtil.ExtractZipArchive(archiveFile, _destDir, ref extractError);
                        break;
                    }
            }

            Log.WriteLine(eLog.Default, "Extract Complete:success={0}", bSuccess);
            ErrorResult errorResult = null;
            if (!bSuccess)
            {
                // The extractor's own error text travels with the localized key as its argument.
                errorResult = new ErrorResult("Marketplace_Package_ExtractFailed", extractError);
            }
            _result.Invoke(bSuccess, errorResult);
        }


        /// <summary>
        /// Verification checks the contents of the package matches the file hash and file size 
        /// contained in the package's manifest file.
        /// </summary>
        private void VerifyPackage(string _packageExtractDir, JobResultCallback _result)
        {
            // A signature is required only for packages not from the marketplace; with no asset
            // set, none is required.
            bool bRequireSignature = m_asset != null && !m_asset.FromMarketplace;
            PackageManifest manifest = new PackageManifest();
            manifest.VerifyManifest("yymanifest.xml", _packageExtractDir, bRequireSignature,
                                    (bool _success, object _str) =>
                                    {
                                        // Failure is reported with a bare message key rather than
                                        // an ErrorResult; progress updates are ignored.
                                        string errMsg = _success ? null : "Marketplace_Package_VerifyError";
                                        _result.Invoke(_success, errMsg);
                                    },
                                    (float _progressPercent) => 
                                    {
                                    }
                                  );
        }
        
        // Deserialize assetpackage.yy
        private void ReadPackageFile(JobResultCallback _result)
        {
            // Read from the top of the extract folder, where IdentifyPackageType also looks for
            // it.
            var packageYYPath = FileAPIPath.Combine(m_tempExtractDir, "assetpackage.yy");
            FileSystem.ReadText(packageYYPath, (object _res, object _userData) =>
            {
                string error;
                AssetPackage assetPackage = Core.Utils.FileAPI.JsonHelper.Deserialize<AssetPackage>(_res as string, out error);
                if (assetPackage != null)
                {
                    m_assetPackage = assetPackage;
                    // A non-empty display name set by ImportPackage takes priority over the name
                    // inside the package.
                    if (String.IsNullOrEmpty(m_packageName))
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
            },
            (FileError _res, string _message, object _userData) =>
            {
                Log.WriteLine(eLog.Default, "Failed to find assetpackage.yy :{0}", _message);
                _result(false);
            }).wait();
        }

        /// <summary>
        /// Builds one import entry per resource listed in assetpackage.yy, with its path, type and
        /// view path, and imports them as one batch from the extract folder. The completion
        /// callback always reports success, whatever count is logged.
        /// </summary>
        private void ImportAllMVCAssets(JobResultCallback _result)
        {
            var importList = new List<ResourceManager.ResourceImportInfo>();
            foreach (var resource in m_assetPackage.resources)
            {
                var mvcInfo = new ResourceManager.ResourceImportInfo(resource.resourcePath, resource.resourceType, resource.viewPath);
                importList.Add(mvcInfo);
            }

            ResourceManager.ImportResourceBatch(m_tempExtractDir, importList,
                (float _progress) =>
                {
                },
                (int _importedCount) =>
                {
                    Log.WriteLine(eLog.Default, "Imported {0} resources successfully", _importedCount);
                    _result(true);
                }
             );
        }

        private void ImportComplete(bool _bSuccess, object _data)
        {
            // Closes the MVC project on every path, since YYMP and GMEZ imports leave one open if
            // they fail before conversion.
            IDE.CloseMVCProject();

            if (m_packageProject != null)
            {
                ProjectInfo.CloseProject(m_packageProject);
                m_packageProject.Delete();
                m_packageProject = null;
            }

            if (_bSuccess)
            {
                // On success the current project is saved before the caller's completion action
                // runs.
                CoreResourcesSupport.SaveProject(ProjectInfo.Current);
                Log.WriteLine(eLog.Default, "Import Completed successfully '{0}'", m_packageName);
                m_completionCallback?.Invoke();
            }
            else
            {
                // A failure of a job named SelectResources shows no error dialog; every other
                // failure does.
                if (m_jobQueue.FailedJob != "SelectResources")
                {
                    JobQueue.ShowErrorDialog("Marketplace_Package_ImportError", _data);
                }
            }

            DeleteTempDirectories();
            // Cleared last, after cleanup, so a new import cannot start while this one's state is
            // still in use.
            m_bImportInProgress = false;
        }


        // GMEZ/extension.gmx specific functions follow
        private string GMXExtensionName
        {
            // Strips two extensions from the .gmx path: MyExt.extension.gmx becomes
            // MyExt.extension and then MyExt. It is empty before ReadExtensionGMX has run.
            get
            {
                if (!String.IsNullOrEmpty(m_extensionGmxFile))
                {
                    return FileAPIPath.GetFileNameWithoutExtension(FileAPIPath.GetFileNameWithoutExtension(m_extensionGmxFile));
                }
                return string.Empty;
            }
        }

        // Find the extension's .gmx file in m_tempExtractDir
        private void ReadExtensionGMX(string _directory, JobResultCallback _jobResult)
        {
            // Only the first .extension.gmx in the top level is used.
            FileSystem.GetFiles(_directory, "*.extension.gmx", SearchOption.TopDirectoryOnly, (object _result, object _userData) =>
            {
                var extensions = _result as string[];
                if (extensions.Length > 0)
                {
                    m_extensionGmxFile = extensions[0];
                    m_extensionResourceList = ParseExtensionGMXFile(m_extensionGmxFile);

                    if (m_extensionResourceList != null)
                    {
                        _jobResult(true, null);
                    }
                    else
                    {
                        // A null list, meaning an unreadable or unparsable file, is reported with
                        // a plain message key string.
                        _jobResult(false, "Extension_Import_GMEZ_Missing");
                    }
                }
                else
                {
                    _jobResult(false, "Extension_Import_GMEZ_Missing");
                }
            },
            (FileError _result, string _message, object _userData) =>
            {
                _jobResult(false, new ErrorResult("Extension_Import_Error", _message));
            }).wait();
        }

        /// <summary>
        /// Reads the file synchronously. It returns null if the text is empty or LoadXml throws; an
        /// exception after the list is created is logged, and the list built so far is returned.
        /// </summary>
        private List<string> ParseExtensionGMXFile(string _gmxFile)
        {
            string fileText = null;
            FileSystem.ReadText(_gmxFile, (object _result, object _userData) =>
            {
                fileText = _result as string;
            }).wait();

            if (String.IsNullOrEmpty(fileText))
            {
                return null;
            }

            List<string> resourceList = null;
            try
            {
                var extensionDoc = new XmlDocument();
                // Do not resolve external entities or DTDs from the gmx
                extensionDoc.XmlResolver = null;  

                extensionDoc.LoadXml(fileText);

                resourceList = new List<string>();

                // Only direct children of the root extension element are visited, and only
                // Resource elements directly under IncludedResources are collected.
                XmlNodeList nodes = extensionDoc.SelectNodes("/extension/*");
                foreach (XmlNode node in nodes)
                {
                    // Found property
                    if (node.Name == "IncludedResources")
                    {
                        foreach (XmlNode resourceNode in node.ChildNodes)
                        {
                            if (resourceNode.Name == "Resource")
                            {
                                resourceList.Add(resourceNode.InnerText);
                            }
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.WriteLine(eLog.Default, "ParseExtensionGMXFile exception: " + _ex.ToString());
            }
            return resourceList;
        }

        private void ImportExtensionGMX(JobResultCallback _jobResult)
        {
            string strippedName = GMXExtensionName;
            // Each run of non-alphanumeric characters or underscores becomes one underscore, and a
            // leading digit gets an underscore prefix. For example My-Ext 2 becomes My_Ext_2, and
            // 3d tools becomes _3d_tools.
            Regex rx = new Regex("[\\W_]+"); // Any non-alphanumeric or underscore
            strippedName = rx.Replace(strippedName, "_");
            if (strippedName[0] >= '0' && strippedName[0] <= '9')
            {
                strippedName = "_" + strippedName;
            }

            // The compatibility flag is stored before success is checked, so it is available to
            // ImportExtensionGMXResources either way.
            GMXFile.LoadExtensionGMX(m_gmxFile, m_extensionGmxFile, strippedName, (bool _success, GMExtension_Controller _extension, bool _bAddCompat) =>
            {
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

        /// <summary>
        /// With listed resources, it imports them from extractDir/ExtName/Assets and reports
        /// success from the load-complete event, whatever that event's Success value is. With none,
        /// it adds compatibility scripts if requested and succeeds at once.
        /// </summary>
        private void ImportExtensionGMXResources(string _sourceDirectory, JobResultCallback _jobResult)
        {
            if (m_extensionResourceList != null && m_extensionResourceList.Count > 0)
            {
                EventHandler<GMXFile.LoadProgressArgs> onLoadProgress = (object _sender, GMXFile.LoadProgressArgs _args) =>
                {
                    Log.WriteLine(eLog.PluginDev, "Importing GMX: {0}/{1}", _args.FilesLoaded, _args.FilesTotal);
                };

                EventHandler<GMXFile.LoadCompleteArgs> onLoadComplete = (object _sender, GMXFile.LoadCompleteArgs _args) =>
                {
                    Log.WriteLine(eLog.Default, "GMX Import Succeeded:{0} loaded:{1} failed:{2}", _args.Success, _args.FilesLoaded, _args.FilesFailed);
                    _jobResult(true);
                };

                // The handlers attach to the GMXFile created fresh in ImportGMEZ, so they are not
                // shared with an earlier import.
                m_gmxFile.OnLoadProgress += onLoadProgress.Invoke;
                m_gmxFile.OnLoadComplete += onLoadComplete.Invoke;

                string baseDir = FileAPIPath.Combine(_sourceDirectory, GMXExtensionName);
                string ExtensionAssetsDir = FileAPIPath.Combine(baseDir, "Assets");

                m_gmxFile.ImportExtensionResources(m_extensionResourceList, ExtensionAssetsDir );
            }
            else
            {
                if ( m_bAddCompatibilityScripts )
                {
                    GMXFile.AddCompatibilityScripts(DefaultMacros.CompatibilityLibPath);
                }

                _jobResult(true, null);
            }
        }
    }
}
