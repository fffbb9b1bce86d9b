using BrivaVel.Utility;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using DalroMex.Feather;
using DalroMex.Feather.Config;
using DalroMex.Feather.GML;
using DalroMex.Feather.GML.Lexer;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.WorkDone;
using OmniSharp.Extensions.LanguageServer.Protocol.Window;
using OmniSharp.Extensions.LanguageServer.Protocol.Workspace;
using OmniSharp.Extensions.LanguageServer.Server;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolbeTec;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using SolbeTec.MVCFormat;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace BrivaVel.Services
{
    public sealed class FeatherService : IFeatherRuntime
    {
        private static readonly Uri FileUri = new Uri("file://");
        
        // project context are async-parsed and cached
        private readonly ConcurrentDictionary<ResourceContext, BgJob> pendingParseJobs = new();

        // background jobs are serial async jobs kicked off by requests or detected changes; only one should be running at a time
        private ConcurrentQueue<BgJob> bgJobQueue;
        private BackgroundWorker bwBgJobQueue;
        
        // the publish diagnostics RPC is empirically terrible, so need to pad it with a bunch of diagnostics handling
        private BackgroundWorker bwDiagnostics;
        private List<DiagnosticUpdateEvent> diagnosticsPending = new();
        private DateTime diagnosticsExpirationTs = DateTime.MinValue;

        // simple utility
        private bool isProjectOpening;

        // services
        private GMProjectService gmProjectService;
        private ILanguageServer languageServer;

        // data
        private ClientConfiguration clientConfig;
        private bool isInitialized;
        private IWorkDoneObserver progressObserver;
        private int progressLastPercentage;
        
        // parsed project because parser is still stored on FeatherService (I think?)
        public FeatherProject Project { get; private set; }
        public FeatherSettings Settings { get; private set; }

        private BgJob dispatchDiagnosticsJob;

        // IFeatherRuntime interface
        IFeatherSettings IFeatherRuntime.Settings => Settings;
        public bool IsEnabled => true;
        public bool IsLspEnvironment => true;

        public void Initialize(ILanguageServer server, ClientConfiguration clientConfig)
        {
            languageServer = server ?? throw new ArgumentNullException(nameof(server));
            this.clientConfig = clientConfig ?? throw new ArgumentNullException(nameof(clientConfig));

            // hook into feather and initialize settings
            FeatherRuntime.Initialize(this);
            Settings = clientConfig.Feather;

            // load feather definitions from runtime specified in settings
            LanguageSpec.SyncLanguageSpecWithRuntime(clientConfig.RuntimeDirectory, clientConfig.RuntimeVersion, clientConfig.Platforms);
            
            // handle copy from / sync with local solbetec implementations
            // doc handler for open documents (we assume anything we get from the server that's not this is shared GUID, so inactive shouldn't need to be a real handler anymore, but whatever)
            DocumentHandler.AddActivator(ActiveDocumentHandler.TryCreate);

            DocumentHandler.AddActivator(InactiveDocumentHandler.TryCreate);

            // initialize containers
            bgJobQueue = new ConcurrentQueue<BgJob>();
            bwBgJobQueue = new BackgroundWorker(BgJobQueue_ThreadMain);
            bwDiagnostics = new BackgroundWorker(Diagnostics_ThreadMain);

            // initialize services and connect to game maker project lifecycle events (feather will respond to language requests when a project is loaded and not otherwise)
            gmProjectService = server.GetRequiredService<GMProjectService>();
            gmProjectService.OnProjectLoaded.DoEveryTime(IDE_OnProjectLoaded);
            gmProjectService.OnProjectClosed.DoEveryTime(IDE_OnProjectClosed);

            // if a mandatory spec change happens, all files need to be reparsed
            LanguageSpec.OnSpecChanged += Feather_OnSpecChanged;

            isInitialized = true;
        }

        public async Task OnConfigChanged(ClientConfiguration clientConfig)
        {
            // spec repository should have changed
            if (clientConfig.RuntimeVersion != null && clientConfig.RuntimeDirectory != null && clientConfig.Platforms != null)
            {
                LanguageSpec.SyncLanguageSpecWithRuntime(clientConfig.RuntimeDirectory, clientConfig.RuntimeVersion, clientConfig.Platforms);
            }

            // empty web server sends empty configuration?
            if(clientConfig.Feather == null)
                return;

            // yield checks to mandatory, forced
            bool isMandatory
                = !ReferenceEquals(clientConfig.Feather.LintRule, Settings.LintRule)
                || !ReferenceEquals(clientConfig.Feather.NamingRule, Settings.NamingRule)
                || !Equals(clientConfig.Feather.MaxStackDepth, Settings.MaxStackDepth);

            // A change to strict types or room-instance handling needs the project rebuilt from
            // scratch, not just re-linted.
            bool isForced
                = !Equals(clientConfig.Feather.UseStrictTypes, Settings.UseStrictTypes)
                || !Equals(clientConfig.Feather.IgnoreRoomInstances, Settings.IgnoreRoomInstances);

            // update
            Settings = clientConfig.Feather;

            // reload parsed project if forced
            if (isForced)
            {
                try
                {
                    // Reload is close then open. The close is skipped when no project is loaded,
                    // so the open still runs and can load a project for the first time.
                    await ReloadFeatherProject();
                }
                catch (Exception ex)
                {
                    StudioConsole.WriteLine("Error in FeatherProject.Parse: " + ex);
                }

                // A forced reload already parses everything, so the extra mandatory reparse is
                // skipped.
                isMandatory = false;
            }

            // otherwise revalidate if mandatory
            if (Project != null && isMandatory)
            {
                ParseProject(true);
            }
        }

        public delegate void ProjectLoadedDelegate();
        public delegate void ProjectClosedDelegate();
        public delegate void ProjectDiagnosticsDelegate(DiagnosticUpdateEvent e);

        public event ProjectLoadedDelegate OnProjectLoaded;
        public event ProjectClosedDelegate OnProjectClosed;

        // -- FEATHER SERVICING

        private bool BgJobQueue_ThreadMain()
        {
            // Jobs run one at a time on this worker. An exception is logged and does not stop the
            // jobs queued after it.
            while (bgJobQueue != null && bgJobQueue.TryDequeue(out var job))
            {
                try
                {
                    job.Invoke();
                }
                catch (Exception e)
                {
                    Log.WriteLine(eLog.Error, "BgThreadMain :: JOB EXCEPTION - " + e.Message + "\r\n" + e.StackTrace);
                }
            }

            return true;
        }

        public BgJob EnqueueJob(Action<CancellationToken> job)
        {
            if (job == null)
                throw new ArgumentNullException(nameof(job));
            // Enqueuing while the worker is stopped (no project open, or between close and reopen)
            // throws instead of queuing work that would never run.
            if (!bwBgJobQueue.IsRunning)
                throw new InvalidOperationException("Background Job Thread is terminated");

            var bgJob = new BgJob(job);
            bgJobQueue.Enqueue(bgJob);
            bwBgJobQueue.Signal();

            return bgJob;
        }

        private bool Diagnostics_ThreadMain()
        {
            while (true)
            {
                // sleep if last event hasn't expired
                TimeSpan ts = diagnosticsExpirationTs - DateTime.UtcNow;
                // The loop sleeps until the debounce deadline stops moving forward. Each
                // DispatchDiagnostics call pushes the deadline 500 ms ahead, so a burst of updates
                // is flushed once, 500 ms after the last one.
                int t = (int)ts.TotalMilliseconds;
                if (t <= 0)
                    break;

                Thread.Sleep(t);
            }
            
            // dispatch aggregated diagnostics
            DispatchPendingDiagnostics();

            return true;
        }

        public async Task ReloadFeatherProject()
        {
            await CloseFeatherProject();
            await OpenFeatherProject();
        }
        
        private async Task OpenFeatherProject()
        {
            // stop bg jobs
            await TerminateBgThreadAsync().ConfigureAwait(false);

            // we need a GMProject to do parsing
            GMProject gmproj = ProjectInfo.Current;
            if (gmproj == null)
                return;

            // (re)start bg jobs
            bwBgJobQueue.Start();
            bwDiagnostics.Start();

            // begin parsing
            var timer = Stopwatch.StartNew();
            try
            {
                this.isProjectOpening = true;
                FeatherProject project = await DalroMex.Feather.FeatherProject.FromGMProject(gmproj).ConfigureAwait(false);
                this.Project = project;
            }
            finally
            {
                this.isProjectOpening = false;
            }

            // abort start up if FeatherProject.Parse aborts
            if (Project is null)
            {
                // + immediate diagnostics
                PushDiagnostics();
            }
            else
            {
                // + connect events
                Project.OnContextParsed += x =>
                {
                    // immediately dispatch for this context (may be redundant)
                    PushDiagnostics(x, true);
                };
                Project.OnParseAllComplete += o =>
                {
                    PushDiagnostics();
                };

                // immediate diagnostics
                PushDiagnostics();

                // lifecycle event
                OnProjectLoaded?.Invoke();
                timer.Stop();
                StudioConsole.WriteLine($"Feather finished analyzing project in {timer.ElapsedMilliseconds}ms");
            }
        }

        private async Task CloseFeatherProject()
        {
            if (Project == null)
                return;

            Project = null;

            // stop bg jobs
            await TerminateBgThreadAsync().ConfigureAwait(false);

            PushDiagnostics();

            // lifecycle event
            OnProjectClosed?.Invoke();
        }

        private async Task TerminateBgThreadAsync()
        {
            // The wait covers an in-flight OpenFeatherProject so the workers are not torn down
            // while a project is being parsed and wired up.
            while (isProjectOpening)
                await Task.Delay(1);

            if (
                bwBgJobQueue.IsRunning)
            {
                // Queued jobs are dropped before shutdown, so pending parses and progress updates
                // from the old project never run against the new one.
                bgJobQueue.Clear();
                bwBgJobQueue.Shutdown();
                await bwBgJobQueue.AsyncWaitShutdown();
            }

            if (bwDiagnostics.IsRunning)
            {
                bwDiagnostics.Shutdown();
                await bwDiagnostics.AsyncWaitShutdown();
            }
        }

        private void IDE_OnProjectLoaded()
        {
            try
            {
                OpenFeatherProject().ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        ReportAndShowInitError(t.Exception!);
                    }
                });
            }
            catch (Exception ex)
            {
                this.ReportAndShowInitError(ex);
            }
        }

        private void ReportAndShowInitError(Exception ex)
        {
            NorraVio.PrintException("Feather Init Exception", ex);
            // Fire-and-forget; the close is not awaited, so the error is shown while the teardown
            // may still be running.
            CloseFeatherProject().ConfigureAwait(false);

            string exText = ex is AggregateException aEx ? aEx.ToString() : ex.Message;
            this.languageServer?.LogInfo("Feather IDE_OnProjectLoaded ERROR; " + exText);
            this.languageServer?.Window.ShowError($"Feather encountered an error while loading the project: '{exText}'.\nGML Language Services will not be available.");
        }

        private void IDE_OnProjectClosed()
        {
            // ReSharper disable once MethodHasAsyncOverload
            // we want to pseudo-preempt IDE_OnProjectLoaded to try and keep from having two connected projects
            CloseFeatherProject().ConfigureAwait(false);
        }

        private void Feather_OnSpecChanged(object sender, EventArgs e)
        {
            ParseProject(true);
        }

        public void ParseProject(bool mandatory)
        {
            if (Project == null)
                return;

            EnqueueJob(cancelToken =>
            {
                Project?.ParseAll(mandatory, cancelToken);
            });
        }

        public void ParseContext(ResourceContext context)
        {
            // remove pending parse job if exists
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // Any earlier deferred full parse for this context is cancelled and replaced, so rapid
            // edits leave at most one delayed full parse queued per context.
            if (pendingParseJobs.TryGetValue(context, out var pendingParseJob))
            {
                pendingParseJob.Cancel();
                pendingParseJobs.TryRemove(context, out _);
            }

            // immediately parse document on request thread
            Project?.ParseSingle(context, false, CancellationToken.None);

            // schedule full parse on background later
            var parseJob = EnqueueJob(async cancelToken =>
            {
                try
                {
                    // The delay is cancellable, and cancelling it throws; the empty catch swallows
                    // that so a superseded job ends quietly. The parse itself is queued after the
                    // delay, so it runs in turn with the other background jobs.
                    await Task.Delay(2500, cancelToken);
                    if (cancelToken.IsCancellationRequested) return;
                    EnqueueJob(_ => { if (!cancelToken.IsCancellationRequested) Project?.ParseSingle(context, true, cancelToken); });
                }
                catch { }
            });
            // TryAdd fails if another caller stored a job for this context between the remove
            // above and here; the new job still runs but is not tracked for cancellation.
            pendingParseJobs.TryAdd(context, parseJob);
        }

        public void SetAnalysisProgress(float progress, string title)
        {
            // serialize
            EnqueueJob(_ =>
            {
                var observer = progressObserver;
                if (observer is null)
                {
                    progressLastPercentage = -1;
                    // The first report after a completion begins a new work-done session; .Result
                    // blocks this background job until the editor accepts it.
                    progressObserver = languageServer.WorkDoneManager.Create(new WorkDoneProgressBegin()
                    {
                        Title = HACK_Language_GetString(title ?? "ProgressBar_Feather_ParseProject")
                    }).Result;
                    observer = progressObserver;
                }

                // The float progress is truncated to a whole percent, and reports are sent only
                // when that value changes; 0.456 gives 45.
                int percent = (int)(progress * 100f);
                if (percent != progressLastPercentage)
                {
                    observer.OnNext(new WorkDoneProgressReport()
                    {
                        Percentage = percent
                    });
                    progressLastPercentage = percent;
                }

                // At 1 or above the session ends and the observer is cleared, so the next call
                // starts a fresh progress bar.
                if (progress >= 1)
                {
                    observer.OnCompleted();
                    observer.Dispose();
                    progressObserver = null;
                }
            });
        }

        public void HACK_FileCache_Remove(ResourceBase resource)
        {
            FileCache.Remove(resource);
        }

        public void HACK_CreateAsset(string assetType, string name)
        {
            Console.Error.WriteLine("IGNORED HACK_CreateAsset: " + assetType + ", " + name);
        }
        
        public void HACK_OpenSearchResult(ResourceBase resource, ResourceBase subresource)
        {
            Console.Error.WriteLine("IGNORED HACK_OpenSearchResult");
        }

        public void HACK_MessageHighlighter_ResetCursorTracking(DalroMex.Feather.ResourceContext resourceContext)
        {
        }
        
        public string HACK_Language_GetString(string key)
        {
            return SolbeTec.Core.Utils.Language.GetString(key);
        }

        public void HACK_NotifyAddNewProperty(GMObject gmObject, string name, eObjectPropertyType type, object value)
        {
            // notify client to add a new property

            var resPath = FileIO.PathCombine(FileIO.FolderName(gmObject.project.pathToYYP), gmObject.GetDirectory(), gmObject.GetPath());

            // this feels totally wrong (too manual) but no better convention jumps out as having been historically designed for this functionality
            var workspace = languageServer?.Workspace;
            workspace?.ApplyWorkspaceEdit(new ApplyWorkspaceEditParams()
            {
                Edit = new WorkspaceEdit()
                {
                    DocumentChanges = new WorkspaceEditDocumentChange[]
                    {
                        new TextDocumentEdit()
                        {
                            TextDocument = new OptionalVersionedTextDocumentIdentifier()
                            {
                                Uri = DocumentUri.FromFileSystemPath(resPath),
                            },
                            Edits = new TextEditContainer(new[]
                            {
                                new TextEdit()
                                {
                                    // The edit carries no range and its text is a plain property
                                    // directive; applying it depends on the editor understanding
                                    // this convention.
                                    NewText = $"+property/{name}:{type}:{value}",
                                }
                            })
                        }
                    }
                }
            });
        }

        public FeatherService() {}

        private void PushDiagnostics()
        {
            if (Project == null)
                return;
            
            // request send diagnostics for each context no longer owned by another context
            try
            {
                foreach (ResourceContext ctx in Project.Contexts)
                {
                    // Contexts that do not own their script are skipped because the owning context
                    // publishes on their behalf.
                    if (!ctx.OwnsScript)
                        continue;

                    PushDiagnostics(ctx, false);
                }
            }
            catch
            {
                // diagnostics is sometimes iterated across threads, so race conditions can be ignored (theyll by synced next send)
            }
        }

        public void ClearDiagnostics(ResourceContext context)
        {
            if (Project == null)
                return;

            // To prevent stale critical script errors from lingering, we must also clear diagnostics for any script-context associated with the script-context being cleared.
            // Stale script errors in any scope (globally or in macros) can lead to breaking DnD actions, get/set behaviours, broken fonts....
            if (context.Container is IProvideText text)
            {
                foreach (var link in text.DocumentLinks)
                {
                    var otherContext = Project.Contexts[link.Resource];
                    if (otherContext == null)
                        continue;

                    otherContext.Messages.Clear();

                    PushDiagnostics(otherContext, true);
                }
            }

            context.Messages.Clear();

            // immediately send diagnostics
            PushDiagnostics(context, true);
        }
        
        private void PushDiagnostics(ResourceContext context, bool dispatchIfEmpty)
        {
            // only the owning context publishes diagnostics
            if (!context.OwnsScript)
                return;

            // collect all diagnostics in context
            List<Diagnostic> rawDiagnostics = new(); 
            CollectDiagnostics(rawDiagnostics, context);
            
            // dispatch diagnostics in their own calls by their action; this allows us to...
            if (context.Meta.IsVisualDocument)
            {
                foreach (var action in context.Meta.DndActions)
                {
                    // Visual documents are split by DnD action; a diagnostic belongs to the action
                    // whose line span contains its start line, and an action's span is inclusive
                    // at both ends.
                    var diags = rawDiagnostics.Where(x => x.Range.Start.Line >= action.LineFrom && x.Range.Start.Line <= action.LineTo).ToList();
                    foreach (var d in diags)
                    {
                        // This rebases lines so each action's diagnostics are relative to its own
                        // hashed file; with LineFrom = 10, line 12 becomes 3. The Diagnostic
                        // objects are changed in place, so a diagnostic inside two overlapping
                        // spans would be shifted twice.
                        d.Range.Start.Line -= action.LineFrom - 1;
                        d.Range.End.Line -= action.LineFrom - 1;
                    }
                    // ... move the diagnostics line positions to match their offset of the hashed file while in this thread
                    DispatchDiagnostics(context, action, diags);
                }
            }
            else
            {
                DispatchDiagnostics(context, null, rawDiagnostics);
            }
        }
        
        private void DispatchPendingDiagnostics()
        {
            var partialMerges = 0;
            var partialMergesContributions = 0;

            var normalContributions = 0;

            lock (diagnosticsPending)
            {
            HashSet<Uri> sent = new();
            // The walk goes newest-first and the first event seen per URI wins, so only the latest
            // diagnostics for a document are published and older ones for the same URI are
            // dropped. This fits LSP's replace-all semantics.
            for (int i = diagnosticsPending.Count - 1; i >= 0; i--)
            {
                DiagnosticUpdateEvent evt = diagnosticsPending[i];

                if (sent.Contains(evt.Uri))
                {
                    partialMerges++;
                    partialMergesContributions += evt.Diagnostics.Count;
                    continue;
                }

                if (languageServer != null)
                {
                    PublishDiagnosticsExtensions.PublishDiagnostics(languageServer.TextDocument, new PublishDiagnosticsParams()
                    {
                        Uri = evt.Uri,
                        Diagnostics = new Container<Diagnostic>(evt.Diagnostics)
                    });
                }

                sent.Add(evt.Uri);

                normalContributions += evt.Diagnostics.Count;
            }

            // The list is locked for both the loop and this Clear, so events added by another
            // thread wait and are published on the next flush.
            diagnosticsPending.Clear();
            }
        }

        public async Task AsyncWaitForInitialization(CancellationToken cancellationToken)
        {
            if (isInitialized) return;

            // The yield makes callers continue asynchronously even on the first poll; after that
            // the flag is polled every 5 ms until set or cancelled.
            await Task.Yield();
            while (!isInitialized)
                await Task.Delay(5, cancellationToken);
        }

        public void HACK_FileCache_ProcessContentToSave()
        {
            FileCache.ProcessContentToSave();
        }

        public void ShowMessage(string title, string content)
        {
            languageServer?.ShowWarning(content);
        }

        private void DispatchDiagnostics(ResourceContext context, DnDActionInfo actionInfo, List<Diagnostic> diagnostics)
        {
            // determine full path targeted
            string path;
            if (context.Container is GMEvent ev)
            {
                path = FileIO.PathCombine(ev.GetDirectory() ?? "", ev.GetCodePath() ?? "");
            }
            else if (context.Container is GMScript script)
            {
                // a script's diagnostics belong to its code file, not its .yy
                path = FileIO.PathCombine(script.GetDirectory() ?? "", script.GetScriptPath() ?? "");
            }
            else
            {
                path = context.Container.path;
            }
            // Relative container paths are resolved against the folder holding the .yyp project
            // file, so the published URI matches the editor's file path.
            path = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(context.Container.project.pathToYYP), path);
            if (actionInfo != null)
            {
                // Each DnD action is published under a per-action hashed .gml path beneath a
                // dnd-hash folder, so diagnostics for one action never overwrite another's.
                path = FileAPIPath.Combine(path, "dnd-hash", $"{actionInfo.Hash}.gml");
            }

            // normalize path and construct URI
            var uri = new Uri(FileUri, path);

            // finish collecting event
            DiagnosticUpdateEvent e = new DiagnosticUpdateEvent(uri, diagnostics);
            lock (diagnosticsPending) diagnosticsPending.Add(e);

            // yield debouncing then signal diagnostics thread
            diagnosticsExpirationTs = DateTime.UtcNow.Add(TimeSpan.FromMilliseconds(500f));
            bwDiagnostics.Signal();
        }

        private static void CollectDiagnostics(List<Diagnostic> result, ResourceContext context)
        {
            // collect all diagnostics
            LintMessageCollection messages = context.Messages;
            for (int i = 0; i < messages.Count; i++)
            {
                LintMessage message = messages[i];
                if (message.Type == LintType.Debug) continue;
                if (message.StartToken == null) continue;

                // Messages raised inside macro expansions are reported at the macro's reference
                // site, so the squiggle lands where the user wrote the macro and not inside its
                // definition.
                Token startToken = message.StartToken.MacroReference ?? message.StartToken;
                Token endToken = message.EndToken?.MacroReference ?? message.EndToken;

                var line = startToken.Line;
                var column = startToken.Column;

                int endLine, endColumn;
                string s;
                if (endToken == null)
                {
                    endLine = line;
                    endColumn = column;
                    s = startToken.Value;
                }
                else
                {
                    endLine = endToken.Line;
                    endColumn = endToken.Column;
                    s = endToken.Value;
                }

                if (string.IsNullOrEmpty(s))
                {
                    // An empty token still needs a visible range, so the end is pushed one column
                    // past the start; LSP ranges are end-exclusive.
                    endColumn++;
                }
                else
                {
                    // i1 tracks the index of the last newline in the token text, so a token that
                    // spans lines ends on its last line, at a column counted from that newline.
                    int i1 = -1;
                    for (int i2 = s.IndexOf('\n'); i2 != -1; i2 = s.IndexOf('\n', i2 + 1))
                    {
                        endLine++;
                        i1 = i2;
                    }

                    // For a multi-line token the end column is the length after the last newline
                    // plus one in 1-based terms; for "ab\ncd", i1 = 2, so endColumn = 5 - 2 = 3,
                    // which becomes 2 after the conversion to 0-based.
                    if (i1 != -1)
                        endColumn = s.Length - i1;
                    else
                        endColumn += Math.Max(1, s.Length);
                }

                // extend range to include template sigils in token: #{foo_template}, &foo&, %loop%, !{rename_target!entry_point}
                switch (startToken.Type)
                {
                    // template brace
                    case TokenType.Brace:
                        // Brace templates have two extra sigil characters beyond the token text,
                        // and the prefix forms below have three; these are added so the highlight
                        // covers the whole template.
                        endColumn += 2;
                        break;
                
                    // template prefix        
                    case TokenType.TemplatePrefix:
                    case TokenType.TemplateStart:
                    case TokenType.TemplateContinue:
                        endColumn += 3;
                        break;
                }

                result.Add(new Diagnostic()
                {
                    Code = message.Code,
                    Message = message.Content,
                    Severity = message.Type switch
                    {
                        LintType.Error => DiagnosticSeverity.Error,
                        LintType.Warning => DiagnosticSeverity.Warning,
                        LintType.Normal => DiagnosticSeverity.Hint,
                        _ => null
                    },
                    Range = new Range(line-1, column-1, endLine-1, endColumn-1),
                });
            }

            // collect child diagnostics; this only runs once per-push of a context, which can mean that functions may be visited multiple times per push of context,
            // this... opens this up for stack overflow issues if the context has a triply-recursive or better case. consider this feature unstable if you hit this comment.
            for (var i = 0; i < context.Meta.Functions.Count; i++)
            {
                // Recursion runs over nested function contexts with no visited set, so a function
                // reachable through several parents adds its diagnostics once per path.
                CollectDiagnostics(result, context.Meta.Functions[i]);
            }
        }
    }
}
