using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// The IDE's Build menu as the build plugin provides it (no file declares the class; written from its callers):
    /// run, debug, stop, clean and create the executable of the current target, each entry running the plugin's
    /// command.
    /// </summary>
    public class BuildMenu : MenuBarEntry
    {
        public BuildMenu()
        {
            LayoutID = new LayoutID("bar_build");
            LocalisedLabel = "Menu_Build";
            AddEntry("build_run", "Menu_Build_Run", "run_program");
            AddEntry("build_debug", "Menu_Build_Debug", "run_program", "debug");
            AddEntry("build_stop", "Menu_Build_Stop", "stop_program");
            AddEntry("build_clean", "Menu_Build_Clean", "clean_program");
            AddEntry("build_package", "Menu_Build_CreateExecutable", "package_program");
        }

        private void AddEntry(string _name, string _label, string _command, params object[] _args)
        {
            var entry = new MenuEntry { LayoutID = new LayoutID(_name), LocalisedLabel = _label, ClickCommand = _command };
            entry.OnClick.DoEveryTime(() => Command.execute(_command, _args));
            AddGadget(entry);
        }
    }
}
