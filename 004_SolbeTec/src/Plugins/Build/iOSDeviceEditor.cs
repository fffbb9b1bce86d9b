/*
 * Shows the iOS device list inside a scroll panel: the user picks a host Mac, detects devices and
 * simulators on it, edits names and IP addresses, and saves the rows back into the "ios" device
 * manager's UserDeviceSettings. OpenEditor builds or reuses the layout and fills the host list.
 * UpdateList then rebuilds rows from saved settings through AddExistingDevice, which records each
 * row's settings dictionary in the static m_devices map under the lowercased device name. Detect
 * runs discovery on a background task that writes only to static fields under locks. Tick drains
 * those results into rows and reports the outcome, and SaveDevices reads rows back through
 * m_devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Core.CoreOS.System;

using CorePlugins.Attributes;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using static SolbeTec.IDE;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
    /// <summary>
    /// The instance holds the layout root and the host list. Device data and detection state are
    /// static, so every instance of the editor shares them.
    /// </summary>
    [Module("iOS Device Editor", "Allows management of devices for each platform")]

    class iOSDeviceEditor : IPlatformDeviceEditor
    {
        public iOSDeviceEditor()
        {
        }

        /// <summary>
        /// Supplied by Initialise and used to build layouts and drive the detection progress bar,
        /// so Initialise must run before AddGadgets.
        /// </summary>
        IWindowInterface m_windowManager;

        public string GetPlatformName()
        {
            // Matches the key this class passes to DeviceManager.GetPlatformDeviceManager to reach
            // the iOS manager.
            return "ios";
        }

        public void Initialise(IWindowInterface windowManager)
        {
            m_windowManager = windowManager;
        }

        public void AddGadgets(ScrollPanel sp)
        {
            // Each call attaches the editor root to the given panel; OpenEditor reuses an existing
            // root instead of building another.
            OpenEditor(sp);
        }

        /// <summary>
        /// Rebuilds UserDeviceSettings from the rows currently on screen, keyed by the display name
        /// typed in each row. Returns false on the first duplicate display name, leaving the
        /// stored settings untouched and not calling DeviceManager.Save. With
        /// no editor open, or no "ios" manager or device stack, it does nothing and returns true.
        /// </summary>
        public bool SaveDevices()
        {
            // The cast yields null when the "ios" manager is not an iOSDeviceManager, and then
            // nothing below is saved.
            iOSDeviceManager device_manager = DeviceManager.GetPlatformDeviceManager("ios") as iOSDeviceManager;

            if (m_base != null)
            {
                StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack", true);
                if (device_manager != null && device_stack != null)
                {
                    // A new set built from the rows means rows removed from the stack drop out of
                    // the saved settings.
                    var new_settings = new Dictionary<string, object>();

                    foreach (var _gadget in device_stack.StackedGadgets)
                    {
                        TextBox device_type = _gadget.FindGadget<TextBox>("displayname", true);
                        TextBox device = _gadget.FindGadget<TextBox>("device", true);
                        TextBox device_ip = _gadget.FindGadget<TextBox>("device_ip", true);

                        if ((device_type != null) || (device != null))
                        {
                            // The IP is written into the dictionary held in m_devices. For rows
                            // built from saved settings, that is the same object already inside
                            // UserDeviceSettings, so the edit lands there before the
                            // duplicate-name check runs.
                            if (device_ip != null)
                            {
                                // The key is the lowercased device text, matching how
                                // AddExistingDevice stored it; a device missing from m_devices
                                // makes the indexer throw.
                                var device_settings = m_devices[device.Text.ToLower()] as Dictionary<string, object>;
                                if (device_settings != null)
                                {
                                    device_settings["deviceIP"] = device_ip.Text;
                                }
                            }

                            if (!String.IsNullOrEmpty(device_type.Text))
                            {
                                // Names are compared case-sensitively, so "Phone" and "phone" are
                                // both kept, while a second "Phone" shows the error.
                                if (!new_settings.ContainsKey(device_type.Text))
                                {
                                    new_settings.Add(device_type.Text, m_devices[device.Text.ToLower()]);
                                }
                                else
                                {
                                    MessageDialog.ShowError("DeviceManager_Name_Already_Taken");
                                    return false;
                                }
                            }
                        }
                    }

                    // The whole dictionary is replaced, and then all platforms are persisted
                    // through DeviceManager.
                    device_manager.UserDeviceSettings = new_settings;
                    DeviceManager.Save();
                }
            }
            return true;
        }

        private void OpenEditor(ScrollPanel parent)
        {
            // The layout must yield exactly one root gadget, or an exception is thrown before
            // anything is attached.
            List<IGadget> gadgets = m_windowManager.CreateLayout("iOSDeviceEditor");
            if (gadgets == null || gadgets.Count != 1)
                throw new Exception();

            // A layout is created on every call, but the first root is kept in m_base; later calls
            // reattach that root to the new parent with its handlers still wired.
            if (m_base == null)
            {
                m_base = gadgets[0] as GUIBase;

                // Clearing m_base on destruction makes the next OpenEditor build a fresh layout
                // and makes Tick stop touching the old one.
                m_base.OnDestroyed.DoEveryTime((_dummy) =>
                {
                    OnDestroyed();
                });

                parent.AddChildGadget(m_base);

                // The detect handler is wired only when a new root is made.
                m_base.FindGadget<Button>("detect", true).OnButtonClick.DoEveryTime(Detect);
            }
            else
            {
                parent.AddChildGadget(m_base);
            }

            // The host list is emptied and refilled from the "Mac" manager on every open; without
            // that manager, the rows are not rebuilt either.
            m_hostmac = m_base.FindGadget<ComboBox>("host_mac", true);
            m_hostmac.RemoveAllItems(true);

            MacDeviceManager mac_device_manager = DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager;
            if (mac_device_manager == null)
            {
                return;
            }

            // first stays true until an entry is selected, which happens only when there is
            // neither a Default entry nor a user Mac. For example, on macOS with zero user Macs,
            // Default is added and selected, and detection stays enabled.
            bool first = true;
            if (Platform.OSType == global::Core.CoreOS.OSType.Mac)
            {
                GUIBase label = new Label("Default");
                m_hostmac.AddItem(label);
                m_hostmac.SelectionListBox.SelectLastItem(true);
                first = false;
            }

            foreach (string mac in mac_device_manager.UserDevices)
            {
                GUIBase label = new Label(mac);
                m_hostmac.AddItem(label);
                if (first)
                {
                    m_hostmac.SelectionListBox.SelectLastItem(true);
                    first = false;
                }
            }

            m_base.FindGadget<Button>("detect").Deactivated = first;
            m_hostmac.Deactivated = first;

            // The clear button is optional in the layout; when present, it empties the rows on
            // screen without touching saved settings.
            var clear = m_base.FindGadget<Button>("clear");
            if (clear != null)
            {
                clear.OnButtonClick.DoEveryTime(ClearDevices);
            }

            UpdateList();
        }

        private void OnDestroyed()
        {
            m_base = null;
        }

        /// <summary>
        /// Writes rows back into UserDeviceSettings and saves. Unlike SaveDevices, it keeps the
        /// first row on a duplicate display name and logs a warning instead of stopping.
        /// </summary>
        private void OnCloseBegin()
        {
            iOSDeviceManager device_manager = DeviceManager.GetPlatformDeviceManager("ios") as iOSDeviceManager;
            StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack", true);

            if (device_manager != null && device_stack != null)
            {
                // Clearing in place keeps the dictionary object the manager already holds, so
                // entries with no row on screen drop out of it.
                device_manager.UserDeviceSettings.Clear();

                foreach (var _gadget in device_stack.StackedGadgets)
                {
                    TextBox device_type = _gadget.FindGadget<TextBox>("displayname", true);
                    TextBox device = _gadget.FindGadget<TextBox>("device", true);

                    if (!String.IsNullOrEmpty(device_type.Text))
                    {
                        if (device_manager.UserDeviceSettings.ContainsKey(device_type.Text))
                        {
                            Log.WriteLine(eLog.Default, "WARNING: iOS device manager already contains key '" + device_type.Text + "' => '" + device_manager.UserDeviceSettings[device_type.Text] + "', attempting to set to '" + m_devices[device.Text.ToLower()] + "'");
                        }
                        else
                        {
                            device_manager.UserDeviceSettings.Add(device_type.Text, m_devices[device.Text.ToLower()]);
                        }
                    }
                }

                DeviceManager.Save();
            }
        }

        /// <summary>
        /// Root of the editor layout while it exists; it is null before the first open and after
        /// destruction, which Tick and SaveDevices check.
        /// </summary>
        GUIBase m_base;

        /// <summary>
        /// Maps a lowercased device name to that device's settings dictionary, either from saved
        /// settings or from detection. This class only adds or overwrites entries and never removes
        /// any.
        /// </summary>
        private static Dictionary<string, object> m_devices = new Dictionary<string, object>();
        /// <summary>
        /// Filled by the detection task and drained by Tick; every access is inside
        /// lock(m_devicesToAdd).
        /// </summary>
        private static List<Dictionary<string, object>> m_devicesToAdd = new List<Dictionary<string, object>>();
        /// <summary>
        /// Used only as a lock object, guarding m_connectionStatus and m_connectionHost between
        /// Detect, its task and Tick.
        /// </summary>
        private static Mutex m_connectionMutex = new Mutex();
        /// <summary>
        /// Checking while a detection runs. The task sets Failed, Success or Success_NoDevices, and
        /// Tick reports that once and returns it to Idle.
        /// </summary>
        private static eConnectionStatus m_connectionStatus = eConnectionStatus.Idle;
        private static string m_connectionHost = "";

        ComboBox m_hostmac;

        private void UpdateList()
        {
            Log.WriteLine(eLog.Default, "iOSDeviceEditor.UpdateList()");

            StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack", true);
            if (device_stack != null)
            {
                // Old rows are removed first, so repeated calls do not duplicate them.
                device_stack.RemoveStackedGadgets(true);
            }

            MacDeviceManager mac_device_manager = DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager;
            // With no Mac manager, or with no user Macs while not running on macOS, a no-Mac
            // message replaces the list. On macOS the local machine counts as a host even with
            // zero user Macs.
            if (mac_device_manager == null || (mac_device_manager.UserDevices.Count <= 0 && Platform.OSType != global::Core.CoreOS.OSType.Mac))
            {
                Label last_label = new Label();
                last_label.LocalisationCaption = "platformdevice_nomac";
                device_stack.AddChildGadget(last_label, -1);
            }
            else
            {
                iOSDeviceManager device_manager = DeviceManager.GetPlatformDeviceManager("ios") as iOSDeviceManager;
                if (device_manager != null)
                {
                    // Each saved value becomes one row; values that are not dictionaries are
                    // skipped by AddExistingDevice.
                    foreach (var target in device_manager.UserDeviceSettings.Values)
                    {
                        AddExistingDevice(device_stack, target);
                    }
                }
            }
        }

        /// <summary>
        /// Only the rows on screen go; saved settings change only when SaveDevices runs later.
        /// </summary>
        private void ClearDevices()
        {
            StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack", true);
            if (device_stack != null)
            {
                device_stack.RemoveStackedGadgets(true);
            }
        }

        /// <summary>
        /// Attaches a new row before filling its fields from whichever keys are present. It then
        /// registers the dictionary so SaveDevices and LaunchSimulator can find it again from the
        /// row's device text.
        /// </summary>
        private void AddExistingDevice(StackPanel _stack, object _target)
        {
            var target = _target as Dictionary<string,object>;

            if (target == null)
            {
                return;
            }

            if (_stack == null)
            {
                return;
            }

            // Assumes the row layout's first root is a Grid containing every named field used
            // below.
            var gadgets = m_windowManager.CreateLayout("iOSDeviceGadget");
            Grid gadget = gadgets[0] as Grid;
            AddToPanel(_stack, gadget);

            var displayname = gadget.FindGadget<TextBox>("displayname", true);
            var device = gadget.FindGadget<TextBox>("device", true);
            var buildstatus = gadget.FindGadget<Label>("status", true);
            var devicetype = gadget.FindGadget<Label>("type", true);
            var deviceIP = gadget.FindGadget<TextBox>("device_ip", true);

            if (target.ContainsKey("displayname"))
            {
                displayname.Text = target["displayname"] as string;
            }
            if (target.ContainsKey("device"))
            {
                device.Text = target["device"] as string;
            }
            if (target.ContainsKey("status"))
            {
                buildstatus.LocalisationCaption = target["status"] as string;
            }
            if (target.ContainsKey("type"))
            {
                devicetype.LocalisationCaption = target["type"] as string;
            }
            if (target.ContainsKey("deviceIP"))
            {
                deviceIP.Text = target["deviceIP"] as string;
            }

            // Only entries typed as a physical device lose the simulator launch button; simulators
            // and untyped entries keep it.
            if (target.ContainsKey("type") && "platformdevice_type_device" == (target["type"] as string))
            {
                Button button = gadget.FindGadget<Button>("launch_simulator", true);
                button.Deactivated = true;
                button.Destroy();
            }

            // The device text is the key into m_devices, so it is made read-only to keep the row
            // and the map in step.
            device.ReadOnly = true;
            // Keys ignore case: a later row with device "iPhone-A" overwrites the entry of an
            // earlier "iphone-a".
            m_devices[device.Text.ToLower()] = _target;
        }

        /// <summary>
        /// Adds the row to the stack and wires its per-row handlers for IP trimming, removal and
        /// simulator launch.
        /// </summary>
        private void AddToPanel(StackPanel _stack, GUIBase _targetGadget)
        {
            TextBox hostname = _targetGadget.FindGadget<TextBox>("device_ip", true);
            hostname.OnInputComplete.DoEveryTime((_dummy) =>
            {
                // Trimming on input completion keeps leading and trailing spaces out of the
                // deviceIP later saved.
                hostname.Text = hostname.Text.Trim();
            });

            _stack.AddGadget(_targetGadget);

            _targetGadget.FindGadget<Button>("remove", true).OnButtonClick.DoEveryTime(() =>
            {
                // Removal affects the screen only; m_devices keeps its entry, and the saved
                // settings lose the row at the next SaveDevices.
                _stack.RemoveGadget(_targetGadget);
                _targetGadget.Destroy();
            });

            _targetGadget.FindGadget<Button>("launch_simulator", true).OnButtonClick.DoEveryTime(() =>
            {
                LaunchSimulator(_targetGadget);
            });
        }

        private void Detect()
        {
            // An empty host list has no selection, so detection needs a chosen host.
            if (m_hostmac.SelectionListBox.GadgetSelections.Count == 0)
            {
                return;
            }

            MacDeviceManager mac_device_manager = DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager;
            // The selected caption names the host. When the Mac manager has no details for it, a
            // localhost placeholder named Default is used on macOS, and detection stops elsewhere.
            Dictionary<string, object> hostmac = mac_device_manager.GetMacDetails((m_hostmac.SelectionListBox.GadgetSelections[0] as Label).Caption);
            if (hostmac == null)
            {
                if (Platform.OSType == global::Core.CoreOS.OSType.Mac)
                {
                    hostmac = new Dictionary<string, object>
                    {
                        { "hostname", "localhost" },
                        { "displayname", "Default" },
                        { "host", "host" },
                        { "username", "username" },
                        { "password", "password"},
                    };
                }
                else
                {
                    return;
                }
            }
            string host = hostmac["hostname"] as string;
            string user = hostmac["username"] as string;
            string pass = "";
            // The details dictionary is changed in place: a plain password is replaced by its
            // encrypted form for the current user. That value is then decrypted to get the
            // password for the connection test.
            if (hostmac.ContainsKey("password") && hostmac["password"] != null)
            {
                string plain_pass = hostmac["password"] as string;
                hostmac["encrypted_password"] = EncryptionUtil.Encrypt(plain_pass, eEncryptionApproach.eCurrentUser, CurrentUser.EncryptionSalt);
                hostmac.Remove("password");
            }
            if (hostmac["encrypted_password"] != null)
            {
                string pass_encrypted = hostmac["encrypted_password"] as string;
                pass = EncryptionUtil.Decrypt(pass_encrypted, eEncryptionApproach.eCurrentUser, CurrentUser.EncryptionSalt);
            }

            // Under the mutex, the rows are replaced by a detecting label, the status is set to
            // Checking, detect is disabled and the host is recorded, so Tick never reads the
            // status without the matching host.
            lock (m_connectionMutex)
            {
                StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack", true);
                if (device_stack == null)
                {
                    return;
                }
                device_stack.RemoveStackedGadgets(true);

                Label label = new Label();
                label.LocalisationCaption = "platformdevice_detecting";
                label.StyleName = "deviceeditor_detecting_label";
                device_stack.AddGadget(label);

                m_connectionStatus = eConnectionStatus.Checking;
                m_base.FindGadget<Button>("detect").Deactivated = true;
                m_connectionHost = host;
            }

            Task task = new Task(() =>
            {
                // The local Default host on macOS skips the connection test; any other host must
                // pass Common.TestConnection first.
                if ((Platform.OSType == global::Core.CoreOS.OSType.Mac && (hostmac["displayname"] as string == "Default")) || Common.TestConnection(host, user, pass, null, null))
                {
                    // Only these three device type names are passed to device detection.
                    List<string> device_types = new List<string>(new string[] { "iPhone", "iPod", "iPad" });
                    List<Dictionary<string, object>> devices = Common.DetectDevices(hostmac["displayname"] as string, device_types, "DetectDevices", "devices", "ios");
                    List<Dictionary<string, object>> sims = Common.DetectSimulators(hostmac["displayname"] as string, "iOS", "ios");

                    // This body runs on a thread-pool task, so results are only queued here; Tick
                    // turns them into rows.
                    lock (m_devicesToAdd)
                    {
                        m_devicesToAdd.AddRange(devices);
                        m_devicesToAdd.AddRange(sims);
                    }

                    lock (m_connectionMutex)
                    {
                        m_connectionStatus = eConnectionStatus.Success;

                        // Success_NoDevices replaces Success when both lists come back empty.
                        if (devices.Count == 0 && sims.Count == 0)
                        {
                            m_connectionStatus = eConnectionStatus.Success_NoDevices;
                        }
                    }
                }
                else
                {
                    lock (m_connectionMutex)
                    {
                        m_connectionStatus = eConnectionStatus.Failed;
                    }
                }

                // Completing the progress bar is deferred to the window manager's next post-input
                // callback rather than done from the task thread.
                GUI.WindowManager.OnPostInput.DoOnce(() =>
                {
                    m_windowManager.CompleteProgressBar("detecting_devices");
                });
            });

            // The bar is started before the task starts, so the deferred completion always follows
            // it.
            m_windowManager.UpdateProgressBar("detecting_devices", 0.0f, true);

            task.Start();
        }

        /// <summary>
        /// SaveDevices runs first so on-screen edits are stored; the simulator is then launched by
        /// the display name held in the stored settings, not by the row's text.
        /// </summary>
        private void LaunchSimulator(GUIBase _target)
        {
            SaveDevices();

            TextBox device = _target.FindGadget<TextBox>("device");
            var target = m_devices[device.Text.ToLower()] as Dictionary<string, object>;

            MacDeviceManager mac_device_manager = DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager;
            // Host resolution matches Detect: with no details and not on macOS, nothing is
            // launched.
            Dictionary<string, object> hostmac = mac_device_manager.GetMacDetails(target["hostmac"] as string);
            if (hostmac == null)
            {
                if (Platform.OSType == global::Core.CoreOS.OSType.Mac)
                {
                    hostmac = new Dictionary<string, object>();
                    hostmac.Add("hostname", "localhost");
                    hostmac.Add("displayname", "Default");
                    hostmac.Add("host", "host");
                    hostmac.Add("username", "username");
                    hostmac.Add("password", "password");
                }
                else
                {
                    return;
                }
            }

            Common.LaunchSimulator(target["displayname"] as string, "ios");
        }

        /// <summary>
        /// Meant to be called repeatedly. While no editor root exists it returns at once, so
        /// detection results wait in m_devicesToAdd until the editor is open again.
        /// </summary>
        public void Tick()
        {
            if (m_base == null)
            {
                return;
            }

            lock (m_devicesToAdd)
            {
                // Detected devices replace every row, including the detecting label. If the stack
                // is missing, the early return leaves both the queue and the status for a later
                // tick.
                if (0 < m_devicesToAdd.Count)
                {
                    StackPanel device_stack = m_base.FindGadget<StackPanel>("device_stack", true);
                    if (device_stack == null)
                    {
                        return;
                    }
                    device_stack.RemoveStackedGadgets(true);

                    foreach (var device in m_devicesToAdd)
                    {
                        AddExistingDevice(device_stack, device);
                    }
                    m_devicesToAdd.Clear();
                }
            }

            // Each final status is shown once, then reset to Idle with detect re-enabled; Checking
            // and Idle show nothing.
            lock (m_connectionMutex)
            {
                if (eConnectionStatus.Failed == m_connectionStatus)
                {
                    MessageDialog.ShowWarning("platformdevice_connection_failed_title", "platformdevice_connection_failed", new string[] { m_connectionHost });
                    m_connectionStatus = eConnectionStatus.Idle;

                    m_base.FindGadget<Button>("detect").Deactivated = false;
                }
                else if (eConnectionStatus.Success == m_connectionStatus)
                {
                    MessageDialog.ShowSuccess("platformdevice_connection_success_title", "platformdevice_connection_success", new string[] { m_connectionHost });
                    m_connectionStatus = eConnectionStatus.Idle;

                    m_base.FindGadget<Button>("detect").Deactivated = false;
                }
                else if (eConnectionStatus.Success_NoDevices == m_connectionStatus)
                {
                    MessageDialog.ShowSuccess("platformdevice_connection_success_title", "platformdevice_connection_success_no_devices", new string[] { m_connectionHost });
                    m_connectionStatus = eConnectionStatus.Idle;

                    m_base.FindGadget<Button>("detect").Deactivated = false;
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern. 
        protected virtual void Dispose(bool disposing)
        {
            // A second call returns early; the flag is the only state this changes.
            if (disposed)
            {
                return;
            }

            disposed = true;
        }

        private bool disposed = false;

        ~iOSDeviceEditor()
        {
            Dispose(false);
        }
    }
}
