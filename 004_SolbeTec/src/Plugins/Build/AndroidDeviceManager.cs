/*
 * Holds the Android device settings as two dictionaries keyed by display name, each value a
 * parameter dictionary with "displayname" and "hostname". The device editor fills them, and Save
 * and Load persist them under "User" and "Auto".
 */
using System.Collections.Generic;
using System.Linq;

namespace SolbeTec.Plugins.Build
{
	class AndroidDeviceManager : User.IPlatformDeviceManager
	{

		public string DefaultSelectedDevice
		{
			get
			{
				return "";
			}
		}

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

		public string BuildSelectedDeviceName
		{
			get
			{
				return SelectedDevice;
			}
		}

		/// <summary>
		/// Load replaces both fields; the as cast yields null when a stored value is not a
		/// Dictionary&lt;string, object&gt;.
		/// </summary>
		internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();
		internal Dictionary<string, object> AutoDeviceSettings = new Dictionary<string, object>();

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
				List<string> result = new List<string>();
				result.AddRange(UserDeviceSettings.Keys.ToList());
				// User entries come first, so a name present in both dictionaries appears twice.
				result.AddRange(AutoDeviceSettings.Keys.ToList());
				return result;
			}
		}
		

		public void DevicesChanged()
		{



		}


		public virtual void EditDevices()
		{
			Command.execute("android_device_editor");
		}

		public Dictionary<string, object> Save()
		{
			return new Dictionary<string, object>() { { "User", UserDeviceSettings }, { "Auto", AutoDeviceSettings } };
		}

		public void Load(Dictionary<string, object> _data)
		{
			if (_data.ContainsKey("User"))
			{
				UserDeviceSettings = _data["User"] as Dictionary<string, object>;
			}
			if (_data.ContainsKey("Auto"))
			{
				AutoDeviceSettings = _data["Auto"] as Dictionary<string, object>;
			}
		}

		string mSelectedDevice = "";
	}
}
