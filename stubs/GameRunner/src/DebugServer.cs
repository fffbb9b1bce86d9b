// Stand-in for the running game's debug-protocol server, which the debugger (053's DebuggerComms) connects to on
// 127.0.0.1: the runner hands a game run for debugging to the debugging VM, stubs/DebugGame (beside the runner):
//   DebugGame PORT PROJECT.yyp SCRIPT NORRAVIO
// with the debugger port the build plugin wrote (debuggerPort, the debugger's preference), the game's project, the
// first script of its code (the game's script run once a frame) and its debug information beside the built game
// (OUTPUTDIR/NAME.norravio, where the debugger looks for it). The VM's lines (the "[Debugger] target=..." and
// "[DbgServer] PORT" lines the debugger waits for, then the game's output) are the runner's output.
namespace GameRunner;

using System.Diagnostics;
using System.Text.Json;

internal static class DebugServer
{
    private static Process ms_game;

    /// <summary>Starts the debugging VM on the game; false when it can't be started (the runner then reports the server failed).</summary>
    public static bool Start(int _port, JsonElement _game, string _gameFile)
    {
        string script = _game.GetProperty("code").EnumerateArray().Select(c => c.GetString())
            .FirstOrDefault(c => c.StartsWith("gml_Script_"))?.Substring("gml_Script_".Length);
        string vm = Path.Combine(AppContext.BaseDirectory, "DebugGame.dll");
        if (script == null || !File.Exists(vm))
        {
            Console.WriteLine(script == null ? "Runner: the game has no script to debug" : "Runner: no debugging VM: " + vm);
            return false;
        }

        string norravio = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_gameFile)), _game.GetProperty("name").GetString() + ".norravio");
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { UseShellExecute = false, RedirectStandardOutput = true };
        // The VM ends with the runner, however the runner is stopped.
        start.Environment["DEBUGGAME_RUNNER_PID"] = Environment.ProcessId.ToString();
        foreach (string arg in new[] { vm, _port.ToString(), _game.GetProperty("project").GetString(), script, norravio })
            start.ArgumentList.Add(arg);
        ms_game = Process.Start(start);
        ms_game.OutputDataReceived += (_, _line) =>
        {
            if (_line.Data != null)
                Console.WriteLine(_line.Data);
        };
        ms_game.BeginOutputReadLine();
        return true;
    }

    /// <summary>Ends the debugging VM with the runner.</summary>
    public static void Stop()
    {
        try
        {
            ms_game?.Kill();
        }
        catch (InvalidOperationException)
        {
        }
    }
}
