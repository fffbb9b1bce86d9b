/*
 * Wraps a plain queue of messages, dropping nulls and optionally echoing each message to the log
 * as it is enqueued; reads, copies and dequeues pass straight to the inner queue.
 */
using System.Collections;
using CorePlugins.Utils;

namespace CorePlugins.ErrorHandling
{
    internal class MessageQueue<TMessage> : IMessageQueue<TMessage>
    {
        private Queue<TMessage> _queue = new Queue<TMessage>();

        public bool WriteErrorsToLog { get; set; }

        public int Count => _queue.Count;

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        public IEnumerator<TMessage> GetEnumerator() => _queue.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void CopyTo(Array array, int index) => _queue.ToArray().CopyTo(array, index);

        public void Enqueue(TMessage message)
        {
            if (message is null) { return; }
            // Logging happens only when it is enabled and the message's text is non-empty, so a
            // message with blank text is still queued but not logged.
            if (WriteErrorsToLog && !string.IsNullOrEmpty(message.ToString())) { Log.WriteLine(ILog.eLog.Default, message.ToString()); }
            _queue.Enqueue(message);
        }

        public TMessage Dequeue() => _queue.Dequeue();

        public bool TryDequeue(out TMessage message) => _queue.TryDequeue(out message!);

    }
}
