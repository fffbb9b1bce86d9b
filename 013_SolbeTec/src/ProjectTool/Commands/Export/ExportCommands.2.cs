/*
 * Runs the export command. Execute reads the static argument table and the global arguments,
 * checks the package fields and stores package details in DefaultMacros. It then initialises the
 * file system, text editor, macro and language subsystems, loads the source project, builds a
 * ProjectExportDetails from the comma-separated lists and passes it to ProjectLoader.Export. A
 * failed Zip export falls back to archiving the source project's directory. Afterwards the project
 * is closed, the file system quits and converted formats may be purged.
 */
using System;
using System.Collections.Generic;
using GMTool;
using GMTool.Commands;
using System.Linq;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using System.IO;

namespace ProjectTool.Commands.Export
{
  class ExportCommands : ICommand
  {
    public string Description
    {
      get { return "Export a project"; }
    }
    public bool Parse(string[] _params)
    {
      return false;
    }
    public Dictionary<string, ICommand> Commands { get { return null; } }
    public Dictionary<string, CommandArg> Args { get { return mArgs; } }
    /// <summary>
    /// Returns only the result of ProjectLoader.Export; neither the archive fallback nor the
    /// cleanup changes it.
    /// </summary>
    public bool Execute()
    {
      string source = mArgs["SOURCE"].Value;
      string destination = mArgs["DESTINATION"].Value;
      // Upper-cased so every comparison below against PROJECT, ZIP, PACKAGE or PREFAB ignores the
      // case the user typed.
      string packageType = mArgs["PACKAGETYPE"].Value.ToUpper();
      string packageId = mArgs["PACKAGEID"].Value;
      string packageName = mArgs["PACKAGENAME"].Value;
      string packageVersion = mArgs["PACKAGEVERSION"].Value;
      string packageDescription = mArgs["PACKAGEDESCRIPTION"].Value;
      string certificatePath = mArgs["CERTIFICATEPATH"].Value;
      string certificatePassword = mArgs["CERTIFICATEPASSWORD"].Value;
      string publisherName = mArgs["PUBLISHERNAME"].Value;
      string includeFolders = mArgs["INCLUDEFOLDERS"].Value;
      string excludeFolders = mArgs["EXCLUDEFOLDERS"].Value;
      string includeResources = mArgs["INCLUDERESOURCES"].Value;
      string excludeResources = mArgs["EXCLUDERESOURCES"].Value;
      string prefabAssets = mArgs["PREFABASSETS"].Value;
      string postRemovals = mArgs["POSTREMOVALS"].Value;
      string includeOptions = mArgs["INCLUDEOPTIONS"].Value;
      string format = GMTool.GMTool.GlobalArguments[GlobalArgs.FORMAT].Value.ToUpper();
      // Purging needs both one-shot mode and a CLEANUP value of TRUE in any case; any other value,
      // such as yes, leaves the converted files in place.
      bool purgeConversions = GMTool.GMTool.IsOneShot && "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper();
      bool localPrefabs = "TRUE" == mArgs["INCLUDEPREFABS"].Value.ToUpper();
      bool bundleAllPrefabs = "TRUE" == mArgs["BUNDLEALLPREFABS"].Value.ToUpper();

      // Project and Zip exports skip this check; Package, Prefab and any unrecognised type need
      // all three fields. This return comes before the file system starts, so no Quit call is
      // needed.
      if ("PROJECT" != packageType && "ZIP" != packageType)
      {
        if (string.IsNullOrWhiteSpace(packageId) || string.IsNullOrWhiteSpace(packageName) || string.IsNullOrWhiteSpace(packageVersion))
        {
          Console.WriteLine("Non-Project Exports require package Id, Name and Version set.");
          return false;
        }
      }

      // The package values are written into DefaultMacros before the subsystems below are
      // initialised.
      DefaultMacros.PackageOutputPath = destination;
      DefaultMacros.PackageID = packageId;
      DefaultMacros.PackageName = packageName;
      DefaultMacros.PackageVersion = packageVersion;
      DefaultMacros.PackageDescription = packageDescription;
      DefaultMacros.MarketplaceCertificateFile = certificatePath;
      DefaultMacros.MarketplaceCertificatePassword = certificatePassword;
      DefaultMacros.PublisherName = publisherName;

      // From here on, every return path calls FileSystem.Quit: both the load-failure branch and
      // the end of Execute do.
      FileSystem.Initialise(new FileSystem_Local(new AsyncQueue(8)));
      TextEditorManager.Initialise();
      MacroExpansion.Initialise();

      Language.Initialise();
      Language.DiscoverLanguages(Path.Combine(GMTool.GMTool.ProgramPath, "Formats"));
      Language.Select("English");      

      {
        // Load takes the path by ref and may change it, so a copy is passed. The failure message
        // prints the updated path, while source stays as given for the Zip fallback. A blank
        // source skips loading.
        var sourceNow = source;
        if (!string.IsNullOrWhiteSpace(sourceNow))
        {
          DefaultMacros.ProjectDir = Path.GetDirectoryName(sourceNow);
          LoadResult res = ProjectLoader.Load(ref sourceNow, format);
          if (LoadResult.ResultCase.Failed == res.Case)
          {
            Console.WriteLine("Could not open project: " + sourceNow);
            Console.WriteLine(res.Message);
            // A Zip export continues past a failed load so that the fallback below can still
            // archive the source directory.
            if ("ZIP" != packageType)
            {
              FileSystem.Quit();
              return false;
            }
          }
        }
      }

      // Every list starts empty, so the export details never hold a null list when an argument is
      // blank.
      List<string> includes = new();
      List<string> excludes = new();
      List<string> includedFolderList = new List<string>();
      List<string> excludedFolderList = new List<string>();
      List<string> prefabs = new();
      List<string> removals = new();
      List<string> options = new();

      if (!string.IsNullOrWhiteSpace(includeResources))
      {
        // Entries are split on commas without trimming, so "a, b" yields "a" and " b".
        includes = includeResources.Split(",").ToList();
      }

      if (!string.IsNullOrWhiteSpace(excludeResources))
      {
        excludes = excludeResources.Split(",").ToList();
      }

      if (!string.IsNullOrWhiteSpace(includeFolders))
      {
        // Folder names become folder file paths; for example "Sprites,UI" gives
        // "folders/Sprites.yy" and "folders/UI.yy".
        includeFolders.Split(",").ForEach(_x => includedFolderList.Add("folders/" + _x + ".yy"));
      }

      if (!string.IsNullOrWhiteSpace(excludeFolders))
      {
        excludeFolders.Split(",").ForEach(_x => excludedFolderList.Add("folders/" + _x + ".yy"));
      }

      if (!string.IsNullOrWhiteSpace(prefabAssets))
      {
        prefabs = prefabAssets.Split(",").ToList();
      }

      if (!string.IsNullOrWhiteSpace(postRemovals))
      {
        removals = postRemovals.Split(",").ToList();
      }

      if (!string.IsNullOrWhiteSpace(includeOptions))
      {
        options = includeOptions.Split(",").ToList();
      }

      // Package is the default, so an unrecognised type that passed the Id check, such as FOO,
      // exports as a package.
      ProjectExportDetails.ExportType type = ProjectExportDetails.ExportType.Package;

      switch (packageType)
      {
        case "PACKAGE":
          type = ProjectExportDetails.ExportType.Package;
          break;
        case "PROJECT":
          type = ProjectExportDetails.ExportType.Project;
          break;
        case "PREFAB":
          type = ProjectExportDetails.ExportType.Prefab;
          break;
        case "ZIP":
          type = ProjectExportDetails.ExportType.Archive;
          break;
      }

      ProjectExportDetails details = new ProjectExportDetails
      {
        packageType = type,
        includes = includes,
        excludes = excludes,
        includedFolders = includedFolderList,
        excludedFolders = excludedFolderList,
        prefabs = prefabs,
        packageId = packageId,
        packageName = packageName,
        packageVersion = packageVersion,
        marketplaceCertificateFile = certificatePath,
        marketplaceCertificatePass = certificatePassword,
        publisherName = publisherName,
        removals = removals,
        options = options,
        localPrefabs = localPrefabs,
        bundleAllPrefabs = bundleAllPrefabs
      };

      // The format value is replaced with the loaded project's format name for the log line; it
      // becomes null when ProjectLoader.Project is null.
      format = ProjectLoader.Project?.Format().FormatName();

      Console.WriteLine("Attempting to export " + destination + " as " + packageType + " in format " + format);

      bool result = ProjectLoader.Export(destination, details);

      if (!result)
      {
        // Only Archive exports fall back to zipping the source project's directory, and result
        // stays false even when the zip succeeds.
        if (ProjectExportDetails.ExportType.Archive == details.packageType)
        {
          if (!ProjectLoader.ZipExport(Path.GetDirectoryName(source), destination))
          {
            Console.WriteLine("Failed to archive source project at: " + source);
          }
          else
          {
            Console.WriteLine("Archived potentially broken source project from: " + source + " to: " + destination);
          }
        }
        else
        {
          Console.WriteLine("Failed to export project to: " + destination);
        }
      }

      // The project is closed before the file system quits, and both steps run whether or not the
      // export succeeded.
      ProjectLoader.Close();
      FileSystem.Quit();

      // cleanup regardless of success or failure
      try
      {
        // ConvRoot is deleted recursively; an exception here is logged but does not change the
        // returned result.
        if (purgeConversions && Directory.Exists(FormatsCommand.ConvRoot))
        {
          Directory.Delete(FormatsCommand.ConvRoot, true);
        }
      }
      catch (Exception e)
      {
        Console.WriteLine("Export: Failed to cleanup - " + e.Message);
        Console.WriteLine(e.StackTrace);
      }

      return result;
    }

    /// <summary>
    /// A single static table shared by every instance; keys match case-insensitively, so "source"
    /// and "SOURCE" find the same entry.
    /// </summary>
    static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(System.StringComparer.OrdinalIgnoreCase)
    {
      { "SOURCE", CommandArg.Optional("Path to Source Project or omit to use current project") },
      { "DESTINATION", CommandArg.Mandatory("Path to Destination") },
      { "PACKAGETYPE", CommandArg.Optional("Package Type: Project, Package, Prefab, Zip", "PACKAGE") },
      { "PACKAGEID", CommandArg.Optional("Package Id") },
      { "PACKAGENAME", CommandArg.Optional("Package Name") },
      { "PACKAGEVERSION", CommandArg.Optional("Package Version") },
      { "PACKAGEDESCRIPTION", CommandArg.Optional("Package Description") },
      { "PUBLISHERNAME", CommandArg.Optional("Publisher Name") },
      { "CERTIFICATEPATH", CommandArg.Optional("Marketplace Certificate Path") },
      { "CERTIFICATEPASSWORD", CommandArg.Optional("Marketplace Certificate Password") },
      { "INCLUDEFOLDERS", CommandArg.Optional("Comma separated list of Folder Paths to include - and all Resources within") },
      { "EXCLUDEFOLDERS", CommandArg.Optional("Comma separated list of Folder Paths to exclude - and all Resources within") },
      { "INCLUDERESOURCES", CommandArg.Optional("Comma separated list of Resources to specifically include") },
      { "EXCLUDERESOURCES", CommandArg.Optional("Comma separated list of Resources to specifically exclude") },
      { "POSTREMOVALS", CommandArg.Optional("Comma separated list of paths to remove before packaging - can include files and folders") },
      { "PREFABASSETS", CommandArg.Optional("Comma separated list of Assets to mark as Prefabs, delimited with semi-colon to add dependencies - MyObject;MyPrivateScript,MySprite,MyRoom;MyPrivateTileset;MyPrivateSprite") },
      { "INCLUDEOPTIONS", CommandArg.Optional("Comma separated list of Options to specifically include - use ALL to pull all Options in")},
      { "INCLUDEPREFABS", CommandArg.Optional("Include local Prefab Collections", "TRUE") },
      { "BUNDLEALLPREFABS", CommandArg.Optional("Bundle all dependent Prefab Collections as local Collections", "FALSE") }
    };
  }
}
