namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// A class for helling with console logging updates
    /// </summary>
    public class Log {
        /// <summary>
        /// The string is printed literally, so braces in it need no escaping. _level plays no part
        /// in the output.
        /// </summary>
        public static void WriteLine(eLog _level, string _string) {
            System.Console.WriteLine(_string);
        }

        /// <summary>Writes the string without ending the line.</summary>
        public static void Write(eLog _level, string _string) {
            System.Console.Write(_string);
        }

        /// <summary>
        /// Composite formatting: when _args is passed, a literal brace in _string must be doubled
        /// or Console.WriteLine throws FormatException.
        /// </summary>
        public static void WriteLine(eLog _level, string _string, params object[] _args) {
            System.Console.WriteLine(_string, _args);
        }
    }

    public class StudioConsole {
        public static void WriteLine(string _string) {
            System.Console.WriteLine(_string);
        }

        /// <summary>
        /// Same formatting rule as Log.WriteLine with args: literal braces must be doubled.
        /// </summary>
        public static void WriteLine(string _string, params object[] _args) {
            System.Console.WriteLine(_string, _args);
        }
    }
}
