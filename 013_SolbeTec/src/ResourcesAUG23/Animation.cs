/*
 * Keyframes for animation tracks, each holding per-channel data in a ChannelValueCollection keyed
 * by integer channel number. Keyframe<T> clones, merges and serialises that collection through
 * Json.NET with the shared default settings. After loading, it calls PostDeserialise on every
 * channel value before making itself the collection's Owner. Change notifications raised on a
 * keyframe go first to callbacks registered in its own watchedProperties table and then up the
 * Owner chain, which the undo and redo hooks also follow.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json.Linq;
using GMSCLibrary23;
using SolbeTec.Inspector23;
using System.Collections.Generic;

namespace SolbeTec.ResourcesAUG23
{
    [GMSCLibrary.GMSCStepThrough]
    [DataContract]
    public class ChannelValueCollection<T> : ResourceDictionary<int, T> where T : IKeyframeData
    {
        public ChannelValueCollection()
        {
        }

        public ChannelValueCollection(int size) : base(size)
        {
        }

        /// <summary>
        /// Starts with a single entry, putting item under the given channel.
        /// </summary>
        public ChannelValueCollection(int channel, T item)
        {
            this[channel] = item;
        }

        /// <summary>
        /// Copies each key/value pair without cloning the values; a null source gives an empty
        /// collection. ShallowClone relies on this to get its own dictionary that refers to the
        /// same channel data.
        /// </summary>
        public ChannelValueCollection(ChannelValueCollection<T> _channels)
        {
            if (_channels != null)
            {
                foreach (var kvp in _channels)
                {
                    this[kvp.Key] = kvp.Value;
                }
            }
        }
        
        /// <summary>
        /// Deep copy: every value is cloned, so edits to the result do not reach this collection.
        /// </summary>
        public ChannelValueCollection<T> Clone()
        {
            var result = new ChannelValueCollection<T>();
            foreach (var kvp in this)
            {
                result[kvp.Key] = (T) kvp.Value.Clone();
            }
            return result;
        }

        /// <summary>
        /// Makes other's channels win: keys in both take a clone of other's value, keys only in
        /// other are added as clones, and keys only here are kept. For example, {0:A, 1:B} merged
        /// with {1:C, 2:D} becomes {0:A, 1:clone of C, 2:clone of D}. A null other breaks into the
        /// debugger and leaves this collection unchanged.
        /// </summary>
        public void Merge(ChannelValueCollection<T> other)
        {
            if (other == null)
            {
                Debugger.Break();
                return;
            }
            // ToArray takes a snapshot so that assigning into this during the loop does not change
            // the collection being enumerated.
            foreach (var kvp in this.ToArray())
            {
                if (other.TryGetValue(kvp.Key, out var data))
                {
                    this[kvp.Key] = (T) data.Clone();
                }
            }
            foreach (var otherkvp in other)
            {
                if (!this.ContainsKey(otherkvp.Key))
                {
                    this[otherkvp.Key] = (T) otherkvp.Value.Clone();
                }
            }
        }
    }

    [DataContract]
    public class Keyframe<T> : IKeyframe, IJSONSerialise, ISerialise, IChangeable where T : IKeyframeData
    {
        /// <summary>
        /// Resource type used for serialisation
        /// </summary>
        [DataMember]
        [JsonProperty(Order = -10540)]
        public string resourceType
        {
            // The CLR name of a generic type ends in "`1", so for T named Foo this yields
            // "Keyframe<Foo>". The setter discards any value, so reading the property back from
            // JSON has no effect.
            get { return GetType().Name.Replace("`1", "<" + typeof(T).Name + ">"); }
            set { }
        }
        
        public SerialiseVersion loadedVersion { get; set; }
        
        [DataMember]
        [InspectableIgnore]
        public Guid id { get; set; }

        [DataMember]
        [InspectableReadOnly]
        public float Key { get; set; }

        [DataMember]
        [InspectableReadOnly]
        public float Length { get; set; }

        [DataMember]
        public bool Stretch { get; set; }

        [DataMember]
        public bool Disabled { get; set; }

        [DataMember]
        public bool IsCreationKey { get; set; }

        [DataMember]
        public ChannelValueCollection<T> Channels { get; set; }
        
        [DataMember]
        public string resourceVersion => version.ToString();

        /// <summary>
        /// Written out only through resourceVersion; the field itself is not a data member.
        /// </summary>
        SerialiseVersion version = new SerialiseVersion(1, 0);

        public Type GetValueType() => typeof(T);

        IKeyframe IKeyframe.Clone() => Clone();

        IKeyframe IKeyframe.ShallowClone() => ShallowClone();
       
        /// <summary>
        /// Deep copy that gets a fresh id from the constructor; channel values are cloned.
        /// </summary>
        public Keyframe<T> Clone()
        {
            return new Keyframe<T>(Key, Length, Stretch, Channels.Clone()){Disabled = Disabled};
        }

        /// <summary>
        /// Keeps the same id and gets a separate dictionary, but the channel values are copied into
        /// it without Clone.
        /// </summary>
        public Keyframe<T> ShallowClone()
        {
            return new Keyframe<T>(Key, Length, Stretch, new ChannelValueCollection<T>(Channels)){id = id, Disabled = Disabled};
        }

        public IReadOnlyList<int> GetChannels()
        {
            return Channels.Keys.ToList();
        }

        /// <summary>
        /// Copies entries into a collection typed by the interface, using ChannelCount as the
        /// initial size; values are not cloned.
        /// </summary>
        public ChannelValueCollection<IKeyframeData> GetChannelCollection()
        {
            var ret = new ChannelValueCollection<IKeyframeData>(ChannelCount);
            foreach (var kvp in Channels)
            {
                ret[kvp.Key] = kvp.Value;
            }
            return ret;
        }
        

        /// <summary>
        /// Zero when Channels is null.
        /// </summary>
        [InspectableIgnore] public int ChannelCount => Channels?.Count ?? 0;

        IKeyframeData IKeyframe.GetValue(int _channel) => GetValue(_channel);

        public void OverrideId(Guid _newId)
        {
            id = _newId;
        }
        
        public bool HasChannel(int _channel)
        {
            return Channels?.ContainsKey(_channel) == true;
        }

        /// <summary>
        /// Works only on myself and intruder; this instance plays no part. The rules of
        /// ChannelValueCollection.Merge apply, so intruder's channels replace matching ones and add
        /// missing ones.
        /// </summary>
        public void HandleValueAssignedOntoSelf<R>(Keyframe<R> myself, Keyframe<R> intruder) where R : IKeyframeData
        {
            myself.Channels.Merge(intruder.Channels);
        }

        /// <summary>
        /// Returns default(T), null for reference types, when the channel is absent. Unlike
        /// HasChannel, this needs Channels to be non-null.
        /// </summary>
        public T GetValue(int _channel)
        {
            if (Channels.TryGetValue(_channel, out var ret))
            {
                return ret;
            }
            return default;
        }

        /// <summary>
        /// Takes whichever key the collection lists first, so with channels {3, 5} in that order it
        /// returns the channel-3 value; an empty set gives default.
        /// </summary>
        public T First()
        {
            var channels = GetChannels();
            if (channels.Count == 0)
            {
                return default;
            }
            return GetValue(channels[0]);
        }

        IKeyframeData IKeyframe.First() => First();

        public void RefreshId()
        {
            id = Guid.NewGuid();
        }

        /// <summary>
        /// Channel values are post-processed before Owner is set on the collection; a null Channels
        /// skips both steps.
        /// </summary>
        public void PostDeserialise(GMProject _project, ResourceBase _parent)
        {
            if (Channels == null) return;

            foreach (var value in Channels)
            {
                value.Value.PostDeserialise(_project, _parent);
            }

            Channels.Owner = this;
        }

        public ResourceBase GetResource()
        {
            if (Channels == null) return null;
            // Returns null if Channels is empty, because First then returns default.
            var first = First();
            if (first == null) return null;
            return first.GetResource();
        }

        readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        /// <summary>
        /// Starts with an empty channel set and Length 1; Key stays 0.
        /// </summary>
        public Keyframe()
        {
            id = Guid.NewGuid();
            Channels = new ChannelValueCollection<T>();
            Length = 1;
        }

        /// <summary>
        /// Uses _channels as given, without copying it; Clone and ShallowClone pass freshly built
        /// collections here.
        /// </summary>
        public Keyframe(float _key, float _length, bool _stretch, ChannelValueCollection<T> _channels)
        {
            id = Guid.NewGuid();
            Key = _key;
            Length = _length;
            Stretch = _stretch;
            Channels = _channels;
        }

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<Keyframe<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Populate(string _object)
        {
            try
            {
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Parses the JSON and writes it again with the default settings, which normalises its
        /// formatting without changing any field.
        /// </summary>
        public string Upgrade(string _object)
        {
            return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Exact string comparison with a fresh serialisation, so any difference in formatting or
        /// property order counts as a mismatch.
        /// </summary>
        public bool Verify(string _object)
        {
            var serialised = Serialise();
            return _object == serialised;
        }

        #region Changeable

        /// <summary>
        /// Not serialised; this is the parent to which change and undo notifications are forwarded.
        /// </summary>
        [InspectableIgnore]
        [UndoDisable]
        [IgnoreDataMember]
        public IChangeable Owner
        {
            get;
            set;
        }
        
        bool IChangeable.EventsSuppressed { get; set; }

        void IChangeable.PreUndo()
        {
            Owner?.PreUndo();
        }

        /// <summary>
        /// Undo and Redo do no work here and return the keyframe itself; the Pre and Post hooks
        /// only pass through to Owner.
        /// </summary>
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
        /// Null commands are dropped; other commands are stored only when there is an Owner.
        /// </summary>
        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            if (_cmd == null) return;
            Owner?.StoreUndoCommand(_cmd);
        }

        /// <summary>
        /// _property defaults to the calling member's name and _object to this keyframe. Local
        /// watchers are notified before the change bubbles up to Owner along with _setDirty.
        /// </summary>
        public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null,
            object _object = null,
            bool _setDirty = true)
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
