/*
 * Prints how often each resource is referenced in a project. After the same setup as the other
 * link commands, it loads the project from disk without versioning, asks it for a usage frequency
 * table, and prints one "count, project name, path" line for each entry. Any error is caught,
 * reported, and turned into a false result.
 */
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using SolbeTec.Resources;

namespace ProjectTool.Commands.Links;

class LinksFrequencyCommand : ICommand
{
    public string Description => "Obtain a frequency table of all dependency links needed by the game.";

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
            new SolbeTec.Resources.Prefabs.PrefabCentralPaths(prefabsRoot);
        }

        try
        {
            Console.WriteLine("Scanning game " + sourceYYPPath + ":");
            // load project non-VERSIONED so we just use what's on disk
            GMProject gameProject = GMProject.LoadProjectBasic(sourceYYPPath);

            var freqTable = gameProject.ResourceUsageFrequencyTable();

            // Each entry pairs a resource with its reference count, and the name of the resource's
            // owning project tells apart entries that come from different projects. Lines come out
            // in the order the table yields them, because no sorting is done here.
            foreach ((ResourceBase res, int refCount) in freqTable)
            {
                Console.WriteLine($"{refCount}, {res.project.name}, {res.path}");
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("LINKS FREQUENCY command failed.");
            Console.WriteLine(ex.Message);
            return false;
        }

        return true;
    }
}
