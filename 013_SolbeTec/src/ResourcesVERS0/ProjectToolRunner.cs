using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Runs the ProjectTool program (013's command-line project tool, beside the IDE's program) on a command line
    /// such as PROJECT SAVE SOURCE="a.yyp" DESTINATION="b.yyp".
    /// Its output goes to the IDE's console; _onComplete gets whether it succeeded.
    /// </summary>
    public static class ProjectTool
    {
        /// <summary>The ProjectTool program (ProjectTool.dll, run by dotnet).</summary>
        public static string ToolPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "ProjectTool.dll");

        /// <summary>
        /// Runs the tool and waits for it; _ForceInterpreter (an interpreted run) is not needed by the dotnet
        /// program. Returns its exit code.
        /// </summary>
        public static int Run(string _commandLine, Action<bool> _onComplete, bool ForceInterpreter = false)
        {
            var info = new ProcessStartInfo("dotnet")
            {
                Arguments = "\"" + ToolPath + "\" " + _commandLine,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            int exitCode;
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                exitCode = process.ExitCode;
                foreach (var line in (output + error.Result).Split('\n'))
                {
                    if (!string.IsNullOrWhiteSpace(line))
                        StudioConsole.WriteLine(eOutputStream.ProjectTool, "ProjectTool: " + line.TrimEnd('\r'));
                }
            }
            StudioConsole.WriteLine("ProjectTool " + _commandLine + (exitCode == 0 ? " succeeded" : " failed (" + exitCode + ")"));
            _onComplete?.Invoke(exitCode == 0);
            return exitCode;
        }
    }
}
