/*
 * Defines three track modifiers that Json.NET serialises with the shared default settings. Each
 * reports fixed name and description keys, an icon path and Vectorized false, and DeepClone makes
 * a fresh instance. All three follow the same Serialise, Deserialise, Populate, Upgrade and Verify
 * pattern. Only LinkModifier holds data, its DestinationId.
 */
using System;
using System.Runtime.Serialization;

using GMSCLibrary23;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SolbeTec.Resources.FastSerialisation;

namespace SolbeTec.Resources
{
	[DataContract]
	public class DisableModifier : IModifier, IJSONSerialise, ISerialise
	{
		#region Serialized Properties

		[DataMember]
		public string resourceType
		{
			// Reports the runtime type name, so a subclass would write its own name. The setter
			// throws loaded values away.
			get { return GetType().Name; }
			set { }
		}

		[DataMember]
		public string TypeTag
		{
			get { return ""; }
		}

		public bool ShouldSerializeTypeTag
		{
			get { return !JSONSerialiseInfo.Downgrade; }
		}

		/// <summary>
		/// The large negative Order makes Json.NET write this ahead of the other properties of this
		/// class.
		/// </summary>
		[DataMember]
		[JsonProperty(Order = -10539)]
		public string resourceVersion
		{
			get
			{
				// Gives "2.0" unless downgrading; otherwise it gives the private version, 1.0 as
				// initialised.
				if (!JSONSerialiseInfo.Downgrade)
				{
					return "2.0";
				}
				return version.ToString();
			}
			set { }
		}

		public SerialiseVersion loadedVersion { get; set; }

		#endregion   // Serialized Properties

		private SerialiseVersion version = new SerialiseVersion(1, 0);

		#region Constructors

		public DisableModifier()
			: base()
		{
		}

		#endregion   // Constructors

		#region Properties

		public string LocalisedName
		{
			get { return "Tag_Disable_Name"; }
		}

		public string LocalisedDescription
		{
			get { return "Tag_Disable_Description"; }
		}

		public string Icon
		{
			get { return "Alice/icon_disabled.png"; }
		}

		public bool Vectorized
		{
			get { return false; }
		}
		#endregion   // Properties

		public IModifier DeepClone()
		{
			// The class holds no state, so a new instance is a complete copy.
			return new DisableModifier();
		}

		#region Serialising

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			// The generic overload returns a typed DisableModifier and throws on malformed JSON.
			return JsonConvert.DeserializeObject<DisableModifier>(_object, JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				// Failure shows the message and returns false. Fields set before the error are
				// kept.
				MessageIO.ShowError(ex.Message);
				return false;
			}
		}

		public string Upgrade(string _object)
		{
			// Round-trips through JObject, which normalises layout only; malformed JSON throws.
			return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			// Any formatting difference between _object and a fresh serialisation counts as a
			// mismatch.
			string serialised = Serialise();
			return _object == serialised;
		}

		#endregion   // Serialising
	}
	
	[DataContract]
	public class InvisibleModifier : IModifier, IJSONSerialise, ISerialise
	{
		#region Serialized Properties

		[DataMember]
		public string resourceType
		{
			// Written as the name of this class; the empty setter ignores what is loaded.
			get { return GetType().Name; }
			set { }
		}

		[DataMember]
		public string TypeTag
		{
			get { return ""; }
		}

		public bool ShouldSerializeTypeTag
		{
			get { return !JSONSerialiseInfo.Downgrade; }
		}

		[DataMember]
		public string resourceVersion
		{
			get
			{
				// Current saves write "2.0". Only downgraded output uses the version field below.
				if (!JSONSerialiseInfo.Downgrade)
				{
					return "2.0";
				}
				return version.ToString();
			}
			set { }
		}

		public SerialiseVersion loadedVersion { get; set; }

		#endregion   // Serialized Properties

		private SerialiseVersion version = new SerialiseVersion(1, 0);

		#region Constructors

		public InvisibleModifier()
			: base()
		{
		}

		#endregion   // Constructors

		#region Properties

		public string LocalisedName
		{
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
		#endregion   // Properties

		public IModifier DeepClone()
		{
			// There are no fields to carry over, so a new instance is equivalent.
			return new InvisibleModifier();
		}

		#region Serialising

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			// Returns a typed InvisibleModifier built with the shared settings.
			return JsonConvert.DeserializeObject<InvisibleModifier>(_object, JSONSerialiseInfo.DefaultSettings);
		}

		public bool Populate(string _object)
		{
			try
			{
				JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception ex)
			{
				// Shows the error and returns false instead of rethrowing.
				MessageIO.ShowError(ex.Message);
				return false;
			}
		}

		public string Upgrade(string _object)
		{
			return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string serialised = Serialise();
			return _object == serialised;
		}

		#endregion   // Serialising
	}

	[DataContract]
	public class LinkModifier : IModifier, IJSONSerialise, ISerialise
	{
		#region Serialized Properties

		[DataMember]
		public string resourceType
		{
			get { return GetType().Name; }
			set { }
		}

		[DataMember]
		public string TypeTag
		{
			get { return ""; }
		}

		public bool ShouldSerialiseTypeTag
		{
			get { return !JSONSerialiseInfo.Downgrade; }
		}

		[DataMember]
		public string resourceVersion
		{
			get
			{
				if (!JSONSerialiseInfo.Downgrade)
				{
					return "2.0";
				}
				return version.ToString();
			}
			set { }
		}

		public SerialiseVersion loadedVersion { get; set; }

		/// <summary>
		/// The only state in these three modifiers. Deserialise, Populate, Serialise and DeepClone
		/// are the paths that carry it.
		/// </summary>
		[DataMember]
		[JsonConverter(typeof(ResourceLinkConverter))]
		[GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
		public ResourceBase DestinationId { get; set; }

		#endregion   // Serialized Properties

		private SerialiseVersion version = new SerialiseVersion(1, 0);

		#region Constructors

		public LinkModifier()
			: base()
		{
		}

		#endregion   // Constructors

		#region Properties

		public string LocalisedName
		{
			get { return "Tag_TrackLink_Name"; }
		}

		public string LocalisedDescription
		{
			get { return "Tag_TrackLink_Description"; }
		}

		public string Icon
		{
			get { return "DopeSheet/icon_link_track.png"; }
		}

		public bool Vectorized
		{
			get { return false; }
		}
		#endregion   // Properties

		public IModifier DeepClone()
		{
			// The clone receives the same DestinationId value; no duplicate of the destination
			// resource is made here.
			return new LinkModifier() { DestinationId = DestinationId, };
		}

		#region Serialising

		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}

		public object Deserialise(string _object)
		{
			// Produces a typed LinkModifier, with DestinationId read through its converter.
			return JsonConvert.DeserializeObject<LinkModifier>(_object, JSONSerialiseInfo.DefaultSettings);
		}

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

		public string Upgrade(string _object)
		{
			return JsonConvert.SerializeObject(JObject.Parse(_object), JSONSerialiseInfo.DefaultSettings);
		}

		public bool Verify(string _object)
		{
			string serialised = Serialise();
			// If DestinationId has changed since _object was produced, this returns false.
			return _object == serialised;
		}

		#endregion   // Serialising
	}
}
