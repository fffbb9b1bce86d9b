/*
 * Plugin entry point that registers two command classes with the host and then initialises
 * PackageMan followed by the plugin package installer.
 */
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Plugins.PackageManager.ToolPackages;

namespace SolbeTec.Plugins.PackageManager;

public class EntryPoint : IPlugin
{
    public void Initialise(out List<PluginFunction> pluginCommands)
    {
        pluginCommands = [];
        
        // Both functions use the same "start_screen_ready" and "create" arguments and differ only
        // in name, description and type.
        pluginCommands.Add(new PluginFunction("package_man_commands", "start_screen_ready","Commands for the Package Manager", "create", typeof(PackageManCommands)));
        pluginCommands.Add(new PluginFunction("package_tool_locator_commands", "start_screen_ready","Commands for the Package Tool Locator", "create", typeof(PackageToolLocator)));
        
        PackageMan.Initialise();
        
        PluginPackageInstaller.Initialize();
    }

    public void Unload()
    {
    }

    public string Name => "PackageManager";
    /// <summary>
    /// This is never assigned, so it is always null.
    /// </summary>
    public string? FeatureFlag { get; }
}
