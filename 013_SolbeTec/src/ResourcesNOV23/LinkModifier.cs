/*
 * Modifier that holds a reference to a destination resource and exposes fixed name, description
 * and icon strings. DestinationId is written through ResourceLinkConverter and tagged with
 * GMSCSymbolicLink, and the only other JSON members are the type name and version. Cloning copies
 * the reference, so the original and the clone point at the same resource.
 */
namespace SolbeTec.ResourcesNOV23;

using System;
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[DataContract(Name = "LinkModifier")]
public class LinkModifier: IModifier, IJSONSerialise
{
    //===================================================================================================
    // PROPERTIES
    //===================================================================================================
    [DataMember]
    [JsonConverter(typeof(ResourceLinkConverter))]
    [GMSCSymbolicLink(typeof(FastSerialisation.ResourceSymbolicLink))]
    public ResourceBase DestinationId { get; set; }

    /// <summary>
    /// Fixed strings that are identical for every instance; the modifier is never vectorized.
    /// </summary>
    public string LocalisedName => "Tag_TrackLink_Name";
    public string LocalisedDescription => "Tag_TrackLink_Description";
    public string Icon => "DopeSheet/icon_link_track.png";
    public bool Vectorized => false;

    //===================================================================================================
    // MISCELLANEOUS
    //===================================================================================================
	public IModifier DeepClone()
	{
		// Only the reference is copied, so both modifiers share one destination object, and a null
		// destination stays null.
		return new LinkModifier { DestinationId = DestinationId };
	}

    //===================================================================================================
    // IJSONSERIALISE
    //===================================================================================================
    [DataMember(Name = "resourceType"), JsonProperty(Order = -10540)]
    public string resourceType { get { return GetType().Name; } set { } }
    /// <summary>
    /// resourceType names the runtime type and ignores what is read back. resourceVersion is
    /// write-only in JSON for lack of a setter. Both come first because of their Order values.
    /// </summary>
    [DataMember(Name = "resourceVersion"), JsonProperty(Order = -10539)]
    public string resourceVersion {get { return version.ToString(); } }
    public SerialiseVersion loadedVersion {get;set;}

    public string Serialise()
    {
        return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
    }

    public object Deserialise(string _object)
    {
        // Gives a new LinkModifier from the string, with DestinationId read through its converter;
        // this instance stays as it is.
        return JsonConvert.DeserializeObject<LinkModifier>(_object, JSONSerialiseInfo.DefaultSettings);
    }

    public bool Populate(string _object)
    {
        try
        {
            // On any exception the message is shown and false returned. DestinationId or other
            // properties may already have been set by then.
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
        // Parses the JSON and writes it back with the shared settings, changing nothing. Input
        // that is not valid JSON throws.
        var ret = JObject.Parse(_object);
        return JsonConvert.SerializeObject(ret, JSONSerialiseInfo.DefaultSettings);
    }

    public bool Verify(string _object)
    {
        // True only for an exact string match with a fresh Serialise of this object.
        string parsenew = Serialise();
        return _object == parsenew;
    }

    //------------------- VERSION -----------------------------------------------------------
    SerialiseVersion version = new SerialiseVersion(1, 0);
    //------------------- VERSION -----------------------------------------------------------
}
