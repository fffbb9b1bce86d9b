/*
 * Keyframe holding one bool value, serialised as JSON with its type name and version written
 * first. It references no asset, so GetResource returns null and PostDeserialise does nothing.
 * Throw_Change fires callbacks registered on this keyframe by property name and then passes the
 * change up to Owner. The undo and redo bracket calls are forwarded to Owner in the same way.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class BoolKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
{
	/// <summary>
	/// Low Order values put resourceType and then resourceVersion ahead of the other serialised
	/// properties. The empty setter lets the field appear in input JSON without ever overriding the
	/// runtime type name.
	/// </summary>
	[DataMember]
	[JsonProperty(Order = -10540)]
	public string resourceType
	{
		get
		{
			return GetType().Name;
		}
		set
		{
		}
	}

	[DataMember]
	[JsonProperty(Order = -10539)]
	public string resourceVersion => version.ToString();

	public SerialiseVersion loadedVersion { get; set; }

	[DataMember]
	public bool Value { get; set; }

	private SerialiseVersion version = new SerialiseVersion(1, 0);

	/// <summary>
	/// Callbacks keyed by property name, added and removed by Start/StopWatchingForChange and fired
	/// by Throw_Change.
	/// </summary>
	private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

	public BoolKeyframe()
	{
	}

	public BoolKeyframe(bool value)
	{
		Value = value;
	}

	public IKeyframeData Clone()
	{
		return new BoolKeyframe(Value);
	}

	public void PostDeserialise(GMProject _project, ResourceBase _parent)
	{
	}

	public ResourceBase GetResource()
	{
		return null;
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
		// Any failure is shown through MessageIO and reported as false, and properties already
		// applied before the error stay set.
		try
		{
			JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
			return true;
		}
		catch (System.Exception exception)
		{
			MessageIO.ShowError(exception.Message);
			return false;
		}
	}

	public virtual string Upgrade(string _object)
	{
		JObject o = JObject.Parse(_object);
		return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
	}

	public virtual bool Verify(string _object)
	{
		// True only when the given text matches a fresh serialisation character for character, so
		// any difference in formatting or property order fails.
		string obj = Serialise();
		return (_object == obj) ? true : false;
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

	/// <summary>
	/// Undo and Redo hand back this keyframe itself, while the Pre/Post hooks only forward to Owner
	/// and do nothing without one.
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
		// A null command stops here instead of being passed up to Owner.
		if (_cmd == null)
		{
			return;
		}
		Owner?.StoreUndoCommand(_cmd);
	}

	public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
	{
		// The reported object defaults to this keyframe, so local watchers and the owner chain see
		// the same sender.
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
