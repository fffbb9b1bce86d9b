/*
 * Prints the format names ProjectTool can read and write. It also holds the format lists and the
 * default format used by GlobalArgs, and the ConvRoot path that CLICommand deletes.
 */
using GMTool.Commands;
using System;
using System.Collections.Generic;

namespace ProjectTool.Commands
{
    public class FormatsCommand : ICommand
    {

        public static string Default = "VERSIONED";
        public static string ReadFormats = "GMX, MVC, LTS22, JUN23, AUG23, NOV23, VERSIONED";
        public static string WriteFormats = "LTS22, JUN23, AUG23, NOV23, VERSIONED";

        /// <summary>
        /// Read from the CONVROOT global argument on each access, so it always reflects the
        /// argument's current value.
        /// </summary>
        public static string ConvRoot => GMTool.GMTool.GlobalArguments[GlobalArgs.CONVROOT].Value;

        public string Description => "Display comma separated list of formats supported by ProjectTool";

        public bool Parse(string[] _params)
        {
            return false;
        }

        public Dictionary<string, ICommand>? Commands => null;
        public Dictionary<string, CommandArg>? Args => null;

        /// <summary>
        /// Nothing is awaited, so this completes synchronously, and it always returns true after
        /// printing both lists.
        /// </summary>
        public async Task<bool> Execute()
        {
            Console.WriteLine("ProjectTool Formats:");
            Console.WriteLine("Read: {0}", ReadFormats);
            Console.WriteLine("Write: {0}", WriteFormats);
            return true;
        }
    }
}
