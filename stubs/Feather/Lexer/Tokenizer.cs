// Stand-in for the Feather GML engine: the GML lexer. Turns script text into tokens with one-based
// line and column, reporting malformed input (unterminated strings and comments, stray characters)
// as lint errors.
using System.Collections;
using System.Text;
using DalroMex.Feather.GML;
using DalroMex.Feather.Rule.Compiler;

namespace DalroMex.Feather.GML.Lexer;

public sealed class Tokenizer : IEnumerable<Token>
{
    private static readonly Dictionary<string, TokenType> Keywords = new()
    {
        ["var"] = TokenType.Var, ["globalvar"] = TokenType.GlobalVar, ["static"] = TokenType.Static,
        ["if"] = TokenType.If, ["then"] = TokenType.Then, ["else"] = TokenType.Else,
        ["while"] = TokenType.While, ["do"] = TokenType.Do, ["until"] = TokenType.Until,
        ["for"] = TokenType.For, ["repeat"] = TokenType.Repeat, ["switch"] = TokenType.Switch,
        ["case"] = TokenType.Case, ["default"] = TokenType.Default, ["break"] = TokenType.Break,
        ["continue"] = TokenType.Continue, ["exit"] = TokenType.Exit, ["return"] = TokenType.Return,
        ["with"] = TokenType.With, ["function"] = TokenType.Function, ["constructor"] = TokenType.Constructor,
        ["new"] = TokenType.New, ["delete"] = TokenType.Delete, ["try"] = TokenType.Try,
        ["catch"] = TokenType.Catch, ["finally"] = TokenType.Finally, ["throw"] = TokenType.Throw,
        ["enum"] = TokenType.Enum, ["begin"] = TokenType.LeftBrace, ["end"] = TokenType.RightBrace,
        ["and"] = TokenType.And, ["or"] = TokenType.Or, ["xor"] = TokenType.Xor, ["not"] = TokenType.Not,
        ["div"] = TokenType.Div, ["mod"] = TokenType.Modulo,
    };

    // longest first, so "<<=" wins over "<<" and "<"
    private static readonly (string Text, TokenType Type)[] Operators =
    [
        ("<<=", TokenType.BitShiftLeftEquals), (">>=", TokenType.BitShiftRightEquals), ("??=", TokenType.NullCoalesceEquals),
        ("[|", TokenType.LeftSoftBracket), ("[?", TokenType.ForwardSlash), ("[#", TokenType.Not),
        ("[@", TokenType.ArrayAccessor), ("[$", TokenType.StructAccessor),
        ("==", TokenType.EqualTo), ("!=", TokenType.NotEqualTo), ("<>", TokenType.NotEqualTo),
        ("<=", TokenType.LessThanOrEqualTo), (">=", TokenType.GreaterThanOrEqualTo),
        ("&&", TokenType.And), ("||", TokenType.Or), ("^^", TokenType.Xor),
        ("<<", TokenType.BitShiftLeft), (">>", TokenType.BitShiftRight), ("??", TokenType.NullCoalesce),
        ("++", TokenType.Increment), ("--", TokenType.Decrement),
        ("+=", TokenType.PlusEquals), ("-=", TokenType.MinusEquals), ("*=", TokenType.MultiplyEquals),
        ("/=", TokenType.DivideEquals), ("%=", TokenType.ModuloEquals), ("^=", TokenType.BitwiseXOrEquals),
        ("&=", TokenType.BitwiseAndEquals), ("|=", TokenType.BitwiseOrEquals),
        ("(", TokenType.LeftParen), (")", TokenType.RightParen), ("[", TokenType.LeftBracket), ("]", TokenType.RightBracket),
        ("{", TokenType.LeftBrace), ("}", TokenType.RightBrace), (",", TokenType.Comma), (";", TokenType.Semicolon),
        (":", TokenType.Colon), ("?", TokenType.QuestionMark), (".", TokenType.Dot), ("=", TokenType.EqualsSign),
        ("<", TokenType.LessThan), (">", TokenType.GreaterThan), ("+", TokenType.Addition), ("-", TokenType.Subtraction),
        ("*", TokenType.Multiplication), ("/", TokenType.Division), ("%", TokenType.Modulo), ("^", TokenType.BitwiseXOr),
        ("&", TokenType.BitwiseAnd), ("|", TokenType.BitwiseOr), ("~", TokenType.BitwiseNot), ("!", TokenType.Not),
    ];

    private readonly string text;
    private readonly FeatherResource resource;
    private readonly LintMessageCollection messages;
    private readonly IReadOnlyDictionary<string, GmlMacro> macros;
    private readonly int firstLine;
    private readonly int firstColumn;
    private List<Token> tokens;

    public Tokenizer(string text, FeatherResource resource, LintMessageCollection messages, IReadOnlyDictionary<string, GmlMacro> macros)
        : this(text, resource, messages, macros, 1, 1)
    {
    }

    /// <summary>Lexes a piece of a larger text (the inside of a template string) that starts at the given position.</summary>
    internal Tokenizer(string text, FeatherResource resource, LintMessageCollection messages, IReadOnlyDictionary<string, GmlMacro> macros, int firstLine, int firstColumn)
    {
        this.text = text ?? "";
        this.resource = resource;
        this.messages = messages;
        this.macros = macros;
        this.firstLine = firstLine;
        this.firstColumn = firstColumn;
    }

    public static bool IsKeyword(string value) => value != null && Keywords.ContainsKey(value);

    /// <summary>All tokens, comments included, ending with one End token.</summary>
    public IReadOnlyList<Token> Tokens => tokens ??= Lex();

    public IEnumerator<Token> GetEnumerator() => Tokens.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private List<Token> Lex()
    {
        var result = new List<Token>();
        int i = 0, line = firstLine, col = firstColumn;

        void Advance(int count)
        {
            for (int k = 0; k < count && i < text.Length; k++, i++)
            {
                if (text[i] == '\n') { line++; col = 1; }
                else col++;
            }
        }

        Token Make(TokenType type, int start, int startLine, int startCol) =>
            new Token(type, null, text.Substring(start, i - start), resource, startLine, startCol, start);

        while (i < text.Length)
        {
            char c = text[i];
            if (char.IsWhiteSpace(c)) { Advance(1); continue; }

            int start = i, sl = line, sc = col;
            char n = i + 1 < text.Length ? text[i + 1] : '\0';

            if (c == '/' && n == '/')
            {
                while (i < text.Length && text[i] != '\n') Advance(1);
                result.Add(Make(TokenType.Comment, start, sl, sc));
            }
            else if (c == '/' && n == '*')
            {
                Advance(2);
                while (i < text.Length && !(text[i] == '*' && i + 1 < text.Length && text[i + 1] == '/')) Advance(1);
                if (i >= text.Length)
                {
                    Token t = Make(TokenType.Comment, start, sl, sc);
                    messages?.Add(new LintMessage(LintType.Error, "GM1000", "Unterminated comment", t, null));
                    result.Add(t);
                }
                else
                {
                    Advance(2);
                    result.Add(Make(TokenType.Comment, start, sl, sc));
                }
            }
            else if (c == '#' && (i == 0 || AtLineStart(start)) && char.IsLetter(n))
            {
                // directive: #macro, #region, #endregion; runs to the end of the line ("\" continues a macro)
                while (i < text.Length && text[i] != '\n')
                {
                    if (text[i] == '\\' && i + 1 < text.Length && (text[i + 1] == '\n' || text[i + 1] == '\r')) Advance(text[i + 1] == '\r' ? 3 : 2);
                    else Advance(1);
                }
                string directive = text.Substring(start, i - start).TrimEnd('\r');
                TokenType type = directive.StartsWith("#macro", StringComparison.Ordinal) ? TokenType.Macro : TokenType.Region;
                result.Add(new Token(type, null, directive, resource, sl, sc, start));
            }
            else if (c == '"' || (c == '@' && (n == '"' || n == '\'')) || (c == '$' && n == '"'))
            {
                bool verbatim = c == '@';
                bool template = c == '$';
                char quote = c == '"' ? '"' : n;
                Advance(c == '"' ? 1 : 2);
                bool closed = false;
                int depth = 0;
                while (i < text.Length)
                {
                    char d = text[i];
                    if (!verbatim && d == '\\') { Advance(2); continue; }
                    if (template && d == '{') depth++;
                    if (template && d == '}' && depth > 0) depth--;
                    if (d == quote && depth == 0) { Advance(1); closed = true; break; }
                    if (d == '\n' && !verbatim && depth == 0) break;
                    Advance(1);
                }
                Token t = Make(template ? TokenType.TemplateString : TokenType.String, start, sl, sc);
                if (!closed)
                    messages?.Add(new LintMessage(LintType.Error, "GM1001", "Unterminated string", t, null));
                result.Add(t);
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(n)) || (c == '$' && IsHex(n)))
            {
                if (c == '$' || (c == '0' && (n == 'x' || n == 'X')))
                {
                    Advance(c == '$' ? 1 : 2);
                    while (i < text.Length && (IsHex(text[i]) || text[i] == '_')) Advance(1);
                }
                else if (c == '0' && (n == 'b' || n == 'B'))
                {
                    Advance(2);
                    while (i < text.Length && (text[i] == '0' || text[i] == '1' || text[i] == '_')) Advance(1);
                }
                else
                {
                    bool dot = false;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '_' || (text[i] == '.' && !dot)))
                    {
                        if (text[i] == '.') dot = true;
                        Advance(1);
                    }
                }
                result.Add(Make(TokenType.Number, start, sl, sc));
            }
            else if (char.IsLetter(c) || c == '_')
            {
                while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) Advance(1);
                Token t = Make(TokenType.Identifier, start, sl, sc);
                if (Keywords.TryGetValue(t.Value, out TokenType kw))
                    t = new Token(kw, null, t.Value, resource, sl, sc, start);
                else if (macros != null && macros.TryGetValue(t.Value, out GmlMacro macro))
                {
                    // expand the macro in place: its body tokens, each pointing back at the name written here
                    foreach (Token body in macro.BodyTokens)
                        result.Add(new Token(body.Type, t, body.Value, body.Resource, body.Line, body.Column, body.Offset));
                    continue;
                }
                result.Add(t);
            }
            else
            {
                TokenType? op = null;
                foreach ((string opText, TokenType opType) in Operators)
                {
                    if (string.CompareOrdinal(text, i, opText, 0, opText.Length) == 0
                        && !(opType == TokenType.StructAccessor && i + 2 < text.Length && IsHex(text[i + 2])))
                    {
                        op = opType;
                        Advance(opText.Length);
                        break;
                    }
                }
                if (op == null)
                {
                    Advance(1);
                    Token bad = Make(TokenType.Unknown, start, sl, sc);
                    messages?.Add(new LintMessage(LintType.Error, "GM1002", $"Unexpected character '{bad.Value}'", bad, null));
                    continue;
                }
                result.Add(Make(op.Value, start, sl, sc));
            }
        }

        result.Add(new Token(TokenType.End, null, "", resource, line, col, i));
        return result;
    }

    private bool AtLineStart(int index)
    {
        for (int k = index - 1; k >= 0; k--)
        {
            if (text[k] == '\n') return true;
            if (text[k] != ' ' && text[k] != '\t') return false;
        }
        return true;
    }

    private static bool IsHex(char c) => char.IsDigit(c) || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
}
