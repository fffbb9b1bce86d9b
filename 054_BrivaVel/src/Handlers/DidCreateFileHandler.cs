using System;
using System.Threading;
using System.Threading.Tasks;
using BrivaVel.Services;
using MediatR;
using DalroMex.Feather.GML.Parser;
using DalroMex.Feather.Rule.Compiler;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using SolbeTec.Resources;

namespace BrivaVel.Handlers
{
    public sealed class DidCreateFileHandler : DidCreateFileHandlerBase
    {
        /// <summary>
        /// Receives each created file through OnFileCreated.
        /// </summary>
        private readonly GMProjectService gmProjectService;

        private readonly FeatherService feather;

        private readonly ILanguageServerConfiguration config;

        private readonly ILanguageServerFacade facade;


        public DidCreateFileHandler(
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

        public override async Task<Unit> Handle(DidCreateFileParams request, CancellationToken cancellationToken)
        {
            // Waits until Feather is ready before the project service hears about new files.
            await feather.AsyncWaitForInitialization(cancellationToken).ConfigureAwait(false);

            foreach (var fileCreate in request.Files)
            {
                var file = new System.Uri(FileUri, fileCreate.Uri);
                gmProjectService.OnFileCreated(file);
            }

            return Unit.Value;
        }

        /// <summary>
        /// Matches = File excludes folders, and IgnoreCase lets upper- or mixed-case .GML
        /// extensions match too.
        /// </summary>
        protected override DidCreateFileRegistrationOptions CreateRegistrationOptions(FileOperationsWorkspaceClientCapabilities capability, ClientCapabilities clientCapabilities)
            => new DidCreateFileRegistrationOptions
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
        /// Base for resolving reported file URIs; it is static, so it is built once for all
        /// requests.
        /// </summary>
        private static readonly System.Uri FileUri = new System.Uri("file://");
    }
}
