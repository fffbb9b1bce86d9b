/*
 * Keyframe payloads for sequence tracks: AnimCurveKeyframe carries an animation curve, either
 * linked as a project asset or embedded in the key, and AssetKeyframe and its subclasses each
 * carry one linked resource. After loading, PostDeserialise must run. It queues each link on the
 * owning resource's patch list, registers the owner as a referrer and records the owner. From then
 * on, assignments to the link go through the owner's UpdateResourceReference. Upgrade renames
 * fields in old JSON before it is populated, and every class relays undo, redo and change
 * notifications up to its Owner.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23LTS22;

namespace SolbeTec.ResourcesLTS22;

[DataContract]
public class AnimCurveKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
{
	/// <summary>
	/// Backing field for AnimCurveId; it is written directly only while no parent track is known.
	/// </summary>
	private GMAnimCurve mAnimCurveId;

	/// <summary>
	/// Written out as resourceVersion; Upgrade applies its renames only while loadedVersion is
	/// null.
	/// </summary>
	private SerialiseVersion version = new SerialiseVersion(1, 0);

	/// <summary>
	/// Per-property callback lists, filled by StartWatchingForChange and fired by Throw_Change.
	/// </summary>
	private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

	/// <summary>
	/// Set by the public constructor and by PostDeserialise; while it is null, AnimCurveId skips
	/// reference tracking.
	/// </summary>
	private GMRealTrack mParent;

	[DataMember]
	public GMAnimCurve EmbeddedAnimCurve;

	/// <summary>
	/// AnimCurve already prefers the embedded curve, so this is true when either curve is present.
	/// </summary>
	public bool IsCurveKey => EmbeddedAnimCurve != null || AnimCurve != null;

	[DataMember]
	[JsonConverter(typeof(ResourceLinkConverter))]
	public GMAnimCurve AnimCurveId
	{
		get
		{
			return mAnimCurveId;
		}
		// With a parent, the swap goes through UpdateResourceReference under the name
		// "AnimCurveId"; otherwise the field is simply replaced.
		internal set
		{
			if (mParent != null)
			{
				mParent.UpdateResourceReference(value, ref mAnimCurveId, "AnimCurveId");
			}
			else
			{
				mAnimCurveId = value;
			}
		}
	}

	[DataMember]
	public string resourceVersion => version.ToString();

	public SerialiseVersion loadedVersion { get; set; }

	[DataMember]
	public string resourceType => GetType().Name;

	public bool ShouldSerializeEmbeddedAnimCurve => EmbeddedAnimCurve != null;

	public bool ShouldSerializeAnimCurveId => AnimCurveId != null;

	/// <summary>
	/// The embedded curve wins over the linked one, so a key holding both reads the embedded curve.
	/// </summary>
	public GMAnimCurve AnimCurve
	{
		get
		{
			if (EmbeddedAnimCurve != null)
			{
				return EmbeddedAnimCurve;
			}
			return AnimCurveId;
		}
	}

	public AnimCurveKeyframe()
	{
	}

	/// <summary>
	/// mParent is assigned first so that the AnimCurveId writes below go through the track's
	/// reference tracking. With _embedded the curve ends up in EmbeddedAnimCurve and the link is
	/// cleared; otherwise it is linked and EmbeddedAnimCurve stays null.
	/// </summary>
	public AnimCurveKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack)
	{
		mParent = _realTrack;
		AnimCurveId = _animCurve;
		EmbeddedAnimCurve = (_embedded ? new GMAnimCurve() : null);
		if (_embedded)
		{
			EmbeddedAnimCurve = _animCurve;
			AnimCurveId = null;
		}
	}

	/// <summary>
	/// Used by Clone. No parent is set, so both fields are stored directly and nothing is
	/// registered until PostDeserialise runs.
	/// </summary>
	protected AnimCurveKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve)
	{
		AnimCurveId = _animCurve;
		EmbeddedAnimCurve = _curve;
	}

	public virtual IKeyframeData Clone()
	{
		GMAnimCurve lAnimCurveId = AnimCurveId;
		// The asset link is shared, but the curve from CloneEmbeddedCurve is a duplicate. That
		// curve is EmbeddedAnimCurve, so a linked-only key clones with no embedded curve.
		return new AnimCurveKeyframe(lAnimCurveId, CloneEmbeddedCurve());
	}

	protected GMAnimCurve CloneEmbeddedCurve()
	{
		if (EmbeddedAnimCurve == null)
		{
			return null;
		}
		return EmbeddedAnimCurve.Duplicate(false) as GMAnimCurve;
	}

	/// <summary>
	/// A parent that is not a GMRealTrack leaves mParent null. _parent must be non-null whenever
	/// either curve is set, because it is used without a check. The embedded curve is adopted by
	/// the parent and finished first. A linked curve is queued on the parent's patch list under the
	/// property name "AnimCurveId", and the parent is added to the curve's references.
	/// </summary>
	public virtual void PostDeserialise(GMProject _project, ResourceBase _parent)
	{
		mParent = _parent as GMRealTrack;
		if (EmbeddedAnimCurve != null)
		{
			EmbeddedAnimCurve.parent = _parent;
			EmbeddedAnimCurve.PostDeserialise(_project);
		}
		if (AnimCurveId != null)
		{
			_parent.m_refPatchList.Add(new ResourceBase.SIdRefProp(AnimCurveId, "AnimCurveId"));
			AnimCurveId.AddReference(_parent);
		}
	}

	/// <summary>
	/// Returns only the linked curve, so a key with only an embedded curve yields null.
	/// </summary>
	public ResourceBase GetResource()
	{
		return AnimCurveId;
	}

	public string Serialise()
	{
		return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
	}

	public object Deserialise(string _object)
	{
		return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
	}

	/// <summary>
	/// Any exception is shown to the user and reported as false; members populated before the
	/// failure stay set.
	/// </summary>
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
	/// Old JSON with no loaded version stored the embedded curve under "animcurve"; it is moved to
	/// "EmbeddedAnimCurve" before the text is written again.
	/// </summary>
	public virtual string Upgrade(string _object)
	{
		JObject jObject = JObject.Parse(_object);
		if (null == loadedVersion && jObject.ContainsKey("animcurve"))
		{
			jObject["EmbeddedAnimCurve"] = jObject["animcurve"];
			jObject.Property("animcurve").Remove();
		}
		return JsonConvert.SerializeObject(jObject, JSONSerialiseInfo.DefaultSettings);
	}

	/// <summary>
	/// Exact text comparison with a fresh serialisation, so any textual difference makes this
	/// false.
	/// </summary>
	public bool Verify(string _object)
	{
		return _object == Serialise();
	}

	[InspectableIgnore]
	[UndoDisable]
	[IgnoreDataMember]
	public IChangeable Owner { get; set; }

	bool IChangeable.EventsSuppressed { get; set; }

	/// <summary>
	/// The undo hooks only forward to Owner; Undo and Redo return this object itself.
	/// </summary>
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
	/// Null commands are dropped here; others are stored by Owner, and with no Owner nothing is
	/// stored.
	/// </summary>
	void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
	{
		if (_cmd != null)
		{
			Owner?.StoreUndoCommand(_cmd);
		}
	}

	/// <summary>
	/// The property name defaults to the calling member and the sender to this keyframe. Local
	/// watchers are notified before the change bubbles to Owner with the same arguments.
	/// </summary>
	public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
	{
		if (_object == null)
		{
			_object = this;
		}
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
}
[DataContract]
public class AssetKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
{
	/// <summary>
	/// The linked resource; see the Id setter for how parent tracking applies.
	/// </summary>
	private ResourceBase mId;

	private SerialiseVersion version = new SerialiseVersion(1, 0);

	private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

	/// <summary>
	/// Set only by PostDeserialise, so a keyframe built by a constructor stores Id directly.
	/// </summary>
	private ResourceBase mParent;

	[DataMember]
	[JsonConverter(typeof(ResourceLinkConverter))]
	public ResourceBase Id
	{
		get
		{
			return mId;
		}
		// Once a parent exists, the swap goes through UpdateResourceReference under the name "Id".
		set
		{
			if (mParent != null)
			{
				mParent.UpdateResourceReference(value, ref mId, "Id");
			}
			else
			{
				mId = value;
			}
		}
	}

	[DataMember]
	public string resourceVersion => version.ToString();

	public SerialiseVersion loadedVersion { get; set; }

	[DataMember]
	public string resourceType => GetType().Name;

	public AssetKeyframe()
	{
	}

	public AssetKeyframe(ResourceBase _id)
	{
		Id = _id;
	}

	/// <summary>
	/// The clone shares the same linked resource but has no parent yet.
	/// </summary>
	public virtual IKeyframeData Clone()
	{
		return new AssetKeyframe(Id);
	}

	/// <summary>
	/// Follows the same pattern as the curve key: it remembers the parent, queues Id on the
	/// parent's patch list and registers the parent as a referrer. _parent must be non-null when Id
	/// is set.
	/// </summary>
	public virtual void PostDeserialise(GMProject _project, ResourceBase _parent)
	{
		mParent = _parent;
		if (Id != null)
		{
			_parent.m_refPatchList.Add(new ResourceBase.SIdRefProp(Id, "Id"));
			Id.AddReference(_parent);
		}
	}

	public ResourceBase GetResource()
	{
		return Id;
	}

	public virtual string Serialise()
	{
		return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
	}

	public virtual object Deserialise(string _object)
	{
		return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
	}

	public virtual bool Populate(string _object)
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
	/// No renames happen at this level; the JSON is only parsed and written again with the default
	/// settings, and malformed text throws from JObject.Parse.
	/// </summary>
	public virtual string Upgrade(string _object)
	{
		return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
	}

	public virtual bool Verify(string _object)
	{
		return _object == Serialise();
	}

	[InspectableIgnore]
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

	void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
	{
		if (_cmd != null)
		{
			Owner?.StoreUndoCommand(_cmd);
		}
	}

	/// <summary>
	/// Same order as in the curve key: local watchers first, then Owner.
	/// </summary>
	public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
	{
		if (_object == null)
		{
			_object = this;
		}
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
}
[DataContract]
public class AssetSpriteKeyframe : AssetKeyframe
{
	public AssetSpriteKeyframe()
	{
	}

	public AssetSpriteKeyframe(GMSprite _sprite)
		: base(_sprite)
	{
	}

	/// <summary>
	/// Overridden so the copy keeps the subclass type; if Id is not a GMSprite, the clone has no
	/// asset.
	/// </summary>
	public override IKeyframeData Clone()
	{
		return new AssetSpriteKeyframe(Id as GMSprite);
	}
}
[DataContract]
public class AssetInstanceKeyframe : AssetKeyframe
{
	public AssetInstanceKeyframe()
	{
	}

	public AssetInstanceKeyframe(GMObject _object)
		: base(_object)
	{
	}

	public override IKeyframeData Clone()
	{
		// If Id is not a GMObject, it is dropped in the clone.
		return new AssetInstanceKeyframe(Id as GMObject);
	}
}
[DataContract]
public class AssetSequenceKeyframe : AssetKeyframe
{
	public AssetSequenceKeyframe()
	{
	}

	public AssetSequenceKeyframe(GMSequence _sequence)
		: base(_sequence)
	{
	}

	public override IKeyframeData Clone()
	{
		return new AssetSequenceKeyframe(Id as GMSequence);
	}
}
[DataContract]
public class AssetParticleSystemKeyframe : AssetKeyframe
{
	public AssetParticleSystemKeyframe()
	{
	}

	public AssetParticleSystemKeyframe(ResourceBase _asset)
		: base(_asset)
	{
	}

	public override IKeyframeData Clone()
	{
		// The Id is passed on as it is, with no type check.
		return new AssetParticleSystemKeyframe(Id);
	}
}
[DataContract]
public class AudioKeyframe : AssetKeyframe
{
	/// <summary>
	/// Both constructors start this at eSoundMode.Single, and it is serialised with the key.
	/// </summary>
	[DataMember]
	public eSoundMode Mode { get; set; }

	public AudioKeyframe()
	{
		Mode = eSoundMode.Single;
	}

	public AudioKeyframe(GMSound _sound)
		: base(_sound)
	{
		Mode = eSoundMode.Single;
	}

	public override IKeyframeData Clone()
	{
		// Mode is copied, so the clone keeps the same play mode.
		return new AudioKeyframe(Id as GMSound) { Mode = Mode };
	}

	/// <summary>
	/// The base pass only writes the JSON again. Old JSON with no loaded version named the sound
	/// "sound", and it is moved to "id".
	/// </summary>
	public override string Upgrade(string _object)
	{
		_object = base.Upgrade(_object);
		JObject jObject = JObject.Parse(_object);
		if (null == loadedVersion && jObject.ContainsKey("sound"))
		{
			jObject["id"] = jObject["sound"];
			jObject.Property("sound").Remove();
		}
		return JsonConvert.SerializeObject(jObject, JSONSerialiseInfo.DefaultSettings);
	}
}
[DataContract]
public class CodeKeyframe : AssetKeyframe
{
	public CodeKeyframe()
	{
	}

	public CodeKeyframe(GMScript _script)
		: base(_script)
	{
	}

	public override IKeyframeData Clone()
	{
		// An Id that is not a GMScript becomes null in the clone.
		return new CodeKeyframe(Id as GMScript);
	}
}
[DataContract]
public class SpriteFrameKeyframe : AssetKeyframe
{
	public SpriteFrameKeyframe()
	{
	}

	public SpriteFrameKeyframe(GMSpriteFrame _frame)
		: base(_frame)
	{
	}

	public override IKeyframeData Clone()
	{
		// An Id that is not a GMSpriteFrame becomes null in the clone.
		return new SpriteFrameKeyframe(Id as GMSpriteFrame);
	}
}
