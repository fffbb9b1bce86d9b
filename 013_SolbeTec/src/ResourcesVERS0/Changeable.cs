/*
 * Provides shared plumbing for change-tracked properties. Setters record an undo command, move
 * ownership of IChangeable values, and raise a change on the owning object. ThrowChangeIn delivers
 * changes to callbacks kept per property name in a caller-supplied dictionary. While ProjectInfo
 * reports loading or converting, or while the object suppresses events, setters only assign, so no
 * undo entries or notifications arise. Subscriptions under Wildcard receive changes to every
 * property.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;


namespace SolbeTec.Resources
{
    public static class Changeable
    {
        /// <summary>
        /// Key for subscribers to all properties; it is also used whenever a blank property name is
        /// given.
        /// </summary>
        public static readonly string Wildcard = "*";

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetValue<T>(T _value)
        {
            return _value;
        }

        /// <summary>
        /// Records undo and raises the change even when the new value equals the old one; the
        /// return value only reports whether they differed. Example: setting 5 over 5 still stores
        /// an undo command and fires, but returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool SetValueAndAlwaysThrowChangeIn<T>(T _value, ref T _toSet, IChangeable _object, [System.Runtime.CompilerServices.CallerMemberName] string _property = null, bool _setDirty = true)
        {
            // Don't save data when loading project.
            // This also excludes: when resource (room, sprite etc.) is added (new FooData(), for any resource GameMaker editor).
            if (ProjectInfo.IsLoading || ProjectInfo.Converting || _object.EventsSuppressed)
            {
                _toSet = _value;
                return false;
            }

           
            // The replaced value stops being owned by this object before the new value is attached
            // below.
            if (_toSet is IChangeable oldChangeable)
                oldChangeable.Owner = null;


            _object.StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, _object, _property));

            // Computed before the assignment, while _toSet still holds the old value; two nulls
            // count as unchanged.
            bool IsBit = _toSet != null ? !_toSet.Equals(_value) : _value != null;

            _toSet = _value;



            if (_toSet is IChangeable newChangeable)
                newChangeable.Owner = _object;

            _object.Throw_Change(_property, _object, _setDirty);

            return IsBit;
        }

        /// <summary>
        /// Unlike SetValueAndAlwaysThrowChangeIn, this does nothing and returns false when the
        /// value is unchanged, so neither an undo entry nor an event is produced.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool SetValueAndThrowChangeIn<T>(T _value, ref T _toSet, IChangeable _object, [System.Runtime.CompilerServices.CallerMemberName] string _property = null, bool _setDirty = true)
        {
           

            // Don't save data when loading project.
            // This also excludes: when resource (room, sprite etc.) is added (new FooData(), for any resource GameMaker editor).
            if (ProjectInfo.IsLoading || ProjectInfo.Converting || _object.EventsSuppressed)
            {
                _toSet = _value;
                return false;
            }

            // Skips equal values: both null, or a non-null old value that Equals the new one. A
            // null old value with a non-null new value always counts as a change, which avoids
            // calling Equals on null.
            if (_toSet != null || _value == null)
            {
                if (_toSet == null || _toSet.Equals(_value))
                {
                    return false;
                }
            }

           

            if (_toSet is IChangeable oldChangeable)
                oldChangeable.Owner = null;

            // The undo command is built from the old value, so it must be stored before the
            // assignment.
            _object.StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, _object, _property));

            _toSet = _value;

           
            if (_toSet is IChangeable newChangeable)
                newChangeable.Owner = _object;

            _object.Throw_Change(_property, _object, _setDirty);

            return true;
        }

        

        /// <summary>
        /// When the reference changes, moves the change subscription from the old resource to the
        /// new one. During loading or converting, the field itself is also left unassigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetResource<T>(ref T _old, T _new, ChangedEventCallback _callback, string _watchedProp = null) where T : ResourceBase
        {
            if (ProjectInfo.Converting || ProjectInfo.IsLoading)
                return;

            if (!ReferenceEquals(_old, _new))
            {
                if (_old != null)
                    _old.StopWatchingForChange(_callback, _watchedProp);

                if (_new != null)
                    _new.StartWatchingForChange(_callback, _watchedProp);

                _old = _new;
            }
        }

        /// <summary>
        /// Notifies subscribers of the named property first, then wildcard subscribers with the
        /// same name; when the name is Wildcard itself they are called only once. Each list is
        /// copied before iterating so callbacks may subscribe or unsubscribe meanwhile.
        /// </summary>
        public static void ThrowChangeIn(IDictionary<string, List<ChangedEventCallback>> _events, [System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null)
        {
            if (_property == null)
                return;

            if (_events.TryGetValue(_property, out _))
            {
                foreach (ChangedEventCallback func in _events[_property].ToList())
                    func(_object, _property);
            }

            // Wildcard broadcast
            if (Wildcard != _property)
            {
                // Call wildcard
                if (_events.TryGetValue(Wildcard, out _))
                {
                    foreach (ChangedEventCallback func in _events[Wildcard].ToList())
                        func(_object, _property);
                }
            }
        }

        /// <summary>
        /// While loading, the same callback can be added more than once; at other times duplicates
        /// are ignored. The list is written back so that a newly created one gets stored.
        /// </summary>
        public static void StartWatchingForChangeIn(IDictionary<string, List<ChangedEventCallback>> _events, ChangedEventCallback _callback, string _property = null)
        {
            // null is the same as using Wildcard as a parameter
            if (string.IsNullOrWhiteSpace(_property))
                _property = Wildcard;

            if (!_events.TryGetValue(_property, out var events))
                events = new List<ChangedEventCallback>();

            if (ProjectInfo.IsLoading)
                events.Add(_callback);
            else
            {
                if (!events.Contains(_callback))
                    events.Add(_callback);
            }

            _events[_property] = events;
        }
        /// <summary>
        /// Removes one occurrence of the callback; an emptied list stays in the dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void StopWatchingForChangeIn(IDictionary<string, List<ChangedEventCallback>> _events, ChangedEventCallback _callback, string _property = null)
        {
            if (string.IsNullOrWhiteSpace(_property))
                _property = Wildcard;

            if (_events.TryGetValue(_property, out var events))
            {
                events.Remove(_callback);
                _events[_property] = events;
            }
        }
    }
}
