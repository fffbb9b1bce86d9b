/*
 * Keeps the switch platform's device data for DeviceManager. User devices live in one dictionary
 * keyed by display name, which Save and Load pass whole. "Default" is the only built-in device,
 * and the selected device name is held in memory only.
 */
using System.Runtime;
using System.Linq;
using System.Collections.Generic;

using CorePlugins.Attributes;

using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.Resources;
using SolbeTec.Graphics;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
    class SwitchDeviceManager : IPlatformDeviceManager
    {
        /// <summary>
        /// SwitchDeviceEditor reads and replaces this dictionary directly.
        /// </summary>
        internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();
        private string mSelectedDevice = "Default";

        public string DefaultSelectedDevice { get => "Default"; }
        public string SelectedDevice { get => mSelectedDevice; set => mSelectedDevice = value; }
        public string BuildSelectedDeviceName { get => SelectedDevice; }

        public List<string> DefaultDevices { get => new List<string>() { "Default" }; }
        /// <summary>
        /// Each call returns a new list copied from the current keys.
        /// </summary>
        public List<string> UserDevices { get => UserDeviceSettings.Keys.ToList(); }

        public void DevicesChanged()
        {
        }

        public void EditDevices()
        {
            Command.execute("switch_device_editor");
        }

        public Dictionary<string, object> Save()
        {
            // Returns the live dictionary, so the caller shares it with this manager.
            return UserDeviceSettings;
        }

        public void Load(Dictionary<string, object> _data)
        {
            // Uses the given dictionary itself as the settings, replacing the previous one.
            UserDeviceSettings = _data;
        }
    }
}
