/*
 * Fills the shared metadata registry by asking each loaded assembly for a provider object created
 * by type name. FindAllResources must run first, because FindAllResourceAdapters attaches each
 * adapter type to metadata already found by name. An assembly that throws is skipped after a
 * debugger break.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.ResourcesLTS22
{
	public class ResourceInfo : SerialiseInfo
	{
#region ResourceMetaData

		public static void FindAllResources()
		{
			// Replaces the whole registry, dropping anything registered before this call.
			Infos = new Dictionary<string, SerialiseMetaData>();
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				try
				{
					// Assembly.CreateInstance returns null when the assembly has no such type, so
					// the as cast and ?. skip assemblies with no provider.
					var metaData = (assembly.CreateInstance("ResourceProviderLTS22") as IProvideResources)?.ProvidedResources()?.ToList();
					if (metaData != null)
					{
						foreach (var md in metaData)
						{
							// AddMetaData ignores names already present, so when two assemblies
							// provide the same name, the first one scanned wins.
							AddMetaData(md);
						}
					}
				}
				catch (Exception e)
				{
					System.Diagnostics.Debugger.Break();
					System.Console.WriteLine("FindAllResources", e);
				}
			}
		}

		public static void FindAllResourceAdapters()
		{
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				try
				{
					var metaDataNames = (assembly.CreateInstance("ResourceAdapterProviderLTS22") as IProvideResourceAdapters)?.ProvidedResourceAdapters();
					if (metaDataNames != null)
					{
						foreach (var typeNameTuple in metaDataNames)
						{
							// Item1's short type name is the lookup key; an adapter for a resource
							// with no registered metadata is silently ignored.
							var metaData = GetMetaData(typeNameTuple.Item1.Name) as ResourceMetaData;
							metaData?.SetAdapterType(typeNameTuple.Item2);
						}
					}
				}
				catch (Exception e)
				{
					System.Diagnostics.Debugger.Break();
					System.Console.WriteLine("FindAllResourceAdapters",e);
				}
			}
		}
#endregion ResourceMetaData
	}
}
