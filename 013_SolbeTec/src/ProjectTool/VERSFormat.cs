/*
 * Implements the "VERSIONED" project format, version 20: it creates projects, imports packages,
 * loads and converts .yyp files, saves, and exports packages or zipped projects. Create, Import
 * and Load first call Setup, which performs one-time initialisation and gives MissingPrefabs a
 * fresh empty list on every call. Load converts the file in place and then reloads it through
 * LoadYYP. On failure, both Load and LoadYYP collect the ids from PrefabLocatorException entries
 * into MissingPrefabs. LoadYYP blocks on a load task and reads the project that its success
 * callback sets. Export stages a copy through Save and then zips that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GMTool.Library;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.MVC;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.Resources.YYPSerialiser.ExceptionTypes;
using Path = System.IO.Path;

namespace ProjectTool;

public class VERSFormat : IProjectFormat
{
    /// <summary>
    /// This is null until Setup first runs. Each Setup call replaces it with an empty list, so ids
    /// collected by an earlier load are discarded.
    /// </summary>
    public List<string> MissingPrefabs;
    /// <summary>
    /// Load uses this value to choose its success result: an empty value gives
    /// ConvertedAndReloaded, any other value gives VersionedUpOrDowngraded.
    /// </summary>
    public string ResourceTypesJsonPath { get; set; } = "";

    public string EnvironmentPackagesFolderPath { get; set; } = "";

    public VERSFormat()
    {
    }

    private bool IsSetup;

    /// <summary>
    /// Supplies license module names taken from the option types; Setup assigns an instance to
    /// GMProject.LicenseModules.
    /// </summary>
    public class AllOptionsList : ILicenseModulesSource
    {
        public IEnumerable<string> Modules => GetAllOptions();

        private List<string> GetAllOptions()
        {
            var types = new List<Type>();

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Scans every loaded assembly for concrete subclasses of GMOptionsBase.
                var filtered = assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(GMOptionsBase)) && !type.IsAbstract);
                types.AddRange(filtered);
            }

            // The name is derived by dropping the first two characters and removing "Options", so
            // a type named GMWindowsOptions yields "Windows".
            return types.Select(x => x.Name)
                .Select(x => x.Remove(0, 2)).Select(x => x.Replace("Options", "")).ToList();
        }

        public void AddMissingOptions()
        {
            var options = Modules.ToList();
            // Reverses the derivation above: a metadata entry is kept when its type name equals
            // "GM" + module + "Options", compared case-insensitively.
            var foundMetadata = SerialiseInfo.MetaData().Where(_meta => options.Find(_x => _meta.type.Name.ToLower() == ("GM"+_x+"Options").ToLower()) != null);
            var project = ProjectInfo.Current;
            foreach  ( var md in foundMetadata)
            {
                var option = project.Options.FirstOrDefault(x =>  x?.GetType().Name.ToLower() == md.name.ToLower() );
                var resourceMetaData = md as ResourceMetaData;
                // Options the current project already holds, matched by class name ignoring case,
                // are skipped; only missing ones are created and stored.
                if (option != null) continue;
                var resource = resourceMetaData.createResource();
                if (resource != null)
                {
                    project.AddResourceToStorage(resource, false, true);
                }
            }
        }
    }

    public string FormatName() { return "VERSIONED"; }

    public int FormatVersion() { return 20; }

    /// <summary>
    /// The new GMProject references itself as its project, gets the default texture group "Default"
    /// and the audio group "audiogroup_default", and is registered as the current project before
    /// being wrapped.
    /// </summary>
    public IProject Create(string _name, string _path)
    {
        Setup();
        var project = new GMProject
        {
            name = _name
        };
        project.project = project;
        project.SerialiserSetpathToYYP(_path);
        var textureGroup = new GMTextureGroup { name = "Default" };
        project.AddResource(textureGroup);
        project.AddResourceToStorage(textureGroup, true, true);

        var audioGroup = new GMAudioGroup { name = "audiogroup_default" };
        project.AddResource(audioGroup);
        project.AddResourceToStorage(audioGroup, true, true);
        ProjectInfo.AddProject(project);
        ProjectInfo.SetProjectAsCurrent(project);
        return new VERSProject(this, project);
    }
    public IProject Import(PackageInfo _pInfo, string _filepath)
    {
        Setup();

        FileSystem.Initialise(new FileSystem_Local(new AsyncQueue(8)));
        ResourceManager.Initialise();
        ModelBase.Initialise();
        TextEditorManager.Initialise();
        SolbeTec.Core.Utils.MacroExpansion.Initialise();
        SolbeTec.Core.Utils.Language.Initialise();

        // A null ProgramPath falls back to a relative "Formats" folder.
        SolbeTec.Core.Utils.Language.DiscoverLanguages(Path.Combine(GMTool.GMTool.ProgramPath ?? "", "Formats"));
        SolbeTec.Core.Utils.Language.Select("English"); // load basic language (ie. English)

        PackageImporter importer = new PackageImporter();
        importer.ImportPackage(_pInfo, true, null, _filepath, true);

        IDE.CloseMVCProject();
        FileSystem.Quit();

        // The import leaves its result as ProjectInfo.Current, which is wrapped here.
        return new VERSProject(this, ProjectInfo.Current);
    }
    public bool Export(IProject _project, string _path, ProjectExportDetails _details)
    {
        PackageExporter exportPackage = new PackageExporter();

        exportPackage.SelectResources(_details);

        switch (_details.packageType)
        {
        case ProjectExportDetails.ExportType.Package:
        case ProjectExportDetails.ExportType.Prefab:
            // Package and Prefab exports always get the marketplace package extension, whatever
            // extension the caller gave.
            _path = Path.ChangeExtension(_path, MarketplacePackageModule.kPackageExtension);
            exportPackage.SetPackagePath(_path);
            exportPackage.SaveAndCreateAssetPackage(_details);
            return true;

        case ProjectExportDetails.ExportType.Archive:
        case ProjectExportDetails.ExportType.Project:
            {
                string folder = Path.Combine(Path.GetDirectoryName(_path) ?? "", "yyp", Path.GetFileNameWithoutExtension(_path) + ".yyp");
                if (!Save(_project, folder)) {
                    Console.WriteLine("Could not export project to: " + folder);
                    return false;
                }
                folder = Path.GetDirectoryName(folder);

                // Bundle the prefabs (if selected to do so)
                GMProject project = (_project as VERSProject).Project();
                if (_details.bundleAllPrefabs) {
                    exportPackage.BundleAllPrefabs(project, folder);
                }
                // Prefabs are stripped from the staged copy unless local prefabs were requested or
                // all prefabs were bundled.
                if (!_details.localPrefabs && !_details.bundleAllPrefabs) {
                    exportPackage.RemovingPrefabs(folder);
                }

                // package everything
                string filename = ProjectExportDetails.ExportType.Archive == _details.packageType ? Path.ChangeExtension(_path, ".zip") : Path.ChangeExtension(_path, ".yyz");
                if (File.Exists(filename)) {
                    File.Delete(filename);
                }
                if (!string.IsNullOrWhiteSpace(folder)) {
                    Console.WriteLine("Packaging: " + folder + " to " + filename);
                    ZipUtil.CompressDirectory(folder, filename);

                    // cleanup packaging folder
                    Directory.Delete(folder, true);
                }
                return true;
            }

        default:
            Console.WriteLine("Unknown Export Type: " + _details.packageType.ToString());
            return false;
        }
    }
    public bool CanSave() { return true; }
    public bool CanImport(PackageInfo _pInfo) {
        // A null _pInfo gives null, which is not Unknown, so the method returns true in that case.
        return _pInfo?.PackageType != PackageInfo.ePackageType.Unknown; // not unknown format
    }

    public bool CanLoad(string _filepath)
    {
        // The extension check ignores case, so ".yyp" passes; the file must then also report
        // version 20 to be loadable.
        string _ext = Path.GetExtension(_filepath).ToUpper();
        if (".YYP" != _ext)
        {
            Console.WriteLine("The project at '{0}' cannot be loaded as VERSIONED", _filepath);
            return false;
        }

        int packageVersion = ProjectLoader.ProjectVersion(_filepath);
        return FormatVersion() == packageVersion;
    }
    
    public bool CanEdit() { return true; }

    public LoadResult Load(string _path)
    {
        Setup();

        try
        {
            // Source and destination are the same path, so the project file is converted in place
            // before it is loaded.
            var convertResult = ProjectLoader.ConvertVersionedProject(_path, _path);
            if (!convertResult)
            {
                return LoadResult.Failed("Cannot convert project", null);
            }
        }
        catch (Exception e)
        {
            // Prefab ids from an aggregate loading exception are recorded; any other exception
            // only produces the failure result.
            if (e is YYPSerialiserLoadingAggregateException exception)
            {
                foreach (var exc in exception.Exceptions.Where(x=> x is PrefabLocatorException).Select(x=>x as PrefabLocatorException))
                { 
                    MissingPrefabs.Add(exc.PrefabId);
                }
            }
            return LoadResult.Failed("Cannot convert project", MissingPrefabs);
        }
        
        string ext = Path.GetExtension(_path).ToUpper();
        if (ext == ".YYP")
        {
            var project = LoadYYP(_path);
            if (project != null)
            {
                return string.IsNullOrEmpty(ResourceTypesJsonPath)
                    ? LoadResult.ConvertedAndReloaded(project)
                    : LoadResult.VersionedUpOrDowngraded(project);
            }
            return LoadResult.Failed("Converted but failed to re-load", MissingPrefabs);
        }
        return LoadResult.Failed("Failed to convert", MissingPrefabs);
    }

    /// <summary>
    /// The comparison is case-sensitive, so only "VERS0" is accepted.
    /// </summary>
    public bool CanConvertTo(string _format) { return "VERS0" == _format; }

    public IProject LoadYYP(string _path)
    {
        GMProject project = null;
        Console.Write("Loading...");
        SerialiserSettings settings = new SerialiserSettings(true, false, null, false);
        // The read-only flag comes from the READONLY global argument, with "true" accepted in any
        // letter case.
        bool isReadOnly = ("TRUE" == GMTool.GMTool.GlobalArguments[Commands.GlobalArgs.READONLY].Value.ToUpper());
        var task = ProjectInfo.LoadProjectOnTask(_path, true, settings, isReadOnly,
                _onSuccess =>
                {
                    Console.WriteLine("Success");
                    project = _onSuccess.Resource as GMProject;
                    project.isReadOnly = isReadOnly;
                    // After a successful load the READONLY argument is reset to FALSE, so later
                    // loads in the same run are not read-only unless it is set again.
                    GMTool.GMTool.GlobalArguments[Commands.GlobalArgs.READONLY].Value = "FALSE";
                },
                _progress => { }, _onFailed =>
                {
                    Console.WriteLine("Failed: " + _onFailed.SerialiseException.Message);
                    if (_onFailed.SerialiseException is YYPSerialiserLoadingAggregateException exception)
                    {
                        foreach (var exc in exception.Exceptions.Where(x=> x is PrefabLocatorException).Select(x=>x as PrefabLocatorException))
                        { 
                            MissingPrefabs.Add(exc.PrefabId);
                        }
                    }
                });
        // Blocks until the load task finishes; project stays null unless the success callback
        // assigned it, in which case the method returns null.
        task.Wait();
        if (project != null)
            return new VERSProject(this, project);
        return null;
    }
    public bool Save(IProject _project, string _path)
    {
        // When saving to a different path, the "prefabs" folder next to the current project file
        // is copied next to the new location.
        string prefabsPath = Path.Combine(Path.GetDirectoryName(_project?.GetPath()), "prefabs");
        if (Directory.Exists(prefabsPath) && _path != _project.GetPath())
        {
            string newPrefabsPath = Path.Combine(Path.GetDirectoryName(_path), "prefabs");
            FileIO.CopyFolder(prefabsPath, newPrefabsPath);
        }

        // A project that is not a VERSProject is not saved and returns false.
        return (_project as VERSProject)?.Save(_path) ?? false;
    }
    private void Setup()
    {
        // The initialisation block runs only once per instance, even though Create, Import and
        // Load each call Setup.
        if (!IsSetup)
        {
            Console.WriteLine("Setting up CoreResources for VERSIONED");
            FileIO.SetDefaultFileFunctions();
            if ("TRUE" == GMTool.GMTool.GlobalArguments[Commands.GlobalArgs.CASEINSENSITIVE].Value.ToUpper())
            {
                Console.WriteLine("Setting Case-Insensitive Filesystem");
                FileIO.SetCaseInsensitiveFileIOFunctions();
            }

            MessageIO.SetDefaultMessageFunctions();
            ResourceInfo.FindAllResources();
            
            string prefabsFolder = Commands.CommandGlobals.PrefabsFolder;
            if (string.IsNullOrWhiteSpace(prefabsFolder))
            {
                // With no configured prefabs folder, a default is built by macro expansion under
                // the common application data folder.
                prefabsFolder = MacroExpansion.Expand("${CommonApplicationData}/${program_dir_name}/Prefabs");
            }

            ProjectInfo.Init(prefabsFolder);
            ProjectInfo.IsIDE = true;
            GMProject.LicenseModules = new AllOptionsList();
            IsSetup = true;
        }

        MissingPrefabs = [];
    }
}
