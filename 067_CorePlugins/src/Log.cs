/*
 * Sends plugin log messages to whatever ILog implementation is assigned, and otherwise writes them
 * to the console prefixed with their log level.
 */
using System;

namespace CorePlugins
{
    public static class Log
    {
        /// <summary>
        /// Stays null until a host assigns one; while it is null, both writers fall back to the
        /// console.
        /// </summary>
        public static ILog? LogImplementation { get; set; }

        internal static void Write(ILog.eLog level, string text, params object[] list)
        {
            if (LogImplementation != null)
            {
                LogImplementation.Write(level, text, list);
            }
            else
            {
                Console.Write($"{level}: {text}", list);
            }
        }

        internal static void WriteLine(ILog.eLog level, string text, params object[] list)
        {
            if (LogImplementation != null)
            {
                LogImplementation.WriteLine(level, text, list);
            }
            else
            {
                Console.WriteLine($"{level}: {text}", list);
            }
        }
    }
}
