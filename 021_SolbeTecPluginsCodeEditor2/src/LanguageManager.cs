/*
 * Finds language-server config files, turns each into an LSP client, and keeps one client per
 * grammar scope. It also maps file paths reported by those servers back to project resources.
 * Discovery runs through FindLanguageServers and then CycleClients, which registers each client in
 * the shared Clients table, starts it and restarts it if it exits unexpectedly. Published
 * diagnostics are resolved to a resource through ResolveAssetFromPath, stored per resource and
 * announced only when they change. The path cache and the stored diagnostics are cleared whenever
 * the project closes. Notifications and progress events raised off the main thread are deferred to
 * the next layout pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.CoreOS;
using Core.CoreOS.System;
using Newtonsoft.Json;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Resources;
using SolbeTec.User;
using SolbeTec.User.Notifications;

namespace SolbeTec.Plugins.CodeEditor2;

public static class LanguageManager
{
    public delegate void OnPublishDiagnosticsEvent(string sourceFile, IReadOnlyList<DocumentDiagnostic> diagnostics);

    /// <summary>
    /// Raised from DispatchPublishDiagnostics only when a resolved asset's diagnostics differ from
    /// the previous set.
    /// </summary>
    public static WeakEventStruct<OnPublishDiagnosticsEvent> OnPublishDiagnostics = new();

    public delegate void OnServerInitializedEvent(System.Diagnostics.Process process);

    public static WeakEventStruct<OnServerInitializedEvent> OnServerInitialized = new();

    public delegate void OnWorkProgressCompleteEvent();

    public static WeakEventStruct<OnWorkProgressCompleteEvent> OnWorkProgressComplete = new();

    /// <summary>
    /// Keyed by the resource resolved from the server's file path; each list is reused and refilled
    /// in place rather than replaced.
    /// </summary>
    public static Dictionary<ResourceBase, List<DocumentDiagnostic>> Diagnostics { get; } = new();

    /// <summary>
    /// Keyed by grammar scope, so one client appears once for every scope it serves.
    /// </summary>
    private static readonly Dictionary<string, LspClient> Clients = new();

    /// <summary>
    /// Keys are full paths collapsed to the ${project_dir} form; only successful resolutions are
    /// stored.
    /// </summary>
    private static readonly Dictionary<string, ResourceBase> pathCache = new();
    /// <summary>
    /// Maps the folder component of a project-relative path, lowercased, to the resource type
    /// expected there; a folder not listed here resolves to null, which disables the type check in
    /// FindPrimaryResourceByName.
    /// </summary>
    private static readonly Dictionary<string, Type> AssetTypes = new Dictionary<string, Type>
    {
        { "datafiles",      typeof(GMIncludedFile) },
        { "extensions",     typeof(GMExtension) },
        { "fonts",          typeof(GMFont) },
        { "notes",          typeof(GMNotes) },
        { "objects",        typeof(GMObject) },
        { "particles",      typeof(GMParticleSystem) },
        { "rooms",          typeof(GMRoom) },
        { "scripts",        typeof(GMScript) },
        { "sequences",      typeof(GMSequence) },
        { "shaders",        typeof(GMShader) },
        { "sounds",         typeof(GMSound) },
        { "sprites",        typeof(GMSprite) },
        { "timelines",      typeof(GMTimeline) },
        { "paths",          typeof(GMPath) },
        { "animcurves",     typeof(GMAnimCurve) },
        { "audiogroups",    typeof(GMAudioGroup) },
        { "texturegroups",  typeof(GMTextureGroup) },
        { "tilesets",       typeof(GMTileSet) }
    };

    /// <summary>
    /// Only subscribes handlers, so servers are started later by InitialiseLanguageClients or by
    /// the package manager events below.
    /// </summary>
    public static void Initialize()
    {
        Log.WriteLine(eLog.Default, $"LanguageManager - Initialize");

        IDE.OnProjectClosed.DoEveryTime(static () =>
        {
            pathCache.Clear();
            Diagnostics.Clear();
        });

        // On package manager start the servers are looked for under the install directory's
        // Languages folder; after an install, under the package scope subfolder given by the
        // event.
        PackageManagerEvents.OnPackageManagerInitialised.DoEveryTime(static async (installDir) =>
        {
            string languagesDir = FileAPIPath.Combine(installDir, "Languages");
            await InitialiseExternalLanguageClients(languagesDir);
        });
        PackageManagerEvents.OnPackageManagerInstallComplete.DoEveryTime(static async (installDir, packageScopeSubdir) =>
        {
            string languagesDir = FileAPIPath.Combine(installDir, packageScopeSubdir);
            await InitialiseExternalLanguageClients(languagesDir);
        });

        TargetManager.OnTargetChanged.DoEveryTime(static () =>
        {

        });
    }

    public static async Task InitialiseLanguageClients()
    {
        await InitializeStandardLanguageClients();

        // Check this here because this module's EventFunction is a request to load language servers from the package tree being loaded *after* YYC
        if (!string.IsNullOrEmpty(PackageManagerEvents.InstallDir))
        {
            string languagesDir = FileAPIPath.Combine(PackageManagerEvents.InstallDir, "Languages");
            await InitialiseExternalLanguageClients(languagesDir);
        }
    }

    public static async Task InitializeStandardLanguageClients()
    {
        // Built-in servers are searched only at the top level of CodeEditor2/Servers, while
        // external packages are searched through all subdirectories.
        IReadOnlyList<LspClient> clients = FindLanguageServers(System.IO.Path.Combine(EntryPoint.InstallDirectory, "CodeEditor2/Servers"), System.IO.SearchOption.TopDirectoryOnly);
        await CycleClients(clients);
    }

    public static async Task InitialiseExternalLanguageClients(string languagePackagesDir)
    {
        IReadOnlyList<LspClient> clients = FindLanguageServers(languagePackagesDir, System.IO.SearchOption.AllDirectories);
        await CycleClients(clients);
    }

    public static async Task ShutdownAllClients()
    {
        // Distinct prevents a client registered under several scopes from being shut down more
        // than once; entries stay in Clients afterwards.
        foreach (LspClient client in Clients.Values.Distinct())
        {
            await client.Shutdown();
        }
    }

    private static IReadOnlyList<LspClient> FindLanguageServers(string searchRoot, System.IO.SearchOption searchOption)
    {
        var clients = new List<LspClient>();

        var configs = new List<(string Dir, LspConfig Cfg)>();
        // Both file calls take callbacks; the .wait() calls block until every config has been
        // read, so configs is complete before the loop below. Each config keeps its own directory,
        // which becomes the server's root dir.
        FileSystem.GetDirectoryEntries(searchRoot, "*.lspConfig", searchOption, (fsResult, _) =>
        {
            string[] results = (string[])fsResult;
            foreach (string path in results)
            {
                FileSystem.ReadText(path, (content, _) =>
                {
                    LspConfig config = JsonConvert.DeserializeObject<LspConfig>((string)content);
                    configs.Add((System.IO.Path.GetDirectoryName(path), config));
                }).wait();
            }
        }).wait(); //Wait because we are blocking task, this prevents lock contention

        foreach ((string dir, LspConfig cfg) in configs)
        {
            Log.WriteLine(eLog.Default, $"{cfg}");

            ILanguageProvider server;
            // Only the Process launch type builds a server; Plugin and unknown types throw out of
            // this method, so no clients are returned for that search at all.
            switch (cfg.Type)
            {
                case LspConfigLaunchType.Plugin:
                    throw new NotSupportedException($"Cannot initialize LSP Server '{cfg.Path}' as a plugin");

                case LspConfigLaunchType.Process:
                    server = new ProcessLanguageServer(cfg, dir);
                    break;

                default:
                    throw new Exception($"Cannot initialize LSP Server '{cfg.Path}' for unknown type '{cfg.Type}'");
            }

            var client = new LspClient(server);
            clients.Add(client);
        }

        return clients;
    }

    /// <summary>
    /// Cycle the clients for this directory - The configuration could have changed and we want to pick up on that!
    /// </summary>
    private static async Task CycleClients(IReadOnlyList<LspClient> clients)
    {
        foreach (LspClient client in clients)
        {
            // Dictionary.Add throws on a duplicate key, so a scope that is already registered has
            // its old client shut down and removed first; the newest config therefore wins each
            // scope.
            foreach (string tmScope in client.GrammarScopes)
            {
                if (Clients.TryGetValue(tmScope, out LspClient oldClient))
                {
                    await oldClient.Shutdown();
                    Clients.Remove(tmScope);
                }

                Clients.Add(tmScope, client);
            }

            try
            {
                // If this throws, the catch only notifies and logs, and the scope entries added
                // above remain in Clients.
                await client.Initialize();
                // Documents opened while the server was starting are handed to it on the next UI pass.
                WindowManager.OnPreProcess.DoOnce(_ =>
                {
                    foreach (Document doc in DocumentManager.GetOpenDocuments())
                        doc.AttachLanguageClient();
                });
                // StartNew with an async delegate yields a Task<Task>, so this await finishes once
                // the wait has begun, not when the process exits. ConfigureAwait(false) lets the
                // rest of the loop continue off the original context.
                await Task.Factory.StartNew(client.WaitForExitAsync, TaskCreationOptions.LongRunning).ConfigureAwait(false);
                client.OnUnexpectedExit.DoEveryTime(RebootClient);
            }
            catch (Exception ex)
            {
                ShowNotification(MessageType.Error, $"Initialization Failure - {ex.Message}");
                Log.WriteLine(eLog.Error, $"LSP Initialization Failure - {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Runs when a client exits unexpectedly: it shuts the client down, initializes it again and
    /// restarts the exit wait. Then it reopens every open document, whatever its language, and
    /// tells the user.
    /// </summary>
    private static async void RebootClient(LspClient client)
    {
        await client.Shutdown();
        await client.Initialize();
        await Task.Factory.StartNew(client.WaitForExitAsync, TaskCreationOptions.LongRunning).ConfigureAwait(false);

        // Reopen all documents for this server!
        foreach (Document doc in DocumentManager.GetOpenDocuments())
        {
            doc.ReopenDocumentOnServer();
        }

        ShowNotification(MessageType.Info, $"Language Server '{client.LspConfig.Name}' has been restarted after stopping unexpectedly.");
    }

    /// <summary>
    /// Diagnostics for paths that resolve to no resource are dropped. For a resource seen for the
    /// first time, a change means the new list is non-empty. Otherwise the counts are compared and
    /// then the hashes, pairwise in order. For example, old [a, b] against new [a, c] has equal
    /// counts, but the hashes differ at index 1, so changed is true; a reordering also counts as a
    /// change.
    /// </summary>
    internal static void DispatchPublishDiagnostics(string sourceFile, IReadOnlyList<DocumentDiagnostic> newDiagnostics)
    {
        ResourceBase asset = ResolveAssetFromPath(sourceFile);
        if (asset == null)
            return;

        bool changed;
        if (!Diagnostics.TryGetValue(asset, out var listDiagnostics))
        {
            listDiagnostics = new List<DocumentDiagnostic>(newDiagnostics.Count);
            Diagnostics.Add(asset, listDiagnostics);
            changed = newDiagnostics.Count > 0;
        }
        else
        {
            changed = listDiagnostics.Count != newDiagnostics.Count;
            for (int i = 0; !changed && i < listDiagnostics.Count; i++)
            {
                changed = listDiagnostics[i].GetHashCode() != newDiagnostics[i].GetHashCode();
            }
            listDiagnostics.Clear();
        }

        listDiagnostics.AddRange(newDiagnostics);

        if (changed)
            OnPublishDiagnostics.Throw(sourceFile, listDiagnostics);
    }

    public static LspClient GetLspClientForTmScope(string grammarScope)
    {
        // Lookups are lowercased, so they only match scopes that were registered in lowercase.
        // Null or empty scopes, unknown scopes and clients that have not finished initializing all
        // give null.
        grammarScope = grammarScope?.ToLowerInvariant();

        if (string.IsNullOrEmpty(grammarScope))
            return null;

        if (!Clients.TryGetValue(grammarScope, out LspClient lspClient))
        {
            return null;
        }

        if (!lspClient.IsInitialized)
            return null;

        return lspClient;
    }

    public static string ResolveFullPathFromProjectRelativePath(string path)
    {
        if (path == null)
            return null;

        // ensure drive letters are uppercase
        if (path.Length > 2 && char.IsLower(path[0]) && path[1] == ':')
        {
            char drive = char.ToUpperInvariant(path[0]);
            path = drive + path[1..];
        }

        path = MacroExpansion.Collapse("project_dir", path);

        // Assume that if it's unrooted or built from base macros, maybe they just didn't pass in "project_dir"
        if (!path.StartsWith("${project_dir}"))
            path = FileAPIPath.Combine("${project_dir}", path);

        path = MacroExpansion.Expand(path);
        path = FileSystem.PlatformSafePath(path);

        return path;
    }

    public static ResourceBase ResolveAssetFromPath(string path)
    {
        if (ProjectInfo.Current == null || string.IsNullOrEmpty(path))
            return null;

        // The path is normalized the same way as in InvalidateAssetPathCache, so that both methods
        // produce identical cache keys.
        path = FileAPIPath.GetFullPath(path);
        path = MacroExpansion.Collapse("project_dir", path, true);

        if (pathCache.TryGetValue(path, out ResourceBase cachedAsset))
        {
            return cachedAsset;
        }

        // Expects the collapsed form: for "${project_dir}/scripts/scr_a/scr_a.gml", index 1 is
        // "scripts" (the type folder), 2 is "scr_a" (the asset name) and 3 is "scr_a.gml" (the
        // item). Fewer than four parts cannot name an asset.
        string[] components = path.Split(['/', '\\']);
        if (components.Length < 4)
        {
            return null;
        }

        string assetType = components[1];
        string assetName = components[2];
        string assetItem = components[3];

        Type targetAssetType = ResolveAssetTypeFromFolderName(assetType);

        // A resource may have more than one full path that all resolve to the same resource,
        // so resolve the primary resource first and then look up the sub asset through its document links

        ResourceBase primaryAssetResource = ProjectInfo.Current.FindPrimaryResourceByName(assetName, targetAssetType);
        ResourceBase subAsset;

        if (primaryAssetResource is IProvideText multiDocResource)
        {
            // For "${project_dir}/objects/obj_a/Step_0.gml/dnd-hash/f.gml", the first four parts
            // rebuild "${project_dir}/objects/obj_a/Step_0.gml" to find the linked source. "f"
            // becomes the action function name, and the result is wrapped only when the link is
            // found.
            if (components.Length >= 6 && components[4] == "dnd-hash")
            {
                string[] subAssetPathComponents = new string[4];
                Array.Copy(components, subAssetPathComponents, subAssetPathComponents.Length);

                // Note: This could be source, could be a sub source, could be another sub source but resolved to source
                string subAssetPath = FileAPIPath.Combine(subAssetPathComponents);
                string dndFunctioName = FileAPIPath.GetFileNameWithoutExtension(components[5]);

                subAsset = multiDocResource.DocumentLinks.FirstOrDefault(x => IsDocumentPathEqual(x.Path, subAssetPath))?.Resource;
                subAsset = subAsset == null ? null : new GMDnDAction(subAsset, dndFunctioName);
            }
            else
            {
                // Compares through IsDocumentPathEqual, so relative, macro and absolute forms of
                // the same file all match.
                subAsset = multiDocResource.DocumentLinks.FirstOrDefault(x => IsDocumentPathEqual(x.Path, path))?.Resource;
            }
        }
        else
        {
            subAsset = null;
        }

        // Fall back to the primary resource when the path points at its own .yy file
        if (subAsset == null && primaryAssetResource != null && assetItem.EndsWith(".yy") && FileAPIPath.GetFileNameWithoutExtension(assetItem) == assetName)
            subAsset = primaryAssetResource;

        // Found a valid asset for this path - Cache the result
        if (subAsset != null)
            pathCache[path] = subAsset;

        return subAsset;
    }

    public static bool InvalidateAssetPathCache(string path)
    {
        if (ProjectInfo.Current == null || string.IsNullOrEmpty(path))
            return false;

        path = FileAPIPath.GetFullPath(path);
        path = MacroExpansion.Collapse("project_dir", path, true);

        // Returns false both when nothing was cached for the path and when there is no project or
        // path.
        return pathCache.Remove(path);
    }

    /// <summary>
    /// Each side is made absolute against the project's resource folder, or has its ${project_dir}
    /// macro replaced if it is rooted or starts with the macro. The two are then compared
    /// case-insensitively after platform normalization. Two nulls are equal; one null is not.
    /// </summary>
    private static bool IsDocumentPathEqual(string path1, string path2)
    {
        if (path1 == null && path2 == null)
            return true;

        if (path1 == null)
            return false;

        if (path2 == null)
            return false;

        string projectDir = ProjectInfo.Current.pathToResourceFolder;

        // If path is rooted then don't try to combine it - just do the replace for the macro
        if (!System.IO.Path.IsPathRooted(path1) && !path1.StartsWith("${project_dir}"))
        {
            path1 = System.IO.Path.Combine(projectDir, path1);
        }
        else
        {
            path1 = path1.Replace("${project_dir}", projectDir);
        }

        if (!System.IO.Path.IsPathRooted(path2) && !path2.StartsWith("${project_dir}"))
        {
            path2 = System.IO.Path.Combine(projectDir, path2);
        }
        else
        {
            path2 = path2.Replace("${project_dir}", projectDir);
        }

        path1 = FileSystem.PlatformSafePath(path1);
        path2 = FileSystem.PlatformSafePath(path2);

        return string.Equals(path1, path2, StringComparison.OrdinalIgnoreCase);
    }

    private static Type ResolveAssetTypeFromFolderName(string folderName)
    {
        // Lowercased so "Scripts" and "scripts" map alike; unknown folders give null.
        return AssetTypes.GetValueOrDefault(folderName.ToLowerInvariant());
    }

    /// <summary>
    /// A name match of the wrong type, for example a GMScript found while the folder says objects,
    /// triggers a search of the expected type's resources by name. A match that is not primary
    /// returns null, which makes ResolveAssetFromPath fail.
    /// </summary>
    private static ResourceBase FindPrimaryResourceByName(this GMProject project, string name, Type type)
    {
        ResourceBase asset = project.FindResourceByName(name);
        // This is NOT efficient, when we have the type, but the YYP is out of date with the resource file system
        if (asset != null && type != null && asset.GetType() != type)
            asset = project.GetResourcesByType(type).FirstOrDefault(x => x.name == name);
        if (asset != null && !asset.IsPrimary)
            return null;

        return asset;
    }

    internal static void ShowNotification(MessageType type, string message)
    {
        // The notification key includes the message type, for example
        // "LanguageServerMessage_Error".
        var notifcation = NotificationManager.CreateNotification($"LanguageServerMessage_{type}", message);

        if (IDE.IsMainThread)
        {
            NotificationManager.AddNotification(notifcation);
        }
        else
        {
            // Calls from server threads are deferred to the main thread's next post-layout pass.
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                NotificationManager.AddNotification(notifcation);
            });
        }
    }

    public static void DispatchWorkProgressComplete()
    {
        if (IDE.IsMainThread)
        {
            OnWorkProgressComplete.Throw();
        }
        else
        {
            // Like ShowNotification, off-thread calls raise the event on the next post-layout pass
            // rather than immediately.
            WindowManager.OnPostLayout.DoOnce(() =>
            {
                OnWorkProgressComplete.Throw();
            });
        }
    }
}
