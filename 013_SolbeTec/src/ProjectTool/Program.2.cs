/*
 * Entry point for the command-line tool. It keeps a case-insensitive table of named top-level
 * commands and sets the build sha and any version read from package.json. It registers an
 * IProjectTool whose only operation throws. It then lets GMTool.Initialise consume the arguments
 * it handles and return the rest, prints the name-and-version banner unless quiet, and hands the
 * remaining arguments to GMTool.Parse, whose result becomes the process exit code.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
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
using ProjectTool.Commands.Signing;
using ProjectTool.Library;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.Resources.YYPSerialiser.Versioning;

namespace ProjectTool
{
	public class Program
	{
		private static readonly GlobalArgs mGlobalArgs = new GlobalArgs();

		/// <summary>
		/// Keys match regardless of case, so "help" and "HELP" find the same command; the "Global
		/// Arguments" entry is the same mGlobalArgs instance that Main passes to Initialise.
		/// </summary>
		public static readonly Dictionary<string, ICommand> PrimaryCommands = 
			new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
			{
				{"CLI",					new CLICommand()},
				{"SCRIPT",				new ScriptCommand()},
				{"HELP",				new HelpCommand()},
				{"DEFAULTS",			new DefaultsCommand()},

				{"JSON",				new JsonCommands() },
				{"LINKS",				new LinksCommands() },
				{"PROJECT",				new ProjectCommands() },
				{"FILE",				new FileCommands() },

				{"IMPORT",				new ImportCommands() },
				{"EXPORT",				new ExportCommands() },
				{"VERSION",				new VersionCommand() },
				{"FORMATS",				new FormatsCommand() },
				{"SIGNING",				new SigningCommands() },
				{"SHOWVERSIONEDTYPES",	new ShowVersionedTypesCommand() },
				
				{"EXIT",				new ExitCommand() } ,
				{"Global Arguments",	mGlobalArgs }
			};
	
		private class ExecProjectToolWithinProjectTool : ProjectToolAccessManager.IProjectTool
		{
			/// <summary>
			/// Every call throws, so a FILE CHANGEVERSION request routed through
			/// ProjectToolAccessManager fails inside this process instead of re-running the tool.
			/// </summary>
			public (bool, int, System.Collections.Immutable.ImmutableArray<string>) FileChangeVersion(string source, string destination,
				bool attachDebug)
			{
				throw new Exception("Cannot execute FILE CHANGEVERSION within ProjectTool itself");
			}
		}

		public static int Main(string[] _args)
		{
			GMTool.GMTool.GitSha = "13ef6368568f6e464550618ae59ae91bfaa34c17";
			// Runs before Initialise and the banner, so a version read from package.json is
			// already set when they run.
			SetVersionValueFromPackageJson();
			ProjectToolAccessManager.Init(new ExecProjectToolWithinProjectTool());

			// Only the arguments Initialise does not consume are dispatched to Parse.
			string[] remainingArgs = GMTool.GMTool.Initialise(PrimaryCommands, mGlobalArgs, _args);
			if (!GMTool.GMTool.Quiet)
			{
				ConsoleWriter.WriteUnderlined(GMTool.GMTool.GetFullNameAndVersion());
			}

			return GMTool.GMTool.Parse(remainingArgs);
		}

		private static void SetVersionValueFromPackageJson()
		{
			string exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			if (!Directory.Exists(exeFolder))
			{
				return;
			}

			string[] packageFiles = Directory.GetFiles(exeFolder, "./*package.json");
			// The version is taken only when exactly one matching file is found; zero or several
			// matches leave GMTool.Version unchanged.
			if (packageFiles.Length == 1)
			{
				string packageFile = packageFiles[0];
				if (File.Exists(packageFile))
				{
					GMTool.GMTool.Version = BuildProperties.ParseVersionFromPackageFile(packageFile);
				}
			}
		}
	}
}
