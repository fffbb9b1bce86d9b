/*
 * Wraps a Queue of uninstall requests so that every operation runs under a lock on the inner
 * queue. This lets several threads enqueue and dequeue. Remove and ToList work on the whole queue
 * inside that same lock, so each sees a consistent state.
 */
using System.Linq;

namespace SolbeTec.Plugins.PackageManager;

public class PackageUninstallQueue
{
    private Queue<PackageUninstallRequest> _queue = new Queue<PackageUninstallRequest>();

    public int Count
    {
        get
        {
            lock (_queue)
            {
                return _queue.Count;
            }
        }
    }

    public void Enqueue(PackageUninstallRequest request)
    {
        lock (_queue)
        {
            _queue.Enqueue(request);
        }
    }

    public PackageUninstallRequest Dequeue()
    {
        lock (_queue)
        {
            // Throws InvalidOperationException when the queue is empty; PackageUpdateConsumer.Tick
            // checks Count before calling it.
            return _queue.Dequeue();
        }
    }

    /// <summary>
    /// PackageUninstallRequest does not currently have an Equals method/operator override,
    /// so this uses reference equality
    /// </summary>
    public bool Remove(PackageUninstallRequest request)
    {
        lock (_queue)
        {
            var removed = false;
            var newQueue = new Queue<PackageUninstallRequest>();
            // Drains the queue and refills it with the kept items in their original order,
            // dropping every reference-equal copy: removing A from [A, B, A, C] leaves [B, C] and
            // returns true.
            while(_queue.Count > 0)
            {
                var item = _queue.Dequeue();
                if (ReferenceEquals(item, request))
                {
                    removed = true;
                }
                else
                {
                    newQueue.Enqueue(item);
                }
            }

            foreach (var kept in newQueue)
            {
                _queue.Enqueue(kept);
            }
            return removed;
        }
    }

    public IReadOnlyList<PackageUninstallRequest> ToList()
    {
        lock (_queue)
        {
            // Returns a new list, so later changes to the queue do not affect it.
            return _queue.ToList();
        }
    }
}
