/*
 * Loads the project file named by SOURCE. It first checks that the file exists. It then points
 * DefaultMacros.ProjectDir at the file's folder and sets ProjectLoader.ForceVers0 before
 * ProjectLoader.Load runs. In one-shot mode with CLEANUP set, it then deletes the
 * FormatsCommand.ConvRoot working folder. The command returns the load result, and a cleanup
 * failure is only logged.
 */
using GMTool;
using GMTool.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using SolbeTec;

namespace ProjectTool.Commands.Project
{
   internal class ProjectOpenCommand : ICommand
   {
      public string Description => "Open a project";

      public bool Parse(string[] _params)
      {
         return false;
      }

      public Dictionary<string, ICommand> Commands => null;

      public Dictionary<string, CommandArg> Args => mArgs;

      public Task<bool> Execute()
      {
         string source = mArgs["SOURCE"].Value;
         string rcFormat = GMTool.GMTool.GlobalArguments[GlobalArgs.FORMAT].Value.ToUpper();
         // A flag counts as set only when its global value upper-cases to "TRUE", so "true" and
         // "True" also match. Cleanup also needs IsOneShot, so when IsOneShot is false ConvRoot is
         // kept.
         bool cleanup = GMTool.GMTool.IsOneShot && ("TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper());
         bool forceVers0 = "TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.FORCEVERS0].Value.ToUpper();

         if (!File.Exists(source))
         {
            Console.WriteLine("Project File '{0}' does not exist!", source);
            return Task.FromResult(false);
         }

         // Both settings are assigned before Load is called, so the load sees this project's
         // folder and the ForceVers0 choice.
         DefaultMacros.ProjectDir = Path.GetDirectoryName(source);
         ProjectLoader.ForceVers0 = forceVers0;
         // Load takes the path by reference, so source may hold a different path afterwards.
         LoadResult result = ProjectLoader.Load(ref source, rcFormat);
         Console.WriteLine(result.Message);

         try
         {
            if (cleanup && Directory.Exists(FormatsCommand.ConvRoot))
            {
               Directory.Delete(FormatsCommand.ConvRoot, true);
            }
         }
         catch (Exception ex)
         {
            Console.WriteLine("Open: Failed to cleanup - " + ex.Message);
            Console.WriteLine(ex.StackTrace);
         }

         return Task.FromResult(result.Success);
      }

      static readonly Dictionary<string, CommandArg> mArgs = new Dictionary<string, CommandArg>(StringComparer.OrdinalIgnoreCase)
      {
         { "SOURCE", CommandArg.Mandatory("Path to Project YYP") },
      };
   }
}
