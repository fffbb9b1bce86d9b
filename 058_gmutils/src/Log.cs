namespace gmutils;

/// <summary>
/// Output of gmutils and gmpm: lines go to the console unless a host (e.g. the IDE through
/// Program.InitWithNPM) hands its own writers to SetOutputs.
/// </summary>
public static class Log
{
    static Action<string>? outWrite;
    static Action<string>? errWrite;

    /// <summary>
    /// Null for either writer means the console (standard output or standard error).
    /// </summary>
    public static void SetOutputs(Action<string>? _outWrite, Action<string>? _errWrite)
    {
        outWrite = _outWrite;
        errWrite = _errWrite;
    }

    public static void WriteLine(string fmt, params object[] args)
    {
        string text = Format(fmt, args);
        if (outWrite != null) outWrite(text);
        else Console.WriteLine(text);
    }

    public static void WriteError(string fmt, params object[] args)
    {
        string text = Format(fmt, args);
        if (errWrite != null) errWrite(text);
        else Console.Error.WriteLine(text);
    }

    // Text without arguments (e.g. a line of npm output) is written as is, braces and all.
    static string Format(string fmt, object[] args) => args == null || args.Length == 0 ? fmt : string.Format(fmt, args);
}
