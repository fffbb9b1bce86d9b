namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// A class for helling with console logging updates
    /// </summary>
    public class Log {
        private static readonly object ms_fileLock = new object();

        /// <summary>The file the lines are also written to (may hold macros); null: the console only.</summary>
        public static string LogFile { get; set; }

        /// <summary>
        /// The string is printed literally, so braces in it need no escaping. _level plays no part
        /// in the output.
        /// </summary>
        public static void WriteLine(eLog _level, string _string) {
            System.Console.WriteLine(_string);
            WriteToFile(_string);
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
            WriteToFile(string.Format(_string, _args));
        }

        /// <summary>
        /// Starts the log file: a log left by an earlier run is kept beside it compressed, as NAME-yyyyMMdd-HHmmss.gz.
        /// </summary>
        public static void StartLogFile(string _logFile) {
            string path = MacroExpansion.Expand(_logFile);
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            if (System.IO.File.Exists(path)) {
                var stamp = System.IO.File.GetLastWriteTime(path).ToString("yyyyMMdd-HHmmss");
                var gz = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileNameWithoutExtension(path) + "-" + stamp + ".gz");
                using (var source = System.IO.File.OpenRead(path))
                using (var target = new System.IO.Compression.GZipStream(System.IO.File.Create(gz), System.IO.Compression.CompressionLevel.Optimal))
                    source.CopyTo(target);
                System.IO.File.Delete(path);
            }
            LogFile = _logFile;
        }

        private static void WriteToFile(string _line) {
            if (string.IsNullOrEmpty(LogFile))
                return;
            lock (ms_fileLock)
                System.IO.File.AppendAllText(MacroExpansion.Expand(LogFile), $"{System.DateTime.Now:HH:mm:ss} {_line}{System.Environment.NewLine}");
        }
    }

    /// <summary>
    /// The IDE's console: what is written goes to the program's standard output and to every listener of OnWrite (the
    /// output windows, the compile errors parser), with its stream and the key of the writer (an output window clears
    /// on CMD_Clear).
    /// </summary>
    public class StudioConsole {
        /// <summary>The key of a clear: an output window clears its text when it gets it.</summary>
        public static readonly System.Guid CMD_Clear = new System.Guid("6c1f1f2e-0c3a-4c2e-9b1e-c1ea0000c1ea");

        private static readonly System.Collections.Generic.Dictionary<eOutputStream, System.Guid> ms_keys = new System.Collections.Generic.Dictionary<eOutputStream, System.Guid>();

        /// <summary>Raised for every write, on the writer's thread.</summary>
        public static WeakEvent<ConsoleOutput> OnWrite { get; } = new WeakEvent<ConsoleOutput>();

        /// <summary>Set while an output window shows the console.</summary>
        public static bool HasActiveOutputPanel { get; set; }

        public static void WriteLine(string _string) {
            WriteLine(eOutputStream.Default, _string);
        }

        /// <summary>
        /// Same formatting rule as Log.WriteLine with args: literal braces must be doubled.
        /// </summary>
        public static void WriteLine(string _string, params object[] _args) {
            WriteLine(eOutputStream.Default, _string, _args);
        }

        /// <summary>A line on the stream; with _args the text is a composite format (braces doubled).</summary>
        public static void WriteLine(eOutputStream _stream, string _text, params object[] _args) {
            string text = _args != null && _args.Length > 0 ? string.Format(_text, _args) : _text;
            System.Console.WriteLine(text);
            OnWrite.Throw(eOutputType.LinedOutput, _stream, GetKey(_stream), text);
        }

        /// <summary>Writes the text as it is, without a line break.</summary>
        public static void Write(string _string) => Write(eOutputStream.Default, _string);

        /// <summary>Writes to a stream (shown as given, without a new line added).</summary>
        public static void Write(eOutputStream _stream, string _text) => Write(_stream, GetKey(_stream), _text);

        /// <summary>Writes what is given (text, or results an output window lists) to a stream under the writer's key.</summary>
        public static void Write(eOutputStream _stream, System.Guid _key, object _text) {
            if (_text is string text)
                System.Console.Write(text);
            OnWrite.Throw(eOutputType.Text, _stream, _key, _text);
        }

        /// <summary>The key a stream's writes carry.</summary>
        public static System.Guid GetKey(eOutputStream _stream) {
            lock (ms_keys) {
                if (!ms_keys.TryGetValue(_stream, out var key))
                    ms_keys[_stream] = key = System.Guid.NewGuid();
                return key;
            }
        }

        /// <summary>Clears what the output windows of the stream show.</summary>
        public static void Clear(eOutputStream _stream) {
            OnWrite.Throw(eOutputType.Text, _stream, CMD_Clear, null);
        }
    }
}
