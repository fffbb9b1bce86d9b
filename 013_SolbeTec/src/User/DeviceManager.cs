using System;
using System.Collections.Generic;
using System.IO;
using SolbeTec.Core.Utils;
using SolbeTec.Core.Utils.FileAPI;

namespace SolbeTec.User
{
    /// <summary>
    /// The device managers of the target platforms (no file declares the class; written from its callers): each
    /// platform's manager is registered under the platform's name, and the devices the user added are kept in
    /// devices.json in the user folder (Save writes every manager's devices; a manager gets its own back when it
    /// registers).
    /// </summary>
    public static class DeviceManager
    {
        private static readonly Dictionary<string, IPlatformDeviceManager> ms_managers = new Dictionary<string, IPlatformDeviceManager>(StringComparer.OrdinalIgnoreCase);

        private static string DevicesPath => Path.Combine(IDE.UserFolder ?? ".", "devices.json");

        public static void RegisterDeviceManager(string _platform, IPlatformDeviceManager _manager)
        {
            ms_managers[_platform] = _manager;
            if (File.Exists(DevicesPath) && JsonHelper.DeserializeObject(File.ReadAllText(DevicesPath)).TryGetValue(_platform, out object devices)
                && devices is Dictionary<string, object> data)
                _manager.Load(data);
        }

        /// <summary>The platform's manager (null when the platform has none).</summary>
        public static IPlatformDeviceManager GetPlatformDeviceManager(string _platform)
        {
            return _platform != null && ms_managers.TryGetValue(_platform, out var manager) ? manager : null;
        }

        /// <summary>Writes the devices of every platform to the user folder.</summary>
        public static void Save()
        {
            var all = new Dictionary<string, object>();
            foreach (var pair in ms_managers)
                all[pair.Key] = pair.Value.Save();
            Directory.CreateDirectory(Path.GetDirectoryName(DevicesPath));
            File.WriteAllText(DevicesPath, JsonHelper.SerializeObject(all, true, true));
        }
    }
}
