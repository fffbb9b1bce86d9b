// Stand-in for the Feather GML engine: a visitor that walks the whole tree of a context's script;
// subclasses override the nodes they look for.
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Expressions.Statements;

namespace DalroMex.Feather.GML.Parser.Visitors;

public abstract class ContextualVisitor : IExpressionVisitor<int>
{
    public ResourceContext Context { get; }

    protected ContextualVisitor(ResourceContext context) => Context = context;

    public virtual int Visit(ScriptExpression expression)
    {
        foreach (Expression x in expression.Expressions) x?.Accept(this);
        return 0;
    }

    public virtual int Visit(BlockExpression expression)
    {
        foreach (Expression x in expression.Expressions) x?.Accept(this);
        return 0;
    }

    public virtual int Visit(FunctionExpression expression)
    {
        foreach (var x in expression.Parameters) x.Initializer?.Accept(this);
        expression.Base?.Accept(this);
        expression.Body?.Accept(this);
        return 0;
    }

    public virtual int Visit(NewExpression expression)
    {
        expression.FunctionExpression?.Accept(this);
        return 0;
    }

    public virtual int Visit(DeleteExpression expression)
    {
        expression.Expression?.Accept(this);
        return 0;
    }

    public virtual int Visit(TryCatchFinallyExpression expression)
    {
        expression.Try?.Accept(this);
        expression.Catch?.Accept(this);
        expression.Finally?.Accept(this);
        return 0;
    }

    public virtual int Visit(ThrowExpression expression)
    {
        expression.Expression?.Accept(this);
        return 0;
    }

    public virtual int Visit(StructLiteralExpression expression)
    {
        foreach (var x in expression.Definitions) x.Value?.Accept(this);
        return 0;
    }

    public virtual int Visit(BreakExpression expression)
    {
        return 0;
    }

    public virtual int Visit(ContinueExpression expression)
    {
        return 0;
    }

    public virtual int Visit(DoUntilExpression expression)
    {
        expression.Body?.Accept(this);
        expression.Conditional?.Accept(this);
        return 0;
    }

    public virtual int Visit(ExitExpression expression)
    {
        return 0;
    }

    public virtual int Visit(ForExpression expression)
    {
        expression.Initializer?.Accept(this);
        expression.Conditional?.Accept(this);
        expression.Statement?.Accept(this);
        expression.Body?.Accept(this);
        return 0;
    }

    public virtual int Visit(IfExpression expression)
    {
        expression.Conditional?.Accept(this);
        expression.Then?.Accept(this);
        expression.Else?.Accept(this);
        return 0;
    }

    public virtual int Visit(RepeatExpression expression)
    {
        expression.Conditional?.Accept(this);
        expression.Body?.Accept(this);
        return 0;
    }

    public virtual int Visit(ReturnExpression expression)
    {
        expression.Body?.Accept(this);
        return 0;
    }

    public virtual int Visit(SwitchExpression expression)
    {
        expression.Conditional?.Accept(this);
        foreach (var b in expression.Branches) { foreach (var c in b.Conditionals) c.Expression?.Accept(this); b.Body.Accept(this); }
        return 0;
    }

    public virtual int Visit(VarExpression expression)
    {
        foreach (var x in expression.Declarations) x.Initializer?.Accept(this);
        return 0;
    }

    public virtual int Visit(WhileExpression expression)
    {
        expression.Conditional?.Accept(this);
        expression.Body?.Accept(this);
        return 0;
    }

    public virtual int Visit(WithExpression expression)
    {
        expression.Capture?.Accept(this);
        expression.Body?.Accept(this);
        return 0;
    }

    public virtual int Visit(EnumExpression expression)
    {
        foreach (var x in expression.Declarations) x.Initializer?.Accept(this);
        return 0;
    }

    public virtual int Visit(EmptyExpression expression)
    {
        return 0;
    }

    public virtual int Visit(AccessorExpression expression)
    {
        expression.Left?.Accept(this);
        expression.IndexX?.Accept(this);
        expression.IndexY?.Accept(this);
        return 0;
    }

    public virtual int Visit(ArrayExpression expression)
    {
        expression.Left?.Accept(this);
        expression.IndexX?.Accept(this);
        expression.IndexY?.Accept(this);
        return 0;
    }

    public virtual int Visit(ArrayLiteralExpression expression)
    {
        foreach (Expression x in expression.Expressions) x?.Accept(this);
        return 0;
    }

    public virtual int Visit(BinaryOperatorExpression expression)
    {
        expression.Left?.Accept(this);
        expression.Right?.Accept(this);
        return 0;
    }

    public virtual int Visit(BooleanExpression expression)
    {
        return 0;
    }

    public virtual int Visit(CallExpression expression)
    {
        expression.FunctionExpression?.Accept(this);
        foreach (Expression x in expression.Arguments) x?.Accept(this);
        return 0;
    }

    public virtual int Visit(IdentifierExpression expression)
    {
        return 0;
    }

    public virtual int Visit(ScopedIdentifierExpression expression)
    {
        return 0;
    }

    public virtual int Visit(MacroExpression expression)
    {
        return 0;
    }

    public virtual int Visit(NumberExpression expression)
    {
        return 0;
    }

    public virtual int Visit(PostfixOperatorExpression expression)
    {
        expression.Left?.Accept(this);
        return 0;
    }

    public virtual int Visit(PrefixOperatorExpression expression)
    {
        expression.Right?.Accept(this);
        return 0;
    }

    public virtual int Visit(StringExpression expression)
    {
        foreach (Expression x in expression.TemplateExpressions) x?.Accept(this);
        return 0;
    }

    public virtual int Visit(TernaryExpression expression)
    {
        expression.Conditional?.Accept(this);
        expression.Then?.Accept(this);
        expression.Else?.Accept(this);
        return 0;
    }

    public virtual int Visit(EndOfScriptExpression expression)
    {
        return 0;
    }
}
