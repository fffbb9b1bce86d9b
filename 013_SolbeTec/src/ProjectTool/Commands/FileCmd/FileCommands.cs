/*
 * Groups file subcommands, matched case-insensitively, and currently holds only CHANGEVERSION. Run
 * with no subcommand, it prints the FILE help and returns false.
 */
using GMTool;
using GMTool.Commands;

namespace ProjectTool.Commands.FileCmd;

internal class FileCommands : ICommand
{
    public string Description => "File commands";

    public bool Parse(string[] _params) => false;

    public Dictionary<string, ICommand> Commands => mCommands;

    public Dictionary<string, CommandArg> Args => null;

    public Task<bool> Execute()
    {
        HelpCommand.WriteCommandHelp("FILE", this);
        return Task.FromResult(false);
    }

    private static readonly Dictionary<string, ICommand> mCommands = new(StringComparer.OrdinalIgnoreCase)
    {
        { "CHANGEVERSION", new FileChangeVersionCommand() },
    };
}
