/*
 * Groups the NEW, OPEN, CLOSE and SAVE project subcommands in one shared static table. Executing
 * the group itself only prints the PROJECT help and returns false.
 */
using GMTool.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace ProjectTool.Commands.Project
{
   internal class ProjectCommands : ICommand
   {
      public string Description => "Project commands";

      public bool Parse(string[] _params)
      {
         return false;
      }

      public Dictionary<string, ICommand> Commands => mCommands;

      public Dictionary<string, CommandArg> Args => null;

      public Task<bool> Execute()
      {
         HelpCommand.WriteCommandHelp("PROJECT", this);
         return Task.FromResult(false);
      }

      /// <summary>
      /// Keys are matched ignoring case, so "open" and "OPEN" both reach the same single
      /// ProjectOpenCommand instance, which every lookup shares.
      /// </summary>
      static readonly Dictionary<string, ICommand> mCommands = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
      {
         { "NEW", new ProjectNewCommand() },
         { "OPEN", new ProjectOpenCommand() },
         { "CLOSE", new ProjectCloseCommand() },
         { "SAVE", new ProjectSaveCommand() },
      };
   }
}
