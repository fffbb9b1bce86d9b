// Stand-in for the Feather GML engine: asset-name lookups and document access
// against the 013 resource model (SolbeTec.Resources).
using DalroMex.Feather;
using SolbeTec.Resources;

namespace Feather.Logic
{
    /// <summary>The open project's assets by name, then those of the prefab libraries it links to.</summary>
    public static class ProjectAssetCache
    {
        private static Dictionary<string, ResourceBase> assets = new();

        public static void Rebuild(GMProject project)
        {
            var named = new Dictionary<string, ResourceBase>(project.GetNamedResources());
            foreach (GMProject library in project.PrefabsTransitivelyNeeded())
                foreach (var (name, asset) in library.GetNamedResources()) named.TryAdd(name, asset);
            assets = named;
        }

        public static bool TryGetValue(string name, out ResourceBase resource) => assets.TryGetValue(name ?? "", out resource);

        public static bool Exists(string name) => assets.ContainsKey(name ?? "");
    }

}

namespace DalroMex.Feather
{
    /// <summary>
    /// A document on disk: the resource's code file. It is only read: new contents (a rewrite) go
    /// to the host (Rewritten), which hands them to the editor.
    /// </summary>
    public sealed class InactiveDocumentHandler : DocumentHandler
    {
        private readonly string path;

        /// <summary>Raised with the document's path and its new contents.</summary>
        public static event Action<string, string> Rewritten;

        private InactiveDocumentHandler(string path) => this.path = path;

        public override string Path => path;
        public override string GetContents() => File.Exists(path) ? File.ReadAllText(path) : "";
        public override void SetContents(string contents) => Rewritten?.Invoke(path, contents);

        public static DocumentHandler TryCreate(ResourceBase resource)
        {
            string path = resource switch
            {
                GMEvent gmEvent => FileIO.PathCombine(FileIO.FolderName(ProjectInfo.GetProjectPath(gmEvent.project)), gmEvent.GetDirectory(), gmEvent.GetCodePath()),
                GMScript script => script.ScriptPath,
                _ => null,
            };
            return path == null ? null : new InactiveDocumentHandler(path);
        }
    }

    /// <summary>
    /// A document open in the editor: its text is the editor's buffer. The host registers the open
    /// buffers (Open/Close) as the client opens and closes them.
    /// </summary>
    public sealed class ActiveDocumentHandler : DocumentHandler
    {
        private static readonly Dictionary<ResourceBase, (string Path, Func<string> Read, Action<string> Write)> Open = new();
        private readonly (string Path, Func<string> Read, Action<string> Write) buffer;

        private ActiveDocumentHandler((string, Func<string>, Action<string>) buffer) => this.buffer = buffer;

        public override string Path => buffer.Path;
        public override string GetContents() => buffer.Read();
        public override void SetContents(string contents) => buffer.Write(contents);

        public static void OpenBuffer(ResourceBase resource, string path, Func<string> read, Action<string> write)
        {
            lock (Open) Open[resource] = (path, read, write);
        }

        public static void CloseBuffer(ResourceBase resource)
        {
            lock (Open) Open.Remove(resource);
        }

        public static DocumentHandler TryCreate(ResourceBase resource)
        {
            lock (Open) return Open.TryGetValue(resource, out var buffer) ? new ActiveDocumentHandler(buffer) : null;
        }
    }
}
