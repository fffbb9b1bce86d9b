/*
 * Provides a settings panel whose open button launches the Switch2 SDK's AuthoringEditor.exe on
 * the project's application.nmeta. Initialise stores the options resource and picks a layout by
 * operating system, and onLayoutCreated wires the button to onOpen. When the project nmeta is
 * missing, onOpen first creates it. It copies from the project's own nmeta setting with its listed
 * companion files, or else from the runner default plus icon.bmp. It then records the new path on
 * the options, checks the tool and starts it. GetSettings reports the nmeta path from the same
 * options object.
 */
using Core.CoreOS.FileAPI;
using System.Collections.Generic;
using System.Diagnostics;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.Plugins;
using SolbeTec.Resources;
using SolbeTec.User;

namespace SolbeTec.GUI.Gadgets.Settings
{
    /// <summary>
    /// Settings gadget interface for Switch 2
    /// </summary>
    [SettingsGadget(ePrefType.switch_authoring_editor)]
    public class Switch2AuthoringEditorGadget : Grid, ISettingsGadget
    {
        //! demangle settings gadget input interface
        public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;

        /// <summary>
        /// The ref-returning properties hand out the stored structs themselves, so subscribers
        /// attach to these fields rather than to copies.
        /// </summary>
        public ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;

        private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();

        private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

        /// <summary>
        /// Pref object ready for loading/saving
        /// </summary>
        private Preference m_pref;

        /// <summary>
        /// Options resource from Initialise. onOpen only acts when it is a GMSwitch2Options and
        /// otherwise returns at once.
        /// </summary>
        GMOptionsBase mSwitch2OptionsId;

        //! demangle settings gadget input interface
        public virtual void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
        {
            m_pref = _pref;
            mSwitch2OptionsId = _optionsResourceID;
            OnRender.DoEveryTime(this.RenderContent);
            OnLayoutCreated.DoEveryTime(this.onLayoutCreated);

            StyleName = "settings_switch_authoring_editor";
            // Non-Windows hosts get the invalid-platform layout, and the style name set above
            // applies on both paths.
            if (global::Core.CoreOS.System.Platform.OSType != global::Core.CoreOS.OSType.Windows)
            {
                AddLayout(SolbeTec.GUI.Layout.LayoutManager.RetrieveLayout(SolbeTec.GUI.Layout.LayoutManager.RetrieveLayoutID("settings_layout_switch_authoring_editor_invalid_platform")));
            }
            else
            {
                AddLayout(SolbeTec.GUI.Layout.LayoutManager.RetrieveLayout(SolbeTec.GUI.Layout.LayoutManager.RetrieveLayoutID("settings_layout_switch2_authoring_editor")));
            }
            LayoutCreated();
        }

        void onLayoutCreated()
        {
            Button openbtn = FindGadget<Button>("open");
            // A layout without an "open" button leaves nothing wired.
            if(openbtn != null)
            {
                openbtn.OnButtonClick.DoEveryTime(onOpen);
            }
        }

        void onOpen()
        {
            var options = mSwitch2OptionsId as Resources.GMSwitch2Options;
            if (options == null)
            {
                return;
            }

            // The path may still hold macros; it is expanded for the existence check and just
            // before launch, while the copy steps below use it raw.
            string nmet = options.GetConfigFilePath("application.nmeta");
            string aetool = FileAPIPath.Combine(PreferencesManager.Get<string>("machine.Platform Settings.Switch2.sdk_dir"), "Tools", "AuthoringEditor", "AuthoringEditor.exe");

            // Seeding only runs when the expanded project nmeta is missing. Once it has been
            // copied, later clicks go straight to the tool check.
            if (!FileIO.CheckFileExists(MacroExpansion.Expand(nmet)))
            {
                bool valid_option = true;
                //No nmeta file, then check whether the explicit default nmeta file exists
                string some_nmeta = options.option_switch2_project_nmeta;
                // The stored setting is checked as it is, while the runner default below is
                // expanded first. If the setting names no existing file, valid_option becomes
                // false and the default is used.
                if (!FileIO.CheckFileExists(some_nmeta))
                {
                    //!!! Hard Coded - our default nmeta file
                    some_nmeta = MacroExpansion.Expand(FileAPIPath.Combine("${base_options_dir}", "switch2", "runner_default.nmeta"));
                    valid_option = false;
                }

                var dest = nmet;
                if (valid_option)
                {
                    // The adapter revises the nmeta files before their companion files are listed.
                    // Each listed file is copied by its file name alone from the source nmeta's
                    // folder, so an entry sub/x.nso copies srcDir/x.nso to dstDir/x.nso.
                    options.adapter<GMSwitchOptionsAdapter>().ReviseNMetaFiles();
                    List<string> nsoFileList = options.GetNMetaSaveFiles(MacroExpansion.Expand(some_nmeta));
                    FileSystem.CopyFile(some_nmeta, dest).wait();
                    string dstDir = FileAPIPath.GetDirectoryName(dest);
                    string srcDir = FileAPIPath.GetDirectoryName(some_nmeta);
                    foreach (var nsoFile in nsoFileList)
                    {
                        // !!! Another way to differentiate hashfilename during export
                        string nsoFileExported = FileAPIPath.Combine(dstDir, FileAPIPath.GetFileName(nsoFile));
                        FileIO.CopyFile(FileAPIPath.Combine(srcDir, FileAPIPath.GetFileName(nsoFile)), nsoFileExported);
                    }
                }
                else
                {
                    // Fallback case: the runner default and the icon.bmp beside it are copied into
                    // the project nmeta's folder.
                    FileSystem.CopyFile(some_nmeta, dest).wait();
                    string bmpfile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(some_nmeta), "icon.bmp");
                    string bmpdestfile = FileAPIPath.Combine(FileAPIPath.GetDirectoryName(dest), "icon.bmp");
                    FileSystem.CopyFile(bmpfile, bmpdestfile).wait();
                }

                // From here on, the project setting names the copied file, whichever source was
                // used.
                options.option_switch2_project_nmeta = nmet;
            }

            // Seeding happens before this check, so a missing tool still leaves the copied files
            // in place.
            if (FileError.FileNotFound == FileSystem.FileExists(aetool).wait())
            {
                // Open the preferences to the custom preference. Ideally this should be the Loc Value
                Command.execute("open_prefs_tree", "machine.Platform Settings.Switch2.sdk_dir");
                //Show Warning Dialog regarding tools not found
                MessageDialog.ShowWarning("switch2_tool_error", "switch2_auth_editor_not_exist");
                return;
            }

            // The editor is started and not waited on. The nmeta path is quoted so a path with
            // spaces stays one argument, and the tool runs from its own folder.
            Process p = new Process();
            nmet = MacroExpansion.Expand(nmet);
            p.StartInfo = new ProcessStartInfo
            {
                FileName = aetool,
                Arguments = "\"" + nmet + "\"",
                RedirectStandardOutput = false,
                RedirectStandardError = false,
                WindowStyle = ProcessWindowStyle.Normal,
                UseShellExecute = false,
                CreateNoWindow = false,
                WorkingDirectory = FileAPIPath.GetDirectoryName(aetool)
            };
            p.Start();
        }

        public object GetSettings()
        {
            var options = mSwitch2OptionsId as Resources.GMSwitch2Options;
            // With no GMSwitch2Options attached, only the bare file name is returned.
            if (options == null)
            {
                return "application.nmeta";
            }
            return options.GetConfigFilePath("application.nmeta");
        }

        /// <summary>
        /// Apply the settings to the environment
        /// </summary>
        private void ApplySettings()
        {
        }

        //! demangle settings gadget input interface
        public void UpdateValue(Preference _pref)
        {
        }
    }
}
