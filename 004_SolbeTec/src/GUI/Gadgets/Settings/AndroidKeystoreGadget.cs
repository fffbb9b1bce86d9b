/*
 * Edits an Android signing keystore setting. Boxes from a loaded layout show and collect the
 * keystore path, the two passwords, the alias and the certificate name fields, and GetSettings
 * writes them back into the settings object, encrypting the passwords. Initialise loads the
 * settings and the layout; the layout-created handler then binds the boxes and buttons, sets up
 * change forwarding and has ApplySettings fill the boxes. The three buttons run keytool and
 * openssl as child processes: one creates a keystore, one lists an existing keystore to read back
 * its owner fields, and one computes key hashes. Tool results come back through console write
 * listeners. Each is attached just before its process runs and parses the output into the
 * read-only hash boxes or the name boxes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using SolbeTec.Core.Utils;
using SolbeTec.FileAPI;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Layout;
using SolbeTec.Resources;

namespace SolbeTec.GUI.Gadgets.Settings
{
    [SettingsGadgetAttribute(Core.Utils.Preferences.ePrefType.android_keystore, typeof(SolbeTec.Plugins.Build.AndroidKeystore))]
    public class AndroidKeystoreGadget : StackPanel, ISettingsGadget
    {
        /// <summary>
        /// Both events are returned by ref so subscribers work on the stored struct fields; a
        /// by-value struct property would hand out a copy, and listeners added to that copy would
        /// be lost.
        /// </summary>
        public ref WeakEventStruct<InputValueChanged> OnValueChanged { get { return ref m_backing_OnValueChanged; } }
        public ref WeakEventStruct<InputValueChanged> OnForceSave { get { return ref m_backing_OnForceSave; } }

        WeakEventStruct<InputValueChanged> m_backing_OnValueChanged = new WeakEventStruct<InputValueChanged>();
        WeakEventStruct<InputValueChanged> m_backing_OnForceSave = new WeakEventStruct<InputValueChanged>();

        /// <summary>
        /// The object taken from the preference value; ApplySettings reads it, and GetSettings and
        /// UpdateValue write into this same instance instead of building a new one.
        /// </summary>
        SolbeTec.Plugins.Build.AndroidKeystore m_settings;
        FileInputGadget m_filename;
        SolbeTec.GUI.Gadgets.TextBox m_password;
        SolbeTec.GUI.Gadgets.TextBox m_alias;
        SolbeTec.GUI.Gadgets.TextBox m_alias_password;
        SolbeTec.GUI.Gadgets.TextBox m_common_name;
        SolbeTec.GUI.Gadgets.TextBox m_organisational_unit;
        SolbeTec.GUI.Gadgets.TextBox m_organisation;
        SolbeTec.GUI.Gadgets.TextBox m_location;
        SolbeTec.GUI.Gadgets.TextBox m_country;
        /// <summary>
        /// Both hash boxes are filled only from tool output in OnShowHash, through ReadKey and
        /// ReadSha1, and become read-only once the layout exists.
        /// </summary>
        SolbeTec.GUI.Gadgets.TextBox m_keyhash;
        SolbeTec.GUI.Gadgets.TextBox m_keyhash_sha1;
        SolbeTec.GUI.Gadgets.Button m_import;
        SolbeTec.GUI.Gadgets.Button m_showhash;
        SolbeTec.GUI.Gadgets.Button m_generatehash;

        /// <summary>
        /// All setup happens in Initialise; until it runs, every field here is unset.
        /// </summary>
        public AndroidKeystoreGadget()
        {
        }

        /// <summary>
        /// Order matters here: m_settings is assigned before the layout is added and
        /// LayoutCreated() is called, because the OnLayoutCreated handler registered just above
        /// only fills the boxes when m_settings is non-null.
        /// </summary>
        public void Initialise(Core.Utils.Preferences.Preference _pref, GMOptionsBase _optionsResourceID)
        {
            StyleName = "androidkeystore_style";
            OnRender.DoEveryTime(RenderContent);
            OnLayoutCreated.DoOnce(this.AndroidKeystore_LayoutCreated);

            m_settings = (SolbeTec.Plugins.Build.AndroidKeystore)_pref.value;
            // The passwords come from their own preference keys: for a preference named X these
            // are X.keystore_password and X.keystore_alias_password, and they replace whatever the
            // value object held. ApplySettings decrypts them, so they are expected in the
            // encrypted form that GetSettings produces.
            m_settings.password = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get<string>(_pref.name + ".keystore_password");
            m_settings.alias_password = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get<string>(_pref.name + ".keystore_alias_password");

            // The layout named settings_layout_androidkeystore supplies the boxes and buttons that
            // AndroidKeystore_LayoutCreated looks up by name.
            AddLayout(LayoutManager.RetrieveLayout(LayoutManager.RetrieveLayoutID("settings_layout_androidkeystore")));

            LayoutCreated();
        }

        /// <summary>
        /// Runs once after the layout exists. It finds each box and button by its layout name,
        /// wires the three buttons, fills the boxes and then sets up change forwarding.
        /// </summary>
        private void AndroidKeystore_LayoutCreated()
        {
            m_filename = FindGadget<FileInputGadget>("filename");
            m_password = FindGadget<SolbeTec.GUI.Gadgets.TextBox>("password");
            m_alias = FindGadget<SolbeTec.GUI.Gadgets.TextBox>("alias");
            m_alias_password = FindGadget<SolbeTec.GUI.Gadgets.TextBox>("alias_password");
            m_common_name = FindGadget<SolbeTec.GUI.Gadgets.TextBox>("common_name");
            m_organisational_unit = FindGadget<SolbeTec.GUI.Gadgets.TextBox>("organisational_unit");
            m_organisation = FindGadget<SolbeTec.GUI.Gadgets.TextBox>("organisation");
            m_location = FindGadget<SolbeTec.GUI.Gadgets.TextBox>("location");
            m_country = FindGadget<SolbeTec.GUI.Gadgets.TextBox>("country");
            m_keyhash = FindGadget<SolbeTec.GUI.Gadgets.TextBox>("keyhash");
            m_keyhash_sha1 = FindGadget<SolbeTec.GUI.Gadgets.TextBox>("keyhash_sha1");
            m_import = FindGadget<SolbeTec.GUI.Gadgets.Button>("import");
            m_showhash = FindGadget<SolbeTec.GUI.Gadgets.Button>("show_keyhash");
            m_generatehash = FindGadget<SolbeTec.GUI.Gadgets.Button>("generate_keyhash");

            m_keyhash.ReadOnly = true;
            m_keyhash_sha1.ReadOnly = true;

            m_showhash.OnButtonClick.DoEveryTime(this.OnShowHash);
            m_generatehash.OnButtonClick.DoEveryTime(this.OnGenerateHash);
            m_import.OnButtonClick.DoEveryTime(this.OnImport);

            // With no settings object, the boxes are left as the layout created them.
            if (m_settings != null)
            {
                ApplySettings();
            }

            // Forwarding is wired only if OnValueChanged already has listeners at the moment the
            // layout is created; a listener added later receives no text-change events from these
            // boxes. Each event carries only the new text of the box that changed, so a listener
            // must call GetSettings to read the whole state.
            if (OnValueChanged.HasListeners)
            {
                if (m_filename != null)
                {
                    m_filename.OnTextChanged.DoEveryTime((string value) =>
                    {
                        OnValueChanged.Throw(value);
                    });
                }
                if (m_password != null)
                {
                    m_password.OnTextChanged.DoEveryTime((string value) =>
                    {
                        OnValueChanged.Throw(value);
                    });
                }
                if (m_alias != null)
                {
                    m_alias.OnTextChanged.DoEveryTime((string value) =>
                    {
                        OnValueChanged.Throw(value);
                    });
                }
                if (m_alias_password != null)
                {
                    m_alias_password.OnTextChanged.DoEveryTime((string value) =>
                    {
                        OnValueChanged.Throw(value);
                    });
                }
                if (m_common_name != null)
                {
                    m_common_name.OnTextChanged.DoEveryTime((string value) =>
                    {
                        OnValueChanged.Throw(value);
                    });
                }
                if (m_organisational_unit != null)
                {
                    m_organisational_unit.OnTextChanged.DoEveryTime((string value) =>
                    {
                        OnValueChanged.Throw(value);
                    });
                }
                if (m_organisation != null)
                {
                    m_organisation.OnTextChanged.DoEveryTime((string value) =>
                    {
                        OnValueChanged.Throw(value);
                    });
                }
                if (m_location != null)
                {
                    m_location.OnTextChanged.DoEveryTime((string value) =>
                    {
                        OnValueChanged.Throw(value);
                    });
                }
            }
        }

        /// <summary>
        /// Copies m_settings into the boxes, decrypting both passwords with ENCRYPTION_TYPE1 and
        /// the current user's salt. It uses every box directly, so it may only run after
        /// AndroidKeystore_LayoutCreated has looked them up.
        /// </summary>
        void ApplySettings()
        {
            m_filename.Text = m_settings.filename;
            m_password.Text = Core.Utils.EncryptionUtil.Decrypt(m_settings.password, eEncryptionApproach.ENCRYPTION_TYPE1, IDE.CurrentUser.EncryptionSalt);
            m_alias.Text = m_settings.alias;
            m_alias_password.Text = Core.Utils.EncryptionUtil.Decrypt(m_settings.alias_password, eEncryptionApproach.ENCRYPTION_TYPE1, IDE.CurrentUser.EncryptionSalt);
            // Because of the fallback, GetSettings later saves the keystore password text as the
            // alias password, so the fallback is stored on the next save.
            if (String.IsNullOrEmpty(m_settings.alias_password))
            {
                //empty alias_password, fallback to password
                m_alias_password.Text = Core.Utils.EncryptionUtil.Decrypt(m_settings.password, eEncryptionApproach.ENCRYPTION_TYPE1, IDE.CurrentUser.EncryptionSalt);
            }
            m_common_name.Text = m_settings.common_name;
            m_organisational_unit.Text = m_settings.organisation_unit;
            m_organisation.Text = m_settings.organisation;
            m_location.Text = m_settings.location;
            m_country.Text = m_settings.country;
        }

        /// <summary>
        /// Writes every box back into the same m_settings instance and returns it. Both passwords
        /// are encrypted with the same approach and salt that ApplySettings uses to decrypt, so a
        /// save followed by a load gives back the typed text.
        /// </summary>
        public object GetSettings()
        {
            m_settings.filename = m_filename.Text;
            m_settings.password = Core.Utils.EncryptionUtil.Encrypt(m_password.Text, eEncryptionApproach.ENCRYPTION_TYPE1, IDE.CurrentUser.EncryptionSalt);
            m_settings.alias_password = Core.Utils.EncryptionUtil.Encrypt(m_alias_password.Text, eEncryptionApproach.ENCRYPTION_TYPE1, IDE.CurrentUser.EncryptionSalt);
            m_settings.alias = m_alias.Text;
            m_settings.common_name = m_common_name.Text;
            m_settings.organisation_unit = m_organisational_unit.Text;
            m_settings.organisation = m_organisation.Text;
            m_settings.location = m_location.Text;
            m_settings.country = m_country.Text;
            return m_settings;
        }

        /// <summary>
        /// Applies one changed sub-preference. The last dot-separated part of its name is compared
        /// with the full_name of each AndroidKeystore property's Prefs attribute, and the first
        /// match receives _pref.value. For example, for a name a.b.c the value of specified is c,
        /// so only a property whose full_name is exactly c is set. When nothing matches, nothing is
        /// written, but the boxes are still refreshed from m_settings.
        /// </summary>
        public void UpdateValue(Core.Utils.Preferences.Preference _pref)
        {
            String[] prefs = _pref.name.Split('.');
            String specified = prefs[prefs.Length - 1];

            System.Reflection.PropertyInfo[] pis = typeof(SolbeTec.Plugins.Build.AndroidKeystore).GetProperties();
            for (int i = 0; i < pis.Length; ++i)
            {
                var property = pis[i];
                Core.Utils.Preferences.Prefs info = property.GetCustomAttribute<Core.Utils.Preferences.Prefs>();
                if ((info != null) && (info.full_name.Equals(specified)))
                {
                    SolbeTec.Core.Utils.Preferences.PreferencesManager.SetValue(_pref.value, m_settings, property);

                    break;
                }
            }

            ApplySettings();
        }

        /// <summary>
        /// Fills both hash boxes from the keystore named in the filename box by chaining four tool
        /// runs. keytool exports the alias's certificate to a temp file, openssl writes its binary
        /// SHA-1 digest, openssl base64-encodes that digest to the console, and keytool -list -v
        /// prints the SHA1 fingerprint. If any run fails, a warning is shown and the chain stops
        /// there.
        /// </summary>
        void OnShowHash()
        {
            // Any nonzero result from the existence check ends the method silently, before any
            // tool runs.
            if (FileAPI.FileSystem.FileExists(FileAPI.FileSystem.PlatformSafePath(m_filename.Text)).wait() != 0)
                return;

            // Whatever the stored preference holds, jdk_location ends up equal to android_jdk: if
            // the two differ it is replaced, and otherwise they already match. OnGenerateHash and
            // OnImport resolve the JDK with the same steps.
            string jdk_location = Core.Utils.Preferences.PreferencesManager.Get<string>("machine.Platform Settings.Android.Paths.jdk_location");
            if (SolbeTec.Plugins.Build.Preferences.android_jdk != jdk_location)
            {
                jdk_location = SolbeTec.Plugins.Build.Preferences.android_jdk;
            }

            string strKeytool = FileAPIPath.Combine(jdk_location, MacroExpansion.Expand("${keytool_exe_path}"));
            // Both the java and keytool executables must exist under the JDK before any process is
            // started.
            if (!File.Exists(Path.Combine(jdk_location, MacroExpansion.Expand("${java_exe_path}"))) || !File.Exists(strKeytool))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_jdk_error");

                return;
            }

            string opensslLocation = Core.Utils.FileAPIPath.Combine("${runtimeLocation}", MacroExpansion.Expand("${openssl_exe_path}"));
            // On Mac and Linux the bare name openssl is run instead of the copy under the runtime
            // location.
            if (global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Mac || global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Linux)
            {
                opensslLocation = "openssl";
            }

            // JAVA_HOME points each child process at the chosen JDK. The same dictionary is reused
            // for all four runs, so the OPENSSL_CONF entry added later is also passed to the final
            // keytool run.
            Dictionary<string, string> customEnv = new Dictionary<string, string>();
            customEnv["JAVA_HOME"] = jdk_location;

            // keybin holds the exported certificate and keysha holds its raw digest; both sit in
            // the temp directory and are not deleted here.
            string strKeybin = Core.Utils.FileAPIPath.Combine(Core.Utils.MacroExpansion.Expand("${temp_directory}"), "keybin");
            string strKeysha = Core.Utils.FileAPIPath.Combine(Core.Utils.MacroExpansion.Expand("${temp_directory}"), "keysha");

            // Every user value goes through EscapeArgument and is wrapped in quotes, so spaces,
            // quotes and trailing backslashes stay inside a single argument.
            string strKeystoreArgBin = "-exportcert" +
                " -alias \"" + EscapeArgument(m_alias.Text) + "\"" +
                " -keystore \"" + EscapeArgument(m_filename.Text) + "\"" +
                " -storepass \"" + EscapeArgument(m_password.Text) + "\"" +
                " -file \"" + strKeybin + "\"";

            // When this preference is on, the output panel is opened before each run, and the flag
            // is also passed to each CmdProcess.
            bool bShowCommands = SolbeTec.Core.Utils.Preferences.PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCommandsInCompileWindow");
            if (bShowCommands)
            {
                SolbeTec.Plugins.Command.execute("open_output_panel");
            }

            var keyTool = new Core.Utils.CmdProcess(strKeytool, strKeystoreArgBin, SolbeTec.Core.Utils.eOutputStream.Information, bShowCommands, customEnv);
            if (keyTool.Run() != 0)
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_show_error");
                return;
            }

            // OPENSSL_CONF points openssl at the openssl.cnf under the runtime location, except
            // when .NET reports MacOSX as the platform.
            if (Environment.OSVersion.Platform != PlatformID.MacOSX)
                customEnv["OPENSSL_CONF"] = Core.Utils.FileAPIPath.Combine(Core.Utils.MacroExpansion.Expand("${runtimeLocation}"), "bin", "openssl.cnf");

            // Produces the 20-byte binary SHA-1 of the exported certificate; the base64 step below
            // turns those 20 bytes into the 28 characters that ReadKey captures.
            string strOpenSSLArgBin = "sha1" +
                " -binary" +
                " -out \"" + strKeysha + "\"" +
                " \"" + strKeybin + "\" ";

            if (bShowCommands)
            {
                SolbeTec.Plugins.Command.execute("open_output_panel");
            }

            var opensslKeybin = new Core.Utils.CmdProcess(opensslLocation, strOpenSSLArgBin, SolbeTec.Core.Utils.eOutputStream.Information, bShowCommands, customEnv);
            if (opensslKeybin.Run() != 0)
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_show_error");
                return;
            }

            string strOpensslArgSha = "base64" +
                " -in \"" + strKeysha + "\"";

            if (bShowCommands)
            {
                SolbeTec.Plugins.Command.execute("open_output_panel");
            }

            Core.Utils.CmdProcess process = new CmdProcess(opensslLocation, strOpensslArgSha, SolbeTec.Core.Utils.eOutputStream.Information, bShowCommands, customEnv);

            // ReadKey stops listening at the first output; if none comes, the post-input handler
            // below removes it.
            Core.Utils.StudioConsole.OnWrite.DoEveryTime(ReadKey);
            // The box is emptied before the run because ReadKey only accepts output while
            // m_keyhash is empty.
            m_keyhash.Text = "";
            if (process.Run() != 0)
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_show_error");
                return;
            }

            // This listing prints the SHA1 fingerprint line that ReadSha1 looks for.
            string strKeystoreArgSha = "-keystore \"" + EscapeArgument(m_filename.Text) + "\"" +
                " -alias \"" + EscapeArgument(m_alias.Text) + "\"" +
                " -storepass \"" + EscapeArgument(m_password.Text) + "\"" +
                " -list -v ";

            if (bShowCommands)
            {
                SolbeTec.Plugins.Command.execute("open_output_panel");
            }

            SolbeTec.Core.Utils.CmdProcess cmd = new SolbeTec.Core.Utils.CmdProcess(strKeytool, strKeystoreArgSha, SolbeTec.Core.Utils.eOutputStream.Information, bShowCommands, customEnv);

            // The listener is attached and the box emptied before the run for the same reason as
            // with ReadKey: ReadSha1 ignores output once its box holds text.
            SolbeTec.Core.Utils.StudioConsole.OnWrite.DoEveryTime(ReadSha1);
            m_keyhash_sha1.Text = "";
            int result = cmd.Run();

            // After the next input pass both listeners are detached, which covers the case where
            // no matching output arrived. This handler is registered only after the last run; an
            // early return above skips it.
            GUI.WindowManager.OnPostInput.DoEveryTime(() =>
            {
                SolbeTec.Core.Utils.StudioConsole.OnWrite.Remove(ReadKey);
                SolbeTec.Core.Utils.StudioConsole.OnWrite.Remove(ReadSha1);
            });

            if (result != 0)
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_jdk_error");
                return;
            }
        }

        /// <summary>
        /// Creates a new keystore with keytool -genkey and then shows its hashes. The checks run in
        /// the order written, and the first failure shows its own warning and stops. The alias and
        /// the five name fields must pass ValidateText, both passwords must pass ValidatePassword,
        /// and both passwords need at least six characters.
        /// </summary>
        void OnGenerateHash()
        {
            if (!ValidateText(m_alias.Text))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_invalid_alias");
                return;
            }
            if (!ValidatePassword(m_password.Text))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_invalid_password");
                return;
            }
            if (!ValidatePassword(m_alias_password.Text))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_invalid_alias_password");
                return;
            }
            if (!ValidateText(m_common_name.Text))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_invalid_commonname");
                return;
            }
            if (!ValidateText(m_organisational_unit.Text))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_invalid_orgunit");
                return;
            }
            if (!ValidateText(m_organisation.Text))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_invalid_org");
                return;
            }
            if (!ValidateText(m_location.Text))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_invalid_location");
                return;
            }
            if (!ValidateText(m_country.Text))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_invalid_country");
                return;
            }
            // For example, a five-character password passes ValidatePassword but is stopped here.
            if (6 > m_password.Text.Length)
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_small_pass");
                return;
            }
            if (6 > m_alias_password.Text.Length)
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_small_alias");
                return;
            }

            string jdk_location = Core.Utils.Preferences.PreferencesManager.Get<string>("machine.Platform Settings.Android.Paths.jdk_location");
            if (SolbeTec.Plugins.Build.Preferences.android_jdk != jdk_location)
            {
                jdk_location = SolbeTec.Plugins.Build.Preferences.android_jdk;
            }

            string strKeytool = FileAPIPath.Combine(jdk_location, MacroExpansion.Expand("${keytool_exe_path}"));
            if (!File.Exists(Path.Combine(jdk_location, MacroExpansion.Expand("${java_exe_path}"))) || !File.Exists(strKeytool))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_jdk_error");

                return;
            }

            // The save dialog offers a .keystore filter and defaults the file name to the project
            // name; the chosen path arrives as the callback's first argument.
            var resultDialog = FileSystem.SaveFileDialog();
            resultDialog.Filters.Add(new Tuple<string, string>(SolbeTec.Core.Utils.Language.GetString("FileFilters_Info", "Android Keystore"), "*.keystore"));
            resultDialog.FileName = SolbeTec.Plugins.Build.Common.ProjectName;
            resultDialog.ShowDialog((_a, _b) =>
            {
                string path = (string)_a;

                // An existing file at that path is deleted first, so keytool creates a new
                // keystore rather than adding an entry to the old one.
                if (FileAPI.FileSystem.FileExists(FileAPI.FileSystem.PlatformSafePath(path)).wait() == global::Core.CoreOS.FileAPI.FileError.OK)
                {
                    FileAPI.FileSystem.DeleteFile(path).wait();
                }

                // Builds the distinguished name, for example CN=App, OU=Dev, O=Org, L=Town, C=XX.
                // ValidateText allows neither commas nor equals signs, so no field can add another
                // part to it.
                string dnName = "CN=" + m_common_name.Text + ", OU=" + m_organisational_unit.Text + ", O=" + m_organisation.Text + ", L=" + m_location.Text + ", C=" + m_country.Text;

                // The alias's key gets its own password through -keypass, while -storepass
                // protects the store as a whole; the key is RSA.
                string strArgs = "-genkey -v" +
                    " -keystore \"" + EscapeArgument(path) + "\"" +
                    " -alias \"" + EscapeArgument(m_alias.Text) + "\"" +
                    " -keyalg RSA" +
                    " -validity 10000" +
                    " -keypass \"" + EscapeArgument(m_alias_password.Text) + "\"" +
                    " -storepass \"" + EscapeArgument(m_password.Text) + "\"" +
                    " -dname \"" + EscapeArgument(dnName) + "\"";

                Dictionary<string, string> customEnv = new Dictionary<string, string>();
                customEnv["JAVA_HOME"] = jdk_location;

                // Output is always shown here, whatever the show-commands preference says, and the
                // exit code is not read. OnShowHash then runs on the new path and returns early if
                // no file exists there.
                SolbeTec.Plugins.Command.execute("open_output_panel");
                var process = new Core.Utils.CmdProcess(strKeytool, strArgs, SolbeTec.Core.Utils.eOutputStream.Information, true, customEnv);
                process.Run();

                m_filename.Text = path;
                OnShowHash();
            }, (_a, _c, _b) =>
            {
                Core.Utils.Log.WriteLine(Core.Utils.eLog.Info, "Keystore Generation Cancelled");
            });
        }

        /// <summary>
        /// Reads the owner fields back from an existing keystore. After the same JDK checks, the
        /// file is checked asynchronously. If it exists, keytool -list -v runs while ReadImport
        /// parses its output into the name boxes.
        /// </summary>
        void OnImport()
        {
            string jdk_location = Core.Utils.Preferences.PreferencesManager.Get<string>("machine.Platform Settings.Android.Paths.jdk_location");
            if (SolbeTec.Plugins.Build.Preferences.android_jdk != jdk_location)
            {
                jdk_location = SolbeTec.Plugins.Build.Preferences.android_jdk;
            }

            string strKeytool = FileAPIPath.Combine(jdk_location, MacroExpansion.Expand("${keytool_exe_path}"));
            if (!File.Exists(Path.Combine(jdk_location, MacroExpansion.Expand("${java_exe_path}"))) || !File.Exists(strKeytool))
            {
                MessageDialog.ShowWarning("keystore_error", "keystore_jdk_error");

                return;
            }

            // Only the OK and InvalidData results are acted on; any other result ends the callback
            // without doing anything.
            FileAPI.FileSystem.FileExists(m_filename.Text, (_res, _ud) =>
            {
                if ((global::Core.CoreOS.FileAPI.FileError)_res == global::Core.CoreOS.FileAPI.FileError.OK)
                {
                    Dictionary<string, string> customEnv = new Dictionary<string, string>();
                    customEnv["JAVA_HOME"] = jdk_location;

                    string strKeystoreArgSha = "-keystore \"" + EscapeArgument(m_filename.Text) + "\"" +
                        " -alias \"" + EscapeArgument(m_alias.Text) + "\"" +
                        " -storepass \"" + EscapeArgument(m_password.Text) + "\"" +
                        " -list -v ";

                    SolbeTec.Plugins.Command.execute("open_output_panel");
                    SolbeTec.Core.Utils.CmdProcess cmd = new SolbeTec.Core.Utils.CmdProcess(strKeytool, strKeystoreArgSha, SolbeTec.Core.Utils.eOutputStream.Information, true, customEnv);

                    // These five boxes are cleared first, so any field missing from the keystore's
                    // owner line stays empty instead of keeping old text.
                    m_common_name.Text = "";
                    m_country.Text = "";
                    m_location.Text = "";
                    m_organisation.Text = "";
                    m_organisational_unit.Text = "";

                    SolbeTec.Core.Utils.StudioConsole.OnWrite.DoEveryTime(ReadImport);

                    cmd.Run();

                    // ReadImport is detached after the next input pass.
                    GUI.WindowManager.OnPostInput.DoEveryTime(() =>
                    {
                        SolbeTec.Core.Utils.StudioConsole.OnWrite.Remove(ReadImport);
                    });

                }
                else if (global::Core.CoreOS.FileAPI.FileError.InvalidData == (global::Core.CoreOS.FileAPI.FileError)_res)
                {
                    //no file, open browse dialog
                    m_filename.Browse();
                }
            }, null);
        }

        /// <summary>
        /// Escapes a value to be placed between double quotes on a command line. Backslashes stay
        /// literal unless they come before a quote or at the end of the value. For example, the
        /// four characters a\"b become a\\\"b: the one backslash before the quote becomes 2*1+1=3
        /// backslashes, followed by the quote. C:\dir\ becomes C:\dir\\, so the caller's closing
        /// quote is not escaped. Null or empty input gives an empty string, which the caller's
        /// quotes turn into an empty argument.
        /// </summary>
        static string EscapeArgument(string _value)
        {
            if (string.IsNullOrEmpty(_value))
            {
                return "";
            }

            var sb = new System.Text.StringBuilder();
            int backslashes = 0;
            // Backslashes are held back in a count until the next character decides how many to
            // write.
            foreach (char c in _value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }

        /// <summary>
        /// True only for a non-empty string whose every character appears in s_validChars; null and
        /// empty both fail.
        /// </summary>
        bool ValidateText(string _text)
        {
            if (String.IsNullOrEmpty(_text))
            {
                return false;
            }

            foreach (char c in _text)
            {
                if (!s_validChars.Contains(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as ValidateText, checked against the wider s_validPass set, which still
        /// contains no double quote or backslash.
        /// </summary>
        bool ValidatePassword(string _text)
        {
            if (String.IsNullOrEmpty(_text))
            {
                return false;
            }

            foreach (char c in _text)
            {
                if (!s_validPass.Contains(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Letters here are ASCII only, so a value containing an accented letter such as é fails
        /// validation.
        /// </summary>
        static string s_validChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 !._@()-+";
        static string s_validPass = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 ':;!£$%^&*()_-+={[}]@~#<,>.?/";

        /// <summary>
        /// Listens to console output from the keytool -list -v run. It ignores output that is not
        /// Information, and any output once the box has text. It splits each chunk on CRLF and then
        /// LF, and takes the first piece that contains SHA1:. Splitting "\t SHA1: AA:BB" on spaces,
        /// with empty parts dropped, gives \t, SHA1: and AA:BB, so index 2 is the fingerprint. The
        /// box is written on the next post-layout pass rather than here.
        /// </summary>
        void ReadSha1(SolbeTec.Core.Utils.eOutputType _WriteType, SolbeTec.Core.Utils.eOutputStream _stream, Guid _key, object _obj)
        {
            if (_stream != SolbeTec.Core.Utils.eOutputStream.Information) return;
            if (!String.IsNullOrEmpty(m_keyhash_sha1.Text)) return;

            string output = _obj as string;
            if (output != null)
            {
                string[] lines = output.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    string[] words = line.Split(new string[] { "\n" }, StringSplitOptions.None);
                    foreach (string word in words)
                    {
                        if (word.Contains("SHA1:"))
                        {
                            string[] split = word.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                            GUI.WindowManager.OnPostLayout.DoOnce(delegate ()
                            {
                                m_keyhash_sha1.Text = split[2];
                            });
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Listens to console output from the openssl base64 run; the captured chunk is put in the
        /// box as it is, without trimming.
        /// </summary>
        void ReadKey(SolbeTec.Core.Utils.eOutputType _WriteType, SolbeTec.Core.Utils.eOutputStream _stream, Guid _key, object _obj)
        {
            if (_stream != SolbeTec.Core.Utils.eOutputStream.Information) return;
            
            string output = _obj as string;
            // This keeps the first non-empty stdout chunk. That is expected to be the base64
            // digest from openssl. The box is filled later, so ReadKey stops listening here, or
            // each line of the keytool -list run would queue its own fill.
            if (output != null && string.IsNullOrEmpty(m_keyhash.Text))
            {
                SolbeTec.Core.Utils.StudioConsole.OnWrite.Remove(ReadKey);
                GUI.WindowManager.OnPostLayout.DoOnce(delegate ()
                {
                    m_keyhash.Text = output;
                });
            }
        }

        /// <summary>
        /// Listens to console output from the import listing. It finds the first piece of a chunk
        /// containing Owner:, splits it on comma plus space, and fills each name box from the text
        /// after its key. Keys are tested in the order CN=, OU=, O=, L=, C=, and each part goes to
        /// the first one it contains. For example, Owner: CN=App, OU=Dev, O=Org, L=Town, C=XX gives
        /// the parts Owner: CN=App, OU=Dev, O=Org, L=Town and C=XX, and taking the text after CN=
        /// drops the Owner: prefix. Unlike the hash listeners, it sets the boxes at once.
        /// </summary>
        void ReadImport(SolbeTec.Core.Utils.eOutputType _WriteType, SolbeTec.Core.Utils.eOutputStream _stream, Guid _key, object _obj)
        {
            if (_stream != SolbeTec.Core.Utils.eOutputStream.Information) return;

            string output = _obj as string;
            if (output != null)
            {
                string[] lines = output.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    string[] words = line.Split(new string[] { "\n" }, StringSplitOptions.None);
                    foreach (string word in words)
                    {
                        if (word.Contains("Owner:"))
                        {
                            string[] splits = word.Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string split in splits)
                            {
                                if (split.Contains("CN="))
                                {
                                    m_common_name.Text = split.Split(new string[] { "CN=" }, StringSplitOptions.None)[1];
                                }
                                else
                                {
                                    if (split.Contains("OU="))
                                    {
                                        m_organisational_unit.Text = split.Split(new string[] { "OU=" }, StringSplitOptions.None)[1];
                                    }
                                    else
                                    {
                                        if (split.Contains("O="))
                                        {
                                            m_organisation.Text = split.Split(new string[] { "O=" }, StringSplitOptions.None)[1];
                                        }
                                        else
                                        {
                                            if (split.Contains("L="))
                                            {
                                                m_location.Text = split.Split(new string[] { "L=" }, StringSplitOptions.None)[1];
                                            }
                                            else
                                            {
                                                if (split.Contains("C="))
                                                {
                                                    m_country.Text = split.Split(new string[] { "C=" }, StringSplitOptions.None)[1];
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            return;
                        }
                    }
                }
            }
        }
    }
}
