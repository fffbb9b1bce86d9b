/*
 * Registers the ErrorParsing plugin with an empty feature flag and returns two commands, each
 * tying a command id and caption to a module type built through "create"; then it sets up each
 * module's preferences.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;

namespace SolbeTec.Plugins.ErrorParsing
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "ErrorParsing";
        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();
            pluginCommands.Add(new PluginFunction("yy_show_compile_errors", "show_compile_errors", "Show Compile Errors", "create", typeof(CompileErrorsModule)));
            pluginCommands.Add(new PluginFunction("yy_show_syntax_errors", "show_syntax_errors", "Show Syntax Errors", "create", typeof(SyntaxErrorsModule)));
            // The preferences are set up after the command list is built, so both modules have
            // their defaults before any command runs.
            CompileErrorsModule.InitialisePreferences();
            SyntaxErrorsModule.InitialisePreferences();
        }

        public void Unload()
        {
            return;
        }
    }
}
