using System;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The console's streams (no file declares the enum; written from its callers). A write goes to one or more
    /// streams; each output panel and parser keeps the writes whose stream shares a bit with the ones it takes.
    /// </summary>
    [Flags]
    public enum eOutputStream
    {
        None = 0,
        Information = 1 << 0,
        Error = 1 << 1,
        Warning = 1 << 2,
        Debug = 1 << 3,
        SysInfo = 1 << 4,
        Debugger = 1 << 5,
        SearchAndReplace = 1 << 6,
        /// <summary>A tool's ordinary output: shown as information and read by the error parsers.</summary>
        Normal = Information | Error,
    }

    /// <summary>How a console write is shown: as it is, or as a line of its own.</summary>
    public enum eOutputType
    {
        Raw,
        LinedOutput,
    }

    /// <summary>What the console hands each listener of StudioConsole.OnWrite.</summary>
    public delegate void ConsoleOutput(eOutputType _type, eOutputStream _stream, Guid _key, object _data);
}
