/*
 * Tracks the selected OperaGX device, always offering one "Default" device, and keeps user device
 * settings in a dictionary. Save returns that same dictionary object and Load replaces it with the
 * one passed in. EditDevices runs the opera_device_editor command.
 */
using System.Collections.Generic;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
    class OperaGXDeviceManager : IPlatformDeviceManager
    {
        internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();
        private string mSelectedDevice = "Default";


        // Public Properties
        public string DefaultSelectedDevice => "Default";

        public string SelectedDevice
        {
            get => mSelectedDevice;
            set => mSelectedDevice = value;
        }

        public string BuildSelectedDeviceName => SelectedDevice;

        public List<string> DefaultDevices => new List<string> { "Default" };

        /// <summary>
        /// User device names are the settings keys, copied into a new list on each call.
        /// </summary>
        public List<string> UserDevices => new List<string>(UserDeviceSettings.Keys);


        public void DevicesChanged()
        {
        }

        public void EditDevices()
        {
            Command.execute("opera_device_editor");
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
