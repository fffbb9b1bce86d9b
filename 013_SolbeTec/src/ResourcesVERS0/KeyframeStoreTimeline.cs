using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector;

namespace SolbeTec.Resources
{
	/// <summary>
	/// Stores a list of keyframes
	/// </summary>
	[DataContract]
	public class KeyframeStore<T> : IKeyframeStore, IJSONSerialise, ISerialise, IChangeable
	where T : IKeyframeData
	{
		[DataMember]
		public string resourceType
		{
			// The `1 suffix of the generic type name is replaced with the value type name, so
			// KeyframeStore`1 is written as KeyframeStore<T's name>.
			get { return GetType().Name.Replace("`1", "<" + typeof(T).Name + ">"); }
			set { /*should be left for JSON deserialisation, but is ignored*/ }
		}

		[DataMember]
		public string TypeTag
		{
			get { return ""; }
		}

		public bool ShouldSerializeTypeTag()
		{
			return !JSONSerialiseInfo.Downgrade;
		}

		[DataMember]
		public string resourceVersion
		{
			// In downgrade mode the older 1.0 version number is written instead of "2.0".
			get { return JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"; }
			set { }
		}

		public SerialiseVersion loadedVersion { get; set; }
		
		private SerialiseVersion version = new SerialiseVersion(1, 0);

		[DataMember]
		[InspectableFixedSizeArray(AllowReorder = false)]
		public ResourceList<Keyframe<T>> Keyframes { get; set; }

		public KeyframeStore()
		{
			Keyframes = new ResourceList<Keyframe<T>>();
		}

		public KeyframeStore(KeyframeStore<T> _clone)
		: this(_clone.Keyframes) { }

		public KeyframeStore(IList<Keyframe<T>> _copy)
		{
			Keyframes = new ResourceList<Keyframe<T>>();
			if (_copy == null)
				return;
			foreach (Keyframe<T> k in _copy)
				Keyframes.Add(k.Clone());
		}

		public IReadOnlyList<IKeyframe> GetKeyframes()
		{
			// Always returns a list, never null.
			return Keyframes ?? (IReadOnlyList<IKeyframe>)new IKeyframe[0];
		}

		public IKeyframe Add(IKeyframe _keyframe)
		{
			if (_keyframe == null)
				return null;
			IKeyframe result = Add(_keyframe.Key, _keyframe.GetChannelCollection(), _keyframe.Stretch, _keyframe.Length);
			// Keeps the source's id and disabled flag so that a re-added keyframe is the same
			// logical keyframe.
			result.OverrideId(_keyframe.id);
			result.Disabled = _keyframe.Disabled;
			return result;
		}

		public IKeyframe Add(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1)
		{
			return Add(_key, new ChannelValueCollection<T>(_channel, (T)_value), _stretch, _length);
		}

		public IKeyframe Add(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1)
		{
			ChannelValueCollection<T> channels = new ChannelValueCollection<T>();
			foreach (KeyValuePair<int, IKeyframeData> kvp in _channels)
			{
				channels[kvp.Key] = (T)kvp.Value;
			}
			return Add(_key, channels, _stretch, _length);
		}

		public IKeyframe Set(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1)
		{
			ChannelValueCollection<T> channels = new ChannelValueCollection<T>();
			foreach (KeyValuePair<int, IKeyframeData> kvp in _channels)
			{
				channels[kvp.Key] = (T)kvp.Value;
			}
			return Set(_key, channels, _stretch, _length);
		}
		
		public IKeyframe Set(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1)
		{
			return Set(_key, _channel, (T)_value, _stretch, _length);
		}

		/// <summary>
		/// Adds a keyframe to the list. This will shift keyframes along to allow for the new keyframe, if needed.
		/// </summary>
		/// <remarks>
		/// This generic version takes the T value type instead of IKeyframeData.
		/// Use this one for extra type safety when using the specific value type is known.
		/// </remarks>
		/// <param name="_key">The time at which the keyframe will be</param>
		/// <param name="_value">The value of the keyframe</param>
		/// <param name="_length">The amount of the timeline the keyframe value is, unstretched</param>
		/// <returns>The new keyframe instance.</returns>
		private Keyframe<T> Add(float _key, ChannelValueCollection<T> _value, bool _stretch, float _length = 1)
		{
			bool fit = false;
			if (Keyframes?.Count > 0)
			{
				Keyframe<T> found;
				
				// If we're inside a non-stretch keyframe that starts earlier, go past it
				while ((found = GetThisOrNull(_key)) != null
				&& found.Key < _key
				&& !found.Stretch)
				{
					// Jumps to the end of the non-stretch keyframe that covers _key: found.Key +
					// found.Length. For example, a key at 2 with length 3 moves _key from 3 to 5,
					// and the loop repeats if another such keyframe starts there.
					_key += found.Length + (found.Key - _key);
				}
				
				// A non-stretch keyframe already sits at this key
				if (found != null && !found.Stretch)
				{
					fit = true;
				}
				else
				{
					// Samples the new span in steps of 0.9, just under one unit, to find a
					// keyframe starting inside [_key, _key + i]. The upper bound is inclusive, so
					// a key at the very start counts.
					for (float i = 0; i < _length; i += 0.9f)
					{
						found = GetThisOrNull(_key + i);
						if (found != null && found.Key >= _key && found.Key <= _key + i)
						{
							fit = true;
							break;
						}
					}
				}
			}
		
			if (fit)
			{
				if (Keyframes?.Count > 0)
				{
					// -1 marks that no shift amount has been picked yet. The first key at or after
					// _key (the list is in key order) sets the shift, and every later key moves by
					// the same amount, so the gaps between them stay as they were.
					float move = -1;
					foreach (Keyframe<T> check in Keyframes)
					{
						if (check.Key >= _key)
						{
							if (move == -1)
								move = _key + _length - check.Key;
							check.Key += move;
						}
					}
				}
			}
		
			// Passing true skips the overlap checks in __ActualAdd, because the room has just been
			// made here.
			return __ActualAdd(true, _key, _value, _stretch, _length);
		}

		private Keyframe<T> Set(float _key, ChannelValueCollection<T> _value, bool _stretch, float _length = 1)
		{
			return __ActualAdd(false, _key, _value, _stretch, _length);
		}

		public Keyframe<T> Set(float _key, int _channel, T _value, bool _stretch, float _length = 1)
		{
			return __ActualAdd(false, _key, new ChannelValueCollection<T>(_channel, _value), _stretch, _length);
		}

		/// <summary>
		/// Common behaviour for an "Add" operation, used by both the Add and Set methods.
		/// </summary>
		/// <param name="_guaranteedfit">Does this add call the complete Add method, which resolves potential problems?</param>
		private Keyframe<T> __ActualAdd(bool _guaranteedfit, float _key, ChannelValueCollection<T> _channels, bool _stretch, float _length = 1)
		{
			if (Keyframes == null)
				Keyframes = new ResourceList<Keyframe<T>>();

			// The Set path does not shift anything. It merges onto an existing keyframe, or hands
			// off to Add when the new span would overlap.
			if (!_guaranteedfit)
			{
				//Fix it if we're trying to set at the same point as another keyframe
				Keyframe<T> found = GetThisOrNull(_key);
				if (found != null)
				{
					// A Set at a point covered by a keyframe changes that keyframe rather than
					// inserting a second one, so the same instance is returned.
					found.HandleValueAssignedOntoSelf(found, new Keyframe<T>(_key, _length, _stretch, _channels));
					return found;
				}
				
				//Fix it if we're going to overlap another keyframe
				for (float i = 0, end = _stretch ? 1 : _length; i < end; i += 0.9f)
				{
					found = GetThisOrNull(_key + i);
					if (found != null && found.Key >= _key && found.Key <= _key + i)
					{
						return Add(_key, _channels, _stretch, _length);
					}
				}
			}

			Keyframe<T> result = new Keyframe<T>(_key, _length, _stretch, _channels);

			// Don't need to worry about stretch here;
			// Add checks if there's already keyframes in the way (and if so, shifts everything)
			for (int i = 0; i < Keyframes.Count + 1; i++)
			{
				if (i == Keyframes.Count || Keyframes[i].Key > _key)
				{
					Keyframes.Insert(i, result);
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Gets the keyframe at the given key, or the closest one before that point.
		/// </summary>
		/// <param name="_key">The key to search for.</param>
		/// <returns>The keyframe at the given key, or the closest one before that point.</returns>
		public Keyframe<T> GetThisOrPrevious(float _key)
		{
			return Keyframes?.GetThisOrPrevious(_key);
		}

		/// <summary>
		/// Gets the keyframe at the given key, or null if there is none.
		/// </summary>
		/// <param name="_key">The key to search for.</param>
		/// <returns>The keyframe at the given key, or null if there is none</returns>
		public Keyframe<T> GetThisOrNull(float _key)
		{
			return Keyframes?.GetThisOrNull(_key);
		}

		/// <summary>
		/// Gets the keyframe at the given key, or the closest one after that point.
		/// </summary>
		/// <param name="_key">The key to search for</param>
		/// <returns>Keyframe at the given key, or the closest one after that point.</returns>
		public Keyframe<T> GetThisOrNext(float _key)
		{
			return Keyframes?.GetThisOrNext(_key);
		}

		public bool KeyExists(float _key, bool _ignoreCreation)
		{
			IKeyframe key = Keyframes?.GetThisOrNull(_key);
			// With _ignoreCreation set, a creation key counts as absent.
			return key != null && (!_ignoreCreation || !key.IsCreationKey);
		}

		public float GetLengthOfStretched(float _key, float _totalLength)
		{
			if (Keyframes == null)
				return 0;
			
			// _totalLength is taken as one past the last frame. The -1 below undoes this, so a
			// stretch keyframe runs to the end of the sequence, with a minimum of 1.
			_totalLength += 1;
			
			Keyframe<T> foundKey = Keyframes.FirstOrDefault(_k => _k.Key > _key);
			
			if (foundKey == null || foundKey.Key > _totalLength)
			{
				float result = _totalLength - _key - 1;
				if (result <= 0)
					return 1;
				if (_totalLength <= _key)
					return 1;
				return result;
			}
			// A following key inside the sequence ends the stretch. For example, _key 2 with the
			// next key at 7 gives 5.
			return foundKey.Key - _key;
		}

		public IKeyframe Remove(float _key, bool _shift)
		{
			if (Keyframes == null)
				return null;
			
			Keyframe<T> result = GetThisOrNull(_key);
			if (result != null)
			{
				if (_shift)
				{
					int keyindex = Keyframes.IndexOf(result);
					if (keyindex < Keyframes.Count - 1)
					{
						// A stretch keyframe frees the space up to the next key, and a fixed one
						// frees its Length. Later keys move left by that amount before the
						// removal.
						float shift = result.Stretch ? Keyframes[keyindex + 1].Key - result.Key : result.Length;
						// Goes from the end down to just after the removed keyframe, so only later
						// keys move.
						for (int i = Keyframes.Count - 1; i != keyindex; --i)
						{
							Keyframes[i].Key -= shift;
						}
					}
				}
				if (Keyframes.Remove(result))
					return result;
			}
			return null;
		}

		public void RemoveAll()
		{
			if (Keyframes == null)
				return;
			
			Keyframes.Clear();
		}

		public IKeyframe Split(float _key)
		{
			if (Keyframes == null)
				return null;
			Keyframe<T> found = GetThisOrNull(_key);
			if (found == null)
				return null;
			// A fixed keyframe one unit long cannot be split.
			if (found.Length == 1 && !found.Stretch)
				return null;

			// The second half takes the rest of the length from _key onward and a copy of the
			// channels. Both halves hold the same stretch flag.
			Keyframe<T> newKeyframe = new Keyframe<T>(_key, found.Length - (_key - found.Key), found.Stretch, found.Channels.Clone());
			// Shortens the original before Add, so the new half's start is no longer covered and
			// Add does not shift it away.
			found.Length = _key - found.Key;
			return Add(newKeyframe);
		}

		public IKeyframe Trim(float _key, bool _removeAfter, float _sequenceLength)
		{
			if (Keyframes == null)
				return null;
			Keyframe<T> found = GetThisOrNull(_key);
			if (found == null)
				return null;
			if (found.Length == 1 && !found.Stretch)
				return null;

			// How far the keyframe will be extended given its current settings
			float originalLength = found.Stretch
				? GetLengthOfStretched(found.Key, _sequenceLength)
				: found.Length;

			// Set the keyframe to not stretch
			found.Stretch = false;
			if (_removeAfter)
			{
				// Cut off everything after the trim point
				found.Length = Math.Max(1, _key - found.Key);
				return found;
			}
			else
			{
				// Reduce its length to end at the cut point, with minimum length
				found.Length = Math.Max(1, originalLength - (_key - found.Key));
				// Move the keyframe's start to the cut point
				found.Key = _key;
				return found;
			}
		}

		public float GetLastKey()
		{
			if (Keyframes == null || Keyframes.Count == 0)
				return 0;
			Keyframe<T> last = Keyframes[Keyframes.Count - 1];
			// A stretch keyframe has no fixed end, so only its start counts.
			return last.Stretch ? last.Key : last.Key + last.Length;
		}

		IKeyframe IKeyframeStore.GetThisOrPrevious(float _key)
		{
			return GetThisOrPrevious(_key);
		}

		IKeyframe IKeyframeStore.GetThisOrNull(float _key)
		{
			return GetThisOrNull(_key);
		}

		IKeyframe IKeyframeStore.GetThisOrNext(float _key)
		{
			return GetThisOrNext(_key);
		}
		#region Keyframe Cloning

		/// <summary>
		/// Creates deep copy of this KeyframeStore
		/// </summary>
		public IKeyframeStore Copy()
		{
			if (Keyframes == null)
				return new KeyframeStore<T>();

			KeyframeStore<T> store = new KeyframeStore<T>();
			store.Keyframes = new ResourceList<Keyframe<T>>(this.Keyframes.Count);

			foreach (Keyframe<T> keyframe in Keyframes)
			{
				Keyframe<T> newKeyFrame = keyframe.Clone();
				store.Keyframes.Add(newKeyFrame);
			}

			return store;
		}
		/// <summary>
		/// Creates a shallow copy to be stored for undo.
		/// </summary>
		public IKeyframeStore CloneForUndoable(GMBaseTrack _owner)
		{
			if (Keyframes == null)
				return null;

			KeyframeStore<T> store = new KeyframeStore<T>();
			store.Keyframes = new ResourceList<Keyframe<T>>(this.Keyframes.Count);

			foreach (Keyframe<T> keyframe in Keyframes)
			{
				Keyframe<T> newKeyFrame = keyframe.ShallowClone();
				store.Keyframes.Add(newKeyFrame);
			}

			return store;
		}
		#endregion
		#region Serialisation

		/// <summary>
		/// Serialises this KeyframeStore
		/// </summary>
		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}

		/// <summary>
		/// Deserialises this KeyframeStore
		/// </summary>
		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<KeyframeStore<T>>(_object, JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch(Exception e)
			{
				MessageIO.ShowError(e.Message);
				return false;
			}
		}

		public string Upgrade(string _object)
		{
			JObject root = JObject.Parse(_object);
			// Old files with no loaded version stored the list under "list". It is renamed so it
			// binds to Keyframes.
			if (null == loadedVersion && root.ContainsKey("list"))
			{
				root["Keyframes"] = root["list"];
				root.Property("list").Remove();
			}
			return JsonConvert.SerializeObject(root, JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string me = this.Serialise();
			// Compares the exact serialised text, so any change in format or field order makes
			// this fail.
			return _object == me;
		}
		#endregion
		#region IChangeable
		
		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner { get; set; }

		bool IChangeable.EventsSuppressed { get; set; }

		void IChangeable.PreUndo() { Owner?.PreUndo(); }

		object IChangeable.Undo()
		{
			return this;
		}

		void IChangeable.PostUndo() { Owner?.PostUndo(); }

		void IChangeable.PreRedo() { Owner?.PreRedo(); }

		object IChangeable.Redo()
		{
			return this;
		}

		void IChangeable.PostRedo() { Owner?.PostRedo(); }

		void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
		{
			if (_cmd == null)
				return;
			Owner?.StoreUndoCommand(_cmd);
		}

		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties
		= new Dictionary<string, List<ChangedEventCallback>>();

		public void Throw_Change(
		[System.Runtime.CompilerServices.CallerMemberName] string _property = null,
		object _object = null,
		bool _setDirty = true)
		{
			if (_object == null)
				_object = this;

			Changeable.ThrowChangeIn(watchedProperties, _property, _object);
			// Notifies local watchers first, then passes the change up to the owner.
			Owner?.Throw_Change(_property, _object, _setDirty);
		}

		void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
		}

		void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
		{
			Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
		}
		#endregion
	}

	public static class KeyframeExtensions
	{
		/// <summary>
		/// Gets the keyframe at or containing a key, or null if one doesn't exist.
		/// </summary>
		public static IKeyframe GetThisOrNull(this IReadOnlyList<IKeyframe> _keys, float _key)
		{
			if (_keys.Count == 0)
				return null;
			
			int min = 0;
			int max = _keys.Count;
			int mid = (min + max) >> 1;
			
			float keyLength;
			// Binary search over keyframes sorted by Key. It stops when the window collapses, and
			// the remaining index is checked once more below.
			while (mid != min)
			{
				// A stretch keyframe extends to the next key, and the last one extends without
				// limit. A fixed keyframe covers [Key, Key + Length).
				keyLength = _keys[mid].Stretch
					? mid + 1 < _keys.Count ? _keys[mid + 1].Key - _keys[mid].Key
					: float.MaxValue
					: _keys[mid].Length;

				// Exit if correct key is found
				if (_keys[mid].Key <= _key && _keys[mid].Key + keyLength > _key)
					return _keys[mid];
				// Steer search
				if (_keys[mid].Key > _key)
					max = mid;
				else
					min = mid;
				// Traverse next step, prepare for next loop;
				mid = (min + max) >> 1;
			}

			keyLength = _keys[mid].Stretch
				? mid + 1 < _keys.Count ? _keys[mid + 1].Key - _keys[mid].Key
				: float.MaxValue
				: _keys[mid].Length;

			if (_keys[mid].Key <= _key && _keys[mid].Key + keyLength > _key)
				return _keys[mid];
			return null;
		}

		/// <summary>
		/// Gets the keyframe at or containing a key, or null if one doesn't exist.
		/// </summary>
		public static Keyframe<T> GetThisOrNull<T>(this IReadOnlyList<Keyframe<T>> _keys, float _key)
		where T : IKeyframeData
		{
			if (_keys.Count == 0)
				return null;
			
			int min = 0;
			int max = _keys.Count;
			int mid = (min + max) >> 1;

			float keyLength;
			while (mid != min)
			{
				keyLength = _keys[mid].Stretch
					? mid + 1 < _keys.Count ? _keys[mid + 1].Key - _keys[mid].Key
					: float.MaxValue
					: _keys[mid].Length;
				
				// Exit if correct key is found
				if (_keys[mid].Key <= _key && _keys[mid].Key + keyLength > _key)
					return _keys[mid];
				// Steer search
				if (_keys[mid].Key > _key)
					max = mid;
				else
					min = mid;
				// Traverse next step, prepare for next loop;
				mid = (min + max) >> 1;
			}

			keyLength = _keys[mid].Stretch
				? mid + 1 < _keys.Count ? _keys[mid + 1].Key - _keys[mid].Key
				: float.MaxValue
				: _keys[mid].Length;

			if (_keys[mid].Key <= _key && _keys[mid].Key + keyLength > _key)
				return _keys[mid];
			return null;
		}

		/// <summary>
		/// Gets the keyframe at or containing key, or the one before it which also contains key
		/// </summary>
		/// <returns>Keyframe at key, or the closest one which starts before it</returns>
		public static Keyframe<T> GetThisOrPrevious<T>(this IList<Keyframe<T>> _keys, float _key)
		where T : IKeyframeData
		{
			if (_keys.Count == 0)
				return null;
			int min = 0;
			int max = _keys.Count;
			int mid = (min + max) >> 1;
			while (mid != min)
			{
				float keyLength = _keys[mid].Stretch
					? mid + 1 < _keys.Count ? _keys[mid + 1].Key - _keys[mid].Key
					: float.MaxValue
					: _keys[mid].Length;

				// Exit if correct key is found
				if (_keys[mid].Key <= _key && _keys[mid].Key + keyLength > _key)
					return _keys[mid];
				// Steer search
				if (_keys[mid].Key > _key)
					max = mid;
				else
					min = mid;
				// Traverse next step, prepare for next loop;
				mid = (min + max) >> 1;
			}

			// If no keyframe contains _key, this returns the nearest one that starts at or before
			// it. This can be a keyframe whose span has already ended.
			return _keys[mid].Key <= _key ? _keys[mid] : null;
		}

		/// <summary>
		/// Gets the keyframe which contains _key, or starts one after _key
		/// </summary>
		/// <returns>Keyframe at key, or the closest one after that point</returns>
		public static Keyframe<T> GetThisOrNext<T>(this IList<Keyframe<T>> _keys, float _key)
		where T : IKeyframeData
		{
			if (_keys.Count == 0)
				return null;
			
			int min = 0;
			int max = _keys.Count - 1;
			int mid;
			while (min <= max)
			{
				mid = (min + max) >> 1;
				float keyLength = _keys[mid].Stretch
					? mid + 1 < _keys.Count ? _keys[mid + 1].Key - _keys[mid].Key
					: float.MaxValue
					: _keys[mid].Length;
				// Exit if correct key is found
				if (_keys[mid].Key <= _key && _keys[mid].Key + keyLength > _key)
					return _keys[mid];
				// Steer search
				if (_keys[mid].Key < _key)
					min = mid + 1;
				else
					max = mid - 1;
			}

			// When the search fails, min is the first index whose key is not below _key.
			return min < _keys.Count && _keys[min].Key >= _key ? _keys[min] : null;
		}
	}
}
