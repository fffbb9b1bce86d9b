/*
 * Creates a project from the mandatory NAME and DESTINATION arguments and the global FORMAT
 * option, then saves it right away. The command succeeds only when ProjectLoader.Create succeeds
 * and the Save that follows also returns true.
 */
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolbeTec;

namespace ProjectTool.Commands.Project
{
   internal class ProjectNewCommand : ICommand
   {
      public string Description => "Create a new project";

      public bool Parse(string[] _params)
      {
         return false;
      }

      public Dictionary<string, ICommand> Commands => null;

      public Dictionary<string, CommandArg> Args => mArgs;

      public Task<bool> Execute()
      {
         string project = mArgs["NAME"].Value;
         string path = mArgs["DESTINATION"].Value;
         // The format is upper-cased, so any casing of the FORMAT value reaches ProjectLoader in
         // upper case.
         string rcFormat = GMTool.GMTool.GlobalArguments[GlobalArgs.FORMAT].Value.ToUpper();

         // A relative destination is resolved against GMTool.ProgramPath, not the working
         // directory: "out/game" becomes ProgramPath combined with "out/game".
         if (!System.IO.Path.IsPathRooted(path))
         {
            path = System.IO.Path.Combine(GMTool.GMTool.ProgramPath, path);
         }
         Console.WriteLine("Creating new project '{0}' at '{1}' with format '{2}'.", project, path, rcFormat);
         if (!ProjectLoader.Create(project, path, rcFormat))
         {
            DefaultMacros.ProjectDir = System.IO.Path.GetDirectoryName(path);
            Console.WriteLine("Could not create project!");
            return Task.FromResult(false);
         }

         // Save receives the already resolved path, and the command's result is Save's own result.
         return Task.FromResult(ProjectLoader.Save(path, string.Empty));
      }


      static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
      {
         { "NAME", CommandArg.Mandatory("Name of Project") },
         { "DESTINATION", CommandArg.Mandatory("Path to Save") },
      };
   }
}
