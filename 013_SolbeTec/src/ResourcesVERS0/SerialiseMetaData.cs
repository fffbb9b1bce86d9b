/*
 * Pairs a type with the name and JSON converter used to serialise it. The factory methods use the
 * type's own Name when no name is passed, and fall back to the single shared DefaultConverter when
 * the converter is null.
 */
using Newtonsoft.Json;
using System;

namespace SolbeTec.Resources
{
	public class SerialiseMetaData
	{
		public Type type { get; protected set; }
		public string name { get; protected set; }
		public JsonConverter jsonConverter { get; protected set; }

		protected SerialiseMetaData(Type _type, string _name, JsonConverter _converter)
		{
			type = _type;
			name = _name;
			jsonConverter = _converter;
		}

		public static SerialiseMetaData Create<T>(string _name, JsonConverter _converter = null)
		{
			return new SerialiseMetaData(typeof(T), _name, _converter ?? DefaultConverter);
		}
		public static SerialiseMetaData Create(Type _type, JsonConverter _converter = null)
		{
			return new SerialiseMetaData(_type, _type.Name, _converter ?? DefaultConverter);
		}

		public static readonly ConverterBase DefaultConverter = new ConverterBase();
	}
}
