/*
 * Holds the user's "switch2" devices as a dictionary keyed by display name, where each value is
 * the per-device dictionary built by the editor. Save hands back that same dictionary for
 * persistence, and Load replaces it wholesale. "Default" is the only built-in device and the
 * initial selection.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec.Core.Utils;
using SolbeTec.GUI;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
	class Switch2DeviceManager : IPlatformDeviceManager
	{
		internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();
		private string mSelectedDevice = "Default";

		public string DefaultSelectedDevice { get { return "Default"; } }
		public string SelectedDevice { get { return mSelectedDevice; } set { mSelectedDevice = value; } }
		public string BuildSelectedDeviceName { get { return SelectedDevice; } }
		public List<string> DefaultDevices { get { return new List<string> { "Default" }; } }
		/// <summary>
		/// Returns a new list each time, so changes to the result do not affect UserDeviceSettings.
		/// </summary>
		public List<string> UserDevices { get { return UserDeviceSettings.Keys.ToList<string>(); } }
		public void DevicesChanged()
		{
		}

		public void EditDevices()
		{
			// Opens the editor by running a named command instead of calling it directly.
			Command.execute("switch2_device_editor");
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
