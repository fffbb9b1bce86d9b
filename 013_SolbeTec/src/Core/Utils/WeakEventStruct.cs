using System;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The value-type form of WeakEvent that gadgets and editor models hold as fields (and hand out by ref): it
    /// carries one WeakEvent, made when the field is initialised with new() or on first use, so copies made after
    /// that share its listeners.
    /// </summary>
    public struct WeakEventStruct<TEvent> where TEvent : class
    {
        private WeakEvent<TEvent> m_event;

        public WeakEventStruct()
        {
            m_event = new WeakEvent<TEvent>();
        }

        private WeakEvent<TEvent> Event => m_event ??= new WeakEvent<TEvent>();

        public bool HasListeners => m_event != null && m_event.HasListeners;

        public void DoEveryTime(TEvent _delegate) => Event.DoEveryTime(_delegate);

        public void DoOnce(TEvent _delegate) => Event.DoOnce(_delegate);

        public void Remove(TEvent _delegate) => m_event?.Remove(_delegate);

        public void ClearListeners() => m_event?.ClearListeners();

        public object Throw(params object[] _args) => m_event?.Throw(_args);

        public object ThrowInterrupt(Func<object, bool> interruptDecision, params object[] _args) => m_event?.ThrowInterrupt(interruptDecision, _args);
    }
}
