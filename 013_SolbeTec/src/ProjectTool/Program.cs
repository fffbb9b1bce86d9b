/*
 * Runs the ProjectTool command-line program and returns an exit code. Main sets the tool name and
 * reads the version from a package.json file beside the executable. It registers an IProjectTool
 * implementation with ProjectToolAccessManager, then hands the command table, the shared
 * global-argument object and the raw arguments to GMTool.Initialise. The arguments Initialise
 * returns are passed to GMTool.Parse, whose integer result becomes the process exit code.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Threading.Tasks;
using GMTool;
using GMTool.Commands;
using GMTool.Library;
using ProjectTool.Commands;
using ProjectTool.Commands.Export;
using ProjectTool.Commands.FileCmd;
using ProjectTool.Commands.Import;
using ProjectTool.Commands.Json;
using ProjectTool.Commands.Links;
using ProjectTool.Commands.Project;
using ProjectTool.Commands.Prefabs;
using ProjectTool.Commands.Signing;
using SolbeTec.Resources.YYPSerialiser.Versioning;

namespace ProjectTool;

public class Program
{
    private static readonly ProjectTool.Commands.GlobalArgs mGlobalArgs = new ProjectTool.Commands.GlobalArgs();

    /// <summary>
    /// Keys are compared case-insensitively, so "help" and "HELP" find the same command; the
    /// "Global Arguments" entry is the same mGlobalArgs instance that Main passes to Initialise.
    /// </summary>
    public static readonly Dictionary<string, ICommand> PrimaryCommands = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
    {
        {"CLI", new ProjectTool.Commands.CLICommand()},
        {"SCRIPT", new ScriptCommand()},
        {"HELP", new HelpCommand()},
        {"DEFAULTS", new DefaultsCommand()},
        {"JSON", new JsonCommands()},
        {"PREFABS", new PrefabsCommands()},
        {"LINKS", new LinksCommands()},
        {"PROJECT", new ProjectCommands()},
        {"FILE", new FileCommands()},
        {"IMPORT", new ImportCommands()},
        {"EXPORT", new ExportCommands()},
        {"VERSION", new VersionCommand()},
        {"FORMATS", new FormatsCommand()},
        {"SIGNING", new SigningCommands()},
        {"SHOWVERSIONEDTYPES", new ShowVersionedTypesCommand()},
        {"EXIT", new ExitCommand()},
        {"Global Arguments", mGlobalArgs},
    }; 
    public static async Task<int> Main(string[] _args)
    {
        // Populate git commit SHA
        GMTool.GMTool.GitSha = "321587e15f5695d5c2e6543a9026d03047987a69";

        GMTool.GMTool.Name = "ProjectTool";
        SetVersionValueFromPackageJson();
        
        ProjectToolAccessManager.Init(new ExecProjectToolWithinProjectTool());

        // Parsing uses the returned array, not _args, so only what Initialise passes back reaches
        // the commands.
        string[] args = GMTool.GMTool.Initialise(PrimaryCommands, mGlobalArgs, _args);
        if (!GMTool.GMTool.Quiet) {
            ConsoleWriter.WriteUnderlined(GMTool.GMTool.Name + " - Version " + GMTool.GMTool.Version);
        }

        return await GMTool.GMTool.Parse(args);
    }

    private static void SetVersionValueFromPackageJson()
    {
        // AppContext.BaseDirectory normally ends with a separator, so GetDirectoryName returns the
        // executable's own folder.
        string folder = Path.GetDirectoryName(AppContext.BaseDirectory);
        if (Directory.Exists(folder))
        {
            string[] files = Directory.GetFiles(folder, "./*package.json");
            // The version is set only on exactly one match; zero or several matching files leave
            // GMTool.Version as it was.
            if (files.Length == 1)
            {
                string packageFile = files[0];
                if (File.Exists(packageFile))
                {
                    GMTool.GMTool.Version = BuildProperties.ParseVersionFromPackageFile(packageFile);
                }
            }
        }
    }

    /// <summary>
    /// Any request for FILE CHANGEVERSION made through ProjectToolAccessManager inside this process
    /// fails with an exception.
    /// </summary>
    private class ExecProjectToolWithinProjectTool: ProjectToolAccessManager.IProjectTool
    {
        public (bool success, int code, ImmutableArray<string> output) FileChangeVersion(string source, string destination, bool attachDebug)
        {
            throw new Exception("Cannot execute FILE CHANGEVERSION within ProjectTool itself");
        }
    }
}
