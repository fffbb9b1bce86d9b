using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.Resources;
using SolbeTec.ResourcesAUG23.FastSerialisation;
using SolbeTec.ResourcesAUG23.FastSerialisation.Custom;

namespace SolbeTec.ResourcesAUG23;


/// <summary>
/// Keyframe containing an animcurve reference for use With GMAnimCurveTrack
/// </summary>
[DataContract]
public class AnimCurveKeyframe : IKeyframeData
{

	#region Serialisation
	#region ISerialise

	[DataMember] [JsonProperty(Order = -10540)]
	public string resourceType
	{
		// The empty setter lets the type field be read from JSON without effect.
		get => GetType().Name;
		set { }
	}


	[DataMember] [JsonProperty(Order = -10539)]
	public string resourceVersion => version.ToString();

	/// <summary>
	/// Null for unversioned data; Upgrade uses this to rename old fields.
	/// </summary>
	public SerialiseVersion loadedVersion {get; set;}
	SerialiseVersion version = new(1, 0);


	#endregion



	#region IJSONSerialise




	/// <summary>
	/// Serialises the keyframe to a JSON string.
	/// </summary>
	/// <returns></returns>
	public string Serialise()
    {
        return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
    }

    /// <summary>
    /// Deserialises a JSON string to an object.
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public object Deserialise(string _object)
    {
        // No target type is given, so the type of the result depends entirely on the serializer
        // settings.
        return JsonConvert.DeserializeObject(_object, JSONSerialiseInfo.DefaultSettings);
    }




    /// <summary>
    /// Populates the keyframe object from a JSON string.
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public bool Populate(string _object)
    {
        try {
			JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
			return true;
		} catch (Exception ex) {
			MessageIO.ShowError(ex.Message);
			return false;
		}
    }

    /// <summary>
    /// Upgrades the keyframe to the latest version.
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public virtual string Upgrade(string _object)
	{
        var objectValue = JObject.Parse(_object);
		if (loadedVersion == null)
		{
			// Old data stored the curve under "animcurve"; it is moved to "EmbeddedAnimCurve" so
			// it binds to the current field.
			if (objectValue.ContainsKey("animcurve"))
			{
				objectValue["EmbeddedAnimCurve"] = objectValue["animcurve"];
				objectValue.Property("animcurve").Remove();
			}
		}

		return JsonConvert.SerializeObject(objectValue, JSONSerialiseInfo.DefaultSettings);
	}




    /// <summary>
    /// a couple things influence the enough of the serialisation system
    /// in order to check to see if the serialised content has changed
    /// (which would require serialising to file Again from memory)
    /// - the project ReSave option
    /// - debug info in serialisation
    /// - .Save method not being overriden?
    /// </summary>
    /// <param name="_object"></param>
    /// <returns></returns>
    public bool Verify(string _object)
    {
		string compare = Serialise();
		return (_object == compare);
    }

	#endregion

	#endregion

	#region IChangeable

    
    /// <summary>
    /// The object that this object belongs to
    /// </summary>
    [Inspector23.InspectableIgnore]
    [UndoDisable]
    [IgnoreDataMember]
    public IChangeable Owner { get; set; }

    /// <summary>
    /// This is used by undo/redo to wake up and inform Owner that it should pre/post undo/redos are being run
    /// </summary>
    bool IChangeable.EventsSuppressed { get; set; }

    /// <summary>
    /// Forwards the pre-undo call up the chain of IChangeable Owners
    /// </summary>
    void IChangeable.PreUndo()
    {
        Owner?.PreUndo();
    }

    /// <summary>
    /// Returns this as the IChangeable object to call during post-undo
    /// </summary>
    /// <returns></returns>
    object IChangeable.Undo()
    {
        return this;
    }

    /// <summary>
    /// Forwards the post-undo call up the chain of IChangeable Owners
    /// </summary>
    void IChangeable.PostUndo()
    {
        Owner?.PostUndo();
    }

    /// <summary>
    /// Forwards the pre-redo call up the chain of IChangeable Owners
    /// </summary>
    void IChangeable.PreRedo()
    {
        Owner?.PreRedo();
    }

    /// <summary>
    /// Returns this as the IChangeable object to call during post-redo
    /// </summary>
    /// <returns></returns>
    object IChangeable.Redo()
    {
        return this;
    }

    /// <summary>
    /// Forwards the post-redo call up the chain of IChangeable Owners
    /// </summary>
    void IChangeable.PostRedo()
    {
        Owner?.PostRedo();
    }

    /// <summary>
    /// The IChangeable chain is unbroken until it reaches a non ISerialise object
    /// If it makes it to the end without a call to this then it will panic!
    /// </summary>
    /// <param name="_cmd"></param>
    void IChangeable.StoreUndoCommand(IUndoCommand _cmd)
    {
        if (_cmd == null)
            return;

        Owner?.StoreUndoCommand(_cmd);
    }


    /// <summary>
    /// The public way to alert the tool that we've changed this resource and will need to save, and require undo support etc
    /// </summary>
    /// <param name="_property"></param>
    public void Throw_Change([System.Runtime.CompilerServices.CallerMemberName] string _property = null, object _object = null, bool _setDirty = true)
    {
        if (_object == null)
            _object = this;

        Changeable.ThrowChangeIn(watchedProperties, _property, _object);

		// Chain the changed event upwards
        Owner?.Throw_Change(_property, _object, _setDirty);
    }

    readonly Dictionary<string, List<ChangedEventCallback>> watchedProperties = new Dictionary<string, List<ChangedEventCallback>>();

    /// <summary>
    /// Don't use this - IInspectableProperty calls it
    /// </summary>
    /// <param name="_callback"></param>
    /// <param name="_property"></param>
    void IChangeable.StartWatchingForChange(ChangedEventCallback _callback, string _property)
    {
        Changeable.StartWatchingForChangeIn(watchedProperties, _callback, _property);
    }

    /// <summary>
    /// Don't use this - IInspectableProperty calls it
    /// </summary>
    /// <param name="_callback"></param>
    /// <param name="_property"></param>
    void IChangeable.StopWatchingForChange(ChangedEventCallback _callback, string _property)
    {
        Changeable.StopWatchingForChangeIn(watchedProperties, _callback, _property);
    }

    #endregion







	#region Properties

	private GMAnimCurve mAnimCurveId;

	// The animcurve owned internally - will be the one mAnimCurveId refers to unless mAnimCurveId is null 
	[DataMember]
	public GMAnimCurve EmbeddedAnimCurve;

	private GMRealTrack mParent;

	/// <summary>
	/// True if this keyframe has an embedded or referenced animation curve
	/// </summary>
	public bool IsCurveKey => EmbeddedAnimCurve != null || AnimCurve != null;

	#region SymbolicLinkProperties

	/// <summary>
	/// Property link to the animation curve asset used
	/// </summary>
	[DataMember]
	[JsonConverter(typeof(ResourceLinkConverter))]
	[GMSCLibrary23.GMSCSymbolicLink(typeof(SolbeTec.ResourcesAUG23.FastSerialisation.ResourceSymbolicLink))]
	public GMAnimCurve AnimCurveId
	{
		get => mAnimCurveId;
		set
		{
			// Once a parent track is known, reference bookkeeping goes through it; before that, as
			// during construction or loading, the field is set directly.
			if (mParent != null)
				mParent.UpdateResourceReference(value, ref mAnimCurveId, nameof(AnimCurveId));
			else mAnimCurveId = value;
		}
	}

	/// <summary>
	/// Only a curve that is present is written, so a keyframe holds either an embedded curve or an
	/// asset link in its JSON.
	/// </summary>
	public bool ShouldSerializeEmbeddedAnimCurve => EmbeddedAnimCurve != null;
	
	public bool ShouldSerializeAnimCurveId => AnimCurveId != null;
	

	/// <summary>
	/// Returns either an embedded anim curve or the one you would otherwise get from AnimCurveId
	/// Fastest to call when you only want to know about data
	/// </summary>
	public GMAnimCurve AnimCurve => EmbeddedAnimCurve == null ? AnimCurveId : EmbeddedAnimCurve;

	#endregion



	#endregion






	/// <summary>
	/// Base constructor
	/// </summary>
	public AnimCurveKeyframe()
	{
	}


	/// <summary>
	/// Constructor verifying whether we should have an embedded animcurve or a symbolic one
	/// </summary>
	/// <param name="_animCurve"></param>
	/// <param name="_embedded"></param>
	/// <param name="_realTrack"></param>
	public AnimCurveKeyframe(GMAnimCurve _animCurve, bool _embedded, GMRealTrack _realTrack)
	{
		// The parent is set first so the AnimCurveId setter below already records the reference on
		// the track.
		mParent = _realTrack;
		AnimCurveId = _animCurve;
		// When embedded, the given curve becomes the embedded one and the link is cleared, so only
		// one of the two is kept.
		EmbeddedAnimCurve = _embedded ? new GMAnimCurve() : null;
		if (_embedded)
		{
			EmbeddedAnimCurve = _animCurve;
			AnimCurveId = null;
		}
	}


	

	/// <summary>
	/// Only called from Clone
	/// </summary>
	/// <param name="_animCurve"></param>
	/// <param name="_curve"></param>
	protected AnimCurveKeyframe(GMAnimCurve _animCurve, GMAnimCurve _curve)
	{
		// No parent is set here, so these assignments do not register references on any track.
		AnimCurveId = _animCurve;
		EmbeddedAnimCurve = _curve;
	}


	
	
	/// <summary>
	/// Copies the data in this object and puts it in a new one
	/// </summary>
	/// <returns>A copy of the data in this object</returns>
	public virtual IKeyframeData Clone()
	{
		// The link is shared while only the embedded curve is duplicated, so a linked-only
		// keyframe stays linked-only.
		return new AnimCurveKeyframe(AnimCurveId, CloneEmbeddedCurve());
	}

	protected GMAnimCurve CloneEmbeddedCurve()
    {
		if (EmbeddedAnimCurve == null)
			return null;
		
        return EmbeddedAnimCurve.Duplicate(false) as GMAnimCurve;
    }


	public virtual void PostDeserialise(GMProject _project, ResourceBase _parent)
	{
		mParent = _parent as GMRealTrack;
		// The embedded curve is given the parent before its own load step, so it can find its
		// owner.
		if (EmbeddedAnimCurve != null)
		{
			EmbeddedAnimCurve.parent = _parent;
			EmbeddedAnimCurve.PostDeserialise(_project);
		}

		if (AnimCurveId != null)
		{
			// The linked curve is queued for reference patching and marked as used by the parent
			// resource.
			_parent.m_refPatchList.Add(new ResourceBase.SIdRefProp(AnimCurveId, nameof(AnimCurveId)));
			AnimCurveId.AddReference(_parent);
		}
	}


	public ResourceBase GetResource()
	{
		return AnimCurveId;
	}
}
