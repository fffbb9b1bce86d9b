/*
 * Groups the link subcommands GET, APPLY, CHANGE, FREQUENCY, LIST, LIBS and NULL in a
 * case-insensitive table of shared instances. Run without a subcommand, it prints the LINKS help
 * and returns false.
 */
using GMTool.Commands;
using System;
using System.Collections.Generic;

namespace ProjectTool.Commands.Links
{
	class LinksCommands : ICommand
	{
		public string Description => "Links commands";

		public bool Parse(string[] _params)
		{
			return false;
		}

		private static readonly Dictionary<string, ICommand> mCommands = new(StringComparer.OrdinalIgnoreCase)
		{
			{ "GET", new LinksGetCommand() },
			{ "APPLY", new LinksApplyCommand() },
			{ "CHANGE", new LinksChangeCommand() },
			{ "FREQUENCY", new LinksFrequencyCommand() },
			{ "LIST", new LinksListCommand() },
			{ "LIBS", new LinksLibsCommand() },
			{ "NULL", new LinksNullCommand() },
		};
		public Dictionary<string, ICommand> Commands => mCommands;
		public Dictionary<string, CommandArg> Args => null;

		public bool Execute()
		{
			HelpCommand.WriteCommandHelp("LINKS", this);
			return false;
		}
	}
}
