using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SolbeTec.Resources
{
    /// <summary>
    /// Pass the 'AllOptionsList' wherever you need an 'ILicenseModulesSource'
    /// </summary>
    public class AllOptionsList : ILicenseModulesSource
    {
        /// <summary>
        /// Rescans every loaded assembly on each read, so nothing is cached.
        /// </summary>
        public IEnumerable<string> Modules { get { return GetAllOptions(); } }

        /// <summary>
        /// Get a list of all options classes.
        /// </summary>
        /// <returns></returns>
        private List<string> GetAllOptions()
        {
            var modules = new List<Type>();

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                
                // Types that cannot be loaded (e.g. a missing dependency) are skipped.
                Type[] assemblyTypes;
                try
                {
                    assemblyTypes = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    assemblyTypes = e.Types.Where(t => t != null).ToArray();
                }
                var names = from types in assemblyTypes
               where types.IsSubclassOf(typeof(GMOptionsBase)) && types.IsAbstract == false
               select types;

                modules.AddRange(names);
            }

            // Drops the first two characters of each type name and every "Options" substring. A
            // name shorter than two characters throws.
            return modules.Select(x => x.Name).Select(x => x.Remove(0, 2)).Select(x => x.Replace("Options", "")).ToList();
        }       
                
        
    }
}
