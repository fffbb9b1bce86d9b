namespace BrivaVel.Utility;

/// <summary>
/// A job handed to FeatherService's background queue; Cancel signals its token (a job still
/// queued then runs with a cancelled token and ends at once).
/// </summary>
public sealed class BgJob
{
    private readonly Action<CancellationToken> job;
    private readonly CancellationTokenSource cancellation = new();

    public BgJob(Action<CancellationToken> job) => this.job = job;

    private readonly TaskCompletionSource completed = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public void Invoke()
    {
        try
        {
            job(cancellation.Token);
        }
        finally
        {
            completed.TrySetResult();
        }
    }

    /// <summary>Completes when the job has run (or the wait is cancelled).</summary>
    public Task AsyncWaitComplete(CancellationToken cancellationToken) => completed.Task.WaitAsync(cancellationToken);

    public void Cancel() => cancellation.Cancel();
}

/// <summary>
/// A thread that sleeps until signalled, then runs its main function. Start starts it, Shutdown
/// asks it to end after the current run, AsyncWaitShutdown waits until it has.
/// </summary>
public sealed class BackgroundWorker
{
    private readonly Func<bool> threadMain;
    private readonly AutoResetEvent signal = new(false);
    private volatile bool stopping;
    private Thread thread;
    private TaskCompletionSource stopped = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public BackgroundWorker(Func<bool> threadMain) => this.threadMain = threadMain;

    public bool IsRunning => thread is { IsAlive: true } && !stopping;

    public void Start()
    {
        if (IsRunning) return;
        // A worker still ending its last run (Shutdown not awaited) finishes first, so two never run at once.
        thread?.Join();
        stopping = false;
        stopped = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        TaskCompletionSource done = stopped;
        thread = new Thread(() =>
        {
            try
            {
                // threadMain returning false ends the worker
                while (!stopping && signal.WaitOne() && !stopping && threadMain()) { }
            }
            finally
            {
                done.TrySetResult();
            }
        }) { IsBackground = true, Name = "BackgroundWorker" };
        thread.Start();
    }

    public void Signal() => signal.Set();

    public void Shutdown()
    {
        stopping = true;
        signal.Set();
    }

    public Task AsyncWaitShutdown() => stopped.Task;
}
