using System.Collections.Generic;

using CorePlugins.Attributes;

namespace SolbeTec.Plugins.SourceControlOutputWindow
{
    /// <summary>
    /// Module that holds the commands for opening and configuring the source control output window
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1052:Static holder types should be Static or NotInheritable", Justification = "As per DevReviewer")]
    public sealed class EntryPoint : CorePlugins.IPlugin
    {
        public string Name
        {
            get { return "SourceControlOutputWindow"; }
        }

        /// <summary>
        /// An empty flag ties this plugin to no feature flag.
        /// </summary>
        public string FeatureFlag
        {
            get { return ""; }
        }

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            /* Only need to construct the UI class for the OutputWindow if the IDE is open.
               So, it's all handled by the Open command */
            pluginCommands = new List<PluginFunction>();

            // The window class is only named here, so it is built only when the open command runs;
            // the open command id is also the layout key used when saving.
            pluginCommands.Add(new PluginFunction("yy_open_sc_output_panel", "open_sc_output_panel", "Open Source Control Output", "create", typeof(SourceControlOutputWindow)));

            // Preferences are registered at load so the text style setting exists before any
            // window is opened.
            SourceControlOutputWindow.InitialisePreferences();
        }

        public void Unload()
        {
            
        }
    }
}
