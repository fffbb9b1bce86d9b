/*
 * Registers the package manager UI as a plugin. Initialise exposes two commands, points the
 * package manager's user-specified and automatic updaters at auto_updates.json in the install
 * folder, and binds a global shortcut that runs the open command. Unload tears the module down and
 * removes the shortcut.
 */
using System.Collections.Generic;
using System.IO;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.PackageManagerUI
{
    public sealed class PackageManagerEntryPoint : IPlugin
    {
        public string Name => "PackageManagerUI";

        public string FeatureFlag => null;

        private const string AutoUpdateFileName = "auto_updates.json";

        private Shortcut OpenShortcut { get; set; }
        private static string AutoUpdatePath => Path.Combine(PackageMan.InstallDir, AutoUpdateFileName);

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            pluginCommands = [];
            pluginCommands.Add(new PluginFunction(
                "yy_open_package_manager", "open_package_manager", "Opens package manager", "create", typeof(PackageManagerModule)));
            pluginCommands.Add(new PluginFunction(
                "yy_package_notifier", "ide_loaded", "starts package notifier", "create",
                typeof(PackageNotifierModule)));

            // One provider instance fills both PackageMan's provider slot and the automatic
            // updater, so both work from the same file path.
            var userUpdateProvider = new UserSpecifiedPackageUpdateProvider(AutoUpdatePath);
            PackageMan.UserSpecifiedPackageUpdateProvider = userUpdateProvider;
            PackageMan.UserPackageUpdater = new AutomaticPackageUpdater(userUpdateProvider);

            PackageManagerModule.PluginInitialised();

            OpenShortcut = new GlobalShortcut("PackageManagerUI.Open", () =>
            {
                Command.execute("yy_open_package_manager");
            });
            KeyboardShortcutManager.RegisterShortcut(OpenShortcut);
        }

        public void Unload()
        {
            PackageManagerModule.Unload();
            // The null check and reset let Unload run before Initialise, or run twice, without
            // unregistering the shortcut again.
            if (OpenShortcut != null)
            {
                KeyboardShortcutManager.UnregisterShortcut(OpenShortcut);
                OpenShortcut = null;
            }
        }
    }
}
