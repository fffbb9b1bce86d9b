// Stands in for the running game's VM: it runs the chosen script once a frame against its
// instances and globals, calling the debugger's hook before each statement, so that a breakpoint
// or step stops it there (the game thread waits until the debugger lets it go on). It also runs
// the byte code the debugger's compiler (053 VMCompiler) sends for watches and edits.
using System.Globalization;
using System.Text;

namespace DebugGame;

/// <summary>
/// Game holds all state behind Lock: the frame loop takes it for a whole frame, and Hook releases
/// it only inside Monitor.Wait, so debugger calls made under Lock see the game stopped at a
/// statement until Continue or Restart pulses it. Stack keeps the innermost frame at index 0, which
/// is what Evaluate's stack position counts from. Statements run by walking the tree in Exec and
/// Eval. Vm reaches the same state through ReadField, WriteField, InstanceOf and CallFunction, and
/// Evaluate sets m_evaluating so those calls pass through Hook without stopping. A restart travels
/// as RestartSignal from Hook up to Run, which rebuilds globals and instances.
/// </summary>
class GmlArray
{
    private static ulong ms_nextId = 0x7000_0000;
    public readonly ulong Id = ++ms_nextId;
    public readonly List<object?> Items = new();
}

class Instance
{
    public uint Id;
    public int ObjectIndex;
    public readonly Dictionary<string, object?> Vars = new();
    public readonly Dictionary<string, double> Builtins = new();

    /// <summary>The built-in variables, in the order the debugger reads an instance (f float, i int, u uint, b bool).</summary>
    public static readonly (string name, char type)[] BuiltinLayout =
    {
        ("x",'f'),("y",'f'),("direction",'f'),("friction",'f'),("gravity",'f'),("gravity_direction",'f'),("hspeed",'f'),("vspeed",'f'),("speed",'f'),
        ("xprevious",'f'),("yprevious",'f'),("sprite_index",'i'),("image_alpha",'f'),("image_angle",'f'),("image_blend",'u'),("image_index",'f'),
        ("image_number",'i'),("image_speed",'f'),("image_xscale",'f'),("image_yscale",'f'),
        ("alarm[0]",'i'),("alarm[1]",'i'),("alarm[2]",'i'),("alarm[3]",'i'),("alarm[4]",'i'),("alarm[5]",'i'),("alarm[6]",'i'),("alarm[7]",'i'),
        ("alarm[8]",'i'),("alarm[9]",'i'),("alarm[10]",'i'),("alarm[11]",'i'),
        ("path_index",'i'),("path_position",'f'),("path_positionprevious",'f'),("path_endaction",'f'),("path_scale",'f'),("path_speed",'f'),
        ("path_orientation",'f'),("xstart",'f'),("ystart",'f'),("persistent",'b'),("depth",'f'),("visible",'b'),("mask_index",'i'),("solid",'b'),
        ("bbox_top",'f'),("bbox_bottom",'f'),("bbox_left",'f'),("bbox_right",'f'),("sprite_width",'f'),("sprite_height",'f'),("sprite_xoffset",'f'),
        ("sprite_yoffset",'f'),("phy_active",'b'),("phy_fixed_rotation",'b'),("phy_angular_velocity",'f'),("phy_linear_velocity_x",'f'),
        ("phy_linear_velocity_y",'f'),("phy_speed_x",'f'),("phy_speed_y",'f'),("phy_position_x",'f'),("phy_position_y",'f'),("phy_rotation",'f'),
        ("phy_bullet",'b'),("phy_com_x",'f'),("phy_com_y",'f'),("phy_dynamic",'b'),("phy_kinematic",'b'),("phy_inertia",'f'),("phy_mass",'f'),
        ("phy_sleeping",'b'),("timeline_index",'i'),("timeline_running",'b'),("timeline_speed",'f'),("timeline_position",'f'),("timeline_loop",'b')
    };

    public Instance(uint _id, int _objectIndex)
    {
        Id = _id;
        ObjectIndex = _objectIndex;
        foreach (var (name, _) in BuiltinLayout)
            Builtins[name] = 0;
        foreach (string name in new[] { "sprite_index", "mask_index", "path_index", "timeline_index" })
            Builtins[name] = -1;
        Builtins["image_alpha"] = Builtins["image_xscale"] = Builtins["image_yscale"] = Builtins["image_speed"] = Builtins["visible"] = 1;
        Builtins["image_blend"] = 0xFFFFFF;
        for (int i = 0; i < 12; ++i)
            Builtins[$"alarm[{i}]"] = -1;
    }
}

class Frame
{
    public CodeBlock Block = null!;
    public Function? Fn;
    public readonly Dictionary<string, object?> Locals = new();
    public List<object?> Args = new();
    public Instance Self = null!;
    public Instance Other = null!;
    public int Line;

    /// <summary>argument[i]: a named parameter's current value, else the value passed.</summary>
    public object? Arg(int _i) => Fn != null && _i < Fn.Params.Count ? Locals.GetValueOrDefault(Fn.Params[_i]) : _i < Args.Count ? Args[_i] : null;
    public List<string> Slots => Fn?.Slots ?? Block.Locals;
    public ulong Address => Block.Address(Line);
}

class GmlError : Exception { public GmlError(string _m) : base(_m) { } }
class ReturnSignal : Exception { public object? Value; }
class RestartSignal : Exception { }

enum eStep { None, In, Over, Out }

/// <summary>The game: its state, the frame loop and the debugger's control of it.</summary>
class Game
{
    public readonly object Lock = new();
    public readonly GameCode Code;
    public readonly string RunName;
    public Dictionary<string, object?> Globals = new();
    public List<Instance> Instances = new();
    public readonly List<Frame> Stack = new();
    public readonly StringBuilder Output = new();
    public readonly Dictionary<ulong, byte[]?> Breakpoints = new();
    public readonly Dictionary<string, (uint calls, double ms)> Profile = new();
    public int ProfileFrames;
    public double FrameMs, StepMs;
    public bool Stopped;
    public int FrameCount;
    /// <summary>Measured each frame: the frames a second its own work would allow (fps_real, one a frame since the
    /// last ping, the last kept when none ran since) and the frames a second it runs at (its whole frame's time).</summary>
    public readonly List<float> RealFps = new() { 0 };
    public int Fps;

    private eStep m_step;
    private int m_stepDepth;
    private bool m_pause, m_restart, m_evaluating;
    private bool m_realFpsTaken;

    /// <summary>The fps_real figures since the last call (the last one again when no frame ran since).</summary>
    public List<float> TakeRealFps()
    {
        m_realFpsTaken = true;
        return RealFps.ToList();
    }

    public Game(GameCode _code, string _runName)
    {
        Code = _code;
        RunName = _runName;
        if (!Code.Blocks.Any(_b => _b.Resource == RunName) && Code.FindFunction(RunName) == null)
            throw new GmlError($"no script or function '{RunName}' in the project");
        Reset();
    }

    private void Reset()
    {
        Globals = new Dictionary<string, object?>();
        // Each project object gets exactly one instance here, numbered from 100000 in object
        // order, whereas GameMaker creates instances from the rooms' placements and from code.
        Instances = Code.Objects.Select((_o, _i) => new Instance((uint)(100000 + _i), _i)).ToList();
        if (Instances.Count == 0)
            Instances.Add(new Instance(100000, -1));
        Stack.Clear();
    }

    /// <summary>Runs the chosen script (or function) once a frame until the process ends.</summary>
    public void Run()
    {
        CodeBlock? block = Code.Blocks.FirstOrDefault(_b => _b.Resource == RunName);
        Function? fn = Code.FindFunction(RunName);
        var frameStarted = System.Diagnostics.Stopwatch.StartNew();
        while (true)
        {
            var started = DateTime.Now;
            Fps = (int)Math.Round(1000 / Math.Max(frameStarted.Elapsed.TotalMilliseconds, 1));
            frameStarted.Restart();
            lock (Lock)
            {
                try
                {
                    // Only the first instance runs the chosen code each frame, whereas GameMaker
                    // runs the events of every instance on every step.
                    if (fn != null && (block == null || fn.File == block && fn.Name == block.Resource))
                        Call(fn, new List<object?>(), Instances[0], Instances[0]);
                    else
                        RunBlock(block!, Instances[0]);
                }
                catch (RestartSignal)
                {
                    Reset();
                }
                catch (GmlError e)
                {
                    Console.WriteLine("ERROR in {0}: {1}", RunName, e.Message);
                    Output.AppendLine(e.Message);
                }
                ++FrameCount;
                if (m_realFpsTaken)
                    RealFps.Clear();
                m_realFpsTaken = false;
                RealFps.Add((float)(1000 / Math.Max(frameStarted.Elapsed.TotalMilliseconds, 0.001)));
                FrameMs += (DateTime.Now - started).TotalMilliseconds;
                ++ProfileFrames;
            }
            // The frame always sleeps a fixed 16 ms whatever its work took, whereas GameMaker
            // times frames to the game speed setting.
            Thread.Sleep(16);
        }
    }

    private void RunBlock(CodeBlock _block, Instance _self)
    {
        var frame = new Frame { Block = _block, Self = _self, Other = _self };
        Stack.Insert(0, frame);
        try { Exec(_block.Body, frame); }
        catch (ReturnSignal) { }
        finally { Stack.RemoveAt(0); }
    }

    public object? Call(Function _fn, List<object?> _args, Instance _self, Instance _other)
    {
        var frame = new Frame { Block = _fn.File, Fn = _fn, Args = _args, Self = _self, Other = _other, Line = _fn.DeclLine };
        for (int i = 0; i < _fn.Params.Count; ++i)
            frame.Locals[_fn.Params[i]] = i < _args.Count ? _args[i] : null;
        var started = DateTime.Now;
        Stack.Insert(0, frame);
        try
        {
            Exec(_fn.Body, frame);
            return null;
        }
        catch (ReturnSignal r)
        {
            return r.Value;
        }
        finally
        {
            Stack.RemoveAt(0);
            var (calls, ms) = Profile.GetValueOrDefault(_fn.DebugName);
            Profile[_fn.DebugName] = (calls + 1, ms + (DateTime.Now - started).TotalMilliseconds);
        }
    }

    #region Debugger control (called with Lock held)

    /// <summary>Before each statement: stops here for a pause, a step or a breakpoint whose condition holds.</summary>
    private void Hook(Frame _frame, int _line)
    {
        _frame.Line = _line;
        if (m_restart)
        {
            m_restart = false;
            throw new RestartSignal();
        }
        if (m_evaluating)
            return;
        int depth = Stack.Count;
        bool stop = m_pause
            || m_step == eStep.In
            || m_step == eStep.Over && depth <= m_stepDepth
            || m_step == eStep.Out && depth < m_stepDepth;
        if (!stop && Breakpoints.TryGetValue(_frame.Address, out byte[]? condition))
            stop = condition == null || Vm.Truthy(Evaluate(condition, 0));
        if (!stop)
            return;
        m_pause = false;
        m_step = eStep.None;
        Stopped = true;
        while (Stopped)
            Monitor.Wait(Lock);
        if (m_restart)
        {
            m_restart = false;
            throw new RestartSignal();
        }
    }

    public void Pause() => m_pause = true;

    public void Continue(eStep _step = eStep.None)
    {
        m_step = _step;
        m_stepDepth = Stack.Count;
        Stopped = false;
        Monitor.PulseAll(Lock);
    }

    public void Restart()
    {
        m_restart = true;
        Continue();
    }

    /// <summary>Runs debugger byte code in the frame at _stackPos (0 is the top); errors give "Unable to evaluate".</summary>
    public object? Evaluate(byte[] _code, int _stackPos)
    {
        Frame? frame = _stackPos >= 0 && _stackPos < Stack.Count ? Stack[_stackPos] : null;
        bool evaluating = m_evaluating;
        m_evaluating = true;
        try
        {
            return new Vm(this, frame).Run(_code);
        }
        catch (Exception e) when (e is GmlError || e is InvalidDataException || e is EndOfStreamException)
        {
            return "Unable to evaluate";
        }
        finally
        {
            m_evaluating = evaluating;
        }
    }

    #endregion

    #region Statements

    private void Exec(List<Stmt> _body, Frame _frame)
    {
        foreach (Stmt s in _body)
            Exec(s, _frame);
    }

    private void Exec(Stmt _s, Frame _f)
    {
        switch (_s)
        {
            case VarStmt v:
                Hook(_f, v.Line);
                _f.Locals[v.Name] = v.Value == null ? null : Eval(v.Value, _f);
                break;
            case AssignStmt a:
                Hook(_f, a.Line);
                object? value = Eval(a.Value, _f);
                if (a.Op != "=")
                    value = Vm.Binary(a.Op.Substring(0, 1), Eval(a.Target, _f), value);
                Assign(a.Target, value, _f);
                break;
            case ExprStmt e:
                Hook(_f, e.Line);
                Eval(e.E, _f);
                break;
            case ReturnStmt r:
                Hook(_f, r.Line);
                throw new ReturnSignal { Value = r.Value == null ? null : Eval(r.Value, _f) };
            case IfStmt i:
                Hook(_f, i.Line);
                if (Vm.Truthy(Eval(i.Cond, _f))) Exec(i.Then, _f);
                else if (i.Else != null) Exec(i.Else, _f);
                break;
            case WhileStmt w:
                while (true)
                {
                    Hook(_f, w.Line);
                    if (!Vm.Truthy(Eval(w.Cond, _f))) break;
                    Exec(w.Body, _f);
                }
                break;
            case RepeatStmt rp:
                Hook(_f, rp.Line);
                for (double n = Vm.Real(Eval(rp.Count, _f)); n > 0; --n)
                    Exec(rp.Body, _f);
                break;
            case ForStmt fo:
                if (fo.Init != null) Exec(fo.Init, _f);
                while (true)
                {
                    Hook(_f, fo.Line);
                    if (!Vm.Truthy(Eval(fo.Cond, _f))) break;
                    Exec(fo.Body, _f);
                    if (fo.Step != null) Exec(fo.Step, _f);
                }
                break;
        }
    }

    private object? Eval(Expr _e, Frame _f)
    {
        switch (_e)
        {
            case Lit l: return l.Value;
            case Name n: return ReadName(n.Id, _f);
            case GlobalRef g: return Globals.TryGetValue(g.Id, out var gv) ? gv : throw new GmlError($"global.{g.Id} not set");
            case FieldRef fr: return ReadField(InstanceOf(Eval(fr.Target, _f), _f), fr.Id);
            case IndexRef ir: return Vm.Index(Eval(ir.Target, _f), Eval(ir.Key, _f));
            case ArrayLit al:
                var array = new GmlArray();
                array.Items.AddRange(al.Items.Select(_i => Eval(_i, _f)));
                return array;
            case UnaryExpr u: return Vm.Unary(u.Op, Eval(u.E, _f));
            case BinaryExpr b:
                if (b.Op is "&&" or "and") return Vm.Truthy(Eval(b.L, _f)) && Vm.Truthy(Eval(b.R, _f)) ? 1.0 : 0.0;
                if (b.Op is "||" or "or") return Vm.Truthy(Eval(b.L, _f)) || Vm.Truthy(Eval(b.R, _f)) ? 1.0 : 0.0;
                return Vm.Binary(b.Op, Eval(b.L, _f), Eval(b.R, _f));
            case CallExpr c: return CallFunction(c.Fn, c.Args.Select(_a => Eval(_a, _f)).ToList(), _f.Self, _f.Other);
        }
        throw new GmlError("cannot evaluate");
    }

    private void Assign(Expr _target, object? _value, Frame _f)
    {
        switch (_target)
        {
            case Name n when _f.Locals.ContainsKey(n.Id) || _f.Slots.Contains(n.Id): _f.Locals[n.Id] = _value; break;
            case Name n: WriteField(_f.Self, n.Id, _value); break;
            case GlobalRef g: Globals[g.Id] = _value; break;
            case FieldRef fr: WriteField(InstanceOf(Eval(fr.Target, _f), _f), fr.Id, _value); break;
            case IndexRef ir: Vm.SetIndex(Eval(ir.Target, _f), Eval(ir.Key, _f), _value); break;
            default: throw new GmlError("cannot assign to this");
        }
    }

    public object? ReadName(string _id, Frame? _f)
    {
        if (_f != null && _f.Locals.TryGetValue(_id, out var local)) return local;
        if (_id.StartsWith("argument") && int.TryParse(_id.AsSpan(8), out int index) && _f != null) return _f.Arg(index);
        if (_id == "self") return (double)(_f?.Self ?? Instances[0]).Id;
        if (_id == "other") return (double)(_f?.Other ?? Instances[0]).Id;
        if (_id == "global") throw new GmlError("global needs a variable name");
        if (Code.Assets.TryGetValue(_id, out double asset)) return asset;
        return ReadField(_f?.Self ?? Instances[0], _id);
    }

    /// <summary>An instance id (100000 and up) names that instance; an object index its first instance.</summary>
    public Instance InstanceOf(object? _value, Frame? _f)
    {
        double id = Vm.Real(_value);
        Instance? found = id >= 100000 ? Instances.FirstOrDefault(_i => _i.Id == (uint)id)
                        : Instances.FirstOrDefault(_i => _i.ObjectIndex == (int)id);
        return found ?? throw new GmlError($"no instance {id}");
    }

    public object? ReadField(Instance _inst, string _id)
    {
        if (_id == "id") return (double)_inst.Id;
        if (_id == "object_index") return (double)_inst.ObjectIndex;
        if (_inst.Builtins.TryGetValue(_id, out double builtin)) return builtin;
        return _inst.Vars.TryGetValue(_id, out var value) ? value : throw new GmlError($"variable {_id} not set");
    }

    public void WriteField(Instance _inst, string _id, object? _value)
    {
        if (_inst.Builtins.ContainsKey(_id)) _inst.Builtins[_id] = Vm.Real(_value);
        else _inst.Vars[_id] = _value;
    }

    public object? CallFunction(string _name, List<object?> _args, Instance _self, Instance _other)
    {
        Function? fn = Code.FindFunction(_name);
        if (fn != null)
            return Call(fn, _args, _self, _other);
        // Only these few built-in functions exist, and any other name that is not a project
        // function throws GmlError, whereas GameMaker provides its whole function library.
        switch (_name)
        {
            case "show_debug_message":
                string text = Vm.Text(_args.FirstOrDefault());
                Console.WriteLine(text);
                Output.AppendLine(text);
                return null;
            case "string": return Vm.Text(_args.FirstOrDefault());
            case "real": return double.Parse(Vm.Text(_args.FirstOrDefault()), CultureInfo.InvariantCulture);
            case "array_length": return (double)((_args.FirstOrDefault() as GmlArray)?.Items.Count ?? 0);
            case "instance_id_get":
                int i = (int)Vm.Real(_args.FirstOrDefault());
                return i >= 0 && i < Instances.Count ? Instances[i].Id : -4.0;
        }
        throw new GmlError($"unknown function {_name}");
    }

    #endregion
}

/// <summary>
/// Runs the debugger's byte code (see 053 VMCompiler for the opcodes): a message (zero-terminated),
/// the code's length and the code; the result is the value returned.
/// </summary>
class Vm
{
    private readonly Game m_game;
    private readonly Frame? m_frame;
    private readonly Stack<object?> m_stack = new();

    public Vm(Game _game, Frame? _frame)
    {
        m_game = _game;
        m_frame = _frame;
    }

    public object? Run(byte[] _compiled)
    {
        var r = new BinaryReader(new MemoryStream(_compiled), Encoding.UTF8);
        while (r.ReadByte() != 0) { }
        byte[] code = r.ReadBytes((int)r.ReadUInt32());
        r = new BinaryReader(new MemoryStream(code), Encoding.UTF8);
        Instance self = m_frame?.Self ?? m_game.Instances[0];
        while (r.BaseStream.Position < code.Length)
        {
            byte op = r.ReadByte();
            switch (op)
            {
                case 0x01: m_stack.Push(r.ReadDouble()); break;
                case 0x02: m_stack.Push(Str(r)); break;
                case 0x03: m_stack.Push(null); break;
                case 0x04:
                    Frame frame = Local(r.ReadUInt32(), out string local);
                    m_stack.Push(frame.Locals.TryGetValue(local, out var lv) ? lv : throw new GmlError($"local {local} not set"));
                    break;
                case 0x05: m_stack.Push(m_frame?.Arg((int)r.ReadUInt32())); break;
                case 0x06: m_stack.Push(m_game.ReadField(self, Str(r))); break;
                case 0x07: string g = Str(r); m_stack.Push(m_game.Globals.TryGetValue(g, out var gv) ? gv : throw new GmlError($"global.{g} not set")); break;
                case 0x08: string field = Str(r); m_stack.Push(m_game.ReadField(m_game.InstanceOf(m_stack.Pop(), m_frame), field)); break;
                case 0x09: object? key = m_stack.Pop(); m_stack.Push(Index(m_stack.Pop(), key)); break;
                case 0x0A: string asset = Str(r); m_stack.Push(m_game.Code.Assets.TryGetValue(asset, out double a) ? a : throw new GmlError($"no asset {asset}")); break;
                case 0x0B: m_stack.Push((double)self.Id); break;
                case 0x0C: m_stack.Push((double)(m_frame?.Other ?? self).Id); break;
                case 0x10:
                    string fn = Str(r);
                    int argc = (int)r.ReadUInt32();
                    var args = new List<object?>();
                    for (int i = 0; i < argc; ++i) args.Insert(0, m_stack.Pop());
                    m_stack.Push(m_game.CallFunction(fn, args, self, m_frame?.Other ?? self));
                    break;
                case >= 0x20 and <= 0x2D:
                    object? right = m_stack.Pop(), left = m_stack.Pop();
                    string[] ops = { "+", "-", "*", "/", "%", "div", "==", "!=", "<", "<=", ">", ">=", "&&", "||" };
                    string bop = ops[op - 0x20];
                    m_stack.Push(bop == "&&" ? (Truthy(left) && Truthy(right) ? 1.0 : 0.0) : bop == "||" ? (Truthy(left) || Truthy(right) ? 1.0 : 0.0) : Binary(bop, left, right));
                    break;
                case 0x30: m_stack.Push(Unary("-", m_stack.Pop())); break;
                case 0x31: m_stack.Push(Unary("!", m_stack.Pop())); break;
                case 0x40: Frame lf = Local(r.ReadUInt32(), out string name); lf.Locals[name] = m_stack.Pop(); break;
                case 0x41:
                    int argIndex = (int)r.ReadUInt32();
                    object? argValue = m_stack.Pop();
                    if (m_frame?.Fn != null && argIndex < m_frame.Fn.Params.Count) m_frame.Locals[m_frame.Fn.Params[argIndex]] = argValue;
                    else if (m_frame != null && argIndex < m_frame.Args.Count) m_frame.Args[argIndex] = argValue;
                    else throw new GmlError("no such argument");
                    break;
                case 0x42: m_game.WriteField(self, Str(r), m_stack.Pop()); break;
                case 0x43: m_game.Globals[Str(r)] = m_stack.Pop(); break;
                case 0x44: string sf = Str(r); object? sv = m_stack.Pop(); m_game.WriteField(m_game.InstanceOf(m_stack.Pop(), m_frame), sf, sv); break;
                case 0x45: object? iv = m_stack.Pop(), ik = m_stack.Pop(); SetIndex(m_stack.Pop(), ik, iv); break;
                case 0x50: return m_stack.Pop();
                case 0x51: m_stack.Pop(); break;
                default: throw new InvalidDataException($"bad opcode {op:X2}");
            }
        }
        return null;
    }

    private Frame Local(uint _slot, out string _name)
    {
        if (m_frame == null || _slot >= m_frame.Slots.Count)
            throw new GmlError("no such local");
        _name = m_frame.Slots[(int)_slot];
        return m_frame;
    }

    private static string Str(BinaryReader _r) => Encoding.UTF8.GetString(_r.ReadBytes((int)_r.ReadUInt32()));

    public static double Real(object? _v) => _v switch
    {
        double d => d,
        bool b => b ? 1 : 0,
        string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) => d,
        _ => throw new GmlError($"not a number: {Text(_v)}")
    };

    public static bool Truthy(object? _v) => _v is double or bool ? Real(_v) > 0.5 : _v != null;

    public static string Text(object? _v) => _v switch
    {
        null => "undefined",
        double d => d == Math.Floor(d) && Math.Abs(d) < 1e15 ? ((long)d).ToString(CultureInfo.InvariantCulture) : d.ToString("0.00", CultureInfo.InvariantCulture),
        GmlArray a => "[" + string.Join(",", a.Items.Select(Text)) + "]",
        _ => _v.ToString() ?? ""
    };

    public static object? Unary(string _op, object? _v) => _op == "-" ? -Real(_v) : Truthy(_v) ? 0.0 : 1.0;

    public static object? Binary(string _op, object? _l, object? _r)
    {
        if (_op == "+" && (_l is string || _r is string))
            return _l is string && _r is string ? (string)_l + (string)_r : throw new GmlError("cannot add a string and a number");
        if (_op is "==" or "!=")
        {
            bool equal = _l is string || _r is string || _l == null || _r == null ? Equals(_l, _r) : _l is GmlArray || _r is GmlArray ? ReferenceEquals(_l, _r) : Real(_l) == Real(_r);
            return (equal == (_op == "==")) ? 1.0 : 0.0;
        }
        double l = Real(_l), r = Real(_r);
        return _op switch
        {
            "+" => l + r, "-" => l - r, "*" => l * r,
            "/" => r == 0 ? throw new GmlError("division by zero") : l / r,
            "%" or "mod" => r == 0 ? throw new GmlError("division by zero") : l % r,
            "div" => r == 0 ? throw new GmlError("division by zero") : Math.Truncate(l / r),
            "<" => l < r ? 1.0 : 0.0, "<=" => l <= r ? 1.0 : 0.0, ">" => l > r ? 1.0 : 0.0, ">=" => l >= r ? 1.0 : 0.0,
            _ => throw new GmlError($"unknown operator {_op}")
        };
    }

    public static object? Index(object? _array, object? _key)
    {
        var array = _array as GmlArray ?? throw new GmlError("not an array");
        int i = (int)Real(_key);
        return i >= 0 && i < array.Items.Count ? array.Items[i] : throw new GmlError($"index {i} out of range");
    }

    public static void SetIndex(object? _array, object? _key, object? _value)
    {
        var array = _array as GmlArray ?? throw new GmlError("not an array");
        int i = (int)Real(_key);
        if (i < 0) throw new GmlError($"index {i} out of range");
        while (array.Items.Count <= i) array.Items.Add(0.0);
        array.Items[i] = _value;
    }
}
