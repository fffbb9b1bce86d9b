using System.Collections.Generic;

namespace SolbeTec.Plugins.CodeEditor2;

/// <summary>
/// The severity the user gave each lint message (by its code), kept under "cloud.Feather Settings.Message
/// Severity" and sent to the language server with the Feather settings.
/// </summary>
public sealed class LintDatabase : Dictionary<string, LintDatabase.Rule>
{
    /// <summary>The user's setting of one message.</summary>
    public sealed class Rule
    {
        public LintType Type { get; set; }
    }

    /// <summary>The message's rule, made (an error, the default severity) when the user had none.</summary>
    public Rule Get(string code)
    {
        if (!TryGetValue(code, out var rule))
            this[code] = rule = new Rule();
        return rule;
    }
}
