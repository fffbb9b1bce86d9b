/*
 * Answers LSP moniker requests with documentation descriptions taken from the Feather project.
 * After waiting for Feather to initialize, a document whose URI path ends in "project" gets one
 * moniker per resource context. Any other document is mapped to its resource and gets a single
 * moniker holding that resource's description. Null is returned while no project is loaded, or
 * when the document maps to no resource or context.
 */
using DalroMex.Feather.GML.Lexer;
using BrivaVel.Services;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DalroMex.Feather;
using DalroMex.Feather.Rule.Compiler;
using DalroMex.Feather.Rule.Rewriting;
using SolbeTec.Plugins.Feather.Utility;
using SolbeTec.Resources;

namespace BrivaVel.Handlers;

public sealed class MonikersHandler : MonikersHandlerBase
{
  private readonly GMProjectService gmProjectService;
  private readonly FeatherService feather;
  private readonly ILanguageServerConfiguration config;
  private readonly ILanguageServerFacade facade;

  public MonikersHandler(GMProjectService gmProjectService, FeatherService feather, ILanguageServerConfiguration config, ILanguageServerFacade facade)
  {
    this.gmProjectService = gmProjectService;
    this.feather = feather;
    this.config = config;
    this.facade = facade;
  }
  
  public override async Task<Container<Moniker>?> Handle(MonikerParams request, CancellationToken cancellationToken)
  {
    await feather.AsyncWaitForInitialization(cancellationToken);
    if (feather.Project == null) { return null; }
    
    if (request.TextDocument.Uri.Path.EndsWith("project"))
    {
      List<Moniker> monikers = new List<Moniker>();
      foreach (ResourceContext projectContext in feather.Project.Contexts)
      {
        string path = gmProjectService.GetDocumentPath(projectContext.Container);
        string description = projectContext.Meta.Documentation.Description;

        // For the project-wide case the identifier joins the document path and the description
        // with '$'; a context at scripts/foo.gml described as "Moves the player" yields
        // "scripts/foo.gml$Moves the player".
        monikers.Add(new Moniker()
        {
          Kind = MonikerKind.Local,
          Unique = UniquenessLevel.Document,
          Scheme = "Description",
          Identifier = path + '$' + description
        });
      }

      return Container.From(monikers);
    }

    ResourceBase? resource =
      await gmProjectService.ResolveResourceViaUriAsync(request.TextDocument.Uri);

    // Destructure replaces resource with the resource behind a drag-and-drop action link, so an
    // action document reports the description of the resource that owns it.
    GMDnDActionFeatherLink.Destructure(resource, out resource, out string? actionHash);

    if (resource == null) { return null; }

    // Contexts is indexed by resource, and a missing context ends the request with null rather
    // than with an empty container.
    ResourceContext? context = feather.Project?.Contexts[resource];
    if (context == null) { return null; }
    
    Moniker[] values = new[]
    {
      new Moniker()
      {
        Unique = UniquenessLevel.Document,
        Kind = MonikerKind.Local,
        Scheme = "DocString",
        Identifier = context.Meta.Documentation.Description
      }
    };
    
    return Container.From(values);
  }

  /// <summary>
  /// Registers only for .gml files and reports no work-done progress.
  /// </summary>
  protected override MonikerRegistrationOptions CreateRegistrationOptions(MonikerCapability capability, ClientCapabilities clientCapabilities) => new()
  {
    DocumentSelector = new TextDocumentSelector(new TextDocumentFilter
    {
      Pattern = "**/*.gml"
    }),
    WorkDoneProgress = false,
  };
}
