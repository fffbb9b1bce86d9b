/*
 * Collects semantic token entries for a GML script by walking its parsed expression tree and
 * appending to a list the caller supplies. Derived visitors implement each expression kind and
 * call Push to record classified tokens. The script visit filters its top-level children against
 * an optional editor range and checks cancellation before visiting each one. The modifier arrays
 * are shared static instances, so every call to Push can pass one without allocating a new array.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Expressions.Statements;
using DalroMex.Feather.GML.Parser.Visitors;
using DalroMex.Feather.Rule.Compiler;

using OmniSharp.Extensions.LanguageServer.Protocol.Models;

using SolbeTec.Resources;

using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace BrivaVel.Handlers;

internal abstract class SemanticTokensVisitorBase : IExpressionVisitor<GmlType>
{
    /// <summary>
    /// Shared by all instances and all pushed tokens, so these arrays must not be modified.
    /// </summary>
    protected static readonly SemanticTokenModifier[] StaticModifier = [SemanticTokenModifier.Static];
    protected static readonly SemanticTokenModifier[] GlobalModifier = [GmlSemanticTokenModifier.Global];
    protected static readonly SemanticTokenModifier[] DeprecatedModifier = [SemanticTokenModifier.Deprecated];
    protected static readonly SemanticTokenModifier[] DefaultLibraryModifier = [SemanticTokenModifier.DefaultLibrary];
    protected static readonly SemanticTokenModifier[] DeprecatedSpecVariableModifier = [SemanticTokenModifier.DefaultLibrary, SemanticTokenModifier.Deprecated];
    protected static readonly SemanticTokenModifier[] UnsetModifier = [GmlSemanticTokenModifier.Unset];
    protected static readonly SemanticTokenModifier[] NoModifiers = Array.Empty<SemanticTokenModifier>();
    protected static readonly HashSet<Type> AssetBlacklist = [typeof(GMTextureGroup), typeof(GMRSpriteGraphic)];
    protected readonly CancellationToken cancellationToken;

    /// <summary>
    /// Owned by the caller and only appended to here; a null list is rejected in the constructor.
    /// </summary>
    protected readonly List<TokenInfo> builder;
    /// <summary>
    /// Null means no restriction, so every top-level expression is visited.
    /// </summary>
    protected readonly Range? range;

    protected SemanticTokensVisitorBase(List<TokenInfo> builder, Range? range, CancellationToken cancellationToken)
    {
        this.builder = builder ?? throw new ArgumentNullException(nameof(builder));
        this.range = range;
        this.cancellationToken = cancellationToken;
    }

    public abstract GmlType? Visit(FunctionExpression expression);
    public abstract GmlType? Visit(NewExpression expression);
    public abstract GmlType? Visit(DeleteExpression expression);
    public abstract GmlType? Visit(TryCatchFinallyExpression expression);
    public abstract GmlType? Visit(ThrowExpression expression);
    public abstract GmlType? Visit(StructLiteralExpression expression);
    public abstract GmlType? Visit(BreakExpression expression);
    public abstract GmlType? Visit(ContinueExpression expression);
    public abstract GmlType? Visit(DoUntilExpression expression);
    public abstract GmlType? Visit(ExitExpression expression);
    public abstract GmlType? Visit(ForExpression expression);
    public abstract GmlType? Visit(IfExpression expression);
    public abstract GmlType? Visit(RepeatExpression expression);
    public abstract GmlType? Visit(ReturnExpression expression);
    public abstract GmlType? Visit(SwitchExpression expression);
    public abstract GmlType? Visit(VarExpression expression);
    public abstract GmlType? Visit(WhileExpression expression);
    public abstract GmlType? Visit(WithExpression expression);
    public abstract GmlType? Visit(EnumExpression expression);
    public abstract GmlType? Visit(EmptyExpression expression);
    public abstract GmlType? Visit(AccessorExpression expression);
    public abstract GmlType? Visit(ArrayExpression expression);
    public abstract GmlType? Visit(ArrayLiteralExpression expression);
    public abstract GmlType? Visit(BinaryOperatorExpression expression);
    public abstract GmlType? Visit(BlockExpression expression);
    public abstract GmlType? Visit(BooleanExpression expression);
    public abstract GmlType? Visit(CallExpression expression);
    public abstract GmlType? Visit(IdentifierExpression expression);
    public abstract GmlType? Visit(ScopedIdentifierExpression expression);
    public abstract GmlType? Visit(MacroExpression expression);
    public abstract GmlType? Visit(NumberExpression expression);
    public abstract GmlType? Visit(PostfixOperatorExpression expression);
    public abstract GmlType? Visit(PrefixOperatorExpression expression);
    public abstract GmlType? Visit(StringExpression expression);
    public abstract GmlType? Visit(TernaryExpression expression);
    public abstract GmlType? Visit(EndOfScriptExpression expression);

    /// <summary>
    /// Returns null because a whole script has no type of its own. Children outside the range are
    /// skipped entirely, so none of their tokens are produced.
    /// </summary>
    public virtual GmlType? Visit(ScriptExpression expression)
    {
        foreach (Expression child in expression.Expressions)
        {
            if (IsExpressionInRange(child))
            {
                // Throws OperationCanceledException before the next child starts, so a cancelled
                // request stops between top-level expressions rather than partway through one.
                cancellationToken.ThrowIfCancellationRequested();
                child.Accept(this);
            }
        }

        return null;
    }

    /// <summary>
    /// Token lines are 1-based and LSP range lines are 0-based, hence the subtraction of one. A
    /// null expression or a null range counts as in range.
    /// </summary>
    protected bool IsExpressionInRange(Expression? expr)
    {
        if (expr == null || range == null)
        {
            return true;
        }

        Token exprStart = expr.StartToken;
        // An expression with no end token is treated as occupying only its start token's line.
        Token exprEnd = expr.EndToken ?? expr.StartToken;
        if (exprStart.Line - 1 <= range.Start.Line && exprEnd.Line - 1 >= range.Start.Line)
        {
            return true;
        }

        if (range.Start.Line <= exprStart.Line - 1 && range.End.Line >= exprEnd.Line - 1)
        {
            return true;
        }

        return false;
    }

    protected void Push(Token token, SemanticTokenType? tokenType, params SemanticTokenModifier[] tokenModifiers)
    {
        if (token == null)
        {
            // bad binop
            return;
        }

        if (token.Value != null && token.Value.Length > 0 && token.Value[0] == '$')
        {
            // hex literal, handled by the syntax textmate
            return;
        }

        // Converts the 1-based token position to 0-based. A token with a null value is recorded
        // with a length of one.
        builder.Add(new TokenInfo(token.Line - 1, token.Column - 1, token.Value?.Length ?? 1, tokenType, tokenModifiers));
    }
}
