/*
 * Runs the program as a Model Context Protocol server over standard input and output, in one of
 * two modes chosen by the TOOLLESS argument. In tooled mode, the command tree under
 * GMTool.PrimaryCommands is walked recursively, and each non-group command not marked
 * ICommandNotForMCP becomes its own tool, with a JSON input schema built from the command's
 * arguments. A call to one of these tools is turned back into a command line. In tool-less mode, a
 * single tool takes a raw command string and carries the help text as its description. Both modes
 * send every call through RunMCPCommand, which resets ConsoleWriter.Log, runs the command and
 * returns the captured lines, and both may append each command line to an optional log file.
 */
using GMTool.CommandLine;
using GMTool.Library;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Console;
using ModelContextProtocol.Protocol;
using ModelContextProtocol.Server;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace GMTool.Commands
{
    /// <summary>
    /// The marker interfaces keep this command out of scripts and out of the generated tool list.
    /// RunMCPCommand also refuses it by type, so a running server cannot start another from inside
    /// a call.
    /// </summary>
    public class MCPCommand : LeafCommand, ICommandNotForCLI, ICommandNotForScript, ICommandNotForMCP
    {
        public override string Description {
            get
            {
                return "MCP Interface";
            }
        }

        public override Dictionary<string, CommandArg> Args {
            get
            {
                return mArgs;
            }
        }

        public override async Task<bool> Execute()
        {
            // LOGFILE has no default here; when it is blank or whitespace, LogLine returns without
            // writing anything.
            string logFilePath = mArgs["LOGFILE"].Value;
            // Only the text TRUE, in any letter case, selects tool-less mode; any other value,
            // including the FALSE default, builds the tooled server.
            if (string.Equals(mArgs["TOOLLESS"].Value, "TRUE", StringComparison.OrdinalIgnoreCase))
            {
                var builder = ToollessBuilder(logFilePath);

                var app = builder.Build();

                // RunAsync keeps serving until the host stops, so Execute returns true only after
                // shutdown.
                await app.RunAsync();
            }
            else
            {
                var builder = TooledBuilder(logFilePath);

                var app = builder.Build();

                await app.RunAsync();
            }
            return true;
        }

        private static HostApplicationBuilder TooledBuilder(string _logFile)
        {
            HostApplicationBuilder builder = Host.CreateApplicationBuilder();

            List<McpServerTool> tools = new List<McpServerTool>();
            // Tools are gathered once, while the builder is set up, from the primary commands
            // present at that moment.
            foreach (KeyValuePair<string, ICommand> kvp in GMTool.PrimaryCommands)
            {
                MakeMCPTools(kvp, tools);
            }

            // The list result is built once, and the same instance is handed back for every list
            // request.
            ListToolsResult listTools = new ListToolsResult();
            listTools.Tools = tools.Select(x => x.ProtocolTool).ToList();

            builder.Services
                .AddMcpServer(_options =>
                {
                    _options.ServerInfo = new Implementation() { Name = GMTool.Name, Version = GMTool.Version };
                })
                .WithStdioServerTransport()
                .WithListToolsHandler((_request, _token) =>
                {
                    return new ValueTask<ListToolsResult>(listTools);
                })
                .WithCallToolHandler(async (_request, _token) =>
                {
                    JsonNode? parameters = _request.JsonRpcRequest.Params;
                    string commandString = "";
                    if (parameters != null)
                    {
                        // Tool names are lowercased command paths joined by underscores, so
                        // turning underscores back into spaces rebuilds the command words; for
                        // example, a tool named group_leaf becomes the line "group leaf".
                        commandString = parameters["name"]!.ToString().Replace('_', ' ');
                        // Each argument is appended to the line. A JSON true adds the bare key as
                        // a flag, false adds nothing, and a string is written as key="value". For
                        // example, {"path":"a b","v":true} appends path="a b" v.
                        foreach (KeyValuePair<string, JsonElement> arg in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(parameters["arguments"]) ?? new Dictionary<string, JsonElement>())
                        {
                            if (arg.Value.ValueKind == JsonValueKind.True)
                            {
                                commandString += " " + arg.Key;
                            }
                            else if (arg.Value.ValueKind != JsonValueKind.False)
                            {
                                commandString += $" {arg.Key}=\"{arg.Value.GetString()}\"";
                            }
                        }
                    }
                    // The line is logged before it runs, so it is recorded even if the command
                    // fails.
                    LogLine(_logFile, commandString);
                    (bool success, string output) = await RunMCPCommand(commandString);
                    // IsError mirrors the command's result, and the captured console output is
                    // returned as the single text block in both cases.
                    return new CallToolResult()
                    {
                        Content = new List<ContentBlock>() { new TextContentBlock() { Text = output } },
                        IsError = !success
                    };
                });

            builder.Logging.AddConsole(options =>
            {
                // A Trace threshold sends all console log output to standard error, which keeps
                // standard output free for the stdio transport's JSON-RPC messages.
                options.LogToStandardErrorThreshold = LogLevel.Trace;
            });

            return builder;
        }

        private static HostApplicationBuilder ToollessBuilder(string _logFile)
        {
            HostApplicationBuilder builder = Host.CreateApplicationBuilder();

            // The tool is created from RunMCPCommand itself, so its single parameter _command is
            // the argument the call handler below reads.
            McpServerTool tool = McpServerTool.Create(RunMCPCommand);
            // Help output is captured by swapping in a fresh ConsoleWriter.Log before
            // HelpCommand.WriteHelp runs; the captured lines are then joined into the tool
            // description.
            ConsoleWriter.Log = new List<string>();
            HelpCommand.WriteHelp(true);
            tool.ProtocolTool.Description = string.Join(Environment.NewLine, ConsoleWriter.Log);

            ListToolsResult listTools = new ListToolsResult();
            listTools.Tools.Add(tool.ProtocolTool);

            builder.Services
                .AddMcpServer(_options =>
                {
                    _options.ServerInfo = new Implementation() { Name = GMTool.Name, Version = GMTool.Version };
                })
                .WithStdioServerTransport()
                .WithListToolsHandler((_request, _token) =>
                {
                    return new ValueTask<ListToolsResult>(listTools);
                })
                .WithCallToolHandler(async (_request, _token) =>
                {
                    // The raw command line arrives whole in the _command argument, so unlike
                    // tooled mode no line has to be rebuilt from a tool name and fields.
                    string commandString = JsonSerializer.Deserialize<Dictionary<string, string>>(_request.JsonRpcRequest.Params!["arguments"])!["_command"];
                    LogLine(_logFile, commandString);
                    (bool success, string output) = await RunMCPCommand(commandString);
                    return new CallToolResult()
                    {
                        Content = new List<ContentBlock>() { new TextContentBlock() { Text = output } },
                        IsError = !success
                    };
                });

            builder.Logging.AddConsole(options =>
            {
                options.LogToStandardErrorThreshold = LogLevel.Trace;
            });

            return builder;
        }

        //just for cleaner json serialization
        public class MCPInputSchema
        {
            /// <summary>
            /// JsonInclude makes the serializer write these public fields, which it skips by
            /// default, and the lowercase field names become the JSON Schema keys type, properties
            /// and required directly.
            /// </summary>
            [JsonInclude]
            public string type = "object";
            [JsonInclude]
            public Dictionary<string, MCPProperty> properties = new Dictionary<string, MCPProperty>();
            [JsonInclude]
            public List<string> required = new List<string>();
        }

        /// <summary>
        /// One schema property: its JSON type comes from CommandArg.ValueType and its text from the
        /// argument's description.
        /// </summary>
        public class MCPProperty
        {
            [JsonInclude]
            public required string type;
            [JsonInclude]
            public required string description;
        }

        //recursive, grab all the commands not marked as not for mcp. Leaf commands become tools, group commands are walked into.
        private static void MakeMCPTools(KeyValuePair<string, ICommand> _cmd, List<ModelContextProtocol.Server.McpServerTool> _tools, string _category = "")
        {
            // An excluded command is dropped together with its whole subtree, because this return
            // comes before the recursion into Commands.
            if (_cmd.Value is ICommandNotForMCP)
            {
                return;
            }

            // _category holds the parent keys, each followed by a space. For parent "Map" and key
            // "Show", the joined text "Map Show" becomes "Map_Show" and then "map_show".
            string name = (_category + _cmd.Key).Replace(" ", "_");
            //tool name must match this spec ^[a-zA-Z0-9_-]{1,64}$
            name = name.ToLower();

            // Group commands get no tool of their own, but they are still walked below.
            if (!(_cmd.Value is IGroupCommand))
            {
                string desc = _cmd.Value.Description;
                if (_cmd.Value is IAdditionalCommandDescription iadc)
                {
                    desc += Environment.NewLine + string.Join(Environment.NewLine, iadc.DescriptionAfterArgs);
                }

                // Only tool.ProtocolTool is used later, when TooledBuilder copies it into the list
                // result; the name and description come from the options passed here.
                ModelContextProtocol.Server.McpServerTool tool = ModelContextProtocol.Server.McpServerTool.Create(ReceiveMCPMessages_T(_category, _cmd), new McpServerToolCreateOptions() { Name = name, Description = desc });
                MCPInputSchema inputSchema = new MCPInputSchema();
                // A command with no arguments gets an empty properties object and an empty
                // required list.
                if (_cmd.Value.Args != null)
                {
                    // Each argument becomes a schema property, and arguments whose IsOptional is
                    // false are also listed as required.
                    foreach (KeyValuePair<string, CommandArg> arg in _cmd.Value.Args)
                    {
                        inputSchema.properties.TryAdd(arg.Key, new MCPProperty()
                        {
                            type = arg.Value.ValueType,
                            description = arg.Value.Description
                        });
                        if (!arg.Value.IsOptional)
                        {
                            inputSchema.required.Add(arg.Key);
                        }
                    }
                }
                // Replaces the schema that Create derived from the delegate's one optional string
                // parameter with one describing the command's own arguments.
                tool.ProtocolTool.InputSchema = JsonSerializer.SerializeToElement(inputSchema);
                _tools.Add(tool);
            }
            // This runs for leaf commands too, so a leaf that has subcommands yields its own tool
            // and also tools for its children.
            if (_cmd.Value.Commands != null)
            {
                foreach (KeyValuePair<string, ICommand> kvp in _cmd.Value.Commands)
                {
                    // Builds the child prefix with exactly one trailing space. From category ""
                    // and key "Map", ("" + " ").TrimStart() gives "", so the prefix is "Map ".
                    // From "Map " and "Layer", it is "Map Layer ".
                    MakeMCPTools(kvp, _tools, (_category.TrimEnd() + " ").TrimStart() + _cmd.Key + " ");
                }
            }
        }

        private static async Task<(bool, string)> RunMCPCommand(string? _command)
        {
            // A fresh capture list makes the returned output hold only this command's lines.
            ConsoleWriter.Log = new List<string> { };
            bool success = false;
            _command ??= "";
            // When echoing is on, the command line is captured first, so it leads the returned
            // output.
            if (GMTool.EchoCommands)
            {
                ConsoleWriter.WriteLine(_command);
            }
            ICommand? command = GMTool.GetCommand(ScriptCommand.ConvertLineToParams(_command), GMTool.PrimaryCommands, false);
            // MCPCommand, CLICommand and ExitCommand are refused by type; for them and for lines
            // that match no command, the output is just "Command Failed".
            if (command == null || command is MCPCommand || command is CLICommand || command is ExitCommand)
            {
                ConsoleWriter.WriteLine("Command Failed");
            }
            else
            {
                // Tick, when a handler is set, runs before every accepted command.
                GMTool.Tick?.Invoke();
                success = command != null && await command.Execute();
                ConsoleWriter.WriteLine($"Command {(success ? "Successful" : "Failed")}");
            }
            // The output is the captured lines joined by newlines; a false success also marks the
            // MCP result as an error.
            return (success, string.Join(Environment.NewLine, ConsoleWriter.Log));
        }

        private delegate T ReceiveLLMMessageDelegate<T>(string? _args = null);
        /// <summary>
        /// Returns a local function closed over the category and key. When called, it puts the
        /// command path in front of the given arguments: category "Map ", key "Show" and args "x=1"
        /// give "Map Show x=1".
        /// </summary>
        private static ReceiveLLMMessageDelegate<Task<(bool, string)>> ReceiveMCPMessages_T(string _category, KeyValuePair<string, ICommand> _cmd)
        {
            return ReceiveMCPMessages;

            async Task<(bool, string)> ReceiveMCPMessages(string? _args = null)
            {
                _args ??= "";
                return await RunMCPCommand(_category + _cmd.Key + " " + _args);
            }
        }

        /// <summary>
        /// Appends one timestamped line per command. If more than 30 seconds have passed since the
        /// previous line written by this process, a blank line is inserted first, which separates
        /// bursts of calls.
        /// </summary>
        public static void LogLine(string logFilePath, string commandString)
        {
            if (string.IsNullOrWhiteSpace(logFilePath))
            {
                return;
            }
            DateTime now = System.DateTime.Now;
            List<string> lines = new();
            if (sm_previousLogTime.HasValue)
            {
                if ((now - sm_previousLogTime.Value).TotalSeconds > 30)
                {
                    lines.Add("");
                }
            }
            lines.Add($"{now}: {commandString}");
            sm_previousLogTime = now;
            // File.AppendAllLines creates the file if it does not exist.
            System.IO.File.AppendAllLines(logFilePath, lines.ToArray());
        }

        private static DateTime? sm_previousLogTime = null;

        /// <summary>
        /// Keys match case-insensitively, so logfile and LOGFILE name the same argument.
        /// </summary>
        private static readonly Dictionary<string, CommandArg> mArgs = new(StringComparer.OrdinalIgnoreCase) {
            { "LOGFILE", CommandArg.Optional("Path to LOG file") },
            { "TOOLLESS", CommandArg.Optional("Whether we run in tool-less mode", "FALSE") },
        };
    }
}
