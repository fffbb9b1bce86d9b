/*
 * Lists the prefab libraries a project needs, including those it needs only indirectly. It loads
 * the project from disk without versioning, collects the transitively needed prefabs, and prints
 * their count followed by one package ID and version per line. Setup and error handling match the
 * other link scanning commands.
 */
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;

namespace ProjectTool.Commands.Links;

class LinksLibsCommand : ICommand
{
    public string Description => "Obtain a list of all dependency Prefab libraries needed by the game.";

    public bool Parse(string[] _params)
    {
        return false;
    }

    public Dictionary<string, ICommand> Commands => null;
    private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase)
    {
        { "SOURCE", CommandArg.Mandatory("Path to Project YYP to scan") }
    };
    public Dictionary<string, CommandArg> Args => mArgs;

    public bool Execute()
    {
        FileIO.SetDefaultFileFunctions();
        MessageIO.SetDefaultMessageFunctions();
        ResourceInfo.FindAllResources();
        GMProject.LicenseModules = new AllOptionsList();

        string sourceYYPPath = mArgs["SOURCE"].Value;

        string prefabsRoot = GMTool.GMTool.PrefabsFolder;
        if (!String.IsNullOrEmpty(prefabsRoot))
        {
            new PrefabCentralPaths(prefabsRoot);
        }

        try
        {
            Console.WriteLine("Scanning game " + sourceYYPPath + ":");
            // load project non-VERSIONED so we just use what's on disk
            GMProject gameProject = GMProject.LoadProjectBasic(sourceYYPPath);
            // ToArray runs the enumeration once, so the count printed and the lines listed after
            // it come from the same set of libraries.
            var libsRequired = gameProject.PrefabsTransitivelyNeeded().ToArray();
            
            Console.WriteLine($"Game depends on {libsRequired.Length} x prefab libraries.");
            foreach (var lib in libsRequired)
            {
                // A library with no package ID and version prints as a blank line, which keeps
                // exactly one line per library under the count.
                Console.WriteLine(lib.mPrefabMetadata.PackageIdAndVersion ?? "");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("LINKS LIBS command failed.");
            Console.WriteLine(ex.Message);
            return false;
        }

        return true;
    }
}
