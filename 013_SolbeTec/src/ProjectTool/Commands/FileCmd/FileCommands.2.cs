/*
 * Groups the file subcommands under FILE: the command table maps CHANGEVERSION, in any case, to
 * FileChangeVersionCommand, and Args is null. Running FILE on its own only writes its help and
 * returns false, so a bare FILE reports failure.
 */
using System;
using System.Collections.Generic;
using GMTool;
using GMTool.Commands;

namespace ProjectTool.Commands.FileCmd
{
  class FileCommands : ICommand
  {
    public string Description 
    {
      get { return "File commands"; }
    }
    public bool Parse(string[] _params) 
    {
      return false;
    }
    public Dictionary<string, ICommand> Commands { get { return mCommands; } }
    public Dictionary<string, CommandArg> Args { get { return null; } }
    public bool Execute()
    {
      // display help
      HelpCommand.WriteCommandHelp("FILE", this);
      return false;
    }

    static readonly Dictionary<string, ICommand> mCommands = new Dictionary<string, ICommand>(System.StringComparer.OrdinalIgnoreCase)
    {
      { "CHANGEVERSION", new FileChangeVersionCommand() },
    };
  }
}
