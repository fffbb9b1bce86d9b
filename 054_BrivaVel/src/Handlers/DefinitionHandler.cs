using System;
using System.Threading;
using System.Threading.Tasks;
using Feather.Logic;
using BrivaVel.Services;
using DalroMex.Feather;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.Rule.Compiler;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using SolbeTec.Plugins.Feather.Utility;
using SolbeTec.Resources;

namespace BrivaVel.Handlers
{
    public sealed class DefinitionHandler : DefinitionHandlerBase
    {
        /// <summary>
        /// Maps the request URI to a project resource, and in ResolveAssetUri maps resources back
        /// to document paths.
        /// </summary>
        private readonly GMProjectService gmProjectService;

        /// <summary>
        /// Supplies the parsed project: a context per asset and the macro table. It is awaited
        /// before any of these are read.
        /// </summary>
        private readonly FeatherService feather;

        private readonly ILanguageServerConfiguration config;

        private readonly ILanguageServerFacade facade;


        public DefinitionHandler(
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

        public override async Task<LocationOrLocationLinks?> Handle(DefinitionParams request, CancellationToken cancellationToken)
        {
            // Every lookup below depends on Feather's project data, so the handler waits for
            // initialization first and passes the request's cancellation token through.
            await feather.AsyncWaitForInitialization(cancellationToken).ConfigureAwait(false);

            // A URI that matches no known resource gives an empty result rather than an error.
            var asset = await gmProjectService.ResolveResourceViaUriAsync(request.TextDocument.Uri);

            if (asset is null)
            {
                return EmptyLinks;
            }

            // If Project is null, the null-conditional makes this null and the request ends here.
            // Getting past this check therefore means Project is non-null, which the unguarded
            // Macros access below relies on.
            var nullableContext = feather.Project?.Contexts[asset];
            if (nullableContext is null)
            {
                return EmptyLinks;
            }

            string? text;
            char   quoteChar;
            int    quoteStartIndex;

            // LSP positions are zero-based. They go unchanged into the context lookup and the
            // keyword range.
            int line = request.Position.Line;
            int column = request.Position.Character;
            nullableContext.GetExpressionAtPosition(line, column, out text, out quoteChar, out quoteStartIndex);
            // Missing or whitespace-only text leaves nothing to look up.
            if (string.IsNullOrWhiteSpace(text))
            {
                return EmptyLinks;
            }

            if (Tokenizer.IsKeyword(text))
            {
                return LocationOrLocationLinks.From(new LocationOrLocationLink[]
                    {
                        new LocationLink
                        {
                            TargetUri = "help://" + text,
                            TargetRange = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(line, column, line, column + text.Length),
                        },
                    }
                );
            }

            // Macros are checked before variables, so a macro shadows a variable of the same name.
            // A macro without a name token falls through to variable resolution.
            if (feather.Project.Macros.TryGetValue(text, out var macro) && (macro.NameToken is not null))
            {
                string assetUri = ResolveAssetUri(macro.NameToken.Resource);
                int lineNumber = macro.NameToken.Line - 1;
                int columnNumber = macro.NameToken.Column - 1;

                return LocationOrLocationLinks.From(new LocationOrLocationLink[]
                    {
                        new LocationLink
                        {
                            TargetUri = assetUri,
                            TargetRange = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(lineNumber, columnNumber, lineNumber, columnNumber + macro.NameToken.Value.Length),
                        },
                    }
                );
            }

            // The out parameters overwrite oldScope's starting value. The result is the innermost
            // scope at the cursor plus the enclosing construct, whose containers are checked below
            // for the event_inherited case.
            ResourceContext? oldScope = nullableContext;
            ResourceContext? constructWrapper = null;
            ContextUtility.ResolveContextAtPosition(nullableContext, line, column, out oldScope, out constructWrapper, out var constructParent);
            // Item1 is the resolved variable, or null when the text matches nothing in those
            // scopes.
            var variable = ContextUtility.ResolveVariableFromPath(text, oldScope, constructWrapper, constructParent);
            if (variable.Item1 is not null)
            {
                var token = variable.Item1.Token;
                var type = variable.Item1.Type;

                LocationLink item;
                if (type.Type == eGmlType.Asset)
                {
                    if (ProjectAssetCache.TryGetValue(variable.Item1.Identifier, out var resource))
                    {
                        item = new LocationLink
                        {
                            TargetUri = ResolveAssetUri(resource),
                        };
                    } else {
                        item = new LocationLink
                        {
                            TargetUri = "help://" + variable.Item1.Identifier,
                        };
                    }
                }
                else if (type.Type == eGmlType.Identifier && type.Specifier == "event_inherited")
                {
                    // event_inherited points at the same event in an ancestor object. That needs
                    // an owning object, an event scope and a parent object; without all three
                    // there is nothing to link.
                    if (constructWrapper?.Container is not GMObject gmObject || oldScope?.Container is not GMEvent gmEvent || gmObject.parentObjectId is null)
                    {
                        return EmptyLinks;
                    }

                    item = null;
                    // Walks up the parent chain and stops at the nearest ancestor that has an
                    // event with the same type, number and collision object. Ancestors without
                    // that event are skipped.
                    for (GMObject parent = gmObject.parentObjectId; parent is not null; parent = parent.parentObjectId)
                    {
                        var parentEvent = parent.FindEvent(gmEvent.eventType, gmEvent.eventNum, gmEvent.collisionObjectId);
                        if (parentEvent is not null)
                        {
                            item = new LocationLink
                            {
                                TargetUri = ResolveAssetUri(parentEvent),
                            };
                            break;
                        }
                    }

                    // No ancestor defines the event.
                    if (item is null)
                    {
                        return EmptyLinks;
                    }
                }
                else if (token is null)
                {
                    item = new LocationLink
                    {
                        TargetUri = "help://" + variable.Item1.Identifier,
                    };
                }
                else
                {
                    if (variable.Item1.Type.Type == eGmlType.Identifier)
                    {
                        // An identifier whose type context carries a documentation URL links to
                        // that trimmed URL instead of to source, and returns at once.
                        if (!string.IsNullOrEmpty(variable.Item1.Type.Context?.Meta.Documentation.Url))
                        {
                            item = new LocationLink
                            {
                                TargetUri = variable.Item1.Type.Context.Meta.Documentation.Url.Trim(),
                            };
                            return LocationOrLocationLinks.From(new LocationOrLocationLink[] { item });
                        }
                    }

                    // Otherwise link to the declaring token. The range covers the identifier's
                    // length from the token's column once it is shifted to zero-based.
                    string assetUri = ResolveAssetUri(token.Resource);
                    int lineNumber = token.Line - 1;
                    int columnNumber = token.Column - 1;
                    item = new LocationLink
                    {
                        TargetUri = assetUri,
                        TargetRange = new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(lineNumber, columnNumber, lineNumber, columnNumber + variable.Item1.Identifier.Length),
                    };
                }

                return LocationOrLocationLinks.From(new LocationOrLocationLink[] { item });
            }

            return EmptyLinks;
        }

        /// <summary>
        /// A single shared instance, returned by every path that finds no target.
        /// </summary>
        private static readonly LocationOrLocationLinks EmptyLinks = new LocationOrLocationLinks();

        protected override DefinitionRegistrationOptions CreateRegistrationOptions(DefinitionCapability capability, ClientCapabilities clientCapabilities) =>
            new DefinitionRegistrationOptions
            {
                DocumentSelector = new TextDocumentSelector(new TextDocumentFilter { Pattern = "**/*.gml" }),
            };

        /// <summary>
        /// Events are stored as code files under the project folder, so their path is built from
        /// the .yyp location, the event directory and the code path; a script goes to its code
        /// file, and every other asset to its own file in its project's folder.
        /// </summary>
        private string ResolveAssetUri(SolbeTec.Resources.ResourceBase asset)
        {
            if (asset is SolbeTec.Resources.GMEvent gmEvent)
            {
                // Not sure the concept of an event code file translates to other project types
                string fileName = SolbeTec.Resources.FileIO.FolderName(gmEvent.project.pathToYYP);
                return SolbeTec.Resources.FileIO.PathCombine(fileName, gmEvent.GetDirectory(), gmEvent.GetCodePath());
            }

            // A path known to GMProjectService wins. Otherwise the path is built from the project
            // folder and the asset's hosted file path.
            return gmProjectService.GetDocumentPath(asset) ?? SolbeTec.Resources.FileIO.PathCombine(asset.project.pathToProjectFolder, asset.GetHostedFilePath());
        }
    }
}
