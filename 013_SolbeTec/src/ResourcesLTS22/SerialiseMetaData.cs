/*
 * Describes how one type is serialised: the type, the name it is stored under and the JSON
 * converter to use. Instances come only from the Create factories or from subclasses, because the
 * constructor is protected.
 */
using Newtonsoft.Json;

namespace SolbeTec.ResourcesLTS22
{
    public class SerialiseMetaData
    {
        public static readonly ConverterBase DefaultConverter = new ConverterBase();

        public System.Type type { get; protected set; }
        public string name { get; protected set; }
        public JsonConverter jsonConverter { get; protected set; }

        protected SerialiseMetaData(System.Type _type, string _name, JsonConverter _converter)
        {
            type = _type;
            name = _name;
            jsonConverter = _converter;
        }

        public static SerialiseMetaData Create<T>(string _name, JsonConverter _converter = null)
        {
            // A null converter falls back to the shared DefaultConverter; the Type overload below
            // uses the type's own Name instead of a given name.
            return new SerialiseMetaData(typeof(T), _name, _converter ?? DefaultConverter);
        }

        public static SerialiseMetaData Create(System.Type _type, JsonConverter _converter = null)
        {
            return new SerialiseMetaData(_type, _type.Name, _converter ?? DefaultConverter);
        }
    }
}
