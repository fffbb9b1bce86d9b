// Stand-in for the Feather GML engine: finding the scope at a cursor and resolving a dotted name
// path (a.b.c) in it to a variable, and finding every reference to a variable.
using DalroMex.Feather;
using DalroMex.Feather.GML;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Parser.Expressions;
using DalroMex.Feather.Rule.Compiler;
using Feather.Logic;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.Feather.Utility;

public static class ContextUtility
{
    /// <summary>
    /// The innermost function context around a zero-based line and column of a resource's context
    /// (the context itself outside functions), what self means there, and the scope before a with
    /// block (other), when inside one.
    /// </summary>
    public static void ResolveContextAtPosition(ResourceContext context, int line, int column, out ResourceContext local, out ResourceContext self, out ResourceContext other)
    {
        local = context;
        self = SelfOf(context);
        other = null;
        if (context == null) return;
        var scope = context.Meta.Intellisense.GetScopeAtCursorPos(line, column);
        if (scope == null) return;
        local = scope.Local;
        self = scope.Self ?? SelfOf(scope.Local);
        other = scope.Other;
    }

    private static ResourceContext SelfOf(ResourceContext context)
    {
        if (context == null) return null;
        if (context.Type == ContextType.Event) return context.ParentContext ?? context;
        if (context.Type == ContextType.Script) return context.Project.Global;
        return context;
    }

    /// <summary>
    /// Resolves "name" or "a.b.name" seen from a scope. Returns the variable (null when unresolved),
    /// the path before its last name ("a.b."), and whether every part resolved. Built-in names are
    /// only looked up when includeBuiltins is set.
    /// </summary>
    public static (GmlVariable variable, string prefix, bool fullyTyped) ResolveVariableFromPath(string path, ResourceContext local, ResourceContext self, ResourceContext other, bool includeBuiltins = true)
    {
        if (string.IsNullOrWhiteSpace(path) || local == null) return (null, "", false);
        string[] parts = path.Split('.');
        string prefix = parts.Length > 1 ? string.Join(".", parts[..^1]) + "." : "";
        GmlVariable current = ResolveName(parts[0], local, self ?? local, other, includeBuiltins);
        for (int i = 1; i < parts.Length && current != null; i++)
        {
            ResourceContext owner = current.Type?.Context;
            if (owner == null) return (null, prefix, false);
            current = owner.Meta.InstanceVariables.GetValueOrDefault(parts[i]) ?? owner.Meta.StaticVariables.GetValueOrDefault(parts[i]);
        }
        return (current, prefix, current != null);
    }

    private static GmlVariable ResolveName(string name, ResourceContext local, ResourceContext self, ResourceContext other, bool includeBuiltins)
    {
        FeatherProject project = local.Project;
        switch (name)
        {
            case "global": return new GmlVariable(name, new GmlType(eGmlType.StructValue, project.Global), null);
            case "self": return new GmlVariable(name, new GmlType(self?.Type == ContextType.Object ? eGmlType.ObjectValue : eGmlType.StructValue, self), self);
            case "other" when other != null: return new GmlVariable(name, new GmlType(eGmlType.ObjectValue, other), other);
        }

        for (ResourceContext c = local; c != null; c = c.Type == ContextType.Function ? null : c.ParentContext)
        {
            if (c.Meta.LocalVariables.TryGetValue(name, out GmlVariable v)) return v;
            if (c.Meta.StaticVariables.TryGetValue(name, out v)) return v;
        }
        for (ResourceContext c = local; c != null; c = c.ParentContext)
            if (c.Meta.Functions.FirstOrDefault(f => f.Name == name || f.Name.EndsWith("$$" + name, StringComparison.Ordinal)) is { } nested)
                return FunctionVariable(name, nested);
        if (self != null)
        {
            if (self.Meta.InstanceVariables.TryGetValue(name, out GmlVariable v)) return v;
            if (self.Meta.StaticVariables.TryGetValue(name, out v)) return v;
        }
        if (project.Global.Meta.LocalVariables.TryGetValue(name, out GmlVariable g)) return g;
        // a script function of the project, else of one of its prefab libraries
        ResourceContext function = null;
        if (project.Contexts.TryGetNamedFunction(name, out function) || project.Prefabs.Any(p => p.Contexts.TryGetNamedFunction(name, out function))) return FunctionVariable(name, function);
        if (project.Enums.TryGetValue(name, out ResourceContext enumContext))
            return new GmlVariable(name, new GmlType(eGmlType.StructValue, enumContext), enumContext.ParentContext, enumContext.DeclarationToken);
        if (project.Global.Meta.InstanceVariables.TryGetValue(name, out g) && self == project.Global) return g;
        if (AssetVariable(name, project) is { } asset) return asset;

        if (!includeBuiltins) return null;
        LanguageSpec spec = LanguageSpec.Spec;
        if (spec.TryGetFunction(name, out GMLSpecFunction _)) return new GmlVariable(name, new GmlType(eGmlType.Function, name), null);
        if (spec.TryGetVariable(name, out GMLSpecVariable sv)) return new GmlVariable(name, sv.ToRuntimeType(), local);
        if (spec.TryGetConstant(name, out GMLSpecConstant sc)) return new GmlVariable(name, sc.ToRuntimeType(), null);
        return null;
    }

    /// <summary>
    /// A project asset named in code: an asset of its kind (bound to its object's or its script's
    /// context), a room instance as an instance of its object; none for an extension.
    /// </summary>
    private static GmlVariable AssetVariable(string name, FeatherProject project)
    {
        if (!ProjectAssetCache.TryGetValue(name, out ResourceBase asset) || asset is GMExtension or GMTextureGroup or GMRSpriteGraphic) return null;
        project = project.Prefabs.FirstOrDefault(p => p.GMProject == asset.project) ?? project;
        if (asset is GMRInstance instance)
        {
            project.Contexts.TryGetObject(instance.objectId, out ResourceContext instanceOf);
            return new GmlVariable(name, new GmlType(eGmlType.ObjectValue, "Instance", instanceOf), null);
        }
        ResourceContext context = null;
        if (asset is GMObject) project.Contexts.TryGetObject(asset, out context);
        else context = project.Contexts[asset];
        return new GmlVariable(name, new GmlType(eGmlType.Asset, asset.resourceType, context), null);
    }

    private static GmlVariable FunctionVariable(string name, ResourceContext function)
        => new GmlVariable(name, new GmlType(function.Meta.IsConstructor ? eGmlType.Constructor : eGmlType.Function, function), function.ParentContext, function.DeclarationToken);

    /// <summary>The variable an identifier token in a context's script resolves to.</summary>
    internal static GmlVariable ResolveToken(ResourceContext context, Token token, string path)
    {
        ResolveContextAtPosition(context, token.Line - 1, token.Column - 1, out ResourceContext local, out ResourceContext self, out ResourceContext other);
        return ResolveVariableFromPath(path, local, self, other, false).variable;
    }
}

public static class FindAllReferences
{
    /// <summary>Every token in the project's scripts that names the given variable (its declaration included).</summary>
    public static List<Token> SearchForVariable(GmlVariable variable)
    {
        var result = new List<Token>();
        FeatherProject project = variable?.Type?.Context?.Project ?? variable?.Context?.Project ?? FeatherRuntime.Project;
        if (project == null || variable == null) return result;
        Token declaration = variable.Token;
        foreach (ResourceContext context in project.Contexts.Where(c => c.OwnsScript && c.Text != null))
        {
            var tokens = new DalroMex.Feather.GML.Lexer.Tokenizer(context.Text, context.Container, null, null).Tokens;
            for (int i = 0; i < tokens.Count; i++)
            {
                Token t = tokens[i];
                if (t.Type != TokenType.Identifier || t.Value != variable.Identifier) continue;
                // rebuild the dotted path that ends in this name: a.b.name
                string path = t.Value;
                for (int j = i - 1; j >= 1 && tokens[j].Type == TokenType.Dot && tokens[j - 1].Type == TokenType.Identifier; j -= 2)
                    path = tokens[j - 1].Value + "." + path;
                GmlVariable found = ContextUtility.ResolveToken(context, t, path);
                if (found == null) continue;
                bool same = ReferenceEquals(found, variable)
                    || (declaration != null && found.Token != null && found.Token.Resource == declaration.Resource && found.Token.Offset == declaration.Offset)
                    || (found.Type?.Context != null && found.Type.Context == variable.Type?.Context && found.Type.Type is eGmlType.Function or eGmlType.Constructor);
                if (same) result.Add(t);
            }
        }
        return result;
    }
}
