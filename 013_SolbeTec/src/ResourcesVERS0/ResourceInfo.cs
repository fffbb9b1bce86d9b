/*
 * Builds the registry of serialisable resource types by scanning every loaded assembly for
 * provider classes found by a fixed type name, then attaches adapter types to the registered
 * entries. FindAllResources replaces the shared Infos table, so FindAllResourceAdapters must run
 * after it or its name lookups find nothing. SerialiseInfo holds that table keyed by name, and its
 * lookups return null for unknown or blank names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace SolbeTec.Resources
{
    public class ResourceInfo : SerialiseInfo
    {
        public static void FindAllResources()
        {
            SerialiseInfo.Infos = new Dictionary<string, SerialiseMetaData>();

            // Find all providers in every assembly...
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                try
                {
                    // CreateInstance returns null when the assembly has no type of that name, and
                    // the as-cast and null-conditional calls turn that into a skip.
                    var instance = assembly.CreateInstance("ResourceProviderVERS0");
                    var provider = instance as IProvideResources;
                    var resources = provider?.ProvidedResources()?.ToList();
                    if (resources != null)
                    {
                        foreach (var resource in resources)
                        {
                            // AddMetaData rejects duplicate names, so the first assembly to
                            // register a name keeps it.
                            SerialiseInfo.AddMetaData(resource);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure in one assembly breaks into an attached debugger, is logged, and
                    // the scan moves on to the next assembly.
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    Console.WriteLine(nameof(FindAllResources), e);
                }
            }
        }

        public static void FindAllResourceAdapters()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblies)
            {
                try
                {
                    var instance = assembly.CreateInstance("ResourceAdapterProvider");
                    var provider = instance as IProvideResourceAdapters;
                    var providedAdapters = provider?.ProvidedResourceAdapters();
                    if (providedAdapters != null)
                    {
                        // Item1's simple Name must match a registered entry that is a
                        // ResourceMetaData, otherwise that adapter type is silently dropped.
                        foreach (var adapter in providedAdapters)
                        {
                            (GetMetaData(adapter.Item1.Name) as ResourceMetaData)?.SetAdapterType(adapter.Item2);
                        }
                    }
                }
                catch (Exception e)
                {
                    if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
                    Console.WriteLine(nameof(FindAllResourceAdapters), e);
                }
            }
        }
    }

    ////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// Describes the information about all types of Resource available.
    /// 
    /// This class is exclusive to ResVER0 library system
    /// </summary>
    public class SerialiseInfo
    {
        #region Variable Declarations

        /// <summary>Describes information about everything in game_maker</summary>
        internal static Dictionary<string, SerialiseMetaData> Infos = new Dictionary<string, SerialiseMetaData>();

        #endregion

        #region Class Functions

        public static IEnumerator<string> Types()
        {
            return SerialiseInfo.Infos.Keys.GetEnumerator();
        }

        /// <summary>
        /// Dictionary value collections reflect later additions to the same table, but not a table
        /// replaced by FindAllResources.
        /// </summary>
        public static IEnumerable<SerialiseMetaData> MetaData()
        {
            return SerialiseInfo.Infos.Values;
        }

        public static SerialiseMetaData GetMetaData(string _type)
        {
            SerialiseMetaData returnValue = null;
            // Null, empty or whitespace names skip the lookup and give null, as an unknown name
            // does.
            if (!String.IsNullOrWhiteSpace(_type))
            {
                SerialiseInfo.Infos.TryGetValue(_type, out returnValue);
            }

            return returnValue;
        }

        public static SerialiseMetaData GetMetaData<T>()
        {
            // Looks up by the simple Name of T, not FullName, so T must be registered under
            // exactly that name.
            return GetMetaData(typeof(T).Name);
        }

        public static bool AddMetaData(SerialiseMetaData _md)
        {
            // On a duplicate name the existing entry is left untouched and the caller gets false.
            if (SerialiseInfo.Infos.ContainsKey(_md.name))
                return false;

            SerialiseInfo.Infos.Add(_md.name, _md);
            return true;
        }

        #endregion
    }
}
