using System;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The value-type form of WeakEvent, held in a field and handed out by ref (ref WeakEventStruct&lt;T&gt;
    /// properties): the listeners live in a WeakEvent made on the first one added, so a default instance
    /// raises nothing.
    /// </summary>
    public struct WeakEventStruct<TEvent> where TEvent : class
    {
        private WeakEvent<TEvent> m_event;

        public WeakEventStruct()
        {
            m_event = new WeakEvent<TEvent>();
        }

        private WeakEvent<TEvent> Event => m_event ??= new WeakEvent<TEvent>();

        public bool HasListeners => m_event?.HasListeners ?? false;

        public void DoEveryTime(TEvent _delegate) => Event.DoEveryTime(_delegate);

        public void DoOnce(TEvent _delegate) => Event.DoOnce(_delegate);

        public void Remove(TEvent _delegate) => m_event?.Remove(_delegate);

        public void ClearListeners() => m_event?.ClearListeners();

        public object Throw(params object[] _args) => m_event?.Throw(_args);

        public object ThrowInterrupt(Func<object, bool> interruptDecision, params object[] _args) => m_event?.ThrowInterrupt(interruptDecision, _args);
    }
}
