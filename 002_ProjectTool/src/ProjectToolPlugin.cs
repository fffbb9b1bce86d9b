/*
 * Registers the project tool with the host. Initialise returns a single command,
 * "open_project_tool", which creates a ProjectTool. It then registers the preferences type and
 * calls Load. Load adds menu entries on the master desktop that run commands by name, and Unload
 * removes them again by caption. A licence change triggers Unload followed by Load, so the menus
 * are rebuilt rather than given a second copy of each entry.
 */
using System.Collections.Generic;
using CorePlugins;
using SolbeTec;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.Plugins;
using Attrib = CorePlugins.Attributes;
using CORE = SolbeTec.Core.Utils.Preferences;

namespace ProjectTool
{
    /// <summary>
    /// Provides a calln to the Project Tool for Project Conversions and Testing
    /// </summary>
    public class ProjectToolPlugin : IPlugin
    {
        public string Name
        {
            get { return "ProjectToolPopup"; }
        }

        public string FeatureFlag
        {
            get { return ""; }
        }


        public void Initialise(out List<Attrib.PluginFunction> pluginCommands)
        {
            pluginCommands = new List<Attrib.PluginFunction>();
            // This command name is the one the tools menu entry in Load executes, so the two
            // strings must stay equal.
            pluginCommands.Add(new Attrib.PluginFunction("open_project_tool", "", "Open the project tool", "create", typeof(ProjectTool)));

            PreferencesManager.Register(typeof(ProjectToolPreferences));

            // Reload when the licence changes.
            IDE.OnLicenseChanged.DoEveryTime(delegate ()
            {
                Unload();
                Load();
            });

            Load();
        }

        public void Load()
        {
            CORE.PreferencesManager.Register(typeof(ProjectToolPreferences));

            DesktopDetails details = IDE.WindowManager.GetDesktopDetails(IDE.MasterDesktopID);
            // Without chrome there is no master menu bar to use, so nothing is added; Unload skips
            // removal in the same case.
            if (details.HasChrome())
            {
                MenuBar menuBar = details.MasterMenuBar;

                // If the menu is missing it is skipped silently, and the entry simply does not
                // appear.
                MenuBarEntry menuBarTools = menuBar.FindGadget("bar_tools", true) as MenuBarEntry;
                if (menuBarTools != null)
                {
                    menuBarTools.ContextMenu.AddLocalisedEntry("Project Tool", delegate { Command.execute("open_project_tool"); 
                    }).MenuEntryID = new SolbeTec.GUI.LayoutID("ProjectTool");
                };

                MenuBarEntry menuBarViews = menuBar.FindGadget("bar_views", true) as MenuBarEntry;
                if (menuBarViews != null)
                {
                    // The command named here is not among those returned by Initialise; this
                    // plugin only executes it by name.
                    menuBarViews.ContextMenu.AddLocalisedEntry("Project Tool Output", delegate { Command.execute("popup_project_tool_output"); 
                    }).MenuEntryID = new SolbeTec.GUI.LayoutID("ProjectToolOutput");
                };
            }
        }

        public void Unload()
        {
            // unregister ourselves from the preferences manager. Do this in reverse order by convention.
            CORE.PreferencesManager.Unregister(typeof(ProjectToolPreferences));

            DesktopDetails details = IDE.WindowManager.GetDesktopDetails(IDE.MasterDesktopID);

            if (details.HasChrome())
            {
                MenuBar menuBar = details.MasterMenuBar;

                // Entries are removed by caption, so these captions must match the ones passed to
                // AddLocalisedEntry in Load.
                MenuBarEntry menuBarTools = menuBar.FindGadget("bar_tools", true) as MenuBarEntry;
                if (menuBarTools != null)
                    menuBarTools.ContextMenu.RemoveEntry("Project Tool");

                MenuBarEntry menuBarViews = menuBar.FindGadget("bar_views", true) as MenuBarEntry;
                if (menuBarViews != null)
                    menuBarViews.ContextMenu.RemoveEntry("Project Tool Output");
            }
        }
    }
}
