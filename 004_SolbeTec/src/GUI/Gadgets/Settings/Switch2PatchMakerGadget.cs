/*
 * Provides a Windows-only settings panel that builds a patch package with the SDK's AuthoringTool
 * and installs it on a target through RunOnTarget. onLayoutCreated finds the original, current,
 * previous and patch file inputs and wires the generate and install buttons. onGenerate checks the
 * inputs, asks for an output .nsp path and runs makepatch asynchronously. On success it writes
 * that path into the patch input, which onInstall reads. onInstall takes the target host from the
 * switch2 device manager's saved data, or asks ControlTarget for it on a background task, and then
 * runs DevMenuCommand's patch install.
 */
using Core.CoreOS.FileAPI;
using Core.CoreOS.System;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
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
    [SettingsGadgetAttribute(ePrefType.switch_patch_maker)]
    public class Switch2PatchMakerGadget : Grid, ISettingsGadget
    {
        //! demangle settings gadget input interface
        public ref WeakEventStruct<InputValueChanged> OnValueChanged => ref m_backing_OnValueChanged;

        /// <summary>
        /// Like OnValueChanged, this returns the backing struct by reference, so handlers attach to
        /// the field itself.
        /// </summary>
        public ref WeakEventStruct<InputValueChanged> OnForceSave => ref m_backing_OnForceSave;

        private WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();

        private WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

        /// <summary>
        /// Pref object ready for loading/saving
        /// </summary>
        private Preference m_pref;

        /// <summary>
        /// Inputs found by name in onLayoutCreated. m_patch is both where onGenerate puts its
        /// output and where onInstall reads it from.
        /// </summary>
        FileInputGadget m_original, m_current, m_previous, m_patch;

        /// <summary>
        /// Error dialog from the latest failed patch build. It is kept so that a new failure
        /// replaces it and Destroy closes it.
        /// </summary>
        Window m_errorDialog;

        //! demangle settings gadget input interface
        public virtual void Initialise(Preference _pref, GMOptionsBase _optionsResourceID)
        {
            m_pref = _pref;
            OnRender.DoEveryTime(this.RenderContent);
            OnLayoutCreated.DoEveryTime(this.onLayoutCreated);
            // Here both the style name and the layout depend on the platform.
            if (global::Core.CoreOS.System.Platform.OSType != global::Core.CoreOS.OSType.Windows)
            {
                StyleName = "settings_switch_patch_maker_invalid_platform";
                AddLayout(SolbeTec.GUI.Layout.LayoutManager.RetrieveLayout(SolbeTec.GUI.Layout.LayoutManager.RetrieveLayoutID("settings_layout_switch_patch_maker_invalid_platform")));
            }
            else
            {
                StyleName = "settings_switch_patch_maker";
                AddLayout(SolbeTec.GUI.Layout.LayoutManager.RetrieveLayout(SolbeTec.GUI.Layout.LayoutManager.RetrieveLayoutID("settings_layout_switch_patch_maker")));
            }
            LayoutCreated();
        }


        public override void Destroy()
        {
            base.Destroy();
            // Closes any error dialog still open along with the gadget. The null-conditional
            // covers the case where no build has failed.
            m_errorDialog?.Destroy();
        }

        void onLayoutCreated()
        {
            m_original = FindGadget<FileInputGadget>("original");
            m_current = FindGadget<FileInputGadget>("current");
            m_previous = FindGadget<FileInputGadget>("previous");
            Button genpatchbtn = FindGadget<Button>("generate_patch");
            m_patch = FindGadget<FileInputGadget>("patch");
            Button installpatchbtn = FindGadget<Button>("install_patch");
            // A button missing from the layout is left unwired.
            if (genpatchbtn != null)
            {
                genpatchbtn.OnButtonClick.DoEveryTime(onGenerate);
            }
            if (installpatchbtn != null)
            {
                installpatchbtn.OnButtonClick.DoEveryTime(onInstall);
            }
        }

        void onGenerate()
        {
            string nintendoSDKPath = PreferencesManager.Get<string>("machine.Platform Settings.Switch2.sdk_dir");
            // The tool path comes from the sdk_dir preference; for example, C:\SDK gives
            // C:\SDK\Tools\CommandLineTools\AuthoringTool\AuthoringTool.exe.
            string authoringtool = FileAPIPath.Combine(nintendoSDKPath, "Tools", "CommandLineTools", "AuthoringTool", "AuthoringTool.exe");

            string current = m_current.Text;
            string previous = m_previous.Text;
            string original = m_original.Text;

            // Original and current are required. Each failure shows its own warning and stops
            // before any dialog opens or process starts.
            if (string.IsNullOrWhiteSpace(original) || FileError.FileNotFound == FileSystem.FileExists(original).wait())
            {
                MessageDialog.ShowWarning("preferences_patch_error", "preferences_patch_original_file_missing");
                return;
            }
            if (string.IsNullOrWhiteSpace(current) || FileError.FileNotFound == FileSystem.FileExists(current).wait())
            {
                MessageDialog.ShowWarning("preferences_patch_error", "preferences_patch_current_file_missing");
                return;
            }
            // Previous is optional. A blank or missing file only drops the --previous argument.
            bool previousPatch = true;
            if (string.IsNullOrWhiteSpace(previous) || FileError.FileNotFound == FileSystem.FileExists(previous).wait())
            {
                previousPatch = false;
            }

            // On a missing tool, the preferences open at sdk_dir before the warning is shown.
            if (FileError.FileNotFound == FileSystem.FileExists(authoringtool).wait())
            {
                // Open the preferences to the custom preference. Ideally this should be the Loc Value
                Command.execute("open_prefs_tree", "machine.Platform Settings.Switch2.sdk_dir");
                //Show Warning Dialog regarding tools not found
                MessageDialog.ShowWarning("switch2_tool_error", "switch2_auth_tool_not_exist");
                return;
            }

            ISaveFileDialog sfd = FileSystem.SaveFileDialog();

            // The save dialog offers only the .nsp filter, with a label taken from the localised
            // FileFilters_Package string.
            string extensionString = Language.GetString("FileFilters_Package", "Switch2");
            sfd.Filters.Add(new Tuple<string, string>(extensionString, "*.nsp"));
            sfd.ShowDialog(
                (object _a, object _b) =>
                {
                    // The first argument is the chosen output path; the second is not used.
                    string patch = (string)_a;
                    // Input paths go in quoted as typed, without macro expansion, while the cache
                    // directory is expanded. The trailing space lets --previous be appended
                    // directly.
                    string authoringToolArguments = $"makepatch -o \"{patch}\" --cache-directory \"{MacroExpansion.Expand("${asset_compiler_cache_directory}")}\" --desc \"{FileAPIPath.Combine(nintendoSDKPath, "Resources", "SpecFiles", "Desc", "Ounce-ounce-a64", "Application.autogen.desc")}\" --original \"{original}\" --platform Ounce --current \"{current}\" ";
                    if (previousPatch)
                    {
                        authoringToolArguments += $"--previous \"{previous}\"";
                    }

                    Command.execute("open_output_panel");

                    CmdProcess aeCmd = new CmdProcess(authoringtool, authoringToolArguments);
                    aeCmd.OnCompletion.DoEveryTime(
                        (int _exitcode) =>
                        {
                            // Exit code 0 puts the output path into the patch input, ready for
                            // onInstall.
                            if (_exitcode == 0)
                            {
                                m_patch.Text = patch;
                            }
                            else
                            {
                                //Delete the file on error
                                m_patch.Text = string.Empty; //!!! Hard Limit - Gadget assumes that this file exists and then blows up in MiscUtils.GetExpandedFullDirectory - otherwise, needs investigation
                                // Any output left at the chosen path is deleted. The earlier error
                                // dialog is destroyed before the new one is shown, so at most one
                                // stays open.
                                FileIO.DeleteFile(patch);

                                m_errorDialog?.Destroy();
                                m_errorDialog = MessageDialog.ShowError("preferences_patch_gen_fail");
                            }
                        }
                    );
                    aeCmd.RunAsync(true);
                },
                (FileError _a, string _b, object _c) =>
                {
                    // Cancelling the save dialog only writes a log line, and no tool runs.
                    Core.Utils.Log.WriteLine(eLog.Default, "Patching cancelled");
                }
            );
        }

        void onInstall()
        {
            // Locates three SDK tools: RunOnTarget launches DevMenuCommand.nsp on the device, and
            // ControlTarget is only run when no saved hostname exists.
            string nintendoSDKPath = PreferencesManager.Get<string>("machine.Platform Settings.Switch2.sdk_dir");
            string runontarget = FileAPIPath.Combine(nintendoSDKPath, "Tools", "CommandLineTools", "RunOnTarget.exe");
            string devmenucommand = FileAPIPath.Combine(nintendoSDKPath, "TargetTools", "Ounce-ounce-a64", "DevMenuCommand", "Release", "DevMenuCommand.nsp");
            string controltarget = Path.Combine(nintendoSDKPath, "Tools", "CommandLineTools", "ControlTarget.exe");

            string patch = m_patch.Text;

            // The patch file must exist before any device lookup is made.
            if (string.IsNullOrWhiteSpace(patch) || FileError.FileNotFound == FileSystem.FileExists(patch).wait())
            {
                MessageDialog.ShowWarning("preferences_patch_error", "preferences_patch_file_missing");
                return;
            }

            // Get the hostname from the last connected device in DevMenu
            Dictionary<string, object> savedData = DeviceManager.GetPlatformDeviceManager("switch2").Save();
            // Starts as an empty dictionary, so when the saved data has no device entry the
            // ControlTarget branch is taken.
            Dictionary<string, object> device = new Dictionary<string, object>();
            if (savedData.ContainsKey(TargetManager.Device))
            {
                device = savedData[TargetManager.Device] as Dictionary<string, object>;
            }

            if (device.ContainsKey("hostname"))
            {
                string hostname = device["hostname"] as string;
                string args = $" --target {hostname} ";
                // With hostname dev01 this gives "…DevMenuCommand.nsp" --target dev01  -- patch
                // install "…patch.nsp", run asynchronously through RunOnTarget.
                string fullpatchcmd = "\"" + devmenucommand + "\"" + args + " -- patch install \"" + patch + "\"";

                // Only RunOnTarget is needed on this path, so ControlTarget is not checked.
                if (FileError.FileNotFound == FileSystem.FileExists(runontarget).wait())
                {
                    // Open the preferences to the custom preference. Ideally this should be the Loc Value
                    Command.execute("open_prefs_tree", "machine.Platform Settings.Switch2.sdk_dir");
                    //Show Warning Dialog regarding tools not found
                    MessageDialog.ShowWarning("switch2_tool_error", "switch2_runontarget_tool_not_exist");
                    return;
                }

                CmdProcess runontargetcmd = new CmdProcess(runontarget, fullpatchcmd);
                runontargetcmd.RunAsync(true);
            }
            else
            {
                string controltarget_args = $"get-default --platform Ounce --xml";

                // Both tools are checked before the task starts, so the warning and the jump to
                // preferences happen on the calling thread.
                if (FileError.FileNotFound == FileSystem.FileExists(controltarget).wait())
                {
                    // Open the preferences to the custom preference. Ideally this should be the Loc Value
                    Command.execute("open_prefs_tree", "machine.Platform Settings.Switch2.sdk_dir");
                    //Show Warning Dialog regarding tools not found
                    MessageDialog.ShowWarning("switch2_tool_error", "switch2_controltarget_tool_doesnt_exist");
                    return;
                }

                if (FileError.FileNotFound == FileSystem.FileExists(runontarget).wait())
                {
                    // Open the preferences to the custom preference. Ideally this should be the Loc Value
                    Command.execute("open_prefs_tree", "machine.Platform Settings.Switch2.sdk_dir");
                    //Show Warning Dialog regarding tools not found
                    MessageDialog.ShowWarning("switch2_tool_error", "switch2_runontarget_tool_not_exist");
                    return;
                }

                // The blocking Run calls below happen on a task that is started and not awaited.
                Task t = new Task(() =>
                {
                    StringBuilder sb = new StringBuilder();
                    // The StringBuilder is handed to ControlTarget and is then parsed as its XML
                    // output.
                    CmdProcess controltargetcmd = new CmdProcess(controltarget, controltarget_args, eOutputStream.Information, true, null, sb);
                    controltargetcmd.Run(true, null, 0);

                    string hostname = "";
                    if (sb != null)
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(sb.ToString());

                        // The first Target child that has a Name element supplies the host:
                        // <TargetList><Target><Name>dev01</Name></Target></TargetList> yields "
                        // --target dev01". With no such element, hostname stays empty and the
                        // install runs without --target.
                        XmlElement targetlist = xmlDoc["TargetList"];
                        if (targetlist != null)
                        {
                            foreach (XmlNode node in targetlist.ChildNodes)
                            {
                                if (node.Name == "Target" && node["Name"] != null)
                                {
                                    hostname = $" --target {node["Name"].InnerText}";

                                    // For now just break on the first target
                                    break;
                                }
                            }
                        }
                    }

                    // Unlike the saved-host branch, this command runs synchronously inside the
                    // task.
                    string fullpatchcmd = "\"" + devmenucommand + "\"" + hostname + " -- patch install \"" + patch + "\"";

                    CmdProcess runontargetcmd = new CmdProcess(runontarget, fullpatchcmd);
                    runontargetcmd.Run(true, null, 0);
                });

                t.Start();
            }
        }

        public object GetSettings()
        {
            // This gadget keeps no setting of its own, so an empty string is returned.
            return "";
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
