using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.FunctionArgsChecker;

/// <summary>
/// Following function is called by YYIDE upon loading the assembly.
/// </summary>
public sealed class EntryPoint : IPlugin
{
    public string Name => "FunctionArgsChecker";
    public string FeatureFlag => "";

    public void Initialise(out List<PluginFunction> pluginCommands)
    {
        // The typeid string is kept as spelled; it identifies the command, so changing it changes
        // the registered id.
        pluginCommands = new List<PluginFunction>
        {
            new (
                "yy_function_args_not_fonud",                 // typeid
                "ide_loaded",                      // event
                "Start the PluginFunction arguments not found module",// name
                "create",                          // action
                typeof(FunctionArgsNotFoundModule))   // args - PluginFunction type, class etc
        };
    }

    public void Unload()
    {
    }
}
