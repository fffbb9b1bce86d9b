/*
 * A modifier with no state of its own that supplies fixed name and description strings, an icon
 * path, and JSON serialisation through Newtonsoft with the shared
 * JSONSerialiseInfo.DefaultSettings. The type and version fields it writes depend on
 * JSONSerialiseInfo.Downgrade. The same object writes "2.0" normally and its private 1.0 version
 * in downgrade mode.
 */
using System;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


namespace SolbeTec.Resources
{
	[DataContract]
	public class LockedModifier : IModifier, IJSONSerialise, ISerialise
	{
		#region SERIALISED PROPERTIES
		#region TYPING
		[DataMember]
		public string resourceType
		{
			// This is always the runtime class name. The empty setter lets deserialisation accept
			// the field without storing it.
			get { return GetType().Name; }
			set {}
		}
		
		[DataMember]
		public string TypeTag
		{
			// The tag written is an empty string, and ShouldSerializeTypeTag drops it when
			// downgrading.
			get { return ""; }
		}
		public bool ShouldSerializeTypeTag
		{
			get { return !JSONSerialiseInfo.Downgrade; }
		}
		/// <summary>
		/// Newtonsoft's "Specified" convention accepts a bool property, so the type tag is left out in downgrade mode.
		/// </summary>
		public bool TypeTagSpecified
		{
			get { return ShouldSerializeTypeTag; }
		}

		[DataMember]
		public string resourceVersion
		{
			get
			{
				// Downgrade writes the private version field, formatted as "1.0". Otherwise the
				// literal "2.0" is written.
				if(JSONSerialiseInfo.Downgrade)
					return version.ToString();
				else
					return "2.0";
			}
			set {}
		}
		#endregion TYPING
		#endregion SERIALISED PROPERTIES

		public SerialiseVersion loadedVersion { get; set; }

		private SerialiseVersion version = new SerialiseVersion(1, 0);


		#region INHERITED INTERFACE

		#region BASIC
		public string LocalisedName									{ get { return "Tag_Locked_Name"; } }
		public string LocalisedDescription							{ get { return "Tag_Locked_Description"; } }
		public string Icon											{ get { return "Buttons/icon_lock.png"; } }
		public bool Vectorized										{ get { return false; } }
		#endregion BASIC

		#region OPERATORS
		public IModifier DeepClone()
		{
			// A fresh instance is returned, because every serialised property is computed rather
			// than stored.
			return new LockedModifier();
		}
		#endregion OPERATORS
		#region SERIALISATION

		#region CONVERSION
		public string Serialise()
		{
			return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
		}
		public object Deserialise(string _object)
		{
			return JsonConvert.DeserializeObject<LockedModifier>(_object, JSONSerialiseInfo.DefaultSettings);
		}
		#endregion CONVERSION
		#region UPGRADE
		public bool Populate(string _object)
		{
			try
			{
				// The instance is filled in place. Any exception is passed to MessageIO.ShowError
				// and reported as false rather than rethrown.
				JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
				return true;
			}
			catch (Exception _e)
			{
				MessageIO.ShowError(_e.Message);
				return false;
			}
		}
		public string Upgrade(string _object)
		{
			// No field is changed. The JSON is parsed and written back with the default settings,
			// so only the formatting those settings produce can differ.
			var parsedJSON = Newtonsoft.Json.Linq.JObject.Parse(_object);
			return JsonConvert.SerializeObject(parsedJSON, JSONSerialiseInfo.DefaultSettings);
		}
		public bool Verify(string _object)
		{
			// This is an exact string comparison, so any difference in whitespace or property
			// order from Serialise's output gives false.
			var reserialised = Serialise();
			return _object == reserialised;
		}
		#endregion UPGRADE
		#endregion SERIALISATION

		#endregion INHERITED INTERFACE
	}
}
