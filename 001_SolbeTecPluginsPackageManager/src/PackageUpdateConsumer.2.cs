/*
 * Runs package updates one at a time from a polled Tick. Each call first checks the install
 * started earlier and, once it has finished, records its outcome in RequestResults; it then
 * dequeues the next request, raises OnPackageBeginUpdate and starts PackageMan.InstallPackage.
 * UpdatingPackageTask and UpdatingPackageRequest are set and cleared together, so a consumer has
 * at most one install in flight, and one Tick can both finish an install and start the next.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.PackageManager;

public class PackageUpdateConsumer
{
    public delegate void PackageBeginUpdate(PackageUpdateRequest packageUpdateRequest);

    public WeakEventStruct<PackageBeginUpdate> OnPackageBeginUpdate = new();

    /// <summary>
    /// Results build up here until the caller dequeues them; this class never removes them.
    /// </summary>
    public Queue<CompletedRequest> RequestResults { get; } = new();
    
    private Task<UpdatePackagesResult>? UpdatingPackageTask { get; set; }
    public PackageUpdateRequest? UpdatingPackageRequest { get; private set; }

    public void Tick(PackageUpdateQueue updateRequests)
    {
        if (UpdatingPackageTask != null)
        {
            // While the install is still running, Tick returns without touching the queue, which
            // keeps installs strictly one after another.
            if (!UpdatingPackageTask.IsCompleted)
            {
                return;
            }

            switch (UpdatingPackageTask.Status)
            {
                case TaskStatus.RanToCompletion:
                {
                    var completedRequest = new CompletedRequest(UpdatingPackageRequest!, UpdatingPackageTask.Result);
                    RequestResults.Enqueue(completedRequest);
                    break;
                }
                // A thrown exception becomes an InternalException failure with an empty message,
                // so the caller still gets a result for the request.
                case TaskStatus.Faulted:
                {
                    var result = PackageInstallResult.Failure(PackageInstallFailReason.InternalException, "");
                    var updateResult = new UpdatePackagesResult(UpdatingPackageRequest!, result);
                    var completedRequest = new CompletedRequest(UpdatingPackageRequest!, updateResult);
                    RequestResults.Enqueue(completedRequest);
                    break;
                }
                // A cancelled install adds nothing to RequestResults, but the slot is still
                // cleared below.
                case TaskStatus.Canceled:
                    break;
                default:
                    return;
            }

            UpdatingPackageRequest = null;
            UpdatingPackageTask = null;
        }

        if (updateRequests.Count == 0)
        {
            return;
        }

        PackageUpdateRequest packageToUpdate = updateRequests.Dequeue();

        // Listeners are told about the request before its install task is created.
        if (OnPackageBeginUpdate.HasListeners)
        {
            OnPackageBeginUpdate.Throw(packageToUpdate);
        }

        UpdatingPackageTask = PackageMan.InstallPackage(packageToUpdate);
        UpdatingPackageRequest = packageToUpdate;
    }
    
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
}
