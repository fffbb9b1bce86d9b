/*
 * Modifier with no state that marks an item as invisible, with fixed name and description strings,
 * an icon path and Vectorized always false. Since it holds no data, DeepClone returns a fresh
 * instance and the JSON holds only the type name and version. Saving, loading, upgrading and
 * verifying all use Json.NET with the shared default settings.
 */
namespace SolbeTec.ResourcesNOV23;

using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[DataContract(Name = "InvisibleModifier")]
public class InvisibleModifier: IModifier, IJSONSerialise
{
    //===================================================================================================
    // PROPERTIES
    //===================================================================================================

    public string LocalisedName
    {
        // These strings never vary between instances.
        get { return "Tag_Invisible_Name"; }
    }

    public string LocalisedDescription
    {
        get { return "Tag_Invisible_Description"; }
    }

    public string Icon
    {
        get { return "Buttons/icon_invisible.png"; }
    }

    public bool Vectorized
    {
        get { return false; }
    }

    //===================================================================================================
    // MISCELLANEOUS
    //===================================================================================================
    public IModifier DeepClone()
    {
        // A new instance needs nothing copied, because the class holds no state.
        return new InvisibleModifier();
    }

    //===================================================================================================
    // IJSONSERIALISE
    //===================================================================================================
    [DataMember(Name = "resourceType"), JsonProperty(Order = -10540)]
    public string resourceType { get { return GetType().Name; } set { } }
    /// <summary>
    /// resourceType always reports the runtime type and discards values read back. resourceVersion
    /// has no setter, so it is saved from the version field but not loaded. Their negative Order
    /// values put them before any other property.
    /// </summary>
    [DataMember(Name = "resourceVersion"), JsonProperty(Order = -10539)]
    public string resourceVersion { get { return version.ToString(); } }
    public SerialiseVersion loadedVersion {get;set;}

    public string Serialise()
    {
        return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
    }

    public object Deserialise(string _object)
    {
        // Produces a separate InvisibleModifier from the string and leaves this one as it is.
        return JsonConvert.DeserializeObject<InvisibleModifier>(_object, JSONSerialiseInfo.DefaultSettings);
    }

    public bool Populate(string _object)
    {
        try
        {
            // Shows the exception message and returns false on failure. Fields set before the
            // error are not rolled back.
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
        // Parses the JSON and writes it back in the standard layout with no changes. Input that
        // cannot be parsed throws here.
        var ret = JObject.Parse(_object);
        return JsonConvert.SerializeObject(ret, JSONSerialiseInfo.DefaultSettings);
    }

    public bool Verify(string _object)
    {
        // Plain string equality with Serialise's output, so a difference in spacing or order alone
        // makes this false.
        string parsenew = Serialise();
        return _object == parsenew;
    }

    //------------------- VERSION -----------------------------------------------------------
    SerialiseVersion version = new SerialiseVersion(1, 0);
    //------------------- VERSION -----------------------------------------------------------
}
