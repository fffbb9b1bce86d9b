/*
 * Builds a package archive from a chosen subset of the current project's resources.
 * SelectResources or SelectAllResources fills m_resourcesSet. SaveAndCreateAssetPackage then turns
 * that set into an export project and runs a JobQueue with these steps: copy the project and write
 * metadata.json, apply removal patterns, optionally write a signed manifest, then zip.
 * OnCreatePackageDone deletes the temp folder and the export project and clears isExporting under
 * m_exportLock. CreateAssetPackage2 polls that flag, so the call blocks until the queue finishes.
 * For local packages, call SetPackagePath first, because ZipPackage writes to that path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
using Core;
using Core.Errors;
using Core.Mathematics;
using SolbeTec.Core;
using SolbeTec.Core.Attributes;
using SolbeTec.Core.AssetData;
using SolbeTec.Core.Audiogroup;
using SolbeTec.Core.Datafile;
using SolbeTec.Core.Errors;
using SolbeTec.Core.LocalSettings;
using SolbeTec.Core.Macros;
using SolbeTec.Core.Models;
using SolbeTec.Core.TExture;
using SolbeTec.Core.Texturegroup;
using SolbeTec.Core.Thumbnail;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Core.Utils.Localisation;
using SolbeTec.FileAPI;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Resources;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesNOV23
{
	public class PackageExporter
	{
		private const string kCreatePublisherURL = "${marketplaceURI}/registration";

		private const string kIDEPackageVersion = "2.3";
		// manifest
		internal const string kPackageFile		= "assetpackage.yy";
		internal const string kManifestFile		= "yymanifest.xml";

		/// <summary>
		/// CopyProjectFiles writes entry 0 as package_type in metadata.json.
		/// </summary>
		private static readonly string[] ms_packageTypeNames =
		{
			"asset"
		};
		public enum ePackageType
		{
			Asset,
		};
		/// <summary>
		/// Shared generator that gives each packaging temp folder a random numeric suffix.
		/// </summary>
		static Random TempRandom = new Random();

		/// <summary>
		/// m_pkgDir is the folder that gets zipped. It sits inside m_tempDir, which
		/// OnCreatePackageDone deletes as a whole.
		/// </summary>
		private string			m_pkgDir;
		private string			m_tempDir;
		/// <summary>
		/// Set by ZipPackage to the archive path so the completion log can report it.
		/// </summary>
		private string			m_pkgFile;
		private string			m_projectTypeName;
		/// <summary>
		/// When true, ZipPackage writes to m_localPackageSavePath. Otherwise it writes
		/// "&lt;PackageID&gt;.yymps" under PackageOutputPath and also copies assetpackage.yy beside
		/// it.
		/// </summary>
		private bool			m_bLocalPackage = true;
		/// <summary>
		/// Set by SaveAndCreateAssetPackage, and cleared on completion or by CloseExporter.
		/// </summary>
		private bool			m_bPackageCreateInProgress;
		/// <summary>
		/// The selection handed to MakeExportProject. Most selection steps replace it with a new
		/// set, while RemoveFolderResources removes from it in place.
		/// </summary>
		private HashSet<ResourceBase> m_resourcesSet = new HashSet<ResourceBase>();
		/// <summary>
		/// Kept so OnCreatePackageDone can delete the export project after success or failure.
		/// </summary>
		private GMProject m_exportProject;
		private const string kCreatePackageTabTitle = "Marketplace_CreateNewPackage";
		private const string kUpdatePackageTabTitle = "Marketplace_UpdatePackage";
		private const string kCreateLocalPackageTabTitle = "Package_CreateLocalPackage";
		private string m_localPackageSavePath;

		/// <summary>
		/// Example: with a package id of "pkg", this yields &lt;temp&gt;/package_12345/pkg. Macros
		/// are expanded only after the path is combined.
		/// </summary>
		private string MakePackagingDir(string _packageId)
		{
			// Create a temporary file that we'll copy the package to before zipping
			// all of it together.
			m_tempDir = FileAPIPath.Combine(Path.GetTempPath(), "package_" + TempRandom.Next());
			// Only the last path segment of the id is used, so a path-like id does not create
			// nested folders.
			m_pkgDir = FileAPIPath.Combine(m_tempDir, FileAPIPath.GetFileName(_packageId));
			m_pkgDir = MacroExpansion.Expand(m_pkgDir);

			// create the actual directory for the temporary folder
			FileSystem.CreateDirectory(m_pkgDir).wait();

			Log.WriteLine(eLog.Verbose, "Created package dir:{0}", MacroExpansion.Expand(m_pkgDir));

			return m_pkgDir;
		}

		public void SetPackagePath(string _path)
		{
			this.m_localPackageSavePath = _path;
		}

		/// <summary>
		/// Takes every project resource except the project itself, then adds folders, texture
		/// groups and audio groups. Converting to a HashSet drops duplicates. Options are not added
		/// here.
		/// </summary>
		public void SelectAllResources()
		{
			this.m_resourcesSet = ProjectInfo.Current.GetProjectResources((_in) => _in.Where((_resId) => _resId != ProjectInfo.Current)).ToHashSet();
			m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Folders).ToHashSet();
			m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.TextureGroups).ToHashSet();
			m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.AudioGroups).ToHashSet();
		}
		public void SelectResources(ProjectTool.ProjectExportDetails _details)
		{
			// With no includes, excludes, folders or options given, the export falls back to the
			// whole project.
			if (_details.includes.Count == 0 && _details.excludes.Count == 0 && _details.includedFolders.Count == 0 && _details.excludedFolders.Count == 0 && _details.options.Count == 0)
			{
				SelectAllResources();
				return;
			}
			// An empty includes list lets every name pass, while excludes always apply. Both
			// compare names case-insensitively. Example: includes {"spr_a"} keeps only the
			// resource named spr_a, in any case.
			this.m_resourcesSet = ProjectInfo.Current.GetProjectResources((_in) => _in.Where((_resId) => {
				var res = _resId;
				return (_details.includes.Count == 0 || _details.includes.Contains(res.name, StringComparer.OrdinalIgnoreCase)) && !_details.excludes.Contains(res.name, StringComparer.OrdinalIgnoreCase);
			})).ToHashSet();
			// "ALL" must be the first option and is matched case-sensitively. It adds every
			// option; otherwise options are picked by case-insensitive name.
			if (_details.options.Count > 0 && "ALL" == _details.options.First())
			{
				m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Options).ToHashSet();
			} else if (_details.options.Count > 0) {
				List<GMOptionsBase> lst = ProjectInfo.Current.Options.Where((_x) => _details.options.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToList();
                m_resourcesSet = m_resourcesSet.Concat(lst).ToHashSet();
			}
			if (_details.includedFolders.Count > 0)
			{
				// Included folders are matched by folderPath. Their contents are pulled in by the
				// expansion loop below.
				List<GMFolder> fl = ProjectInfo.Current.Folders.Where((_x) => _details.includedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
				m_resourcesSet = m_resourcesSet.Concat(fl).ToHashSet();
			}
			if (_details.excludedFolders.Count > 0)
			{
				// Excluded folders leave the set, and their non-included contents are removed
				// recursively. References from other kept resources can still bring items back
				// during expansion.
				List<GMFolder> fl = ProjectInfo.Current.Folders.Where((_x) => _details.excludedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
				m_resourcesSet = m_resourcesSet.Except(fl).ToHashSet();
				foreach(GMFolder f in fl)
				{
					RemoveFolderResources(f, _details);
				}
			}
			List<ResourceBase> parentsToAdd = new List<ResourceBase>();
			// Count is re-read on each pass and the set may grow, so newly added resources can be
			// expanded in turn.
			for(int i =0; i < m_resourcesSet.Count; i++)
			{
				var res = m_resourcesSet.ElementAt(i);
				if (res is GMFolder)
				{
					// A folder pulls in its children, except subfolders whose path is excluded.
					// Any other resource pulls in the resources listed in its m_refPatchList.
					m_resourcesSet = m_resourcesSet.Concat(res.references.Where(_r => !(_r is GMFolder _f && _details.excludedFolders.Contains(_f.folderPath, StringComparer.OrdinalIgnoreCase)))).ToHashSet();
				}
				else
				{
					m_resourcesSet = m_resourcesSet.Concat(res.m_refPatchList.Select((x) => x.resource).ToList()).ToHashSet();
				}
				// Each ancestor folder is recorded so the hierarchy survives. They are added after
				// the loop, so their other children are not pulled in.
				GMFolder parentFolder = res.parent as GMFolder;
				while (parentFolder != null)
				{
					parentsToAdd.Add(parentFolder);
					parentFolder = parentFolder.parent as GMFolder;
				}
			}
			// Appends the ancestors, then drops any non-folder resource whose name is excluded,
			// even if expansion re-added it. Folders are kept regardless of name.
			m_resourcesSet = m_resourcesSet.Distinct().Concat(parentsToAdd).Distinct().Where((_x) => (_x is GMFolder) || !_details.excludes.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToHashSet();
		}

		/// <summary>
		/// Remove the resources held in an excluded folder (and its sub folders) unless they are explicitly included.
		/// </summary>
		private void RemoveFolderResources(GMFolder _folder, ProjectTool.ProjectExportDetails _details)
		{
			// Recurses into subfolders and removes only non-folder resources that are not
			// explicitly included.
			foreach (ResourceBase res in _folder.references)
			{
				GMFolder subFolder = res as GMFolder;
				if (subFolder != null)
				{
					RemoveFolderResources(subFolder, _details);
				}
				else if (!_details.includes.Contains(res.name, StringComparer.OrdinalIgnoreCase))
				{
					m_resourcesSet.Remove(res);
				}
			}
		}

		/// <summary>
		/// Call after selecting resources. The method returns only once the whole job queue has
		/// finished.
		/// </summary>
		public void SaveAndCreateAssetPackage(ProjectTool.ProjectExportDetails _details)
		{
			m_bPackageCreateInProgress = true;
			var exportProject = (ProjectInfo.Current).MakeExportProject(m_resourcesSet);
			m_exportProject = exportProject;
			CreateAssetPackage2(exportProject, ProjectInfo.Current, _details);
		}

		private void CreateAssetPackage2(GMProject exportProject, GMProject srcProject, ProjectTool.ProjectExportDetails _details)
		{
			// Sets m_tempDir and m_pkgDir, which the later jobs rely on.
			string pkgDir = MakePackagingDir(DefaultMacros.PackageID);

			// Set the metadata (Used as (optional) data in the asset browser) [shows the category]
			var data = exportProject.MetaData;
			// Existing metadata is kept, and the five package keys below are overwritten.
			if (data == null)
				data = new ResourceDictionary<string, string>();

			var pkgType = ePackageType.Asset;
			data["PackageType"] = pkgType.ToString();
			data["PackageName"] = DefaultMacros.PackageName;
			data["PackageID"] = DefaultMacros.PackageID;
			data["PackagePublisher"] = DefaultMacros.PublisherName;
			data["PackageVersion"] = DefaultMacros.PackageVersion;
			exportProject.MetaData = data;
			// Set before the queue runs so the wait loop below does not exit early.
			isExporting = true;
			// create package queue
			var packageJobs = new JobQueue();

			// Synchronous job to copy project files to the target package directory
			packageJobs.AddJob("CopyProjectFiles",
				(_cb) => CopyProjectFiles(exportProject, srcProject, pkgDir, _cb));

			// Runs after the copy, so removal patterns act on the copied files in pkgDir.
			packageJobs.AddJob("Removals", (_cb) => RemoveProjectFiles(pkgDir, _details, _cb));

			// Synchronous job to write manifest after project files are copied
			if (!string.IsNullOrWhiteSpace(DefaultMacros.MarketplaceCertificateFile))
				packageJobs.AddJob("WriteManifest", WriteManifest);

			// Synchronous job to package up into a pkg file.
			packageJobs.AddJob("ZipPackage", ZipPackage);


			// Create the job queue asynchronously....
			packageJobs.Run(OnCreatePackageDone);

			// Blocks the calling thread, checking every 100 ms until OnCreatePackageDone clears
			// isExporting.
			while (true)
			{
				lock(m_exportLock)
				{
					if (!isExporting)
						break;
				}
				System.Threading.Thread.Sleep(100);

			}
		}
		/// <summary>
		/// When recursive, subfolders are handled first. A "*.ext" name deletes by extension and
		/// any other name deletes by exact file name, both case-insensitively. Example: "*.png"
		/// deletes both a.PNG and b.png.
		/// </summary>
		private void RemoveFromFolder(string _folder, string _file, bool _recursive)
		{
			if (_recursive)
			{
				foreach (string folder in FileIO.GetFolderNamesFromFolder(_folder))
				{
					RemoveFromFolder(folder, _file, true);
				}
			}
			var files = FileIO.GetFileNamesFromFolder(_folder);
			var ext = FileIO.GetExtension(_file);
			foreach (string fl in files)
			{
				if (FileIO.GetFileName(_file).StartsWith("*."))
				{
					if (FileIO.GetExtension(fl).ToLowerInvariant() == ext.ToLowerInvariant())
					{
						FileIO.DeleteFile(fl);
					}
				}
				else if (FileIO.GetFileName(fl).ToLowerInvariant() == _file.ToLowerInvariant())
				{
					FileIO.DeleteFile(fl);
				}
			}
		}
		private void RemoveProjectFiles(string pkgDir, ProjectTool.ProjectExportDetails _details, JobResultCallback _cb)
		{
			foreach (string removal in _details.removals)
			{
				string targetPath = FileIO.PathCombine(pkgDir, removal);
				string folder = FileIO.FolderName(targetPath);
				// A removal with no folder part is skipped.
				if (!string.IsNullOrWhiteSpace(folder))
				{
                    var fileName = FileIO.GetFileName(removal);
					if (FileIO.FolderName(removal).EndsWith("**"))
					{
						// sweep in the folders
						folder = FileIO.FolderName(folder);
                        RemoveFromFolder(folder, fileName, true);
					}
					else if (FileIO.GetFileName(removal).StartsWith("*."))
					{
						// "*.ext" without "**" only clears matching files directly in that folder.
						RemoveFromFolder(folder, fileName, false);
					}
					else if (FileIO.CheckFileExists(targetPath))
					{
						FileIO.DeleteFile(targetPath);
					}
					else if (FileIO.CheckFolderExists(targetPath))
					{
						FileIO.DeleteFolder(targetPath);
					}
				}
			} // foreach removal
			_cb(true, null);
		} // RemoveProject Files

        /// <summary>
        /// Copy the project to the packaging directory.
        /// </summary>
        /// <param name="pkgDir">The target packaging directory.</param>
        /// <param name="_cb">Callback when the project has been copied.</param>
        private void CopyProjectFiles(GMProject exportProject, GMProject srcProject, string pkgDir, JobResultCallback _cb)
		{
	        // If saving fails, failure is reported with no error data.
	        if (!exportProject.SaveAs(pkgDir, srcProject))
	        {
	            _cb(false, null);
	            return;
	        }
			// metadata.json sits at the package root beside the saved project. Its ide_version is
			// a fixed string.
			PackageMetaData meta = new PackageMetaData();
			meta.package_id = DefaultMacros.PackageID;
			meta.version = DefaultMacros.PackageVersion;
			meta.display_name = DefaultMacros.PackageName;
			meta.package_type = ms_packageTypeNames[0];
			meta.ide_version = "2023.4.0.0";
            string metaDest = FileAPIPath.Combine(pkgDir, "metadata.json");
			string json  = Newtonsoft.Json.JsonConvert.SerializeObject(meta, Newtonsoft.Json.Formatting.Indented);
			// Waits so the file exists before the job reports success.
			FileSystem.WriteText(metaDest, json, eFileMode.Create).wait();
            _cb(true, null);
		}

		/// <summary>
		/// Indicates we are done packaging (complete or fail), and also invokes 
		/// the callback if one is given.
		/// </summary>
		private void OnCreatePackageDone(bool _bSuccess, object _data)
		{
            // remove temp directory
            FileSystem.DeleteDirectory(m_tempDir);

			if (m_exportProject != null)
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
				m_bPackageCreateInProgress = false;

				Log.WriteLine(eLog.Default, "FAILED creating package at: {0}", m_pkgDir);
				// Shows the error data the failing job passed in.
				JobQueue.ShowErrorDialog("Marketplace_Package_CreateError", _data);
            }
			// Clearing the flag under the lock releases the wait loop in CreateAssetPackage2.
			lock(m_exportLock)
			{
				isExporting = false;
			}
			
            Console.WriteLine("All Done!");
		}

		/// <summary>
		/// Serialises the package to assetpackage.yy in the package root. The write is
		/// asynchronous, and its outcome is mapped onto the job callback, with failures wrapped in
		/// an ErrorResult.
		/// </summary>
		private void WritePackageFile(AssetPackage _pak, JobResultCallback _result)
		{
			// Save the package in the root directory
			string dest = FileAPIPath.Combine(m_pkgDir, kPackageFile);
			var json = JsonHelper.Serialize(_pak);
			json = JsonHelper.FormatJson(json, true);
			FileSystem.WriteText(dest, json, (_res, _ud) =>
			{
				_result(true, null);
			}, (_res, _message, _ud) =>
			{
				_result(false, new ErrorResult("Marketplace_Package_GenericError", _message));
			}, eFileMode.Create);
		}
		/// <summary>
		/// Shared between the blocking wait loop and the completion callback. m_exportLock guards
		/// the loop's read and the final clear.
		/// </summary>
		private bool isExporting = false;
		private object m_exportLock = new object();
		/// <summary>
		/// Write the package xml file
		/// </summary>
		private void WriteManifest(JobResultCallback _result)
		{
			// We need to save off the manifest in the package temp folder, then include it in the
			// zipping up procedures.

			PackageManifest pm = new PackageManifest();
			// Without a certificate file, no manifest is made. A missing file reports an error
			// that names the path, and CreateManifest reports its own result through _result.
			string certFile = DefaultMacros.MarketplaceCertificateFile;
			string certPassword = DefaultMacros.MarketplaceCertificatePassword;

			// Certificate file not set, so we won't make a manifest.
			if (string.IsNullOrEmpty(certFile))
			{
				_result(false, "Marketplace_Package_CertSettingsMissing");
				return;
			}

			// error out if cert file not found
			if (FileSystem.FileExists(certFile).wait() != eFileErrorResult.Ok)
			{
				_result(false, new ErrorResult("Marketplace_Package_CertFileMissing", certFile));
				return;
			}

			// Create the manifest file
			pm.CreateManifest(m_pkgDir, certFile, certPassword, _result);
		}

		/// <summary>
		/// Zip up everything in the asset container package folder, and save it as an .yymps file
		/// in the correct path.
		/// </summary>
		private void ZipPackage(JobResultCallback _result)
		{
			string dest;
			// Expanded even for local packages, though only the non-local branch uses it.
			string outputPath = MacroExpansion.Expand(DefaultMacros.PackageOutputPath);
			
			// Create the zip file!!!
			string pkgName = DefaultMacros.PackageID;
			if (m_bLocalPackage)
			{
				dest = m_localPackageSavePath;
                string targetDir = Path.GetDirectoryName(dest);
                if (FileSystem.DirectoryExists(targetDir).wait() != eFileErrorResult.Ok)
                {
                    FileSystem.CreateDirectory(targetDir).wait();
                }
			}
			else
			{
				// create output path if it doesn't exist.
				if (FileSystem.DirectoryExists(outputPath ?? "").wait() != eFileErrorResult.Ok)
				{
					FileSystem.CreateDirectory(outputPath).wait();
				}
				dest = FileAPIPath.Combine(outputPath, pkgName + ".yymps");
			}
			// Any existing archive is deleted first, because ZipFile.CreateFromDirectory throws if
			// the destination already exists.
			FileIO.DeleteFile(dest);

			// the full package folder to zip up
			string pkgDir = MacroExpansion.Expand(m_pkgDir);
			
			// get the output filename


			m_pkgFile = dest;

			// Zips the contents of pkgDir, without the folder itself as a root entry.
			ZipFile.CreateFromDirectory(pkgDir, dest);

			// remember to copy package metadata as a separate file
			if (!m_bLocalPackage)
			{
				// copy the original assetpackage.yy outside of the .yymps file
				// Save the package in the root directory
				string kPackageFilePath = FileAPIPath.Combine(m_pkgDir, kPackageFile);
				// The copy is named "<PackageID>_assetpackage.yy" in the output folder. Any old
				// copy is deleted first.
				var r = FileAPIPath.Combine(outputPath, pkgName + "_"+kPackageFile);
				FileSystem.DeleteFile(r).wait();
				FileSystem.CopyFile(kPackageFilePath, r).wait();
			}

			// Success is reported here. Exceptions from zipping are not caught in this method.
			_result(true, null);
		}

		/// <summary>
		/// Clears only the in-progress flag; no files or temp folders are touched.
		/// </summary>
		protected void CloseExporter()
		{
			m_bPackageCreateInProgress = false;
		}
	}
}
