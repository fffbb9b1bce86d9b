using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SolbeTec.ResourcesJUN23;

/// <summary>
/// Instrospects all assemblies in the current appdomain looking for 'serialisation providers'
/// (see relevant code in resource_deserialiser and analagous other deserialisers for more a more concrete idea of what a 'serialisation provider' is)
/// ability to find all the providers makes the process of serialisation/deserialisation more extendable across the project
/// (if this code didn't exist: code for deserialising a paticular type must always be accessed as an explicit call to the type currently being deserialised)
/// (foreach type x being deserialised: a function called x_deserialise() in ResourceInfo class must be written )
/// </summary>
public class ResourceInfo: SerialiseInfo
{

	public static void FindAllResources()
	{
		// Replaces the whole table, so any metadata added earlier is lost and must be added again.
		Infos = new Dictionary<string, SerialiseMetaData>();

		foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			try
			{
				// Each assembly can provide resources through a type named
				// "ResourceProviderJUN23"; assemblies without one give null and are skipped.
				var getter = assembly.CreateInstance("ResourceProviderJUN23") as IProvideResources;
				var md = getter?.ProvidedResources()?.ToList();

				if (md != null)
				{
					foreach (var r in md)
					{
						SerialiseInfo.AddMetaData(r);
					}
				}
			}
			catch (Exception exc)
			{
				Debugger.Break();
				System.Console.WriteLine("FindAllResources", exc);
			}
		}
	}

	public static void FindAllResourceAdapters()
	{
		foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			try
			{
				var getter = assembly.CreateInstance("ResourceAdapterProvider") as IProvideResourceAdapters;
				var ras = getter?.ProvidedResourceAdapters();
				if (ras is not null)
				{
					foreach (var adapter in ras)
					{
						(SerialiseInfo.GetMetaData(adapter.Item1.Name) as ResourceMetaData)?.SetAdapterType(adapter.Item2);
					}
				}
			}
			catch (Exception exc)
			{
				Debugger.Break();
				System.Console.WriteLine("FindAllResourceAdapters", exc);
			}
		}
	}
}


public class SerialiseInfo
{
	internal static Dictionary<string, SerialiseMetaData> Infos = new Dictionary<string, SerialiseMetaData>();
	public static IEnumerator<string> Types()
	{
		return Infos.Keys.GetEnumerator();
	}

	public static IEnumerable<SerialiseMetaData> MetaData()
	{
		return Infos.Values;
	}

	public static SerialiseMetaData GetMetaData(string _type)
	{
		SerialiseMetaData data = null;
		if (!string.IsNullOrWhiteSpace(_type))
			Infos.TryGetValue(_type, out data);
		return data;
	}

	public static SerialiseMetaData GetMetaData<T>()
	{
		return GetMetaData(typeof(T).Name);
	}

	public static bool AddMetaData(SerialiseMetaData _md)
	{
		// Names must be unique; the first provider to add a name keeps it and later duplicates
		// return false.
		if (Infos.ContainsKey(_md.name))
		{
			return false;
		}
		Infos.Add(_md.name, _md);
		return true;
	}
}
