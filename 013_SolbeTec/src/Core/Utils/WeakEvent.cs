using System;
using System.Collections.Generic;
using System.Reflection;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// An event whose listeners are held weakly: a listener whose target object has been collected
    /// is dropped instead of keeping the target alive. Compiler-made closures are held strongly
    /// (nothing else refers to them). Listeners added with DoOnce are removed after their first call.
    /// </summary>
    public class WeakEvent<TEvent> where TEvent : class
    {
        private sealed class Entry
        {
            public WeakReference Target;
            public object StrongTarget;
            public MethodInfo Method;
            public bool Once;

            public object GetTarget() => StrongTarget ?? Target?.Target;
            public bool IsAlive => Target == null || Target.IsAlive;
        }

        private readonly List<Entry> m_entries = new List<Entry>();
        private readonly object m_lock = new object();

        public bool HasListeners
        {
            get { lock (m_lock) { m_entries.RemoveAll(e => !e.IsAlive); return m_entries.Count > 0; } }
        }

        public void DoEveryTime(TEvent _delegate) => Add(_delegate, false);

        public void DoOnce(TEvent _delegate) => Add(_delegate, true);

        private void Add(TEvent _delegate, bool _once)
        {
            if (_delegate is not Delegate d) return;
            lock (m_lock)
            {
                foreach (Delegate single in d.GetInvocationList())
                {
                    var e = new Entry { Method = single.Method, Once = _once };
                    object target = single.Target;
                    if (target != null)
                    {
                        if (target.GetType().Name.Contains("<>") || target is Delegate) e.StrongTarget = target;
                        else e.Target = new WeakReference(target);
                    }
                    m_entries.Add(e);
                }
            }
        }

        public void Remove(TEvent _delegate)
        {
            if (_delegate is not Delegate d) return;
            lock (m_lock)
            {
                foreach (Delegate single in d.GetInvocationList())
                {
                    int i = m_entries.FindIndex(e => e.Method == single.Method && ReferenceEquals(e.GetTarget(), single.Target));
                    if (i >= 0) m_entries.RemoveAt(i);
                }
            }
        }

        public void ClearListeners()
        {
            lock (m_lock) { m_entries.Clear(); }
        }

        /// <summary>Calls every live listener with the arguments; returns the last listener's result.</summary>
        public object Throw(params object[] _args) => ThrowInterrupt(null, _args);

        /// <summary>
        /// Calls the listeners in order; stops after a listener whose result makes interruptDecision
        /// return true. Returns the last result.
        /// </summary>
        public object ThrowInterrupt(Func<object, bool> interruptDecision, params object[] _args)
        {
            List<Entry> entries;
            lock (m_lock)
            {
                m_entries.RemoveAll(e => !e.IsAlive);
                entries = new List<Entry>(m_entries);
                m_entries.RemoveAll(e => e.Once);
            }
            object result = null;
            foreach (Entry e in entries)
            {
                object target = e.GetTarget();
                if (target == null && !e.Method.IsStatic) continue;
                try
                {
                    // Throw(null) binds the null to the argument array: a one-parameter listener gets the null.
                    result = e.Method.Invoke(target, _args ?? (e.Method.GetParameters().Length == 1 ? new object[] { null } : null));
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
                if (interruptDecision != null && interruptDecision(result)) break;
            }
            return result;
        }
    }
}
