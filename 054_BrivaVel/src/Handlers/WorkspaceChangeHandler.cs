/*
 * Applies workspace folder changes from the client to the project service once the server has
 * finished initializing. A semaphore with one slot makes notifications run one at a time, so one
 * notification's additions and removals finish before the next notification starts. Added folders
 * are awaited one after another, and only then are removed folders dropped.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrivaVel.Services;
using MediatR;
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;

namespace BrivaVel.Handlers;

public sealed class WorkspaceChangeHandler : DidChangeWorkspaceFoldersHandlerBase {
  private readonly FeatherService feather;
  private readonly ILanguageServerConfiguration config;
  private readonly ILanguageServerFacade facade;

  private readonly GMProjectService gmProjectService;
  private          ILogger          logger;

  /// <summary>
  /// Starts with a count of one, so only one Handle call can hold it at a time.
  /// </summary>
  private readonly SemaphoreSlim semaphore;

  public WorkspaceChangeHandler(GMProjectService gmProjectService, FeatherService feather, ILanguageServerConfiguration config, ILanguageServerFacade facade) {
    this.gmProjectService = gmProjectService;
    this.feather = feather;
    this.config = config;
    this.facade = facade;

    // Temporary workaround to ensure we correctly handle adding new workspaces from one at a time
    semaphore = new SemaphoreSlim(1);
  }

  public override async Task<Unit> Handle(DidChangeWorkspaceFoldersParams request, CancellationToken cancellationToken) {
    // A notification can arrive before initialization, so it waits here rather than reaching the
    // project service too early.
    await feather.AsyncWaitForInitialization(cancellationToken).ConfigureAwait(false);

    // ReSharper disable ForCanBeConvertedToForeach
    await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
    try {
      for (int i = 0; i < request.Event.Added.Count(); i++) {
        WorkspaceFolder folder = request.Event.Added.ElementAt(i);
        // Each addition is awaited before the next one starts, so added folders never load in
        // parallel.
        await gmProjectService.AddWorkspace(folder.Uri).ConfigureAwait(false);
      }

      for (int i = 0; i < request.Event.Removed.Count(); i++) {
        WorkspaceFolder folder = request.Event.Removed.ElementAt(i);
        gmProjectService.RemoveWorkspace(folder.Uri);
      }
    } finally {
      semaphore.Release();
    }
    // ReSharper restore ForCanBeConvertedToForeach

    return Unit.Value;
  }

  protected override DidChangeWorkspaceFolderRegistrationOptions CreateRegistrationOptions(ClientCapabilities clientCapabilities) => new() {
    Supported = true,
  };
}
