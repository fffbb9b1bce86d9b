// Stands in for a game the runner starts for debugging: it "compiles" the project's scripts,
// writes their debug information (.norravio) for the IDE's debugger, prints the lines the
// debugger watches for in the game's output, serves the debugger on 127.0.0.1:PORT and runs the
// chosen script once a frame until it is stopped.
//
//     DebugGame PORT PROJECT.yyp SCRIPT [NORRAVIO_FILE]
//
// SCRIPT names a script resource (its file's statements run) or a function declared in one.
// NORRAVIO_FILE defaults to PROJECT.norravio in the system's temporary folder. Started by the game runner
// (stubs/GameRunner), it ends when the runner (DEBUGGAME_RUNNER_PID) is gone.
using System.Net.Sockets;

namespace DebugGame;

static class Program
{
    static int Main(string[] _args)
    {
        if (_args.Length < 3 || !int.TryParse(_args[0], out int port))
        {
            Console.Error.WriteLine("usage: DebugGame PORT PROJECT.yyp SCRIPT [NORRAVIO_FILE]");
            return 2;
        }

        GameCode code;
        Game game;
        try
        {
            code = GameCode.Load(_args[1]);
            game = new Game(code, _args[2]);
        }
        catch (Exception e) when (e is IOException || e is FormatException || e is Newtonsoft.Json.JsonException || e is GmlError)
        {
            Console.Error.WriteLine("DebugGame: {0}", e.Message);
            return 1;
        }

        string norravio = _args.Length > 3 ? _args[3] : Path.Combine(Path.GetTempPath(), code.ProjectName + ".norravio");
        code.WriteNorraVio(norravio);
        Console.WriteLine("[Debugger] target=127.0.0.1,norravio=\"{0}\"", norravio);

        DebugServer server;
        try
        {
            server = new DebugServer(game, port);
        }
        catch (SocketException e)
        {
            Console.WriteLine("[DbgServer] Failed");
            Console.Error.WriteLine("DebugGame: port {0}: {1}", port, e.Message);
            return 1;
        }
        Console.WriteLine("[DbgServer] {0}", port);

        new Thread(server.Serve) { IsBackground = true, Name = "debug server" }.Start();
        if (int.TryParse(Environment.GetEnvironmentVariable("DEBUGGAME_RUNNER_PID"), out int runner))
            new Thread(() => WatchRunner(runner)) { IsBackground = true, Name = "runner watch" }.Start();
        game.Run();
        return 0;
    }

    /// <summary>Ends the game once the runner that started it has ended.</summary>
    static void WatchRunner(int _pid)
    {
        while (true)
        {
            try
            {
                using var runner = System.Diagnostics.Process.GetProcessById(_pid);
                if (runner.HasExited)
                    break;
            }
            catch (ArgumentException)
            {
                break;
            }
            Thread.Sleep(500);
        }
        Environment.Exit(0);
    }
}
