/*
 * Keeps a project model in step with the documents and file events a language client sends.
 * Initialize stores the server, prepares the model and routes rewritten text back to the client as
 * whole-file workspace edits; AddWorkspace then loads a project by searching the workspace folder
 * and its parents for a .yyp file. Open, update and close calls are queued in pendingActions until
 * a project exists. Each queued call maps its URI to a resource through a macro-path cache and
 * keeps one DocumentBuffer per resource, raising a "document" change when the text differs.
 * Create, delete and rename notifications patch the in-memory model directly, because the model's
 * own write hooks are replaced by handlers that report success without touching disk.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Feather.Logic.Utility;
using DalroMex.Feather;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Window;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using BrivaVel.Utility;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.GMX;
using SolbeTec.FileAPI;
using SolbeTec.Resources;
using SolbeTec.Resources.YYPSerialiser;
using SolbeTec.Resources.YYPSerialiser.ExceptionTypes;
using FileIO = SolbeTec.Resources.FileIO;
using GMEvent = SolbeTec.Resources.GMEvent;

namespace BrivaVel.Services;

/// <summary>
/// Handles the handshake between loaded documents and the resources they are associated with.
/// </summary>
public sealed class GMProjectService
{
    /// <summary>
    /// Wraps the config given by server to make it look like is was a user-stored file.
    /// </summary>
    public sealed class ClientOptionsList(ClientConfiguration clientConfig): ILicenseModulesSource
    {
        /// <summary>
        /// Provides the list of licensed modules to the Project for validation.
        /// </summary>
        public IEnumerable<string> Modules { get; } = clientConfig.Modules ?? [];

        public void AddMissingOptions()
        {
        }
    }

    /// <summary>
    /// Raised by AddWorkspace after a successful load and by CloseProject after teardown;
    /// Initialize registers FileCache.Clear on the close event.
    /// </summary>
    public WeakEvent<Action> OnProjectLoaded = new();
    public WeakEvent<Action> OnProjectClosed = new();

    /// <summary>
    /// One buffer per open resource. For DnD action views the key is the owning entity, so an
    /// action's edits land in its owner's buffer. The map is cleared when the project closes.
    /// </summary>
    private readonly Dictionary<ResourceBase, DocumentBuffer> documents;
    /// <summary>
    /// Maps the macro-prefixed path built in ResolveResourceViaUri, e.g.
    /// "${project_dir}/scripts/scr_a/scr_a.gml", to the resource found for it. Only non-null
    /// results are stored. Entries go when their resource is removed, and the whole map is cleared
    /// on close.
    /// </summary>
    private readonly Dictionary<string, ResourceBase> uriCache;
    /// <summary>
    /// Document actions that arrived before a project existed; the load-success callback in
    /// OpenProject runs them in arrival order and then clears the list.
    /// </summary>
    private readonly List<Action> pendingActions;

    /// <summary>
    /// Set only after a successful load. While it is set, AddWorkspace returns at once, so at most
    /// one workspace project is open; RemoveWorkspace resets it.
    /// </summary>
    private Uri? workspaceUri;
    /// <summary>
    /// Null until Initialize runs; AddWorkspace and the load-failure callback dereference it with
    /// '!', so Initialize must come first.
    /// </summary>
    private ILanguageServer? server;

    public GMProjectService()
    {
        documents = [];
        uriCache = [];
        pendingActions = [];

        // The defaults go in first, and the assignments below then override the save, write, copy,
        // move, delete and folder hooks, so those are the ones in force.
        FileIO.SetDefaultFileFunctions();
        // The model's messages (a sprite reset to defaults while it loads...) go to the server's log.
        MessageIO.SetDefaultMessageFunctions();
        // Save requests are ignored, and each file operation reports true without doing anything,
        // so the model carries on as if it had succeeded; disk changes reach the client only
        // through the Rewritten handlers set up in Initialize.
        FileIO.onRequestProjectSave = _ => { };
        FileIO.onWriteTextFile = (_, _) => true;
        FileIO.onWriteDataFile = (_, _) => true;
        FileIO.onCopyFile = (_, _) => true;
        FileIO.onCopyFolder = (_, _, _) => true;
        FileIO.onMoveFile = (_, _) => true;
        FileIO.onMoveFolder = (_, _) => true;
        FileIO.onDeleteFile = _ => true;
        FileIO.onDeleteFolder = _ => true;
        FileIO.onCreateFolder = _ => true;
        FileIO.onCreateFolder = _ => true;
        // Stream factories hand back null, so the model is given no file stream through these
        // hooks.
        FileIO.onNewFileStream = (_, _) => null;
        FileIO.onNewFileStreamFull = (_, _, _, _) => null;
    }

    /// <summary>
    /// Must run before any workspace or document call: it sets the server that later methods
    /// dereference, then opens the first loadable workspace folder.
    /// </summary>
    public async Task Initialize(ILanguageServer server, ClientConfiguration clientConfig)
    {
        this.server = server;

        // Resource kinds, the prefab library path and the licensed-module source are all set up
        // before AddWorkspace loads a project at the end of this method.
        SolbeTec.Resources.ResourceInfo.FindAllResources();
        ProjectInfo.Init(clientConfig.PrefabLibraryPath);
        GMProject.LicenseModules = new ClientOptionsList(clientConfig);
        // DoEveryTime keeps the handler for every close, so the file cache is emptied each time a
        // project is closed, not only the first time.
        OnProjectClosed.DoEveryTime(FileCache.Clear);
        // a rewritten document's new text goes to the client, which edits the file
        void SendRewrite(string path, string text) => server.Workspace.ApplyWorkspaceEdit(new ApplyWorkspaceEditParams
        {
            Edit = new WorkspaceEdit
            {
                Changes = new Dictionary<DocumentUri, IEnumerable<TextEdit>>
                {
                    [DocumentUri.FromFileSystemPath(path)] = [new TextEdit { Range = new(0, 0, int.MaxValue, int.MaxValue), NewText = text }]
                }
            }
        });
        // SendRewrite's range runs from (0,0) to (int.MaxValue,int.MaxValue), which covers any
        // document, so the client replaces the whole file with the buffer's current content.
        DocumentBuffer.Rewritten += buffer =>
        {
            // an open document is parsed again
            SendRewrite(buffer.Path, buffer.Content);
            // Uses the same "document" change name as OpenDocument and UpdateDocument, so
            // consumers treat a rewrite like an edit from the client.
            buffer.Resource.Throw_Change("document");
        };
        // Documents without an open buffer only need their new text sent; there is no resource to
        // notify here.
        InactiveDocumentHandler.Rewritten += SendRewrite;

        // Folders are tried in order. A folder that fails leaves workspaceUri null, so the next
        // one is attempted, and once one loads the remaining calls return at once.
        if (clientConfig.InitializationParameters.WorkspaceFolders is not null)
            foreach (var folder in clientConfig.InitializationParameters.WorkspaceFolders)
                await AddWorkspace(folder.Uri.ToUri());
    }

    public async Task AddWorkspace(DocumentUri uri)
    {
        // A second workspace is ignored while one is loaded; RemoveWorkspace must clear it first.
        if (workspaceUri is not null)
            return;

        string workspacePath = uri.GetFileSystemPath();

        server!.LogInfo("AddWorkspace; " + workspacePath);
        // OpenProject returns null on success or the last exception it met, after walking upward
        // from this folder.
        var exception = await OpenProject(workspacePath);
        if (exception is null)
        {
            server.LogInfo("AddWorkspace GOOD; " + workspacePath);
            // workspaceUri is set before OnProjectLoaded fires, so handlers already see a loaded
            // workspace.
            workspaceUri = uri.ToUri();
            OnProjectLoaded.Throw();
        }
        else
        {
            // Aggregate load errors that report an internal-upgrade or version-change situation
            // count as known. They are neither logged nor shown, but workspaceUri stays null, so
            // no project is open and a later folder can still be tried.
            bool isKnownBlankException = exception is YYPSerialiserLoadingAggregateException { } aggregateException
                                         && (aggregateException.IsInternalUpgradeSituation() || aggregateException.IsVersionChangeNeededSituation());
            if (!isKnownBlankException)
            {
                Log.WriteLine(eLog.Critical, "AddWorkspace EXCEPTION: " + exception);
                server.LogInfo("AddWorkspace ERROR; " + workspacePath);
                server.Window.ShowError($"""
                                         Unable to load the project directory '{workspacePath}'.
                                         GML Language Services will not be available.
                                         """);
            }
        }

        // Runs after both outcomes; the '?.' skips it when no project is current. Each change to
        // the forced prefab references asks the client to request semantic tokens again.
        ProjectInfo.Current?.ForcedPrefabProjectReferences.StartWatchingForChange((_, _) =>
        {
            server.Workspace.SendSemanticTokensRefresh(new SemanticTokensRefreshParams());
        });
    }

    /// <summary>
    /// The uri is not consulted: whatever project is loaded is closed.
    /// </summary>
    public void RemoveWorkspace(DocumentUri uri)
    {
        CloseProject();
        workspaceUri = null;
    }

    public void OpenDocument(DocumentUri uri, string content)
    {
        // Queued while no project exists and replayed from the load-success callback, so opens
        // sent during startup still create buffers.
        ExecuteWhenProjectIsLoaded(() =>
        {
            var res = ResolveResourceViaUri(uri);

            if (res is GMDnDActionFeatherLink)
                // These are not really documents 'per se'
                return;

            if (res is not null)
            {
                // True on the first open, or when reopening with different text. The buffer is
                // replaced either way, but listeners are notified only on a real difference.
                bool hasChanged = !documents.TryGetValue(res, out var prevBuffer) || prevBuffer.Content != content;
                documents[res] = new DocumentBuffer(res, content);

                if (hasChanged)
                    res.Throw_Change("document");
            }
        });
    }

    public void CloseDocument(DocumentUri uri)
    {
        ExecuteWhenProjectIsLoaded(() =>
        {
            var res = ResolveResourceViaUri(uri);

            if (res is GMDnDActionFeatherLink)
                // These are not really documents 'per se'
                return;

            if (res is not null)
            {
                // The buffer is dropped here before Feather is told to release its copy, so later
                // lookups through GetDocument return null.
                documents.Remove(res);
                // Feather reads the file on disk again
                ActiveDocumentHandler.CloseBuffer(res);
            }
        });
    }

    public void UpdateDocument(DocumentUri uri, Container<TextDocumentContentChangeEvent> changes)
    {
        ExecuteWhenProjectIsLoaded(() =>
        {
            var res = ResolveResourceViaUri(uri);

            ResourceBase? entity;
            string? actionHash;
            // The buffer lookup below uses entity, not res, so an edit made in an action view is
            // applied to the owning resource's buffer.
            GMDnDActionFeatherLink.Destructure(res, out entity, out actionHash);

            // Edits to documents that were never opened, or that resolve to nothing, are dropped
            // without error.
            if (entity is null || !documents.TryGetValue(entity, out var doc))
                return;

            if (!string.IsNullOrWhiteSpace(actionHash))
            {
                var context = FeatherRuntime.Project?.Contexts[entity];
                var matchingAction = context?.Meta.DndActions.FirstOrDefault(x => x.Hash == actionHash);
                if (matchingAction is not null)
                {
                    foreach (var change in changes)
                    {
                        // In the LSP model a change without a range replaces the whole text, so
                        // there is nothing to shift.
                        if (change.Range is not null)
                        {
                            change.Range.Start.Line += matchingAction.LineFrom - 1;
                            change.Range.End.Line += matchingAction.LineFrom - 1;
                        }
                    }
                }
            }

            // Content is compared before and after so that edits which leave the text unchanged
            // raise no change event.
            string prevContent = doc.Content;
            // Changes are applied in the order received, as LSP requires, because each range
            // refers to the text left by the previous change.
            foreach (var change in changes)
                doc.UpdateContent(change.Text, change.Range);
            string currentContent = doc.Content;

            if (prevContent != currentContent)
                entity.Throw_Change("document");
        });
    }

    public async Task<ResourceBase?> ResolveResourceViaUriAsync(DocumentUri uri)
    {
        // Wait for initial project load to finish
        if (ProjectInfo.Current is null)
        {
            // If no project is current yet, this yields and then polls up to 500 times with 5 ms
            // delays, at least about 2.5 s, before resolving anyway; the result is null if loading
            // has still not finished.
            await Task.Yield();
            for (int timeOutCounter = 0; timeOutCounter < 500 && ProjectInfo.Current is null; ++timeOutCounter)
                await Task.Delay(5);
        }

        return ResolveResourceViaUri(uri);
    }

    private ResourceBase? ResolveResourceViaUri(DocumentUri uri)
    {
        // Both sides are made absolute with '/' separators and compared as a case-insensitive
        // prefix.
        bool IsPathRootedIn(string path1, string path2)
        {
            return FileAPIPath.GetFullPath(path1).Replace('\\', '/').StartsWith(FileAPIPath.GetFullPath(path2).Replace('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }

        if (ProjectInfo.Current is null)
            return null;

        var path = uri.GetFileSystemPath();
        path = FileAPIPath.GetFullPath(path); // SHOULD be all we need as the uri we've been given is already unescaped

        // The uri path is the full path, we need to change it into a project_dir macro relative path.
        // Note that project_dir checks are performed after the checks for central_prefab_repo and local_prefab_repo,
        // but we need to know if we are opening a file that comes from that, as we alter behaviour slightly in this case.
        int firstComponentOffset; // skips over prefab repo's
        // Collapse puts the project_dir macro in place of the project folder; a path outside the
        // project keeps no such prefix and falls through to the prefab checks.
        string collapsedPath = MacroExpansion.Collapse("project_dir", path);
        // The doubled braces in the interpolated string produce the literal text "${project_dir}".
        if (collapsedPath.StartsWith($"${{project_dir}}"))
        {
            path = collapsedPath;
            firstComponentOffset = 0;
        }
        else
        {
            // The central repo is checked before the local one. Repo paths get an offset of 1
            // because the package folder sits before the asset type: assuming the repo path has no
            // trailing separator, "${local_prefab_repo}/pkg/scripts/scr_a/scr_a.gml" splits to
            // indices 2 "scripts" and 3 "scr_a".
            if (IsPathRootedIn(path, ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath))
            {
                path = "${central_prefab_repo}" + path[ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath.Length..];
                firstComponentOffset = 1;
            }
            else if (IsPathRootedIn(path, ProjectInfo.Current.LocalPrefabsPath))
            {
                path = "${local_prefab_repo}" + path[ProjectInfo.Current.LocalPrefabsPath.Length..];
                firstComponentOffset = 1;
            }
            else
            {
                // We are opening from outside of the project directory.
                return null;
            }
        }

        // The cache is keyed by the macro form built above, so the same file reached through
        // different absolute spellings shares one entry.
        if (uriCache.TryGetValue(path, out var cachedResult))
            return cachedResult;

        // "${project_dir}/scripts/scr_a/scr_a.gml" splits to ["${project_dir}", "scripts",
        // "scr_a", "scr_a.gml"]: index 1 is the asset folder and index 2 the resource name, so at
        // least three parts plus the offset are required.
        string[] pathBreakdown = path.Split(['/', '\\']);
        if (pathBreakdown.Length < 3 + firstComponentOffset)
            return null;

        string assetType = pathBreakdown[1 + firstComponentOffset];
        string resourceName = pathBreakdown[2 + firstComponentOffset];
        string extension = FileAPIPath.GetExtension(path);
        // The folder name maps to a model type through AssetTypes, case-insensitively; an unknown
        // folder gives null.
        var type = ResolveAssetTypeFromFolderName(assetType);
        var asset = CoreResourcesUtility.FindPrimaryResourceByName(ProjectInfo.Current, resourceName, type);

        ResourceBase? res;
        // For assets that provide text, a code file resolves to the linked sub-resource whose path
        // matches, such as an object's event. A .yy file, or any non-text asset, resolves to the
        // asset itself.
        if (asset is IProvideText textProvider && extension != ".yy")
        {
            // Here the first four parts name the owner's code file, and part 5 carries the action
            // hash as its file name: "${project_dir}/objects/o_x/Step_0.gml/dnd-hash/<hash>.gml"
            // gives the sub-asset path "${project_dir}/objects/o_x/Step_0.gml" and the hash
            // "<hash>".
            if (pathBreakdown.Length >= 6 && pathBreakdown[4] == "dnd-hash") // Hash-sym is URL encoded, and OmniSharp presumably decodes the URL automatically
            {
                var subAssetPathParts = new string[4];
                Array.Copy(pathBreakdown, subAssetPathParts, subAssetPathParts.Length);
                string subAssetPath = FileAPIPath.Combine(subAssetPathParts);
                string actionHash = FileAPIPath.GetFileNameWithoutExtension(pathBreakdown[5]);
                var sublink = textProvider.DocumentLinks.FirstOrDefault(x => IsDocumentPathEqual(x.Path, subAssetPath))?.Resource;
                // A new link object is built on a cache miss. The cache below then returns that
                // same object for later requests on this path.
                res = sublink is null ? null : new GMDnDActionFeatherLink(sublink, actionHash);
            }
            else
            {
                // Link paths may be relative or macro-prefixed, so IsDocumentPathEqual expands
                // both sides before comparing.
                res = textProvider.DocumentLinks.FirstOrDefault(x => IsDocumentPathEqual(x.Path, path))?.Resource;
            }
        }
        else
        {
            res = asset;
        }

        // Misses are not cached, so a path that resolved to nothing is looked up again next time,
        // for example after the file has been created.
        if (res is not null)
            uriCache[path] = res;

        return res;
    }

    public DocumentBuffer? GetDocument(ResourceBase resource)
    {
        documents.TryGetValue(resource, out var buffer);
        return buffer;
    }

    /// <summary>
    /// Scripts and included files carry their own path. An event's path is built from the .yyp
    /// folder, the resource's directory and the event's code path. Any other resource gives null.
    /// </summary>
    public string? GetDocumentPath(ResourceBase resource)
    {
        return resource switch
        {
            GMScript script => script.ScriptPath,
            GMEvent ev => FileIO.PathCombine(FileIO.FolderName(resource.project.pathToYYP), resource.GetDirectory()!, ev.GetCodePath()!),
            GMIncludedFile incl => incl.fullFilePath,
            _ => null
        };
    }

    private async Task<Exception?> OpenProject(string projectDirectory)
    {
        // Returned when no .yyp is found in the folder or in any of its parents; each failed load
        // overwrites it with that load's exception.
        Exception? result = new FileNotFoundException("No .yyp project file was found.", projectDirectory);

        while (!string.IsNullOrEmpty(projectDirectory))
        {
            if (FileIO.CheckFolderExists(projectDirectory))
            {
                // GetFileNameWithoutExtension on a folder path yields its last component, minus
                // anything after a final dot.
                string directoryName = Path.GetFileNameWithoutExtension(projectDirectory);
                // Candidates are sorted by the ordinal comparison of each file's name with the
                // folder's name; a name equal to the folder's gets key 0.
                var projectFiles = Directory.GetFiles(projectDirectory, "*.yyp")
                                          .OrderBy(x => string.CompareOrdinal(Path.GetFileNameWithoutExtension(x), directoryName));
                foreach (string path in projectFiles)
                {
                    var tcs = new TaskCompletionSource();
                    // Lenient serialiser mode is switched on before every load attempt.
                    ProjectInfo.SerialiserDeveloperLeniencyMode = true;

                    var serialiserSettings = new SerialiserSettings(false, false);
                    await ProjectInfo.LoadProjectOnTask(path, true, serialiserSettings, true, loadSuccess =>
                    {
                        // Undo tracking is switched off on the loaded project, and the
                        // project-file macros are set from the .yyp path before any queued action
                        // runs.
                        var project = (GMProject)loadSuccess.Resource;
                        project.ProjectUndo.IsActive = false;
                        DefaultMacros.SetProjectFileNameMacros(path);

                        // Queued document actions run inside the success callback, before tcs
                        // completes, so they have run by the time AddWorkspace sets workspaceUri
                        // and raises OnProjectLoaded.
                        foreach (var action in pendingActions)
                            action();
                        pendingActions.Clear();

                        // CloseProject detaches this same handler, so load and close must stay
                        // paired.
                        project.OnResourceRemoved += Project_OnResourceRemoved;

                        // The lambdas capture result, so after the await it tells this attempt's
                        // outcome: null on success, otherwise the serialiser's exception.
                        result = null;
                        tcs.TrySetResult();
                    }, _ => { }, loadFailure =>
                    {
                        server!.LogTrace(new LogTraceParams { Message = "LoadProject ERROR - " + loadFailure.SerialiseException.Message });
                        result = loadFailure.SerialiseException;
                        tcs.TrySetResult();
                    });

                    // Waits until one of the two callbacks completes tcs; the token passed adds no
                    // cancellation.
                    await tcs.Task.WaitAsync(CancellationToken.None);

                    if (result is null)
                        return null;
                }
            }

            // Moves one folder up. At a root, GetDirectoryName returns null, which the loop
            // condition treats as empty, and the search ends.
            projectDirectory = Path.GetDirectoryName(projectDirectory)!;
        }

        return result;
    }

    private void CloseProject()
    {
        // Safe to call with nothing loaded; the workspace removal still clears workspaceUri
        // afterwards.
        if (ProjectInfo.Current is null)
            return;

        // The teardown order is: the Feather project closes, the removal handler is detached, the
        // file watcher stops, the project is closed and deleted, and Current is cleared. Only then
        // are the local maps emptied and OnProjectClosed raised.
        FeatherRuntime.Project?.Close();
        ProjectInfo.Current.OnResourceRemoved -= Project_OnResourceRemoved;
        ProjectInfo.Current.Watcher.StopWatching();
        ProjectInfo.CloseProject(ProjectInfo.Current);
        ProjectInfo.Current.Delete();
        ProjectInfo.Current = null;
        documents.Clear();
        uriCache.Clear();

        OnProjectClosed.Throw();
    }

    /// <summary>
    /// Removes all indexes for the removed resource and any available sub-resource.
    /// </summary>
    /// <param name="res"></param>
    private void Project_OnResourceRemoved(ResourceBase res)
    {
        // The cache is keyed by path, so entries for a resource are found by scanning values.
        void RemoveEntry(ResourceBase value)
        {
            string? key = uriCache.FirstOrDefault(x => x.Value == value).Key;
            if (key is not null)
                uriCache.Remove(key);
        }

        RemoveEntry(res);

        // A text provider's linked documents, such as an object's events, were cached under their
        // own paths, so they are cleared along with the owner.
        if (res is IProvideText textProvider)
            foreach (var link in textProvider.DocumentLinks)
                RemoveEntry(link.Resource);
    }

    /// <summary>
    /// Runs at once when a project is current, otherwise queues the action for OpenProject's
    /// success callback.
    /// </summary>
    private void ExecuteWhenProjectIsLoaded(Action action)
    {
        if (ProjectInfo.Current is null)
            pendingActions.Add(action);
        else
            action();
    }

    /// <summary>
    /// Lower-case asset folder names mapped to model types. ResolveAssetTypeFromFolderName
    /// lowercases its input first, but OnFileCreated looks names up as given with the default
    /// case-sensitive comparer.
    /// </summary>
    private static readonly Dictionary<string, Type> AssetTypes = new()
    {
        ["datafiles"] = typeof(GMIncludedFile),
        ["extensions"] = typeof(GMExtension),
        ["fonts"] = typeof(GMFont),
        ["notes"] = typeof(GMNotes),
        ["objects"] = typeof(GMObject),
        ["particles"] = typeof(GMParticleSystem),
        ["rooms"] = typeof(GMRoom),
        ["scripts"] = typeof(GMScript),
        ["sequences"] = typeof(GMSequence),
        ["shaders"] = typeof(GMShader),
        ["sounds"] = typeof(GMSound),
        ["sprites"] = typeof(GMSprite),
        ["timelines"] = typeof(GMTimeline),
        ["paths"] = typeof(GMPath),
        ["animcurves"] = typeof(GMAnimCurve),
        ["audiogroups"] = typeof(GMAudioGroup),
        ["texturegroups"] = typeof(GMTextureGroup),
        ["tilesets"] = typeof(GMTileSet),
        ["roomui"] = typeof(GMRoomUI)
    };

    private static Type? ResolveAssetTypeFromFolderName(string folderName)
    {
        // "Sprites" becomes "sprites" and gives GMSprite; an unlisted folder gives null.
        return AssetTypes.GetValueOrDefault(folderName.ToLowerInvariant());
    }

    /// <summary>
    /// OnFileCreated never deserialises a new file of these types; it creates a blank instance
    /// instead.
    /// </summary>
    private static readonly HashSet<Type> DuplicateBlacklist =
    [
        // When this resource type is duplicated:
        // - the loader gets an exception trying to locate serialiseData.Name
        // - any references to the original resource will instead point to the duplicate
        typeof(GMSprite)
    ];

    /// <summary>
    /// Both null counts as equal and one null as unequal. A bare relative path is joined to the
    /// resource folder and macro prefixes are expanded, so "scripts/a/a.gml" and
    /// "${project_dir}/scripts/a/a.gml" end up as the same path. The final compare ignores case.
    /// </summary>
    private static bool IsDocumentPathEqual(string? path1, string? path2)
    {
        if (path1 == null && path2 == null)
            return true;

        if (path1 == null)
            return false;

        if (path2 == null)
            return false;

        string projectDir = ProjectInfo.Current!.pathToResourceFolder;

        // Replace substitutes every occurrence of a macro, not only a leading one.
        if (!Path.IsPathRooted(path1) && !path1.StartsWith("${project_dir}") && !path1.StartsWith("${central_prefab_repo}") && !path1.StartsWith("${local_prefab_repo}"))
            path1 = Path.Combine(projectDir, path1);
        else
        {
            path1 = path1.Replace("${project_dir}", projectDir);
            path1 = path1.Replace("${central_prefab_repo}", ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath);
            path1 = path1.Replace("${local_prefab_repo}", ProjectInfo.Current.LocalPrefabsPath);
        }

        if (!Path.IsPathRooted(path2) && !path2.StartsWith("${project_dir}") && !path2.StartsWith("${central_prefab_repo}") && !path2.StartsWith("${local_prefab_repo}"))
            path2 = Path.Combine(projectDir, path2);
        else
        {
            path2 = path2.Replace("${project_dir}", projectDir);
            path2 = path2.Replace("${central_prefab_repo}", ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath);
            path2 = path2.Replace("${local_prefab_repo}", ProjectInfo.Current.LocalPrefabsPath);
        }

        // Both sides pass through the same PlatformSafePath, so they are compared in one form.
        path1 = FileSystem.PlatformSafePath(path1);
        path2 = FileSystem.PlatformSafePath(path2);

        return String.Equals(path1, path2, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reflects changes unknown to the project due to the language server being client-agnostic.
    /// </summary>
    /// <param name="uri"></param>
    public void OnFileCreated(DocumentUri uri)
    {
#pragma warning disable CS0618 // Type or member is obsolete

        if (ProjectInfo.Current is null)
            return;

        // The new file's path is made relative to the project folder, so
        // "<project>/scripts/scr_a/scr_a.yy" becomes ["scripts", "scr_a", "scr_a.yy"] after the
        // split.
        string projectDirectory = MacroExpansion.Expand("${project_dir}");
        string fullPath = uri.GetFileSystemPath();
        fullPath = FileAPIPath.GetFullPath(fullPath);
        fullPath = Path.GetRelativePath(projectDirectory, fullPath);
        fullPath = FileIO.PlatformSafePath(fullPath);

        string[] pathElements = fullPath.Split('/');

        // A file directly in the project folder has fewer than two parts and is ignored.
        if (pathElements.Length < 2)
            return;

        string assetType = pathElements[0];
        string assetName = pathElements[1];
        string? assetPath = pathElements.ElementAtOrDefault(2);

        // Most resources are exactly identified by asset name
        if (string.IsNullOrEmpty(assetPath))
        {
            // These folder kinds keep their files directly under the type folder, so with no third
            // part the second part serves as the file name; other kinds stop here.
            if (string.Equals(assetType, "audiogroups", StringComparison.OrdinalIgnoreCase))
            {
                assetPath = assetName;
            }
            else if (string.Equals(assetType, "texturegroups", StringComparison.OrdinalIgnoreCase))
            {
                assetPath = assetName;
            }
            else if (string.Equals(assetType, "folders", StringComparison.OrdinalIgnoreCase))
            {
                assetPath = assetName;
            }
            else
            {
                return;
            }
        }

        assetPath = FileAPIPath.GetFileNameWithoutExtension(assetPath);

        // The primary-file case: "scripts/scr_a/scr_a.yy" gives assetName "scr_a" and assetPath
        // "scr_a", both naming the same resource, and the folder must be listed in AssetTypes.
        if (string.Equals(assetName, assetPath, StringComparison.OrdinalIgnoreCase) && AssetTypes.TryGetValue(assetType, out var type))
        {
            // If the project already recognises this resource, don't attempt to create a new one
            if (ProjectInfo.Current.FindResourceByName(assetName) is not null)
                return;

            ResourceBase? asset;

            // If the new asset being inserted has a GMS2Guid string, use it.
            //  This will mean Feather can look up assets for custom GM2022.600 structures
            //  without having to wait for the file watcher to catch up to the new content.
            string loadPath = FileIO.ResourceReferencePath(FileIO.PathCombine(ProjectInfo.Current.pathToProjectFolder, fullPath));
            byte[]? data = FileIO.ReadDataFile(loadPath);
            // A blank instance is used when the file can't be read or the type is in
            // DuplicateBlacklist; otherwise the new file is loaded as an extra resource.
            if (data is not null && !DuplicateBlacklist.Contains(type))
            {
                // Deserialisation of GM2022.600 structure returns a new object, as a copy of the distributed format.
                var serialiserSettings = new SerialiserSettings(false, false);
                var fileIdAndContent = new SerialiserFileIdAndContent(SerialiserFileId.RelPathInUsersGame(loadPath), data);
                // Single throws unless exactly one resource comes back; Item2 is the loaded
                // resource.
                asset = Service.LoadAdditionalResources(ProjectInfo.Current, [fileIdAndContent], ProjectInfo.PrefabCentralPaths, serialiserSettings).Single().Item2;

                asset.PostDeserialise(ProjectInfo.Current);
                // PostDeserialise links it to its parent: unlinked fully, so the add below links it again
                asset.parent?.RemoveReference(asset);
                asset.parent = null;
                // A file whose serialised name differs from its folder name is discarded in favour
                // of a blank instance named after the folder.
                if (asset.name != assetName)
                    asset = null;
            }
            else
            {
                asset = null;
            }

            // ResourceActivator supplies a default instance of the type mapped from the folder
            // name.
            asset ??= (ResourceBase)ResourceActivator.CreateInstance(type)!;

            asset.name = assetName;
            // The project itself is passed as the parent container; AddResourceToProject does
            // nothing if the resource is already stored.
            AddResourceToProject(ProjectInfo.Current, asset, ProjectInfo.Current);
        }
        else if (string.Equals(assetType, "objects", StringComparison.OrdinalIgnoreCase))
        {
            // Event files are named by event and sub-part: "Step_0" gives "Step" and "0", and
            // "Collision_o_wall" gives "Collision" and "o_wall".
            int separator = assetPath.IndexOf('_');
            if (separator == -1)
                return;

            string eventName = assetPath[..separator];
            string subAsset = assetPath[(separator + 1)..];

            if (ProjectInfo.Current.FindResourceByName(assetName, typeof(GMObject)) is not GMObject obj)
                return;

            // An unknown event name gives -1, and the check below then adds nothing.
            int eventType = EventToString.GetEventNumFromString(eventName);

            // There are 2 formats of events, the yy format that references object assets by name, and the gmx format which references by ID
            GMObject? other;
            if (!int.TryParse(subAsset, out int eventId))
            {
                other = ProjectInfo.Current.FindResourceByName(subAsset, typeof(GMObject)) as GMObject;
                eventId = 0;
            }
            else
            {
                other = null;
            }

            // An event is added only when the object has no matching event yet, so repeated
            // notifications don't create duplicates.
            if (eventType != -1 && obj.FindEvent(eventType, eventId, other) is null)
                obj.AddNewEvent(eventType, eventId, other);
        }
        else if (string.Equals(assetType, "timelines", StringComparison.OrdinalIgnoreCase))
        {
            // Only the part after the first '_' is parsed, so a file named "<prefix>_30" creates
            // moment 30.
            string[] parts = assetPath.Split('_');
            if (parts.Length < 2)
                return;

            if (ProjectInfo.Current.FindResourceByName(assetName, typeof(GMTimeline)) is not GMTimeline timeline)
                return;

            if (!int.TryParse(parts[1], out var moment))
                return;

            // A moment already present for that number is left alone.
            if (timeline.momentList.Any(x => x.evnt.eventNum == moment))
                return;

            // The moment and its event are linked both ways, with the event's number equal to the
            // moment's.
            var newMoment = new GMMoment()
            {
                project = timeline.project,
                parent = timeline,
                moment = moment
            };

            newMoment.evnt = new GMEvent()
            {
                project = timeline.project,
                parent = newMoment,
                eventNum = moment,
                isDnD = false,
            };

            // Instead of adding to the existing list, a copy with the new moment appended is
            // assigned back to momentList.
            timeline.momentList = new ResourceList<GMMoment>(timeline.momentList) { newMoment };
        }
        else if (string.Equals(assetType, "rooms", StringComparison.OrdinalIgnoreCase))
        {
            string[] parts = assetPath.Split('_');
            if (parts.Length < 2)
                return;

            if (ProjectInfo.Current.FindResourceByName(assetName, typeof(GMRoom)) is not GMRoom room)
                return;

            // Everything after the first '_' is rejoined, so "<prefix>_inst_a_b" names the
            // instance "inst_a_b".
            string instanceName = string.Join('_', parts.Skip(1));
            // The lookup is project-wide by name; if an instance with that name exists, nothing is
            // created.
            var instance = ProjectInfo.Current.FindResourceByName(instanceName, typeof(GMRInstance)) as GMRInstance;
            if (instance is not null)
                return;

            // The first instance layer in AllLayers order is used. When there is none, an
            // "Instances" layer with a 16×16 grid is created and finalised before the instance
            // goes in.
            var instanceLayer = room.AllLayers().OfType<GMRInstanceLayer>().FirstOrDefault();
            if (instanceLayer is null)
            {
                instanceLayer = new GMRInstanceLayer()
                {
                    parent = room,
                    name = "Instances",
                    gridX = 16,
                    gridY = 16
                };
                room.layers.Add(instanceLayer);
                instanceLayer.Finalise();
            }

            instance = new GMRInstance()
            {
                project = room.project,
                parent = instanceLayer,
                isDnd = false,
                hasCreationCode = true,
                name = instanceName
            };
            instanceLayer.instances.Add(instance);

            // The creation order is copied, extended and assigned back rather than changed in
            // place.
            var newIngOrder = room.instanceCreationOrder.ToResourceList();
            newIngOrder.Add(instance);
            room.instanceCreationOrder = newIngOrder;
        }
        else if (string.Equals(assetType, "roomui", StringComparison.OrdinalIgnoreCase))
        {
            string[] parts = assetPath.Split('_');
            if (parts.Length < 2)
                return;

            if (ProjectInfo.Current.FindResourceByName(assetName, typeof(GMRoomUI)) is not GMRoomUI room)
                return;

            // Unlike rooms, no existing-instance check is made here. The new instance goes
            // straight into the container's children, and a change is raised on that property.
            var instance = new GMRInstance()
            {
                project = room.project,
                parent = room,
                isDnd = false,
                hasCreationCode = true,
                name = string.Join("_", parts.Skip(1))
            };
            room.children.Add(instance);
            room.Throw_Change(nameof(GMRUIContainer.children));
        }
        else if (string.Equals(assetType, "folders", StringComparison.OrdinalIgnoreCase))
        {
            // The folder takes the file name without its extension and is placed at the project's
            // top level.
            var folder = new GMFolder
            {
                name = assetPath
            };
            AddResourceToProject(ProjectInfo.Current, folder, ProjectInfo.Current);
        }

#pragma warning restore CS0618 // Type or member is obsolete
    }

    /// <summary>
    /// Reflects changes unknown to the project due to the language server being client-agnostic.
    /// </summary>
    /// <param name="uri"></param>
    public void OnFileDeleted(DocumentUri uri)
    {
#pragma warning disable CS0618 // Type or member is obsolete

        // Paths are parsed as in OnFileCreated, except that a folder deletion stops early because
        // "folders" has no case here.
        if (ProjectInfo.Current is null)
            return;

        string projectDirectory = MacroExpansion.Expand("${project_dir}");
        string fullPath = uri.GetFileSystemPath();
        fullPath = FileAPIPath.GetFullPath(fullPath);
        fullPath = Path.GetRelativePath(projectDirectory, fullPath);
        fullPath = FileIO.PlatformSafePath(fullPath);

        string[] pathElements = fullPath.Split('/');

        if (pathElements.Length < 2)
            return;

        string assetType = pathElements[0];
        string assetName = pathElements[1];
        string? assetPath = pathElements.ElementAtOrDefault(2);

        // Most resources are exactly identified by asset name
        if (string.IsNullOrEmpty(assetPath))
        {
            if (string.Equals(assetType, "audiogroups", StringComparison.OrdinalIgnoreCase))
            {
                assetPath = assetName;
            }
            else if (string.Equals(assetType, "texturegroups", StringComparison.OrdinalIgnoreCase))
            {
                assetPath = assetName;
            }
            else
            {
                return;
            }
        }

        assetPath = FileAPIPath.GetFileNameWithoutExtension(assetPath);

        // Deleting a primary file removes the whole resource found by name and relative path.
        if (string.Equals(assetName, assetPath, StringComparison.OrdinalIgnoreCase) && ProjectInfo.Current.GetResource(assetName, fullPath, true, out var asset))
        {
            RemoveResourceFromProject(asset);
        }
        else if (string.Equals(assetType, "objects", StringComparison.OrdinalIgnoreCase))
        {
            // The count of 2 keeps underscores after the first one, so "Collision_o_my_wall" gives
            // "Collision" and "o_my_wall".
            string[] parts = assetPath.Split('_', 2);
            if (parts.Length < 2)
                return;
            if (ProjectInfo.Current.FindResourceByName(assetName, typeof(GMObject)) is not GMObject obj)
                return;

            int eventType = EventToString.GetEventNumFromString(parts[0]);
            GMObject? other;
            if (!int.TryParse(parts[1], out var eventId))
            {
                other = ProjectInfo.Current.FindResourceByName(parts[1], typeof(GMObject)) as GMObject;
                eventId = 0;
            }
            else
            {
                other = null;
            }

            // FindEvent may give null, and RemoveResourceFromProject then returns at once.
            RemoveResourceFromProject(obj.FindEvent(eventType, eventId, other));
        }
        else if (string.Equals(assetType, "timelines", StringComparison.OrdinalIgnoreCase))
        {
            string[] parts = assetPath.Split('_');
            if (parts.Length < 2)
                return;
            if (ProjectInfo.Current.FindResourceByName(assetName, typeof(GMTimeline)) is not GMTimeline timeline)
                return;
            if (!int.TryParse(parts[1], out int step))
                return;
            // ToList takes a snapshot, so removing from momentList inside the loop is allowed.
            // Every moment with that step is removed.
            foreach (var targetMoment in timeline.momentList.Where(x => x.evnt.eventNum == step).ToList())
            {
                timeline.momentList.Remove(targetMoment);
                RemoveResourceFromProject(targetMoment);
            }
        }

#pragma warning restore CS0618 // Type or member is obsolete
    }

    /// <summary>
    /// Reflects changes unknown to the project due to the language server being client-agnostic.
    /// </summary>
    /// <param name="oldUri"></param>
    /// <param name="newUri"></param>
    public void OnFileRenamed(DocumentUri oldUri, DocumentUri newUri)
    {
#pragma warning disable CS0618 // Type or member is obsolete

        // The old path is parsed as in OnFileDeleted; only the new path's second part is used, as
        // the new resource name.
        if (ProjectInfo.Current is null)
            return;

        string projectDirectory = MacroExpansion.Expand("${project_dir}");
        string oldFullPath = oldUri.GetFileSystemPath();
        oldFullPath = FileAPIPath.GetFullPath(oldFullPath);
        oldFullPath = Path.GetRelativePath(projectDirectory, oldFullPath);
        oldFullPath = FileIO.PlatformSafePath(oldFullPath);

        string[] oldPathElements = oldFullPath.Split('/');

        if (oldPathElements.Length < 2)
            return;

        string oldAssetType = oldPathElements[0];
        string oldAssetName = oldPathElements[1];
        string? oldAssetPath = oldPathElements.ElementAtOrDefault(2);

        // Most resources are exactly identified by asset name
        if (string.IsNullOrEmpty(oldAssetPath))
        {
            if (string.Equals(oldAssetType, "audiogroups", StringComparison.OrdinalIgnoreCase))
            {
                oldAssetPath = oldAssetName;
            }
            else if (string.Equals(oldAssetType, "texturegroups", StringComparison.OrdinalIgnoreCase))
            {
                oldAssetPath = oldAssetName;
            }
            else
            {
                return;
            }
        }

        oldAssetPath = FileAPIPath.GetFileNameWithoutExtension(oldAssetPath);

        string newFullPath = newUri.GetFileSystemPath();
        newFullPath = FileAPIPath.GetFullPath(newFullPath);
        newFullPath = Path.GetRelativePath(projectDirectory, newFullPath);
        newFullPath = FileIO.PlatformSafePath(newFullPath);

        string[] newPathElements = newFullPath.Split('/');

        if (newPathElements.Length < 2)
            return;

        string newAssetName = newPathElements[1];

        // Easiest case; renaming trivially identified resource
        if (string.Equals(oldAssetName, oldAssetPath, StringComparison.OrdinalIgnoreCase) && ProjectInfo.Current.GetResource(oldAssetName, oldFullPath, true, out var asset))
        {
            // Renaming a primary resource simply sets its name to the new folder name.
            asset.name = newAssetName;
        }
        else if (string.Equals(oldAssetType, "rooms", StringComparison.OrdinalIgnoreCase))
        {
            if (ProjectInfo.Current.FindResourceByName(oldAssetName, typeof(GMRoom)) is not GMRoom room)
                return;

            string oldFileName = FileAPIPath.GetFileNameWithoutExtension(oldPathElements[^1]);
            // Renaming a room's creation-code file renames the room itself.
            if (string.Equals(oldFileName, "RoomCreationCode", StringComparison.OrdinalIgnoreCase))
            {
                room.name = newAssetName;
                return;
            }

            // Any other room file is taken as an instance's creation code; the instance's new name
            // is the new file name minus its first '_' segment, so "<prefix>_inst_b" gives
            // "inst_b".
            var instance = room.FindInstanceFromCCFilename(oldFileName);

            // Hit and miss affair; No particular reason to disallow renaming an instance outside of the instance ID (instances cannot be moved to a different room)
            if (instance is not null)
            {
                string newFileName = FileAPIPath.GetFileNameWithoutExtension(newPathElements[^1]);

                // Split needed for GMS2 assets that are lacking the object type header.
                string[] nameParts = newFileName.Split('_');
                newFileName = string.Join("_", nameParts.Skip(1));

                instance.name = newFileName;
            }
        }

#pragma warning restore CS0618 // Type or member is obsolete
    }

    /// <summary>
    /// Forcibly adds a resource to the requested project, optionally adding it to a parent container.
    /// </summary>
    private static bool AddResourceToProject(GMProject _project, ResourceBase _res, IResourceContainer _parent, bool _isNewResource = true)
    {
        // Returns false if the resource is already stored or the parent refuses it. The parent is
        // asked before storage, so a refused resource never reaches storage.
        bool hasBeenAdded = false;

        if (_project.StorageContains(_res))
            return false;

        if (_parent != null && !_parent.AddResource(_res))
            return false;

        hasBeenAdded = _project.AddResourceToStorage(_res, _isNewResource);

        return _res != null && hasBeenAdded;
    }

    /// <summary>
    /// Forcibly removes a resource to the requested project.
    /// </summary>
    private static void RemoveResourceFromProject(ResourceBase _res)
    {
        // Null is ignored, which lets callers pass a failed lookup straight through.
        if (_res == null)
            return;

        var res = _res;
        var prj = res.project;
        var pre = res.parent as IResourceContainer;

        // The resource is removed from storage, from the project and from its former parent
        // container, then deleted; the parent is read before any removal.
        prj.RemoveResourceFromStorage(_res);
        prj.RemoveResource(_res);
        pre?.RemoveResource(_res);
        res.Delete();
    }
}
