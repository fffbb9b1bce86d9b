/*
 * Groups the JSON subcommands in a case-insensitive table of shared instances; run without a
 * subcommand, it prints the JSON help and returns false, so the bare group word counts as a failed
 * command.
 */
using GMTool.Commands;
using System;
using System.Collections.Generic;

namespace ProjectTool.Commands.Json;

class JsonCommands : ICommand
{
    public string Description => "JSON processing commands";

    public bool Parse(string[] _params)
    {
        return false;
    }

    private static readonly Dictionary<string, ICommand> mCommands = new(StringComparer.OrdinalIgnoreCase)
    {
        { "FORMAT", new JsonFormatCommand() },
    };
    public Dictionary<string, ICommand> Commands => mCommands;
    public Dictionary<string, CommandArg> Args => null;

    public bool Execute()
    {
        HelpCommand.WriteCommandHelp("JSON", this);
        return false;
    }
}
