/*
 * Walks a parsed GML script tree and emits semantic token entries (functions, variables,
 * parameters, macros, enums, properties, types) through the base class's Push. Along the way it
 * infers a rough GmlType for each expression, so that identifiers reached through dot access,
 * calls, with blocks and struct literals can be classified against the right resource context. A
 * stack of ResourceContext tracks scope: its top is "self" and the entry below is "other".
 * Visit(ScriptExpression) must seed that stack before anything reads it; function visits swap in a
 * fresh stack and restore the old one, while with blocks, dot access and struct literals push and
 * pop around their operands. Four depth counters record whether the walk is in a value position, a
 * dereference, a new expression or a with block, and each changes how types are unwrapped or names
 * are resolved.
 */
using System.Collections;
using System.Diagnostics;
using Feather.Logic;
using DalroMex.Feather;
using DalroMex.Feather.GML;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Expressions.Statements;
using DalroMex.Feather.GML.Parser.Visitors;
using DalroMex.Feather.GUI.Intellisense;
using DalroMex.Feather.Rule.Compiler;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Resources;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace BrivaVel.Handlers;

/// <summary>
/// Macro bodies are handled by reparsing their tokens and visiting them with a nested instance that
/// writes into the same token builder.
/// </summary>
internal sealed class ContextualSemanticTokensVisitor : SemanticTokensVisitorBase
{
    /// <summary>
    /// Raised around sub-expressions whose value is consumed, such as conditions, initializers,
    /// arguments and right-hand sides. While it is above zero, accessor and array visits unwrap
    /// collection types to their element type.
    /// </summary>
    private int conditionalStack;
    /// <summary>
    /// Above zero only while the right operand of a dot is visited. Most identifier lookups are
    /// then skipped, so the name resolves only against the dereferenced context's members.
    /// </summary>
    private int derefStack;
    /// <summary>
    /// Above zero inside a new expression, so the call visit treats its callee as a constructor.
    /// The call visit lowers it again while visiting arguments.
    /// </summary>
    private int newStack;
    /// <summary>
    /// Above zero inside a with body. An identifier that resolves nowhere is then typed as
    /// ArgumentIdentity rather than Undefined.
    /// </summary>
    private int withStack;
    /// <summary>
    /// Holds the name being assigned a function literal, set by var declarations and plain
    /// assignments. Visit(FunctionExpression) uses it to build its context lookup key. It is saved
    /// and cleared around calls and struct literals so that a nested function does not pick up an
    /// outer name.
    /// </summary>
    private string currentVarDeclIdent;
    /// <summary>
    /// Scope stack for self and other. It is replaced wholesale while a function body is visited
    /// and must never be empty when SelfContext is read.
    /// </summary>
    private Stack<ResourceContext> contextStack;

    /// <summary>
    /// The context whose locals and parameters are in scope. It changes only while a function body
    /// is visited.
    /// </summary>
    public ResourceContext Context { get; private set; }
    public ResourceContext LocalContext => Context;
    /// <summary>
    /// Stack&lt;T&gt;.Peek throws on an empty stack, so this property is unusable until
    /// Visit(ScriptExpression) or Visit(FunctionExpression) has pushed an entry.
    /// </summary>
    public ResourceContext SelfContext => contextStack.Peek();
    /// <summary>
    /// Returns null when only one context is on the stack, for example in a plain script. A
    /// collision event supplies a value because the collided-with object is pushed beneath self.
    /// </summary>
    public ResourceContext OtherContext => contextStack.Skip(1).FirstOrDefault();
    /// <summary>
    /// Assigned only while a function body is visited, taken from the function context's own
    /// CallingContext, and restored afterwards. It is null at script level.
    /// </summary>
    public ResourceContext CallingContext { get; private set; }
    /// <summary>
    /// Locals live on the current context, not on self. Inside a with block or after a dot, locals
    /// keep coming from the enclosing script or function.
    /// </summary>
    public Dictionary<string, GmlVariable> LocalVariables => LocalContext.Meta.LocalVariables;

    /// <summary>
    /// DebuggerDisplay makes a debugger show the dictionary's values for this property.
    /// </summary>
    [DebuggerDisplay("{Values}")]
    public Dictionary<string, GmlVariable> InstanceVariables => SelfContext.Meta.InstanceVariables;
    public Dictionary<string, GmlVariable> StaticVariables => SelfContext.Meta.StaticVariables;
    private bool IsConditional => conditionalStack > 0;
    private bool IsDereferencing => derefStack > 0;
    private bool InNewExpression => newStack > 0;
    private bool InWithContext => withStack > 0;

    /// <summary>
    /// The context stack starts empty here; callers must enter through Visit(ScriptExpression) so
    /// that self is seeded before any identifier is resolved.
    /// </summary>
    public ContextualSemanticTokensVisitor (ResourceContext context, List<TokenInfo> builder, Range range, CancellationToken cancellationToken) : base(builder, range, cancellationToken)
    {
        this.Context = context;
        this.contextStack = new Stack<ResourceContext>(8);
    }

    /// <summary>
    /// Entry point for a whole script. It picks the initial self (and, for collisions, other) from
    /// the kind of resource that owns the code, then runs the base traversal.
    /// </summary>
    public override GmlType Visit (ScriptExpression expression)
    {
        // Clearing lets the same instance be reused for another script without stale scopes.
        this.contextStack.Clear();
        // For a collision event in object A against object B, B is pushed first. Once A is pushed
        // below, the stack is [A, B], so SelfContext is A and OtherContext is B.
        if ((this.Context.Container as SolbeTec.Resources.GMEvent) is { eventType: SolbeTec.GMX.EventToString.CollisionEvent, collisionObjectId: not null } gmEvent
            && this.Context.Project.Contexts.TryGetObject(gmEvent.collisionObjectId, out ResourceContext collidesWithContext))
        {
            this.contextStack.Push(collidesWithContext);
        }
        // Room instance code runs as the instance's object. If that object's context cannot be
        // found, the code's own context stands in as self.
        if (this.Context.Container as GMRInstance is {ObjectResource: not null} instance)
        {
            if (this.Context.Project.Contexts.TryGetObject(instance.ObjectResource, out ResourceContext newSelfContext))
            {
                this.contextStack.Push(newSelfContext);
            }
            else
            {
                this.contextStack.Push(this.Context);
            }
        }
        else if ((this.Context.Container as SolbeTec.Resources.GMEvent) is not null && this.Context.Project.Contexts.TryGetObjectFromEvent(this.Context, out ResourceContext objectContext))
        {
            this.contextStack.Push(objectContext);
        }
        else if (this.Context.Type == ContextType.Script)
        {
            this.contextStack.Push(this.Context.Project.Global);
        }
        else
        {
            this.contextStack.Push(this.Context);
        }

        // Debugger.Break signals a breakpoint to an attached debugger. The walk then continues
        // with a null self, which later lookups dereference.
        if (this.SelfContext == null)
        {
            Debugger.Break();
        }

        return base.Visit(expression);
    }

    /// <summary>
    /// Resolves the context for a function literal, then visits its parameters, base-constructor
    /// call and body under that context, with self chosen by climbing parent contexts. If no
    /// context is found, only the name token is emitted and the body is skipped entirely.
    /// </summary>
    public override GmlType Visit (FunctionExpression expression)
    {
        this.Push(expression.Identifier, SemanticTokenType.Function);

        string contextName;
        // Nested functions are keyed under their enclosing function. Inside a function context
        // named scr_move, var helper = function(){} is looked up as "scr_move$$helper".
        if (this.Context.Type == ContextType.Function)
        {
            contextName = $"{this.Context.Name}$$";
            contextName += this.currentVarDeclIdent ?? expression.FunctionName;
        }
        else if (this.Context.Type == ContextType.Event && this.Context.Project.Contexts.TryGetObjectFromEvent(this.Context, out ResourceContext c))
        {
            contextName = $"{c.Name}_{EventNames.GetShortName((GMEvent)this.Context.Container, out _, out _)}$$";
            contextName += this.currentVarDeclIdent ?? expression.FunctionName;
        }
        else
        {
            // Top-level functions are keyed by the assigned name when one is pending, otherwise by
            // the function's own name.
            contextName = this.currentVarDeclIdent ?? expression.FunctionName;
        }

        // Without a matching context the caller still receives a Function type, just without a
        // context or documentation attached.
        if (!this.Context.Project.Contexts.TryGetFunction(contextName, out ResourceContext funcContext))
        {
            return new GmlType(eGmlType.Function);
        }

        // Context, CallingContext and the stack are saved here and restored only after the body
        // has been visited, so every scope push in between lands on the function's own stack.
        ResourceContext prevContext = this.Context;
        ResourceContext prevCallingContext = this.CallingContext;
        Stack<ResourceContext> prevContextStack = this.contextStack;

        this.Context = funcContext;
        this.contextStack = new Stack<ResourceContext>(8);
        this.CallingContext = this.Context.CallingContext;

        // Climbs parent contexts to find the default self. The climb stops at an object, at a
        // constructor, or at a function declared directly in a script. An event is replaced by its
        // object, which then stops the climb on the next pass. A struct, or a context without a
        // parent, also stops it.
        ResourceContext defaultStack = this.Context;
        while (defaultStack != null)
        {
            ResourceContext defParent = defaultStack.ParentContext;
            if (defaultStack.Type == ContextType.Object || defaultStack.Type == ContextType.Function && defaultStack.Meta.IsConstructor || defaultStack.Type == ContextType.Function && defParent?.Type == ContextType.Script)
            {
                break;
            }

            if (defaultStack.Type == ContextType.Event && this.Context.Project.Contexts.TryGetObjectFromEvent(defaultStack, out ResourceContext eventObjectContext))
            {
                defaultStack = eventObjectContext;
            }
            else if (defaultStack.Type == ContextType.Struct || defParent == null)
            {
                break;
            }
            else
            {
                defaultStack = defParent;
            }
        }

        // A climb that ends on a script means the function runs with global as self.
        if (defaultStack != null && defaultStack.Type == ContextType.Script)
        {
            defaultStack = this.Context.Project.Global;
        }

        // A plain (non-constructor) function whose calling context is global also treats global as
        // self.
        if (defaultStack != null && defaultStack.Type == ContextType.Function && defaultStack.Meta is { IsConstructor: false } && CallingContext == this.Context.Project.Global)
        {
            defaultStack = CallingContext;
        }

        this.contextStack.Push(defaultStack);

        // Parameter names are emitted as Parameter tokens. Default-value initializers are visited
        // without raising the value-position counter.
        for (int i = 0; i < expression.Parameters.Count; i++)
        {
            FunctionExpression.Parameter param = expression.Parameters[i];
            this.Push(param.Token, SemanticTokenType.Parameter);
            param.Initializer?.Accept<GmlType>(this);
        }

        // Constructor inheritance. The parent constructor call is resolved with self temporarily
        // set to the parent context, or to that parent's object when the parent is an event with
        // eventType 0.
        if (expression.Base is not null)
        {
            if (this.SelfContext.ParentContext is not null)
            {
                ResourceContext parentSelfContext = this.SelfContext.ParentContext;
                if (parentSelfContext.Container is GMEvent {eventType: 0} && this.Context.Project.Contexts.TryGetObjectFromEvent(parentSelfContext, out ResourceContext parentSelfContextFromEvent))
                {
                    this.contextStack.Push(parentSelfContextFromEvent);
                }
                else
                {
                    this.contextStack.Push(parentSelfContext);
                }

                // The pushed parent context is popped straight after the parent's function
                // expression, so the base arguments below resolve under the function's own self.
                expression.Base.FunctionExpression.Accept<GmlType>(this);
                this.contextStack.Pop();
            }

            // Base arguments are emitted as Parameter tokens and then visited, even when self has
            // no parent context.
            for (int i = 0; i < expression.Base.Arguments.Count; i++)
            {
                Expression parentParam = expression.Base.Arguments[i];
                this.Push(parentParam.Token, SemanticTokenType.Parameter);
                parentParam.Accept<GmlType>(this);
            }
        }

        expression.Body.Accept<GmlType>(this);

        this.Context = prevContext;
        this.CallingContext = prevCallingContext;
        this.contextStack = prevContextStack;
        // Returning the context lets the var-declaration, assignment and call visits read the
        // function's metadata, such as deprecation, parameters and return type.
        return new GmlType(eGmlType.Function, funcContext);
    }

    public override GmlType Visit (NewExpression expression)
    {
        // The counter is raised only around the callee, so Visit(CallExpression) sees a
        // constructor call. That visit lowers the counter again for its arguments.
        this.newStack++;
        GmlType result = expression.FunctionExpression.Accept<GmlType>(this);
        this.newStack--;
        return result;
    }

    public override GmlType Visit (DeleteExpression expression)
    {
        // The operand is a value position, so collection accesses inside it unwrap to element
        // types.
        this.conditionalStack++;
        expression.Expression.Accept<GmlType>(this);
        this.conditionalStack--;
        return null;
    }

    /// <summary>
    /// Each part is visited in source order. Catch and finally may be absent.
    /// </summary>
    public override GmlType Visit (TryCatchFinallyExpression expression)
    {
        expression.Try.Accept<GmlType>(this);
        expression.Catch?.Accept<GmlType>(this);
        expression.Finally?.Accept<GmlType>(this);
        return null;
    }

    public override GmlType Visit (ThrowExpression expression)
    {
        this.conditionalStack++;
        expression.Expression.Accept<GmlType>(this);
        this.conditionalStack--;
        return null;
    }

    /// <summary>
    /// The switch value and each non-default case label are value positions. Branch bodies are
    /// visited with the counter unchanged.
    /// </summary>
    public override GmlType Visit (SwitchExpression expression)
    {
        this.conditionalStack++;
        expression.Conditional.Accept<GmlType>(this);
        this.conditionalStack--;
        for (int i = 0; i < expression.Branches.Count; i++)
        {
            SwitchExpression.Branch branch = expression.Branches[i];
            for (int j = 0; j < branch.Conditionals.Count; j++)
            {
                SwitchExpression.BranchConditional conditional = branch.Conditionals[j];
                if (conditional.CaseToken.Type != TokenType.Default)
                {
                    this.conditionalStack++;
                    conditional.Expression.Accept<GmlType>(this);
                    this.conditionalStack--;
                }
            }

            branch.Body.Accept<GmlType>(this);
        }

        return null;
    }

    /// <summary>
    /// Emits each declared name as a Variable (with a global or static modifier taken from the
    /// declaration kind), or as a Function when its initializer evaluates to a function.
    /// </summary>
    public override GmlType Visit (VarExpression expression)
    {
        SemanticTokenModifier[] modifier;
        if (expression.Type == VarExpression.VarDeclType.Global)
        {
            modifier = GlobalModifier;
        }
        else if (expression.Type == VarExpression.VarDeclType.Static)
        {
            modifier = StaticModifier;
        }
        else
        {
            modifier = NoModifiers;
        }
        IReadOnlyList<VarExpression.Declaration> declarations = expression.Declarations;
        for (int count = declarations.Count, i = 0; i < count; i++)
        {
            VarExpression.Declaration declaration = declarations[i];

            GmlType declType;
            if (declaration.Initializer is not null)
            {
                // Recording the name lets Visit(FunctionExpression) key the literal's context by
                // the variable name, as in var helper = function(){}.
                if (declaration.Initializer is FunctionExpression)
                {
                    this.currentVarDeclIdent = declaration.Name;
                }

                this.conditionalStack++;
                declType = declaration.Initializer?.Accept<GmlType>(this);
                this.conditionalStack--;
            }
            else
            {
                declType = null;
            }

            if (declType is not null && declType.Type == eGmlType.Function)
            {
                // ?? binds tighter than ?:, so a function without a context counts as not
                // deprecated and gets no modifier.
                this.Push(declaration.Token, SemanticTokenType.Function, declType.Context?.Meta.Documentation.Deprecated ?? false ? DeprecatedModifier : NoModifiers);
            }
            else
            {
                this.Push(declaration.Token, SemanticTokenType.Variable, modifier);
            }

            // Cleared for every declaration, so the next declarator in the same var statement
            // cannot reuse this name.
            this.currentVarDeclIdent = null;
        }

        return null;
    }

    public override GmlType Visit (WhileExpression expression)
    {
        this.conditionalStack++;
        expression.Conditional.Accept<GmlType>(this);
        this.conditionalStack--;
        expression.Body.Accept<GmlType>(this);
        return null;
    }

    /// <summary>
    /// Visits the capture to learn what the body runs as, pushes that as self for the body, records
    /// the scope for intellisense, and pops it afterwards. The previous self therefore becomes
    /// other inside the body.
    /// </summary>
    public override GmlType Visit (WithExpression expression)
    {
        this.conditionalStack++;
        GmlType otherContext = expression.Capture.Accept<GmlType>(this);
        this.conditionalStack--;
        if (otherContext?.Context is not null)
        {
            // A capture with a known context, such as an object asset or a resolved struct,
            // becomes self directly.
            this.contextStack.Push(otherContext.Context);
        }
        else if (otherContext == GmlType.Instance)
        {
            // A bare instance type gets a new unnamed-object context with no parent, so member
            // lookups inside the body find no instance variables.
            this.contextStack.Push(new ResourceContext(ContextType.Object, null, this.Context.Project, "$$anon_object$$"));
        }
        else if (otherContext is {Type: eGmlType.StructValue})
        {
            // An untyped struct value gets a struct context named from the with token's line and
            // column, in the same format struct literals search for.
            this.contextStack.Push(new ResourceContext(ContextType.Struct, this.Context, this.Context.Container, this.Context.Project, $"anon_struct_{expression.Token.Line}_{expression.Token.Column}"));
        }
        else
        {
            this.contextStack.Push(new ResourceContext(ContextType.Object, null, this.Context.Project, "$$anon_object$$"));
        }

        // The scope is recorded with the body's local, self and other contexts before the body is
        // visited.
        this.Context.Meta.Intellisense.MarkScope(expression.Body, this.Context, this.SelfContext, this.OtherContext);
        this.withStack++;
        expression.Body.Accept<GmlType>(this);
        this.withStack--;
        this.contextStack.Pop();
        return null;
    }

    /// <summary>
    /// Works out the callee's parameter types, variadic flag and return type from project metadata,
    /// the built-in language spec or extension functions. It then visits the arguments, refining
    /// the return type from argument types when the declared return is Unknown, ArrayArgIdentity or
    /// an instance.
    /// </summary>
    public override GmlType Visit (CallExpression expression)
    {
        IList<GmlCompositeType> parameterTypes;
        bool isVarArgs = false;
        GmlType returnType;
        ResourceContext newContext = null;

        this.conditionalStack++;
        GmlType calleeType = expression.FunctionExpression.Accept<GmlType>(this);
        this.conditionalStack--;

        // A null callee type ends the visit before any argument is visited, so argument
        // identifiers receive no tokens.
        if (calleeType == null)
        {
            return GmlType.Undefined;
        }

        // Project functions and script assets with a known context use that context's metadata.
        // One variadic parameter is enough to mark the whole call as variadic.
        if ((calleeType.Type == eGmlType.Function || calleeType == GmlType.ScriptAsset) && calleeType.Context is not null)
        {
            ContextMetadata meta = calleeType.Context.Meta;

            // Calling a non-constructor with new yields Undefined, and its arguments are left
            // unvisited.
            if (this.InNewExpression && !meta.IsConstructor)
            {
                return GmlType.Undefined;
            }

            parameterTypes = new GmlCompositeType[meta.Parameters.Count];
            for (int i = 0; i < meta.Parameters.Count; i++)
            {
                ContextMetadata.NamedParameter param = meta.Parameters[i];
                parameterTypes[i] = param.Type;
                isVarArgs |= param.IsVarArg;
            }

            returnType = meta.ReturnType;
            newContext = meta.Context;
        }
        else if (calleeType.Type == eGmlType.Function && calleeType.Specifier is not null && LanguageSpec.Spec.TryGetFunction(calleeType.Specifier, out GMLSpecFunction specFunction))
        {
            parameterTypes = new GmlCompositeType[specFunction.Parameters.Count];
            for (int i = 0; i < specFunction.Parameters.Count; i++)
            {
                GMLSpecFunctionParameter param = specFunction.Parameters[i];
                parameterTypes[i] = param.ToRuntimeType();
            }

            isVarArgs = specFunction.MaxArguments == -1;
            returnType = specFunction.GetReturnRuntimeType();
        }
        else if (calleeType.Type == eGmlType.Function && calleeType.Specifier is not null && this.Context.Project.ExtensionFunctions.TryGetValue(calleeType.Specifier, out GMExtensionFunctionContext extensionFunction))
        {
            if (extensionFunction.Documentation is null)
            {
                isVarArgs = extensionFunction.IsVarArg;
            }
            else
            {
                isVarArgs = true;
            }

            parameterTypes = new GmlCompositeType[extensionFunction.Parameters.Count];
            for (int i = 0; i < extensionFunction.Parameters.Count; i++)
            {
                GmlCompositeType param = extensionFunction.Parameters[i];
                parameterTypes[i] = param;
            }

            returnType = extensionFunction.ReturnType;
        }
        else if (calleeType.Type == eGmlType.Function || calleeType.Type == eGmlType.Any)
        {
            parameterTypes = null;
            returnType = eGmlType.Any;
            isVarArgs = true;
        }
        else if (calleeType.Type == eGmlType.Unknown || calleeType.Type == eGmlType.Undefined || calleeType.Type == eGmlType.Int64)
        {
            parameterTypes = null;
            returnType = eGmlType.Any;
            isVarArgs = true;
        }
        else
        {
            // Any other callee type, such as a string or a number, returns Undefined without
            // visiting its arguments.
            return eGmlType.Undefined;
        }

        // Check if we're in a constructor call
        bool isNewExpression = this.InNewExpression;
        if (isNewExpression)
        {
            // A constructor call yields a struct value typed by the constructor's context. When
            // there is no constructor context, a fresh struct context is named from the call
            // token's line and column.
            if (newContext != null)
            {
                returnType = new GmlType(eGmlType.StructValue, newContext.Name, newContext);
            }
            else
            {
                ResourceContext createdContext = new ResourceContext(ContextType.Struct, this.Context, this.Context.Container, this.Context.Project, $"anon_struct_{expression.Token.Line}_{expression.Token.Column}");
                returnType = new GmlType(eGmlType.StructValue, createdContext.Name, createdContext);
            }
        }

        // newStack is lowered for the argument visits, so a call nested in an argument is not
        // treated as a constructor call. It is raised again afterwards.
        this.conditionalStack++;
        if (isNewExpression)
        {
            newStack--;
        }
        // Clearing the pending name stops a function literal passed as an argument from being
        // keyed by an enclosing var or assignment name.
        string prevCurrentVarDeclIdent = this.currentVarDeclIdent;
        this.currentVarDeclIdent = null;

        // resolvedType keeps the declared return type, so the refinement rules below are chosen by
        // what was declared, while returnType accumulates the refined result.
        GmlType resolvedType = returnType;
        IReadOnlyList<Expression> arguments = expression.Arguments;
        for (int count = arguments.Count, i = 0; i < count; i++)
        {
            Expression argument = arguments[i];
            GmlCompositeType paramType =
                parameterTypes != null && i < parameterTypes.Count
                    ? parameterTypes[i]
                    : null;

            // An argument beyond the listed parameters of a variadic callee is matched against the
            // ArgumentIdentity placeholder instead of null.
            if (paramType is null && isVarArgs)
            {
                paramType = GmlCompositeType.ArgumentIdentity;
            }

            GmlType argGmlType = argument.Accept<GmlType>(this);
            // An argument that yields no type is skipped for inference, although its tokens have
            // already been emitted.
            if (argGmlType == null)
            {
                continue;
            }

            // A function declared to return an instance, called with an object asset such as
            // obj_enemy for an object-asset parameter, yields an instance typed by obj_enemy's
            // context.
            if (resolvedType == GmlType.Instance && paramType is not null && paramType.IsAny(GmlType.ObjectAsset) && argGmlType == GmlType.ObjectAsset)
            {
                returnType = new GmlType(eGmlType.ObjectValue, "Instance", argGmlType.Context);
            }

            // Identity-style inference. With a declared return of Unknown and untyped parameters,
            // the arguments (real, string) first set the return to Real. The string then turns it
            // into Any if the helper reports the two types as not comparable at runtime.
            if (resolvedType == eGmlType.Unknown || resolvedType == GmlType.ArrayArgIdentity)
            {
                if (paramType is null || paramType.IsOnly(eGmlType.Unknown))
                {
                    if (returnType == GmlType.ArrayArgIdentity)
                    {
                        returnType = new GmlType(eGmlType.Array, argGmlType, this.Context);
                    }
                    else if (returnType == eGmlType.Unknown)
                    {
                        returnType = argGmlType;
                    }
                    else if (!GmlType.IsLegallyComparableAtRuntime(default, returnType, argGmlType))
                    {
                        returnType = eGmlType.Any;
                    }
                }
                else if (paramType.IsOnly(eGmlType.Constant))
                {
                    string argName = (argument as IdentifierExpression)?.Value;
                    if (LanguageSpec.Spec.TryGetConstant(argName, out GMLSpecConstant argConst))
                    {
                        returnType = argConst.BackingType;
                    }
                }
                else if (paramType.Types.Count == 1)
                {
                    if (GmlType.IsCollectionType(paramType.Types[0]) && GmlType.IsCollectionType(argGmlType))
                    {
                        returnType = argGmlType.ElementType ?? eGmlType.Any;
                    }
                }
            }
        }

        // A declared array-identity return that no argument refined ends up as a plain Array.
        if (returnType == GmlType.ArrayArgIdentity)
        {
            returnType = eGmlType.Array;
        }

        this.currentVarDeclIdent = prevCurrentVarDeclIdent;

        if (isNewExpression)
        {
            newStack++;
        }
        this.conditionalStack--;

        return returnType;
    }

    /// <summary>
    /// Classifies an identifier by trying lookups in a fixed order and stopping at the first hit,
    /// so the order decides precedence; for example, a local variable shadows an instance variable
    /// of the same name. Most lookups are skipped while dereferencing, leaving only members of the
    /// dereferenced context and the calling context.
    /// </summary>
    public override GmlType Visit (IdentifierExpression expression)
    {
        Token exprRef = expression.Token;
        // When the token came from a macro expansion, the macro's own token is emitted instead,
        // and most branches below skip pushing the expanded identifier.
        bool isGone = exprRef.MacroReference is not null;

        if (isGone)
        {
            this.Push(exprRef.MacroReference, SemanticTokenType.Macro);
        }

        // A project macro name wins over everything else and is typed as Any.
        if (this.Context.Project.Macros.ContainsKey(expression.Value))
        {
            this.Push(exprRef, SemanticTokenType.Macro);
            return GmlType.Any;
        }

        // Built-in variables count only when the spec says they are visible from the current self
        // and local contexts.
        if (LanguageSpec.Spec.IsVariableVisibleIn(expression.Value, this.SelfContext, this.LocalContext) && LanguageSpec.Spec.TryGetVariable(expression.Value, out GMLSpecVariable variable))
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Variable, variable.Deprecated ? DeprecatedSpecVariableModifier : DefaultLibraryModifier);
            }

            // Referencing an argument literal registers a parameter on the current context's
            // metadata, and the result is typed by that parameter.
            if (LanguageSpec.Spec.IsArgumentLiteral(expression.Value))
            {
                ContextMetadata.NamedParameter param = this.Context.Meta.AddParameter(expression.Token);
                if (param is not null)
                {
                    return param.Type.AsSingleOrDefault(eGmlType.Any);
                }
            }

            // id names an instance of the current object. Inside a function it falls back to the
            // calling object, if there is one.
            if (expression.Value == "id" && this.SelfContext.Type == ContextType.Object)
            {
                return new GmlType(eGmlType.ObjectValue, "Instance", this.SelfContext);
            }

            if (expression.Value == "id" && this.CallingContext is {Type: ContextType.Object})
            {
                return new GmlType(eGmlType.ObjectValue, "Instance", this.CallingContext);
            }

            GmlType t = variable.ToRuntimeType();
            return t;
        }

        if (!this.IsDereferencing && LanguageSpec.Spec.TryGetConstant(expression.Value, out GMLSpecConstant constant))
        {
            if (!isGone)
            {
                this.Push(exprRef, GmlSemanticTokenType.Constant, constant.Deprecated ? DeprecatedModifier : NoModifiers);
            }

            // self inside a function means the function itself when it is a constructor, otherwise
            // its parent. An event parent gives an instance of self; any other parent gives an
            // untyped struct value.
            if (expression.Value == "self" && this.SelfContext.Type == ContextType.Function)
            {
                ResourceContext constructorContext = this.SelfContext.Meta.IsConstructor ? this.SelfContext : this.SelfContext.ParentContext;
                if (constructorContext.Meta.IsConstructor)
                {
                    return new GmlType(eGmlType.StructValue, constructorContext.Name, constructorContext);
                }

                return constructorContext.Type == ContextType.Event
                    ? new GmlType(eGmlType.ObjectValue, "Instance", this.SelfContext)
                    : eGmlType.StructValue;
            }

            // other takes OtherContext, which is null when the stack holds a single context.
            // global resolves to the project's global context as a struct.
            return expression.Value switch
            {
                "self" when this.SelfContext.Type == ContextType.Struct => new GmlType(eGmlType.StructValue, this.SelfContext.Name, this.SelfContext),
                "self" => new GmlType(eGmlType.ObjectValue, "Instance", this.SelfContext),
                "other" => new GmlType(eGmlType.ObjectValue, "Instance", this.OtherContext),
                "global" => new GmlType(eGmlType.StructValue, this.Context.Project.Global),
                _ => constant.ToRuntimeType(),
            };
        }

        if (!this.IsDereferencing && LanguageSpec.Spec.TryGetFunction(expression.Value, out GMLSpecFunction function))
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Function, function.Deprecated ? DeprecatedModifier : DefaultLibraryModifier);
            }

            // The name is kept as the type's specifier, which lets Visit(CallExpression) find the
            // built-in signature.
            return new GmlType(eGmlType.Function, expression.Value);
        }

        if (!this.IsDereferencing && this.Context.Project.Contexts.TryGetNamedFunction(expression.Value, out ResourceContext context))
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Function, context.Meta.Documentation.Deprecated ? DeprecatedModifier : NoModifiers);
            }

            return new GmlType(eGmlType.Function, context);
        }

        if (!this.IsDereferencing && LanguageSpec.Spec.TryGetEnumeration(expression.Value, out GMLSpecEnumeration enumeration))
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Enum, enumeration.Deprecated ? DeprecatedModifier : NoModifiers);
            }

            return enumeration.ToGmlType(this.Context);
        }

        // Project enums are typed as structs of their context. A following dot then looks members
        // up in that context, where they are emitted as EnumMember.
        if (!this.IsDereferencing && this.Context.Project.Enums.TryGetValue(expression.Value, out ResourceContext rootEnumContext))
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Enum, rootEnumContext.Meta.Documentation.Deprecated ? DeprecatedModifier : NoModifiers);
            }

            return new GmlType(eGmlType.StructValue, rootEnumContext);
        }

        // Parameters of the current function come before locals. A function-typed parameter
        // carries its deprecation state on the token.
        if (!this.IsDereferencing && this.Context.Meta.GetParameterViaIdentifier(expression.Value) is { } parameter)
        {
            if (parameter.Type.TryGetType(eGmlType.Function, out GmlType t))
            {
                if (!isGone)
                {
                    this.Push(exprRef, SemanticTokenType.Parameter, t.Context?.Meta.Documentation.Deprecated ?? false ? DeprecatedModifier : NoModifiers);
                }
            }
            else if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Parameter);
            }
            return parameter.Type.AsSingleOrDefault(GmlType.Any);
        }

        if (!this.IsDereferencing && this.LocalVariables.TryGetValue(expression.Value, out GmlVariable localVariable))
        {
            if (localVariable.Type == eGmlType.Function)
            {
                if (!isGone)
                {
                    this.Push(exprRef, SemanticTokenType.Function, localVariable.Type.Context?.Meta.Documentation.Deprecated ?? false ? DeprecatedModifier : NoModifiers);
                }
            }
            else if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Variable);
            }

            return localVariable.Type;
        }

        // Instance variables of the current self are also checked while dereferencing, which is
        // how the right side of a dot resolves to a member of the left side's context.
        if (this.InstanceVariables.TryGetValue(expression.Value, out GmlVariable instanceVariable))
        {
            if (instanceVariable.Type == eGmlType.Function)
            {
                if (!isGone)
                {
                    this.Push(exprRef, SemanticTokenType.Function, instanceVariable.Type.Context?.Meta.Documentation.Deprecated ?? false ? DeprecatedModifier : NoModifiers);
                }
            }
            else
            {
                SemanticTokenType tokenType;
                SemanticTokenModifier modifier;
                // A variable owned by the global context is shown as a global variable. One owned
                // by an enum self is an enum member, and anything else is a property.
                if (instanceVariable.Context == this.Context.Project.Global)
                {
                    tokenType = SemanticTokenType.Variable;
                    modifier = GmlSemanticTokenModifier.Global;
                }
                else
                {
                    tokenType = this.SelfContext.Type == ContextType.Enumeration ? SemanticTokenType.EnumMember : SemanticTokenType.Property;
                    modifier = null;
                }

                if (!isGone)
                {
                    this.Push(exprRef, tokenType, modifier);
                }
            }

            return instanceVariable.Type;
        }
        // Static variables are checked when not dereferencing, or when dereferencing into a
        // function, struct or object self.
        if ((!this.IsDereferencing || this.IsDereferencing && this.SelfContext?.Type is ContextType.Function or ContextType.Struct or ContextType.Object) && this.StaticVariables.TryGetValue(expression.Value, out GmlVariable staticVariable))
        {
            if (staticVariable.Type == eGmlType.Function)
            {
                if (!isGone)
                {
                    this.Push(exprRef, SemanticTokenType.Function, staticVariable.Type.Context?.Meta.Documentation.Deprecated ?? false ? DeprecatedModifier : NoModifiers);
                }
            }
            else if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Variable, StaticModifier);
            }

            return staticVariable.Type;
        }
        // The calling context's statics and instance variables let code inside a method see the
        // members of the struct or object that owns the call.
        if ((!this.IsDereferencing || this.IsDereferencing && this.CallingContext?.Type is ContextType.Function or ContextType.Struct or ContextType.Object) && this.CallingContext != null && this.CallingContext.Meta.StaticVariables.TryGetValue(expression.Value, out staticVariable))
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Variable, StaticModifier);
            }
            return staticVariable.Type;
        }

        if (this.CallingContext != null && this.CallingContext.Meta.InstanceVariables.TryGetValue(expression.Value, out instanceVariable))
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Property);
            }
            return instanceVariable.Type;
        }

        // Variables declared on the global context's local table are shown with the global
        // modifier.
        if (!this.IsDereferencing && this.Context.Project.Global.Meta.LocalVariables.TryGetValue(expression.Value, out localVariable))
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Variable, GlobalModifier);
            }

            return localVariable.Type;
        }

        // Asset names are emitted as Type. Resolution uses the prefab project that owns the asset,
        // or the current project otherwise.
        if (!this.IsDereferencing && ProjectAssetCache.TryGetValue(expression.Value, out ResourceBase asset) && !AssetBlacklist.Contains(asset.GetType()))
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Type);
            }

            FeatherProject project = this.Context.Project.Prefabs.FirstOrDefault(x => x.GMProject == asset.project) ?? this.Context.Project;

            GmlType t;
            // A room instance is typed as an instance of its object. Extensions produce no type,
            // so the walk falls through to the extension lookups below even though the token was
            // already pushed.
            if (asset is GMRInstance ins)
            {
                project.Contexts.TryGetObject(ins.objectId, out ResourceContext objCon);
                t = new GmlType(eGmlType.ObjectValue, "Instance", objCon);
            }
            else
            {
                if (asset.GetType() == typeof(GMExtension))
                {
                    t = null;
                }
                else
                {
                    ResourceContext objCon;
                    if (asset.GetType() == typeof(GMObject))
                    {
                        project.Contexts.TryGetObject(asset, out objCon);
                    }
                    else
                    {
                        objCon = project.Contexts[asset];
                    }

                    t = new GmlType(eGmlType.Asset, asset.resourceType, objCon);
                }
            }

            if (t is not null)
            {
                return t;
            }
        }

        // Extension constants are not typed further, and any value is allowed.
        if (!this.IsDereferencing && this.Context.Project.ExtensionConstants.TryGetValue(expression.Value, out GMExtensionConstant extensionConstant))
        {
            if (!isGone)
            {
                this.Push(exprRef, GmlSemanticTokenType.Constant);
            }

            return GmlType.Any;
        }

        // As with built-ins, the specifier carries the name so Visit(CallExpression) can find the
        // extension function's signature.
        if (!this.IsDereferencing && this.Context.Project.ExtensionFunctions.ContainsKey(expression.Value))
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Function);
            }

            return new GmlType(eGmlType.Function, expression.Value);
        }

        // Any member reached by a dot on global is taken to be a global variable, even if it has
        // not been declared anywhere.
        if (this.IsDereferencing && this.SelfContext == this.Context.Project.Global)
        {
            if (!isGone)
            {
                this.Push(exprRef, SemanticTokenType.Variable, GlobalModifier);
            }

            return GmlType.ArgumentIdentity;
        }

        bool inWith = this.InWithContext;
        bool shouldBeGlobal = inWith
                              || this.Context.Type == ContextType.Function && CallingContext == null
                              || this.SelfContext == this.Context.Project.Global;

        // This push is not guarded by the macro check, so an unresolved expanded identifier still
        // gets its own token with the unset modifier.
        this.Push(exprRef, SemanticTokenType.Variable, UnsetModifier);

        // Since we can only reasonably assume global for non in-with statements, only assume in within a with statement
        // Likewise, this should only be used inside of functions
        return shouldBeGlobal
            ? GmlType.ArgumentIdentity
            : GmlType.Undefined;
    }

    /// <summary>
    /// Emits a package-qualified identifier. Package and version tokens are shown as Type, and the
    /// final name is resolved inside the prefab project whose package link matches, using the same
    /// asset typing as plain identifiers.
    /// </summary>
    public override GmlType Visit (ScopedIdentifierExpression expression)
    {
        foreach (Token packageToken in expression.PackageIdTokens)
        {
            this.Push(packageToken, SemanticTokenType.Type);
        }

        if (expression.VersionDelimiter is not null)
        {
            this.Push(expression.VersionDelimiter, SemanticTokenType.Type);
            foreach (Token versionToken in expression.VersionTokens)
            {
                this.Push(versionToken, SemanticTokenType.Type);
            }
        }

        if (expression.Identifier != null)
        {
            // Without a matching prefab or asset, the final identifier token is not emitted and
            // the type is Any.
            if (this.Context.Project.Prefabs.FirstOrDefault(x => x.GMProject.PackageIdAndVersionLink == expression.PackageIdAndVersion.Serialisation) is { } prefabProject)
            {
                if (prefabProject.GMProject.FindResourceByName(expression.Identifier) is { } asset && !AssetBlacklist.Contains(asset.GetType()))
                {
                    this.Push(expression.IdentifierToken, SemanticTokenType.Type);

                    GmlType t;
                    if (asset is GMRInstance ins)
                    {
                        prefabProject.Contexts.TryGetObject(ins.objectId, out ResourceContext objCon);
                        t = new GmlType(eGmlType.ObjectValue, "Instance", objCon);
                    }
                    else
                    {
                        if (asset.GetType() == typeof(GMExtension))
                        {
                            t = null;
                        }
                        else
                        {
                            ResourceContext objCon;
                            if (asset.GetType() == typeof(GMObject))
                            {
                                prefabProject.Contexts.TryGetObject(asset, out objCon);
                            }
                            else
                            {
                                objCon = prefabProject.Contexts[asset];
                            }

                            t = new GmlType(eGmlType.Asset, asset.resourceType, objCon);
                        }
                    }

                    if (t is not null)
                    {
                        return t;
                    }
                }
            }
        }

        return GmlType.Any;
    }

    /// <summary>
    /// Marks the macro's config and name tokens, then reparses the body tokens and visits them with
    /// a nested visitor that shares this builder and cancellation token. Lint messages from the
    /// reparse are collected into a local list and not used further.
    /// </summary>
    public override GmlType Visit (MacroExpression expression)
    {
        this.Push(expression.ConfigToken, SemanticTokenType.Macro);
        this.Push(expression.NameToken, SemanticTokenType.Macro);

        LintMessageCollection lintMessages = new LintMessageCollection(this.Context);
        Parser parser = new Parser(new MacroTokenEnumerator(expression.BodyTokens, this.Context.Container), lintMessages);

        ScriptExpression scriptExpr = parser.ParseScript();
        // The nested visitor seeds its own scope stack from this context, so the macro body is
        // classified as if it stood at script level.
        ContextualSemanticTokensVisitor contextualVisitor = new ContextualSemanticTokensVisitor(this.Context, this.builder, null, this.cancellationToken);
        contextualVisitor.Visit(scriptExpr);

        return null;
    }

    /// <summary>
    /// Visits a struct literal with the struct as self, so values that refer to members resolve
    /// against it. Keys are emitted as properties, and the literal's type is the struct's context.
    /// </summary>
    public override GmlType Visit (StructLiteralExpression expression)
    {
        // The name format matches the one used for anonymous structs created by with blocks and
        // constructor calls. The intellisense scopes are searched for a struct local with exactly
        // that name.
        string matchingName = $"anon_struct_{expression.Token.Line}_{expression.Token.Column}";
        ResourceContext structContext = null;
        List<IntellisenseContext.ScopeCapture> scopes = this.Context.Meta.Intellisense.Scopes;
        for (int i = 0; i < scopes.Count; i++)
        {
            IntellisenseContext.ScopeCapture scope = scopes[i];
            if (scope.Local is {Type: ContextType.Struct, Name: _ and var name} && name == matchingName)
            {
                structContext = scope.Local;
                break;
            }
        }

        // Without a recorded scope the current self stands in, and the literal is typed as that
        // context.
        if (structContext == null)
        {
            structContext = this.SelfContext;
        }

        // The pending assignment name is cleared so function values inside the literal are keyed
        // by their own names.
        string prevCurrentVarDeclIdent = this.currentVarDeclIdent;
        this.currentVarDeclIdent = null;

        this.contextStack.Push(structContext);

        IReadOnlyList<StructLiteralExpression.Definition> definitions = expression.Definitions;
        for (int count = definitions.Count, i = 0; i < count; i++)
        {
            StructLiteralExpression.Definition def = definitions[i];
            if (def.KeyToken.MacroReference is not null)
            {
                this.Push(def.KeyToken.MacroReference, SemanticTokenType.Macro);
            }

            this.Push(def.KeyToken, SemanticTokenType.Property);

            this.conditionalStack++;
            def.Value?.Accept<GmlType>(this);
            this.conditionalStack--;
        }

        this.contextStack.Pop();

        this.currentVarDeclIdent = prevCurrentVarDeclIdent;
        return new GmlType(eGmlType.StructValue, structContext);
    }

    public override GmlType Visit (BreakExpression expression) => null;
    public override GmlType Visit (ContinueExpression expression) => null;

    public override GmlType Visit (DoUntilExpression expression)
    {
        // The body comes before the condition, matching source order. Only the condition is a
        // value position.
        expression.Body.Accept<GmlType>(this);
        this.conditionalStack++;
        expression.Conditional.Accept<GmlType>(this);
        this.conditionalStack--;
        return null;
    }

    public override GmlType Visit (ExitExpression expression) => null;

    public override GmlType Visit (ForExpression expression)
    {
        // Only the initializer is visited with the value-position counter raised. The condition,
        // body and step follow with it unchanged, and the step is visited after the body.
        this.conditionalStack++;
        expression.Initializer?.Accept<GmlType>(this);
        this.conditionalStack--;

        expression.Conditional?.Accept<GmlType>(this);
        expression.Body.Accept<GmlType>(this);
        expression.Statement?.Accept<GmlType>(this);
        return null;
    }

    public override GmlType Visit (IfExpression expression)
    {
        this.conditionalStack++;
        expression.Conditional.Accept<GmlType>(this);
        this.conditionalStack--;
        expression.Then.Accept<GmlType>(this);
        expression.Else?.Accept<GmlType>(this);
        return null;
    }

    public override GmlType Visit (RepeatExpression expression)
    {
        this.conditionalStack++;
        expression.Conditional.Accept<GmlType>(this);
        this.conditionalStack--;
        expression.Body.Accept<GmlType>(this);
        return null;
    }

    public override GmlType Visit (ReturnExpression expression)
    {
        this.conditionalStack++;
        expression.Body?.Accept<GmlType>(this);
        this.conditionalStack--;
        return null;
    }

    /// <summary>
    /// Enum member names are emitted as EnumMember and their initializers are visited. The enum's
    /// own name is not pushed here.
    /// </summary>
    public override GmlType Visit (EnumExpression expression)
    {
        for (int i = 0; i < expression.Declarations.Count; i++)
        {
            EnumExpression.Declaration declaration = expression.Declarations[i];
            this.Push(declaration.IdentifierToken, SemanticTokenType.EnumMember);
            declaration.Initializer?.Accept<GmlType>(this);
        }

        return null;
    }

    public override GmlType Visit (EmptyExpression expression) => null;

    /// <summary>
    /// Types an accessor such as a[i] or a[| i]. Structs and instances yield Undefined or Any for
    /// member-style access, while collections may be unwrapped to their element type in value
    /// positions.
    /// </summary>
    public override GmlType Visit (AccessorExpression expression)
    {
        this.conditionalStack++;
        GmlType preObjectType = expression.Left.Accept<GmlType>(this) ?? GmlType.Undefined;
        this.conditionalStack--;

        bool isOwner = preObjectType.Type == eGmlType.StructValue || preObjectType == GmlType.Instance;

        // Normalization
        if (preObjectType != eGmlType.Any && preObjectType != eGmlType.Unknown && !isOwner && this.IsConditional)
        {
            preObjectType = preObjectType.ElementType ?? eGmlType.Unknown;
        }

        if (!isOwner)
        {
            if (this.IsConditional && GmlType.IsCollectionType(preObjectType))
            {
                preObjectType = preObjectType.ElementType;
            }

            preObjectType ??= eGmlType.Unknown;
        }

        this.conditionalStack++;
        expression.IndexX.Accept<GmlType>(this);

        // When we index x of an owning thing, we might just be accessing a member
        if (isOwner)
        {
            // A number index is formatted with "G" so it counts as a constant key just like a
            // string key.
            string constantIndex = (expression.IndexX as NumberExpression)?.Value.ToString("G") ?? (expression.IndexX as StringExpression)?.Value;
            if (!string.IsNullOrEmpty(constantIndex) && preObjectType.Context is not null)
            {
                preObjectType = GmlType.Undefined;
            }
            else // otherwise to allow language servers to walk the tree we just return any
            {
                preObjectType = GmlType.Any;
            }
        }
        expression.IndexY?.Accept<GmlType>(this);
        this.conditionalStack--;
        return preObjectType;
    }

    /// <summary>
    /// Types an array index. argument[n] is resolved through the parameter named argumentn, so
    /// argument[2] looks up "argument2", and in that case the left identifier is not visited and
    /// gets no token.
    /// </summary>
    public override GmlType Visit (ArrayExpression expression)
    {
        GmlType leftType = null;

        bool argumentAccesor;
        if ((expression.Left as IdentifierExpression)?.Value == "argument")
        {
            int? argNumber = (int?)(expression.IndexX as NumberExpression)?.Value;
            leftType = this.Context.Meta.GetParameterViaIdentifier($"argument{argNumber}")?.Type.AsSingleOrDefault(GmlType.Any);
            argumentAccesor = true;
        }
        else
        {
            argumentAccesor = false;
        }

        if (leftType == null)
        {
            leftType = expression.Left.Accept<GmlType>(this);
        }

        // In a value position an indexed collection yields its element type.
        if (this.IsConditional && GmlType.IsCollectionType(leftType))
        {
            leftType = leftType.ElementType;
        }

        this.conditionalStack++;
        expression.IndexX?.Accept<GmlType>(this);
        expression.IndexY?.Accept<GmlType>(this);
        this.conditionalStack--;

        // For ordinary indexing a missing type becomes ArgumentIdentity. The argument form may
        // return null when the parameter is unknown and the left side has no type.
        if (!argumentAccesor)
        {
            leftType ??= GmlType.ArgumentIdentity;
        }

        return leftType;
    }

    /// <summary>
    /// The element type is the first element's type, and becomes Any at the first element that
    /// differs. [1, 2, "a"] gives Real, then Real, then a String that differs, so the result is an
    /// array of Any. An empty literal has a null element type.
    /// </summary>
    public override GmlType Visit (ArrayLiteralExpression expression)
    {
        GmlType returnType = null;

        IReadOnlyList<Expression> expressions = expression.Expressions;
        for (int count = expressions.Count, i = 0; i < count; i++)
        {
            Expression expr = expressions[i];
            GmlType resultType = expr.Accept<GmlType>(this);
            if (returnType == null)
            {
                returnType = resultType;
            }
            else if (returnType.Type != eGmlType.Any && returnType != resultType)
            {
                returnType = GmlType.Any;
            }
        }

        return new GmlType(eGmlType.Array, returnType, this.Context);
    }

    /// <summary>
    /// Visits both operands in the order the operator needs. Comparisons and logical operators
    /// yield Bool, arithmetic asks GmlType for a result type, and assignments yield Undefined. Dot
    /// access changes self for the right operand.
    /// </summary>
    public override GmlType Visit (BinaryOperatorExpression expression)
    {
        GmlType resultType = GmlType.Undefined;
        switch (expression.Operator)
        {
            case TokenType.EqualsSign:
                // The left name is recorded so that foo = function(){} keys the literal's context
                // as foo.
                if (expression.Left is IdentifierExpression idExpr)
                {
                    this.currentVarDeclIdent = idExpr.Value;
                }

                expression.Left.Accept<GmlType>(this);

                this.conditionalStack++;
                GmlType rightType = expression.Right.Accept<GmlType>(this);
                this.conditionalStack--;
                this.currentVarDeclIdent = null;

                if (rightType is not null && rightType == eGmlType.Function)
                {
                    if (expression.Left is IdentifierExpression identifier)
                    {
                        // The left identifier was already pushed while it was visited. This pushes
                        // the same token a second time, as a Function.
                        this.Push(identifier.Token, SemanticTokenType.Function, rightType.Context?.Meta.Documentation.Deprecated ?? false ? DeprecatedModifier : NoModifiers);
                    }
                }

                break;
            case TokenType.PlusEquals:
            case TokenType.MinusEquals:
            case TokenType.MultiplyEquals:
            case TokenType.DivideEquals:
            case TokenType.ModuloEquals:
            case TokenType.BitShiftLeftEquals:
            case TokenType.BitShiftRightEquals:
            case TokenType.BitwiseOrEquals:
            case TokenType.BitwiseXOrEquals:
            case TokenType.BitwiseAndEquals:
            case TokenType.NullCoalesceEquals:
                expression.Left.Accept<GmlType>(this);
                expression.Right.Accept<GmlType>(this);
                break;
            case TokenType.And:
            case TokenType.Or:
            case TokenType.Xor:
            case TokenType.LessThan:
            case TokenType.LessThanOrEqualTo:
            case TokenType.EqualTo:
            case TokenType.NotEqualTo:
            case TokenType.GreaterThanOrEqualTo:
            case TokenType.GreaterThan:
                expression.Left.Accept<GmlType>(this);
                expression.Right.Accept<GmlType>(this);
                resultType = GmlType.Bool;
                break;
            case TokenType.BitwiseAnd:
            case TokenType.BitShiftLeft:
            case TokenType.BitShiftRight:
            case TokenType.BitwiseXOr:
            case TokenType.BitwiseOr:
            case TokenType.Subtraction:
            case TokenType.Addition:
            case TokenType.Division:
            case TokenType.Multiplication:
            case TokenType.Modulo:
            case TokenType.Div:
            case TokenType.NullCoalesce:
                {
                    GmlType leftType = expression.Left.Accept<GmlType>(this);
                    GmlType rightType2 = expression.Right.Accept<GmlType>(this) ?? eGmlType.Undefined;

                    // Arithmetic on an indexed collection updates the collection's element
                    // tracking. An unknown element type adopts the right operand's type, a
                    // conflicting one becomes Any, and a matching one makes the left side its
                    // element type.
                    if (GmlType.IsCollectionType(leftType) && IsCollectionOperation(expression.Left))
                    {
                        if (expression.Left is not IdentifierExpression {Value: "argument"})
                        {
                            if (leftType == eGmlType.Unknown)
                            {
                                // An Unknown left type is rebuilt from the accessor kind, for
                                // example DsList for a list accessor.
                                leftType = GetTypeForCollectionExpression(expression.Left);
                            }

                            if (leftType is not null)
                            {
                                if (leftType.ElementType == null || leftType.ElementType == eGmlType.Undefined || leftType.ElementType == eGmlType.Unknown)
                                {
                                    leftType = new GmlType(leftType, rightType2);
                                }
                                else if (leftType.ElementType != eGmlType.Any && leftType.ElementType != rightType2)
                                {
                                    leftType = new GmlType(leftType, eGmlType.Any);
                                }
                                else
                                {
                                    leftType = leftType.ElementType ?? eGmlType.Undefined;
                                }
                            }
                            else
                            {
                                leftType = eGmlType.Any;
                            }
                        }
                    }

                    resultType = GmlType.GetTypeForBinaryOperation(expression.Operator, leftType, rightType2);
                    break;
                }
            case TokenType.Dot:
                {
                    // The right operand is resolved with the left side's context as self and
                    // dereferencing raised, so player.hp looks up hp among the members of player's
                    // context.
                    GmlType objType = expression.Left.Accept<GmlType>(this);
                    IdentifierExpression husk = expression.Right as IdentifierExpression;
                    ResourceContext structContext = objType?.Context;
                    // A member name on an object of unknown context yields Any and is not visited,
                    // so it gets no token.
                    if (structContext == null && husk != null)
                    {
                        resultType = GmlType.Any;
                    }
                    else
                    {
                        this.derefStack++;
                        this.contextStack.Push(structContext ?? this.SelfContext);
                        resultType = expression.Right.Accept<GmlType>(this);
                        this.contextStack.Pop();
                        this.derefStack--;
                    }

                    break;
                }
            default:
                // Operators not listed above throw instead of being skipped.
                throw new InvalidOperationException($"INTERNAL FEATHER ERROR -- BINOP {expression.Token} NOT IMPLEMENTED");
        }

        return resultType;
    }

    public override GmlType Visit (BlockExpression expression)
    {
        IReadOnlyList<Expression> expressions = expression.Expressions;
        for (int count = expressions.Count, i = 0; i < count; i++)
        {
            Expression expr = expressions[i];
            // Only statements that the base class reports as inside the requested range are
            // visited, and cancellation is checked before each one.
            if (this.IsExpressionInRange(expr))
            {
                this.cancellationToken.ThrowIfCancellationRequested();
                expr.Accept<GmlType>(this);
            }
        }

        return null;
    }

    public override GmlType Visit (BooleanExpression expression)
    {
        if (expression.Token.MacroReference is not null)
        {
            this.Push(expression.Token.MacroReference, SemanticTokenType.Macro);
            return GmlType.Bool;
        }

        return GmlType.Bool;
    }

    public override GmlType Visit (StringExpression expression)
    {
        if (expression.Token.MacroReference is not null)
        {
            this.Push(expression.Token.MacroReference, SemanticTokenType.Macro);
            return GmlType.String;
        }

        // Each embedded expression in a template string is visited so its identifiers are emitted.
        if (expression.IsTemplate)
        {
            for (int i = 0; i < expression.TemplateExpressions.Count; i++)
            {
                expression.TemplateExpressions[i].Accept<GmlType>(this);
            }
        }

        return GmlType.String;
    }

    public override GmlType Visit (TernaryExpression expression)
    {
        this.conditionalStack++;
        expression.Conditional.Accept<GmlType>(this);
        this.conditionalStack--;
        // The result takes the then-branch's type; the else branch is visited only for its tokens.
        GmlType thenResult = expression.Then.Accept<GmlType>(this);
        expression.Else.Accept<GmlType>(this);
        return thenResult;
    }

    public override GmlType Visit (EndOfScriptExpression expression) => null;

    public override GmlType Visit (NumberExpression expression)
    {
        if (expression.Token.MacroReference is not null)
        {
            this.Push(expression.Token.MacroReference, SemanticTokenType.Macro);
            return GmlType.Real;
        }

        return GmlType.Real;
    }

    public override GmlType Visit (PostfixOperatorExpression expression)
    {
        GmlType result = expression.Left.Accept<GmlType>(this);

        return result;
    }

    public override GmlType Visit (PrefixOperatorExpression expression)
    {
        GmlType result = expression.Right.Accept<GmlType>(this);

        // A negated numeric literal such as -1 is typed as ArgumentIdentity rather than Real.
        if (expression.Operation == TokenType.Subtraction && expression.Right is NumberExpression)
        {
            result = GmlType.ArgumentIdentity;
        }

        return result;
    }

    /// <summary>
    /// Only accessor and array-index expressions count as collection operations for the element
    /// tracking in binary operators.
    /// </summary>
    private static bool IsCollectionOperation(Expression expr)
    {
        return expr is AccessorExpression or ArrayExpression;
    }

    /// <summary>
    /// Maps an accessor's bracket token type to a collection type. Array indexing is always Array,
    /// and an unlisted accessor kind gives null, which the binary operator visit turns into Any.
    /// </summary>
    private static GmlType GetTypeForCollectionExpression(Expression expr)
    {
        if (expr is ArrayExpression)
        {
            return eGmlType.Array;
        }

        if (expr is not AccessorExpression accessor)
        {
            return null;
        }

        switch (accessor.Type)
        {
            case TokenType.LeftBracket:
                return eGmlType.Array;
            case TokenType.LeftSoftBracket:
                return GmlType.DsList;
            case TokenType.ForwardSlash:
                return GmlType.DsMap;
            case TokenType.Not:
                return GmlType.DsGrid;
        }

        return null;
    }

    /// <summary>
    /// Presents a macro body's token list to the parser as a sequence of tokens, tagging the
    /// synthetic end token with the owning resource.
    /// </summary>
    private sealed class MacroTokenEnumerator : IEnumerable<Token>
    {
        private readonly IReadOnlyList<Token> tokens;
        private readonly ResourceBase context;

        public MacroTokenEnumerator(IReadOnlyList<Token> tokens, ResourceBase context)
        {
            this.tokens = tokens ?? throw new ArgumentNullException(nameof(tokens));
            this.context = context ?? throw new ArgumentNullException(nameof(context));
        }

        public IEnumerator<Token> GetEnumerator() => new Enumerator(this.tokens, this.context);

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        private sealed class Enumerator : IEnumerator<Token>
        {
            private int i;
            private readonly IReadOnlyList<Token> tokens;
            private readonly ResourceBase context;

            public Token Current
            {
                get
                {
                    // Past either end of the list a synthetic End token with empty text and
                    // positions of -1 is returned instead of throwing.
                    if (this.i < 0 || this.i >= this.tokens.Count)
                    {
                        return new Token(TokenType.End, null, "", this.context, -1, -1, -1);
                    }

                    return this.tokens[this.i];
                }
            }

            object IEnumerator.Current => this.Current;

            public Enumerator(IReadOnlyList<Token> tokens, ResourceBase context)
            {
                this.tokens = tokens;
                this.context = context ?? throw new ArgumentNullException(nameof(context));
                this.i = -1;
            }

            /// <summary>
            /// MoveNext always returns true, so the sequence never ends on its own. A consumer has
            /// to stop by checking for the End token that Current yields once the list is
            /// exhausted.
            /// </summary>
            public bool MoveNext()
            {
                this.i++;
                return true;
            }

            public void Reset()
            {
                // Resetting to -1 puts the enumerator before the first token again, as on
                // construction.
                this.i = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
