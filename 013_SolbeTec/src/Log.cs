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

        /// <summary>
        /// Composite formatting: when _args is passed, a literal brace in _string must be doubled
        /// or Console.WriteLine throws FormatException.
        /// </summary>
        public static void WriteLine(eLog _level, string _string, params object[] _args) {
            System.Console.WriteLine(_string, _args);
        }
    }

    /// <summary>
    /// The IDE's console: each write is printed and handed to the listeners of OnWrite (the output panels, the
    /// compile errors parser) with its stream.
    /// </summary>
    public class StudioConsole {
        /// <summary>Raised for every write, on the writer's thread.</summary>
        public static WeakEvent<ConsoleOutput> OnWrite { get; } = new WeakEvent<ConsoleOutput>();

        /// <summary>The key a panel takes as "clear the output" (sent by Clear).</summary>
        public static readonly Guid CMD_Clear = Guid.NewGuid();

        /// <summary>Set by an output panel when it opens.</summary>
        public static bool HasActiveOutputPanel { get; set; }

        private static readonly Dictionary<eOutputStream, Guid> ms_keys = new Dictionary<eOutputStream, Guid>();

        /// <summary>The key of a stream's writes (one per stream).</summary>
        public static Guid GetKey(eOutputStream _stream) {
            lock (ms_keys) {
                if (!ms_keys.TryGetValue(_stream, out Guid key))
                    ms_keys[_stream] = key = Guid.NewGuid();
                return key;
            }
        }

        public static void WriteLine(string _string) {
            WriteLine(eOutputStream.Information, _string);
        }

        /// <summary>
        /// Same formatting rule as Log.WriteLine with args: literal braces must be doubled.
        /// </summary>
        public static void WriteLine(string _string, params object[] _args) {
            WriteLine(eOutputStream.Information, _string, _args);
        }

        /// <summary>A line on the stream; with _args the text is a composite format (braces doubled).</summary>
        public static void WriteLine(eOutputStream _stream, string _string, params object[] _args) {
            string text = _args != null && _args.Length > 0 ? string.Format(_string, _args) : _string;
            System.Console.WriteLine(text);
            OnWrite.Throw(eOutputType.LinedOutput, _stream, GetKey(_stream), text);
        }

        public static void Write(string _string) {
            Write(eOutputStream.Information, _string);
        }

        public static void Write(eOutputStream _stream, string _string) {
            Write(_stream, GetKey(_stream), _string);
        }

        /// <summary>Text (or a list of lines) as it is, under the key.</summary>
        public static void Write(eOutputStream _stream, Guid _key, object _data) {
            if (_data is IEnumerable<string> lines && _data is not string)
                foreach (string line in lines)
                    System.Console.Write(line);
            else
                System.Console.Write(_data);
            OnWrite.Throw(eOutputType.Raw, _stream, _key, _data);
        }

        /// <summary>Asks the panels showing the stream to clear their output.</summary>
        public static void Clear(eOutputStream _stream) {
            OnWrite.Throw(eOutputType.Raw, _stream, CMD_Clear, null);
        }
    }
}
