using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.Serialization;

namespace SolbeTec.Resources
{
	/// <summary>
	/// Allows you to set external configs for the extension
	/// </summary>
	[DataContract]
	public class GMExtensionConfigSet
	{
		private SerialiseVersion version = new SerialiseVersion(1, 0);

		[DataMember]
		public string resourceType {
			get { return this.GetType().Name; }
			// The empty setter lets deserialisation assign the member without changing the name,
			// which always comes from the runtime type.
			set {} }

		[DataMember]
		public string TypeTag
		{
			get { return ""; }
        }

		/// <summary>
		/// TypeTag is written only when not downgrading.
		/// </summary>
		public bool ShouldSerializeTypeTag()
		{
			return (!JSONSerialiseInfo.Downgrade);
        }

		[DataMember]
		public string resourceVersion {
			// Reports the real version only when downgrading; otherwise the fixed "2.0" is
			// written.
			get { return (JSONSerialiseInfo.Downgrade ? version.ToString() : "2.0"); }
			set {} }

		/// <summary>
		/// GUID -> Tab -> Attribute -> Value
		/// </summary>
		[DataMember]
		public Dictionary<Guid, Dictionary<string, Dictionary<string, string>>> configurables { get; set; }

		/// <summary>
		/// Attempt to get an External Configuration
		/// </summary>
		public bool TryGetExternalConfig(Guid _guid, out Dictionary<string, Dictionary<string, string>> _externalConfig)
		{
			// A null map is created on first use, so a lookup on an empty set returns false
			// instead of throwing.
			if (configurables == null) { configurables = new Dictionary<Guid, Dictionary<string, Dictionary<string, string>>>(); }

            return configurables.TryGetValue(_guid, out _externalConfig);
		}

		/// <summary>
		/// Set an External Config
		/// </summary>
		public void SetExternalConfig(Guid _guid, Dictionary<string, Dictionary<string, string>> _externalConfig)
		{
			if (configurables == null) { configurables = new Dictionary<Guid, Dictionary<string, Dictionary<string, string>>>(); }

			// Overwrites any config already stored under the same GUID.
			configurables[_guid] = _externalConfig;
		}

		/// <summary>
		/// Remove an External Config
		/// </summary>
		public void RemoveExternalConfig(Guid _guid)
		{
			if (configurables != null) { configurables.Remove(_guid); }
        }
	}
}
