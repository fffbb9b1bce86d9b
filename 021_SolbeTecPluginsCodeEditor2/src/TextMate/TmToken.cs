using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

/// <summary>
/// One coloured span of a line: its columns [StartIndex, EndIndex) and its scope stack, from the
/// grammar's root scope to the innermost one.
/// </summary>
public sealed record TmToken
{
    public int StartIndex { get; set; }
    public int EndIndex { get; set; }
    public IReadOnlyList<string> Scope { get; set; } = [];

    /// <summary>True when a scope of the stack starts with the prefix ("comment" matches "comment.line.gml").</summary>
    public bool StartsWith(string prefix) => StartsWithIndex(prefix) >= 0;

    /// <summary>The index in the scope stack of the first scope that starts with the prefix, or -1.</summary>
    public int StartsWithIndex(string prefix)
    {
        for (int i = 0; i < Scope.Count; i++)
        {
            if (Scope[i].StartsWith(prefix, StringComparison.Ordinal))
                return i;
        }
        return -1;
    }

    /// <summary>True when the scope stack holds exactly this scope.</summary>
    public bool Contains(string scope) => Scope.Contains(scope);
}
