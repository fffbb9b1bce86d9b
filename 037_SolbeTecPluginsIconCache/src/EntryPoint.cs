using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.IconCache;

public sealed class EntryPoint : IPlugin
{
	public string Name => "IconCache";
	public string FeatureFlag => "";
	
	public void Initialise(out List<PluginFunction> pluginCommands)
	{
		// A fresh list is built on each call, so repeated initialisation never duplicates the
		// single command added below.
		pluginCommands = [];
		pluginCommands.Add(new PluginFunction("open_icon_cache", "ide_loaded", "Open the icon cache manager thing...", "create", typeof(IconCacheModule)));
	}

	/// <summary>
	/// This class holds no fields or state, so unloading has nothing to release.
	/// </summary>
	public void Unload() {}
}
