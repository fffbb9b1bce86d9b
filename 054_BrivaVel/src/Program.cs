using BrivaVel.Handlers;
using BrivaVel.Services;
using BrivaVel.Utility;
using DalroMex.Feather.Config;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using OmniSharp.Extensions.LanguageServer.Server;

namespace BrivaVel;

/// <summary>
/// The language server's start: LSP over stdin/stdout. The client's initialization options are the
/// ClientConfiguration; the workspace folder's project loads before the initialize answer.
/// </summary>
public static class Program
{
    public static async Task Main()
    {
        // the protocol owns stdout; anything else printed goes to stderr
        Stream output = Console.OpenStandardOutput();
        Console.SetOut(Console.Error);
        FeatherService feather = null;

        var server = await LanguageServer.From(options => options
            .WithInput(Console.OpenStandardInput())
            .WithOutput(output)
            .WithServices(services => services.AddSingleton<GMProjectService>().AddSingleton<FeatherService>())
            .WithHandler<TextDocumentHandler>()
            .WithHandler<WorkspaceChangeHandler>()
            .WithHandler<DidCreateFileHandler>()
            .WithHandler<DidDeleteFileHandler>()
            .WithHandler<DidRenameFileHandler>()
            .WithHandler<DidChangeWatchedFilesHandler>()
            .WithHandler<HoverHandler>()
            .WithHandler<DefinitionHandler>()
            .WithHandler<RenameHandler>()
            .WithHandler<SemanticTokensHandler>()
            .WithHandler<DocumentSymbolHandler>()
            .WithHandler<WorkspaceSymbolsHandler>()
            .WithHandler<ExecuteCommandHandler>()
            .WithHandler<MonikersHandler>()
            .OnInitialized(async (server, request, response, cancellationToken) =>
            {
                var config = (request.InitializationOptions as JToken)?.ToObject<ClientConfiguration>() ?? new ClientConfiguration();
                config.Feather ??= new FeatherSettings();
                config.InitializationParameters = request;
                // Feather first: it subscribes to the project service's OnProjectLoaded
                feather = server.GetRequiredService<FeatherService>();
                feather.Initialize(server, config);
                await server.GetRequiredService<GMProjectService>().Initialize(server, config);
            })
            .OnDidChangeConfiguration(async (request, cancellationToken) =>
            {
                // the client's settings changed (the same keys as its initialization options)
                if (feather != null && (request.Settings as JToken)?.ToObject<ClientConfiguration>() is { } config)
                    await feather.OnConfigChanged(config).ConfigureAwait(false);
            })).ConfigureAwait(false);

        ParentProcessMonitor.Initialize();
        await server.WaitForExit.ConfigureAwait(false);
    }
}
