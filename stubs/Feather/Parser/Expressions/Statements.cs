// Stand-in for the Feather GML engine: the syntax tree nodes its parser builds (statements).
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Visitors;

namespace DalroMex.Feather.GML.Parser.Expressions.Statements;

public sealed class EmptyExpression : Expression
{
    public EmptyExpression(Token token) : base(token) { }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class VarExpression : Expression
{
    public enum VarDeclType { Local, Global, Static }

    public sealed class Declaration
    {
        public Token Token { get; }
        public string Name => Token.Value;
        public Expression Initializer { get; }
        public Declaration(Token token, Expression initializer) { Token = token; Initializer = initializer; }
    }

    public VarDeclType Type { get; }
    public IReadOnlyList<Declaration> Declarations { get; }
    public VarExpression(Token token, VarDeclType type, IReadOnlyList<Declaration> declarations) : base(token) { Type = type; Declarations = declarations; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class IfExpression : Expression
{
    public Expression Conditional { get; }
    public Expression Then { get; }
    public Expression Else { get; }
    public IfExpression(Token token, Expression conditional, Expression then, Expression @else) : base(token) { Conditional = conditional; Then = then; Else = @else; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class WhileExpression : Expression
{
    public Expression Conditional { get; }
    public Expression Body { get; }
    public WhileExpression(Token token, Expression conditional, Expression body) : base(token) { Conditional = conditional; Body = body; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class DoUntilExpression : Expression
{
    public Expression Body { get; }
    public Expression Conditional { get; }
    public DoUntilExpression(Token token, Expression body, Expression conditional) : base(token) { Body = body; Conditional = conditional; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class RepeatExpression : Expression
{
    public Expression Conditional { get; }
    public Expression Body { get; }
    public RepeatExpression(Token token, Expression conditional, Expression body) : base(token) { Conditional = conditional; Body = body; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class WithExpression : Expression
{
    public Expression Capture { get; }
    public Expression Body { get; }
    public WithExpression(Token token, Expression capture, Expression body) : base(token) { Capture = capture; Body = body; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class ForExpression : Expression
{
    public Expression Initializer { get; }
    public Expression Conditional { get; }
    public Expression Statement { get; }
    public Expression Body { get; }
    public ForExpression(Token token, Expression initializer, Expression conditional, Expression statement, Expression body) : base(token) { Initializer = initializer; Conditional = conditional; Statement = statement; Body = body; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class SwitchExpression : Expression
{
    public sealed class BranchConditional
    {
        /// <summary>The "case" or "default" keyword.</summary>
        public Token CaseToken { get; }
        /// <summary>The case value; null for default.</summary>
        public Expression Expression { get; }
        public BranchConditional(Token caseToken, Expression expression) { CaseToken = caseToken; Expression = expression; }
    }

    public sealed class Branch
    {
        public IReadOnlyList<BranchConditional> Conditionals { get; }
        public BlockExpression Body { get; }
        public Branch(IReadOnlyList<BranchConditional> conditionals, BlockExpression body) { Conditionals = conditionals; Body = body; }
    }

    public Expression Conditional { get; }
    public IReadOnlyList<Branch> Branches { get; }
    public SwitchExpression(Token token, Expression conditional, IReadOnlyList<Branch> branches) : base(token) { Conditional = conditional; Branches = branches; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class ReturnExpression : Expression
{
    public Expression Body { get; }
    public ReturnExpression(Token token, Expression body) : base(token) => Body = body;
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class BreakExpression : Expression
{
    public BreakExpression(Token token) : base(token) { }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class ContinueExpression : Expression
{
    public ContinueExpression(Token token) : base(token) { }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class ExitExpression : Expression
{
    public ExitExpression(Token token) : base(token) { }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class ThrowExpression : Expression
{
    public Expression Expression { get; }
    public ThrowExpression(Token token, Expression expression) : base(token) => Expression = expression;
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class DeleteExpression : Expression
{
    public Expression Expression { get; }
    public DeleteExpression(Token token, Expression expression) : base(token) => Expression = expression;
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class TryCatchFinallyExpression : Expression
{
    public Expression Try { get; }
    /// <summary>The name bound in "catch (name)".</summary>
    public Token CatchVariable { get; }
    public Expression Catch { get; }
    public Expression Finally { get; }
    public TryCatchFinallyExpression(Token token, Expression @try, Token catchVariable, Expression @catch, Expression @finally) : base(token) { Try = @try; CatchVariable = catchVariable; Catch = @catch; Finally = @finally; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}

public sealed class EnumExpression : Expression
{
    public sealed class Declaration
    {
        public Token IdentifierToken { get; }
        public Expression Initializer { get; }
        public Declaration(Token identifierToken, Expression initializer) { IdentifierToken = identifierToken; Initializer = initializer; }
    }

    public Token NameToken { get; }
    public IReadOnlyList<Declaration> Declarations { get; }
    public EnumExpression(Token token, Token nameToken, IReadOnlyList<Declaration> declarations) : base(token) { NameToken = nameToken; Declarations = declarations; }
    public override T Accept<T>(IExpressionVisitor<T> visitor) => visitor.Visit(this);
}
