/*
 * Runs an executable as a child process and can feed it a whole stdin text. It waits for the
 * process to end and returns the exit code, plus its stdout and stderr lines when capture is asked
 * for. The caller gives the name without an extension, and ".exe" is appended only on Windows.
 * Output is gathered through events started before input is written, so the child can keep writing
 * while it is fed.
 */
using System.Diagnostics;

namespace MelbeNo;

public static class OsProcessExecutor
{
    public class Result
    {
        public readonly string ExecutablePath;
        public readonly string Arguments;
        public readonly int ProcessExitCode;
        /// <summary>
        /// Stdout and Stderr are null when capture was not asked for.
        /// </summary>
        public readonly string[] Stdout;
        public readonly string[] Stderr;

        public Result(string executablePath, string arguments, int processExitCode, string[]? stdout, string[]? stderr)
        {
            ExecutablePath = executablePath;
            Arguments = arguments;
            ProcessExitCode = processExitCode;
            Stdout = stdout;
            Stderr = stderr;
        }

        public string CommandLine => $"{ExecutablePath} {Arguments}";

        public string StatusMessage => $"Program exited with code {ProcessExitCode}";
    }

    public static Result Run(string executablePath, string arguments, string workingDirectory, string? entireStdInContent, bool captureStdOutAndStdErr)
    {
        if (executablePath.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
        {
            throw new Exception(
                "Process file name should not already end with '.exe' as this may not work on the Mac or Linux");
        }

        // Only on Windows is the extension added, so one extension-free path can serve every
        // platform.
        if (PlatformID.Win32NT == Environment.OSVersion.Platform)
        {
            executablePath += ".exe";
        }

        // Null or empty content means stdin is not redirected, and the child then uses the
        // parent's input.
        bool stdinIsPiped = !string.IsNullOrEmpty(entireStdInContent);

        // For example, "a\nb\n" is accepted and "a\nb" is refused.
        if (stdinIsPiped && !entireStdInContent.EndsWith("\n"))
        {
            throw new Exception(
                "The submitted stdin content must comprise one or more lines, each ending with \\n");
        }

        var startInfo = new ProcessStartInfo
        {
            FileName = executablePath,
            Arguments = arguments,
            RedirectStandardInput = stdinIsPiped,
            RedirectStandardOutput = captureStdOutAndStdErr,
            RedirectStandardError = captureStdOutAndStdErr,
            UseShellExecute = false,
            CreateNoWindow = true,
            WorkingDirectory = workingDirectory
        };

        List<string>? stdoutCapture = captureStdOutAndStdErr ? new List<string>() : null;
        List<string>? stderrCapture = captureStdOutAndStdErr ? new List<string>() : null;
        int exitCode = 0;

        using (var process = new Process { StartInfo = startInfo })
        {
            bool started = process.Start();
            if (!started)
            {
                throw new Exception("Should not be attaching to an existing process?");
            }

            // Reading begins before stdin is written, so output the child produces while it is fed
            // is drained rather than filling the pipe.
            if (captureStdOutAndStdErr)
            {
                // Asynchron capture of stdout and stderr lines
                process.OutputDataReceived += (_, e) =>
                {
                    // A null Data marks the end of the stream and is skipped.
                    if (e.Data != null) stdoutCapture!.Add(e.Data);
                };
                process.ErrorDataReceived += (_, e) =>
                {
                    if (e.Data != null) stderrCapture!.Add(e.Data);
                };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            if (stdinIsPiped)
            {
                process.StandardInput.AutoFlush = true;
                process.StandardInput.Write(entireStdInContent);
                // Closing stdin signals end of input; a child that reads to the end would
                // otherwise keep waiting.
                process.StandardInput.Close();
            }

            // With no timeout, WaitForExit also waits for the asynchronous output events to
            // finish, so the capture lists are complete afterwards.
            process.WaitForExit();
            exitCode = process.ExitCode;
        }

        // The returned path has ".exe" appended when on Windows.
        return new Result(executablePath, arguments, exitCode, stdoutCapture?.ToArray(), stderrCapture?.ToArray());
    }
}
