using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace SolbeTec.ResourcesLTS22
{
    /// <summary>
    /// Per-file settings for one extension, keyed by each file's guid.
    /// </summary>
    [DataContract]
    public class GMExtensionConfigSet
    {
        #region Variables

        SerialiseVersion version = new SerialiseVersion(1, 0);

        #endregion

        #region Accessors

        [DataMember]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public GMExtension extensionId { get; set; }

        [DataMember]
        public string resourceVersion => version.ToString();

        [DataMember]
        public string resourceType => GetType().Name;

        /// <summary>
        /// Contains configuration values of the extension file/function's guid as key to a map
        /// of configurable id->value. Rather than worrying about configurables existing or not
        /// when a file is changed, this instead records anything the user sets and applies these on a per-file basis.
        /// This means that if a file is changed such that the user-configured variables aren't needed, they
        /// don't need to be regurgitated on load, nor do they remain in the file if resaved.
        /// Doubly-nested map because each extension file can have it's own unique configurables.
        /// </summary>
        [DataMember]
        public Dictionary<Guid, Dictionary<string, Dictionary<string, string>>> configurables { get; set; }

        #endregion

        #region Constructor

        public GMExtensionConfigSet()
        {

        }

        #endregion

        #region Operations

        /// <summary>
        /// Retrieves the map of configurables on a given file. The key is the type of configurable
        /// (e.g. inserting preprocessor definitions vs attributes) and the value is the data
        /// to be applied e.g. name of the attribute, value to replace '%name%' with.
        /// </summary>
        /// <param name="_guid"></param>
        /// <param name="_externalConfig"></param>
        /// <returns></returns>
        public bool TryGetExternalConfig(Guid _guid, out Dictionary<string, Dictionary<string, string>> _externalConfig)
        {
            // The map is created on demand, so a null map reads as empty rather than throwing.
            if (configurables == null)
                configurables = new Dictionary<Guid, Dictionary<string, Dictionary<string, string>>>();

            return configurables.TryGetValue(_guid, out _externalConfig);
        }
        
        public void SetExternalConfig(Guid _guid, Dictionary<string, Dictionary<string, string>> _externalConfig)
        {
            if (configurables == null)
                configurables = new Dictionary<Guid, Dictionary<string, Dictionary<string, string>>>();

            configurables[_guid] = _externalConfig;
        }

        public void RemoveExternalConfig(Guid _guid)
        {
            // Removing a guid that is missing, or removing from a null map, does nothing.
            if (configurables != null)
                configurables.Remove(_guid);
        }

        #endregion
    }
}
