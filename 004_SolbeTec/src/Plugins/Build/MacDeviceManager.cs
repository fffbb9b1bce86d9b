/*
 * Keeps the user's per-device settings for macOS builds in one dictionary keyed by device name,
 * and tracks which device is selected. The selection starts at a default that depends on the host
 * OS. The device list comes from the dictionary keys. Save and Load pass the dictionary out and in
 * for persistence. On a Mac host, Load discards whatever it is given, so only the built-in
 * "Default" device is offered there.
 */
using System.Collections.Generic;
using System.Linq;

using Core.CoreOS;

namespace SolbeTec.Plugins.Build
{
    class MacDeviceManager : SolbeTec.User.IPlatformDeviceManager
    {
        private string mSelectedDevice;

        public string DefaultSelectedDevice
        {
            get
            {
                switch ( global::Core.CoreOS.System.Platform.OSType )
                {
                    // On a Mac host the built-in device is named "Default"; on any other host
                    // there is no default and the name is empty.
                    case global::Core.CoreOS.OSType.Mac: return "Default";
                    default: return "";
                }
            }
        }

        public string SelectedDevice {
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
                switch ( global::Core.CoreOS.System.Platform.OSType )
                {
                    case global::Core.CoreOS.OSType.Mac:
                        return new List<string>() { "Default" };
                    default:
                        return new List<string>();
                }
            }
        }

        public List<string> UserDevices
        {
            get
            {
                return UserDeviceSettings.Keys.ToList();
            }
        }

        public void DevicesChanged() { }

        public void EditDevices()
        {
            SolbeTec.Plugins.Command.execute("mac_device_editor");
        }

        public Dictionary<string, object> GetMacDetails(string _mac)
        {
            if ( UserDeviceSettings.ContainsKey(_mac) == true  )
            {
                // Also returns null when the stored value is not a string-to-object dictionary.
                return UserDeviceSettings[_mac] as Dictionary<string, object>;
            }

            return null;
        }

        public Dictionary<string, object> Save()
        {
            // Returns the live dictionary rather than a copy, so later changes to the settings
            // also show up in what was saved.
            return UserDeviceSettings;
        }

        public void Load(Dictionary<string, object> _data)
        {
            if ( global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Mac )
            {
                _data = new Dictionary<string, object>(); // clear all devices
            }

            UserDeviceSettings = _data;
        }

        internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();

        public MacDeviceManager()
        {
            mSelectedDevice = DefaultSelectedDevice;
        }
    }
}
