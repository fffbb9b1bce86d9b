using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesAUG23;

/// <summary>
/// Class to manage all keyframes for any kind of track 
/// </summary>
/// <typeparam name="T"></typeparam>
/// 
[DataContract]
public class KeyframeStore<T> : IKeyframeStore, IJSONSerialise where T : IKeyframeData
{
    #region Serialisation

    #region ISerialise

	
	/// <summary>
	/// The large negative order keeps the type and version fields ahead of every other member in
	/// the written JSON.
	/// </summary>
	[DataMember] [JsonProperty(Order = -10540)]
	public string resourceType
	{
		// The generic arity suffix is swapped for the type argument, so KeyframeStore`1 with T =
		// AssetKeyframe is written as "KeyframeStore<AssetKeyframe>"; the empty setter lets the
		// JSON reader accept the field without changing it.
		get => GetType().Name.Replace("`1","<" + typeof(T).Name + ">");
		set { }
	}


	[DataMember] [JsonProperty(Order = -10539)]
	public string resourceVersion => version.ToString();

	/// <summary>
	/// Stays null for data written before versioning, which is what Upgrade checks to decide
	/// whether old field names need renaming.
	/// </summary>
	public SerialiseVersion loadedVersion {get; set;}
	SerialiseVersion version = new(1, 0);


	#endregion
	#region IJSONSerialise

	/// <summary>
	/// Serialises the keyframe store to a JSON string.
	/// </summary>
	/// <returns></returns>
	public string Serialise()
    {
        return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
    }

    /// <summary>
    /// Deserialises a JSON string to a keyframe store object.
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public object Deserialise(string _object)
    {
        return JsonConvert.DeserializeObject<KeyframeStore<T>>(_object, JSONSerialiseInfo.DefaultSettings);
    }


    /// <summary>
    /// Populates the keyframe store object from a JSON string.
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public bool Populate(string _object)
    {
        try {
			// Errors are reported to the user and turned into a false result rather than thrown,
			// so a partly populated store can remain after a failure.
			JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
			return true;
		} catch (Exception ex) {
			MessageIO.ShowError(ex.Message);
			return false;
		}
    }

    /// <summary>
    /// Upgrades the keyframe store to the latest version.
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public string Upgrade(string _object)
	{
        var objectValue = JObject.Parse(_object);
        // Only unversioned data is renamed; the old "list" array becomes "Keyframes" so it binds
        // to the current property.
        if (loadedVersion == null)
        {
            if (objectValue.ContainsKey("list"))
            {
                objectValue["Keyframes"] = objectValue["list"];
                objectValue.Property("list").Remove();
            }
        }

		return JsonConvert.SerializeObject(objectValue, JSONSerialiseInfo.DefaultSettings);
	}


    /// <summary>
    /// a couple things influence the enough of the serialisation system
    /// in order to check to see if the serialised content has changed
    /// (which would require serialising to file Again from memory)
    /// - the project ReSave option
    /// - debug info in serialisation
    /// - .Save method not being overriden?
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public bool Verify(string _object)
    {
		// Any difference in the settings or field order between the two serialisations makes this
		// report a change, because the comparison is plain string equality.
		string compare = Serialise();
		return (_object == compare);
    }

	#endregion

	#endregion

	#region IChangeable
	
	/// <summary>
	/// The object that this object belongs to
	/// </summary>
	[Inspector23.InspectableIgnore]
	[UndoDisable]
	[IgnoreDataMember]
	public IChangeable Owner { get; set; }

	/// <summary>
	/// This is used by undo/redo to wake up and inform Owner that it should pre/post undo/redos are being run
	/// </summary>
	bool IChangeable.EventsSuppressed { get; set; }

	/// <summary>
	/// Forwards the pre-undo call up the chain of IChangeable Owners
	/// </summary>
	void IChangeable.PreUndo()
	{
		Owner?.PreUndo();
	}

	/// <summary>
	/// Returns this as the IChangeable object to call during post-undo
	/// </summary>
	/// <returns></returns>
	object IChangeable.Undo()
	{
		return this;
	}

	/// <summary>
	/// Forwards the post-undo call up the chain of IChangeable Owners
	/// </summary>
	void IChangeable.PostUndo()
	{
		Owner?.PostUndo();
	}

	/// <summary>
	/// Forwards the pre-redo call up the chain of IChangeable Owners
	/// </summary>
	void IChangeable.PreRedo()
	{
		Owner?.PreRedo();
	}

	/// <summary>
	/// Returns this as the IChangeable object to call during post-redo
	/// </summary>
	/// <returns></returns>
	object IChangeable.Redo()
	{
		return this;
	}

	/// <summary>
	/// Forwards the post-redo call up the chain of IChangeable Owners
	/// </summary>
	void IChangeable.PostRedo()
	{
		Owner?.PostRedo();
	}

	/// <summary>
	/// The IChangeable chain is unbroken until it reaches a non ISerialise object
	/// If it makes it to the end without a call to this then it will panic!
	/// </summary>
	/// <param name="_cmd"></param>
	void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
	{
		// Null commands are dropped here so they never reach the owner chain.
		if (_cmd == null)
			return;

		Owner?.StoreUndoCommand(_cmd);
	}

	/// <summary>
	/// The public way to alert the tool that we've changed this resource and will need to save, and require undo support etc
	/// </summary>
	/// <param name="_property"></param>
	public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
	{
		if (_object == null) 
			_object = this;

		// Local watchers are told first, then the same change is passed to the owner with the
		// original property name and object.
		Changeable.ThrowChangeIn(watchedProperties, _property, _object);

		// Chain the changed event upwards
		Owner?.Throw_Change(_property, _object, _setDirty);
	}

	readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

	/// <summary>
	/// Don't use this - IInspectableProperty calls it
	/// </summary>
	/// <param name="_callback"></param>
	/// <param name="_property"></param>
	void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
	{
		Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
	}

	/// <summary>
	/// Don't use this - IInspectableProperty calls it
	/// </summary>
	/// <param name="_callback"></param>
	/// <param name="_property"></param>
	void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
	{
		Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
	}

	#endregion

	#region Properties
	
	/// <summary>
	/// The list of keyframes!
	/// </summary>
	
	[DataMember]
	[Inspector23.InspectableFixedSizeArray(AllowReorder = false)] // We need to prevent users altering the order of these items because the user cannot see it anyway
	public ResourceList<Keyframe<T>> Keyframes { get; set; }

	#endregion



	public KeyframeStore()
	{
		Keyframes = new ResourceList<Keyframe<T>>();
	}

	/// <summary>
	/// Each key is cloned, so the new store never shares keyframe objects with the source store.
	/// </summary>
	public KeyframeStore(KeyframeStore<T> _clone)
		: this(_clone.Keyframes)
	{
	}

	public KeyframeStore(IList<Keyframe<T>> _copy)
	{
		Keyframes = new ResourceList<Keyframe<T>>();

		if (_copy == null)
			return;

		foreach (var key in _copy)
			Keyframes.Add(key.Clone() as Keyframe<T>);
	}

	public IReadOnlyList<IKeyframe> GetKeyframes()
    {
		if (Keyframes == null)
			return new IKeyframe[]{};
		
		return Keyframes;
    }
	
	public IKeyframe Add(IKeyframe _keyframe)
    {
		if (_keyframe == null)
			return null;
		
		// The copy gets the source id and disabled flag after insertion, because the shifting Add
		// builds a fresh keyframe.
		var add = Add(_keyframe.Key, _keyframe.GetChannelCollection(), _keyframe.Stretch, _keyframe.Length);
		add.OverrideId(_keyframe.id);
		add.Disabled = _keyframe.Disabled;
		
		return add;
    }


	public IKeyframe Add(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1)
	{
		return Add(_key, new ChannelValueCollection<T>( _channel, (T)_value ), _stretch, _length);
	}


	public IKeyframe Add(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1)
	{
		ChannelValueCollection<T> channels = new ChannelValueCollection<T>();
		foreach (var channel in _channels)
			channels[channel.Key] = (T)channel.Value;
		return Add(_key, channels, _stretch, _length);
	}

	/// <summary>
	/// Will shift all keyframes after the key it adds.
	/// </summary>
	/// <param name="_key">The frame key to add a single new one at.</param>
	/// <param name="_value">The value to set in all channels</param>
	/// <param name="_stretch">Whether this is a stretch keyframe</param>
	/// <param name="_length">The length - only valid if not stretch</param>
	/// <returns></returns>
	Keyframe<T> Add(float _key, ChannelValueCollection<T> _value, bool _stretch, float _length = 1)
	{
		// Determine if we're going to step into another keys reign of control ...
		bool pushThisAhead = false;

		if ( Keyframes?.Count > 0 )
		{
			Keyframe<T> prev;

			// While the key lands inside an earlier fixed-length keyframe, it is moved to that
			// keyframe's end, e.g. key 5 inside a key at 3 of length 4 moves to 7; stretch keys do
			// not push it.
			while ( (prev = this.GetThisOrNull(_key)) != null && prev.Key < _key && !prev.Stretch )
				_key += prev.Length + (prev.Key - _key);
			
			// A fixed-length keyframe still found at the key means it starts exactly here, so
			// later keys must move.
			if (prev != null && !prev.Stretch)
				pushThisAhead = true;

			else
			{
				float stepsize = 0.9f;    // NB Changed to match playback routine
				// The scan walks the new key's length in steps of 0.9 so any keyframe starting
				// inside that span is detected even between whole frames.
				for (float i = 0; i < _length; i += stepsize)	// Use stepsize so we can fail if the key exists even if within a few units
				{
					prev = GetThisOrNull(_key + i);			// ALWAYS look ahead to make sure we're not doubling up with something thats about to occur
					if ( prev != null && prev.Key >= _key && prev.Key <= _key + i ) 
					{
						pushThisAhead = true; // its not going to fit...
						break;
					}
				}
			}
		}

		
		// In which case move ours ahead and try again
		if (pushThisAhead)
		{
			if ( Keyframes?.Count > 0 )
			{
				// The shift is worked out once, from the first key at or after the insertion
				// point, and then applied to every later key so their spacing is kept.
				float realLength = -1;

				// Then move everything in after it ahead too by the same amount
				foreach(var keyf in Keyframes)
				{
					if (keyf.Key >= _key)
					{
						if (realLength == -1)
						{
							// With _key 10, _length 3 and the first later key at 11, the shift is
							// 10 + 3 - 11 = 2, moving that key to 13, just past the new one.
							realLength = _key + _length - keyf.Key;	// The distance between ours and theirs
						}

						keyf.Key += realLength;	// Move the others ahead
					}
				}
			}
		}


		// True skips the overlap checks in __ActualAdd since space has already been made above.
		return __ActualAdd( true, _key, _value, _stretch, _length);		// Either way - do what we do... we've basically considered and resolved conflicts and have made sufficient space
	}


	
	/// <summary>
	/// Adds a keyframe to the store - if one of the same key exists it replaces the old one (returning the NEW one)
	/// </summary>
	/// <returns>The newly created keyframe</returns>
	Keyframe<T> Set(float _key, ChannelValueCollection<T> _value, bool _stretch, float _length = 1)
	{
		return __ActualAdd(false, _key, _value, _stretch, _length);
	}


	public IKeyframe Set(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1)
	{
		ChannelValueCollection<T> channels = new ChannelValueCollection<T>();
		foreach (var channel in _channels)
			channels[channel.Key] = (T)channel.Value;
		return Set(_key, channels, _stretch, _length);
	}

	/// <summary>
	/// Adds a keyframe to the store - if one of the same key exists it replaces the old one
	/// </summary>
	/// <param name="_key"></param>
	/// <param name="_channel"></param>
	/// <param name="_value"></param>
	/// <param name="_stretch"></param>
	/// <param name="_length"></param>
	public IKeyframe Set(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1)
	{
		return Set(_key, _channel, (T)_value, _stretch, _length);
	}
	
	/// <summary>
	/// Adds a keyframe - if one of the same key exists it replaces the old one (returning the NEW one)
	/// </summary>
	/// <returns>The newly created keyframe</returns>
	public Keyframe<T> Set(float _key, int _channel, T _value, bool _stretch, float _length = 1)
	{
		return __ActualAdd(false, _key, new ChannelValueCollection<T>(_channel, _value), _stretch, _length);
	}

	/// <summary>
	/// Keeps Keyframes sorted by Key; every lookup here uses binary search and depends on that
	/// order.
	/// </summary>
	Keyframe<T> __ActualAdd(bool _guaranteedfit, float _key, ChannelValueCollection<T> _channels, bool _stretch, float _length = 1)
	{
		if ( Keyframes == null )
			Keyframes = new ResourceList<Keyframe<T>>();
		
		Keyframe<T> newkeyframe;
		if (!_guaranteedfit)
		{
			Keyframe<T> prev = GetThisOrNull(_key);
			if (prev != null)
			{
				// An existing keyframe covering the key takes the new values and is returned,
				// instead of a second keyframe being inserted at the same place.
				prev.HandleValueAssignedOntoSelf(prev, new Keyframe<T>(_key, _length, _stretch, _channels));
				return prev;
			}

			float stepsize = 0.9f;
			// A stretch key only checks one unit ahead, since its length comes from the next key
			// rather than from _length.
			for (float i = 0; i < (_stretch ? 1 : _length); i += stepsize)		// ALWAYS look ahead to make sure we're not doubling up with something thats about to occur
			{
				prev = GetThisOrNull(_key + i);
				if (prev != null && prev.Key >= _key && prev.Key <= _key + i)
				{
					// A later key overlapping the span makes Set fall back to the shifting Add,
					// which moves that key out of the way.
					return Add(_key, _channels, _stretch, _length);
				}
			}
		}
		
		newkeyframe = new Keyframe<T>(_key, _length, _stretch, _channels);
		// The loop runs one past the end so a key later than all others is appended at index
		// Count.
		for (int i = 0; i < Keyframes.Count + 1; i++)
		{
			if (i == Keyframes.Count || Keyframes[i].Key > _key)
			{
				Keyframes.Insert(i, newkeyframe);
				break;
			}
		}

		return newkeyframe;
	}



	/// <summary> Retrieves the keyframe at the given key or the previous one </summary>
	public Keyframe<T> GetThisOrPrevious(float _key) {
		return Keyframes?.GetThisOrPrevious(_key);
	}
	
	/// <summary> Retrieves the keyframe at the given key - stretch or not </summary>
	public Keyframe<T> GetThisOrNull(float _key) { 
		return Keyframes?.GetThisOrNull(_key);
	}
	

	/// <summary> Retrieves the keyframe at the given key or the next one </summary>
	public Keyframe<T> GetThisOrNext(float _key) {
		return Keyframes?.GetThisOrNext(_key);
	}




	/// <summary>
	/// Returns true if a keyframe covers the given key
	/// Creation keys are skipped when _ignoreCreation is set
	/// </summary>
	/// <param name="_key"></param>
	/// <returns></returns>
	public bool KeyExists(float _key, bool _ignoreCreation)
	{
		IKeyframe prev = Keyframes?.GetThisOrNull(_key);
		
		if (prev == null)
			return false;
		
		if (_ignoreCreation && prev.IsCreationKey)
			return false;

		return true;
	}

	public float GetLengthOfStretched(float _key, float _totalLength)
	{
		if (Keyframes == null)
			return 0;
		
		// The extra frame makes the end of the sequence inclusive; e.g. key 8 in total length 10
		// with no later key gives 11 - 8 - 1 = 2.
		_totalLength++;
		
		var nextkey = Keyframes.FirstOrDefault(_k => _k.Key > _key);
		if (nextkey == null || nextkey.Key > _totalLength)
		{
			float distancetoend = _totalLength - _key - 1;
			// A key at or past the end still reports a length of 1, never zero or negative.
			if (distancetoend <= 0) 
				return 1;

			if (_totalLength <= _key)
				return 1;

			return distancetoend;
		}
		return nextkey.Key - _key;
	}


	/// <summary>
	/// Removes the keyframe specified
	/// If shift is specified it will also plug the gap left behind by shifting all later keyframes backwards
	/// </summary>
	/// <param name="_key"></param>
	/// <param name="_shift"></param>
	/// <returns></returns>
	public IKeyframe Remove(float _key, bool _shift)
	{
		if (Keyframes == null)
			return null;
		
		var res = GetThisOrNull(_key);
		if ( res != null )
		{
			if (_shift)
			{
				int index = Keyframes.IndexOf(res);
				if (index < Keyframes.Count - 1)
				{
					// A stretch key frees the space up to the next key, a fixed one frees its own
					// length; later keys are moved back by that amount before removal.
					var distance = res.Stretch ? Keyframes[index + 1].Key - res.Key : res.Length;
					for (int i = Keyframes.Count - 1; i != index; i--)
						Keyframes[i].Key -= distance;
				}
			}

			if (Keyframes.Remove(res))
				return res;
		}
		return null;
	}


	public void RemoveAll()
    {
		if (Keyframes == null)
			return;
		
        Keyframes.Clear();
    }

	
	/// <summary>
	/// Returns the latter half of a split action on the keyframe at _key
	/// </summary>
	/// <param name="_key"></param>
	/// <returns></returns>
	public IKeyframe Split(float _key)
	{
		if (Keyframes == null)
			return null;
		
		var prev = this.GetThisOrNull(_key);
		if (prev == null)
			return null;

		// A fixed keyframe of length 1 cannot be split or trimmed, so null is returned.
		if (prev.Length == 1f && !prev.Stretch)
			return null;

		var newone = new Keyframe<T>( _key,
										prev.Length - (_key - prev.Key),
										prev.Stretch,
										prev.Channels.Clone());

		// The first part keeps the original start and ends at _key; the second part is added back
		// through the shifting Add.
		prev.Length = (_key - prev.Key);

		return Add(newone);
	}

	/// <summary>
	/// Returns the keyframe at _key after a trim action on it
	/// </summary>
	/// <param name="_key"></param>
	/// <param name="_removeAfter"> remove all content after `_key` </param>
	/// <returns></returns>
	public IKeyframe Trim(float _key, bool _removeAfter, float _sequenceLength)
	{
		if (Keyframes == null)
			return null;

		var prev = this.GetThisOrNull(_key);
		if (prev == null)
			return null;

		if (prev.Length == 1f && !prev.Stretch)
			return null;

		// NB When we trim we lose our stretch state  - (every frame should be left legit. however some actions can leave it in a non-stretched state)
		float oldlength = prev.Stretch ? GetLengthOfStretched(prev.Key, _sequenceLength) : prev.Length;
		prev.Stretch = false;


		if (_removeAfter) {
			// We effectively turn the key into a creationkey with a length
			prev.Length = Math.Max(1, _key - prev.Key);
		} else {
			// The keyframe will not cover anything before `_key`
			prev.Length = Math.Max(1, oldlength - (_key - prev.Key));
			prev.Key = _key;
		}

		return prev;
	}

	/// <summary>
	/// Gets the final key
	/// 
	/// This does not mean the final position, it means the last keyframes length, or the last keyframes key if its a stretched
	/// This means the displayed position is likely to actually be this position + 1
	/// </summary>
	/// <returns></returns>
	public float GetLastKey()
	{
		if (Keyframes == null || Keyframes.Count == 0)
			return 0;
		
		var last = Keyframes[Keyframes.Count - 1];
		// A fixed key ends at Key + Length; a stretch key has no end of its own, so only its start
		// is returned.
		if (!last.Stretch)
			return last.Key + last.Length;
		return last.Key;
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



	// should be explainitory.
	public IKeyframeStore Copy()
	{
        if (Keyframes == null)
            return new KeyframeStore<T>();

        KeyframeStore<T> replica = new KeyframeStore<T>();
		// Keyframes are fully cloned, unlike CloneForUndoable which makes shallow clones.
		replica.Keyframes = new ResourceList<Keyframe<T>>(Keyframes.Count);
		foreach (var keyframe in Keyframes)
		{
			var thiskey = keyframe.Clone() as Keyframe<T>;
			replica.Keyframes.Add(thiskey);
		}

		return replica;
	}

	/// <summary>
	/// Prepares the store for undo by cloning it with a faster shallow clone of the keyframes.
	/// As in the keys are not cloned but the stores are.
	/// NB That the store will be used as is, but the keys can be replaced with newer ones.
	/// That means you need at least one key with a single channel set so that the fast clone works.
	/// </summary>
	/// <returns></returns>
	public IKeyframeStore CloneForUndoable(GMBaseTrack _owner)
	{
		if (Keyframes == null)
			return null;
		
		// A store without a keyframe list returns null instead of an empty store.
		var store = new KeyframeStore<T>{Keyframes = new ResourceList<Keyframe<T>>(Keyframes.Count)};
		foreach (var keyframe in Keyframes)
		{
			var clone = keyframe.ShallowClone();
			store.Keyframes.Add(clone);
		}

		return store;
	}
}




/// <summary>
/// Some additional extension methods
/// </summary>
public static class KeyframeExtensions
{
	/// <summary>
	/// Finds the key indicated (using the start of the key as worth selecting) or returns null if there isn't one there
	/// </summary>
	/// <param name="_keys"></param>
	/// <param name="_key"> The position that we think we may be selecting, if its not on the start of the keyframe then we won't pick it up</param>
	/// <returns></returns>
	public static IKeyframe GetThisOrNull(this IReadOnlyList<IKeyframe> _keys, float _key)
	{
		if (_keys.Count == 0)
			return null;
		
		int start = 0;
		int end = _keys.Count;
		// Each search step checks whether the middle key covers _key: a fixed key covers [Key, Key
		// + Length), a stretch key reaches up to the next key, or without end if it is last.
		int middle = end >> 1;

		float len;
		
		// Non-recursive binary search
		while (middle != start) {
			len = (_keys[middle].Stretch) ?
				(((middle + 1 < _keys.Count)) ? (_keys[middle + 1].Key - _keys[middle].Key) : float.MaxValue):
                 _keys[middle].Length;

			if (_keys[middle].Key <= _key && _keys[middle].Key + len > _key) {
				// Found a match
				return _keys[middle];
			} else if (_keys[middle].Key > _key) {
				end = middle;
			} else {
				start = middle;
			}
			
			middle = (start + end) >> 1;
		}

		// The loop exits once middle equals start, so that last candidate still needs its own
		// coverage check.
		len = (_keys[middle].Stretch) ?
			(((middle + 1 < _keys.Count)) ? (_keys[middle + 1].Key - _keys[middle].Key) : float.MaxValue):
			 _keys[middle].Length;
		if (_keys[middle].Key <= _key && _keys[middle].Key + len > _key)
			return _keys[middle];
		
		return null;
	}
	
	
	/// <summary>
	/// Same search as the IKeyframe version, typed so callers get Keyframe&lt;T&gt; back without a
	/// cast.
	/// </summary>
	public static Keyframe<T> GetThisOrNull<T>(this IReadOnlyList<Keyframe<T>> _keys, float _key) where T : IKeyframeData 
	{
		if (_keys.Count == 0)
			return null;
		
		int start = 0;
		int end = _keys.Count;
		int middle = end >> 1;

		float len;
		
		// Non-recursive binary search
		while (middle != start) {
			len = (_keys[middle].Stretch) ?
				(((middle + 1 < _keys.Count)) ? (_keys[middle + 1].Key - _keys[middle].Key) : float.MaxValue):
                 _keys[middle].Length;

			if (_keys[middle].Key <= _key && _keys[middle].Key + len > _key) {
				// Found a match
				return _keys[middle];
			} else if (_keys[middle].Key > _key) {
				end = middle;
			} else {
				start = middle;
			}
			
			middle = (start + end) >> 1;
		}

		len = (_keys[middle].Stretch) ?
			(((middle + 1 < _keys.Count)) ? (_keys[middle + 1].Key - _keys[middle].Key) : float.MaxValue):
			 _keys[middle].Length;
		if (_keys[middle].Key <= _key && _keys[middle].Key + len > _key) {
			return _keys[middle]; }
		
		return null;
	}


	
	/// <summary>
	/// Finds the key indicated or the previous one if there isn't one there (length adds distance for stretch ones)
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="_keys"></param>
	/// <param name="_key"></param>
	/// <returns></returns>
	
	public static Keyframe<T> GetThisOrPrevious<T>(this IList<Keyframe<T>> _keys, float _key) where T : IKeyframeData
	{
		if (_keys.Count == 0)
			return null;
		
		int start = 0;
		int end = _keys.Count;
		int middle = (start + end) >> 1;

		// Non-recursive binary search
		while (middle != start) {
			
			float len = (_keys[middle].Stretch) ?
				(((middle + 1 < _keys.Count)) ? (_keys[middle + 1].Key - _keys[middle].Key) : float.MaxValue):
				 _keys[middle].Length;

			if (_keys[middle].Key <= _key && _keys[middle].Key + len > _key) {
				// Found a match
				return _keys[middle];
			} else if (_keys[middle].Key > _key) {
				end = middle;
			} else {
				start = middle;
			}
			
			middle = (start + end) >> 1;
		}

		// If we select before the first one, then we need to return null (no key at that location)
		if (_keys[middle].Key > _key)
			return null;

		// If we select the last one, we need to return that or be short on frames
		// (out of bounds or no result can occur)
		return _keys[middle];
	}

	/// <summary>
	/// Finds the key indicated or the next one if there isn't one there (length adds distance for stretch ones)
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="_keys"></param>
	/// <param name="_key"></param>
	/// <returns></returns>
	
	public static Keyframe<T> GetThisOrNext<T>(this IList<Keyframe<T>> _keys, float _key) where T : IKeyframeData
	{
		if (_keys.Count == 0)
			return null;
		
		int start = 0;
		int end = _keys.Count - 1;
		
		int middle = 0;
		
		// binary search
		while (start <= end) 
		{
			middle = (start + end) >> 1;

			float len = (_keys[middle].Stretch) ?
				(((middle + 1 < _keys.Count)) ? (_keys[middle + 1].Key - _keys[middle].Key) : float.MaxValue):
				 _keys[middle].Length;

			if (_keys[middle].Key <= _key && _keys[middle].Key + len > _key) {
				// If we have content at this location, return it
				return _keys[middle];
			}

			if (_keys[middle].Key < _key)
				start = middle + 1;
			
			else
				end = middle - 1;
		}

		// If we select past the last one, then we need to return null (no key at that location)
		if (start >= _keys.Count || _keys[start].Key < _key)
			return null;
		
		return _keys[start];
	}
}
