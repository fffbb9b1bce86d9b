using System.Diagnostics;
using System.Runtime.InteropServices;

namespace gmutils;

class ShellCommandProcess : Process
{
    /// <summary>
    /// Starting is left to the caller, so redirection can still be changed.
    /// </summary>
    public ShellCommandProcess(string path, string args)
    {
        StartInfo = new ProcessStartInfo
        {
            WorkingDirectory = path,
            FileName = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? "cmd.exe" : "/usr/bin/env",
            Arguments = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? $"/C \"{args}\"" : $"bash -c \"{args}\"",
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true,
            UseShellExecute = false
        };
    }

    public static ShellCommandProcess CreateAndStart(string path, string args, bool verbose)
    {
        var proc = new ShellCommandProcess(path, args);

        if (verbose)
        {
            // Redirection must be set before Start, since it is read when the process launches.
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
        }

        proc.Start(verbose);

        if (verbose)
        {
            // Reading can only begin after Start, and only on streams redirected before Start;
            // calling this earlier throws.
            proc.SetupProcessOutputCallbacks();
        }

        return proc;
    }

    public static ShellCommandProcess CreateAndStartGetOutput(string path, string args, bool verbose)
    {
        var proc = new ShellCommandProcess(path, args);
        // Only standard output is redirected. The caller must read it, and error lines are not
        // captured.
        proc.StartInfo.RedirectStandardOutput = true;
        proc.Start(verbose);
        return proc;
    }

    public void SetupProcessOutputCallbacks()
    {
        OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
        {
            // Data is null once the stream closes, and blank lines are not logged either.
            if (!string.IsNullOrEmpty(e.Data))
            {
                Log.WriteLine(e.Data);
            }
        });

        ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                Log.WriteLine(e.Data);
            }
        });

        BeginOutputReadLine();
        BeginErrorReadLine();
    }

    public bool Start(bool verbose)
    {
        if (verbose)
        {
            Log.WriteLine(StartInfo.FileName + " " + StartInfo.Arguments);
        }

        return base.Start();
    }
}
