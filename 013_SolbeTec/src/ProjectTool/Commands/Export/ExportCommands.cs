/*
 * Runs a project export from command-line arguments. Execute reads the global format and cleanup
 * flags and this command's own arguments. It rejects non-project, non-zip exports that lack a
 * package id, name or version, copies the package details into the static DefaultMacros, and
 * starts the file system, text editor, macro and language services. It then loads the source
 * project if one is given, turns the comma-separated arguments into lists inside a
 * ProjectExportDetails, and hands that to ProjectLoader.Export. If an archive export fails, it
 * zips the raw source folder instead. Finally it closes the project, shuts the file system down
 * and, when asked, deletes the converted-sources folder.
 */
using System.Linq;
using Console = System.Console;

using SolbeTec;
using SolbeTec.Core;
using SolbeTec.FileAPI;
using SolbeTec.Core.Utils;

using GMTool;
using GMTool.Commands;
using ProjectTool.Commands.FileCmd;

namespace ProjectTool.Commands.Export;

internal class ExportCommands : ICommand
{
    public string Description => "Export a project";

    public bool Parse(string[] _params) => false;

    public Dictionary<string, ICommand> Commands => null;

    /// <summary>
    /// Keys match case-insensitively, so the upper-case names used in Execute find each entry
    /// however it was spelled on the command line.
    /// </summary>
    private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase)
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
        { "INCLUDEOPTIONS", CommandArg.Optional("Comma separated list of Options to specifically include - use ALL to pull all Options in") },
        { "INCLUDEPREFABS", CommandArg.Optional("Include local Prefab Collections", "TRUE") },
        { "BUNDLEALLPREFABS", CommandArg.Optional("Bundle all dependent Prefab Collections as local Collections", "FALSE") },
        { "PREFABICON", CommandArg.Optional("Prefab icon file path") },
        { "ADDITIONALFILES", CommandArg.Optional("Comma separated additional files to include in package") },
    };

    public Dictionary<string, CommandArg> Args => mArgs;

    public Task<bool> Execute()
    {
        // This selects the loader format for ProjectLoader.Load. It is overwritten further down
        // with the loaded project's own format name, purely for the status message.
        string format = GMTool.GMTool.GlobalArguments[GlobalArgs.FORMAT].Value.ToUpper();
        // Cleanup happens only when the value is TRUE in any casing; any other text, such as "1"
        // or "yes", leaves converted sources in place.
        bool cleanupFlag = "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper();

        string source       = mArgs["SOURCE"].Value;
        string destination  = mArgs["DESTINATION"].Value;
        // Upper-casing makes the PROJECT/ZIP checks and the switch below case-insensitive, so
        // "zip" and "Zip" both become ZIP.
        string exportType   = mArgs["PACKAGETYPE"].Value.ToUpper();
        string packageId    = mArgs["PACKAGEID"].Value;
        string name         = mArgs["PACKAGENAME"].Value;
        string version      = mArgs["PACKAGEVERSION"].Value;
        string description  = mArgs["PACKAGEDESCRIPTION"].Value;
        string certPath     = mArgs["CERTIFICATEPATH"].Value;
        string certPass     = mArgs["CERTIFICATEPASSWORD"].Value;
        string publisher    = mArgs["PUBLISHERNAME"].Value;
        string includes     = mArgs["INCLUDEFOLDERS"].Value;
        string excludes     = mArgs["EXCLUDEFOLDERS"].Value;
        string includeOnly  = mArgs["INCLUDERESOURCES"].Value;
        string excludeOnly  = mArgs["EXCLUDERESOURCES"].Value;
        string prefabs      = mArgs["PREFABASSETS"].Value;
        string removals     = mArgs["POSTREMOVALS"].Value;
        string options      = mArgs["INCLUDEOPTIONS"].Value;
        // As with cleanup, only TRUE in any casing enables the flag; anything else is false.
        bool localPrefabs   = ("TRUE" == mArgs["INCLUDEPREFABS"].Value.ToUpper());
        bool bundleAll      = ("TRUE" == mArgs["BUNDLEALLPREFABS"].Value.ToUpper());
        string iconFile     = mArgs["PREFABICON"].Value;
        string fileList     = mArgs["ADDITIONALFILES"].Value;

        // Non-project export formats need package details
        if (("PROJECT" != exportType) && ("ZIP" != exportType))
        {
            // Check mandatory args:
            if (string.IsNullOrWhiteSpace(packageId) ||
                string.IsNullOrWhiteSpace(name) || 
                string.IsNullOrWhiteSpace(version))
            {
                // This return happens before any service is initialised, so unlike the later
                // failure path there is nothing to shut down. For example, PACKAGETYPE=Prefab with
                // no PACKAGEVERSION stops here.
                Console.WriteLine("Non-Project Exports require package Id, Name and Version set.");
                return Task.FromResult(false);
            }
        }

        // Set defaults
        DefaultMacros.PackageOutputPath         = destination;
        // These are static globals, so the values persist beyond this call and are visible to the
        // macro and export code that runs afterwards.
        DefaultMacros.PackageID                 = packageId;
        DefaultMacros.PackageName               = name;
        DefaultMacros.PackageVersion            = version;
        DefaultMacros.PackageDescription        = description;
        DefaultMacros.MarketplaceCertificateFile= certPath;
        DefaultMacros.MarketplaceCertificatePassword = certPass;
        DefaultMacros.PublisherName             = publisher;
        // Common apis
        DefaultMacros.PackageIcon               = iconFile;

        //Install APIs
        FileSystem.Initialise(new FileSystem_Local(new SolbeTec.FileAPI.AsyncQueue(8)));
        // The file system has just been brought up. From this point every exit must call
        // FileSystem.Quit, and both the load-failure return and the normal end do so.
        TextEditorManager.Initialise();
        MacroExpansion.Initialise();
        Language.Initialise();
        // Languages are discovered from the Formats folder beside the program, then English is
        // selected.
        Language.DiscoverLanguages(Path.Combine(GMTool.GMTool.ProgramPath, "Formats"));
        Language.Select("English");

        // Initialise project if it isn't loaded
        string projectPath = source;
        // With no SOURCE nothing is loaded, so ProjectLoader.Project stays unset and the format
        // printed later becomes null.
        if (!string.IsNullOrWhiteSpace(projectPath))
        {
            // ProjectDir comes from the path as given. Load takes projectPath by reference and may
            // rewrite it, so the failure message prints the path as Load left it.
            DefaultMacros.ProjectDir = Path.GetDirectoryName(projectPath);
            // Load project
            LoadResult loadResult = ProjectLoader.Load(ref projectPath, format);
            if (LoadResult.ResultCase.Failed == loadResult.Case)
            {
                Console.WriteLine("Could not open project: " + projectPath);
                Console.WriteLine(loadResult.Message);
                // A failed load does not stop a ZIP export. It carries on to Export, and if that
                // fails, to archiving the raw source folder.
                if ("ZIP" != exportType)
                {
                    FileSystem.Quit();
                    return Task.FromResult(false);
                }
            }
        }

        // Sources present?
        List<string> includedResources = new List<string>();
        // All lists start empty rather than null, so ProjectExportDetails always receives usable
        // lists even when an argument is omitted.
        List<string> excludedResources = new List<string>();
        List<string> includedFolderList = new List<string>();
        List<string> excludedFolderList = new List<string>();
        List<string> prefabAssets = new List<string>();
        List<string> removalList = new List<string>();
        List<string> optionList = new List<string>();

        // Split keeps surrounding spaces and empty entries: "A, B" gives "A" and " B", and "A,,B"
        // includes an empty name.
        if (!string.IsNullOrWhiteSpace(includeOnly))
        {
            // Build include list
            includedResources = includeOnly.Split(',').ToList();
        }

        if (!string.IsNullOrWhiteSpace(excludeOnly))
        {
            // Build exclude list
            excludedResources = excludeOnly.Split(',').ToList();
        }
        
        // Each folder name becomes a folder resource path. For example, "Sprites/UI" becomes
        // "folders/Sprites/UI.yy".
        if (!string.IsNullOrWhiteSpace(includes))
        {
            // Build include list
            includes.Split(',').ForEach(_x => { includedFolderList.Add("folders/" + _x + ".yy"); });
        }

        if (!string.IsNullOrWhiteSpace(excludes))
        {
            // Build exclude list
            excludes.Split(',').ForEach(_x => { excludedFolderList.Add("folders/" + _x + ".yy"); });
        }
        
        // Only commas separate entries, so semicolon-joined dependencies stay together:
        // "MyObject;MyScript,MySprite" gives "MyObject;MyScript" and "MySprite".
        if (!string.IsNullOrWhiteSpace(prefabs))
        {
            // Build prefab list
            prefabAssets = prefabs.Split(',').ToList();
        }

        if (!string.IsNullOrWhiteSpace(removals))
        {
            // Build removals list
            removalList = removals.Split(',').ToList();
        }

        if (!string.IsNullOrWhiteSpace(options))
        {
            // Build options list
            optionList = options.Split(',').ToList();
        }

        // Additional files go only into DefaultMacros.AdditionalFiles, not into the export details
        // built below.
        List<string> additionalFiles = new List<string>();
        if (!string.IsNullOrWhiteSpace(fileList))
        {
            // Build additionalFiles list
            additionalFiles = fileList.Split(",").ToList();
        }
        DefaultMacros.AdditionalFiles = additionalFiles;

        // Package is the starting value, so an unrecognised type such as "BUNDLE" ends up as
        // Package. Such a type was already held to the package id, name and version check, because
        // it is neither PROJECT nor ZIP.
        ProjectExportDetails.ExportType exportTypeEnum = ProjectExportDetails.ExportType.Package;

        switch (exportType)
        {
            case "PACKAGE":     { exportTypeEnum = ProjectExportDetails.ExportType.Package; break; }
            case "PROJECT":     { exportTypeEnum = ProjectExportDetails.ExportType.Project; break; }
            case "PREFAB":      { exportTypeEnum = ProjectExportDetails.ExportType.Prefab; break; }
            case "ZIP":         { exportTypeEnum = ProjectExportDetails.ExportType.Archive; break; }
            default: break;
        }

        ProjectExportDetails exportDetails = new ProjectExportDetails()
        {
            packageType                 = exportTypeEnum,
            includes                    = includedResources,
            excludes                    = excludedResources,
            includedFolders             = includedFolderList,
            excludedFolders             = excludedFolderList,
            prefabs                     = prefabAssets,

            packageId                   = packageId,
            packageName                 = name,
            packageVersion              = version,
            marketplaceCertificateFile  = certPath,
            marketplaceCertificatePass  = certPass,
            publisherName               = publisher,

            removals                    = removalList,
            options                     = optionList,
            localPrefabs                = localPrefabs,
            bundleAllPrefabs            = bundleAll,

            iconFile = iconFile,
        };

        // If no project was loaded, the conditional access makes format null.
        format = ProjectLoader.Project?.Format().FormatName();

        Console.WriteLine("Attempting to export " + destination + " as " + exportType + " in format " + format);

        // For a ZIP export, an Export failure triggers a second attempt that zips the directory
        // containing the source file to the destination.
        bool result = ProjectLoader.Export(destination, exportDetails);
        if (!result)
        {
            if (ProjectExportDetails.ExportType.Archive == exportDetails.packageType)
            {
                // Attempt to archive broken source project to destination:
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

        // Close and Quit run whether or not the export succeeded, and they run before cleanup
        // touches the converted-sources folder.
        ProjectLoader.Close();
        FileSystem.Quit();

        // Cleanup converted sources when requested
        try
        {
            // The delete is recursive. Any exception is caught and logged, so a cleanup failure
            // never changes the returned result.
            if (cleanupFlag && Directory.Exists(FormatsCommand.ConvRoot))
            {
                Directory.Delete(FormatsCommand.ConvRoot, true);
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Export: Failed to cleanup - " + e.Message);
            Console.WriteLine(e.StackTrace);
        }

        // This reflects only ProjectLoader.Export, so a successful fallback archive still returns
        // false.
        return Task.FromResult(result);
    }
}
