/*
 * Registers the Build plugin with the IDE and defines the machine-level preferences for the Cronus
 * build platform. When the IDE calls Initialise, it returns the list of build commands, binds the
 * Run, Debug, Clean and Package hotkeys to those commands, replaces the desktop's target selection
 * button with a TargetSelectButton, and finally swaps in a BuildMenu for the master menu bar's
 * build entry. Each hotkey goes through hx, which wraps a command name and arguments in an action,
 * and hw, which registers that action as a global shortcut.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using CorePlugins;
using CorePlugins.Attributes;
using SolbeTec.Graphics;
using static SolbeTec.IDE;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;
using SolbeTec.Core;
using SolbeTec.Core.Utils.Preferences;
using System.IO;
using SolbeTec.Plugins.PackageManager;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Under DataContract serialization only members marked DataMember are serialized, so emsdk_dir
    /// is the only property here that takes part in it.
    /// </summary>
    [DataContract]
    public class CronusPlatformPreferences
    {
        public const string GMRTDefaultPackageSubdirectory = "GMRT";

        /// <summary>
        /// Every preference key below is built from this prefix, so changing it moves all of them
        /// to new keys.
        /// </summary>
        public const string CronusPlatformPredIdPrefix = "machine.Cronus.";

        public const string CronusPlatformToolchainPath = $"{CronusPlatformPredIdPrefix}cronus_toolchain_path";
        public const string CronusPlatformBuildGraphPath = $"{CronusPlatformPredIdPrefix}cronus_build_graph_path";

        public const string CronusPlatformGenerator = $"{CronusPlatformPredIdPrefix}cronus_cmake_generator";
        public const string CronusPlatformGeneratorPath = $"{CronusPlatformPredIdPrefix}cronus_cmake_generator_path";
        public const string CronusCompilerVerbose = $"{CronusPlatformPredIdPrefix}cronus_compiler_verbose";
        public const string CronusCompilerBuildType = $"{CronusPlatformPredIdPrefix}cronus_compiler_build_type";
        public const string CronusCompilerBuildCMake = $"{CronusPlatformPredIdPrefix}cronus_compiler_build_cmake";

        public const string CronusPlatformMaxJobs = $"{CronusPlatformPredIdPrefix}cronus_max_jobs";

        public const string CronusWasmPrefix = $"{CronusPlatformPredIdPrefix}Wasm.";
        public const string CronusDevOnlyPlatformPredIdPrefix = $"machine.Cronus.Debug.";

        /// <summary>
        /// Property initialisers run before this body, so on a new instance the toolchain path
        /// starts empty and is always set to the GMRT folder under the package manager's install
        /// directory.
        /// </summary>
        public CronusPlatformPreferences()
        {
            if (string.IsNullOrEmpty(cronus_toolchain_path))
            {
                cronus_toolchain_path = Path.Join(PackageMan.InstallDir, GMRTDefaultPackageSubdirectory);
            }
        }

        [Prefs(CronusCompilerVerbose, 9,
            "Cronus additional verbosity",
            "Preferences_cronus_compiler_verbose")]
        public bool cronus_compiler_verbose { get; set; }

        [Prefs(CronusCompilerBuildCMake, 9,
            "Build CMake Project",
            "Preferences_cronus_build_cmake")]
        public bool cronus_build_cmake { get; set; }

        [Prefs(CronusPlatformMaxJobs, 0,
                    "Max Jobs ",
                    "Preferences_cronus_max_jobs",
                    Core.Utils.Preferences.ePrefType.text_int, 0, 16)]
        public int cronus_max_jobs { get; set; } = 0;


        [Prefs(CronusCompilerBuildType, "Build Type", null, 
                    Core.Utils.Preferences.ePrefType.combobox_string,"Debug","Release")]
        public string cronus_compiler_buildtype { get; set; } = "Release";

        [DataMember]
        [Prefs(CronusWasmPrefix + "emsdk_dir", 10,
                        "EMSDK Directory", "Preferences_operagx_sdk_dir", "operagx-yyc",
                        Core.Utils.Preferences.ePrefType.text_filename, "selectFolder")]
        public string emsdk_dir { get; set; }

        [Prefs(CronusPlatformToolchainPath, 0,
            "GMRT Path",
            "Preferences_cronus_toolchain_path",
            Core.Utils.Preferences.ePrefType.text_filename,"selectFolder")]
        public string cronus_toolchain_path { get; set; } = "";

        [Prefs(CronusPlatformBuildGraphPath, 0,
            "Build Graph Path",
            "Preferences_cronus_buildgraph_path",
            Core.Utils.Preferences.ePrefType.text_filename)]
        public string cronus_buildgraph_path { get; set; } = "";

        [Prefs(CronusPlatformGenerator, 7,
                    "CMake Generator",
                    "Preferences_cronus_generator",
                    Core.Utils.Preferences.ePrefType.text_multiline)]
        public string cronus_generator { get; set; } = "";

        [Prefs(CronusPlatformGeneratorPath, 8,
            "CMake Generator Path",
            "Preferences_cronus_generator_path",
            Core.Utils.Preferences.ePrefType.text_multiline)]
        public string cronus_generator_path { get; set; } = "";
    }


    public sealed class EntryPoint : IPlugin
    {
        public string Name
        {
            get { return "Build"; }
        }

        public string FeatureFlag
        {
            get { return ""; }
        }

        public void Initialise(out List<PluginFunction> pluginCommands)
        {
            // Create list for commands provided by this plugin.
            pluginCommands = new List<PluginFunction>();
            // Each entry pairs a command name with the type that handles it. Both run and debug
            // map to RunProgram; the debug shortcut tells them apart by passing an extra argument.
            pluginCommands.Add(new PluginFunction("yy_package_program", "package_program", "Run current program", "create", typeof(PackageProgram)));
            pluginCommands.Add(new PluginFunction("yy_run_program", "run_program", "Run current program", "create", typeof(RunProgram)));
            pluginCommands.Add(new PluginFunction("yy_debug_program", "debug_program", "Debug current program", "create", typeof(RunProgram)));
            pluginCommands.Add(new PluginFunction("yy_stop_program", "stop_program", "Stop the current program", "create", typeof(StopProgram)));
            pluginCommands.Add(new PluginFunction("yy_clean_program", "clean_program", "Clean the current program", "create", typeof(CleanProgram)));
            pluginCommands.Add(new PluginFunction("yy_build_progress", "build_started", "Report build progress", "create", typeof(BuildProgressModule)));

            // Setup global keyboard shortcuts for all.
            hx("Run", "run_program");
            // Calls the same run_program command as Run, adding "debug" as an argument.
            hx("Debug", "run_program", "debug");
            hx("Clean", "clean_program");
            hx("Package", "package_program");
            // Looks up the existing target selection button on the primary desktop's stack panel;
            // if it is absent, the replacement step is skipped.
            Button plc = WindowManager
                .GetDesktopDetails(Graphics.DesktopManager.PrimaryDesktop)
                .stackPanel.FindGadget<Button>("target_select_button");
            if (plc != null)
            {
                TargetSelectButton tsb = new TargetSelectButton();
                // The new button goes in at index 0 of the old button's parent before the old one
                // is removed, so it takes the same parent container.
                plc.parent.AddGadget(tsb, 0);
                plc.RemoveFromParent();
                plc.Destroy();
                // The layout ID is assigned only after the old button is destroyed, so the
                // replacement carries the ID of the button it replaces.
                tsb.LayoutID = new LayoutID("target_select_button");
                tsb.HookupCallbacks();
            }

            // The build menu is set up only after the plugin has reported itself initialised.
            Common.PluginInitialised();
            InitBuildMenu();
        }

        private void InitBuildMenu()
        {
            DesktopDetails desktop_details = WindowManager.GetDesktopDetails(WindowManager.MasterDesktopID);
            // Without chrome there is no master menu bar, so the build menu is left unchanged.
            if (desktop_details.HasChrome() == true)
            {
                MenuBar master_bar = desktop_details.MasterMenuBar;
                MenuBarEntry entry_file = master_bar.RetrieveBarEntry("bar_build");

                BuildMenu BM = new BuildMenu();
                // The existing bar_build entry is replaced in place by a BuildMenu.
                master_bar.ReplaceEntry(entry_file, BM);
            }

        }

        // Called before IDE shutdown.
        public void Unload()
        {
        }

        /// <summary>
        /// Wraps the action in a global shortcut under the hotkey name, registers it, and returns
        /// it to the caller.
        /// </summary>
        internal static KeyboardShortcuts.Shortcut hw(string hotkeyName, System.Action action)
        {
            KeyboardShortcuts.GlobalShortcut sc = new KeyboardShortcuts.GlobalShortcut(hotkeyName, action);
            KeyboardShortcuts.KeyboardShortcutManager.RegisterShortcut(sc);
            return sc;
        }

        internal static KeyboardShortcuts.Shortcut hx(string hotkeyName, string function, params object[] args)
        {
            // The closure captures the command name and arguments, so each press of the hotkey
            // runs Command.execute with the same values.
            System.Action action = () => { Command.execute(function, args); };
            return hw(hotkeyName, action);
        }
    }
}
