/*
 * Lists the names of every concrete GMOptionsBase subclass found in the loaded assemblies, with
 * the first two characters and every "Options" removed from each name.
 */
using SolbeTec.Inspector23;

using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;



namespace SolbeTec.ResourcesNOV23
{
	public class AllOptionsList : ILicenseModulesSource
	{
		/// <summary>
		/// Assemblies are scanned again each time Modules is read.
		/// </summary>
		public IEnumerable<string> Modules => GetAllOptions();

		private List<string> GetAllOptions()
		{
			var types = new List<Type>();
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			
			foreach (Assembly assembly in assemblies)
			{
				IEnumerable<Type> AssemblyTypes = assembly.GetTypes().Where((Type type) => 
					type.IsSubclassOf(typeof(GMOptionsBase)) && 
					!type.IsAbstract);

				types.AddRange(AssemblyTypes);
			}

			// For example, a type named "XYAudioOptions" becomes "Audio".
			return types.Select(x => x.Name).Select(x => x.Remove(0, 2)).Select(x => x.Replace("Options", "")).ToList();
		}
	}
}
