using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolbeTec.Core.Utils.FileAPI
{
    /// <summary>
    /// JSON reading and writing for the file system's ReadJSON/WriteJSON (no file declares it;
    /// written from its callers): objects come back as dictionaries, arrays as lists, values as
    /// their plain .NET types.
    /// </summary>
    public static class JsonHelper
    {
        public static Dictionary<string, object> DeserializeObject(string _json)
        {
            return ToPlain(JObject.Parse(_json)) as Dictionary<string, object>;
        }

        /// <summary>Writes _data as JSON; null members are left out when _ignoreNulls is set.</summary>
        public static string SerializeObject(object _data, bool _ignoreNulls, bool _indent)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = _ignoreNulls ? NullValueHandling.Ignore : NullValueHandling.Include,
                Formatting = _indent ? Formatting.Indented : Formatting.None,
            };
            return JsonConvert.SerializeObject(_data, settings);
        }

        private static object ToPlain(JToken _token)
        {
            switch (_token)
            {
                case JObject o:
                    return o.Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                case JArray a:
                    return a.Select(ToPlain).ToList();
                case JValue v:
                    return v.Value;
                default:
                    return null;
            }
        }
    }
}
