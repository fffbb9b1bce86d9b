// Stands in for the client's work-done manager of the language-server client package (not served):
// the progress a server reports for a token it created (window/workDoneProgress/create), read from
// `$/progress` as begin, report and end (LSP 3.17, "Work Done Progress").
using Newtonsoft.Json.Linq;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.WorkDone;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Progress;

namespace OmniSharp.Extensions.LanguageServer.Client;

internal sealed class WorkDoneManager : IClientWorkDoneManager
{
    private readonly ProgressManager progress;

    public WorkDoneManager(ProgressManager progress) => this.progress = progress;

    /// <summary>True when the client announced window.workDoneProgress.</summary>
    public bool IsSupported { get; private set; }

    public void Initialize(WindowClientCapabilities windowClientCapabilities)
        => IsSupported = windowClientCapabilities?.WorkDoneProgress is { IsSupported: true, Value: true };

    public IProgressObservable<WorkDoneProgress> Monitor(ProgressToken progressToken) => progress.Monitor(progressToken, Read);

    private WorkDoneProgress Read(JToken value) => (string?)value["kind"] switch
    {
        "begin" => progress.Read<WorkDoneProgressBegin>(value),
        "report" => progress.Read<WorkDoneProgressReport>(value),
        "end" => progress.Read<WorkDoneProgressEnd>(value),
        var kind => throw new InvalidOperationException("Unknown work done progress kind: " + kind),
    };
}
