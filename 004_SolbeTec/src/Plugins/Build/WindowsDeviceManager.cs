/*
 * Holds the Windows platform's device list for the device manager interface: a fixed 'Default'
 * device plus user devices stored as per-device dictionaries keyed by display name. Save hands out
 * the live dictionary and Load replaces it outright, while the device editor rebuilds that same
 * dictionary in place.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
    class WindowsDeviceManager : IPlatformDeviceManager
    {
        private string mSelectedDevice = "Default";
        /// <summary>
        /// Each value is a Dictionary&lt;string, object&gt; with displayname, hostname, username
        /// and encrypted_password keys, as written by the editor.
        /// </summary>
        internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();

        public string DefaultSelectedDevice
        {
            get
            {
                return "Default";
            }
        }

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

        public string BuildSelectedDeviceName
        {
            get
            {
                return SelectedDevice;
            }
        }

        public List<string> DefaultDevices
        {
            get
            {
                var res = new List<string>();
                res.Add("Default");
                return res;
            }
        }

        public List<string> UserDevices
        {
            get
            {
                // Returns a snapshot of the display names; later edits to the settings don't
                // change the returned list.
                return UserDeviceSettings.Keys.ToList();
            }
        }

        public void DevicesChanged()
        {
        }

        public void EditDevices()
        {
            SolbeTec.Plugins.Command.execute("windows_device_editor");
        }

        public Dictionary<string, object> Save()
        {
            // Returns the same dictionary, not a copy.
            return UserDeviceSettings;
        }

        public void Load(Dictionary<string, object> _data)
        {
            // Replaces the reference, so the editor works on the loaded object from then on.
            UserDeviceSettings = _data;
        }
    }
}
