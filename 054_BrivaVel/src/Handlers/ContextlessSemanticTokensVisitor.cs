/*
 * Walks a parsed GML syntax tree and pushes semantic-token classifications (parameter, function,
 * variable, macro, enum, property, type) into the builder list, with no object or event scope
 * context. Each Visit method classifies the tokens it owns, recurses into children through Accept,
 * and returns a rough GmlType. Parents use that type to pick a classification: a Script result on
 * the right of an assignment or var initializer turns the assigned name into a function token. The
 * only per-instance state is derefStack, raised while the right side of a dot is visited, which
 * switches off constant, function, enum and asset lookups for member names. Block statements
 * outside the requested range are skipped, and cancellation is checked once per statement that is
 * visited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Feather.Logic;
using DalroMex.Feather.GML;
using static DalroMex.Feather.LanguageSpec;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Expressions.Statements;
using DalroMex.Feather.Rule.Compiler;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Resources;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace BrivaVel.Handlers
{
    /// <summary>
    /// The attribute silences the inspection for switches that list only some enum values and fall
    /// to a default, as the binary-operator switch does.
    /// </summary>
    [SuppressMessage("ReSharper", "SwitchStatementHandlesSomeKnownEnumValuesWithDefault")]
    internal sealed class ContextlessSemanticTokensVisitor : SemanticTokensVisitorBase
    {
        #region State

        /// <summary>
        /// Nesting depth of dot right-hand sides being visited; the Dot case increments it before
        /// the visit and decrements it after, so nested chains like a.b.c stay balanced.
        /// </summary>
        private int derefStack;

        /// <summary>
        /// Identifier lookups for constants, functions, enums and assets run only while this is
        /// false, so a member name after a dot is never painted as a global constant or function.
        /// </summary>
        private bool IsDereferencing => derefStack > 0;

        #endregion

        #region Lifecycle

        /// <summary>
        /// The visitor's own state, the dereference counter, starts at zero.
        /// </summary>
        public ContextlessSemanticTokensVisitor(List<TokenInfo> builder, Range range, CancellationToken cancellationToken) : base(builder, range, cancellationToken) { }

        #endregion

        #region Visit

        #region BasicExpressions
        /// <summary>
        /// Each parameter token is pushed before its default initializer is visited; base
        /// constructor arguments are also pushed as parameters and then visited. The Script type
        /// returned has no context, so callers classify the target name as a function without the
        /// deprecated modifier.
        /// </summary>
        public override GmlType? Visit(FunctionExpression expression)
        {
            for (int i = 0; i < expression.Parameters.Count; i++)
            {
                Push(expression.Parameters[i].Token, SemanticTokenType.Parameter);
                expression.Parameters[i].Initializer?.Accept(this);
            }

            if (expression.Base != null)
            {
                for (int i = 0; i < expression.Base.Arguments.Count; i++)
                {
                    Expression a = expression.Base.Arguments[i];
                    Push(a.Token, SemanticTokenType.Parameter);
                    a.Accept(this);
                }
            }

            expression.Body.Accept(this);
            return new(eGmlType.Script);
        }

        /// <summary>
        /// Returns whatever type visiting the wrapped FunctionExpression produces.
        /// </summary>
        public override GmlType? Visit(NewExpression expression) { return expression.FunctionExpression.Accept(this); }

        #endregion

        #region Statements

        public override GmlType? Visit(DeleteExpression expression)
        {
            expression.Expression.Accept(this);
            return null;
        }

        /// <summary>
        /// Catch and Finally are optional and skipped when null; the statement yields no type.
        /// </summary>
        public override GmlType? Visit(TryCatchFinallyExpression expression)
        {
            expression.Try.Accept(this);
            expression.Catch?.Accept(this);

            expression.Finally?.Accept(this);
            return null;
        }

        public override GmlType? Visit(ThrowExpression expression)
        {
            expression.Expression.Accept(this);
            return null;
        }

        /// <summary>
        /// Visits the switch subject, then for each branch its case labels followed by its body.
        /// </summary>
        public override GmlType? Visit(SwitchExpression expression)
        {
            expression.Conditional.Accept(this);
            for (int i = 0; i < expression.Branches.Count; i++)
            {
                SwitchExpression.Branch b = expression.Branches[i];
                for (int j = 0; j < b.Conditionals.Count; j++)
                {
                    SwitchExpression.BranchConditional jj = b.Conditionals[j];
                    // A default label has no expression, so only case labels are visited.
                    if (jj.CaseToken.Type != TokenType.Default)
                    {
                        jj.Expression.Accept(this);
                    }
                }

                b.Body.Accept(this);
            }

            return null;
        }

        /// <summary>
        /// Fallback classification for every declaration in the statement: global and static
        /// declarations carry their modifier, any other kind carries none.
        /// </summary>
        public override GmlType? Visit(VarExpression expression)
        {
            (SemanticTokenType?, SemanticTokenModifier[]) tokenPackage = expression.Type switch
            {
                VarExpression.VarDeclType.Global => (SemanticTokenType.Variable, GlobalModifier),
                VarExpression.VarDeclType.Static => (SemanticTokenType.Variable, StaticModifier),
                _ => (SemanticTokenType.Variable, NoModifiers)
            };

            for (int i = 0, ii = expression.Declarations.Count; i < ii; i++)
            {
                VarExpression.Declaration declaration = expression.Declarations[i];
                // The initializer is visited first because its type decides the name's
                // classification; a declaration with no initializer gives null and uses the
                // fallback tuple.
                GmlType? gmlType = declaration.Initializer?.Accept(this);

                (SemanticTokenType? nextType, SemanticTokenModifier[] mods) = gmlType is { Type: eGmlType.Script }
                    ? (SemanticTokenType.Function, (gmlType.Context?.Meta.Documentation.Deprecated ?? false) ? DeprecatedModifier : NoModifiers)
                    : tokenPackage;

                Push(declaration.Token, nextType, mods);
            }

            return null;
        }

        public override GmlType? Visit(WhileExpression expression)
        {
            expression.Conditional.Accept(this);
            expression.Body.Accept(this);
            return null;
        }

        public override GmlType? Visit(WithExpression expression)
        {
            expression.Capture.Accept(this);
            expression.Body.Accept(this);
            return null;
        }

        #endregion

        #region Expression

        /// <summary>
        /// Visits the callee, then arguments left to right; the result is always Undefined, so a
        /// call's result never makes an assignment target a function.
        /// </summary>
        public override GmlType? Visit(CallExpression expression)
        {
            expression.FunctionExpression.Accept(this);

            IReadOnlyList<Expression> arguments = expression.Arguments;
            for (int i = 0, ii = arguments.Count; i < ii; i++)
            {
                arguments[i].Accept(this);
            }

            return GmlType.Undefined;
        }

        #endregion

        #region Terminals

        /// <summary>
        /// Checks run in a fixed order and the first match wins: macro reference, built-in
        /// variable, constant, function, enum, project asset. Only the built-in variable check
        /// ignores dereferencing. Functions return a Script type; every other path returns Any, and
        /// an unmatched identifier pushes nothing.
        /// </summary>
        public override GmlType Visit(IdentifierExpression expression)
        {
            Token token = expression.Token;

            // Macro References
            if (token.MacroReference != null)
            {
                // For a macro-expanded token the macro reference is highlighted and no other
                // lookup runs.
                Push(token.MacroReference, SemanticTokenType.Macro);

                return GmlType.Any;
            }

            // Variables
            if (Spec.IsVariableVisibleIn(expression.Value, null, null) && Spec.TryGetVariable(expression.Value, out GMLSpecVariable spv))
            {
                Push(token, SemanticTokenType.Variable, spv.Deprecated ? DeprecatedSpecVariableModifier : DefaultLibraryModifier);
                return GmlType.Any;
            }

            // Constants
            if (IsDereferencing == false && Spec.TryGetConstant(expression.Value, out GMLSpecConstant specConst))
            {
                Push(token, GmlSemanticTokenType.Constant, specConst.Deprecated ? DeprecatedModifier : NoModifiers);
                return GmlType.Any;
            }

            // Functions
            if (IsDereferencing == false && Spec.TryGetFunction(expression.Value, out GMLSpecFunction specFunc))
            {
                Push(token, SemanticTokenType.Function, specFunc.Deprecated ? DeprecatedModifier : NoModifiers);
                // The Script type carries the identifier name so an assignment or var using this
                // value can mark its target as a function.
                return new(eGmlType.Script, expression.Value);
            }

            // Enums
            if (IsDereferencing == false && Spec.TryGetEnumeration(expression.Value, out GMLSpecEnumeration specEnum))
            {
                Push(token, SemanticTokenType.Enum, specEnum.Deprecated ? DeprecatedModifier : NoModifiers);
                return GmlType.Any;
            }

            // Assets
            if (IsDereferencing == false && ProjectAssetCache.TryGetValue(expression.Value, out ResourceBase resource) && !AssetBlacklist.Contains(resource.GetType()))
            {
                Push(token, SemanticTokenType.Type);
                return GmlType.Any;
            }

            return GmlType.Any;
        }

        /// <summary>
        /// Only the identifier token is pushed, as a type.
        /// </summary>
        public override GmlType Visit(ScopedIdentifierExpression expression)
        {
            Push(expression.IdentifierToken, SemanticTokenType.Type);
            return GmlType.Any;
        }

        /// <summary>
        /// Both the configuration token and the name of a macro definition are marked as macros.
        /// </summary>
        public override GmlType? Visit(MacroExpression expression)
        {
            Push(expression.ConfigToken, SemanticTokenType.Macro);
            Push(expression.NameToken, SemanticTokenType.Macro);
            return null;
        }

        /// <summary>
        /// Each key is pushed as a property; its value is visited only when present. Returns a
        /// Struct type.
        /// </summary>
        public override GmlType Visit(StructLiteralExpression expression)
        {
            IReadOnlyList<StructLiteralExpression.Definition> definitions = expression.Definitions;
            for (int i = 0, ii = definitions.Count; i < ii; i++)
            {
                StructLiteralExpression.Definition definition = definitions[i];
                Push(definition.KeyToken, SemanticTokenType.Property);
                definition.Value?.Accept(this);
            }

            return new(eGmlType.Struct);
        }

        #endregion

        #region Unexpected As the Root

        public override GmlType? Visit(BreakExpression expression) => null;

        public override GmlType? Visit(ContinueExpression expression) => null;

        /// <summary>
        /// Body is visited before the condition.
        /// </summary>
        public override GmlType? Visit(DoUntilExpression expression)
        {
            expression.Body.Accept(this);
            expression.Conditional.Accept(this);
            return null;
        }

        public override GmlType? Visit(ExitExpression expression) => null;

        /// <summary>
        /// Visits initializer, condition, body, then step statement; all but the body may be null.
        /// </summary>
        public override GmlType? Visit(ForExpression expression)
        {
            expression.Initializer?.Accept(this);
            expression.Conditional?.Accept(this);
            expression.Body.Accept(this);
            expression.Statement?.Accept(this);
            return null;
        }

        public override GmlType? Visit(IfExpression expression)
        {
            expression.Conditional.Accept(this);
            expression.Then.Accept(this);
            expression.Else?.Accept(this);
            return null;
        }

        public override GmlType? Visit(RepeatExpression expression)
        {
            expression.Conditional.Accept(this);
            expression.Body.Accept(this);
            return null;
        }

        /// <summary>
        /// A return with no value has a null body and is skipped.
        /// </summary>
        public override GmlType? Visit(ReturnExpression expression)
        {
            expression.Body?.Accept(this);
            return null;
        }

        /// <summary>
        /// Each member name is pushed as an enum member, followed by its initializer when present.
        /// </summary>
        public override GmlType? Visit(EnumExpression expression)
        {
            for (int i = 0; i < expression.Declarations.Count; i++)
            {
                EnumExpression.Declaration d = expression.Declarations[i];
                Push(d.IdentifierToken, SemanticTokenType.EnumMember);
                d.Initializer?.Accept(this);
            }

            return null;
        }

        public override GmlType? Visit(EmptyExpression expression) => null;

        #endregion

        #region Unexpected As a Child (?)

        /// <summary>
        /// The accessor's type is its left operand's type, or Undefined when that is null; indexes
        /// are visited only for their tokens. The second index exists only for two-index access
        /// such as grid[i, j].
        /// </summary>
        public override GmlType Visit(AccessorExpression expression)
        {
            GmlType gmlType = expression.Left.Accept(this) ?? GmlType.Undefined;
            expression.IndexX.Accept(this);

            Expression? indexY = expression.IndexY;
            if (indexY == null)
            {
                return gmlType;
            }

            indexY.Accept(this);
            return gmlType;
        }

        /// <summary>
        /// Both indexes are optional.
        /// </summary>
        public override GmlType Visit(ArrayExpression expression)
        {
            expression.IndexX?.Accept(this);
            expression.IndexY?.Accept(this);

            return GmlType.Any;
        }

        public override GmlType Visit(ArrayLiteralExpression expression)
        {
            IReadOnlyList<Expression> expressions = expression.Expressions;
            for (int i = 0, ii = expressions.Count; i < ii; i++)
            {
                expressions[i].Accept(this);
            }

            return GmlType.ArrayArgIdentity;
        }

        /// <summary>
        /// Result starts as Undefined, which the assignment cases keep.
        /// </summary>
        public override GmlType? Visit(BinaryOperatorExpression expression)
        {
            GmlType? result = GmlType.Undefined;
            switch (expression.Operator)
            {
                // For plain and ??= assignment, if the right side yields Script and the left is a
                // bare identifier, that identifier is pushed as Function after the left side has
                // already been visited. Example: foo = function() {} marks foo as a function.
                case TokenType.EqualsSign:
                case TokenType.NullCoalesceEquals:
                    expression.Left.Accept(this);
                    GmlType? rResult = expression.Right.Accept(this);
                    if (rResult != null && rResult.Type == eGmlType.Script)
                    {
                        if (expression.Left is IdentifierExpression leftIdentifier)
                        {
                            Push(leftIdentifier.Token, SemanticTokenType.Function, rResult.Context?.Meta.Documentation.Deprecated ?? false ? DeprecatedModifier : NoModifiers);
                        }
                    }
                    break;

                // Compound assignments visit both sides and keep the Undefined result.
                case TokenType.PlusEquals:
                case TokenType.MinusEquals:
                case TokenType.MultiplyEquals:
                case TokenType.DivideEquals:
                case TokenType.ModuloEquals:
                case TokenType.BitwiseXOrEquals:
                case TokenType.BitwiseAndEquals:
                case TokenType.BitwiseOrEquals:
                case TokenType.BitShiftLeftEquals:
                case TokenType.BitShiftRightEquals:
                    expression.Left.Accept(this);
                    expression.Right.Accept(this);
                    break;

                // Comparisons and logical operators always yield Bool.
                case TokenType.LessThan:
                case TokenType.LessThanOrEqualTo:
                case TokenType.GreaterThan:
                case TokenType.GreaterThanOrEqualTo:
                case TokenType.And:
                case TokenType.Or:
                case TokenType.Xor:
                case TokenType.NotEqualTo:
                case TokenType.EqualTo:
                    expression.Left.Accept(this);
                    expression.Right.Accept(this);
                    result = GmlType.Bool;
                    break;

                // Arithmetic and bitwise operators combine both side types through
                // GetTypeForBinaryOperation; a null right type becomes Undefined, while a null
                // left type is passed as is.
                case TokenType.Addition:
                case TokenType.Subtraction:
                case TokenType.Multiplication:
                case TokenType.Division:
                case TokenType.Div:
                case TokenType.Modulo:
                case TokenType.BitwiseXOr:
                case TokenType.BitwiseAnd:
                case TokenType.BitwiseOr:
                case TokenType.BitShiftLeft:
                case TokenType.BitShiftRight:
                case TokenType.NullCoalesce:
                    GmlType? left = expression.Left.Accept(this);
                    GmlType right = expression.Right.Accept(this) ?? GmlType.Undefined;

                    result = GmlType.GetTypeForBinaryOperation(expression.Operator, left, right);
                    break;

                // The right side is visited under a raised derefStack only when the left type has
                // a context or the right is not a plain identifier. Otherwise the member name is
                // not visited and gets no token; for obj.x with a context-free obj, x stays plain
                // and the result is Any.
                case TokenType.Dot:
                    GmlType? baseType = expression.Left.Accept(this);
                    if (baseType?.Context != null || expression.Right is not IdentifierExpression)
                    {
                        derefStack++;
                        result = expression.Right.Accept(this);
                        derefStack--;
                    }
                    else { result = GmlType.Any; }
                    break;

                // Any operator not listed above throws, so a new binary operator needs its own
                // case here.
                default:
                    throw new InvalidOperationException($"INTERNAL FEATHER ERROR -- BINOP {expression.Token} NOT IMPLEMENTED");
            }

            return result;
        }

        /// <summary>
        /// Statements outside the requested range are skipped entirely; a cancelled request throws
        /// here before the next in-range statement is visited.
        /// </summary>
        public override GmlType? Visit(BlockExpression expression)
        {
            IReadOnlyList<Expression> expressions = expression.Expressions;
            for (int i = 0, ii = expressions.Count; i < ii; i++)
            {
                Expression statement = expressions[i];
                if (IsExpressionInRange(statement))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    statement.Accept(this);
                }
            }

            return null;
        }

        /// <summary>
        /// A macro-expanded boolean highlights the macro reference; the type is Bool either way.
        /// </summary>
        public override GmlType Visit(BooleanExpression expression)
        {
            if (expression.Token.MacroReference != null)
            {
                Push(expression.Token.MacroReference, SemanticTokenType.Macro);
                return GmlType.Bool;
            }

            return GmlType.Bool;
        }

        /// <summary>
        /// A macro-expanded string returns before any template parts are visited.
        /// </summary>
        public override GmlType Visit(StringExpression expression)
        {
            if (expression.Token.MacroReference != null)
            {
                Push(expression.Token.MacroReference, SemanticTokenType.Macro);
                return GmlType.String;
            }

            // Template parts are visited in order so their tokens are classified.
            if (expression.IsTemplate)
            {
                for (int i = 0; i < expression.TemplateExpressions.Count; i++)
                {
                    expression.TemplateExpressions[i].Accept(this);
                }
            }

            return GmlType.String;
        }

        /// <summary>
        /// The ternary's type is the Then branch's type; Else is visited only for its tokens.
        /// </summary>
        public override GmlType? Visit(TernaryExpression expression)
        {
            expression.Conditional.Accept(this);
            GmlType? a = expression.Then.Accept(this);
            expression.Else.Accept(this);

            return a;
        }

        public override GmlType? Visit(EndOfScriptExpression expression) => null;

        /// <summary>
        /// A macro-expanded number highlights the macro reference; the type is Real either way.
        /// </summary>
        public override GmlType Visit(NumberExpression expression)
        {
            if (expression.Token.MacroReference != null)
            {
                Push(expression.Token.MacroReference, SemanticTokenType.Macro);
                return GmlType.Real;
            }

            return GmlType.Real;
        }

        /// <summary>
        /// Postfix operators pass their operand's type through unchanged.
        /// </summary>
        public override GmlType? Visit(PostfixOperatorExpression expression)
        {
            return expression.Left.Accept(this);
        }

        /// <summary>
        /// A negated number literal such as -1 yields ArgumentIdentity instead of Real; every other
        /// prefix operation passes the operand's type through.
        /// </summary>
        public override GmlType? Visit(PrefixOperatorExpression expression)
        {
            GmlType? gmlType = expression.Right.Accept(this);
            return expression.Right is NumberExpression && expression.Operation == TokenType.Subtraction ? GmlType.ArgumentIdentity : gmlType;
        }

        #endregion

        #endregion
    }
}
