/*
 * Holds one track's keyframes in a list sorted by key, and provides the edits a sequence editor
 * needs: insert, replace, remove with optional shift, split, and lookups. Every insertion goes
 * through Insert, which keeps the list in key order. Lookups such as GetLengthOfStretched depend
 * on that order. Incoming untyped channel values are cast to T by Typed, so a value of the wrong
 * data type throws an InvalidCastException. The three IKeyframeData classes at the end are the
 * channel payloads, and each one's Clone copies its fields into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SolbeTec.MVCFormat;

namespace SolbeTec.MVC.Sequences
{
	/// <summary>
	/// The keyframes of one 2.2 sequence track, kept sorted by key.
	/// </summary>
	[DataContract]
	public class KeyframeStore<T> : IKeyframeStore where T : IKeyframeData
	{
		/// <summary>
		/// Serialized under the name Keyframes. The list must stay sorted ascending by Key, so any
		/// code that adds to it directly has to keep that order.
		/// </summary>
		[DataMember(Name = "Keyframes")]
		public List<Keyframe<T>> Keyframes { get; set; } = new List<Keyframe<T>>();

		public KeyframeStore() { }

		/// <summary>
		/// Copies the keyframes (each cloned with a new id) of another store; a null store gives an empty one.
		/// </summary>
		public KeyframeStore(KeyframeStore<T> _other)
		{
			if (_other?.Keyframes != null)
				Keyframes = _other.Keyframes.Select(k => k.Clone()).ToList();
		}

		public IList<IKeyframe> GetKeyframes() => Keyframes.Cast<IKeyframe>().ToList();

		void Insert(Keyframe<T> _keyframe)
		{
			// Finds the first keyframe with a strictly greater key, so a new keyframe goes after
			// any that share its key. For example, keys 1, 3, 3, 5 and a new key 3 give index 3,
			// which places it just before 5. When no key is greater, the new key is the largest
			// and is appended.
			int index = Keyframes.FindIndex(k => k.Key > _keyframe.Key);
			if (index < 0) Keyframes.Add(_keyframe); else Keyframes.Insert(index, _keyframe);
		}

		/// <summary>
		/// Copies each entry into a typed collection under the same channel number. The cast throws
		/// if a value is not a T.
		/// </summary>
		static ChannelValueCollection<T> Typed(ChannelValueCollection<IKeyframeData> _channels)
		{
			var typed = new ChannelValueCollection<T>();
			foreach (var channel in _channels)
				typed[channel.Key] = (T)channel.Value;
			return typed;
		}

		public IKeyframe Add(IKeyframe _keyframe)
		{
			// A keyframe that is already a Keyframe<T> is inserted as is, without copying, so the
			// caller's instance becomes part of the store. Any other IKeyframe is rebuilt from its
			// key, length, stretch, channels and Disabled flag.
			var keyframe = _keyframe as Keyframe<T> ?? new Keyframe<T>(_keyframe.Key, _keyframe.Length, _keyframe.Stretch, Typed(_keyframe.GetChannelCollection())) { Disabled = _keyframe.Disabled };
			Insert(keyframe);
			return keyframe;
		}

		public IKeyframe Add(float _key, int _channel, IKeyframeData _value, bool _stretch = false, float _length = 1.0f)
		{
			var channels = new ChannelValueCollection<IKeyframeData>();
			channels[_channel] = _value;
			return Add(_key, channels, _stretch, _length);
		}

		public IKeyframe Add(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1.0f)
		{
			var keyframe = new Keyframe<T>(_key, _length, _stretch, Typed(_channels));
			Insert(keyframe);
			return keyframe;
		}

		public IKeyframe Set(float _key, ChannelValueCollection<IKeyframeData> _channels, bool _stretch, float _length = 1.0f)
		{
			// Drops every keyframe at exactly this key, so duplicates at one key collapse into the
			// single new keyframe. Keys are compared with exact float equality.
			Keyframes.RemoveAll(k => k.Key == _key);
			return Add(_key, _channels, _stretch, _length);
		}

		public IKeyframe Set(float _key, int _channel, IKeyframeData _value, bool _stretch, float _length = 1.0f)
		{
			// Only the first keyframe at this key is updated. Its other channels stay as they
			// were, and its stretch and length are overwritten.
			var existing = Keyframes.Find(k => k.Key == _key);
			if (existing == null)
				return Add(_key, _channel, _value, _stretch, _length);
			existing.Channels[_channel] = (T)_value;
			existing.Stretch = _stretch;
			existing.Length = _length;
			return existing;
		}

		public IKeyframe Remove(float _key, bool _shift)
		{
			var keyframe = Keyframes.Find(k => k.Key == _key);
			if (keyframe == null)
				return null;
			Keyframes.Remove(keyframe);
			// With shift, every keyframe after the removed one moves back by the removed
			// keyframe's length. For example, removing key 2 with length 3 moves a keyframe at 7
			// to 4.
			if (_shift)
			{
				foreach (var later in Keyframes.Where(k => k.Key > _key))
					later.Key -= keyframe.Length;
			}
			return keyframe;
		}

		public IKeyframe Split(float _key)
		{
			var keyframe = Keyframes.GetThisOrNull(_key);
			// Nothing is split when no keyframe is found or when the cut falls on its start. For a
			// keyframe at 2 with length 4 cut at 3, the second part starts at 3 with length 2 + 4
			// - 3 = 3, and the first part shrinks to 3 - 2 = 1.
			if (keyframe == null || keyframe.Key == _key)
				return null;
			var second = keyframe.Clone();
			second.Key = _key;
			second.Length = keyframe.Key + keyframe.Length - _key;
			keyframe.Length = _key - keyframe.Key;
			Insert(second);
			return second;
		}

		/// <summary>
		/// The length a stretched keyframe at _key covers: up to the next keyframe, or to the track's
		/// end (_trackLength) for the last one.
		/// </summary>
		public float GetLengthOfStretched(float _key, float _trackLength)
		{
			// Because the list is sorted, the first greater key is the next keyframe. For example,
			// keys 1 and 4 with a track length of 10 give 3 for key 1 and 6 for key 4.
			var next = Keyframes.Find(k => k.Key > _key);
			return (next != null ? next.Key : _trackLength) - _key;
		}

		public IKeyframe GetThisOrPrevious(float _key) => Keyframes.GetThisOrPrevious(_key);

		/// <summary>
		/// A stretched keyframe contributes only its key, and any other contributes its end (key
		/// plus length). For example, a keyframe at 0 with length 2 and a stretched one at 5 give
		/// 5. An empty store gives 0.
		/// </summary>
		public float GetLastKey() => Keyframes.Count == 0 ? 0.0f : Keyframes.Max(k => k.Key + (k.Stretch ? 0.0f : k.Length));

		public IKeyframeStore CopyIntoTrack(GMBaseTrack_Controller _track)
		{
			// The copy constructor clones each keyframe with a new id, so the track gets a store
			// that shares no keyframes with this one.
			var copy = new KeyframeStore<T>(this);
			_track.setKeyframeStore(copy);
			return copy;
		}

		/// <summary>
		/// Keeps the keyframe ids, so an undo puts back the same keyframes.
		/// </summary>
		public IKeyframeStore CloneForUndoable(GMBaseTrack_Controller _owner)
		{
			return new KeyframeStore<T> { Keyframes = Keyframes.Select(k => k.ShallowClone()).ToList() };
		}
	}

	[DataContract]
	public class RealKeyframe : IKeyframeData
	{
		[DataMember(Name = "RealValue")]
		public float RealValue { get; set; }

		[DataMember(Name = "AnimCurveId")]
		public Guid AnimCurveId { get; set; }

		[DataMember(Name = "IsCurveEmbedded")]
		public bool IsCurveEmbedded { get; set; }

		public bool IsCurveKey => AnimCurveId != Guid.Empty;

		/// <summary>The curve this keyframe follows (null when it holds a plain value).</summary>
		public GMAnimCurve_Controller GetController() => IsCurveKey ? IDE.ms_ModelManager.FindObject<GMAnimCurve_Model>(AnimCurveId)?.controller : null;

		public RealKeyframe() { }
		public RealKeyframe(float _value) { RealValue = _value; }

		/// <summary>
		/// The clone keeps the same curve id and embedded flag, so both keyframes refer to the same
		/// curve id.
		/// </summary>
		public IKeyframeData Clone() => new RealKeyframe(RealValue) { AnimCurveId = AnimCurveId, IsCurveEmbedded = IsCurveEmbedded };

		/// <summary>An embedded curve belongs to the keyframe.</summary>
		public IList<Guid> GetEmbeddedResourceIds() => IsCurveEmbedded && AnimCurveId != Guid.Empty ? new List<Guid> { AnimCurveId } : null;
	}

	[DataContract]
	public class StringKeyframe : IKeyframeData
	{
		[DataMember(Name = "String")]
		public string String { get; set; }

		public StringKeyframe() { }
		public StringKeyframe(string _value) { String = _value; }

		public IKeyframeData Clone() => new StringKeyframe(String);

		/// <summary>
		/// Returns null rather than an empty list, as SpriteFrameKeyframe does.
		/// </summary>
		public IList<Guid> GetEmbeddedResourceIds() => null;
	}

	[DataContract]
	public class SpriteFrameKeyframe : IKeyframeData
	{
		[DataMember(Name = "Id")]
		public Guid FrameId { get; set; }

		public SpriteFrameKeyframe() { }
		public SpriteFrameKeyframe(Guid _frameId) { FrameId = _frameId; }

		public IKeyframeData Clone() => new SpriteFrameKeyframe(FrameId);

		public IList<Guid> GetEmbeddedResourceIds() => null;
	}
}
