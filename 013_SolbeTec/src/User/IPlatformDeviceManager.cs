using System.Collections.Generic;

namespace SolbeTec.User
{
    /// <summary>
    /// A target platform's devices (no file declares the interface; written from the build plugin's managers): the
    /// devices every user has, the ones the user added (kept by DeviceManager as the dictionary Save returns), the one
    /// chosen in the target selector.
    /// </summary>
    public interface IPlatformDeviceManager
    {
        string DefaultSelectedDevice { get; }
        string SelectedDevice { get; set; }
        /// <summary>The name the build tool is given for the chosen device.</summary>
        string BuildSelectedDeviceName { get; }
        List<string> DefaultDevices { get; }
        List<string> UserDevices { get; }
        void DevicesChanged();
        /// <summary>Opens the platform's device editor.</summary>
        void EditDevices();
        /// <summary>The user's devices as they are kept (a dictionary of device settings under their names).</summary>
        Dictionary<string, object> Save();
        void Load(Dictionary<string, object> _data);
    }
}
