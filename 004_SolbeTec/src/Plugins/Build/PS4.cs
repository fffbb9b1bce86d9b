/*
 * Provides an IDE editor window for the per-user list of PS4 devices, and the device manager that
 * holds that list. PS4DeviceEditor builds one window, shared through a static field, and fills its
 * device_stack panel with a row for each entry in PS4DeviceManager.UserDeviceSettings. Rows can be
 * added, removed, or checked by running a remote echo through plink. When the window begins to
 * close, every row is read back and its password is encrypted with the current user's salt. The
 * dictionary is then rebuilt, keyed by display name, and the user device store is saved.
 * PS4DeviceManager only holds that dictionary and the selected device name, and passes the
 * dictionary out through Save and in through Load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.KeyboardShortcuts;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Editor module for PS4 device entries. Because the window field is static, a second
    /// activation brings the existing window forward instead of opening another.
    /// </summary>
    [Module("PS4 Device Editor", "Allows management of devices for each platform")]
    public class PS4DeviceEditor : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Package passed to Initialise. It is set only when this instance goes on to open or
        /// restore the window, and Package and TestConnection read it.
        /// </summary>
        private ModulePackage m_ide;
        /// <summary>
        /// Shared by all instances. It is non-null while an editor window is open, and OnDestroyed
        /// clears it so the next Initialise builds a fresh window.
        /// </summary>
        private static SolbeTec.GUI.Window m_editorWindow;

        #region Plug-in Required implementations
        public ModulePackage Package => m_ide;

        /// <summary>
        /// If a window already exists, this instance deactivates itself and focuses that window.
        /// Otherwise, a first Params entry that is an XmlNode restores from a saved layout,
        /// deferred until layout restore completes. Any other non-null Params opens the editor
        /// directly, and null Params opens nothing.
        /// </summary>
        public void Initialise(ModulePackage _ide)
        {
            if (m_editorWindow != null)
            {
                //deactivate and focus on existing window
                PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
                _ide.WindowManager.SetFocus(m_editorWindow);
                _ide.WindowManager.PanToGadget(m_editorWindow);
            }
            else
            {
                m_ide = _ide;
                if (_ide.Params != null)
                {
                    if (_ide.Params.Length > 0 && _ide.Params[0] is System.Xml.XmlNode)
                    {
                        LoadProjectLayout(_ide.Params[0] as System.Xml.XmlNode);
                        return;
                    }
                    OpenEditor();
                }
            }
        }

        /// <summary>
        /// Creates the PS4DeviceEditor layout, which must give exactly one Window gadget or an
        /// exception is thrown. That window is adopted and wired up only when no window exists yet.
        /// In every case the shared window is focused, panned to and returned.
        /// </summary>
        private GUI.Window OpenEditor()
        {
            List<GUI.IGadget> gadgets = Package.WindowManager.CreateLayout("PS4DeviceEditor");
            if (gadgets == null || gadgets.Count != 1 || !(gadgets[0] is GUI.Window))
            {
                throw new Exception();
            }

            if (m_editorWindow == null)
            {
                //create new window
                m_editorWindow = gadgets[0] as GUI.Window;
                Package.WindowManager.AddWindow(m_editorWindow);
                m_editorWindow.OnDestroyed.DoEveryTime(_ => OnDestroyed());
                // Saving is hooked to the start of closing, while the row gadgets still exist to
                // be read.
                m_editorWindow.OnCloseBegin.DoEveryTime(OnCloseBegin);

                //connect up functionality
                SolbeTec.GUI.Gadgets.Button addButton = m_editorWindow.FindGadget<GUI.Gadgets.Button>("add");
                SolbeTec.GUI.Gadgets.Button clearKeyButton = m_editorWindow.FindGadget<GUI.Gadgets.Button>("clear");
                if (addButton != null)
                {
                    addButton.OnButtonClick.DoEveryTime(AddDevice);
                }
                if (clearKeyButton != null)
                {
                    clearKeyButton.OnButtonClick.DoEveryTime(ClearKeys);
                }
                // Runs after m_editorWindow is assigned, because UpdateList finds the panel
                // through that field.
                UpdateList();
            }

            Package.WindowManager.SetFocus(m_editorWindow);
            Package.WindowManager.PanToGadget(m_editorWindow);
            return m_editorWindow;
        }
        private void OnDestroyed()
        {
            //null out the window we hooked up
            m_editorWindow = null;
            //tell the resource editor manager, something other than us is the current active editor
            PluginManager.ResourceEditorManager.DeactivateModule(GetType(), this);
        }
        /// <summary>
        /// Rebuilds the stored settings from the rows on screen. The dictionary is cleared first,
        /// so rows removed in the window also disappear from storage. Each row becomes a dictionary
        /// with displayname, hostname, username and encrypted_password keys. Nothing is written if
        /// the ps4 manager or the panel cannot be found.
        /// </summary>
        private void OnCloseBegin()
        {
            PS4DeviceManager deviceManager = User.DeviceManager.GetPlatformDeviceManager("ps4") as PS4DeviceManager;
            SolbeTec.GUI.Gadgets.StackPanel previousKeysList = m_editorWindow.FindGadget<SolbeTec.GUI.Gadgets.StackPanel>("device_stack");

            if (deviceManager != null && previousKeysList != null)
            {
                deviceManager.UserDeviceSettings.Clear();
                foreach (GUI.GUIBase gadget in previousKeysList.StackedGadgets)
                {
                    SolbeTec.GUI.Gadgets.TextBox serialText = gadget.FindGadget<SolbeTec.GUI.Gadgets.TextBox>("displayname");
                    SolbeTec.GUI.Gadgets.TextBox hostText = gadget.FindGadget<SolbeTec.GUI.Gadgets.TextBox>("hostname");
                    SolbeTec.GUI.Gadgets.TextBox userText = gadget.FindGadget<SolbeTec.GUI.Gadgets.TextBox>("username");
                    SolbeTec.GUI.Gadgets.PasswordTextBox passwordText = gadget.FindGadget<SolbeTec.GUI.Gadgets.PasswordTextBox>("password");

                    Dictionary<string, object> UserValues = new Dictionary<string, object>();

                    UserValues["displayname"] = serialText.Text;
                    UserValues["hostname"] = hostText.Text;
                    UserValues["username"] = userText.Text;
                    // Uses the Machine approach and the current user's salt. AddExistingDevice
                    // decrypts with the same pair, so the two calls must change together.
                    UserValues["encrypted_password"] = EncryptionUtil.Encrypt(passwordText.Text, eEncryptionApproach.Machine, IDE.CurrentUser.EncryptionSalt);

                    // Rows with an empty display name are discarded, since the name is the
                    // dictionary key. Of two rows with the same name, the later one is kept.
                    if (!string.IsNullOrEmpty(serialText.Text))
                    {
                        deviceManager.UserDeviceSettings[serialText.Text] = UserValues;
                    }
                }
                User.DeviceManager.Save();
            }
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// Plugin function that closes the shared window with reason Code. It does nothing when no
        /// editor window is open.
        /// </summary>
        [PluginFunction("close_ps4_device_editor", "close_project_layout", "Close PS4 device editor", "function")]
        public void close_device_editor()
        {
            if (m_editorWindow != null)
            {
                m_editorWindow.Close(GUI.Gadgets.eWindowCloseReason.Code);
            }
        }
        /// <summary>
        /// Appends an empty PS4DeviceEditor element, which is the exact element name
        /// LoadProjectLayout accepts.
        /// </summary>
        private void SaveLayout(System.Xml.XmlDocument _xmlDoc, System.Xml.XmlElement _layoutNode)
        {
            System.Xml.XmlElement node = _xmlDoc.CreateElement("PS4DeviceEditor");
            _layoutNode.AppendChild(node);
        }

        public void RestoreLayout(System.Xml.XmlNode _layoutNode)
        {

        }

        /// <summary>
        /// Acts only on an XmlElement named PS4DeviceEditor. The editor opens once the IDE has
        /// finished restoring the whole layout, not at once.
        /// </summary>
        private void LoadProjectLayout(System.Xml.XmlNode _layoutNode)
        {
            if (_layoutNode is System.Xml.XmlElement && _layoutNode.LocalName == "PS4DeviceEditor")
            {
                IDE.OnCompleteLayoutRestoreDo(() =>
                {
                    OpenEditor();
                    RestoreLayout(_layoutNode);
                });
            }
        }

        /// <summary>
        /// Removes every row from the panel, then adds one row for each stored entry, in dictionary
        /// order. If the panel is missing, AddExistingDevice is still called but returns without
        /// adding anything.
        /// </summary>
        private void UpdateList()
        {
            SolbeTec.GUI.Gadgets.StackPanel list = m_editorWindow.FindGadget<SolbeTec.GUI.Gadgets.StackPanel>("device_stack");
            if (list != null)
            {
                list.RemoveStackedGadgets(true);
            }

            PS4DeviceManager deviceManager = User.DeviceManager.GetPlatformDeviceManager("ps4") as PS4DeviceManager;

            if (deviceManager != null)
            {
                foreach (object deviceData in deviceManager.UserDeviceSettings.Values.ToList())
                {
                    AddExistingDevice(list, deviceData);
                }
            }
        }

        /// <summary>
        /// Adds a blank row built from the PS4DeviceGadget layout. The row is stored at close only
        /// if a display name has been typed into it.
        /// </summary>
        private void AddDevice()
        {
            SolbeTec.GUI.Gadgets.StackPanel targetPanel = m_editorWindow.FindGadget<SolbeTec.GUI.Gadgets.StackPanel>("device_stack");
            if (targetPanel == null)
            {
                return;
            }

            GUI.GUIBase targetGadget = Package.WindowManager.CreateLayout("PS4DeviceGadget")[0] as SolbeTec.GUI.Gadgets.Grid;
            AddToPanel(targetPanel, targetGadget);
        }

        /// <summary>
        /// Skips entries that are not a string-to-object dictionary, and does nothing without a
        /// panel. The row is added and its buttons wired before its boxes are filled. The
        /// displayname, hostname, username and encrypted_password keys are read with the indexer,
        /// so each key must be present.
        /// </summary>
        private void AddExistingDevice(SolbeTec.GUI.Gadgets.StackPanel _stack, object _target)
        {
            Dictionary<string, object> existingSetting = _target as Dictionary<string, object>;

            if (existingSetting == null)
            {
                return;
            }

            if (_stack == null)
            {
                return;
            }
            SolbeTec.GUI.GUIBase targetGadget = Package.WindowManager.CreateLayout("PS4DeviceGadget")[0] as SolbeTec.GUI.Gadgets.Grid;
            AddToPanel(_stack, targetGadget);

            SolbeTec.GUI.Gadgets.TextBox targetSerial = targetGadget.FindGadget<SolbeTec.GUI.Gadgets.TextBox>("displayname");
            SolbeTec.GUI.Gadgets.TextBox hostName = targetGadget.FindGadget<SolbeTec.GUI.Gadgets.TextBox>("hostname");
            SolbeTec.GUI.Gadgets.TextBox userName = targetGadget.FindGadget<SolbeTec.GUI.Gadgets.TextBox>("username");
            SolbeTec.GUI.Gadgets.PasswordTextBox password = targetGadget.FindGadget<SolbeTec.GUI.Gadgets.PasswordTextBox>("password");

            if (existingSetting["displayname"] != null)
            {
                targetSerial.Text = existingSetting["displayname"] as string;
            }
            if (existingSetting["hostname"] != null)
            {
                hostName.Text = existingSetting["hostname"] as string;
            }
            if (existingSetting["username"] != null)
            {
                userName.Text = existingSetting["username"] as string;
            }

            // A plain password key is encrypted into encrypted_password and removed from the
            // stored entry itself. For example, {password:"x"} becomes
            // {encrypted_password:Encrypt("x")}, and the box then shows "x" after decryption.
            if (existingSetting.ContainsKey("password") && existingSetting["password"] != null)
            {
                string unencryptedPassword = existingSetting["password"] as string;
                existingSetting["encrypted_password"] = EncryptionUtil.Encrypt(unencryptedPassword, eEncryptionApproach.Machine, IDE.CurrentUser.EncryptionSalt);
                existingSetting.Remove("password");
            }
            if (existingSetting["encrypted_password"] != null)
            {
                string encryptedPassword = existingSetting["encrypted_password"] as string;
                password.Text = EncryptionUtil.Decrypt(encryptedPassword, eEncryptionApproach.Machine, IDE.CurrentUser.EncryptionSalt);
            }
            
        }

        /// <summary>
        /// Adds the row to the panel and wires its buttons, and the row must contain a remove
        /// button. Remove detaches and destroys the row, so OnCloseBegin no longer sees it. The
        /// optional check button tests whatever the row's boxes hold at click time.
        /// </summary>
        private void AddToPanel(SolbeTec.GUI.Gadgets.StackPanel _stack, SolbeTec.GUI.GUIBase _targetGadget)
        {

            _stack.AddGadget(_targetGadget);
            _targetGadget.FindGadget<SolbeTec.GUI.Gadgets.Button>("remove").OnButtonClick.DoEveryTime(() =>
            {
                _stack.RemoveGadget(_targetGadget);
                _targetGadget.Destroy();
            });
            SolbeTec.GUI.Gadgets.Button checkButton = _targetGadget.FindGadget<SolbeTec.GUI.Gadgets.Button>("check");
            if (checkButton != null)
            {
                checkButton.OnButtonClick.DoEveryTime(() =>
                {
                    TestConnection(_targetGadget);
                });
            }
        }

        /// <summary>
        /// Does nothing if any of the host, user or password boxes is missing from the row.
        /// </summary>
        private void TestConnection(SolbeTec.GUI.GUIBase _targetGadget)
        {
            SolbeTec.GUI.Gadgets.TextBox hostName = _targetGadget.FindGadget<SolbeTec.GUI.Gadgets.TextBox>("hostname");
            SolbeTec.GUI.Gadgets.TextBox userName = _targetGadget.FindGadget<SolbeTec.GUI.Gadgets.TextBox>("username");
            SolbeTec.GUI.Gadgets.PasswordTextBox password = _targetGadget.FindGadget<SolbeTec.GUI.Gadgets.PasswordTextBox>("password");
            if (hostName != null && userName != null && password != null)
            {
                TestConnection(hostName.Text, userName.Text, password.Text);
            }
        }

        /// <summary>
        /// Runs plink to log in and echo a fixed phrase, and the connection counts as good only if
        /// that phrase appears in the output. The call blocks until plink exits, and the progress
        /// bar is shown for that whole time.
        /// </summary>
        private void TestConnection(string _host, string _user, string _pass)
        {
            m_ide.WindowManager.UpdateProgressBar("checking_device", 0.0f, true);

            Process process = new Process();
            process.StartInfo.FileName = MacroExpansion.Expand("${runtimeLocation}/bin/putty/plink.exe");
            // -batch makes plink refuse a host whose key is not cached or has changed, instead of asking.
            process.StartInfo.ArgumentList.Add("-batch");
            process.StartInfo.ArgumentList.Add("-pw");
            // A null password becomes an empty argument.
            process.StartInfo.ArgumentList.Add(_pass ?? "");
            // Target in user@host form.
            process.StartInfo.ArgumentList.Add(_user + "@" + _host);
            process.StartInfo.ArgumentList.Add("echo");
            process.StartInfo.ArgumentList.Add("hello");
            process.StartInfo.ArgumentList.Add("world");
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;

            process.Start();
            // Closing standard input means plink reads end-of-input instead of waiting for typed
            // input.
            process.StandardInput.Close();

            using (StreamReader reader = process.StandardOutput)
            {
                // All output is read before the loop that waits for exit, so a full output pipe
                // cannot keep plink from finishing.
                if (reader.ReadToEnd().Contains("hello world"))
                {
                    StudioConsole.Write(eOutputStream.Normal, "Connection successful!" + Environment.NewLine);
                }
                else
                {
                    StudioConsole.Write(eOutputStream.Normal, "Connection to host " + _host + " failed!" + Environment.NewLine);
                }
            }

            while (!process.HasExited)
            {
                Thread.Sleep(1);
            }
            process.Dispose();
            m_ide.WindowManager.CompleteProgressBar("checking_device");
        }

        /// <summary>
        /// Starts putty with -cleanup asynchronously, so the button returns without waiting. The
        /// command is shown only when the ShowCommandsInCompileWindow preference is set.
        /// </summary>
        private void ClearKeys()
        {
            bool showCommands = Core.Utils.Preferences.PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCommandsInCompileWindow");
            CmdProcess process = new CmdProcess("${runtimeLocation}/bin/putty/putty.exe", "-cleanup", eOutputStream.Normal, showCommands);
            process.RunAsync();

        }

        #endregion

        #region IDisposable
        /// <summary>
        /// Follows the standard dispose pattern, where Dispose(bool) only records that disposal
        /// happened.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        ~PS4DeviceEditor()
        {
            Dispose(false);
        }
        #endregion
    }

    /// <summary>
    /// Holds the ps4 device dictionary, keyed by display name, with each value a field dictionary
    /// written by the editor. Save returns this same instance, not a copy, and Load replaces it
    /// with the caller's dictionary, so later changes on either side are shared.
    /// </summary>
    internal class PS4DeviceManager : User.IPlatformDeviceManager
    {
        public string DefaultSelectedDevice => "Default";
        public string SelectedDevice
        {
            get
            {
                return mSelectedDevice;
            }
            set
            {
                mSelectedDevice = value;
            }
        }

        public string BuildSelectedDeviceName => SelectedDevice;

        /// <summary>
        /// The built-in list has the single entry Default, which is also the initial value of
        /// mSelectedDevice.
        /// </summary>
        public List<string> DefaultDevices => new List<string>() { "Default"};

        /// <summary>
        /// Names are the dictionary keys, so they are unique, and they are non-empty whenever
        /// OnCloseBegin wrote the dictionary.
        /// </summary>
        public List<string> UserDevices => UserDeviceSettings.Keys.ToList();

        internal Dictionary<string,object> UserDeviceSettings = new Dictionary<string, object>();
        private string mSelectedDevice = "Default";
        public void DevicesChanged()
        {
        }

        /// <summary>
        /// Opens the editor through the ps4_device_editor command instead of constructing it here.
        /// </summary>
        public void EditDevices()
        {
            Command.execute("ps4_device_editor");
        }

        public Dictionary<string, object> Save()
        {
            return UserDeviceSettings;
        }

        public void Load(Dictionary<string, object> _data)
        {
            UserDeviceSettings = _data;
        }
    }
}
