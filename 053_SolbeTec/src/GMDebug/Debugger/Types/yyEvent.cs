namespace SolbeTec.GMDebug.Debugger.Types
{
    /// <summary>
    /// One event of an object in the game layout: its sub event and the script that runs it.
    /// Event ids follow YYEvents_EventTypes.
    /// </summary>
    class yyEvent
    {
        public const int COLLISION = YYEvents_EventTypes.ev_collision;
        public const int MAX_EVENTS = YYEvents_EventTypes.ev_count;

        public int SubEvent;
        public int ScriptIndex;
        public ulong ScriptBaseAddress;
        public string ScriptName;
        public yyObject Object;
    }
}

namespace SolbeTec.GMDebug
{
    /// <summary>
    /// The game's event ids, as the game layout and script locations number them (collision is 4).
    /// </summary>
    internal static class YYEvents_EventTypes
    {
        public const int ev_collision = 4;
        /// <summary>The number of event ids (create 0 ... pre-game-start 14).</summary>
        public const int ev_count = 15;
    }
}
