/*
 * Holds a single registry that maps a metadata name to its serialisation metadata. Lookups return
 * null instead of throwing, and a name can only be added once.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Concurrent;

namespace SolbeTec.ResourcesLTS22
{
	public class SerialiseInfo
	{
		internal static Dictionary<string, SerialiseMetaData> Infos = new Dictionary<string, SerialiseMetaData>();
		/// <summary>
		/// The enumerator becomes invalid once Infos is modified or replaced, for example by
		/// FindAllResources.
		/// </summary>
		public static IEnumerator<string> Types()
		{
			return Infos.Keys.GetEnumerator();
		}

		public static IEnumerable<SerialiseMetaData> MetaData()
		{
			return Infos.Values;
		}

		/// <summary>
		/// Returns null for a null or blank name as well as for an unknown one.
		/// </summary>
		public static SerialiseMetaData GetMetaData(string _type)
		{
			SerialiseMetaData info = null;
			if(!string.IsNullOrWhiteSpace(_type))
				Infos.TryGetValue(_type, out info);
			return info;
		}

		/// <summary>
		/// Uses the short type name without its namespace, so two types with the same name map to
		/// the same entry.
		/// </summary>
		public static SerialiseMetaData GetMetaData<T>()
		{
			return GetMetaData(typeof(T).Name);
		}

		public static bool AddMetaData(SerialiseMetaData _md)
		{

			// A duplicate name returns false and keeps the entry already registered.
			if (Infos.ContainsKey(_md.name))
				return false;
			Infos.Add(_md.name, _md);
			return true;
		}
	}
}
