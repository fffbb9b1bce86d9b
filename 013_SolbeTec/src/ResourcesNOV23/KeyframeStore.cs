/*
 * Keeps the keyframes of one track for one data type T in a list sorted by Key, and edits that
 * list by timeline rules. Lookups go to the binary searches in KeyframeExtensions, which rely on
 * that ordering. For that reason every insert goes to its sorted place, and every shift moves a
 * whole run of keys by the same amount. Add makes room by pushing later keys forward. Set
 * overwrites the keyframe already covering a position, and falls back to Add only when its range
 * would cover another key's start. The untyped IKeyframeStore members cast channel values to T and
 * then call the typed ones, while Copy and CloneForUndoable give deep and shallow copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class KeyframeStore<T> : IKeyframeStore where T : IKeyframeData
    {
        private SerialiseVersion version = new SerialiseVersion(1, 0);
        /// <summary>
        /// The runtime name of the generic type is "KeyframeStore`1", so with T =
        /// AssetSpriteKeyframe this writes "KeyframeStore&lt;AssetSpriteKeyframe&gt;". The setter
        /// ignores incoming values.
        /// </summary>
        [DataMember] [JsonProperty(Order = -10540)] public string resourceType { get { return GetType().Name.Replace("`1", "<"+typeof(T).Name+">"); } set{} }
        [DataMember] [JsonProperty(Order = -10539)] public string resourceVersion { get { return version.ToString(); } }
        public SerialiseVersion loadedVersion { get; set; }
        /// <summary>
        /// Must stay ordered by Key for the searches to work, and the inspector attribute disallows
        /// reordering it.
        /// </summary>
        [DataMember][InspectableFixedSizeArray(AllowReorder = false)] public ResourceList<Keyframe<T>> Keyframes { get; set; }

        public KeyframeStore() 
        { 
            Keyframes = new ResourceList<Keyframe<T>>();
        }
        /// <summary>
        /// A source store whose list is null gives an empty copy, since the list constructor
        /// returns early on null.
        /// </summary>
        public KeyframeStore(KeyframeStore<T> _clone) : this(_clone.Keyframes) { }
        /// <summary>
        /// Each keyframe is cloned, so the new store shares no keyframe objects with the source.
        /// </summary>
        public KeyframeStore(IList<Keyframe<T>> _copy)
        {
            Keyframes = new ResourceList<Keyframe<T>>();
            if (_copy == null)
                return;

            foreach(Keyframe<T> v in _copy)
            {
                Keyframes.Add(v.Clone());
            }
        }

        #region Interface_Functions

        /// <summary>
        /// Returns the live list, not a copy, so callers see later edits. A null list gives an
        /// empty array.
        /// </summary>
        public IReadOnlyList<IKeyframe> GetKeyframes()
        {
            if (Keyframes == null)
                return new IKeyframe[0];

            return Keyframes;
        }

        /// <summary>
        /// The keyframe is rebuilt through the push-forward Add path, so its Key may move if it
        /// lands inside another key. The source id and disabled flag are then copied onto the new
        /// object; the source object itself is not stored.
        /// </summary>
        public IKeyframe Add(IKeyframe _keyframe)
        {
            if (_keyframe == null)
                return null;

            IKeyframe valuesCopy = Add(_keyframe.Key, _keyframe.GetChannelCollection(), _keyframe.Stretch, _keyframe.Length);
            valuesCopy.OverrideId(_keyframe.id);
            valuesCopy.Disabled = _keyframe.Disabled;
            return valuesCopy;
        }

        public IKeyframe Add(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1)
        {
            // The cast to T throws InvalidCastException when the value is a different keyframe
            // data type.
            return Add(_key,  new ChannelValueCollection<T>(_channel, (T)_value), _stretch, _length);
        }

        /// <summary>
        /// Every value is cast before anything is inserted, so a value of the wrong type throws
        /// with the store still unchanged.
        /// </summary>
        public IKeyframe Add(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1f)
        {
            ChannelValueCollection<T> actualChannels = new ChannelValueCollection<T>();
            foreach(KeyValuePair<int, IKeyframeData> kv in _channels)
            {
                actualChannels[kv.Key] = (T)kv.Value;
            }
            return Add(_key, actualChannels, _stretch, _length);
        }

        /// <summary>
        /// Uses the same conversion as the Add overload above, then the overwrite rules of Set.
        /// </summary>
        public IKeyframe Set(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1f)
        {
            ChannelValueCollection<T> actualChannels = new ChannelValueCollection<T>();
            foreach (KeyValuePair<int, IKeyframeData> kv in _channels)
            {
                actualChannels[kv.Key] = (T)kv.Value;
            }

            return Set(_key, actualChannels, _stretch, _length);
        }

        public IKeyframe Set(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1f)
        {
            return Set(_key, _channel, (T)_value, _stretch, _length);
        }

        #endregion Interface_Functions

        /// <summary>
        /// Inserts without overwriting. The new key first slides past any fixed-length key it lands
        /// inside. If another key still starts where the new one would sit, every key from that
        /// point on is moved later by one shared amount.
        /// </summary>
        private Keyframe<T> Add(float _key, ChannelValueCollection<T> _value, bool _stretch, float _length = 1f)
        {
            //First we check if the candidate's Key region would collide with ANY other Keyframe then we push all subsequent Keyframes forward by the delta.
            //This is the "add" logic, not the "set" logic.
            bool pushForward = false;
            if (Keyframes != null &&
                Keyframes.Count > 0)
            {
                Keyframe<T> firstInteraction;
                // Example: a non-stretch key at 10 with length 5 and a new key at 12 moves the new
                // key to 15, the end of that key. This repeats while another non-stretch key
                // covers the new position. Afterwards firstInteraction is null, a stretch key, or
                // a non-stretch key starting exactly at _key; only the last case forces a push
                // directly.
                while ((firstInteraction = GetThisOrNull(_key)) != null                     //There is a valid center collision.
                    && firstInteraction.Key < _key                                          //Collision is not the same as the keyframe start (aka overwrite previous)
                    && firstInteraction.Stretch == false)                                   //The colliding key is not a stretch key and therefore not compatible with "push forward" logic.
                {
                    // This works out to firstInteraction.Key + firstInteraction.Length.
                    _key = _key + firstInteraction.Length + (firstInteraction.Key - _key); //We push to the very end.
                }

                //Now handle collisions.
                if (firstInteraction != null && firstInteraction.Stretch == false)
                {
                    //A non-stretch key was in the way.
                    pushForward = true;
                }
                else                            //No non-stretch key at the start, look for keys inside the new key's range.
                {
                    // Samples the new range at steps of 0.9 from _key, for example i = 0, 0.9, 1.8
                    // and 2.7 for a length of 3. At each sample it asks whether a key starting
                    // between _key and that sample covers it.
                    for (float i = 0; i < _length; i += 0.9f)
                    {
                        var subsample = GetThisOrNull(_key + i);
                        if (subsample != null &&
                            subsample.Key >= _key &&
                            subsample.Key <= _key + i)
                        {
                            pushForward = true;
                            break;
                        }
                    }
                }
            }

            if (pushForward)
            {
                if (Keyframes?.Count > 0)
                {
                    // -1 marks the shift as not yet computed. Because keys are sorted, the first
                    // key at or after _key is the nearest, and it sets the shift for all that
                    // follow. Adding at 15 with length 3 when the next key is at 16 gives 15 + 3 -
                    // 16 = 2, moving 16 to 18 and 20 to 22. That key starts inside the new range,
                    // so the shift is positive and the order is kept.
                    float project_delta = -1;
                    foreach (Keyframe<T> check in Keyframes)
                    {
                        if(check.Key >= _key)
                        {
                            if(project_delta == -1)
                            {
                                project_delta = _key + _length - check.Key;
                            }

                            check.Key += project_delta;
                        }
                    }
                }
            }

            // true skips the overwrite checks, since room has already been made.
            return __ActualAdd(true, _key, _value, _stretch, _length);
        }

        private Keyframe<T> Set(float _key, ChannelValueCollection<T> _value, bool _stretch, float _length = 1f)
        {
            return __ActualAdd(false, _key, _value, _stretch, _length);
        }

        /// <summary>
        /// Typed Set for one channel, going straight to the overwrite path.
        /// </summary>
        public Keyframe<T> Set(float _key, int _channel, T _value, bool _stretch, float _length = 1f)
        {
            return __ActualAdd(false, _key, new ChannelValueCollection<T>(_channel, _value), _stretch, _length);
        }

        /// <summary>
        /// _guaranteedfit true means insert without checks, and false gives Set behaviour. With
        /// false this can call Add, but Add always calls back with true, so the recursion stops
        /// after one round.
        /// </summary>
        private Keyframe<T> __ActualAdd(bool _guaranteedfit, float _key, ChannelValueCollection<T> _channels, bool _stretch, float _length = 1f)
        {
            if (Keyframes == null)
                Keyframes = new ResourceList<Keyframe<T>>(); 
            
            //Overwriting an existing keyframe
            if (!_guaranteedfit)
            {
                {
                    // When a keyframe already covers _key, that existing object is kept and
                    // returned. The new values are handed to it through a temporary keyframe built
                    // at _key.
                    Keyframe<T> collided = GetThisOrNull(_key);
                    if (collided != null)
                    {
                        collided.HandleValueAssignedOntoSelf(collided, new Keyframe<T>(_key, _length, _stretch, _channels));
                        return collided;
                    }
                }

                //Or stretching into an existing keyframe
                {
                    // A stretch key is checked only over its first unit, because its end depends
                    // on the next key; a fixed key is checked over its full length. If a later key
                    // starts inside that range, Set turns into an Add that pushes the later key
                    // forward.
                    float max = _stretch ? 1f : _length;
                    for(float i = 0f; i < max; i+= 0.9f)
                    {
                        Keyframe<T> collided = GetThisOrNull(_key + i);
                        if (collided != null &&
                            collided.Key >= _key &&
                            collided.Key <= _key + i)
                        {
                            return Add(_key, _channels, _stretch, _length);
                        }
                    }
                }
            }
           
            
            Keyframe<T> keyframe = new Keyframe<T>(_key, _length, _stretch, _channels);
            // Linear scan for the first key with a larger Key, so equal keys go after existing
            // ones. The loop runs one past the end so that an empty list, or a new latest key,
            // appends.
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
        /// All three lookups return null when the list is null.
        /// </summary>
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
        /// With _ignoreCreation, a creation key at that position counts as no key.
        /// </summary>
        public bool KeyExists(float _key, bool _ignoreCreation)
        {
            IKeyframe existing = Keyframes?.GetThisOrNull(_key);
            if (existing == null || (_ignoreCreation && existing.IsCreationKey))
                return false;
            
            return true;
        }

        /// <summary>
        /// _totalLength is raised by 1, and the span then runs to the next key, or to the sequence
        /// end when there is no next key or it lies past that bound. A key at 10 with the next at
        /// 25 gives 15. A key at 10 with no next key and sequence length 60 gives 60 + 1 - 10 - 1 =
        /// 50. A result of 0 or less becomes 1. FirstOrDefault finds the nearest next key only
        /// because the list is sorted.
        /// </summary>
        public float GetLengthOfStretched(float _key, float _totalLength)
        {
            if (Keyframes == null)
                return 0;

            _totalLength += 1;

            Keyframe<T> nextKey  = Keyframes.FirstOrDefault(_k => _k.Key > _key);
            if (nextKey == null || nextKey.Key > _totalLength)
            {
                float remaining = (_totalLength - _key) - 1;
                if (remaining <= 0)
                    return 1;

                if (_totalLength <= _key)
                    return 1f;

                return remaining;
            }
            else
                return (nextKey.Key - _key);
        }

        /// <summary>
        /// With _shift, every key after the removed one moves back by its span, where a stretch
        /// key's span is the gap to the next key. Removing 0 (length 5) from keys at 0, 5 and 9
        /// moves the others to 0 and 4. Removing the last key shifts nothing. Returns null when no
        /// key covers _key.
        /// </summary>
        public IKeyframe Remove(float _key, bool _shift)
        {
            if (Keyframes == null) 
                return null;

            Keyframe<T> toRemove = GetThisOrNull(_key);
            if (toRemove != null)
            {
                if (_shift)
                {
                    int index = Keyframes.IndexOf(toRemove);
                    if (index < Keyframes.Count - 1)
                    {
                        float length = toRemove.Stretch ? Keyframes[index + 1].Key - toRemove.Key : toRemove.Length;
                        for (int i = Keyframes.Count - 1; i != index; --i)
                        {
                            Keyframes[i].Key -= length;
                        }
                    }
                }
                if (Keyframes.Remove(toRemove))
                {
                    return toRemove;
                }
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
        /// Cuts the covering keyframe at _key. A key at 10 of length 8, split at 13, is left with
        /// length 3, and a new key at 13 of length 5 is added with cloned channels. A non-stretch
        /// key of length 1 is not split.
        /// </summary>
        public IKeyframe Split(float _key)
        {
            if (Keyframes == null)
                return null;

            Keyframe<T> targetKeyframe = GetThisOrNull(_key);
            if (targetKeyframe == null)
                return null;

            if (targetKeyframe.Length == 1 && !targetKeyframe.Stretch)
                return null;

            Keyframe<T> newKeyframe = new Keyframe<T>(_key, targetKeyframe.Length - (_key - targetKeyframe.Key), targetKeyframe.Stretch, targetKeyframe.Channels.Clone());
            targetKeyframe.Length = _key - targetKeyframe.Key;

            // Goes through Add(IKeyframe), so the returned object is a copy built by the store,
            // not newKeyframe itself.
            return Add(newKeyframe);
        }

        /// <summary>
        /// A stretch key is first turned into a fixed key using the span from GetLengthOfStretched.
        /// For a key at 10 of length 8 trimmed at 13, _removeAfter keeps 10 to 13 (length 3).
        /// Otherwise the key moves to 13 with length 5. Both results are at least 1.
        /// </summary>
        public IKeyframe Trim(float _key, bool _removeAfter, float _sequenceLength)
        {
            if (Keyframes == null)
                return null;

            Keyframe<T> targetKeyframe = GetThisOrNull(_key);
            if (targetKeyframe == null)
                return null;

            if (targetKeyframe.Length == 1 && !targetKeyframe.Stretch)
                return null;

            float length = targetKeyframe.Stretch ? GetLengthOfStretched(targetKeyframe.Key, _sequenceLength) : targetKeyframe.Length;
            targetKeyframe.Stretch = false; 
            if (_removeAfter)
            {
                targetKeyframe.Length = Math.Max(1, _key - targetKeyframe.Key);
            }
            else
            {
                targetKeyframe.Length = Math.Max(1, length - (_key - targetKeyframe.Key));
                targetKeyframe.Key = _key;
            }

            return targetKeyframe;
        }

        /// <summary>
        /// For a fixed last key this is its end, so a key at 20 of length 4 gives 24; for a stretch
        /// key it is only the start. An empty or null list gives 0.
        /// </summary>
        public float GetLastKey()
        {
            if (Keyframes == null || Keyframes.Count == 0)
                return 0;

            Keyframe<T> last = Keyframes[Keyframes.Count - 1];
            return last.Stretch == false ? last.Key + last.Length : last.Key;
        }

        #region Undo

        /// <summary>
        /// The explicit IKeyframeStore versions return the typed results as IKeyframe.
        /// </summary>
        IKeyframe IKeyframeStore.GetThisOrPrevious(float _key) { return GetThisOrPrevious(_key); }
        IKeyframe IKeyframeStore.GetThisOrNull(float _key) { return GetThisOrNull(_key); }
        IKeyframe IKeyframeStore.GetThisOrNext(float _key) { return GetThisOrNext(_key); }

        /// <summary>
        /// Deep copy in which every keyframe is cloned; a null list gives an empty store.
        /// </summary>
        public IKeyframeStore Copy()
        {
            if (Keyframes == null)
                return new KeyframeStore<T>();

            KeyframeStore<T> copy = new KeyframeStore<T>();
            copy.Keyframes = new ResourceList<Keyframe<T>>(Keyframes.Count);
            foreach (Keyframe<T> keyframe in Keyframes)
            {
                Keyframe<T> duplicate = keyframe.Clone();
                copy.Keyframes.Add(duplicate);
            }

            return copy;
        }

        /// <summary>
        /// Unlike Copy, a null list gives null here, and keyframes are copied with ShallowClone.
        /// </summary>
        public IKeyframeStore CloneForUndoable(GMBaseTrack _owner)
        {
            if (Keyframes == null)
                return null;

            var copy = new KeyframeStore<T>()
            {
                Keyframes = new ResourceList<Keyframe<T>>(Keyframes.Count)
            };

            foreach (var keyframe in Keyframes)
            {
                var duplicate = keyframe.ShallowClone();
                copy.Keyframes.Add(duplicate);
            }

           

            return copy;
        }


        #endregion Undo

        #region Serialise Interface
        public string Serialise() 
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }
        /// <summary>
        /// Returns a new store and leaves this one unchanged.
        /// </summary>
        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<KeyframeStore<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }
        /// <summary>
        /// Exceptions are shown through MessageIO and returned as false.
        /// </summary>
        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception _error)
            {
                MessageIO.ShowError(_error.Message);
                return false;
            }
        }
        /// <summary>
        /// For unversioned JSON, a "list" key is renamed to "Keyframes". The JSON is re-serialised
        /// with the default settings either way.
        /// </summary>
        public string Upgrade(string _object)
        {
            {
                var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(_object);
                if (null == loadedVersion)
                {
                    if (jsonObj.ContainsKey("list"))
                    {
                        jsonObj["Keyframes"] = jsonObj["list"];
                        jsonObj.Property("list").Remove();
                    }
                }
                _object = JsonConvert.SerializeObject(jsonObj, JSONSerialiseInfo.DefaultSettings);
            }
            
            return _object;
        }

        /// <summary>
        /// Exact string comparison with a fresh Serialise.
        /// </summary>
        public bool Verify(string _object)
        {
            string actual = Serialise();
            return _object == actual;
        }


        #endregion Serialise Interface

        #region Changeable Interface
        /// <summary>
        /// Not serialised and not tracked by undo; the hooks below forward to it.
        /// </summary>
        [InspectableIgnore, UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner { get; set; }

        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo() { Owner?.PreUndo(); }
        object IChangeable.Undo() { return this; }
        void IChangeable.PostUndo() { Owner?.PostUndo(); }
        void IChangeable.PreRedo() { Owner?.PreRedo(); }
        object IChangeable.Redo() { return this; }
        void IChangeable.PostRedo() { Owner?.PostRedo(); }
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd) { if (_cmd != null) Owner?.StoreUndoCommand(_cmd); }

        private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
        /// <summary>
        /// Notifies local watchers first and then Owner; a null _object becomes this store.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (_object == null)
                _object = this;

            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }
        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property) { Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property); }
        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property) { Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property); }

       


        #endregion Changeable Interface
    }
}
