/*
 * Builds a distributable package from the current project by selecting resources, building an
 * export project from them, writing it into a temporary folder and zipping that folder to a local
 * path. SetPackagePath records the zip target, and SelectAllResources or SelectResources fills
 * m_resourcesSet, which SaveAndCreateAssetPackage and CopyProjectFilesCommandList later read.
 * CreateAssetPackage queues jobs in a fixed order (copy files, optional prefab copy, bundle or
 * removal, save, pattern removals, manifest, zip), then blocks by polling isExporting under
 * m_exportLock. OnCreatePackageDone clears that flag after deleting the temporary folder and the
 * export project, on both its success and failure branches.
 */
using System.Linq;
using System.Collections.Generic;
using System.IO;
using SolbeTec.Core.Utils;
using SolbeTec.Resources.ExecutableCommandFramework;
using SolbeTec.Plugins.MiscPlugins;
using ProjectTool;
using System;
using IOFile = System.IO.File;
using IODirectory = System.IO.Directory;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Holds the state of one export at a time; the directory, project and resource fields are
    /// overwritten by each new export.
    /// </summary>
    public class PackageExporter
    {
        internal const string kPackageFile = "assetpackage.yy";
        internal const string kManifestFile = "yymanifest.xml";

        /// <summary>
        /// Macro-expanded package folder inside m_tempDir; WriteManifest and ZipPackage read it,
        /// and the failure log prints it.
        /// </summary>
        private string m_pkgDir;
        /// <summary>
        /// Random parent folder of m_pkgDir, stored before macro expansion and deleted when the job
        /// queue completes.
        /// </summary>
        private string m_tempDir;
        /// <summary>
        /// Set only by ZipPackage to the zip path, so the success log can report where the package
        /// went.
        /// </summary>
        private string m_pkgFile;
        private string m_projectTypeName;
        private bool m_bPackageCreateInProgress;
        /// <summary>
        /// Kept so OnCreatePackageDone can delete the export project from the resource registry
        /// once the queue finishes.
        /// </summary>
        private GMProject m_exportProject;
        /// <summary>
        /// Zip destination recorded by SetPackagePath; ZipPackage reads it, so that call has to
        /// come before an export.
        /// </summary>
        private string m_localPackageSavePath;
        /// <summary>
        /// Resources chosen for export; most selection steps build a new set through Concat and
        /// ToHashSet instead of changing the existing one.
        /// </summary>
        private HashSet<ResourceBase> m_resourcesSet = new HashSet<ResourceBase>();
        /// <summary>
        /// Guards the reads of isExporting in the wait loop and its final reset in
        /// OnCreatePackageDone.
        /// </summary>
        private object m_exportLock = new object();
        private bool isExporting;

        /// <summary>
        /// Shared across instances, so temporary folder names draw from a single random sequence.
        /// </summary>
        private static Random TempRandom = new Random();


        public PackageExporter()
        {
        }


        #region SetupPackaging

        private string MakePackagingDir(string _packageId)
        {
            m_tempDir = FileAPIPath.Combine(ProjectTool.Commands.FormatsCommand.ConvRoot, "package_" + TempRandom.Next().ToString());
            m_pkgDir = FileAPIPath.Combine(m_tempDir, FileAPIPath.GetFileName(_packageId));

            // Expansion happens only after combining, so m_pkgDir holds the expanded path while
            // m_tempDir keeps the unexpanded one.
            m_pkgDir = MacroExpansion.Expand(m_pkgDir);
            FileIO.CreateFolder(m_pkgDir);

            Log.WriteLine(eLog.Verbose, "Created package dir:{0}", MacroExpansion.Expand(m_pkgDir));

            return m_pkgDir;
        }

        /// <summary>
        /// Records the zip path and clears whatever is already there, deleting a file or
        /// recursively deleting a folder, so the later zip step starts from an empty location.
        /// </summary>
        public void SetPackagePath(string _path)
        {
            m_localPackageSavePath = _path;

            if (IOFile.Exists(_path))
            {
                IOFile.Delete(_path);
            }

            if (IODirectory.Exists(_path))
            {
                IODirectory.Delete(_path, true);
            }
        }
        /// <summary>
        /// Takes every project resource except the project itself; when _isPrefab is true, included
        /// files are left out as well.
        /// </summary>
        public void SelectAllResources(bool _isPrefab=false)
        {
            m_resourcesSet = ProjectInfo.Current.GetProjectResources(_in => _in.Where(_res => _res != ProjectInfo.Current && (!_isPrefab || (_isPrefab && !(_res is GMIncludedFile))))).ToHashSet();
            // Only the first GMRoomUI is used; its UI layers are added and the room resource
            // itself is dropped.
            var room = ProjectInfo.Current?.GetResourcesByType<GMRoomUI>()?.FirstOrDefault();
            if (room is GMRoomUI r)
            {
                m_resourcesSet.UnionWith(r.GetUILayers());
                m_resourcesSet.Remove(r);
            }
            // Full exports add every folder, texture group and audio group, while prefab exports
            // add only folders whose references list is not empty.
            if (!_isPrefab)
            {
                m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Folders).ToHashSet();
                m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.TextureGroups).ToHashSet();
                m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.AudioGroups).ToHashSet();
            } else
            {
                //remove folders not used
                m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Folders.Where(_res => _res.references.Any())).ToHashSet();
            }
        }
        /// <summary>
        /// Filters by name case-insensitively: empty includes means every name qualifies, an
        /// excludes entry always wins, and the project resource is never taken.
        /// </summary>
        public void SelectResources(ProjectExportDetails _details)
        {

            // When all five lists are empty there is nothing to filter on, so the whole project is
            // selected the same way a full export would select it.
            if(_details.includes.Count == 0 && _details.excludes.Count == 0 && _details.includedFolders.Count == 0 && _details.excludedFolders.Count == 0 && _details.options.Count == 0)
            {
                SelectAllResources(false);
                return;
            }

            m_resourcesSet = ProjectInfo.Current.GetProjectResources(_in => _in.Where(_resId =>
            {
                var res = _resId as ResourceBase;
                return (_details.includes.Count == 0 || _details.includes.Contains(res.name, StringComparer.OrdinalIgnoreCase))
                && !_details.excludes.Contains(res.name, StringComparer.OrdinalIgnoreCase)
                && !(res is GMProject);
            }), false)
            .ToHashSet();

            var room = ProjectInfo.Current?.GetResourcesByType<GMRoomUI>()?.FirstOrDefault();
            if (room is GMRoomUI r)
            {
                // UI layers of the first GMRoomUI pass through the same include and exclude rule;
                // unlike SelectAllResources, this path does not remove the room itself.
                m_resourcesSet = m_resourcesSet.Concat(r.GetUILayers().Where(res => ((_details.includes.Count == 0 ||  _details.includes.Contains(res.name, StringComparer.OrdinalIgnoreCase)))
                && !_details.excludes.Contains(res.name, StringComparer.OrdinalIgnoreCase))).ToHashSet();
            }

            if(_details.options.Count != 0)
            {
                // Only the first options entry is checked, with exact case, for "ALL"; ["ALL","x"]
                // adds every option, while ["x","ALL"] adds only options named x or all, in any
                // case.
                if("ALL" == _details.options.First())
                {
                    m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Options).ToHashSet();
                } else
                {
                    var options = ProjectInfo.Current.Options.Where(_x => _details.options.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToList();
                    m_resourcesSet = m_resourcesSet.Concat(options).ToHashSet();
                }
            }

            if (_details.includedFolders.Count != 0)
            {

                // Folders are matched by folderPath, not by name, and the comparison ignores case.
                var inclFolders = ProjectInfo.Current.Folders.Where(_x => _details.includedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
                m_resourcesSet = m_resourcesSet.Concat(inclFolders).ToHashSet();
            }
            if(_details.excludedFolders.Count != 0)
            {

                // Excluded folders are removed, and the local function then walks their subfolders
                // recursively, dropping each contained resource unless its name is in includes;
                // that check is case-sensitive, unlike the other name tests.
                var exclFolders = ProjectInfo.Current.Folders.Where(_x => _details.excludedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
                m_resourcesSet = m_resourcesSet.Except(exclFolders).ToHashSet();

                foreach(var _folder in exclFolders)
                {
                    inclFolderRemover(_folder);
                }
                void inclFolderRemover(GMFolder _folder)
                {
                    foreach(var r in _folder.references)
                    {
                        if(r is GMFolder f)
                        {
                            inclFolderRemover(f);
                        }
                        else if (!_details.includes.Contains(r.name))
                        {
                            m_resourcesSet.Remove(r);
                        }
                    }
                }
            }

            // Parent folders are collected separately and added only after the loop, so a parent
            // is included without its other contents being expanded.
            List<ResourceBase> folders = new List<ResourceBase>();

            // Count is re-read on every pass, so entries appended by the Concat steps are expanded
            // in later passes as well; the result is the transitive set of folder contents and
            // export dependencies.
            for(int i = 0; i < m_resourcesSet.Count; i++)
            {
                var res = m_resourcesSet.ElementAt(i);

                if (res is GMFolder)
                {
                    m_resourcesSet = m_resourcesSet.Concat(res.references).ToHashSet();
                }
                else
                {

                    // Export dependencies can bring back resources whose names were excluded; the
                    // final filter removes them again.
                    var deps = res.GetExportDependencies();
                    m_resourcesSet = m_resourcesSet.Concat(deps).ToHashSet();
                }

                if (res.parent is GMFolder)
                {
                    folders.Add(res.parent);
                }
            }

            // Final pass adds the collected parents and drops any non-folder whose name is in
            // excludes, ignoring case; folders stay even when their names are excluded.
            m_resourcesSet = m_resourcesSet.Concat(folders)
                .Distinct()
                .Where(_x => _x is GMFolder || !_details.excludes.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToHashSet();

        }

        #endregion

        #region SaveAndCreate


        /// <summary>
        /// Uses whatever m_resourcesSet holds, so a selection method should run first; the call
        /// returns only when CreateAssetPackage's wait loop ends.
        /// </summary>
        public void SaveAndCreateAssetPackage(ProjectExportDetails _details)
        {
            m_bPackageCreateInProgress = true;

            var exportProject = ProjectInfo.Current.MakeExportProject(m_resourcesSet);
            m_exportProject = exportProject;

            CreateAssetPackage(exportProject, ProjectInfo.Current, _details);

        }

        private void CreateAssetPackage(GMProject exportProject, GMProject srcProject, ProjectExportDetails _details)
        {
            var pkgDir = MakePackagingDir(DefaultMacros.PackageID);

            // Each prefabs entry is semicolon-separated with the main prefab first; for
            // "Main;A;B", Main must be in the selected set, A and B are looked up there, and
            // Main's dependent resources are merged in without duplicates.
            if (ProjectExportDetails.ExportType.Prefab == _details.packageType)
            {
                var submap = new Dictionary<ResourceBase, List<ResourceBase>>();
                foreach (var pfab in _details.prefabs)
                {
                    List<string> set = pfab.Split(';').ToList();
                    var mainPrefab = m_resourcesSet.FirstOrDefault(x => x.name == set[0]);

                    // Entries whose main name is not in the selected set are skipped, and a later
                    // entry with the same main prefab replaces an earlier one in submap.
                    if(mainPrefab != null) { 
                        List<ResourceBase> subPrefabs = new List<ResourceBase>();
                        set.Remove(mainPrefab.name);

                        // A lone name such as "Main" maps to an empty list, because dependent
                        // resources are only added when sub-prefab names follow it.
                        if (set.Any())
                        {
                            subPrefabs = m_resourcesSet.Where(x => set.Contains(x.name)).ToList();
                            subPrefabs = subPrefabs.Concat(mainPrefab.GetDependentResources()).Distinct().ToList();
                        }

                        submap[mainPrefab] = subPrefabs;
                    }
                
                }

                exportProject.ExportPrefabs(submap, true);


                exportProject.mPrefabMetadata.Author = DefaultMacros.PublisherName;
                exportProject.mPrefabMetadata.DisplayName = DefaultMacros.PackageName;
                exportProject.mPrefabMetadata.PackageId = DefaultMacros.PackageID;
                exportProject.mPrefabMetadata.Version = DefaultMacros.PackageVersion;

                // The description is written only when the macro is not blank, so any earlier
                // value stays otherwise.
                if (!string.IsNullOrWhiteSpace(DefaultMacros.PackageDescription))
                {
                    exportProject.mPrefabMetadata.Description = DefaultMacros.PackageDescription;
                }
                // For id "com.a.b" and version "1.2.0" the name becomes "com.a.b-1.2.0", which
                // also names the .yyp file set below.
                exportProject.name = DefaultMacros.PackageID + "-" + DefaultMacros.PackageVersion;

            } else if(ProjectExportDetails.ExportType.Asset == _details.packageType)
            {
                exportProject.name = DefaultMacros.PackageName;

                //add the extra meta data as though it's from package manager
                
                var md = exportProject.MetaData ?? new ResourceDictionary<string, string>(); 
                md["PackageType"] = "Asset";

                md["PackageName"] = DefaultMacros.PackageName;
                md["PackageID"] = DefaultMacros.PackageID;
                md["PackagePublisher"] = DefaultMacros.PublisherName;
                md["PackageVersion"] = DefaultMacros.PackageVersion;

                exportProject.MetaData = md;
            }

            // Has to follow the name assignment in either branch, because the .yyp file name is
            // built from exportProject.name.
            exportProject.SerialiserSetpathToYYP(Path.Combine(pkgDir, exportProject.name + ".yyp"));
            exportProject.project = exportProject;
            
            // Set before the queue starts; the wait loop below ends when OnCreatePackageDone, or
            // the save failure handler, sets it to false.
            isExporting = true;
            // Each job reports through its callback; jobs are added in the order shown, and the
            // removals come after the save so they can delete files the save wrote.
            var queue = new MarketplacePackage.JobQueue();
            queue.AddJob("CopyProjectFiles", _cb =>
            {
                CopyProjectFiles(exportProject, srcProject, pkgDir);
                _cb(true, null);
            });

            if (_details.localPrefabs)
            {
                queue.AddJob("CopyLocalPrefabs", _cb =>
                {
                    // The source project is passed, so the prefabs folder is copied from the
                    // project being exported from.
                    CopyLocalPrefabs(srcProject, pkgDir);
                    _cb(true, null);
                });
            }

            //makes inside package a bit more dependency-free
            if(_details.bundleAllPrefabs)
            {
                queue.AddJob("BundleAllPrefabs", _cb =>
                {
                    BundleAllPrefabs(exportProject, pkgDir);
                    _cb(true, null);
                });
            }

            // When prefabs are neither copied locally nor bundled, any prefabs folder in the
            // package is deleted.
            if (!_details.localPrefabs && !_details.bundleAllPrefabs)
            {
                queue.AddJob("RemovingPrefabs", _cb =>
                {
                    RemovingPrefabs(pkgDir);
                    _cb(true, null);
                });
            }

            queue.AddJob("SaveProject", _cb =>
            {
                // The success callback continues the queue, the progress callback prints one dot
                // per report, and the failure callback prints the error, clears isExporting and
                // reports failure.
                exportProject.FullSave(new ResourceBase.SaveParameters(_res =>
                {
                    System.Console.WriteLine("Success");
                    _cb(true, null);
                }, _progress => 
                {
                    System.Console.Write(".");
                }, 
                (_res, _serialiseException) =>
                {
                    System.Console.WriteLine("Failed: " + _serialiseException.Message);
                    isExporting = false;
                    _cb(false, null);
                },
                true, FileIO.FolderName(srcProject.pathToYYP)));
            });
            
            queue.AddJob("Removals", _cb =>
            {
                RemoveProjectFiles(pkgDir, _details, _cb);
            });

            queue.AddJob("WriteManifest", WriteManifest);
            queue.AddJob("ZipPackage", ZipPackage);

            // OnCreatePackageDone receives the queue's overall result and any error data.
            queue.Run(OnCreatePackageDone);

            // Polls every 100 ms and holds the lock only while reading the flag.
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
        }

        /// <summary>
        /// With _recursive set, subfolders are processed depth-first before the files of this
        /// folder; _file is a bare name or a "*.ext" pattern.
        /// </summary>
        void RemoveFromFolder(string _folder, string _file, bool _recursive)
        {
            if(_recursive)
            {
                foreach (var subfolder in FileIO.GetFolderNamesFromFolder(_folder))
                {
                    RemoveFromFolder(subfolder, _file, true);
                }
            }
            var files = FileIO.GetFileNamesFromFolder(_folder);
            var ext = FileIO.GetExtension(_file);
            foreach (var file in files)
            {
                // The test is on the pattern and not on the current file, so one mode applies to
                // the whole folder: "*.PNG" deletes every file whose extension matches, ignoring
                // case, and any other name deletes only exact case-insensitive name matches.
                if (FileIO.GetFileName(_file).StartsWith("*."))
                {
                    if (FileIO.GetExtension(file).ToLowerInvariant() == ext.ToLowerInvariant())
                    {
                        FileIO.DeleteFile(file);
                    }
                }
                else if (FileIO.GetFileName(file).ToLowerInvariant() == _file.ToLowerInvariant())
                {
                    FileIO.DeleteFile(file);
                }
            }
        }
        /// <summary>
        /// Each removal is a path relative to pkgDir, and the callback always reports success even
        /// if nothing matched.
        /// </summary>
        private void RemoveProjectFiles(string pkgDir, ProjectExportDetails _details, MarketplacePackage.JobResultCallback _cb)
        {
            foreach (var fileToRemove in _details.removals)
            {
                var path = FileIO.PathCombine(pkgDir, fileToRemove);
                var folder = FileIO.FolderName(path);
                if (string.IsNullOrWhiteSpace(folder))
                    continue;
                var file = FileIO.GetFileName(fileToRemove);
                if(FileIO.FolderName(fileToRemove).EndsWith("**"))
                {
                    //subfoldersfirst
                    folder = FileIO.FolderName(folder);
                    RemoveFromFolder(folder, file, true);
                }
                else if(FileIO.GetFileName(fileToRemove).StartsWith("*."))
                {
                    RemoveFromFolder(folder, file, false);
                }
                else if (FileIO.CheckFileExists(path))
                {
                    FileIO.DeleteFile(path);
                }
                else if (FileIO.CheckFolderExists(path))
                {
                    FileIO.DeleteFolder(path);
                }
            }

            _cb(true, null);
        }

        private void CopyProjectFiles(GMProject exportProject, GMProject srcProject, string pkgDir)
        {
            Runner.RunSequence(CopyProjectFilesCommandList(exportProject, srcProject, pkgDir));
        }

        /// <summary>
        /// Copies &lt;folder of the given project's .yyp&gt;/prefabs into pkgDir/prefabs, and only
        /// when the source folder exists.
        /// </summary>
        public void CopyLocalPrefabs(GMProject exportProject, string pkgDir)
        {
            IExecutableCommand command = ExecutableCommand.Of("Copy local project prefabs", () =>
            {
                var prefabFolder = FileIO.PathCombine(FileIO.FolderName(exportProject.pathToYYP), "prefabs");
                var dstFolder = FileIO.PathCombine(pkgDir, "prefabs");
                if (FileIO.CheckFolderExists(prefabFolder))
                {
                    FileIO.CopyFolder(prefabFolder, dstFolder);
                }
                return true;
            });

            Runner.RunSequence(new List<IExecutableCommand>() { command });
        }

        /// <summary>
        /// Copies each prefab package id from the environment packages folder into
        /// pkgDir/prefabs/&lt;id&gt;.
        /// </summary>
        public void BundleAllPrefabs(GMProject exportProject, string pkgDir)
        {
            List<string> prefabs = GetIDEPrefabsUsed(exportProject, false);

            List<IExecutableCommand> accumulatedCommands = new List<IExecutableCommand>();

            foreach (var prefab in prefabs)
            {
                accumulatedCommands.Add(ExecutableCommand.Of("Bundle referenced prefab: " + prefab, () =>
                {
                    var prefabFolder = FileIO.PathCombine(ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath, prefab);
                    var dstFolder = FileIO.PathCombine(pkgDir, "prefabs", prefab);
                    // The check runs when each command executes, so a missing source is skipped
                    // and a duplicate id in the list copies only once.
                    if (FileIO.CheckFolderExists(prefabFolder) && !FileIO.CheckFolderExists(dstFolder))
                    {
                        Log.WriteLine(eLog.Default, "Bundling " + prefab);
                        FileIO.CopyFolder(prefabFolder, dstFolder);
                    }
                    return true;
                }));
            }

            Runner.RunSequence(accumulatedCommands);
        }

        /// <summary>
        /// Returns package id strings; a null project yields an empty list, and the result is not
        /// deduplicated as a whole.
        /// </summary>
        public static List<string> GetIDEPrefabsUsed(GMProject _project, bool _filtersOnly)
        {
            var filters = new List<string>();
            var prefabs = new List<string>();
            if (_project == null) return filters;
            var rooms = _project.GetResourcesByType<GMRoom>();
            IEnumerable<GMRLayer> layers = new List<GMRLayer>();
            foreach (GMRoom r in rooms)
                layers = layers.Concat(r.AllLayers());

            foreach (var l in layers)
            {
                // Each room layer with a non-blank effectType other than "none" adds an id; effect
                // "X" gives "io.gamemaker.gmX-1.0.0", and two layers with the same effect add it
                // twice.
                if (!string.IsNullOrWhiteSpace(l.effectType) && "none" != l.effectType)
                    filters.Add(("io.gamemaker.gm" + l.effectType + "-1.0.0"));
            }
            // Fonts are read from ProjectInfo.Current rather than _project, and the SDF id is
            // added at most once.
            foreach (GMFont f in ProjectInfo.Current.GetResourcesByType<GMFont>())
            {
                if (f.usesSDF)
                {
                    filters.Add("io.gamemaker.sdfshaders-1.0.0");
                    break;
                }
            }

            if (_filtersOnly)
            {
                return filters;
            }
            // Ghost resources whose project is a game project contribute their back-link package
            // id, with duplicates removed within this step.
            prefabs = _project
                .ResourceUsageFrequencyTable(true).ToList()
                .Where(pair => pair.Key.project.IsGameProject() && pair.Key.IsGhost()).ToList()
                .Select(prefab => (string)prefab.Key.ResourceGhostInfo.BackLinkSerialiserFileId.PackageIdAndVersionLink)
                .Distinct().ToList();

            filters.AddRange(prefabs);

            // Forced prefab project references are walked recursively, each adding its own prefab
            // ids followed by its own package link.
            foreach (var reference in _project.ForcedPrefabProjectReferences)
            {
                if (reference is GMProject prefabProjectReference)
                {
                    filters.AddRange(GetIDEPrefabsUsed(prefabProjectReference, false));
                    filters.Add(prefabProjectReference.PackageIdAndVersionLink);
                }
            }

            return filters;
        }

        public void RemovingPrefabs(string pkgDir)
        {
            IExecutableCommand command = ExecutableCommand.Of("Removing local project prefabs", () =>
            {
                var prefabFolder = FileIO.PathCombine(pkgDir, "prefabs");

                if (FileIO.CheckFolderExists(prefabFolder))
                {
                    FileIO.DeleteFolder(prefabFolder);
                }

                return true;
            });

            Runner.RunSequence(new List<IExecutableCommand>() { command });
        }

        /// <summary>
        /// Iterator: commands are built as enumeration reaches them, so m_resourcesSet and the icon
        /// source paths are read at that point rather than when each command runs.
        /// </summary>
        public IEnumerable<IExecutableCommand> CopyProjectFilesCommandList(GMProject exportProject, GMProject srcProject, string pkgDir)
        {
            foreach (var command in exportProject.CopyResourceFilesCommandList(srcProject.pathToProjectFolder))
                yield return command;
            if (!exportProject.IsPrefabProject())
            {
                // Non-prefab exports get a metadata.json with a fixed asset package type and IDE
                // version string; the JSON is serialised during enumeration and written when the
                // command runs.
                PackageMetaData md = new PackageMetaData();
                md.package_id = DefaultMacros.PackageID;
                md.version = DefaultMacros.PackageVersion;
                md.display_name = DefaultMacros.PackageName;
                md.package_type = "asset";  
                md.ide_version = "2023.4.0.0";

                string md_filename = FileAPIPath.Combine(pkgDir, "metadata.json");
                string md_json = Newtonsoft.Json.JsonConvert.SerializeObject(md, Newtonsoft.Json.Formatting.Indented);

                yield return
                     ExecutableCommand.Of($"Write package metadata (for server-side) to: {md_filename}",
                        () =>
                        {
                            FileIO.WriteTextFile(md_filename, md_json);
                            return true;
                        });
            }

            if (exportProject.IsPrefabProject())
            {
                foreach (var res in m_resourcesSet)
                {
                    if (res is GMFolder)
                        continue;

                    // An object "oPlayer" yields <export project folder>/<its
                    // directory>/oPlayer.png as the icon destination.
                    var outPath = FileIO.PathCombine(
                        FileIO.FolderName(exportProject.pathToYYP),
                        res.GetDirectory(null),
                        res.name + ".png");

                    // Objects use their sprite, falling back to the object itself when spriteId is
                    // null; sprites use their first composite path, tilesets use their tileset
                    // path, and anything else is skipped.
                    ResourceBase spriteRes = (res as GMObject)?.spriteId ?? res;
                    string relPath = null;
                    if (spriteRes is GMSprite s)
                        relPath = s.GetCompositePaths()[0];
                    else if (spriteRes is GMTileSet ts)
                        relPath = ts.GetTilesetPath(null);
                    if (string.IsNullOrWhiteSpace(relPath))
                        continue;

                    var srcIconPath = spriteRes.ResFS_GetPathWithinOriginator(relPath);

                    yield return ExecutableCommand.Of($"CopyFile {srcIconPath} to {outPath}",
                        () =>
                        {
                            FileIO.CopyFile(srcIconPath, outPath);
                            return true;
                        });
                }

                // The collection icon comes from options/main/template_icon.png in the source
                // project and is copied next to the .yyp with a .png extension, for example
                // "com.a.b-1.2.0.png"; it is skipped if the source file is absent.
                string collectionImage = FileIO.PathCombine(FileIO.FolderName(srcProject.pathToYYP), "options", "main", "template_icon.png");
                string destinationFile = FileIO.PathCombine
                            (
                                FileIO.FolderName(exportProject.pathToYYP),
                                FileIO.ChangeExtension(FileIO.GetFileName(exportProject.pathToYYP), ".png")
                            );
                yield return ExecutableCommand.Of($"Check source file {collectionImage} exists, then copy file to {destinationFile}",
                    () =>
                    {
                        if (FileIO.CheckFileExists(collectionImage))
                            FileIO.CopyFile(collectionImage,
                                destinationFile);
                        return true;
                    });
            }
        }

        /// <summary>
        /// Deletes the temporary folder, which contains m_pkgDir, and the export project before
        /// looking at the result, so a new export starts with neither.
        /// </summary>
        private void OnCreatePackageDone(bool _bSuccess, object _data)
        {
            if (!string.IsNullOrWhiteSpace(m_tempDir))
            {
                FileIO.DeleteFolder(m_tempDir);
            }

            if (m_exportProject != null)
            {
                m_exportProject.Delete(); // clean up resource registry.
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
                // On failure, the error dialog is shown with the queue's error data.
                MarketplacePackage.JobQueue.ShowErrorDialog("Marketplace_Package_CreateError", _data);
            }
            // Clearing the flag last releases the wait loop in CreateAssetPackage only after
            // cleanup and logging are done.
            lock (m_exportLock)
            {
                isExporting = false;
            }
            System.Console.WriteLine("All Done!");
        }

        /// <summary>
        /// Signs the package folder with the certificate file and password macros; the manifest
        /// code reports completion through _result.
        /// </summary>
        private void WriteManifest(MarketplacePackage.JobResultCallback _result)
        {
            var manifest = new MarketplacePackage.PackageManifest();
            var certificate = DefaultMacros.MarketplaceCertificateFile;
            var password = DefaultMacros.MarketplaceCertificatePassword;

            manifest.CreateManifest(m_pkgDir, certificate, password, _result);
        }

        private void ZipPackage(MarketplacePackage.JobResultCallback _result)
        {
            var outPath = MacroExpansion.Expand(DefaultMacros.PackageOutputPath);
            var pkgID = DefaultMacros.PackageID;

            // Creates the parent folder of the save path if needed and deletes any existing file
            // there before zipping the expanded package folder into it.
            var localSaveFile = m_localPackageSavePath;
            var localSaveDir = Path.GetDirectoryName(localSaveFile);
            if (!FileIO.CheckFolderExists(localSaveDir))
            {
                FileIO.CreateFolder(localSaveDir);
            }

            FileIO.DeleteFile(localSaveFile);
            var pkgDir = MacroExpansion.Expand(m_pkgDir);
            // Recorded here so the success log in OnCreatePackageDone can name the zip.
            m_pkgFile = localSaveFile;

            ZipUtil.CompressDirectory(pkgDir, localSaveFile);

            _result(true, null);
        }
    }
    #endregion
}
