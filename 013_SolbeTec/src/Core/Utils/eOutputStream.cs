using System;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The IDE console's streams (what an output window shows is a set of them). A write goes to one or more
    /// streams; each output panel and parser keeps the writes whose stream shares a bit with the ones it takes.
    /// </summary>
    [Flags]
    public enum eOutputStream
    {
        None = 0,
        Default = 1 << 0,
        Error = 1 << 1,
        Warning = 1 << 2,
        Information = 1 << 3,
        SearchAndReplace = 1 << 4,
        ProjectHealth = 1 << 5,
        ProjectTool = 1 << 6,
        YYC_SOURCE_CONTROL = 1 << 7,
        Build = 1 << 8,
        Debug = 1 << 9,
        SysInfo = 1 << 10,
        Debugger = 1 << 11,
        /// <summary>A tool's ordinary output: shown in the output window and read by the error parsers and the debugger.</summary>
        Normal = Default | Error | Debugger,
        All = ~0,
    }

    /// <summary>How a console write is shown: as given, or as a line of its own.</summary>
    public enum eOutputType
    {
        Text,
        LinedOutput,
    }

    /// <summary>What the console hands each listener of StudioConsole.OnWrite.</summary>
    public delegate void ConsoleOutput(eOutputType _type, eOutputStream _stream, Guid _key, object _data);
}
