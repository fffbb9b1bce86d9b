// Stand-in for the Feather GML engine: contexts (scopes) — a script, event, object, function,
// struct or enum — with what the scope declares, and the project-wide tables they live in.
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.GML.Parser.Visitors;
using DalroMex.Feather.Rule.Compiler;
using DalroMex.Feather.GUI.Intellisense;

namespace DalroMex.Feather;

public enum ContextType
{
    Script,
    Event,
    Object,
    Function,
    Struct,
    Enumeration,
}

public sealed class DnDActionInfo
{
    public string Hash { get; }
    public int LineFrom { get; }
    public int LineTo { get; }
    public DnDActionInfo(string hash, int lineFrom, int lineTo) { Hash = hash; LineFrom = lineFrom; LineTo = lineTo; }
}

public sealed class GmlMacro
{
    public Token ConfigToken { get; }
    public Token NameToken { get; }
    public IReadOnlyList<Token> BodyTokens { get; }
    public GmlMacro(Token configToken, Token nameToken, IReadOnlyList<Token> bodyTokens) { ConfigToken = configToken; NameToken = nameToken; BodyTokens = bodyTokens; }
}

public sealed class ResourceContext
{
    public string Name { get; internal set; }
    public ContextType Type { get; }
    public FeatherResource Container { get; }
    public FeatherProject Project { get; }
    public ResourceContext ParentContext { get; }
    /// <summary>The scope a function is called from, when known (the global scope for script functions).</summary>
    public ResourceContext CallingContext { get; internal set; }
    /// <summary>The name token of a function or enum; for a script, that of the first function it declares.</summary>
    public Token DeclarationToken { get; internal set; }
    /// <summary>The parsed script (for a resource) or the function / struct literal node.</summary>
    public Expression RootExpression { get; internal set; }
    /// <summary>The source text of a context that owns a script.</summary>
    public string Text { get; internal set; }
    public LintMessageCollection Messages { get; }
    public List<QuickFixAction> QuickFixes { get; } = new();
    /// <summary>True for the context that holds a resource's own text (not a function inside it).</summary>
    public bool OwnsScript { get; internal set; }
    public ContextMetadata Meta { get; }

    public ResourceContext(ContextType type, ResourceContext parent, FeatherProject project, string name)
        : this(type, parent, parent?.Container, project, name)
    {
    }

    public ResourceContext(ContextType type, ResourceContext parent, FeatherResource container, FeatherProject project, string name)
    {
        Type = type;
        ParentContext = parent;
        Container = container;
        Project = project;
        Name = name;
        Messages = new LintMessageCollection(this);
        Meta = new ContextMetadata(this);
    }

    public T Visit<T>(IExpressionVisitor<T> visitor) => RootExpression is null ? default : RootExpression.Accept(visitor);

    /// <summary>
    /// The dotted name path (e.g. "obj.field") around a zero-based line and a column, and, when the
    /// position is inside a string, its quote character and start column.
    /// </summary>
    public void GetExpressionAtPosition(int line, int column, out string text, out char quoteChar, out int quoteStartIndex)
        => Utility.DocumentUtility.GetExpressionAtPosition(Text, line, column, out text, out quoteChar, out quoteStartIndex);

    public override string ToString() => $"{Type} {Name}";
}

public sealed class ContextMetadata
{
    public sealed class NamedParameter
    {
        public string Name { get; }
        public string DisplayName => Name;
        public Token Token { get; }
        public GmlCompositeType Type { get; internal set; }
        public bool IsOptional { get; internal set; }
        public bool IsVarArg { get; internal set; }
        public NamedParameter(string name, Token token, GmlCompositeType type) { Name = name; Token = token; Type = type; }
    }

    public ResourceContext Context { get; }
    public List<ResourceContext> Functions { get; } = new();
    public Dictionary<string, GmlVariable> InstanceVariables { get; } = new();
    public Dictionary<string, GmlVariable> LocalVariables { get; } = new();
    public Dictionary<string, GmlVariable> StaticVariables { get; } = new();
    /// <summary>Variables assigned here that an ancestor scope already declares.</summary>
    public Dictionary<string, GmlVariable> RedeclaredVariables { get; } = new();
    public List<NamedParameter> Parameters { get; } = new();
    public List<DnDActionInfo> DndActions { get; } = new();
    public JsDoc Documentation { get; internal set; } = new();
    public IntellisenseContext Intellisense { get; } = new();
    public bool IsConstructor { get; internal set; }
    public bool IsAnonymous { get; internal set; }
    public bool IsVisualDocument { get; internal set; }
    public GmlType ReturnType { get; internal set; } = GmlType.Unknown;

    public ContextMetadata(ResourceContext context) => Context = context;

    public NamedParameter GetParameterViaIdentifier(string name) => Parameters.FirstOrDefault(p => p.Name == name);

    /// <summary>Registers a use of argumentN (or argument) as a parameter of this function; null outside functions.</summary>
    public NamedParameter AddParameter(Token token)
    {
        if (Context.Type != ContextType.Function) return null;
        lock (Parameters)
        {
            NamedParameter existing = GetParameterViaIdentifier(token.Value);
            if (existing != null) return existing;
            var parameter = new NamedParameter(token.Value, token, GmlType.ArgumentIdentity) { IsVarArg = token.Value == "argument" };
            Parameters.Add(parameter);
            return parameter;
        }
    }
}

/// <summary>A doc comment (/// @description, @param, @return, @deprecated, @url, @ignore).</summary>
public sealed class JsDoc
{
    public string Description { get; internal set; }
    public bool Deprecated { get; internal set; }
    public string Url { get; internal set; }
    public bool Ignore { get; internal set; }
    public HashSet<string> IgnoredVariables { get; internal set; }
    public List<JsDocType> Parameters { get; } = new();
    public JsDocType ReturnType { get; internal set; } = new(null, GmlType.Unknown, false, null, null);
}

public sealed class JsDocType
{
    public string Name { get; }
    public GmlCompositeType Type { get; }
    public bool IsOptional { get; }
    public string Default { get; }
    public string Description { get; }
    public JsDocType(string name, GmlCompositeType type, bool isOptional, string @default, string description) { Name = name; Type = type; IsOptional = isOptional; Default = @default; Description = description; }
}

/// <summary>All contexts of a project, with lookups by resource and by function name.</summary>
public sealed class ContextCollection : IEnumerable<ResourceContext>
{
    private readonly object sync = new();
    private readonly Dictionary<FeatherResource, ResourceContext> byResource = new();
    private readonly Dictionary<string, ResourceContext> functions = new();

    /// <summary>The context holding a resource's own script; null when the resource has none.</summary>
    public ResourceContext this[FeatherResource resource]
    {
        get
        {
            if (resource is null) return null;
            lock (sync) return byResource.GetValueOrDefault(resource);
        }
    }

    internal void Add(ResourceContext context)
    {
        lock (sync) byResource[context.Container] = context;
    }

    internal void Remove(FeatherResource resource)
    {
        lock (sync) byResource.Remove(resource);
    }

    internal void SetFunctions(ResourceContext owner, IEnumerable<ResourceContext> declared)
    {
        lock (sync)
        {
            foreach (var pair in functions.Where(p => p.Value.Container == owner.Container).ToList())
                functions.Remove(pair.Key);
            foreach (ResourceContext f in declared)
                functions[f.Name] = f;
        }
    }

    /// <summary>A function by its registered name (nested ones as "outer$$inner").</summary>
    public bool TryGetFunction(string name, out ResourceContext context)
    {
        context = null;
        if (name is null) return false;
        lock (sync) return functions.TryGetValue(name, out context);
    }

    /// <summary>A function callable by its plain name from anywhere (declared at script level).</summary>
    public bool TryGetNamedFunction(string name, out ResourceContext context)
        => TryGetFunction(name, out context) && !name.Contains("$$");

    /// <summary>The object context of an object resource.</summary>
    public bool TryGetObject(FeatherResource objectResource, out ResourceContext context)
    {
        context = null;
        if (objectResource is null) return false;
        lock (sync)
            context = byResource.Values.Select(c => c.ParentContext).FirstOrDefault(p => p is { Type: ContextType.Object } && Equals(p.Container, objectResource));
        return context != null;
    }

    /// <summary>The object context an event's context belongs to.</summary>
    public bool TryGetObjectFromEvent(ResourceContext eventContext, out ResourceContext context)
    {
        context = eventContext?.Type == ContextType.Event && eventContext.ParentContext?.Type == ContextType.Object ? eventContext.ParentContext : null;
        return context != null;
    }

    public IEnumerator<ResourceContext> GetEnumerator()
    {
        lock (sync) return byResource.Values.ToList().GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
