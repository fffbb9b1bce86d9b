/*
 * Groups the import subcommands under one case-insensitive lookup table; running the group itself
 * only prints its help.
 */
using System;
using System.Collections.Generic;
using GMTool;
using CoreResources;
using GMTool.GameMaker;
using GMTool.Commands;

namespace ProjectTool.Commands.Import
{
    class ImportCommands : ICommand
    {
        /// <summary>
        /// Keys ignore case, so "yy" and "YY" both select the YY importer.
        /// </summary>
        private static readonly Dictionary<string, ICommand> mCommands = new Dictionary<string, ICommand>(StringComparer.OrdinalIgnoreCase)
        {
            { "YY", new ImportYYResource() },
        };

        public string Description
        {
            get
            {
                return "Import commands";
            }
        }

        public bool Parse(string[] _params)
        {
            // Always returns false, whatever the parameters.
            return false;
        }

        public Dictionary<string, ICommand> Commands
        {
            get
            {
                return mCommands;
            }
        }

        public Dictionary<string, CommandArg> Args
        {
            get
            {
                return null;
            }
        }

        public bool Execute()
        {
            // Prints the help for the IMPORT group, using this command's subcommand table.
            HelpCommand.WriteCommandHelp("IMPORT", this);

            // Returns false after printing the help.
            return false;
        }
    }
}
