using System;
using System.Collections.Generic;
using System.Linq;

namespace GMTool.Library
{
    /// <summary>
    /// Provides a class to redirect Console Writeline according to Command configuration,
    /// and record lines for Scripting.
    /// </summary>
    public static class ConsoleWriter
    {
        /// <summary>
        /// Set Log to a list of strings to turn on output to a list rather than write to console.
        /// </summary>
        public static List<string> Log = null;

        /// <summary>
        /// Set ToConsole to false (and initialise Log) to write to a list rather than the console.
        /// </summary>
        public static bool ToConsole = true;
        
        /// <summary>
        /// Outputs text to the console only, if enabled.
        /// </summary>
        /// <param name="text"></param>
        public static void ConsoleOnly(string text)
        {
            // ToConsole false suppresses console output regardless of whether Log is set.
            if (ToConsole) Console.WriteLine(text);
        }

        /// <summary>
        /// Outputs text to the Log, if enabled.
        /// </summary>
        public static void LogOnly(string text)
        {
            // Splitting keeps one log entry per line of text
            Log?.AddRange(text.Split(Environment.NewLine));
        }

        /// <summary>
        /// Outputs a single line of text to the system..
        /// </summary>
        /// <param name="text"></param>
        public static void WriteLine(string text = null)
        {
            // A null is turned into a newline. Split on Environment.NewLine, that gives two empty
            // log entries.
            ConsoleOnly(text ?? Environment.NewLine);
            LogOnly(text ?? Environment.NewLine);
        }

        /// <summary>
        /// Writes text to the next item in the console and/or log
        /// </summary>
        /// <param name="text">Text to write</param>
        public static void Write(string text = null)
        {
            // Write appends to the last log entry rather than creating one; when Log is empty, the
            // text reaches the console only.
            if (ToConsole) Console.Write(text);
            if (Log != null)
            {
                string log = Log.LastOrDefault();
                if (log != null) Log[Log.Count - 1] = log + text;
            }
        }

        /// <summary>
        /// Writes a line of text and a second line which is underlined
        /// </summary>
        /// <param name="headingText">Text to write</param>
        public static void WriteUnderlined(string headingText)
        {
            WriteUnderlined(headingText, '-');
        }

        /// <summary>
        /// Writes a line of text and a second line which is underlined with a given character
        /// </summary>
        /// <param name="headingText">Text to write</param>
        /// <param name="underlineChar">Char to write as underline character</param>
        public static void WriteUnderlined(string headingText, char underlineChar)
        {
            WriteLine(headingText);
            // The underline matches the heading length in chars. A null heading throws here.
            WriteLine(new string(underlineChar, headingText.Length));
        }
    }
}
