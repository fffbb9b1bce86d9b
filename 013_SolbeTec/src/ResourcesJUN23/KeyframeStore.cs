/*
 * Keeps one track's keyframes of a single value type in a list ordered by Key, which every lookup
 * needs because lookups use the KeyframeExtensions searches. Add makes room for the new span: it
 * moves the start past an unstretched keyframe it lands in and, if it still overlaps, pushes every
 * later keyframe back. Set instead writes values onto a keyframe already covering the time, and
 * falls back to Add only when a keyframe starts inside the new span. Both end in __ActualAdd,
 * which inserts in key order.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using GMSCLibrary23;
using System.Runtime.CompilerServices;

namespace SolbeTec.ResourcesJUN23
{
  [DataContract]
  public class KeyframeStore<T> : IKeyframeStore, IJSONSerialise, ISerialise, IChangeable where T : IKeyframeData
  {
    /// <summary>
    /// For T = AssetKeyframe, the runtime name KeyframeStore`1 becomes
    /// KeyframeStore&lt;AssetKeyframe&gt;. The setter discards input.
    /// </summary>
    [DataMember]
    [JsonProperty(Order = -10540)]
    public string resourceType
    {
      get => GetType().Name.Replace("`1", "<" + typeof (T).Name + ">");
      set
      {
      }
    }

    [DataMember]
    [JsonProperty(Order = -10539)]
    public string resourceVersion => version.ToString();

    public SerialiseVersion loadedVersion { get; set; }

    /// <summary>
    /// Must stay sorted by Key with non-overlapping spans, and every insert goes through
    /// __ActualAdd to keep it so. The inspector shows it at a fixed size with no reordering.
    /// </summary>
    [DataMember]
    [Inspector23.InspectableFixedSizeArray(AllowReorder = false)]
    public ResourceList<Keyframe<T>> Keyframes { get; set; }

    private SerialiseVersion version = new SerialiseVersion(1, 0);

    public KeyframeStore() => Keyframes = new ResourceList<Keyframe<T>>();

    /// <summary>
    /// Copies the other store's keyframes, but not its owner or watchers.
    /// </summary>
    public KeyframeStore(KeyframeStore<T> _clone) : this((IList<Keyframe<T>>) _clone.Keyframes)
    {
    }

    /// <summary>
    /// A null list gives an empty store. Otherwise each keyframe's Clone is appended as given, so
    /// the input must already be ordered by Key.
    /// </summary>
    public KeyframeStore(IList<Keyframe<T>> _copy)
    {
      Keyframes = new ResourceList<Keyframe<T>>();

      if (_copy == null)
        return;

      foreach (var iKeyValuePair in _copy)
        Keyframes.Add(iKeyValuePair.Clone());
    }

    /// <summary>
    /// Returns the live list rather than a copy, or an empty array when the list is null.
    /// </summary>
    public IReadOnlyList<IKeyframe> GetKeyframes()
    {
      if (Keyframes == null)
        return Array.Empty<IKeyframe>();

      return Keyframes;
    }

    /// <summary>
    /// Goes through the collision-aware Add, then copies the source's id and Disabled flag onto the
    /// result. The result's Key can differ from the source's if room had to be made.
    /// </summary>
    public IKeyframe Add(IKeyframe _keyframe)
    {
      if (_keyframe == null)
        return null;

      var added = Add(_keyframe.Key, _keyframe.GetChannelCollection(), _keyframe.Stretch, _keyframe.Length);

      added.OverrideId(_keyframe.id);
      added.Disabled = _keyframe.Disabled;

      return added;
    }

    /// <summary>
    /// The cast to T throws InvalidCastException when the value is some other keyframe data type.
    /// </summary>
    public IKeyframe Add(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1f)
    {
      return Add(_key, new ChannelValueCollection<T>(_channel, (T) _value), _stretch, _length);
    }
    
    /// <summary>
    /// Builds a typed channel collection by casting each value to T, then uses the typed Add; the
    /// same conversion feeds Set below.
    /// </summary>
    public IKeyframe Add(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1f)
    {
      var channelCopy = new ChannelValueCollection<T>();
      foreach (var iKeyValuePair in _channels)
        channelCopy[iKeyValuePair.Key] = (T) iKeyValuePair.Value;

      return Add(_key, channelCopy, _stretch, _length);
    }

    public IKeyframe Set(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1f)
    {
      var channelCopy = new ChannelValueCollection<T>();
      foreach (var iKeyValuePair in _channels)
        channelCopy[iKeyValuePair.Key] = (T) iKeyValuePair.Value;

      return Set(_key, channelCopy, _stretch, _length);
    }

    public IKeyframe Set(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1f)
    {
      return Set(_key, _channel, (T) _value, _stretch, _length);
    }
    
    private Keyframe<T> Add(float _key, ChannelValueCollection<T> _value, bool _stretch,
      float _length = 1f)
    {
      IKeyframe collision = null;
      
      bool collided = false;

      if (Keyframes?.Count > 0)
      {
        // While _key lands inside an unstretched keyframe that starts earlier, _key moves to that
        // keyframe's end, because _key + Length + (Key - _key) equals Key + Length. Worked
        // example: a keyframe at 3 with length 4 moves an add at 5 to 7, and the loop repeats in
        // case another keyframe covers 7.
        while ((collision = GetThisOrNull(_key)) != null && collision.Key < _key && collision.Stretch == false)
        {
          _key += collision.Length + (collision.Key - _key);
        }

        // A hit that starts exactly at _key counts as a collision. Otherwise the span is probed at
        // _key, _key + 0.9, _key + 1.8 and so on below _length, and a keyframe starting within
        // [_key, _key + i] also counts.
        if (collision != null && collision.Stretch == false)
          collided = true;
        else
        {
          for (float i = 0; i < _length; i += 0.9f)
          {
            collision = GetThisOrNull(_key + i);
            if (collision != null && collision.Key >= _key && collision.Key <= _key + i)
            {
              collided = true;
              break;
            }
          }
        }
      }

      // Every keyframe at or after _key moves by one offset, taken from the first such keyframe so
      // that it lands at the new keyframe's end. A value of -1 marks the offset as not yet
      // computed. Worked example: with keys 7 (length 2) and 10, adding length 2 at 7 gives offset
      // 2, moves them to 9 and 12, and inserts the new keyframe at 7.
      if (collided)
      {
        if (Keyframes?.Count > 0)
        {
          float collisionOffset = -1;

          foreach (var keyframe in Keyframes)
          {
            if (keyframe.Key >= _key)
            {
              if (collisionOffset == -1)
                collisionOffset = _key + _length - keyframe.Key;
              keyframe.Key += collisionOffset;
            }
          }
        }
      }
      // Passing true skips __ActualAdd's own fit checks, since room was made above.
      Keyframe<T> keyframe1 = __ActualAdd(true, _key, _value, _stretch, _length);
      return keyframe1;
    }
    
    private Keyframe<T> Set(float _key, ChannelValueCollection<T> _value, bool _stretch, float _length = 1f)
    {
      return __ActualAdd(false, _key, _value, _stretch, _length);
    }

    public Keyframe<T> Set(float _key, int _channel, T _value, bool _stretch, float _length = 1f)
    {
      return __ActualAdd(false, _key, new ChannelValueCollection<T>(_channel, _value), _stretch, _length);
    }

    /// <summary>
    /// When _guaranteedfit is false, a keyframe already covering _key takes the new values through
    /// HandleValueAssignedOntoSelf and is returned instead. Otherwise the span (1 when stretched)
    /// is probed in steps of 0.9, and if a keyframe starts inside it, the collision-aware Add takes
    /// over.
    /// </summary>
    private Keyframe<T> __ActualAdd(bool _guaranteedfit, float _key, ChannelValueCollection<T> _channels,
      bool _stretch, float _length = 1f)
    {
      if (Keyframes == null)
        Keyframes = new ResourceList<Keyframe<T>>();

      if (!_guaranteedfit)
      {
        Keyframe<T> collision = GetThisOrNull(_key);

        if (collision != null)
        {
          collision.HandleValueAssignedOntoSelf(collision, new Keyframe<T>(_key, _length, _stretch, _channels));
          return collision;
        }
        else if (collision == null)
        {
          float actuallength = _stretch ? 1 : _length;

          for (float i = 0; i < actuallength; i += 0.9f)
          {
            collision = GetThisOrNull(_key + i);
            if (collision != null && collision.Key >= _key && collision.Key <= _key + (i - 0))
            {
              return Add(_key, _channels, _stretch, _length);
            }
          }
        }
      }

      // Sure hope it fits!
      var keyframe = new Keyframe<T>(_key, _length, _stretch, _channels);
      // Inserts before the first keyframe with a larger Key, or at the end. An equal Key therefore
      // goes after existing ones, and the list stays sorted.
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

    /// <summary>
    /// Each lookup returns null when the list is null.
    /// </summary>
    public Keyframe<T> GetThisOrPrevious(float _key)
    {
      return Keyframes?.GetThisOrPrevious(_key);
    }

    public Keyframe<T> GetThisOrNull(float _key) => Keyframes?.GetThisOrNull(_key);
    
    public Keyframe<T> GetThisOrNext(float _key) => Keyframes?.GetThisOrNext(_key);

    /// <summary>
    /// False when no keyframe covers _key, or when _ignoreCreation is set and the covering keyframe
    /// is a creation key.
    /// </summary>
    public bool KeyExists(float _key, bool _ignoreCreation)
    {
      if (GetThisOrNull(_key) is { } keyframe == false || _ignoreCreation && keyframe.IsCreationKey)
        return false;

      return true;
    }

    /// <summary>
    /// Returns the distance to the next keyframe, or to the sequence end when none lies within it,
    /// and never less than 1. Worked example with _totalLength 10 and _key 4: no next keyframe
    /// gives 6, next at 7 gives 3, next at 11 gives 7, next at 12 gives 6, and _key 12 gives 1. A
    /// null list gives 0.
    /// </summary>
    public float GetLengthOfStretched(float _key, float _totalLength)
    {
      if (Keyframes == null)
        return 0;

      _totalLength++;

      var next = Keyframes.FirstOrDefault(_k => _k.Key > _key);

      if (next == null || next.Key > _totalLength)
      {
        float val = (_totalLength - _key - 1);

        if (val <= 0f)
          return 1f;

        if (_totalLength <= _key)
          return 1;

        return val;
      }

      return next.Key - _key;
    }

    /// <summary>
    /// Removes the keyframe covering _key, not only one that starts there. With _shift, every later
    /// keyframe moves earlier by the removed span, which is the gap to the next key when the
    /// keyframe is stretched. Worked example: with keys 0, 2 (length 3) and 5, removing at 3 with
    /// _shift moves 5 to 2.
    /// </summary>
    public IKeyframe Remove(float _key, bool _shift)
    {
      if (Keyframes == null)
        return null;

      Keyframe<T> keyframe = null;

      if ((keyframe = GetThisOrNull(_key)) != null)
      {
        if (_shift)
        {
          int index = Keyframes.IndexOf(keyframe);

          if (index < Keyframes.Count - 1)
          {
            float len = keyframe.Stretch ? Keyframes[index + 1].Key - keyframe.Key : keyframe.Length;

            for (int i = Keyframes.Count - 1; i != index; i--)
              Keyframes[i].Key -= len;
          }
        }

        if (Keyframes.Remove(keyframe))
          return keyframe;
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
    /// The original keeps length _key - Key, and a new keyframe with cloned channels takes the rest
    /// through Add(IKeyframe). Worked example: a keyframe at 2 with length 4 split at 4 becomes
    /// 2..4 plus a new one at 4 with length 2. An uncovered key or a length-1 unstretched keyframe
    /// gives null.
    /// </summary>
    public IKeyframe Split(float _key)
    {
      if (Keyframes == null)
        return null;

      Keyframe<T> keyframe = GetThisOrNull(_key);

      if (keyframe == null)
        return null;

      if (keyframe.Length == 1 && !keyframe.Stretch)
        return null;

      Keyframe<T> newKeyframe = new Keyframe<T>(_key, keyframe.Length - (_key - keyframe.Key), keyframe.Stretch,
        keyframe.Channels.Clone());

      keyframe.Length = _key - keyframe.Key;

      return Add(newKeyframe);
    }

    /// <summary>
    /// The covering keyframe becomes unstretched; if it was stretched, its length comes from
    /// GetLengthOfStretched first. _removeAfter keeps the part before _key; otherwise the keyframe
    /// moves to _key and keeps the rest. Both results are at least 1 long. Worked example: a
    /// keyframe at 2 with length 6 trimmed at 5 becomes length 3 at 2, or length 3 at 5.
    /// </summary>
    public IKeyframe Trim(float _key, bool _removeAfter, float _sequenceLength)
    {
      if (Keyframes == null)
        return null;

      Keyframe<T> keyframe = GetThisOrNull(_key);

      if (keyframe == null)
        return null;
      if (keyframe.Length == 1 && !keyframe.Stretch)
        return null;

      float length = keyframe.Stretch ? 1 : keyframe.Length;

      if (keyframe.Stretch)
        length = GetLengthOfStretched(keyframe.Key, _sequenceLength);

      keyframe.Stretch = false;
      if (_removeAfter)
      {
        keyframe.Length = Math.Max(1, _key - keyframe.Key);
      }
      else
      {
        keyframe.Length = Math.Max(1, length - (_key - keyframe.Key));
        keyframe.Key = _key;
      }

      return keyframe;
    }

    /// <summary>
    /// End time of the last keyframe, or its start when it is stretched; 0 when the list is empty.
    /// Relies on the ordering to make the last item the latest.
    /// </summary>
    public float GetLastKey()
    {
      if (Keyframes == null || Keyframes.Count == 0)
        return 0f;

      var last = Keyframes[Keyframes.Count - 1];
      return last.Stretch == false ? last.Key + last.Length : last.Key;
    }


    IKeyframe IKeyframeStore.GetThisOrPrevious(float _key) => GetThisOrPrevious(_key);

    IKeyframe IKeyframeStore.GetThisOrNull(float _key) => GetThisOrNull(_key);

    IKeyframe IKeyframeStore.GetThisOrNext(float _key) => GetThisOrNext(_key);

    /// <summary>
    /// Clones every keyframe into a new store with no owner or watchers. A null list still gives an
    /// empty store.
    /// </summary>
    public IKeyframeStore Copy()
    {
      if (Keyframes == null)
        return new KeyframeStore<T>();

      var copy = new KeyframeStore<T>();
      copy.Keyframes = new ResourceList<Keyframe<T>>(Keyframes.Count);
      foreach (var keyframe in Keyframes)
      {
        var newkeyframe = keyframe.Clone();
        copy.Keyframes.Add(newkeyframe);
      }

      return copy;
    }

    /// <summary>
    /// Uses each keyframe's ShallowClone rather than Clone, and returns null rather than an empty
    /// store for a null list.
    /// </summary>
    public IKeyframeStore CloneForUndoable(GMBaseTrack _owner)
    {
      if (Keyframes == null)
        return null;

      var copy = new KeyframeStore<T>();
      copy.Keyframes = new ResourceList<Keyframe<T>>(Keyframes.Count);

      foreach (var keyframe in Keyframes)
      {
        var newkeyframe = keyframe.ShallowClone();
        copy.Keyframes.Add(newkeyframe);
      }

      return copy;
    }

    public string Serialise() => JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);

    /// <summary>
    /// This reads a whole KeyframeStore&lt;T&gt;, as written by Serialise.
    /// </summary>
    public object Deserialise(string _object) =>
      JsonConvert.DeserializeObject<KeyframeStore<T>>(_object, JSONSerialiseInfo.DefaultSettings);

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
    /// Worked example: with loadedVersion null, a "list" member is moved to "Keyframes". Other
    /// input is only reformatted with the default settings.
    /// </summary>
    public string Upgrade(string _object)
    {
      var jobj = Newtonsoft.Json.Linq.JObject.Parse(_object);

      if (loadedVersion == null && jobj.ContainsKey("list"))
      {
        jobj["Keyframes"] = jobj["list"];
        jobj.Property("list").Remove();
      }


      return JsonConvert.SerializeObject(jobj, JSONSerialiseInfo.DefaultSettings);
    }

    /// <summary>
    /// A fresh serialisation must match the given string exactly.
    /// </summary>
    public bool Verify(string _object)
    {
      string str = Serialise();

      return _object == str;
    }

    #region IChangeable

    

    /// <summary>
    /// Next link in the change chain. It is left out of the data contract, the inspector and undo
    /// tracking, and the forwarding members below do nothing without it.
    /// </summary>
    [Inspector23.InspectableIgnore]
    [UndoDisable]
    [IgnoreDataMember]
    public IChangeable Owner { get; set; }

    bool IChangeable.EventsSuppressed { get; set; }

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

    /// <summary>
    /// Null commands are dropped; others go to the owner, so without an owner nothing is kept.
    /// </summary>
    void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
    {
      if (_cmd == null)
        return;

      

      Owner?.StoreUndoCommand(_cmd);
    }


    private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties =
      new Dictionary<string, List<ChangedEventCallback>>();

    /// <summary>
    /// Local watchers hear first; then the same property and source object pass to the owner. When
    /// _property is omitted, CallerMemberName supplies it.
    /// </summary>
    public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
    {
      if (_object == null)
        _object = this;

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

    #endregion
  }
}
