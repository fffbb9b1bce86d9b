/*
 * Registers the plugin's "Project Health Output" command and a Views menu entry, and on each
 * project load writes the project's file system status report to the ProjectHealth output stream.
 * Initialise registers the command, which is bound to ProjectHealthOutputWindow, then the window's
 * preferences, then the menu entry, then the project-load handler. Unload removes the menu entry
 * and the handler. OnProjectLoaded sets ProjectHealthOutputWindow.ClearOnOpen before opening the
 * window, so the window's Initialise can discard text left from an earlier project.
 */
using System.Collections.Generic;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;

namespace SolbeTec.Plugins.ProjectToolOutputWindow
{
    public sealed class EntryPoint : IPlugin
    {
        public string Name => "ProjectHealthOutputWindow";
        public string FeatureFlag => "";

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = new List<PluginFunction>
            {
                new PluginFunction("yy_popup_project_health_output", "popup_project_health_output", "Show Project Health Output", "create", typeof(ProjectHealthOutputWindow))
            };

            // Runs at plugin start, before any window exists, so the settings type is already
            // registered when the window's Initialise calls PreferencesManager.Get.
            ProjectHealthOutputWindow.InitialisePreferences();

            AddWindowMenuEntry();

            // load project status report into output window
            IDE.OnProjectLoaded.DoEveryTime(OnProjectLoaded);
        }

        static void AddWindowMenuEntry()
        {
            DesktopDetails masterDesktop = IDE.WindowManager.GetDesktopDetails(IDE.MasterDesktopID);

            // Without chrome, no entry is added, and RemoveWindowMenuEntry finds nothing to
            // remove.
            if (masterDesktop.HasChrome())
            {
                if (masterDesktop.MasterMenuBar.FindGadget("bar_views") is MenuBarEntry menu)
                {
                    var entry = menu.ContextMenu.AddLocalisedEntry("Project Health Output", 
                        () => Command.execute("popup_project_health_output"));
                    // RemoveWindowMenuEntry removes the entry by this same "ProjectHealthOutput"
                    // key, so the two strings must match.
                    entry.MenuEntryID = new LayoutID("ProjectHealthOutput");
                }
            }
        }

        static void RemoveWindowMenuEntry()
        {
            DesktopDetails masterDesktop = IDE.WindowManager.GetDesktopDetails(IDE.MasterDesktopID);

            if (masterDesktop.HasChrome())
            {
                if (masterDesktop.MasterMenuBar.FindGadget("bar_views") is MenuBarEntry menu)
                {
                    menu.ContextMenu.RemoveEntry("ProjectHealthOutput");
                }
            }
        }

        static void OnProjectLoaded(IDE.ProjectLoadedMessage projectLoadedMessage)
        {
            // Set on every load, even when the report is empty, so the next window initialisation
            // clears the old output.
            ProjectHealthOutputWindow.ClearOnOpen = true;

            GMProject theProject = projectLoadedMessage.Project;

            var projectStatus = theProject.GetFileSystemStatusReport().ToArray();

            // With an empty report the window is not opened and nothing is written; otherwise the
            // command runs first so the window is open before the heading and one line per status
            // are written.
            if (projectStatus.Length > 0)
            {
                // output all project status messages
                Command.execute("popup_project_health_output");
                StudioConsole.WriteLine(eOutputStream.ProjectHealth, theProject.name + " has the following issues:");
                foreach (var status in projectStatus)
                {
                    StudioConsole.WriteLine(eOutputStream.ProjectHealth, status);
                }
            }
            
        }

        public void Unload()
        {
            RemoveWindowMenuEntry();
            // Removes the same delegate that Initialise subscribed, so no handler stays registered
            // after the plugin unloads.
            IDE.OnProjectLoaded.Remove(OnProjectLoaded);
        }
    }
}
