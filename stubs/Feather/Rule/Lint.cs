// Stand-in for the Feather GML engine: lint messages (syntax errors and warnings) with the tokens they point at.
using DalroMex.Feather.GML.Lexer;

namespace DalroMex.Feather;

public enum LintType
{
    Debug,
    Normal,
    Warning,
    Error,
}

public sealed class LintMessage
{
    public LintType Type { get; }
    public string Code { get; }
    public string Content { get; }
    public Token StartToken { get; }
    public Token EndToken { get; }

    public LintMessage(LintType type, string code, string content, Token startToken, Token endToken)
    {
        Type = type;
        Code = code;
        Content = content;
        StartToken = startToken;
        EndToken = endToken;
    }

    public override string ToString() => $"{Type} {Code} at {StartToken?.Line}:{StartToken?.Column}: {Content}";
}

/// <summary>The messages of one context; thread-safe, since parses run on a background job.</summary>
public sealed class LintMessageCollection : IEnumerable<LintMessage>
{
    private readonly List<LintMessage> messages = new();

    public ResourceContext Context { get; }

    public LintMessageCollection(ResourceContext context) => Context = context;

    public int Count { get { lock (messages) return messages.Count; } }

    public LintMessage this[int index] { get { lock (messages) return messages[index]; } }

    public void Add(LintMessage message) { lock (messages) messages.Add(message); }

    public void Clear() { lock (messages) messages.Clear(); }

    public IEnumerator<LintMessage> GetEnumerator() { lock (messages) return messages.ToList().GetEnumerator(); }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A fix offered for a lint message, run by its id.</summary>
public sealed class QuickFixAction
{
    public Guid Id { get; }
    public Action Action { get; }

    public QuickFixAction(Guid id, Action action)
    {
        Id = id;
        Action = action;
    }
}
