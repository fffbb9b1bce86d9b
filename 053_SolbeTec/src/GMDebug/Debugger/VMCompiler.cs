/*
 * Compiles a GML expression or a list of statements to stack byte code in two stages. A
 * recursive-descent parser over the token list builds a small tree of nodes; Emit and Store then
 * walk that tree and write opcodes into the Compiler's Code stream. Compile wraps the code in the
 * result stream and adds the table of local-slot uses that Slot collected, so each slot operand
 * can be found by its offset. Asset names come from the static set that InitSession fills; with no
 * set, every compile returns one error. Tokenising and parsing errors are raised as
 * FormatException and become the error form of the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SolbeTec.GMDebug.Debugger
{
    /// <summary>
    /// Compiles the GML of watches, value edits and breakpoint conditions to the byte code the
    /// game runs in the frame the debugger looks at. The session holds the names of the open
    /// project's assets, so that an asset's name (an object's, say) compiles to that asset.
    ///
    /// Result (as WatchManager.ReadVMResult reads it): on success the stream holds a message
    /// (zero-terminated), u32 byte code length, the byte code, u32 count of locals used and per
    /// local its name (zero-terminated), u32 count and per use the byte code offset of the slot
    /// operand and the slot (u32 each); the int is 0. On failure the stream holds the error
    /// (u32 length and UTF-8) and the int is the number of errors.
    ///
    /// Byte code: a stack machine; operands follow their opcode little-endian, strings as u32
    /// length and UTF-8. Names that are neither locals (their slot: position in the locals list
    /// given), arguments (argumentN), assets nor global./other./self. are the self instance's.
    /// Running off the end returns undefined.
    /// </summary>
    internal static class VMCompiler
    {
        /// <summary>
        /// The opcode byte values. Members without a value take the previous value plus one, so Sub
        /// is 0x21 and Or is 0x2D, and Not is 0x31. Reordering these members changes the byte code.
        /// </summary>
        internal enum eOp : byte
        {
            PushReal = 0x01,    // f64
            PushString = 0x02,  // string
            PushUndefined = 0x03,
            PushLocal = 0x04,   // u32 slot
            PushArg = 0x05,     // u32 argument index
            PushSelf = 0x06,    // string: variable of self
            PushGlobal = 0x07,  // string
            PushField = 0x08,   // string: variable of the instance/object popped
            PushIndex = 0x09,   // pops index, then array
            PushAsset = 0x0A,   // string: the asset of that name
            PushSelfId = 0x0B,
            PushOtherId = 0x0C,
            Call = 0x10,        // string name, u32 argument count (arguments pushed first to last)
            Add = 0x20, Sub, Mul, Div, Mod, IntDiv, Eq, Ne, Lt, Le, Gt, Ge, And, Or,
            Neg = 0x30, Not,
            StoreLocal = 0x40,  // u32 slot; pops value
            StoreArg = 0x41,    // u32 index; pops value
            StoreSelf = 0x42,   // string; pops value
            StoreGlobal = 0x43, // string; pops value
            StoreField = 0x44,  // string; pops value, then the instance/object
            StoreIndex = 0x45,  // pops value, index, then array
            Return = 0x50,      // pops value
            Pop = 0x51
        }

        /// <summary>
        /// Null means no session. The set is shared by every compile until the session is ended or
        /// replaced.
        /// </summary>
        private static HashSet<string> ms_assets;

        public static bool SessionLoaded => ms_assets != null;

        /// <summary>
        /// Starts the debugger's use of the compiler. It runs inside the IDE, so the path of the
        /// build's asset compiler is not needed; any session from an earlier run ends.
        /// </summary>
        public static void Initialise(string _assetCompilerPath)
        {
            QuitSession();
        }

        /// <summary>
        /// Reads the project's asset names (the .yyp's resources list). Without a readable project
        /// no session starts and nothing compiles.
        /// </summary>
        public static void InitSession(string _projectFile)
        {
            try
            {
                JObject project = JObject.Parse(File.ReadAllText(_projectFile));
                // Takes resources[*].id.name and skips entries without a name; a project with no
                // resources array still starts a session, but with no assets. A resource whose id
                // name is "obj_a" makes the bare name obj_a compile to PushAsset.
                var names = project["resources"]?.Select(_r => (string)_r["id"]?["name"]).Where(_n => _n != null) ?? Enumerable.Empty<string>();
                ms_assets = new HashSet<string>(names);
            }
            catch (Exception e)
            {
                Console.WriteLine("VMCompiler: no session for {0}: {1}", _projectFile, e.Message);
                ms_assets = null;
            }
        }

        public static void QuitSession()
        {
            ms_assets = null;
        }

        public static KeyValuePair<MemoryStream, int> CompileExpression(string _name, string _expression, List<string> _locals)
        {
            return Compile(_name, _expression, _locals, false);
        }

        public static KeyValuePair<MemoryStream, int> CompileStatement(string _name, string _statement, List<string> _locals)
        {
            return Compile(_name, _statement, _locals, true);
        }

        private static KeyValuePair<MemoryStream, int> Compile(string _name, string _source, List<string> _locals, bool _statements)
        {
            var stream = new MemoryStream();
            // The writer leaves the stream open, so the returned stream is still usable once the
            // writer is no longer used.
            var w = new BinaryWriter(stream, Encoding.UTF8, true);
            if (!SessionLoaded)
            {
                WriteError(w, $"{_name}: no compiler session");
                return new KeyValuePair<MemoryStream, int>(stream, 1);
            }
            try
            {
                var compiler = new Compiler(_source, _locals ?? new List<string>());
                if (_statements)
                    compiler.Statements();
                else
                    compiler.ExpressionReturn();

                // Code is written in full only after parsing and emitting have finished, so a
                // parse error leaves the result stream empty.
                byte[] code = compiler.Code.ToArray();
                w.Write(Encoding.UTF8.GetBytes("ok"));
                w.Write((byte)0);
                w.Write((uint)code.Length);
                w.Write(code);
                // GroupBy keeps the order in which slots first appear. Example: locals ["a","b"]
                // and the expression "b + a + b" record uses (1,1), (6,0) and (12,1). Slot 1 is
                // written first, with the name "b" and the offsets 1 and 12; slot 0 follows, with
                // "a" and offset 6.
                var used = compiler.LocalUses.GroupBy(_u => _u.slot).ToList();
                w.Write((uint)used.Count);
                foreach (var group in used)
                {
                    // Every slot came from IndexOf on this same list, so the index is always
                    // valid. When _locals is null no Local node can arise, so this loop writes
                    // nothing.
                    w.Write(Encoding.UTF8.GetBytes(_locals[group.Key]));
                    w.Write((byte)0);
                    w.Write((uint)group.Count());
                    foreach (var use in group)
                    {
                        // The offset counts from the start of the byte code, not from the start of
                        // the result stream.
                        w.Write(use.offset);
                        w.Write((uint)use.slot);
                    }
                }
                w.Flush();
                return new KeyValuePair<MemoryStream, int>(stream, 0);
            }
            catch (FormatException e)
            {
                // The stream is emptied so that it holds only the error.
                stream.SetLength(0);
                WriteError(w, $"{_name}: {e.Message}");
                return new KeyValuePair<MemoryStream, int>(stream, 1);
            }
        }

        private static void WriteError(BinaryWriter _w, string _message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(_message);
            // The length is written as a 4-byte little-endian int ahead of the UTF-8 bytes.
            _w.Write(bytes.Length);
            _w.Write(bytes);
            _w.Flush();
        }

        private abstract class Node { }
        /// <summary>
        /// Constant covers literals, undefined, self, other and assets, told apart by Op; Text
        /// holds the string or the asset name. A bare "global" is marked as PushUndefined with Text
        /// "global" until Postfix turns global.x into a GlobalVar.
        /// </summary>
        private class Constant : Node { public eOp Op; public double Real; public string Text; }
        private class Local : Node { public int Slot; }
        private class Argument : Node { public int Index; }
        private class SelfVar : Node { public string Name; }
        private class GlobalVar : Node { public string Name; }
        private class Field : Node { public Node Target; public string Name; }
        private class Index : Node { public Node Target; public Node Key; }
        private class Call : Node { public string Name; public List<Node> Args; }
        private class Unary : Node { public eOp Op; public Node Operand; }
        private class Binary : Node { public eOp Op; public Node Left, Right; }

        private class Compiler
        {
            /// <summary>
            /// String tokens keep a leading '"' as a marker and have no closing quote, which is how
            /// Primary tells them apart from names.
            /// </summary>
            private readonly List<string> m_tokens;
            private readonly List<string> m_locals;
            private int m_pos;
            public readonly MemoryStream Code = new MemoryStream();
            private readonly BinaryWriter m_w;
            /// <summary>
            /// The code offset of each slot operand, paired with its slot, in the order they were
            /// emitted.
            /// </summary>
            public readonly List<(uint offset, int slot)> LocalUses = new List<(uint, int)>();

            public Compiler(string _source, List<string> _locals)
            {
                m_tokens = Tokenise(_source);
                m_locals = _locals;
                m_w = new BinaryWriter(Code, Encoding.UTF8, true);
            }

            /// <summary>
            /// Null once all tokens are used; parsing methods read this as the end of input.
            /// </summary>
            private string Peek => m_pos < m_tokens.Count ? m_tokens[m_pos] : null;

            private bool Accept(string _token)
            {
                if (Peek != _token)
                    return false;
                ++m_pos;
                return true;
            }

            private void Expect(string _token)
            {
                if (!Accept(_token))
                    throw new FormatException($"expected '{_token}' but found '{Peek ?? "end"}'");
            }

            public void ExpressionReturn()
            {
                Node e = Expression();
                // The whole input must be one expression: "a b" fails with "unexpected 'b'".
                if (Peek != null)
                    throw new FormatException($"unexpected '{Peek}'");
                Emit(e);
                Op(eOp.Return);
            }

            /// <summary>Statements: return [expr], an assignment (=, +=, -=, *=, /=) or an expression.</summary>
            public void Statements()
            {
                while (Peek != null)
                {
                    if (Accept(";"))
                        continue;
                    if (Accept("return"))
                    {
                        // A bare return, at the end or before ';', returns undefined.
                        if (Peek == null || Peek == ";")
                            Op(eOp.PushUndefined);
                        else
                            Emit(Expression());
                        Op(eOp.Return);
                        continue;
                    }
                    Node target = Expression();
                    string assign = Peek;
                    if (assign == "=" || assign == "+=" || assign == "-=" || assign == "*=" || assign == "/=")
                    {
                        ++m_pos;
                        Node value = Expression();
                        if (assign != "=")
                            value = new Binary { Op = assign == "+=" ? eOp.Add : assign == "-=" ? eOp.Sub : assign == "*=" ? eOp.Mul : eOp.Div, Left = target, Right = value };
                        Store(target, value);
                    }
                    else
                    {
                        // An expression statement's value is discarded so that the stack stays
                        // balanced.
                        Emit(target);
                        Op(eOp.Pop);
                    }
                    // Statements must be separated by ';' and the last one may omit it: "a = 1 b =
                    // 2" fails with "expected ';' but found 'b'".
                    if (Peek != null)
                        Expect(";");
                }
                // Running off the end returns undefined; after an explicit return these bytes are
                // never reached.
                Op(eOp.PushUndefined);
                Op(eOp.Return);
            }

            private static readonly Dictionary<string, eOp> ms_binary = new Dictionary<string, eOp>
            {
                { "||", eOp.Or }, { "or", eOp.Or }, { "&&", eOp.And }, { "and", eOp.And },
                { "==", eOp.Eq }, { "!=", eOp.Ne }, { "<", eOp.Lt }, { "<=", eOp.Le }, { ">", eOp.Gt }, { ">=", eOp.Ge },
                { "+", eOp.Add }, { "-", eOp.Sub }, { "*", eOp.Mul }, { "/", eOp.Div }, { "%", eOp.Mod }, { "mod", eOp.Mod }, { "div", eOp.IntDiv }
            };

            /// <summary>
            /// Precedence from lowest to highest, one array per level. Every level is
            /// left-associative, so "a - b - c" parses as (a - b) - c, and "1 + 2 * 3 == 7" as (1 +
            /// (2 * 3)) == 7.
            /// </summary>
            private static readonly string[][] ms_levels =
            {
                new[] { "||", "or" }, new[] { "&&", "and" }, new[] { "==", "!=", "<", "<=", ">", ">=" },
                new[] { "+", "-" }, new[] { "*", "/", "%", "mod", "div" }
            };

            private Node Expression(int _level = 0)
            {
                // Below the last binary level come the unary operators.
                if (_level == ms_levels.Length)
                    return UnaryExpression();
                Node left = Expression(_level + 1);
                while (Peek != null && ms_levels[_level].Contains(Peek))
                {
                    eOp op = ms_binary[m_tokens[m_pos++]];
                    left = new Binary { Op = op, Left = left, Right = Expression(_level + 1) };
                }
                return left;
            }

            private Node UnaryExpression()
            {
                // Unary operators bind tighter than binary ones but looser than postfix: "-a * b"
                // is (-a) * b, and "-a.b" is -(a.b). A unary '+' adds no node.
                if (Accept("-"))
                    return new Unary { Op = eOp.Neg, Operand = UnaryExpression() };
                if (Accept("!") || Accept("not"))
                    return new Unary { Op = eOp.Not, Operand = UnaryExpression() };
                if (Accept("+"))
                    return UnaryExpression();
                return Postfix(Primary());
            }

            private Node Postfix(Node _node)
            {
                while (true)
                {
                    if (Accept("."))
                    {
                        string name = Identifier();
                        // global.x becomes a GlobalVar and self.x a SelfVar, the same as a bare x.
                        // other.x, and a field of any other target, become a Field. Chains build
                        // up from the left: global.a.b is field b of global a.
                        _node = _node is Constant c && c.Op == eOp.PushUndefined && c.Text == "global" ? new GlobalVar { Name = name }
                              : _node is Constant s && s.Op == eOp.PushSelfId ? new SelfVar { Name = name }
                              : new Field { Target = _node, Name = name };
                    }
                    else if (Accept("["))
                    {
                        Node key = Expression();
                        Expect("]");
                        _node = new Index { Target = _node, Key = key };
                    }
                    else
                    {
                        return _node;
                    }
                }
            }

            private string Identifier()
            {
                string token = Peek;
                // A name is any token starting with a letter or '_'. Keywords are not excluded, so
                // "a.return" is read as field "return".
                if (token == null || !(char.IsLetter(token[0]) || token[0] == '_'))
                    throw new FormatException($"expected a name but found '{token ?? "end"}'");
                ++m_pos;
                return token;
            }

            private Node Primary()
            {
                // The order of checks decides what a name means: parentheses, string, number,
                // keywords, call, local, argumentN, asset, and finally a self variable. A local
                // therefore hides an asset or argument of the same name.
                string token = Peek ?? throw new FormatException("unexpected end");
                if (Accept("("))
                {
                    Node inner = Expression();
                    Expect(")");
                    return inner;
                }
                if (token[0] == '"')
                {
                    ++m_pos;
                    return new Constant { Op = eOp.PushString, Text = token.Substring(1) };
                }
                // A number starts with a digit, with '$', or with '.' followed by more characters
                // (".5").
                if (char.IsDigit(token[0]) || token[0] == '$' || (token[0] == '.' && token.Length > 1))
                {
                    ++m_pos;
                    return new Constant { Op = eOp.PushReal, Real = Number(token) };
                }

                string name = Identifier();
                switch (name)
                {
                    case "true": return new Constant { Op = eOp.PushReal, Real = 1 };
                    case "false": return new Constant { Op = eOp.PushReal, Real = 0 };
                    case "noone": return new Constant { Op = eOp.PushReal, Real = -4 };
                    case "undefined": return new Constant { Op = eOp.PushUndefined };
                    case "global": return new Constant { Op = eOp.PushUndefined, Text = "global" };
                    case "self": return new Constant { Op = eOp.PushSelfId };
                    case "other": return new Constant { Op = eOp.PushOtherId };
                }
                if (Accept("("))
                {
                    var args = new List<Node>();
                    if (!Accept(")"))
                    {
                        // Arguments are separated by commas; a trailing comma fails, so "f(a,)"
                        // gives "expected a name but found ')'".
                        do { args.Add(Expression()); } while (Accept(","));
                        Expect(")");
                    }
                    return new Call { Name = name, Args = args };
                }
                int slot = m_locals.IndexOf(name);
                if (slot >= 0)
                    return new Local { Slot = slot };
                // NumberStyles.None accepts digits only, so "argument3" is argument 3. "argument"
                // on its own or "argument_x" falls through to the asset and self-variable checks.
                if (name.StartsWith("argument") && int.TryParse(name.Substring("argument".Length), NumberStyles.None, CultureInfo.InvariantCulture, out int index))
                    return new Argument { Index = index };
                if (ms_assets.Contains(name))
                    return new Constant { Op = eOp.PushAsset, Text = name };
                return new SelfVar { Name = name };
            }

            private static double Number(string _token)
            {
                // "$ff" gives 255 and "0x10" gives 16, both read as 64-bit hex; anything else is
                // parsed as an invariant-culture double, so "1.5e3" gives 1500.
                if (_token.StartsWith("$"))
                    return Convert.ToInt64(_token.Substring(1), 16);
                if (_token.StartsWith("0x") || _token.StartsWith("0X"))
                    return Convert.ToInt64(_token.Substring(2), 16);
                if (double.TryParse(_token, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    return value;
                throw new FormatException($"bad number '{_token}'");
            }

            private static List<string> Tokenise(string _source)
            {
                var tokens = new List<string>();
                int i = 0;
                while (i < _source.Length)
                {
                    char c = _source[i];
                    // Whitespace is skipped. A '//' comment is skipped up to its newline, which
                    // the next pass then skips as whitespace.
                    if (char.IsWhiteSpace(c))
                    {
                        ++i;
                    }
                    else if (c == '/' && i + 1 < _source.Length && _source[i + 1] == '/')
                    {
                        while (i < _source.Length && _source[i] != '\n') ++i;
                    }
                    else if (c == '"' || c == '\'')
                    {
                        // Either quote kind opens a string, and only the same kind closes it. The
                        // token is stored with a leading '"' marker in either case.
                        var sb = new StringBuilder("\"");
                        ++i;
                        while (i < _source.Length && _source[i] != c)
                        {
                            if (_source[i] == '\\' && i + 1 < _source.Length)
                            {
                                char e = _source[++i];
                                // \n, \t and \r become control characters; any other escaped
                                // character is kept as it is, so \" gives " and \\ gives \.
                                sb.Append(e == 'n' ? '\n' : e == 't' ? '\t' : e == 'r' ? '\r' : e);
                            }
                            else
                            {
                                sb.Append(_source[i]);
                            }
                            ++i;
                        }
                        // The input ended before the closing quote.
                        if (i >= _source.Length)
                            throw new FormatException("unterminated string");
                        ++i;
                        tokens.Add(sb.ToString());
                    }
                    else if (char.IsLetterOrDigit(c) || c == '_' || c == '$' || (c == '.' && i + 1 < _source.Length && char.IsDigit(_source[i + 1])))
                    {
                        // Names and numbers are scanned alike, but '.' continues only a number
                        // (one starting with a digit, '$' or '.'). So "a.b" splits into a, '.', b,
                        // while "1.5" stays one token.
                        int start = i++;
                        bool number = char.IsDigit(c) || c == '$' || c == '.';
                        while (i < _source.Length && (char.IsLetterOrDigit(_source[i]) || _source[i] == '_' || (number && _source[i] == '.')))
                            ++i;
                        tokens.Add(_source.Substring(start, i - start));
                    }
                    else
                    {
                        // Two-character operators are matched first, so "<=" is not split into '<'
                        // and '='.
                        string two = i + 1 < _source.Length ? _source.Substring(i, 2) : null;
                        if (two != null && new[] { "==", "!=", "<=", ">=", "&&", "||", "+=", "-=", "*=", "/=" }.Contains(two))
                        {
                            tokens.Add(two);
                            i += 2;
                        }
                        else if ("+-*/%<>=!().,;[]".IndexOf(c) >= 0)
                        {
                            // Single-character operators; any other character (for example '{' or
                            // a lone '&') fails.
                            tokens.Add(c.ToString());
                            ++i;
                        }
                        else
                        {
                            throw new FormatException($"unexpected '{c}'");
                        }
                    }
                }
                return tokens;
            }

            private void Op(eOp _op) => m_w.Write((byte)_op);

            private void Text(string _s)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(_s);
                m_w.Write((uint)bytes.Length);
                m_w.Write(bytes);
            }

            private void Slot(int _slot)
            {
                // Flush so that Position counts every byte written through the writer; the
                // recorded offset is where the slot operand begins.
                m_w.Flush();
                LocalUses.Add(((uint)Code.Position, _slot));
                m_w.Write((uint)_slot);
            }

            private void Emit(Node _node)
            {
                switch (_node)
                {
                    case Constant c:
                        // "global" without a following .name cannot be emitted.
                        if (c.Op == eOp.PushUndefined && c.Text == "global")
                            throw new FormatException("'global' needs a variable name");
                        Op(c.Op);
                        // PushReal writes an 8-byte double and PushString and PushAsset a
                        // length-prefixed UTF-8 name; undefined, self and other take no operand.
                        if (c.Op == eOp.PushReal) m_w.Write(c.Real);
                        else if (c.Op == eOp.PushString || c.Op == eOp.PushAsset) Text(c.Text);
                        break;
                    case Local l: Op(eOp.PushLocal); Slot(l.Slot); break;
                    case Argument a: Op(eOp.PushArg); m_w.Write((uint)a.Index); break;
                    case SelfVar s: Op(eOp.PushSelf); Text(s.Name); break;
                    case GlobalVar g: Op(eOp.PushGlobal); Text(g.Name); break;
                    // The target is pushed first; PushField pops it.
                    case Field f: Emit(f.Target); Op(eOp.PushField); Text(f.Name); break;
                    // The array is pushed before the index, because PushIndex pops the index
                    // first.
                    case Index x: Emit(x.Target); Emit(x.Key); Op(eOp.PushIndex); break;
                    case Call call:
                        foreach (Node arg in call.Args) Emit(arg);
                        // The arguments are pushed first to last, then the name and the argument
                        // count follow the opcode.
                        Op(eOp.Call); Text(call.Name); m_w.Write((uint)call.Args.Count);
                        break;
                    case Unary u: Emit(u.Operand); Op(u.Op); break;
                    // Left before right: "a - 1" emits PushSelf "a", PushReal 1, Sub.
                    case Binary b: Emit(b.Left); Emit(b.Right); Op(b.Op); break;
                }
            }

            private void Store(Node _target, Node _value)
            {
                switch (_target)
                {
                    // The value is always pushed before the store opcode, because every store pops
                    // it.
                    case Local l: Emit(_value); Op(eOp.StoreLocal); Slot(l.Slot); break;
                    case Argument a: Emit(_value); Op(eOp.StoreArg); m_w.Write((uint)a.Index); break;
                    case SelfVar s: Emit(_value); Op(eOp.StoreSelf); Text(s.Name); break;
                    case GlobalVar g: Emit(_value); Op(eOp.StoreGlobal); Text(g.Name); break;
                    // Target then value, to match StoreField popping the value and then the
                    // instance; for an index the order is array, key, value.
                    case Field f: Emit(f.Target); Emit(_value); Op(eOp.StoreField); Text(f.Name); break;
                    case Index x: Emit(x.Target); Emit(x.Key); Emit(_value); Op(eOp.StoreIndex); break;
                    // Constants, calls, unary and binary nodes cannot be assigned: "f() = 1" and
                    // "self = 3" both fail here.
                    default: throw new FormatException("cannot assign to this");
                }
            }

        }
    }
}
