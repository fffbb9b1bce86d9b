/*
 * Plugin entry point that registers no commands and, when initialised, loads the startup package
 * list and starts installing any missing packages in the background.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.InstallPackageCollection
{
	/// <summary> The entry point into this CPP </summary>
	public class EntryPoint : IPlugin
	{
		public void Initialise (out List <PluginFunction> pluginCommands)
		{
			pluginCommands = new List <PluginFunction>();
        
			StartupPackages.InstallStartupPackages(StartupPackages.GetPackagesToFindOnStartup());
		}

		public void Unload ()
		{
			return;
		}

		public string Name { 
			get {
				return "InstallPackageCollection";
			}
		}

		public string FeatureFlag { get; }
	}

}
