/*
 * Colours nested brackets by adding a numbered "punctuation.rainbow.N" scope to bracket tokens.
 * The constructor finds the highest N the current theme defines. Each document invalidation walks
 * the lines from the start, counting depth through tokens whose scopes begin with
 * "punctuation.section.", and rewrites only tokens that lie within the invalidated range. With the
 * option off or no rainbow rules in the theme, nothing changes.
 */
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;

namespace SolbeTec.Plugins.CodeEditor2.Components;

public sealed class RainbowBracketComponent : TextEditorComponent
{
    private const string RainbowScope = "punctuation.rainbow.";

    /// <summary>
    /// Highest numeric suffix among the theme rules: rules ending .1, .2 and .3 give 3; non-numeric
    /// suffixes are skipped.
    /// </summary>
    private int rainbowLevels;

    public override int Priority => 0;

    public RainbowBracketComponent(TextEditorPanel panel) : base(panel)
    {
        rainbowLevels = 0;

        foreach (var rule in TextEditorPanel.Theme.TmTheme.Rules)
        {
            if (rule.Scope.StartsWith(RainbowScope) && int.TryParse(
                    rule.Scope[RainbowScope.Length..], out int number))
            {
                rainbowLevels = Math.Max(rainbowLevels, number);
            }
        }

        this.Document.OnDocumentInvalidated.DoEveryTime(Document_OnDocumentInvalidated);
    }

    private void Document_OnDocumentInvalidated(Document doc, int startLine, int endLine, int stage)
    {
        if (!TextEditorPanel.Options.ShowRainbowBrackets || rainbowLevels == 0)
        {
            return;
        }

        var lines = doc.Lines;

        int bracketLevel = 0;

        for (int i = 0; i < endLine && i < lines.Count; i++)
        {
            var line = lines[i];
            var tokenLine = line.FullTokens;
            if (tokenLine == null)
                continue;
            
            for (int tokenIndex = 0; tokenIndex < tokenLine.Count; tokenIndex++)
            {
                var token = tokenLine[tokenIndex];

                int begin = token.StartsWithIndex("punctuation.section.");
                if (begin == -1)
                    continue;

                string scopeBegin = token.Scope[begin];

                bool startsSection = scopeBegin.Contains(".begin");
                // A scope containing both ".begin" and ".end" counts as an opening bracket.
                bool endsSection = !startsSection && scopeBegin.Contains(".end");

                if (startsSection) bracketLevel++;

                // Opening brackets increment before tagging and closing ones decrement after it,
                // so both brackets of a pair share a level: "{ { } }" gets 1, 2, 2, 1.
                if ((startsSection || endsSection) && i >= startLine && i <= endLine && bracketLevel > 0)
                {
                    // With 3 levels the modulus is 4, so depth 4 becomes level 0 and depth 5 wraps
                    // to 1.
                    string bracketScope = $"{RainbowScope}{bracketLevel % (rainbowLevels + 1)}";
                    int existingIndex = token.StartsWithIndex(RainbowScope);
                    // A token is rebuilt only when its rainbow scope is missing or differs; the
                    // scope list is copied, the token is replaced through a with expression, and
                    // the line's token list is assigned back.
                    if (existingIndex == -1 || token.Scope[existingIndex] != bracketScope)
                    {
                        List<string> scopes = new(token.Scope);
                        if (existingIndex == -1)
                            scopes.Add(bracketScope);
                        else
                            scopes[existingIndex] = bracketScope;
                        
                        tokenLine[tokenIndex] = token with { Scope = scopes };
                        line.FullTokens = tokenLine;
                    }
                }

                // Clamped at zero, so a stray closing bracket cannot push later depths negative.
                if (endsSection) bracketLevel = Math.Max(0, bracketLevel - 1);
            }
        }
    }
}
