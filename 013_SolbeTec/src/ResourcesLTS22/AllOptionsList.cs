/*
 * Lists, as module names, each concrete subclass of GMOptionsBase in every loaded assembly,
 * rescanning on each read of Modules.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SolbeTec.ResourcesLTS22
{
	public class AllOptionsList : ILicenseModulesSource
	{
		public IEnumerable<string> Modules => GetAllOptions();

		private List<string> GetAllOptions()
		{
			var List = new List<System.Type>();
			foreach (Assembly a in System.AppDomain.CurrentDomain.GetAssemblies())
			{
				var options =
					from type in a.GetTypes()
					where type.IsSubclassOf(typeof(GMOptionsBase)) && !type.IsAbstract
					select type;

				List.AddRange(options);
			}

			// Drops the first two characters, then every "Options": a type named GMWindowsOptions
			// yields Windows.
			var optionsList = List
				.Select(x => x.Name)
				.Select(x => x.Remove(0, 2))
				.Select(x => x.Replace("Options", ""))
				.ToList();


			return optionsList;
		}
	}
}
