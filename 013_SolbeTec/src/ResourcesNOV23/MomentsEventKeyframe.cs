/*
 * Keyframe data carrying a ResourceList of event names, with JSON save, load and upgrade methods
 * and change and undo plumbing. The list's Owner must be the keyframe that holds it.
 * PostDeserialise sets it after loading, and Clone sets it on the copy it builds, which never goes
 * through loading. Changes go to local watchers and then to Owner, and undo hooks and commands are
 * forwarded to Owner.
 */
namespace SolbeTec.ResourcesNOV23;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Inspector23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[DataContract(Name = "MomentsEventKeyframe")]
public class MomentsEventKeyframe: IKeyframeData, IJSONSerialise
{
    //===================================================================================================
    // PROPERTIES
    //===================================================================================================

    [DataMember]
    public ResourceList<string> Events { get; set; }

    //===================================================================================================
    // MISCELLANEOUS
    //===================================================================================================
    public IKeyframeData Clone()
    {
        // A null Events stays null in the clone. Otherwise the names are added one by one to a new
        // list, whose Owner is then set to the clone, not to this keyframe.
        var clone = new MomentsEventKeyframe();
        if (Events != null)
        {
            clone.Events = new ResourceList<string>();
            foreach (var name in Events)
            {
                clone.Events.Add(name);
            }
            clone.Events.Owner = clone;
        }
        return clone;
    }

    //===================================================================================================
    // IJSONSERIALISE
    //===================================================================================================
    [DataMember(Name = "resourceType"), JsonProperty(Order = -10540)]
    public string resourceType { get { return GetType().Name; } set { } }
    [DataMember(Name = "resourceVersion"), JsonProperty(Order = -10539)]
    public string resourceVersion { get { return version.ToString(); } }
    /// <summary>
    /// Neither set nor read anywhere in this class.
    /// </summary>
    public SerialiseVersion loadedVersion {get;set;}

    public void PostDeserialise(GMProject _project, ResourceBase _parent)
    {
        if (Events != null)
        {
            // Sets the loaded list's Owner back to this keyframe; a null list is skipped.
            Events.Owner = this;
        }
    }

    /// <summary>
    /// Returns null, since no resource stands behind this keyframe.
    /// </summary>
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
        // Builds a new object from the string with the shared settings and does not touch this
        // instance or its list.
        return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
    }

    public bool Populate(string _object)
    {
        try
        {
            // On error the message is shown and false returned. Events may already have been
            // replaced, and PostDeserialise has not yet set its Owner.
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
        // Parses and rewrites the JSON with the shared settings, leaving the content as it was.
        // Invalid input throws.
        var ret = JObject.Parse(_object);
        return JsonConvert.SerializeObject(ret, JSONSerialiseInfo.DefaultSettings);
    }

    public bool Verify(string _object)
    {
        // Compares against a fresh Serialise as plain strings, so formatting differences alone
        // make it fail.
        string parsenew = Serialise();
        return _object == parsenew;
    }

    //------------------- VERSION -----------------------------------------------------------
    SerialiseVersion version = new SerialiseVersion(1, 0);
    //------------------- VERSION -----------------------------------------------------------


    //===================================================================================================
    // IChangeable Implementation
    //===================================================================================================

    [InspectableIgnore][UndoDisable]
    [IgnoreDataMember] public IChangeable Owner { get; set; }
    bool IChangeable.EventsSuppressed{ get; set; }

    /// <summary>
    /// Callbacks registered per property string through StartWatchingForChange, which Throw_Change
    /// looks up by name.
    /// </summary>
    private readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new();

	void IChangeable.PreUndo()
	{
		// Each pre or post hook is just passed on to Owner, if there is one.
		Owner?.PreUndo();
	}

	object IChangeable.Undo()
	{
		// Undo and Redo have nothing of their own to restore and return this instance.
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
		// A null command stops here, and any command is lost when no Owner is set.
		if (_cmd == null)
		{
			return;
		}

		Owner?.StoreUndoCommand(_cmd);
	}

	public void Throw_Change([CallerMemberName] string _property = null, object _object = null, bool _setDirty = true) //CallerMemberName => the property name, aka the one who called me
	{
		// Defaults the reported object to this keyframe when the caller gives none.
		if (_object == null)
		{
			_object = this;
		}
		// This keyframe's own watchers are told first, then the change bubbles up to Owner along
		// with _setDirty, which is not used here.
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
