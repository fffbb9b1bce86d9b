namespace GMTool.CommandLine
{
    /// <summary>
    /// Marks a command that the CLI prompt refuses to run and whose help is hidden while
    /// GMTool.Interface is CLI (e.g. CLI itself, SCRIPT, MCP).
    /// </summary>
    public interface ICommandNotForCLI
    {
    }

    /// <summary>
    /// Marks a command that a SCRIPT file skips and whose help is hidden while GMTool.Interface is
    /// SCRIPT.
    /// </summary>
    public interface ICommandNotForScript
    {
    }

    /// <summary>
    /// Marks a command (with everything under it) that gets no MCP tool and whose help is hidden
    /// while GMTool.Interface is MCP.
    /// </summary>
    public interface ICommandNotForMCP
    {
    }

    /// <summary>
    /// Marks a command whose help is hidden while GMTool.Interface is ONESHOT (a single command
    /// given on the program's command line).
    /// </summary>
    public interface ICommandNotForOneShot
    {
    }

    /// <summary>
    /// Marks a command that only groups sub-commands: it gets no row in the help table and no MCP
    /// tool of its own, but its sub-commands do.
    /// </summary>
    public interface IGroupCommand
    {
    }
}
