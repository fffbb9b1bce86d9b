/*
 * Holds the Linux target list. User devices sit in a dictionary keyed by display name; the editor
 * replaces that dictionary, and Save and Load hand it over as is. The default device and default
 * list depend on the host OS type and the target runtime.
 */
using System.Collections.Generic;
using Core.CoreOS.System;
using SolbeTec.User;
using System.Linq;

namespace SolbeTec.Plugins.Build
{
    internal class LinuxDeviceManager : IPlatformDeviceManager
    {
        // DEVICE STUFF
        private string mSelectedDevice;
        internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();

        public string DefaultSelectedDevice
        {
            get
            {
                // Gives "Default" only for AnyOS; every other OS type starts with an empty
                // selection.
                if (Platform.OSType == global::Core.CoreOS.OSType.AnyOS)
                    return "Default";

                return "";
            }
        }

        public string SelectedDevice
        {
            get { return mSelectedDevice; }
            set { mSelectedDevice = value; }
        }

        public string BuildSelectedDeviceName
        {
            get { return SelectedDevice; }
        }

        public List<string> DefaultDevices
        {
            get
            {
                // AnyOS offers Default. A Linux host offers WSL2, but only with the Cronus or
                // CronusVM runtime. Every other case yields an empty list.
                if (Platform.OSType == global::Core.CoreOS.OSType.AnyOS)
                {
                    return new List<string> { "Default" };
                }
                else if (Platform.OSType == global::Core.CoreOS.OSType.Linux)
                {
                    if (TargetManager.Runtime == "Cronus" || TargetManager.Runtime == "CronusVM")
                    {
                        return new List<string> { "WSL2" };
                    }
                }

                return new List<string>();
            }
        }

        public List<string> UserDevices
        {
            // Builds a new list on each read, so changing it leaves the settings alone.
            get { return UserDeviceSettings.Keys.ToList(); }
        }

        public LinuxDeviceManager()
        {
            mSelectedDevice = DefaultSelectedDevice;
        }

        public void DevicesChanged()
        {
            
        }

        public void EditDevices()
        {
            Command.execute("linux_device_editor");
        }

        /// <summary>
        /// Returns the live dictionary, and Load keeps the caller's dictionary as it is, so later
        /// edits on either side are shared.
        /// </summary>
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
