using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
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

        /// <summary>The field of a read JSON object as a T (default when it is missing or of another kind).</summary>
        public static T ReadField<T>(Dictionary<string, object> _object, string _field)
        {
            if (_object == null || !_object.TryGetValue(_field, out object value) || value == null)
                return default(T);
            if (value is T typed)
                return typed;
            try
            {
                return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                return default(T);
            }
        }

        /// <summary>Writes the object (e.g. a preferences class) as indented JSON.</summary>
        public static string Serialize(object _data)
        {
            return JsonConvert.SerializeObject(_data, Formatting.Indented);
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

        /// <summary>The settings every 2.2 (MVC) model file is read and written with: dictionaries as Key/Value lists.</summary>
        public static DataContractJsonSerializerSettings GetCommonSerializerSettings()
        {
            return new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = false };
        }

        /// <summary>Reads _json as a _type data contract; on failure returns null with the reason in _error.</summary>
        public static object DeserializeType(string _json, Type _type, out string _error)
        {
            _error = null;
            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(_json)))
                    return new DataContractJsonSerializer(_type, GetCommonSerializerSettings()).ReadObject(stream);
            }
            catch (Exception e)
            {
                _error = e.Message;
                return null;
            }
        }

        /// <summary>Re-indents a JSON text (4 spaces) when _indent is set, else writes it compact.</summary>
        public static string FormatJson(string _json, bool _indent)
        {
            var writer = new StringWriter();
            using (var json = new JsonTextWriter(writer) { Formatting = _indent ? Formatting.Indented : Formatting.None, Indentation = 4 })
                JToken.Parse(_json).WriteTo(json);
            return writer.ToString();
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
