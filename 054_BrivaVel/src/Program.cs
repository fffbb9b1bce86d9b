using BrivaVel.Handlers;
using BrivaVel.Services;
using BrivaVel.Utility;
using DalroMex.Feather.Config;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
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
                server.GetRequiredService<FeatherService>().Initialize(server, config);
                await server.GetRequiredService<GMProjectService>().Initialize(server, config);
            })).ConfigureAwait(false);

        ParentProcessMonitor.Initialize();
        await server.WaitForExit.ConfigureAwait(false);
    }
}
