using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using ProjectTool;
using ProjectTool.Commands;
using SolbeTec.Core.Utils;
using SolbeTec.Resources.ExecutableCommandFramework;
using Newtonsoft.Json;
using SolbeTec;
using System.Collections.Immutable;
using System.Xml.Linq;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Exports the selected resources of the current project into one package. One instance runs
    /// one export at a time, because the temp paths, the selected set and the export project are
    /// kept in fields that every job reads.
    /// </summary>
    public class PackageExporter
    {
        /// <summary>
        /// Name of the package file inside a .yymp file.
        /// </summary>
        internal const string kPackageFile = "assetpackage.yy";

        /// <summary>
        /// Name of manifest file inside a .yymp file.
        /// </summary>
        internal const string kManifestFile = "yymanifest.xml";

        //output directory name
        private string m_pkgDir;

        //Temp folder
        private string m_tempDir;

        // file name of the exported .yymp
        private string m_pkgFile;

        private string m_projectTypeName;

        private bool m_bPackageCreateInProgress;

        // project exported and used to generate package files
        private GMProject m_exportProject;

        // local package save path
        private string m_localPackageSavePath;

        // needed for thread locks
        private bool isExporting;
        private object m_exportLock = new object();

        //store all resources about to be exported
        private HashSet<ResourceBase> m_resourcesSet = new HashSet<ResourceBase>();

        // random number generator for unique temp folder names
        private static Random TempRandom = new Random();

        /// <summary>
        /// Constructor.
        /// </summary>
        public PackageExporter()
        {

        }

        private string MakePackagingDir(string _packageId)
        {
            // A random suffix gives each export its own temp folder under ConvRoot, for example
            // "package_48213". OnCreatePackageDone deletes this folder.
            m_tempDir = FileAPIPath.Combine(ProjectTool.Commands.FormatsCommand.ConvRoot, "package_" + TempRandom.Next());
            // The package folder sits inside the temp folder and is named after the last path
            // segment of the package id. Deleting m_tempDir therefore removes it as well.
            m_pkgDir = FileAPIPath.Combine(m_tempDir, FileAPIPath.GetFileName(_packageId));
            // Macros are expanded after combining, so m_pkgDir holds an expanded path for the jobs
            // that read it.
            m_pkgDir = MacroExpansion.Expand(m_pkgDir);

            FileIO.CreateFolder(m_pkgDir);
            Log.WriteLine(eLog.Verbose, "Created package dir:{0}", MacroExpansion.Expand(m_pkgDir));
            return m_pkgDir;
        }


        /// <summary>
        /// Deletes any file or folder already at the output path straight away. An earlier package
        /// is gone even if this export later fails. ZipPackage reads this path, so call this method
        /// before exporting.
        /// </summary>
        public void SetPackagePath(string _path)
        {
            m_localPackageSavePath = _path;
            if (File.Exists(_path))
            {
                File.Delete(_path);
            }
            if (Directory.Exists(_path))
            {
                Directory.Delete(_path, true);
            }
        }

        public void SelectAllResources(bool _isPrefab = false)
        {
            // Takes every resource except the project itself. Prefab exports also leave out
            // included files.
            m_resourcesSet = ProjectInfo.Current.GetProjectResources(_in => _in.Where(_res => _res != ProjectInfo.Current && (!_isPrefab || (_isPrefab && _res is not GMIncludedFile)))).ToHashSet();

            // add UI layers to resources list
            if (ProjectInfo.Current?.GetResourcesByType<GMRoomUI>()?.FirstOrDefault() is GMRoomUI uiRoom)
            {
                m_resourcesSet.UnionWith(uiRoom.GetUILayers());
                m_resourcesSet.Remove(uiRoom);
            }

            // Asset packages carry every folder, texture group and audio group. Prefab packages
            // carry only folders that have references.
            if (!_isPrefab)
            {
                m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Folders).ToHashSet();
                m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.TextureGroups).ToHashSet();
                m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.AudioGroups).ToHashSet();
            }
            else
            {
                m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Folders.Where(_res => _res.references.Any())).ToHashSet();
            }
        }

        /// <summary>
        /// Builds m_resourcesSet from include/exclude names, options and folder paths, then adds
        /// dependencies and parent folders. An export with no filters of any kind selects
        /// everything as an asset export.
        /// </summary>
        public void SelectResources(ProjectExportDetails _details)
        {
            // check for an empty asset
            if (_details.includes.Count == 0 && _details.excludes.Count == 0
                && _details.includedFolders.Count == 0 && _details.excludedFolders.Count == 0 && _details.options.Count == 0)
            {
                SelectAllResources();
                return;
            }

            m_resourcesSet = ProjectInfo.Current.GetProjectResources(_in =>
                _in.Where(_resId =>
                {
                    IResourceBase res = _resId;

                    // An empty include list lets every name through. Excludes always win, and the
                    // project resource is never selected. Names are compared case-insensitively.
                    if (_details.includes.Count == 0 || _details.includes.Contains(res.name, StringComparer.OrdinalIgnoreCase))
                    {
                        return !_details.excludes.Contains(res.name, StringComparer.OrdinalIgnoreCase) && res is not GMProject;
                    }
                    else
                    {
                        return false;
                    }
                })).ToHashSet();
          
            // add UI layers to resources list if they are in resource list
            if (ProjectInfo.Current?.GetResourcesByType<GMRoomUI>()?.FirstOrDefault() is GMRoomUI uiRoom)
            {
                // UI layers pass through the same include/exclude rules as other resources.
                m_resourcesSet = m_resourcesSet.Concat(uiRoom.GetUILayers().Where(res =>
                (_details.includes.Count == 0 || _details.includes.Contains(res.name, StringComparer.OrdinalIgnoreCase)) && !_details.excludes.Contains(res.name, StringComparer.OrdinalIgnoreCase)
                )).ToHashSet();
            }

            if (_details.options.Count != 0)
            {
                // "ALL" is only recognised as the first entry, and it is matched case-sensitively,
                // unlike the option names in the other branch.
                if ("ALL" == _details.options.First())
                {
                    m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Options).ToHashSet();
                }
                else
                {
                    List<GMOptionsBase> options = ProjectInfo.Current.Options.Where(_x => _details.options.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToList();
                    m_resourcesSet = m_resourcesSet.Concat(options).ToHashSet();
                }
            }

            //manage additional Folders selection here
            if (_details.includedFolders.Count != 0)
            {
                List<GMFolder> folders = ProjectInfo.Current.Folders.Where(_x => _details.includedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
                m_resourcesSet = m_resourcesSet.Concat(folders).ToHashSet();
            }
            // manage removal of folders
            if (_details.excludedFolders.Count != 0)
            {
                // Excluded folders are removed together with everything under them. Resources
                // named in includes are kept.
                List<GMFolder> folders = ProjectInfo.Current.Folders.Where(_x => _details.excludedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
                m_resourcesSet = m_resourcesSet.Except(folders).ToHashSet();
                foreach (GMFolder folder in folders)
                {
                    RecursiveFolderRemoval(folder, _details);
                }
            }

            // cache 
            List<ResourceBase> sortedList = new List<ResourceBase>();
            // iterate over all resources selected
            // +NOTE2 - for efficiency we only process dependencies of resources not processed during this expansion step
            //          so we do not process already accounted resources. Use of an indexed "for" loop is such that we may add resources to
            //          the end of "m_resourcesSet" during iteration.
            for (int rs = 0; rs < m_resourcesSet.Count; rs++)
            {
                ResourceBase resource = m_resourcesSet.ElementAt(rs);
                // A folder brings in its direct references. Subfolders among them are expanded in
                // later iterations, because the loop bound is read again each time.
                if (resource is GMFolder)
                {
                    //when exporting folders, make sure to include the files of the folder
                    m_resourcesSet = m_resourcesSet.Concat(resource.references).ToHashSet();
                }
                else
                {
                    // get project resources list
                    ImmutableArray<ResourceBase> deps = resource.GetExportDependencies(false);
                    // merge resources in list, avoiding duplicates
                    m_resourcesSet = m_resourcesSet.Concat(deps).ToHashSet();
                }
                // keep the parent folder of every resource
                if (resource.parent is GMFolder)
                {
                    // Parent folders are held back and merged only after the loop. This way they
                    // are not expanded, so a resource's siblings are not pulled in with it.
                    sortedList.Add(resource.parent);
                }
            }
            // This final pass drops anything named in excludes, even if it came in as a
            // dependency. Folders are exempt so the folder hierarchy stays intact.
            m_resourcesSet = m_resourcesSet.Concat(sortedList).Distinct().Where(_x => _x is GMFolder || !_details.excludes.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToHashSet();
        }

        /// <summary>
        /// Blocks until the whole job queue has finished. The dummy room must be added before
        /// MakeExportProject so that the export copy contains it.
        /// </summary>
        public void SaveAndCreateAssetPackage(ProjectExportDetails _details)
        {
            // intercept until problem with prefab is fixed
            m_bPackageCreateInProgress = true;

            // Create dummy room for ui layers to export
            // Note  this temp folder must be deleted once process is finished
            string tempFolderPath = AddUILayerDummyRoom(_details);

            // make a copy of project and populate only the resources selected
            GMProject exportProject = ProjectInfo.Current.MakeExportProject(m_resourcesSet);
            m_exportProject = exportProject;

            CreateAssetPackage(exportProject, ProjectInfo.Current, _details);

            // Clean up: the dummy room (the only room in the set when it was made) leaves the
            // project as well as its folder
            if (!string.IsNullOrEmpty(tempFolderPath))
            {
                ProjectManager.RemoveResourceFromProject(m_resourcesSet.OfType<GMRoom>().First());
                FileIO.DeleteFolder(tempFolderPath);
            }
            return;
        }

        /// <summary>
        /// Creates a dummy room for ui layers to export, uses one of the project's current rooms for instance creation order.
        /// </summary>
        /// <remarks>Relies in saving ui layer resources with a parent room for their path, so they have to be exported as a resource with a room arrangement</remarks>
        private string AddUILayerDummyRoom(ProjectExportDetails _details)
        {
            // Only prefab exports need the dummy room. Asset exports return null, so the caller
            // has nothing to delete.
            if (_details.packageType != ProjectExportDetails.ExportType.Prefab)
            {
                return null;
            }

            string folderPath = null;
            IEnumerable<GMRUILayer> uiLayers = m_resourcesSet.OfType<GMRUILayer>();
            // UI layers take their path from a parent room. A room is only made when layers are
            // selected and no room is.
            if (uiLayers.Any()
                && !m_resourcesSet.Any(_r => _r is GMRoom))
            {
                GMRoom dummyRoom = new GMRoom();
                HashSet<GMRInstance> exportedUIInstances = new HashSet<GMRInstance>(uiLayers.SelectMany(_uiLayer => _uiLayer.GetInstances(true)));
                GMRoom firstRoom = ProjectInfo.Current.FirstRoom;
                if (firstRoom != null)
                {
                    // Keeps the first room's creation order for the instances it holds, then
                    // appends the rest. For example, with a first room order of A,B,C and exported
                    // instances {C,A,D}, the result is A,C,D.
                    List<GMRInstance> instanceCreationOrderSubset = firstRoom.instanceCreationOrder.Where(_inst => exportedUIInstances.Contains(_inst)).ToList();
                    if (instanceCreationOrderSubset.Count < exportedUIInstances.Count)
                    {
                        IEnumerable<GMRInstance> diff = exportedUIInstances.Except(instanceCreationOrderSubset);
                        instanceCreationOrderSubset.AddRange(diff);
                    }
                    dummyRoom.instanceCreationOrder = new ResourceList<GMRInstance>(instanceCreationOrderSubset);
                }
                else
                {
                    dummyRoom.instanceCreationOrder = new ResourceList<GMRInstance>(exportedUIInstances);
                }

                // A distinct name avoids clashing with an existing resource.
                dummyRoom.name = ProjectInfo.Current.GetDistinctRenamedResourceName("dummyRoom");
                if (ProjectInfo.Current.AddResourceToProject(dummyRoom, ProjectInfo.Current, true, true))
                {
                    m_resourcesSet.Add(dummyRoom);
                    // Returns the dummy room's folder so the caller can delete it afterwards. The
                    // result is null when adding the room failed.
                    folderPath = FileIO.FolderName(FileAPIPath.Combine(ProjectInfo.Current.pathToProjectFolder, dummyRoom.path));
                    FileIO.CreateFolder(folderPath);
                }
                else
                {
                    Console.WriteLine("Failed to add " + dummyRoom.name);
                }
            }
            return folderPath;
        }

        //creates a project and packages it into a yymp file (zip file), with a manifest.xml file that wraps the project's root folder
        private void CreateAssetPackage(GMProject exportProject, GMProject srcProject, ProjectExportDetails _details)
        {
            //well the way this should work is that this function gives us a prepared
            //folder into which we can dump all the additional files that we need
            // i.e. the project folder and the manifest file
            string pkgDir = MakePackagingDir(DefaultMacros.PackageID);

            // Jobs run in the order they are added. Each job continues the queue by calling its
            // callback.
            JobQueue job = new JobQueue();

            switch (_details.packageType)
            {
                case ProjectExportDetails.ExportType.Prefab:
                    {
                        Dictionary<ResourceBase, List<ResourceBase>> prefabsWhitelist = new Dictionary<ResourceBase, List<ResourceBase>>();

                        // Each entry reads "prefab;dep1;dep2". The first name picks the prefab
                        // from the selected set, and the remaining names become its whitelist
                        // together with its dependent resources. For example, "objA;sprB" maps
                        // objA to sprB plus objA's dependents. An entry with only a prefab name
                        // gets an empty whitelist. Names match case-sensitively.
                        foreach (string set in _details.prefabs)
                        {
                            List<string> tempSet = set.Split(';').ToList();
                            var onlyPrefab = m_resourcesSet.FirstOrDefault(x => x.name == tempSet[0]);
                            if (onlyPrefab != null)
                            {
                                List<ResourceBase> deps = new List<ResourceBase>();

                                tempSet.Remove(onlyPrefab.name);
                                if (tempSet.Any())
                                {
                                    deps = m_resourcesSet.Where(x => tempSet.Contains(x.name)).ToList();
                                    deps = deps.Concat(onlyPrefab.GetDependentResources()).Distinct().ToList();
                                }
                                prefabsWhitelist[onlyPrefab] = deps;
                            }
                        }

                        exportProject.ExportPrefabs(prefabsWhitelist, true);
                        exportProject.mPrefabMetadata.Author = DefaultMacros.PublisherName;
                        exportProject.mPrefabMetadata.DisplayName = DefaultMacros.PackageName;
                        exportProject.mPrefabMetadata.PackageId = DefaultMacros.PackageID;
                        exportProject.mPrefabMetadata.Version = DefaultMacros.PackageVersion;
                        if (!string.IsNullOrWhiteSpace(DefaultMacros.PackageDescription))
                        {
                            // Turns literal backslash-r and backslash-n sequences from the macro
                            // into real line breaks.
                            string description = DefaultMacros.PackageDescription.Replace("\\r", "\r").Replace("\\n", "\n");
                            exportProject.mPrefabMetadata.Description = description;
                        }
                        // This name becomes the .yyp file name. For example, id "pkg" with version
                        // "1.2" gives "pkg-1.2.yyp".
                        exportProject.name = DefaultMacros.PackageID + "-" + DefaultMacros.PackageVersion;
                    }
                    break;

                case ProjectExportDetails.ExportType.Asset:
                    {
                        exportProject.name = DefaultMacros.PackageName;

                        // set up project meta data needed for asset packages - need to be unique to prefabs
                        ResourceDictionary<string, string> meta = exportProject.MetaData ?? new ResourceDictionary<string, string>();
                        string type = "Asset";
                        meta["PackageType"] = type;
                        meta["PackageName"] = DefaultMacros.PackageName;
                        meta["PackageID"] = DefaultMacros.PackageID;
                        meta["PackagePublisher"] = DefaultMacros.PublisherName;
                        meta["PackageVersion"] = DefaultMacros.PackageVersion;

                        exportProject.MetaData = meta;
                        break;
                    }
            }

            // set path
            exportProject.SerialiserSetpathToYYP(Path.Combine(pkgDir, exportProject.name + ".yyp"));
            exportProject.project = exportProject;//make sure the project is correct!

            // Save changes in project
            isExporting = true;
            exportProject.PackageExportSave = true;

            #region Build operation queue

            // Add a job to copy all the resource files into the exportable project
            job.AddJob("CopyProjectFiles", (cb) =>
            {
                CopyProjectFiles(exportProject, srcProject, pkgDir);
                cb(true, null);    // no errors
            });

            // Local Project Prefabs (if any) move to export project
            if (_details.localPrefabs)
            {
                job.AddJob("CopyLocalPrefabs", (cb) =>
                {
                    CopyLocalPrefabs(srcProject, pkgDir);
                    cb(true, null);    // no errors
                });
            }

            // Move all prefabs referenced by project assets 
            if (_details.bundleAllPrefabs)
            {
                job.AddJob("BundleAllPrefabs", (cb) =>
                {
                    BundleAllPrefabs(exportProject, pkgDir);
                    cb(true, null);    // no errors
                });
            }

            // With neither prefab option, any prefabs folder in the package is deleted so that
            // packages do not nest.
            if (!_details.localPrefabs && !_details.bundleAllPrefabs)
            {
                // Clean out any residual .yymps from export project to prevent nesting.
                job.AddJob("RemovingPrefabs", (cb) =>
                {
                    RemovingPrefabs(pkgDir);
                    cb(true, null); // no errors
                });
            }

            // Add a job to save the project to exportable project
            job.AddJob("SaveProject", (cb) =>
            {
                // The save is asynchronous. The queue only moves on when a save callback calls cb,
                // and cb(false) stops the queue.
                exportProject.FullSave(new ResourceBase.SaveParameters(_onSaveSuccessCb: (_res) =>
                {
                    // Test can use...
                    Console.WriteLine("Success");
                    // keep project with same local resources until export is complete
                    exportProject.PackageExportSave = false;
                    cb(true, null); // no errors
                },
                    _onProgressBarUpdate: (float _progress) =>
                    {
                        Console.Write(".");
                    },
                    _onSaveFailed: (ResourceBase _res, Exception _serialiseException) =>
                    {
                        // Test can use...
                        Console.WriteLine("Failed: " + _serialiseException.Message);
                        // keep project with same local resources until export is complete
                        isExporting = false;
                        exportProject.PackageExportSave = false;
                        //reset flags!
                        cb(false, null);
                    }, 
                    _bPackageSave: true,
                    _projectBackUp: FileIO.FolderName(srcProject.pathToYYP)));
            });

            // Add job to clean up remaining unwanted files in the package
            job.AddJob("Removals", (cb) =>
            {
                // Runs after the save so the removals act on the files that were actually written.
                RemoveProjectFiles(pkgDir, _details, cb);
            });

            // Add job to generate manifest file
            job.AddJob("WriteManifest", WriteManifest);

            // Add job to create zip file
            job.AddJob("ZipPackage", ZipPackage);

            job.Run(OnCreatePackageDone);

            // Polls every 100 ms until OnCreatePackageDone clears isExporting under the lock. Only
            // then does the method return.
            while (true)
            {
                lock (m_exportLock)
                {
                    if (!isExporting)
                    {
                        break;
                    }
                }
                System.Threading.Thread.Sleep(100);
            }
            #endregion
        }

        /// <summary>
        /// A pattern of the form "*.ext" deletes by extension. Any other value deletes files with
        /// exactly that name. Both comparisons ignore case, and subfolders are handled before the
        /// folder itself.
        /// </summary>
        private void RemoveFromFolder(string _folder, string _file, bool _recursive)
        {
            if (_recursive)
            {
                foreach (string subFolder in FileIO.GetFolderNamesFromFolder(_folder))
                {
                    RemoveFromFolder(subFolder, _file, true);
                }
            }

            List<string> filesInFolder = FileIO.GetFileNamesFromFolder(_folder);
            string extention = FileIO.GetExtension(_file);
            foreach (string f in filesInFolder)
            {
                if (FileIO.GetFileName(_file).StartsWith("*."))
                {
                    if (FileIO.GetExtension(f).ToLowerInvariant() == extention.ToLowerInvariant())
                    {
                        FileIO.DeleteFile(f);
                    }
                }
                else if (FileIO.GetFileName(f).ToLowerInvariant() == _file.ToLowerInvariant())
                {
                    FileIO.DeleteFile(f);
                }
            }
        }

        private void RemoveProjectFiles(string pkgDir, ProjectExportDetails _details, JobResultCallback _cb)
        {
            //manage files and folders we need to remove
            foreach (var f in _details.removals)
            {
                string tempS = FileIO.PathCombine(new string[] { pkgDir, f });
                string dir = FileIO.FolderName(tempS);
                if (!string.IsNullOrWhiteSpace(dir))
                {
                    string file = FileIO.GetFileName(f);
                    if (FileIO.FolderName(f).EndsWith("**"))
                    {
                        // The folder part ends in "**", so stepping up one level gives the real
                        // root to search from.
                        dir = FileIO.FolderName(dir);
                        RemoveFromFolder(dir, file, true);
                    }
                    else if (FileIO.GetFileName(f).StartsWith("*."))
                    {
                        RemoveFromFolder(dir, file, false);
                    }
                    else if (FileIO.CheckFileExists(tempS))
                    {
                        FileIO.DeleteFile(tempS);
                    }
                    else if (FileIO.CheckFolderExists(tempS))
                    {
                        FileIO.DeleteFolder(tempS);
                    }
                }
            }
            _cb.Invoke(true, null);
        }

        private void CopyProjectFiles(GMProject exportProject, GMProject srcProject, string pkgDir)
        {
            Runner.RunSequence(CopyProjectFilesCommandList(exportProject, srcProject, pkgDir), null);
        }

        /// <summary>
        /// Copy local project prefabs into the package folder
        /// </summary>
        /// <param name="exportProject"></param>
        /// <param name="pkgDir"></param>
        public void CopyLocalPrefabs(GMProject exportProject, string pkgDir)
        {
            GeneralExecutableCommand copyLocalPrefabsCommand = ExecutableCommand.Of("Copy local project prefabs", () =>
            {
                string prefabsDestPath = FileIO.PathCombine(new string[] { FileIO.FolderName(exportProject.pathToYYP), "prefabs" });
                string buildPrefabs = FileIO.PathCombine(new string[] { pkgDir, "prefabs" });
                if (FileIO.CheckFolderExists(prefabsDestPath))
                {
                    // optional filter on filenames/ extension
                    FileIO.CopyFolder(prefabsDestPath, buildPrefabs, null);
                }
                return true;
            });

            List<IExecutableCommand> commands = new List<IExecutableCommand>() { copyLocalPrefabsCommand };
            Runner.RunSequence(commands, null);
        }

        /// <summary>
        /// Copy the referenced prefabs from EnvironmentPackages into the package folder
        /// </summary>
        /// <param name="exportProject"></param>
        /// <param name="pkgDir"></param>
        public void BundleAllPrefabs(GMProject exportProject, string pkgDir)
        {
            // Collects every used prefab, including design-time links and referenced projects, not
            // only the filter prefabs.
            List<string> usedPrefabs = GetIDEPrefabsUsed(exportProject, false);
            List<IExecutableCommand> commands = new List<IExecutableCommand>();
            foreach (var prefab in usedPrefabs)
            {
                commands.Add(ExecutableCommand.Of("Bundle referenced prefab: " + prefab, () =>
                {
                    string prefabsSrcPath = FileIO.PathCombine(new string[] { ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath, prefab });
                    string buildPrefabs = FileIO.PathCombine(new string[] { pkgDir, "prefabs", prefab });
                    if (FileIO.CheckFolderExists(prefabsSrcPath))
                    {
                        // An existing destination is not copied again, so an id that appears
                        // several times is bundled once.
                        if (!FileIO.CheckFolderExists(buildPrefabs))
                        {
                            Log.WriteLine(eLog.Default, "Bundling " + prefab);
                            FileIO.CopyFolder(prefabsSrcPath, buildPrefabs, null);
                        }
                    }
                    return true;
                }));
            }
            Runner.RunSequence(commands, null);
        }

        /// <summary>
        /// Gets the package ids of the prefabs used by the project; with _filtersOnly only the effect and SDF font prefabs
        /// </summary>
        /// <param name="_project"></param>
        /// <param name="_filtersOnly"></param>
        /// <returns>List of package ids of used prefabs</returns>
        public static List<string> GetIDEPrefabsUsed(GMProject _project, bool _filtersOnly)
        {
            // The list can hold the same id more than once. For example, an effect id is added
            // once per matching layer.
            List<string> prefabRef = new List<string>();
            if (_project == null)
            {
                return prefabRef;
            }

            // Determine if project is using effects
            List<ResourceBase> roomsRes = _project.GetResourcesByType<GMRoom>();
            IEnumerable<GMRLayer> layers = new List<GMRLayer>();
            foreach (ResourceBase res in roomsRes)
            {
                layers = layers.Concat(((GMRoom)res).AllLayers());
            }

            // for all effect layers get the package ids  - e.g. io.gamemaker.gmburst
            foreach (GMRLayer layer in layers)
            {
                if (!string.IsNullOrWhiteSpace(layer.effectType) && layer.effectType != "none")
                {
                    // The package id is built from the effect type with a fixed prefix and the
                    // suffix "-1.0.0".
                    prefabRef.Add("io.gamemaker.gm" + layer.effectType + "-1.0.0");
                }
            }

            // Fonts are read from ProjectInfo.Current whatever _project is. One SDF font is enough
            // to add the shader id, and it is added once.
            foreach (ResourceBase res in ProjectInfo.Current.GetResourcesByType<GMFont>())
            {
                if ((res as GMFont).usesSDF)
                {
                    prefabRef.Add("io.gamemaker.sdfshaders-1.0.0");
                    break;
                }
            }

            if (_filtersOnly)
            {
                return prefabRef;
            }

            // Check for prefab meta data 
            // all asset prefab data will have a resource
            // i.e. prefabs being used at design time
            List<string> assetPrefabLinks = ExtensionsForGMProject.ResourceUsageFrequencyTable(_project, true).ToList()
                .Where(pair => pair.Key.project.IsGameProject()).ToList()
                .Where(pair => pair.Key.IsGhost()).ToList()
                .Select(prefab => prefab.Key.ResourceGhostInfo.BackLinkSerialiserFileId.PackageIdAndVersionLink).ToList().Distinct().ToList();
                
            prefabRef.AddRange(assetPrefabLinks);

            // Check project references for prefabbed projects
            foreach (ResourceBase res in _project.ForcedPrefabProjectReferences)
            {
                if (res is GMProject)
                {
                    GMProject project = res as GMProject;
                    // Check its about prefabbed projects
                    prefabRef.AddRange(GetIDEPrefabsUsed(project, false));
                    prefabRef.Add(project.PackageIdAndVersionLink);
                }
            }
            return prefabRef;
        }


        /// <summary>
        /// Clean out any residual .yymps from export project to prevent nesting.
        /// </summary>
        /// <param name="pkgDir"></param>
        public void RemovingPrefabs(string pkgDir)
        {
            GeneralExecutableCommand removingPrefabs = ExecutableCommand.Of("Removing local project prefabs", () =>
            {
                string buildPrefabs = FileIO.PathCombine(new string[] { pkgDir, "prefabs" });
                if (FileIO.CheckFolderExists(buildPrefabs))
                {
                    FileIO.DeleteFolder(buildPrefabs);
                }
                return true;
            });
            IEnumerable<IExecutableCommand> copyFilesCommands = new List<IExecutableCommand>() { removingPrefabs };
            Runner.RunSequence(copyFilesCommands, null);
        }

        public IEnumerable<IExecutableCommand> CopyProjectFilesCommandList(GMProject exportProject, GMProject srcProject, string pkgDir)
        {
            // Resource file copies come first, and the package files below are added after them.
            foreach (var exec in exportProject.CopyResourceFilesCommandList(srcProject.pathToProjectFolder))
            {
                yield return exec;
            }

            // Create package metadata for asset packge
            if(!exportProject.IsPrefabProject())
            {
                PackageMetaData md = new PackageMetaData();
                md.package_id = DefaultMacros.PackageID;
                md.version = DefaultMacros.PackageVersion;
                md.display_name = DefaultMacros.PackageName;
                md.package_type = "asset";
                md.ide_version = "2023.4.0.0";

                /////
                //   Write Package MetaData
                string md_filename = FileAPIPath.Combine(pkgDir, "metadata.json");
                // Serialised when the sequence reaches this step. The file itself is written when
                // the command runs.
                string md_json = JsonConvert.SerializeObject(md, Newtonsoft.Json.Formatting.Indented);

                yield return ExecutableCommand.Of("Write package metadata (for server-side) to: " + md_filename, () =>
                {
                    FileIO.WriteTextFile(md_filename, md_json);
                    return true;
                });
            }

            if (exportProject.IsPrefabProject())
            {
                foreach (ResourceBase res in m_resourcesSet)
                {
                    if (res is GMFolder)
                    {
                        continue;
                    }

                    // Each resource's icon is written next to it in the export project as
                    // "<name>.png".
                    string outPath = FileIO.PathCombine(new string[] 
                    {
                        FileIO.FolderName(exportProject.pathToYYP),
                        res.GetDirectory(), 
                        res.name + ".png"
                    });

                    // Objects use their sprite's image. Other types, and objects without a sprite,
                    // get no icon.
                    ResourceBase icon = res is GMObject ? (res as GMObject).spriteId : res;
                    string srcIconPath = null;
                    if (icon is GMSprite)
                    {
                        // The first composite image is used as the icon.
                        srcIconPath = (icon as GMSprite).GetCompositePaths()[0];
                    }
                    else if (icon is GMTileSet)
                    {
                        srcIconPath = (icon as GMTileSet).GetTilesetPath();
                    }

                    if (!string.IsNullOrWhiteSpace(srcIconPath))
                    {
                        string srcIconPathWithinOriginator = icon.ResFS_GetPathWithinOriginator(srcIconPath);
                        yield return ExecutableCommand.Of("CopyFile " + srcIconPathWithinOriginator + " to " + outPath,
                            () =>
                            {
                                FileIO.CopyFile(srcIconPathWithinOriginator, outPath);
                                return true;
                            });
                    }
                }

                // Copy custom icon path if exists, if notuse main option collection image
                string prefabIcon = DefaultMacros.PackageIcon;
                // The fallback icon comes from the source project's main options. The destination
                // is the .yyp file name with a .png extension.
                string collectionImage = FileIO.PathCombine(new string[] { FileIO.FolderName(srcProject.pathToYYP), "options", "main", "template_icon.png" });
                string destinationFile = FileIO.PathCombine(new string[] { FileIO.FolderName(exportProject.pathToYYP), FileIO.ChangeExtension(FileIO.GetFileName(exportProject.pathToYYP), ".png") });

                yield return ExecutableCommand.Of("Check source file " + collectionImage + " exists, then copy file to " + destinationFile,
                    () =>
                    {
                        // A custom icon is used only if its file exists. Otherwise the options
                        // image is used, and if neither exists no icon is written.
                        if (!string.IsNullOrEmpty(prefabIcon) && FileIO.CheckFileExists(prefabIcon))
                        {
                            FileIO.CopyFile(prefabIcon, destinationFile);
                        }
                        else if (FileIO.CheckFileExists(collectionImage))
                        {
                            // Prefab will use by default the options main image if custom icon not exists 
                            FileIO.CopyFile(collectionImage, destinationFile);
                        }

                        return true;
                    });

                // Copy additional user specified files if any
                var additionalFiles = DefaultMacros.AdditionalFiles;
                if(additionalFiles != null && additionalFiles.Any())
                {
                    foreach(var filePath in additionalFiles)
                    {
                        if (!string.IsNullOrEmpty(filePath) && FileIO.CheckFileExists(filePath))
                        {
                            // Extra files are copied flat into the project root by file name.
                            // Files that are missing are skipped.
                            string outPath = FileIO.PathCombine(new string[] { FileIO.FolderName(exportProject.pathToYYP), Path.GetFileName(filePath) });

                            yield return ExecutableCommand.Of("CopyFile " + filePath + " to " + outPath,
                            () =>
                            {
                                FileIO.CopyFile(filePath, outPath);
                                return true;
                            });
                        }
                    }
                }
            }
        }

        // Called when exporting a package has finished, handles tidying up.
        private void OnCreatePackageDone(bool _bSuccess, object _data)
        {
            // Removing the temp folder also removes the package folder. The zip was written
            // outside it at the save path.
            if (!string.IsNullOrWhiteSpace(m_tempDir))
            {
                FileIO.DeleteFolder(m_tempDir);
            }

            // Tidy up the export project
            if (m_exportProject != null)
            {
                // The export project is deleted on both success and failure.
                m_exportProject.Delete();
                m_exportProject = null;
            }

            if (_bSuccess)
            {
                Log.WriteLine(eLog.Default, "Created package file: {0}", m_pkgFile);
                m_bPackageCreateInProgress = false;
            }
            else
            {
                m_bPackageCreateInProgress = false;
                Log.WriteLine(eLog.Default, "FAILED creating package at: {0}", m_pkgDir);
                JobQueue.ShowErrorDialog("Marketplace_Package_CreateError", _data);
            }

            // Thread safe access
            lock (m_exportLock)
            {
                // Clearing this releases the wait loop in CreateAssetPackage.
                isExporting = false;
            }
            Console.WriteLine("All Done!");
        }

        // 3rdparty sign the yymp (generate yymanifest.xml)
        private void WriteManifest(JobResultCallback _result)
        {
            PackageManifest manifest = new PackageManifest();
            string pfxPath = DefaultMacros.MarketplaceCertificateFile;
            string pfxPassword = DefaultMacros.MarketplaceCertificatePassword;

            // The manifest is signed with the certificate file and password. The job result is
            // passed on, so the queue continues only when the manifest is done.
            manifest.CreateManifest(m_pkgDir, pfxPath, pfxPassword, _result, null);
        }

        // Generate a zip (.yymp) from the export folder
        private void ZipPackage(JobResultCallback _result)
        {
            // get path
            string npkgFile = m_localPackageSavePath;
            string folder = Path.GetDirectoryName(npkgFile);
            if (!FileIO.CheckFolderExists(folder))
            {
                FileIO.CreateFolder(folder);
            }

            // Any earlier file at the save path is removed before compressing.
            FileIO.DeleteFile(npkgFile);

            // The path is expanded again before it is given to the zip utility.
            string packageDirPath = MacroExpansion.Expand(m_pkgDir);
            m_pkgFile = npkgFile;
            ZipUtil.CompressDirectory(packageDirPath, npkgFile);
            _result(true, null);
        }

        void RecursiveFolderRemoval(GMFolder _folder, ProjectExportDetails _details)
        {
            // Recurses into subfolders. Resources named in includes stay selected even inside an
            // excluded folder.
            foreach (ResourceBase r in _folder.references)
            {
                if (r is GMFolder folder)
                {
                    RecursiveFolderRemoval(folder, _details);
                    continue;
                }
                if (!_details.includes.Contains(r.name, StringComparer.OrdinalIgnoreCase))
                {
                    m_resourcesSet.Remove(r);
                }
            }
        }
    }
}
