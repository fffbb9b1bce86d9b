/*
 * Connects the editor to one language-server process through an OmniSharp LanguageClient and turns
 * editor and project events into LSP notifications, requests and custom commands. The client is
 * created and its handshake completed in Initialize. On the next UI pass the current project is
 * opened as the workspace folder, and the project's resource events then drive create, delete,
 * rename and property-update messages to the server. Per-document calls (change, save, hover,
 * tokens, completion and the rest) act only on paths recorded by OpenDocument in the openDocuments
 * set, keyed by the remote form of the path. Outgoing paths pass through ToRemotePath and incoming
 * URIs through ToLocalPath. Semantic tokens are converted into editor token lines, and workspace
 * edits into buffer or file edits; edits the server pushes are applied on the UI pass.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Client;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.General;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.Plugins.CodeEditor2.Buffer;
using SolbeTec.Plugins.CodeEditor2.Drivers;
using SolbeTec.Plugins.CodeEditor2.GUI;
using SolbeTec.Plugins.CodeEditor2.Model;
using SolbeTec.Plugins.CodeEditor2.TextMate;
using SolbeTec.Resources;
using SolbeTec.TextEditor;
using SolbeTec.Runtime;
using Log = SolbeTec.Core.Utils.Log;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;
using MapContainer = System.Collections.Generic.Dictionary<string, string[]>;
using PackageContainer = System.Collections.Generic.List<string>;

namespace SolbeTec.Plugins.CodeEditor2;

public sealed partial class LspClient
{
	/**********************************************************
	 * Types
	 */

	public delegate void OnUnexpectedExitDelegate(LspClient sender);

	/**********************************************************
	 * Fields
	 */

	private const int MaxRestartCount = 3; // maximum times a server can crash and attempt to be recovered until a full shutdown and errors are emitted

	/// <summary>
	/// Identifiers accepted by HasCapability; each string selects one server capability to test,
	/// and any other string makes HasCapability return false.
	/// </summary>
	public const string CapabilityId_DocumentFormatting = "DocumentFormatting";
	public const string CapabilityId_RequestDefinition = "RequestDefinition";
	public const string CapabilityId_WorkspaceSymbols = "WorkspaceSymbols";
	public const string CapabilityId_RenameIdentifier = "RenameIdentifier";
	public const string CapabilityId_DocumentSymbols = "DocumentSymbols";
	
	/// <summary>
	/// Non-null from BeginOpenProject until CloseProject. It blocks a second workspace from
	/// opening, gates CreateDocument and DeleteDocument, and supplies the base path for
	/// ToRemotePath when relative URIs are configured.
	/// </summary>
	private WorkspaceFolder? openWorkspace;

	/// <summary>
	/// Last known name pair for each watched resource. StartWatchingAsset fills it,
	/// Resource_Name_OnChanged compares against it to detect a rename and then stores the new pair,
	/// and removal drops the entry.
	/// </summary>
	private readonly Dictionary<ResourceBase, ResourceName> resourceNames;
	/// <summary>
	/// Read once from the provider config in the constructor; when true and a workspace is open,
	/// ToRemotePath yields paths relative to the workspace folder.
	/// </summary>
	private readonly bool workspaceRelativeUris;

	/// <summary>
	/// Remote paths of documents this client has accepted through OpenDocument, compared
	/// case-insensitively under the current culture, so two spellings that differ only in case
	/// count as one document.
	/// </summary>
	private readonly HashSet<string> openDocuments;

	/// <summary>
	/// Null before Initialize assigns it, after a failed handshake, and after Shutdown; many
	/// methods read it with null-conditional access and quietly do nothing when it is missing.
	/// </summary>
	private LanguageClient? client;
	private readonly ILanguageProvider provider;
	private LspInterface lspInterface;

	/// <summary>
	/// Set at the start of Shutdown and cleared by Initialize, so a process exit caused by a
	/// requested shutdown is not counted as a crash.
	/// </summary>
	private bool shutdownRequested;
	/// <summary>
	/// Counts unexpected exits reported by the provider; Initialize does not reset it, so the limit
	/// applies across restarts of the same client.
	/// </summary>
	private int crashCount;
	
	/// <summary>
	/// Version number sent with each didChange for a document. A missing entry means 0, so the
	/// first change after opening sends version 1. Entries are removed on close and cleared when
	/// the project closes.
	/// </summary>
	private readonly Dictionary<string, int> documentChangeCounts;

	/// <summary>
	/// Token type and modifier legends copied from the server's semantic-token capability on the
	/// first translation that finds a legend; token data refers to entries by their position in
	/// these arrays.
	/// </summary>
	private SemanticTokenType[]? cachedLegendTokenTypes;
	private SemanticTokenModifier[]? cachedLegendTokenModifiers;

	/// <summary>
	/// Raised by Provider_OnExited for each unexpected exit up to MaxRestartCount; listeners
	/// receive this client.
	/// </summary>
	public WeakEventStruct<OnUnexpectedExitDelegate> OnUnexpectedExit = new();

	/**********************************************************
	 * Logging
	 */

	private record LoggerFactory(LogLevel Level, Action<string> LogFunc) : ILoggerFactory
	{
		/**********************************************************
		 * Methods
		 */
		public void AddProvider(ILoggerProvider provider) 
		{

		}

		/// <summary>
		/// Every category gets a logger with the same level and sink; the category name is not
		/// used.
		/// </summary>
		public ILogger CreateLogger(string categoryName) 
		{
			return new Logger(Level, LogFunc);
		}

		public void Dispose() 
		{

		}
	}

	/// <summary>
	/// Sends library log output to a single string sink, filtered by the configured minimum level.
	/// </summary>
	private record Logger(LogLevel Level, Action<string> LogFunc) : ILogger
	{
		/**********************************************************
		 * Methods
		 */
		public IDisposable BeginScope<TState>(TState state) where TState : notnull 
		{
			// Returns an empty CompositeDisposable, so logging scopes carry no data and disposing
			// them has no effect.
			return new System.Reactive.Disposables.CompositeDisposable();
		}

		public bool IsEnabled(LogLevel logLevel) 
		{
			// Compares numeric LogLevel values (Trace 0 through Critical 5): with Level set to
			// Warning, only Warning, Error and Critical are enabled.
			return (int)logLevel >= (int)Level;
		}

		public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) 
		{
			// The message is formatted only after it passes the level filter and is prefixed with
			// the level name, such as "Error ...".
			if ((int)logLevel >= (int)Level)
				LogFunc($"{logLevel} {formatter(state, exception)}");
		}
	}

	/**********************************************************
	 * Core
	 */

	public IReadOnlyList<string> GrammarScopes { get; }
	/// <summary>
	/// True as soon as the client object is assigned in Initialize, which happens before the
	/// handshake finishes.
	/// </summary>
	public bool IsInitialized => client != null;

	/// <summary>
	/// The server may advertise sync as a bare kind or as an options object. A bare kind wins when
	/// present, otherwise Options.Change is used, and None is returned when there is no client or
	/// no sync information.
	/// </summary>
	public LspDocumentSyncKind ServerSyncKind
	{
		get
		{
			var sync = client?.ServerSettings?.Capabilities?.TextDocumentSync;

			if (sync is null)
				return LspDocumentSyncKind.None;

			if (sync.HasKind)
				return (LspDocumentSyncKind)sync.Kind;

			return (LspDocumentSyncKind?)sync.Options?.Change ?? LspDocumentSyncKind.None;
		}
	}

	public WorkspaceFolder? OpenWorkspace => openWorkspace;
	public LspConfig LspConfig => provider.Config;
	public string ProviderRootDir => provider.RootDir;
	public LspInterface LspInterface => lspInterface;

	/// <summary>
	/// Stores the provider and derives scopes and the URI mode from its config; no server process
	/// or connection is touched until Initialize.
	/// </summary>
	public LspClient(ILanguageProvider provider)
	{
		this.provider = provider ?? throw new ArgumentNullException(nameof(provider));
		this.lspInterface = new LspInterface(this, this.provider.Config);

		GrammarScopes = provider.Config.Scopes;
		workspaceRelativeUris = provider.Config.WorkspaceRelativeUris;

		resourceNames = new();
		openDocuments = new(StringComparer.CurrentCultureIgnoreCase);
		documentChangeCounts = new();
	}

	/// <summary>
	/// Returns at once when a client already exists. Otherwise the provider is prepared, the client
	/// is built with Client_PreInit, and the handshake runs under a 30-second cancellation; on any
	/// failure the client is cleared so a later call can retry, and the exception is rethrown.
	/// </summary>
	public async Task Initialize()
	{
		if (client != null)
			return;

		shutdownRequested = false;
		var cancelTokenSrc = new CancellationTokenSource();

		// 30 * 1000 milliseconds gives the handshake 30 seconds before its token is cancelled.
		cancelTokenSrc.CancelAfter(30 * 1000);

		Log.WriteLine(eLog.Info, "Language Server - Initialize - " + provider.Config.Path);

		provider.Initialize();
		
		// The field is assigned before the handshake is awaited, so IsInitialized and other null
		// checks already see a client during it.
		client = global::OmniSharp.Extensions.LanguageServer.Client.LanguageClient.PreInit(Client_PreInit);

		try
		{
			await client.Initialize(cancelTokenSrc.Token);
		}
		catch
		{
			// Clearing the client lets a later Initialize call start over instead of returning
			// early.
			client = null;
			throw;
		}

		Log.WriteLine(eLog.Info, "Language Server - Initialized - " + provider.Config.Path);

		// This runs on a background task: the open project is looked at on the next UI pass, where no load is
		// under way (one begun before the subscription would be missed).
		WindowManager.OnPreProcess.DoOnce(_ =>
		{
			if (ProjectInfo.Current != null && !ProjectInfo.IsLoading)
				BeginOpenProject(MacroExpansion.Expand("${project_dir}"));

			// These subscriptions stay in place until Shutdown removes them, so later project
			// loads and closes reopen and close the workspace automatically.
			IDE.OnProjectLoadBegun.DoEveryTime(BeginOpenProject);
			IDE.OnProjectClosed.DoEveryTime(CloseProject);
		});

		// Removing the handler before adding it keeps only one subscription when Initialize runs
		// again after a restart.
		provider.Exited -= Provider_OnExited;
		provider.Exited += Provider_OnExited;
	}

	/// <summary>
	/// Exits during a requested shutdown or while the IDE is exiting are ignored. The count is
	/// compared before it is incremented: with a limit of 3, exits seen at counts 0, 1 and 2 raise
	/// OnUnexpectedExit; at count 3 and above an error notification is shown instead and the event
	/// is not raised.
	/// </summary>
	private void Provider_OnExited(object? sender, EventArgs e)
	{
		if (shutdownRequested || IDE.Exiting)
			return;

		if (crashCount++ < MaxRestartCount)
		{
			OnUnexpectedExit.Throw(this);
			return;
		}

		LanguageManager.ShowNotification(MessageType.Error, $"Language Server '{provider.Config.Name}' has crashed {MaxRestartCount} times, no more attempts to restart the server will be made.\n{provider.Config.Name} Language Services will not be available.");
	}

	/// <summary>
	/// The shutdown flag is set first so the resulting process exit is not treated as a crash. The
	/// project is closed while the client still exists, because CloseProject does nothing without
	/// one. The client field is cleared in finally whatever happens, and any exception is only
	/// logged.
	/// </summary>
	public async Task Shutdown()
	{
		try
		{
			shutdownRequested = true;
			Log.WriteLine(eLog.Info, "Language Server - Shutdown - " + provider.Config.Path);

			IDE.OnProjectLoadBegun.Remove(BeginOpenProject);
			IDE.OnProjectClosed.Remove(CloseProject);
			CloseProject();

			if (client != null && provider.IsRunning)
			{
				using var cts = new CancellationTokenSource();
				try
				{
					cts.CancelAfter(2500);
					// The shutdown request gets 2.5 seconds; WaitAsync stops only the wait, and
					// the timeout is swallowed so the exit notification still goes out.
					await client.Shutdown().WaitAsync(cts.Token);
				}
				catch (OperationCanceledException)
				{
				}
				// Exit is sent whether or not the shutdown request completed in time.
				client.SendExit();
			}
			provider.Shutdown();
		}
		catch (Exception exception)
		{
			Log.WriteLine(eLog.Info, "LSP Shutdown Exception - " + exception.Message);
		}
		finally
		{
			client = null;
		}
	}

	public Task WaitForExitAsync()
	{
		return provider.WaitForExitAsync();
	}

	/// <summary>
	/// No-op without a client; the dictionary is turned into JSON with JToken.FromObject and sent
	/// as a didChangeConfiguration notification.
	/// </summary>
	public void UpdateConfiguration(Dictionary<string, object> config)
	{
		client?.DidChangeConfiguration(new DidChangeConfigurationParams
		{
			Settings = JToken.FromObject(config)
		});
	}

	/// <summary>
	/// Opens at most one workspace at a time: it returns when there is no client or a workspace is
	/// already open. The folder is named "project" and uses the given path as its URI. Project
	/// hooks are attached immediately if the project has finished loading, otherwise once
	/// OnProjectLoaded fires.
	/// </summary>
	public void BeginOpenProject(string path)
	{
		Trace($"TRY BeginOpenProject; HasClient: {client != null}, IsWorkspaceOpen: {openWorkspace != null}");

		if (client == null || openWorkspace != null)
			return;

		openWorkspace = new()
		{
			Name = "project",
			Uri = path
		};
        // Only reached when a workspace was actually created; the earlier TRY trace records
        // refused attempts.
        Trace($"ACK BeginOpenProject; {path}");

        // The folder is registered through the workspace-folders manager only when the server
        // advertises workspace capabilities; openWorkspace is set either way.
        if (client?.ServerSettings?.Capabilities?.Workspace != null)
			client.WorkspaceFoldersManager.Add(openWorkspace);
        		
		// If the current project has finished loading, then do this now otherwise wait for that event
		if (ProjectInfo.Current != null && !ProjectInfo.IsLoading)
		{
			OpenProject(false);
			return;
		}

		IDE.OnProjectLoaded.DoOnce
		(
			(x) => OpenProject(x.WasVersionChanged)
		);

		// When the project version changed during load, nothing is hooked now. After the next save
		// the workspace is closed and reopened, and every open document is reopened on the server
		// and refreshed. Otherwise resource events are hooked, every resource is watched and
		// LspInterface is told the workspace opened.
		void OpenProject(bool wasVersionChanged)
		{
			if (wasVersionChanged)
			{
				Trace($"ERR OpenProject; WasVersionChanged = true; IsLoaded = {ProjectInfo.Current != null && !ProjectInfo.IsLoading}; Dispatching reload");
				IDE.OnProjectSaved.DoOnce((_, _) =>
				{
					CloseProject();
					BeginOpenProject(path);

					foreach (var document in DocumentManager.GetOpenDocuments())
					{
						document.ReopenDocumentOnServer();
						document.Refresh();
					}
				});
				return;
			}

			Trace($"TRY OpenProject; IsProjectOpen: {ProjectInfo.Current != null}");

			if (ProjectInfo.Current == null)
				return;

			ProjectInfo.Current.OnResourceAdded += Project_OnResourceAdded;
			ProjectInfo.Current.OnResourceRemoved += Project_OnResourceRemoved;
			ProjectInfo.Current.OnDuplicatedInto += Project_OnDuplicatedInto;

			ProjectInfo.Current.ForcedPrefabProjectReferences.StartWatchingForChange(Project_OnForcedPrefabReferenceChanged, "add");
			ProjectInfo.Current.ForcedPrefabProjectReferences.StartWatchingForChange(Project_OnForcedPrefabReferenceChanged, "remove");

			// Cleared before the rescan so entries from a previously open project do not survive.
			resourceNames.Clear();
			foreach (var res in ProjectInfo.Current.GetResources(ContainerSorting.None, true))
				StartWatchingAsset(res);

			LspInterface?.OnWorkspaceOpened(ProjectInfo.Current, openWorkspace);
		}
	}

	/// <summary>
	/// Subscribes the handlers that match the resource's kind, always watches "name", and records
	/// the name pair later compared by Resource_Name_OnChanged. For rooms and instances the
	/// container name is the code file name without extension and the name is the room or owning
	/// resource name; for other resources both are the resource name.
	/// </summary>
	private void StartWatchingAsset(ResourceBase asset)
	{
		if (asset is GMExtension extension)
			extension.StartWatchingForChange(GMExtension_OnPropertyChanged);

		if (asset is GMObject gmObject)
			gmObject.StartWatchingForChange(GMObject_OnPropertyChanged);

		if (asset is IProvideText textAsset && !string.IsNullOrWhiteSpace(textAsset.DocumentLinksSourceProperty))
			asset.StartWatchingForChange(ProvideText_DocumentLinks_OnChange, textAsset.DocumentLinksSourceProperty);

		asset.StartWatchingForChange(Resource_Name_OnChanged, "name");

		var containerName = asset switch
		{
			GMRoom room => FileAPIPath.GetFileNameWithoutExtension(room.GetCreationCodePath()),
			GMRInstance instance => FileAPIPath.GetFileNameWithoutExtension(instance.GetCodePath()),
			_ => asset.name
		};
		var name = asset switch
		{
			GMRoom room => room.name,
			GMRInstance instance => instance.OwnerResource.name,
			_ => asset.name
		};

		// Overwrites any earlier entry, so watching an asset again refreshes its cached names.
		resourceNames[asset] = new(name, containerName);
	}

	/// <summary>
	/// Does nothing without a client or an open workspace. LspInterface is notified while the
	/// folder is still set, the folder is unregistered when the server supports workspaces, project
	/// hooks are removed, and the open-document and version records are cleared, so the next
	/// OpenDocument for any path sends didOpen again.
	/// </summary>
	public void CloseProject()
	{
		if (client == null)
			return;

		if (openWorkspace == null)
			return;

		LspInterface?.OnWorkspaceClosed(openWorkspace);

		if (client?.ServerSettings?.Capabilities?.Workspace != null)
			client.WorkspaceFoldersManager.Remove(openWorkspace);
		
		openWorkspace = null;

		if (ProjectInfo.Current != null)
		{
			ProjectInfo.Current.ForcedPrefabProjectReferences.StopWatchingForChange(Project_OnForcedPrefabReferenceChanged, "remove");
			ProjectInfo.Current.ForcedPrefabProjectReferences.StopWatchingForChange(Project_OnForcedPrefabReferenceChanged, "add");

			ProjectInfo.Current.OnDuplicatedInto -= Project_OnDuplicatedInto;
			ProjectInfo.Current.OnResourceRemoved -= Project_OnResourceRemoved;
			ProjectInfo.Current.OnResourceAdded -= Project_OnResourceAdded;

			// Every resource has its link watcher and name watcher removed, mirroring the
			// subscriptions StartWatchingAsset made.
			foreach (var res in ProjectInfo.Current.GetResources(ContainerSorting.None, true))
			{
				if (res is IProvideText textAsset)
				{
					res.StopWatchingForChange(ProvideText_DocumentLinks_OnChange, textAsset.DocumentLinksSourceProperty);
				}
				res.StopWatchingForChange(Resource_Name_OnChanged, "name");
			}
		}

		documentChangeCounts.Clear();
		openDocuments.Clear();
	}

	/// <summary>
	/// Skipped while a project import is in progress. Resources the project watcher currently
	/// ignores are handled on the next UI pass instead of immediately. The resource's file path is
	/// resolved to a full path, converted to the remote form and announced as created, followed by
	/// any linked documents; the resource is then watched and LspInterface is notified.
	/// </summary>
	private void Project_OnResourceAdded(ResourceBase res)
	{
		if (ProjectInfo.Importing)
			return;

		if (ProjectInfo.Current.Watcher.GetIgnoredResources().Contains(res))
		{
			WindowManager.OnPreProcess.DoOnce((a) => ActualCreateDocument());
			return;
		}

		ActualCreateDocument();

		void ActualCreateDocument()
		{
			string fullPath = FileAPIPath.Combine(res.GetDirectory(), res.GetPath());
			fullPath = LanguageManager.ResolveFullPathFromProjectRelativePath(fullPath);
			fullPath = ToRemotePath(fullPath);
			CreateDocument(fullPath);

			if (res is IProvideText textAsset && textAsset.DocumentLinks.Count > 0)
				CreateDocument(textAsset.DocumentLinks.Select((x) => x.Path).ToArray());

			StartWatchingAsset(res);

			LspInterface?.OnResourceAdded(res);
		}
	}

	/// <summary>
	/// Clears the importing flag, then sends a DuplicateInto command with two arrays: the
	/// duplicated resources with their target folders, and the original-to-replacement pairs. A
	/// source is identified by its package link or, when that is null, its project file path; a
	/// destination always has a null package. ExecuteCommand catches every failure, so Wait returns
	/// once the call has finished or failed.
	/// </summary>
	private void Project_OnDuplicatedInto(GMProject project, IReadOnlyList<GMProject.DuplicationItem> listToDuplicate, IReadOnlyList<GMProject.CopyInfo> failedCopies, IReadOnlyDictionary<ResourceBase, ResourceBase> replacementMap)
	{
		ProjectInfo.Importing = false;

		ExecuteCommand(new OmniSharp.Extensions.LanguageServer.Protocol.Models.Command()
		{
			Name = "DuplicateInto",
			Arguments = new(
				new JArray(listToDuplicate.Select((x) => JObject.FromObject(new WireDuplicationItem(new(x.OriginalResource.project.PackageIdAndVersionLink ?? x.OriginalResource.project.pathToYYP, x.OriginalResource.path, x.OriginalResource.name), x.TargetFolderPath))).ToList()),
				new JArray(replacementMap.Select((x) => JObject.FromObject(new WireReplacementItem(new(x.Key.project.PackageIdAndVersionLink ?? x.Key.project.pathToYYP, x.Key.path, x.Key.name), new(null, x.Value.path, x.Value.name)))).ToList())
			)
		}).Wait();
	}

	/// <summary>
	/// Reports an extension property change as an UpdateResourceProperty command holding the hosted
	/// file path, a slash-joined property path and the new value. For example, changing "name" on
	/// the function at index 2 of the file at index 0 gives "files.0/functions.2/name". If a
	/// function or file cannot be found in its parent's list, nothing is sent; exceptions are
	/// logged.
	/// </summary>
	private void GMExtension_OnPropertyChanged(object? sender, string propertyPath)
	{
		if (sender is not ResourceBase resource)
			return;

		try
		{
			string workspacePath = ToRemotePath(resource.project.pathToProjectFolder + '/' + resource.GetHostedFilePath());
			// The value is read by reflection from the object that raised the change, using the
			// property name as given; if no public property has that name, null is sent as a JSON
			// null.
			object? title = resource.GetType().GetProperty(propertyPath)?.GetValue(resource);
			List<string> path = new();
			path.Add(propertyPath);

			if (sender is GMExtensionFunction function && function.parent is GMExtensionFile file)
			{
				int i = file.functions.IndexOf(function);
				if (i < 0)
					return;

				path.Insert(0, $"functions.{i}");
				// Moving sender up to the file lets the next block prefix the file's index within
				// its extension.
				sender = file;
			}

			if (sender is GMExtensionFile file2 && file2.parent is GMExtension extension)
			{
				int i = extension.files.IndexOf(file2);
				if (i < 0)
					return;

				path.Insert(0, $"files.{i}");
				sender = file2;
			}

			string identifier = string.Join('/', path);
			var update = title is null ? JValue.CreateNull() : JToken.FromObject(title);

			ExecuteCommand(new OmniSharp.Extensions.LanguageServer.Protocol.Models.Command()
			{
				Name = "UpdateResourceProperty",
				Arguments = new(
					workspacePath,
					identifier,
					update
				)
			});
		}
		catch (Exception ex)
		{
			Log.WriteLine(eLog.Info, "Exception in GMExtension_OnPropertyChanged: " + ex.Message);
		}
	}

	/// <summary>
	/// Only changes to name, properties or parentObjectId are reported. A change raised by an
	/// object property is prefixed with that property's index, for example "properties.3/name", and
	/// is sent against the owning object. A value that is itself a resource, such as a parent
	/// object, is sent as its name. Exceptions are logged.
	/// </summary>
	private void GMObject_OnPropertyChanged(object? sender, string propertyPath)
	{
		if (sender is not ResourceBase resource)
			return;

		try
		{
			if (propertyPath != nameof(GMObject.name) && propertyPath != nameof(GMObject.properties) && propertyPath != nameof(GMObject.parentObjectId))
				return;

			string workspacePath = ToRemotePath(resource.project.pathToProjectFolder + '/' + resource.GetHostedFilePath());
			object? title = resource.GetType().GetProperty(propertyPath)?.GetValue(resource);
			List<string> path = new();
			path.Add(propertyPath);

			if (sender is GMObjectProperty property)
			{
				if (property.parent is not GMObject obj)
					return;

				int i = obj.properties.IndexOf(property);
				if (i < 0)
					return;

				path.Insert(0, $"properties.{i}");
				sender = obj;
			}

			// Anything that does not resolve to an object after the property step is dropped.
			if (sender is not GMObject)
				return;

			if (title is ResourceBase afs)
				title = afs.name;

			string identifier = string.Join('/', path);
			var update = title is null ? JValue.CreateNull() : JToken.FromObject(title);

			ExecuteCommand(new OmniSharp.Extensions.LanguageServer.Protocol.Models.Command()
			{
				Name = "UpdateResourceProperty",
				Arguments = new(
					workspacePath,
					identifier,
					update
				)
			});
		}
		catch (Exception ex)
		{
			Log.WriteLine(eLog.Info, "Exception in GMObject_OnPropertyChanged: " + ex.Message);
		}
	}

	/// <summary>
	/// Cached pair that Resource_Name_OnChanged compares with the current names.
	/// </summary>
	private sealed record ResourceName(string ContainerName, string Name);
	/// <summary>
	/// Works out the current file and container names for the resource's kind and returns when the
	/// resource is not cached or its names are unchanged. oldSourceFile is built from the current
	/// names; newSourceFile is the same path with its last two segments swapped for the cached
	/// names. RenameDocument therefore receives the path from the cached names first and the path
	/// from the current names second. The cache is then updated and linked documents are announced
	/// and reopened.
	/// </summary>
	private void Resource_Name_OnChanged(object? sender, string property)
	{
		if (sender is not ResourceBase res)
			return;

		string fileName, containerName, directoryPath;
		if (res is GMRoom room)
		{
			directoryPath = room.GetDirectory();
			fileName = FileAPIPath.GetFileNameWithoutExtension(room.GetCreationCodePath());
			containerName = room.name;
		}
		else if (res is GMRInstance instance)
		{
			directoryPath = instance.OwnerResource.GetDirectory();
			fileName = FileAPIPath.GetFileNameWithoutExtension(instance.GetCodePath());
			containerName = instance.OwnerResource.name;
		}
		else
		{
			directoryPath = res.GetDirectory();
			fileName = res.name;
			containerName = res.name;
		}

		if (!resourceNames.TryGetValue(res, out var cache) || (fileName == cache.Name && containerName == cache.ContainerName))
			return;

		string oldSourceFile = FileAPIPath.Combine(directoryPath, fileName);
		oldSourceFile = LanguageManager.ResolveFullPathFromProjectRelativePath(oldSourceFile);
		oldSourceFile = FileIO.PlatformSafePath(oldSourceFile);
		string newSourceFile = oldSourceFile;

		// Splits on both separator characters; when the path matches, it is rejoined with '/'.
		// Example: a directory ending in "obj_b" and name "obj_b" with cached names "obj_a" give
		// final segments "obj_a" and "obj_a.yy".
		var splitParts = oldSourceFile.Split('/', '\\');
		if (
			splitParts.Length > 2
			&& splitParts[^2] == containerName
			&& splitParts[^1].StartsWith(fileName)
		)
		{
			splitParts[^2] = cache.ContainerName;
			splitParts[^1] = cache.Name + ".yy";
			newSourceFile = string.Join('/', splitParts);
		}

		oldSourceFile = ToRemotePath(oldSourceFile);
		newSourceFile = ToRemotePath(newSourceFile);

		RenameDocument(newSourceFile, oldSourceFile);
		resourceNames[res] = new(containerName, fileName);

		if (res is IProvideText textAsset)
		{
			var links = textAsset.DocumentLinks;
			CreateDocument(links.Select((x) => LanguageManager.ResolveFullPathFromProjectRelativePath(x.Path)).ToArray());

			// Each linked document that is open in the editor is reopened on the server so the
			// server sees it under the new names.
			foreach (var link in links)
				DocumentManager.FindDocument(link.Resource)?.ReopenDocumentOnServer();
		}
		DocumentManager.FindDocument(res)?.ReopenDocumentOnServer();
		LspInterface?.OnResourceNameChanged(res, newSourceFile, oldSourceFile);
	}

	/// <summary>
	/// Whenever the property that drives a text asset's links changes, every linked path is
	/// resolved to a full path and announced as created; paths that already existed are sent again
	/// as well.
	/// </summary>
	private void ProvideText_DocumentLinks_OnChange(object? sender, string property)
	{
		IProvideText textAsset = (IProvideText)sender;
		CreateDocument(textAsset.DocumentLinks.Select((x) => LanguageManager.ResolveFullPathFromProjectRelativePath(x.Path)).ToArray());
	}

	/// <summary>
	/// Forgets the cached names, tells the server the resource's file was deleted, and removes the
	/// watchers StartWatchingAsset added. Linked documents are deleted too; any diagnostics they
	/// held are cleared, and OnPublishDiagnostics is raised once at the end if at least one list
	/// was cleared.
	/// </summary>
	private void Project_OnResourceRemoved(ResourceBase res)
	{
		if (resourceNames.ContainsKey(res))
			resourceNames.Remove(res);

		string fullPath = FileAPIPath.Combine(res.GetDirectory(), res.GetPath());
		fullPath = LanguageManager.ResolveFullPathFromProjectRelativePath(fullPath);
		fullPath = ToRemotePath(fullPath);
		DeleteDocument(fullPath);

		if (res is IProvideText textAsset)
		{
			res.StopWatchingForChange(ProvideText_DocumentLinks_OnChange, textAsset.DocumentLinksSourceProperty);
		}

		if (res is GMExtension extension)
		{
			extension.StopWatchingForChange(GMExtension_OnPropertyChanged);
		}

		if (res is GMObject gmObject)
		{
			gmObject.StopWatchingForChange(GMObject_OnPropertyChanged);
		}

        res.StopWatchingForChange(Resource_Name_OnChanged, "name");

		if (res is IProvideText textRes && textRes.DocumentLinks != null)
		{
			bool diagnosticsChanged = false;

			foreach (var link in textRes.DocumentLinks)
			{
				if (LanguageManager.Diagnostics.TryGetValue(link.Resource, out var list))
				{
					list.Clear();
					LanguageManager.Diagnostics.Remove(link.Resource);
					diagnosticsChanged = true;
				}

				DeleteDocument(link.Path);
			}

			if (diagnosticsChanged)
				LanguageManager.OnPublishDiagnostics.Throw(null, null);
		}

		LspInterface?.OnResourceRemoved(res);
	}

	/// <summary>
	/// Sends the package links of every forced prefab reference that is a GMProject as a
	/// NotifyPrefabChanged command, rebuilding the whole list on each add or remove.
	/// </summary>
	private void Project_OnForcedPrefabReferenceChanged(object? sender, string property)
	{
		ExecuteCommand(new OmniSharp.Extensions.LanguageServer.Protocol.Models.Command()
		{
			Name = "NotifyPrefabChanged",
			Arguments = new(ProjectInfo.Current.ForcedPrefabProjectReferences
				.OfType<GMProject>()
				.Select((x) => x.PackageIdAndVersionLink).ToList())
		});
	}

	/// <summary>
	/// The path is recorded before the capability check, so it counts as open even when no didOpen
	/// is sent (no client, no sync information, or openClose disabled), and a repeated call returns
	/// at the duplicate check. The language id is the extension of the grammar scope, dot included:
	/// "source.abc" gives ".abc". The first message carries version 0.
	/// </summary>
	public void OpenDocument(string sourceFile, string contents, string grammarScope)
	{
		sourceFile = ToRemotePath(sourceFile);

		if (!openDocuments.Add(sourceFile))
			return;

		var syncMode = client?.ServerSettings?.Capabilities.TextDocumentSync;

		if (syncMode == null || (syncMode.Options != null && !syncMode.Options.OpenClose))
			return;
        
        LspInterface?.OnDocumentOpened(ProjectInfo.Current, grammarScope);

        client.TextDocument.DidOpenTextDocument(new DidOpenTextDocumentParams()
		{
			TextDocument = new TextDocumentItem()
			{
				Uri = sourceFile,
				LanguageId = Path.GetExtension(grammarScope),
				Text = ServerSyncKind switch
				{
					LspDocumentSyncKind.Incremental => contents,
					_ => "" // if not incremental, we don't need to know about the entire document, as we will just send the entire document to the server
				},
				Version = 0
			}
		});
	}

	/// <summary>
	/// Ignores paths that are not open. After didClose the path and its version counter are both
	/// dropped, so reopening starts again at version 0.
	/// </summary>
	public void CloseDocument(string sourceFile)
	{
		sourceFile = ToRemotePath(sourceFile);

		if (!openDocuments.Contains(sourceFile))
			return;

		client.TextDocument.DidCloseTextDocument(new DidCloseTextDocumentParams()
		{
			TextDocument = sourceFile
		});

		openDocuments.Remove(sourceFile);
		documentChangeCounts.Remove(sourceFile);
	}

	/// <summary>
	/// Sent only when the server's sync options ask for willSave and the document is open; the
	/// reason is always Manual.
	/// </summary>
	public void WillSaveDocument(string sourceFile)
	{
		var syncMode = client?.ServerSettings?.Capabilities.TextDocumentSync;
		if (syncMode == null || syncMode.Options == null || !syncMode.Options.WillSave)
			return;

		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return;

		client.TextDocument.SendWillSaveTextDocument(new WillSaveTextDocumentParams()
		{
			TextDocument = sourceFile, 
			Reason = TextDocumentSaveReason.Manual
		});
	}

	/// <summary>
	/// Needs sync options whose Save entry is a boolean or an options object. The full text goes
	/// with the notification only when those options set IncludeText to true.
	/// </summary>
	public void SaveDocument(string sourceFile, string fullText)
	{
		var syncMode = client?.ServerSettings?.Capabilities.TextDocumentSync;
		if (syncMode == null || syncMode.Options == null)
			return;

		if (!syncMode.Options.Save.IsBool && !syncMode.Options.Save.IsValue)
			return;

		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return;

		client.TextDocument.DidSaveTextDocument(new DidSaveTextDocumentParams()
		{
			TextDocument = sourceFile,
			Text = syncMode.Options.Save.Value?.IncludeText == true
				? fullText
				: null
		});
	}

	/// <summary>
	/// Needs a client, an open workspace and a non-null array. Each path passes through
	/// ToRemotePath and into a Uri, and all of them go out in a single didCreateFiles notification;
	/// an empty array still sends one with no files.
	/// </summary>
	public void CreateDocument(params string[] sourceFiles)
	{
		if (client == null || openWorkspace == null || sourceFiles == null)
			return;

		var wsLangSrvr = client.Workspace;

		if (wsLangSrvr == null)
			return;

		wsLangSrvr.DidCreateFile(new DidCreateFileParams()
		{
			Files = new Container<FileCreate>(sourceFiles.Select(x => new FileCreate() { Uri = new Uri(ToRemotePath(x)) }))
		});
	}

	/// <summary>
	/// Does nothing without a client, an open workspace or a path. The asset path cache is
	/// invalidated and the document closed before didDeleteFiles is sent. Passing through
	/// ToLocalPath then ToRemotePath normalises a path that arrived in either form.
	/// </summary>
	public void DeleteDocument(string sourceFile)
	{
		if (client == null || openWorkspace == null)
			return;

		if (string.IsNullOrEmpty(sourceFile))
			return;

		LanguageManager.InvalidateAssetPathCache(sourceFile);

		CloseDocument(ToLocalPath(sourceFile));
		sourceFile = ToRemotePath(ToLocalPath(sourceFile));

		var wsLangSrvr = client.Workspace;

		if (wsLangSrvr == null)
			return;

		wsLangSrvr.DidDeleteFile(new DidDeleteFileParams()
		{
			Files = new Container<FileDelete>(new[] { new FileDelete() { Uri = new Uri(sourceFile) } })
		});
	}

	/// <summary>
	/// Sent as a custom command with both paths passed exactly as given, with no remote conversion.
	/// </summary>
	public void RenameDocument(string oldSourceFile, string newSourceFile)
	{
		ExecuteCommand(new OmniSharp.Extensions.LanguageServer.Protocol.Models.Command()
		{
			Name = "HACK_DidRenameFile",
			Arguments = new() { oldSourceFile, newSourceFile }
		});
	}

	/// <summary>
	/// A start line or start column of -1 sends the text with no range, which replaces the whole
	/// document; otherwise the given range is sent. The version counter is bumped before the
	/// editor-document check, so a change that is dropped there still uses up a version. Example:
	/// the first change after opening sends version 1.
	/// </summary>
	public void ChangeDocument(string sourceFile, int startLine, int startColumn, int endLine, int endColumn, string text)
	{
        // Only the start values decide the mode; end line and column are used as passed.
        bool useCustomRange = startLine != -1 && startColumn != -1;

        sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return;

		if (!documentChangeCounts.TryGetValue(sourceFile, out int vernum))
			vernum = 0;

		documentChangeCounts[sourceFile] = ++vernum;

		if (DocumentManager.FindDocument(ToLocalPath(sourceFile)) == null)
			return;

		TextDocumentContentChangeEvent event_ = new TextDocumentContentChangeEvent()
		{
			Text = text,
            Range = useCustomRange ? new Range(new Position(startLine, startColumn), new Position(endLine, endColumn)) : null
        };

		client.TextDocument.DidChangeTextDocument(new DidChangeTextDocumentParams
		{
			TextDocument = new OptionalVersionedTextDocumentIdentifier()
			{
				Uri = sourceFile,
				Version = vernum
			},
			ContentChanges = new Container<TextDocumentContentChangeEvent>(event_)
		});
	}

	/// <summary>
	/// Returns null when the document is not open, the server has no hover provider, or the request
	/// throws, cancellation included.
	/// </summary>
	public async Task<Hover?> AsyncRequestHover(string sourceFile, int line, int column, CancellationToken cancellationToken)
	{
		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return null;

		if (client?.ServerSettings?.Capabilities?.HoverProvider == null)
			return null;

		try
		{
			var hover = await client.TextDocument.RequestHover(new HoverParams()
			{
				TextDocument = sourceFile,
				Position = (line, column)
			}, cancellationToken);

			return hover;
		}
		catch
		{
			// Something went wrong
			return null;
		}
	}

	/// <summary>
	/// Makes up to three attempts: a failure or cancellation moves to the next attempt and a
	/// success stops the loop. If all three fail, the result stays null and the converter returns
	/// null.
	/// </summary>
	public async Task<IReadOnlyList<TmTokenLine>?> AsyncRequestTokensFull(string sourceFile, CancellationToken cancelToken)
	{
		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return null;

		if (client?.ServerSettings?.Capabilities?.SemanticTokensProvider?.Full == null)
			return null;

		SemanticTokens? smResult = null;
		for (int i = 0; i < 3; i++)
		{
			try
			{
				smResult = await client.TextDocument.RequestSemanticTokensFull(new SemanticTokensParams()
				{
					TextDocument = sourceFile
				}, cancelToken);
			}
			catch
			{
                // Something went wrong
                continue;
			}
			break;
		}

		// A start line of 0 keeps every line from the top of the document.
		return ConvertSmTokensToTmTokens(smResult?.Data, 0);
	}

	/// <summary>
	/// Asks for everything from column 0 of startLine to the end of endLine (int.MaxValue as the
	/// end column). The first successful reply is converted with startLine, so the returned list
	/// begins at startLine. Null is returned after three failed attempts.
	/// </summary>
	public async Task<IReadOnlyList<TmTokenLine>?> AsyncRequestTokensRange(string sourceFile, int startLine, int endLine, CancellationToken cancelToken)
	{
		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return null;

		if (client?.ServerSettings?.Capabilities?.SemanticTokensProvider?.Range == null)
			return null;

		SemanticTokens? smResult;
		for (int i = 0; i < 3; i++)
		{
			try
			{
				smResult = await client.RequestSemanticTokensRange(new SemanticTokensRangeParams()
				{
					TextDocument = sourceFile,
					Range = new Range(new Position(startLine, 0), new Position(endLine, int.MaxValue))
				}, cancelToken);

				return ConvertSmTokensToTmTokens(smResult?.Data, startLine);
			}
			catch
			{
                // Something went wrong
                continue;
			}
		}

		return null;
	}

	/// <summary>
	/// Uses the editor's tab size with spaces and asks the server to insert a final newline and
	/// trim trailing whitespace. Exceptions from the request reach the caller.
	/// </summary>
	public async Task<OmniSharp.Extensions.LanguageServer.Protocol.Models.TextEditContainer?> AsyncRequestDocumentFormatting(string sourceFile)
	{
		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return null;

		if (client?.ServerSettings?.Capabilities?.DocumentFormattingProvider == null)
			return null;

		var result = await client.TextDocument.RequestDocumentFormatting(new DocumentFormattingParams()
		{
			TextDocument = sourceFile,
			Options = new FormattingOptions()
			{
                InsertFinalNewline = true,
                InsertSpaces = true,
                TabSize = TextEditorPanel.Options.TabSize,
                TrimFinalNewlines = true,
                TrimTrailingWhitespace = true
            }
		});

		return result;
	}

	/// <summary>
	/// Returns null when the document is not open, the server offers no folding ranges, or the
	/// request throws.
	/// </summary>
	public async Task<IEnumerable<OmniSharp.Extensions.LanguageServer.Protocol.Models.FoldingRange>?> AsyncRequestFoldingRange(string sourceFile, CancellationToken cancelToken)
	{
		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return null;

		if (client.ServerSettings?.Capabilities?.FoldingRangeProvider == null)
			return null;

		try
		{
			var result = await client.TextDocument.RequestFoldingRange(new FoldingRangeRequestParam()
			{
				TextDocument = sourceFile
			}, cancelToken);

			return result;
		}
		catch
		{
			// Something went wrong
			return null;
		}
	}

	/// <summary>
	/// Explicit invocation is reported as Invoked and anything else as TriggerCharacter, with
	/// triggerPhrase passed as the trigger character; failures give null.
	/// </summary>
	public async Task<CompletionList?> AsyncRequestCodeCompletion(string sourceFile, int line, int character, string? triggerPhrase, bool userInvoked, CancellationToken cancelToken)
	{
		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return null;

		if (client.ServerSettings.Capabilities?.CompletionProvider == null)
			return null;

		try
		{
			var result = await client.TextDocument.RequestCompletion(new CompletionParams()
			{
				TextDocument = sourceFile,
				Position = (line, character),
				Context = new CompletionContext()
				{
					TriggerCharacter = triggerPhrase,
					TriggerKind = userInvoked ? CompletionTriggerKind.Invoked : CompletionTriggerKind.TriggerCharacter
				}
			}, cancelToken);

			return result;
		}
		catch
		{
			// Something went wrong
			return null;
		}
	}
	
	/// <summary>
	/// A null item is returned unchanged, as is any item that already has documentation or detail
	/// text. Otherwise the server resolves it, and a failed resolve gives null rather than the
	/// unresolved item.
	/// </summary>
	public async Task<CompletionItem?> ResolveCompletionItem(CompletionItem item)
	{
		if (item == null)
			return item;

		// If they sent us documentation and detail values, no need to resolve anything
		if (item.Documentation != null || item.Detail != null)
			return item;

		try
		{
			var result = await client.TextDocument.ResolveCompletion(item);
			return result;
		}
		catch
		{
			// Something went wrong
			return null;
		}
	}

	/// <summary>
	/// The code action capability may be a boolean or an options object; false, or no value, gives
	/// null. Diagnostics stored for the document's asset are sent as context, only Refactor and
	/// QuickFix kinds are requested, and the range runs from column 0 of startLine to column 0 of
	/// endLine. The returned sequence is lazy, so FromCodeAction runs when the caller enumerates
	/// it.
	/// </summary>
	public async Task<IEnumerable<DocumentCodeAction>?> AsyncRequestCodeActions(string sourceFile, int startLine, int endLine, CancellationToken cancelToken)
	{
		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return null;

		var capability = client?.ServerSettings?.Capabilities.CodeActionProvider;
		if (capability == null || (capability.IsBool && !capability.Bool) || capability.RawValue == null)
			return null;

		// The URI is built from the remote path and handed to each DocumentCodeAction.
		var docUri = DocumentUri.FromFileSystemPath(sourceFile);
		var asset = LanguageManager.ResolveAssetFromPath(ToLocalPath(sourceFile));
		var diagnostics = asset != null && LanguageManager.Diagnostics.TryGetValue(asset, out var diaValue)
			? new Container<Diagnostic>(diaValue.Select(x => x.LspDiagnostic))
			: new Container<Diagnostic>();

		try
		{
			var result = await client.TextDocument.RequestCodeAction(new CodeActionParams()
			{
				TextDocument = sourceFile,
				Range = new Range(new Position(startLine, 0), new Position(endLine, 0)),
				Context = new()
				{
					Only = new(CodeActionKind.Refactor, CodeActionKind.QuickFix),
					Diagnostics = diagnostics
				}
			}, cancelToken);

			return result?.Select((x) => DocumentCodeAction.FromCodeAction(x, this, docUri))
				?.Where((x) => x != null);
		}
		catch
		{
			// Something went wrong
			return null;
		}
	}

	/// <summary>
	/// Actions that already carry an edit or a command are left alone. Resolution is requested only
	/// when the server's options set ResolveProvider; the reply replaces the wrapped action in
	/// place, and a failure leaves it unchanged.
	/// </summary>
	public async Task ResolveCodeAction(DocumentCodeAction codeAction, CancellationToken cancelToken)
	{
		if (codeAction == null)
			return;

		if (codeAction.Edit != null || codeAction.Command != null)
			return;

		// If there's no capability advertising that they can handle resolving actions later...why would we need this?
		var capability = client?.ServerSettings?.Capabilities.CodeActionProvider;
		if (capability == null || (capability.IsBool && !capability.Bool) || capability.RawValue == null)
			return;

		if (!capability.Value.ResolveProvider)
			return;

		try
		{
			var result = await client.TextDocument.ResolveCodeAction(codeAction.CodeAction, cancelToken);
			codeAction.CodeAction = result;
		}
		catch
		{
			// Something went wrong
		}
	}

	/// <summary>
	/// A null command is ignored. Every failure, a missing client included since the call sits
	/// inside the try, is swallowed, so callers that Wait on the task or ignore it never see an
	/// exception.
	/// </summary>
	public async Task ExecuteCommand(OmniSharp.Extensions.LanguageServer.Protocol.Models.Command? command)
	{
		if (command is null)
			return;

		try
		{
			await client.ExecuteCommand(command);
		}
		catch
		{
			// Something went wrong
		}
	}

	/// <summary>
	/// True only when the server advertises a command list containing the id; a missing client,
	/// settings or list gives false.
	/// </summary>
	public bool HasCommand(string id) => client?.Client?.ServerSettings?.Capabilities?.ExecuteCommandProvider?.Commands?.Contains(id) == true;

	/// <summary>
	/// Each known id tests the IsValue flag of one server capability; without server capabilities,
	/// or for an unknown id, the result is false.
	/// </summary>
	public bool HasCapability(string id)
	{
		if (client?.ServerSettings?.Capabilities == null)
			return false;

		if (id == CapabilityId_DocumentFormatting)
			return client.ServerSettings.Capabilities.DocumentFormattingProvider?.IsValue == true;

		if (id == CapabilityId_RequestDefinition)
			return client.ServerSettings.Capabilities.DefinitionProvider?.IsValue == true;
		
		if (id == CapabilityId_WorkspaceSymbols)
			return client.ServerSettings.Capabilities.WorkspaceSymbolProvider?.IsValue == true;
		
		if (id == CapabilityId_RenameIdentifier)
			return client.ServerSettings.Capabilities.RenameProvider?.IsValue == true;
		
		if (id == CapabilityId_DocumentSymbols)
			return client.ServerSettings.Capabilities.DocumentSymbolProvider?.IsValue == true;

		return false;
	}

	/// <summary>
	/// Only the first returned item is used. For it, a LocationLink is preferred over a plain
	/// Location. http, https and help URIs are kept as URI text, and other URIs are mapped to local
	/// paths. The start line, start column and end column are taken, with zeros when a link has no
	/// target range; any exception gives null.
	/// </summary>
	public async Task<DocumentDefinitionLink?> AsyncRequestDefinition(string sourceFile, int line, int column)
	{
		sourceFile = ToRemotePath(sourceFile);

		if (client.ServerSettings.Capabilities.DefinitionProvider == null)
			return null;

		try
		{
			var links = await client.RequestDefinition(new()
			{
				TextDocument = sourceFile,
				Position = (line, column)
			});

			// Select is lazy, so FirstOrDefault converts only the first item; if that item holds
			// neither form, the result is null.
			var result = links.Select((x) =>
			{
				if (x?.LocationLink is not null)
				{
					var linkVal = x.LocationLink;
					var uri = linkVal.TargetUri;
					string local = uri.Scheme == "http" || uri.Scheme == "https" || uri.Scheme == "help"
						? uri.ToString()!
						: ToLocalPath(uri.GetFileSystemPath());

					return new DocumentDefinitionLink(local, linkVal.TargetRange?.Start.Line ?? 0, linkVal.TargetRange?.Start.Character ?? 0, linkVal.TargetRange?.End.Character ?? 0);
				}

				if (x?.Location is not null)
				{
					var linkVal = x.Location;
					var uri = linkVal.Uri;
					string local = uri.Scheme == "http" || uri.Scheme == "https" || uri.Scheme == "help"
						? uri.ToString()!
						: ToLocalPath(uri.GetFileSystemPath());

					return new DocumentDefinitionLink(local, linkVal.Range.Start.Line, linkVal.Range.Start.Character, linkVal.Range.End.Character);
				}

				return null;
			}).FirstOrDefault();

			return result;
		}
		catch
		{
			return null;
		}
	}

	/// <summary>
	/// Returns null when the document is not open or the server has no symbol provider; exceptions
	/// from the request reach the caller.
	/// </summary>
	public async Task<SymbolInformationOrDocumentSymbolContainer?> AsyncRequestDocumentSymbols(string sourceFile, CancellationToken cancelToken)
	{
		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return null;

		if (client?.ServerSettings?.Capabilities?.DocumentSymbolProvider == null)
			return null;

		var result = await client.RequestDocumentSymbol(new DocumentSymbolParams()
		{
			TextDocument = sourceFile
		}, cancelToken);

		return result;
	}

	/// <summary>
	/// Needs no open document; returns null when the server has no workspace symbol provider.
	/// </summary>
	public async Task<IEnumerable<WorkspaceSymbol>?> AsyncRequestWorkspaceSymbols(string query)
	{
		if (client?.ServerSettings?.Capabilities?.WorkspaceSymbolProvider == null)
			return null;

		var result = await client.RequestWorkspaceSymbols(new WorkspaceSymbolParams()
		{
			Query = query
		});

		return result;
	}

	/// <summary>
	/// Returns the server's WorkspaceEdit without applying it; ApplyWorkspaceEdit performs that
	/// step.
	/// </summary>
	public async Task<WorkspaceEdit?> AsyncRequestRenameIdentifier(string sourceFile, int line, int column, string newIdentifier)
	{
		sourceFile = ToRemotePath(sourceFile);
		if (!openDocuments.Contains(sourceFile))
			return null;

		if (client?.ServerSettings?.Capabilities?.RenameProvider == null)
			return null;

		var result = await client.RequestRename(new RenameParams()
		{
			TextDocument = sourceFile,
			Position = (line, column),
			NewName = newIdentifier,
		});

		return result;
	}

	/// <summary>
	/// The path is converted but not checked against the open-document set; null when the server
	/// has no moniker provider.
	/// </summary>
	public async Task<IEnumerable<Moniker>?> AsyncRequestMonikers(string sourceFile, int line, int column)
	{
		sourceFile = ToRemotePath(sourceFile);

		if (client?.ServerSettings?.Capabilities?.MonikerProvider == null)
			return null;

		return await client.RequestMonikers(new()
		{
			TextDocument = sourceFile,
			Position = (line, column)
		});
	}

	/// <summary>
	/// Orders text edits from the end of the text backwards, so each one's positions still match the text as it was
	/// before any edit in the list; edits at the same position end up in the text in their given order.
	/// </summary>
	internal static IEnumerable<TextEdit> EndToStart(IEnumerable<TextEdit> _edits)
	{
		// Reversing first and then applying a stable descending sort gives ties in reverse order.
		// Edits B then C at the same spot are applied as C then B, so the text reads B followed by
		// C. Only start positions are compared.
		return Enumerable.Reverse(_edits).OrderByDescending(x => x.Range.Start.Line).ThenByDescending(x => x.Range.Start.Character);
	}

	/// <summary>
	/// Handles both shapes a WorkspaceEdit may take. In Changes, a file open in the editor is
	/// edited in its buffer, and any other file is read from disk, edited as a string and written
	/// back. In DocumentChanges, object resources take property commands, other documents are
	/// edited only when an editor panel is open for them, and create, delete and rename operations
	/// are logged and skipped.
	/// </summary>
	public void ApplyWorkspaceEdit(WorkspaceEdit? wsEdit)
	{
		if (wsEdit is null)
			return;

		// A first edit whose new text is exactly "$COMMAND$" makes the whole edit a no-op; the
		// first entry's default has a null value when Changes is empty.
		if (wsEdit.Changes?.FirstOrDefault().Value?.FirstOrDefault()?.NewText == "$COMMAND$")
			return;

		if (wsEdit.Changes != null)
			foreach (var changedFile in wsEdit.Changes)
			{
				TextEditorPanel? editor = null;
				string? contents = null;
				string sourcePath = ToLocalPath(changedFile.Key.GetFileSystemPath());

				var doc = DocumentManager.FindDocument(sourcePath);
				if (doc == null)
				{
					// When the file is not open, its text is read from disk through the callback
					// into contents.
					FileSystem.ReadText(sourcePath, (str, _) => contents = (string)str, null).wait();
				}
				else
				{
					editor = DocumentWorkspaceManager.FindEditor(doc.Link.Resource)?.GetPanelForAsset<TextEditorPanel>(doc.Link.Resource);
					contents = doc.Lines.ToString();
				}

				// No text means the file is skipped with a console warning while the remaining
				// files are still processed.
				if (contents == null)
				{
					StudioConsole.WriteLine("Workspace Edit - Warning - Unable to modify '" + sourcePath + "'");
					continue;
				}

				// An undo group is opened only when an editor panel was found; an open document
				// without a panel is edited with no undo group.
				var undoInfo = editor == null ? null : doc.Lines.BeginEdit(false, editor.Selection, editor.Cursor);

				foreach (var edit in EndToStart(changedFile.Value))
				{
					if (doc == null)
					{
						// For text from disk, a position that cannot be found (index -1) or a
						// range that ends before it starts makes the edit be skipped without
						// notice.
						int start = GetStringIndex(contents, edit.Range.Start.Line, edit.Range.Start.Character);
						int end = GetStringIndex(contents, edit.Range.End.Line, edit.Range.End.Character);
						if (start >= 0 && end >= start)
							contents = contents.Remove(start, end - start).Insert(start, edit.NewText ?? string.Empty);
						continue;
					}

					// An edit is applied as a delete followed by an insert at the range start.
					// Edits run from the end of the text backwards, so each one's positions still
					// match the text as it was before any edit in the list.
					if (edit.Range.Start != edit.Range.End)
					{
						doc.Lines.Delete(edit.Range.Start.Line, edit.Range.Start.Character, edit.Range.End.Line, edit.Range.End.Character);
					}
					if (!string.IsNullOrEmpty(edit.NewText))
					{
						doc.Lines.Insert2(edit.Range.Start.Line, edit.Range.Start.Character, edit.NewText);
					}
					// Edits run from the end backwards, so the cursor finishes at the end of the
					// earliest edit's range.
					editor?.Cursor.Set(edit.Range.End.Line, edit.Range.End.Character, eCursorMode.Line);
				}

				// Only files that were edited as strings are written back; open documents stay as
				// unsaved buffer changes.
				if (doc == null)
					FileSystem.WriteText(sourcePath, contents, eFileMode.Create).wait();

				undoInfo?.End();
			}

		if (wsEdit.DocumentChanges != null)
			foreach (var changedFile in wsEdit.DocumentChanges)
			{
				if (changedFile.TextDocumentEdit != null)
				{
					var res = LanguageManager.ResolveAssetFromPath(ToLocalPath(changedFile.TextDocumentEdit.TextDocument.Uri.GetFileSystemPath()));

					if (res is GMObject obj)
					{
						foreach (var edit in changedFile.TextDocumentEdit.Edits)
						{
							var text = edit.NewText;
							if (!string.IsNullOrEmpty(text))
							{
								// The text is split into a function part and an argument part:
								// "+property/hp:X" adds a variable named hp whose type is the
								// eObjectPropertyType member named X, and Enum.Parse throws when X
								// names no member. Other function names are ignored.
								var lex = text.Split('/');
								var func = lex[0];
								var args = lex[1].Split(':');
								if (func == "+property")
								{
									var prop = new GMObjectProperty() { parent = obj };
									obj.properties.Add(prop);
									// The change is raised before the name and type are assigned,
									// so listeners see the new property with its default values.
									obj.Throw_Change(nameof(GMObject.properties));
									prop.varName = args[0];
									prop.varType = Enum.Parse<MVCFormat.eObjectPropertyType>(args[1]);
								}
							}
						}
					}
					else
					{
						// With no editor panel open for the resource, this document's edits are
						// dropped.
						var editor = DocumentWorkspaceManager.FindEditor(res)?.GetPanelForAsset<TextEditorPanel>(res);
						if (editor != null)
						{
							var undoInfo = editor.Document.Lines.BeginEdit(false, editor.Selection, editor.Cursor);

							foreach (var edit in EndToStart(changedFile.TextDocumentEdit.Edits))
							{
								if (edit.Range.Start != edit.Range.End)
								{
									editor.Document.Lines.Delete(edit.Range.Start.Line, edit.Range.Start.Character, edit.Range.End.Line, edit.Range.End.Character);
								}
								if (!string.IsNullOrEmpty(edit.NewText))
								{
									editor.Document.Lines.Insert2(edit.Range.Start.Line, edit.Range.Start.Character, edit.NewText);
								}
							}
							
							undoInfo.End();
						}
					}
				}
				else if (changedFile.CreateFile != null)
				{
					StudioConsole.WriteLine("Code Action - Skipping file creation");
				}
				else if (changedFile.DeleteFile != null)
				{
					StudioConsole.WriteLine("Code Action - Skipping file deletion");
				}
				else if (changedFile.RenameFile != null)
				{
					StudioConsole.WriteLine("Code Action - Skipping file rename");
				}
			}
	}

	/// <summary>
	/// Serialised with JObject.FromObject into the DuplicateInto command arguments; a resource is
	/// identified by package or project link, relative path and name.
	/// </summary>
	public readonly record struct WireSerialiserFileId(string? PackageIdAndVersionLink, string ResourceRelPath, string ResourceName);
	public readonly record struct WireDuplicationItem(WireSerialiserFileId OriginalResource, string TargetFolderPath);
	public readonly record struct WireReplacementItem(WireSerialiserFileId Source, WireSerialiserFileId Destination);

	/// <summary>
	/// Expands macros first. With relative URIs and an open workspace, the result is relative to
	/// the workspace URI path with its leading character removed: a URI path of "/C:/proj" becomes
	/// "C:/proj", and "C:/proj/scripts/a.txt" then becomes scripts/a.txt with the platform's
	/// separators. Otherwise the full path is returned.
	/// </summary>
	private string ToRemotePath(string sourceFile)
	{
		sourceFile = MacroExpansion.Expand(sourceFile);
		if (workspaceRelativeUris && openWorkspace != null)
		{
			string path = openWorkspace.Uri.Path;
			return Path.GetRelativePath(path[1..(path.Length)], sourceFile);
		}

		return FileAPIPath.GetFullPath(sourceFile);
	}

	/// <summary>
	/// Puts a server path into the project-macro form. A leading '/' is treated as project-rooted
	/// and given the ${project_dir} prefix if collapsing did not supply it. A path that is not
	/// fully qualified is taken as relative to the project root. A lowercase "c:" drive letter, and
	/// only that one, is uppercased. The path is then made full and collapsed back to the macro
	/// form.
	/// </summary>
	public string ToLocalPath(string sourceFile)
	{
		if (sourceFile.StartsWith('/')) // project path
		{
			sourceFile = MacroExpansion.Collapse("project_dir", sourceFile);
			const string prefix = "${project_dir}";
			if (!sourceFile.StartsWith(prefix))
			{
				sourceFile = prefix + sourceFile;
			}
		}
		else if (!Path.IsPathFullyQualified(sourceFile)) // then it's a relative path to the project root
		{
			sourceFile = "${project_dir}/" + sourceFile;
		}
		else if (sourceFile.StartsWith("c:")) // normalise lowercase drive letter
		{
			sourceFile = "C" + sourceFile[1..sourceFile.Length];
		}

		// ok now we need to expand these paths into native paths...

		sourceFile = FileAPIPath.GetFullPath(sourceFile);

		sourceFile = MacroExpansion.Collapse("project_dir", sourceFile);
		return sourceFile;
	}

	/// <summary>
	/// Semantic token data comes in groups of five integers: line delta, column delta, length, type
	/// index and modifier bits. The column resets to 0 on each new line, and lines before startLine
	/// are counted but not emitted. Example with startLine 0: groups (0,4,3,..) and (1,2,5,..) give
	/// a token 4 to 7 on the first line and 2 to 7 on the second. Tokens with no scope still
	/// advance the column.
	/// </summary>
	private IReadOnlyList<TmTokenLine>? ConvertSmTokensToTmTokens(IReadOnlyList<int>? smTokens, int startLine)
	{
		if (smTokens == null)
			return null;

		int previousIndex = 0;
		int currentLine = 0;

		List<TmTokenLine> lines = new();
		var currentLineInfo = new TmTokenLine();

		for(int tokenIndex = 0; tokenIndex < smTokens.Count; tokenIndex += 5)
		{
			var lineShift = smTokens[tokenIndex + 0];
			var colShift = smTokens[tokenIndex + 1];
			var tknLength = smTokens[tokenIndex + 2];
			var tknType = smTokens[tokenIndex + 3];
			var tknMods = smTokens[tokenIndex + 4];

			var scopeStack = TranslateTokenTypeToThemeRule(tknType, tknMods);

			// First handle new lines...
			while (lineShift > 0)
			{
				if (currentLine >= startLine)
				{
					lines.Add(currentLineInfo);
					currentLineInfo = new TmTokenLine();
				}

				previousIndex = 0;
				lineShift--;
				currentLine++;
			}

			// Next handle the particular token
			previousIndex += colShift;
			if (scopeStack != null)
			{
				currentLineInfo.Add(new TmToken
				{
					StartIndex = previousIndex,
					EndIndex = previousIndex + tknLength,
					Scope = scopeStack
				});
			}
		}
		// The line being built is always added, so even empty data returns a list holding one
		// empty line.
		lines.Add(currentLineInfo);

		return lines;
	}

	private static readonly Dictionary<SemanticTokenModifier, string> SmModifierToTmScope = new() 
	{
		{ SemanticTokenModifier.Static, "storage.modifier.static" },
		{ SemanticTokenModifier.Deprecated, "invalid.deprecated" },
		{ SemanticTokenModifier.DefaultLibrary, "storage.modifier.builtin" },
		{ GmlSemanticTokenModifier.Global, "storage.modifier.global" }
	};

	/// <summary>
	/// The legends are cached on the first call that finds them, and null is returned when the
	/// server has none. A modifier is tested by finding its position in the modifier legend and
	/// checking that bit: with legend [static, deprecated, defaultLibrary], bits 5 (binary 101)
	/// mean Static and DefaultLibrary. The result is a base scope, optionally followed by one
	/// storage or deprecated scope; unmapped types give null.
	/// </summary>
	public IReadOnlyList<string>? TranslateTokenTypeToThemeRule(int tokenTypeIndex, int modifierIndex)
	{
		IReadOnlyCollection<string>? scopeStack = null;
		IReadOnlyList<string>? specialStorage = null;

		// First, we need to translate the index into it's legend type...

		if (cachedLegendTokenTypes == null)
		{
			var tknLegend = client?.ServerSettings?.Capabilities.SemanticTokensProvider?.Legend;
			if (tknLegend == null)
				return null;

			cachedLegendTokenTypes = tknLegend.TokenTypes.ToArray();
			cachedLegendTokenModifiers = tknLegend.TokenModifiers.ToArray();
		}

		bool HasModifier(SemanticTokenModifier smModifier) 
		{
			if (modifierIndex == 0 || cachedLegendTokenModifiers == null)
				return false;

			int realBitIndex = 0;
			foreach (var mod in cachedLegendTokenModifiers)
			{
				if (smModifier == mod)
					break;

				realBitIndex++;
			}
			
			return (modifierIndex & (1 << realBitIndex)) != 0;
		}

		var tkType = cachedLegendTokenTypes[tokenTypeIndex];

		if (tkType == SemanticTokenType.Keyword) scopeStack = new[] { "keyword.control" };
		else if (tkType == SemanticTokenType.String) scopeStack = new[] { "string.quoted.double" };
		else if (tkType == SemanticTokenType.Number) scopeStack = new[] { "constant.numeric" };
		else if (tkType == SemanticTokenType.Operator) scopeStack = new[] { "keyword.operator" };
		else if (tkType == SemanticTokenType.Type) scopeStack = new[] { "entity.name.asset" };
		else if (tkType == SemanticTokenType.Enum) scopeStack = new[] { "meta.enum" };
		else if (tkType == SemanticTokenType.EnumMember) scopeStack = new[] { "variable.other.enummember" };
		else if (tkType == SemanticTokenType.Function) scopeStack = HasModifier(SemanticTokenModifier.DefaultLibrary) ? new[] { "support.function" } : new[] { "entity.name.function" };
		else if (tkType == SemanticTokenType.Property) scopeStack = new[] { "variable.other.instance" };
		else if (tkType == SemanticTokenType.Macro) scopeStack = new[] { "entity.name.function.preprocessor" };
		else if (tkType == SemanticTokenType.Variable || tkType == SemanticTokenType.Property)
		{
			// Static wins over global; either adds a second storage scope and keeps the variable
			// base scope. DefaultLibrary or Unset replaces the base scope instead.
			if (HasModifier(SemanticTokenModifier.Static)) specialStorage = new[] { "storage.modifier.static" };
			else if (HasModifier(GmlSemanticTokenModifier.Global)) specialStorage = new[] { "storage.modifier.global" };
			else if (HasModifier(SemanticTokenModifier.DefaultLibrary)) scopeStack = new[] { "support.variable" };
			else if (HasModifier(GmlSemanticTokenModifier.Unset)) scopeStack = new[] { "variable.unset" };

			// With no modifier that sets a base scope, a variable gets the local-variable scope.
			scopeStack ??= new[] { tkType == SemanticTokenType.Variable ? "variable.other.local" : "variable.other.instance" };
		}
		else if (tkType == SemanticTokenType.Parameter) scopeStack = new[] { "variable.parameter" };
		else if (tkType == GmlSemanticTokenType.Constant) scopeStack = new[] { "support.constant" };

		if (scopeStack == null)
			return null;

		// Checked for every mapped type, and it replaces any storage scope chosen above as the
		// second entry.
		if (HasModifier(SemanticTokenModifier.Deprecated)) specialStorage = new[] { "invalid.deprecated" };

		return specialStorage != null
			? new[] { scopeStack.First(), specialStorage.First() }
			: new[] { scopeStack.First() };
	}

	/// <summary>
	/// Builds a configuration update only from the changed preference keys: a spelling preference
	/// sends Locale "US" or "GB", and runtime feed changes send the active runtime's folder and
	/// version plus the runnable platforms. Nothing is sent when no key matches.
	/// </summary>
	private void PreferencesManager_OnChange(List<string> changed)
	{
		Dictionary<string, object> config = new();

		if (changed.Any((x) => x.StartsWith("cloud.Languages.GML.ukusfunctions")))
		{
			var gmlPreferences = PreferencesManager.Get<GMLPreferences>();
			config["Locale"] = gmlPreferences.USSpelling ? "US" : "GB";
		}

		if (changed.Any((x) => x.StartsWith("machine.Runtime Feeds")))
		{
			var platforms = IDE.CurrentUser.GetAllRunnablePlatforms();
			var runtime = RuntimeEntry.Active;
			config["RuntimeDirectory"] = runtime.InstallFolder;
			config["RuntimeVersion"] = runtime.Version?.ToString();
			config["Platforms"] = platforms;
		}

		if (config.Count > 0)
			UpdateConfiguration(config);
	}

	/// <summary>
	/// Sends the new language under a single "Language" key.
	/// </summary>
	private void Language_OnChange(string language)
	{
		UpdateConfiguration(new Dictionary<string, object>()
		{
			["Language"] = language
		});
	}

	/// <summary>
	/// Sends the editor panel's FeatherSettings object under one key whenever any of its settings
	/// changes; the list of changed names is not used.
	/// </summary>
	private void FeatherSettings_OnChange(object _sender, IReadOnlyList<string> _changed)
	{
		UpdateConfiguration(new Dictionary<string, object>()
		{
			["Feather"] = TextEditorPanel.FeatherSettings
		});
	}

	/// <summary>
	/// Writes only when the provider config's log level is Trace, and then to both the log and the
	/// studio console.
	/// </summary>
	private void Trace(string message)
	{
		if (provider.Config.LogLevel == LogLevel.Trace)
		{
			Log.WriteLine(eLog.Verbose, message);
			StudioConsole.WriteLine("CLIENT :: TRACE :: " + message);
		}
	}

	/// <summary>
	/// Passes the provider config's level on to the client's logging builder.
	/// </summary>
	private void ConfigureLogging(ILoggingBuilder x) => x.SetMinimumLevel(provider.Config.LogLevel);
	
	/// <summary>
	/// Follows the progress stream for one server token. Begin remembers its title so later reports
	/// reuse it, and each update redraws the shared "LSP_Progress" bar on the next UI pass: a
	/// report of 45 shows 0.45. End drives the value to 1, which completes the bar and dispatches
	/// completion; MonikerCache is initialised as well. An error resets the bar to 0 and logs the
	/// message.
	/// </summary>
	private void OnWorkDoneProgressCreate(WorkDoneProgressCreateParams x)
	{
		if (x.Token is null)
			return;

		string? previousTitle = null;

		client.WorkDoneManager.Monitor(x.Token).Subscribe(
		(progress) =>
		{
			if (progress is WorkDoneProgressBegin begin)
			{
				_Update(begin.Title, begin.Percentage);
				return;
			}

			if (progress is WorkDoneProgressReport report)
			{
				_Update(null, report.Percentage);
				return;
			}

			if (progress is WorkDoneProgressEnd)
			{
				_Update(null, 100);
				MonikerCache.Initialize();
			}
		},
		(ex) =>
		{
			_Update(null, null);
			Log.WriteLine(eLog.Error, "LSP Progress Exception: " + ex.Message);
		});

		void _Update(string? title, int? percentage)
		{
			if (title is not null)
				previousTitle = title;

			WindowManager.OnPreProcess.DoOnce(PreProcessAction);

			void PreProcessAction(TimeSpan _)
			{
				// A null percentage counts as 0, and reaching 1 or more completes the bar instead
				// of updating it.
				var value = (percentage ?? 0) / 100f;
				if (value >= 1f)
				{
					IDE.WindowManager.CompleteProgressBar("LSP_Progress", false);
					LanguageManager.DispatchWorkProgressComplete();
					return;
				}

				IDE.WindowManager.UpdateProgressBar("LSP_Progress", value, true, title ?? previousTitle);
			}
		}
	}

	/// <summary>
	/// Blocks the server's request thread until the UI pass has applied the edit or 30 seconds have
	/// passed. An exception thrown while applying is returned as Applied false with its message.
	/// </summary>
	private Task<ApplyWorkspaceEditResponse> OnApplyWorkspaceEdit(ApplyWorkspaceEditParams request)
	{
		Exception? occurredException = null;
		AutoResetEvent semaphore = new(false);

		WindowManager.OnPreProcess.DoOnce((_) => {
			try
			{
				ApplyWorkspaceEdit(request.Edit);
			}
			catch (Exception ex)
			{
				occurredException = ex;
			}
			semaphore.Set();
		});

		semaphore.WaitOne(30000);

		return Task.FromResult(new ApplyWorkspaceEditResponse()
		{
			Applied = occurredException == null,
			FailureReason = occurredException?.Message
		});
	}

	/// <summary>
	/// Maps the URI to a local path and wraps each diagnostic with that path; a null list is
	/// dispatched as an empty list.
	/// </summary>
	private void OnPublishDiagnostics(PublishDiagnosticsParams request)
	{
		string sourceFile = ToLocalPath(request.Uri.GetFileSystemPath());
		var diagsList = request.Diagnostics == null ? new List<DocumentDiagnostic>() : request.Diagnostics.Select(x => new DocumentDiagnostic(x, sourceFile)).ToList();

		LanguageManager.DispatchPublishDiagnostics(sourceFile, diagsList);
	}

	internal static int GetStringIndex(string str, int line, int column)
	{
		if (str is null)
		{
			return -1;
		}

		const char NewLine = '\n';

		int indexInString = 0;

		while (line-- > 0)
		{
			indexInString = str.IndexOf(NewLine, indexInString);
			if (indexInString == -1)
				return -1;

			indexInString++;
		}

		return Math.Min(str.Length, indexInString + column);
	}
}
