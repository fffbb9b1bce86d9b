/*
 * Modifier linking an item to a destination resource. Alongside the type name and version, it
 * serialises DestinationId through ResourceLinkConverter and marks it with a GMSCSymbolicLink
 * attribute. DeepClone copies the reference, so the clone and the original point at the same
 * destination object. Upgrade re-serialises the JSON without renaming anything.
 */
using System.Runtime.Serialization;
using GMSCLibrary23;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolbeTec.ResourcesJUN23.FastSerialisation;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class LinkModifier : IModifier, IJSONSerialise, ISerialise
{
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

	/// <summary>
	/// The only data field. A null value is carried through DeepClone unchanged.
	/// </summary>
	[DataMember]
	[JsonConverter(typeof(ResourceLinkConverter))]
	[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
	public ResourceBase DestinationId { get; set; }

	public string LocalisedName => "Tag_TrackLink_Name";

	public string LocalisedDescription => "Tag_TrackLink_Description";

	public string Icon => "DopeSheet/icon_link_track.png";

	public bool Vectorized => false;

	public IModifier DeepClone()
	{
		// Shallow copy: the destination resource itself is not duplicated.
		return new LinkModifier
		{
			DestinationId = DestinationId
		};
	}

	public string Serialise()
	{
		return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
	}

	public object Deserialise(string _object)
	{
		return JsonConvert.DeserializeObject<LinkModifier>(_object, JSONSerialiseInfo.DefaultSettings);
	}

	/// <summary>
	/// On any exception the message is shown and false returned, and fields set before the failure
	/// keep their new values.
	/// </summary>
	public bool Populate(string _object)
	{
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

	public string Upgrade(string _object)
	{
		JObject o = JObject.Parse(_object);
		return JsonConvert.SerializeObject(o, JSONSerialiseInfo.DefaultSettings);
	}

	public bool Verify(string _object)
	{
		string text = Serialise();
		return (_object == text) ? true : false;
	}

	private SerialiseVersion version = new SerialiseVersion(1, 0);
}
