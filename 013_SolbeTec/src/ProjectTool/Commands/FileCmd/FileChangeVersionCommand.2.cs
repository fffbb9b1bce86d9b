/*
 * Converts one versioned YY or YYP file to the resource versions listed in a resource-types JSON
 * file. Execute sets up the default file and message functions, resource discovery and license
 * modules. It then passes the SOURCE and DESTINATION arguments and the global resource list path
 * to InternalExec. InternalExec checks its inputs, reads the source bytes and the version list,
 * runs the dynamic converter with the upgrade functions it finds and writes the converted bytes.
 * Each failure prints a message and returns false.
 */
using System;
using System.Collections.Generic;
using GMTool;
using GMTool.Commands;

using SolbeTec.Resources;
using GMSCJsonLibrary.Versioning;
using GMSCJsonLibrary.Versioning.Converting;

namespace ProjectTool.Commands.FileCmd
{
  class FileChangeVersionCommand : ICommand
  {
    public string Description
    {
      get { return "Change the version of an individual VERSIONED-format YY or YYP file"; }
    }
    public bool Parse(string[] _params)
    {
      return false;
    }
    public Dictionary<string, ICommand> Commands { get { return null; } }
    public Dictionary<string, CommandArg> Args { get { return mArgs; } }
    public bool Execute()
    {
      FileIO.SetDefaultFileFunctions();
      MessageIO.SetDefaultMessageFunctions();
      ResourceInfo.FindAllResources();
      GMProject.LicenseModules = new SolbeTec.Resources.AllOptionsList();

      string source = mArgs["SOURCE"].Value;
      string destination = mArgs["DESTINATION"].Value;
      string resourcesListJson = GMTool.GMTool.ResourcesListJson;

      return FileChangeVersionCommand.InternalExec(source, destination, resourcesListJson);
    }

    /// <summary>
    /// Does no setup of its own; Execute runs the setup calls before calling it.
    /// </summary>
    public static bool InternalExec(string source, string destination, string resourcesListJsonPath)
    {
      if (String.IsNullOrWhiteSpace(source))
      {
        Console.WriteLine("Could not create project!");
        return false;
      }

      // A blank destination means the converted file overwrites the source.
      if (String.IsNullOrWhiteSpace(destination))
      {
        destination = source;
      }

      // The resource list is checked before the source is read, so a missing list fails without
      // opening the source file.
      if (!FileIO.CheckFileExists(resourcesListJsonPath))
      {
        Console.WriteLine("RESOURCETYPESPATH file path missing.");
        return false;
      }

      Console.WriteLine($"Converting individual file '{source}', saving to '{destination}'.");

      // A null result from ReadDataFile is treated as a failed read.
      byte[] sourceFileData = FileIO.ReadDataFile(source);
      if (sourceFileData == null)
      {
        Console.WriteLine("Failed to open source file '" + source + "'.");
        return false;
      }

      TypeVersionList versionLists = null;
      try
      {
        // Quiet hides progress messages only; error messages still print.
        if (!GMTool.GMTool.Quiet)
        {
          Console.WriteLine("Harvesting resource versions from: " + resourcesListJsonPath);
        }

        byte[] data = FileIO.ReadDataFile(resourcesListJsonPath);
        if (data == null)
        {
          Console.WriteLine("Failed to open RESOURCETYPESPATH file '" + resourcesListJsonPath + "'.");
          return false;
        }

        // Any exception while reading or parsing the version list is caught below and turned into
        // false, with its message printed.
        versionLists = TypeVersionList.LoadFromFileImage(data, resourcesListJsonPath);
      }
      catch (Exception e)
      {
        Console.WriteLine("Failed to harvest resource classes and versions from " + resourcesListJsonPath);
        Console.WriteLine(e.Message);
        return false;
      }

      try
      {
        FileConversionFunctionDictionary functionDictionary = SolbeTec.Resources.YYPSerialiser.Versioning.DynamicVersionConverter.FindResourceUpgradeFunctions();

        // Only the third item of the conversion result, the converted bytes, is written.
        byte[] converted = DynamicFileConversion.ConvertFileImageWithVersioningHelper(sourceFileData, source, versionLists, functionDictionary).Item3;

        if (!GMTool.GMTool.Quiet) { Console.WriteLine("Saving converted individual file to '" + destination + "'."); }
        // The write is inside the try, so an exception while writing also returns false.
        FileIO.WriteDataFile(destination, converted);
        return true;
      }
      catch (Exception e)
      {
        Console.WriteLine(e.Message);
        return false;
      }
    }

    /// <summary>
    /// Only SOURCE is mandatory; keys match case-insensitively.
    /// </summary>
    static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(System.StringComparer.OrdinalIgnoreCase)
    {
      { "SOURCE", CommandArg.Mandatory("Path to source YY or YYP file") },
      { "DESTINATION", CommandArg.Optional("Path to save updated file, or omit to save back over source file") },
    };
  }
}
