using System.Collections;

namespace CorePlugins.Utils
{
    /// <summary>
    /// A first-in first-out queue of messages (CorePlugins.ErrorQueue) that the host reads and empties.
    /// </summary>
    public interface IMessageQueue<TMessage> : IEnumerable<TMessage>, ICollection
    {
        void Enqueue(TMessage message);
        bool TryDequeue(out TMessage message);
    }
}
