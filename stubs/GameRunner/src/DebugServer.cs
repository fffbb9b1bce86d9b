// Stand-in for the running game's debug-protocol server, which the debugger (053's DebuggerComms) connects to on
// 127.0.0.1. The server itself is a later part of this stand-in: its place is here. Start gets the debugger port the
// build plugin wrote (debuggerPort) and the built game, and returns the port the server listens on, or -1 when no
// server runs (the runner then prints "[DbgServer] Failed" and the debugger reports that the game made no server).
namespace GameRunner;

using System.Text.Json;

internal static class DebugServer
{
    public static int Start(int _port, JsonElement _game) => -1;
}
