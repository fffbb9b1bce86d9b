// Stand-in for the Feather GML engine: a parsed project. Holds one context per script-bearing
// resource, the global scope, the project's functions, enums and macros, and (re)parses scripts.
// The part that reads a 013 GMProject (FromGMProject, assets, extensions, prefabs) is in Project/.
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser;

namespace DalroMex.Feather;

public sealed partial class FeatherProject
{
    public ContextCollection Contexts { get; } = new();
    /// <summary>The global scope: globalvar names (LocalVariables) and global.name fields (InstanceVariables).</summary>
    public ResourceContext Global { get; }
    public Dictionary<string, ResourceContext> Enums { get; } = new();
    public Dictionary<string, GmlMacro> Macros { get; } = new();

    public event Action<ResourceContext> OnContextParsed;
    public event Action<FeatherProject> OnParseAllComplete;

    private readonly Func<FeatherResource, string> readText;
    private bool closed;

    /// <param name="readText">Reads the current text of a resource's script.</param>
    public FeatherProject(Func<FeatherResource, string> readText)
    {
        this.readText = readText;
        Global = new ResourceContext(ContextType.Struct, null, null, this, "global");
    }

    /// <summary>Adds an object (the owner of event contexts).</summary>
    public ResourceContext AddObject(FeatherResource objectResource, string name)
        => new ResourceContext(ContextType.Object, null, objectResource, this, name);

    /// <summary>Adds the context of a resource that holds a script: a script, or an event of an object.</summary>
    public ResourceContext AddScript(ContextType type, FeatherResource resource, string name, ResourceContext parent = null)
    {
        var context = new ResourceContext(type, parent, resource, this, name) { OwnsScript = true };
        Contexts.Add(context);
        return context;
    }

    public void RemoveResource(FeatherResource resource)
    {
        ResourceContext context = Contexts[resource];
        if (context == null) return;
        lock (this)
        {
            ScopeBuilder.Forget(context);
            Contexts.Remove(resource);
        }
    }

    public void ParseAll(bool mandatory, CancellationToken cancellationToken)
    {
        var all = Contexts.Where(c => c.OwnsScript).ToList();
        // two passes: the first declares every function, enum and macro, the second sees them all
        for (int pass = 0; pass < 2; pass++)
        {
            foreach (ResourceContext context in all)
            {
                cancellationToken.ThrowIfCancellationRequested();
                Parse(context);
            }
        }
        foreach (ResourceContext context in all) OnContextParsed?.Invoke(context);
        OnParseAllComplete?.Invoke(this);
    }

    /// <summary>Re-reads and re-parses one context's text. (The quick and the full parse do the same here.)</summary>
    public void ParseSingle(ResourceContext context, bool full, CancellationToken cancellationToken)
    {
        if (context == null || closed) return;
        Parse(context);
        OnContextParsed?.Invoke(context);
    }

    private void Parse(ResourceContext context)
    {
        if (closed) return;
        string text = readText(context.Container) ?? "";
        lock (this)
        {
            context.Messages.Clear();
            context.Text = text;
            var parser = new Parser(new Tokenizer(text, context.Container, context.Messages, null), context.Messages);
            context.RootExpression = parser.ParseScript();
            ScopeBuilder.Build(context, parser.Comments);
        }
    }

    public void Close()
    {
        closed = true;
    }
}
