// Stands in for the running game's debug server: it accepts the IDE debugger on 127.0.0.1, checks
// its login, and answers its requests in the packet forms 053's GMDebug code reads (Debugger/
// YYStruct.cs, ResponseParser.cs, Loading/GameLayout.cs, Types/yyInstance.cs). Every answer is
// 0xDEAFBEAD 0xF00DBEEB, the payload's size, the payload.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DebugGame;

/// <summary>Writes the little-endian values of an answer.</summary>
class Wire
{
    public readonly MemoryStream Stream = new();
    private readonly BinaryWriter m_w;

    public Wire() { m_w = new BinaryWriter(Stream, Encoding.UTF8, true); }

    public void U8(byte _v) => m_w.Write(_v);
    public void U16(ushort _v) => m_w.Write(_v);
    public void U32(uint _v) => m_w.Write(_v);
    public void S32(int _v) => m_w.Write(_v);
    public void U64(ulong _v) => m_w.Write(_v);
    public void F32(float _v) => m_w.Write(_v);
    public void F64(double _v) => m_w.Write(_v);

    /// <summary>A string up to a zero byte (what the debugger's ReadString reads).</summary>
    public void CStr(string _s) { m_w.Write(Encoding.UTF8.GetBytes(_s)); m_w.Write((byte)0); }

    /// <summary>A u32 byte count and UTF-8 (what the debugger's ReadStringUTF8 reads).</summary>
    public void LStr(string _s) { byte[] b = Encoding.UTF8.GetBytes(_s); m_w.Write(b.Length); m_w.Write(b); }

    /// <summary>A value: its kind (0 real, 1 string, 2 array, 5 undefined, 13 bool) and its payload.</summary>
    public void Value(object? _v)
    {
        switch (_v)
        {
            case double d: U32(0); F64(d); break;
            case string s: U32(1); LStr(s); break;
            case GmlArray a: U32(2); U64(a.Id); break;
            case bool b: U32(13); F64(b ? 1 : 0); break;
            default: U32(5); break;
        }
    }

    public byte[] ToArray() { m_w.Flush(); return Stream.ToArray(); }
}

class DebugServer
{
    private const uint LOGIN_SIG1 = 0xcafebabe, LOGIN_SIG2 = 0xdeadb00b;
    private const uint RESPONSE_SIG1 = 0xDEAFBEAD, RESPONSE_SIG2 = 0xF00DBEEB;
    private const uint PACKET_SIG = 0xbe11c0de;
    private const int PACKET_HEADER = 44;
    private const uint VERSION = 22;

    // eNetworkCommand
    private const uint ePing = 1, eGetGameData = 2, eStopTarget = 3, eStartTarget = 4, eSingleStepLine = 6, eGetInstanceData = 7,
        eGetJSInstanceData = 8, eStartBreakpoint = 9, eGetWatches = 10, eGetUpdate = 11, eGetArrays = 12, eGetStructures = 13,
        eRestartTarget = 14, eGetSelectedInstance = 15, eGetBuffers = 16, ePokeStructure = 17, eGetTextures = 18, eBatchCommand = 19,
        eQuitDebugger = 20, eGetFlexPanelInstanceData = 22;

    private readonly Game m_game;
    private readonly TcpListener m_listener;
    private readonly Dictionary<ulong, GmlArray> m_arrays = new();
    private bool m_profiling;

    public DebugServer(Game _game, int _port)
    {
        m_game = _game;
        m_listener = new TcpListener(IPAddress.Loopback, _port);
        m_listener.Start();
    }

    /// <summary>Serves one debugger at a time; when it leaves, the game runs on and the next may attach.</summary>
    public void Serve()
    {
        while (true)
        {
            using TcpClient client = m_listener.AcceptTcpClient();
            Console.WriteLine("[DbgServer] debugger attached");
            try
            {
                Session(client.GetStream());
            }
            catch (Exception e) when (e is IOException || e is EndOfStreamException)
            {
            }
            lock (m_game.Lock)
            {
                m_game.Breakpoints.Clear();
                m_profiling = false;
                m_game.Continue();
            }
            Console.WriteLine("[DbgServer] debugger left");
        }
    }

    private void Session(NetworkStream _stream)
    {
        var r = new BinaryReader(_stream);
        uint sig1 = r.ReadUInt32(), sig2 = r.ReadUInt32();
        int size = r.ReadInt32();
        int gameId = r.ReadInt32();
        r.ReadBytes(Math.Max(0, size - 16));
        if (sig1 != LOGIN_SIG1 || sig2 != LOGIN_SIG2 || gameId != m_game.Code.GameId)
        {
            Console.WriteLine("[DbgServer] login refused (game id {0}, this game is {1})", gameId, m_game.Code.GameId);
            return;
        }
        Send(_stream, Array.Empty<byte>());

        while (true)
        {
            if (r.ReadUInt32() != PACKET_SIG)
                throw new IOException("bad packet");
            int headerSize = r.ReadInt32();
            int packetSize = r.ReadInt32();
            uint command = r.ReadUInt32();
            uint count = r.ReadUInt32();
            r.ReadBytes(headerSize - 20);
            var payload = new BinaryReader(new MemoryStream(r.ReadBytes(packetSize - headerSize)), Encoding.UTF8);

            var commands = new List<(uint cmd, BinaryReader args)>();
            if (command == eBatchCommand)
            {
                for (int i = 0; i < count; ++i)
                {
                    uint cmd = payload.ReadUInt32();
                    byte[] args = payload.ReadBytes((int)payload.ReadUInt32());
                    commands.Add((cmd, new BinaryReader(new MemoryStream(args), Encoding.UTF8)));
                }
            }
            else
            {
                commands.Add((command, payload));
            }

            byte[] answer;
            bool quit = false;
            lock (m_game.Lock)
            {
                if (commands.Any(_c => _c.cmd == eGetGameData))
                {
                    answer = GameLayout();
                }
                else
                {
                    var results = new Wire();
                    int n = 0;
                    foreach (var (cmd, args) in commands)
                    {
                        var result = new Wire();
                        if (Handle(cmd, args, result))
                        {
                            ++n;
                            results.U32(cmd);
                            results.Stream.Write(result.ToArray());
                        }
                        quit |= cmd == eQuitDebugger;
                    }
                    var w = new Wire();
                    w.U32(eBatchCommand);
                    w.S32(n);
                    w.Stream.Write(results.ToArray());
                    answer = w.ToArray();
                }
            }
            Send(_stream, answer);
            if (quit)
                return;
        }
    }

    private static void Send(Stream _stream, byte[] _payload)
    {
        var w = new Wire();
        w.U32(RESPONSE_SIG1);
        w.U32(RESPONSE_SIG2);
        w.S32(_payload.Length);
        w.Stream.Write(_payload);
        _stream.Write(w.ToArray());
    }

    /// <summary>Carries out one command; true (with its result written) for commands that answer.</summary>
    private bool Handle(uint _cmd, BinaryReader _args, Wire _w)
    {
        switch (_cmd)
        {
            case ePing:
                uint pingId = _args.ReadUInt32();
                m_profiling = _args.ReadUInt32() != 0;
                Ping(pingId, _w);
                return true;
            case eStopTarget:
                m_game.Pause();
                return false;
            case eStartTarget:
                m_game.Continue();
                return false;
            case eSingleStepLine:
                uint step = _args.ReadUInt32();
                m_game.Continue(step == 0 ? eStep.In : step == 1 ? eStep.Over : eStep.Out);
                return false;
            case eRestartTarget:
                m_game.Restart();
                return false;
            case eQuitDebugger:
                return false;
            case eStartBreakpoint:
                ulong address = _args.ReadUInt64();
                bool set = _args.ReadUInt32() != 0;
                int conditionLength = (int)_args.ReadUInt32();
                byte[]? condition = conditionLength > 0 ? _args.ReadBytes(conditionLength) : null;
                if (set) m_game.Breakpoints[address] = condition;
                else m_game.Breakpoints.Remove(address);
                Console.WriteLine("[DbgServer] breakpoint {0} at {1:X}", set ? "set" : "cleared", address);
                return false;
            case eGetUpdate:
                Update(_w);
                return true;
            case eGetSelectedInstance:
                _w.S32(-1);
                return true;
            case eGetWatches:
                int stackPos = _args.ReadInt32();
                uint watches = _args.ReadUInt32();
                _w.S32((int)watches);
                for (int i = 0; i < watches; ++i)
                {
                    _w.U32(_args.ReadUInt32());
                    object? value = m_game.Evaluate(_args.ReadBytes((int)_args.ReadUInt32()), stackPos);
                    Remember(value);
                    _w.Value(value);
                }
                return true;
            case eGetInstanceData:
                uint ids = _args.ReadUInt32();
                _w.S32((int)ids);
                for (int i = 0; i < ids; ++i)
                {
                    uint id = _args.ReadUInt32();
                    Instance? inst = m_game.Instances.FirstOrDefault(_i => _i.Id == id);
                    _w.U32(id);
                    _w.U32(inst != null ? 1u : 0u);
                    if (inst != null) WriteInstance(inst, _w);
                }
                return true;
            case eGetJSInstanceData:
            case eGetFlexPanelInstanceData:
                // This game has no structs or flex panels: each key is answered as not there.
                uint keys = _args.ReadUInt32();
                _w.S32((int)keys);
                for (int i = 0; i < keys; ++i)
                {
                    _w.U64(_args.ReadUInt64());
                    _w.U32(0);
                }
                return true;
            case eGetArrays:
                uint arrays = _args.ReadUInt32();
                _w.S32((int)arrays);
                for (int i = 0; i < arrays; ++i)
                {
                    ulong arrayId = _args.ReadUInt64();
                    List<object?> items = m_arrays.TryGetValue(arrayId, out GmlArray? array) ? array.Items : new List<object?>();
                    _w.U64(arrayId);
                    _w.S32(items.Count);
                    _w.S32(items.Count);
                    _w.S32(items.Count);
                    foreach (object? item in items)
                    {
                        Remember(item);
                        _w.Value(item);
                    }
                }
                return true;
            case eGetStructures:
                // No data structures in this game: each one asked for does not exist.
                uint structures = _args.ReadUInt32();
                _w.S32((int)structures);
                for (int i = 0; i < structures; ++i)
                {
                    _w.U32(_args.ReadUInt32());
                    _w.U32((uint)_args.ReadInt32());
                    _w.U32((uint)_args.ReadInt32());
                    _args.ReadUInt32();
                    _w.U32(0xFFFFFFFF);
                }
                return true;
            case eGetBuffers:
                // No buffers either.
                uint buffers = _args.ReadUInt32();
                _w.S32((int)buffers);
                for (int i = 0; i < buffers; ++i)
                {
                    _w.S32((int)_args.ReadUInt32());
                    _args.ReadUInt64();
                    _w.U32(0xFFFFFFFF);
                }
                return true;
            case eGetTextures:
                // Nothing is drawn, so there are no textures or surfaces to send.
                _w.S32(0);
                return true;
            case ePokeStructure:
                _w.U32(0);
                return true;
        }
        Console.WriteLine("[DbgServer] unknown command {0}", _cmd);
        return false;
    }

    private void Remember(object? _value)
    {
        if (_value is GmlArray array)
            m_arrays[array.Id] = array;
    }

    private void Ping(uint _pingId, Wire _w)
    {
        _w.U32(m_game.Stopped ? 1u : 0u);
        _w.U32(_pingId);
        List<float> realFps = m_game.TakeRealFps();
        _w.U32((uint)realFps.Count);
        realFps.ForEach(_w.F32);
        _w.S32(m_game.Stopped ? 0 : m_game.Fps);
        long bytes = GC.GetTotalMemory(false);
        _w.U32((uint)(bytes / 1024));
        _w.U64((ulong)bytes);
        _w.U16(0);
        _w.CStr(TakeOutput());

        if (m_profiling && m_game.Profile.Count > 0)
        {
            _w.U32((uint)m_game.Profile.Count);
            _w.U32((uint)m_game.ProfileFrames);
            _w.F32((float)m_game.FrameMs);
            _w.F32((float)m_game.Profile.Values.Sum(_p => _p.ms));
            foreach (var (name, (calls, ms)) in m_game.Profile)
            {
                _w.S32(-1);
                _w.CStr(name);
                _w.U32(calls);
                _w.F32((float)ms);
            }
        }
        else
        {
            _w.U32(0);
        }
        m_game.Profile.Clear();
        m_game.ProfileFrames = 0;
        m_game.FrameMs = 0;
    }

    private string TakeOutput()
    {
        string text = m_game.Output.ToString();
        m_game.Output.Clear();
        return text;
    }

    /// <summary>
    /// The game's state: while stopped, the top frame (script address, self, other, locals, self
    /// instance), the frames below it, then for both states the globals, output, structure counts
    /// and instance ids; stopped adds render states, surfaces and the code error.
    /// </summary>
    private void Update(Wire _w)
    {
        bool stopped = m_game.Stopped && m_game.Stack.Count > 0;
        _w.U32(stopped ? 1u : 0u);
        if (stopped)
        {
            long bytes = GC.GetTotalMemory(false);
            _w.U32((uint)(bytes / 1024));
            _w.U64((ulong)bytes);

            Frame top = m_game.Stack[0];
            _w.U64(top.Block.Base);
            _w.U32((uint)(8 * top.Line));
            _w.U32(top.Self.Id);
            _w.U32(top.Other.Id);
            WriteLocals(top, _w);
            _w.U32(1);
            WriteInstance(top.Self, _w);

            WriteArgs(top, _w);
            _w.U32((uint)(m_game.Stack.Count - 1));
            foreach (Frame frame in m_game.Stack.Skip(1))
            {
                _w.U64(frame.Block.Base);
                _w.U32((uint)(8 * frame.Line));
                _w.U32(frame.Self.Id);
                _w.U32(frame.Other.Id);
                WriteArgs(frame, _w);
                WriteLocals(frame, _w);
            }
        }
        _w.U32((uint)m_game.Globals.Count);
        foreach (var (name, value) in m_game.Globals)
        {
            _w.S32(-1);
            _w.CStr(name);
            Remember(value);
            _w.Value(value);
        }
        if (stopped)
            _w.CStr(TakeOutput());
        for (int i = 0; i < 6; ++i)
            _w.U32(0);
        _w.U32((uint)m_game.Instances.Count);
        foreach (Instance inst in m_game.Instances)
        {
            _w.U32(inst.Id);
            _w.U32((uint)inst.ObjectIndex);
        }
        if (stopped)
        {
            _w.U32(0);
            _w.S32(0);
            _w.S32(0);
            _w.CStr("");
        }
    }

    /// <summary>Locals by name (the parameters go with the arguments).</summary>
    private void WriteLocals(Frame _frame, Wire _w)
    {
        var locals = _frame.Locals.Where(_l => _frame.Fn == null || !_frame.Fn.Params.Contains(_l.Key)).ToList();
        _w.U32((uint)locals.Count);
        foreach (var (name, value) in locals)
        {
            _w.S32(-1);
            _w.CStr(name);
            Remember(value);
            _w.Value(value);
        }
    }

    private void WriteArgs(Frame _frame, Wire _w)
    {
        int count = Math.Max(_frame.Args.Count, _frame.Fn?.Params.Count ?? 0);
        _w.U32((uint)count);
        for (int i = 0; i < count; ++i)
        {
            Remember(_frame.Arg(i));
            _w.Value(_frame.Arg(i));
        }
    }

    private void WriteInstance(Instance _inst, Wire _w)
    {
        _w.U32(_inst.Id);
        _w.U32((uint)_inst.ObjectIndex);
        foreach (var (name, type) in Instance.BuiltinLayout)
        {
            double v = _inst.Builtins[name];
            switch (type)
            {
                case 'f': _w.F32((float)v); break;
                case 'i': _w.S32((int)v); break;
                case 'u': _w.U32((uint)v); break;
                case 'b': _w.U8(v != 0 ? (byte)1 : (byte)0); break;
            }
        }
        _w.Value(-1.0);   // layer
        _w.Value(null);   // sequence_instance
        _w.U8(0);         // on_ui_layer
        _w.U32(0);        // collision_space
        _w.U32((uint)_inst.Vars.Count);
        foreach (var (name, value) in _inst.Vars)
        {
            _w.S32(-1);
            _w.CStr(name);
            Remember(value);
            _w.Value(value);
        }
    }

    /// <summary>
    /// The game layout ("PGLO"): frame count, version, platform, then the chunks CODE (script
    /// names), OBJ_ (objects, no events), SCRT (each script's index and addresses), FUNC (no
    /// function or variable tables), CCOD (rooms, no creation code) and TMLN (no timelines).
    /// </summary>
    private byte[] GameLayout()
    {
        static uint Tag(string _s) => (uint)(_s[0] << 24 | _s[1] << 16 | _s[2] << 8 | _s[3]);
        GameCode code = m_game.Code;
        var w = new Wire();
        w.U32(Tag("PGLO"));
        w.U32((uint)m_game.FrameCount);
        w.U32(VERSION);
        w.U32(OperatingSystem.IsWindows() ? 0u : OperatingSystem.IsMacOS() ? 1u : 6u);

        w.U32(Tag("CODE"));
        w.U32((uint)(code.Blocks.Count + code.Functions.Count));
        foreach (CodeBlock block in code.Blocks) { w.U32((uint)block.Index); w.CStr(block.Name); }
        foreach (Function fn in code.Functions) { w.U32((uint)fn.Index); w.CStr(fn.DebugName); }

        w.U32(Tag("OBJ_"));
        w.U32((uint)code.Objects.Count);
        for (int i = 0; i < code.Objects.Count; ++i)
        {
            w.U32((uint)i);
            w.U32(0);
            w.S32(-1);
            w.S32(-1);
            w.S32(0);
            w.S32(-100);
            w.CStr(code.Objects[i]);
            for (int e = 0; e < 15; ++e)
                w.U32(0);
        }

        w.U32(Tag("SCRT"));
        w.U32((uint)(code.Blocks.Count + code.Functions.Count));
        foreach (CodeBlock block in code.Blocks)
        {
            w.U32((uint)block.Index);
            w.U64(block.Base);
            w.U64(block.Base);
            w.CStr(block.Resource);
        }
        foreach (Function fn in code.Functions)
        {
            w.U32((uint)fn.Index);
            w.U64(fn.File.Base);
            w.U64(fn.File.Address(fn.DeclLine));
            w.CStr(fn.Name);
        }

        w.U32(Tag("FUNC"));
        w.U32(0);
        w.U32(0);

        w.U32(Tag("CCOD"));
        w.U32((uint)code.Rooms.Count);
        foreach (string room in code.Rooms)
        {
            w.CStr(room);
            w.U32(0xFFFFFFFF);
            w.U32(0);
        }

        w.U32(Tag("TMLN"));
        w.U32(0);
        return w.ToArray();
    }
}
