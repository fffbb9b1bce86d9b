/*
 * Runs package installs and uninstalls one at a time from the two request queues, and is driven by
 * repeated calls to Tick. Each Tick first moves any finished task's outcome into RequestResults or
 * UninstallResults and clears that slot. Then, if nothing is running, it starts the next update.
 * An uninstall starts only when no update is waiting. Each running task is stored next to its
 * request, so every result can be paired with the request that produced it. Callers drain the
 * result queues themselves.
 */
namespace SolbeTec.Plugins.PackageManager;

using System.Threading.Tasks;
using SolbeTec.Core.Utils;

/// <summary>
/// A helper that manages a PackageUpdateQueue
/// </summary>
public class PackageUpdateConsumer
{
    public delegate void PackageBeginUpdate(PackageUpdateRequest packageUpdateRequest);

    /// <summary>
    /// Invoked through Throw with each request just before its install starts.
    /// </summary>
    public WeakEventStruct<PackageBeginUpdate> OnPackageBeginUpdate = new();

    private Task<UpdatePackagesResult> UpdatingPackageTask { get; set; }
    public PackageUpdateRequest UpdatingPackageRequest { get; private set; }

    private Task<UninstallResult> UninstallingTask { get; set; }
    public PackageUninstallRequest UninstallingRequest { get; private set; }
    
    public Queue<CompletedRequest> RequestResults { get; } = new();
    public Queue<CompletedUninstall> UninstallResults { get; } = new();

    /// <summary>
    /// Tick starts a task only when both slots are empty, so at most one operation runs at a time.
    /// </summary>
    public bool IsBusy => UpdatingPackageTask is not null || UninstallingTask is not null;
    
    public class CompletedRequest
    {
        public PackageUpdateRequest Request { get; }
        public UpdatePackagesResult Result { get; }
        public CompletedRequest(PackageUpdateRequest request, UpdatePackagesResult result)
        {
            Request = request;
            Result = result;
        }
    }
    public class CompletedUninstall
    {
        public PackageUninstallRequest Request { get; }
        public UninstallResult Result { get; }
        public CompletedUninstall(PackageUninstallRequest request, UninstallResult result)
        {
            Request = request;
            Result = result;
        }
    }

    public void Tick(PackageUpdateQueue updateRequests, PackageUninstallQueue uninstallRequests)
    {
        // Harvesting first lets a task that finished since the last Tick free its slot, so the
        // next request can start in this same call.
        HarvestUpdate();
        HarvestUninstall();

        if (IsBusy)
        {
            return;
        }

        // Updates take priority: an uninstall starts only when the update queue is empty.
        if (updateRequests.Count > 0)
        {
            var request = updateRequests.Dequeue();
            if (OnPackageBeginUpdate.HasListeners)
            {
                OnPackageBeginUpdate.Throw(request);
            }
            
            // The task and its request are stored together so that HarvestUpdate can pair the
            // result with the request.
            UpdatingPackageTask = PackageMan.InstallPackage(request);
            UpdatingPackageRequest = request;
        }
        else if (uninstallRequests.Count > 0)
        {
            var request = uninstallRequests.Dequeue();
            UninstallingTask = PackageMan.UninstallPackageAsync(request);
            UninstallingRequest = request;
        }
    }

    private void HarvestUpdate()
    {
        if (UpdatingPackageTask is null)
        {
            return;
        }

        // An unfinished task stays in place and is checked again on the next Tick.
        if (!UpdatingPackageTask.IsCompleted)
        {
            return;
        }
        
        switch (UpdatingPackageTask.Status)
        {
            case TaskStatus.RanToCompletion:
                RequestResults.Enqueue(new CompletedRequest(UpdatingPackageRequest, UpdatingPackageTask.Result));
                break;

            case TaskStatus.Faulted:
                // A faulted install becomes an InternalException failure with an empty message, so
                // it still shows up in RequestResults; the exception itself is not kept.
                var result = PackageInstallResult.Failure(PackageInstallFailReason.InternalException, "", 0);
                var updateResult = new UpdatePackagesResult(UpdatingPackageRequest, result);
                RequestResults.Enqueue(new CompletedRequest(UpdatingPackageRequest, updateResult));
                break;

            case TaskStatus.Canceled:
                // A cancelled install records no result, but the slot is still freed below.
                break;

            default:
                // Any status not handled above leaves the slot untouched.
                return;
        }

        UpdatingPackageRequest = null;
        UpdatingPackageTask = null;
    }
    
    private void HarvestUninstall()
    {
        if (UninstallingTask is null)
        {
            return;
        }

        if (!UninstallingTask.IsCompleted)
        {
            return;
        }
        
        switch (UninstallingTask.Status)
        {
            case TaskStatus.RanToCompletion:
                UninstallResults.Enqueue(new CompletedUninstall(UninstallingRequest, UninstallingTask.Result));
                break;

            case TaskStatus.Faulted:
                // Takes the message from the first inner exception when there is one, otherwise
                // from the AggregateException itself.
                var uninstallResult = new UninstallResult(UninstallingRequest, false, UninstallingTask.Exception?.InnerException?.Message ?? UninstallingTask.Exception?.Message);
                UninstallResults.Enqueue(new CompletedUninstall(UninstallingRequest, uninstallResult));
                break;

            case TaskStatus.Canceled:
                // As with updates, cancellation adds no entry to UninstallResults.
                break;

            default:
                return;
        }

        UninstallingRequest = null;
        UninstallingTask = null;
    }
}
