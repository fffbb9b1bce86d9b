/*
 * Declares what a command exposes: a description, nested subcommands, named arguments, parsing of
 * a parameter array, and asynchronous execution that reports success.
 */
using GMTool.CommandLine;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace GMTool.Commands
{
    public interface ICommand
    {
        public string Description { get; }
        Dictionary<string, ICommand> Commands { get; }
        Dictionary<string, CommandArg> Args { get; }
        bool Parse(string[] _params);
        Task<bool> Execute();
    }

    public interface IAdditionalCommandDescription
    {
        /// <summary>
        /// Extra lines that MCPCommand appends after the main description when it builds a tool.
        /// </summary>
        public string[] DescriptionAfterArgs { get; }
    }
}
