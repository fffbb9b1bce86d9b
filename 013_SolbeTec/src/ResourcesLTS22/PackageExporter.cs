/*
 * Builds an asset package from the current project. It selects resources, writes a filtered copy
 * of the project into a temporary directory, deletes requested files, optionally adds a signed
 * manifest, and zips the directory. SelectResources or SelectAllResources fills m_resourcesSet,
 * and SaveAndCreateAssetPackage hands that set to MakeExportProject. CreateAssetPackage2 queues
 * jobs that share m_pkgDir, m_tempDir and m_pkgFile, then polls isExporting under m_exportLock
 * until OnCreatePackageDone clears it, so the caller blocks until the queue finishes.
 * m_bLocalPackage starts true and nothing here changes it, so SetPackagePath has to be called
 * before exporting.
 */
using Core;
using Core.Operations;
using Core.SystemInterface;
using Core.Utils;
using Core.Utils.FileAPI;
using Core.XML;
using Core.YYObject;
using CoreOS.CryptoTools;
using GMS.Mobile;
using GMS.Plugins.YPM;
using GMTool;
using GMTool.Legacy.Resources.Editors;
using ProjectTool;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.FileAPI;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Resources;

namespace SolbeTec.ResourcesLTS22
{
	class
	PackageExporter
	{
		/// <summary>
		/// Enum values index ms_packageTypeNames, so Asset (0) maps to "asset", the package_type
		/// written to metadata.json.
		/// </summary>
		public enum ePackageType { Asset };
		static readonly string[] ms_packageTypeNames = { "asset" };
		/// <summary>
		/// ZipPackage uses this to choose between the path from SetPackagePath and
		/// PackageOutputPath plus PackageID with a ".yymps" extension.
		/// </summary>
		private bool m_bLocalPackage = true;
		
		const string kCreatePublisherURL = "${marketplaceURI}/registration";
		const string kIDEPackageVersion = "2.3";
		internal const string kPackageFile = "assetpackage.yy";
		internal const string kManifestFile = "yymanifest.xml";
		/// <summary>
		/// Resources to export. Each Select call replaces it, and being a set keeps each resource
		/// once as reference lists are merged in.
		/// </summary>
		HashSet<ResourceBase> m_resourcesSet = new HashSet<ResourceBase>();

		/// <summary>
		/// Creates a new random directory under the system temp path, plus a subdirectory named
		/// after the last path segment of the id. For example, id "com.x.pkg" gives
		/// &lt;temp&gt;/package_&lt;n&gt;/com.x.pkg. m_tempDir is the root that OnCreatePackageDone
		/// deletes, and m_pkgDir is what gets zipped.
		/// </summary>
		private string MakePackagingDir(string _packageId)
		{
			m_tempDir = FileAPIPath.Combine(new[] { Path.GetTempPath(), "package_" + TempRandom.Next() });
			m_pkgDir = FileAPIPath.Combine(m_tempDir, FileAPIPath.GetFileName(_packageId));
            // Expanded before creation so the directory on disk and the path later jobs use
            // contain no unresolved macros.
            m_pkgDir = MacroExpansion.Expand(m_pkgDir);
            FileSystem.CreateDirectory(m_pkgDir).wait();

			Log.WriteLine(eLog.Verbose, "Created package dir:{0}", MacroExpansion.Expand(m_pkgDir));
			return m_pkgDir;
		}

		public void SelectAllResources()
		{
			// Takes every project resource except the project itself, then adds folders, texture
			// groups and audio groups; rebuilding a set each time drops any resource found in more
			// than one list.
			m_resourcesSet = ProjectInfo.Current.GetProjectResources(_in => _in.Where(_resId => (_resId != ProjectInfo.Current))).ToHashSet();
            m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Folders).ToHashSet();
            m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.TextureGroups).ToHashSet();
            m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.AudioGroups).ToHashSet();
        }

		public void SelectResources(ProjectExportDetails _details)
		{
            // When no filter of any kind is given, the whole project is exported.
            if ((_details.includes.Count == 0)
             && (_details.excludes.Count == 0)
             && (_details.includedFolders.Count == 0)
             && (_details.excludedFolders.Count == 0)
             && (_details.options.Count == 0))
            {
                SelectAllResources();
                return;
            }

            m_resourcesSet = ProjectInfo.Current.GetProjectResources
			(
				_in => _in.Where(_resId =>
				{
					var _res = _resId;
					bool bNotExcluded = _details.excludes.Contains(_res.name, StringComparer.OrdinalIgnoreCase) == false;
					// With an empty include list every non-excluded name passes; for example,
					// includes {} and excludes {"spr_a"} keeps all but spr_a, both compared
					// case-insensitively.
					bool bIncluded = _details.includes.Count == 0 || _details.includes.Contains(_res.name, StringComparer.OrdinalIgnoreCase);
					return bIncluded && bNotExcluded;
				})
			).ToHashSet();


            // Add the game options
			if(_details.options.Count != 0)
            {
				// Only the first entry is checked for "ALL", case-sensitively; otherwise options
				// are matched by name ignoring case.
				if("ALL" == _details.options.First())
				{
					m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Options).ToHashSet();
				}
				else
				{
                    var names = ProjectInfo.Current.Options.Where(_x => _details.options.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToList();
					m_resourcesSet = m_resourcesSet.Concat(names).ToHashSet();
				}
			}

            // Add the folders
            if (_details.includedFolders.Count != 0)
            {
                // Folders are matched by the full path from GetPath, not by name.
                var names = ProjectInfo.Current.Folders.Where(_x => _details.includedFolders.Contains(_x.GetPath(), StringComparer.OrdinalIgnoreCase)).ToList();
                m_resourcesSet = m_resourcesSet.Concat(names).ToHashSet();
            }

            // Remove any excluded folders, and their resources (if not explicitly included)
            if (_details.excludedFolders.Count != 0)
            {
                var names = ProjectInfo.Current.Folders.Where(_x => _details.excludedFolders.Contains(_x.GetPath(), StringComparer.OrdinalIgnoreCase)).ToList();
                // The excluded folders themselves are dropped first, then RemoveFolder strips
                // their contents.
                m_resourcesSet = m_resourcesSet.Except(names).ToHashSet();
				foreach(var f in names)
				{
					RemoveFolder(f);
				}
            }

			
			// Remove the contents of an excluded folder, unless explicitly included
			void RemoveFolder(GMFolder _folder)
			{
                // Walks subfolders recursively and removes each non-folder resource unless its
                // name is in includes; this Contains uses the default comparer, so it is
                // case-sensitive, unlike the name checks above.
                foreach (var r in _folder.references)
                {
                    if (r is GMFolder folder)
                    {
                        RemoveFolder(folder);
                    }
                    else if (_details.includes.Contains(r.name) == false)
                    {
                        m_resourcesSet.Remove(r);
                    }
                }
            }


            // We need to get all resources referenced in resources only ONCE.
            var extras = new List<ResourceBase>();
            // Count is re-read on every pass, so resources appended by Concat are visited too.
            // This turns the loop into a closure walk: a folder's contents and each resource's
            // m_refPatchList targets are added and then expanded in turn, stopping once no new
            // resource appears.
            for (int i = 0; i < m_resourcesSet.Count; i++)
            {
                var res = m_resourcesSet.ElementAt(i);

                // First level is dealt with above. If its a folder, we need to expand out its contents.
                if (res is GMFolder)
                    m_resourcesSet = m_resourcesSet.Concat(res.references.Where(_r => !(_r is GMFolder _f && _details.excludedFolders.Contains(_f.GetPath(), StringComparer.OrdinalIgnoreCase)))).ToHashSet();
                else
                    m_resourcesSet = m_resourcesSet.Concat(res.m_refPatchList.Select(_x => _x.resource).ToList()).ToHashSet();

                // Add parent folder
                if (res.parent is GMFolder)
                    extras.Add(res.parent);
            }
			// Reference expansion can bring back an excluded resource, so non-folders named in
			// excludes are filtered out again here, while folders are kept whatever their name.
			m_resourcesSet = m_resourcesSet.Concat(extras).Distinct().Where(_x => !( _x is GMFolder) ? !_details.excludes.Contains(_x.name, StringComparer.OrdinalIgnoreCase) : true).ToHashSet();
        }

        public void SetPackagePath(string _path)
        {
            m_localPackageSavePath = _path;
        }

        public void SaveAndCreateAssetPackage(ProjectExportDetails _details)
		{
			m_bPackageCreateInProgress = true;
			// The export project is kept in m_exportProject so OnCreatePackageDone can delete it
			// once the queue finishes.
			GMProject exportProject = ProjectInfo.Current.MakeExportProject(m_resourcesSet); // 1. Filter out those resources IDs we don't want included [export_source -> exportproject]
			m_exportProject = exportProject;
			CreateAssetPackage2(exportProject, ProjectInfo.Current, _details);
		}

		void CreateAssetPackage2(GMProject exportProject, GMProject srcProject, ProjectExportDetails _details)
		{
			string pkgDir = MakePackagingDir(DefaultMacros.PackageID);
            // Existing metadata is kept, but the five package keys below are always overwritten
            // from the macros.
            ResourceDictionary<string, string> metaData = exportProject.MetaData;
            if (metaData == null)
            {
                metaData = new ResourceDictionary<string, string>();
            }
            string assetPackageType = "Asset";
            metaData["PackageType"] = assetPackageType;
            metaData["PackageName"] = DefaultMacros.PackageName;
            metaData["PackageID"] = DefaultMacros.PackageID;
            metaData["PackagePublisher"] = DefaultMacros.PublisherName;
            metaData["PackageVersion"] = DefaultMacros.PackageVersion;
            exportProject.MetaData = metaData;

            // Set before the queue runs. If a fast queue cleared it first, setting it afterwards
            // would leave the wait loop below spinning forever.
            isExporting = true;
			JobQueue jobQueue = new JobQueue();
			// Jobs are queued in this order so files are copied, pruned and given a manifest in
			// pkgDir before ZipPackage archives that directory.
			jobQueue.AddJob("CopyProjectFiles", _cb => CopyProjectFiles(exportProject, srcProject, pkgDir, _cb));    // Copy YY files and everything we need across
                                                                                                                    // Remove and unwanted files!
            jobQueue.AddJob("Removals", _cb => RemoveProjectFiles(pkgDir, _details, _cb));
            // The manifest job is added only when the certificate macro has text; WriteManifest
            // still reports an empty or missing certificate itself.
            if (!string.IsNullOrWhiteSpace(DefaultMacros.MarketplaceCertificateFile))
			{
				jobQueue.AddJob("WriteManifest", WriteManifest);    // Need this if the macro was set!
			}
			jobQueue.AddJob("ZipPackage", ZipPackage);  // Finally zip it all up to the exports folder
			jobQueue.Run(OnCreatePackageDone);

            // Blocks the caller until OnCreatePackageDone clears isExporting, so the export
            // behaves synchronously. The flag is checked under the lock, and the sleep runs
            // outside it.
            while (true)
            {
				lock(m_exportLock)
				{
					if (isExporting == false)
						break;
                }
                Thread.Sleep(100);
            }
        }

		/// <summary>
		/// With _recursive, subfolders are handled depth-first before the folder's own files. A
		/// "*.ext" pattern deletes by extension ignoring case, so "*.png" removes "a.PNG"; any
		/// other name must equal the file name ignoring case.
		/// </summary>
		private void RemoveFromFolder(string _folder, string _file, bool _recursive)
		{
            // We're going to remove things from the folders provided.
            if (_recursive)
            {
                // Remove from subfolders!
                var folders = FileIO.GetFolderNamesFromFolder(_folder);
                foreach (var f in folders)
                {
                    RemoveFromFolder(f, _file, true);
                }
            }

            var files = FileIO.GetFileNamesFromFolder(_folder);
            var ext = FileIO.GetExtension(_file);
            foreach (var f in files)
            {
                if (FileIO.GetFileName(_file).StartsWith("*."))
                {
                    // Only the ext matches. 
                    if (FileIO.GetExtension(f).ToLowerInvariant() == ext.ToLowerInvariant())
                    {
                        // Delete this file
                        FileIO.DeleteFile(f);
                    }
                }
                else
                {
                    // Has to match exactly it seems!
                    if (FileIO.GetFileName(f).ToLowerInvariant() == _file.ToLowerInvariant())
                    {
                        FileIO.DeleteFile(f);
                    }
                }
            }
        }
        private void RemoveProjectFiles(string pkgDir, ProjectExportDetails _details, JobResultCallback _cb) 
		{
			foreach(var rem in _details.removals)
			{
				var path = FileIO.PathCombine(pkgDir, rem);
                var folder = FileIO.FolderName(path);
				// Entries whose combined path has no folder part are skipped entirely.
				if(string.IsNullOrWhiteSpace(folder))
				{
                    continue;
                }
				var filename = FileIO.GetFileName(rem);

				if (FileIO.FolderName(rem).EndsWith("**")) // This means we remove the path from ANY where in the package!
                {
					folder = FileIO.FolderName(folder);
					RemoveFromFolder(folder, filename, true);
				}
				else if (FileIO.GetFileName(rem).StartsWith("*."))
                {
					RemoveFromFolder(folder, filename, false);
				} 
				else if(FileIO.CheckFileExists(path))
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

        private void CopyProjectFiles(GMProject exportProject, GMProject srcProject, string pkgDir, JobResultCallback _cb)
        {
			// SaveAs writes the filtered project into pkgDir. If it fails, the job reports failure
			// with no error data and metadata.json is not written.
			if (!exportProject.SaveAs(pkgDir, srcProject))
			{
				_cb(false, null);
				return;
			}

            // Create the metadata.json file
            var package = new PackageMetaData();
            package.package_id = DefaultMacros.PackageID;
            package.version = DefaultMacros.PackageVersion;
            package.display_name = DefaultMacros.PackageName;
            package.package_type = ms_packageTypeNames[(int)ePackageType.Asset];
			package.ide_version = "2022.0.1.0";
            //Json usage
            var metadataPath = FileAPIPath.Combine(pkgDir, "metadata.json");
            var metadata = Newtonsoft.Json.JsonConvert.SerializeObject(package, Newtonsoft.Json.Formatting.Indented);
            // wait() blocks until the write finishes, so the file exists before the job reports
            // success and later jobs run.
            FileSystem.WriteText(metadataPath, metadata, eFileMode.Create).wait();

            _cb(true, null);
		}

		/// <summary>
		/// Completion callback for the queue. It deletes the whole temp root, which also removes
		/// pkgDir, and deletes the temporary export project. It then logs the result and shows an
		/// error dialog on failure. isExporting is cleared last, so the blocked CreateAssetPackage2
		/// resumes only after all cleanup.
		/// </summary>
		void OnCreatePackageDone(bool _bSuccess, object _data)
		{
			FileSystem.DeleteDirectory(m_tempDir);

			if(m_exportProject != null)
			{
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
				// Handle any errors
                m_bPackageCreateInProgress = false;
                Log.WriteLine(eLog.Default, "FAILED creating package at: {0}", m_pkgDir);

				JobQueue.ShowErrorDialog("Marketplace_Package_CreateError", _data);
			}

			lock (m_exportLock)
			{
				isExporting = false;
			}
			Console.WriteLine("All Done!");
		}

		/// <summary>
		/// Serializes the package description to formatted JSON in kPackageFile inside m_pkgDir,
		/// and reports through _result once the asynchronous write succeeds or fails.
		/// </summary>
		private void WritePackageFile(AssetPackage _pak, JobResultCallback _result)
		{
			string data;
			data = JsonHelper.Serialize(_pak);
			data = JsonHelper.FormatJson(data);

			FileSystem.WriteText
			(
				FileAPIPath.Combine(m_pkgDir, kPackageFile),
				data,
				(_res, _ud) =>
				{
					_result.Invoke(true, null);
				},
				(_res, _message, _ud) =>
				{
					_result.Invoke(false, new ErrorResult("Marketplace_Package_GenericError", _message));
				},
				eFileMode.Create
 			);
		}

		/// <summary>
		/// Verifies the certificate macro and file before signing; CreateManifest receives _result,
		/// so it reports the job's completion itself.
		/// </summary>
		private void WriteManifest(JobResultCallback _result)
		{
			PackageManifest m;
			m = new PackageManifest();
			string cert = DefaultMacros.MarketplaceCertificateFile;
			string pass = DefaultMacros.MarketplaceCertificatePassword;

			if (string.IsNullOrEmpty(cert))
			{
				_result(false, "Marketplace_Package_CertSettingsMissing");
				return;
			}

			if (FileSystem.FileExists(cert).wait() != eFileResult.Succeeded)
			{
				_result(false, new ErrorResult("Marketplace_Package_CertFileMissing", cert));
				return;
			}

			// Create the manifest and write it to the tmp dir
			//
			m.CreateManifest(m_pkgDir, cert, pass, _result);
		}

		/// <summary>
		/// Chooses the archive path and makes sure its directory exists. It then zips m_pkgDir so
		/// the archive root holds the package contents.
		/// </summary>
		private void ZipPackage(JobResultCallback _result)
		{	
			String path;
			String output	= MacroExpansion.Expand(DefaultMacros.PackageOutputPath);
			String endpath	= DefaultMacros.PackageID;

            if (m_bLocalPackage)
            {
                path = m_localPackageSavePath;
                var dir = Path.GetDirectoryName(path);
                if (FileSystem.DirectoryExists(dir).wait() != eFileResult.Succeeded)
                {
					FileSystem.CreateDirectory(dir).wait();
                }
            }
            else
            {
				if (FileSystem.DirectoryExists(output).wait() != eFileResult.Succeeded)
				{
					FileSystem.CreateDirectory(output).wait();
				}
				path = FileAPIPath.Combine(output, (endpath + ".yymps"));
			}

            // Delete it first to make sure
            FileIO.DeleteFile(path);
			
			// Expand the directory path first
			String dirpath = MacroExpansion.Expand(m_pkgDir);

			// Recorded before zipping so OnCreatePackageDone can log the file name.
			m_pkgFile = path;
            ZipFile.CreateFromDirectory(dirpath, path);

            // For marketplace output, the package JSON is also copied next to the archive as
            // "<PackageID>_assetpackage.yy", replacing any older copy.
            if (!m_bLocalPackage)
            {
                // Move the json file across
                var jsonSrc = FileAPIPath.Combine(m_pkgDir, kPackageFile);
                var jsonDest = FileAPIPath.Combine(output, (endpath + "_assetpackage.yy"));
                FileSystem.DeleteFile(jsonDest).wait();
                FileSystem.CopyFile(jsonSrc, jsonDest).wait();
            }


            _result.Invoke(true, null);
		}

		/// <summary>
		/// Only clears the in-progress flag; it does not touch the temp directory or isExporting.
		/// </summary>
		protected void CloseExporter()
		{
			m_bPackageCreateInProgress = false;
		}

		/// <summary>
		/// Set by MakePackagingDir and shared by the removal, manifest and zip jobs.
		/// </summary>
		private String m_pkgDir;
		private String m_tempDir;
		private String m_pkgFile;
		private String m_projectTypeName;
		private bool m_bPackageCreateInProgress = false;
		private GMProject m_exportProject = null;

		const string	kCreatePackageTabTitle	= "Marketplace_CreateNewPackage";
		const string	kUpdatePackageTabTitle	= "Marketplace_UpdatePackage";
		const string	kCreateLocalPackageTabTitle = "Package_CreateLocalPackage";

		/// <summary>
		/// Shared by all instances to make temp directory names.
		/// </summary>
		static System.Random TempRandom = new System.Random();

        private string m_localPackageSavePath;
		/// <summary>
		/// OnCreatePackageDone clears this under m_exportLock, and CreateAssetPackage2 polls it
		/// under the same lock.
		/// </summary>
		private bool isExporting;
        private object m_exportLock = new object();
    }
}
