using System.Runtime.InteropServices;

namespace gmutils;

/// <summary>
/// Shell commands (through ShellCommandProcess) and file permissions, as gmpm calls them.
/// </summary>
public static class SysUtil
{
    /// <summary>
    /// Runs a command line in the shell from dir and gives its exit code. With verbose, the
    /// command and its output are written to the Log.
    /// </summary>
    public static async Task<int> RunShellCommandAsync(string dir, string cmd, bool verbose)
    {
        using var proc = ShellCommandProcess.CreateAndStart(dir, cmd, verbose);
        await proc.WaitForExitAsync();
        return proc.ExitCode;
    }

    /// <summary>
    /// Runs a command line in the shell from dir and gives its exit code and standard output. Each of args follows
    /// the command line as one whole argument, none of whose text bash reads as commands (see ShellCommandProcess).
    /// </summary>
    public static (int, string) RunShellCommandGetOutput(string dir, string cmd, bool verbose, params string[] args)
    {
        using var proc = ShellCommandProcess.CreateAndStartGetOutput(dir, cmd, verbose, args);
        string output = proc.StandardOutput.ReadToEnd();
        proc.WaitForExit();
        return (proc.ExitCode, output);
    }

    /// <summary>
    /// Adds the asked permissions to a file: execute for the owner (and for group and others with
    /// execAnyGroup), read and write for the owner. Gives 0 on success, 1 on failure. Windows has
    /// no such bits, so nothing is done there.
    /// </summary>
    public static int SetTargetPermissions(string path, bool execPerms, bool execAnyGroup, bool readPerms, bool writePerms)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return 0;
        try
        {
            UnixFileMode mode = File.GetUnixFileMode(path);
            if (execPerms) mode |= UnixFileMode.UserExecute;
            if (execPerms && execAnyGroup) mode |= UnixFileMode.GroupExecute | UnixFileMode.OtherExecute;
            if (readPerms) mode |= UnixFileMode.UserRead;
            if (writePerms) mode |= UnixFileMode.UserWrite;
            File.SetUnixFileMode(path, mode);
            return 0;
        }
        catch (Exception e)
        {
            Log.WriteError("Unable to set permissions of '{0}': {1}", path, e.Message);
            return 1;
        }
    }
}
