// Stand-in for the Feather GML engine: fills a context's scopes from its parsed script — the
// functions it declares (nested ones named "outer$$inner"), var / static / instance / global
// variables, enums, macros, struct literals and with blocks — and reports redeclarations.
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Expressions.Statements;
using DalroMex.Feather.Rule.Compiler;

namespace DalroMex.Feather;

internal sealed class ScopeBuilder
{
    private readonly ResourceContext root;
    private readonly FeatherProject project;
    private readonly List<Token> comments;
    private readonly List<ResourceContext> functions = new();

    private ScopeBuilder(ResourceContext root, List<Token> comments)
    {
        this.root = root;
        project = root.Project;
        this.comments = comments;
    }

    /// <summary>Drops what a context declared into project-wide tables.</summary>
    public static void Forget(ResourceContext context)
    {
        FeatherProject project = context.Project;
        foreach (var pair in project.Enums.Where(p => p.Value.Container == context.Container).ToList()) project.Enums.Remove(pair.Key);
        foreach (var pair in project.Macros.Where(p => p.Value.NameToken?.Resource == context.Container).ToList()) project.Macros.Remove(pair.Key);
        foreach (var table in new[] { project.Global.Meta.LocalVariables, project.Global.Meta.InstanceVariables })
            foreach (var pair in table.Where(p => p.Value.Token?.Resource == context.Container).ToList()) table.Remove(pair.Key);
        if (context.ParentContext is { Type: ContextType.Object } owner)
            foreach (var pair in owner.Meta.InstanceVariables.Where(p => p.Value.Context == context).ToList()) owner.Meta.InstanceVariables.Remove(pair.Key);
        project.Contexts.SetFunctions(context, Array.Empty<ResourceContext>());
    }

    public static void Build(ResourceContext context, List<Token> comments)
    {
        Forget(context);
        ContextMetadata meta = context.Meta;
        meta.Functions.Clear();
        meta.LocalVariables.Clear();
        meta.InstanceVariables.Clear();
        meta.StaticVariables.Clear();
        meta.RedeclaredVariables.Clear();
        meta.Intellisense.Scopes.Clear();
        var builder = new ScopeBuilder(context, comments);
        builder.Walk(context.RootExpression, context);
        context.Project.Contexts.SetFunctions(context, builder.functions);
        // a script names itself by the first (non-constructor) function it declares at its top level
        if (context.Type == ContextType.Script)
            context.DeclarationToken = meta.Functions.FirstOrDefault(f => f.DeclarationToken != null && !f.Meta.IsConstructor)?.DeclarationToken;
    }

    /// <summary>The scope whose instance variables an assignment in this context writes to.</summary>
    private ResourceContext SelfOf(ResourceContext context)
    {
        for (ResourceContext c = context; c != null; c = c.ParentContext)
        {
            if (c.Type == ContextType.Function && (c.Meta.IsConstructor || c.ParentContext?.Type is ContextType.Script or null)) return c;
            if (c.Type == ContextType.Function && c.ParentContext?.Type == ContextType.Event) return c.ParentContext.ParentContext ?? c;
            if (c.Type == ContextType.Event) return c.ParentContext ?? c;
            if (c.Type is ContextType.Object or ContextType.Struct) return c;
            if (c.Type == ContextType.Script) return project.Global;
        }
        return project.Global;
    }

    private static bool Declares(ResourceContext context, string name)
        => context.Meta.LocalVariables.ContainsKey(name) || context.Meta.StaticVariables.ContainsKey(name);

    private void Walk(Expression e, ResourceContext scope)
    {
        switch (e)
        {
            case null:
                return;
            case ScriptExpression s:
                foreach (Expression x in s.Expressions) Walk(x, scope);
                return;
            case BlockExpression b:
                foreach (Expression x in b.Expressions) Walk(x, scope);
                return;
            case MacroExpression m:
                project.Macros[m.NameToken.Value] = new GmlMacro(m.ConfigToken, m.NameToken, m.BodyTokens);
                return;
            case EnumExpression en:
                DeclareEnum(en, scope);
                return;
            case VarExpression v:
                foreach (VarExpression.Declaration d in v.Declarations)
                {
                    GmlType type = d.Initializer is FunctionExpression f ? DeclareFunction(f, scope, d.Name) : TypeOf(d.Initializer, scope);
                    if (d.Initializer is not FunctionExpression) Walk(d.Initializer, scope);
                    switch (v.Type)
                    {
                        case VarExpression.VarDeclType.Global:
                            project.Global.Meta.LocalVariables.TryAdd(d.Name, new GmlVariable(d.Name, type, project.Global, d.Token));
                            break;
                        case VarExpression.VarDeclType.Static:
                            scope.Meta.StaticVariables[d.Name] = new GmlVariable(d.Name, type, scope, d.Token);
                            break;
                        default:
                            if (scope.Meta.LocalVariables.ContainsKey(d.Name))
                                scope.Meta.RedeclaredVariables[d.Name] = new GmlVariable(d.Name, type, scope, d.Token);
                            else
                                scope.Meta.LocalVariables[d.Name] = new GmlVariable(d.Name, type, scope, d.Token);
                            break;
                    }
                }
                return;
            case FunctionExpression f:
                DeclareFunction(f, scope, f.FunctionName);
                return;
            case BinaryOperatorExpression { Operator: TokenType.EqualsSign or TokenType.NullCoalesceEquals } a:
                Assign(a, scope);
                return;
            case BinaryOperatorExpression bin:
                Walk(bin.Left, scope);
                Walk(bin.Right, scope);
                return;
            case StructLiteralExpression sl:
            {
                var structContext = new ResourceContext(ContextType.Struct, scope, project, $"anon_struct_{sl.Token.Line}_{sl.Token.Column}") { RootExpression = sl };
                foreach (StructLiteralExpression.Definition d in sl.Definitions)
                {
                    GmlType type = d.Value is FunctionExpression f ? DeclareFunction(f, structContext, d.KeyToken.Value) : TypeOf(d.Value, scope);
                    if (d.Value is not FunctionExpression) Walk(d.Value, scope);
                    structContext.Meta.InstanceVariables[d.KeyToken.Value] = new GmlVariable(d.KeyToken.Value, type, structContext, d.KeyToken);
                }
                root.Meta.Intellisense.MarkScope(sl, structContext, structContext, SelfOf(scope));
                return;
            }
            case WithExpression w:
                Walk(w.Capture, scope);
                root.Meta.Intellisense.MarkScope(w.Body, scope, TypeOf(w.Capture, scope)?.Context ?? SelfOf(scope), SelfOf(scope));
                Walk(w.Body, scope);
                return;
        }

        // every other node: walk its child expressions
        foreach (Expression child in Children(e)) Walk(child, scope);
    }

    private static IEnumerable<Expression> Children(Expression e) => e switch
    {
        IfExpression x => [x.Conditional, x.Then, x.Else],
        WhileExpression x => [x.Conditional, x.Body],
        DoUntilExpression x => [x.Body, x.Conditional],
        RepeatExpression x => [x.Conditional, x.Body],
        ForExpression x => [x.Initializer, x.Conditional, x.Statement, x.Body],
        SwitchExpression x => new[] { x.Conditional }.Concat(x.Branches.SelectMany(b => b.Conditionals.Select(c => c.Expression).Append(b.Body))),
        ReturnExpression x => [x.Body],
        ThrowExpression x => [x.Expression],
        DeleteExpression x => [x.Expression],
        TryCatchFinallyExpression x => [x.Try, x.Catch, x.Finally],
        CallExpression x => x.Arguments.Prepend(x.FunctionExpression),
        NewExpression x => [x.FunctionExpression],
        AccessorExpression x => [x.Left, x.IndexX, x.IndexY],
        ArrayExpression x => [x.Left, x.IndexX, x.IndexY],
        ArrayLiteralExpression x => x.Expressions,
        TernaryExpression x => [x.Conditional, x.Then, x.Else],
        PrefixOperatorExpression x => [x.Right],
        PostfixOperatorExpression x => [x.Left],
        StringExpression x => x.TemplateExpressions,
        _ => [],
    };

    private void Assign(BinaryOperatorExpression a, ResourceContext scope)
    {
        GmlType type;
        string name = null;
        Token token = null;
        ResourceContext target = null;

        if (a.Left is IdentifierExpression id)
        {
            name = id.Value;
            token = id.Token;
            if (Declares(scope, name) || scope.Meta.GetParameterViaIdentifier(name) != null) target = null;
            else if (project.Global.Meta.LocalVariables.ContainsKey(name)) target = null;
            else target = SelfOf(scope);
        }
        else if (a.Left is BinaryOperatorExpression { Operator: TokenType.Dot, Left: IdentifierExpression owner, Right: IdentifierExpression member })
        {
            name = member.Value;
            token = member.Token;
            target = owner.Value switch
            {
                "global" => project.Global,
                "self" => SelfOf(scope),
                _ => null,
            };
        }
        else Walk(a.Left, scope);

        if (a.Right is FunctionExpression f && name != null)
            type = DeclareFunction(f, scope, name);
        else
        {
            type = TypeOf(a.Right, scope);
            Walk(a.Right, scope);
        }

        if (target == null || name == null) return;
        if (target.Meta.InstanceVariables.TryGetValue(name, out GmlVariable existing))
        {
            if (existing.Context != scope && existing.Context?.Container == scope.Container && scope.Type != ContextType.Function)
                scope.Meta.RedeclaredVariables.TryAdd(name, new GmlVariable(name, type, scope, token));
            return;
        }
        target.Meta.InstanceVariables[name] = new GmlVariable(name, type, target == project.Global ? project.Global : scope, token);
    }

    private void DeclareEnum(EnumExpression en, ResourceContext scope)
    {
        var enumContext = new ResourceContext(ContextType.Enumeration, scope, project, en.NameToken.Value) { DeclarationToken = en.NameToken, RootExpression = en };
        foreach (EnumExpression.Declaration d in en.Declarations)
        {
            enumContext.Meta.InstanceVariables[d.IdentifierToken.Value] = new GmlVariable(d.IdentifierToken.Value, GmlType.Real, enumContext, d.IdentifierToken);
            Walk(d.Initializer, scope);
        }
        project.Enums[en.NameToken.Value] = enumContext;
    }

    /// <summary>Makes the context of a function literal or declaration and walks its body in it.</summary>
    private GmlType DeclareFunction(FunctionExpression f, ResourceContext scope, string name)
    {
        bool nested = scope.Type is ContextType.Function or ContextType.Event or ContextType.Struct;
        string contextName = name == null ? null : nested ? $"{scope.Name}$${name}" : name;
        var function = new ResourceContext(ContextType.Function, scope, project, contextName ?? $"anon_function_{f.Token.Line}_{f.Token.Column}")
        {
            DeclarationToken = f.Identifier ?? FindNameToken(f, name),
            RootExpression = f,
        };
        function.CallingContext = scope.Type == ContextType.Script ? project.Global : null;
        function.Meta.IsConstructor = f.IsConstructor;
        function.Meta.IsAnonymous = name == null;
        function.Meta.Documentation = DocFor(f.Token);
        function.Meta.ReturnType = f.IsConstructor ? new GmlType(eGmlType.StructValue, contextName, function) : GmlType.Any;

        foreach (FunctionExpression.Parameter p in f.Parameters)
        {
            function.Meta.Parameters.Add(new ContextMetadata.NamedParameter(p.Name, p.Token, p.Initializer == null ? GmlType.Any : TypeOf(p.Initializer, scope)) { IsOptional = p.Initializer != null });
            function.Meta.LocalVariables[p.Name] = new GmlVariable(p.Name, GmlType.Any, function, p.Token);
            Walk(p.Initializer, scope);
        }
        if (f.Base != null) foreach (Expression arg in f.Base.Arguments) Walk(arg, function);
        Walk(f.Body, function);

        scope.Meta.Functions.Add(function);
        if (contextName != null) functions.Add(function);
        root.Meta.Intellisense.MarkScope(f.Body, function, SelfOf(function), null);
        return new GmlType(eGmlType.Function, function);
    }

    private Token FindNameToken(FunctionExpression f, string name) => null;

    private GmlType TypeOf(Expression e, ResourceContext scope) => e switch
    {
        null => GmlType.Undefined,
        NumberExpression => GmlType.Real,
        StringExpression => GmlType.String,
        BooleanExpression => GmlType.Bool,
        ArrayLiteralExpression => new GmlType(eGmlType.Array),
        StructLiteralExpression => new GmlType(eGmlType.StructValue),
        NewExpression { FunctionExpression: CallExpression { FunctionExpression: IdentifierExpression ctor } } when project.Contexts.TryGetFunction(ctor.Value, out ResourceContext c)
            => new GmlType(eGmlType.StructValue, c.Name, c),
        NewExpression => new GmlType(eGmlType.StructValue),
        IdentifierExpression id when project.Contexts.TryGetNamedFunction(id.Value, out ResourceContext c) => new GmlType(eGmlType.Function, c),
        _ => GmlType.Any,
    };

    /// <summary>The /// or /** */ comment lines right above a token, read as a doc comment.</summary>
    private JsDoc DocFor(Token token)
    {
        var doc = new JsDoc();
        var lines = new List<string>();
        int line = token.Line - 1;
        for (int i = comments.Count - 1; i >= 0; i--)
        {
            Token c = comments[i];
            if (c.Resource != token.Resource && c.Resource != null) continue;
            int endLine = c.Line + c.Value.Count(ch => ch == '\n');
            if (c.Line >= token.Line) continue;
            if (endLine != line) break;
            lines.InsertRange(0, c.Value.Split('\n'));
            line = c.Line - 1;
        }
        var description = new List<string>();
        foreach (string raw in lines)
        {
            string l = raw.Trim().TrimStart('/', '*').TrimEnd('/').Trim().TrimEnd('*').Trim();
            if (l.StartsWith("@desc", StringComparison.Ordinal)) description.Add(l[(l.IndexOf(' ') is var s and > 0 ? s + 1 : l.Length)..].Trim());
            else if (l.StartsWith("@deprecated", StringComparison.Ordinal)) doc.Deprecated = true;
            else if (l.StartsWith("@ignore", StringComparison.Ordinal)) doc.Ignore = true;
            else if (l.StartsWith("@url ", StringComparison.Ordinal)) doc.Url = l[5..].Trim();
            else if (l.StartsWith("@param", StringComparison.Ordinal) || l.StartsWith("@arg", StringComparison.Ordinal))
            {
                string rest = l[(l.IndexOf(' ') is var s and > 0 ? s + 1 : l.Length)..].Trim();
                string typeText = null;
                if (rest.StartsWith('{') && rest.IndexOf('}') is var close and > 0) { typeText = rest[1..close]; rest = rest[(close + 1)..].Trim(); }
                string pname = rest.Split(' ', 2)[0];
                string pdesc = rest.Length > pname.Length ? rest[pname.Length..].Trim() : "";
                bool optional = pname.StartsWith('[');
                string def = null;
                pname = pname.Trim('[', ']');
                if (pname.Contains('=')) { def = pname[(pname.IndexOf('=') + 1)..]; pname = pname[..pname.IndexOf('=')]; }
                doc.Parameters.Add(new JsDocType(pname, ParseDocType(typeText), optional, def, pdesc));
            }
            else if (l.StartsWith("@return", StringComparison.Ordinal))
            {
                string rest = l[(l.IndexOf(' ') is var s and > 0 ? s + 1 : l.Length)..].Trim();
                string typeText = rest.StartsWith('{') && rest.IndexOf('}') is var close and > 0 ? rest[1..close] : null;
                doc.ReturnType = new JsDocType(null, ParseDocType(typeText), false, null, null);
            }
            else if (!l.StartsWith('@') && l.Length > 0) description.Add(l);
        }
        if (description.Count > 0) doc.Description = string.Join("\n", description);
        return doc;
    }

    private static GmlCompositeType ParseDocType(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return GmlType.Any;
        return new GmlCompositeType(text.Split('|', ',').Select(t => t.Trim().ToLowerInvariant() switch
        {
            "real" or "number" => GmlType.Real,
            "string" => GmlType.String,
            "bool" or "boolean" => GmlType.Bool,
            "array" => new GmlType(eGmlType.Array),
            "struct" => new GmlType(eGmlType.StructValue),
            "function" or "method" => new GmlType(eGmlType.Function),
            "undefined" => GmlType.Undefined,
            "int64" => new GmlType(eGmlType.Int64),
            _ => GmlType.Any,
        }));
    }
}
