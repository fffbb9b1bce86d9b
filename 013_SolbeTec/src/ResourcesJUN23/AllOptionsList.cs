/*
 * Collects the names of all concrete GMOptionsBase subclasses in every assembly loaded into the
 * current AppDomain and exposes them as Modules. The scan reruns on each read of Modules, so
 * assemblies loaded later are picked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SolbeTec.ResourcesJUN23
{
    public class AllOptionsList: ILicenseModulesSource
    {
        public IEnumerable<string> Modules
        {
            get
            {
                return GetAllOptions();
            }
        }

        private List<string> GetAllOptions()
        {
            //search through all assemblys for options types
            List<Type> optionTypes = new List<Type>();
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in loadedAssemblies)
            {
                var options = assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(GMOptionsBase)) && !type.IsAbstract);
                optionTypes.AddRange(options);
            }

            // Each type name loses its first two characters and then every occurrence of
            // "Options": a type named XYAudioOptions becomes Audio.
            return optionTypes.Select(x => x.Name).Select(x => x.Remove(0, 2)).Select(x => x.Replace("Options", "")).ToList();
        }
    }
}
