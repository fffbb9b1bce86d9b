// Stand-in for the Feather GML engine: source rewriting as far as the language server uses it —
// renaming a variable everywhere it is referenced, and inserting a doc comment above a function.
// A rewriter names the text changes; the engine stages them per document and commits them.
using DalroMex.Feather;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Rewriting;
using DalroMex.Feather.Rule.Compiler;
using SolbeTec.Plugins.Feather.Utility;

namespace DalroMex.Feather
{
    /// <summary>Reads and writes the text of a resource's document; made by the first activator that knows the resource.</summary>
    public abstract class DocumentHandler
    {
        private static readonly List<Func<FeatherResource, DocumentHandler>> Activators = new();

        public abstract string Path { get; }
        public abstract string GetContents();
        public abstract void SetContents(string contents);

        public static void AddActivator(Func<FeatherResource, DocumentHandler> tryCreate)
        {
            lock (Activators) Activators.Add(tryCreate);
        }

        public static DocumentHandler ResolveFor(FeatherResource resource)
        {
            lock (Activators)
                return Activators.Select(a => a(resource)).FirstOrDefault(h => h != null);
        }
    }
}

namespace DalroMex.Feather.GML.Rewriting
{
    /// <summary>One replacement in a document's text: [Offset, Offset+Length) becomes Text.</summary>
    public readonly record struct TextChange(int Offset, int Length, string Text);

    public abstract class RewriteVisitor
    {
        /// <summary>The changes to make, per resource, computed against the documents' current text.</summary>
        public abstract Dictionary<FeatherResource, List<TextChange>> CollectChanges(ResourceContext scope);
    }
}

namespace DalroMex.Feather.Rule.Rewriting
{
    public sealed class RenameIdentifierRewriter : RewriteVisitor
    {
        private readonly GmlVariable variable;
        private readonly string newName;
        private readonly ResourceContext scope;

        public RenameIdentifierRewriter(GmlVariable variable, string newName, ResourceContext scope)
        {
            this.variable = variable;
            this.newName = newName;
            this.scope = scope;
        }

        public override Dictionary<FeatherResource, List<TextChange>> CollectChanges(ResourceContext unused)
        {
            var changes = new Dictionary<FeatherResource, List<TextChange>>();
            foreach (Token t in FindAllReferences.SearchForVariable(variable))
            {
                if (scope != null && t.Resource != scope.Container) continue;
                if (!changes.TryGetValue(t.Resource, out var list)) changes[t.Resource] = list = new List<TextChange>();
                list.Add(new TextChange(t.Offset, t.Value.Length, newName));
            }
            return changes;
        }
    }
}

namespace DalroMex.Feather.Rule
{
    public static class CreateJsDocHeaderVisitor
    {
        /// <summary>Inserts "/// @function", "/// @param" and "/// @returns" lines above the line of a function's token.</summary>
        public sealed class Rewriter : RewriteVisitor
        {
            private readonly Token token;
            private readonly ResourceContext function;
            private readonly bool includeReturn;

            public Rewriter(Token token, ResourceContext function, bool includeReturn)
            {
                this.token = token;
                this.function = function;
                this.includeReturn = includeReturn;
            }

            public override Dictionary<FeatherResource, List<TextChange>> CollectChanges(ResourceContext scope)
            {
                string text = DocumentHandler.ResolveFor(token.Resource)?.GetContents() ?? "";
                int lineStart = token.Offset <= text.Length ? text.LastIndexOf('\n', Math.Max(0, token.Offset - 1)) + 1 : 0;
                string indent = new string(text.Skip(lineStart).TakeWhile(c => c is ' ' or '\t').ToArray());
                string name = function.Name[(function.Name.LastIndexOf('$') + 1)..];
                var sb = new System.Text.StringBuilder();
                sb.Append($"{indent}/// @function {name}({string.Join(", ", function.Meta.Parameters.Select(p => p.Name))})\n");
                foreach (var p in function.Meta.Parameters) sb.Append($"{indent}/// @param {{{p.Type}}} {p.Name}\n");
                if (includeReturn && !function.Meta.IsConstructor) sb.Append($"{indent}/// @returns {{{function.Meta.ReturnType}}}\n");
                return new() { [token.Resource] = [new TextChange(lineStart, 0, sb.ToString())] };
            }
        }
    }
}

namespace Feather.Logic
{
    /// <summary>The staged result of a rewrite: whether it worked, and each document's new text.</summary>
    public sealed class RewriteStage
    {
        public bool Status { get; }
        public List<(FeatherResource, string)> Changes { get; }

        public RewriteStage(bool status, List<(FeatherResource, string)> changes)
        {
            Status = status;
            Changes = changes;
        }

        /// <summary>Writes the new texts to the documents.</summary>
        public void Commit()
        {
            if (!Status) return;
            foreach ((FeatherResource resource, string text) in Changes)
                DocumentHandler.ResolveFor(resource)?.SetContents(text);
        }
    }

    public static class RewriteEngine
    {
        /// <summary>Applies a rewriter's changes to copies of the documents' texts; nothing is written until Commit.</summary>
        public static RewriteStage Stage(RewriteVisitor rewriter, ResourceContext scope)
        {
            var staged = new List<(FeatherResource, string)>();
            try
            {
                foreach (var (resource, changes) in rewriter.CollectChanges(scope))
                {
                    DocumentHandler handler = DocumentHandler.ResolveFor(resource);
                    if (handler == null) return new RewriteStage(false, staged);
                    string text = handler.GetContents();
                    foreach (TextChange c in changes.OrderByDescending(c => c.Offset))
                    {
                        if (c.Offset + c.Length > text.Length) return new RewriteStage(false, staged);
                        text = text.Remove(c.Offset, c.Length).Insert(c.Offset, c.Text);
                    }
                    staged.Add((resource, text));
                }
            }
            catch (InvalidOperationException)
            {
                return new RewriteStage(false, staged);
            }
            return new RewriteStage(staged.Count > 0, staged);
        }
    }
}

namespace Feather.Logic.Utility
{
    public static class ReprintBuilder
    {
        /// <summary>The source text of a run of tokens, with the spacing they had on their lines.</summary>
        public static string Build(IEnumerable<Token> tokens)
        {
            var sb = new System.Text.StringBuilder();
            Token previous = null;
            foreach (Token t in tokens)
            {
                if (previous != null)
                    sb.Append(previous.Line == t.Line ? new string(' ', Math.Max(0, t.Column - previous.Column - previous.Value.Length)) : " ");
                else
                    sb.Append(new string(' ', Math.Max(0, t.Column - 1) > 0 ? 1 : 0));
                sb.Append(t.Value);
                previous = t;
            }
            return sb.ToString();
        }
    }
}
