/*
 * Answers LSP rename requests by finding the variable under the cursor and staging a Feather
 * rewrite for it. The document is mapped to a resource and its Feather context, and the expression
 * path at the cursor is read. The context is then narrowed to the scope at that position, and the
 * path is resolved to a variable inside that scope. Any step that finds nothing yields an empty
 * WorkspaceEdit rather than null.
 */
using DalroMex.Feather.GML.Lexer;
using DalroMex.Feather.GML.Rewriting;
using BrivaVel.Services;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;
using System;
using System.Threading;
using System.Threading.Tasks;
using DalroMex.Feather;
using DalroMex.Feather.Rule.Compiler;
using DalroMex.Feather.Rule.Rewriting;
using SolbeTec.Plugins.Feather.Utility;
using SolbeTec.Resources;

namespace BrivaVel.Handlers;

public sealed class RenameHandler : RenameHandlerBase
{
  private readonly GMProjectService gmProjectService;
  private readonly FeatherService feather;
  private readonly ILanguageServerConfiguration config;
  private readonly ILanguageServerFacade facade;

  public RenameHandler(GMProjectService gmProjectService, FeatherService feather, ILanguageServerConfiguration config, ILanguageServerFacade facade)
  {
    this.gmProjectService = gmProjectService;
    this.feather = feather;
    this.config = config;
    this.facade = facade;
  }
  
  public override async Task<WorkspaceEdit?> Handle(RenameParams request, CancellationToken cancellationToken)
  {
    await feather.AsyncWaitForInitialization(cancellationToken).ConfigureAwait(false);
    ResourceBase? resource = await gmProjectService.ResolveResourceViaUriAsync(request.TextDocument.Uri);
    
    if (resource == null) { return new WorkspaceEdit(); }

    ResourceContext? context = feather.Project?.Contexts[resource];
    if (context == null) { return new WorkspaceEdit(); }

    int line = request.Position.Line;
    int column = request.Position.Character;

    // The expression lookup is given the character plus one, while the scope lookup below is given
    // the raw character; path is the text that is later resolved to a variable.
    context.GetExpressionAtPosition(line, column + 1, out string path, out _, out _);
    // Reassigns context to the scope at the cursor and yields the member type stubs that the
    // variable resolution needs.
    ContextUtility.ResolveContextAtPosition(context, line, column, out context, out var memberDeclarationTypeStub, out var memberInferTypeStub);

    GmlVariable? variable = ContextUtility.ResolveVariableFromPath(path, context, memberDeclarationTypeStub, memberInferTypeStub).variable;
    if (variable == null) { return new WorkspaceEdit(); }

    RewriteVisitor rewriter = new RenameIdentifierRewriter(variable, request.NewName, null);
    // The staged result is converted into the WorkspaceEdit that goes back to the client.
    Feather.Logic.RewriteStage rewriteResult = Feather.Logic.RewriteEngine.Stage(rewriter, null);

    return rewriteResult.ToWorkspaceEdit();
  }

  /// <summary>
  /// With PrepareProvider set to false, the client is told that prepareRename requests are not
  /// served.
  /// </summary>
  protected override RenameRegistrationOptions CreateRegistrationOptions(RenameCapability capability, ClientCapabilities clientCapabilities) => new()
  {
    DocumentSelector = new TextDocumentSelector(new TextDocumentFilter
    {
      Pattern = "**/*.gml"
    }),
    PrepareProvider = false,
    WorkDoneProgress = false,
  };
}
