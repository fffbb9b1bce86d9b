/*
 * Prints the tool's full name and version through ConsoleWriter and returns true. Because it is
 * marked ICommandNotForMCP, MCP tool generation skips it.
 */
using GMTool.CommandLine;
using GMTool.Library;
using System;
using System.Threading.Tasks;

namespace GMTool.Commands
{
    public class VersionCommand : LeafCommand, ICommandNotForMCP
    {
        public override string Description {
            get
            {
                return "Displays the Version of this Tool";
            }
        }

        public override Task<bool> Execute()
        {
            ConsoleWriter.WriteLine(GMTool.GetFullNameAndVersion());
            return Task.FromResult(true);
        }
    }
}
