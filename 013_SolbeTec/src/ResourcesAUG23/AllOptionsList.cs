/*
 * Builds the module name list by scanning every loaded assembly for concrete subclasses of
 * GMOptionsBase and shortening each type name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SolbeTec.ResourcesAUG23
{
	public class AllOptionsList : ILicenseModulesSource
	{
		/// <summary>
		/// Each read rescans the assemblies.
		/// </summary>
		public IEnumerable<string> Modules => GetAllOptions();
		
		private List<string> GetAllOptions()
		{
			var interfaces = new List<Type>();
			
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				var optionTypes = assembly.GetTypes().Where(type => type.IsSubclassOf(typeof (GMOptionsBase)) && !type.IsAbstract);
				interfaces.AddRange(optionTypes);
			}

			// Drops the first two characters, then every "Options", so GMAudioOptions becomes
			// Audio.
			return interfaces.Select(x => x.Name).Select(x => x.Remove(0, 2)).Select(x => x.Replace("Options","")).ToList();
		}
	}
}
