/*
 * Holds the per-channel payloads of sequence keyframes (audio, bool, code, colour and guid data),
 * two stateless built-in tags, the generic Keyframe<T> that maps channel numbers to payloads, and
 * binary-search lookups over keyframe lists. Keyframe<T>.Clone gives the copy a new id and
 * deep-clones every payload through IKeyframeData.Clone. ShallowClone keeps the id and copies only
 * the dictionary entries, so both keyframes share payload objects. ChannelValueCollection<T>.Merge
 * replaces colliding channels with clones of the other side's values and adds clones of the
 * channels it lacks. The lookup extensions expect the list to be sorted ascending by Key.
 */
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using SolbeTec.Core.Utils;
using SolbeTec.MVCFormat;

namespace SolbeTec.MVC.Sequences
{
	#region Audio Keyframe

	[DataContract]
	public class AudioKeyframe : IKeyframeData
	{
		[DataMember(Name = "sound")]
		public Guid SoundId { get; set; }
		
		[DataMember(Name="emitter")]
		public Guid EmitterId { get; set; }

		[DataMember(Name = "mode")]
		public eSoundMode Mode { get; set; }
		
		/// <summary>
		/// Only Mode gets a default; SoundId and EmitterId stay Guid.Empty until they are assigned.
		/// </summary>
		public AudioKeyframe()
		{
			Mode = eSoundMode.Single;
		}

		/// <summary>
		/// All three members are value types, so the copy shares nothing with the source.
		/// </summary>
		public IKeyframeData Clone()
		{
			var keyframeData = new AudioKeyframe();
			keyframeData.SoundId = SoundId;
			keyframeData.EmitterId = EmitterId;
			keyframeData.Mode = Mode;
			return keyframeData;
		}



		/// <summary>
		/// Returning null adds nothing, because Keyframe&lt;T&gt;.GetEmbeddedResourceIds skips null
		/// lists rather than adding them.
		/// </summary>
		public IList<Guid> GetEmbeddedResourceIds()
		{
			return null;
		}
	}

	#endregion

	#region Bool Keyframe
	[DataContract]
	public class BoolKeyframe : IKeyframeData
	{
		[DataMember(Name="bool")]
		public bool Value
		{
			get;
			set;
		}
		
		public BoolKeyframe() { }
		
		public BoolKeyframe(bool value)
		{
			Value = value;
		}

		public IKeyframeData Clone()
		{
			return new BoolKeyframe(Value);
		}


		public IList<Guid> GetEmbeddedResourceIds()
		{
			return null;
		}
	}
	#endregion

	#region ChannelValueCollection

	/// <summary>
	/// Dictionary of keyframe data values, keyed by channel.
	/// </summary>
	public class ChannelValueCollection<T> : Dictionary<int, T>
		where T : IKeyframeData
	{
		#region Constructors

		public ChannelValueCollection() : base() { }
		public ChannelValueCollection(int size) : base(size) { }
		/// <summary>
		/// Builds a collection that holds just the one given channel.
		/// </summary>
		public ChannelValueCollection(int channel, T item)
		{
			this[channel] = item;
		}

		/// <summary>
		/// Copies the entries, not the payloads, so both collections point at the same value
		/// objects. A null source gives an empty collection. ShallowClone relies on this to share
		/// payloads.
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

		#endregion

		#region IClone

		/// <summary>
		/// Each payload is cloned and cast back to T. The cast holds for the types here because
		/// each Clone returns its own type; GuidKeyframe uses MemberwiseClone, which keeps the
		/// subclass.
		/// </summary>
		public ChannelValueCollection<T> Clone()
		{
			var clone = new ChannelValueCollection<T>();
			foreach (var value in this)
			{
				clone[value.Key] = (T)value.Value.Clone();
			}
			return clone;
		}
		
		#endregion

		#region Informed IMergable

		/// <summary>
		/// Perform a merge where colliding values are replaced by the 'other' value.
		/// Channels in 'this' not in 'other' will be unaltered, whereas varlues in 'other' not present in 'this' will be added.
		/// 
		/// This function informs the type T of its Merge so that it may apply the same cloning appropriately.
		/// 
		/// NB: This merge is particularly useful for controllers, where events begin before an existing value, in which case the other value must be respected
		/// </summary>
		public void Merge(ChannelValueCollection<T> other)
		{
			// A null argument breaks into the debugger helper and leaves this collection unchanged
			// instead of throwing.
			if (other == null)
			{
				NorraVio.BreakDebugger("other is null");
				return;
			}

			// Our add is informed of its merge, so it may deep-clone itself
			foreach (var value in this.ToArray())
			{
				// The loop runs over a ToArray snapshot because it assigns into this dictionary,
				// and changing a Dictionary while enumerating it directly throws. Example: this
				// {0:a, 1:b} merged with other {1:c, 2:d} gives {0:a, 1:clone of c, 2:clone of d}.
				if (other.TryGetValue(value.Key, out T otherValue))
				{
					this[value.Key] = (T)otherValue.Clone();
				}
			}

			foreach (var value in other)
			{
				// The first pass only overwrites existing keys and never adds any, so this pass
				// adds exactly the channels of other that this collection lacked.
				if (!ContainsKey(value.Key))
				{
					this[value.Key] = (T)value.Value.Clone();
				}
			}
		}
		#endregion
	}

	#endregion

	#region Code Path

	[DataContract]
	public class CodeKeyframe : IKeyframeData
	{
		[DataMember(Name = "id")]
		public Guid ScriptId { get; set; }

		public IKeyframeData Clone()
		{
			var keyframeData = new CodeKeyframe();
			keyframeData.ScriptId = ScriptId;
			return keyframeData;
		}
	

		public IList<Guid> GetEmbeddedResourceIds()
		{
			return null;
		}
	}

	#endregion

	#region Color

	[DataContract]
	public class ColorKeyframe : IKeyframeData
	{
		[DataMember(Name="color")]
		public Colour Color
		{
			get;
			set;
		}

		public ColorKeyframe() { }
		public ColorKeyframe(Colour _value) 
		{
			Color = _value;
		}

		/// <summary>
		/// The constructor already sets Color; the initializer sets it again to the same value.
		/// </summary>
		public IKeyframeData Clone()
		{
			return new ColorKeyframe(Color)
			{
				Color = Color
			};
		}
		

		public IList<Guid> GetEmbeddedResourceIds()
		{
			return null;
		}

		public GMAnimCurve_Model GetEmbeddedModel()
		{
			return null;
		}
	}

	#endregion

	#region Disable Tag

	[DataContract]
	public class DisableTag : ITag
	{
		/// <summary>
		/// These return resource keys, not translated text.
		/// </summary>
		public string LocalisedName => ("Tag_Disable_Name");

		public string LocalisedDescription => ("Tag_Disable_Description");

		public string Icon => "Alice/icon_disabled.png";

		public bool Vectorized => false;

		public int UniqueTagTypeId => (int)eBuiltinTag.Disable;

		/// <summary>
		/// The tag has no state, so a new instance is a complete copy.
		/// </summary>
		public ITag DeepClone()
		{
			return new DisableTag();
		}

		public bool CanApplyToMultiselection(IEnumerable<GMBaseTrack_Controller> _tracks)
		{
			return true;
		}

		/// <summary>
		/// Nothing needs editing, so setupComplete is called at once on the caller's thread.
		/// </summary>
		public void BeginEdit(IWindowInterface _interface, GMBaseTrack_Controller[] _tracks, EmptyCallback setupComplete)
		{
			// Nothing to do
			setupComplete();
		}
	}

	#endregion

	#region Guid Keyframe

	/// <summary>
	/// KnownType lets the DataContract serializer write and read the four subclasses wherever a
	/// GuidKeyframe is declared.
	/// </summary>
	[DataContract]
	[KnownType(typeof(GuidSpriteKeyframe))]
	[KnownType(typeof(GuidInstanceKeyframe))]
	[KnownType(typeof(GuidSequenceKeyframe))]
	[KnownType(typeof(GuidParticleSystemKeyframe))]
	public class GuidKeyframe : IKeyframeData
	{
		[DataMember(Name="id")]
		public Guid Guid
		{
			get;
			set;
		}

		public GuidKeyframe() { }
		public GuidKeyframe(Guid guid)
		{
			Guid = guid;
		}
		public IKeyframeData Clone()
		{
			// The clone keeps the runtime type, so a subclass is cloned as that subclass.
			return (IKeyframeData)MemberwiseClone();
		}
	

		public IList<Guid> GetEmbeddedResourceIds()
		{
			return null;
		}
	}
	[DataContract]
	public class GuidSpriteKeyframe : GuidKeyframe
	{
		public GuidSpriteKeyframe() : base() { }
		public GuidSpriteKeyframe(Guid guid) : base(guid) { }
	}

	[DataContract]
	public class GuidInstanceKeyframe : GuidKeyframe
	{
		public GuidInstanceKeyframe() : base() { }
		public GuidInstanceKeyframe(Guid guid) : base(guid) { }
	}

	[DataContract]
	public class GuidSequenceKeyframe : GuidKeyframe
	{
		public GuidSequenceKeyframe() : base() { }
		public GuidSequenceKeyframe(Guid guid) : base(guid) { }
	}

	[DataContract]
	public class GuidParticleSystemKeyframe : GuidKeyframe
	{
		public GuidParticleSystemKeyframe() : base() { }
		public GuidParticleSystemKeyframe(Guid guid) : base(guid) { }
	}
	#endregion

	#region Invisible Tag

	[DataContract]
	public class InvisibleTag : ITag
	{
		public string LocalisedName => ("Tag_Invisible_Name");

		public string LocalisedDescription => ("Tag_Invisible_Description");

		public string Icon => "Buttons/icon_invisible.png";

		public bool Vectorized => false;

		public int UniqueTagTypeId => (int)eBuiltinTag.Invisible;

		public ITag DeepClone()
		{
			return new InvisibleTag();
		}
		
		public bool CanApplyToMultiselection(IEnumerable<GMBaseTrack_Controller> _tracks)
		{
			return true;
		}

		public void BeginEdit(IWindowInterface _interface, GMBaseTrack_Controller[] _tracks, EmptyCallback setupComplete)
		{
			// Nothing to do
			setupComplete();
		}
	}

	#endregion

	#region Type-specialized Keyframes

	[DataContract]
	public class Keyframe<T> : IKeyframe where T : IKeyframeData
	{
		#region Properties
		[DataMember(Name="id")]
		public Guid id
		{
			get;
			// The private setter means only OverrideId and ShallowClone change the id after
			// construction.
			private set;
		}
		
		/// <summary>
		/// Key offset (ie, the keyframe time in frames)
		/// </summary>
		[DataMember(Name="key")]
		public float Key
		{
			get;
			set;
		}
		
		/// <summary>
		/// Length of effect on timeline in frames.
		/// </summary>
		[DataMember(Name="length")]
		public float Length
		{
			get;
			set;
		}

		/// <summary>
		/// Whether or not this keyframe will stretch to the next keyframe.
		/// In this instance, Length is undefined.
		/// </summary>
		[DataMember(Name = "stretch")]
		public bool Stretch
		{
			get;
			set;
		}
		
		[DataMember(Name="disabled")]
		public bool Disabled
		{
			get;
			set;
		}

		[DataMember(Name="channels")]
		public ChannelValueCollection<T> Channels
		{
			get;
			set;
		}

		public int ChannelCount
		{
			// Returns 0 when Channels is null.
			get => Channels?.Keys.Count ?? 0;
		}

		public Type GetValueType()
		{
			return typeof(T);
		}

		#endregion

		#region Methods

		public IList<Guid> GetEmbeddedResourceIds()
		{
			// Joins the ids from every channel payload in dictionary order, skipping null lists
			// and keeping duplicates.
			var list = new List<Guid>(ChannelCount);
			foreach (var channel in Channels)
			{
				var ids = channel.Value.GetEmbeddedResourceIds();
				if (ids != null)
				{
					list.AddRange(ids);
				}
			}

			return list;
		}


		#region Clone & Guid Path

		IKeyframe IKeyframe.Clone()
		{
			return Clone();
		}


		IKeyframe IKeyframe.ShallowClone()
		{
			return ShallowClone();
		}

		/// <summary>
		/// Deep copy: the constructor gives a fresh id, every payload is cloned, and Disabled is
		/// copied in an initializer because the constructor does not take it.
		/// </summary>
		public Keyframe<T> Clone()
		{
			var keyframe = new Keyframe<T>(
				Key,
				Length,
				Stretch,
				_channels: Channels.Clone()
			)
			{
				Disabled = Disabled
			};

			return keyframe;
		}

		public Keyframe<T> ShallowClone()
		{
			// Unlike Clone, this keeps the id and shares payloads, copying only the dictionary
			// itself.
			var keyframe = new Keyframe<T>(
				Key,
				Length,
				Stretch,
				_channels: new ChannelValueCollection<T>(Channels)
			)
			{
				id = id,// ShallowClone specifically indicates a non-local change (eg, undo)
				Disabled = Disabled
			};

			return keyframe;
		}

		#endregion

		public int[] GetChannels()
		{
			return Channels.Keys.ToArray();
		}

		public ChannelValueCollection<IKeyframeData> GetChannelCollection()
		{
			// Re-types the channels as the interface without cloning them. The new collection is
			// pre-sized to ChannelCount.
			var collection = new ChannelValueCollection<IKeyframeData>(ChannelCount);
			foreach (var channel in Channels)
			{
				collection[channel.Key] = channel.Value;
			}
			return collection;
		}

		IKeyframeData IKeyframe.GetValue(int _channel)
		{
			return GetValue(_channel);
		}

		/// <summary>
		/// Used to overwrite this keyframe's identifier in Guid Paths
		/// </summary>
		public void OverrideId(Guid _newId)
		{
			// Only the id changes. Key, channels and the other members stay as they are.
			id = _newId;
		}

		/// <summary>
		/// Indicates whether or not this Keyframe has a value associated with a certain channel
		/// </summary>
		public bool HasChannel(int _channel)
		{
			// Returns false when Channels is null.
			return Channels?.ContainsKey(_channel) ?? false;
		}

		/// <summary>
		/// Always append the intruding channels to our channel
		/// </summary>
		public void HandleValueAssignedOntoSelf<R>(Keyframe<R> myself, Keyframe<R> intruder)
			where R : IKeyframeData
		{
			// Approve merge where only colliding channels are replaced
			myself.Channels.Merge(intruder.Channels);
		}

		
		/// <summary>
		/// A channel that is missing gives default(T), which is null when T is a class.
		/// </summary>
		public T GetValue(int _channel)
		{
			T value;
			if (Channels.TryGetValue(_channel, out value))
			{
				return value;
			}
			return default(T);
		}
		
		public T First()
		{
			// Takes the first key in the dictionary's enumeration order, which need not be the
			// lowest channel number. With no channels it returns default(T).
			var channels = GetChannels();
			if (channels.Length == 0)
			{
				return default(T);
			}
			return GetValue(channels[0]);
		}

		IKeyframeData IKeyframe.First()
		{
			return First();
		}

		#endregion

		#region Constructors

		public Keyframe() 
		{
			// A default keyframe has a new id, no channels, Key 0, Length 1 frame and Stretch off.
			id = Guid.NewGuid();
			Channels = new ChannelValueCollection<T>();
			Length = 1.0f;
		}

		public Keyframe(float _key, float _length, bool _stretch, ChannelValueCollection<T> _channels)
		{
			id = Guid.NewGuid();
			Key = _key;
			Length = _length;
			Stretch = _stretch;
			// The given collection is stored without copying, so the caller and this keyframe
			// share it.
			Channels = _channels;
		}

		#endregion
	}

	public static class KeyframeExtensions
	{
		/// <summary>
		/// Returns the keyframe whose span covers _key, meaning Key &lt;= _key &lt; Key + length,
		/// or null when none does. Only a sorted list gives correct results.
		/// </summary>
		public static IKeyframe GetThisOrNull(this IReadOnlyList<IKeyframe> _keys, float _key)
		{
			if (_keys.Count == 0)
			{
				return null;
			}

			// Binary search
			int minIndex = 0;
			int maxIndex = _keys.Count;
			// The search starts at Count/2 and stops when index falls to minIndex. minIndex only
			// advances past keyframes that start at or before _key.
			int index = maxIndex >> 1;
			while (index != minIndex)
			{
				// A stretched keyframe runs up to the next keyframe's Key, or to float.MaxValue if
				// it is last. Otherwise its span is Length.
				var length = _keys[index].Stretch ? index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue : _keys[index].Length;

				if (_keys[index].Key <= _key && _keys[index].Key + length > _key)
				{
					return _keys[index];
				}
				else if (_keys[index].Key > _key)
				{
					maxIndex = index;
				}
				else
				{
					minIndex = index;
				}
				// Example with keys at 0, 10 and 20, each of Length 5. For _key 12, index 1 covers
				// 10 to 15 and is returned. For _key 7, index 1 starts after 7, so maxIndex
				// becomes 1 and index becomes 0, which ends the loop.
				index = (minIndex + maxIndex) >> 1;
				
			}

			{
				// The loop can stop without testing index 0, or the keyframe it narrowed to, so
				// that last candidate is checked here. In the _key 7 example, keyframe 0 spans 0
				// to 5 and the result is null.
				var length = _keys[index].Stretch ? index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue : _keys[index].Length;
				
				// Get if this or previous
				if (_keys[index].Key <= _key && _keys[index].Key + length > _key)
				{
					return _keys[index];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Same search as the IKeyframe overload, typed to Keyframe&lt;T&gt;.
		/// </summary>
		public static Keyframe<T> GetThisOrNull<T>(this IReadOnlyList<Keyframe<T>> _keys, float _key) where T : IKeyframeData
		{
			if (_keys.Count == 0)
			{
				return null;
			}

			// Binary search
			int minIndex = 0;
			int maxIndex = _keys.Count;
			int index = maxIndex >> 1;
			while (index != minIndex)
			{
				var length = _keys[index].Stretch ? index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue : _keys[index].Length;

				if (_keys[index].Key <= _key && _keys[index].Key + length > _key)
				{
					return _keys[index];
				}
				else if (_keys[index].Key > _key)
				{
					maxIndex = index;
				}
				else
				{
					minIndex = index;
				}
				index = (minIndex + maxIndex) >> 1;
				
			}

			{
				var length = _keys[index].Stretch ? index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue : _keys[index].Length;
				
				// Get if this or previous
				if (_keys[index].Key <= _key && _keys[index].Key + length > _key)
				{
					return _keys[index];
				}
				else
				{
					return null;
				}
			}
			
		}

		/// <summary>
		/// Like GetThisOrNull, but on a miss it returns the nearest keyframe starting at or before
		/// _key. Example with keys 0, 10 and 20, each of Length 5, and _key 17: index 1 does not
		/// cover 17, so minIndex becomes 1. Index 2 starts after 17, so maxIndex becomes 2. The
		/// loop ends at index 1, which is returned.
		/// </summary>
		public static Keyframe<T> GetThisOrPrevious<T>(this IList<Keyframe<T>> _keys, float _key) where T : IKeyframeData
		{
			if (_keys.Count == 0)
			{
				return null;
			}

			// Binary search
			int minIndex = 0; int maxIndex = _keys.Count;
			int index = (minIndex + maxIndex) >> 1;
			while (index != minIndex)
			{
				var length = _keys[index].Stretch ? index + 1 < _keys.Count ? _keys[index + 1].Key - _keys[index].Key : float.MaxValue : _keys[index].Length;

				if (_keys[index].Key <= _key && _keys[index].Key + length > _key)
				{
					return _keys[index];
				}
				else if (_keys[index].Key > _key)
				{
					maxIndex = index;
				}
				else
				{
					minIndex = index;
				}
				index = (minIndex + maxIndex) >> 1;
			}

			{
				// Get if this or previous
				if (_keys[index].Key > _key)
				{
					// Reached only when index is 0 and the first keyframe starts after _key, since
					// any later index was reached through a keyframe starting at or before _key.
					return null;
				}
				else
				{
					return _keys[index];
				}
			}
		}
	}

    #endregion
}
