/*
 * Provides settings-panel gadgets and two small preference holder classes. SwitchPatchMakerGadget
 * runs the SDK's command-line authoring tool on an original, a current and an optional previous
 * input to build a patch package. It writes the output path into its patch field, and the install
 * step reads that field to push the patch to a device, either through a saved hostname or by
 * querying the default target on a background task. TexturePageGadget lets the user pick a texture
 * page size for one platform. Its preview saves the project, raises a force-save event, runs the
 * asset compiler into a random temp folder and opens the resulting image. Both gadgets satisfy the
 * settings-gadget contract through ref-returned event backing fields.
 */
using Core.CoreOS.FileAPI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.GUI.Styles;
using SolbeTec.User;

namespace SolbeTec.GUI.Gadgets.Settings
{
    /// <summary>
    /// The gadget used (See ePrefType) when switch patch functionality
    /// </summary>
    [SettingsGadget(ePrefType.switch_patch_maker)]
    public class SwitchPatchMakerGadget : Grid, ISettingsGadget
    {
        /// <summary>
        /// Backing field for the value-changed event; the ref-returning property below hands out a
        /// reference to this field, so subscriptions and Throw calls act on the stored instance
        /// rather than on a returned copy.
        /// </summary>
        WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
        public ref WeakEventStruct<InputValueChanged> OnValueChanged { get { return ref m_backing_OnValueChanged; } }


        /// <summary>
        /// Same pattern for the force-save event; nothing in this class raises it.
        /// </summary>
        WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();
        public ref WeakEventStruct<InputValueChanged> OnForceSave { get { return ref m_backing_OnForceSave; } }
        private Preference m_pref;

        /// <summary>
        /// The four file inputs are bound by name in onLayoutCreated; m_patch is both the output of
        /// generate and the input of install.
        /// </summary>
        private FileInputGadget m_original;
        private FileInputGadget m_current;
        private FileInputGadget m_previous;
        private FileInputGadget m_patch;
        /// <summary>
        /// Holds at most one error dialog from a failed patch build, so a later failure replaces it
        /// and Destroy can close it.
        /// </summary>
        private Window m_errorDialog = null;

        public virtual void Initialise(Preference _pref, SolbeTec.Resources.GMOptionsBase _optionsResourceID)
        {
            // The render and layout handlers are registered before the layout is added and
            // LayoutCreated() is called, so onLayoutCreated is in place to bind the child gadgets.
            m_pref = _pref;
            OnRender.DoEveryTime(RenderContent);
            OnLayoutCreated.DoEveryTime(onLayoutCreated);

            // Only Windows hosts get the working layout, because the SDK tools launched below are
            // .exe files; other hosts get the invalid-platform style and layout.
            if (global::Core.CoreOS.System.Platform.OSType != global::Core.CoreOS.OSType.Windows)
            {
                StyleName = "settings_switch_patch_maker_invalid_platform";
                AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("settings_layout_switch_patch_maker_invalid_platform")));
            }
            else
            {
                StyleName = "settings_switch_patch_maker";
                AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("settings_layout_switch_patch_maker")));
            }
            LayoutCreated();
        }

        public override void Destroy()
        {
            base.Destroy();
            // Closes any error dialog still open, together with the gadget.
            m_errorDialog?.Destroy();
        }

        private void onLayoutCreated()
        {
            // Buttons are null-checked, so a layout without them simply gets no click handlers;
            // the file inputs are not checked and are used directly by onGenerate and onInstall.
            m_original = FindGadget<FileInputGadget>("original");
            m_current = FindGadget<FileInputGadget>("current");
            m_previous = FindGadget<FileInputGadget>("previous");
            Button generatePatch = FindGadget<Button>("generate_patch");
            m_patch = FindGadget<FileInputGadget>("patch");
            Button installPatch = FindGadget<Button>("install_patch");

            if (generatePatch != null)
            {
                generatePatch.OnButtonClick.DoEveryTime(onGenerate);                
            }

            if (installPatch != null)
            {
                installPatch.OnButtonClick.DoEveryTime(onInstall);
            }
        }

        private void onGenerate()
        {
            // The SDK root comes from a machine preference, and the tool path is
            // <sdk>/Tools/CommandLineTools/AuthoringTool/AuthoringTool.exe.
            string nintendoSDKPath = PreferencesManager.Get<string>("machine.Platform Settings.Switch.sdk_dir");
            string authoringtool = FileAPIPath.Combine(nintendoSDKPath, "Tools", "CommandLineTools", "AuthoringTool", "AuthoringTool.exe");
            
            string current = m_current.Text;
            string previous = m_previous.Text;
            string original = m_original.Text;

            //Always require an original
            if (string.IsNullOrWhiteSpace(original) || FileSystem.FileExists(original).wait() == FileError.FileNotFound)
            {
                MessageDialog.ShowWarning("preferences_patch_error", "preferences_patch_original_file_missing");
                return;
            }
            // The current file is required just like the original. Each check blocks on
            // FileExists(...).wait(), and only FileNotFound counts as missing, so any other
            // FileError result lets the step continue.
            if (string.IsNullOrWhiteSpace(current) || FileSystem.FileExists(current).wait() == FileError.FileNotFound)
            {
                MessageDialog.ShowWarning("preferences_patch_error", "preferences_patch_current_file_missing");
                return;
            }

            //Allow previous to be missing
            bool previousPatch = true;
            // A blank or missing previous file does not abort; it only stops --previous from being
            // added later.
            if (string.IsNullOrWhiteSpace(previous) || FileSystem.FileExists(previous).wait() == FileError.FileNotFound)
            {
                previousPatch = false;
            }

            //Objs exist, check for auth tool
            if (FileSystem.FileExists(authoringtool).wait() == FileError.FileNotFound)
            {                
                // When the authoring tool is missing, the preferences tree is opened at the SDK
                // directory entry so the path can be corrected, and then the warning is shown.
                Plugins.Command.execute("open_prefs_tree", "machine.Platform Settings.Switch.sdk_dir");
                MessageDialog.ShowWarning("switch_tool_error", "switch_auth_tool_not_exist");
                return;
            }

            //So as not to bullend the user with a yes/no breakdown of the patching, simply let them know when the process has failed
            //For, in almost all failure cases, the issue will be with the currently held sdk
            ISaveFileDialog sfd = FileSystem.SaveFileDialog();
            // The save dialog is limited to *.nsp, with a localized filter label that takes the
            // platform name as its parameter.
            sfd.Filters.Add(new Tuple<string, string>(Language.GetString("FileFilters_Package", new string[] { "Switch" }), "*.nsp"));
            // The first callback receives the chosen path and does all the work; the second runs
            // when the dialog is cancelled and only logs.
            sfd.ShowDialog((_a, _b) =>
            {
                String path = (String)_a;

                // Example: for an output path D:\out\p.nsp, args starts with makepatch -o
                // "D:\out\p.nsp" --cache-directory "<expanded cache dir>" --desc
                // "<sdk>/Resources/SpecFiles/Application.desc", followed by quoted --original and
                // --current values. Every value is quoted so paths with spaces stay single
                // arguments.
                string args = "makepatch -o \"" + path + "\" --cache-directory \"" + MacroExpansion.Expand("${asset_compiler_cache_directory}") +"\" --desc \"" + FileAPIPath.Combine(nintendoSDKPath, "Resources", "SpecFiles", "Application.desc") + "\" --original \"" + original + "\" --current \"" + current + "\" ";

                if (previousPatch)
                {
                    // previousPatch was decided before the dialog opened, so the previous file's
                    // existence is checked at click time, not at save time.
                    args += "--previous \"" + previous + "\""; ;
                }

                Plugins.Command.execute("open_output_panel");
                
                // The output panel is opened first; the tool is then started with its arguments,
                // and the result is handled in the completion callback.
                CmdProcess p = new CmdProcess(authoringtool, args, eOutputStream.Error, true);
                p.OnCompletion.DoEveryTime(_exitcode =>
                {
                    // Exit code 0 places the new package path in the patch input, so Install can
                    // use it without the file being picked again.
                    if (_exitcode == 0)
                    {
                        m_patch.Text = path;
                        return;
                    }
                    else
                    {
                        // On a nonzero exit, the patch field is cleared and the file at path is
                        // deleted, so a partial package is not picked up by Install.
                        m_patch.Text = string.Empty;
                        SolbeTec.Resources.FileIO.DeleteFile(path);
                        //Inform the user that something failed, but don't overload them with details
                        m_errorDialog?.Destroy();
                        // The previous dialog is destroyed just above, so only one error dialog is
                        // held at a time.
                        m_errorDialog = MessageDialog.ShowError("preferences_patch_gen_fail");
                    }
                });
                // RunAsync returns before the tool finishes; the completion handler above does the
                // follow-up.
                p.RunAsync(true);
                
            },
            (_a, _c, _b) =>
            {
                Log.WriteLine(eLog.Error, "Patching cancelled");
            });
        }

        

        private void onInstall()
        {
            string nintendoSDKPath = PreferencesManager.Get<string>("machine.Platform Settings.Switch.sdk_dir");
            string args_runOnTarget = FileAPIPath.Combine(nintendoSDKPath, "Tools", "CommandLineTools", "RunOnTarget.exe");
            string args_devMenu = FileAPIPath.Combine(nintendoSDKPath, "TargetTools", "NX-NXFP2-a64", "DevMenuCommand", "Release", "DevMenuCommand.nsp");
            string args_controlTarget = Path.Combine(nintendoSDKPath, "Tools", "CommandLineTools", "ControlTarget.exe");
            // The patch path is whatever the field holds: either set by a successful generate or
            // entered by the user.
            string patch = m_patch.Text;

            //patch, ensure a patch has been set, and that it exists
            if (string.IsNullOrWhiteSpace(patch) || FileSystem.FileExists(patch).wait() == FileError.FileNotFound)
            {
                MessageDialog.ShowWarning("preferences_patch_error", "preferences_patch_file_missing");
                return;
            }


            //Payload adjustments for hostname present for run on target
            Dictionary<string, object> platformDeviceInfo = DeviceManager.GetPlatformDeviceManager("Switch").Save();
            // device starts as an empty dictionary, so the ContainsKey check below works when the
            // current TargetManager.Device has no saved entry.
            Dictionary<string, object> device = new Dictionary<string, object>();
            if (platformDeviceInfo.ContainsKey(TargetManager.Device))
                device = platformDeviceInfo[TargetManager.Device] as Dictionary<string, object>;
            // Route one: the saved device has a hostname, which is passed directly as --target.
            // Example: args becomes "<sdk>/.../DevMenuCommand.nsp --target <hostname>  -- patch
            // install "<patch>"".
            if (device.ContainsKey("hostname"))
            {
                //Preferred route, direct through runontarget, however note this will fail if the default is altered in the switch platform preferences
                //this indicates usage of a dev kit not a development unit, so this option is not suitable
                String hostname = device["hostname"] as string;
                string runOnTargetAddition = " --target " + hostname + " ";
                string args = args_devMenu + runOnTargetAddition + " -- patch install \"" + patch + "\"";
                // This route checks only the run-on-target tool, because the control-target query
                // is not needed here.
                if (FileSystem.FileExists(args_runOnTarget).wait() == FileError.FileNotFound)
                {
                    Plugins.Command.execute("open_prefs_tree", "machine.Platform Settings.Switch.sdk_dir");
                    MessageDialog.ShowWarning("switch_tool_error", "switch_runontarget_tool_not_exist");
                    return;
                }
                // The process is started without a completion handler, so its result appears only
                // in its output.
                new CmdProcess(args_runOnTarget, args, eOutputStream.Error, true).RunAsync(true);
                return;
            }

            //OK, hostname not present, this means a default is set. AS runontarget only works on non defaults (See above comments) this requires an alternative method
            //We need to acquire the target name for the non default machine, we can do this with control target which is lof a format similar to ( Target [index={unique id appears to change on same hardware}] [name={device name}] [type={dev_unit?}]
            //We then need to take control of this target, unfortunately we cannot make one of these without risking removing the setting on the Prof Menu of the switch (The game patching will fail on next launch without patch tools either manually setting the target via the prof menu or setting the default one)
            //We then need to use DevMenuCommand to take control of the target and then be able to issue the patch install
            String defaultTargetsCmdArgs = "get-default --xml";
            // Route two needs both the control-target and run-on-target tools; a missing tool
            // opens the SDK preference and aborts before any process starts.
            if (FileSystem.FileExists(args_controlTarget).wait() == FileError.FileNotFound)
            {
                Plugins.Command.execute("open_prefs_tree", "machine.Platform Settings.Switch.sdk_dir");
                MessageDialog.ShowWarning("switch_tool_error", "switch_controltarget_tool_doesnt_exist");
                return;
            }
            if (FileSystem.FileExists(args_runOnTarget).wait() == FileError.FileNotFound)
            {
                Plugins.Command.execute("open_prefs_tree", "machine.Platform Settings.Switch.sdk_dir");
                MessageDialog.ShowWarning("switch_tool_error", "switch_runontarget_tool_not_exist");
                return;
            }

            // The two processes use blocking Run(), so they execute inside a Task; Start launches
            // it and onInstall returns without awaiting it.
            Task task = new Task(() =>
            {
                StringBuilder sb = new StringBuilder();
                // The control-target output is gathered in sb, and get-default --xml asks for it
                // in XML form for parsing below.
                CmdProcess defaultTargets = new CmdProcess(args_controlTarget, defaultTargetsCmdArgs, eOutputStream.Error, true, null, sb);
                defaultTargets.Run();
                string runOnTargetAddition = string.Empty;
                if (sb != null)
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.LoadXml(sb.ToString());

                    // Expected shape is <TargetList><Target><Name>…</Name></Target></TargetList>,
                    // and the first Target with a Name child wins. With no root or no named
                    // target, runOnTargetAddition stays empty and no --target is passed.
                    System.Xml.XmlElement rootNode = doc["TargetList"];
                    if (rootNode != null)
                    {
                        foreach (System.Xml.XmlNode node in rootNode.ChildNodes)
                        {
                            if (node.Name == "Target")
                            {
                                if (node["Name"] != null)
                                {
                                    runOnTargetAddition = " --target " + node["Name"].InnerText;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Same argument form as route one, but the target name comes from the query.
                string args = args_devMenu + runOnTargetAddition + " -- patch install \"" + patch + "\"";
                new CmdProcess(args_runOnTarget, args, eOutputStream.Error, true).Run();
            });
            task.Start();
        }

        /// <summary>
        /// This gadget stores no preference value: GetSettings returns an empty string, and
        /// UpdateValue ignores its input.
        /// </summary>
        public object GetSettings() { return string.Empty; }
        private void ApplySettings() { }
        public void UpdateValue(Preference _pref) { }
    }

    /// <summary>
    /// Gadget for choosing the texture page size for one platform and previewing the compiled page.
    /// </summary>
    [SettingsGadget(ePrefType.texture_page_gadget)]
    public class TexturePageGadget : StackPanel, ISettingsGadget
    {
        WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
        public ref WeakEventStruct<InputValueChanged> OnValueChanged { get { return ref m_backing_OnValueChanged; } }

        WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();
        public ref WeakEventStruct<InputValueChanged> OnForceSave { get { return ref m_backing_OnForceSave; } }

        Preference m_pref;
        ComboBox m_comboBox;
        Button m_previewButton;
        string m_platform;
        List<string> m_availableSizes;
        /// <summary>
        /// The selected size string, for example "2048x2048"; it is returned by GetSettings and
        /// parsed by PreviewClicked.
        /// </summary>
        string m_currentSetting;

        public void Initialise(Preference _pref, SolbeTec.Resources.GMOptionsBase _optionsResourceID)
        {
            StyleName = "settings_texture_page_panel";
            OnRender.DoEveryTime(RenderContent);
            // DoOnce means the combo is filled and the handlers are wired a single time, even if
            // the layout event fires again.
            OnLayoutCreated.DoOnce(TexturePage_LayoutCreated);

            // parameters[0] is the platform and the remaining items are the size options. Example:
            // ("android","1024x1024","2048x2048") gives m_platform "android" and two sizes.
            m_platform = _pref.Attributes.parameters[0].ToString();

            m_availableSizes = new List<string>();

            foreach (object setting in _pref.Attributes.parameters.Skip(1))
            {
                string sizeStr = setting.ToString();
                m_availableSizes.Add(sizeStr);
            }

            m_currentSetting = _pref.value.ToString();

            LayoutManager.AddLayout(this, LayoutManager.RetrieveLayoutID("settings_layout_texture_page"));
            LayoutCreated();
            m_pref = _pref;
        }

        private void SelectionChanged(string _selection)
        {
            // The selection is kept for GetSettings and the preview, then forwarded to any
            // listeners.
            m_currentSetting = _selection;

            if (OnValueChanged.HasListeners)
            {
                OnValueChanged.Throw(_selection);
            }
        }


        void TexturePage_LayoutCreated()
        {
            m_comboBox = FindGadget<ComboBox>("setting_value");

            foreach (string size in m_availableSizes)
            {
                // Each size becomes a Label item, added in parameter order.
                Label label = new Label(size);
                m_comboBox.AddItem(label);
            }

            m_previewButton = FindGadget<Button>("preview_button");

            m_previewButton.OnButtonClick.DoEveryTime(() => {                
                // Preview first saves the project incrementally, then calls PreviewClicked from
                // the save callback whatever _success is.
                SolbeTec.IDE.SaveProjectIncremental((_success, _serialiseException) => { PreviewClicked(); });
            });

            // The initial value is applied before the listener is attached, so setting it does not
            // go through SelectionChanged.
            ApplySettings();

            m_comboBox.OnValueChanged.DoEveryTime(SelectionChanged);

            RetranslateEventsToGadgets(m_comboBox, m_previewButton, FindGadget<Label>("setting_label"));
        }

        internal static string GetAssetCompilerMachineString(string platform)
        {
            // Maps the platform to the asset compiler's /m= value, ignoring the case of the input.
            // Most names pass through lowercased; "xboxone" becomes "xbone" and "windowsuap"
            // becomes "winUAP". "test" becomes TargetManager.TestPlatform_Actual lowercased, and
            // any other value becomes "unknown".
            switch (platform.ToLower())
            {
                case "test":
                {
                    return TargetManager.TestPlatform_Actual.ToLower();
                }
                case "windows":
                    return "windows";
                case "android":
                    return "android";
                case "html5":
                    return "html5";
                case "ios":
                    return "ios";
                case "tvos":
                    return "tvos";
                case "linux":
                    return "linux";
                case "mac":
                    return "mac";
                case "ps4":
                    return "ps4";
                case "ps5":
                    return "ps5"; 
                case "xboxone":
                    return "xbone";
                case "xboxseriesxs":
                    return "xboxseriesxs";
                case "windowsuap":
                    return "winUAP";
                case "wasm":
                    return "wasm";                
                case "operagx":
                    return "operagx";
                default:
                    break;
            }
            return "unknown";
        }

        /// <summary>
        /// A single static generator shared by every instance; its Next() value names the temp
        /// output folder.
        /// </summary>
        private static System.Random mDestRandom = new System.Random();

        private void PreviewClicked()
        {
            if (OnForceSave.HasListeners)
            {
                // Force-save is raised with the gadget name before the compile begins.
                OnForceSave.Throw("TexturePageGadget");
            }

            // Example: Next() returning 255 formats with "X" as "FF", giving
            // ${temp_directory}/${project_name}_FF after expansion; the random suffix keeps
            // repeated previews apart.
            int destination = mDestRandom.Next();
            string destdir = MacroExpansion.Expand(FileAPIPath.Combine("${temp_directory}", "${project_name}_" + destination.ToString("X")));

            // Everything below runs in the CreateDirectory callback, after the directory request
            // completes; _result is not inspected.
            FileSystem.CreateDirectory(destdir, (_result, _userdata) =>
            {
                string platform = m_platform;
                string machine = GetAssetCompilerMachineString(platform);
                string projname = MacroExpansion.Expand("${project_full_filename}");
                string textureFile = "texture_0.png";
                string basepath = MacroExpansion.Expand("${base_project}");
                // Only the part before the first 'x' is used: "2048x1024" gives "/tp=2048". A
                // value without an 'x' is used whole.
                string forceTexturePageSize = "/tp=" + m_currentSetting.Split('x')[0];
                string config = " /cfg=" + SolbeTec.Resources.ProjectInfo.Current.config;
                string runtimeLoc = MacroExpansion.Expand("${runtimeLocation}");

                //Constructing the tgt param for runner/ac
                //Essentally this is a mask of platforms that we are generating the tp for
                //This is used when its game specific, and not all platforms will be exported. Not
                //specifying these wouldnt be the end of the world for the platform specifc data,
                //however for shared images its the difference between rebaking every tp or having one
                //one that is shared between all platforms for the current export
                string targetPlatformParam = Utils.Targets.TargetMask.ContainsKey(platform) ? " /tgt=" + Utils.Targets.TargetMask[platform].ToString() : string.Empty;

                // Each path value is quoted so spaces survive. The output goes to destdir and the
                // project file is passed as a quoted positional argument.
                string args = " /c /zpex /zpuf=\"" + MacroExpansion.Expand("${user_directory}") + "\" /m=" + machine + targetPlatformParam + " " + forceTexturePageSize + config +" /wt /o=\"" + destdir + "\" /baseproject=\"" + basepath + "\" /rtp=\"" + runtimeLoc + "\" \"" + projname + "\" /prefabs=\"" + SolbeTec.Resources.ProjectInfo.PrefabCentralPaths.EnvironmentPackagesFolderPath + "\"";
                if (SolbeTec.Resources.ProjectInfo.SerialiserDeveloperLeniencyMode)
                {
                    args += " /sdlm=true";
                }
                // Two platform strings append an SDK directory read from their own preference; the
                // lowercase comparison makes the case of m_platform irrelevant.
                if (platform.ToLower() == "ps4")
                {
                    args += " /ps4sdk=\"" + PreferencesManager.Get<string>("machine.Platform Settings.PS4.sdk_dir") + "\"";
                }
                else if (platform.ToLower() == "ps5")
                {
                    args += " /ps5sdk=\"" + PreferencesManager.Get<string>("machine.Platform Settings.PS5.sdk_dir") + "\"";
                }
                CmdProcess command = new CmdProcess(IDE.GetAssetCompilerEXEPath(), args, eOutputStream.Information, true);
                CmdProcess.OnCmdCompletion completion = (int _exitcode) =>
                {
                    // Example: for project "Game", the image is looked for at
                    // destdir/html5game/Game_texture_0.png. This reassigns destdir and
                    // textureFile, which are captured from the enclosing callback.
                    if ("html5" == machine)
                    {
                        // The AC will make an html5game subdir for build results and prepend the texture page with the project name

                        destdir = FileAPIPath.Combine(destdir, "html5game");
                        textureFile = MacroExpansion.Expand("${project_name}") + "_" + textureFile;
                    }
                    // The folder is opened whatever the exit code. The image itself opens only
                    // when FileExists reports OK, and exceptions from OpenFile are logged.
                    SolbeTec.FileAPI.FileSystem.OpenLocation(destdir);
                    string outputfile = FileAPIPath.Combine(destdir, textureFile);
                    SolbeTec.FileAPI.FileSystem.FileExists(outputfile, (_fileResult, _userData) =>
                    {
                        if ((FileError)_fileResult == FileError.OK)
                        {
                            try
                            {
                                SolbeTec.FileAPI.FileSystem.OpenFile(outputfile);
                            }
                            catch (Exception exp)
                            {
                                Log.WriteLine(eLog.Error, "Open Error: " + exp.Message);
                            }
                        }
                    },
                    (FileError _fileError, string _filepath, Object _userData) =>
                    {
                    }
                    );
                    // A nonzero exit code is logged after the open attempts.
                    if (_exitcode != 0)
                    {
                        Log.WriteLine(eLog.Error, "Error '{0}' creating texture page preview", _exitcode);
                    }
                };
                command.OnCompletion.DoEveryTime(completion);
                command.RunAsync(true);
            });
        }

        /// <summary>
        /// Returns the selected size string as this preference's value.
        /// </summary>
        public object GetSettings()
        {
            return m_currentSetting;
        }

        private void ApplySettings()
        {
            // Pushes the stored setting into the combo; it needs m_comboBox, so it can run only
            // after the layout is created.
            m_comboBox.ValueFromString(m_currentSetting);
        }

        public void UpdateValue(Preference _pref) { }
    }

    /// <summary>
    /// Exposes an NSISInstallScripts object as the game.Windows.Installer preference of type
    /// text_file_copy; the constructor ensures the property is non-null.
    /// </summary>
    public class NSISInstallScriptsProxy
    {        
        [Prefs("game.Windows.Installer", "NSIS Installer Scripts", "nsis_installer_scripts", ePrefType.text_file_copy)]
        public NSISInstallScripts InstallScripts { get; set; }

        public NSISInstallScriptsProxy()
        {
            InstallScripts = new NSISInstallScripts();
        }
    }

    public class NSISInstallScripts
    {
        /// <summary>
        /// A single Proxy string preference, initialised to empty so it is never null after
        /// construction.
        /// </summary>
        [Prefs("Proxy", "Proxy")]
        public string Proxy { get; set; }

        public NSISInstallScripts()
        {
            Proxy = string.Empty;
        }
    }
}
