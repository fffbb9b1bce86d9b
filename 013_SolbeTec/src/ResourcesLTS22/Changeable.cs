/*
 * Implements the property-change plumbing shared by changeable objects. Setters go through
 * SetValueAndThrowChangeIn, which records an undo command, moves ownership of IChangeable values
 * and raises a change through the object's Throw_Change. Listeners are kept in a dictionary from
 * property name to a callback list. StartWatchingForChangeIn fills it, StopWatchingForChangeIn
 * empties it, and ThrowChangeIn calls a property's list and then the wildcard list. While a
 * project is loading or converting, the setters assign silently and SetResource does nothing.
 */
using SolbeTec.ResourcesLTS22;
using System.Runtime.CompilerServices;

namespace SolbeTec.ResourcesLTS22
{
	public static class Changeable
	{
		/// <summary>
		/// Key under which listeners for every property are stored; watching with a null or blank
		/// property name maps to it.
		/// </summary>
		public static readonly string Wildcard = "*";

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T GetValue<T>(T _value) => _value;

		/// <summary>
		/// Probably never use this, it flags the change, but throws as different as can't be sure
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool SetValueAndAlwaysThrowChangeIn<T>(T _value, ref T _toSet, IChangeable _object, [CallerMemberName] string? _property = null, bool _setDirty = true)
		{
			// During loading, converting, or with events suppressed, the field is written
			// directly: no undo entry, no owner change, no event, and false is returned.
			if (ProjectInfo.Loading != null || ProjectInfo.Converting || _object.EventsSuppressed)
			{
				_toSet = _value;
				return false;
			}

			if (_toSet is IChangeable old)
			{
				old.Owner = null;
			}

			// The undo command is built before the assignment so it captures both the old and the
			// new value.
			_object.StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, _object, _property));

			// Computed here because _toSet is overwritten on the next line.
			bool unchanged = _toSet != null ? _toSet.Equals(_value) : _value != null;

			_toSet = _value;

			if (_toSet is IChangeable _new)
			{
				_new.Owner = _object;
			}

			_object.Throw_Change(_property, _object, _setDirty);

			return unchanged;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool SetValueAndThrowChangeIn<T>(T _value, ref T _toSet, IChangeable _object, [CallerMemberName] string? _property = null, bool _setDirty = true)
		{
			if (ProjectInfo.Loading != null || ProjectInfo.Converting || _object.EventsSuppressed)
			{
				_toSet = _value;
				return false;
			}

			// Worked cases: null to null returns false, and non-null to an Equals value returns
			// false. Null to non-null skips this block and goes on as a change.
			if (_toSet != null || _value == null)
			{
				if (_toSet == null || _toSet.Equals(_value))
					return false;
			}

			// The old value is released before the new one is adopted, so an IChangeable moved out
			// of the field no longer points at this object.
			if (_toSet is IChangeable old)
			{
				old.Owner = null;
			}

			_object.StoreUndoCommand(PropertyUndoCommand<T>.Create(_toSet, _value, _object, _property));

			_toSet = _value;

			if (_toSet is IChangeable _new)
			{
				_new.Owner = _object;
			}

			// The event is raised last, so listeners read the new value with its new owner already
			// set.
			_object.Throw_Change(_property, _object, _setDirty);

			return true;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void SetResource<T>(ref T _old, T _new, ChangedEventCallback _callback, string? _watchedProp = null)
			where T : ResourceBase
		{
			// Assigning the same instance does nothing. While loading or converting, not even the
			// assignment happens.
			if (!ProjectInfo.Converting && ProjectInfo.Loading == null && _old != _new)
			{
				// disconnect old
				if (_old != null)
					_old.StopWatchingForChange(_callback, _watchedProp);

				// connect up new
				if (_new != null)
					_new.StartWatchingForChange(_callback, _watchedProp);

				// assign new
				_old = _new;
			}
		}
		/// <summary>
		/// A null property name raises nothing. When the property is the wildcard itself, wildcard
		/// listeners are called only once.
		/// </summary>
		public static void ThrowChangeIn(Dictionary<string, List<ChangedEventCallback>> _events, [CallerMemberName] string? _property = null, object? _object = null)
		{
			if (_property == null)
				return;

			// Each list is copied with ToList before dispatch, so a callback can start or stop
			// watching without breaking the loop.
			if (_events.TryGetValue(_property, out List<ChangedEventCallback>? watching))
				foreach (ChangedEventCallback cb in watching.ToList())
					cb(_object, _property);

			// notify anything wildcard
			if (Wildcard != _property)
				if (_events.TryGetValue(Wildcard, out watching))
					foreach (ChangedEventCallback cb in watching.ToList())
						cb(_object, _property);
		}
		public static void StartWatchingForChangeIn(Dictionary<string, List<ChangedEventCallback>> _events, ChangedEventCallback _callback, string? _property = null)
		{
			if (string.IsNullOrWhiteSpace(_property))
				_property = Wildcard;

			if (!_events.TryGetValue(_property, out List<ChangedEventCallback>? watching))
				watching = new List<ChangedEventCallback>();
			// if we are loading we need to ensure we get all changes so don't bother checking for duplications
			if (ProjectInfo.Loading != null)
				watching.Add(_callback);
			else if (!watching.Contains(_callback))
				watching.Add(_callback);

			// Written back every time because a newly created list is not yet in the dictionary.
			_events[_property] = watching;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void StopWatchingForChangeIn(Dictionary<string, List<ChangedEventCallback>> _events, ChangedEventCallback _callback, string? _property = null)
		{
			if (string.IsNullOrWhiteSpace(_property))
				_property = Wildcard;

			if (_events.TryGetValue(_property, out List<ChangedEventCallback>? watching))
			{
				watching.Remove(_callback);
				_events[_property] = watching;
			}
		}
	}
}
