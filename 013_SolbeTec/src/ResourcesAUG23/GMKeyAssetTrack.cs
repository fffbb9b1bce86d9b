/*
 * Keyframes that point at one project asset, such as a sprite, object, sequence or particle
 * system. AssetKeyframe keeps the reference in Id, writes itself to JSON with the shared default
 * settings, and passes undo, redo and change notices up through Owner. PostDeserialise gives the
 * keyframe its parent resource, and registers the reference with it. From then on, changes to Id
 * go through that parent. The subclasses only narrow the constructor argument and make Clone
 * return their own type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources;
using SolbeTec.ResourcesAUG23.FastSerialisation;
using SolbeTec.ResourcesAUG23.FastSerialisation.Custom;

namespace SolbeTec.ResourcesAUG23;


#region Keyframes Specialists


/// <summary>
/// Keyframe containing a reference to an asset (sprite, script, object)
/// </summary>
[DataContract]
public class AssetKeyframe : IKeyframeData
{

	#region Serialisation
	#region ISerialise
	/// <summary>
	/// The getter reports the runtime type name, so each subclass writes its own name, e.g.
	/// AssetSpriteKeyframe. The empty setter lets reading accept the field and throw it away. The
	/// low Order values put this and resourceVersion ahead of the other properties.
	/// </summary>
	[DataMember] [JsonProperty(Order = -10540)]
	public string resourceType
	{
		get => GetType().Name;
		set { }
	}


	[DataMember] [JsonProperty(Order = -10539)]
	public string resourceVersion => version.ToString();

	public SerialiseVersion loadedVersion {get; set;}
	/// <summary>
	/// Written out as resourceVersion, so every save reports 1.0.
	/// </summary>
	SerialiseVersion version = new(1, 0);

	#endregion

	#region IJSONSerialise

	/// <summary>
	/// Serialises this object to a JSON string.
	/// </summary>
	/// <returns></returns>
	public virtual string Serialise()
    {
        return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
    }

    /// <summary>
    /// Deserialises a JSON string to an object.
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public virtual object Deserialise(string _object)
    {
        return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
    }


    /// <summary>
    /// Populates a JSON serialiseable object with data from a JSON string.
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public virtual bool Populate(string _object)
    {
        // On failure the error is shown to the user and false is returned instead of rethrowing.
        try {
			JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
			return true;
		} catch (Exception ex) {
			MessageIO.ShowError(ex.Message);
			return false;
		}
    }

    /// <summary>
    /// Upgrades the version of the serialised object.
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public virtual string Upgrade(string _object)
	{
        var objectValue = JObject.Parse(_object);
		// No fields are renamed here, so the JSON is only parsed and written back out with the
		// default settings. JObject.Parse throws on malformed input.
		return JsonConvert.SerializeObject(objectValue, JSONSerialiseInfo.DefaultSettings);
	}

    /// <summary>
    /// Checks whether the serialised content still matches this object
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public virtual bool Verify(string _object)
    {
		// This is an exact string match, so a difference in property order or whitespace alone
		// counts as a change.
		string compare = Serialise();
		return (_object == compare);
    }

	#endregion

	#endregion

	#region IChangeable

    
    [Inspector23.InspectableIgnore]
    [UndoDisable]
    [IgnoreDataMember]
    public IChangeable Owner { get; set; }

    bool IChangeable.EventsSuppressed { get; set; }

    void IChangeable.PreUndo()
    {
        Owner?.PreUndo();
    }

    /// <summary>
    /// Undo and Redo hand back this keyframe. The Pre and Post calls only pass through to Owner and
    /// do nothing when Owner is null.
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
        // A null command is dropped and never reaches the Owner chain.
        if (_cmd == null)
            return;

        Owner?.StoreUndoCommand(_cmd);
    }

    public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
    {
        // Local watchers hear of the change before the Owner chain does.
        if (_object == null)
            _object = this;

        Changeable.ThrowChangeIn(watchedProperties, _property, _object);

        // Chain the changed event upwards
        Owner?.Throw_Change(_property, _object, _setDirty);
    }

    readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

    void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
    {
        Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
    }

    void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
    {
        Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
    }


    #endregion



	#region Properties

	private ResourceBase mId;

	#region SymbolicLinkProperties

	/// <summary>
	/// The asset refered to by this keyframe
	/// </summary>
	[DataMember]
	[JsonConverter(typeof(ResourceLinkConverter))]
	[GMSCLibrary23.GMSCSymbolicLink(typeof(SolbeTec.ResourcesAUG23.FastSerialisation.ResourceSymbolicLink))]
	public ResourceBase Id
	{
		get => mId;
		set
		{
			// Until PostDeserialise assigns mParent, the value is stored directly, as it is in
			// every constructor and in Clone. After that, the parent's UpdateResourceReference
			// gets the field by reference under the name "Id".
			if (mParent != null)
				mParent.UpdateResourceReference(value, ref mId, "Id");
			else mId = value;
		}
	}

	#endregion


	#endregion

	public AssetKeyframe()
	{
	}

	public AssetKeyframe(ResourceBase _id)
	{
		Id = _id;
	}

	public virtual IKeyframeData Clone()
	{
		// Only the reference is copied; the asset is shared, and the clone has no parent until it
		// is deserialised again.
		return new AssetKeyframe(Id);
	}

	ResourceBase mParent;
	
	public virtual void PostDeserialise(GMProject _project, ResourceBase _parent)
	{
		mParent = _parent;
		// A reference to an asset in the same hosted file as the parent is not registered. Only
		// links to another file get a patch entry and a back reference on the target.
		if (Id != null && _parent.GetHostedFilePath() != Id.GetHostedFilePath())
		{
			_parent.m_refPatchList.Add(new ResourceBase.SIdRefProp(Id, "Id"));
			Id.AddReference(_parent);
		}
	}

	public ResourceBase GetResource()
	{
		return Id;
	}
}


/// <summary>
/// Asset keyframe referring to a sprite
/// </summary>
[DataContract]
public class AssetSpriteKeyframe : AssetKeyframe
{
    public AssetSpriteKeyframe() { }
    public AssetSpriteKeyframe(GMSprite _sprite) : base(_sprite) { }

    /// <summary>
    /// The cast gives null when Id is not a sprite, and the clone then holds no asset. The other
    /// subclasses do the same with their own types.
    /// </summary>
    public override IKeyframeData Clone()
    { return new AssetSpriteKeyframe(Id as GMSprite); }
}


[DataContract]
public class AssetInstanceKeyframe : AssetKeyframe
{
	#region Constructors
	
	public AssetInstanceKeyframe() { }
	public AssetInstanceKeyframe(GMObject _object) : base(_object) { }
	
	#endregion


	#region AssetKeyframe Overrides

	public override IKeyframeData Clone()
	{ return new AssetInstanceKeyframe(Id as GMObject); }

	#endregion
}

[DataContract]
public class AssetSequenceKeyframe : AssetKeyframe
{
	#region Constructors
	
	public AssetSequenceKeyframe() { }
	public AssetSequenceKeyframe(GMSequence _sequence) : base(_sequence) { }
	
	#endregion


	#region AssetKeyframe Overrides

	public override IKeyframeData Clone()
	{ return new AssetSequenceKeyframe(Id as GMSequence); }

	#endregion
}

[DataContract]
public class AssetParticleSystemKeyframe : AssetKeyframe
{
	#region Constructors
	
	public AssetParticleSystemKeyframe() { }
	public AssetParticleSystemKeyframe(GMParticleSystem _asset) : base(_asset) { }
	
	#endregion


	#region AssetKeyframe Overrides

	public override IKeyframeData Clone()
	{ return new AssetParticleSystemKeyframe(Id as GMParticleSystem); }

	#endregion
}


#endregion
