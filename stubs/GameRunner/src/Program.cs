// Stand-in for the maker's game runner, which the build tool stand-in (stubs/Igor) hands a built game to:
//   Runner -game GAMEFILE [-debug PORT]
// It prints what it was asked to run (the game file Igor wrote: name, target, rooms, code) and stays up until it is
// stopped: killed (the build plugin's stop_program ends the processes named Runner, Igor's Stop kills the one a run
// started) or sent SIGTERM/SIGINT. With -debug the game runs in the debugging VM (DebugServer), whose output (the
// lines the debugger, 053, waits for) is the runner's.
namespace GameRunner;

using System.Runtime.InteropServices;
using System.Text.Json;

public static class Program
{
    public static int Main(string[] args)
    {
        string gameFile = null;
        string debugPort = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "-game")
                gameFile = args[++i];
            else if (args[i] == "-debug")
                debugPort = args[++i];
        }
        if (gameFile == null || !File.Exists(gameFile))
        {
            Console.WriteLine("Runner: no game to run: " + gameFile);
            return 1;
        }

        JsonElement game = JsonDocument.Parse(File.ReadAllText(gameFile)).RootElement;
        Console.WriteLine($"Runner: running {game.GetProperty("name").GetString()} ({gameFile})");
        Console.WriteLine($"Runner: {game.GetProperty("platform").GetString()}, runtime {game.GetProperty("runtime").GetString()}, config {game.GetProperty("config").GetString()}");
        Console.WriteLine("Runner: rooms: " + string.Join(", ", game.GetProperty("rooms").EnumerateArray().Select(r => r.GetString())));
        foreach (JsonElement code in game.GetProperty("code").EnumerateArray())
            Console.WriteLine("Runner: code " + code.GetString());

        if (debugPort != null)
        {
            if (!DebugServer.Start(int.Parse(debugPort), game, gameFile))
            {
                Console.WriteLine("[Debugger] target=127.0.0.1");
                Console.WriteLine("[DbgServer] Failed");
            }
        }

        using var stopped = new ManualResetEventSlim();
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
        stopped.Wait();
        DebugServer.Stop();
        Console.WriteLine("Runner: stopped");
        return 0;

        void Stop(PosixSignalContext _context)
        {
            _context.Cancel = true;
            stopped.Set();
        }
    }
}
