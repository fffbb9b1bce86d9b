/*
 * Plugin entry point that registers one command opening the platform image generator module.
 */
using CorePlugins;
using CorePlugins.Attributes;
using System.Collections.Generic;

namespace SolbeTec.Plugins.PlatformImages
{
	public sealed class EntryPoint : IPlugin
	{
		/// <summary>
		/// The name of the plugin.
		/// </summary>
		public string Name
		{
			get
			{
				return "PlatformImages";
			}
		}

		/// <summary>
		/// Feature Flag Name
		/// </summary>
		public string FeatureFlag
		{
			get
			{
				return "";
			}
		}

		public void Initialise(out List<PluginFunction> pluginCommands)
		{
			pluginCommands = new List<PluginFunction>();

			// Registers "open_yy_image_generator" under "platform_image_generator" with a
			// description and "create", bound to PlatformImageGeneratorModule.
			pluginCommands.Add(new PluginFunction("open_yy_image_generator",
						   "platform_image_generator",
						   "Open the platform image generator",
						   "create",
							typeof(PlatformImageGeneratorModule)));
		}
		
		public void Unload()
		{
		}
	}
}
