/*
 * Stateless modifier for the invisible state. It exposes localisation keys and an icon path and
 * writes only its type name and version as JSON. Since instances carry no data of their own,
 * DeepClone returns a fresh object, and Upgrade only re-serialises the parsed JSON without
 * altering keys.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.ResourcesJUN23;

[DataContract]
public class InvisibleModifier : IModifier, IJSONSerialise, ISerialise
{
	[DataMember]
	[JsonProperty(Order = -10540)]
	public string resourceType
	{
		get
		{
			return GetType().Name;
		}
		// Ignores incoming values so that deserialisation cannot override the name taken from
		// GetType.
		set
		{
		}
	}

	[DataMember]
	[JsonProperty(Order = -10539)]
	public string resourceVersion => version.ToString();

	public SerialiseVersion loadedVersion { get; set; }

	public string LocalisedName => "Tag_Invisible_Name";

	public string LocalisedDescription => "Tag_Invisible_Description";

	public string Icon => "Buttons/icon_invisible.png";

	public bool Vectorized => false;

	public IModifier DeepClone()
	{
		return new InvisibleModifier();
	}

	public string Serialise()
	{
		return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
	}

	public object Deserialise(string _object)
	{
		// Builds a separate InvisibleModifier from the text; Populate is the method that writes
		// into this instance.
		return JsonConvert.DeserializeObject<InvisibleModifier>(_object, JSONSerialiseInfo.DefaultSettings);
	}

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
