/*
 * Closes whatever project ProjectLoader currently holds; the command takes no arguments or
 * subcommands, and Execute reports success whatever ProjectLoader.Close does.
 */
using GMTool.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace ProjectTool.Commands.Project
{
   internal class ProjectCloseCommand : ICommand
   {
      public string Description => "Close the currently opened project";

      public bool Parse(string[] _params)
      {
         return false;
      }

      public Dictionary<string, ICommand> Commands => null;

      public Dictionary<string, CommandArg> Args => null;

      public Task<bool> Execute()
      {
         ProjectLoader.Close();
         return Task.FromResult(true);
      }
   }
}
