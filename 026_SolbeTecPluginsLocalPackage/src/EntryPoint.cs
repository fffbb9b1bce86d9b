/*
 * Plugin entry point: Initialise registers one plugin function bound to LocalPackageModule and
 * tagged "ide_loaded" and "create". Unload does nothing.
 */
using CorePlugins;
using CorePlugins.Attributes;
using System.Collections.Generic;

namespace SolbeTec.Plugins.LocalPackage
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name
        {
            get { return "LocalPackage"; }
        }

        public string FeatureFlag
        {
            get { return ""; }
        }

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();
            pluginCommands.Add(new PluginFunction("yy_local_package_module", "ide_loaded", "Open local package module", "create", typeof(LocalPackageModule)));

            // Runs here so CertificateSettings is loaded before the exporter reads it.
            LocalPackageModule.PluginInitialised();
        }

        public void Unload()
        {
        }
    }
}
