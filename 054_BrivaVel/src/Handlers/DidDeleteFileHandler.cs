using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaVel.Services;
using MediatR;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;

namespace BrivaVel.Handlers
{
    public sealed class DidDeleteFileHandler : DidDeleteFileHandlerBase
    {
        /// <summary>
        /// Receives each deleted file through OnFileDeleted.
        /// </summary>
        private readonly GMProjectService gmProjectService;

        private readonly FeatherService feather;

        private readonly ILanguageServerConfiguration config;

        private readonly ILanguageServerFacade facade;


        public DidDeleteFileHandler(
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

        public override async Task<Unit> Handle(DidDeleteFileParams request, CancellationToken cancellationToken)
        {
            // Deletions reported during startup wait here until Feather is ready.
            await feather.AsyncWaitForInitialization(cancellationToken).ConfigureAwait(false);

            foreach (var fileDelete in request.Files)
            {
                var file = new System.Uri(FileUri, fileDelete.Uri);
                gmProjectService.OnFileDeleted(file);
            }

            return Unit.Value;
        }

        /// <summary>
        /// Uses the same filter as the create handler, so files created and deleted under the same
        /// glob are both seen.
        /// </summary>
        protected override DidDeleteFileRegistrationOptions CreateRegistrationOptions(FileOperationsWorkspaceClientCapabilities capability, ClientCapabilities clientCapabilities)
            => new DidDeleteFileRegistrationOptions
            {
                Filters = new Container<FileOperationFilter>(new FileOperationFilter
                {
                    Pattern = new FileOperationPattern
                    {
                        Glob = "**/*.gml",
                        Matches = FileOperationPatternKind.File,
                        Options = new FileOperationPatternOptions
                        {
                            IgnoreCase = true,
                        },
                    },
                }),
            };

        /// <summary>
        /// Base for resolving reported file URIs, built once and shared by all requests.
        /// </summary>
        private static readonly System.Uri FileUri = new System.Uri("file://");
    }
}
