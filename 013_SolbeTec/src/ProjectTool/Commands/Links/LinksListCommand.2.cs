/*
 * Lists the resources the loaded project reports as remote. It loads the project from disk without
 * versioning, collects those resources, and prints "project name, resource name" for each one,
 * sorted by the name of the owning project and then by resource path. Any error is reported and
 * the command returns false.
 */
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Resources;
using SolbeTec.Resources.Prefabs;

namespace ProjectTool.Commands.Links;

class LinksListCommand : ICommand
{
    public string Description => "Obtain a list of all Prefab dependency links needed by the game.";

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
            var allRemoteResources = gameProject.FindRemoteResources();

            // Path breaks ties even though the name is what gets printed. For example, a resource
            // named z at path a/z prints before one named a at path b/a in the same project.
            foreach (var resource in allRemoteResources.OrderBy(x => x.project.name).ThenBy(x => x.path))
            {
                Console.WriteLine(resource.project.name + ", " + resource.name);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("LINKS LIST command failed.");
            Console.WriteLine(ex.Message);
            return false;
        }

        return true;
    }
}
