/*
 * Reformats a JSON file by reading INPUT as bytes, passing them to the tidier with a comma-style
 * flag, and writing the result to OUTPUT, or back over INPUT when OUTPUT is blank. Argument values
 * are read from the static argument table, so Execute sees whatever was stored there before it
 * runs. Any exception is reported together with the step that was running, and the command returns
 * false.
 */
using GMSCJsonLibrary;
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using SolbeTec.Resources;

namespace ProjectTool.Commands.Json;

class JsonFormatCommand : ICommand
{
    public string Description => "Apply GameMaker standard whitespace formatting to JSON file, and choose whether to have GameMaker-style commas or standard JSON commas.";

    public bool Parse(string[] _params)
    {
        return false;
    }

    public Dictionary<string, ICommand> Commands => null;
    private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase)
    {
        { "INPUT", CommandArg.Mandatory("Path to UTF-8 JSON file to be formatted") },
        { "OUTPUT", CommandArg.Optional("Path to output file (can be same as INPUT).") },
        { "COMMAS", CommandArg.Optional("Affects the output of commas. STANDARD gives regular JSON, GAMEMAKER is the default.") },
    };
    public Dictionary<string, CommandArg> Args => mArgs;

    public bool Execute()
    {
        FileIO.SetDefaultFileFunctions();
        bool inGameMakerCommas;
        // The comparison is exact and case-sensitive, so "standard" in lower case falls to the
        // unrecognised branch. A missing, empty or whitespace value selects GameMaker commas.
        string temp = Args["COMMAS"]?.Value ?? String.Empty;
        if (temp == "STANDARD")
            inGameMakerCommas = false;
        else if (temp == "GAMEMAKER" || String.IsNullOrWhiteSpace(temp))
            inGameMakerCommas = true;
        else
        {
            Console.WriteLine("Unrecognised COMMAS argument value: " + temp);
            return false;
        }

        string inputFilename = mArgs["INPUT"].Value;
        string outputFilename = mArgs["OUTPUT"].Value;
        if (String.IsNullOrWhiteSpace(outputFilename))
            outputFilename = inputFilename;

        string stageMessage = "";
        // The local function records which step is running, so a failure while writing prints, for
        // example, "JSON FORMAT command failed when Saving reformatted JSON file 'a.json'." before
        // the exception text.
        void stage(string message) => stageMessage = message;
        try
        {
            stage($"Opening JSON file '{inputFilename}' as UTF-8.");
            byte[] originalJsonAsUTF8bytes = FileIO.ReadDataFile(inputFilename);

            stage($"Reformatting loaded JSON file '{inputFilename}'.");
            byte[] reformattedJson = GMSCJsonTidier.Format(originalJsonAsUTF8bytes, inputFilename, inGameMakerCommas);

            stage($"Saving reformatted JSON file '{outputFilename}'.");
            FileIO.WriteDataFile(outputFilename, reformattedJson);
        }
        catch (Exception ex)
        {
            Console.WriteLine($"JSON FORMAT command failed when {stageMessage}");
            Console.WriteLine(ex.Message);
            return false;
        }

        return true;
    }
}
