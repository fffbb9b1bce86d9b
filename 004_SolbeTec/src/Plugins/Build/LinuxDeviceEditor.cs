/*
 * Lets the user keep a list of Linux target machines and test a connection to one. Each machine is
 * a row holding a display name, host, user, password and install folder. AddGadgets builds the
 * editor once, wires its buttons and fills rows from the Linux device manager through UpdateList
 * and AddExistingDevice. SaveDevices turns the rows back into the manager's settings, keyed by
 * display name, and asks DeviceManager to save. Passwords are stored encrypted with the current
 * user's salt and decrypted only into each row's password box. A connection test runs on a worker
 * task and leaves its result in static fields that Tick turns into a dialog before resetting them
 * to Idle.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CorePlugins.Attributes;
using Core.CoreOS.System;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using static SolbeTec.IDE;
using SolbeTec.User;


namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// Initialise must run before AddGadgets, because every layout this editor builds comes from
    /// the window interface it stores.
    /// </summary>
    [Module("Linux Device Editor", "Allows management of devices for each platform")]
    internal class LinuxDeviceEditor : IPlatformDeviceEditor
    {

        //------------------------------------------------------------------------------

        private IWindowInterface m_windowManager = null;

        //------------------------------------------------------------------------------

        public LinuxDeviceEditor()
        {
        }

        /// <summary>
        /// DeviceManager uses this name as the key to find the Linux manager. SaveDevices and
        /// UpdateList cast the result and skip their work when it is not a LinuxDeviceManager.
        /// </summary>
        public string GetPlatformName()
        {
            return "Linux";
        }

        public void Initialise(IWindowInterface _windowInterface)
        {
            m_windowManager = _windowInterface;
        }

        //------------------------------------------------------------------------------

        private GUIBase m_base = null;


        public void AddGadgets(ScrollPanel parent)
        {
            // The layout must yield exactly one root gadget, or this throws before m_base is
            // touched. It is built on every call, but only a call made while m_base is null keeps
            // it.
            List<IGadget> gadget_list = m_windowManager.CreateLayout("LinuxDeviceEditor");
            if (gadget_list == null || gadget_list.Count != 1)
                throw new Exception();

            // m_base lives as long as its gadget, so a later call reattaches the same editor, with
            // any unsaved rows, instead of rebuilding it.
            if (m_base == null)
            {
                m_base = gadget_list[0] as GUIBase;
                // Clearing m_base on destruction makes the next AddGadgets build and wire a fresh
                // layout rather than reuse a destroyed one.
                m_base.OnDestroyed.DoEveryTime(_ => OnDestroyed());
                parent.AddChildGadget(m_base);

                Button add_button = m_base.FindGadget<Button>("add");
                Button clear_button = m_base.FindGadget<Button>("clear");

                // Each of the three buttons is optional in the layout; a missing one just leaves
                // that action unwired.
                if (add_button != null)
                    add_button.OnButtonClick.DoEveryTime(AddDevice);

                if (clear_button != null)
                    clear_button.OnButtonClick.DoEveryTime(ClearKeys);

                Button clear_devices = m_base.FindGadget<Button>("cleardevices");
                if (clear_devices != null)
                    clear_devices.OnButtonClick.DoEveryTime(ClearDevices);

                // Rows are filled from storage only on a fresh build, so reattaching keeps what
                // the user has edited.
                UpdateList();
            }
            else
            {
                parent.AddChildGadget(m_base);
            }
        }

        /// <summary>
        /// Empties the rows on screen only. Storage keeps the old devices until SaveDevices
        /// rebuilds it from the now-empty stack, which then stores no devices.
        /// </summary>
        private void ClearDevices()
        {
            var device_stack = m_base.FindGadget<StackPanel>("device_stack");
            device_stack?.RemoveStackedGadgets();
        }

        private void OnDestroyed()
        {
            m_base = null;
        }

        /// <summary>
        /// Rebuilds the stored settings from the rows on screen, so rows removed in the editor
        /// disappear from storage. Returns false on a duplicate display name, leaving the stored
        /// settings untouched, and DeviceManager.Save has not run.
        /// </summary>
        public bool SaveDevices()
        {
            LinuxDeviceManager dev_manager = DeviceManager.GetPlatformDeviceManager(GetPlatformName()) as LinuxDeviceManager;

            // With no live layout, nothing is read or saved and the method still reports success.
            if (m_base != null)
            {
                StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack");
                if (dev_manager != null && device_stack != null)
                {
                    // A new set built from the rows makes the visible rows the only source of truth.
                    var new_settings = new Dictionary<string, object>();

                    // Every stacked gadget must be a GUIBase row holding all five named fields,
                    // since the lookups below are used without null checks.
                    foreach (GUIBase base_gadget in device_stack.StackedGadgets)
                    {
                        TextBox displayname = base_gadget.FindGadget<TextBox>("displayname");
                        TextBox hostname = base_gadget.FindGadget<TextBox>("hostname");
                        TextBox username = base_gadget.FindGadget<TextBox>("username");
                        PasswordTextBox password = base_gadget.FindGadget<PasswordTextBox>("password");
                        TextBox installdir = base_gadget.FindGadget<TextBox>("install_dir");

                        Dictionary<string, object> param = new Dictionary<string, object>();

                        param["displayname"] = displayname.Text;
                        param["hostname"] = hostname.Text;
                        param["username"] = username.Text;
                        // The password is encrypted afresh from the box's plain text on each save,
                        // so the stored value follows what the row shows.
                        param["encrypted_password"] = EncryptionUtil.Encrypt(password.Text, eEncryptionApproach.Force, CurrentUser.EncryptionSalt);
                        param["install_dir"] = installdir.Text;

                        // Rows with an empty display name are dropped without a message. Example:
                        // rows named Build, empty and Build keep the first Build, skip the empty
                        // row, then fail on the second Build, so nothing is stored.
                        if (!String.IsNullOrEmpty(displayname.Text))
                        {
                            // ContainsKey uses the dictionary's default comparer, so names that
                            // differ only in case count as different devices.
                            if (!new_settings.ContainsKey(displayname.Text))
                            {
                                new_settings.Add(displayname.Text, param);
                            }
                            else
                            {
                                MessageDialog.ShowError("DeviceManager_Name_Already_Taken");
                                return false;
                            }
                        }
                    }

                    // The old settings are replaced as a whole, and only after every row has
                    // passed the duplicate check.
                    dev_manager.UserDeviceSettings = new_settings;
                    DeviceManager.Save();
                }
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the rows from the stored settings in dictionary order. m_base must already be
        /// set, which AddGadgets ensures. If the stack is missing, AddExistingDevice skips each
        /// entry.
        /// </summary>
        private void UpdateList()
        {
            StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack");
            device_stack?.RemoveStackedGadgets();

            LinuxDeviceManager dev_manager = DeviceManager.GetPlatformDeviceManager(GetPlatformName()) as LinuxDeviceManager;
            if (dev_manager != null)
            {
                foreach (object user_device in dev_manager.UserDeviceSettings.Values)
                {
                    AddExistingDevice(device_stack, user_device);
                }
            }
        }
        /// <summary>
        /// A new row starts with only the default install folder filled in. Its display name is
        /// empty, so it is not stored until the user names it.
        /// </summary>
        private void AddDevice()
        {
            StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack");
            if (device_stack == null)
                return;

            // The device layout's first gadget must be a Grid, because the install_dir lookup runs
            // on it directly.
            Grid device_grid = m_windowManager.CreateLayout("LinuxDeviceGadget")[0] as Grid;
            device_grid.FindGadget<TextBox>("install_dir").Text = "~/GameMakerStudio2";

            AddToPanel(device_stack, device_grid);
        }

        /// <summary>
        /// These fields are static, so every instance of this class shares one pending connection
        /// result. The lock statements use the mutex object as a monitor rather than waiting on it.
        /// </summary>
        private static Mutex m_connectionMutex = new Mutex();
        private static eConnectionStatus m_connectionStatus = eConnectionStatus.Idle;
        private static string m_connectionHost = "";

        /// <summary>
        /// Fills a new row from one stored entry and skips anything that is not a string-keyed
        /// dictionary. The row joins the stack before its fields are set.
        /// </summary>
        private void AddExistingDevice(StackPanel _stack, object _target)
        {
            Dictionary<string, object>? target = _target as Dictionary<string, object>;
            if (target == null)
                return;

            if (_stack == null)
                return;

            Grid device_grid = m_windowManager.CreateLayout("LinuxDeviceGadget")[0] as Grid;
            AddToPanel(_stack, device_grid);

            TextBox displayname = device_grid.FindGadget<TextBox>("displayname");
            TextBox hostname = device_grid.FindGadget<TextBox>("hostname");
            TextBox username = device_grid.FindGadget<TextBox>("username");
            PasswordTextBox password = device_grid.FindGadget<PasswordTextBox>("password");
            TextBox installdir = device_grid.FindGadget<TextBox>("install_dir");

            // The entry is read through the indexer, so displayname, hostname, username and
            // install_dir must be present as keys or a KeyNotFoundException is thrown.
            if (target["displayname"] != null)
                displayname.Text = target["displayname"] as string;

            if (target["hostname"] != null)
                hostname.Text = target["hostname"] as string;

            if (target["username"] != null)
                username.Text = target["username"] as string;

            // An entry holding a plain password is migrated in place: the text is encrypted into
            // encrypted_password and the plain key is removed. The dictionary is the manager's
            // own, so the change stays in its settings.
            if (target.ContainsKey("password") && target["password"] != null)
            {
                string passwordString = target["password"] as string;
                target["encrypted_password"] = EncryptionUtil.Encrypt(passwordString, eEncryptionApproach.Force, CurrentUser.EncryptionSalt);
                target.Remove("password");
            }

            // After any migration, this key holds the encrypted text. It is decrypted with the
            // current user's salt only to fill the password box.
            if (target["encrypted_password"] != null)
            {
                string passwordString = target["encrypted_password"] as string;
                password.Text = EncryptionUtil.Decrypt(passwordString, eEncryptionApproach.Force, CurrentUser.EncryptionSalt);
            }

            if (target["install_dir"] != null)
                installdir.Text = target["install_dir"] as string;
        }

        /// <summary>
        /// Wires one row, whether new or loaded: host trimming, removal and the optional connection
        /// check. The row must contain a hostname box and a remove button, since both are used
        /// without null checks.
        /// </summary>
        private void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
        {
            // Trimming on input complete removes only leading and trailing whitespace, so '
            // host.local ' becomes 'host.local' while any inner spaces stay.
            var hostname = _targetGadget.FindGadget<TextBox>("hostname");

            //strip any spaces out from the host names...
            hostname.OnInputComplete.DoEveryTime(_ => hostname.Text = hostname.Text.Trim());
            
            _stack.AddGadget(_targetGadget);
            _targetGadget.FindGadget<Button>("remove").OnButtonClick.DoEveryTime(() =>
            {
                // The row leaves the stack before it is destroyed, so the stack never holds a
                // destroyed gadget. Storage changes only at the next SaveDevices.
                _stack.RemoveGadget(_targetGadget);
                _targetGadget.Destroy();
            });
            
            Button button = _targetGadget.FindGadget<Button>("check");
            if (button != null)
                button.OnButtonClick.DoEveryTime(() => TestConnection(_targetGadget));
        }

        /// <summary>
        /// Starts a background check of the row's host, user and password. Status and host are set
        /// under the lock first, so Tick sees Checking rather than a stale result. A second check
        /// started before Tick reports the first replaces the shared host.
        /// </summary>
        private void TestConnection(GUIBase _targetGadget)
        {
            TextBox hostname = _targetGadget.FindGadget<TextBox>("hostname");
            TextBox username = _targetGadget.FindGadget<TextBox>("username");
            PasswordTextBox password = _targetGadget.FindGadget<PasswordTextBox>("password");

            if (hostname != null && username != null && password != null)
            {
                lock (m_connectionMutex)
                {
                    m_connectionStatus = eConnectionStatus.Checking;
                    m_connectionHost = hostname.Text;
                }

                // The progress bar starts here on the calling thread; the task only schedules its
                // completion.
                m_windowManager.UpdateProgressBar("checking_device", 0, true);

                Task task = new Task(() =>
                {
                    // The text boxes are read inside the task, so the values used are those
                    // present when it runs, not when the button was pressed.
                    if (Common.TestConnection(hostname.Text, username.Text, password.Text))
                    {
                        lock (m_connectionMutex)
                        {
                            m_connectionStatus = eConnectionStatus.Success;
                        }
                    }
                    else
                    {
                        lock (m_connectionMutex)
                        {
                            m_connectionStatus = eConnectionStatus.Failed;
                        }
                    }

                    //General.. PROGRESSBAR IS COMPLETE!!!!
                    //LOGIC RUNS ON MAIN THREAD
                    GUI.WindowManager.OnPostInput.DoOnce(() => m_windowManager.CompleteProgressBar("checking_device"));
                });

                // Start returns at once. The outcome surfaces only through Tick and the completion
                // queued on OnPostInput.
                task.Start();
            }
        }

        /// <summary>
        /// Runs the bundled executable under the runtime location with -cleanup and does not wait
        /// for it. The compile-window preference decides whether the command is shown.
        /// </summary>
        private void ClearKeys()
        {
            var showCommandsForDebugging = PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false);

            //Sometimes password keys need a reset in Putty, this is what this is for
            CmdProcess putty_clear = new CmdProcess("${runtimeLocation}/bin/putty/putty.exe", "-cleanup", eOutputStream.None, showCommandsForDebugging);
            putty_clear.RunAsync();
        }

        /// <summary>
        /// Each call reports at most one finished check and then resets the status to Idle, so each
        /// dialog appears once. Checking and Idle are left untouched.
        /// </summary>
        public void Tick()
        {
            lock (m_connectionMutex)
            {
                if (eConnectionStatus.Failed == m_connectionStatus)
                {
                    // The dialog receives the host captured when the check started as its
                    // argument.
                    MessageDialog.ShowWarning("platformdevice_connection_failed_title", "platformdevice_connection_failed", new string[] { m_connectionHost });
                    m_connectionStatus = eConnectionStatus.Idle;
                }
                else if (eConnectionStatus.Success == m_connectionStatus)
                {
                    MessageDialog.ShowSuccess("platformdevice_connection_success_title", "platformdevice_connection_success", new string[] { m_connectionHost });
                    m_connectionStatus = eConnectionStatus.Idle;
                }
            }
        }
        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// Only sets the flag once; repeated calls and the finalizer find it set and do nothing
        /// more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        ~LinuxDeviceEditor()
        {
            Dispose(false);
        }

        #endregion
    }
}
