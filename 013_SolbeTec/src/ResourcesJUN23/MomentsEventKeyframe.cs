/*
 * Keyframe holding event names in a ResourceList, with the list's Owner pointed back at the
 * keyframe after loading and after cloning. It serialises as JSON with the type name and version
 * first and references no asset. Throw_Change notifies callbacks registered on this keyframe for a
 * property name and then forwards the change to Owner. The undo and redo bracket calls reach Owner
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using SolbeTec.Inspector23;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class MomentsEventKeyframe : IKeyframeData, IJSONSerialise, ISerialise, IChangeable
{
	/// <summary>
	/// Negative Order values put the type name and version first in the JSON. The empty setter lets
	/// the key be read without affecting GetType().Name.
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
	public ResourceList<string> Events { get; set; }

	public IKeyframeData Clone()
	{
		// Builds a new list item by item and points its Owner at the clone, the same link
		// PostDeserialise sets for loaded lists. A null list stays null.
		MomentsEventKeyframe clone = new MomentsEventKeyframe();
		if (Events != null)
		{
			clone.Events = new ResourceList<string>();
			foreach (string item in Events)
			{
				clone.Events.Add(item);
			}
			clone.Events.Owner = clone;
		}
		return clone;
	}

	public void PostDeserialise(GMProject _project, ResourceBase _parent)
	{
		// Links the loaded list back to this keyframe. Nothing happens when Events is null.
		if (Events != null)
		{
			Events.Owner = this;
		}
	}

	public ResourceBase GetResource()
	{
		return null;
	}

	public string Serialise()
	{
		return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
	}

	public object Deserialise(string _object)
	{
		return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
	}

	public bool Populate(string _object)
	{
		try
		{
			// Failures are shown through MessageIO and reported as false, and values applied
			// before the failure stay in place.
			JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
			return true;
		}
		catch (System.Exception exception)
		{
			MessageIO.ShowError(exception.Message);
			return false;
		}
	}

	public string Upgrade(string _object)
	{
		// Renames no keys; it only parses and re-serialises with the default settings.
		return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
	}

	public bool Verify(string _object)
	{
		// True only for an exact text match with the current serialisation.
		string text = Serialise();
		return (_object == text) ? true : false;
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
	/// Undo and Redo return this keyframe, while the Pre/Post hooks merely forward to Owner when
	/// one is set.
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
		// A null command goes no further.
		if (_cmd == null)
		{
			return;
		}
		Owner?.StoreUndoCommand(_cmd);
	}

	public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
	{
		// The sender defaults to this keyframe for both local watchers and the owner chain.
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

	private SerialiseVersion version = new SerialiseVersion(1, 0);

	private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();
}
