/*
 * Runs a language server as a child process described by an LspConfig. The server's stdout becomes
 * ClientOut and its stdin becomes ServerIn for the client. Initialize shuts down any running
 * instance and resolves the config macros in the path and arguments. It then starts the process,
 * wires up stderr, queues OnServerInitialized for the next UI pass and hooks application exit.
 * Shutdown tries a graceful stop for up to one second, then kills the process, and always clears
 * the streams and the exit hook. In Debug log level both streams are wrapped so all traffic is
 * echoed to the console.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Core.CoreOS;
using Core.CoreOS.System;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;

namespace SolbeTec.Plugins.CodeEditor2;

public sealed class ProcessLanguageServer : ILanguageProvider
{
    public Stream ClientOut { get; private set; } = null;
    public Stream ServerIn { get; private set; } = null;

    public LspConfig Config { get; }
    public string RootDir { get; }

    private Process process;

    public bool IsRunning => process != null && !process.HasExited;

    /// <summary>
    /// Handlers attach to whichever process is current, so adding one before Initialize throws on
    /// the null process, and handlers do not follow to a process created by a later Initialize.
    /// </summary>
    public event EventHandler Exited
    {
        add => this.process.Exited += value;
        remove => this.process.Exited -= value;
    }

    public ProcessLanguageServer(LspConfig config, string rootDir)
    {
        this.Config = config;
        this.RootDir = rootDir;
    }

    public void Initialize()
    {
        if (process != null && !this.process.HasExited)
        {
            Shutdown();
        }

        string path = ResolveLanguageServerConfigMacros(this.Config.Path);
        string args = ResolveLanguageServerConfigMacros(this.Config.Args);

        // Actually attempt to start the process:
        var startInfo = new ProcessStartInfo(path, args)
        {
            // Hide the window of the process, it does not need user action!
            CreateNoWindow = true,
            UseShellExecute = false,

            // IPC via redirecting stdin/stdout/stderr:
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = this.Config.LogLevel <= Microsoft.Extensions.Logging.LogLevel.Error,
        };

        this.process = Process.Start(startInfo);

        // Also catches a server that exits as soon as it starts.
        if (process == null || this.process.HasExited)
        {
            throw new InvalidOperationException("Failed to initialize LSP Server: " + this.Config.Scopes);
        }

        if (this.Config.LogLevel == Microsoft.Extensions.Logging.LogLevel.Debug)
        {
            this.ClientOut = new ConsoleForwardStream(this.process.StandardOutput.BaseStream, "CLIENT :: RECEIVE");
            this.ServerIn = new ConsoleForwardStream(this.process.StandardInput.BaseStream, "CLIENT :: SEND");
        }
        else
        {
            this.ClientOut = this.process.StandardOutput.BaseStream;
            this.ServerIn = this.process.StandardInput.BaseStream;
        }

        if (this.Config.LogLevel <= Microsoft.Extensions.Logging.LogLevel.Error)
        {
            StringBuilder sbBacklog = new StringBuilder();
            // Until an output panel exists, stderr lines collect in a backlog; the first line that
            // arrives afterwards flushes the backlog before itself. If the panel goes away again,
            // ??= starts a new backlog.
            this.process.ErrorDataReceived += (_, e) =>
            {
                string msg = "SERVER :: " + e.Data;
                if (StudioConsole.HasActiveOutputPanel)
                {
                    if (sbBacklog != null)
                    {
                        StudioConsole.WriteLine(sbBacklog.ToString());
                        sbBacklog = null;
                    }
                    StudioConsole.WriteLine(msg);
                }
                else
                {
                    (sbBacklog ??= new StringBuilder()).AppendLine(msg);
                }
            };
            this.process.BeginErrorReadLine();
        }

        // Dispatch the event but just before the next layout update so that we can dock the tab window somewhere reasonable!
        // ItemWindow.CreateWindow throws immediately if we're not on the main thread!
        WindowManager.OnPreProcess.DoOnce(_ =>
        {
            LanguageManager.OnServerInitialized.Throw(process);
        });

        // Without this, the Exited event forwarded above is never raised.
        this.process.EnableRaisingEvents = true;

        // Ensures the child process is stopped when the IDE exits; Shutdown removes this hook
        // again.
        AppDomain.CurrentDomain.ProcessExit += this.AppDomain_ProcessExit;
    }

    /// <summary>
    /// Perform simple string replacment for config macros
    /// </summary>
    /// <param name="s">The path/args from the configuration</param>
    /// <returns>The path/args without custom macros</returns>
    private string ResolveLanguageServerConfigMacros(string s)
    {
        if (string.IsNullOrWhiteSpace(s))
            return s;

        // Replaces "${Path:N}" with Paths[N], itself macro-resolved and made platform-safe. For
        // example, with Paths ["${ConfigDir}/s.js"], "${Path:0} --stdio" becomes "<RootDir>/s.js
        // --stdio". An index outside Paths is left as written.
        s = Regex.Replace(s, @"\$\{Path:(\d+)\}", match =>
        {
            int i = int.Parse(match.Groups[1].Value);
            if (i >= 0 && i < this.Config.Paths.Length)
            {
                return FileSystem.PlatformSafePath(ResolveLanguageServerConfigMacros(this.Config.Paths[i]));
            }
            return match.Value;
        });

        s = s.Replace("${LogLevel:String}", this.Config.LogLevel.ToString());
        s = s.Replace("${LogLevel:Integer}", ((int)this.Config.LogLevel).ToString());
        s = s.Replace("${WaitDebugger}", "");
        // GetCacheNodePath runs for every non-blank string, whether or not it contains
        // ${NodePath}, so on an unsupported OS every call here throws.
        s = s.Replace("${NodePath}", GetCacheNodePath());
        s = s.Replace("${ConfigDir}", this.RootDir);
        return s;
    }

    private static string GetCacheNodePath()
    {
        string userDirectory = MacroExpansion.Expand("${user_directory}");
        string cachedNodeDirectory = FileAPIPath.Combine(userDirectory, "node");
        // Node is expected under the user directory's node folder: node/node.exe on Windows,
        // node/bin/node on Mac and Linux.
        switch (Platform.OSType)
        {
            case OSType.Windows:
                return Path.Combine(cachedNodeDirectory, "node", "node.exe");

            case OSType.Mac:
            case OSType.Linux:
                return Path.Combine(cachedNodeDirectory, "node", "bin", "node");

            default:
                Console.WriteLine("GMPM is not supported for this OS type");
                throw new PlatformNotSupportedException("GMPM is not supported for this OS type");
        }
    }

    /// <summary>
    /// Throws InvalidOperationException when no process is running, including after Shutdown.
    /// </summary>
    public Task WaitForExitAsync() => process?.WaitForExitAsync() ?? throw new InvalidOperationException();

    public void Shutdown()
    {
        try
        {
            if (process != null)
            {
                process.CloseMainWindow();

                // Try a graceful shutdown for a short number of ms
                Stopwatch sw = Stopwatch.StartNew();
                // Polls every 10 ms for up to 1000 ms before falling back to Kill.
                while (!this.process.HasExited && sw.ElapsedMilliseconds < 1000)
                {
                    Thread.Sleep(10);
                }

                // If that failed, hard kill
                if (!this.process.HasExited)
                {
                    this.process.Kill();
                }

                this.process.Close();

            }
        }
        catch
        {
        }
        finally
        {
            // Runs even if stopping failed or no process existed, so calling Shutdown more than
            // once is harmless and always leaves the object not running.
            AppDomain.CurrentDomain.ProcessExit -= this.AppDomain_ProcessExit;

            this.process = null;
            this.ClientOut = null;
            this.ServerIn = null;
        }
    }

    private void AppDomain_ProcessExit(object sender, EventArgs e)
    {
        this.Shutdown();
    }

    /// <summary>
    /// Wraps a stream and echoes each read or write, decoded as UTF-8, to the console. Every line
    /// of the text carries the prefix plus an R or W marker. For example, writing "a\r\nb" with
    /// prefix "CLIENT :: SEND" logs "CLIENT :: SEND W :: a", then "CLIENT :: SEND W :: b" on its
    /// own line.
    /// </summary>
    public sealed class ConsoleForwardStream : Stream
    {
        private readonly Stream stream;
        private readonly string prefix;

        public ConsoleForwardStream(Stream stream, string prefix)
        {
            this.stream = stream;
            this.prefix = prefix;
        }

        public override void Flush()
        {
            this.stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int ret = this.stream.Read(buffer, offset, count);

            // Only the bytes actually read are decoded; at end of stream ret is 0 and just the
            // prefix is logged.
            string s = new string(System.Text.Encoding.UTF8.GetChars(buffer, offset, ret));
            string p = this.prefix + " R :: ";
            StudioConsole.WriteLine(p + s.Replace("\r", "").Replace("\n", "\r\n" + p));

            return ret;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.stream.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Bytes reach the underlying stream before they are logged.
            this.stream.Write(buffer, offset, count);

            string s = new string(System.Text.Encoding.UTF8.GetChars(buffer, offset, count));
            string p = this.prefix + " W :: ";
            StudioConsole.WriteLine(p + s.Replace("\r", "").Replace("\n", "\r\n" + p));
        }



        public override bool CanRead => this.stream.CanRead;
        public override bool CanSeek => this.stream.CanSeek;
        public override bool CanWrite => this.stream.CanWrite;
        public override long Length => this.stream.Length;
        public override long Position
        {
            get
            {
                return this.stream.Position;
            }
            set
            {
                this.stream.Position = value;
            }
        }
    }
}
