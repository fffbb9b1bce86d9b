/*
 * Holds pending update requests in first-in, first-out order behind a single lock, so each member
 * runs as one atomic step on the shared queue.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Plugins.PackageManager;

public class PackageUpdateQueue
{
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

    /// <summary>
    /// Every access locks this queue field. Remove refills the same instance rather than replacing
    /// it, so every caller always locks the queue that is in use.
    /// </summary>
    private Queue<PackageUpdateRequest> _queue = new();

    public void Enqueue(PackageUpdateRequest request)
    {
        lock (_queue)
        {
            _queue.Enqueue(request);
        }
    }

    /// <summary>
    /// Like Queue.Dequeue, this throws InvalidOperationException when the queue is empty, so
    /// callers check Count first, as Tick does.
    /// </summary>
    public PackageUpdateRequest Dequeue()
    {
        lock (_queue)
        {
            return _queue.Dequeue();
        }
    }

    /// <summary>
    /// Matches by reference, not by value, and drops every occurrence of that instance while
    /// keeping the rest in order; for example, [A, B, A, C] with A becomes [B, C] and returns true.
    /// </summary>
    public bool Remove(PackageUpdateRequest request)
    {
        lock (_queue)
        {
            bool removed = false;
            var newQueue = new Queue<PackageUpdateRequest>();
            while (_queue.Count > 0)
            {
                var pkg = _queue.Dequeue();
                if (ReferenceEquals(pkg, request))
                {
                    removed = true;
                    continue;
                }
                newQueue.Enqueue(pkg);
            }

            foreach (var item in newQueue)
            {
                _queue.Enqueue(item);
            }
            return removed;
        }
    }
    
    public IReadOnlyList<PackageUpdateRequest> ToList()
    {
        lock (_queue)
        {
            return _queue.ToList();
        }
    }
}
