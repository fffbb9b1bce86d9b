/*
 * Reads every token up front into m_tokens, so the parser can step back with Rewind, and m_at is
 * the only cursor. Statement and the expression chain (Expression, Ternary, Binary, Unary,
 * Postfix, Primary) form a recursive descent in which each operator or keyword token becomes the
 * parent node of its operands. Take is the only place that consumes tokens, and it logs each name
 * into m_info's references and m_refLog, which Rewind undoes. parseCode or ParseExpression runs
 * the parse, and both end in Finish, which stores the root and the lexer's output.
 */
namespace SolbeTec.GMLParserLibrary;

using T = GMLLexer.ELexTypes;

/// <summary>
/// Builds the syntax tree of a GML text from the lexer's tokens (no file declares it; written
/// from GMLParser, its caller) and collects what the parse finds into m_info: the lexer's
/// comments and doc entries, the names used, the arguments read and the syntax errors. A
/// statement with an error is reported and skipped up to the next ';', '}' or line of its own,
/// so one slip does not hide the rest.
/// </summary>
public class GMLASTCreator
{
    public GMLInfo m_info = new();

    readonly GMLLexer m_lexer;
    readonly string m_funcName;
    readonly bool m_isScript;
    readonly bool m_expandMacros;
    readonly IServicesToGMLASTCreator m_services;
    /// <summary>
    /// Kind, text and position of each token; the last entry is always the eof token added by the
    /// constructor.
    /// </summary>
    readonly List<(int tk, string text, YYLexPos pos)> m_tokens = new();
    int m_at;

    /// <summary>
    /// Thrown to abandon a statement; parseCode and ParseExpression catch it and record an error at
    /// Pos, naming m_funcName.
    /// </summary>
    sealed class ParseError : Exception
    {
        public readonly YYLexPos Pos;
        public ParseError(string _message, YYLexPos _pos) : base(_message) { Pos = _pos; }
    }

    public GMLASTCreator(GMLLexer _lexer, string _funcName, bool _isScript, bool _expandMacros, IServicesToGMLASTCreator _services)
    {
        m_lexer = _lexer;
        m_funcName = _funcName;
        m_isScript = _isScript;
        m_expandMacros = _expandMacros;
        m_services = _services;
        while (m_lexer.yylex() != (int)T.tk_eof)
            m_tokens.Add((m_lexer.m_tk, m_lexer.m_pTokenString, m_lexer.m_posToken));
        // The eof entry carries the lexer's final position, so end-of-code errors point at the end
        // of the text.
        m_tokens.Add(((int)T.tk_eof, string.Empty, m_lexer.m_pos));
    }

    (int tk, string text, YYLexPos pos) Cur => m_tokens[m_at];
    bool Is(int _tk) => Cur.tk == _tk;
    bool Is(char _c) => Cur.tk == _c;
    bool Is(T _tk) => Cur.tk == (int)_tk;

    YYGMLAstNode Take()
    {
        var t = Cur;
        // At the last token (eof) the cursor stays put, so repeated Take calls or Is(eof) checks
        // never run past the list.
        if (m_at < m_tokens.Count - 1)
            m_at++;
        // Every name taken counts as a reference, whether declared or used; m_refLog keeps the
        // order so Rewind can remove the latest ones.
        if (t.tk == (int)T.tk_name)
        {
            m_info.AddReference(t.text, t.pos, false);
            m_refLog.Add(t.text);
        }
        return new YYGMLAstNode(t.tk, t.text, t.pos);
    }

    YYGMLAstNode Expect(int _tk)
    {
        // On a mismatch nothing is consumed and the error points at the token found.
        if (Cur.tk != _tk)
            throw new ParseError($"expected '{YYGMLAstNode.getTokenString(_tk)}' but found '{YYGMLAstNode.getTokenString(Cur.tk)}'", Cur.pos);
        return Take();
    }

    bool Accept(int _tk)
    {
        if (Cur.tk != _tk)
            return false;
        Take();
        return true;
    }

    void Finish(YYGMLAstNode _root)
    {
        m_info.m_root = _root;
        m_info.m_comments.AddRange(m_lexer.m_comments);
        m_info.m_docEntries.AddRange(m_lexer.m_docEntries);
        // Lexer errors go in front, ahead of the parse errors already collected.
        m_info.m_errors.InsertRange(0, m_lexer.m_errors);
    }

    /// <summary>Parses the whole text as a list of statements.</summary>
    public void parseCode()
    {
        var root = new YYGMLAstNode();
        while (!Is(T.tk_eof))
        {
            // Cursor at the start of the statement, so Recover can tell whether the failed
            // statement consumed anything.
            int before = m_at;
            try
            {
                root.AddChild(Statement());
            }
            catch (ParseError e)
            {
                m_info.m_errors.Add(new YYLexError("Error", e.Pos, e.Message, new[] { m_funcName }));
                Recover(before);
            }
        }
        Finish(root);
    }

    /// <summary>Parses the text as one expression (or one statement): anything left over is an error.</summary>
    public void ParseExpression(bool _statement)
    {
        var root = new YYGMLAstNode();
        try
        {
            root.AddChild(_statement ? Statement() : Expression());
            // Anything left over is an error: for "a b" the expression is a, then "unexpected 'b'"
            // is reported.
            if (!Is(T.tk_eof))
                throw new ParseError($"unexpected '{Cur.text}'", Cur.pos);
        }
        catch (ParseError e)
        {
            m_info.m_errors.Add(new YYLexError("Error", e.Pos, e.Message, new[] { m_funcName }));
        }
        Finish(root);
    }

    void Recover(int _from)
    {
        // Guarantees progress: if the failed statement consumed nothing, its first token is
        // skipped, otherwise parseCode would fail on it forever.
        if (m_at == _from)
            Take();
        // Skipping stops at the end of the line of the last consumed token, or at ';' or '}'; a
        // ';' is consumed, and a '}' is left for the next statement.
        int line = m_tokens[Math.Max(0, m_at - 1)].pos.m_line;
        while (!Is(T.tk_eof) && !Is(';') && !Is('}') && Cur.pos.m_line == line)
            Take();
        Accept(';');
    }

    YYGMLAstNode Block(int _close)
    {
        // The opener ('{' or begin) becomes the block node with the statements as children; the
        // closer is consumed and not kept, and a missing closer is reported at the opener.
        var block = Take();
        while (!Is(_close))
        {
            if (Is(T.tk_eof))
                throw new ParseError("missing '" + YYGMLAstNode.getTokenString(_close) + "'", block.m_pos);
            block.AddChild(Statement());
        }
        Take();
        return block;
    }

    YYGMLAstNode Statement()
    {
        YYGMLAstNode node;
        // Kinds that end in their own block or statement return at once and take no trailing ';';
        // the rest break to the optional ';' at the end.
        switch (Cur.tk)
        {
            case '{': return Block('}');
            case (int)T.tk_begin: return Block((int)T.tk_end);
            case ';': return Take();
            case (int)T.tk_hash_macro:
            case (int)T.tk_hash_region:
            case (int)T.tk_hash_endregion:
            case (int)T.tk_hash_line:
                return Take();
            case (int)T.tk_var:
            case (int)T.tk_globalvar:
            case (int)T.tk_static:
                node = Take();
                do
                {
                    // In var a = 1, b each name is a child of the keyword node, holding its
                    // initializer as a child when '=' or ':' follows.
                    var name = Expect((int)T.tk_name);
                    if (Is('=') || Is(':'))
                    {
                        Take();
                        name.AddChild(Expression());
                    }
                    node.AddChild(name);
                } while (Accept(','));
                break;
            case (int)T.tk_if:
                node = Take();
                node.AddChild(Expression());
                // then is optional, so "if x then y" and "if x y" give the same tree; the else
                // branch is a third child.
                Accept((int)T.tk_then);
                node.AddChild(Statement());
                if (Is(T.tk_else))
                {
                    Take();
                    node.AddChild(Statement());
                }
                return node;
            case (int)T.tk_while:
            case (int)T.tk_repeat:
            case (int)T.tk_with:
                node = Take();
                node.AddChild(Expression());
                Accept((int)T.tk_do);
                node.AddChild(Statement());
                return node;
            case (int)T.tk_do:
                node = Take();
                node.AddChild(Statement());
                // until is required; its condition follows the body as the second child.
                Expect((int)T.tk_until);
                node.AddChild(Expression());
                break;
            case (int)T.tk_for:
                node = Take();
                Expect('(');
                // An empty init keeps its ';' as a child; a non-empty init goes through Statement,
                // whose closing Accept(';') eats the separator. For (i = 0; i < n; i++) the
                // children are the assignment, i < n, i++ and the body.
                node.AddChild(Is(';') ? Take() : Statement());
                if (!Is(';')) node.AddChild(Expression());
                Expect(';');
                if (!Is(')')) node.AddChild(Statement());
                Expect(')');
                node.AddChild(Statement());
                return node;
            case (int)T.tk_switch:
                node = Take();
                node.AddChild(Expression());
                Expect('{');
                // Labels and the statements after them are flat siblings under the switch node in
                // source order; a case label holds only its value.
                while (!Is('}'))
                {
                    if (Is(T.tk_eof))
                        throw new ParseError("missing '}'", node.m_pos);
                    if (Is(T.tk_case) || Is(T.tk_default))
                    {
                        var label = Take();
                        if (label.m_token == (int)T.tk_case)
                            label.AddChild(Expression());
                        Expect(':');
                        node.AddChild(label);
                    }
                    else
                    {
                        node.AddChild(Statement());
                    }
                }
                Take();
                return node;
            case (int)T.tk_break:
            case (int)T.tk_continue:
                node = Take();
                break;
            case (int)T.tk_exit:
            case (int)T.tk_throw:
                node = Take();
                // A value is parsed only when it starts on the keyword's line, so exit followed by
                // a statement on the next line stays a bare exit.
                if (!Is(';') && !Is('}') && !Is(T.tk_eof) && Cur.pos.m_line == node.m_pos.m_line)
                    node.AddChild(Expression());
                break;
            case (int)T.tk_enumdecl:
                return Function();
            case (int)T.tk_enum:
                node = Take();
                node.AddChild(Expect((int)T.tk_name));
                Expect('{');
                // Members are comma-separated; a trailing comma before '}' ends the loop because
                // the next token is '}'.
                while (!Is('}'))
                {
                    var member = Expect((int)T.tk_name);
                    if (Accept('='))
                        member.AddChild(Expression());
                    node.AddChild(member);
                    if (!Accept(','))
                        break;
                }
                Expect('}');
                return node;
            case (int)T.tk_try:
                node = Take();
                node.AddChild(Statement());
                // catch and finally are each optional; the catch node holds the exception name,
                // then its body.
                if (Is(T.tk_catch))
                {
                    var c = Take();
                    Expect('(');
                    c.AddChild(Expect((int)T.tk_name));
                    Expect(')');
                    c.AddChild(Statement());
                    node.AddChild(c);
                }
                if (Is(T.tk_finally))
                {
                    var f = Take();
                    f.AddChild(Statement());
                    node.AddChild(f);
                }
                return node;
            case (int)T.tk_delete:
                node = Take();
                node.AddChild(Expression());
                break;
            default:
            {
                // "a = 1" is an assignment here; inside an expression "=" compares.
                int mark = m_at, refs = m_refLog.Count;
                // Unary stops before any binary operator, so for a = b = 1 the target is a, the
                // first '=' is the assignment, and b = 1 becomes a comparison inside Expression.
                var target = Unary();
                if (ms_assignOps.Contains(Cur.tk))
                {
                    node = Take();
                    node.AddChild(target);
                    node.AddChild(Expression());
                }
                else
                {
                    // Not an assignment: the cursor and the references logged since mark are
                    // undone, so f(x) + 1 is reparsed as one expression and f and x are counted
                    // once each.
                    Rewind(mark, refs);
                    node = Expression();
                }
                break;
            }
        }
        Accept(';');
        return node;
    }

    /// <summary>
    /// Names in the order Take logged them; Rewind's _refs is a length of this list.
    /// </summary>
    readonly List<string> m_refLog = new();

    void Rewind(int _at, int _refs)
    {
        // Newest first, removes the last entry of each logged name's reference list, and the name
        // itself once its list is empty.
        for (int i = m_refLog.Count - 1; i >= _refs; i--)
        {
            var list = m_info.m_references[m_refLog[i]];
            list.RemoveAt(list.Count - 1);
            if (list.Count == 0)
                m_info.m_references.Remove(m_refLog[i]);
            m_refLog.RemoveAt(i);
        }
        m_at = _at;
    }

    YYGMLAstNode Function()
    {
        // The keyword token is the function node; children are the optional name, each parameter
        // with its default as child, an optional call after ':', and the body last.
        var node = Take();
        if (Is(T.tk_name))
            node.AddChild(Take());
        Expect('(');
        while (!Is(')'))
        {
            var arg = Expect((int)T.tk_name);
            if (Accept('='))
                arg.AddChild(Expression());
            node.AddChild(arg);
            if (!Accept(','))
                break;
        }
        Expect(')');
        if (Is(':'))
        {
            Take();
            // Postfix parses the parent call after ':', such as Base(a, b).
            node.AddChild(Postfix());
        }
        // The constructor marker is consumed and not kept in the tree, though Take still records
        // it as a reference.
        if (Is(T.tk_name) && Cur.text == "constructor")
            Take();
        node.AddChild(Block('}'));
        return node;
    }

    static readonly int[] ms_assignOps =
    {
        '=', (int)T.tk_plusequal, (int)T.tk_minusequal, (int)T.tk_multequal, (int)T.tk_divequal, (int)T.tk_modequal,
        (int)T.tk_andequal, (int)T.tk_orequal, (int)T.tk_xorequal, (int)T.tk_lshiftequal, (int)T.tk_rshiftequal,
        (int)T.tk_nullcoalescingequal,
    };

    // Binary operators, loosest first.
    static readonly int[][] ms_levels =
    {
        new int[] { (int)T.tk_nullcoalescing },
        new int[] { (int)T.tk_oror },
        new int[] { (int)T.tk_xorxor },
        new int[] { (int)T.tk_andand },
        new int[] { (int)T.tk_equal, (int)T.tk_nequal, '=', '<', '>', (int)T.tk_lequal, (int)T.tk_gequal },
        new int[] { '|' },
        new int[] { '^' },
        new int[] { '&' },
        new int[] { (int)T.tk_lshift, (int)T.tk_rshift },
        new int[] { '+', '-' },
        new int[] { '*', '/', '%', '\\' },
    };

    /// <summary>An expression, or an assignment when it is followed by an assignment operator.</summary>
    YYGMLAstNode Expression()
    {
        var left = Ternary();
        // '=' has already been taken as a comparison by Binary, so assignments here come from the
        // compound operators; they nest to the right, as a += b += 1 makes b += 1 the right child.
        if (ms_assignOps.Contains(Cur.tk))
        {
            var op = Take();
            op.AddChild(left);
            op.AddChild(Expression());
            return op;
        }
        return left;
    }

    YYGMLAstNode Ternary()
    {
        // Both branches are full expressions, so a ternary in the false branch nests to the right.
        var cond = Binary(0);
        if (!Is('?'))
            return cond;
        var op = Take();
        op.AddChild(cond);
        op.AddChild(Expression());
        Expect(':');
        op.AddChild(Expression());
        return op;
    }

    YYGMLAstNode Binary(int _level)
    {
        if (_level == ms_levels.Length)
            return Unary();
        // Each level parses operands at the next tighter level and folds to the left: 1 - 2 - 3
        // becomes (1 - 2) - 3, and 1 + 2 * 3 keeps 2 * 3 as the right child of '+'.
        var left = Binary(_level + 1);
        while (ms_levels[_level].Contains(Cur.tk))
        {
            var op = Take();
            op.AddChild(left);
            op.AddChild(Binary(_level + 1));
            left = op;
        }
        return left;
    }

    YYGMLAstNode Unary()
    {
        // Prefix operators, new included, apply by recursion to the following unary expression; at
        // most one postfix ++ or -- follows.
        if (Is('!') || Is('-') || Is('+') || Is('~') || Is(T.tk_plusplus) || Is(T.tk_minusminus) || Is(T.tk_new))
        {
            var op = Take();
            op.AddChild(Unary());
            return op;
        }
        var node = Postfix();
        if (Is(T.tk_plusplus) || Is(T.tk_minusminus))
        {
            var op = Take();
            op.AddChild(node);
            return op;
        }
        return node;
    }

    YYGMLAstNode Postfix()
    {
        var node = Primary();
        while (true)
        {
            // Calls, indexing and member access chain left to right: a.b[1](2) is a call whose
            // first child is the index node over the dot node.
            if (Is('('))
            {
                var call = Take();
                call.AddChild(node);
                while (!Is(')'))
                {
                    call.AddChild(Expression());
                    if (!Accept(','))
                        break;
                }
                Expect(')');
                node = call;
            }
            else if (Is('['))
            {
                var index = Take();
                // An accessor sign right after '[' is consumed and not kept in the tree.
                if (Is('|') || Is('?') || Is('#') || Is('@') || Is('$'))
                    Take();
                index.AddChild(node);
                // Several indices, as in a[1, 2], become further children after the indexed value.
                do
                {
                    index.AddChild(Expression());
                } while (Accept(','));
                Expect(']');
                NoteArgumentIndex(index);
                node = index;
            }
            else if (Is('.'))
            {
                var dot = Take();
                dot.AddChild(node);
                dot.AddChild(Expect((int)T.tk_name));
                node = dot;
            }
            else
            {
                return node;
            }
        }
    }

    /// <summary>argument[3] reads the fourth argument of an old script.</summary>
    void NoteArgumentIndex(YYGMLAstNode _index)
    {
        YYGMLAstNode target = _index.m_pChild, first = target?.m_pNext;
        // Only a literal integer counts: argument[3] notes 3, argument[i] notes nothing.
        if (target != null && target.m_token == (int)T.tk_name && target.m_tokString == "argument"
            && first != null && first.m_token == (int)T.tk_int && int.TryParse(first.m_tokString, out int n))
            m_info.NoteArgument(n);
    }

    YYGMLAstNode Primary()
    {
        switch (Cur.tk)
        {
            case (int)T.tk_name:
            case (int)T.tk_int:
            case (int)T.tk_real:
            case (int)T.tk_string:
                return Take();
            case '(':
            {
                // Parentheses leave no node of their own: (a + b) yields the '+' node.
                Take();
                var inner = Expression();
                Expect(')');
                return inner;
            }
            case '[':
            {
                var array = Take();
                while (!Is(']'))
                {
                    array.AddChild(Expression());
                    if (!Accept(','))
                        break;
                }
                Expect(']');
                return array;
            }
            case '{':
            {
                var literal = Take();
                while (!Is('}'))
                {
                    // Keys are names or strings; a key without ':' keeps no value child.
                    var key = Is(T.tk_string) ? Take() : Expect((int)T.tk_name);
                    if (Accept(':'))
                        key.AddChild(Expression());
                    literal.AddChild(key);
                    if (!Accept(','))
                        break;
                }
                Expect('}');
                return literal;
            }
            case (int)T.tk_enumdecl:
                return Function();
            default:
                // Any other token cannot start an operand; at eof the message says the code ended.
                throw new ParseError(Is(T.tk_eof) ? "unexpected end of code" : $"unexpected '{Cur.text}'", Cur.pos);
        }
    }
}
