// Stands in for the game's compiled code and the build's debug information (.norravio): the
// project's scripts read from their .gml files and parsed into statements, each script file a
// code block at its own address, each line of code 8 address units apart.
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DebugGame;

/// <summary>A script file: one code block of the game.</summary>
class CodeBlock
{
    public int Index;
    public string Resource = "";
    public ulong Base;
    public string Text = "";
    public List<Stmt> Body = new();
    public List<string> Locals = new();
    public SortedSet<int> CodeLines = new();
    public int LineCount;
    public string Name => "gml_GlobalScript_" + Resource;
    public ulong Address(int _line) => Base + (ulong)(8 * _line);
}

/// <summary>A function declared in a script file; its code lies inside the file's block.</summary>
class Function
{
    public int Index;
    public string Name = "";
    public CodeBlock File = null!;
    public int DeclLine, EndLine;
    public List<string> Params = new();
    public List<Stmt> Body = new();
    public List<string> Locals = new();
    public string DebugName => "gml_Script_" + Name;
    /// <summary>Parameters then the var names: the slots the debugger's compiler numbers.</summary>
    public List<string> Slots => Params.Concat(Locals).ToList();
}

abstract class Stmt { public int Line; }
class ExprStmt : Stmt { public Expr E = null!; }
class VarStmt : Stmt { public string Name = ""; public Expr? Value; }
class AssignStmt : Stmt { public Expr Target = null!; public string Op = "="; public Expr Value = null!; }
class ReturnStmt : Stmt { public Expr? Value; }
class IfStmt : Stmt { public Expr Cond = null!; public List<Stmt> Then = new(); public List<Stmt>? Else; }
class WhileStmt : Stmt { public Expr Cond = null!; public List<Stmt> Body = new(); }
class RepeatStmt : Stmt { public Expr Count = null!; public List<Stmt> Body = new(); }
class ForStmt : Stmt { public Stmt? Init; public Expr Cond = null!; public Stmt? Step; public List<Stmt> Body = new(); }

abstract class Expr { }
class Lit : Expr { public object? Value; }
class Name : Expr { public string Id = ""; }
class GlobalRef : Expr { public string Id = ""; }
class FieldRef : Expr { public Expr Target = null!; public string Id = ""; }
class IndexRef : Expr { public Expr Target = null!; public Expr Key = null!; }
class CallExpr : Expr { public string Fn = ""; public List<Expr> Args = new(); }
class ArrayLit : Expr { public List<Expr> Items = new(); }
class UnaryExpr : Expr { public string Op = ""; public Expr E = null!; }
class BinaryExpr : Expr { public string Op = ""; public Expr L = null!, R = null!; }

/// <summary>
/// The project as the game knows it: objects, rooms, script blocks and functions. Statements sit
/// one a line (several on a line are split at ';'); a block opens with '{' at the end of its
/// header line (or alone on the next line) and closes with '}' on its own line ("} else {" goes
/// on). Supported: var, assignments (= += -= *= /=), calls, return, if/else, while, repeat, for,
/// function declarations.
/// </summary>
class GameCode
{
    public string ProjectName = "";
    public int GameId;
    public List<string> Objects = new();
    public List<string> Rooms = new();
    public Dictionary<string, double> Assets = new();
    public List<CodeBlock> Blocks = new();
    public List<Function> Functions = new();

    public static GameCode Load(string _yyp)
    {
        var code = new GameCode();
        string dir = Path.GetDirectoryName(Path.GetFullPath(_yyp))!;
        JObject project = JObject.Parse(File.ReadAllText(_yyp));
        code.ProjectName = (string?)project["name"] ?? Path.GetFileNameWithoutExtension(_yyp);
        code.GameId = code.ProjectName.Aggregate(17, (_h, _c) => _h * 31 + _c) & 0x7fffffff;
        var kinds = new Dictionary<string, int>();
        foreach (JToken resource in project["resources"] ?? new JArray())
        {
            string name = (string?)resource["id"]?["name"] ?? "";
            string path = (string?)resource["id"]?["path"] ?? "";
            string kind = path.Split('/')[0];
            kinds[kind] = kinds.TryGetValue(kind, out int n) ? n + 1 : 1;
            code.Assets[name] = kinds[kind] - 1;
            if (kind == "objects")
                code.Objects.Add(name);
            else if (kind == "rooms")
                code.Rooms.Add(name);
            else if (kind == "scripts")
            {
                var block = new CodeBlock { Index = code.Blocks.Count, Resource = name, Base = (ulong)(0x100000 * (code.Blocks.Count + 1)) };
                string gml = Path.Combine(dir, Path.GetDirectoryName(path)!, name + ".gml");
                block.Text = File.Exists(gml) ? File.ReadAllText(gml) : "";
                code.Blocks.Add(block);
            }
        }
        foreach (CodeBlock block in code.Blocks)
            new Parser(code, block).ParseFile();
        for (int i = 0; i < code.Functions.Count; ++i)
            code.Functions[i].Index = code.Blocks.Count + i;
        return code;
    }

    public Function? FindFunction(string _name) => Functions.FirstOrDefault(_f => _f.Name == _name);

    /// <summary>
    /// The build's debug information for the debugger: per code block and function its name,
    /// text, size, the VM offsets of its code lines and its local names (see 053's norraVio).
    /// </summary>
    public void WriteNorraVio(string _path)
    {
        var scripts = new List<object>();
        foreach (CodeBlock block in Blocks)
            scripts.Add(new { Name = block.Name, DisplayName = block.Resource, Text = block.Text, VMSize = (ulong)(8 * block.LineCount), Debug = DebugTable(block), Locals = block.Locals, Arguments = new List<string>() });
        foreach (Function fn in Functions)
            scripts.Add(new { Name = fn.DebugName, DisplayName = fn.Name, Text = fn.File.Text, VMSize = (ulong)(8 * (fn.EndLine - fn.DeclLine + 1)), Debug = DebugTable(fn.File), Locals = fn.Slots, Arguments = fn.Params });
        File.WriteAllText(_path, JsonConvert.SerializeObject(new { GameID = GameId, Scripts = scripts }));
    }

    private static List<uint[]> DebugTable(CodeBlock _block)
    {
        var starts = new List<int> { 0 };
        for (int i = 0; i < _block.Text.Length; ++i)
            if (_block.Text[i] == '\n')
                starts.Add(i + 1);
        return _block.CodeLines.Select(_l => new[] { (uint)(8 * _l), (uint)starts[_l] }).ToList();
    }
}

class Parser
{
    private readonly GameCode m_code;
    private readonly CodeBlock m_block;
    private readonly string[] m_lines;
    private int m_at;
    private List<string>? m_locals;

    public Parser(GameCode _code, CodeBlock _block)
    {
        m_code = _code;
        m_block = _block;
        m_lines = _block.Text.Replace("\r\n", "\n").Split('\n');
        _block.LineCount = m_lines.Length;
    }

    private static string Clean(string _line)
    {
        bool quoted = false;
        for (int i = 0; i < _line.Length; ++i)
        {
            if (_line[i] == '"') quoted = !quoted;
            if (!quoted && i + 1 < _line.Length && _line[i] == '/' && _line[i + 1] == '/')
                return _line.Substring(0, i).Trim();
        }
        return _line.Trim();
    }

    public void ParseFile()
    {
        m_locals = m_block.Locals;
        m_block.Body = Block(false);
    }

    /// <summary>Statements up to the closing '}' (consumed) or the end of the file.</summary>
    private List<Stmt> Block(bool _braced)
    {
        var body = new List<Stmt>();
        while (m_at < m_lines.Length)
        {
            int line = m_at;
            string text = Clean(m_lines[m_at]);
            if (text.Length == 0) { ++m_at; continue; }
            if (text.StartsWith("}"))
            {
                if (!_braced) throw Error(line, "unexpected '}'");
                if (text.TrimStart('}').Trim().StartsWith("else")) return body;
                ++m_at;
                return body;
            }
            ++m_at;
            if (text.StartsWith("function "))
            {
                Declare(line, text);
                continue;
            }
            // Only the four keywords below get a compound statement. GameMaker also has switch,
            // with, do/until, break, continue and exit, but here they fall through to Simple. A
            // bare "break", for example, parses as a Name expression rather than a jump.
            string word = new string(text.TakeWhile(char.IsLetter).ToArray());
            if (word is "if" or "while" or "repeat" or "for")
            {
                body.Add(Compound(line, word, text));
                continue;
            }
            foreach (string part in SplitTop(text, ';'))
                if (part.Trim().Length > 0)
                    body.Add(Simple(line, part.Trim()));
        }
        if (_braced) throw Error(m_at, "missing '}'");
        return body;
    }

    /// <summary>The body after a header whose '{' ends the line or stands on the next line.</summary>
    private List<Stmt> Body(int _line, string _header)
    {
        // A header must be followed by a braced block, so a braceless single-statement body throws
        // "expected '{'" here, although GameMaker accepts it. A one-line block such as "if (a) { b
        // = 1; }" also fails: its header does not end with '{', and the next line is not a lone
        // '{'.
        if (!_header.EndsWith("{"))
        {
            while (m_at < m_lines.Length && Clean(m_lines[m_at]).Length == 0) ++m_at;
            if (m_at >= m_lines.Length || Clean(m_lines[m_at]) != "{") throw Error(_line, "expected '{'");
            ++m_at;
        }
        return Block(true);
    }

    private static string Parenthesised(string _text, int _line)
    {
        int open = _text.IndexOf('('), depth = 0;
        if (open < 0) throw Error(_line, "expected '('");
        for (int i = open; i < _text.Length; ++i)
        {
            if (_text[i] == '(') ++depth;
            else if (_text[i] == ')' && --depth == 0) return _text.Substring(open + 1, i - open - 1);
        }
        throw Error(_line, "expected ')'");
    }

    private Stmt Compound(int _line, string _word, string _text)
    {
        string inner = Parenthesised(_text, _line);
        switch (_word)
        {
            case "if":
                var s = new IfStmt { Line = _line, Cond = ParseExpr(inner, _line), Then = Body(_line, _text) };
                if (m_at < m_lines.Length)
                {
                    string next = Clean(m_lines[m_at]);
                    string rest = next.StartsWith("}") ? next.TrimStart('}').Trim() : next;
                    if (rest.StartsWith("else"))
                    {
                        int elseLine = m_at++;
                        rest = rest.Substring(4).Trim();
                        s.Else = rest.StartsWith("if")
                            ? new List<Stmt> { Compound(elseLine, "if", rest) }
                            : Body(elseLine, rest);
                    }
                }
                return s;
            case "while":
                return new WhileStmt { Line = _line, Cond = ParseExpr(inner, _line), Body = Body(_line, _text) };
            case "repeat":
                return new RepeatStmt { Line = _line, Count = ParseExpr(inner, _line), Body = Body(_line, _text) };
            default:
                string[] parts = SplitTop(inner, ';').ToArray();
                if (parts.Length != 3) throw Error(_line, "for needs init; condition; step");
                return new ForStmt
                {
                    Line = _line,
                    Init = parts[0].Trim().Length > 0 ? Simple(_line, parts[0].Trim()) : null,
                    Cond = parts[1].Trim().Length > 0 ? ParseExpr(parts[1], _line) : new Lit { Value = 1.0 },
                    Step = parts[2].Trim().Length > 0 ? Simple(_line, parts[2].Trim()) : null,
                    Body = Body(_line, _text)
                };
        }
    }

    private void Declare(int _line, string _text)
    {
        string name = _text.Substring("function ".Length).Split('(')[0].Trim();
        var fn = new Function { Name = name, File = m_block, DeclLine = _line };
        fn.Params = Parenthesised(_text, _line).Split(',').Select(_p => _p.Split('=')[0].Trim()).Where(_p => _p.Length > 0).ToList();
        List<string>? outer = m_locals;
        m_locals = fn.Locals;
        fn.Body = Body(_line, _text);
        m_locals = outer;
        fn.EndLine = m_at - 1;
        m_code.Functions.Add(fn);
    }

    private Stmt Simple(int _line, string _text)
    {
        m_block.CodeLines.Add(_line);
        if (_text.StartsWith("var "))
        {
            string[] parts = SplitTop(_text.Substring(4), '=').ToArray();
            string name = parts[0].Trim();
            if (!m_locals!.Contains(name)) m_locals.Add(name);
            return new VarStmt { Line = _line, Name = name, Value = parts.Length > 1 ? ParseExpr(string.Join("=", parts.Skip(1)), _line) : null };
        }
        if (_text == "return" || _text.StartsWith("return "))
            return new ReturnStmt { Line = _line, Value = _text.Length > 6 ? ParseExpr(_text.Substring(6), _line) : null };
        var tokens = Lexer.Tokens(_text, _line);
        int depth = 0;
        for (int i = 0; i < tokens.Count; ++i)
        {
            string t = tokens[i];
            if (t is "(" or "[") ++depth;
            else if (t is ")" or "]") --depth;
            else if (depth == 0 && t is "=" or "+=" or "-=" or "*=" or "/=")
                return new AssignStmt { Line = _line, Op = t, Target = new ExprParser(tokens.Take(i).ToList(), _line).Whole(), Value = new ExprParser(tokens.Skip(i + 1).ToList(), _line).Whole() };
        }
        return new ExprStmt { Line = _line, E = new ExprParser(tokens, _line).Whole() };
    }

    private Expr ParseExpr(string _text, int _line)
    {
        m_block.CodeLines.Add(_line);
        return new ExprParser(Lexer.Tokens(_text, _line), _line).Whole();
    }

    private static IEnumerable<string> SplitTop(string _text, char _sep)
    {
        int depth = 0, start = 0;
        bool quoted = false;
        for (int i = 0; i < _text.Length; ++i)
        {
            char c = _text[i];
            if (c == '"') quoted = !quoted;
            else if (quoted) continue;
            else if (c is '(' or '[') ++depth;
            else if (c is ')' or ']') --depth;
            else if (c == _sep && depth == 0 && !(_sep == '=' && i + 1 < _text.Length && _text[i + 1] == '='))
            {
                yield return _text.Substring(start, i - start);
                start = i + 1;
            }
        }
        yield return _text.Substring(start);
    }

    public static FormatException Error(int _line, string _message) => new($"line {_line + 1}: {_message}");
}

static class Lexer
{
    private static readonly string[] ms_two = { "==", "!=", "<=", ">=", "&&", "||", "+=", "-=", "*=", "/=" };

    public static List<string> Tokens(string _text, int _line)
    {
        var tokens = new List<string>();
        int i = 0;
        while (i < _text.Length)
        {
            char c = _text[i];
            if (char.IsWhiteSpace(c)) { ++i; continue; }
            if (c == '"')
            {
                var sb = new StringBuilder("\"");
                for (++i; i < _text.Length && _text[i] != '"'; ++i)
                    sb.Append(_text[i] == '\\' && i + 1 < _text.Length ? (_text[++i] == 'n' ? '\n' : _text[i]) : _text[i]);
                if (i >= _text.Length) throw Parser.Error(_line, "unterminated string");
                ++i;
                tokens.Add(sb.ToString());
            }
            else if (char.IsLetterOrDigit(c) || c == '_' || c == '.' && i + 1 < _text.Length && char.IsDigit(_text[i + 1]))
            {
                int start = i++;
                bool number = !char.IsLetter(c) && c != '_';
                while (i < _text.Length && (char.IsLetterOrDigit(_text[i]) || _text[i] == '_' || number && _text[i] == '.')) ++i;
                tokens.Add(_text.Substring(start, i - start));
            }
            else if (i + 1 < _text.Length && ms_two.Contains(_text.Substring(i, 2)))
            {
                tokens.Add(_text.Substring(i, 2));
                i += 2;
            }
            else if ("+-*/%<>=!().,[]".IndexOf(c) >= 0)
            {
                tokens.Add(c.ToString());
                ++i;
            }
            else throw Parser.Error(_line, $"unexpected '{c}'");
        }
        return tokens;
    }
}

class ExprParser
{
    private readonly List<string> m_tokens;
    private readonly int m_line;
    private int m_pos;

    public ExprParser(List<string> _tokens, int _line)
    {
        m_tokens = _tokens;
        m_line = _line;
    }

    private string? Peek => m_pos < m_tokens.Count ? m_tokens[m_pos] : null;
    private bool Accept(string _t) { if (Peek != _t) return false; ++m_pos; return true; }
    private void Expect(string _t) { if (!Accept(_t)) throw Parser.Error(m_line, $"expected '{_t}'"); }

    public Expr Whole()
    {
        Expr e = Binary(0);
        if (Peek != null) throw Parser.Error(m_line, $"unexpected '{Peek}'");
        return e;
    }

    private static readonly string[][] ms_levels =
    {
        new[] { "||", "or" }, new[] { "&&", "and" }, new[] { "==", "!=", "<", "<=", ">", ">=", "=" },
        new[] { "+", "-" }, new[] { "*", "/", "%", "mod", "div" }
    };

    private Expr Binary(int _level)
    {
        if (_level == ms_levels.Length) return Unary();
        Expr left = Binary(_level + 1);
        while (Peek != null && ms_levels[_level].Contains(Peek))
        {
            string op = m_tokens[m_pos++];
            left = new BinaryExpr { Op = op == "=" ? "==" : op, L = left, R = Binary(_level + 1) };
        }
        return left;
    }

    private Expr Unary()
    {
        if (Accept("-")) return new UnaryExpr { Op = "-", E = Unary() };
        if (Accept("!") || Accept("not")) return new UnaryExpr { Op = "!", E = Unary() };
        Expr e = Primary();
        while (true)
        {
            if (Accept("."))
            {
                string id = m_tokens[m_pos++];
                e = e is Name { Id: "global" } ? new GlobalRef { Id = id } : new FieldRef { Target = e, Id = id };
            }
            else if (Accept("["))
            {
                Expr key = Binary(0);
                Expect("]");
                e = new IndexRef { Target = e, Key = key };
            }
            else return e;
        }
    }

    private Expr Primary()
    {
        string t = Peek ?? throw Parser.Error(m_line, "unexpected end");
        ++m_pos;
        if (t == "(") { Expr e = Binary(0); Expect(")"); return e; }
        if (t == "[")
        {
            var array = new ArrayLit();
            if (!Accept("]")) { do array.Items.Add(Binary(0)); while (Accept(",")); Expect("]"); }
            return array;
        }
        if (t[0] == '"') return new Lit { Value = t.Substring(1) };
        if (char.IsDigit(t[0]) || t[0] == '.') return new Lit { Value = double.Parse(t, CultureInfo.InvariantCulture) };
        switch (t)
        {
            case "true": return new Lit { Value = 1.0 };
            case "false": return new Lit { Value = 0.0 };
            case "undefined": return new Lit { Value = null };
            case "noone": return new Lit { Value = -4.0 };
        }
        if (Accept("("))
        {
            var call = new CallExpr { Fn = t };
            if (!Accept(")")) { do call.Args.Add(Binary(0)); while (Accept(",")); Expect(")"); }
            return call;
        }
        return new Name { Id = t };
    }
}
