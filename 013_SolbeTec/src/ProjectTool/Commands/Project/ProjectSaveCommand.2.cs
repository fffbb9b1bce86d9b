/*
 * Saves a project, optionally loading it first and optionally packing it as a YYZ archive. When
 * SOURCE is given it is loaded through the shared project loader using the global FORMAT; without
 * it, the project the loader already holds is saved. The destination defaults to the source. A
 * .yyz destination is saved as a project in an "extracted" folder beside it, and that folder is
 * then compressed. Read-only mode is forced off, and the conversion folder is deleted afterwards
 * only in one-shot runs with CLEANUP set.
 */
using GMTool;
using GMTool.Commands;
using ProjectToolLib;
using System;
using System.Collections.Generic;
using System.IO;
using SolbeTec;
using SolbeTec.Core.Utils;

namespace ProjectTool.Commands.Project
{
	class ProjectSaveCommand : ICommand
	{
		public string Description => "Save a project";

		public bool Parse(string[] _params)
		{
			return false;
		}

		public Dictionary<string, ICommand> Commands => null;
		private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase)
		{
			{ "DESTINATION", CommandArg.Optional("Path to Project YYP. Can be omitted to save in-place") },
			{ "SOURCE", CommandArg.Optional("Path to Source YYP. Can be omitted to save the project in memory") }
		};
		public Dictionary<string, CommandArg> Args => mArgs;

		public bool Execute()
		{
			string sourceYYPPath = mArgs["SOURCE"].Value;
			string destinationYYPPath = mArgs["DESTINATION"].Value;
			string format = GMTool.GMTool.GlobalArguments[GlobalArgs.FORMAT].Value.ToUpper();
			// The global values are upper-cased before the comparison, so "true", "True" and
			// "TRUE" all turn the flag on.
			bool cleanup = GMTool.GMTool.IsOneShot && "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper();
			
			bool forceVers = ("TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.FORCEVERS0].Value.ToUpper());

			// force read-write mode
			GMTool.GMTool.GlobalArguments[GlobalArgs.READONLY].Value = "FALSE";

			// set global flag for loader
			ProjectLoader.ForceVers0 = forceVers;

			// no destination - save into same project
			if (string.IsNullOrWhiteSpace(destinationYYPPath))
			{
				// With SOURCE proj/game.yyz and no DESTINATION, the destination becomes
				// proj/extracted/game.yyp. Its extension is then .yyp, so the archive is saved as
				// a plain project and not repacked.
				destinationYYPPath = sourceYYPPath;

				// check if this is actually a .YYZ archive - make the extracted project location
				if (".YYZ" == Path.GetExtension(destinationYYPPath).ToUpper())
				{
					destinationYYPPath = Path.Combine(Path.GetDirectoryName(sourceYYPPath), "extracted", Path.GetFileNameWithoutExtension(destinationYYPPath) + ".yyp");
				}
			}

			// got a project to load?
			LoadResult lr = null;
			if (!string.IsNullOrWhiteSpace(sourceYYPPath))
			{
				SolbeTec.DefaultMacros.ProjectDir = Path.GetDirectoryName(sourceYYPPath);

				// load project
				lr = ProjectLoader.Load(ref sourceYYPPath, format);
				// Load takes the source path by ref and may change it. The destination was already
				// copied from the value it had before the load.
				if (!lr.Success)
				{
					Console.WriteLine(lr.Message);
					return false;
				}
			}

			if (ProjectLoader.Project == null)
			{
				Console.WriteLine("No project loaded to save");
				return false;
			}

			// check output location
			string outpath = destinationYYPPath;
			bool makeYYZ = ".YYZ" == Path.GetExtension(destinationYYPPath).ToUpper();
			if (makeYYZ)
			{
				// The project is written to "extracted/<name>.yyp" beside the archive, and that folder is compressed.
				outpath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(destinationYYPPath)), "extracted", Path.GetFileNameWithoutExtension(destinationYYPPath) + ".yyp");
				// Creating the directory first lets the save write into a fresh extracted folder.
				// CreateDirectory does nothing if the folder already exists.
				Directory.CreateDirectory(Path.GetDirectoryName(outpath));
			}

			// save project
			bool success = ProjectLoader.Save(outpath, format);
			
			if (success)
			{
				if (makeYYZ)
				{
					// A versioned project that was changed in place is not packed, yet the command
					// still returns true because the save itself succeeded.
					if (lr != null && lr.Case == LoadResult.ResultCase.VersionedWhereVersionWasChangedInPlace) {
						Console.WriteLine("Cannot make YYZ from a VERSIONED project that has been upgraded or downgraded");
						return true;
					}

					if (File.Exists(destinationYYPPath))
						File.Delete(destinationYYPPath);

					// save as YYZ
					Console.WriteLine("Compressing YYZ at: " + destinationYYPPath);
					// The whole extracted folder is compressed, so any other files already in that
					// folder also go into the archive.
					ZipUtil.CompressDirectory(Path.GetDirectoryName(outpath), destinationYYPPath);
				}
			}

			try
			{
				// cleanup
				if (cleanup && Directory.Exists(FormatsCommand.ConvRoot))
					Directory.Delete(FormatsCommand.ConvRoot, true);
			}
			catch (Exception e)
			{
				Console.WriteLine("Save: Failed to cleanup - " + e.Message);
				Console.WriteLine(e.StackTrace);
			}
			
			return success;
		}
	}
}
