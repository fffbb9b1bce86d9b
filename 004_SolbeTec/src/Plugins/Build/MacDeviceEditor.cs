/*
 * Lets the user edit the list of Mac build machines, one row per machine with display name, host,
 * user, password and install folder, and test a connection. AddGadgets creates the editor layout
 * once, connects its buttons and loads rows from the Mac device manager. SaveDevices writes the
 * rows back as that manager's settings, keyed by display name, then calls DeviceManager.Save.
 * Passwords are encrypted with the current user's salt whenever they are stored, and decrypted
 * only into the row's password box. A connection check runs as a task whose outcome waits in
 * static fields until Tick shows it and resets the status to Idle.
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
    /// AddGadgets and the row builders call the stored window interface, so Initialise has to come
    /// first.
    /// </summary>
    [Module("Mac Device Editor", "Allows management of devices for each platform")]
    internal class MacDeviceEditor : IPlatformDeviceEditor
    {

        //------------------------------------------------------------------------------

        private IWindowInterface m_windowManager = null;

        //------------------------------------------------------------------------------

        public MacDeviceEditor()
        {
        }

        /// <summary>
        /// DeviceManager looks up the Mac manager by this key. Both SaveDevices and UpdateList do
        /// nothing when the result is not a MacDeviceManager.
        /// </summary>
        public string GetPlatformName()
        {
            return "Mac";
        }

        public void Initialise(IWindowInterface _windowInterface)
        {
            m_windowManager = _windowInterface;
        }

        //------------------------------------------------------------------------------

        private GUIBase m_base = null;


        public void AddGadgets(ScrollPanel parent)
        {
            // Exactly one root gadget is required, or this throws. The layout is created on each
            // call, yet it is kept only when m_base is null.
            List<IGadget> gadget_list = m_windowManager.CreateLayout("MacDeviceEditor");
            if (gadget_list == null || gadget_list.Count != 1)
                throw new Exception();

            // While the editor gadget is alive, later calls reattach it as is, unsaved rows
            // included.
            if (m_base == null)
            {
                m_base = gadget_list[0] as GUIBase;
                // The destroyed callback nulls m_base, so the next AddGadgets builds and wires a
                // new layout.
                m_base.OnDestroyed.DoEveryTime(_ => OnDestroyed());
                parent.AddChildGadget(m_base);

                Button add_button = m_base.FindGadget<Button>("add");
                Button clear_button = m_base.FindGadget<Button>("clear");
                Button clear_devices = m_base.FindGadget<Button>("cleardevices");

                // Any of these buttons may be absent from the layout, which just leaves its action
                // unavailable.
                if (add_button != null)
                    add_button.OnButtonClick.DoEveryTime(AddDevice);

                if (clear_button != null)
                    clear_button.OnButtonClick.DoEveryTime(ClearKeys);

                if (clear_devices != null)
                    clear_devices.OnButtonClick.DoEveryTime(ClearDevices);

                // Stored devices are loaded only on a fresh build, not on reattachment.
                UpdateList();
            }
            else
            {
                parent.AddChildGadget(m_base);
            }
        }

        /// <summary>
        /// Without this, AddGadgets would keep reattaching a gadget that no longer exists.
        /// </summary>
        private void OnDestroyed()
        {
            m_base = null;
        }

        /// <summary>
        /// Replaces the stored devices with the rows on screen. It returns false on a duplicate
        /// display name, leaving the stored settings untouched and without saving.
        /// </summary>
        public bool SaveDevices()
        {
            MacDeviceManager dev_manager = DeviceManager.GetPlatformDeviceManager(GetPlatformName()) as MacDeviceManager;

            // When there is no live editor, the method saves nothing and still returns true.
            if (m_base != null)
            {
                StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack");
                if (dev_manager != null && device_stack != null)
                {
                    var new_settings = new Dictionary<string, object>();

                    // Each row must be a GUIBase containing all five named fields, since they are
                    // dereferenced unchecked.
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
                        // The password box's plain text is encrypted again on every save, so the
                        // stored value follows what the row shows.
                        param["encrypted_password"] = EncryptionUtil.Encrypt(password.Text, eEncryptionApproach.Force, CurrentUser.EncryptionSalt);
                        param["install_dir"] = installdir.Text;

                        // Unnamed rows are left out silently. Example: names Host, empty and Host
                        // give Host for the first row, nothing for the second, and an error on the
                        // third, so the method returns before storing anything.
                        if (!String.IsNullOrEmpty(displayname.Text))
                        {
                            // The dictionary's default comparer is case-sensitive, so Host and
                            // host are both accepted.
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

                    // The manager's settings are swapped for the new set only once every row is
                    // through.
                    dev_manager.UserDeviceSettings = new_settings;

                    DeviceManager.Save();
                }
            }

            return true;
        }

        /// <summary>
        /// Clears the rows and recreates them from the stored settings in dictionary order. It
        /// relies on m_base being set by AddGadgets. A missing stack makes each AddExistingDevice
        /// call return early.
        /// </summary>
        private void UpdateList()
        {
            StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack");
            device_stack?.RemoveStackedGadgets();

            MacDeviceManager dev_manager = DeviceManager.GetPlatformDeviceManager(GetPlatformName()) as MacDeviceManager;
            if (dev_manager != null)
            {
                foreach (object user_device in dev_manager.UserDeviceSettings.Values)
                {
                    AddExistingDevice(device_stack, user_device);
                }
            }
        }

        /// <summary>
        /// Adds a blank row with the default install folder. Its empty display name keeps it out of
        /// storage until it is named.
        /// </summary>
        private void AddDevice()
        {
            StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack");
            if (device_stack == null)
                return;

            // The device layout must start with a Grid, since the install_dir lookup follows
            // immediately.
            Grid device_grid = m_windowManager.CreateLayout("MacDeviceGadget")[0] as Grid;
            device_grid.FindGadget<TextBox>("install_dir").Text = "~/GameMakerStudio2";

            AddToPanel(device_stack, device_grid);
        }

        /// <summary>
        /// Builds a row from one stored entry and ignores entries that are not string-keyed
        /// dictionaries. The row is placed on the stack before its boxes are filled.
        /// </summary>
        private void AddExistingDevice(StackPanel _stack, object _target)
        {
            if (!(_target is Dictionary<string, object> target))
                return;

            if (_stack == null)
                return;

            Grid device_grid = m_windowManager.CreateLayout("MacDeviceGadget")[0] as Grid;
            AddToPanel(_stack, device_grid);

            TextBox displayname = device_grid.FindGadget<TextBox>("displayname");
            TextBox hostname = device_grid.FindGadget<TextBox>("hostname");
            TextBox username = device_grid.FindGadget<TextBox>("username");
            PasswordTextBox password = device_grid.FindGadget<PasswordTextBox>("password");
            TextBox installdir = device_grid.FindGadget<TextBox>("install_dir");

            // The indexer needs displayname, hostname and username to be present, or it throws
            // KeyNotFoundException.
            if (target["displayname"] != null)
                displayname.Text = target["displayname"] as string;

            if (target["hostname"] != null)
                hostname.Text = target["hostname"] as string;

            if (target["username"] != null)
                username.Text = target["username"] as string;

            // A plain password left in an entry is encrypted into encrypted_password and then
            // removed. This changes the manager's own dictionary, so the migrated form stays in
            // its settings.
            if (target.ContainsKey("password") && target["password"] != null)
            {
                string passwordString = target["password"] as string;
                target["encrypted_password"] = EncryptionUtil.Encrypt(passwordString, eEncryptionApproach.Force, CurrentUser.EncryptionSalt);
                target.Remove("password");
            }

            // The encrypted text is turned back into plain text with the user's salt only to fill
            // the password box.
            if (target["encrypted_password"] != null)
            {
                string passwordString = target["encrypted_password"] as string;
                password.Text = EncryptionUtil.Decrypt(passwordString, eEncryptionApproach.Force, CurrentUser.EncryptionSalt);
            }

            // Entries without an install_dir key get a default folder, so entries stored without
            // that key still load. A key that is present but null leaves the box empty.
            if (!target.ContainsKey("install_dir"))
            { 
                // note: older implementation of mac device settings does not have a key and value for install dir
                installdir.Text = "~/gamemakerStudio2";
            }
            else if (target["install_dir"] != null)
            {
                installdir.Text = target["install_dir"] as string;
            }
        }

        /// <summary>
        /// Connects one row's hostname trimming, remove button and optional check button. The
        /// hostname box and remove button must exist, as they are used unchecked.
        /// </summary>
        private void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
        {
            // Trim on input complete removes only surrounding whitespace: ' mac.local ' becomes
            // 'mac.local', and inner spaces are kept.
            var hostname = _targetGadget.FindGadget<TextBox>("hostname");

            //strip any spaces out from the host names...
            hostname.OnInputComplete.DoEveryTime(_ => hostname.Text = hostname.Text.Trim());
            
            _stack.AddGadget(_targetGadget);
            _targetGadget.FindGadget<Button>("remove").OnButtonClick.DoEveryTime(() =>
            {
                // The row is taken off the stack before it is destroyed. The stored devices change
                // only when SaveDevices next runs.
                _stack.RemoveGadget(_targetGadget);
                _targetGadget.Destroy();
            });
            
            Button button = _targetGadget.FindGadget<Button>("check");
            if (button != null)
                button.OnButtonClick.DoEveryTime(() => TestConnection(_targetGadget));
            
        }

        /// <summary>
        /// These fields are static and shared by all instances of this class, holding at most one
        /// unreported result. lock uses the mutex object as a monitor.
        /// </summary>
        private static Mutex m_connectionMutex = new Mutex();
        private static eConnectionStatus m_connectionStatus = eConnectionStatus.Idle;
        private static string m_connectionHost = "";
        
        /// <summary>
        /// Checks the row's host, user and password on a worker task. Checking and the host are set
        /// under the lock before the task starts. Starting another check before Tick reports
        /// replaces the shared host and result.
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

                // The progress bar is started synchronously; the task only queues its completion.
                m_windowManager.UpdateProgressBar("checking_device", 0, true);

                Task task = new Task(() =>
                {
                    // The task reads the boxes when it runs, so it uses the values present at that
                    // moment.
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

                // The method returns right after starting the task. Tick and the OnPostInput
                // completion deliver the outcome.
                task.Start();
            }
        }

        /// <summary>
        /// Clears the rows on screen only. A following SaveDevices then stores an empty device set.
        /// </summary>
        private void ClearDevices()
        {
            var device_stack = m_base.FindGadget<StackPanel>("device_stack");
            device_stack?.RemoveStackedGadgets();
        }

        /// <summary>
        /// Starts the bundled executable from the runtime location with -cleanup and does not wait
        /// for it. The compile-window preference controls whether the command is displayed.
        /// </summary>
        private void ClearKeys()
        {
            var showCommandsForDebugging = PreferencesManager.Get<bool>("cloud.General Settings.Compiling.ShowCommandsInCompileWindow", false);

            //Sometimes password keys need a reset in Putty, this is what this is for
            CmdProcess putty_clear = new CmdProcess("${runtimeLocation}/bin/putty/putty.exe", "-cleanup", eOutputStream.None, showCommandsForDebugging);
            putty_clear.RunAsync();
        }

        /// <summary>
        /// At most one finished check is reported per call, and the status then goes back to Idle
        /// so the dialog appears once.
        /// </summary>
        public void Tick()
        {
            lock (m_connectionMutex)
            {
                if (eConnectionStatus.Failed == m_connectionStatus)
                {
                    // The host recorded when the check began is passed as the message argument.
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
        /// Only records disposal once; later calls, including the finalizer's, find the flag set
        /// and skip the body.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        ~MacDeviceEditor()
        {
            Dispose(false);
        }

        #endregion
    }
}
