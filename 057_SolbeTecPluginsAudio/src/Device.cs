/*
 * Keeps an in-memory list of audio output devices, filled from SystemPlatform at start-up and
 * updated by connect and disconnect events, and offers the device names and the preferred device
 * through plugin commands. The preferred device is the listed device whose name matches a
 * machine-level preference, with a fallback to a "Default" entry while any outputs exist. On each
 * preferences load, that preference is created if it is missing or given its display attributes if
 * it exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.CoreOS.System;
using CorePlugins.Attributes;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.Preferences;
using static SolbeTec.IDE;
using SolbeTec.KeyboardShortcuts;
using SolbeTec.Resources;
using static Core.CoreOS.System.SystemPlatform;

namespace SolbeTec.Plugins.Audio
{
    /// <summary>
    /// Wraps a device name; a null name stands for the system default and displays as "Default".
    /// </summary>
    internal sealed class Device
    {
        private readonly string deviceName;
        
        public string FriendlyName => this.deviceName ?? "Default";
        
        public Device(string deviceName)
        {
            this.deviceName = deviceName;
        }
        
        /// <summary>
        /// Lets a Device be used where a string is expected, yielding its FriendlyName.
        /// </summary>
        public static implicit operator string(Device device)
        {
            return device.FriendlyName;
        }
    }

    [Module("DeviceManager", "Audio device information")]
    public class DeviceManager : IProvideIDE, IDisposable, IShortcutContext
    {
        /// <summary>
        /// Static and shared by all instances; FindDevices fills it and AudioDeviceStateChanged
        /// changes it.
        /// </summary>
        private static readonly List<Device> devices = new List<Device>();

        private static ModulePackage package;
        public ModulePackage Package => package;

        private static bool initialised = false;
        private const string SelectedDevicePreference = "machine.General Settings.DefaultAudioDevice";
        
        /// <summary>
        /// A null-named "Default" device while at least one output is listed, otherwise null; it is
        /// never itself a member of devices.
        /// </summary>
        private static Device DefaultDevice;
        /// <summary>
        /// Reads the preference again on each access; when no listed device has the stored name, it
        /// falls back to DefaultDevice.
        /// </summary>
        private static Device PreferredDevice => devices.FirstOrDefault(x => x.FriendlyName == PreferencesManager.Get<string>(SelectedDevicePreference)) ?? DefaultDevice;

        public void Initialise(ModulePackage modulePackage)
        {
            if (initialised)
                return;

            package = modulePackage;

            Init();

            initialised = true;
        }

        public void Dispose()
        {
            if (!initialised)
                return;
            
            Quit();

            initialised = false;
        }

        private static void Init()
        {
            PreferencesManager.OnLoaded.DoEveryTime(() =>
            {
                List<KeyValuePair<string, Preference>> prefs = PreferencesManager.Find(SelectedDevicePreference, PrefSearchOptions.SearchExactMatch);
                if (prefs == null || prefs.Count == 0)
                {
                    // First run: stores the current preferred device's name, or "Default", as the initial value.
                    Preference where = PreferencesManager.Add(SelectedDevicePreference, (string)(PreferredDevice ?? new Device(null)), ePrefZone.Machine);
                    where.Attributes = new Prefs(SelectedDevicePreference, 2, "Default Audio Device", "defaultaudiodevice", ePrefType.text_string);
                }
                else if (prefs?.Count == 1)
                {
                    // An existing preference only needs its display attributes attached; more than
                    // one match is left untouched.
                    string key = prefs.First().Key;
                    PreferencesManager.AddPrefsAttributeToPreference(key, new Prefs(SelectedDevicePreference, 2, "Default Audio Device", "defaultaudiodevice", ePrefType.text_string));
                }
            });

            // Lists outputs by index before subscribing to state changes, so later connects and
            // disconnects adjust this initial list.
            FindDevices();

            SystemPlatform.OnAudioDeviceStateChanged += AudioDeviceStateChanged;
        }

        private static void Quit()
        {
            SystemPlatform.OnAudioDeviceStateChanged -= AudioDeviceStateChanged;
        }

        private static void FindDevices()
        {
            int numOuputs = SystemPlatform.GetNumAudioOutputs();
            for (int i = 0; i < numOuputs; i++)
            {
                string device = SystemPlatform.GetAudioOutputName(i);

                Log.WriteLine(eLog.Default, "Audio output found: " + device);

                devices.Add(new Device(device));
            }

            DefaultDevice = devices.Count == 0 ? null : new Device(null);
        }

        /// <summary>
        /// Capture devices are ignored; a connect appends the name, and a disconnect removes the
        /// first entry with that name, if any, after which DefaultDevice is rebuilt from the new
        /// count.
        /// </summary>
        private static void AudioDeviceStateChanged(int _timestamp, bool _connectedDisconnected, string _deviceName, bool _isCapture)
        {
            if (_isCapture)
                return;

            if (_connectedDisconnected)
            {
                Log.WriteLine(eLog.Default, "Audio output connected: " + _deviceName);
                devices.Add(new Device(_deviceName));
            }
            else
            {
                Log.WriteLine(eLog.Default, "Audio output disconnected: " + _deviceName);
                Device device = devices.FirstOrDefault(x => x.FriendlyName == _deviceName);
                if (device != null)
                    devices.Remove(device);
            }
            
            // When the number of audio devices is > 0 the default device is the first one
            DefaultDevice = devices.Count == 0 ? null : new Device(null);
        }

        public static int Count()
        {
            return devices.Count;
        }

        /// <summary>
        /// Names come back in the order the devices were found or connected; the argument is
        /// ignored, as it is in GetPreferred.
        /// </summary>
        [PluginFunction("audio_device_manager_list", "", "audio_device_manager_list", "command")]
        public static List<string> List(object _)
        {
            return devices.Select(device => device.FriendlyName).ToList();
        }

        [PluginFunction("audio_device_manager_get_preferred", "", "audio_device_manager_get_preferred", "command")]
        public static string GetPreferred(object _)
        {
            // Returns null when no outputs exist, since PreferredDevice is then null.
            return PreferredDevice?.FriendlyName;
        }
    }
}
