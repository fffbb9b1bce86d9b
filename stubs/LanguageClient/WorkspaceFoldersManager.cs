// Stands in for the client's workspace-folders manager of the language-server client package (not
// served): the folders open in the client. Before `initialize` they only go into its params; after
// it, each change is sent as workspace/didChangeWorkspaceFolders, and the server's
// workspace/workspaceFolders request is answered with the current ones (LSP 3.17, "Workspace folders").
using System.Reactive.Subjects;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace OmniSharp.Extensions.LanguageServer.Client;

internal sealed class WorkspaceFoldersManager : ILanguageClientWorkspaceFoldersManager
{
    private readonly LanguageClient client;
    private readonly List<WorkspaceFolder> folders = new();
    private readonly BehaviorSubject<IEnumerable<WorkspaceFolder>> changes = new(Array.Empty<WorkspaceFolder>());

    public WorkspaceFoldersManager(LanguageClient client) => this.client = client;

    public IObservable<IEnumerable<WorkspaceFolder>> WorkspaceFolders => changes;

    public IEnumerable<WorkspaceFolder> CurrentWorkspaceFolders
    {
        get { lock (folders) return folders.ToArray(); }
    }

    public Task<Container<WorkspaceFolder>> Handle(WorkspaceFolderParams request, CancellationToken cancellationToken)
        => Task.FromResult(new Container<WorkspaceFolder>(CurrentWorkspaceFolders));

    public void Add(DocumentUri uri, string name) => Add(new[] { new WorkspaceFolder { Uri = uri, Name = name } });
    public void Add(WorkspaceFolder folder, params WorkspaceFolder[] workspaceFolders) => Add(workspaceFolders.Prepend(folder));

    public void Add(IEnumerable<WorkspaceFolder> workspaceFolders)
    {
        WorkspaceFolder[] added;
        lock (folders)
        {
            added = workspaceFolders.Where(x => !folders.Any(f => f.Uri == x.Uri)).ToArray();
            folders.AddRange(added);
        }
        Changed(added, Array.Empty<WorkspaceFolder>());
    }

    public void Remove(DocumentUri uri) => Remove(CurrentWorkspaceFolders.Where(x => x.Uri == uri));
    public void Remove(string name) => Remove(CurrentWorkspaceFolders.Where(x => x.Name == name));
    public void Remove(WorkspaceFolder folder, params WorkspaceFolder[] workspaceFolders) => Remove(workspaceFolders.Prepend(folder));

    public void Remove(IEnumerable<WorkspaceFolder> workspaceFolders)
    {
        WorkspaceFolder[] removed;
        lock (folders)
        {
            removed = folders.Where(f => workspaceFolders.Any(x => x.Uri == f.Uri)).ToArray();
            folders.RemoveAll(removed.Contains);
        }
        Changed(Array.Empty<WorkspaceFolder>(), removed);
    }

    private void Changed(WorkspaceFolder[] added, WorkspaceFolder[] removed)
    {
        if (added.Length == 0 && removed.Length == 0)
            return;

        changes.OnNext(CurrentWorkspaceFolders);
        if (client.ServerSettings != null)
            client.SendNotification(new DidChangeWorkspaceFoldersParams
            {
                Event = new WorkspaceFoldersChangeEvent { Added = added, Removed = removed }
            });
    }
}
