/*
 * Keyframes that map integer channels to keyframe data, and the channel collection they hold. A
 * keyframe carries timing (Key, Length, Stretch, Disabled) and a ChannelValueCollection. Deep
 * clones copy each channel value through its own Clone, while shallow clones share the value
 * objects. Serialisation goes through Newtonsoft JSON with the shared default settings. Change
 * notices and undo hooks go up to Owner, and PostDeserialise must run after loading so each
 * channel value finishes setup and the collection's Owner points back at the keyframe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using GMSCLibrary23;
using SolbeTec.Resources;
using SolbeTec.Inspector;


namespace SolbeTec.Resources
{
	/// <summary>
	/// Maps a channel number to its keyframe data; values must support Clone so that copies can be
	/// deep.
	/// </summary>
	[DataContract][GMSCLibrary23.GMSCStepThrough]
	public class ChannelValueCollection<T> : ResourceDictionary<int, T> where T : IKeyframeData
	{
		public ChannelValueCollection()
		{

		}

		public ChannelValueCollection(int size) : base(size)
		{

		}

		public ChannelValueCollection(int channel, T item)
		{
			this[channel] = item;
		}

		/// <summary>
		/// Copies the entries of _channels but shares their value objects rather than cloning them;
		/// null gives an empty collection.
		/// </summary>
		public ChannelValueCollection(ChannelValueCollection<T> _channels)
		{
			if (_channels == null)
			{
				return;
			}
			foreach (var channel2Value in _channels)
			{
				this[channel2Value.Key] = channel2Value.Value;
			}
		}

		/// <summary>
		/// Deep copy: each value is cloned through IKeyframeData.Clone and cast back to T, so the
		/// copy can be edited without touching this one.
		/// </summary>
		public ChannelValueCollection<T> Clone()
		{
			ChannelValueCollection<T> newChannels = new ChannelValueCollection<T>();
			foreach (var channel2Value in this)
			{
				newChannels[channel2Value.Key] = (T)channel2Value.Value.Clone();
			}
			return newChannels;
		}

		/// <summary>
		/// Overlays other onto this. Keys found in both take a clone of other's value, keys only in
		/// other are added as clones, and keys only here stay. E.g. {1:a, 2:b} merged with {2:c,
		/// 3:d} gives {1:a, 2:c', 3:d'}, where ' marks a clone.
		/// </summary>
		public void Merge(ChannelValueCollection<T> other)
		{
			var objects = other;
			// A null other halts in the debugger and leaves this collection as it was.
			if (objects == null)
			{
				System.Diagnostics.Debugger.Break();
				return;
			}

			// Loops over a snapshot, so assigning values does not alter the collection being
			// enumerated.
			foreach (var el in this.ToArray())
			{
				if (other.TryGetValue(el.Key, out var otherValue))
				{
					this[el.Key] = (T)otherValue.Clone(); ;
				}
			}

			foreach (var otherEl in other)
			{
				if (!ContainsKey(otherEl.Key))
				{
					this[otherEl.Key] = (T)otherEl.Value.Clone();
				}
			}
		}
	}


	[DataContract]
	public class Keyframe<T> : IKeyframe, IJSONSerialise, ISerialise, IChangeable where T : IKeyframeData
	{
		#region Version Serialisation
		[DataMember]
		public string resourceType
		{
			get
			{
				// Turns the generic name Keyframe`1 into Keyframe<Name> using T's simple name; the
				// empty setter lets loading accept the field without storing it.
				return GetType().Name.Replace("`1", "<" + typeof(T).Name + ">");
			}
			set { }
		}
		[DataMember]
		public string TypeTag => "";
		public bool ShouldSerializeTypeTag()
		{
			return !JSONSerialiseInfo.Downgrade;
		}

		private SerialiseVersion version = new SerialiseVersion(1, 0);
		public SerialiseVersion loadedVersion { get; set; }

		[DataMember]
		public string resourceVersion
		{
			get
			{
				// Writes 2.0 normally, and the text of its own version object (built as 1, 0) only
				// when downgrading; loaded values are discarded.
				if (!JSONSerialiseInfo.Downgrade)
				{
					return "2.0";
				}
				return version.ToString();
			}
			set
			{
			}
		}
		#endregion

		#region Data Members
		[InspectableIgnore][DataMember]
		public Guid id
		{
			get; set;
		}

		[DataMember][InspectableReadOnly]
		public float Key
		{
			get;set;
		}

		[DataMember]
		[InspectableReadOnly]
		public float Length
		{
			get; set;
		}

		[DataMember]
		public bool Stretch
		{
			get;set;
		}

		[DataMember]
		public bool Disabled
		{
			get; set;
		}

		[DataMember]
		public bool IsCreationKey
		{
			get; set;
		}

		[DataMember]
		public ChannelValueCollection<T> Channels
		{
			get; set;
		}
		#endregion

		#region Members that aren't Serialisation - should disable them

		[InspectableIgnore]
		public int ChannelCount => Channels?.Count ?? 0;

		#endregion

		#region  Constructors

		public Keyframe()
		{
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
			// Channels is kept as passed, not copied; a null leaves ChannelCount at 0 and
			// HasChannel false.
			Channels = _channels;
		}

		#endregion

		#region Serialisation load/save

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<Keyframe<T>>(_object, JSONSerialiseInfo.DefaultSettings);
		}

		/// <summary>
		/// Fills this instance from JSON in place; any exception is shown to the user and reported
		/// as false.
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
		/// Parses the text and writes it back with the default settings; no fields are renamed or
		/// remapped on the way.
		/// </summary>
		public string Upgrade(string _object)
		{
			var json = Newtonsoft.Json.Linq.JObject.Parse(_object);
			return JsonConvert.SerializeObject(json, JSONSerialiseInfo.DefaultSettings);
		}

		/// <summary>
		/// True only when the text equals this keyframe's current serialisation exactly.
		/// </summary>
		public bool Verify(string _object)
		{
			string s = Serialise();
			return _object == s;
		}

		#endregion

		#region Channel utility functions
		

		public System.Type GetValueType()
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
		
		/// <summary>
		/// Deep copy with a new id from the constructor and cloned channel values.
		/// </summary>
		public Keyframe<T> Clone()
		{
			return new Keyframe<T>(Key, Length, Stretch, Channels.Clone()) { Disabled = Disabled };
		}

		/// <summary>
		/// Keeps the same id and shares the channel value objects inside a new collection, so an
		/// edit to one value shows in both keyframes.
		/// </summary>
		public Keyframe<T> ShallowClone()
		{
			return new Keyframe<T>(Key, Length, Stretch, new ChannelValueCollection<T>(Channels)) { id = id, Disabled = Disabled };
		}
		
		public IReadOnlyList<int> GetChannels()
		{
			return Channels.Keys.ToList();
		}

		/// <summary>
		/// Re-types the map as IKeyframeData for callers that don't know T; entries are the same
		/// objects, and capacity is preset to ChannelCount.
		/// </summary>
		public ChannelValueCollection<IKeyframeData> GetChannelCollection()
		{
			var result = new ChannelValueCollection<IKeyframeData>(ChannelCount);
			foreach (var kvp in Channels)
			{
				result[kvp.Key] = kvp.Value;
			}

			return result;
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
		/// Merges intruder's channels into myself's; both come in as parameters, so the keyframe
		/// this is called on plays no part.
		/// </summary>
		public void HandleValueAssignedOntoSelf<R>(Keyframe<R> myself, Keyframe<R> intruder) where R : IKeyframeData
		{
			myself.Channels.Merge(intruder.Channels);
		}

		/// <summary>
		/// A missing channel gives default for T rather than throwing.
		/// </summary>
		public T GetValue(int _channel)
		{
			if (Channels.TryGetValue(_channel, out var kf))
			{
				return kf;
			}

			return default;
		}

		/// <summary>
		/// Takes the first key in the map's enumeration order, and gives default when there are no
		/// channels.
		/// </summary>
		public T First()
		{
			var channels = GetChannels();
			if (channels.Count == 0) return default;
			return GetValue(channels[0]);
		}

		IKeyframeData IKeyframe.First() => First();

		public void RefreshId()
		{
			id = Guid.NewGuid();
		}

		private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

		#endregion

		#region Implements Changeable

		[InspectableIgnore]
		[UndoDisable]
		[IgnoreDataMember]
		public IChangeable Owner
		{
			get; set;
		}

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

		void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
		{
			// A null command is dropped; any other is handed to Owner, and with no owner nothing
			// keeps it.
			if (_cmd == null)
			{
				return;
			}
			Owner?.StoreUndoCommand(_cmd);
		}

		/// <summary>
		/// Notifies this keyframe's own watchers first, then passes the same property and object up
		/// to Owner; _object defaults to this keyframe.
		/// </summary>
		public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
		{
			_object = _object ?? this;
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

		/// <summary>
		/// With no channels nothing is done, not even setting the collection's Owner.
		/// </summary>
		public void PostDeserialise(GMProject _project, ResourceBase _parent)
		{
			if (Channels == null)
			{
				return;
			}

			foreach (var kvp in Channels)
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

			// With an empty Channels, First() gives default, and then there is no resource.
			T first = First();
			return first == null ? null : first.GetResource();
		}
	}
}
