/*
 * Builds an asset package from the current project: a resource set is chosen, turned into an
 * export project, saved into a random temporary folder, pruned by removal patterns, optionally
 * signed with a manifest, and zipped. SelectAllResources or SelectResources must run before
 * SaveAndCreateAssetPackage, because that method builds the export project from m_resourcesSet.
 * CreateAssetPackage2 queues the steps on a JobQueue and then blocks, polling isExporting under
 * m_exportLock until the completion callback clears it. MakePackagingDir sets m_pkgDir and
 * m_tempDir, which the later jobs and the cleanup read.
 */
using Core.CoreOS.FileAPI;
using Core.Project.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using SolbeTec.Core;
using SolbeTec.Core.DataModel;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.FileAPI;
using SolbeTec.GMCore;
using SolbeTec.GMCore.Interfaces;
using SolbeTec.Plugins;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace SolbeTec.ResourcesAUG23
{
    public class PackageExporter
    {
        #region Constant String Defs

        private const string kCreatePublisherURL = "${marketplaceURI}/registration";

        private const string kIDEPackageVersion = "2.3";

        internal const string kPackageFile = "assetpackage.yy";

        internal const string kManifestFile = "yymanifest.xml";

        #endregion

        #region Package Type

        public enum ePackageType
        {
            Asset
        }

        /// <summary>
        /// Indexed by the ePackageType value cast to int, so the order here must match the enum's
        /// order.
        /// </summary>
        private static readonly string[] ms_packageTypeNames = { "asset" };

        #endregion

        #region Member Variables

        /// <summary>
        /// Shared by all instances and used only to make unique temporary folder names.
        /// </summary>
        private static Random TempRandom = new Random();

        string m_pkgDir;

        string m_tempDir;

        string m_pkgFile;

        string m_projectTypeName;

        /// <summary>
        /// Set when a package build starts; cleared by the completion callback and by
        /// CloseExporter.
        /// </summary>
        bool m_bPackageCreateInProgress;

        /// <summary>
        /// The working selection, built by SelectAllResources or SelectResources and passed to
        /// MakeExportProject.
        /// </summary>
        HashSet<ResourceBase> m_resourcesSet = new HashSet<ResourceBase>();

        GMProject m_exportProject;

        /// <summary>
        /// Chooses whether ZipPackage writes to m_localPackageSavePath or to PackageOutputPath.
        /// </summary>
        bool m_bLocalPackage = true;

        /// <summary>
        /// Guards isExporting, which the job completion callback writes and the wait loop in
        /// CreateAssetPackage2 reads.
        /// </summary>
        object m_exportLock = new object();

        const string kCreatePackageTabTitle = "Marketplace_CreateNewPackage";

        const string kUpdatePackageTabTitle = "Marketplace_UpdatePackage";

        const string kCreateLocalPackageTabTitle = "Package_CreateLocalPackage";

        string m_localPackageSavePath;

        bool isExporting;

        #endregion

        #region Public Methods

        public PackageExporter()
        {

        }

        string MakePackagingDir(string _packageId)
        {
            // A random number keeps parallel builds apart, e.g. "<temp>/package_12345".
            m_tempDir = FileAPIPath.Combine(Path.GetTempPath(), "package_" + TempRandom.Next().ToString());
            // Only the file-name part of the package id is used, as a subfolder of the temp
            // folder.
            m_pkgDir = FileAPIPath.Combine(m_tempDir, FileAPIPath.GetFileName(_packageId));
            m_pkgDir = MacroExpansion.Expand(m_pkgDir);

            // Blocks until the folder exists, so later jobs can write into it.
            FileSystem.CreateDirectory(m_pkgDir).wait();

            Log.WriteLine(eLog.Verbose, "Created package dir:{0}", MacroExpansion.Expand(m_pkgDir));

            return m_pkgDir;
        }

        public void SetPackagePath(string _path)
        {
            m_localPackageSavePath = _path;
        }

        public void SelectAllResources()
        {
            // Takes every project resource except the project object itself.
            m_resourcesSet = ProjectInfo.Current.GetProjectResources(delegate( IEnumerable<ResourceBase> _in )
            {
                return _in.Where(delegate( ResourceBase _resId )
                {
                    return _resId != ProjectInfo.Current;
                });
            }, false).ToHashSet();

            // Concat followed by ToHashSet merges folders, texture groups and audio groups without
            // duplicates.
            m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Folders).ToHashSet();
            m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.TextureGroups).ToHashSet();
            m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.AudioGroups).ToHashSet();
        }

        public void SelectResources(ProjectTool.ProjectExportDetails _details)
        {
            // if no include information is provided, export the default project resources
            if ((_details.includes.Count == 0) && (_details.excludes.Count == 0)
                && (_details.includedFolders.Count == 0) && (_details.excludedFolders.Count == 0)
                && (_details.options.Count == 0)
                )
            {
                SelectAllResources();

                return;
            }

            // make the initial set
            m_resourcesSet = ProjectInfo.Current.GetProjectResources(delegate( IEnumerable<ResourceBase> _in )
            {
                return _in.Where(delegate( ResourceBase _resId )
                {
                    string resName = _resId.name;
                    // An empty include list lets every name through, and an exclude always wins;
                    // both matches ignore case, so includes ["Player"] keeps a resource named
                    // "player".
                    return ((_details.includes.Count == 0) || _details.includes.Contains(resName, StringComparer.OrdinalIgnoreCase)) &&
                        !_details.excludes.Contains(resName, StringComparer.OrdinalIgnoreCase);
                });
            }, false).ToHashSet();

            // insert options
            if (_details.options.Count != 0)
            {
                // The first option "ALL" (exact, case-sensitive) adds every option; otherwise
                // options are picked by name, ignoring case.
                if (_details.options.First() == "ALL")
                {
                    m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Options).ToHashSet();
                }
                else
                {
                    List<GMOptionsBase> optionsToAdd = ProjectInfo.Current.Options.Where(_x => _details.options.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToList();
                    m_resourcesSet = m_resourcesSet.Concat(optionsToAdd).ToHashSet();
                }
            }

            // deal with included / excluded folders
            if (_details.includedFolders.Count != 0)
            {
                // Included folders are added here, and their contents are pulled in by the
                // dependency loop below.
                var folders = ProjectInfo.Current.Folders.Where(_x => _details.includedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
                m_resourcesSet = m_resourcesSet.Concat(folders).ToHashSet();
            }
            if (_details.excludedFolders.Count != 0)
            {
                var folders = ProjectInfo.Current.Folders.Where(_x => _details.excludedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
                // Excluded folders are dropped, then their contents are removed recursively unless
                // a resource's name is in includes.
                m_resourcesSet = m_resourcesSet.Except(folders).ToHashSet();

                void RemoveResourcesFromFolder(GMFolder _folder)
                {
                    foreach (ResourceBase res in _folder.references)
                    {
                        if (res is GMFolder childFolder)
                            RemoveResourcesFromFolder(childFolder);
                        else if (!_details.includes.Contains(res.name))
                            m_resourcesSet.Remove(res);
                    }
                }

                foreach (GMFolder folder in folders)
                    RemoveResourcesFromFolder(folder);
            }

            // make sure all resources that are in the set have all their dependencies
            List<ResourceBase> folderParentsToAdd = new List<ResourceBase>();
            // Count is re-read on every pass, so the loop keeps running while the set grows and
            // also expands resources added during it.
            for (int i = 0; i < m_resourcesSet.Count; i++)
            {
                ResourceBase resource = m_resourcesSet.ElementAt(i);
                if (resource is GMFolder)
                    m_resourcesSet = m_resourcesSet.Concat(resource.references.Where(_r => !(_r is GMFolder _f && _details.excludedFolders.Contains(_f.folderPath, StringComparer.OrdinalIgnoreCase)))).ToHashSet();
                else
                    m_resourcesSet = m_resourcesSet.Concat(resource.m_refPatchList.Select(x => x.resource).ToList()).ToHashSet();

                // Parent folders are gathered and added only after the loop, so they are not
                // expanded into their siblings.
                if (resource.parent is GMFolder)
                    folderParentsToAdd.Add(resource.parent);
            }
            // Exclude names are applied again, so a dependency listed in excludes is dropped even
            // if something needs it; folders are always kept.
            m_resourcesSet = m_resourcesSet.Distinct().Concat(folderParentsToAdd).Where(_x => _x is GMFolder || !_details.excludes.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToHashSet();
        }

        public void SaveAndCreateAssetPackage(ProjectTool.ProjectExportDetails _details)
        {
            m_bPackageCreateInProgress = true;
            // The export project is stored in m_exportProject so the completion callback can
            // delete it.
            GMProject exportProject = ProjectInfo.Current.MakeExportProject(m_resourcesSet);
            m_exportProject = exportProject;

            CreateAssetPackage2(exportProject, ProjectInfo.Current, _details);
        }

        void CreateAssetPackage2(GMProject exportProject, GMProject srcProject, ProjectTool.ProjectExportDetails _details)
        {
            // Creates the temporary staging folder and sets m_pkgDir, which the later jobs use.
            string pkgDir = MakePackagingDir(DefaultMacros.PackageID);

            // Add metadata to project
            ResourceDictionary<string, string> metaData = exportProject.MetaData;
            if (metaData == null)
            {
                // A project without metadata gets a new dictionary, so the assignments below
                // always have a target.
                metaData = new ResourceDictionary<string, string>();
            }
            
            string pkgType = "Asset";
            metaData["PackageType"] = pkgType;
            metaData["PackageName"] = DefaultMacros.PackageName;
            metaData["PackageID"] = DefaultMacros.PackageID;
            metaData["PackagePublisher"] = DefaultMacros.PublisherName;
            metaData["PackageVersion"] = DefaultMacros.PackageVersion;

            exportProject.MetaData = metaData;

            // Set before the jobs run so that the wait loop below does not exit at once.
            isExporting = true;

            JobQueue jobs = new JobQueue();

            jobs.AddJob(
                "CopyProjectFiles",
                delegate( JobResultCallback _cb )
                {
                    CopyProjectFiles(exportProject, srcProject, pkgDir, _cb);
                });

            jobs.AddJob(
                "Removals",
                delegate( JobResultCallback _cb )
                {
                    RemoveProjectFiles(pkgDir, _details, _cb);
                });

            // The manifest step is queued only when a certificate file is configured; ZipPackage
            // is always last.
            if (String.IsNullOrWhiteSpace(DefaultMacros.MarketplaceCertificateFile) == false)
            {
                jobs.AddJob("WriteManifest", WriteManifest);
            }

            jobs.AddJob("ZipPackage", ZipPackage);

            // Runs once the queue finishes: it removes the staging folder and the export project,
            // logs the result, and then clears isExporting to release the wait loop.
            void OnCreatePackageDone(bool _bSuccess, object _data)
            {
	            // Delete temporary package folder
                FileSystem.DeleteDirectory(m_tempDir);

                if (m_exportProject != null)
                {
                    m_exportProject.Delete();
                    m_exportProject = null;
                }

                if (_bSuccess)
                {
                    Log.WriteLine(eLog.Default,"Created package file: {0}", m_pkgFile);

                    m_bPackageCreateInProgress = false;
                }
                else
                {
                    m_bPackageCreateInProgress = false;

                    Log.WriteLine(eLog.Default, "FAILED creating package at: {0}", m_pkgDir);
                    // On failure, _data carries the error result from the failing job to the
                    // dialog.
                    JobQueue.ShowErrorDialog("Marketplace_Package_CreateError",_data);
                }

                lock(m_exportLock)
                {
	                isExporting = false;
                }
                Console.WriteLine("All Done!");
            }

            jobs.Run(OnCreatePackageDone);

            // Makes the method synchronous: it returns only after OnCreatePackageDone has cleared
            // isExporting, checking every 100 ms.
            while(true)
            {
                lock(m_exportLock)
                {
                    if(!isExporting)
                    {
	                    break;
                    }
                }
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Deletes files in _folder that match _file, ignoring case: a "*.ext" pattern matches by
        /// extension, e.g. "*.png" deletes "a.PNG"; anything else matches by full file name. When
        /// _recursive is set, subfolders are handled first.
        /// </summary>
        private void RemoveFromFolder(string _folder, string _file, bool _recursive)
        {
	        if (_recursive)
	        {
		        List<string> folders = FileIO.GetFolderNamesFromFolder(_folder);
		        foreach (string folder in folders)
		        {
			        RemoveFromFolder(folder, _file, true);
		        }
	        }

	        List<string> files = FileIO.GetFileNamesFromFolder(_folder);

	        string fileExt = FileIO.GetExtension(_file);
	        foreach (string file in files)
	        {
		        if (FileIO.GetFileName(_file).StartsWith("*."))
		        {
			        if (FileIO.GetExtension(file).ToLowerInvariant() == fileExt.ToLowerInvariant())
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

        private void RemoveProjectFiles(string pkgDir, ProjectTool.ProjectExportDetails _details, JobResultCallback _cb)
        {
            foreach (string removal in _details.removals)
            {
                string fullPath = FileIO.PathCombine(pkgDir, removal);
                string folderPath = FileIO.FolderName(fullPath);
                // A removal whose combined path has no folder part is skipped.
                if (String.IsNullOrWhiteSpace(folderPath))
                    continue;

                string fileName = FileIO.GetFileName(removal);

                if (FileIO.FolderName(removal).EndsWith("**"))
                {
                    folderPath = FileIO.FolderName(folderPath);
                    RemoveFromFolder(folderPath, fileName, true);
                } 
                else if (FileIO.GetFileName(removal).StartsWith("*."))
                {
	                RemoveFromFolder(folderPath, fileName, false);
                }
                else if (FileIO.CheckFileExists(fullPath))
                {
                    FileIO.DeleteFile(fullPath);
                }
                else if (FileIO.CheckFolderExists(fullPath))
                {
                    FileIO.DeleteFolder(fullPath);
                }
            }

            // Reports success whatever was matched or deleted.
            _cb(true, null);
        }

        private void CopyProjectFiles(GMProject exportProject, GMProject srcProject, string pkgDir, JobResultCallback _cb)
        {
            // Saving the export project into the staging folder is the core copy step; if it
            // fails, the job fails and the rest is skipped.
            if (!exportProject.SaveAs(pkgDir, srcProject))
            {
                _cb(false, null);
                return;
            }

            // now write additional files
            PackageMetaData metaData = new PackageMetaData();

            metaData.package_id = DefaultMacros.PackageID;
            metaData.version = DefaultMacros.PackageVersion;
            metaData.display_name = DefaultMacros.PackageName;
            // Looks up the type name from the table, giving "asset".
            metaData.package_type = ms_packageTypeNames[(int)ePackageType.Asset];
            metaData.ide_version = "2023.4.0.0";

            string mdPath = FileAPIPath.Combine(pkgDir, "metadata.json");
            string mdJson = Newtonsoft.Json.JsonConvert.SerializeObject(metaData, Newtonsoft.Json.Formatting.Indented);
            // The write is awaited before success is reported, so metadata.json is present when
            // the zip step runs.
            FileSystem.WriteText(mdPath, mdJson, FileAPI.eFileMode.Create).wait();
            _cb(true, null);
        }

        /// <summary>
        /// Serializes and formats the package description, then writes it to assetpackage.yy in the
        /// staging folder, reporting success or a generic error through the write callbacks.
        /// </summary>
        void WritePackageFile(AssetPackage _pak, JobResultCallback _result)
        {
            string json = JsonHelper.Serialize(_pak);
            json = JsonHelper.FormatJson(json, true);

            FileSystem.WriteText(
                FileAPIPath.Combine(m_pkgDir, kPackageFile),
                json,
                delegate( object _res, object _ud )
                {
                    _result(true, null);
                },
                delegate( FileError _res, string _message, object _ud )
                {
                    _result(false, new ErrorResult("Marketplace_Package_GenericError", _message));
                }, FileAPI.eFileMode.Create
            );
        }

        void WriteManifest(JobResultCallback _result)
        {
            PackageManifest manifest = new PackageManifest();

            string certFile = DefaultMacros.MarketplaceCertificateFile;
            string certPass = DefaultMacros.MarketplaceCertificatePassword;

            // A missing certificate setting or certificate file ends the job as failed before any
            // manifest work is done.
            if (string.IsNullOrEmpty(certFile))
            {
                _result(false, "Marketplace_Package_CertSettingsMissing");
                return;
            }

			if (FileSystem.FileExists(certFile).wait() == eError.FAILED)
			{
				_result(false, new ErrorResult("Marketplace_Package_CertFileMissing", certFile));
				return;
			}

            // CreateManifest receives _result, so it reports the job outcome itself.
            manifest.CreateManifest(m_pkgDir, certFile, certPass, _result);
        }

        /// <summary>
        /// Zips the staging folder, either to the local save path or to
        /// "&lt;PackageOutputPath&gt;/&lt;PackageID&gt;.yymps", and records the result in m_pkgFile
        /// for the completion log.
        /// </summary>
        void ZipPackage(JobResultCallback _result)
        {
            string savePath;

            string pkgOutputPath = MacroExpansion.Expand(DefaultMacros.PackageOutputPath);
            string pkgId = DefaultMacros.PackageID;

            if (m_bLocalPackage)
            {
                savePath = m_localPackageSavePath;
                string folder = Path.GetDirectoryName(savePath);
                // Creates the parent folder of the chosen save path if it is missing.
                if (FileSystem.DirectoryExists(folder).wait() == eError.FAILED)
                {
                    FileSystem.CreateDirectory(folder).wait();
                }
            }
            else
            {
                // A null output path is checked as an empty string.
                if (FileSystem.DirectoryExists(pkgOutputPath??"").wait() == eError.FAILED)
                {
                    FileSystem.CreateDirectory(pkgOutputPath).wait();
                }

                savePath = FileAPIPath.Combine(pkgOutputPath, pkgId + ".yymps");
            }

            // Any existing file is removed first, because ZipFile.CreateFromDirectory throws if
            // the destination already exists.
            FileIO.DeleteFile(savePath);

            string pkgDir = MacroExpansion.Expand(m_pkgDir);
            m_pkgFile = savePath;

            // Archives the contents of the staging folder, with its files at the root of the zip.
            ZipFile.CreateFromDirectory(pkgDir, savePath);

            if (!m_bLocalPackage)
            {
	            // For a non-local package, assetpackage.yy is also copied next to the archive as
	            // "<PackageID>_assetpackage.yy", replacing any earlier copy.
	            string src = FileAPIPath.Combine(m_pkgDir, kPackageFile);
	            string dst = FileAPIPath.Combine(pkgOutputPath, pkgId + "_" + kPackageFile);
	            FileSystem.DeleteFile(dst).wait();
	            FileSystem.CopyFile(src, dst).wait();
            }
            _result(true, null);
        }

        #endregion

        /// <summary>
        /// Only clears the in-progress flag; it does not touch the staging folder or the export
        /// project.
        /// </summary>
        protected void CloseExporter()
        {
            m_bPackageCreateInProgress = false;
        }
    }
}
