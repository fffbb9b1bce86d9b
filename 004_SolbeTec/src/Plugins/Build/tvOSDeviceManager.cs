/*
 * Holds tvOS device settings as a dictionary from display name to a per-device settings
 * dictionary, exchanged with persistence through Save and Load. The editor fills this dictionary,
 * BuildSelectedDeviceName maps a selected display name to its stored device name, and
 * DevicesChanged prunes entries whose host Mac is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.GUI.Styles;
using SolbeTec.User;


namespace SolbeTec.Plugins.Build
{
	class tvOSDeviceManager : IPlatformDeviceManager
	{
		/// <summary>
		/// Values are expected to be dictionaries carrying keys such as "device" and "hostmac".
		/// </summary>
		internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();
		private string mSelectedDevice = "";
		public string DefaultSelectedDevice { 
			get { 
				return ""; 
			} 
		}
		
		public string SelectedDevice
		{
			get { return mSelectedDevice; }
			set { mSelectedDevice = value; }
		}
		
		/// <summary>
		/// For example, SelectedDevice "Living Room" whose settings hold device "AppleTV-1" gives
		/// "AppleTV-1"; an unknown name, or one without a "device" key, passes through unchanged.
		/// </summary>
		public string BuildSelectedDeviceName
		{
			get
			{
				if (UserDeviceSettings.ContainsKey(SelectedDevice))
				{
					// return the device name of the saved settings..
					Dictionary<string, object> deviceSettings = UserDeviceSettings[SelectedDevice] as Dictionary<string, object>;
					if (deviceSettings.ContainsKey("device"))
					{
						return deviceSettings["device"] as string;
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

		// special
		public void DevicesChanged()
		{
			MacDeviceManager macDeviceManager = (DeviceManager.GetPlatformDeviceManager("Mac") as MacDeviceManager);
			// Collects each user Mac's display name, the same form stored under "hostmac".
			List<string> activeMacs = new List<string>(macDeviceManager.UserDevices.Select(_x => (macDeviceManager.GetMacDetails(_x)["displayname"] as string)));
			
			if(global::Core.CoreOS.System.Platform.OSType == global::Core.CoreOS.OSType.Windows)
			{
				activeMacs.Add("Default");
			}
			
			// remove settings for hosts that don't exist
			foreach (string setting in UserDeviceSettings.Keys.ToArray())
			{
				Dictionary<string, object> settingsData = UserDeviceSettings[setting] as Dictionary<string, object>;
				
				// Keys are copied to an array first so entries can be removed during the loop; on
				// Windows, "Default" keeps locally hosted devices.
				if (!activeMacs.Contains(settingsData["hostmac"] as string))
				{
					UserDeviceSettings.Remove(setting);
				}
			}
			
			DeviceManager.Save();
		}

		// IPlatformDeviceManager interface
		public List<string> DefaultDevices { get { return new List<string>(); } }

		public List<string> UserDevices { get { return UserDeviceSettings.Keys.ToList(); } }

		public void EditDevices()
		{
			Command.execute("tvos_device_editor");
		}

		/// <summary>
		/// Returns the live dictionary, and Load adopts the one it is given, so persistence and the
		/// editor share one object.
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
