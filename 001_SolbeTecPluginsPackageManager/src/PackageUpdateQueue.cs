/*
 * Locked wrapper around a Queue of update requests, using the same scheme as
 * PackageUninstallQueue. Every member takes the lock on the inner queue. Remove and ToList
 * therefore act on the whole queue at once, while other threads keep enqueuing and dequeuing.
 */
namespace SolbeTec.Plugins.PackageManager;

using System.Linq;
using Semver;

/// <summary>
/// Thread-safe queue for PackageUpdateRequest
/// </summary>
public class PackageUpdateQueue
{
    private Queue<PackageUpdateRequest> _queue = new Queue<PackageUpdateRequest>();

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

    public void Enqueue(PackageUpdateRequest request)
    {
        lock (_queue)
        {
            _queue.Enqueue(request);
        }
    }

    public PackageUpdateRequest Dequeue()
    {
        lock (_queue)
        {
            // Throws InvalidOperationException when the queue is empty; PackageUpdateConsumer.Tick
            // checks Count before calling it.
            return _queue.Dequeue();
        }
    }

    /// <summary>
    /// PackageUpdateRequest does not currently have an Equals method/operator override,
    /// so this uses reference equality
    /// </summary>
    public bool Remove(PackageUpdateRequest request)
    {
        lock (_queue)
        {
            var removed = false;
            var newQueue = new Queue<PackageUpdateRequest>();
            // Drains the queue, then refills it with the kept items in order; every
            // reference-equal copy is dropped, so removing A from [A, B, A] leaves [B] and returns
            // true.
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

            while (newQueue.Count > 0)
            {
                _queue.Enqueue(newQueue.Dequeue());
            }
            return removed;
        }
    }

    public IReadOnlyList<PackageUpdateRequest> ToList()
    {
        lock (_queue)
        {
            // Returns a new list, so later changes to the queue do not affect it.
            return _queue.ToList();
        }
    }
}
