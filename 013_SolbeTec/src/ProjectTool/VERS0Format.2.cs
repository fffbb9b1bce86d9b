/*
 * Implements the VERS0 format, which loads .yyp projects with version numbers 10 through 20,
 * imports packages and saves through VERS0Project; creating, exporting and editing are not
 * supported. Setup registers file, message, resource and JSON settings once, and every Import and
 * Load runs it again to refresh the downgrade flag and the contract resolvers. CanLoad must run
 * before Load so that DowngradeMode reflects the project's version. Loading and saving both wait
 * for their callbacks by polling a flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using SolbeTec;
using SolbeTec.Plugins.MiscPlugins.MarketplacePackage;
using SolbeTec.ResourcesVERS0;
using SolbeTec.Core.Utils;
using GMTool;
using Newtonsoft.Json;
using GMSCJsonLibrary;
using GMSCJsonLibrary.Versioning;
using FileSystem = SolbeTec.FileAPI.FileSystem;
using ResourceBase = SolbeTec.ResourcesVERS0.ResourceBase;

namespace ProjectTool
{
  public class VERS0Format : AllFormatsBase, IProjectFormat
  {
    /// <summary>
    /// CanLoad sets this when the project version is exactly 20, and every Setup call copies it
    /// into JSONSerialiseInfo.Downgrade.
    /// </summary>
    public bool DowngradeMode = false;
    bool IsSetup = false;

    public string FormatName()
    {
      return "VERS0";
    }

    public int FormatVersion()
    {
      return 20;
    }

    public IProject Create(string _name, string _path)
    {
      return null;
    }

    public IProject Import(PackageInfo _pInfo, string _filepath)
    {
      // Each import starts the file system, the MVC managers, text editing, macros and English
      // language data. After the package is in, it closes the MVC project and quits the file
      // system, and the result wraps ProjectInfo.Current.
      Setup();
      FileSystem.Initialise(new SolbeTec.FileAPI.FileSystem_Local(new SolbeTec.FileAPI.AsyncQueue(8)));
      SolbeTec.MVC.ResourceManager.Initialise();
      SolbeTec.MVC.ModelBase.Initialise();
      TextEditorManager.Initialise();
      MacroExpansion.Initialise();
      Language.Initialise();
      Language.DiscoverLanguages(Path.Combine(GMTool.GMTool.ProgramPath ?? "", "Formats"));
      Language.Select("English");
      PackageImporter package = new PackageImporter();
      package.ImportPackage(_pInfo, true, null, _filepath, true);
      IDE.CloseMVCProject();
      FileSystem.Quit();
      return new VERS0Project(this, ProjectInfo.Current);
    }

    public bool Export(IProject _project, string _path, ProjectExportDetails _details)
    {
      return false;
    }

    public bool CanSave()
    {
      return true;
    }

    public bool CanImport(PackageInfo _pInfo)
    {
      return false;
    }

    public bool CanLoad(string _filepath)
    {
      string ext = Path.GetExtension(_filepath).ToUpper();
      if (".YYP" != ext)
      {
        Console.WriteLine("The project at '{0}' cannot be loaded as VERS0", _filepath);
        return false;
      }

      // Versions from 10 to FormatVersion() inclusive are accepted. For example, 15 passes with
      // DowngradeMode false and 20 passes with it true, while 9 and 21 are rejected.
      int projectVersionNumber = ProjectLoader.ProjectVersion(_filepath);
      DowngradeMode = projectVersionNumber == 20;
      return FormatVersion() >= projectVersionNumber && projectVersionNumber >= 10;
    }

    public bool CanEdit()
    {
      return false;
    }

    public bool CanConvertTo(string _format)
    {
      switch (_format)
      {
        case "AUG23":
        case "NOV23":
        case "VERSIONED":
          return true;
        default:
          return false;
      }
    }

    public LoadResult Load(string _path)
    {
      Setup();
      // Conversion bookkeeping starts only when DefaultMacros.ProjectFullFilePath is non-blank.
      if (!string.IsNullOrWhiteSpace(DefaultMacros.ProjectFullFilePath))
      {
        ProjectConversion.Begin(_path, true, false);
      }

      string ext = Path.GetExtension(_path).ToUpper();
      if (".YYP" == ext)
      {
        var result = LoadYYP(_path);
        if (result == null)
          return LoadResult.Failed("Converted but failed to reload project");

        return LoadResult.ConvertedAndReloaded(result);
      }
      return LoadResult.Failed("Failed to load project");
    }

    public IProject LoadYYP(string _path)
    {
      GMProject loadedProject = null;
      bool isLoaded = false;
      Console.Write("Loading...");
      // The loop waits only when LoadProject reports that loading started, and either the success
      // or the failure callback ends it. On failure loadedProject stays null, so null is returned.
      if (ProjectInfo.LoadProject(_path, true, 
            (ResourceBase _res) => {Console.WriteLine("Success"); loadedProject = _res as GMProject; isLoaded = true;},   
            (ResourceBase _res, float _progress) => {Console.Write(".");},
            (ResourceBase _res) => {Console.WriteLine("Failed"); isLoaded = true;}))
      {
        while (!isLoaded)
        {
          Thread.Sleep(1);
        }
      }
      if (loadedProject != null)
        return new VERS0Project(this, loadedProject);
      return null;
    }

    public bool Save(IProject _project, string _path)
    {
      // A prefabs folder next to the current project file is copied into the target directory
      // before the project is saved. A project that is not a VERS0Project yields false.
      string folder = Path.GetDirectoryName(_project?.GetPath());
      string prefabsFolder = Path.Combine(folder, "prefabs");

      if (Directory.Exists(prefabsFolder))
      {
        string newPrefabsFolder = Path.Combine(Path.GetDirectoryName(_path), "prefabs");
        FileIO.CopyFolder(prefabsFolder, newPrefabsFolder);
      }

      return (_project as VERS0Project)?.Save(_path) ?? false;
    }

    void Setup()
    {
      // IsSetup limits the global registrations to once per instance, while the lines after this
      // block run on every call.
      if (!IsSetup)
      {
        Console.WriteLine(SettingUpCoreResourcesMessage);
        FileIO.SetDefaultFileFunctions();
        MessageIO.SetDefaultMessageFunctions();
        ResourceInfo.FindAllResources();
        GMProject.LicenseModules = new AllOptionsList();
        // Each distinct JSON converter registered in SerialiseInfo becomes a default serialiser
        // converter.
        JSONSerialiseInfo.DefaultSettings.Converters = SerialiseInfo.Infos.Values.Select(x=>x.jsonConverter).Distinct().ToList();
        IsSetup = true;
      }
      JSONSerialiseInfo.Downgrade = DowngradeMode;
      JSONSerialiseInfo.DefaultSettings.ContractResolver = new OrderedContractResolver();
      JSONSerialiseInfo.DefaultSerialiser.ContractResolver = new OrderedContractResolver();
    }

    /// <summary>
    /// License module names come from every concrete GMOptionsBase subclass in the loaded
    /// assemblies. Each name loses its first two characters and any "Options" text, so a type named
    /// GMWindowsOptions yields Windows.
    /// </summary>
    public class AllOptionsList : ILicenseModulesSource
    {
      public IEnumerable<string> Modules => GetAllOptions();

      private List<string> GetAllOptions()
      {
        var optionTypes = new List<Type>();
        foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
        {
          var ts = a.GetTypes().Where(type => type.IsSubclassOf(typeof(GMOptionsBase)) && !type.IsAbstract);
          optionTypes.AddRange(ts);
        }

        return optionTypes.Select(x => x.Name)
          .Select(x => x.Remove(0,2))
          .Select(x => x.Replace("Options", ""))
          .ToList();
      }
    }
  }
}
