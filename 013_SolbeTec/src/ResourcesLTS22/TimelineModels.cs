/*
 * Holds timeline keyframes. ChannelValueCollection maps a channel number to its keyframe data.
 * Keyframe<T> pairs such a collection with position, length and flags, and supports deep clones
 * (new id, cloned values) and shallow clones (same id, shared values). Undo/redo hooks and change
 * notices are passed on to the keyframe's Owner, which PostDeserialise also sets on the channel
 * collection. JSON round trips use Newtonsoft with the shared default settings.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22;

/// <summary>
///     Stores the data for a single channel on a specific key in the timeline.
/// </summary>
public class ChannelValueCollection<T> : ResourceDictionary<int, T>
	where T : IKeyframeData
{
	public ChannelValueCollection() { }

	public ChannelValueCollection(int size)
		: base(size) { }

	public ChannelValueCollection(int channel, T item)
	{
		this[channel] = item;
	}

	/// <summary>
	/// Copies the value references without cloning them; ShallowClone relies on this. A null source
	/// gives an empty collection.
	/// </summary>
	public ChannelValueCollection(ChannelValueCollection<T> _channels)
	{
		if (_channels == null) return;
		foreach (var pair in _channels)
		{
			this[pair.Key] = pair.Value;
		}
	}

	/// <summary>
	/// Each value is cloned through IKeyframeData.Clone, so the copy shares no channel data with
	/// this collection.
	/// </summary>
	public ChannelValueCollection<T> Clone()
	{
		var result = new ChannelValueCollection<T>();

		foreach (var pair in this)
		{
			result[pair.Key] = (T)pair.Value.Clone();
		}

		return result;
	}

	/// <summary>
	/// Replaces any matching channel
	/// </summary>
	public void Merge(ChannelValueCollection<T> other)
	{
		// A null argument breaks into the debugger and leaves the collection unchanged.
		if (other == null)
		{
			Debugger.Break();
			return;
		}
		// Iterates over a snapshot so entries can be reassigned during the loop. For example,
		// {0:a,1:b} merged with {1:c,2:d} gives {0:a, 1:clone of c, 2:clone of d}.
		foreach (var item in this.ToArray())
		{
			if (other.TryGetValue(item.Key, out var value))
				this[item.Key] = (T)value.Clone();
		}
		foreach (var item in other)
		{
			if (!ContainsKey(item.Key))
				this[item.Key] = (T)item.Value.Clone();
		}
	}
}

/// <summary>
///     A single keyframe on the timeline, and all of the bound channels.
/// </summary>
[DataContract]
public class Keyframe<T> : IKeyframe, IJSONSerialise, ISerialise, IChangeable
	where T : IKeyframeData
{
	[InspectableIgnore]
	[DataMember]
	public Guid id
	{
		get;
		private set;
	}

	[InspectableReadOnly]
	[DataMember]
	public float Key { get; set; }

	[InspectableReadOnly]
	[DataMember]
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
	private SerialiseVersion version = new SerialiseVersion(1, 0);
	public SerialiseVersion loadedVersion { get; set; }


	[DataMember]
	public string resourceType => GetType().Name.Replace("`1", "<" + typeof(T).Name + ">");

	[InspectableIgnore]
	public int ChannelCount => Channels?.Count ?? 0;

	public Keyframe()
	{
		id = Guid.NewGuid();
		Channels = new ChannelValueCollection<T>();
		Length = 1;
	}

	/// <summary>
	/// The collection is used as given, without a copy, and may be null.
	/// </summary>
	public Keyframe(float _key, float _length, bool _stretch, ChannelValueCollection<T> _channels)
	{
		id = Guid.NewGuid();
		Key = _key;
		Length = _length;
		Stretch = _stretch;
		Channels = _channels;
	}

	//////
	// Interface implementation
	//////
	public Type GetValueType() => typeof(T);


	IKeyframe IKeyframe.Clone()
	{
		return Clone();
	}

	IKeyframe IKeyframe.ShallowClone()
	{
		return ShallowClone();
	}

	/// <summary>
	/// The constructor gives the clone a new id. Channel values are deep-copied, and Disabled is
	/// carried over.
	/// </summary>
	public Keyframe<T> Clone()
	{
		var result = new Keyframe<T>(Key, Length, Stretch, Channels.Clone()) { Disabled = Disabled };
		return result;
	}

	/// <summary>
	/// Keeps the id and shares the channel values, but in a new dictionary. Adding or removing a
	/// channel on one keyframe does not affect the other.
	/// </summary>
	public Keyframe<T> ShallowClone()
	{
		var result = new Keyframe<T>(Key, Length, Stretch, new ChannelValueCollection<T>(Channels)) { id = id, Disabled = Disabled };
		return result;
	}

	public IReadOnlyList<int> GetChannels() => Channels.Keys.ToList();

	/// <summary>
	/// Values are placed in the new collection as they are, not cloned.
	/// </summary>
	public ChannelValueCollection<IKeyframeData> GetChannelCollection()
	{
		var result = new ChannelValueCollection<IKeyframeData>(ChannelCount);
		foreach (var channel in Channels)
		{
			result[channel.Key] = channel.Value;
		}
		return result;
	}

	IKeyframeData IKeyframe.GetValue(int _channel) => GetValue(_channel);

	public void OverrideId(Guid _newId)
	{
		id = _newId;
	}

	public bool HasChannel(int _channel) => Channels?.ContainsKey(_channel) ?? false;

	/// <summary>
	/// Merges the intruder's channels into myself, using only the two arguments.
	/// </summary>
	public void HandleValueAssignedOntoSelf<R>(Keyframe<R> myself, Keyframe<R> intruder) where R : IKeyframeData
	{
		myself.Channels.Merge(intruder.Channels);
	}

	/// <summary>
	/// A missing channel gives default(T), which is null for reference types.
	/// </summary>
	public T GetValue(int _channel)
	{
		if (Channels.TryGetValue(_channel, out var value))
		{
			return value;
		}
		// Default value
		return default;
	}

	/// <summary>
	/// "First" follows the dictionary's key enumeration order, not the lowest channel number.
	/// </summary>
	public T First()
	{
		var channels = GetChannels();
		if (channels.Count == 0)
			return default;
		return GetValue(channels[0]);
	}

	IKeyframeData IKeyframe.First() => First();

	public void RefreshId()
	{
		id = Guid.NewGuid();
	}

	public void PostDeserialise(GMProject _project, ResourceBase _parent)
	{
		if (Channels == null) return;
		// Need to give each channel a reference back to this parent so that they
		// can send change notifications via its Throw_Change() method.
		foreach (var pair in Channels)
		{
			pair.Value.PostDeserialise(_project, _parent);
		}
		// Owner is set once every channel has been given its parent.
		Channels.Owner = this;
	}

	public ResourceBase GetResource()
	{
		if (Channels == null || Channels.Count == 0) return null;
		// An empty collection has no first value, so null is returned for it above.
		return First().GetResource();
	}

	[InspectableIgnore]
	[UndoDisable]
	[IgnoreDataMember]
	public IChangeable Owner { get; set; }
	
	bool IChangeable.EventsSuppressed { get; set; }
	/// <summary>
	/// Undo and redo steps are forwarded to Owner. Undo and Redo return the keyframe itself.
	/// </summary>
	void IChangeable.PreUndo() => Owner?.PreUndo();
	object IChangeable.Undo() => this;
	void IChangeable.PostUndo() => Owner?.PostUndo();
	void IChangeable.PreRedo() => Owner?.PreRedo();
	object IChangeable.Redo() => this;

	void IChangeable.PostRedo() => Owner?.PostRedo();
	
	void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
	{
		// A null command is dropped instead of being forwarded.
		if (_cmd == null)
			return;
		
		Owner?.StoreUndoCommand(_cmd);
	}
	
	/// <summary>
	/// Local watchers are notified first. Then the same property and object go up to Owner, with
	/// the keyframe as the default object.
	/// </summary>
	public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
	{
		if (_object == null)
			_object = this;
		Changeable.ThrowChangeIn(watchedProperties, _property, _object);
		Owner?.Throw_Change(_property, _object, _setDirty);
	}
	
	private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
	
	void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
	{
		Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
	}

	void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
	{
		Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
	}
	
	public string Serialise() => Newtonsoft.Json.JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
	public object Deserialise(string _object) => Newtonsoft.Json.JsonConvert.DeserializeObject<Keyframe<T>>(_object, JSONSerialiseInfo.DefaultSettings);
	public bool Populate(string _object)
	{
		try
		{
			Newtonsoft.Json.JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
			return true;
		}
		catch (Exception e)
		{
			MessageIO.ShowError(e.Message);
			return false;
		}
	}

	/// <summary>
	/// Parses and re-serialises the JSON with no structural change, which normalises its
	/// formatting.
	/// </summary>
	public string Upgrade(string _object) => Newtonsoft.Json.JsonConvert.SerializeObject(Newtonsoft.Json.Linq.JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);

	public bool Verify(string _object)
	{
		// Exact string comparison: any difference in formatting or field order from the current
		// serialisation returns false.
		var upgraded = this.Serialise();
		return _object == upgraded;
	}
}
