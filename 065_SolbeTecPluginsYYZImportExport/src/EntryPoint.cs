/*
 * Registers the YYZ plugin with the host. It reports its name and an empty feature flag, and on
 * Initialise hands back two commands: one to import a YYZ archive and one to export the project to
 * YYZ, each bound to its own module type.
 */
using System.Collections.Generic;
using System.IO.Compression;
using SolbeTec;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.GUI;
using Core.CoreOS.FileAPI;
using SolbeTec.Core.Utils;
using SolbeTec.Resources;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Resources;
using System.Collections.Immutable;
using SolbeTec.Core.Utils.SourceControl;
using SolbeTec.Core;
using Microsoft.Win32;

namespace SolbeTec.Plugins.YYZImportExport
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name
        {
            get
            {
                return "YYZImportExport";
            }

        }

        public string FeatureFlag
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// The list is created fresh on each call and holds exactly the two entries added below, so
        /// any earlier list the caller passed is replaced.
        /// </summary>
        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>();
            pluginCommands.Add(new PluginFunction("open_yyz_importer", "import_yyz_archive", "Import the specified YYZ archive.", "create", typeof(YYZImporterModule) ));
            pluginCommands.Add(new PluginFunction("yy_export_yyz_project", "menu_export_yyz_project", "Export to YYZ", "create", typeof(YYZExporterModule) ));
        }
        
        /// <summary>
        /// Initialise takes no resources to hold, so unloading has nothing to release.
        /// </summary>
        public void Unload()
        {
        }
    }
}
