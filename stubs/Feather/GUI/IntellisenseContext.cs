// Stand-in for the Feather GML engine: the scopes recorded for a context (with blocks, struct
// literals, function bodies), so the scope at a cursor position can be found.
using DalroMex.Feather.GML.Parser.Expressions;

namespace DalroMex.Feather.GUI.Intellisense;

public sealed class IntellisenseContext
{
    public sealed class ScopeCapture
    {
        public Expression Expression { get; }
        public ResourceContext Local { get; }
        public ResourceContext Self { get; }
        public ResourceContext Other { get; }
        public ScopeCapture(Expression expression, ResourceContext local, ResourceContext self, ResourceContext other) { Expression = expression; Local = local; Self = self; Other = other; }
    }

    public List<ScopeCapture> Scopes { get; } = new();

    public void MarkScope(Expression expression, ResourceContext local, ResourceContext self, ResourceContext other)
    {
        lock (Scopes)
        {
            Scopes.RemoveAll(s => s.Expression == expression);
            Scopes.Add(new ScopeCapture(expression, local, self, other));
        }
    }

    /// <summary>The innermost recorded scope around a zero-based line and column; null when none is.</summary>
    public ScopeCapture GetScopeAtCursorPos(int line, int column)
    {
        ScopeCapture best = null;
        lock (Scopes)
        {
            foreach (ScopeCapture scope in Scopes)
            {
                var start = scope.Expression.StartToken;
                var end = scope.Expression.EndToken ?? start;
                if (start == null) continue;
                bool after = line + 1 > start.Line || (line + 1 == start.Line && column + 1 >= start.Column);
                bool before = line + 1 < end.Line || (line + 1 == end.Line && column + 1 <= end.Column + (end.Value?.Length ?? 0));
                if (after && before && (best == null || start.Offset >= best.Expression.StartToken.Offset))
                    best = scope;
            }
        }
        return best;
    }
}
