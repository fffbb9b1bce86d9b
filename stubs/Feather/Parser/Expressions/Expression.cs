// Stand-in for the Feather GML engine: the syntax tree nodes its parser builds (expressions).
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Visitors;

namespace DalroMex.Feather.GML.Parser.Expressions;

public abstract class Expression
{
    /// <summary>The token that names the node (the operator, keyword or identifier).</summary>
    public Token Token { get; internal set; }
    public Token StartToken { get; internal set; }
    public Token EndToken { get; internal set; }

    protected Expression(Token token)
    {
        Token = token;
        StartToken = token;
        EndToken = token;
    }

    public abstract T Accept<T>(IExpressionVisitor<T> visitor);
}

public sealed class ScriptExpression : Expression
{
    public IReadOnlyList<Expression> Expressions { get; }
    public ScriptExpression(Token token, IReadOnlyList<Expression> expressions) : base(token) => Expressions = expressions;
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class BlockExpression : Expression
{
    public IReadOnlyList<Expression> Expressions { get; }
    public BlockExpression(Token token, IReadOnlyList<Expression> expressions) : base(token) => Expressions = expressions;
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class EndOfScriptExpression : Expression
{
    public EndOfScriptExpression(Token token) : base(token) { }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class IdentifierExpression : Expression
{
    public string Value => Token.Value;
    public IdentifierExpression(Token token) : base(token) { }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

/// <summary>The package and version part of a scoped identifier ("id@version").</summary>
public sealed class PackageReference
{
    public string Serialisation { get; }
    public PackageReference(string serialisation) => Serialisation = serialisation;
}

/// <summary>An asset named inside a package: package id tokens, an optional "@version", then the asset name.</summary>
public sealed class ScopedIdentifierExpression : Expression
{
    public IReadOnlyList<Token> PackageIdTokens { get; }
    public Token VersionDelimiter { get; }
    public IReadOnlyList<Token> VersionTokens { get; }
    public Token IdentifierToken { get; }
    public string Identifier => IdentifierToken?.Value;
    public PackageReference PackageIdAndVersion { get; }

    public ScopedIdentifierExpression(Token token, IReadOnlyList<Token> packageIdTokens, Token versionDelimiter, IReadOnlyList<Token> versionTokens, Token identifierToken) : base(token)
    {
        PackageIdTokens = packageIdTokens;
        VersionDelimiter = versionDelimiter;
        VersionTokens = versionTokens;
        IdentifierToken = identifierToken;
        string id = string.Concat(packageIdTokens.Select(t => t.Value));
        string version = string.Concat(versionTokens.Select(t => t.Value));
        PackageIdAndVersion = new PackageReference(versionDelimiter == null ? id : id + "@" + version);
    }

    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class NumberExpression : Expression
{
    public double Value { get; }
    public NumberExpression(Token token, double value) : base(token) => Value = value;
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class StringExpression : Expression
{
    /// <summary>The string's contents, escapes decoded (for a template, the text around the {} parts).</summary>
    public string Value { get; }
    public bool IsTemplate { get; }
    public IReadOnlyList<Expression> TemplateExpressions { get; }

    public StringExpression(Token token, string value, bool isTemplate, IReadOnlyList<Expression> templateExpressions) : base(token)
    {
        Value = value;
        IsTemplate = isTemplate;
        TemplateExpressions = templateExpressions;
    }

    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class BooleanExpression : Expression
{
    public bool Value { get; }
    public BooleanExpression(Token token, bool value) : base(token) => Value = value;
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class BinaryOperatorExpression : Expression
{
    public Expression Left { get; }
    public TokenType Operator { get; }
    public Expression Right { get; }

    public BinaryOperatorExpression(Token token, Expression left, Expression right) : base(token)
    {
        Left = left;
        Operator = token.Type;
        Right = right;
    }

    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class PrefixOperatorExpression : Expression
{
    public TokenType Operation { get; }
    public Expression Right { get; }
    public PrefixOperatorExpression(Token token, Expression right) : base(token) { Operation = token.Type; Right = right; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class PostfixOperatorExpression : Expression
{
    public TokenType Operation { get; }
    public Expression Left { get; }
    public PostfixOperatorExpression(Token token, Expression left) : base(token) { Operation = token.Type; Left = left; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class TernaryExpression : Expression
{
    public Expression Conditional { get; }
    public Expression Then { get; }
    public Expression Else { get; }
    public TernaryExpression(Token token, Expression conditional, Expression then, Expression @else) : base(token) { Conditional = conditional; Then = then; Else = @else; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class CallExpression : Expression
{
    /// <summary>The called expression (a name, a member access, or any value).</summary>
    public Expression FunctionExpression { get; }
    public IReadOnlyList<Expression> Arguments { get; }
    /// <summary>The token naming the called function (the last identifier before the parenthesis).</summary>
    public Token FunctionToken { get; }
    public string Function => FunctionToken?.Value;

    public CallExpression(Token token, Expression functionExpression, IReadOnlyList<Expression> arguments, Token functionToken) : base(token)
    {
        FunctionExpression = functionExpression;
        Arguments = arguments;
        FunctionToken = functionToken;
    }

    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class NewExpression : Expression
{
    /// <summary>The constructor call.</summary>
    public Expression FunctionExpression { get; }
    public NewExpression(Token token, Expression functionExpression) : base(token) => FunctionExpression = functionExpression;
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

/// <summary>An index into a collection: a[i], a[i, j], or one of the accessors [| [? [# [@ [$.</summary>
public sealed class AccessorExpression : Expression
{
    public Expression Left { get; }
    /// <summary>LeftBracket, LeftSoftBracket ([|), ForwardSlash ([?), Not ([#), ArrayAccessor ([@) or StructAccessor ([$).</summary>
    public TokenType Type { get; }
    public Expression IndexX { get; }
    public Expression IndexY { get; }
    public AccessorExpression(Token token, Expression left, Expression indexX, Expression indexY) : base(token) { Left = left; Type = token.Type; IndexX = indexX; IndexY = indexY; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

/// <summary>An index into the built-in argument array: argument[n].</summary>
public sealed class ArrayExpression : Expression
{
    public Expression Left { get; }
    public Expression IndexX { get; }
    public Expression IndexY { get; }
    public ArrayExpression(Token token, Expression left, Expression indexX, Expression indexY) : base(token) { Left = left; IndexX = indexX; IndexY = indexY; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class ArrayLiteralExpression : Expression
{
    public IReadOnlyList<Expression> Expressions { get; }
    public ArrayLiteralExpression(Token token, IReadOnlyList<Expression> expressions) : base(token) => Expressions = expressions;
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class StructLiteralExpression : Expression
{
    public sealed class Definition
    {
        public Token KeyToken { get; }
        public Expression Value { get; }
        public Definition(Token keyToken, Expression value) { KeyToken = keyToken; Value = value; }
    }

    public IReadOnlyList<Definition> Definitions { get; }
    public StructLiteralExpression(Token token, IReadOnlyList<Definition> definitions) : base(token) => Definitions = definitions;
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class FunctionExpression : Expression
{
    public sealed class Parameter
    {
        public Token Token { get; }
        public string Name => Token.Value;
        public Expression Initializer { get; }
        public Parameter(Token token, Expression initializer) { Token = token; Initializer = initializer; }
    }

    /// <summary>The name token of a named function; null for an anonymous one.</summary>
    public Token Identifier { get; }
    public string FunctionName => Identifier?.Value;
    public IReadOnlyList<Parameter> Parameters { get; }
    /// <summary>The parent constructor call of an inheriting constructor (": Parent(args)").</summary>
    public CallExpression Base { get; }
    public bool IsConstructor { get; }
    public BlockExpression Body { get; }

    public FunctionExpression(Token token, Token identifier, IReadOnlyList<Parameter> parameters, CallExpression @base, bool isConstructor, BlockExpression body) : base(token)
    {
        Identifier = identifier;
        Parameters = parameters;
        Base = @base;
        IsConstructor = isConstructor;
        Body = body;
    }

    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

/// <summary>A #macro line: optional configuration, name, and the body's tokens.</summary>
public sealed class MacroExpression : Expression
{
    public Token ConfigToken { get; }
    public Token NameToken { get; }
    public IReadOnlyList<Token> BodyTokens { get; }
    public MacroExpression(Token token, Token configToken, Token nameToken, IReadOnlyList<Token> bodyTokens) : base(token) { ConfigToken = configToken; NameToken = nameToken; BodyTokens = bodyTokens; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}
