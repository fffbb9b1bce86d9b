/*
 * Holds the PS4 device list for the build system. User devices live in UserDeviceSettings, a
 * dictionary keyed by display name whose values the device editor builds. Save returns that same
 * dictionary object and Load replaces the field with the one passed in, so neither copies. The
 * selected device starts as 'Default', the single default device.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
    internal class PS4DeviceManager : IPlatformDeviceManager
    {
        private string mSelectedDevice = "Default";
        public string DefaultSelectedDevice => "Default";
        public string SelectedDevice
        {
            get => mSelectedDevice;
            set => mSelectedDevice = value;
        }

        public string BuildSelectedDeviceName => SelectedDevice;

        public List<string> DefaultDevices => new List<string>(new string[] {"Default"});

        /// <summary>
        /// A new list is built on each read, from the dictionary keys in their enumeration order.
        /// </summary>
        public List<string> UserDevices => UserDeviceSettings.Keys.ToList();
        
        public void DevicesChanged()
        {
        }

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
        
        internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();
    }
}
