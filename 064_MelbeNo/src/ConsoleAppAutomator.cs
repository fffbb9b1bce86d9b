using System.Diagnostics;
using Xunit;

namespace MelbeNo;

public static class ConsoleAppAutomator
{

    /// <summary>
    /// Automates a console application by running it as an OS process, passing the specified arguments, and capturing the standard output.
    /// </summary>
    /// <param name="executablePath">The path to the executable file.</param>
    /// <param name="arguments">The command-line arguments to pass to the console application.</param>
    /// <param name="workingDirectory">The working directory of the console application.</param>
    /// <param name="entireStdInContent">The standard input to pass to the console application.</param>
    /// <param name="expectedExitCode">The exit code the console application is expected to return.</param>
    /// <returns>The standard output produced by the console application.</returns>
    public static string[] AutomateAndAssertExitCode(string executablePath, string arguments, string workingDirectory, string entireStdInContent, int expectedExitCode)
    {
        void write(string line)
        { 
            Trace.WriteLine(line);
        }

        // Trace banners are written only under a debugger, so normal test runs stay quiet.
        if (Debugger.IsAttached)
        {
            write("");
            write("");
            write("");
            write("---- TEST CASE DEBUG ------------------------------------");
            write(executablePath + " " + arguments);
            write("---------------------------------------------------------");
        }

        // Stderr is captured but only stdout is returned or reported.
        var result = OsProcessExecutor.Run(executablePath, arguments, workingDirectory, entireStdInContent, captureStdOutAndStdErr: true);
        var stdout = result.Stdout;

        if (Debugger.IsAttached)
        {
            write("");
            write("---- vvvv ---- Standard out from test case ---- vvvv ----");
            foreach (var line in stdout) 
            {
                write(line);
            }
            write($"---- ^^^^ ---- Standard out from test case.  Process exit code was {result.ProcessExitCode} ---- ^^^^ ----");
            write("");
            write("");
            write("");
        }

        // A mismatch fails with the captured stdout in the message; a matching code returns stdout
        // unchecked.
        if (result.ProcessExitCode != expectedExitCode) {
            Assert.Fail(StdOutReport(stdout, $"Process exit code {result.ProcessExitCode} seen where {expectedExitCode} expected."));
        }

        return stdout;
        
    }


    /// <summary>
    /// Always fails the test via Assert.Fail, so the return is never reached; the title is followed
    /// by a blank line, then stdout between marker lines.
    /// </summary>
    public static string StdOutReport(IEnumerable<string> stdoutLines, string title)
    {
        var output = new List<string>();
        output.Add(title + "\n");
        output.Add("---- vvvv ---- Standard out from test case ---- vvvv ----");
        output.AddRange(stdoutLines);
        output.Add("---- ^^^^ ---- Standard out from test case. ---- ^^^^ ----");

        string stdoutReport = string.Join("\n", output);
        Assert.Fail(stdoutReport);
        return stdoutReport;
    }

}
