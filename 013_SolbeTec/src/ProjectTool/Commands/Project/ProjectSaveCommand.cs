/*
 * Saves a project, loaded from SOURCE or already in memory, to DESTINATION or back in place,
 * optionally as a compressed .yyz. The global FORMAT is used for both loading and saving,
 * FORCEVERS0 is applied to the loader before loading, and READONLY is set to FALSE first. A .yyz
 * destination is made by saving into a yyp folder beside it, zipping that folder and then deleting
 * it. Afterwards, when CLEANUP is TRUE, the conversion root folder is removed.
 */
using GMTool.Commands;
using System.Diagnostics.CodeAnalysis;
using SolbeTec.Core.Utils;


namespace ProjectTool.Commands.Project
{
    [ExcludeFromCodeCoverage]
    internal class ProjectSaveCommand : ICommand
    {
        public string Description => "Save a project";

        public bool Parse(string[] _params) => false;

        public Dictionary<string, ICommand> Commands => null;

        private static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
        {
            { "DESTINATION", CommandArg.Optional("Path to Project YYP. Can be omitted to save in-place") },
            { "SOURCE", CommandArg.Optional("Path to Source YYP. Can be omitted to save the project in memory") }
        };

        public Dictionary<string, CommandArg> Args => mArgs;

        public Task<bool> Execute()
        {
            string source = mArgs["SOURCE"].Value;
            string dest = mArgs["DESTINATION"].Value;
            // FORMAT is upper-cased before use; CLEANUP and FORCEVERS0 are on only for TRUE, in
            // any case.
            string forceFormat = GMTool.GMTool.GlobalArguments[GlobalArgs.FORMAT].Value.ToUpper();
            bool cleanup = ("TRUE" == (GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper()));
            bool verForce = ("TRUE" == (GMTool.GMTool.GlobalArguments[GlobalArgs.FORCEVERS0].Value.ToUpper()));
            // Sets the global READONLY argument to FALSE before any load.
            GMTool.GMTool.GlobalArguments[GlobalArgs.READONLY].Value = "FALSE";
            ProjectLoader.ForceVers0 = verForce;

            // Example: with no DESTINATION and a SOURCE of /p/game.yyz, the project is saved to
            // /p/extracted/game.yyp; any other source is saved back to its own path.
            if (string.IsNullOrWhiteSpace(dest))
            {
                dest = source;
                if (".YYZ" == Path.GetExtension(dest).ToUpper())
                {
                    dest = Path.Combine(Path.GetDirectoryName(source),
                                                "extracted", Path.GetFileNameWithoutExtension(dest) + ".yyp");
                }
            }
            LoadResult loadResult = null;
            if (!string.IsNullOrWhiteSpace(source))
            {
                SolbeTec.DefaultMacros.ProjectDir = Path.GetDirectoryName(source);
                loadResult = ProjectLoader.Load(ref source, forceFormat);
                if (!loadResult.Success)
                {
                    Console.WriteLine(loadResult.Message);
                    return Task.FromResult(false);
                }
            }
            if (ProjectLoader.Project == null)
            {
                Console.WriteLine("No project loaded to save");
                return Task.FromResult(false);
            }
            // Example: a DESTINATION of /out/game.yyz saves to /out/yyp/game.yyp, zips /out/yyp
            // into /out/game.yyz and then deletes /out/yyp.
            bool isDestYYZ = (".YYZ" == Path.GetExtension(dest).ToUpper());
            // A .yyz is zipped from a copy saved in a "yyp" folder beside it, as EXPORT does.
            string destProject = isDestYYZ ? Path.Combine(Path.GetDirectoryName(dest) ?? "", "yyp", Path.GetFileNameWithoutExtension(dest) + ".yyp") : dest;
            bool saved = ProjectLoader.Save(destProject, forceFormat);
            if (saved && isDestYYZ)
            {
                // In this case the save has already happened, but the zip is skipped, the yyp
                // folder is left in place and the command still returns true.
                if (loadResult != null && loadResult.Case == LoadResult.ResultCase.VersionedWhereVersionWasChangedInPlace)
                {
                    Console.WriteLine("Cannot make YYZ from a VERSIONED project that has been upgraded or downgraded");
                    return Task.FromResult(true);
                }
                // Perform compression:
                if (File.Exists(dest))
                {
                    // Any existing archive is removed first so the zip is built fresh.
                    File.Delete(dest);
                }
                Console.WriteLine("Compressing YYZ at: " + dest);
                ZipUtil.CompressDirectory(Path.GetDirectoryName(destProject), dest);
                Directory.Delete(Path.GetDirectoryName(destProject), true);
            }

            // Cleanup failures are printed and do not change the result, which is whether Save
            // succeeded.
            try
            {
                // We can auto-cleanup:
                if (cleanup && Directory.Exists(FormatsCommand.ConvRoot))
                {
                    Directory.Delete(FormatsCommand.ConvRoot, true);
                }
            }
            catch (Exception e)
            {
                // This branch for debug feedback only, can remove if annoying
                Console.WriteLine("Save: Failed to cleanup - " + e.Message);
                Console.WriteLine(e.StackTrace);
            }
            return Task.FromResult(saved);
        }
    }
}
