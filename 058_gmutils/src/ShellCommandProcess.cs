using System.Diagnostics;
using System.Runtime.InteropServices;

namespace gmutils;

class ShellCommandProcess : Process
{
    /// <summary>
    /// Starting is left to the caller, so redirection can still be changed. Each of shellArgs follows the command
    /// line as one whole argument: bash is given them as its own arguments ("$@"), so it reads none of their text as
    /// commands; cmd.exe takes no such arguments, so there they are joined onto the command line.
    /// </summary>
    public ShellCommandProcess(string path, string args, params string[] shellArgs)
    {
        StartInfo = new ProcessStartInfo
        {
            WorkingDirectory = path,
            FileName = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? "cmd.exe" : "/usr/bin/env",
            Arguments = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? $"/C \"{string.Join(" ", [args, .. shellArgs])}\"" : shellArgs.Length == 0 ? $"bash -c \"{args}\"" : "",
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true,
            UseShellExecute = false
        };
        if (shellArgs.Length > 0 && !RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            foreach (string arg in new[] { "bash", "-c", args + " \"$@\"", "bash" }.Concat(shellArgs))
                StartInfo.ArgumentList.Add(arg);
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

    public static ShellCommandProcess CreateAndStartGetOutput(string path, string args, bool verbose, params string[] shellArgs)
    {
        var proc = new ShellCommandProcess(path, args, shellArgs);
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
