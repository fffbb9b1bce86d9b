/*
 * Modifier that stores a link to a destination resource, which ResourceLinkConverter reads and
 * writes, next to constant name, description and icon strings. Its JSON methods save, load,
 * upgrade and compare the object under JSONSerialiseInfo.DefaultSettings.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using GMSCLibrary23;
using SolbeTec.ResourcesAUG23.FastSerialisation;

namespace SolbeTec.ResourcesAUG23
{
    [DataContract]
    public class LinkModifier : IModifier
    {
        /// <summary>
        /// Json.NET orders members by ascending Order, and unordered members count as -1, so these
        /// two fields are written first.
        /// </summary>
        [DataMember, JsonProperty(Order = -10540)]
        public string resourceType
        {
            get
            {
                return GetType().Name;
            }
            set
            {
                // do nothing as resource type is the code generating class type
            }
        }
        [DataMember, JsonProperty(Order = -10539)]
        public string resourceVersion
        {
            get
            {
                return version.ToString();
            }
        }
        public SerialiseVersion loadedVersion { get; set; }

        /// <summary>
        /// ResourceLinkConverter handles this on both save and load. The value is null until
        /// something assigns it.
        /// </summary>
        [DataMember, GMSCSymbolicLink(typeof(ResourceSymbolicLink))]
        [JsonConverter(typeof(ResourceLinkConverter))]
        public ResourceBase DestinationId { get; set; }

        public string LocalisedName { get { return "Tag_TrackLink_Name"; } }
        public string LocalisedDescription { get { return "Tag_TrackLink_Description"; } }
        public string Icon { get { return "DopeSheet/icon_link_track.png"; } }
        public bool Vectorized { get { return false; } }
        /// <summary>
        /// Copies the reference only, so the clone points at the same ResourceBase object, not a
        /// duplicate.
        /// </summary>
        public IModifier DeepClone()
        {
            return new LinkModifier() { DestinationId = this.DestinationId };
        }

        private SerialiseVersion version = new SerialiseVersion(1, 0);

        public string Serialise()
        {
            return JsonConvert.SerializeObject(this, JSONSerialiseInfo.DefaultSettings);
        }

        public object Deserialise(string _object)
        {
            // The typed overload builds a new LinkModifier and leaves this one unchanged.
            return JsonConvert.DeserializeObject<LinkModifier>(_object, JSONSerialiseInfo.DefaultSettings);
        }

        /// <summary>
        /// Populate this object from a string
        /// </summary>
        /// <param name="_object"></param>
        /// <returns></returns>
        public bool Populate(string _object)
        {
            try
            {
                // Failures go to MessageIO.ShowError and come back as false instead of an
                // exception.
                JsonConvert.PopulateObject(_object, this, JSONSerialiseInfo.DefaultSettings);
            }
            catch (Exception e)
            {
                MessageIO.ShowError(e.Message);
                return false;
            }

            return true;
        }

        public string Upgrade(string _object)
        {
            // Invalid JSON makes JObject.Parse throw, and nothing catches it here. No fields
            // change for this version.
            JObject jtemp = JObject.Parse(_object);

            // write out again with the latest defaults
            return JsonConvert.SerializeObject(jtemp, JSONSerialiseInfo.DefaultSettings);
        }

        public bool Verify(string _object)
        {
            // Exact text comparison, which includes however ResourceLinkConverter writes
            // DestinationId.
            string obj = this.Serialise();
            return _object == obj;
        }
    }
}
