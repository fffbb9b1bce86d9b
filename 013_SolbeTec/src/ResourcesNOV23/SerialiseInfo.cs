/*
 * Holds a process-wide registry of serialisation metadata keyed by name. ResourceInfo fills it
 * from a ResourceProviderNOV23 instance in each loaded assembly. It then attaches adapter types
 * from any ResourceAdapterProvider to the metadata of matching resource types, so FindAllResources
 * must run before FindAllResourceAdapters.
 */
using SolbeTec.ResourcesNOV23;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SolbeTec.ResourcesNOV23;

public class SerialiseInfo
{
    public static IEnumerator<string> Types()
    {
        return Infos.Keys.GetEnumerator();
    }

    public static IEnumerable<SerialiseMetaData> MetaData()
    {
        return Infos.Values;
    }

    /// <summary>
    /// Get the serialisation meta data given a type
    /// </summary>
    /// <param name="_type">Resource Type</param>
    /// <returns>Meta data for resource</returns>
    public static SerialiseMetaData GetMetaData(string _type)
    {
        SerialiseMetaData result = null;
        // A null, empty or whitespace name returns null without a lookup; unknown names also
        // return null.
        if (!string.IsNullOrWhiteSpace(_type))
        {
            Infos.TryGetValue(_type, out result);
        }
        return result;
    }

    public static SerialiseMetaData GetMetaData<T>()
    {
        // Uses the short type name, so metadata must be registered under typeof(T).Name without
        // its namespace.
        return GetMetaData(typeof (T).Name);
    }

    public static bool AddMetaData(SerialiseMetaData _md)
    {
        // The first metadata registered under a name is kept, and later ones are rejected with
        // false.
        if (Infos.ContainsKey(_md.name))
        {
            return false;
        }
        Infos.Add(_md.name, _md);

        return true;
    }

    internal static Dictionary<string, SerialiseMetaData> Infos = new Dictionary<string, SerialiseMetaData>();
}

public class ResourceInfo : SerialiseInfo
{
    public static void FindAllResources()
    {
        // Replaces the dictionary and discards earlier entries, including any adapter types
        // already set on them.
        Infos = new Dictionary<string, SerialiseMetaData>();

        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (Assembly assemblyDLL in assemblies)
        {
            // Exceptions are caught per assembly, so one failing provider does not stop the scan
            // of the rest.
            try
            {
                // Assembly.CreateInstance returns null when the assembly has no such type, so
                // those assemblies add nothing.
                var provider = assemblyDLL.CreateInstance("ResourceProviderNOV23") as IProvideResources;
                var providedResources = provider?.ProvidedResources()?.ToList();
                if (providedResources != null)
                {
                    foreach (SerialiseMetaData md in providedResources)
                    {
                        AddMetaData(md);
                    }
                }
            }
            catch(Exception e)
            {
                System.Diagnostics.Debugger.Break();
                Console.WriteLine("FindAllResources", e);
            }
        }
    }

    public static void FindAllResourceAdapters()
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach (Assembly assemblyDLL in assemblies)
        {
            try
            {
                var provider = assemblyDLL.CreateInstance("ResourceAdapterProvider") as IProvideResourceAdapters;
                var providedResources = provider?.ProvidedResourceAdapters();
                if (providedResources != null)
                {
                    foreach (var pair in providedResources)
                    {
                        // Adapters are matched by the short name of the resource type; pairs whose
                        // metadata is missing or is not ResourceMetaData are skipped.
                        var md = GetMetaData(pair.Item1.Name) as ResourceMetaData;
                        md?.SetAdapterType(pair.Item2);
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debugger.Break();
                Console.WriteLine("FindAllResourceAdapters", e);
            }
        }
    }
}
