/*
 * Defines a keyframe that is generic over its per-channel data, with the values stored in a
 * ChannelValueCollection keyed by channel number. The collection can copy itself, deep-clone each
 * value, and merge another collection by cloning that collection's values over or into its own.
 * Keyframe<T> carries timing fields, an id, and JSON round-tripping through Newtonsoft with shared
 * settings. It also implements IChangeable by keeping its own watcher table and forwarding change,
 * undo and redo notifications to Owner. PostDeserialise sets the owner of Channels to the
 * keyframe.
 */
using GMSCLibrary23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23
{
    [GMSCStepThrough]
    [DataContract]
    public class ChannelValueCollection<T> : ResourceDictionary<int, T> where T : IKeyframeData
    {
        public ChannelValueCollection() { }
        public ChannelValueCollection(int size) : base(size) { }

        public ChannelValueCollection(int channel, T item)
        {
            this[channel] = item;
        }

        /// <summary>
        /// Copies the entries, but stores the same value objects with no Clone. A null source
        /// leaves the collection empty.
        /// </summary>
        public ChannelValueCollection(ChannelValueCollection<T> _channels)
        {
            if (_channels == null)
                return;
            foreach (var kvp in _channels)
                this[kvp.Key] = kvp.Value;
        }
        public ChannelValueCollection<T> Clone()
        {
            ChannelValueCollection<T> clone = new ChannelValueCollection<T>();
            foreach(var kvp in this)
            {
                // Unlike the copy constructor, each value is cloned through its own Clone and cast
                // back to T.
                clone[kvp.Key] = (T)kvp.Value.Clone();
            }
            return clone;
        }
        /// <summary> 
        /// Update this dictionary with the values in that provided, replacing values where necessary and 
        /// adding otherwise.
        /// </summary>
        /// <param name="other">Another (hopefully) valid dictionary.</param>
        public void Merge(ChannelValueCollection<T> other)
        {
            if(other == null)
            {
                // With a null argument, this calls Debugger.Break and returns, leaving the
                // collection unchanged.
                Debugger.Break();
                return;
            }
            // Iterates over a snapshot array because the loop writes into this dictionary.
            // Example: this {1:a, 2:b} merged with other {2:c, 3:d} becomes {1:a, 2:clone of c,
            // 3:clone of d}. Channels present only in this are left as they were.
            foreach (var kvp in this.ToArray())
            {
                if (other.TryGetValue(kvp.Key, out var otherValue))
                {
                    this[kvp.Key] = (T)otherValue.Clone();
                }
            }

            // Adds the channels that only other has. Iterating other directly is fine here because
            // only this is modified.
            foreach(var otherKvp in other)
            {
                if (!ContainsKey(otherKvp.Key))
                {
                    this[otherKvp.Key] = (T)otherKvp.Value.Clone();
                }
            }
        }
    }
    [DataContract]
    public class Keyframe<T> : IKeyframe, IJSONSerialise, ISerialise, IChangeable where T : IKeyframeData
    {
        [DataMember]
        [InspectableReadOnly]
		public float Key { get; set; }

        [DataMember]
        [InspectableReadOnly]
        public float Length { get; set; }

        [DataMember]
        public bool Stretch {get;set;}

        [DataMember]
        public bool Disabled { get; set; }

        [JsonProperty(Order = -10540)]
        [DataMember]
        public string resourceType
        {
            // Builds a readable generic name. For T named XData, GetType().Name is "Keyframe`1",
            // which becomes "Keyframe<XData>". The empty setter lets deserialisers write the
            // property with no effect, and the low JsonProperty Order sorts it ahead of members
            // with a higher Order.
            get => this.GetType().Name.Replace("`1", "<" + typeof(T).Name + ">");
            set {}
        }
        [DataMember]
        public bool IsCreationKey { get; set; }

        [DataMember]
        [InspectableIgnore()]
        public Guid id { get; set; }
        /// <summary>
        /// Fixed at 1.0 and exposed only through the resourceVersion getter.
        /// </summary>
        SerialiseVersion version = new SerialiseVersion(1, 0);
        [DataMember]
        public string resourceVersion
        { 
            get => version.ToString(); 
        }

        [DataMember]
        public ChannelValueCollection<T> Channels { get; set; }

		public SerialiseVersion loadedVersion { get; set; }

        [InspectableIgnore]
        public int ChannelCount => Channels?.Count ?? 0;

		#region Virtual

		public System.Type GetValueType()
        {
			return typeof(T);
        }

		IKeyframe IKeyframe.Clone() => Clone();

		IKeyframe IKeyframe.ShallowClone() => ShallowClone();

		public Keyframe<T> Clone()
        {
            // The values are deep-cloned, and the constructor assigns a fresh id, so the copy is a
            // separate keyframe. Only Key, Length, Stretch, the channels and Disabled are copied.
            return new Keyframe<T>(Key, Length, Stretch, Channels.Clone())
            {
                Disabled = this.Disabled,
            };
        }

        public Keyframe<T> ShallowClone()
        {
            // Keeps the same id and puts the same value objects into a new dictionary. Adding or
            // removing channels on one keyframe does not affect the other, but both keyframes
            // refer to the same values.
            return new Keyframe<T>(Key, Length, Stretch, new ChannelValueCollection<T>(Channels))
            {
                id = id,
                Disabled = this.Disabled
            };
        }

        public IReadOnlyList<int> GetChannels()
        {
            // Returns a new list of the keys, in the dictionary's enumeration order.
            return Channels.Keys.ToList();
        }

        public ChannelValueCollection<IKeyframeData> GetChannelCollection()
        {
            // An untyped copy sized to the channel count. Its values are the same objects, upcast
            // to IKeyframeData.
            ChannelValueCollection<IKeyframeData> results = new ChannelValueCollection<IKeyframeData>(ChannelCount);
            foreach(var kvp in Channels)
            {
                results[kvp.Key] = kvp.Value;
            }
            return results;
        }

		IKeyframeData IKeyframe.GetValue(int _channel) => GetValue(_channel);

		public void OverrideId(Guid _newId)
	    {
		    id = _newId;
	    }

	    public bool HasChannel(int _channel)
	    {
		    return Channels?.ContainsKey(_channel) ?? false;
	    }

		public void HandleValueAssignedOntoSelf<R>(Keyframe<R> myself, Keyframe<R> intruder) where R : IKeyframeData
        {
            // Works only on the two arguments, not on this instance. Merge updates myself's
            // channels from intruder's, cloning intruder's values.
            myself.Channels.Merge(intruder.Channels);
        }

        public T GetValue(int _channel)
        {
            // A missing channel gives default(T), which is null for reference types, rather than
            // throwing.
            if (Channels.TryGetValue(_channel, out var val))
                return val;
            return default(T);
        }

        public T First()
        {
            // Uses the first key of the GetChannels list. With no channels it returns default(T).
            var chs = GetChannels();
            if (chs.Count == 0)
                return default(T);
            return GetValue(chs[0]);
        }

        IKeyframeData IKeyframe.First() => First();

        public void RefreshId()
        {
            id = Guid.NewGuid();
        }
        public void PostDeserialise(GMProject _project, ResourceBase _parent)
		{
            // When Channels is null, this returns early and no owner is set. Otherwise every value
            // receives the project and the parent resource before the collection's owner becomes
            // this keyframe.
            if (Channels == null)
                return;
            foreach (var kvp in Channels)
			{
                kvp.Value.PostDeserialise(_project, _parent);
            }
            Channels.Owner = this;
        }
        public ResourceBase GetResource()
        {
            if (Channels == null)
                return null;

            // This returns null when there are no channels, because First() then returns default(T).
            return First()?.GetResource();
        }
        #endregion

        public Keyframe()
        {
            // Gets a new id, an empty channel collection and a Length of 1. Key stays at 0.
            id = Guid.NewGuid();
            Channels = new ChannelValueCollection<T>();
            Length = 1;
        }

        public Keyframe(float _key, float _length, bool _stretch, ChannelValueCollection<T> _channels)
        {
            id = Guid.NewGuid();
            Key = _key;
            Length = _length;
            Stretch = _stretch;
            // The passed collection is stored as it is, with no copy. Clone and ShallowClone each
            // pass a newly built collection.
            Channels = _channels;
        }
        #region Serialisable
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
                // Overwrites this instance's members in place. Any exception is shown as an error
                // and reported as false, and members already written before the failure keep their
                // new values.
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
                return true;
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }
        }

        public string Upgrade(string _object)
        {
            // Only parses the JSON and re-serialises it with the shared settings; no fields are
            // renamed or converted. Malformed JSON throws from JObject.Parse.
            JObject json = JObject.Parse(_object);
            return JsonConvert.SerializeObject(json, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            // Compares the strings exactly against this object's current serialisation, so any
            // difference in whitespace or property order counts as a mismatch.
            string model = Serialise();
            return _object == model;
        }
		#endregion

		#region Changeable
		[UndoDisable]
		[IgnoreDataMember]
		[InspectableIgnore]
		public IChangeable Owner { get; set; }

		/// <summary>
		/// Throws the change event to the watchers and passes it on to the owner. 
		/// </summary>
		/// <param name="_property">The name of the property that changed, caller member name if default argument.</param>
		/// <param name="_object">The object that changed, (this) if default argument</param>
		/// <param name="_setDirty">Passed on to the owner.</param>
        public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
        {
            _object ??= this;
            Changeable.ThrowChangeIn(watchedProperties, _property, _object);
            Owner?.Throw_Change(_property, _object, _setDirty);
        }

        bool IChangeable.EventsSuppressed { get; set; }

        /// <summary>
        /// Maps each watched property name to its callbacks. It is read and written only by the
        /// Changeable helpers that StartWatchingForChange, StopWatchingForChange and Throw_Change
        /// call.
        /// </summary>
        readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

        void IChangeable.PreUndo() => Owner?.PreUndo();
		object IChangeable.Undo()
		{
			// Undo and Redo return this keyframe itself, while the Pre and Post hooks around them
			// are forwarded to Owner.
			return this;
		}
        void IChangeable.PostUndo() => Owner?.PostUndo();

        void IChangeable.PreRedo() => Owner?.PreRedo();
		object IChangeable.Redo()
		{
			return this;
		}

        void IChangeable.PostRedo() => Owner?.PostRedo();

        void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
        {
            // A null command is dropped here, before it reaches Owner.
            if (_cmd == null)
                return;

			// this change resolves selecting multiple targets (say 3) and changing a property on one of them
			//  where undo would not propagate through all member changes
			Owner?.StoreUndoCommand(_cmd);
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
