using System.Threading;
using System.Threading.Tasks;
using BrivaVel.Services;
using MediatR;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;

namespace BrivaVel.Handlers;

/// <summary>
/// Forwards .gml open, change and close notifications to the project service once initialisation
/// has finished.
/// </summary>
public sealed class TextDocumentHandler : TextDocumentSyncHandlerBase {
  private readonly FeatherService feather;
  private readonly ILanguageServerFacade facade;

  private readonly GMProjectService gmProjectService;

  private readonly ILanguageServerConfiguration config;

  public TextDocumentHandler(GMProjectService gmProjectService, FeatherService feather, ILanguageServerConfiguration config, ILanguageServerFacade facade) {
    this.gmProjectService = gmProjectService;
    this.feather = feather;
    this.config = config;
    this.facade = facade;
  }

  /// <summary>
  /// Opens can arrive before the server is ready, so each notification waits for initialisation
  /// before touching the project service.
  /// </summary>
  public override async Task<Unit> Handle(DidOpenTextDocumentParams notification, CancellationToken token) {
    // This is necessary due to the fact that we can receive document
    // opens longer before the language server is ready to handle them

    await feather.AsyncWaitForInitialization(token).ConfigureAwait(false);

    gmProjectService.OpenDocument(notification.TextDocument.Uri, notification.TextDocument.Text);
    return Unit.Value;
  }

  public override async Task<Unit> Handle(DidCloseTextDocumentParams notification, CancellationToken token) {
    // This is necessary due to the fact that we can receive document
    // opens longer before the language server is ready to handle them

    await feather.AsyncWaitForInitialization(token).ConfigureAwait(false);

    DocumentUri uri = notification.TextDocument.Uri;
    gmProjectService.CloseDocument(uri);
    return Unit.Value;
  }

  /// <summary>
  /// Changes and closes wait as well, so none of them reaches the project service before
  /// initialisation.
  /// </summary>
  public override async Task<Unit> Handle(DidChangeTextDocumentParams notification, CancellationToken token) {
    // This is necessary due to the fact that we can receive document
    // opens longer before the language server is ready to handle them

    await feather.AsyncWaitForInitialization(token).ConfigureAwait(false);
    gmProjectService.UpdateDocument(notification.TextDocument.Uri, notification.ContentChanges);
    return Unit.Value;
  }

  /// <summary>
  /// Saves are accepted and ignored; document content is tracked only through open and change
  /// notifications.
  /// </summary>
  public override Task<Unit> Handle(DidSaveTextDocumentParams notification, CancellationToken token) => Unit.Task;

  public override TextDocumentAttributes GetTextDocumentAttributes(DocumentUri uri) => new(uri, "gml");

  /// <summary>
  /// With Incremental sync, ContentChanges holds ranged edits rather than whole texts, so
  /// UpdateDocument has to apply them in the order given.
  /// </summary>
  protected override TextDocumentSyncRegistrationOptions CreateRegistrationOptions(TextSynchronizationCapability capability, ClientCapabilities clientCapabilities) => new() {
    DocumentSelector = new TextDocumentSelector(
      new TextDocumentFilter { Pattern = "**/*.gml",}),
    Change = TextDocumentSyncKind.Incremental,
    Save = new SaveOptions { IncludeText = true,},
  };
}
