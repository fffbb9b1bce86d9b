namespace SolbeTec.GMLParserLibrary;

using System.Text;

/// <summary>
/// The GML lexer (no file declares it; written from its callers: GMLParser, YYGMLAstNode,
/// GMLASTCreator, the 2.2 project conversion and the GMX ScriptFileRewriter). yylex() moves to the
/// next token and leaves its kind in m_tk, its text in m_pTokenString and where it starts in
/// m_posToken. Comments are skipped as tokens but kept: every comment's range goes to m_comments,
/// and each "/// @DnDxxx : value" line becomes a doc entry. A string token's text has no quotes.
/// </summary>
public class GMLLexer
{
    /// <summary>Token kinds above 255; a single-character token is its character code.</summary>
    public enum ELexTypes
    {
        tk_eof = 0,
        tk_equal = 256, tk_nequal, tk_lequal, tk_gequal, tk_lshift, tk_rshift, tk_plusplus, tk_minusminus,
        tk_andand, tk_oror, tk_xorxor, tk_int, tk_plusequal, tk_minusequal, tk_multequal, tk_divequal, tk_modequal,
        tk_lshiftequal, tk_rshiftequal, tk_andequal, tk_orequal, tk_xorequal, tk_name, tk_string, tk_real,
        tk_nullcoalescing, tk_nullcoalescingequal, tk_hash_macro, tk_hash_line, tk_hash_region, tk_hash_endregion,
        tk_repeat, tk_if, tk_then, tk_else, tk_do, tk_until, tk_while, tk_for, tk_break, tk_continue, tk_exit, tk_var,
        tk_globalvar, tk_with, tk_switch, tk_case, tk_default, tk_enum, tk_enumdecl, tk_try, tk_catch, tk_finally,
        tk_throw, tk_static, tk_new, tk_begin, tk_end, tk_delete, tk_error,
    }

    /// <summary>The kinds of "/// @Name : value" doc comment lines (a DnD action's fields and the JSDoc tags).</summary>
    public enum EDocTypes
    {
        Unknown, DnDAction, DnDVersion, DnDHash, DnDParent, DnDArgument, DnDBreakpoint, DnDDisabled, DnDGroup,
        DnDSaveInfo, DnDApplyTo, DnDInput, DnDComment, DnDMaxEntry, Param, Description, Function, Return,
    }

    /// <summary>A stretch of the text: start/end positions and their character indices (end exclusive).</summary>
    public class RangeInfo
    {
        public YYLexPos start;
        public YYLexPos end;
        public int start_index;
        public int end_index;
    }

    public class YYDocEntry
    {
        public EDocTypes Type;
        public string Name;
        public string Value;
        public RangeInfo RI;
    }

    static readonly Dictionary<string, ELexTypes> ms_keywords = new()
    {
        ["repeat"] = ELexTypes.tk_repeat, ["if"] = ELexTypes.tk_if, ["then"] = ELexTypes.tk_then, ["else"] = ELexTypes.tk_else,
        ["do"] = ELexTypes.tk_do, ["until"] = ELexTypes.tk_until, ["while"] = ELexTypes.tk_while, ["for"] = ELexTypes.tk_for,
        ["break"] = ELexTypes.tk_break, ["continue"] = ELexTypes.tk_continue, ["exit"] = ELexTypes.tk_exit,
        ["return"] = ELexTypes.tk_exit, ["var"] = ELexTypes.tk_var, ["globalvar"] = ELexTypes.tk_globalvar,
        ["with"] = ELexTypes.tk_with, ["switch"] = ELexTypes.tk_switch, ["case"] = ELexTypes.tk_case,
        ["default"] = ELexTypes.tk_default, ["enum"] = ELexTypes.tk_enum, ["function"] = ELexTypes.tk_enumdecl,
        ["try"] = ELexTypes.tk_try, ["catch"] = ELexTypes.tk_catch, ["finally"] = ELexTypes.tk_finally,
        ["throw"] = ELexTypes.tk_throw, ["static"] = ELexTypes.tk_static, ["new"] = ELexTypes.tk_new,
        ["begin"] = ELexTypes.tk_begin, ["end"] = ELexTypes.tk_end, ["delete"] = ELexTypes.tk_delete,
        ["and"] = ELexTypes.tk_andand, ["or"] = ELexTypes.tk_oror, ["xor"] = ELexTypes.tk_xorxor,
        ["not"] = (ELexTypes)'!', ["div"] = (ELexTypes)'\\', ["mod"] = (ELexTypes)'%',
    };

    // Longest first, so "<<=" wins over "<<" and "<".
    static readonly (string text, int tk)[] ms_operators =
    {
        ("<<=", (int)ELexTypes.tk_lshiftequal), (">>=", (int)ELexTypes.tk_rshiftequal), ("??=", (int)ELexTypes.tk_nullcoalescingequal),
        ("==", (int)ELexTypes.tk_equal), ("!=", (int)ELexTypes.tk_nequal), ("<>", (int)ELexTypes.tk_nequal),
        ("<=", (int)ELexTypes.tk_lequal), (">=", (int)ELexTypes.tk_gequal), ("<<", (int)ELexTypes.tk_lshift),
        (">>", (int)ELexTypes.tk_rshift), ("++", (int)ELexTypes.tk_plusplus), ("--", (int)ELexTypes.tk_minusminus),
        ("&&", (int)ELexTypes.tk_andand), ("||", (int)ELexTypes.tk_oror), ("^^", (int)ELexTypes.tk_xorxor),
        ("+=", (int)ELexTypes.tk_plusequal), ("-=", (int)ELexTypes.tk_minusequal), ("*=", (int)ELexTypes.tk_multequal),
        ("/=", (int)ELexTypes.tk_divequal), ("%=", (int)ELexTypes.tk_modequal), ("&=", (int)ELexTypes.tk_andequal),
        ("|=", (int)ELexTypes.tk_orequal), ("^=", (int)ELexTypes.tk_xorequal), ("??", (int)ELexTypes.tk_nullcoalescing),
        (":=", '='),
    };

    readonly string m_text;
    readonly StringRef m_name;
    readonly bool m_expandMacros;
    readonly bool m_1x;
    readonly HashSet<string> m_macroNames = new();

    /// <summary>Where the lexer is now (the first character not yet read).</summary>
    public YYLexPos m_pos;
    /// <summary>Where the current token starts.</summary>
    public YYLexPos m_posToken;
    public int m_tk;
    public string m_pTokenString;

    public List<RangeInfo> m_comments = new();
    public List<YYDocEntry> m_docEntries = new();
    public List<YYLexError> m_errors = new();
    /// <summary>Uses of a macro that the text itself defines (#macro), each with where it stands; filled when macros are expanded.</summary>
    public List<KeyValuePair<string, YYLexPos>> macrosExpanded = new();

    /// <summary>_compatible1x (or GMLParser.Compatible1X) reads the older language: strings without escapes.</summary>
    public GMLLexer(string _script, StringRef _name, int _line, int _column, int _index, bool _expandMacros, bool _compatible1x = false)
    {
        m_1x = _compatible1x || GMLParser.Compatible1X;
        m_text = _script ?? string.Empty;
        m_name = _name;
        m_expandMacros = _expandMacros;
        m_pos = new YYLexPos(m_text, _name, _line, _column, _index);
        m_posToken = m_pos;
        m_pTokenString = string.Empty;
    }

    char Peek(int _ahead = 0) => m_pos.m_index + _ahead < m_text.Length ? m_text[m_pos.m_index + _ahead] : '\0';

    void Advance()
    {
        if (m_pos.m_index >= m_text.Length)
            return;
        if (m_text[m_pos.m_index] == '\n')
        {
            m_pos.m_line++;
            m_pos.m_column = 1;
        }
        else
        {
            m_pos.m_column++;
        }
        m_pos.m_index++;
    }

    RangeInfo RangeFrom(YYLexPos _start) => new() { start = _start, end = m_pos, start_index = _start.m_index, end_index = m_pos.m_index };

    /// <summary>Moves to the next token and returns its kind (tk_eof at the end of the text).</summary>
    public int yylex()
    {
        SkipSpaceAndComments();
        m_posToken = m_pos;
        char c = Peek();
        if (c == '\0')
        {
            m_pTokenString = string.Empty;
            return m_tk = (int)ELexTypes.tk_eof;
        }

        if (char.IsLetter(c) || c == '_')
        {
            var sb = new StringBuilder();
            while (char.IsLetterOrDigit(Peek()) || Peek() == '_')
            {
                sb.Append(Peek());
                Advance();
            }
            m_pTokenString = sb.ToString();
            if (ms_keywords.TryGetValue(m_pTokenString, out ELexTypes kw))
                return m_tk = (int)kw;
            if (m_expandMacros && m_macroNames.Contains(m_pTokenString))
                macrosExpanded.Add(new KeyValuePair<string, YYLexPos>(m_pTokenString, m_posToken));
            return m_tk = (int)ELexTypes.tk_name;
        }

        if (char.IsDigit(c) || (c == '.' && char.IsDigit(Peek(1))) || c == '$' || (c == '0' && (Peek(1) == 'x' || Peek(1) == 'X')))
            return m_tk = LexNumber();

        if (c == '"' || c == '\'' || (c == '@' && (Peek(1) == '"' || Peek(1) == '\'')))
            return m_tk = LexString();

        if (c == '#')
            return m_tk = LexDirective();

        foreach (var (text, tk) in ms_operators)
        {
            if (string.CompareOrdinal(m_text, m_pos.m_index, text, 0, text.Length) == 0)
            {
                for (int i = 0; i < text.Length; i++)
                    Advance();
                m_pTokenString = text;
                return m_tk = tk;
            }
        }
        Advance();
        m_pTokenString = c.ToString();
        return m_tk = c;
    }

    int LexNumber()
    {
        var sb = new StringBuilder();
        bool hex = false, real = false;
        if (Peek() == '$' || (Peek() == '0' && (Peek(1) == 'x' || Peek(1) == 'X')))
        {
            hex = true;
            if (Peek() == '$') { sb.Append('$'); Advance(); }
            else { sb.Append("0x"); Advance(); Advance(); }
        }
        while (hex ? Uri.IsHexDigit(Peek()) : (char.IsDigit(Peek()) || (Peek() == '.' && !real && char.IsDigit(Peek(1)))))
        {
            if (Peek() == '.')
                real = true;
            sb.Append(Peek());
            Advance();
        }
        m_pTokenString = sb.ToString();
        return (int)(real ? ELexTypes.tk_real : ELexTypes.tk_int);
    }

    int LexString()
    {
        bool verbatim = Peek() == '@';
        if (verbatim)
            Advance();
        char quote = Peek();
        YYLexPos start = m_pos;
        Advance();
        var sb = new StringBuilder();
        while (Peek() != quote)
        {
            // Older (1.x) GML strings have no escapes and may run over several lines.
            bool plain = verbatim || m_1x;
            if (Peek() == '\0' || (!plain && Peek() == '\n'))
            {
                m_errors.Add(new YYLexError("Error", start, "unterminated string", null));
                m_pTokenString = sb.ToString();
                return (int)ELexTypes.tk_string;
            }
            if (!plain && Peek() == '\\' && Peek(1) != '\0')
            {
                sb.Append(Peek());
                Advance();
            }
            sb.Append(Peek());
            Advance();
        }
        Advance();
        m_pTokenString = sb.ToString();
        return (int)ELexTypes.tk_string;
    }

    /// <summary>#macro NAME value, #region/#endregion text and #line: the rest of the line is the token's text.</summary>
    int LexDirective()
    {
        Advance();
        var word = new StringBuilder();
        while (char.IsLetter(Peek()))
        {
            word.Append(Peek());
            Advance();
        }
        var rest = new StringBuilder();
        while (Peek() != '\n' && Peek() != '\0')
        {
            rest.Append(Peek());
            Advance();
        }
        m_pTokenString = rest.ToString().Trim();
        switch (word.ToString())
        {
            case "macro":
                string name = m_pTokenString.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
                if (name != null)
                    m_macroNames.Add(name.Contains(':') ? name.Substring(name.IndexOf(':') + 1) : name);
                return (int)ELexTypes.tk_hash_macro;
            case "region": return (int)ELexTypes.tk_hash_region;
            case "endregion": return (int)ELexTypes.tk_hash_endregion;
            case "line": return (int)ELexTypes.tk_hash_line;
            default:
                m_errors.Add(new YYLexError("Error", m_posToken, "unknown directive #" + word, null));
                return (int)ELexTypes.tk_error;
        }
    }

    void SkipSpaceAndComments()
    {
        while (true)
        {
            while (Peek() != '\0' && char.IsWhiteSpace(Peek()))
                Advance();
            if (Peek() == '/' && Peek(1) == '/')
            {
                YYLexPos start = m_pos;
                var sb = new StringBuilder();
                while (Peek() != '\n' && Peek() != '\0')
                {
                    sb.Append(Peek());
                    Advance();
                }
                var range = RangeFrom(start);
                m_comments.Add(range);
                AddDocEntry(sb.ToString(), range);
            }
            else if (Peek() == '/' && Peek(1) == '*')
            {
                YYLexPos start = m_pos;
                Advance();
                Advance();
                while (!(Peek() == '*' && Peek(1) == '/') && Peek() != '\0')
                    Advance();
                bool closed = Peek() != '\0';
                if (closed)
                {
                    Advance();
                    Advance();
                }
                var range = RangeFrom(start);
                // A comment left open runs past the end of the text: its end lies beyond the last character.
                if (!closed)
                    range.end_index = m_text.Length + 1;
                m_comments.Add(range);
            }
            else
            {
                return;
            }
        }
    }

    /// <summary>"/// @DnDHash : 1A2B" gives a DnDHash entry with value "1A2B"; other comments add nothing.</summary>
    void AddDocEntry(string _comment, RangeInfo _range)
    {
        if (!_comment.StartsWith("///"))
            return;
        string body = _comment.Substring(3).Trim();
        if (!body.StartsWith("@"))
            return;
        int colon = body.IndexOf(':');
        string name = (colon < 0 ? body.Substring(1) : body.Substring(1, colon - 1)).Trim();
        int space = name.IndexOfAny(new[] { ' ', '\t' });
        string value;
        if (colon >= 0 && space < 0)
        {
            value = body.Substring(colon + 1).Trim();
        }
        else
        {
            // JSDoc style: "@param x text" (no colon before the first word).
            value = space < 0 ? string.Empty : name.Substring(space + 1).Trim() + (colon < 0 ? string.Empty : body.Substring(colon));
            if (space >= 0)
                name = name.Substring(0, space);
        }
        Enum.TryParse(name, true, out EDocTypes type);
        m_docEntries.Add(new YYDocEntry { Type = type, Name = name, Value = value, RI = _range });
    }
}
