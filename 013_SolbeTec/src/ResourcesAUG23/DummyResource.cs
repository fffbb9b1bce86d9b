/*
 * Defines a placeholder resource that remembers only the path it was loaded from, and a
 * serialisable set of configuration tables keyed by GUID. The config set creates its dictionary on
 * first lookup or write, so callers need not initialise it.
 */
using System;
using System.Collections.Generic;

namespace SolbeTec.ResourcesAUG23
{
    public class DummyResource : ResourceBase
    {
        string originalPath;
        public string originalType;

        public override string GetPath(string _name = null)
        {
            return string.Empty;
        }

        public override bool HasOwnDirectory()
        {
            return false;
        }

        /// <summary>
        /// Stays null until Load has run, while GetPath always gives an empty string.
        /// </summary>
        public override string GetHostedFilePath()
        {
            return originalPath;
        }

        public override void Load(string _path, OnLoadSaveSuccess _onSuccess, OnLoadSaveUpdate _onUpdate, OnLoadSaveFailed _onFailed)
        {
            originalPath = _path;
            // Marks the loaded version as current before the base load runs.
            this.loadedVersion = this.version;

            base.Load(_path, _onSuccess, _onUpdate, _onFailed);
        }
    }

    [System.Runtime.Serialization.DataContract]
    public class GMExtensionConfigSet
    {
        private SerialiseVersion version = new SerialiseVersion(1, 0);

        /// <summary>
        /// Derived from the runtime type, so subclasses report their own name, and the empty setter
        /// discards incoming values. The large negative Order puts it ahead of properties with a
        /// higher Order in JSON.
        /// </summary>
        [System.Runtime.Serialization.DataMember, Newtonsoft.Json.JsonProperty(Order = -10540)]
        public string resourceType { get { return this.GetType().Name; } set { } }

        [System.Runtime.Serialization.DataMember]
        public string resourceVersion { get { return version.ToString(); } }


        /// <summary>
        /// Starts null and is keyed by GUID, then by two string levels.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Dictionary<System.Guid, Dictionary<string, Dictionary<string, string>>> configurables { get; set; }

        public bool TryGetExternalConfig(System.Guid _guid, out Dictionary<string, Dictionary<string, string>> _externalConfig)
        {
            if (configurables == null)
            {
                configurables = new Dictionary<Guid, Dictionary<string, Dictionary<string, string>>>();
            }

            return configurables.TryGetValue(_guid, out _externalConfig);
        }

        public void SetExternalConfig(System.Guid _guid, Dictionary<string, Dictionary<string, string>> _externalConfig)
        {
            if (configurables == null)
            {
                configurables = new Dictionary<Guid, Dictionary<string, Dictionary<string, string>>>();
            }

            // Indexer assignment replaces any existing entry for the GUID instead of throwing.
            configurables[_guid] = _externalConfig;
        }

        public void RemoveExternalConfig(Guid _guid)
        {
            // There is nothing to remove when the map was never created.
            if (configurables != null)
            {
                configurables.Remove(_guid);
            }
        }
    }
}
