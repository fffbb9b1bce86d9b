/*
 * Imports a marketplace package archive into the IDE by queuing steps on a JobQueue and running
 * them with ImportComplete as the final handler. The archive is extracted to a unique temp folder.
 * Its type is then either taken from the PackageInfo or guessed from the extracted files, after
 * which the manifest is verified. Type-specific jobs follow: a .yymps project is loaded or opened
 * directly, while .yymp and .gmez packages are first imported into an empty temporary MVC project
 * and converted. Jobs share state through instance fields, such as the temp paths, the parsed
 * package, the loaded package project and the extension data, so later jobs depend on earlier ones
 * having filled them. ImportComplete closes and deletes any leftover package project, saves on
 * success, optionally removes the temp folders and clears the in-progress flag.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using Core.CoreOS.FileAPI;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Core.CoreOS.Collections;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;

using SolbeTec.FileAPI;
using SolbeTec.GMX;
using SolbeTec.MVC;
using SolbeTec.MVCFormat;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using FileExtension = Core.CoreOS.Collections.tuple2<string, string>;

using GMExtension = ProjectTool.GMExtension;


using ProjectToolLib.Dev.LTS22.Asset.ResourcesLTS22;
using static System.Net.Mime.MediaTypeNames;
using System.Xml;
using static SolbeTec.Plugins.MiscPlugins.MarketplacePackage.PackageInfo;
using SolbeTec.Images;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// Handles one import at a time; every field below is reset or overwritten by the next
    /// ImportPackage call, so an instance can be reused after ImportComplete has run.
    /// </summary>
    internal class PackageImporter
    {
        /// <summary>
        /// Package being imported; IdentifyPackageType writes its PackageType and VerifyPackage
        /// reads FromMarketplace.
        /// </summary>
        PackageInfo m_asset;
        /// <summary>
        /// Starts as the DisplayName and falls back to the name inside assetpackage.yy when that is
        /// empty; used only in the success log.
        /// </summary>
        string m_packageName;
        /// <summary>
        /// Parsed assetpackage.yy, filled by ReadPackageFile and read by ImportAllMVCAssets, so
        /// that job order must hold.
        /// </summary>
        AssetPackage m_assetPackage;
        string m_progressType;
        /// <summary>
        /// Recreated on every ImportPackage call; ImportComplete reads its FailedJob to decide
        /// whether to show an error dialog.
        /// </summary>
        JobQueue m_jobQueue;


        /// <summary>
        /// Per-import root under the temp conversion path; the extract, mvc and converted folders
        /// below all live inside it.
        /// </summary>
        string m_tempRootDir;
        string m_tempExtractDir;
        string m_tempMVCDir;
        string m_tempConvertedDir;
        /// <summary>
        /// Empty MVC project created for .yymp and .gmez imports as the target that resources are
        /// imported into before conversion.
        /// </summary>
        string m_tmpMVCProjPath;
        /// <summary>
        /// Project loaded from the package or produced by conversion; whatever is still held here
        /// when the queue ends is closed and deleted by ImportComplete.
        /// </summary>
        GMProject m_packageProject;
        /// <summary>
        /// Invoked only when the whole queue succeeds.
        /// </summary>
        Action m_completionCallback;
        /// <summary>
        /// Set at the start of ImportPackage and cleared only at the end of ImportComplete; while
        /// set, further ImportPackage calls are ignored.
        /// </summary>
        bool m_bImportInProgress;
        const string kResourceSelectorImportLayout = "ResourceSelectorImport";

        /// <summary>
        /// True copies every resource of the package project except audio groups, texture groups,
        /// folders and the project itself; false copies SelectedResources.
        /// </summary>
        bool m_bImportAllAssets;
        /// <summary>
        /// Non-null means the package becomes a new project at this path instead of being merged
        /// into the current one.
        /// </summary>
        string m_destProjectFilepath;
        bool m_bSendProjectOpenAnalytic;
        /// <summary>
        /// When non-empty, ImportSelectedAssets opens the package project as a new project at this
        /// path instead of importing resources.
        /// </summary>
        public string NewProjectPath  = "";

        /// <summary>
        /// Used only when m_bImportAllAssets is false, so it must be filled before the
        /// ImportSelected job runs.
        /// </summary>
        public List<ResourceBase> SelectedResources;
        /// <summary>
        /// Full path of the first *.extension.gmx found at the top of the extracted package;
        /// GMXExtensionName is derived from it.
        /// </summary>
        private string m_extensionGmxFile;
        /// <summary>
        /// Inner texts of the Resource elements under IncludedResources; null when the .gmx could
        /// not be read or parsed.
        /// </summary>
        private List<string> m_extensionResourceList;
        private GMXFile m_gmxFile;
        /// <summary>
        /// Reported by LoadExtensionGMX; acted on only in the branch of ImportExtensionGMXResources
        /// where no included resources exist.
        /// </summary>
        private bool m_bAddCompatibilityScripts;

        /// <summary>
        /// Does nothing; all state is set by ImportPackage.
        /// </summary>
        public PackageImporter()
        {            
        }

        /// <summary>
        /// Builds the temp layout root/extract, root/mvc and root/converted, waiting on every call
        /// so that the folders exist before any job runs.
        /// </summary>
        void CreateTempDirectories(string _packageName)
        {
            // The 8-character GUID prefix makes the root unique per import, e.g. package "MyPack"
            // gives "MyPack_3f2a9c1d" under the temp conversion path; macros are expanded
            // afterwards.
            m_tempRootDir = FileAPIPath.Combine(DefaultMacros.TempConversionPath, _packageName) + "_" + Guid.NewGuid().ToString().Substring(0, 8);
            m_tempRootDir = MacroExpansion.Expand(m_tempRootDir);
            // Any leftover folder with the same name is removed before recreating it empty.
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
        /// Removes the temp root only in one-shot tool runs whose CLEANUP global argument is "true"
        /// in any letter case; in every other case the temp folders are left on disk.
        /// </summary>
        void DeleteTempDirectories()
        {
            // Skips cleanup when no temp root was ever created.
            if (!string.IsNullOrWhiteSpace(m_tempRootDir))
            {
                if (GMTool.GMTool.IsOneShot)
                {
                    if ("TRUE" == GMTool.GMTool.GlobalArguments[ProjectTool.Commands.GlobalArgs.CLEANUP].Value.ToUpper())
                    {
                        // Not waited on, unlike the deletes in CreateTempDirectories.
                        FileSystem.DeleteDirectory(m_tempRootDir);
                    }
                }
            }
        }

        /// <summary>
        /// Entry point; stores the arguments in fields because the jobs read them later, builds the
        /// queue and starts it with ImportComplete as the final handler.
        /// </summary>
        internal void ImportPackage(PackageInfo _asset, bool _bImportAllAssets, Action _onComplete = null, string _newProjectFilepath = null, bool _sendProjectOpenAnalytic = true)
        {
            // A second call during an import returns without queuing anything and without invoking
            // _onComplete.
            if (m_bImportInProgress)
                return;
            m_bSendProjectOpenAnalytic = _sendProjectOpenAnalytic;
            m_bImportAllAssets = _bImportAllAssets;
            m_destProjectFilepath = _newProjectFilepath;
            m_bImportInProgress = true;

            m_asset = _asset;
            m_packageName = _asset.DisplayName;
            m_completionCallback = _onComplete;
            // Temp folder names use PackageName, while m_packageName above uses DisplayName.
            CreateTempDirectories(_asset.PackageName);

            // Create a job queue to import the assets - allows us to do it in steps
            m_jobQueue = new JobQueue();
            m_jobQueue
                .AddJob("ExtractPackage", (JobResultCallback _result) =>
                {
                    ExtractPackage(_asset.LocalFilename, m_tempExtractDir, _result);
                });

            // unknown package type, add a job to figure it out from the files
            if (_asset.PackageType == Plugins.MiscPlugins.MarketplacePackage.PackageInfo.ePackageType.NONE)
            {
                m_jobQueue.AddJob("IdentifyPackageType", (JobResultCallback _cb) =>
                {
                    IdentifyPackageType(_cb);
                });
            }
            else
            {
                // Type is already known, so the type's jobs are queued now rather than from
                // IdentifyPackageType.
                AddImportJobs(m_asset, m_destProjectFilepath);
            }

            // ImportComplete receives the overall success flag and the data of the failing job.
            m_jobQueue.Run(ImportComplete);
        }

        /// <summary>
        /// Adds VerifyPackage, then the job set for one package type; for any other type only
        /// verification is queued and a verbose log line is written.
        /// </summary>
        void AddImportJobs(PackageInfo _asset, string _newProjectFilepath)
        {
            m_jobQueue.AddJob("VerifyPackage", (JobResultCallback _cb) =>
            {
                VerifyPackage(m_tempExtractDir, _cb);
            });

            if (_asset.PackageType == PackageInfo.ePackageType.YYMPS)
            {
                ImportYYMPS(_asset, _newProjectFilepath);
                return;
            }

            if (_asset.PackageType == PackageInfo.ePackageType.YYMP)
            {
                ImportYYMP(_asset, _newProjectFilepath);
                return;
            }

            if (_asset.PackageType == PackageInfo.ePackageType.GMEZ)
            {
                ImportGMEZ(_asset, _newProjectFilepath);
                return;
            }

            Log.WriteLine(eLog.Verbose, "Import package of unknown type:", _asset.LocalFilename);
        }
          

        /// <summary>
        /// Picks the package type from the top-level extracted file names in a fixed priority: any
        /// .yyp gives YYMPS, then assetpackage.yy gives YYMP, then any .extension.gmx gives GMEZ,
        /// otherwise the job fails. An archive holding both game.yyp and assetpackage.yy is
        /// therefore treated as YYMPS.
        /// </summary>
        void IdentifyPackageType(JobResultCallback _jobResult)
        {
            // The type's jobs are added before this job reports success, so they are already
            // queued when the queue moves on.
            Action<PackageInfo.ePackageType> setPackageType = (PackageInfo.ePackageType _ptype) =>
            {
                // We've figured out the package type, now we can complete the import work
                m_asset.PackageType = _ptype;
                AddImportJobs(m_asset, m_destProjectFilepath);
                _jobResult(true);
            };

            // The best guess is that we're looking for a .yyp file
            FileSystem.GetFiles(m_tempExtractDir, "*.*", System.IO.SearchOption.TopDirectoryOnly, (_result, _userData) =>
            {
                // Only file names are compared, case-insensitively, so a .yyp in a subfolder is
                // not seen.
                var files = (_result as string[]).Select(_f => FileAPIPath.GetFileName(_f)).ToList();
                if (files.Find(_fname => _fname.EndsWith(".yyp", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.YYMPS);
                    return;
                }

                // Look for .yy files, indicating MVC
                if (files.Find(_fname => _fname.Equals("assetpackage.yy", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.YYMP);
                    return;
                }

                // Look for a .extension.gmx file
                if (files.Find(_fname => _fname.EndsWith(".extension.gmx", StringComparison.OrdinalIgnoreCase)) != null)
                {
                    setPackageType(PackageInfo.ePackageType.GMEZ);
                    return;
                }

                // None of the three markers was found.
                _jobResult(false, new ErrorResult("Marketplace_Package_UnknownPackageType"));

            }, (FileError _result, string _message, object _userData) =>
            {
                // Listing the extract folder failed; the file system message is passed as the
                // error argument.
                _jobResult(false, new ErrorResult("Marketplace_Package_GenericError", _message));
            }).wait();
        }

        //import a .yymps asset package
        void ImportYYMPS(PackageInfo _asset, string _newProjectFilepath)
        {
            //if we have a specific project filepath we will open that
            if (_newProjectFilepath != null)
            {
                // With a destination path the extracted project is opened as a new project at that
                // path; nothing is merged into the current project.
                m_jobQueue.AddJob("OpenPackageProject", (JobResultCallback _cb) =>
                {
                    var packageProjFile = FindProjectFile(m_tempExtractDir);
                    OpenPackageProject(packageProjFile, _newProjectFilepath, _cb);
                });
                return;
            }

            // Without a destination the package project is loaded, then its resources are copied
            // into the current project; ImportSelectedAssets receives the extract folder here, not
            // a .yyp file.
            m_jobQueue
                .AddJob("LoadProject", (JobResultCallback _cb) =>
                {
                    LoadPackageProject(m_tempExtractDir, _cb);
                })
                .AddJob("ImportSelected", (JobResultCallback _cb) =>
                {
                    ImportSelectedAssets(m_tempExtractDir, _cb);
                });
        }

        void ImportYYMP(PackageInfo _asset, string _newProjectFilepath)
        {
            // Create an empty MVC project in TEMP for importing and converting
            m_tmpMVCProjPath = FileAPIPath.Combine(m_tempMVCDir, "mvc.yyp");
            // Created while the jobs are being queued, so it exists before ReadPackageFile and
            // ImportAllAssets run.
            ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);

            bool bIsReplacingMainProject = (_newProjectFilepath != null);


            // Parses assetpackage.yy, then imports every listed resource into the temporary MVC
            // project.
            m_jobQueue
                .AddJob("ReadPackageFile", ReadPackageFile)
                .AddJob("ImportAllAssets", ImportAllMVCAssets);
            // If we are replacing the main project then convert the mvc to a temp new project file
            // When the job completes it will load that project and delete the one
            // we created here.
            if (bIsReplacingMainProject)
            {
                // Converts straight to the destination path and opens the result as the current
                // project.
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) =>
                {
                    ConvertMVCProject(_newProjectFilepath, true, _cb);
                });
            }
            // Not replacing main project, we don't want to blow away the current project when we convert to GMS
            else
            {
                // Converted output goes inside the temp folder so the current project is not
                // overwritten.
                string outputProjectPath = Path.Combine(m_tempConvertedDir, "converted.yyp");
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) =>
                {
                    ConvertMVCProject(outputProjectPath, false, _cb);
                })
                .AddJob("ImportSelected", (JobResultCallback _cb) =>
                {
                    // Receives a .yyp file path here, unlike the YYMPS path, which passes a
                    // folder.
                    ImportSelectedAssets(outputProjectPath, _cb);
                });
            }
        }

        /// <summary>
        /// Loads a GameMaker extension from the .extension.gmx, imports its included resources,
        /// then converts the MVC project the same way as a .yymp package.
        /// </summary>
        void ImportGMEZ(PackageInfo _asset, string _newProjectFilepath)
        {
            // Import .gmex, convert .gmex to mvc, then convert mvc

            m_gmxFile = new GMXFile();

            m_tmpMVCProjPath = FileAPIPath.Combine(m_tempMVCDir, "mvc.yyp");
            // Created at queue time, before the extension jobs run.
            ResourceManager.CreateEmptyMVCProject(m_tmpMVCProjPath);

            bool bIsReplacingMainProject = (_newProjectFilepath != null);

            m_jobQueue
                .AddJob("ReadExtensionGMX", (JobResultCallback _cb) =>
                {
                    ReadExtensionGMX(m_tempExtractDir, _cb);
                })
                .AddJob("ImportExtensionGMX", ImportExtensionGMX)
                .AddJob("ImportGMXResources", (JobResultCallback _cb) =>
                {
                    ImportExtensionGMXResources(m_tempExtractDir, _cb);
                });

            // If we are replacing the main project then convert the mvc to a temp new project file
            // When the job completes it will load that project and delete the one
            // we created here.
            if (bIsReplacingMainProject)
            {
                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) =>
                {
                    ConvertMVCProject(_newProjectFilepath, true, _cb);
                });
            }
            // Not replacing main project, we don't want to blow away the current project when we convert to GMS
            else
            {
                string outputProjectPath = Path.Combine(m_tempConvertedDir, "converted.yyp");

                m_jobQueue.AddJob("ConvertMVCProject", (JobResultCallback _cb) =>
                {
                    ConvertMVCProject(outputProjectPath, false, _cb);
                })
                .AddJob("ImportSelected", (JobResultCallback _cb) =>
                {
                    ImportSelectedAssets(outputProjectPath, _cb);
                });
            }
        }

        /// <summary>
        /// Runs the MVC-to-project conversion into _outputProjectPath; the MVC project is closed on
        /// every completion. On failure the job fails without error data. On success the converted
        /// project is either opened as the current project or kept in m_packageProject for
        /// ImportSelectedAssets to copy from and for ImportComplete to delete.
        /// </summary>
        void ConvertMVCProject(string _outputProjectPath, bool bOpenConvertedProject, JobResultCallback _cb)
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
                    CoreResourcesSupport.LoadProjectLTS22(ProjectInfo.GetProjectPath(m_packageProject));
                    //needed to delete the MVC temporary project file.
                    m_packageProject.Delete();
                    // Cleared so ImportComplete does not close or delete it a second time.
                    m_packageProject = null;
                }
                _cb(true);
            });
        }

        /// <summary>
        /// Returns the first top-level .yyp in the folder, or null when none is found; wait makes
        /// the listing finish before projectFile is read.
        /// </summary>
        static string FindProjectFile(string _directory)
        {
            string projectFile = null;
            FileSystem.GetDirectoryEntries(_directory, "*.yyp", System.IO.SearchOption.TopDirectoryOnly,
                (object _result, object _userData) =>
                {
                    var jsonFiles = _result as string[];
                    if (jsonFiles.Length > 0)
                        projectFile = jsonFiles[0];
                }).wait();
            return projectFile;
        }

        /// <summary>
        /// The job succeeds only when a project object comes back.
        /// </summary>
        void OpenPackageProject(String _packageProjectFilePath, string _destProjectFilePath, JobResultCallback _cb)
        {
            ProjectManager.OpenNewProjectFromPackage(_packageProjectFilePath, _destProjectFilePath, (GMProject _project) =>
            {
                bool success = (_project != null);
                _cb(success);
            }, m_bSendProjectOpenAnalytic);
        }

        /// <summary>
        /// Loads the package's .yyp through the LTS22 loader; the job fails when no .yyp exists or
        /// loading returns null.
        /// </summary>
        void LoadPackageProject(String _packageProjectDir, JobResultCallback _cb)
        {
            var ProjectFile = FindProjectFile(_packageProjectDir);
            bool success = false;
            if (ProjectFile == null)
            {
                Console.WriteLine("FAIL - no .yyp file");
                _cb(false);
                return;
            }

            // Load the project - this load the contents of the yyp file into the open project.
            // So the open project becomes the project of the package
            ProjectInfo.ImportLoad = true;
            m_packageProject = CoreResourcesSupport.LoadProjectLTS22(ProjectFile);
            // ImportLoad is set only for the duration of this load call.
            ProjectInfo.ImportLoad = false;
            
            success = (m_packageProject != null);
            _cb(success);
        }

        /// <summary>
        /// Either opens the package project as a new project (when NewProjectPath is set) or merges
        /// resources into the current project. For the merge, file copies that failed are retried,
        /// tutorial included files get extra copies, and any exception turns into a failed result
        /// carrying its message.
        /// </summary>
        void ImportSelectedAssets(string _packageProjectFilePath, JobResultCallback _cb)
        {
            if (!string.IsNullOrWhiteSpace(NewProjectPath))
            {
                // FileExists does not return OK for the extract folder passed by the YYMPS path,
                // so that folder is searched for its .yyp instead.
                var Exists= FileSystem.FileExists(_packageProjectFilePath).wait();
                if (Exists != FileError.OK) 
                { 
                   var FileSearch= FindProjectFile(_packageProjectFilePath);
                   if (FileSearch == null)
                   {
                       Console.WriteLine("FAIL - no .yyp file");
                       _cb(false);
                       return;
                   }
                   _packageProjectFilePath = FileSearch;
                }

                OpenPackageProject(_packageProjectFilePath, NewProjectPath, _cb);
                return;
            }


            // Returns a list of Resourcebase we asked to import, which might not be those in project.Resources
            List<ResourceBase> importResouces;
            if (m_bImportAllAssets)
            {
                // Asks the package project for its resources minus audio groups, texture groups,
                // folders and the project itself.
                importResouces =
                    m_packageProject.GetProjectResources(_in => _in.Where(_resId =>
                    {
                        var r = _resId;
                        return !(r is GMAudioGroup) && !(r is GMTextureGroup) && !(r is GMFolder) && r != m_packageProject;
                    }), false)
                    .ToList();
            }
            else
            {
                importResouces = SelectedResources as List<ResourceBase>;
            }

            bool success = true;
            string errorMessage = null;

            // Remembers whether the watcher was running; a missing current project or watcher
            // counts as disabled.
            bool wasEnabled = ProjectInfo.Current?.Watcher?.Enabled ?? false;
            try
            {
                List<GMProject.CopyInfo> failedCopies = new List<GMProject.CopyInfo>(); ;
                // ImportResources fills failedCopies with entries whose files could not be copied;
                // newResources is used below for the tutorial check.
                var newResources = ProjectInfo.Current.ImportResources(importResouces, m_packageProject, null, failedCopies);

                if (failedCopies.Any())
                {
                    // make sure our file watcher doesn't get messed up while we pause and wait for sync
                    if (wasEnabled)
                    {
                        ProjectInfo.PauseFileWatcher(true);
                    }

                    Log.WriteLine(eLog.Default, "PackageImporter: retrying failed resource file copies...");
                    // With 3 and a pre-decrement test, the loop runs at most three passes (3→2,
                    // 2→1, 1→0 pass; 0→-1 stops), each after a 100 ms sleep, and ends early once
                    // every copy succeeds.
                    int retries = 3;

                    while (failedCopies.Any() && --retries >= 0)
                    {
                        // wait a moment and retry
                        System.Threading.Thread.Sleep(100);

                        // Iterates over a snapshot because successful items are removed from
                        // failedCopies inside the loop.
                        foreach (GMProject.CopyInfo item in failedCopies.ToList())
                        {
                            bool result = GMProject.CopyResourceFiles(item.Resource, item.SrcProjectDir, item.DestProjectDir, item.OrigName);
                            Log.WriteLine(eLog.Default, "Retry result:{0} for: {1}", result, item.Resource.GetHostedFilePath());
                            if (result)
                            {
                                failedCopies.Remove(item);
                            }
                        }
                    }

                    // warn to console
                    if (failedCopies.Count > 0)
                    {
                        StudioConsole.WriteLine("WARNING: Some resources failed to copy resource files:");
                        foreach (var item in failedCopies)
                        {
                            StudioConsole.WriteLine("\t" + item.Resource.GetHostedFilePath());
                        }
                    }
                }
                // Check if the package was the tutorial assets pack
                // If it is, we also import the tutorial resources and sequences as well to allow the tutorial logic to be completed
                if (m_packageProject.MetaData.ContainsKey("TutorialProject"))
                {
                    // Exact type comparison, so subclasses of GMIncludedFile are not matched.
                    foreach (var newRes in newResources.Where(_i => _i.GetType() == typeof(GMIncludedFile)).ToList())
                    {
                        var incfile = newRes as GMIncludedFile;
                        if (incfile.filePath.StartsWith("datafiles/TutorialResources") || incfile.filePath.StartsWith("datafiles/TutorialContent"))
                        {
                            string projectDir = MacroExpansion.Expand(DefaultMacros.ProjectDir);
                            // The "datafiles/" prefix is dropped for the source but kept for the
                            // destination, e.g. filePath "datafiles/TutorialContent/Intro" and
                            // name "a.png" copies <package>/TutorialContent/Intro/a.png to
                            // <projectDir>/datafiles/TutorialContent/Intro/a.png.
                            string srcPath = FileAPIPath.Combine(_packageProjectFilePath, incfile.filePath.Replace("datafiles/", ""), incfile.name);
                            string destPath = FileAPIPath.Combine(projectDir, incfile.filePath, incfile.name);
                            // Files whose resolved source or destination falls outside its base
                            // folder, e.g. through "..", are skipped.
                            if (!IsPathInside(_packageProjectFilePath, srcPath) || !IsPathInside(projectDir, destPath))
                            {
                                Log.WriteLine(eLog.Default, "PackageImporter: skipping included file outside its folder: {0}", incfile.name);
                                continue;
                            }
                            FileIO.CopyFile(srcPath, destPath);
                        }
                    }
                }
            }
            catch (Exception _e)
            {
                success = false;
                errorMessage = _e.Message;
            }
            finally
            {
                // Resumes the watcher whenever it was enabled at the start, even when no retry
                // paused it.
                if (wasEnabled)
                {
                    ProjectInfo.PauseFileWatcher(false);
                }
            }

            _cb(success, errorMessage);
        }

        /// <summary>
        /// Resolves both paths to full form, with empty input meaning the current directory, and
        /// appends a separator to the base so that "C:\proj" does not match "C:\project2\x". The
        /// comparison ignores case, and the base folder itself is not counted as inside it.
        /// </summary>
        private static bool IsPathInside(string _baseDir, string _path)
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(_baseDir) ? "." : _baseDir);
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(_path) ? "." : _path);
            baseFull = Path.TrimEndingDirectorySeparator(baseFull) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Turns job error data into text: an ErrorResult's message key is localized and formatted
        /// with its arguments when any exist, a string is returned as is, and anything else gives
        /// null.
        /// </summary>
        static string GetErrorMessage(object _obj)
        {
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

        /// <summary>
        /// Expands macros in the archive path and extracts it with the zip extractor when IsZipFile
        /// says so, otherwise with the 7z extractor. On failure the job reports an ErrorResult
        /// carrying the extractor's error text.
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

            string error = string.Empty;
            bool success = false;
            switch (archiveType)
            {
                case ZipUtil.ArchiveType.Seven7:
                    success = ZipUtil.Extract7zArchive(_zipFile, _destDir, ref error);
                    break;

                case ZipUtil.ArchiveType.Zip:
                    success = ZipUtil.ExtractZipArchive(_zipFile, _destDir, ref error);
                    break;
            }

            Log.WriteLine(eLog.Default, "Extract Complete:success={0}", success);
            ErrorResult hr = success ? null : new ErrorResult("Marketplace_Package_ExtractFailed", error);
            _result(success, hr);
        }

        /// <summary>
        /// Checks yymanifest.xml in the extract folder; the third argument is true only for a
        /// package not from the marketplace, and false when m_asset is null. A failure reports a
        /// plain message key, not an ErrorResult, and progress updates are ignored.
        /// </summary>
        void VerifyPackage(string _packageExtractDir, JobResultCallback _result)
        {
            bool fillVerificationFail = false;
            if (m_asset != null)
            {
                fillVerificationFail = !m_asset.FromMarketplace;
            }

            PackageManifest manifest = new PackageManifest();
            manifest.VerifyManifest("yymanifest.xml", _packageExtractDir, fillVerificationFail, (bool _success, object _str) =>
            {
                var error = _success ? null : "Marketplace_Package_VerifyError";
                _result(_success, error);
            }, (float _progressPercent) =>
            {
            });
        }

        /// <summary>
        /// Reads and deserializes assetpackage.yy from the extract folder; a missing file or
        /// unparsable JSON fails the job, with the parser error discarded.
        /// </summary>
        void ReadPackageFile(JobResultCallback _result)
        {
            FileSystem.ReadText(FileAPIPath.Combine(m_tempExtractDir, "assetpackage.yy"), (object _res, object _userData) =>
            {
                string parseError;
                AssetPackage package = JsonHelper.Deserialize<AssetPackage>(_res as string, out parseError);
                if (package != null)
                {
                    m_assetPackage = package;
                    if (String.IsNullOrEmpty(m_packageName))
                    {
                        // A display name given by the caller takes precedence over the name in the
                        // file.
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
        /// Turns each entry of assetpackage.yy into a path, type and view-path import record and
        /// imports them as one batch from the extract folder; the job reports success whenever the
        /// batch calls back, whatever the count, and progress is ignored.
        /// </summary>
        void ImportAllMVCAssets(JobResultCallback _result)
        {
            List<ResourceManager.ResourceImportInfo> infoList = new List<ResourceManager.ResourceImportInfo>();
            foreach (ResourceItem r in m_assetPackage.resources)
            {
                ResourceManager.ResourceImportInfo info = new ResourceManager.ResourceImportInfo(r.resourcePath, r.resourceType, r.viewPath);
                infoList.Add(info);
            }

            ResourceManager.ImportResourceBatch(m_tempExtractDir, infoList,
                (float _progress) =>
                {
                }, (int _importedCount) =>
                {
                    Log.WriteLine(eLog.Default, "Imported {0} resources successfully", _importedCount);
                    _result(true);
                }
            );
        }

        /// <summary>
        /// Final queue handler, run on success or failure. It closes the MVC project and disposes
        /// of any package project still held, which is the case after a YYMPS load or a conversion
        /// that was not opened. It then saves and notifies on success, or shows an error dialog
        /// unless the failed job is named "SelectResources", cleans up the temp folders and allows
        /// the next import.
        /// </summary>
        void ImportComplete(bool _bSuccess, object _data)
        {
            IDE.CloseMVCProject();

            // Cleanup
            if (m_packageProject != null)
            {
                ProjectInfo.CloseProject(m_packageProject);
                m_packageProject.Delete();
                m_packageProject = null;
            }

            if (_bSuccess)
            {
                CoreResourcesSupport.SaveProject(ProjectInfo.Current);
                Log.WriteLine(eLog.Default, "Import Completed successfully '{0}'", m_packageName);
                m_completionCallback?.Invoke();
            }
            else if (m_jobQueue.FailedJob != "SelectResources")
            {
                JobQueue.ShowErrorDialog("Marketplace_Package_ImportError", _data);
            }


            DeleteTempDirectories();

            m_bImportInProgress = false;
        }

        // extension packages

        string GMXExtensionName
        {
            // Strips two extensions from the found file name, e.g. "MyExt.extension.gmx" →
            // "MyExt.extension" → "MyExt"; empty until ReadExtensionGMX has run.
            get
            {
                if (!string.IsNullOrEmpty(m_extensionGmxFile))
                {
                    return FileAPIPath.GetFileNameWithoutExtension(FileAPIPath.GetFileNameWithoutExtension(m_extensionGmxFile));
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Takes the first top-level *.extension.gmx, stores its path and parses its resource list;
        /// no file or an unreadable file fails the job with the same message key, and a listing
        /// error fails it with an ErrorResult.
        /// </summary>
        void ReadExtensionGMX(string _directory, JobResultCallback _jobResult)
        {
            FileSystem.GetFiles(_directory, "*.extension.gmx", System.IO.SearchOption.TopDirectoryOnly,
                (object _result, object _userData) =>
                {
                    string[] files = _result as string[];
                    if (files.Length > 0)
                    {
                        m_extensionGmxFile = files[0];
                        m_extensionResourceList = ParseExtensionGMXFile(m_extensionGmxFile);
                        if (m_extensionResourceList != null)
                        {
                            _jobResult(true);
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
                },
                (FileError _result, string _message, object _userData) =>
                {
                    _jobResult(false, new ErrorResult("Extension_Import_Error", _message));
                }
                ).wait();
        }

        // Returns the list of resource files in the <IncludedResources> node

        List<string> ParseExtensionGMXFile(string _gmxFile)
        {
            // read gmxfile
            string fileText = null;

            // The read is waited on and has no error handler, so a failed read leaves fileText
            // null.
            FileSystem.ReadText(_gmxFile,
                (object _result, object _userData) =>
                {
                    fileText = _result as string;
                }).wait();

            // Error reading file
            if (string.IsNullOrEmpty(fileText))
            {
                // Null tells ReadExtensionGMX that the file is unusable.
                return null;
            }

            // parse
            List<string> resources = null;
            try
            {
                // Clearing XmlResolver stops LoadXml from fetching external DTDs or entities.
                XmlDocument xmlDoc = new XmlDocument { XmlResolver = null };
                xmlDoc.LoadXml(fileText);

                // The list is created only after LoadXml succeeds, so malformed XML throws first
                // and the method returns null.
                resources = new List<string>();
                // Only direct children of the root <extension> are checked, e.g.
                // <extension><IncludedResources><Resource>spr_a</Resource></IncludedResources></extension>
                // yields ["spr_a"].
                XmlNodeList nodes = xmlDoc.SelectNodes("/extension/*");
                foreach (XmlNode node in nodes)
                {
                    if (node.Name == "IncludedResources")
                    {
                        foreach (XmlNode filenode in node.ChildNodes)
                        {
                            if (filenode.Name == "Resource")
                            {
                                resources.Add(filenode.InnerText);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLine(eLog.Default, "ParseExtensionGMXFile exception: "+ e.ToString());
            }

            return resources;
        }

        /// <summary>
        /// Makes the extension name usable as an identifier, then loads the extension into
        /// m_gmxFile. Runs of non-word characters or underscores become one "_", and a leading
        /// digit gets a "_" prefix, e.g. "3D-Audio Ext" → "3D_Audio_Ext" → "_3D_Audio_Ext".
        /// </summary>
        void ImportExtensionGMX(JobResultCallback _jobResult)
        {
            string extName = GMXExtensionName;

            Regex rgx = new Regex("[\\W_]+");
            extName = rgx.Replace(extName, "_");
            if (extName[0] >= '0' && extName[0] <= '9')
            {
                extName = "_" + extName;

            }

            GMXFile.LoadExtensionGMX(m_gmxFile, m_extensionGmxFile, extName, (bool _success, GMExtension_Controller _extension, bool _bAddCompat) =>
            {
                // Stored whether or not loading succeeded.
                m_bAddCompatibilityScripts = _bAddCompat;
                if (_success && _extension != null)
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
        /// Imports the extension's included resources from &lt;extract&gt;/&lt;extension
        /// name&gt;/Assets and reports success when loading completes, even if some files failed.
        /// With no included resources it adds compatibility scripts when LoadExtensionGMX asked for
        /// them, then reports success.
        /// </summary>
        void ImportExtensionGMXResources(string _sourceDirectory, JobResultCallback _jobResult)
        {
            if (m_extensionResourceList != null && m_extensionResourceList.Count > 0)
            {
                EventHandler<GMXFile.LoadProgressArgs> OnLoadProgress = (object _sender, GMXFile.LoadProgressArgs _args) =>
                {
                    Log.WriteLine(eLog.PluginDev, "Importing GMX: {0}/{1}", _args.FilesLoaded, _args.FilesTotal);
                };

                EventHandler<GMXFile.LoadCompleteArgs> OnLoadComplete = (object _sender, GMXFile.LoadCompleteArgs _args) =>
                {
                    Log.WriteLine(eLog.Default, "GMX Import Succeeded:{0} loaded:{1} failed:{2}", _args.Success, _args.FilesLoaded, _args.FilesFailed);

                    _jobResult(true);
                };
                // Handlers attach to the m_gmxFile created for this import, so they do not pile up
                // across imports.
                m_gmxFile.OnLoadProgress += OnLoadProgress;
                m_gmxFile.OnLoadComplete += OnLoadComplete;

                // E.g. extension "MyExt" reads its assets from <extract>/MyExt/Assets.
                string extensionFolder = FileAPIPath.Combine(_sourceDirectory, GMXExtensionName);
                string assetsFolder = FileAPIPath.Combine(extensionFolder, "Assets");

                m_gmxFile.ImportExtensionResources(m_extensionResourceList, assetsFolder);
            }
            else
            {
                if (m_bAddCompatibilityScripts)
                {
                    GMXFile.AddCompatibilityScripts(DefaultMacros.CompatibilityLibPath);
                }

                _jobResult(true);
            }
        }
    }
}
