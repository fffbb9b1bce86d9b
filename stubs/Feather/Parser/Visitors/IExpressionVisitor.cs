// Stand-in for the Feather GML engine: the visitor over its syntax tree.
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Expressions.Statements;

namespace DalroMex.Feather.GML.Parser.Visitors;

/// <summary>
/// Declares a visitor over the syntax tree's node kinds, with one Visit overload per node class,
/// each returning a caller-chosen T; the argument's static type selects the overload.
/// </summary>
public interface IExpressionVisitor<T>
{
    T Visit(FunctionExpression expression);
    T Visit(NewExpression expression);
    T Visit(DeleteExpression expression);
    T Visit(TryCatchFinallyExpression expression);
    T Visit(ThrowExpression expression);
    T Visit(StructLiteralExpression expression);
    T Visit(BreakExpression expression);
    T Visit(ContinueExpression expression);
    T Visit(DoUntilExpression expression);
    T Visit(ExitExpression expression);
    T Visit(ForExpression expression);
    T Visit(IfExpression expression);
    T Visit(RepeatExpression expression);
    T Visit(ReturnExpression expression);
    T Visit(SwitchExpression expression);
    T Visit(VarExpression expression);
    T Visit(WhileExpression expression);
    T Visit(WithExpression expression);
    T Visit(EnumExpression expression);
    T Visit(EmptyExpression expression);
    T Visit(AccessorExpression expression);
    T Visit(ArrayExpression expression);
    T Visit(ArrayLiteralExpression expression);
    T Visit(BinaryOperatorExpression expression);
    T Visit(BlockExpression expression);
    T Visit(BooleanExpression expression);
    T Visit(CallExpression expression);
    T Visit(IdentifierExpression expression);
    T Visit(ScopedIdentifierExpression expression);
    T Visit(MacroExpression expression);
    T Visit(NumberExpression expression);
    T Visit(PostfixOperatorExpression expression);
    T Visit(PrefixOperatorExpression expression);
    T Visit(StringExpression expression);
    T Visit(TernaryExpression expression);
    T Visit(EndOfScriptExpression expression);
    T Visit(ScriptExpression expression);
}
