/*
 * Runs the base command line, then deletes the conversion root folder and everything in it when
 * the CLEANUP global argument reads TRUE in any letter case.
 */
using GMTool.Commands;
using System;
using System.IO;
using SolbeTec.Resources;

namespace ProjectTool.Commands
{
    public class CLICommand : GMTool.Commands.CLICommand
    {
        public override async Task<bool> Execute()
        {
            // The base result is passed back unchanged, and cleanup runs whether or not the base
            // command succeeded.
            var retVal = await base.Execute();

            if ("TRUE" == GMTool.GMTool.GlobalArguments[GlobalArgs.CLEANUP].Value.ToUpper() 
                        && Directory.Exists(FormatsCommand.ConvRoot))
            {
                Directory.Delete(FormatsCommand.ConvRoot, true);
            }

            return retVal;
        }
    }
}
