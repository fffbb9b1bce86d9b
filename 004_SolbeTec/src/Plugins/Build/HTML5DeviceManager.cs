using System.Collections.Generic;
using System.Linq;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
	/// <summary>
	/// Keeps the user devices as name-keyed dictionaries. The built-in "Default" device is never
	/// stored here.
	/// </summary>
	class HTML5DeviceManager : IPlatformDeviceManager
	{
		public string DefaultSelectedDevice
		{
			get
			{
				return "Default";
			}
		}

		/// <summary>
		/// Currently selected device
		/// </summary>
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
		/// Returns name of device to use when compiling with asset compiler.
		/// </summary>
		public string BuildSelectedDeviceName
		{
			get
			{
				return SelectedDevice;
			}
		}
		
		/// <summary>
		/// List of default/preset devices
		/// </summary>
		public List<string> DefaultDevices
		{
			get
			{
				return new List<string>{"Default"};
			}
		}

		/// <summary>
		/// List of user specified devices
		/// </summary>
		public List<string> UserDevices
		{
			get
			{
				// Only names that are present in the current settings are listed.
				return UserDeviceSettings.Keys.ToList();
			}
		}

		public void DevicesChanged()
		{
						
		}

		/// <summary>
		/// Open the HTML5 device editor.
		/// </summary>
		public void EditDevices()
		{
			Command.execute("html5_device_editor");
		}

		/// <summary>
		/// Save device settings.  Overriden from <see cref="IPlatformDeviceManager"/>.
		/// </summary>
		/// <returns>Dictionary of user settings.</returns>
		public Dictionary<string, object> Save()
		{
			// Returns the live dictionary rather than a copy, so the caller and this manager share
			// the same instance.
			return UserDeviceSettings;
		}

		/// <summary>
		/// Load in device settings, overriden from <see cref="IPlatformDeviceManager"/>
		/// </summary>
		/// <param name="_data">Dictionary of user settings.</param>
		public void Load(Dictionary<string, object> _data)
		{
			// Replaces the dictionary by reference. A null value would break UserDevices and the
			// editor.
			UserDeviceSettings = _data;
		}

		internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();

		private string mSelectedDevice = "Default";
	}

}
