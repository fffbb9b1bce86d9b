// Stand-in for the Feather GML engine: the GML parser. Builds the syntax tree from tokens and
// reports syntax errors as lint errors at the offending token, then carries on after the statement.
using System.Globalization;
using System.Text;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Expressions.Statements;

namespace DalroMex.Feather.GML.Parser;

public sealed class Parser
{
    private sealed class SyntaxError : Exception
    {
        public SyntaxError() : base("syntax error") { }
    }

    private readonly List<Token> tokens = new();
    private readonly LintMessageCollection messages;
    private int pos;

    /// <summary>The comments met in the input, in order (the doc comments above functions come from here).</summary>
    public List<Token> Comments { get; } = new();

    public Parser(IEnumerable<Token> input, LintMessageCollection messages)
    {
        this.messages = messages;
        // The input may never end by itself (a macro body enumerator repeats End), so stop at the first End.
        foreach (Token t in input)
        {
            if (t.Type == TokenType.Comment) { Comments.Add(t); continue; }
            tokens.Add(t);
            if (t.Type == TokenType.End) break;
        }
        if (tokens.Count == 0 || tokens[^1].Type != TokenType.End)
        {
            Token last = tokens.Count > 0 ? tokens[^1] : null;
            tokens.Add(new Token(TokenType.End, null, "", last?.Resource, last?.Line ?? 1, (last?.Column ?? 0) + (last?.Value?.Length ?? 0), 0));
        }
    }

    private Token Current => tokens[pos];
    private Token Previous => tokens[Math.Max(0, pos - 1)];
    private Token PeekAt(int offset) => tokens[Math.Min(tokens.Count - 1, pos + offset)];
    private bool Is(TokenType type) => Current.Type == type;

    private Token Next()
    {
        Token t = Current;
        if (pos < tokens.Count - 1) pos++;
        return t;
    }

    private bool Accept(TokenType type)
    {
        if (!Is(type)) return false;
        Next();
        return true;
    }

    private Token Expect(TokenType type, string what)
    {
        if (Is(type)) return Next();
        Error($"Expected {what} but found {Describe(Current)}", Current);
        throw new SyntaxError();
    }

    private static string Describe(Token t) => t.Type == TokenType.End ? "end of script" : $"'{t.Value}'";

    private void Error(string text, Token at) => messages?.Add(new LintMessage(LintType.Error, "GM1100", text, at, null));

    // ---------------------------------------------------------------- statements

    public ScriptExpression ParseScript()
    {
        Token first = Current;
        var list = new List<Expression>();
        while (!Is(TokenType.End))
        {
            Expression statement = ParseStatementSafe(false);
            if (statement != null) list.Add(statement);
        }
        list.Add(new EndOfScriptExpression(Current));
        var script = new ScriptExpression(first, list) { EndToken = Current };
        return script;
    }

    /// <summary>Parses one expression (the inside of a template string's braces).</summary>
    internal Expression ParseSingleExpression()
    {
        try { return ParseExpression(); }
        catch (SyntaxError) { return null; }
    }

    private Expression ParseStatementSafe(bool inBlock)
    {
        int start = pos;
        try
        {
            return ParseStatement();
        }
        catch (SyntaxError)
        {
            // skip the rest of the broken statement: up to a ';', a '}' that closes the block, or a new line
            int errorLine = Current.Line;
            if (pos == start) Next();
            while (!Is(TokenType.End))
            {
                if (Accept(TokenType.Semicolon)) break;
                if (Is(TokenType.RightBrace)) { if (!inBlock) Next(); break; }
                if (Current.Line > errorLine && pos > start) break;
                Next();
            }
            return null;
        }
    }

    private T Span<T>(Token start, T expression) where T : Expression
    {
        expression.StartToken = start;
        expression.EndToken = Previous;
        return expression;
    }

    private Expression ParseStatement()
    {
        Token start = Current;
        switch (start.Type)
        {
            case TokenType.Semicolon: Next(); return new EmptyExpression(start);
            case TokenType.LeftBrace: return ParseBlock();
            case TokenType.Region: Next(); return new EmptyExpression(start);
            case TokenType.Macro: Next(); return ParseMacro(start);
            case TokenType.Var: return Span(start, ParseVar(VarExpression.VarDeclType.Local));
            case TokenType.GlobalVar: return Span(start, ParseVar(VarExpression.VarDeclType.Global));
            case TokenType.Static: return Span(start, ParseVar(VarExpression.VarDeclType.Static));
            case TokenType.If:
            {
                Next();
                Expression cond = ParseExpression();
                Accept(TokenType.Then);
                Expression then = ParseBody();
                Expression @else = Accept(TokenType.Else) ? ParseBody() : null;
                return Span(start, new IfExpression(start, cond, then, @else));
            }
            case TokenType.While:
            {
                Next();
                Expression cond = ParseExpression();
                Accept(TokenType.Do);
                return Span(start, new WhileExpression(start, cond, ParseBody()));
            }
            case TokenType.Repeat:
            {
                Next();
                Expression cond = ParseExpression();
                return Span(start, new RepeatExpression(start, cond, ParseBody()));
            }
            case TokenType.With:
            {
                Next();
                Expression capture = ParseExpression();
                Accept(TokenType.Do);
                return Span(start, new WithExpression(start, capture, ParseBody()));
            }
            case TokenType.Do:
            {
                Next();
                Expression body = ParseBody();
                Expect(TokenType.Until, "'until'");
                Expression cond = ParseExpression();
                Accept(TokenType.Semicolon);
                return Span(start, new DoUntilExpression(start, body, cond));
            }
            case TokenType.For:
            {
                Next();
                Expect(TokenType.LeftParen, "'('");
                Expression init = Is(TokenType.Semicolon) ? null : ParseSimpleStatement();
                Expect(TokenType.Semicolon, "';'");
                Expression cond = Is(TokenType.Semicolon) ? null : ParseExpression();
                Expect(TokenType.Semicolon, "';'");
                Expression step = Is(TokenType.RightParen) ? null : ParseSimpleStatement();
                Expect(TokenType.RightParen, "')'");
                return Span(start, new ForExpression(start, init, cond, step, ParseBody()));
            }
            case TokenType.Switch: return Span(start, ParseSwitch());
            case TokenType.Return:
            {
                Next();
                Expression body = Is(TokenType.Semicolon) || Is(TokenType.RightBrace) || Is(TokenType.End) ? null : ParseExpression();
                Accept(TokenType.Semicolon);
                return Span(start, new ReturnExpression(start, body));
            }
            case TokenType.Break: Next(); Accept(TokenType.Semicolon); return Span(start, new BreakExpression(start));
            case TokenType.Continue: Next(); Accept(TokenType.Semicolon); return Span(start, new ContinueExpression(start));
            case TokenType.Exit: Next(); Accept(TokenType.Semicolon); return Span(start, new ExitExpression(start));
            case TokenType.Throw:
            {
                Next();
                Expression value = ParseExpression();
                Accept(TokenType.Semicolon);
                return Span(start, new ThrowExpression(start, value));
            }
            case TokenType.Delete:
            {
                Next();
                Expression value = ParseExpression();
                Accept(TokenType.Semicolon);
                return Span(start, new DeleteExpression(start, value));
            }
            case TokenType.Try:
            {
                Next();
                Expression @try = ParseBlock();
                Token catchVariable = null;
                Expression @catch = null, @finally = null;
                if (Accept(TokenType.Catch))
                {
                    if (Accept(TokenType.LeftParen))
                    {
                        catchVariable = Expect(TokenType.Identifier, "a name");
                        Expect(TokenType.RightParen, "')'");
                    }
                    @catch = ParseBlock();
                }
                if (Accept(TokenType.Finally)) @finally = ParseBlock();
                return Span(start, new TryCatchFinallyExpression(start, @try, catchVariable, @catch, @finally));
            }
            case TokenType.Enum: return Span(start, ParseEnum());
            case TokenType.Function when PeekAt(1).Type == TokenType.Identifier:
            {
                Expression function = ParseFunction();
                Accept(TokenType.Semicolon);
                return function;
            }
            case TokenType.RightBrace:
                Error($"Unexpected {Describe(start)}", start);
                throw new SyntaxError();
        }

        Expression statement = ParseSimpleStatement();
        Accept(TokenType.Semicolon);
        return statement;
    }

    /// <summary>An expression statement: an assignment, a call, ++/--, or a var declaration (in for).</summary>
    private Expression ParseSimpleStatement()
    {
        Token start = Current;
        if (Is(TokenType.Var)) return Span(start, ParseVar(VarExpression.VarDeclType.Local));
        Expression expression = ParseExpression();
        if (expression is IdentifierExpression or AccessorExpression or ArrayExpression || expression is BinaryOperatorExpression { Operator: TokenType.Dot })
        {
            // a bare name is no statement: GML expects an assignment or a call here
            Error($"Expected an assignment or a call after {Describe(expression.EndToken ?? expression.Token)}", Current.Type == TokenType.End ? expression.Token : Current);
            throw new SyntaxError();
        }
        return expression;
    }

    private Expression ParseBody()
    {
        Expression body = ParseStatementSafe(true);
        return body ?? new EmptyExpression(Previous);
    }

    private BlockExpression ParseBlock()
    {
        Token start = Expect(TokenType.LeftBrace, "'{'");
        var list = new List<Expression>();
        while (!Is(TokenType.RightBrace))
        {
            if (Is(TokenType.End))
            {
                Error($"Expected '}}' to close the block opened at line {start.Line}", Current);
                break;
            }
            Expression statement = ParseStatementSafe(true);
            if (statement != null) list.Add(statement);
        }
        Accept(TokenType.RightBrace);
        return Span(start, new BlockExpression(start, list));
    }

    private VarExpression ParseVar(VarExpression.VarDeclType type)
    {
        Token keyword = Next();
        var declarations = new List<VarExpression.Declaration>();
        do
        {
            Token name = Expect(TokenType.Identifier, "a variable name");
            Expression initializer = null;
            if (type != VarExpression.VarDeclType.Global && Accept(TokenType.EqualsSign))
                initializer = ParseExpression(2);
            declarations.Add(new VarExpression.Declaration(name, initializer));
        }
        while (Accept(TokenType.Comma));
        Accept(TokenType.Semicolon);
        return new VarExpression(keyword, type, declarations);
    }

    private SwitchExpression ParseSwitch()
    {
        Token keyword = Next();
        Expression value = ParseExpression();
        Expect(TokenType.LeftBrace, "'{'");
        var branches = new List<SwitchExpression.Branch>();
        while (!Is(TokenType.RightBrace) && !Is(TokenType.End))
        {
            var conditionals = new List<SwitchExpression.BranchConditional>();
            while (Is(TokenType.Case) || Is(TokenType.Default))
            {
                Token caseToken = Next();
                Expression caseValue = caseToken.Type == TokenType.Case ? ParseExpression(3) : null;
                Expect(TokenType.Colon, "':'");
                conditionals.Add(new SwitchExpression.BranchConditional(caseToken, caseValue));
            }
            if (conditionals.Count == 0)
            {
                Error($"Expected 'case' or 'default' but found {Describe(Current)}", Current);
                throw new SyntaxError();
            }
            Token bodyStart = Current;
            var body = new List<Expression>();
            while (!Is(TokenType.Case) && !Is(TokenType.Default) && !Is(TokenType.RightBrace) && !Is(TokenType.End))
            {
                Expression statement = ParseStatementSafe(true);
                if (statement != null) body.Add(statement);
            }
            branches.Add(new SwitchExpression.Branch(conditionals, Span(bodyStart, new BlockExpression(bodyStart, body))));
        }
        Expect(TokenType.RightBrace, "'}'");
        return new SwitchExpression(keyword, value, branches);
    }

    private EnumExpression ParseEnum()
    {
        Token keyword = Next();
        Token name = Expect(TokenType.Identifier, "an enum name");
        Expect(TokenType.LeftBrace, "'{'");
        var declarations = new List<EnumExpression.Declaration>();
        while (!Is(TokenType.RightBrace))
        {
            Token member = Expect(TokenType.Identifier, "an enum member");
            Expression initializer = Accept(TokenType.EqualsSign) ? ParseExpression(3) : null;
            declarations.Add(new EnumExpression.Declaration(member, initializer));
            if (!Accept(TokenType.Comma)) break;
        }
        Expect(TokenType.RightBrace, "'}'");
        return new EnumExpression(keyword, name, declarations);
    }

    private Expression ParseMacro(Token directive)
    {
        // "#macro [config:]NAME body": the parts are lexed again at their own positions
        const int skip = 6;
        var sub = new Tokenizer(directive.Value.Substring(skip), directive.Resource, null, null, directive.Line, directive.Column + skip)
            .Tokens.Where(t => t.Type is not TokenType.End and not TokenType.Comment and not TokenType.Unknown).ToList();
        if (sub.Count == 0 || sub[0].Type != TokenType.Identifier)
        {
            Error("Expected a macro name after #macro", directive);
            return new EmptyExpression(directive);
        }
        Token config = null, name = sub[0];
        int bodyStart = 1;
        if (sub.Count >= 3 && sub[1].Type == TokenType.Colon && sub[2].Type == TokenType.Identifier)
        {
            config = sub[0];
            name = sub[2];
            bodyStart = 3;
        }
        var macro = new MacroExpression(directive, config, name, sub.Skip(bodyStart).ToList());
        return macro;
    }

    private FunctionExpression ParseFunction()
    {
        Token keyword = Expect(TokenType.Function, "'function'");
        Token name = Is(TokenType.Identifier) ? Next() : null;
        Expect(TokenType.LeftParen, "'('");
        var parameters = new List<FunctionExpression.Parameter>();
        while (!Is(TokenType.RightParen))
        {
            Token parameter = Expect(TokenType.Identifier, "a parameter name");
            Expression initializer = Accept(TokenType.EqualsSign) ? ParseExpression(3) : null;
            parameters.Add(new FunctionExpression.Parameter(parameter, initializer));
            if (!Accept(TokenType.Comma)) break;
        }
        Expect(TokenType.RightParen, "')'");
        CallExpression @base = null;
        if (Accept(TokenType.Colon))
        {
            Token parentName = Expect(TokenType.Identifier, "a parent constructor");
            Expression call = ParsePostfix(new IdentifierExpression(parentName));
            @base = call as CallExpression;
            if (@base == null)
            {
                Error("Expected a call to the parent constructor", parentName);
                throw new SyntaxError();
            }
        }
        bool isConstructor = Accept(TokenType.Constructor);
        BlockExpression body = ParseBlock();
        return Span(keyword, new FunctionExpression(keyword, name, parameters, @base, isConstructor, body));
    }

    // ---------------------------------------------------------------- expressions

    private static int Precedence(TokenType type) => type switch
    {
        TokenType.EqualsSign or TokenType.PlusEquals or TokenType.MinusEquals or TokenType.MultiplyEquals or TokenType.DivideEquals
            or TokenType.ModuloEquals or TokenType.BitwiseXOrEquals or TokenType.BitwiseAndEquals or TokenType.BitwiseOrEquals
            or TokenType.BitShiftLeftEquals or TokenType.BitShiftRightEquals or TokenType.NullCoalesceEquals => 1,
        TokenType.QuestionMark => 2,
        TokenType.NullCoalesce => 3,
        TokenType.Or => 4,
        TokenType.Xor => 5,
        TokenType.And => 6,
        TokenType.EqualTo or TokenType.NotEqualTo or TokenType.LessThan or TokenType.LessThanOrEqualTo
            or TokenType.GreaterThan or TokenType.GreaterThanOrEqualTo => 7,
        TokenType.BitwiseOr => 8,
        TokenType.BitwiseXOr => 9,
        TokenType.BitwiseAnd => 10,
        TokenType.BitShiftLeft or TokenType.BitShiftRight => 11,
        TokenType.Addition or TokenType.Subtraction => 12,
        TokenType.Multiplication or TokenType.Division or TokenType.Div or TokenType.Modulo => 13,
        _ => 0,
    };

    private Expression ParseExpression(int minPrecedence = 1)
    {
        Token start = Current;
        Expression left = ParseUnary();
        while (true)
        {
            Token op = Current;
            int precedence = Precedence(op.Type);
            if (precedence == 0 || precedence < minPrecedence) break;
            Next();
            if (op.Type == TokenType.QuestionMark)
            {
                Expression then = ParseExpression(2);
                Expect(TokenType.Colon, "':'");
                Expression @else = ParseExpression(2);
                left = Span(start, new TernaryExpression(op, left, then, @else));
                continue;
            }
            // assignments are right-associative, the rest left-associative
            Expression right = ParseExpression(precedence == 1 ? 1 : precedence + 1);
            left = Span(start, new BinaryOperatorExpression(op, left, right));
        }
        return left;
    }

    private Expression ParseUnary()
    {
        Token start = Current;
        switch (start.Type)
        {
            case TokenType.Not:
            case TokenType.Subtraction:
            case TokenType.Addition:
            case TokenType.BitwiseNot:
            case TokenType.Increment:
            case TokenType.Decrement:
                Next();
                return Span(start, new PrefixOperatorExpression(start, ParseUnary()));
            case TokenType.New:
            {
                Next();
                Token name = Expect(TokenType.Identifier, "a constructor name");
                Expression call = ParsePostfix(new IdentifierExpression(name));
                if (call is not CallExpression)
                {
                    Error("Expected '(' after the constructor name", Current);
                    throw new SyntaxError();
                }
                return Span(start, new NewExpression(start, call));
            }
        }
        return ParsePostfix(ParsePrimary());
    }

    private Expression ParsePostfix(Expression left)
    {
        Token start = left.StartToken ?? left.Token;
        while (true)
        {
            Token t = Current;
            switch (t.Type)
            {
                case TokenType.Dot:
                {
                    Next();
                    Token member = Expect(TokenType.Identifier, "a member name");
                    left = Span(start, new BinaryOperatorExpression(t, left, new IdentifierExpression(member)));
                    continue;
                }
                case TokenType.LeftParen:
                {
                    Next();
                    var arguments = new List<Expression>();
                    while (!Is(TokenType.RightParen))
                    {
                        arguments.Add(ParseExpression(2));
                        if (!Accept(TokenType.Comma)) break;
                    }
                    Expect(TokenType.RightParen, "')'");
                    Token functionToken = left switch
                    {
                        IdentifierExpression id => id.Token,
                        BinaryOperatorExpression { Operator: TokenType.Dot, Right: IdentifierExpression member } => member.Token,
                        _ => left.Token,
                    };
                    left = Span(start, new CallExpression(t, left, arguments, functionToken));
                    continue;
                }
                case TokenType.LeftBracket:
                case TokenType.LeftSoftBracket:
                case TokenType.ForwardSlash:
                case TokenType.Not when t.Value == "[#":
                case TokenType.ArrayAccessor:
                case TokenType.StructAccessor:
                {
                    Next();
                    Expression x = ParseExpression(2);
                    Expression y = Accept(TokenType.Comma) ? ParseExpression(2) : null;
                    Expect(TokenType.RightBracket, "']'");
                    left = left is IdentifierExpression { Value: "argument" } && t.Type == TokenType.LeftBracket
                        ? Span(start, new ArrayExpression(t, left, x, y))
                        : Span(start, new AccessorExpression(t, left, x, y));
                    continue;
                }
                case TokenType.Increment:
                case TokenType.Decrement:
                    if (t.Line != Previous.Line) return left;
                    Next();
                    left = Span(start, new PostfixOperatorExpression(t, left));
                    continue;
            }
            return left;
        }
    }

    private Expression ParsePrimary()
    {
        Token t = Current;
        switch (t.Type)
        {
            case TokenType.Number:
                Next();
                return new NumberExpression(t, ParseNumber(t.Value));
            case TokenType.String:
                Next();
                return new StringExpression(t, DecodeString(t.Value), false, Array.Empty<Expression>());
            case TokenType.TemplateString:
                Next();
                return ParseTemplate(t);
            case TokenType.Identifier:
                Next();
                if (t.Value is "true" or "false") return new BooleanExpression(t, t.Value == "true");
                return new IdentifierExpression(t);
            case TokenType.LeftParen:
            {
                Next();
                Expression inner = ParseExpression();
                Expect(TokenType.RightParen, "')'");
                return inner;
            }
            case TokenType.LeftBracket:
            {
                Next();
                var items = new List<Expression>();
                while (!Is(TokenType.RightBracket))
                {
                    items.Add(ParseExpression(2));
                    if (!Accept(TokenType.Comma)) break;
                }
                Expect(TokenType.RightBracket, "']'");
                return Span(t, new ArrayLiteralExpression(t, items));
            }
            case TokenType.LeftBrace:
            {
                Next();
                var definitions = new List<StructLiteralExpression.Definition>();
                while (!Is(TokenType.RightBrace))
                {
                    Token key = Current.Type is TokenType.Identifier or TokenType.String ? Next() : Expect(TokenType.Identifier, "a struct key");
                    Expression value = Accept(TokenType.Colon) ? ParseExpression(2) : null;
                    definitions.Add(new StructLiteralExpression.Definition(key, value));
                    if (!Accept(TokenType.Comma)) break;
                }
                Expect(TokenType.RightBrace, "'}'");
                return Span(t, new StructLiteralExpression(t, definitions));
            }
            case TokenType.Function:
                return ParseFunction();
        }
        Error($"Expected an expression but found {Describe(t)}", t);
        throw new SyntaxError();
    }

    private static double ParseNumber(string text)
    {
        string s = text.Replace("_", "");
        if (s.StartsWith('$')) return Convert.ToInt64(s[1..], 16);
        if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return Convert.ToInt64(s[2..], 16);
        if (s.StartsWith("0b", StringComparison.OrdinalIgnoreCase) && s.Length > 2) return Convert.ToInt64(s[2..], 2);
        return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0;
    }

    /// <summary>Strips the quotes of a string token and decodes its escapes (@-strings are taken as written).</summary>
    private static string DecodeString(string raw)
    {
        if (raw.StartsWith('@')) return raw.Length >= 3 ? raw[2..^1] : "";
        string inner = raw.Length >= 2 && raw.EndsWith('"') ? raw[1..^1] : raw[1..];
        var sb = new StringBuilder(inner.Length);
        for (int i = 0; i < inner.Length; i++)
        {
            char c = inner[i];
            if (c != '\\' || i + 1 >= inner.Length) { sb.Append(c); continue; }
            char e = inner[++i];
            sb.Append(e switch { 'n' => '\n', 't' => '\t', 'r' => '\r', '0' => '\0', _ => e });
        }
        return sb.ToString();
    }

    /// <summary>$"text {expr} text": each {} part is lexed at its own position and parsed as an expression.</summary>
    private StringExpression ParseTemplate(Token t)
    {
        string raw = t.Value;
        var parts = new List<Expression>();
        var text = new StringBuilder();
        int line = t.Line, col = t.Column + 2;
        int end = raw.EndsWith('"') && raw.Length > 2 ? raw.Length - 1 : raw.Length;
        for (int i = 2; i < end; i++)
        {
            char c = raw[i];
            if (c == '{')
            {
                int depth = 1, j = i + 1;
                while (j < end && depth > 0)
                {
                    if (raw[j] == '{') depth++;
                    else if (raw[j] == '}') depth--;
                    j++;
                }
                string inner = raw.Substring(i + 1, Math.Max(0, j - i - 2));
                var sub = new Parser(new Tokenizer(inner, t.Resource, messages, null, line, col + 1), messages);
                Expression part = sub.ParseSingleExpression();
                if (part != null) parts.Add(part);
                text.Append("{}");
                for (; i < j - 1; i++) col = raw[i] == '\n' ? 1 : col + 1;
                if (raw[i] == '\n') { line++; col = 1; } else col++;
                continue;
            }
            text.Append(c);
            if (c == '\n') { line++; col = 1; } else col++;
        }
        return new StringExpression(t, text.ToString(), true, parts);
    }
}
