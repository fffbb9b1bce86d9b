/*
 * Holds the iOS user device settings as a dictionary from display name to each device's settings
 * dictionary, handing it to and taking it from persistence through Save and Load.
 * BuildSelectedDeviceName resolves the selected display name to a device name for builds.
 * DevicesChanged drops devices whose host Mac is no longer known. iOSPreferences declares
 * machine-level iOS preferences and their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Core.CoreOS.System;

using SolbeTec.GUI;
using SolbeTec.Core.Utils;
using SolbeTec.User;
using SolbeTec.Core.Utils.Preferences;
using System.Runtime.Serialization;

namespace SolbeTec.Plugins.Build
{
    class iOSDeviceManager : IPlatformDeviceManager
    {
        /// <summary>
        /// Values are expected to be Dictionary&lt;string, object&gt; with keys such as device and
        /// hostmac. Load and the editor's SaveDevices replace the whole object.
        /// </summary>
        internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();

        private string mSelectedDevice = "";
        public string DefaultSelectedDevice { get { return ""; } }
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

        /// <summary>
        /// With "My Phone" selected and its settings holding device "ABC", the result is "ABC".
        /// With no entry, or no device key, the selected name comes back unchanged.
        /// </summary>
        public string BuildSelectedDeviceName
        {
            get
            {
                if (UserDeviceSettings.ContainsKey(SelectedDevice))
                {
                    Dictionary<string, object> target = UserDeviceSettings[SelectedDevice] as Dictionary<string, object>;
                    if (target.ContainsKey("device"))
                    {
                        return target["device"] as string;
                    }
                    else
                    {
                        return SelectedDevice;
                    }
                }
                else
                {
                    return SelectedDevice;
                }
            }
        }

        public void DevicesChanged()
        {
            var mac_device_manager = DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager;
            // Known hosts are the display names of the Mac manager's user devices, plus Default
            // for the local machine on macOS.
            var macs = new List<string>(mac_device_manager.UserDevices.Select((_x) => (mac_device_manager.GetMacDetails(_x)["displayname"] as string)).ToArray());
            if (Platform.OSType == global::Core.CoreOS.OSType.Mac)
            {
                macs.Add("Default");
            }

            // Keys are copied to an array first so entries can be removed while looping; a device
            // whose hostmac is not a known host is dropped.
            foreach (var user_d in UserDeviceSettings.Keys.ToArray())
            {
                var device = UserDeviceSettings[user_d] as Dictionary<string, object>;
                if (!macs.Contains(device["hostmac"] as string))
                {
                    UserDeviceSettings.Remove(user_d);
                }
            }
        }

        /// <summary>
        /// A new empty list on each read: iOS has no built-in devices here.
        /// </summary>
        public List<string> DefaultDevices
        {
            get
            {
                return new List<string>();
            }
        }

        public List<string> UserDevices
        {
            get
            {
                return UserDeviceSettings.Keys.ToList();
            }
        }

        public void EditDevices()
        {
            SolbeTec.Plugins.Command.execute("ios_device_editor");
        }

        /// <summary>
        /// Returns the live dictionary itself, so later edits to the settings reach whoever holds
        /// the returned object.
        /// </summary>
        public Dictionary<String, Object> Save()
        {
            return UserDeviceSettings;
        }

        public void Load(Dictionary<String, Object> _data)
        {
            // The given dictionary becomes the settings object; SelectedDevice is left as it was.
            UserDeviceSettings = (_data);
        }
    }

    /// <summary>
    /// Only DataMember properties are serialized; each Prefs attribute gives the preference path
    /// and its descriptions.
    /// </summary>
    [DataContract]
    class iOSPreferences
    {
        [DataMember]
        [Prefs(full_name = "machine.Platform Settings.iOS.suppress_build",
               description = "Suppress build and run (just create Xcode project on macOS)",
               localised_description = "Preferences_iOS_suppress")]
        public bool suppress_build { get; set; }

        [DataMember]
        [Prefs(full_name = "machine.Platform Settings.iOS.remote_install_path",
               description = "macOS Install Path",
               localised_description = "Preferences_iOS_install_path",
               GadgetType = ePrefType.text_string)]
        public string remote_install_path { get; set; }

        [DataMember]
        [Prefs(full_name = "machine.Platform Settings.iOS.default_team_id",
               description = "Default Team Identifier",
               localised_description = "Preferences_iOS_default_team_id",
               GadgetType = ePrefType.text_string)]
        public string default_team_id { get; set; }

        /// <summary>
        /// A new instance starts with a home-relative install path and an empty team identifier,
        /// and suppress_build stays false.
        /// </summary>
        public iOSPreferences()
        {
            remote_install_path = "~/GameMakerStudio/ios";
            default_team_id = "";
        }
    }
}
