using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using SolbeTec.GUI;
using SolbeTec.GUI.Gadgets;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.User;

namespace SolbeTec.Plugins.Build
{
/// <summary>
/// Preference definitions for Reddit
/// </summary>

	[DataContract]
	internal class RedditPreferences
	{
		/// <summary>
		/// Preference key under which the packaging choice is stored.
		/// </summary>
		public const string DefaultPackagingChoice = "machine.Platform Settings.reddit.default_package_choice";

		public Preferences.RedditPackageChoice default_packaging_choice { get; set; }
		
		public RedditPreferences()
		{
			// Defaults to the show option until the user picks another.
			default_packaging_choice = Preferences.RedditPackageChoice.RedditPackage_Show;
		}

	}
	
/// <summary>
/// Device Manager class for Reddit
/// </summary>
class RedditDeviceManager : IPlatformDeviceManager
	{
		public string DefaultSelectedDevice
		{
			get
			{
				//return default device
				return "Default";
			}
		}
		string mSelectedDevice = "Default";
		public string SelectedDevice 
		{
			get
			{
				//retrieve selected device 
				return mSelectedDevice;
			}
			set
			{
				//set selected device
				mSelectedDevice = value;
			}
		}

		public string BuildSelectedDeviceName
		{
			get
			{
				//return device name
				return SelectedDevice;   
			}
		}

		public List<string> DefaultDevices
		{
			get
			{
				//return list of default devices in predefined order
				return new List<string> {"Default"};
			}
		}
		public List<string> UserDevices
		{
			get
			{
				return UserDeviceSettings.Keys.ToList();
			}
		}

		public void DevicesChanged()
		{
		}

		public void EditDevices()
		{
			// edit user devices 
			Command.execute("opera_device_editor");
		}

		/// <summary>
		/// Keys are device names; UserDevices lists them in the dictionary's enumeration order.
		/// </summary>
		internal Dictionary<string, object> UserDeviceSettings = new Dictionary<string, object>();

		/// <summary>
		/// Returns the live dictionary, so later edits show in what the caller holds.
		/// </summary>
		public Dictionary<string, object> Save()
		{	
			//saves user device settings
			return UserDeviceSettings;		
		}

		/// <summary>
		/// Replaces the current settings outright with the loaded dictionary.
		/// </summary>
		public void Load(Dictionary<string, object> _data)
		{
			//loads user device settings
			UserDeviceSettings = _data;		
		}
	}
}
