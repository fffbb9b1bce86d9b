/*
 * Stores a track's keyframes in one list kept sorted by Key. Each keyframe covers the half-open
 * range from Key to Key + Length or, when Stretch is set, up to the next keyframe; a stretched
 * last keyframe is unbounded. Add inserts at a free spot and pushes later keyframes right when the
 * new one would overlap. Set overwrites the keyframe already covering a key and falls back to Add
 * only on overlap; both paths end in __ActualAdd, which does the sorted insert. Lookups use the
 * binary searches in KeyframeExtensions, which depend on that sort order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22;

[DataContract]
public class KeyframeStore<T> : IKeyframeStore, IJSONSerialise, ISerialise, IChangeable
	where T : IKeyframeData
{
	/// <summary>
	/// Written out as resourceVersion; Upgrade renames fields only while loadedVersion is null.
	/// </summary>
	private SerialiseVersion version = new SerialiseVersion(1, 0);
	private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
	/// <summary>
	/// This list must stay sorted by Key, because every lookup below is a binary search over it.
	/// </summary>
	[DataMember]
	[InspectableFixedSizeArray(AllowReorder = false)]
	public ResourceList<Keyframe<T>> Keyframes { get; set; }

	[DataMember]
	public string resourceVersion => version.ToString();

	public SerialiseVersion loadedVersion { get; set; }

	/// <summary>
	/// The generic name suffix is replaced by the element type, so T = AudioKeyframe gives
	/// "KeyframeStore&lt;AudioKeyframe&gt;".
	/// </summary>
	[DataMember]
	public string resourceType => GetType().Name.Replace("`1", "<" + typeof(T).Name + ">");

	public KeyframeStore()
	{
		Keyframes = new ResourceList<Keyframe<T>>();
	}

	/// <summary>
	/// Each keyframe of _clone is cloned rather than shared.
	/// </summary>
	public KeyframeStore(KeyframeStore<T> _clone) : this((IList<Keyframe<T>>)_clone.Keyframes)
	{
	}

	/// <summary>
	/// A null list gives an empty store. Items are appended in their given order, so the source
	/// must already be sorted.
	/// </summary>
	public KeyframeStore(IList<Keyframe<T>> _copy)
	{
		Keyframes = new ResourceList<Keyframe<T>>();
		if (_copy == null)
		{
			return;
		}
		foreach (Keyframe<T> item in _copy)
		{
			Keyframes.Add(item.Clone());
		}
	}

	/// <summary>
	/// Returns the live list itself, or an empty array when the list is null.
	/// </summary>
	public IReadOnlyList<IKeyframe> GetKeyframes()
	{
		if (Keyframes == null)
		{
			return new IKeyframe[0];
		}
		return Keyframes;
	}

	/// <summary>
	/// Re-adds another keyframe's key, channels, stretch and length through the shifting Add path,
	/// then copies its id and Disabled flag onto the new keyframe. The key may end up moved past
	/// occupied frames.
	/// </summary>
	public IKeyframe Add(IKeyframe _keyframe)
	{
		if (_keyframe == null)
		{
			return null;
		}
		IKeyframe obj = Add(_keyframe.Key, _keyframe.GetChannelCollection(), _keyframe.Stretch, _keyframe.Length);
		obj.OverrideId(_keyframe.id);
		obj.Disabled = _keyframe.Disabled;
		return obj;
	}

	/// <summary>
	/// Each value is cast to T, so data of another keyframe type throws InvalidCastException.
	/// </summary>
	public IKeyframe Add(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1f)
	{
		return Add(_key, new ChannelValueCollection<T>(_channel, (T)_value), _stretch, _length);
	}

	public IKeyframe Add(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1f)
	{
		ChannelValueCollection<T> channelValueCollection = new ChannelValueCollection<T>();
		foreach (KeyValuePair<int, IKeyframeData> _channel in _channels)
		{
			channelValueCollection[_channel.Key] = (T)_channel.Value;
		}
		return Add(_key, channelValueCollection, _stretch, _length);
	}

	/// <summary>
	/// Uses the same conversion as Add, but the result goes through Set, which overwrites instead
	/// of shifting.
	/// </summary>
	public IKeyframe Set(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1f)
	{
		ChannelValueCollection<T> channelValueCollection = new ChannelValueCollection<T>();
		foreach (KeyValuePair<int, IKeyframeData> _channel in _channels)
		{
			channelValueCollection[_channel.Key] = (T)_channel.Value;
		}
		return Set(_key, channelValueCollection, _stretch, _length);
	}

	public IKeyframe Set(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1f)
	{
		return Set(_key, _channel, (T)_value, _stretch, _length);
	}

	/// <summary>
	/// First slides _key forward past any fixed-length keyframe that covers it. A collision is then
	/// flagged when a fixed keyframe starts exactly at _key, or when one starts inside the probed
	/// span of the new keyframe. On a collision, later keyframes are pushed right before the
	/// insert.
	/// </summary>
	private Keyframe<T> Add(float _key, ChannelValueCollection<T> _value, bool _stretch, float _length = 1f)
	{
		bool flag = false;
		if (Keyframes?.Count > 0)
		{
			Keyframe<T> keyframe;
			while (true)
			{
				keyframe = GetThisOrNull(_key);
				if (keyframe == null || keyframe.Key >= _key || keyframe.Stretch)
				{
					break;
				}
				// This sets _key to the covering keyframe's end: a keyframe at 10 with length 5
				// moves a request at 12 to 12 + 5 + (10 - 12) = 15. The loop repeats in case
				// another keyframe covers 15.
				_key += keyframe.Length + (keyframe.Key - _key);
			}
			// A non-null fixed keyframe here must start at _key itself, because the loop stops on
			// such a keyframe only when its Key equals _key.
			if (keyframe != null && !keyframe.Stretch)
			{
				flag = true;
			}
			else
			{
				// Probes in steps of 0.9 from _key up to, but not including, _key + _length, and
				// flags the first keyframe starting within the probed range. A length of 2 probes
				// offsets 0, 0.9 and 1.8.
				for (float num = 0f; num < _length; num += 0.9f)
				{
					keyframe = GetThisOrNull(_key + num);
					if (keyframe != null && keyframe.Key >= _key && keyframe.Key <= _key + num)
					{
						flag = true;
						break;
					}
				}
			}
		}
		if (flag && Keyframes?.Count > 0)
		{
			// -1 marks that no shift has been computed yet. Every keyframe at or after _key moves
			// by the same amount, taken from the first such keyframe so that it lands at the new
			// key's end. A new key at 15 with length 3 and a following key at 16 gives 15 + 3 - 16
			// = 2, moving that key to 18.
			float num2 = -1f;
			foreach (Keyframe<T> keyframe2 in Keyframes)
			{
				if (keyframe2.Key >= _key)
				{
					if (num2 == -1f)
					{
						num2 = _key + _length - keyframe2.Key;
					}
					keyframe2.Key += num2;
				}
			}
		}
		// Room has been made, so the insert skips the overlap checks.
		return __ActualAdd(_guaranteedfit: true, _key, _value, _stretch, _length);
	}

	private Keyframe<T> Set(float _key, ChannelValueCollection<T> _value, bool _stretch, float _length = 1f)
	{
		return __ActualAdd(_guaranteedfit: false, _key, _value, _stretch, _length);
	}

	public Keyframe<T> Set(float _key, int _channel, T _value, bool _stretch, float _length = 1f)
	{
		return __ActualAdd(_guaranteedfit: false, _key, new ChannelValueCollection<T>(_channel, _value), _stretch, _length);
	}

	/// <summary>
	/// With _guaranteedfit false, a keyframe already covering _key takes the new values through
	/// HandleValueAssignedOntoSelf and is returned instead of a new one. If a keyframe instead
	/// starts inside the probed span, the request goes to Add so that later keys are shifted. A
	/// stretched request probes a span of 1 instead of its length.
	/// </summary>
	private Keyframe<T> __ActualAdd(bool _guaranteedfit, float _key, ChannelValueCollection<T> _channels, bool _stretch, float _length = 1f)
	{
		if (Keyframes == null)
		{
			Keyframes = new ResourceList<Keyframe<T>>();
		}
		if (!_guaranteedfit)
		{
			float num = (_stretch ? 1 : _length);
			Keyframe<T> thisOrNull = GetThisOrNull(_key);
			if (thisOrNull != null)
			{
				thisOrNull.HandleValueAssignedOntoSelf(thisOrNull, new Keyframe<T>(_key, _length, _stretch, _channels));
				return thisOrNull;
			}
			for (float num2 = 0f; num2 < num; num2 += 0.9f)
			{
				thisOrNull = GetThisOrNull(_key + num2);
				if (thisOrNull != null && thisOrNull.Key >= _key && thisOrNull.Key <= _key + num2)
				{
					return Add(_key, _channels, _stretch, _length);
				}
			}
		}
		Keyframe<T> keyframe = new Keyframe<T>(_key, _length, _stretch, _channels);
		// Inserts before the first keyframe whose Key is greater, so equal keys go after existing
		// ones and the list stays sorted; the extra iteration appends at the end.
		for (int i = 0; i < Keyframes.Count + 1; i++)
		{
			if (i == Keyframes.Count || Keyframes[i].Key > _key)
			{
				Keyframes.Insert(i, keyframe);
				break;
			}
		}
		return keyframe;
	}

	public Keyframe<T> GetThisOrPrevious(float _key)
	{
		return Keyframes?.GetThisOrPrevious(_key);
	}

	public Keyframe<T> GetThisOrNull(float _key)
	{
		return Keyframes?.GetThisOrNull(_key);
	}

	public Keyframe<T> GetThisOrNext(float _key)
	{
		return Keyframes?.GetThisOrNext(_key);
	}

	/// <summary>
	/// When _ignoreCreation is set, a covering keyframe with IsCreationKey counts as absent.
	/// </summary>
	public bool KeyExists(float _key, bool _ignoreCreation)
	{
		IKeyframe keyframe = GetThisOrNull(_key);
		if (keyframe == null || (_ignoreCreation && keyframe.IsCreationKey))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A stretched key runs to the next later keyframe or, if none starts within the sequence, to
	/// the sequence end. For a key at 10 in a sequence of length 30, this gives 20 with no later
	/// key and 4 with a key at 14. A result of zero or less becomes 1.
	/// </summary>
	public float GetLengthOfStretched(float _key, float _totalLength)
	{
		if (Keyframes == null)
		{
			return 0f;
		}
		_totalLength += 1f;
		Keyframe<T> keyframe = Keyframes.FirstOrDefault((Keyframe<T> _k) => _k.Key > _key);
		if (keyframe == null || keyframe.Key > _totalLength)
		{
			float num = _totalLength - _key - 1f;
			if (num <= 0f || _totalLength <= _key)
			{
				return 1f;
			}
			return num;
		}
		return keyframe.Key - _key;
	}

	/// <summary>
	/// With _shift, every later keyframe moves back by the removed keyframe's span: its length or,
	/// for a stretched key, the gap to the next key. Removing the key at 0 of length 5 from keys 0,
	/// 5 and 9 leaves keys at 0 and 4. Removing the last keyframe shifts nothing, and null is
	/// returned when no keyframe covers _key.
	/// </summary>
	public IKeyframe Remove(float _key, bool _shift)
	{
		if (Keyframes == null)
		{
			return null;
		}
		Keyframe<T> thisOrNull = GetThisOrNull(_key);
		if (thisOrNull != null)
		{
			if (_shift)
			{
				int num = Keyframes.IndexOf(thisOrNull);
				if (num < Keyframes.Count - 1)
				{
					float num2 = (thisOrNull.Stretch ? (Keyframes[num + 1].Key - thisOrNull.Key) : thisOrNull.Length);
					// Walks from the end down to just after the removed index.
					for (int num3 = Keyframes.Count - 1; num3 != num; num3--)
					{
						Keyframes[num3].Key -= num2;
					}
				}
			}
			if (Keyframes.Remove(thisOrNull))
			{
				return thisOrNull;
			}
		}
		return null;
	}

	public void RemoveAll()
	{
		if (Keyframes == null)
		{
			return;
		}
		Keyframes.Clear();
	}

	/// <summary>
	/// A fixed keyframe of length 1 cannot be split. The tail from _key keeps the stretch flag and
	/// a copy of the channels, the head is cut to end at _key, and the tail is re-added through
	/// Add(IKeyframe). Splitting a key at 10 of length 6 at 13 leaves key 10 with length 3 and a
	/// new key 13 with length 3, and the returned keyframe is the one Add created.
	/// </summary>
	public IKeyframe Split(float _key)
	{
		if (Keyframes == null)
		{
			return null;
		}
		Keyframe<T> thisOrNull = GetThisOrNull(_key);
		if (thisOrNull == null)
		{
			return null;
		}
		if (thisOrNull.Length == 1f && !thisOrNull.Stretch)
		{
			return null;
		}
		Keyframe<T> keyframe = new Keyframe<T>(_key, thisOrNull.Length - (_key - thisOrNull.Key), thisOrNull.Stretch, thisOrNull.Channels.Clone());
		thisOrNull.Length = _key - thisOrNull.Key;
		return Add(keyframe);
	}

	/// <summary>
	/// A stretched keyframe first takes its current stretched length as a fixed length and loses
	/// the stretch flag. Then either the part from _key onward is dropped, or the part before _key
	/// is dropped and the key moves to _key, and lengths never fall below 1. A key at 10 of length
	/// 8 trimmed at 13 becomes length 3 with _removeAfter, and otherwise becomes key 13 with length
	/// 5.
	/// </summary>
	public IKeyframe Trim(float _key, bool _removeAfter, float _sequenceLength)
	{
		if (Keyframes == null)
		{
			return null;
		}
		Keyframe<T> thisOrNull = GetThisOrNull(_key);
		if (thisOrNull == null)
		{
			return null;
		}
		if (thisOrNull.Length == 1f && !thisOrNull.Stretch)
		{
			return null;
		}
		if (thisOrNull.Stretch)
		{
			thisOrNull.Length = GetLengthOfStretched(thisOrNull.Key, _sequenceLength);
		}
		else
		{
			_ = thisOrNull.Length;
		}
		thisOrNull.Stretch = false;
		if (_removeAfter)
		{
			thisOrNull.Length = Math.Max(1f, _key - thisOrNull.Key);
		}
		else
		{
			thisOrNull.Length = Math.Max(1f, thisOrNull.Length - (_key - thisOrNull.Key));
			thisOrNull.Key = _key;
		}
		return thisOrNull;
	}

	/// <summary>
	/// Returns the end of a fixed last keyframe but only the start of a stretched one, and 0 when
	/// the store is empty.
	/// </summary>
	public float GetLastKey()
	{
		if (Keyframes == null || Keyframes.Count == 0)
		{
			return 0f;
		}
		Keyframe<T> keyframe = Keyframes[Keyframes.Count - 1];
		if (!keyframe.Stretch)
		{
			return keyframe.Key + keyframe.Length;
		}
		return keyframe.Key;
	}

	/// <summary>
	/// These explicit interface versions return the typed lookups as IKeyframe.
	/// </summary>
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

	/// <summary>
	/// Makes a deep copy through Keyframe.Clone, and a null list still yields an empty store. Owner
	/// is not carried over.
	/// </summary>
	public IKeyframeStore Copy()
	{
		if (Keyframes == null)
		{
			return new KeyframeStore<T>();
		}
		KeyframeStore<T> keyframeStore = new KeyframeStore<T>();
		keyframeStore.Keyframes = new ResourceList<Keyframe<T>>(Keyframes.Count);
		foreach (Keyframe<T> keyframe in Keyframes)
		{
			Keyframe<T> item = keyframe.Clone();
			keyframeStore.Keyframes.Add(item);
		}
		return keyframeStore;
	}

	/// <summary>
	/// Unlike Copy, this shallow-clones each keyframe, and a null list returns null instead of an
	/// empty store.
	/// </summary>
	public IKeyframeStore CloneForUndoable(GMBaseTrack _owner)
	{
		if (Keyframes == null)
		{
			return null;
		}
		KeyframeStore<T> obj = new KeyframeStore<T>
		{
			Keyframes = new ResourceList<Keyframe<T>>(Keyframes.Count)
		};
		foreach (Keyframe<T> keyframe in Keyframes)
		{
			Keyframe<T> item = keyframe.ShallowClone();
			obj.Keyframes.Add(item);
		}
		return obj;
	}

	public string Serialise()
	{
		return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
	}

	/// <summary>
	/// Deserialises as the concrete generic store type.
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
		catch (Exception ex)
		{
			MessageIO.ShowError(ex.Message);
			return false;
		}
	}

	/// <summary>
	/// Old JSON with no loaded version stored the list under "list", and it is moved to
	/// "Keyframes".
	/// </summary>
	public string Upgrade(string _object)
	{
		JObject jObject = JObject.Parse(_object);
		if (null == loadedVersion && jObject.ContainsKey("list"))
		{
			jObject["Keyframes"] = jObject["list"];
			jObject.Property("list").Remove();
		}
		return JsonConvert.SerializeObject(jObject, JSONSerialiseInfo.DefaultSettings);
	}

	/// <summary>
	/// Exact string match with a fresh serialisation.
	/// </summary>
	public bool Verify(string _object)
	{
		return _object == Serialise();
	}

	[InspectableIgnore]
	[UndoDisable]
	[IgnoreDataMember]
	public IChangeable Owner { get; set; }

	bool IChangeable.EventsSuppressed { get; set; }

	/// <summary>
	/// As in the keyframe data classes, the undo hooks forward to Owner, and Undo and Redo return
	/// this store.
	/// </summary>
	void IChangeable.PreUndo()
	{
		Owner?.PreUndo();
	}

	object IChangeable.Undo()
	{
		return this;
	}

	void IChangeable.PostUndo()
	{
		Owner?.PostUndo();
	}

	void IChangeable.PreRedo()
	{
		Owner?.PreRedo();
	}

	object IChangeable.Redo()
	{
		return this;
	}

	void IChangeable.PostRedo()
	{
		Owner?.PostRedo();
	}

	void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
	{
		if (_cmd != null)
		{
			Owner?.StoreUndoCommand(_cmd);
		}
	}

	/// <summary>
	/// Notifies local watchers first, then Owner with the same arguments.
	/// </summary>
	public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
	{
		if (_object == null)
		{
			_object = this;
		}
		Changeable.ThrowChangeIn(watchedProperties, _property, _object);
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
}
public static class KeyframeExtensions
{
	/// <summary>
	/// Binary search for the keyframe covering _key in a list sorted by Key. Each keyframe's extent
	/// is its Length, or for a stretched key the gap to the next key, or float.MaxValue when it is
	/// last. The search narrows between num and num2 until the midpoint equals num, then checks
	/// that last candidate. With keys 0, 4 and 8 of length 2, querying 5 hits key 4 at once, while
	/// querying 3 narrows to key 0, which ends at 2, so the result is null.
	/// </summary>
	public static IKeyframe GetThisOrNull(this IReadOnlyList<IKeyframe> _keys, float _key)
	{
		if (_keys.Count == 0)
		{
			return null;
		}
		int num = 0;
		int num2 = _keys.Count;
		int num3 = num2 >> 1;
		while (num3 != num)
		{
			float num4 = ((!_keys[num3].Stretch) ? _keys[num3].Length : ((num3 + 1 < _keys.Count) ? (_keys[num3 + 1].Key - _keys[num3].Key) : float.MaxValue));
			if (_keys[num3].Key <= _key && _keys[num3].Key + num4 > _key)
			{
				return _keys[num3];
			}
			if (_keys[num3].Key > _key)
			{
				num2 = num3;
			}
			else
			{
				num = num3;
			}
			num3 = (num + num2) >> 1;
		}
		float num5 = ((!_keys[num3].Stretch) ? _keys[num3].Length : ((num3 + 1 < _keys.Count) ? (_keys[num3 + 1].Key - _keys[num3].Key) : float.MaxValue));
		if (_keys[num3].Key <= _key && _keys[num3].Key + num5 > _key)
		{
			return _keys[num3];
		}
		return null;
	}

	/// <summary>
	/// Typed copy of the search above, following the same rules.
	/// </summary>
	public static Keyframe<T> GetThisOrNull<T>(this IReadOnlyList<Keyframe<T>> _keys, float _key) where T : IKeyframeData
	{
		if (_keys.Count == 0)
		{
			return null;
		}
		int num = 0;
		int num2 = _keys.Count;
		int num3 = num2 >> 1;
		while (num3 != num)
		{
			float num4 = ((!_keys[num3].Stretch) ? _keys[num3].Length : ((num3 + 1 < _keys.Count) ? (_keys[num3 + 1].Key - _keys[num3].Key) : float.MaxValue));
			if (_keys[num3].Key <= _key && _keys[num3].Key + num4 > _key)
			{
				return _keys[num3];
			}
			if (_keys[num3].Key > _key)
			{
				num2 = num3;
			}
			else
			{
				num = num3;
			}
			num3 = (num + num2) >> 1;
		}
		float num5 = ((!_keys[num3].Stretch) ? _keys[num3].Length : ((num3 + 1 < _keys.Count) ? (_keys[num3 + 1].Key - _keys[num3].Key) : float.MaxValue));
		if (_keys[num3].Key <= _key && _keys[num3].Key + num5 > _key)
		{
			return _keys[num3];
		}
		return null;
	}

	/// <summary>
	/// Runs the same search, but when nothing covers _key it returns the last keyframe starting at
	/// or before _key, even if that keyframe has ended. It returns null only when _key comes before
	/// the first keyframe; with keys 0, 4 and 8 of length 2, querying 3 returns key 0.
	/// </summary>
	public static Keyframe<T> GetThisOrPrevious<T>(this IList<Keyframe<T>> _keys, float _key) where T : IKeyframeData
	{
		if (_keys.Count == 0)
		{
			return null;
		}
		int num = 0;
		int num2 = _keys.Count;
		int num3 = (num + num2) >> 1;
		while (num3 != num)
		{
			float num4 = ((!_keys[num3].Stretch) ? _keys[num3].Length : ((num3 + 1 < _keys.Count) ? (_keys[num3 + 1].Key - _keys[num3].Key) : float.MaxValue));
			if (_keys[num3].Key <= _key && _keys[num3].Key + num4 > _key)
			{
				return _keys[num3];
			}
			if (_keys[num3].Key > _key)
			{
				num2 = num3;
			}
			else
			{
				num = num3;
			}
			num3 = (num + num2) >> 1;
		}
		if (_keys[num3].Key > _key)
		{
			return null;
		}
		return _keys[num3];
	}

	/// <summary>
	/// Uses inclusive bounds. When no keyframe covers _key, num ends at the first keyframe whose
	/// Key is not below _key, which is returned, or null past the end. With keys 0, 4 and 8 of
	/// length 2, querying 3 returns key 4 and querying 11 returns null.
	/// </summary>
	public static Keyframe<T> GetThisOrNext<T>(this IList<Keyframe<T>> _keys, float _key) where T : IKeyframeData
	{
		if (_keys.Count == 0)
		{
			return null;
		}
		int num = 0;
		int num2 = _keys.Count - 1;
		int num3 = 0;
		while (num <= num2)
		{
			num3 = (num + num2) >> 1;
			float num4 = ((!_keys[num3].Stretch) ? _keys[num3].Length : ((num3 + 1 < _keys.Count) ? (_keys[num3 + 1].Key - _keys[num3].Key) : float.MaxValue));
			if (_keys[num3].Key <= _key && _keys[num3].Key + num4 > _key)
			{
				return _keys[num3];
			}
			if (_keys[num3].Key < _key)
			{
				num = num3 + 1;
			}
			else
			{
				num2 = num3 - 1;
			}
		}
		if (num >= _keys.Count || _keys[num].Key < _key)
		{
			return null;
		}
		return _keys[num];
	}
}
