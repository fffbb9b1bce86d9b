using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Plugins.CodeEditor2.TextMate;

/// <summary>
/// The tokens of one line, left to right. HasTrailingScope is set when the line ends inside a
/// scope that goes on to the next line (an open block comment or string), so a change on one of
/// them has to tokenize its neighbours again.
/// </summary>
public sealed class TmTokenLine : List<TmToken>
{
    public static TmTokenLine Empty { get; } = new TmTokenLine();

    public bool HasTrailingScope { get; set; }

    public TmTokenLine()
    {
    }

    /// <summary>The first token with a scope starting with the prefix ("keyword.control"), or null.</summary>
    public TmToken FirstOfType(string prefix) => this.FirstOrDefault(t => t.StartsWith(prefix));

    /// <summary>A copy whose tokens are copies too, so editing it leaves the original alone.</summary>
    public TmTokenLine(TmTokenLine other) : base(other.Select(t => t with { }))
    {
        HasTrailingScope = other.HasTrailingScope;
    }
}
