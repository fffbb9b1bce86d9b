/*
 * Builds an asset or prefab package from the current project. The caller first selects resources,
 * either everything or a filtered set driven by ProjectExportDetails with dependencies added back.
 * For local packages it also sets the output path, then calls SaveAndCreateAssetPackage. That call
 * builds an export project from the selected set and queues jobs that save it into a temporary
 * folder, write metadata.json, delete removal patterns, optionally write prefab.json and a signed
 * manifest, and zip the folder. The calling thread blocks, polling isExporting under m_exportLock,
 * until OnCreatePackageDone deletes the temporary files and clears the flag.
 */
using System.IO.Compression;
using Core.CoreOS.FileAPI;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using ProjectTool;
using SolbeTec;
using SolbeTec.Core;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using JobResultCallback = SolbeTec.Plugins.MiscPlugins.MarketplacePackage.JobResultCallback;
using Monitor = System.Threading.Monitor;

namespace SolbeTec.Resources;

public partial class PackageExporter
{
    public enum ePackageType
    {
        Asset,
    }

    private const string kCreatePublisherURL = "${marketplaceURI}/registration";
    /// <summary>
    /// Indexed by the ePackageType value, so entries must stay in the same order as the enum
    /// members.
    /// </summary>
    private static readonly string[] ms_packageTypeNames = ["asset"];
    private const string kIDEPackageVersion = "2.3";
    internal const string kPackageFile = "assetpackage.yy";
    internal const string kManifestFile = "yymanifest.xml";

    private string m_pkgDir;
    private string? m_tempDir;
    private string m_pkgFile;
    private string m_projectTypeName;
    /// <summary>
    /// Decides where ZipPackage writes. When true it uses m_localPackageSavePath; when false it
    /// uses PackageOutputPath and also places a copy of the package's .yy file beside the archive.
    /// </summary>
    private bool m_bLocalPackage = true;
    private bool m_bPackageCreateInProgress;
    private GMProject m_exportProject;

    private HashSet<ResourceBase> m_resourcesSet = new HashSet<ResourceBase>();
    /// <summary>
    /// Shared across instances and used only to make temporary folder names distinct.
    /// </summary>
    private static Random TempRandom = new Random();

    private const string kCreatePackageTabTitle = "Marketplace_CreateNewPackage";
    private const string kUpdatePackageTabTitle = "Marketplace_UpdatePackage";
    private const string kCreateLocalPackageTabTitle = "Package_CreateLocalPackage";
    private string m_localPackageSavePath;
    private bool isExporting = false;
    private object m_exportLock = new object();

    public PackageExporter()
    {
    }

    /// <summary>
    /// Creates "package_&lt;random number&gt;" under the system temp folder, with a subfolder named
    /// after the file-name part of the package ID; the subfolder path is then macro-expanded. The
    /// returned subfolder becomes m_pkgDir. m_tempDir keeps the parent, which OnCreatePackageDone
    /// deletes as a whole.
    /// </summary>
    string MakePackagingDir(string _packageId)
    {
        m_tempDir = FileAPIPath.Combine(Path.GetTempPath(), "package_" + TempRandom.Next());
        m_pkgDir = FileAPIPath.Combine(m_tempDir, FileAPIPath.GetFileName(_packageId));
        m_pkgDir = MacroExpansion.Expand(m_pkgDir);
        FileSystem.CreateDirectory(m_pkgDir).wait();
        Log.WriteLine(eLog.Verbose, "Created package dir:{0}", MacroExpansion.Expand(m_pkgDir));

        return m_pkgDir;
    }

    public void SetPackagePath(string _path)
    {
        m_localPackageSavePath = _path;
    }

    /// <summary>
    /// Takes every project resource except the project object itself, then adds all folders,
    /// texture groups and audio groups. Building a hash set at each step drops any duplicates.
    /// </summary>
    public void SelectAllResources()
    {
        m_resourcesSet =
            ProjectInfo.Current.GetProjectResources(_in => _in.Where(_resId => _resId != ProjectInfo.Current), false)
                .ToHashSet();
        m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Folders).ToHashSet();
        m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.TextureGroups).ToHashSet();
        m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.AudioGroups).ToHashSet();
    }

    /// <summary>
    /// With no names, folders or options given, everything is selected. An empty include list means every name.
    /// Exclude wins over include, and name and folder matching ignore case.
    /// </summary>
    public void SelectResources(ProjectExportDetails _details)
    {
        List<string> _include = _details.includes, _exclude = _details.excludes;
        if (_include.Count == 0 && _exclude.Count == 0 && _details.includedFolders.Count == 0
            && _details.excludedFolders.Count == 0 && _details.options.Count == 0)
        {
            SelectAllResources();
            return;
        }

        // A resource is kept when the include list is empty or names it, and the exclude list does
        // not name it.
        m_resourcesSet = ProjectInfo.Current.GetProjectResources(_in =>
                _in.Where(_resId => (_include.Count == 0 || _include.Contains(_resId.name, StringComparer.OrdinalIgnoreCase))
                                    && !_exclude.Contains(_resId.name, StringComparer.OrdinalIgnoreCase)), false)
            .ToHashSet();

        if (_details.options.Count != 0)
        {
            // "ALL" is only recognised as the first entry, and it is matched case-sensitively.
            m_resourcesSet = m_resourcesSet.Concat(ProjectInfo.Current.Options.Where(_x => "ALL" == _details.options.First()
                || _details.options.Contains(_x.name, StringComparer.OrdinalIgnoreCase))).ToHashSet();
        }

        if (0 != _details.includedFolders.Count)
        {
            var srcFolders = ProjectInfo.Current.Folders
                .Where(x => _details.includedFolders.Contains(x.folderPath, StringComparer.OrdinalIgnoreCase)).ToList();
            m_resourcesSet = m_resourcesSet.Concat(srcFolders).ToHashSet();
        }

        // Excluded folders go with everything under them; resources named in includes are kept.
        foreach (GMFolder folder in ProjectInfo.Current.Folders.Where(_x => _details.excludedFolders.Contains(_x.folderPath, StringComparer.OrdinalIgnoreCase)))
        {
            m_resourcesSet.Remove(folder);
            RecursiveFolderRemoval(folder, _details);
        }

        var packageFolderParents = new List<ResourceBase>();

        // Add back dependencies!
        for (int i = 0; i < m_resourcesSet.Count; i++)
        {
            var res = m_resourcesSet.ElementAt(i);

            if (res is GMFolder) {
                // A folder pulls in everything it references except subfolders whose path is
                // excluded. Any other resource pulls in the resources listed in its
                // m_refPatchList.
                m_resourcesSet = m_resourcesSet.Concat(res.references.Where(_r => !(_r is GMFolder _f && _details.excludedFolders.Contains(_f.folderPath, StringComparer.OrdinalIgnoreCase)))).ToHashSet();
            } else {
                m_resourcesSet = m_resourcesSet.Concat(res.m_refPatchList.Select(x => x.resource).ToList()).ToHashSet();
            }
            
            // Additionally add folders of required content to preserve folder structure in package.
            if (res.parent is GMFolder folder)
            {
                // Parent folders are collected and added only after the loop, so their own
                // references are not expanded.
                packageFolderParents.Add(res.parent);
            }
        }

        // Final filter: any non-folder named in excludes is dropped, even if it came back as a
        // dependency. Folders are kept whatever their names.
        m_resourcesSet = m_resourcesSet.Concat(packageFolderParents.Distinct())
            .Where(_x => _x is GMFolder || !_exclude.Contains(_x.name, StringComparer.OrdinalIgnoreCase)).ToHashSet();
    }

    /// <summary>
    /// Removes non-folder resources under the folder at any depth unless they are named in
    /// includes. Subfolders are recursed into here but are not themselves removed by this method.
    /// </summary>
    void RecursiveFolderRemoval(GMFolder _folder, ProjectExportDetails _details)
    {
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

    /// <summary>
    /// Marks creation as in progress and builds the export project from m_resourcesSet. The call
    /// returns only when the whole job queue has finished.
    /// </summary>
    public void SaveAndCreateAssetPackage(ProjectExportDetails _details)
    {
        m_bPackageCreateInProgress = true;

        GMProject exportProject = ProjectInfo.Current.MakeExportProject(m_resourcesSet);
        m_exportProject = exportProject;

        CreateAssetPackage2(exportProject, ProjectInfo.Current, _details);
    }

    // Write all this shit out to a new "package" directory:
    private void CreateAssetPackage2(GMProject exportProject, GMProject srcProject, ProjectExportDetails _details)
    {
        // pkgDir is the folder that every job writes into and that ZipPackage archives.
        string pkgDir = MakePackagingDir(DefaultMacros.PackageID);

        // The export project may have no metadata yet. A new dictionary is then created and
        // assigned back below.
        ResourceDictionary<string, string> cmetadata = exportProject.MetaData;
        if (null == cmetadata)
        {
            cmetadata = new ResourceDictionary<string, string>();
        }

        // Produces "Asset", while metadata.json gets the lowercase "asset" from
        // ms_packageTypeNames.
        string packageType = nameof(ePackageType.Asset);

        // Fill in the meta-data: Put the stuff in so we can remove it again afterwards
        cmetadata["PackageType"] = packageType;
        cmetadata["PackageName"] = DefaultMacros.PackageName;
        cmetadata["PackageID"] = DefaultMacros.PackageID;
        cmetadata["PackagePublisher"] = DefaultMacros.PublisherName;
        cmetadata["PackageVersion"] = DefaultMacros.PackageVersion;
        exportProject.MetaData = cmetadata;

        // A prefab package is a prefab library: its prefab.json names the package and the assets it exports
        // (PREFABASSETS: "asset;dependency;..."), and its .yyp is named after the package ID and version.
        if (ProjectExportDetails.ExportType.Prefab == _details.packageType)
        {
            exportProject.mPrefabMetadata = MakePrefabMetadata(_details.prefabs);
            exportProject.name = DefaultMacros.PackageID + "-" + DefaultMacros.PackageVersion;
        }

        // Set before the queue starts. Only OnCreatePackageDone clears it.
        isExporting = true;

        JobQueue jobQueue = new JobQueue();
        // Jobs are added in this order: copy, removals, prefab.json, manifest, zip. The last three
        // are each added only under their condition. Each job reports through its callback.
        jobQueue.AddJob("CopyProjectFiles", cb => CopyProjectFiles(exportProject, srcProject, pkgDir, cb));

        jobQueue.AddJob("Removals", cb => RemoveProjectFiles(pkgDir, _details, cb));

        if (exportProject.IsPrefabProject())
        {
            jobQueue.AddJob("WritePrefabMetadata", cb =>
            {
                FileSystem.WriteText(FileAPIPath.Combine(pkgDir, "prefab.json"), JsonConvert.SerializeObject(exportProject.mPrefabMetadata, Newtonsoft.Json.Formatting.Indented), eFileMode.Create).wait();
                cb(true, null);
            });
        }

        // The signed manifest job is added only when a certificate file is configured.
        if (!string.IsNullOrWhiteSpace(DefaultMacros.MarketplaceCertificateFile))
        {
            jobQueue.AddJob("WriteManifest", WriteManifest);
        }

        jobQueue.AddJob("ZipPackage", ZipPackage);

        // OnCreatePackageDone is passed as the completion callback and receives the overall
        // success flag and error data.
        jobQueue.Run(OnCreatePackageDone, null);

        // Blocks the calling thread, checking every 100 ms under m_exportLock until
        // OnCreatePackageDone has set isExporting to false.
        while (true)
        {
            lock (m_exportLock)
            {
                if (!isExporting) {
                    break;
                }
            }
            System.Threading.Thread.Sleep(100);
        }
        
        return;
    }

    /// <summary>
    /// When _recursive is true, child folders are handled first. A "*.ext" pattern then deletes
    /// every file whose extension matches, ignoring case; for example "*.png" also deletes "a.PNG".
    /// Any other _file deletes files whose name equals it, ignoring case.
    /// </summary>
    private void RemoveFromFolder(
        string _folder,
        string _file,
        bool _recursive
    )
    {
        if (_recursive)
        {
            //Recursively call down
            foreach (string childFolder in _folder.GetFolderNamesFromFolder())
            {
                RemoveFromFolder(childFolder, _file, true);
            }
        }
        
        List<string> files = _folder.GetFileNamesFromFolder();
        string wantedExtension = _file.GetExtension();
        foreach (string file in files)
        {
            if (_file.GetFileName().StartsWith("*."))
            {
                if (file.GetExtension().ToLowerInvariant() == wantedExtension.ToLowerInvariant())
                {
                    file.DeleteFile();
                }
            }
            else
            {
                if (file.GetFileName().ToLowerInvariant() == _file.ToLowerInvariant())
                {
                    file.DeleteFile();
                }
            }
        }
    }

    private void RemoveProjectFiles(
        string pkgDir,
        ProjectExportDetails _details,
        JobResultCallback _cb
    )
    {
        foreach (string packageRemoveRelative in _details.removals)
        {
            string packageRemoveFull = FileIO.PathCombine(pkgDir, packageRemoveRelative);
            string packageRemoveFolder = packageRemoveFull.FolderName();

            // Entries whose folder part is blank are skipped.
            if (false == string.IsNullOrWhiteSpace(packageRemoveFolder))
            {
                string wantedFile = packageRemoveRelative.GetFileName();
                
                if (packageRemoveRelative.FolderName().EndsWith("**"))
                {
                    // Also remove first "*"
                    packageRemoveFolder = packageRemoveFolder.FolderName();

                    RemoveFromFolder(packageRemoveFolder, wantedFile, true);
                }
                else if (FileIO.GetFileName(packageRemoveRelative).StartsWith("*."))
                {
                    RemoveFromFolder(packageRemoveFolder, wantedFile, false);
                }
                else if (packageRemoveFull.CheckFileExists())
                {
                    packageRemoveFull.DeleteFile();
                }
                else if (packageRemoveFull.CheckFolderExists())
                {
                    packageRemoveFull.DeleteFolder();
                }
            }
        }

        // Reports success after every entry, whether or not anything was deleted.
        _cb(true, null);
    }

    /// <summary>
    /// The prefab library's metadata: the package's ID, version, name, publisher and description, and an export for
    /// each selected asset named first in an entry of _prefabs ("asset;dependency;..."), with its dependencies.
    /// </summary>
    private PrefabMetadata MakePrefabMetadata(List<string> _prefabs)
    {
        var meta = new PrefabMetadata
        {
            PackageId = DefaultMacros.PackageID,
            Version = DefaultMacros.PackageVersion,
            DisplayName = DefaultMacros.PackageName,
            Author = DefaultMacros.PublisherName,
        };
        if (!string.IsNullOrWhiteSpace(DefaultMacros.PackageDescription))
            meta.Description = DefaultMacros.PackageDescription.Replace("\\r", "\r").Replace("\\n", "\n");
        foreach (string set in _prefabs)
        {
            // An entry such as "hero;weapon;shield" exports "hero" with "weapon" and "shield" as
            // its dependencies.
            List<string> names = set.Split(';').ToList();
            // Names match case-sensitively here, unlike in SelectResources. An entry whose first
            // name is not in the selected set is skipped. Dependency names that are not selected
            // are simply left out.
            ResourceBase asset = m_resourcesSet.FirstOrDefault(x => x.name == names[0]);
            if (asset == null)
                continue;
            meta.Exports.Add(new PrefabExportMetadata
            {
                Asset = asset,
                DependencyAssets = m_resourcesSet.Where(x => names.Skip(1).Contains(x.name)).ToList(),
            });
        }
        return meta;
    }

    /// <summary>
    /// When SaveAs fails, the job reports failure with no data and metadata.json is not written.
    /// </summary>
    private void CopyProjectFiles(
        GMProject exportProject,
        GMProject srcProject,
        string pkgDir,
        JobResultCallback _cb
    )
    {
        // Save the project in the assets folder:
        if (!exportProject.SaveAs(pkgDir, srcProject))
        {
            _cb.Invoke(false, null);
            return;
        }

        PackageMetaData pdata = new PackageMetaData();
        pdata.package_id = DefaultMacros.PackageID;
        pdata.version = DefaultMacros.PackageVersion;
        pdata.display_name = DefaultMacros.PackageName;
        // The value comes from the ePackageType ordinal, so the Asset member selects "asset".
        pdata.package_type = ms_packageTypeNames[(int)ePackageType.Asset];
        pdata.ide_version = "2023.4.0.0";

        {
            string pkgMetaFile = FileAPIPath.Combine(pkgDir, PackageMetaData.Filename);
            string pkgMetaContent = JsonConvert.SerializeObject(pdata, Newtonsoft.Json.Formatting.Indented);
            FileSystem.WriteText(pkgMetaFile, pkgMetaContent, eFileMode.Create).wait();
        }

        _cb.Invoke(true, null);
    }

    /// <summary>
    /// Deletes the entire temporary folder, which is the parent of m_pkgDir, and discards the
    /// export project whether or not the jobs succeeded. On failure the error data is shown in a
    /// dialog. isExporting is cleared last, under the lock, which lets the waiting loop in
    /// CreateAssetPackage2 return.
    /// </summary>
    void OnCreatePackageDone(bool _bSuccess, object? _data)
    {
        FileSystem.DeleteDirectory(m_tempDir).wait();

        if (null != m_exportProject)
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
            this.isExporting = false;
        }
        Console.WriteLine("All Done!");
    }

    /// <summary>
    /// Fails with a message key when no certificate file is set, and with the file path attached
    /// when that file cannot be found. Otherwise CreateManifest works on m_pkgDir and reports
    /// through _result itself.
    /// </summary>
    void WriteManifest(JobResultCallback _result)
    {
        PackageManifest manifest = new PackageManifest();

        string signRes = DefaultMacros.MarketplaceCertificateFile;
        string keyphrase = DefaultMacros.MarketplaceCertificatePassword;

        if (string.IsNullOrEmpty(signRes))
        {
            _result.Invoke(false, "Marketplace_Package_CertSettingsMissing");
            return;
        }

        if (FileSystem.FileExists(signRes).wait() != FileError.OK)
        {
            _result.Invoke(false, new ErrorResult("Marketplace_Package_CertFileMissing", signRes));
            return;
        }

        manifest.CreateManifest(m_pkgDir, signRes, keyphrase, _result, null);
    }

    /// <summary>
    /// A local package goes to m_localPackageSavePath, and its parent folder is created if needed.
    /// Otherwise the archive is "&lt;PackageOutputPath&gt;/&lt;PackageID&gt;.yymps".
    /// </summary>
    void ZipPackage(JobResultCallback _result)
    {
        string packageSavePath;
        string exportDirLocation = MacroExpansion.Expand(DefaultMacros.PackageOutputPath);
        string fileName = DefaultMacros.PackageID;

        if (m_bLocalPackage)
        {
            packageSavePath = m_localPackageSavePath;
            string savePath = Path.GetDirectoryName(packageSavePath);

            if (FileSystem.DirectoryExists(savePath).wait() != FileError.OK) {
                FileSystem.CreateDirectory(savePath).wait();
            }
        }
        else
        {
            if (FileSystem.DirectoryExists(exportDirLocation ?? "").wait() != FileError.OK)
            {
                FileSystem.CreateDirectory(exportDirLocation).wait();
            }

            packageSavePath = FileAPIPath.Combine(exportDirLocation,
                fileName + ".yymps");
        }

        // ZipFile.CreateFromDirectory throws if the target file already exists, so any earlier
        // archive at that path is deleted first.
        FileIO.DeleteFile(packageSavePath);
        string fullPathToZip = MacroExpansion.Expand(m_pkgDir);
        m_pkgFile = packageSavePath;
        // This overload archives the contents of the folder without the folder itself, so files
        // sit at the root of the archive.
        ZipFile.CreateFromDirectory(fullPathToZip, packageSavePath);

        if (!m_bLocalPackage)
        {
            //And copy the .yy to a match file in the output folder
            string projSrc = FileAPIPath.Combine(m_pkgDir, kPackageFile);
            // The package's .yy file is copied as "<PackageID>_assetpackage.yy" beside the
            // archive, replacing any earlier copy.
            string projDst = FileAPIPath.Combine(exportDirLocation, fileName + "_assetpackage.yy");
            FileSystem.DeleteFile(projDst, null, null, 0, null).wait();
            FileSystem.CopyFile(projSrc, projDst).wait();
        }


        _result.Invoke(true, null);
    }

    /// <summary>
    /// Only clears the in-progress flag. It does not stop an export that is running.
    /// </summary>
    protected void CloseExporter()
    {
        // Whether or not it saved, get rid of the dialog:
        m_bPackageCreateInProgress = false;
    }
}
