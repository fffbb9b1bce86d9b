using System;
using System.Collections.Generic;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using TextMateSharp.Grammars;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

/// <summary>
/// Turns lines into TmTokenLines with a grammar. Without a grammar (plain text) each line is one
/// token in the grammar's scope.
/// </summary>
public sealed class TextMateTokenizer
{
    private static readonly TimeSpan LineTimeLimit = TimeSpan.FromSeconds(1);

    private readonly string scopeName;
    private readonly IGrammar grammar;

    internal TextMateTokenizer(string scopeName, IGrammar grammar)
    {
        this.scopeName = scopeName;
        this.grammar = grammar;
    }

    /// <summary>Tokenizes source text, one token line for each '\n'-separated line.</summary>
    public IReadOnlyList<TmTokenLine> TokenizeMultiLine(string source)
    {
        var result = new List<TmTokenLine>();
        IStateStack state = null;
        foreach (var line in source.Split('\n'))
            result.Add(TokenizeLine(line.TrimEnd('\r'), ref state));
        return result;
    }

    /// <summary>
    /// Tokenizes count lines of the buffer from startLine, starting outside any scope, and adds
    /// their token lines to output. Returns the number of lines tokenized.
    /// </summary>
    public int TokenizeLineBuffer(List<TmTokenLine> output, TextBuffer lines, int startLine, int count)
    {
        IStateStack state = null;
        int done = 0;
        for (int i = startLine; i < startLine + count && i < lines.Count; i++, done++)
            output.Add(TokenizeLine(lines[i].Text, ref state));
        return done;
    }

    private TmTokenLine TokenizeLine(string text, ref IStateStack state)
    {
        var line = new TmTokenLine();
        if (grammar == null)
        {
            line.Add(new TmToken { StartIndex = 0, EndIndex = text.Length, Scope = [scopeName] });
            return line;
        }

        var result = grammar.TokenizeLine(new LineText(text), state, LineTimeLimit);
        foreach (var token in result.Tokens)
        {
            int end = Math.Min(token.EndIndex, text.Length);
            if (end <= token.StartIndex && text.Length > 0)
                continue;
            line.Add(new TmToken { StartIndex = token.StartIndex, EndIndex = end, Scope = token.Scopes.ToArray() });
        }
        state = result.RuleStack;
        line.HasTrailingScope = state != null && state.Depth > 1;
        return line;
    }
}
