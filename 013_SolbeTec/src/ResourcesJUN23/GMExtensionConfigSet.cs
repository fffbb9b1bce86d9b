/*
 * Stores configuration as nested string maps keyed by Guid, and serialises them together with a
 * type name and a version string. The get and set methods create the outer dictionary when it is
 * null, while remove does nothing in that case.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeTec.ResourcesJUN23
{
    [DataContract]
    public class GMExtensionConfigSet
    {
        [DataMember]
        [JsonProperty(Order = -10540)]
        public string resourceType { get => GetType().Name; set { } }
        [DataMember]
        public string resourceVersion { get => version.ToString(); }
        [DataMember]
        public Dictionary<Guid, Dictionary<string, Dictionary<string, string>>>? configurables { get; set; }

        public bool TryGetExternalConfig(Guid _guid, out Dictionary<string, Dictionary<string, string>>? _externalConfig)
        {
            if (configurables == null)
            {
                configurables = new();
            }
            // On a miss this returns false and outputs null. The dictionary stays non-null
            // afterwards, even when it was empty.
            return configurables.TryGetValue(_guid, out _externalConfig);
        }
        
        public void SetExternalConfig(Guid _guid, Dictionary<string, Dictionary<string, string>> _externalConfig)
        {
            if (configurables == null)
            {
                configurables = new();
            }
            // The indexer overwrites an existing entry for the same Guid, where Add would throw.
            configurables[_guid] = _externalConfig;
        }
        
        public void RemoveExternalConfig(Guid _guid)
        {
            if (configurables != null)
            {
                configurables.Remove(_guid);
            }
        }

        /// <summary>
        /// This value is only exposed through resourceVersion as its ToString text.
        /// </summary>
        private SerialiseVersion version = new(1,0);
        
    }

}
