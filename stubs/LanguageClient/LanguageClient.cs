// Stands in for LanguageClient of the language-server client package (not served): a client of a
// language server on a pair of streams. PreInit takes the options (the served protocol package's
// LanguageClientOptions); Initialize starts the JSON-RPC connection on them (the served JsonRpcServer,
// requests, answers and notifications both ways over the streams, the options' handlers answering the
// server's own), sends `initialize` with the options' capabilities, client info, root, trace and
// initialization options and the open workspace folders, sends `initialized` and keeps the answer as
// ServerSettings; Shutdown sends `shutdown` (the protocol package's SendExit then sends `exit`). The protocol package's generated extension methods (RequestHover,
// DidOpenTextDocument, ExecuteCommand...) send through it and its TextDocument/Workspace/... facades.
using MediatR;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.JsonRpc;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.WorkDone;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Progress;
using OmniSharp.Extensions.LanguageServer.Protocol.Serialization;

namespace OmniSharp.Extensions.LanguageServer.Client;

public class LanguageClient : ILanguageClient
{
    private readonly LanguageClientOptions options;
    private readonly ProgressManager progressManager;
    private readonly WorkDoneManager workDoneManager;
    private readonly WorkspaceFoldersManager workspaceFoldersManager;
    private readonly LanguageClientFacade facade;
    private JsonRpcServer? connection;

    internal LspSerializer Serializer => options.Serializer;

    private LanguageClient(LanguageClientOptions options)
    {
        this.options = options;
        progressManager = new ProgressManager(this);
        workDoneManager = new WorkDoneManager(progressManager);
        workspaceFoldersManager = new WorkspaceFoldersManager(this);
        facade = new LanguageClientFacade(this);
    }

    /// <summary>A client on the options configure sets; nothing is sent before Initialize.</summary>
    public static LanguageClient PreInit(Action<LanguageClientOptions> configure)
    {
        var options = new LanguageClientOptions();
        configure(options);
        return new LanguageClient(options);
    }

    public InitializeParams ClientSettings { get; private set; } = null!;

    /// <summary>The server's answer to `initialize` (its capabilities and info); null before.</summary>
    public InitializeResult ServerSettings { get; private set; } = null!;

    public IProgressManager ProgressManager => progressManager;
    public IClientWorkDoneManager WorkDoneManager => workDoneManager;
    public ILanguageClientWorkspaceFoldersManager WorkspaceFoldersManager => workspaceFoldersManager;
    public IRegistrationManager RegistrationManager => throw new NotSupportedException("The client announces no dynamic registration.");
    public IServiceProvider Services => Connection;

    public ITextDocumentLanguageClient TextDocument => facade;
    public INotebookDocumentLanguageClient NotebookDocument => facade;
    public IClientLanguageClient Client => facade;
    public IGeneralLanguageClient General => facade;
    public IWindowLanguageClient Window => facade;
    public IWorkspaceLanguageClient Workspace => facade;

    private JsonRpcServer Connection => connection ?? throw new InvalidOperationException("The language client is not initialized.");

    public async Task Initialize(CancellationToken token)
    {
        // The options' switches for workspace folders and server-created progress are announced
        // in the capabilities.
        var capabilities = options.ClientCapabilities ??= new ClientCapabilities();
        if (options.WorkspaceFolders)
            (capabilities.Workspace ??= new WorkspaceClientCapabilities()).WorkspaceFolders = true;
        if (options.ProgressTokens)
            (capabilities.Window ??= new WindowClientCapabilities()).WorkDoneProgress = true;
        Serializer.SetClientCapabilities(capabilities);

        var rpc = new JsonRpcServerOptions
        {
            Input = options.Input,
            Output = options.Output,
            Serializer = Serializer,
            LoggerFactory = options.LoggerFactory,
            Services = options.Services,
            MaximumRequestTimeout = options.MaximumRequestTimeout,
        };
        rpc.WithAssemblies(options.Assemblies);
        foreach (var handler in options.Handlers)
            rpc.Handlers.Add(handler);
        rpc.AddHandler("$/progress", progressManager);
        rpc.AddHandler("workspace/workspaceFolders", workspaceFoldersManager);

        connection = JsonRpcServer.Create(rpc);
        await connection.Initialize(token).ConfigureAwait(false);

        ClientSettings = new InitializeParams
        {
            ProcessId = Environment.ProcessId,
            ClientInfo = options.ClientInfo,
            RootUri = options.RootUri,
            RootPath = options.RootPath,
            InitializationOptions = options.InitializationOptions,
            Capabilities = capabilities,
            Trace = options.Trace,
            WorkspaceFolders = new Container<WorkspaceFolder>(workspaceFoldersManager.CurrentWorkspaceFolders),
        };
        var serverSettings = await connection.SendRequest(ClientSettings, token).ConfigureAwait(false);
        Serializer.SetServerCapabilities(serverSettings.Capabilities);
        workDoneManager.Initialize(capabilities.Window);
        connection.SendNotification(new InitializedParams());
        ServerSettings = serverSettings;
    }

    /// <summary>Asks the server to shut down and waits for its answer; `exit` is sent apart.</summary>
    public Task Shutdown() => Connection.SendRequest("shutdown").ReturningVoid(CancellationToken.None);

    public void SendNotification(string method) => Connection.SendNotification(method);
    public void SendNotification<T>(string method, T @params) => Connection.SendNotification(method, @params);
    public void SendNotification(IRequest request) => Connection.SendNotification(request);
    public IResponseRouterReturns SendRequest<T>(string method, T @params) => Connection.SendRequest(method, @params);
    public IResponseRouterReturns SendRequest(string method) => Connection.SendRequest(method);
    public Task<TResponse> SendRequest<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken) => Connection.SendRequest(request, cancellationToken);
    public bool TryGetRequest(long id, out string method, out TaskCompletionSource<JToken> pendingTask) => ((IResponseRouter)Connection).TryGetRequest(id, out method, out pendingTask);
    public object? GetService(Type serviceType) => ((IServiceProvider)Connection).GetService(serviceType);

    public IDisposable Register(Action<ILanguageClientRegistry> registryAction)
        => throw new NotSupportedException("Handlers are added on the options, before Initialize.");

    public void Dispose() => connection?.Dispose();
}

/// <summary>The client seen as its text document, workspace, window, general, client and notebook
/// parts, on which the protocol package's extension methods of each part are called.</summary>
internal sealed class LanguageClientFacade : ITextDocumentLanguageClient, IWorkspaceLanguageClient, IWindowLanguageClient, IGeneralLanguageClient, IClientLanguageClient, INotebookDocumentLanguageClient
{
    private readonly LanguageClient client;

    public LanguageClientFacade(LanguageClient client) => this.client = client;

    public IProgressManager ProgressManager => client.ProgressManager;
    public InitializeParams ClientSettings => client.ClientSettings;
    public InitializeResult ServerSettings => client.ServerSettings;

    public void SendNotification(string method) => client.SendNotification(method);
    public void SendNotification<T>(string method, T @params) => client.SendNotification(method, @params);
    public void SendNotification(IRequest request) => client.SendNotification(request);
    public IResponseRouterReturns SendRequest<T>(string method, T @params) => client.SendRequest(method, @params);
    public IResponseRouterReturns SendRequest(string method) => client.SendRequest(method);
    public Task<TResponse> SendRequest<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken) => client.SendRequest(request, cancellationToken);
    public bool TryGetRequest(long id, out string method, out TaskCompletionSource<JToken> pendingTask) => client.TryGetRequest(id, out method, out pendingTask);
    public object? GetService(Type serviceType) => client.GetService(serviceType);
}
