/*
 * Registers for workspace/didRenameFiles notifications on .gml files, matching files only, not
 * folders, and ignoring case. Each notification waits for Feather to finish initializing and then
 * completes with MediatR's Unit, the notification's empty reply. The filter matches the create and
 * delete handlers, so the same set of .gml files is covered for every file operation.
 */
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
    public sealed class DidRenameFileHandler : DidRenameFileHandlerBase
    {
        private readonly GMProjectService gmProjectService;

        private readonly FeatherService feather;

        private readonly ILanguageServerConfiguration config;

        private readonly ILanguageServerFacade facade;


        public DidRenameFileHandler(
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

        public override async Task<Unit> Handle(DidRenameFileParams request, CancellationToken cancellationToken)
        {
            // Awaits Feather's initialization with the request's cancellation token, so a
            // cancelled request ends here.
            await feather.AsyncWaitForInitialization(cancellationToken).ConfigureAwait(false);

            return Unit.Value;
        }

        /// <summary>
        /// Same glob, file-only match and case-insensitive option as the create and delete
        /// registrations.
        /// </summary>
        protected override DidRenameFileRegistrationOptions CreateRegistrationOptions(FileOperationsWorkspaceClientCapabilities capability, ClientCapabilities clientCapabilities)
            => new DidRenameFileRegistrationOptions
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
    }
}
