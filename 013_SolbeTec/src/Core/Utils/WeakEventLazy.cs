/*
 * Gives a WeakEvent<TEvent>, stored under a named entry of a GMFieldList, an event-like handle
 * that looks the event up only when used. Adding a listener fetches it with NeedObject. Every
 * other member uses CanDoWithoutObject and treats a null result as no event: HasListeners is
 * false, Throw and ThrowInterrupt return null, and ClearListeners and Remove do nothing. Bind on a
 * GMFieldList builds the handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SolbeTec.Core.Utils;

namespace SolbeTec.Core.Utils
{
    /// <summary>
    /// The struct holds only the list reference and the field name, so every copy refers to the
    /// same entry.
    /// </summary>
    public struct WeakEventLazy<TEvent> where TEvent : class
    {
        GMFieldList m_ExtraFields;
        string m_FieldName;

        [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
        public WeakEventLazy(GMFieldList extraFields, string fieldName)
        {
            m_ExtraFields = extraFields;
            m_FieldName = fieldName;
        }

        public bool HasListeners
        {
            get
            {
                WeakEvent<TEvent> weakEvent = m_ExtraFields.CanDoWithoutObject<WeakEvent<TEvent>>(m_FieldName);
                return (weakEvent != null && weakEvent.HasListeners);
            }
        }

        public void DoEveryTime(TEvent _delegate)
        {
            // The result is used without a null check, unlike the read paths below.
            WeakEvent<TEvent> weakEvent = m_ExtraFields.NeedObject<WeakEvent<TEvent>>(m_FieldName);
            weakEvent.DoEveryTime(_delegate);
        }
        public void DoOnce(TEvent _delegate)
        {
            WeakEvent<TEvent> weakEvent = m_ExtraFields.NeedObject<WeakEvent<TEvent>>(m_FieldName);
            weakEvent.DoOnce(_delegate);
        }

        public void ClearListeners()
        {
            WeakEvent<TEvent> weakEvent = m_ExtraFields.CanDoWithoutObject<WeakEvent<TEvent>>(m_FieldName);
            if (weakEvent != null)
            {
                weakEvent.ClearListeners();
            }
        }

        public object Throw(params object[] _args)
        {
            WeakEvent<TEvent> weakEvent = m_ExtraFields.CanDoWithoutObject<WeakEvent<TEvent>>(m_FieldName);
            return (weakEvent != null ? weakEvent.Throw(_args) : null);
        }

        /// <summary>
        /// interruptDecision and the arguments go to WeakEvent.ThrowInterrupt unchanged; with no
        /// event stored, the result is null.
        /// </summary>
        public object ThrowInterrupt(Func<object, bool> interruptDecision, params object[] _args)
        {
            WeakEvent<TEvent> weakEvent = m_ExtraFields.CanDoWithoutObject<WeakEvent<TEvent>>(m_FieldName);
            return (weakEvent != null ? weakEvent.ThrowInterrupt(interruptDecision, _args) : null);
        }

        public void Remove(TEvent _delegate)
        {
            WeakEvent<TEvent> weakEvent = m_ExtraFields.CanDoWithoutObject<WeakEvent<TEvent>>(m_FieldName);
            if (weakEvent != null)
            {
                weakEvent.Remove(_delegate);
            }
        }
    }

    public static class WeakEventLazyExtensionMethods
    {
        [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
        public static WeakEventLazy<TEvent> Bind<TEvent>(this GMFieldList gmFieldList, string fieldName) where TEvent : class
        {
            // Each call makes a new handle, and handles with the same list and field name reach
            // the same stored event.
            return new WeakEventLazy<TEvent>(gmFieldList, fieldName);
        }
    }
}
