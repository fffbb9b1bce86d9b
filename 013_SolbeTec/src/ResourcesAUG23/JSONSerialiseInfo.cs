/*
 * Builds one shared Json.NET configuration the first time the class is used. It writes indented
 * output, replaces pre-built objects on read rather than merging into them, allows non-public
 * default constructors, and writes properties in a fixed order. Its converters are the distinct
 * converters taken from every SerialiseInfo entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace SolbeTec.ResourcesAUG23
{
    public static class JSONSerialiseInfo
    {
        public static readonly JsonSerializer DefaultSerialiser;
        public static readonly JsonSerializerSettings DefaultSettings;

        public const string VERSION_STAMP = "resourceVersion";
        public const string TYPENAME_STAMP = "resourceType";
        public const string ELEMENTNAME_STAMP = "elementType";

        static JSONSerialiseInfo()
        {
            DefaultSettings = new JsonSerializerSettings() {
                Formatting = Formatting.Indented,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                ContractResolver = new OrderedContractResolver()
            };

            DefaultSettings.Converters = SerialiseInfo.Infos.Values.Select((_info) => {
                return _info.jsonConverter;
            }).Distinct().ToList();

            DefaultSerialiser = JsonSerializer.CreateDefault(DefaultSettings);
        }
    }

    public class OrderedContractResolver : DefaultContractResolver 
    {
        #pragma warning disable 618
        protected override IList<JsonProperty> CreateProperties(Type _type, MemberSerialization _memberSerialisation)
        {
            // OrderBy is a stable sort, so the second call sorts by Order (a missing Order counts
            // as 0) and keeps alphabetical order within ties; for example a(none), b(-1), c(none)
            // come out as b, a, c.
            return base.CreateProperties(_type, _memberSerialisation).OrderBy(p => p.PropertyName).OrderBy(p=>p.Order ?? 0).ToList();
        }
    }
}
