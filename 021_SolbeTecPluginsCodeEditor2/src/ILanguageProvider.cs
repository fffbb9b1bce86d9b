using System;
using System.IO;
using System.Threading.Tasks;

namespace SolbeTec.Plugins.CodeEditor2;

/// <summary>
/// Speaks to a language server over a stream pair, where ClientOut feeds the server and ServerIn
/// reads its replies.
/// </summary>
public interface ILanguageProvider
{
    /// <summary>
    /// <para>A stream that, when written to, is sent to the server's standard input.</para>
    /// </summary>
    Stream ClientOut { get; }

    /// <summary>
    /// <para>A stream that, when read, reads from the server's standard output.</para>
    /// </summary>
    Stream ServerIn { get; }

    /// <summary>
    /// <para>Configuration provided to the server process/plugin when started.</para>
    /// </summary>
    LspConfig Config { get; }

    /// <summary>
    /// Root directory of the workspace, served to the language server.
    /// </summary>
    string RootDir { get; }

    bool IsRunning { get; }

    event EventHandler Exited;

    /// <summary>
    /// <para>Initializes the Language Server.</para>
    /// </summary>
    void Initialize();

    /// <summary>
    /// <para>Shuts down the Language Server.</para>
    /// </summary>
    void Shutdown();

    /// <summary>
    /// <para>Wait for the Language Server to exit.</para>
    /// </summary>
    Task WaitForExitAsync();
}
