// Stand-in for the Feather GML engine: one lexed token with its one-based position.
namespace DalroMex.Feather.GML.Lexer;

public sealed class Token
{
    public TokenType Type { get; }

    /// <summary>The token this one was expanded from when it came out of a macro body.</summary>
    public Token MacroReference { get; internal set; }

    /// <summary>The source text of the token, as written (strings keep their quotes).</summary>
    public string Value { get; }

    public FeatherResource Resource { get; }
    public int Line { get; }
    public int Column { get; }

    /// <summary>Character offset of the token in its source text.</summary>
    public int Offset { get; }

    public Token(TokenType type, Token macroReference, string value, FeatherResource resource, int line, int column, int offset)
    {
        Type = type;
        MacroReference = macroReference;
        Value = value;
        Resource = resource;
        Line = line;
        Column = column;
        Offset = offset;
    }

    public override string ToString() => $"{Type} '{Value}' ({Line}:{Column})";
}
