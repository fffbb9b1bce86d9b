/*
 * Builds an asset package from the current project by selecting resources, saving them as an
 * export project into a temporary folder, writing metadata and an optional signed manifest, then
 * zipping that folder. SelectAllResources or SelectResources fills m_resourcesSet.
 * SaveAndCreateAssetPackage turns that set into an export project and calls CreateAssetPackage2.
 * That method queues copy, removal, optional manifest and zip jobs on a JobQueue, then blocks
 * until OnCreatePackageDone clears isExporting under m_exportLock. Earlier jobs set m_tempDir,
 * m_pkgDir and m_pkgFile, and later jobs and the completion callback read them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using SolbeTec.Maps;
using SolbeTec.Backup;
using SolbeTec.AssetManagement;
using Newtonsoft.Json;
using SolbeTec.BuildInjection;
using SolbeTec.FileAPI;
using SolbeTec.Core.Utils.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;

namespace SolbeTec.ResourcesJUN23;

public class PackageExporter
{
	public enum ePackageType
	{
		Asset
	}

	private const string kCreatePublisherURL = "${marketplaceURI}/registration";
	private const string kIDEPackageVersion = "2.3";

	/// <summary>
	/// Indexed by casting ePackageType to int, so entries must stay in enum order; Asset (0) maps
	/// to "asset".
	/// </summary>
	private static readonly string[] ms_packageTypeNames = { "asset" };

	/// <summary>
	/// When true and a save path has been set, ZipPackage writes to that path; when false, the zip
	/// goes to the output path and the package data file is copied beside it.
	/// </summary>
	private bool m_bLocalPackage = true;
	private string m_pkgDir = null;
	private string m_tempDir = null;
	internal const string kPackageFile = "assetpackage.yy";
	internal const string kManifestFile = "yymanifest.xml";
	private string m_pkgFile = null;
	private string m_projectTypeName = null;
	// true if project files are being exported
	private bool m_bPackageCreateInProgress = false;
	private GMProject m_exportProject = null;

	private static Random TempRandom = new Random();

	/// <summary>
	/// The resources to export; each Select method rebuilds it, and SaveAndCreateAssetPackage
	/// passes it to MakeExportProject.
	/// </summary>
	HashSet<ResourceBase> m_resourcesSet = new HashSet<ResourceBase>();

	public PackageExporter()
	{
	}

	/// <summary>
	/// The temp root gets a random suffix, e.g. package_12345, and holds a subfolder named after
	/// the last segment of the package id. OnCreatePackageDone deletes m_tempDir, while files are
	/// saved into and zipped from m_pkgDir.
	/// </summary>
	private string MakePackagingDir(string _packageId)
	{
		m_tempDir = FileAPIPath.Combine(Path.GetTempPath(), $"package_{TempRandom.Next().ToString()}");
		m_pkgDir = FileAPIPath.Combine(m_tempDir, FileAPIPath.GetFileName(_packageId));
		m_pkgDir = MacroExpansion.Expand(m_pkgDir);
		FileSystem.CreateDirectory(m_pkgDir).wait();
		Log.WriteLine(eLog.Verbose, "Created package dir:{0}", MacroExpansion.Expand(m_pkgDir));
		return m_pkgDir;
	}

	/// <summary>
	/// Read only by ZipPackage while m_bLocalPackage is true; a null or empty path falls back to
	/// the configured output path.
	/// </summary>
	public void SetPackagePath(string _path)
	{
		m_localPackageSavePath = _path;
	}

	/// <summary>
	/// Takes every project resource except the project itself, then adds folders, texture groups
	/// and audio groups; each ToHashSet drops duplicates.
	/// </summary>
	public void SelectAllResources()
	{
		m_resourcesSet = ProjectInfo.Current.GetProjectResources(_in => _in.Where(_resId => _resId != ProjectInfo.Current), false).ToHashSet();

		m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Folders).ToHashSet();

		m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.TextureGroups).ToHashSet();
		m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.AudioGroups).ToHashSet();
	}

	/// <summary>
	/// With every filter list empty this is the same as SelectAllResources. Otherwise name matching
	/// is case-insensitive, an empty include list admits every name, and a name in both lists is
	/// excluded.
	/// </summary>
	public void SelectResources(ProjectTool.ProjectExportDetails _details)
	{
		if (_details.includes.Count == 0 &&
			_details.excludes.Count == 0 &&
			_details.includedFolders.Count == 0 &&
			_details.excludedFolders.Count == 0 &&
			_details.options.Count == 0)
		{
			SelectAllResources();
			return;
		}

		m_resourcesSet = ProjectInfo.Current.GetProjectResources(_in => _in.Where(_resId =>
			(_details.includes.Count == 0 || _details.includes.Contains(_resId.name, StringComparer.OrdinalIgnoreCase)) &&
			!_details.excludes.Contains(_resId.name, StringComparer.OrdinalIgnoreCase)), false).ToHashSet();

		if (_details.options.Count != 0)
		{
			// Only the first entry is compared with "ALL", case-sensitively: ["ALL","x"] adds
			// every option, while ["all"] is matched by name like any other option.
			if ("ALL" == _details.options.First())
			{
				m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Options).ToHashSet();
			}
			else
			{
				var _options = ProjectInfo.Current.Options.Where(_x => _details.options.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToList();
				m_resourcesSet = m_resourcesSet.Concat(_options).ToHashSet();
			}
		}

		if (_details.includedFolders.Count != 0)
		{
			var _folders = ProjectInfo.Current.Folders.Where(_x => _details.includedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
			m_resourcesSet = m_resourcesSet.Concat(_folders).ToHashSet();
		}


		// Excluded folders leave the set along with the non-folder resources inside them, except
		// those named in includes.
		if (_details.excludedFolders.Count != 0)
		{
			var _folders = ProjectInfo.Current.Folders.Where(_x => _details.excludedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
			m_resourcesSet = m_resourcesSet.Except(_folders).ToHashSet();

			foreach (var _folder in _folders)
				RemoveFolderResources(_folder, _details);
		}

		var _parentFoldersOfSelectedResources = new List<ResourceBase>();
		// Count is re-read each pass, so resources added by Concat are visited as well and
		// references are pulled in transitively. Folders add their children except excluded
		// subfolders, and other resources add the targets in m_refPatchList. ElementAt walks the
		// set each time, so cost grows quadratically with set size.
		for (int _i = 0; _i < m_resourcesSet.Count; _i++)
		{
			var _res = m_resourcesSet.ElementAt(_i);
			if (_res is GMFolder)
				m_resourcesSet = m_resourcesSet.Concat(_res.references.Where(_r => !(_r is GMFolder _f && _details.excludedFolders.Contains(_f.folderPath, StringComparer.OrdinalIgnoreCase)))).ToHashSet();
			else
				m_resourcesSet = m_resourcesSet.Concat(_res.m_refPatchList.Select(x => x.resource).ToList()).ToHashSet();

			if (_res.parent is GMFolder)
			{
				// we need to select the group the sprite belongs to so that it is still saved out correctly.
				_parentFoldersOfSelectedResources.Add(_res.parent);
			}
		}

		
		// Parent folders are added after the loop, so their contents are not expanded. The final
		// filter reapplies excludes to non-folders only, so a resource pulled in by reference but
		// named in excludes is dropped, while folders are kept.
		m_resourcesSet = 
			m_resourcesSet
				.Concat(_parentFoldersOfSelectedResources)
				.Distinct()
				.Where(_x =>
					_x is GMFolder ||
					!_details.excludes.Contains(_x.name, StringComparer.OrdinalIgnoreCase))
				.ToHashSet();
	}

	/// <summary>
	/// Subfolders are only recursed into and never removed here; only their non-folder contents are
	/// removed, and names listed in includes survive.
	/// </summary>
	private void RemoveFolderResources(GMFolder _folder, ProjectTool.ProjectExportDetails _details)
	{
		foreach (var _reference in _folder.references)
		{
			if (_reference is GMFolder _subFolder)
				RemoveFolderResources(_subFolder, _details);
			else if (!_details.includes.Contains(_reference.name, StringComparer.OrdinalIgnoreCase))
				m_resourcesSet.Remove(_reference);
		}
	}

	/// <summary>
	/// A Select method must run first because the export project is built from m_resourcesSet; the
	/// call returns only after the whole job queue has finished.
	/// </summary>
	public void SaveAndCreateAssetPackage(ProjectTool.ProjectExportDetails _details)
	{
		m_bPackageCreateInProgress = true;
		
		GMProject _exportProject = ProjectInfo.Current.MakeExportProject(m_resourcesSet);
		m_exportProject = _exportProject;

		GMProject _assetProject = ProjectInfo.Current;
		CreateAssetPackage2(_exportProject, _assetProject, _details);
	}


	private void CreateAssetPackage2(GMProject exportProject, GMProject srcProject, ProjectTool.ProjectExportDetails _details)
	{
		string _pkgDir = MakePackagingDir(DefaultMacros.PackageID);

		// Set supporting project configuration for export
		ResourceDictionary<string, string> _metaData = exportProject.MetaData;
		if (_metaData == null)
		{
			_metaData = new ResourceDictionary<string, string>();
		}
		string projectTypeName = "Asset";
		_metaData["PackageType"] = projectTypeName;
		_metaData["PackageName"] = DefaultMacros.PackageName;
		_metaData["PackageID"] = DefaultMacros.PackageID;
		_metaData["PackagePublisher"] = DefaultMacros.PublisherName;
		_metaData["PackageVersion"] = DefaultMacros.PackageVersion;
		// Assigning back matters when MetaData was null and a new dictionary was created above.
		exportProject.MetaData = _metaData;

		// Set before Run, so a queue that finished during Run and cleared the flag would not have
		// that undone, which would leave the wait loop spinning.
		isExporting = true;

		JobQueue _pkgJob = new JobQueue();
		_pkgJob.AddJob("CopyProjectFiles", (_cb) => CopyProjectFiles(exportProject, srcProject, _pkgDir, _cb));
		_pkgJob.AddJob("Removals", (_cb) => RemoveProjectFiles(_pkgDir, _details, _cb));

		// Don't create a manifest if no certificate was specified
		if (!String.IsNullOrWhiteSpace(DefaultMacros.MarketplaceCertificateFile))
			_pkgJob.AddJob("WriteManifest", WriteManifest);

		// Jobs run in the order added: project files are saved before removals trim them, the
		// manifest is written over the final contents, and zipping comes last.
		_pkgJob.AddJob("ZipPackage", ZipPackage);
		_pkgJob.Run(OnCreatePackageDone, null);

		// Polls every 100 ms under m_exportLock, making the export synchronous for the caller; a
		// job that never reports back keeps this loop waiting.
		while (true)
		{
			lock (m_exportLock)
			{
				if (isExporting == false)
					break;
			}

			System.Threading.Thread.Sleep(100);
		}
	}

	/// <summary>
	/// With _recursive set, subfolders are handled before the folder's own files. A "*.ext" pattern
	/// deletes by extension ignoring case, e.g. "*.PNG" removes a.png; any other name deletes only
	/// a file of that exact name, ignoring case.
	/// </summary>
	private void RemoveFromFolder(string _folder, string _file, bool _recursive)
	{
		// delete folders first
		if (_recursive)
		{
			var _folders = FileIO.GetFolderNamesFromFolder(_folder);
			foreach (var _f in _folders)
			{
				RemoveFromFolder(_f, _file, true);
			}
		}

		var _files = FileIO.GetFileNamesFromFolder(_folder);
		var _ext = FileIO.GetExtension(_file);

		foreach (var _f in _files)
		{
			if (FileIO.GetFileName(_file).StartsWith("*."))
			{
				if (FileIO.GetExtension(_f).ToLowerInvariant() == _ext.ToLowerInvariant())
				{
					FileIO.DeleteFile(_f);
				}
			}
			else if (FileIO.GetFileName(_f).ToLowerInvariant() == _file.ToLowerInvariant())
			{
				FileIO.DeleteFile(_f);
			}
		}
	}

	private void RemoveProjectFiles(string pkgDir, ProjectTool.ProjectExportDetails _details, JobResultCallback _cb)
	{
		foreach (var _remove in _details.removals)
		{
			// special commands can be added 
			//#folder/*.extension - this will delete all files with the extension/s in the folder
			//#folder/filename - this will delete the file in the folder

			string _filePath = FileIO.PathCombine(pkgDir, _remove);
			string _folder = FileIO.FolderName(_filePath);

			if (!String.IsNullOrWhiteSpace(_folder))
			{
				string _file = FileIO.GetFileName(_remove);
				
				if (FileIO.FolderName(_remove).EndsWith("**"))
				{
					_folder = FileIO.FolderName(_folder);
					RemoveFromFolder(_folder, _file, true);
				}
				else if (FileIO.GetFileName(_remove).StartsWith("*."))
				{
					RemoveFromFolder(_folder, _file, false);
				}
				else if (FileIO.CheckFileExists(_filePath))
				{
					FileIO.DeleteFile(_filePath);
				}
				else if (FileIO.CheckFolderExists(_filePath))
				{
					FileIO.DeleteFolder(_filePath);
				}
			}
		}

		_cb(true, null);
	}


	/// <summary>
	/// A failed SaveAs reports failure with no data, so metadata.json is written only into a
	/// successfully saved package folder.
	/// </summary>
	private void CopyProjectFiles(GMProject exportProject, GMProject srcProject, string pkgDir, JobResultCallback _cb)
	{
		// copy project structure from source project
		// Save assetproject and editing resources (external resources will be copied, but with flattened structure)
		if (!exportProject.SaveAs(pkgDir, srcProject))
		{
			_cb(false, null);
			return;
		}

		// Save Package meta project
		PackageMetaData _pkgMetadata = new PackageMetaData();
		_pkgMetadata.package_id = DefaultMacros.PackageID;
		_pkgMetadata.version = DefaultMacros.PackageVersion;
		_pkgMetadata.display_name = DefaultMacros.PackageName;
		// The ide_version below is a fixed literal and does not use kIDEPackageVersion.
		_pkgMetadata.package_type = ms_packageTypeNames[(int)ePackageType.Asset];
		_pkgMetadata.ide_version = "2023.4.0.0";
		string _json_path = FileAPIPath.Combine(pkgDir, "metadata.json");
		var _metadata_json = JsonConvert.SerializeObject(_pkgMetadata, Formatting.Indented);
		// always overwrite existing file
		FileSystem.WriteText(_json_path, _metadata_json, eFileMode.Create).wait();

		_cb(true, null);
	}


	/// <summary>
	/// Runs when the queue finishes, with success or failure. The temp folder and export project
	/// are removed in both cases, and isExporting is cleared last so cleanup completes before
	/// CreateAssetPackage2 returns.
	/// </summary>
	private void OnCreatePackageDone(bool _bSuccess, object _data)
	{
		// remove the temporary package resources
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
			JobQueue.ShowErrorDialog("Marketplace_Package_CreateError", _data);
		}

		lock (m_exportLock)
		{
			isExporting = false;
		}

		Console.WriteLine("All Done!");
	} 
	    
	/// <summary>
	/// Writes the serialized package as assetpackage.yy inside m_pkgDir and reports the outcome
	/// through the write callbacks; ZipPackage copies this file out when m_bLocalPackage is false.
	/// </summary>
	private void WritePackageFile(AssetPackage _pak, JobResultCallback _result)
	{
		string _AssetPackageContent = JsonHelper.Serialize(_pak);
		_AssetPackageContent = JsonHelper.FormatJson(_AssetPackageContent, true);

		FileSystem.WriteText(
			FileAPIPath.Combine(m_pkgDir, kPackageFile),
			_AssetPackageContent,
			(_res, _ud) =>
			{
				_result(true, null);
			},
			(_res, _message, _ud) =>
			{
				_result(false, new ErrorResult("Marketplace_Package_GenericError", _message));
			},
			eFileMode.Create);
	}

	/// <summary>
	/// The certificate path is checked for emptiness and then existence, each failure reporting its
	/// own message key. On success, CreateManifest is handed _result and reports completion itself.
	/// </summary>
	private void WriteManifest(JobResultCallback _result)
	{
		PackageManifest _manifestData = new PackageManifest();

		// Always sign package dirs
		string _certPath = DefaultMacros.MarketplaceCertificateFile;
		string _certPass = DefaultMacros.MarketplaceCertificatePassword;

		// Check project settings for valid cert
		if (String.IsNullOrEmpty(_certPath))
		{
			_result(false, "Marketplace_Package_CertSettingsMissing");
			return;
		}
		else if (FileSystem.FileExists(_certPath).wait() != eFileresult.SUCCESS)
		{
			_result(false, new ErrorResult("Marketplace_Package_CertFileMissing", _certPath));
			return;
		}

		_manifestData.CreateManifest(m_pkgDir, _certPath, _certPass, _result, null);
	}


	/// <summary>
	/// Chooses the local save path, creating its folder, or else &lt;output&gt;/&lt;id&gt;.yymps.
	/// Any existing file is deleted first because ZipFile.CreateFromDirectory throws when the
	/// destination exists.
	/// </summary>
	private void ZipPackage(JobResultCallback _result)
	{
		var _outputPath = MacroExpansion.Expand(DefaultMacros.PackageOutputPath);
		var _outputExt = ".yymps";
		var _id = DefaultMacros.PackageID;

		string _zipPath;

		if (m_bLocalPackage == true && !String.IsNullOrEmpty(m_localPackageSavePath))
		{
			_zipPath = m_localPackageSavePath;

			// create the folder if it doesn't exist.
			var _directory = Path.GetDirectoryName(_zipPath);
			if (FileSystem.DirectoryExists(_directory).wait() != eFileresult.SUCCESS)
			{
				FileSystem.CreateDirectory(_directory).wait();
			}
		}
		else
		{
			// create output directory if not found
			if (FileSystem.DirectoryExists(_outputPath).wait() != eFileresult.SUCCESS)
			{
				FileSystem.CreateDirectory(_outputPath).wait();
			}

			_zipPath = FileAPIPath.Combine(_outputPath, _id + _outputExt);
		}

		// delete the output package file if it exists
		FileIO.DeleteFile(_zipPath);

		string _srcPath = MacroExpansion.Expand(m_pkgDir);
		// Set before zipping so OnCreatePackageDone can log the output file.
		m_pkgFile = _zipPath;
		ZipFile.CreateFromDirectory(_srcPath, _zipPath);
		
		// Save package data file externally (for live package uploads)
		if (m_bLocalPackage == false)
		{
			string _packageFile = FileAPIPath.Combine(m_pkgDir, kPackageFile);
			string _outputJson = FileAPIPath.Combine(_outputPath, _id + "_" + kPackageFile);
			FileSystem.DeleteFile(_outputJson).wait();
			FileSystem.CopyFile(_packageFile, _outputJson).wait();
		}

		// done - call the callback and return
		_result(true, null);
	}


	protected void CloseExporter()
	{
		m_bPackageCreateInProgress = false;
	}

	#region Private Variables		

	private const string kCreatePackageTabTitle				= "Marketplace_CreateNewPackage";
	private const string kUpdatePackageTabTitle					= "Marketplace_UpdatePackage";
	private const string kCreateLocalPackageTabTitle			= "Package_CreateLocalPackage";
	/// <summary>
	/// Guards isExporting between the completion callback and the wait loop in CreateAssetPackage2.
	/// </summary>
	private object m_exportLock = new object();

	string m_localPackageSavePath;
	bool isExporting = false;
	#endregion
	}
