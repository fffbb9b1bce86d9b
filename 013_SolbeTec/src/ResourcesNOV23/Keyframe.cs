/*
 * A generic timeline keyframe: a position (Key), a Length, flags, and per-channel values of type T
 * held in a ChannelValueCollection. Clone makes an independent copy with a new id and cloned
 * values. ShallowClone keeps the id and shares the value objects. Change notifications and undo or
 * redo hooks are passed up to Owner, and property watchers are kept in a local dictionary. JSON
 * round-trips use Newtonsoft with the shared default settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using SolbeTec.Inspector23;
using System.Runtime.CompilerServices;

namespace SolbeTec.ResourcesNOV23
{
    [DataContract]
    public class Keyframe<T> : IKeyframe, IJSONSerialise, ISerialise, IChangeable where T : IKeyframeData
    {
        #region Constructor

        /// <summary>
        /// A new keyframe gets a fresh id, an empty channel collection, Length 1 and Key 0.
        /// </summary>
        public Keyframe()
        {
            this.id = Guid.NewGuid();
            this.Channels = new ChannelValueCollection<T>();
            Length = 1;
        }

        /// <summary>
        /// Stores the given collection as is, without copying it; a null collection is allowed, and
        /// ChannelCount, HasChannel, PostDeserialise and GetResource guard against it.
        /// </summary>
        public Keyframe(float _key, float _length, bool _stretch, ChannelValueCollection<T> _channels)
        {
            id = Guid.NewGuid();
            Key = _key;
            Length = _length;
            Stretch = _stretch;
            Channels = _channels;
        }
        #endregion

        [DataMember] 
        [JsonProperty(Order = -10540)]
        public string resourceType
        {
            // Example: for a T named Data the type name Keyframe`1 becomes Keyframe<Data>. The
            // setter discards its value, so deserialising cannot change what this returns.
            get { return this.GetType().Name.Replace("`1", "<" + typeof(T).Name + ">"); }
            set { }
        }
        public SerialiseVersion loadedVersion { get; set; }

        [DataMember]
        [InspectableIgnore]
        public Guid id { get; set; }

        [DataMember, InspectableReadOnly]
        public float Key { get; set; }


        [DataMember, InspectableReadOnly]
        public float Length { get; set; }


        [DataMember]
        public bool Stretch { get; set; }

        [DataMember]
        public bool Disabled { get; set; }

        [DataMember]
        public bool IsCreationKey { get; set; }
        /// <summary>
        /// Fixed at 1.0; resourceVersion serialises it as text and has no setter.
        /// </summary>
        private SerialiseVersion version = new SerialiseVersion(1, 0);

        [DataMember]
        public ChannelValueCollection<T> Channels { get; set; }

        [DataMember(Name = "resourceVersion")]
        public string resourceVersion
        {
            get { return this.version.ToString(); }
        }

        [InspectableIgnore]
        public int ChannelCount
        {
            get { return Channels?.Count ?? 0 ; }
        }


        [IgnoreDataMember, UndoDisable]
        [InspectableIgnore]
        public IChangeable Owner { get; set; }
        bool IChangeable.EventsSuppressed { get; set; }

        public Type GetValueType()
        {
            return typeof(T);
        }

        IKeyframe IKeyframe.Clone()
        {
            return Clone();
        }
        IKeyframe IKeyframe.ShallowClone()
        {
            return ShallowClone();
        }

        public Keyframe<T> Clone()
        {
            // The copy gets a fresh id from the constructor and cloned channel values; only Key,
            // Length, Stretch and Disabled are carried over besides the channels.
            Keyframe<T> newKey = new Keyframe<T>(Key, Length, Stretch, Channels.Clone());
            newKey.Disabled = this.Disabled;
            return newKey;
        }

        public Keyframe<T> ShallowClone()
        {
            // Keeps the same id and builds a new collection whose entries point at the same value
            // objects. Editing a value shows in both keyframes, while adding or removing channels
            // affects only one.
            Keyframe<T> newKey = new Keyframe<T>(Key, Length, Stretch, new ChannelValueCollection<T>(Channels));
            newKey.id = this.id;
            newKey.Disabled = this.Disabled;
            return newKey;
        }

        public IReadOnlyList<int> GetChannels()
        {
            // Returns a separate list of the keys, so later channel changes do not alter it.
            return Channels.Keys.ToList();
        }

        public ChannelValueCollection<IKeyframeData> GetChannelCollection()
        {
            // Values are upcast and shared, not cloned; the new collection is presized to the
            // current channel count.
            ChannelValueCollection<IKeyframeData> newCollection = new ChannelValueCollection<IKeyframeData>(ChannelCount);
            foreach(KeyValuePair<int, T> channel in Channels)
            {
                newCollection[channel.Key] = channel.Value;
            }

            return newCollection;
        }
        IKeyframeData IKeyframe.GetValue(int _channel)
        {
            return GetValue(_channel);
        }

        public void OverrideId(Guid _newId)
        {
            id = _newId;
        }
        public bool HasChannel(int _channel)
        {
            return Channels?.ContainsKey(_channel) ?? false;
        }

        /// <summary>
        /// Ignores this instance and works only on the two arguments. Channels shared with the
        /// intruder get clones of its values, channels new to myself are added, and channels only
        /// myself has are kept.
        /// </summary>
        public void HandleValueAssignedOntoSelf<R>(Keyframe<R> myself, Keyframe<R> intruder) where R : IKeyframeData
        {
            // overwrite channels because they are destructive.
            myself.Channels.Merge(intruder.Channels);
        }


        public T GetValue(int _channel)
        {
            // A missing channel yields default(T), which is null when T is a reference type.
            if (Channels.TryGetValue(_channel, out T value))
            {
                return value;
            }
            else
            {
                return default;
            }
        }

        /// <summary>
        /// Takes the first key in Channels' enumeration order, not necessarily the lowest channel
        /// number.
        /// </summary>
        public T First()
        {
            IReadOnlyList<int> channels = GetChannels();
            if(channels.Count == 0)
            {
                return default;
            }
            return GetValue(channels[0]);
        }

        IKeyframeData IKeyframe.First()
        {
            return First();
        }

        public void RefreshId()
        {
            id = Guid.NewGuid();
        }

        /// <summary>
        /// Each channel value is post-deserialised against the same project and parent; then the
        /// collection's Owner is set to this keyframe.
        /// </summary>
        public void PostDeserialise(GMProject _project, ResourceBase _parent)
        {
            if(Channels == null)
            {
                return;
            }

            foreach (KeyValuePair<int, T> kvp in Channels)
            {
                kvp.Value.PostDeserialise(_project, _parent);
            }

            Channels.Owner = this;
        }

        public ResourceBase GetResource()
        {
            if (Channels == null)
            {
                return null;
            }

            // With an empty channel collection First returns default, and null is returned when
            // T is a reference type.
            T firstValue = First();
            if (firstValue == null)
            {
                return null;
            }
            
            // Only the first channel's value decides the resource; values in the other channels
            // are not consulted.
            return firstValue.GetResource();
        }

        #region Change Handling
        /// <summary>
        /// Per-property callback lists, filled and read through the Changeable helpers.
        /// </summary>
        readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        /// <summary>
        /// The property name defaults to the calling member and a null object becomes this
        /// keyframe. Local watchers are notified first, then the same name and object are passed on
        /// to Owner with the dirty flag.
        /// </summary>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            if (_object == null) _object = this;
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }
        #endregion

        #region Undo

        void IChangeable.PreUndo()
        {
            Owner?.PreUndo();
        }
        /// <summary>
        /// Restores nothing itself and returns this keyframe; the Pre and Post hooks only forward
        /// to Owner.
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

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // Null commands are dropped; any other command is handed to Owner and is lost when
            // there is no owner.
            if (_cmd == null)
            {
                return;
            }

            Owner?.StoreUndoCommand(_cmd);
        }
        #endregion

        void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
        }
        void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
        {
            Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
        }


        #region IJSONSerialise
        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            return JsonConvert.DeserializeObject<Keyframe<T>>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// A JSON error is shown to the user and reported as false instead of being thrown.
        /// </summary>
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
        /// Parses and re-serialises with the default settings, changing layout only and not
        /// structure.
        /// </summary>
        public string Upgrade(string _object)
        {
            return JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Compares exact strings, so any difference in formatting or property order makes this
        /// return false.
        /// </summary>
        public bool Verify(string _object)
        {
            string @this = Serialise();
            return _object == @this;
        }
        #endregion
    }
}
