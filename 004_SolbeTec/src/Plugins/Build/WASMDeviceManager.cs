/*
 * Holds the WASM platform's user devices as a dictionary keyed by display name, whose values are
 * per-device setting dictionaries filled by the editor. Load and Save pass the same dictionary
 * reference in and out, and the selected device is a plain string starting at "Default".
 */
using System.Collections.Generic;
using System.Linq;
using SolbeTec;
using SolbeTec.User;
using SolbeTec.Core.Utils;

namespace SolbeTec.Plugins.Build
{
	internal class WASMDeviceManager : IPlatformDeviceManager
	{
		internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();
		
		private string mSelectedDevice = "Default";
		
		public string DefaultSelectedDevice { get { return "Default"; } }
		
		public string SelectedDevice
		{
			get { return this.mSelectedDevice; }
			set { this.mSelectedDevice = value; }
		}
		
		public string BuildSelectedDeviceName { get { return SelectedDevice; } }

		public List<string> DefaultDevices { get { return new List<string> { "Default" }; } }

		/// <summary>
		/// Keys follow the dictionary's order, which is also the editor's row order.
		/// </summary>
		public List<string> UserDevices { get { return UserDeviceSettings.Keys.ToList(); } }
		
		public void DevicesChanged()
		{
		}
		
		public void EditDevices()
		{
			// Opens the editor through its command name.
			Command.execute("wasm_device_editor");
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
