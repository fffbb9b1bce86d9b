using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaVel.Services;
using DalroMex.Feather;
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.Rule.Compiler;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using SolbeTec.Plugins.Feather.Utility;
using SolbeTec.Resources;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace BrivaVel.Handlers
{
    public sealed class WorkspaceSymbolsHandler : WorkspaceSymbolsHandlerBase
    {
        private readonly GMProjectService gmProjectService;
        private readonly FeatherService feather;
        private readonly ILanguageServerConfiguration config;
        private readonly ILanguageServerFacade facade;

        public WorkspaceSymbolsHandler(GMProjectService gmProjectService, FeatherService feather, ILanguageServerConfiguration config, ILanguageServerFacade facade)
        {
            this.gmProjectService = gmProjectService;
            this.feather = feather;
            this.config = config;
            this.facade = facade;
        }

        private static readonly Container<WorkspaceSymbol> EmptySymbols = new Container<WorkspaceSymbol>();

        public override async Task<Container<WorkspaceSymbol>?> Handle(WorkspaceSymbolParams request, CancellationToken cancellationToken)
        {
            // Waits for the Feather runtime to finish initializing, so the project and its
            // contexts exist before they are read below.
            await feather.AsyncWaitForInitialization(cancellationToken).ConfigureAwait(false);
            // An empty or whitespace query, or a runtime with no loaded project, gives an empty
            // result rather than an error.
            if (string.IsNullOrWhiteSpace(request.Query) || FeatherRuntime.Project is null)
            {
                return EmptySymbols;
            }

            if (request.Query.StartsWith("file://")) // The request contained the cursor location
            {
                // The location form is uri@line:column. A URI holding a second '@' splits into
                // more than two parts and is rejected here.
                var split = request.Query.Split('@');
                // If the split isn't right, it's a bad request.
                if (split.Length != 2)
                {
                    return EmptySymbols;
                }
                var docUri = split[0];
                var locationSplit = split[1].Split(':');
                // int.Parse throws on a non-numeric line or column, and a missing ':' makes
                // locationSplit[1] throw, so only the '@' count is guarded.
                var cursorLine = int.Parse(locationSplit[0]);
                var cursorColumn = int.Parse(locationSplit[1]);
                return await ResolveFromLocationQuery(docUri, cursorLine, cursorColumn);
            }

            return ResolveFromStringQuery(request.Query);
        }

        /// <summary>
        /// Reuses the symbol request to answer find-all-references for the variable under the
        /// cursor, so no separate resolution path is needed.
        /// </summary>
        private async Task<Container<WorkspaceSymbol>> ResolveFromLocationQuery(string docUri, int cursorLine, int cursorColumn)
        {
            //@Hack: we're not actually checking the text provided in the workspace symbol resolver.
            //       we're resolving variable definitions and such at the location of the cursor provided.
            //       commonly, when using find all references, we want to resolve that same location but
            //       we dont want to double up cleanup resolution code, so we just abuse the symbol resolution
            //       with a formatted string.
            //
            //       [file://{docPath}]@[line]:[column]
            //
            //       for example:
            //
            //       file://O_Test/objects/o_test/Create_0.gml@1:291
            //
            //       the URI doesnt include file:///, it just includes file://, because drive letters can complicated it.

            var resource = await gmProjectService.ResolveResourceViaUriAsync(docUri);
            var context = DalroMex.Feather.FeatherRuntime.Project?.Contexts[resource];
            // The pattern test also rejects a null context, covering a missing project or a
            // resource with no context.
            if (context is not ResourceContext resourceContext)
            {
                return EmptySymbols;
            }
            // Only the expression at the cursor is kept here, and the contexts are resolved
            // separately in the next call.
            resourceContext.GetExpressionAtPosition(cursorLine, cursorColumn, out var expression, out _, out _);

            // Narrows resourceContext to the innermost context at the cursor, so the variable path
            // resolves in the scope that is actually active there.
            ContextUtility.ResolveContextAtPosition(resourceContext, cursorLine, cursorColumn, out resourceContext, out var activeContext, out var localChunkContext);
            var variable = ContextUtility.ResolveVariableFromPath(expression, resourceContext, activeContext, localChunkContext, false).variable;
            if (variable is null)
            {
                return EmptySymbols;
            }
            var references = FindAllReferences.SearchForVariable(variable);


            // Reference positions are passed through without the one-based shift used in
            // ToSymbolInformation. The open document's path is tried first, and the resource's code
            // file is the fallback.
            return Container.From(references.Select((x) =>
            {
                WorkspaceSymbol symbolInfo = new WorkspaceSymbol()
                {
                    Name = x.Value,
                    Kind = SymbolKind.Variable,
                    Location = new Location()
                    {
                        Uri = gmProjectService.GetDocument(x.Resource)?.Path ?? gmProjectService.GetDocumentPath(x.Resource),
                        Range = new Range()
                        {
                            Start = new Position(x.Line, x.Column),
                            End = new Position(x.Line, x.Column + x.Value?.Length ?? 0)
                        }
                    }
                };
                return symbolInfo;
            }));
        }


        /// <summary>
        /// Collects candidate symbols, then keeps only those whose names start with the text after
        /// the first '.'. For "player.he" the filter is "he", and for "he" it is the whole query.
        /// </summary>
        private Container<WorkspaceSymbol> ResolveFromStringQuery(string query)
        {
            var symbols = new List<WorkspaceSymbol>();
            var globalCtx = FeatherRuntime.Project.Global;
            // The path before the first '.' names whose members are listed: a path that resolves
            // to a typed variable lists that type's members. A path that is not fully typed, or no
            // path (a plain name), falls back to everything in global scope. A fully typed path
            // with no type context lists nothing.
            int pathEnd = query.IndexOf('.');
            var (foundGlobalVariable, _, fullyTyped) = ContextUtility.ResolveVariableFromPath(pathEnd < 0 ? "" : query[..pathEnd], globalCtx, globalCtx, null);
            if (foundGlobalVariable is not null && foundGlobalVariable.Type.Context is not null)
            {
                //We can provide a range of potential suggestions for the developer based on the cursor location

                //When a type is found, the context of the type can be searched for the term provided,
                //leading to an autofill suggestion including all the things that can be accessed on that variable.

                //The variable as it exists in that current scope
                symbols.AddRange(foundGlobalVariable.Type.Context.Meta.InstanceVariables.Values
                    .Where(IsVariableDisplayed)
                    .Select((x) => ToSymbolInformation(x, SymbolKind.Field))
                    .Where(x => x is not null)
                );

                //When a type is a global function or a struct, include the static values.
                if (foundGlobalVariable.Type.Type == eGmlType.Constructor || foundGlobalVariable.Type.Type == eGmlType.Struct)
                {
                    // Only constructors and structs get their static members listed, along with
                    // the instance members.
                    symbols.AddRange(foundGlobalVariable.Type.Context.Meta.StaticVariables.Values
                        .Where(IsVariableDisplayed)
                        .Select((x) => ToSymbolInformation(x, SymbolKind.Field))
                        .Where(x => x is not null)
                    );
                }
            }
            else if (fullyTyped == false)
            {
                //When a type isnt found, we show all the variables that are in scope at the cursor.

                symbols.AddRange(globalCtx.Meta.LocalVariables.Values
                    .Where(IsVariableDisplayed)
                    .Select((x) => ToSymbolInformation(x, SymbolKind.Variable))
                    .Where(x => x is not null)
                );

                //We also show any global project scripts that exist
                symbols.AddRange(FeatherRuntime.Project.Contexts
                    .Where(x =>
                        x.Type == ContextType.Script && x.Meta.Documentation.Ignore == false &&
                        x.Meta.IsAnonymous == false && x.Meta.IsConstructor == false && (x.ParentContext is null||
                         x.ParentContext.Type != ContextType.Script))
                    .Select((x) => ToSymbolInformation(x, SymbolKind.Function))
                    .Where(x => x is not null)
                );

                //We also show any global project enums that exist
                symbols.AddRange(FeatherRuntime.Project.Enums.Values
                    .Select((x) => ToSymbolInformation(x, SymbolKind.Enum))
                    .Where(x => x is not null)
                );

                //We also show any global project macros that exist
                symbols.AddRange(FeatherRuntime.Project.Macros.Values
                    .Select((x) => ToSymbolInformation(x, SymbolKind.Constant))
                    .Where(x => x is not null)
                );
            }

            // This uses the first '.', so for "a.b.c" the filter becomes "b.c" and not "c".
            var symbolNameStart = query.IndexOf('.');
            if (symbolNameStart < 0)
            {
                symbolNameStart = 0;
            }
            else
            {
                symbolNameStart += 1;
            }

            var candidate = query.Substring(symbolNameStart, query.Length - symbolNameStart);
            // The match is case-sensitive and uses the culture-sensitive StartsWith overload.
            return Container.From(symbols.Where(x => x.Name.StartsWith(candidate)));
        }

        /// <summary>
        /// Returns null for variables with no name, context or token, and for tokens whose resource
        /// has no document path. Callers filter those nulls out.
        /// </summary>
        private WorkspaceSymbol? ToSymbolInformation(GmlVariable x, SymbolKind kind)
        {
            if (string.IsNullOrWhiteSpace(x.Identifier) || x.Context is null || x.Token is null)
            {
                return null;
            }


            // A struct variable that carries its own context is shown as a function, not as the
            // kind passed in.
            if (x.Type == eGmlType.Struct && x.Type.Context is not null)
            {
                kind = SymbolKind.Function;
            }

            var documentPath = gmProjectService.GetDocumentPath(x.Token.Resource);
            if (documentPath == null)
            {
                return null;
            }

            var identifier = x.Identifier;
            // Keeps only the text after the last "$$", so "a$$b$$name" is shown as "name".
            var doublesignatureintact = identifier.LastIndexOf("$$", StringComparison.Ordinal);
            if (doublesignatureintact != -1)
            {
                identifier = identifier[(doublesignatureintact + 2)..];
            }



            return new WorkspaceSymbol
            {
                Name = identifier,
                ContainerName = x.Context.Name,
                Kind = kind,
                Location = new Location()
                {
                    Uri = documentPath,
                    Range = new Range(new Position(x.Token.Line - 1, x.Token.Column - 1), new Position(x.Token.Line - 1, x.Token.Column + (x.Token?.Value.Length ?? 0) - 1))
                }
            };
        }


        private WorkspaceSymbol? ToSymbolInformation(ResourceContext x, SymbolKind kind)
        {
            if (string.IsNullOrWhiteSpace(x.Name) || x.DeclarationToken is null)
            {
                return null;
            }

            var documentPath = gmProjectService.GetDocumentPath(x.Container);
            if (documentPath == null)
            {
                return null;
            }


            // Prefers the declared token text over the context name. The "$$" stripping below
            // applies to that text only, and ContainerName keeps the unstripped name.
            var name = x.DeclarationToken?.Value ?? x.Name;
            var doublesignatureintact = name.LastIndexOf("$$", StringComparison.Ordinal);
            if (doublesignatureintact != -1)
            {
                name = name[(doublesignatureintact + 2)..];
            }


            return new WorkspaceSymbol
            {
                Name = name,
                ContainerName = x.Name,
                Kind = kind,
                Location = new Location()
                {
                    Uri = documentPath,
                    Range = new Range(new Position(x.DeclarationToken.Line - 1, x.DeclarationToken.Column - 1), new Position(x.DeclarationToken.Line - 1, x.DeclarationToken.Column + (x.DeclarationToken?.Value.Length ?? 0) - 1))
                }
            };
        }

        private WorkspaceSymbol? ToSymbolInformation(GmlMacro x, SymbolKind kind)
        {
            if (x.NameToken is null || string.IsNullOrWhiteSpace(x.NameToken.Value))
            {
                return null;
            }

            var documentPath = gmProjectService.GetDocumentPath(x.NameToken.Resource);
            if (documentPath == null)
            {
                return null;
            }

            return new WorkspaceSymbol
            {
                Name = x.NameToken.Value,
                Kind = kind,
                Location = new Location()
                {
                    Uri = documentPath,
                    Range = new Range(new Position(x.NameToken.Line - 1, x.NameToken.Column - 1), new Position(x.NameToken.Line - 1, x.NameToken.Column + (x.NameToken?.Value.Length ?? 0) - 1))
                }
            };
        }

        /// <summary>
        /// Struct variables follow their struct's Ignore flag, and a null context counts as shown.
        /// Other variables are hidden only when their context lists them as ignored.
        /// </summary>
        private static bool IsVariableDisplayed(GmlVariable variable)
        {
            if (variable.Type.Type == eGmlType.Struct)
            {
                return !(variable.Type.Context?.Meta.Documentation.Ignore ?? false);
            }

            var ignoredVariables = variable.Context.Meta.Documentation.IgnoredVariables;
            return ignoredVariables?.Contains(variable.Identifier) != true;
        }

        protected override WorkspaceSymbolRegistrationOptions CreateRegistrationOptions(WorkspaceSymbolCapability capability, ClientCapabilities clientCapabilities) => new()
        {
            WorkDoneProgress = false,
        };

        private WorkspaceSymbol? ConvertTokenToInformation(Token x)
        {
            return new WorkspaceSymbol
            {
                Name = x.Value,
                Kind = SymbolKind.Variable,
                Location = new Location()
                {
                    Uri = gmProjectService.GetDocument(x.Resource)?.Path ?? x.Resource.path,
                    Range = new Range()
                    {
                        Start = new Position(x.Line, x.Column),
                        End = new Position(x.Line, x.Column + x.Value?.Length ?? 0)
                    }
                }
            };
        }
    }
}
