using System.Threading;
using System.Threading.Tasks;
using BrivaVel.Services;
using MediatR;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;

using FileSystemWatcher = OmniSharp.Extensions.LanguageServer.Protocol.Models.FileSystemWatcher;

namespace BrivaVel.Handlers
{
    public sealed class DidChangeWatchedFilesHandler : DidChangeWatchedFilesHandlerBase
    {
        private readonly GMProjectService gmProjectService;

        private readonly FeatherService feather;

        private readonly ILanguageServerConfiguration config;

        private readonly ILanguageServerFacade facade;


        public DidChangeWatchedFilesHandler(
            GMProjectService gmProjectService,
            FeatherService feather,
            ILanguageServerConfiguration config,
            ILanguageServerFacade facade
        )
        {
            this.gmProjectService = gmProjectService;
            this.feather = feather;
            this.config = config;
            this.facade = facade;
        }

        public override async Task<Unit> Handle(DidChangeWatchedFilesParams request, CancellationToken cancellationToken)
        {
            // Notifications that arrive during startup stay pending here until Feather's
            // initialization completes or the token is cancelled.
            await feather.AsyncWaitForInitialization(cancellationToken).ConfigureAwait(false);

            foreach (var change in request.Changes)
            {
            }

            // Unit.Value is MediatR's void-like result, and nothing is sent back to the client.
            return Unit.Value;
        }

        /// <summary>
        /// Kind is a flag set, so this one watcher covers creation, change and deletion together
        /// for every .gml path.
        /// </summary>
        protected override DidChangeWatchedFilesRegistrationOptions CreateRegistrationOptions(DidChangeWatchedFilesCapability capability, ClientCapabilities clientCapabilities)
            => new DidChangeWatchedFilesRegistrationOptions
            {
                Watchers = new Container<FileSystemWatcher>(new FileSystemWatcher
                {
                    GlobPattern = "**/*.gml",
                    Kind = WatchKind.Create | WatchKind.Delete | WatchKind.Change,
                }),
            };
    }
}
